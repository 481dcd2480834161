/*
 * Runs the title screen: on Awake it sets up localisation, settings and event handlers, then
 * builds the menu for the current SaveSystemValues.StoryType by switching scene look, animator
 * state, loaded quest data and visible buttons. OnBackToMain, OnArk and OnAftermath rerun that
 * same build. Starting or continuing hides the panel through FocusLost and shows the loading
 * screen, then either loads a scene by story type or waits for audio banks before loading a save
 * slot.
 */
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Realtime.Docks;
using VeldeFen.Highwater.Inputs;
using VeldeFen.Highwater.Scenes;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.Sound;
using VeldeFen.Highwater.Sound.Banks;
using VeldeFen.Highwater.UI.Settings;
using VeldeFen.Library.Localization;
using PixelCrushers;
using System.Collections;
using JetBrains.Annotations;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace VeldeFen.Highwater.UI
{
    public class MainMenu : UIPanel
    {
        [SerializeField] private SceneLoader sceneLoader;
        [SerializeField] private GameObject loadingScreen;
        [SerializeField] private LocalizationSettings localization;
        [SerializeField] private GameObject buttonParent;
        [SerializeField] private Button newGameButton;
        [SerializeField] private Button continueButton;
        [SerializeField] private DialogueSystemSaver dialogueSystemSaver;
        [SerializeField] private InputActionAsset inputActionAsset;
        [SerializeField] private ConfirmationPanel confirmationPanel;

        [SerializeField] private ObservableInfoMainMenu observableInfoMainMenu;
        [SerializeField] private ObservableSaver observableSaver;
        [SerializeField] private Button creditsButton;

        [SerializeField] private Button ChaptersButton;

        //DLCs
        [SerializeField] private Button CollectablesButton;
        [SerializeField] private Button extraStoryButton;
        [SerializeField] private Image extraStoryAnim;

        [SerializeField] private Button backToMainButton;
        [SerializeField] private DlcInfoPopupPanel dlcInfoPopupPanel;


        /// <summary>
        /// Scene name of the save in the current slot, set by LoadQuestDataFromSlot; it stays null
        /// when no save has been found, and ContinueGame loads audio banks for it.
        /// </summary>
        private string continueScene;

        private MainMenuLookSwitcher _mainMenuLookSwitcher;
        private Animator _mainMenuAnimator;
        /// <summary>
        /// Animator parameter IDs are hashed once from their names, so SetInteger and SetBool calls
        /// avoid string lookups.
        /// </summary>
        private static readonly int StoryValue = Animator.StringToHash("StoryType");
        private static readonly int ExtraStoryButtons = Animator.StringToHash("ExtraStoryButtons");

        private bool _isShowingDlcButtons;

        protected override void Awake()
        {
            creditsButton.gameObject.SetActive(SettingsValues.HasFinishedGame());

            // Keyboard is the assumed scheme until InputUser reports a control scheme change.
            InputManager.IsKeyboardInUse = true;
            InputUser.onChange += OnInputUserChanged;

            _mainMenuLookSwitcher = GetComponent<MainMenuLookSwitcher>();
            _mainMenuAnimator = GetComponent<Animator>();

            LocalizationManager.Instance.InitializeLocalization(localization);
            SettingsValues.InitializeValues(inputActionAsset);
            
            // Both handlers are static events, so OnDestroy removes them; otherwise they would
            // keep pointing at a destroyed menu.
            CollectablesPanel.OnItemSelected += CollectablePanelItemSelected;

            // Turning the parent off and then on makes Unity run OnEnable again on the active
            // components beneath it.
            buttonParent.SetActive(false);
            buttonParent.SetActive(true);
            TrySetContinue();

            base.Awake();

            IngameMenu.UnpauseSounds();
            
            InitCurrentStoryMenu();
            
            dlcInfoPopupPanel.Show();
        }


        private void CollectablePanelItemSelected(ObservableSaver.ObservableDataItem obj, Sprite backgroundSprite)
        {
            observableInfoMainMenu.ShowFromMenu(obj, backgroundSprite);
        }

        /// <summary>
        /// Continue shows only when the current save slot holds a game, and then it gets first
        /// focus; otherwise New Game does.
        /// </summary>
        private void TrySetContinue()
        {
            GameObject continueGo = continueButton.gameObject;
            continueGo.SetActive(PixelCrushers.SaveSystem.HasSavedGameInSlot(SaveSystemValues.CurrentSaveSlot));
            bool continueIsVisible = continueGo.activeSelf;

            firstToFocus = continueIsVisible ? continueGo : newGameButton.gameObject;
        }

        /// <summary>
        /// Applies the slot's dialogue and collectable data to their savers and remembers its scene
        /// for Continue. With no save the Chapters button is hidden, though
        /// SetupGameTypeNavigationButtons, which InitCurrentStoryMenu calls afterwards, sets that
        /// button's visibility again.
        /// </summary>
        public void LoadQuestDataFromSlot(int slot)
        {
            SavedGameData savedGameData = PixelCrushers.SaveSystem.storer.RetrieveSavedGameData(slot);
            
            if (savedGameData != null)
            {
                dialogueSystemSaver.ApplyData(savedGameData.GetData(dialogueSystemSaver.key));
                observableSaver.ApplyData(savedGameData.GetData(observableSaver.key));
                continueScene = savedGameData.sceneName;
            }
            else
            {
                ChaptersButton.gameObject.SetActive(false);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            InputUser.onChange -= OnInputUserChanged;
            CollectablesPanel.OnItemSelected -= CollectablePanelItemSelected;
        }

        /// <summary>
        /// Only control scheme changes matter; names are compared exactly, so a scheme with another
        /// name, or a null scheme, leaves both flags false.
        /// </summary>
        private void OnInputUserChanged(InputUser user, InputUserChange change, InputDevice device)
        {
            if (change == InputUserChange.ControlSchemeChanged)
            {
                InputManager.IsControllerInUse = user.controlScheme?.name == "Gamepad";
                InputManager.IsKeyboardInUse = user.controlScheme?.name == "Keyboard&Mouse";
            }
        }

        /// <summary>
        /// The menu is faded out and the loading screen shown at once, while bank loading and the
        /// save load happen in the coroutine.
        /// </summary>
        public void ContinueGame()
        {
            FocusLost();
            ActivateLoadScreen();

            StartCoroutine(LoadFromSafeSlot());
        }

        /// <summary>
        /// Waits until the audio banks for continueScene have finished loading, then enables saving
        /// and loads save slot 0.
        /// </summary>
        private IEnumerator LoadFromSafeSlot()
        {
            AudioResourceManager.StartLoadingBanks(continueScene, sceneLoader.BanksMap);
            yield return StartCoroutine(AudioResourceManager.WaitForBanksToLoad());

            SaveSystemValues.SetIsShouldSave();
            SaveSystemValues.LoadGame(0);
        }

        public void LoadSaveSlot(int index)
        {
            StartCoroutine(LoadFromSafeSlot(index));
        }

        /// <summary>
        /// Same flow as the parameterless version for any slot; when the slot has no data, the
        /// scene passed for bank loading is null. Here the menu is not hidden and no loading screen
        /// is shown.
        /// </summary>
        private IEnumerator LoadFromSafeSlot(int index)
        {
            PixelCrushers.SavedGameData savedGameData = PixelCrushers.SaveSystem.storer.RetrieveSavedGameData(index);
            string scene = null;
            if (savedGameData != null)
            {
                scene = savedGameData.sceneName;
            }

            AudioResourceManager.StartLoadingBanks(scene, sceneLoader.BanksMap);
            yield return StartCoroutine(AudioResourceManager.WaitForBanksToLoad());

            SaveSystemValues.SetIsShouldSave();
            SaveSystemValues.LoadGame(index);
        }

        /// <summary>
        /// StartNewGame deletes the current slot's save, so when one exists confirmation is asked
        /// first and StartNewGame runs as its callback.
        /// </summary>
        public void StartGame()
        {
            if(SaveSystem.HasSavedGameInSlot(SaveSystemValues.CurrentSaveSlot))
            {
                confirmationPanel.Show(StartNewGame);
            } else
            {
                StartNewGame();
            }
        }

        private void StartNewGame()
        {
            FocusLost();
            
            // Clears any pending battle transition so none carries into the new game.
            TransitionManager.SHOULD_LOAD_BATTLE = false;
            TransitionManager.pendingBattleName = string.Empty;
            TransitionManager.partyCharactersInBattle.Clear();
            TransitionManager.pendingBattlePlayerUnitCount = 0;

            SaveSystemValues.IsNewGame = true;
            SaveSystemValues.SetIsShouldSave();
            
            // The current slot's saved data is deleted and game state reset before the first scene
            // loads.
            PixelCrushers.SaveSystem.storer.DeleteSavedGameData(SaveSystemValues.CurrentSaveSlot);
            
            SaveSystem.ResetGameState();
            
            sceneLoader.SimulateLoadDelay = false;
            
            ActivateLoadScreen();
            
            PlayerPrefs.SetInt(Dock.IS_MESSAGE_SHOWN, 0);

            // The first scene depends on the story type; a StoryType value with no case here loads
            // nothing and leaves the loading screen up.
            switch (SaveSystemValues.StoryType)
            {
                case StoryType.Main:
                    sceneLoader.LoadScene("Chapter_00_IntroMessage");
                    break;
                case StoryType.Ark:
                    sceneLoader.LoadScene("DLC_Ark_Chapter_1");
                    break;
                case StoryType.Aftermath:
                    sceneLoader.LoadScene("DLC_Aftermath_Mars");
                    break;
            }
        }

        public void ActivateLoadScreen()
        {
            loadingScreen.gameObject.SetActive(true);
        }

        #region Debug
        public void SceneSelector()
        {
            loadingScreen.gameObject.SetActive(true);
            sceneLoader.LoadScene("SceneSelector");
        }
        #endregion

        /// <summary>
        /// Input callback: forwards Cancel to PanelManager only in the performed phase and only
        /// while the button reads as pressed.
        /// </summary>
        [UsedImplicitly]
        public void OnCancelPressed(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                if (context.ReadValueAsButton())
                {
                    PanelManager.CancelPressed();
                }
            }
        }

        /// <summary>
        /// Passes the secondary axis value to PanelManager each time the action is performed.
        /// </summary>
        [UsedImplicitly]
        public void SecondaryMove(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                PanelManager.SecondaryMovement(context.ReadValue<float>());
            }
        }

        /// <summary>
        /// Empty override: a close request does nothing for the main menu.
        /// </summary>
        protected override void ClosePanel()
        {
        }

        public override void ReFocus()
        {
            if (canvasGroup != null)
            {
                canvasGroup.interactable = true;
                canvasGroup.alpha = 1;
            }
        }

        /// <summary>
        /// Hides the panel by alpha and blocks its input without deactivating the GameObject;
        /// ReFocus undoes both.
        /// </summary>
        public override void FocusLost()
        {
            if (canvasGroup != null)
            {
                canvasGroup.interactable = false;
                canvasGroup.alpha = 0;
            }
        }

        /// <summary>
        /// Rebuilds the menu for the current StoryType. ResetGameState runs before
        /// LoadQuestDataFromSlot, so the slot's dialogue and collectable data are applied over a
        /// cleared state instead of over the previous story's.
        /// </summary>
        private void InitCurrentStoryMenu()
        {
            _mainMenuLookSwitcher.SwitchLook(SaveSystemValues.StoryType);
            _mainMenuAnimator.SetInteger(StoryValue, (int)SaveSystemValues.StoryType);
            
            SaveSystem.ResetGameState();
            
            LoadQuestDataFromSlot(SaveSystemValues.CurrentSaveSlot);

            TransitionManager.SHOULD_LOAD_BATTLE = false;
            TransitionManager.pendingBattleName = string.Empty;
            TransitionManager.partyCharactersInBattle.Clear();
            TransitionManager.pendingBattlePlayerUnitCount = 0;
            
            SetupGameTypeNavigationButtons();
        }

        /// <summary>
        /// Each call toggles the DLC button group through the animator, records the DLC animation
        /// as seen and hides its indicator.
        /// </summary>
        public void OnExtraStory()
        {
            _isShowingDlcButtons = !_isShowingDlcButtons;
            _mainMenuAnimator.SetBool(ExtraStoryButtons, _isShowingDlcButtons);
            
            dlcInfoPopupPanel.SetAnimationShown();
            extraStoryAnim.gameObject.SetActive(false);
        }

        /// <summary>
        /// Each story button stores the chosen StoryType and rebuilds the whole menu for it.
        /// </summary>
        public void OnBackToMain()
        {
            SaveSystemValues.StoryType = StoryType.Main;
            InitCurrentStoryMenu();
        }

        public void OnArk()
        {
            SaveSystemValues.StoryType = StoryType.Ark;
            InitCurrentStoryMenu();
        }

        public void OnAftermath()
        {
            SaveSystemValues.StoryType = StoryType.Aftermath;
            InitCurrentStoryMenu();
        }

        /// <summary>
        /// Chapters appears when a save exists in a slot derived from chapter counts: slot 1 for
        /// Main, GetLastLevelChapter() + 1 for Ark and GetLastArkChapter() + 1 for Aftermath, so if
        /// GetLastLevelChapter() returns 12, Ark checks slot 13.
        /// </summary>
        private void SetupGameTypeNavigationButtons()
        {
            switch (SaveSystemValues.StoryType)
            {
                case StoryType.Main:
                    if (SettingsValues.HasFinishedGame())
                    {
                        extraStoryButton.gameObject.SetActive(true);
                        // The extra-story indicator shows only if the DLC info panel says its
                        // animation should still play.
                        extraStoryAnim.gameObject.SetActive(dlcInfoPopupPanel.ShouldShowDlcAnimation());
                    }
                    else
                    {
                        extraStoryButton.gameObject.SetActive(false);
                    }

                    backToMainButton.gameObject.SetActive(false);
                    ChaptersButton.gameObject.SetActive(SaveSystem.HasSavedGameInSlot(1));
                    break;
                case StoryType.Ark:
                    extraStoryButton.gameObject.SetActive(false);
                    backToMainButton.gameObject.SetActive(true);
                    ChaptersButton.gameObject.SetActive(SaveSystem.HasSavedGameInSlot(ChaptersMenu.GetLastLevelChapter() + 1));
                    break;
                case StoryType.Aftermath:
                    extraStoryButton.gameObject.SetActive(false);
                    backToMainButton.gameObject.SetActive(true);
                    ChaptersButton.gameObject.SetActive(SaveSystem.HasSavedGameInSlot(ChaptersMenu.GetLastArkChapter() + 1));
                    break;
            }

            // TrySetContinue refreshes firstToFocus for the new story before SelectFirst is
            // called.
            TrySetContinue();
            SelectFirst();
        }

        public void QuitGame()
        {
            Application.Quit();
        }
    }
}
