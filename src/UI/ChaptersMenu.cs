/*
 * Lists the saved chapters of the current story and maps chapter scenes to save slots. The three
 * scene tables share one slot range in order: main chapters take slots 1 to 19, Ark chapters 20 to
 * 28 and Aftermath chapters 29 to 31. Each slot number is the scene's table position, plus the
 * sizes of the earlier tables, plus one. SaveChapter writes a slot when a listed scene is reached.
 * OnEnable rebuilds one button per filled slot of the current story, and a click resets state and
 * loads that slot.
 */
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.Game;
using UnityEngine;
using UnityEngine.UI;
using PixelCrushers;
using VeldeFen.Library.UI;

namespace VeldeFen.Highwater.UI
{
    public class ChaptersMenu : UIPanel
    {
        /// <summary>
        /// Maps each main-story scene name to a localization key; a chapter's enumeration position
        /// sets its slot number.
        /// </summary>
        private static readonly Dictionary<string, string> _CHAPTERS = new Dictionary<string, string>
        {
            {"Chapter_01_SunriseOverTheWasteland", "title_Chapter_01_SunriseOverTheWasteland"},
            {"Chapter_02_BrutalistPlayground", "title_Chapter_02_BrutalistPlayground"},
            {"Chapter_03_RatKebab", "title_Chapter_03_RatKebab"},
            {"Chapter_03_RatKebabContinued", "title_Chapter_03_RatKebabContinued"},
            {"Chapter_04_AcrossTheTracks", "title_Chapter_04_AcrossTheTracks"},
            {"Chapter_05_AlphavillePetroleum", "title_Chapter_05_AlphavillePetroleum"},
            {"Chapter_06_ArrivalAtHightower", "title_Chapter_06_Hightower"},
            {"Chapter_06_ThirdWorldOrganic", "title_Chapter_06_ThirdWorldOrganic"},
            {"Chapter_07_ArrivalAtChakraIsland", "title_Chapter_07_ChakraIsland"},
            {"Chapter_08_ShareTheSpoils", "title_Chapter_08_ShareTheSpoils"},
            {"Chapter_08_DefendTheGenerator", "title_Chapter_08_DefendTheGenerator"},
            {"Chapter_08_TheBlindBard", "title_Chapter_08_TheBlindBard"},
            {"Chapter_09_HumboldtBotanicalGardens", "title_Chapter_09_HumboldtBotanicalGardens"},
            {"Chapter_10_ThePeggyUtopianMuseum", "title_Chapter_10_ThePeggyUtopianMuseum"},
            {"Chapter_10_ThereIsNoPlanB","title_Chapter_11_StLukesHospital"},
            {"Chapter_12_Digidopamine", "title_Chapter_12_Digidopamine"},
            {"Chapter_13_AlphavilleArk", "title_Chapter_13_AlphavilleArk"},
            {"Chapter_14_AlphavilleSewer", "title_Chapter_14_AlphavilleSewer"},
            {"Chapter_15_Alphaville", "title_Chapter_15_Alphaville"}
        };

        /// <summary>
        /// Ark scenes, numbered after every main chapter.
        /// </summary>
        private static readonly Dictionary<string, string> _ARK_CHAPTERS = new Dictionary<string, string>
        {
            {"DLC_Ark_Chapter_1", "level_mars"},
            {"DLC_Ark_Chapter_2", "level_library"},
            {"DLC_Ark_Chapter_3_1_Plant_Section", "level_seeds"},
            {"DLC_Ark_Chapter_3_2_Bird_Section", "level_birds"},
            {"DLC_Ark_Chapter_3_3_Animal_Section", "level_animals"},
            {"DLC_Ark_Chapter_4", "level_database"},
            {"DLC_Ark_Chapter_5_Kitchen", "level_kitche"},
            {"DLC_Ark_Chapter_6_NUNO", "level_nuno"},
            {"DLC_Ark_Chapter_6_Captains_Cabin", "level_cabin"},
        };

        /// <summary>
        /// Aftermath scenes, numbered after the main and Ark tables.
        /// </summary>
        private static readonly Dictionary<string, string> _AFTERMATH_CHAPTERS = new Dictionary<string, string>
        {
            {"DLC_Aftermath_Mars", "title_DLC_Aftermath_Mars"},
            {"DLC_Aftermath_Hightower_Drive", "title_DLC_Aftermath_Hightower_Drive"},
            {"DLC_Aftermath_Hightower_Combat", "title_DLC_Aftermath_Hightower_Combat"}
        };

        private List<Button> buttonList = new List<Button>();

        [SerializeField] private MainMenu mainMenu;

        [SerializeField] private Button buttonPrefab;

        [SerializeField] private RectTransform buttonParent;

        [SerializeField] private MoveScrollRect moveScrollRect;

        [SerializeField] private RectTransform parentRect;

        private static bool ShouldSaveChapter(string sceneName)
        {
            return _CHAPTERS.ContainsKey(sceneName) || _ARK_CHAPTERS.ContainsKey(sceneName) || _AFTERMATH_CHAPTERS.ContainsKey(sceneName);
        }

        /// <summary>
        /// Searches only the table of the current StoryType, so a scene from another story, or an
        /// unknown scene, yields -1. Example: the first Ark scene during an Ark story returns 19 +
        /// 0 + 1 = 20.
        /// </summary>
        private static int SlotIndex(string sceneName)
        {
            switch (SaveSystemValues.StoryType)
            {
                case StoryType.Main:
                    for (var i = 0; i < _CHAPTERS.Keys.Count; i++)
                    {
                        if (_CHAPTERS.ElementAt(i).Key.Equals(sceneName)) return i + 1;
                    }
                    break;
                case StoryType.Ark:
                    for (var i = 0; i < _ARK_CHAPTERS.Keys.Count; i++)
                    {
                        if (_ARK_CHAPTERS.ElementAt(i).Key.Equals(sceneName)) return _CHAPTERS.Count + i + 1;
                    }
                    break;
                case StoryType.Aftermath:
                    for (var i = 0; i < _AFTERMATH_CHAPTERS.Keys.Count; i++)
                    {
                        if (_AFTERMATH_CHAPTERS.ElementAt(i).Key.Equals(sceneName)) return _CHAPTERS.Count + _ARK_CHAPTERS.Count + i + 1;
                    }
                    break;
            }

            return -1;
        }
        
        /// <summary>
        /// The buttons are rebuilt and firstToFocus is set before the base panel's enable logic
        /// runs, so each opening reflects the current saves.
        /// </summary>
        public override void OnEnable()
        {
            CreateButtons();
            base.OnEnable();
        }

        /// <summary>
        /// The main chapter count, which is also the slot of the last main chapter (19).
        /// </summary>
        public static int GetLastLevelChapter()
        {
            return _CHAPTERS.Count;
        }

        /// <summary>
        /// Slot of the last Ark chapter: 19 + 9 = 28.
        /// </summary>
        public static int GetLastArkChapter()
        {
            return _CHAPTERS.Count + _ARK_CHAPTERS.Count;
        }

        private void CreateButtons()
        {
            // Buttons from an earlier opening are destroyed first, so each chapter appears only
            // once.
            firstToFocus = null;
            buttonList.ForEach(p => { Destroy(p.gameObject); });
            buttonList.Clear();

            // The template stays hidden; each clone is switched on after its setup.
            buttonPrefab.gameObject.SetActive(false);

            switch (SaveSystemValues.StoryType)
            {
                case StoryType.Main:
                    CreateMainGameChapterButtons();
                    break;
                case StoryType.Ark:
                    CreateArkGameChapterButtons();
                    break;
                case StoryType.Aftermath:
                    CreateAftermathGameChapterButtons();
                    break;
            }

            // With no saved chapters, firstToFocus stays null.
            if (buttonList.Count > 0)
            {
                firstToFocus = buttonList[0].gameObject;
            }
            
            moveScrollRect.InitializeChildCount(buttonList.Count);
            // The scroll helper is given the button count, a fixed 750 by 110 button size and the
            // size of the visible area.
            moveScrollRect.InitializeChildSize(new Vector2(750,110));
            moveScrollRect.InitializeParentSize(parentRect.sizeDelta);
        }

        private void CreateMainGameChapterButtons()
        {
            for (var i = 0; i < _CHAPTERS.Count; i++)
            {
                // Chapters with no save in their slot get no button, so button positions can
                // differ from table positions.
                if (!SaveSystem.HasSavedGameInSlot(i + 1))
                {
                    continue;
                }

                var newButton = Instantiate(buttonPrefab, buttonParent);

                // Copy of the loop counter so each click handler keeps its own chapter index
                // rather than the shared final value.
                var index = i;
                newButton.onClick.AddListener(() => OnButtonClick(index));

                newButton.gameObject.GetComponentInChildren<UITextLocalization>().SetKey(_CHAPTERS.ElementAt(index).Value);
                newButton.gameObject.SetActive(true);

                if (newButton.TryGetComponent(out ScrollMoveButton scrollButton))
                {
                    // The scroll index is the position in the table, not the position in
                    // buttonList.
                    scrollButton.SetIndex(i);
                    scrollButton.OnMove += OnMoveButton;
                }


                buttonList.Add(newButton);
            }
        }

        private void CreateArkGameChapterButtons()
        {
            for (var i = 0; i < _ARK_CHAPTERS.Count; i++)
            {
                // Offset past the main table: i = 0 gives index 19 and slot 20, which matches
                // SlotIndex.
                var index = _CHAPTERS.Count + i;

                if (!SaveSystem.HasSavedGameInSlot(index + 1))
                {
                    continue;
                }

                var newButton = Instantiate(buttonPrefab, buttonParent);

                newButton.onClick.AddListener(() => OnButtonClick(index));

                newButton.gameObject.GetComponentInChildren<UITextLocalization>().SetKey(_ARK_CHAPTERS.ElementAt(i).Value);
                newButton.gameObject.SetActive(true);
                
                if (newButton.TryGetComponent(out ScrollMoveButton scrollButton))
                {
                    scrollButton.SetIndex(i);
                    scrollButton.OnMove += OnMoveButton;
                }

                buttonList.Add(newButton);
            }
        }

        private void CreateAftermathGameChapterButtons()
        {
            for (var i = 0; i < _AFTERMATH_CHAPTERS.Count; i++)
            {
                // Offset past both earlier tables: i = 2 gives index 30 and slot 31.
                var index = _CHAPTERS.Count + _ARK_CHAPTERS.Count + i;

                if (!SaveSystem.HasSavedGameInSlot(index + 1))
                {
                    continue;
                }

                var newButton = Instantiate(buttonPrefab, buttonParent);

                newButton.onClick.AddListener(() => OnButtonClick(index));

                newButton.gameObject.GetComponentInChildren<UITextLocalization>().SetKey(_AFTERMATH_CHAPTERS.ElementAt(i).Value);
                newButton.gameObject.SetActive(true);
                
                if (newButton.TryGetComponent(out ScrollMoveButton scrollButton))
                {
                    scrollButton.SetIndex(i);
                    scrollButton.OnMove += OnMoveButton;
                }

                buttonList.Add(newButton);
            }
        }

        /// <summary>
        /// index is zero-based across all tables, and the slot is index + 1.
        /// </summary>
        private void OnButtonClick(int index)
        {
            SaveSystem.ResetGameState();

            mainMenu.LoadQuestDataFromSlot(index + 1);

            // Pending battle data is cleared, and battle loading is switched off, before the save
            // is loaded.
            TransitionManager.SHOULD_LOAD_BATTLE = false;
            TransitionManager.pendingBattleName = "";
            TransitionManager.partyCharactersInBattle.Clear();
            TransitionManager.pendingBattlePlayerUnitCount = 0;

            mainMenu.ActivateLoadScreen();
            mainMenu.LoadSaveSlot(index + 1);
        }

        public static void SaveChapter(string sceneName)
        {
            Debug.Log("SAVE CHAPTER");
            // Scenes in none of the tables are skipped; a listed scene from another story reaches
            // SaveGame with -1 from SlotIndex.
            if (ShouldSaveChapter(sceneName))
            {
                SaveSystemValues.SaveGame(SlotIndex(sceneName));
            }
        }

        /// <summary>
        /// Forwarded from each button's OnMove event with that button's scroll index.
        /// </summary>
        public void OnMoveButton(int index, Vector2 moveDirection)
        {
            moveScrollRect.OnButtonSelected(index, moveDirection);
        }
    }
}
