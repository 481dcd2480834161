/*
 * Wires one level together at load: it resolves the lead and party characters from the character
 * pool and hands them and the boat to docks, scene-load areas and interactables. It subscribes to
 * static events so dock, quest, dialog and bounds events reach the boat, the joysticks and a
 * GameManager built around this component. Game state lives in a static property and is broadcast
 * through a static event. Pause requests from several panels are counted, so the earlier state
 * returns only when the last panel unpauses. Observable pickups become weapons, boosters or
 * unlocked attack actions.
 */
using VeldeFen.Highwater.BattleSystem;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.Cameras;
using VeldeFen.Highwater.Cinematics;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.Game.Realtime;
using VeldeFen.Highwater.Game.Realtime.Boat;
using VeldeFen.Highwater.Game.Realtime.Docks;
using VeldeFen.Highwater.Game.Realtime.DriveArea;
using VeldeFen.Highwater.Scenes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using VeldeFen.Highwater.Game.Realtime.Locations;
using VeldeFen.Highwater.Inputs.Joystick;
using VeldeFen.Highwater.Sound.Radio;
using PixelCrushers.DialogueSystem;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.UI.Dialog;
using VeldeFen.Highwater.UI.QuestUI;
using VeldeFen.Highwater.UI.InventoryUI;
using VeldeFen.Highwater.UI.Tutorial;
using VeldeFen.Highwater.UI;

using BaseCharacter = VeldeFen.Highwater.Game.Characters.BaseCharacter;
using VeldeFen.Highwater.Game.Realtime.ObservableItems;
using CommonObservable = VeldeFen.Highwater.Game.Realtime.ObservableItems.CommonObservable;
using VeldeFen.Highwater.Sound.Banks;

namespace VeldeFen.Highwater.Game
{
    /// <summary>
    /// Scene component whose Awake must run before any subscribed event fires, because most
    /// handlers forward to the GameManager that Awake creates.
    /// </summary>
    public class LevelManager : MonoBehaviour
    {
        [SerializeField]
        private BoatController boat;
        public BoatController Boat => boat;
        [ActorPopup]
        [SerializeField]
        private string leadCharacterId;
        /// <summary>
        /// Resolved in Awake from leadCharacterId. ChangeLeader replaces it, and the debug path in
        /// Start can fill it by scene search.
        /// </summary>
        public PlayableCharacterController LeadCharacter { get; private set; }
        [ActorPopup]
        [SerializeField]
        private List<string> partyCharacters;
        /// <summary>
        /// Companions only; the lead is kept apart and joined back in by GetAllBoatPassengers.
        /// Awake fills it from partyCharacters, and CheckTransitionConditions can remove members
        /// right after.
        /// </summary>
        public List<BaseCharacter> Party { get; } = new List<BaseCharacter>();

        [Header("Cameras")]
        [SerializeField]
        private BoatCameras boatCameras;
        public BoatCameras BoatCamera => boatCameras;
        [SerializeField]
        private List<LocalCameraTrigger> explorationCameraTriggers;
        [SerializeField]
        private JoystickControlSwitcher joystickControllSwitcher;
        [SerializeField]
        public bool startInDriving = true;

        [SerializeField]
        private List<DialogResponder> dialogResponders;
        [SerializeField]
        private FlavourDialogResponder questInfoDialogResponder;
        [SerializeField]
        private BoostersCollectionMap boostersData;
        [SerializeField]
        public WeaponsCollectionMap weaponsData;
        [SerializeField]
        private AttackActionsCollectionMap attackActionsCollectionMap;
        [SerializeField]
        private UIManager uiManager;
        [SerializeField]
        private UIManagerPC uiManagerPC;
        [SerializeField]
        private CollectablesIconData collectablesIconData;

        [Header("Level Bounds")]
        [SerializeField]
        private LevelBounds levelBounds;

        [Header("Observable")]
        [SerializeField]
        private ObservableInfoPanel observablePanel;


        [Space]
        [SerializeField]
        private List<LoadSceneArea> loadSceneAreas;
        [VariablePopup]
        [SerializeField]
        private List<string> transitionConditions;

        [SerializeField]
        private BanksMap banksMap;
        
        private GameManager gameManager;
        [SerializeField]
        private SceneLoadEvent sceneLoadEvent = new SceneLoadEvent();

        [Header("Debug")]
        [Tooltip("For testing: finds a battle in scene and start it on Start.")]
        [SerializeField]
        private bool startABattleImmediately;
        public static event Action<GameState> OnGameStateChange;
        /// <summary>
        /// Static, so it outlives the scene; Awake resets it to Realtime for every newly loaded
        /// level.
        /// </summary>
        public static GameState CurrentGameState { get; private set; }

        /// <summary>
        /// Every Interactable in the scene, inactive ones included, captured once in Awake so each
        /// gets the lead and boat references.
        /// </summary>
        List<Interactable> _collectables;
        
        /// <summary>
        /// State in force when the first pause arrived, restored when the last pause is released.
        /// </summary>
        private GameState pausedDuringState;
        /// <summary>
        /// Number of open pause requests. Only the 0 to 1 and 1 to 0 transitions change the state
        /// and Time.timeScale.
        /// </summary>
        private int pauseCounter;
        public static event Action<PlayableCharacterController> OnLeaderChanged;

        public string LeadCharacterID => leadCharacterId;

        /// <summary>
        /// Replaces the party with the given ids. Each id goes through the same pool lookup and
        /// cast as in Awake, so an id that maps to a different character type makes the cast throw.
        /// </summary>
        public void LoadPartyMembers(List<string> partyMembers)
        {
            Party.Clear();
            foreach (string memberName in partyMembers)
            {
                Party.Add((BaseCharacter)CharactersPool.GetCharacter(memberName));
            }
        }

        private void Awake()
        {
            // Bank loading for this scene starts here, and Start later unloads banks the scene
            // does not use, so both calls share the scene name and banksMap.
            AudioResourceManager.StartLoadingBanks(SceneManager.GetActiveScene().name, banksMap);
            uiManagerPC.gameObject.SetActive(true);
            CurrentGameState = GameState.Realtime;
            // Must be resolved before Boat.Initialize and the dock wiring below, which all take
            // the lead character.
            LeadCharacter = (PlayableCharacterController)CharactersPool.GetCharacter(leadCharacterId);
            foreach (string partyCharacterId in partyCharacters)
            {
                Party.Add((BaseCharacter)CharactersPool.GetCharacter(partyCharacterId));
            }
            // Created before the event subscriptions so OnNearBy, OnDockInteraction and the hint
            // helpers never run against a null manager. OnDestroy also checks it to know whether
            // Awake got this far.
            gameManager = new GameManager(this);

            Boat.Initialize(boatCameras.boatVirtualCamera, boatCameras.boatReverseVirtualCamera, LeadCharacter);
            
            // Each dock gets the boat, the lead and the camera target, and reports docking and
            // undocking back here, where passengers are moved and joysticks switched.
            LocationsPool.Docks.ForEach(dock => {
                dock.Boat = Boat;
                dock.Character = LeadCharacter;
                dock.CameraTarget = LeadCharacter.transform;
                dock.DockAndUnload += DockAndUnload;
                dock.LoadAndUndock += LoadAndUndock;
                dock.gameObject.SetActive(true);
            });

            loadSceneAreas.ForEach(dock => {
                dock.Boat = Boat;
                dock.Character = LeadCharacter;
            });
            LoadSceneArea.OnSceneLoad += LoadScene;

            Interactable.NearBy += OnNearBy;
            TransitionArea.NearBy += OnNearBy;
            TransitionArea.AreaInteraction += OnDockInteraction;
            Interactable.QuestSuccess += OnQuestCompleted;
            Interactable.OnInteractionExecute += OnInteractionExecute;

            // Level bounds are optional; when present they track the boat and trigger the
            // TurnAround coroutine on exit.
            if (levelBounds != null)
            {
                levelBounds.SetTracking(Boat);
                levelBounds.OutOfBounds += HitLevelBounds;
            }

            CommonObservable.OnAddObservable += OnAddObservable;

            // The first flag enables joystick control. The second picks driving over walking, per
            // startInDriving.
            joystickControllSwitcher.SwitchJoysticks(true, startInDriving);

            // Each responder is wired twice: once to freeze or restore characters and joysticks
            // here, once so the boat reacts to the same dialog.
            dialogResponders.ForEach(dr => {
                dr.OnDialogStarted += Dr_OnDialogStarted;
                dr.OnDialogEnded += Dr_OnDialogEnded;
                dr.OnDialogStarted += boat.OnDialogStarted;
                dr.OnDialogEnded += boat.OnDialogFinished;
            });
            _collectables = FindObjectsOfType<Interactable>(true).ToList();
            _collectables.ForEach(c => {
                c.LeadCharacter = LeadCharacter;
                c.Boat = Boat;
            });

            // Runs after Party is filled, since it may remove members from it.
            CheckTransitionConditions();
            
            SubForGameState();
        }

        private void Start()
        {
            // Debug path: starts the first BattleManager found, shows whichever UI canvas is
            // active, falling back to a scene search for the lead, and moves straight to the
            // Battle state.
            if (startABattleImmediately)
            {
                // For testing
                BattleManager battleManager = FindObjectOfType<BattleManager>();
                battleManager.StartBattle();
                if (uiManagerPC.gameObject.activeInHierarchy)
                {
                    uiManagerPC.GetComponent<Canvas>().enabled = true;
                }
                else if (uiManager.gameObject.activeInHierarchy)
                {
                    uiManager.GetComponent<Canvas>().enabled = true;
                }
                if (LeadCharacter == null)
                {
                    LeadCharacter = FindObjectOfType<PlayableCharacterController>();
                }
                GameGameStateChanged(GameState.Battle);
            }

            // Runs after Awake began loading this scene's banks, so banks from earlier scenes that
            // this scene does not use can be released.
            AudioResourceManager.UnloadUnusedBanks(SceneManager.GetActiveScene().name, banksMap);
        }

        /// <summary>
        /// These sources are static events, so the subscriptions outlive this object until
        /// UnSubForGameState removes them in OnDestroy.
        /// </summary>
        private void SubForGameState()
        {
            TransitionManager.OnGameStateChanged += GameGameStateChanged;
            CinematicPlayer.OnGameStateChanged += GameGameStateChanged;
            DialogResponder.OnGameStateChanged += GameGameStateChanged;
            CameraUI.OnGameStateChanged += GameGameStateChanged;

            IngameMenu.GamePaused += GamePaused;
            QuestMap.GamePaused += GamePaused;
            InventoryUI.GamePaused += GamePaused;
            ObservableInfoPanel.GamePaused += GamePaused;
            TutorialPanel.GamePaused += GamePaused;
            UI.CharacterInfo.GamePaused += GamePaused;

            CollectablesPanel.OnItemSelected += CollectablePanelItemSelected;
        }

        private void CollectablePanelItemSelected(ObservableSaver.ObservableDataItem obj, Sprite backgroundSprite)
        {
            observablePanel.ShowFromMenu(obj, backgroundSprite);
        }

        /// <summary>
        /// Nested pauses are counted. Example: the menu pauses (counter 0 to 1, state saved, time
        /// stopped), then the inventory pauses (1 to 2, nothing else). The inventory closes (2 to
        /// 1, still paused). The menu closes (1 to 0), so the saved state returns and timeScale
        /// goes back to 1.
        /// </summary>
        private void GamePaused(bool isPaused)
        {
            if (isPaused)
            {
                if (pauseCounter == 0)
                {
                    pausedDuringState = CurrentGameState;
                    GameGameStateChanged(GameState.GamePaused);
                    Time.timeScale = 0f;
                }
                pauseCounter++;
            }
            else
            {
                pauseCounter--;
                if (pauseCounter == 0)
                {
                    GameGameStateChanged(pausedDuringState);
                    Time.timeScale = 1f;
                }
            }
        }

        /// <summary>
        /// Listeners are called before CurrentGameState is updated, so a listener reading the
        /// property still sees the previous state.
        /// </summary>
        private void GameGameStateChanged(GameState newGameState)
        {
            OnGameStateChange?.Invoke(newGameState);
            CurrentGameState = newGameState;
            
            // Entering battle preparation in one of the three scenes matched by name tops up the
            // fixed DLC weapons and action before the battle.
            if (newGameState == GameState.PreparingForBattle)
            {
                var currentEnv = SceneManager.GetActiveScene().name;
                if (currentEnv == "DLC_Ark_Chapter_2" || currentEnv == "DLC_Ark_Chapter_3_3_Animal_Section" || currentEnv == "DLC_Ark_Chapter_5_Kitchen")
                {
                    SetupDlcInventory();
                }
            }
        }

        private void UnSubForGameState()
        {
            TransitionManager.OnGameStateChanged -= GameGameStateChanged;
            CinematicPlayer.OnGameStateChanged -= GameGameStateChanged;
            DialogResponder.OnGameStateChanged -= GameGameStateChanged;
            CameraUI.OnGameStateChanged -= GameGameStateChanged;

            IngameMenu.GamePaused -= GamePaused;
            QuestMap.GamePaused -= GamePaused;
            InventoryUI.GamePaused -= GamePaused;
            ObservableInfoPanel.GamePaused -= GamePaused;
            TutorialPanel.GamePaused -= GamePaused;
            UI.CharacterInfo.GamePaused -= GamePaused;

            CollectablesPanel.OnItemSelected -= CollectablePanelItemSelected;
        }

        /// <summary>
        /// Instance-specific unsubscriptions run only when Awake got as far as creating the
        /// GameManager. The static and state subscriptions are removed in every case, and the undo
        /// history is cleared with the level.
        /// </summary>
        private void OnDestroy()
        {
            if (gameManager != null)
            {
                LocationsPool.Docks.ForEach(dock => {
                    dock.DockAndUnload -= DockAndUnload;
                    dock.LoadAndUndock -= LoadAndUndock;
                });
                loadSceneAreas.ForEach(dock => {
                    dock.Boat = Boat;
                    dock.Character = LeadCharacter;
                });
                LoadSceneArea.OnSceneLoad -= LoadScene;


                Interactable.NearBy -= OnNearBy;
                TransitionArea.NearBy -= OnNearBy;
                TransitionArea.AreaInteraction -= OnDockInteraction;
                Interactable.QuestSuccess -= OnQuestCompleted;
                Interactable.OnInteractionExecute -= OnInteractionExecute;

                if (levelBounds != null)
                {
                    levelBounds.OutOfBounds -= HitLevelBounds;
                }

                dialogResponders.ForEach(dr => {
                    dr.OnDialogStarted -= Dr_OnDialogStarted;
                    dr.OnDialogEnded -= Dr_OnDialogEnded;
                    dr.OnDialogStarted -= boat.OnDialogStarted;
                    dr.OnDialogEnded -= boat.OnDialogFinished;
                });
            }

            CommonObservable.OnAddObservable -= OnAddObservable;
            BattleSystem.UndoSystem.UndoManager.ClearHistory();
            UnSubForGameState();
        }

        /// <summary>
        /// For each listed variable that controls a character, a false variable with that character
        /// in the party removes it from Party and hides its object. Otherwise the guard id also
        /// checked in AddToParty is kept in the party with following turned off.
        /// </summary>
        private void CheckTransitionConditions()
        {
            foreach (string convoTitle in transitionConditions)
            {
                if (TransitionArea.CharacterTransitionConditions.ContainsKey(convoTitle))
                {
                    string characterId = TransitionArea.CharacterTransitionConditions[convoTitle];
                    BaseCharacter partyMember = Party.Find(p => p.GetCharacterId() == characterId);
                    if (!DialogueLua.GetVariable(convoTitle).asBool && partyMember != null)
                    {
                        Party.Remove(partyMember);
            
                        partyMember.gameObject.SetActive(false);
                        continue;
                    }
                    
                    if (partyMember != null && partyMember.GetCharacterId() == "Enemy/Suicidal Guard")
                    {
                        partyMember.ShouldFollow = false;
                    }
                }
            }
        }


        private void OnNearBy(IInteractable interactable, bool isNear)
        {
            gameManager.NearBy(interactable, isNear);
        }

        /// <summary>
        /// Before the area's quests are done, only the boat or character being in the dock area
        /// shows the current quest's conversation; any other status does nothing. Once the quests
        /// are done every interaction goes to the GameManager.
        /// </summary>
        private void OnDockInteraction(TransitionArea interactable, string message, DockingStatus? dockItem)
        {
            if (!interactable.AreQuestsDone() && (dockItem == DockingStatus.BoatInDockArea || dockItem == DockingStatus.CharacterInDockArea))
            {
                ShowQuestInfoConversation(interactable.currentQuest.conversation);
            }
            else if (interactable.AreQuestsDone())
            {
                gameManager.OnDockInteraction(message, dockItem);
            }
        }

        public void ShowQuestInfoConversation(string conversation)
        {
            questInfoDialogResponder.StartDialogManually(conversation);
        }

        /// <summary>
        /// Finds the conversation by title in the default dialogue database, then the entry whose
        /// text matches. If either lookup fails, the id falls back to 0 and the dialog starts from
        /// that entry.
        /// </summary>
        private void OnQuestCompleted(QuestConversationItem questConversationItem)
        {
            HideHint();
            if (questConversationItem.conversation != string.Empty)
            {   
                int entryId = DialogueManager.databaseManager.DefaultDatabase.conversations
                    .Find((c) => { return c.Title == questConversationItem.conversation; })?
                    .dialogueEntries.Find((e) => { return e.DialogueText == questConversationItem.entry; })?
                    .id ?? default;
                questInfoDialogResponder.StartDialogManually(questConversationItem.conversation, entryId);
            }
        }

        private void OnInteractionExecute(Interactable interactable)
        {
            HideHint();
            // Attack-action observables that skip the info panel unlock their action at once; the
            // others go through CloseObservable when the panel is dismissed.
            if (interactable is AttackActionObservable aao && !aao.shouldShowPanel)
            {
                AddActionItem(aao.actionAlias);
            }
        }

        /// <summary>
        /// The button stays visible only when keepButton is true; every caller here uses the
        /// default false.
        /// </summary>
        private void HideHint(bool keepButton = false)
        {
            gameManager.HideHint();
            gameManager.ShowInteractingButton(keepButton);
        }

        /// <summary>
        /// Passengers come from GetAllBoatPassengers, lead first. The joysticks then switch from
        /// driving to walking, and LoadAndUndock does the reverse.
        /// </summary>
        private void DockAndUnload(IDock dock)
        {
            Boat.DockAndUnload(dock, GetAllBoatPassengers());
            joystickControllSwitcher.SwitchJoysticks(true, false);
        }

        private void LoadAndUndock(IDock dock)
        {
            Boat.LoadAndUndock(dock, GetAllBoatPassengers());
            joystickControllSwitcher.SwitchJoysticks(true, true);
        }

        public void Undock(Dock dock)
        {
            LoadAndUndock(dock);
        }

        public void Dock(Dock dock)
        {
            DockAndUnload(dock);
        }

        /// <summary>
        /// Control is disabled and the GameManager told before the event fires. The actual load is
        /// left to whatever is bound to sceneLoadEvent.
        /// </summary>
        private void LoadScene(string sceneName)
        {
            joystickControllSwitcher.SwitchJoysticks(false, false);
            gameManager.OnSceneLoading();
            sceneLoadEvent.Invoke(sceneName);
        }

        /// <summary>
        /// Single-mode load through Unity's SceneManager replaces the current scene, so this object
        /// is destroyed and OnDestroy runs.
        /// </summary>
        public void ResetScene(string sceneName)
        {
            SceneManager.LoadScene(sceneName);
        }

        public List<CompanionCharacterController> GetCompanionCharacters()
        {
            // The `as` cast keeps one entry per party member, so a member that is not a companion
            // controller appears as null in the result.
            return Party.Select(p => p as CompanionCharacterController).ToList();
        }
        public void Quit()
        {
            Application.Quit();
        }

        private void HitLevelBounds()
        {
            StartCoroutine(TurnAround());
        }

        /// <summary>
        /// Raises the event directly instead of calling GameGameStateChanged, so CurrentGameState
        /// keeps its earlier value while listeners see Cinematic, then Realtime once the
        /// GameManager's turn-around coroutine finishes.
        /// </summary>
        private IEnumerator TurnAround()
        {
            RadioPlayer.Instance.ShouldSkippNextPause();
            OnGameStateChange?.Invoke(GameState.Cinematic);
            yield return StartCoroutine(gameManager.TurnAround(levelBounds, boat));
            OnGameStateChange?.Invoke(GameState.Realtime);
        }

        /// <summary>
        /// Disables joysticks, puts the lead and every party member into dialog mode, and stops the
        /// boat.
        /// </summary>
        private void Dr_OnDialogStarted()
        {
            joystickControllSwitcher.SwitchJoysticks(false, false);
            LeadCharacter.OnDialogActionStart();
            Party.ForEach(p => {
                p.OnDialogActionStart();
            });
            Boat.Stop();
        }

        private void Dr_OnDialogEnded()
        {
            // Joysticks return to the mode given by startInDriving, not to whichever mode was in
            // use when the dialog began.
            joystickControllSwitcher.SwitchJoysticks(true, startInDriving);
            LeadCharacter.OnDialogActionEnd();
            Party.ForEach(p => {
                p.OnDialogActionEnd();
            });
        }

        #region Observable
        /// <summary>
        /// Does nothing unless the panel exists and is showing. The observed item is checked as a
        /// weapon first, then as a booster, and only if neither matches is its action alias
        /// unlocked. The panel is closed in each of the three cases.
        /// </summary>
        public void CloseObservable()
        {
            if (observablePanel == null || !observablePanel.IsShowing())
            {
                return;
            }

            WeaponInventoryDedicated weaponToCreate = weaponsData.GetWeapon(observablePanel.ObservableItem);
            if (weaponToCreate != null)
            {
                Inventory.instance.AddToInventory(weaponToCreate, true);
                observablePanel.Close();
                return;
            }

            BoosterInventoryDedicated boosterToCreate = boostersData.GetBooster(observablePanel.ObservableItem);
            if (boosterToCreate != null)
            {
                Inventory.instance.AddToInventory(boosterToCreate, true);
                observablePanel.Close();
                return;
            }

            AddActionItem(observablePanel.ObservableActionAlias);
            observablePanel.Close();
        }
        #endregion Observable

        #region Battle Items
        /// <summary>
        /// Each lookup can fail silently: an unknown alias, an unknown character or an action type
        /// not found on the unit all leave things unchanged. Only a full match activates the
        /// action, creates it on the unit and saves the game.
        /// </summary>
        private void AddActionItem(string alias)
        {
            AttackActionItem item = attackActionsCollectionMap.GetItem(alias);
            if (item != null)
            {
                ICharacter character = CharactersPool.GetCharacter(item.CharacterId);
                if (character != null)
                {
                    AttackActionTypeDedicated attackAction = character?.Unit.AttackActionsType.FirstOrDefault(a => a.alias.Equals(item.ActionAlias));
                    if (attackAction != null)
                    {
                        attackAction.IsActive = true;
                        character.Unit.CreateAttackAction(attackAction);
                        SaveSystemValues.SaveGame();
                    }
                }
            }
        }
        #endregion Battle Items

        public void AddToParty(BaseCharacter character)
        {
            // The guard character joins only when the Lua variable "SuicidalInParty" is true.
            // Every other character is added, and is seated right away if the lead is already
            // aboard.
            if (!DialogueLua.GetVariable("SuicidalInParty").asBool && character.GetCharacterId() == "Enemy/Suicidal Guard") return;
            Party.Add(character);
            if (LeadCharacter.IsInBoat())
            {
                Boat.AddCharacterToSeat(character);
            }
        }

        public void AddToParty(string characterName)
        {
            BaseCharacter character = CharactersPool.GetCharacter(characterName) as BaseCharacter;
            AddToParty(character);
        }

        public void RemoveFromParty(BaseCharacter character)
        {
            Party.Remove(character);
            // Also drops the id from the serialized list, so the removal carries over to anything
            // that reads partyCharacters later.
            partyCharacters.Remove(character.GetCharacterId());
        }

        /// <summary>
        /// Builds a new list each call, lead first, then party in order. Example: a lead and two
        /// companions give three passengers.
        /// </summary>
        public List<BaseCharacter> GetAllBoatPassengers()
        {
            List<BaseCharacter> allBoatPassengers = new List<BaseCharacter>() { LeadCharacter };
            allBoatPassengers.AddRange(Party);
            return allBoatPassengers;
        }

        /// <summary>
        /// Each of three fixed party members gets one weapon if it is not already in their
        /// inventory. For the second member every crowbar is removed whether or not the rifle was
        /// already there. The camera action is unlocked on every call.
        /// </summary>
        private void SetupDlcInventory()
        {
            WeaponInventoryDedicated fishingRodWeaponItem = weaponsData.GetWeapon(ObservableItem.FishingRod);

            //Nikos getting fishing rod
            bool foundFishingRodOnInventory = false;
            foreach (var weapon in Inventory.instance.GetCharacterInventory("Party/Nikos").weaponItems)
            {
                if (weapon.Weapon == WeaponItemType.FishingRod)
                {
                    foundFishingRodOnInventory = true;
                    break;
                }
            }
            if (!foundFishingRodOnInventory)
            {
                Inventory.instance.AddToUnitInventory("Party/Nikos", fishingRodWeaponItem);
            }

            bool foundAk47OnInventory = false;
            AddActionItem("Camera");

            WeaponInventoryDedicated ak47 = weaponsData.GetWeapon(ObservableItem.AK47);
            var characterItems = Inventory.instance.GetCharacterInventory("Party/Rimbaud");
            foreach (var weapon in characterItems.weaponItems)
            {
                if (weapon.Weapon == WeaponItemType.Ak47)
                {
                    characterItems.weaponItems.RemoveAll(w => w.Weapon == WeaponItemType.Crowbar);
                    foundAk47OnInventory = true;
                    break;
                }
            }
            if (!foundAk47OnInventory)
            {
                characterItems.weaponItems.RemoveAll(w => w.Weapon == WeaponItemType.Crowbar);
                Inventory.instance.AddToUnitInventory("Party/Rimbaud", ak47);
            }

            bool foundCrossbowOnInventory = false;

            WeaponInventoryDedicated crossbow = weaponsData.GetWeapon(ObservableItem.Crossbow);
            foreach (var weapon in Inventory.instance.GetCharacterInventory("Party/Laura").weaponItems)
            {
                if (weapon.Weapon == WeaponItemType.Crossbow)
                {
                    foundCrossbowOnInventory = true;
                    break;
                }
            }
            if (!foundCrossbowOnInventory)
            {
                Inventory.instance.AddToUnitInventory("Party/Laura", crossbow);
            }
        }

        /// <summary>
        /// The old leader always moves into Party and the new one is taken out of it. Listeners are
        /// told, and the exploration camera triggers are pointed at the new leader's transform.
        /// </summary>
        public void ChangeLeader(PlayableCharacterController character)
        {
            PlayableCharacterController oldLeadNewCompanion = LeadCharacter;
            LeadCharacter = character;
            if (Party.Contains(character))
            {
                Party.Remove(character);
            }
            Party.Add(oldLeadNewCompanion);
            OnLeaderChanged?.Invoke(character);
            explorationCameraTriggers?.ForEach(t => t.ChangeObjectToTriggerCamera(false, LeadCharacter.transform));
        }

        /// <summary>
        /// Records the observable together with the booster total and the book and newspaper counts
        /// from the icon data.
        /// </summary>
        private void OnAddObservable(CommonObservable commonObservable)
        {
            ObservableSaver.AddItem(commonObservable, boostersData.Data.Count,
                collectablesIconData.BookCount, collectablesIconData.NewspaperCount);
        }
    }
}
