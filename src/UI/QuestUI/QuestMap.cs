/*
 * Toggles the level map panel that lists the current scene's quests. Show looks up the active
 * scene's quest data, rebuilds task entries for quests that are active or have succeeded, places
 * the boat and lead-character markers through MapPositions, and announces the open through static
 * events. Hide and the panel's ClosePanel path deactivate the map and unpause the game. Initialize
 * must supply the LevelManager before the first Show, because marker placement reads its boat and
 * lead character.
 */
using System;
using System.Collections.Generic;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Realtime;
using VeldeFen.Highwater.Sound;
using VeldeFen.Library.Localization;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.QuestUI
{
    public class QuestMap : UIPanel
    {
        private const string MapOpenSound = "event:/UI/Menu/Open Map";
        private const string MapClosedSound = "event:/UI/Menu/Close Map";
        
        /// <summary>
        /// Static, so listeners hear every map instance: true when the map opens and false on every
        /// Hide.
        /// </summary>
        public static event Action<bool> GamePaused;
        public static event Action MapOpend;
        [SerializeField] private LevelQuestData levelQuestData;
        private LevelQuestPair questData;
        [SerializeField] private RectTransform taskParent;
        [SerializeField] private QuestTask questTaskPrefab;

        [SerializeField] private Image image;
        [SerializeField] private MapPositions mapPositions;

        [SerializeField] private CharacterIconsData iconsData;
        [SerializeField] private TMPro.TextMeshProUGUI levelTitle;
        private readonly List<QuestTask> questTaskList = new List<QuestTask>();
        private LevelManager levelManager;

        protected override void Awake()
        {
            Interactable.QuestSuccess += OnQuestCompleted;

            base.Awake();
        }

        protected override void OnDestroy()
        {
            Interactable.QuestSuccess -= OnQuestCompleted;

            base.OnDestroy();
        }

        public void Initialize(LevelManager levelManager)
        {
            this.levelManager = levelManager;
        }

        private void OnQuestCompleted(QuestConversationItem questConversationItem)
        {
        }

        public void Show()
        {
            //if Map is active close it
            if (gameObject.activeInHierarchy)
            {
                Hide();
                return;
            }

            var activeScene = SceneManager.GetActiveScene().name;

            // Level titles are localized under "title_" plus the scene name.
            levelTitle.text = LocalizationManager.Instance.GetString("title_"+activeScene);
            
            //create all quest for current play mode
            questTaskPrefab.gameObject.SetActive(false);
            // PrepareQuestData activates the panel, so the pause, sound and MapOpend events fire
            // only after the map is visible. A scene with no quest data keeps the map hidden and
            // the game unpaused; PrepareQuestData logs the missing entry.
            PrepareQuestData(activeScene);
            if (questData == null) return;
            image.sprite = questData.mapSprite;
            GamePaused?.Invoke(true);
            SoundManager.Play2DEvent(MapOpenSound);
            MapOpend?.Invoke();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            // Hide raises the unpause event and plays the close sound each time it runs, whether
            // or not the map was open.
            GamePaused?.Invoke(false);
            SoundManager.Play2DEvent(MapClosedSound);
        }

        private void PrepareQuestData(string activeScene)
        {
            questData = levelQuestData.GetQuestsForScene(activeScene);
            if (questData == null)
            {
                Debug.LogError("NO QUEST DATA FOR CURRENT LEVEL");
                return;
            }

            // Old entries are destroyed only when new data exists, so a failed lookup leaves the
            // previous list in place.
            questTaskList.ForEach(p => Destroy(p.gameObject));
            questTaskList.Clear();
            
            gameObject.SetActive(true);
            mapPositions.Show(questData, levelManager.Boat.transform.position, levelManager.LeadCharacter.transform.position,
                iconsData.GetCharacterIcon(levelManager.LeadCharacter.GetCharacterId()));
            
            // One index runs over both lists, mandatory quests first and then optional ones. With
            // 3 mandatory and 2 optional quests, indices 0 to 2 read mandatory entries, and
            // indices 3 and 4 read optional entries 0 and 1.
            for (var index = 0; index < questData.mandatoryQuests.Count + questData.optionalQuests.Count; index++)
            {
                if (index < questData.mandatoryQuests.Count)
                {
                    var mandatoryQuest = questData.mandatoryQuests[index];
                    // Only active or successful quests get an entry, and quests in any other state
                    // stay off the map.
                    if (QuestLog.GetQuestState(mandatoryQuest.quest) == QuestState.Active ||
                        QuestLog.GetQuestState(mandatoryQuest.quest) == QuestState.Success)
                    {
                        CreatTask(mandatoryQuest, true);
                    }
                }
                else
                {
                    var index2 = index - questData.mandatoryQuests.Count;
                    var optionalQuest = questData.optionalQuests[index2];
                    if (QuestLog.GetQuestState(optionalQuest.quest) == QuestState.Active ||
                        QuestLog.GetQuestState(optionalQuest.quest) == QuestState.Success)
                    {
                        CreatTask(optionalQuest, false);
                    }
                }
            }
        }

        private void CreatTask(QuestConversationItem questConversationItem, bool isMandatory)
        {
            // Passing false for worldPositionStays lets the clone take its placement from
            // taskParent.
            var task = Instantiate(questTaskPrefab, taskParent, false);
            questTaskList.Add(task);
            // Each clone has to be activated because Show switched the template off.
            task.gameObject.SetActive(true);
            var questID = questConversationItem.quest;
            // The successful flag shows the done marker, and the mandatory flag adds the label
            // suffix.
            task.SetUp(QuestLog.GetQuestTitle(questID), QuestLog.GetQuestDescription(questID),
                QuestLog.IsQuestSuccessful(questID), isMandatory);
        }

        protected override void ClosePanel()
        {
            // Routing the panel's close through Hide gives it the same unpause event and sound as
            // a second press of Show.
            Hide();
        }
    }
}
