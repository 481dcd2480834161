/*
 * Drives the battle HUD. It attaches to a BattleManager when one announces battle start and
 * subscribes its handlers to that manager's events. Those unit, turn, action and prop-activation
 * events become panel visibility, action-group contents, camera focus, sounds and tutorial steps.
 * Player input arrives through the public methods such as Confirm, Select, Deselect,
 * SelectCharacter and SwitchActions, and is forwarded to the battle manager. Canvas clicks are
 * gated by enabling and disabling the GraphicRaycaster around animations and tutorial pauses. The
 * battleManager reference set in BattleStarted is shared by most handlers, and its subscriptions
 * are removed when the result screen closes or the object is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.UndoSystem;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Graphics;
using VeldeFen.Highwater.Sound;
using VeldeFen.Highwater.UI.Elements;
using VeldeFen.Highwater.UI.GridHandler;
using VeldeFen.Highwater.UI.Tutorial;
using VeldeFen.Library.Localization;
using FMODUnity;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using static VeldeFen.Highwater.BattleSystem.TBPlayer;
using static VeldeFen.Highwater.UI.Tutorial.TutorialData;

namespace VeldeFen.Highwater.UI
{
    /// <summary>
    /// Besides driving the HUD, this class is itself one of the tutorial elements:
    /// SetupTutorialElements adds this instance, and GetTutorialTarget resolves the switch and skip
    /// buttons for the tutorial.
    /// </summary>
    public class UIManager : UIManagerBase
    {
        /// <summary>
        /// Passed once to LocalizationManager.Instance.InitializeLocalization in Awake.
        /// </summary>
        [SerializeField] private LocalizationSettings localization;

        /// <summary>
        /// The switch button's parent object is what gets shown and hidden, and the parent's
        /// Animator carries the Open flag. SwitchActions(bool) refuses a phase flip while this
        /// button is inactive.
        /// </summary>
        [SerializeField] private Button switchActions;
        /// <summary>
        /// Only visible when god mode is on, the caller passes true and it is the human turn; see
        /// OnGodModeChange.
        /// </summary>
        [SerializeField] private Button skipBattle;
        /// <summary>
        /// While this button is visible, SwitchActions() performs an undo instead of switching
        /// phases.
        /// </summary>
        [SerializeField] private Button undoMove;
        
        /// <summary>
        /// Holds the Animator that slides the action bar in and out. It is activated on battle
        /// start and deactivated when a game result arrives.
        /// </summary>
        [SerializeField] private GameObject unitActionPanel;
        /// <summary>
        /// Carries the GameresultScreen component that DelayGameOverScreen configures and
        /// ShowInventory queries.
        /// </summary>
        [SerializeField] private GameObject gameResultPanel;

        [SerializeField] private ChangeTurnIndicator changeTurnIndicator;
        [SerializeField] private ActionGroupSelection moveActionsGroup;
        [SerializeField] private ActionGroupSelection attackActionsGroup;
        [SerializeField] private ActionGroupSelection activateActions;
        /// <summary>
        /// FormerlySerializedAs keeps scene references that were saved under the older field name,
        /// so renaming the field did not unlink the group.
        /// </summary>
        [SerializeField, FormerlySerializedAs("inventoryActionGroup")] private ActionGroupSelection boosterActionGroup;
        [SerializeField] private CharacterSwitcher characterSwitcher;
        [SerializeField] private EnemyPanel enemyPanel;
        [SerializeField] private PropTriggers propTriggers;
        [SerializeField] private CharacterInfo characterInfo;
        [SerializeField] private PropInfo propInfo;
        [SerializeField] private InfoWindow infoWindow;
        [SerializeField] private LevelGoalInfo levelGoalInfo;
        [SerializeField] private TraitTriggerUI traitTriggerUI;

        [SerializeField] private Button boosterButton;

        /// <summary>
        /// Written by SetActionActivateIsPossible; PlayerActionChanged reads it to decide whether
        /// entering a non-move phase should also present prop activators.
        /// </summary>
        private bool isActivateActionPossible;

        /// <summary>
        /// Fetched from unitActionPanel in Awake; ShowActionBar drives it.
        /// </summary>
        private Animator actionBarAnimator;
        /// <summary>
        /// Animator parameter hashes are computed once. _SHOW moves the action bar, _OPEN belongs
        /// to the switch button's parent, and _IS_SHOWING_PLAYER_PANEL names the state whose end
        /// ShowActionBar waits for before re-enabling clicks.
        /// </summary>
        private static readonly int _SHOW = Animator.StringToHash("Show");
        private static readonly int _OPEN = Animator.StringToHash("Open");
        private static readonly int _IS_SHOWING_PLAYER_PANEL = Animator.StringToHash("action_bar_show");

        /// <summary>
        /// Both events are static and carry the selected action's title. They fire only after a
        /// selection has been passed to the battle manager.
        /// </summary>
        public static event Action<string> OnActionSelected;
        public static event Action<string> OnMoveTypeSelected;
        /// <summary>
        /// Set by SwitchActions(bool) before it changes phase. The next PlayerActionChanged reads
        /// it once and clears it: while set, the switch bar stays visible in the attack phase and
        /// the undo button stays hidden.
        /// </summary>
        private bool actionManuallySwitched;

        [SerializeField] private TutorialPanel tutorialPanel;

        /// <summary>
        /// Created in Awake. It receives node selections from the battle manager and shares the
        /// info window; Select sets its shouldIgnoreNextInfo flag.
        /// </summary>
        private GridInfo gridInfo;

        /// <summary>
        /// Its enabled flag is the only click gate used here: BlockClick turns it off and
        /// UnBlockClick turns it on.
        /// </summary>
        [SerializeField] private GraphicRaycaster graphicRaycaster;

        /// <summary>
        /// Position in battleManager.TutorialDataList. It is reset to 0 on each battle start and
        /// advanced by every ShowTutorial call.
        /// </summary>
        private int tutorialIndex;

        private CombatUISounds combatUISounds;

        /// <summary>
        /// A single list instance that is rebuilt by SetupTutorialElements and patched with a
        /// target tile by OnTutorialItemPrepare. The same instance is handed to tutorialPanel.
        /// </summary>
        private readonly List<ITutorialElement> _tutorialElements = new List<ITutorialElement>();

        private void Awake()
        {
            tutorialIndex = 0;
            // Clicks start enabled here; BattleStarted blocks them again until the action bar or
            // tutorial path re-enables them.
            UnBlockClick();
            gridInfo = new GridInfo();

            LocalizationManager.Instance.InitializeLocalization(localization);
            // Canvas visibility follows the global game state from here on; see
            // GameGameStateChanged.
            LevelManager.OnGameStateChange += GameGameStateChanged;

            // The turn indicator reports when it has closed so the action bar can open on human
            // turns.
            changeTurnIndicator.OnIndicatorClosed += OnChangeTurnIndicatorClosed;
            characterSwitcher.OnNextUnit += SetNextPlayerUnit;
            characterSwitcher.OnPreviousUnit += SetPreviousPlayerUnit;
            characterInfo.OnClose += OnCloseCharacterInfo;

            actionBarAnimator = unitActionPanel.GetComponent<Animator>();

            propTriggers.OnShowActivateActions += ShowActivateActions;
            propTriggers.OnHideActivateActions += HideActivateActions;

            // All four action groups and gridInfo share one info window, so showing info from any
            // of them replaces whatever another group had shown.
            attackActionsGroup.ShowInfo = infoWindow.SetUpInfo;
            moveActionsGroup.ShowInfo = infoWindow.SetUpInfo;
            boosterActionGroup.ShowInfo = infoWindow.SetUpInfo;
            activateActions.ShowInfo = infoWindow.SetUpInfo;
            
            attackActionsGroup.HideInfo = infoWindow.Hide;
            moveActionsGroup.HideInfo = infoWindow.Hide;
            boosterActionGroup.HideInfo = infoWindow.Hide;
            activateActions.HideInfo = infoWindow.Hide;

            gridInfo.ShowInfo = infoWindow.SetUpInfo;

            // Must exist before BattleStarted runs, because SubscribeToBattle binds combatUISounds
            // methods directly as event handlers.
            combatUISounds = new CombatUISounds();
            
            tutorialPanel.OnMandatoryAction += OnActionFromTutorial;
            tutorialPanel.OnLongAction += OnLongActionFromTutorial;
            tutorialPanel.OnItemPrepare += OnTutorialItemPrepare;

            characterSwitcher.SetCombatUISound(combatUISounds);

            // Subscribed last, so every dependency set up above is ready when a battle starts.
            BattleManager.BattleStarted += BattleStarted;
        }

        /// <summary>
        /// Called from ShowTutorial before each tutorial step. Clearing first drops any tile added
        /// by OnTutorialItemPrepare for a previous step. battleManager must already be set, which
        /// holds because tutorials run only after BattleStarted.
        /// </summary>
        private void SetupTutorialElements()
        {
            _tutorialElements.Clear();
            _tutorialElements.Add(moveActionsGroup);
            _tutorialElements.Add(attackActionsGroup);
            _tutorialElements.Add(enemyPanel);
            _tutorialElements.Add(characterSwitcher);
            _tutorialElements.Add(this);
            _tutorialElements.Add(battleManager);
        }

        /// <summary>
        /// Undoes the subscriptions made in Awake, BattleStarted and DelayGameOverScreen. Removing
        /// a handler that was never added is a no-op for C# events, so the GameresultScreen line is
        /// harmless when no result was shown.
        /// </summary>
        private void OnDestroy()
        {
            BattleManager.BattleStarted -= BattleStarted;
            LevelManager.OnGameStateChange -= GameGameStateChanged;
            GameresultScreen.OnGameResult -= OnGameOverScreenClose;

            tutorialPanel.OnMandatoryAction -= OnActionFromTutorial;
            tutorialPanel.OnItemPrepare -= OnTutorialItemPrepare;
            tutorialPanel.OnLongAction -= OnLongActionFromTutorial;
            characterSwitcher.OnNextUnit -= SetNextPlayerUnit;
            characterSwitcher.OnPreviousUnit -= SetPreviousPlayerUnit;
            characterInfo.OnClose -= OnCloseCharacterInfo;

            // battleManager is null if no battle ever started. Touching its events would then
            // throw, so the unsubscribe is guarded.
            if (battleManager != null)
            {
                UnSubscribeFromBattle();
                battleManager = null;
            }

            // Stops every combat sound so none keeps playing after the HUD is gone.
            combatUISounds?.StopAllSounds();
        }

        /// <summary>
        /// Closing the character info opened by a tutorial long action resumes the suspended
        /// tutorial after half a second.
        /// </summary>
        private void OnCloseCharacterInfo(UIPanel obj)
        {
            StartCoroutine(ResumeTutorial(null, 0.5f));
        }

        /// <summary>
        /// Entry point for each battle. It stores the manager, resets the tutorial position, binds
        /// all battle events, builds health bars and the enemy list, and starts music. Clicks are
        /// then blocked until the first turn's UI is shown.
        /// </summary>
        private void BattleStarted(BattleManager battleStarting)
        {
            battleManager = battleStarting;

            unitActionPanel.SetActive(true);

            tutorialIndex = 0;

            SubscribeToBattle();
            SetupHelathbarController();
            // The argument is ignored by SetupEnemyPanel, which always rebuilds from all players,
            // so null is fine here.
            SetupEnemyPanel(null);

            BlockClick();

            SetupGodMode();

            combatUISounds.GridFadeIn();

            combatUISounds.StartBattle(battleManager.specialMusic);
        }

        /// <summary>
        /// Multicast delegates run in subscription order, so the OnUnitChanged handlers run as
        /// ClearActivators, SetMoveActions, SetAttackActions, SetBoosterActions,
        /// ShowUnitInformation, OnUnitChanged. For OnUnitCreated, the enemy panel updates before
        /// the HP bar. Any change here must be mirrored in UnSubscribeFromBattle.
        /// </summary>
        private void SubscribeToBattle()
        {
            battleManager.OnGameResult += ShowGameResult;
            battleManager.OnGameResult += HideLevelGoal;
            battleManager.OnGameResult += combatUISounds.EndBattle;
            battleManager.OnUnitChanged += ClearActivators;
            battleManager.OnUnitChanged += SetMoveActions;
            battleManager.OnUnitChanged += SetAttackActions;
            battleManager.OnUnitChanged += SetBoosterActions;
            battleManager.OnUnitChanged += ShowUnitInformation;
            battleManager.OnUnitChanged += OnUnitChanged;
            battleManager.onAttackListChanged += SetHumanAttackActions;
            battleManager.onMoveActionsListChanged += SetHumanMoveActions;
            battleManager.OnPlayerActionChanged += PlayerActionChanged;
            battleManager.onActionActivateIsPossible += SetActionActivateIsPossible;
            battleManager.OnPlayerTurnStarted += PlayerTurnChanged;
            battleManager.OnCurrentTargetSet += OnUnitTargetSet;
            battleManager.OnUnitCreated += SetupEnemyPanel;
            battleManager.OnUnitCreated += OnUnitCreatedHpBar;
            battleManager.ResetUnit += ResetUnitTurn;
            // Pre-movement and pre-action share one handler that hides the bar; post-movement,
            // post-action and skip share one that brings it back.
            battleManager.OnPreMovement += BattleManager_OnPreAction;
            battleManager.OnPreAction += BattleManager_OnPreAction;
            battleManager.OnPostMovement += BattleManager_OnPostAction;
            battleManager.OnPostAction += BattleManager_OnPostAction;
            battleManager.OnSkip += BattleManager_OnPostAction;
            battleManager.OnUnitTargetChanged += TargetUnit;
            battleManager.EnemyUnitClicked += enemyPanel.CurrentEnemyPlayer;
            battleManager.OnAttackItemRemoved += OnAttackItemRemoved;
            battleManager.OnPressAndHoldNode += DisplayObjectInfo;
            battleManager.OnBuffChange += OnBuffChange;
            battleManager.OnTraitChange += OnTraitChange;
            battleManager.OnGridDeselected += OnGridDeselected;
            battleManager.OnNodeSelected += gridInfo.OnNodeSelected;
            battleManager.OnLevelGoalSet += UpdateLevelGoal;
            battleManager.OnNodeSelected += combatUISounds.TileTouchUp;
            battleManager.OnTraitActivated += traitTriggerUI.TriggerTrait;
        }

        /// <summary>
        /// Must remove exactly the handlers SubscribeToBattle added. A handler left behind would
        /// keep the manager calling into this object after the result screen closes.
        /// </summary>
        private void UnSubscribeFromBattle()
        {
            battleManager.OnGameResult -= ShowGameResult;
            battleManager.OnGameResult -= HideLevelGoal;
            battleManager.OnGameResult -= combatUISounds.EndBattle;
            battleManager.OnUnitChanged -= ClearActivators;
            battleManager.OnUnitChanged -= SetMoveActions;
            battleManager.OnUnitChanged -= SetAttackActions;
            battleManager.OnUnitChanged -= SetBoosterActions;
            battleManager.OnUnitChanged -= ShowUnitInformation;
            battleManager.OnUnitChanged -= OnUnitChanged;
            battleManager.onAttackListChanged -= SetHumanAttackActions;
            battleManager.onMoveActionsListChanged -= SetHumanMoveActions;
            battleManager.OnPlayerActionChanged -= PlayerActionChanged;
            battleManager.onActionActivateIsPossible -= SetActionActivateIsPossible;
            battleManager.OnPlayerTurnStarted -= PlayerTurnChanged;
            battleManager.OnCurrentTargetSet -= OnUnitTargetSet;
            battleManager.OnUnitCreated -= SetupEnemyPanel;
            battleManager.OnUnitCreated -= OnUnitCreatedHpBar;
            battleManager.ResetUnit -= ResetUnitTurn;
            battleManager.OnPreMovement -= BattleManager_OnPreAction;
            battleManager.OnPreAction -= BattleManager_OnPreAction;
            battleManager.OnPostMovement -= BattleManager_OnPostAction;
            battleManager.OnPostAction -= BattleManager_OnPostAction;
            battleManager.OnSkip -= BattleManager_OnPostAction;
            battleManager.OnUnitTargetChanged -= TargetUnit;
            battleManager.EnemyUnitClicked -= enemyPanel.CurrentEnemyPlayer;
            battleManager.OnAttackItemRemoved -= OnAttackItemRemoved;
            battleManager.OnPressAndHoldNode -= DisplayObjectInfo;
            battleManager.OnBuffChange -= OnBuffChange;
            battleManager.OnTraitChange -= OnTraitChange;
            battleManager.OnGridDeselected -= OnGridDeselected;
            battleManager.OnNodeSelected -= gridInfo.OnNodeSelected;
            battleManager.OnLevelGoalSet -= UpdateLevelGoal;
            battleManager.OnNodeSelected -= combatUISounds.TileTouchUp;
            battleManager.OnTraitActivated -= traitTriggerUI.TriggerTrait;
        }

        /// <summary>
        /// PlayerTurnChanged passes true on human turns and false on AI turns. For example, god
        /// mode on with a human turn shows the button, and any false input hides it.
        /// </summary>
        private void OnGodModeChange(bool activate)
        {
            skipBattle.gameObject.SetActive(IngameMenu.godMode && activate && isHumanTurn);
        }

        /// <summary>
        /// SkipBattle removes this subscription again once used.
        /// </summary>
        private void SetupGodMode()
        {
            IngameMenu.OnGodMode += OnGodModeChange;
        }

        /// <summary>
        /// Ends the battle by killing every unit owned by any non-human player, then hides the skip
        /// button and drops the god-mode subscription.
        /// </summary>
        public void SkipBattle()
        {
            // ToList materializes all target units before KillUnit runs, so a kill that alters a
            // player's units collection does not disturb the iteration.
            battleManager.Players.Where(p => p is not TBPlayerHuman).ToList().SelectMany(p => p.units).ToList().ForEach(u => u.KillUnit(false));
            OnGodModeChange(false);
            IngameMenu.OnGodMode -= OnGodModeChange;
            battleManager.OnBattleStarted -= SetupGodMode;
        }

        /// <summary>
        /// The click sound plays before UndoManager.Undo so it is heard even if the undo changes
        /// the UI.
        /// </summary>
        public void UndoMove()
        {
            combatUISounds.UndoMoveClick();
            UndoManager.Undo();
        }

        private void HideLevelGoal(bool obj)
        {
            levelGoalInfo.HideLevelGoal();
        }

        /// <summary>
        /// Forwards the goal and its accompanying number unchanged to the goal panel.
        /// </summary>
        private void UpdateLevelGoal(LevelGoal arg1, int arg2)
        {
            levelGoalInfo.SetLevelGoal(arg1, arg2);
        }

        /// <summary>
        /// When the grid loses its selection, the info window falls back to whichever group still
        /// has a selection. The priority is move, then attack, then booster; with none selected,
        /// the window is hidden.
        /// </summary>
        private void OnGridDeselected()
        {
            if (moveActionsGroup.HasSelectedAction())
            {
                moveActionsGroup.ShowSelectedInfo();
                return;
            }

            if (attackActionsGroup.HasSelectedAction())
            {
                attackActionsGroup.ShowSelectedInfo();
                return;
            }

            if (boosterActionGroup.HasSelectedAction())
            {
                boosterActionGroup.ShowSelectedInfo();
                return;
            }

            infoWindow.Hide();
        }

        /// <summary>
        /// Press-and-hold opens character info only for units; other active objects such as props
        /// are ignored.
        /// </summary>
        public void DisplayObjectInfo(IActiveObject obj)
        {
            if (obj is Unit unit)
            {
                characterInfo.ShowForCharacter(unit.CharacterId, unit.AttackActions, unit.TraitsType, unit.TemporaryTraits);
            }
        }

        public void ShowObjective()
        {
            levelGoalInfo.OpenClose();
        }

        /// <summary>
        /// Only the Battle state shows the canvas, with one exception: pausing while the canvas is
        /// visible leaves it visible. For example, Battle enables it, GamePaused then returns
        /// early, and any other state disables it.
        /// </summary>
        private void GameGameStateChanged(GameState gameState)
        {
            if (TryGetComponent<Canvas>(out var canvas))
            {
                if (canvas.enabled && gameState == GameState.GamePaused) return;
                canvas.enabled = gameState == GameState.Battle;
            }
        }

        /// <summary>
        /// The unit argument is not used; every pre-action hides the bar the same way.
        /// </summary>
        private void BattleManager_OnPreAction(IUnit unit)
        {
            BattleManager_OnAction(true);
        }

        private void BattleManager_OnPostAction(IUnit unit)
        {
            BattleManager_OnAction(false);
        }

        /// <summary>
        /// When an action starts, the action bar and prop triggers are hidden. When it ends, both
        /// return only if some human unit is still selectable with more than zero health points;
        /// otherwise they stay hidden and ShowActionBar leaves clicks blocked.
        /// </summary>
        private void BattleManager_OnAction(bool startAction)
        {
            if (startAction)
            {
                ShowActionBar(false);
                propTriggers.gameObject.SetActive(false);
                return;
            }

            if (battleManager.GetHumanPlayer().units.Find(p => p.CanBeSelected() && p.GetHealthPoints() > 0) != null)
            {
                ShowActionBar(true, UnBlockClick);
                propTriggers.gameObject.SetActive(true);
            }
            else
            {
                ShowActionBar(false);
                propTriggers.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Rebuilds every health bar from scratch: bars for all units of all players, then bars for
        /// the board's attackable props. RemoveAll runs first so a second battle does not stack
        /// bars.
        /// </summary>
        private void SetupHelathbarController()
        {
            List<Unit> all = new();
            foreach (var player in battleManager.Players)
            {
                foreach (var unit in player.units)
                {
                    all.Add(unit);
                }
            }

            healthbars.RemoveAll();
            healthbars.Setup(all);
            healthbars.Setup(battleManager.AttackableProps());
        }

        // Don't add new subscription to OnUnitCreated because the order of subs is important
        public void OnUnitCreatedHpBar(Unit unit)
        {
            healthbars.AddUnitHPBar(unit);
        }

        /// <summary>
        /// Only the human side's turn opens the action bar. onFinish is passed to ShowActionBar so
        /// the indicator's continuation runs after the bar animation and click unblock.
        /// </summary>
        private void OnChangeTurnIndicatorClosed(bool isMyTurn, Action onFinish)
        {
            if (isMyTurn)
            {
                ShowActionBar(true, onFinish);
                propTriggers.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Last turn owner reported by PlayerTurnChanged; OnGodModeChange needs it to show the skip
        /// button only on human turns.
        /// </summary>
        private bool isHumanTurn;

        /// <summary>
        /// Waits for any running tutorial to resume, then switches the HUD for the new turn owner
        /// and plays the turn indicator. SetTurn receives two callbacks: the first reports the
        /// player UI as shown and advances the tutorial, and the second plays the turn-start sound.
        /// </summary>
        private void PlayerTurnChanged(bool isHuman, Action onPlayerUIShown)
        {
            isHumanTurn = isHuman;
            StartCoroutine(ResumeTutorial(() =>
            {
                if (!isHuman)
                {
                    OnGodModeChange(false);
                    // UnBlockClick is passed but is never invoked, because ShowActionBar only
                    // calls its callback when showing; hiding leaves clicks blocked during the AI
                    // turn.
                    ShowActionBar(false, UnBlockClick);
                    propTriggers.gameObject.SetActive(false);
                    infoWindow.Hide();
                }
                else
                {
                    OnGodModeChange(true);
                    battleManager.UpdateAttackActionVisuals();
                }

                changeTurnIndicator.SetTurn(isHuman, battleManager.IsFriendlyPlayer, this, () =>
                {
                    onPlayerUIShown?.Invoke();
                    ShowTutorial();
                }, () =>
                {
                    combatUISounds.StartTurn(isHuman);
                });
            }));
        }

        /// <summary>
        /// Shows the tutorial entry at tutorialIndex if one exists and is not null. The index still
        /// advances when nothing is shown. For example, with two entries, calls one and two show
        /// entries 0 and 1, and call three finds index 2 ≥ 2 and shows nothing.
        /// </summary>
        private void ShowTutorial()
        {
            SetupTutorialElements();
            if (battleManager.TutorialDataList != null && tutorialIndex < battleManager.TutorialDataList.Count)
            {
                var tutorialData = battleManager.TutorialDataList[tutorialIndex];
                if (tutorialData != null)
                {
                    tutorialPanel.tutorialElements = _tutorialElements;
                    tutorialPanel.SetTutorial(tutorialData);
                }
            }

            tutorialIndex++;
        }

        /// <summary>
        /// Performs the action that a mandatory tutorial step demands. The target node is found by
        /// matching node names against tileName across the whole grid. Action types other than Move
        /// and Attack are ignored.
        /// </summary>
        private void OnActionFromTutorial(MandatoryTutorialElement mandatoryTutorialElement)
        {
            Node node = battleManager.GetBattleBoard().grid.GetAllNodes().ToList().Find(N => N.name == mandatoryTutorialElement.tileName);
            switch (mandatoryTutorialElement.actionType)
            {
                case ActionType.Move:
                {
                    switch (mandatoryTutorialElement.actionPhase)
                    {
                        // In the selection phase the tile click happens while the panel stays up,
                        // and the panel moves to the next step. In the execution phase the panel
                        // is suspended before the click.
                        case ActionPhase.Selection:
                            // The click goes through the human player exactly as a real tile tap
                            // would.
                            battleManager.GetHumanPlayer().NodeClicked(node);

                            tutorialPanel.ShowNext();

                            break;
                        case ActionPhase.Execution:
                            tutorialPanel.SuspendPanel();
                            battleManager.GetHumanPlayer().NodeClicked(node);
                            break;
                    }
                }
                    break;
                case ActionType.Attack:
                {
                    // In both attack phases the panel is suspended first. The selection phase
                    // picks the current attack, and the execution phase attacks the named tile.
                    if (mandatoryTutorialElement.actionPhase == ActionPhase.Selection)
                    {
                        tutorialPanel.SuspendPanel();
                        attackActionsGroup.SelectCurrent();
                    }
                    else
                    {
                        tutorialPanel.SuspendPanel();
                        battleManager.AttackToNode(mandatoryTutorialElement.tileName);
                    }
                }
                    break;
            }
        }

        /// <summary>
        /// Only the character-info and enemy-info long actions are handled. The panel is suspended
        /// before the info opens; closing character info resumes it through OnCloseCharacterInfo.
        /// </summary>
        private void OnLongActionFromTutorial(TutorialDataElement obj)
        {
            bool fromCharacterInfo = obj.identifier == TutorialElementIdentifier.CharacterInfoLong;
            bool fromEnemyInfo = obj.identifier == TutorialElementIdentifier.EnemyInfoLong;
            if (!fromCharacterInfo && !fromEnemyInfo)
            {
                return;
            }

            tutorialPanel.SuspendPanel();

            if (fromCharacterInfo)
            {
                characterSwitcher.ShowInfo();
            }
            else
            {
                enemyPanel.ShowInfoForTutorial();
            }
        }

        /// <summary>
        /// Before a mandatory move-target or attack-target step, replaces any Tile already in the
        /// element list with the step's target tile, so the list holds at most one tile.
        /// Non-mandatory items, items without mandatoryInfo and other identifiers leave the list
        /// untouched.
        /// </summary>
        private void OnTutorialItemPrepare(TutorialDataElement item)
        {
            if (item.elementType != TutorialElementType.Mandatory)
            {
                return;
            }

            MandatoryTutorialElement mandatoryTutorialElement = item.mandatoryInfo;
            if (mandatoryTutorialElement == null)
            {
                return;
            }

            // Resolved with GetNode by name, whereas OnActionFromTutorial searches all nodes for a
            // name match.
            Node node = battleManager.GetBattleBoard().grid.GetNode(mandatoryTutorialElement.tileName);

            switch (item.identifier)
            {
                case TutorialElementIdentifier.MoveTargetTile:
                    this._tutorialElements.RemoveAll(el => el is Tile);
                    this._tutorialElements.Add(node.GridTile);
                    break;
                case TutorialElementIdentifier.AttackTargetTile:
                    this._tutorialElements.RemoveAll(el => el is Tile);
                    this._tutorialElements.Add(node.GridTile);
                    break;
                default:
                    return;
            }

            // Reassigned so the panel sees the patched list, which is the same instance it already
            // received in ShowTutorial.
            tutorialPanel.tutorialElements = _tutorialElements;
        }

        /// <summary>
        /// Puts the current unit back into the move phase: it applies the Move phase UI, reopens
        /// the bar and prop triggers, and rebuilds move actions. SetMoveActions is called with true
        /// whatever isHuman is.
        /// </summary>
        private void ResetUnitTurn(bool isHuman)
        {
            PlayerActionChanged(PlayerSelectedAction.Move, isHuman);
            ShowActionBar(true);
            propTriggers.gameObject.SetActive(true);
            SetMoveActions(true);
        }

        /// <summary>
        /// The new unit is not used; the enemy list is rebuilt from every AIUnit of every player,
        /// which is why it also runs on each unit creation.
        /// </summary>
        private void SetupEnemyPanel(Unit newUnit)
        {
            List<Unit> units = new();
            foreach (var player in battleManager.Players)
            {
                foreach (var unit in player.units)
                {
                    if (unit is AIUnit)
                    {
                        units.Add(unit);
                    }
                }
            }

            enemyPanel.Setup(units, OnEnemyUnitSelected);
        }

        /// <summary>
        /// Finds the nearest unit in the given direction that can be both selected and deselected,
        /// wrapping around the list. For 4 units, current index 0 and direction -1: i=1 gives
        /// (0-1+4)%4=3 and i=2 gives 2. It returns null when no other unit qualifies, including a
        /// one-unit list where the loop never runs.
        /// </summary>
        private Unit GetPlayerNextUnit(int direction)
        {
            var humanPlayer = battleManager.GetHumanPlayer();

            for (int i = 1; i < humanPlayer.units.Count; i++)
            {
                var index = (humanPlayer.units.IndexOf(humanPlayer.GetCurrentUnit() as Unit) + direction * i + humanPlayer.units.Count) % humanPlayer.units.Count;
                if (humanPlayer.units[index].CanBeSelected() && humanPlayer.units[index].CanBeDeselected())
                    return humanPlayer.units[index];
            }
            return null;
        }


        /// <summary>
        /// Uses the first visible group in the order activate, attack, move, booster. It triggers
        /// that group's selection only if the selection needs confirmation, and returns whether it
        /// did.
        /// </summary>
        public bool Confirm()
        {
            ActionSelection actionSelection = null;
            if (activateActions.IsVisible)
            {
                actionSelection = activateActions.Selected;
            }
            else if (attackActionsGroup.IsVisible)
            {
                actionSelection = attackActionsGroup.Selected;
            }
            else if (moveActionsGroup.IsVisible)
            {
                actionSelection = moveActionsGroup.Selected;
            }
            else if (boosterActionGroup.IsVisible)
            {
                actionSelection = boosterActionGroup.Selected;
            }

            if (actionSelection != null && actionSelection.confirmationNeeded)
            {
                actionSelection.OnActionSelect();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Moves the highlight in the first visible group in the order activate, move, attack. The
        /// booster group is checked by activeInHierarchy instead of IsVisible.
        /// </summary>
        public void Select(int direction)
        {
            if (activateActions.IsVisible)
            {
                activateActions.Select(direction);
            }
            else if (moveActionsGroup.IsVisible)
            {
                // move, attack, booster
                moveActionsGroup.Select(direction);
            }
            else if (attackActionsGroup.IsVisible)
            {
                attackActionsGroup.Select(direction);
            }
            else if (boosterActionGroup.gameObject.activeInHierarchy)
            {
                boosterActionGroup.Select(direction);
            }

            // Set on every call, even when no group is visible.
            gridInfo.shouldIgnoreNextInfo = true;
        }

        /// <summary>
        /// A selected prop trigger (SelectedIndex not -1) is cleared before any action group. The
        /// booster group has no deselect path here.
        /// </summary>
        public void Deselect()
        {
            if (propTriggers.SelectedIndex != -1)
            {
                propTriggers.Deselect();
            }
            else if (activateActions.IsVisible)
            {
                activateActions.Deselect();
            }
            else if (moveActionsGroup.IsVisible)
            {
                moveActionsGroup.Deselect();
            }
            else if (attackActionsGroup.IsVisible)
            {
                attackActionsGroup.Deselect();
            }
        }

        public void OpenProp(Node node)
        {
            propTriggers.TryOpenProp(node);
        }

        public void ToggleInfo()
        {
            infoWindow.OnClick();
        }

        /// <summary>
        /// A positive direction selects the next unit and zero or negative selects the previous
        /// one. Focus is cleared only when a switch actually happened.
        /// </summary>
        public void SelectCharacter(int direction)
        {
            if (direction > 0)
            {
                if (SetNextPlayerUnit())
                    battleManager.ClearFocus();
            }
            else if (SetPreviousPlayerUnit())
                battleManager.ClearFocus();
        }


        /// <summary>
        /// Walks backwards from the current unit, wrapping, and selects the first unit that can be
        /// selected, provided the current unit can be deselected. For 3 units with current index 0:
        /// i=1 gives -1+3=2 and i=2 gives 1. Focus goes to the hacked unit's position when the new
        /// unit is in hacker mode.
        /// </summary>
        private bool SetPreviousPlayerUnit()
        {
            var humanPlayer = battleManager.GetHumanPlayer();
            for (int i = 1; i < humanPlayer.units.Count; i++)
            {
                int currentUnitIndex = humanPlayer.units.IndexOf(humanPlayer.GetCurrentUnit() as Unit);
                int newUnitIndex = currentUnitIndex - i;
                if (newUnitIndex < 0)
                    newUnitIndex += humanPlayer.units.Count;
                
                if (humanPlayer.units[newUnitIndex].CanBeSelected() && humanPlayer.units[currentUnitIndex].CanBeDeselected())
                {
                    humanPlayer.SelectUnitByIndex(newUnitIndex);
                    SetFocus(humanPlayer.units[newUnitIndex].InHackerMode ? humanPlayer.units[newUnitIndex].HackedUnit.WorldPos() : humanPlayer.units[newUnitIndex].WorldPos());
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same as SetPreviousPlayerUnit but walking forwards. For 3 units with current index 2:
        /// i=1 gives (2+1)%3=0 and i=2 gives 1. It returns false with one unit, or when the current
        /// unit cannot be deselected.
        /// </summary>
        private bool SetNextPlayerUnit()
        {
            var humanPlayer = battleManager.GetHumanPlayer();
            for (int i = 1; i < humanPlayer.units.Count; i++)
            {
                int currentUnitIndex = humanPlayer.units.IndexOf(humanPlayer.GetCurrentUnit() as Unit);
                int newUnitIndex = (currentUnitIndex + i) % humanPlayer.units.Count;

                if (humanPlayer.units[newUnitIndex].CanBeSelected() && humanPlayer.units[currentUnitIndex].CanBeDeselected())
                {
                    humanPlayer.SelectUnitByIndex(newUnitIndex);
                    SetFocus(humanPlayer.units[newUnitIndex].InHackerMode ? humanPlayer.units[newUnitIndex].HackedUnit.WorldPos() : humanPlayer.units[newUnitIndex].WorldPos());
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies the same test as SetNextPlayerUnit without selecting anything. Every other index
        /// is visited, so the answer is the same for either direction.
        /// </summary>
        private bool CanSelectOtherCharacter()
        {
            var humanPlayer = battleManager.GetHumanPlayer();
            for (int i = 1; i < humanPlayer.units.Count; i++)
            {
                int currentUnitIndex = humanPlayer.units.IndexOf(humanPlayer.GetCurrentUnit() as Unit);
                int newUnitIndex = (currentUnitIndex + i) % humanPlayer.units.Count;
                if (humanPlayer.units[newUnitIndex].CanBeSelected() && humanPlayer.units[currentUnitIndex].CanBeDeselected())
                {
                    return true;
                }
            }

            return false;
        }

        private void OnEnemyUnitSelected(Unit unit)
        {
            SetFocus(unit.WorldPos());
        }

        /// <summary>
        /// Runs last among the OnUnitChanged handlers. The enemy panel follows any acting Unit.
        /// Only for the player side is the switcher refreshed; the switch bar shows only while the
        /// unit has movement points left, and its Open flag is reset.
        /// </summary>
        private void OnUnitChanged(bool isPlayer)
        {
            if (!(battleManager.GetUnitAction() is Unit playerUnit))
            {
                return;
            }

            enemyPanel.CurrentEnemyPlayer(playerUnit);

            if (isPlayer)
            {
                switchActions.transform.parent.gameObject.SetActive(playerUnit.GetMovementPoints() > 0);
                switchActions.transform.parent.GetComponent<Animator>().SetBool(_OPEN, false);
                undoMove.gameObject.SetActive(false);
                characterSwitcher.gameObject.SetActive(true);
                characterSwitcher.SetUnit(playerUnit, GetPlayerNextUnit(-1), GetPlayerNextUnit(1));
                characterSwitcher.SetCanSelectOtherCharacter(CanSelectOtherCharacter());
            }
        }

        private void OnUnitTargetSet(IActiveObject activeObject)
        {
            if (activeObject is Unit unit)
            {
                enemyPanel.CurrentEnemyPlayer(unit);
            }
        }

        /// <summary>
        /// Rebuilds the action-bar layout for the new phase after clearing prop triggers. Move
        /// shows the move group, and None changes nothing beyond the activator clear. Every other
        /// phase is treated as attack: it shows the attack group and, when possible, the
        /// activators.
        /// </summary>
        private void PlayerActionChanged(PlayerSelectedAction selectedAction, bool isHuman)
        {
            ClearActivators(true);
            switch (selectedAction)
            {
                case PlayerSelectedAction.Move:
                    moveActionsGroup.gameObject.SetActive(true);
                    attackActionsGroup.gameObject.SetActive(false);
                    switchActions.transform.parent.gameObject.SetActive(true);
                    undoMove.gameObject.SetActive(false);
                    if (isHuman)
                    {
                        this.moveActionsGroup.SelectCurrent();
                    }
                    boosterActionGroup.gameObject.SetActive(false);
                    break;
                case PlayerSelectedAction.None:
                    break;
                default:
                    attackActionsGroup.gameObject.SetActive(true);
                    moveActionsGroup.gameObject.SetActive(false);

                    if (isActivateActionPossible)
                    {
                        ShowActivators();
                    }

                    var unitAction = battleManager.GetUnitAction() as Unit;
                    if (isHuman)
                    {
                        // A hacker-mode unit that already has a current attack keeps it instead of
                        // being reset to the group's current item.
                        if (!unitAction.InHackerMode || unitAction.CurrentAttack == null)
                        {
                            this.attackActionsGroup.SelectCurrent();
                        }
                    }


                    // After an automatic move-to-attack transition the switch bar hides. After a
                    // manual switch it stays so the player can switch back.
                    switchActions.transform.parent.gameObject.SetActive(actionManuallySwitched);
                    // Undo is offered only for the Attack phase reached automatically and only for
                    // a unit that is not crippled.
                    undoMove.gameObject.SetActive(selectedAction == PlayerSelectedAction.Attack && !actionManuallySwitched && !unitAction.IsCrippled);
                    boosterActionGroup.gameObject.SetActive(false);
                    break;
            }

            // Cleared here so a manual switch influences only this one phase change.
            if (actionManuallySwitched)
            {
                actionManuallySwitched = false;
            }
            characterSwitcher.SetCanSelectOtherCharacter(CanSelectOtherCharacter());
        }

        /// <summary>
        /// With no tutorial running, onFinish runs immediately, before the first yield. Otherwise
        /// it waits timeToWait seconds of scaled time, re-enables clicks and lets the panel run
        /// onFinish when it resumes.
        /// </summary>
        private IEnumerator ResumeTutorial(Action onFinish = null, float timeToWait = 0.5f)
        {
            if (!tutorialPanel.InProgress)
                onFinish?.Invoke();
            else
            {
                yield return new WaitForSeconds(timeToWait);
                UnBlockClick();
                tutorialPanel.ResumePanel(onFinish);
            }
        }

        /// <summary>
        /// The parameter is ignored; it exists so the method matches the bool signature of
        /// OnUnitChanged.
        /// </summary>
        private void ClearActivators(bool finished = true)
        {
            propTriggers.ResetItems();
        }

        /// <summary>
        /// Uses the list last stored by SetActionActivateIsPossible.
        /// </summary>
        private void ShowActivators()
        {
            propTriggers.Setup(activatorIds);
        }

        private void SetHumanMoveActions()
        {
            SetMoveActions(true);
            HideActivateActions(null);
        }

        /// <summary>
        /// The group is reset and its handler detached before anything else, so the handler is
        /// never attached twice. AI turns and crippled units leave the group empty and unhandled.
        /// Acting objects that are not a Unit skip the crippled check.
        /// </summary>
        private void SetMoveActions(bool isHuman)
        {
            moveActionsGroup.ResetItems();
            moveActionsGroup.OnActionSelected -= OnMoveSelected;


            if (!isHuman)
                return;

            if (battleManager.GetUnitAction() is Unit unitAction && unitAction.IsCrippled)
                return;
            
            moveActionsGroup.OnActionSelected += OnMoveSelected;
            moveActionsGroup.SetupGroup(battleManager.GetUnitAction().MoveActions);
        }

        private void SetHumanAttackActions()
        {
            SetAttackActions(true);
        }

        /// <summary>
        /// AI turns leave the attack group untouched. After a rebuild, any open activator choice is
        /// closed.
        /// </summary>
        private void SetAttackActions(bool isHuman)
        {
            if (!isHuman)
                return;
            SetAttackActions();
            HideActivateActions(null);
        }

        /// <summary>
        /// Rebuilds the attack group and picks its preset. If the last action is a prop, equippable
        /// or temporary action, it is preselected without a target. A crippled unit gets index 0
        /// without a target. For example, [Punch, Shoot, Lever] with Lever temporary gives index 2
        /// and withoutTarget true, while a normal list gives index 0 and false.
        /// </summary>
        private void SetAttackActions()
        {
            attackActionsGroup.ResetItems();
            attackActionsGroup.OnActionSelected -= OnAttackSelected;

            // The OnActionSelected may cause a chain reaction of setting attack actions until it resets a node.
            // Therefore we must break it by switching it off before resetting items and switching it off after adding items.
            activateActions.ResetItems();
            // OnActivateSelected is attached again only in ShowActivateActions, when a prop's
            // activators are presented.
            activateActions.OnActionSelected -= OnActivateSelected;

            attackActionsGroup.OnActionSelected += OnAttackSelected;
            List<IActionItem> actions = battleManager.GetUnitAction().AttackActions;

            int index = 0;
            bool withoutTarget = false;
            if (actions.Count > 0)
            {
                var attackItemAction = actions[actions.Count - 1] as AttackItemAction;
                if (attackItemAction.IsPropAction() || attackItemAction.IsEquiptable || attackItemAction.IsTemporarily)
                {
                    index = actions.Count - 1;
                    withoutTarget = true;
                }

                if (withoutTarget == false)
                {
                    if (battleManager.GetUnitAction() is Unit unitWeCheck)
                    {
                        // don't select any action
                        if (unitWeCheck.IsCrippled)
                        {
                            withoutTarget = true;
                            index = 0;
                        }
                    }
                }
            }

            attackActionsGroup.SetupGroup(actions, index, withoutTarget);
        }

        /// <summary>
        /// Only toggles the booster button by whether boosters exist; ShowBoosters fills the group
        /// when pressed. AI turns leave the button as it was.
        /// </summary>
        private void SetBoosterActions(bool isHuman)
        {
            if (isHuman)
            {
                List<AttackItemAction> actions = battleManager.GetUnitAction().BoosterActions;
                boosterButton.gameObject.SetActive(actions.Count > 0);
            }
        }

        private void ShowUnitInformation(bool isHuman)
        {
        }

        /// <summary>
        /// With an apply-on-activate prop offering exactly one activator type, that type fires
        /// immediately. Otherwise the activate group is rebuilt, and it is shown in place of the
        /// attack group unless activators are already presenting. Either way, the prop's outline
        /// replaces the previously highlighted one.
        /// </summary>
        private void ShowActivateActions(IActivate activate)
        {
            undoMove.gameObject.SetActive(false);

            // if our activator is an ApplyOnActivate and there is only one thing that can be activated (In most cases a switch), we skip the activatons choice and
            // trigger the action but keeping the Activators state
            if (activate.ApplyOnActivate && activate.ActivatorsIdTypes.Count == 1)
            {
                battleManager.ActivateAction(activate.CurrentNode, activate.ActivatorsIdTypes[0]);
            }
            else
            {
                activateActions.ResetItems();
                activateActions.SetupActivatorsGroup(activate);
                // Removing before adding keeps exactly one subscription no matter how many times
                // activators are shown.
                activateActions.OnActionSelected -= OnActivateSelected;
                activateActions.OnActionSelected += OnActivateSelected;
                if (!propTriggers.ActivatorsPresenting)
                {
                    attackActionsGroup.Hide();
                    activateActions.gameObject.SetActive(true);
                    boosterActionGroup.gameObject.SetActive(false);
                    activateActions.Show();
                    activateActions.ShowSelectedInfo();
                    if (!activate.ApplyOnActivate)
                    {
                        battleManager.SelectPropActivator(activate);
                    }
                }
            }


            if (lastHighlighted != null)
            {
                SetPropHighlighted(lastHighlighted, false);
            }

            SetPropHighlighted(activate, true);
        }

        /// <summary>
        /// Closes the activator choice. If activators were presenting, the attack group comes back.
        /// Otherwise, for an apply-on-activate prop or during the Move phase, temporary attack
        /// actions are removed and the group rebuilt. The condition groups as (activate != null
        /// &amp;&amp; ApplyOnActivate) || Move phase.
        /// </summary>
        private void HideActivateActions(IActivate activate = null)
        {
            if (propTriggers.ActivatorsPresenting)
            {
                attackActionsGroup.Show();
                activateActions.Hide();
                activateActions.HideInfo();
                attackActionsGroup.ShowSelectedInfo();
            }
            else if (activate != null && activate.ApplyOnActivate || battleManager.SelectedPhase == PlayerSelectedAction.Move)
            {
                if (battleManager.GetUnitAction().AttackActions.Any(p => ((AttackItemAction)p).IsTemporarily))
                {
                    // The rebuild and reselection run in the callback, after the battle manager
                    // has removed the temporary actions.
                    battleManager.RemoveTemporaryActions(() =>
                    {
                        SetAttackActions();
                        this.attackActionsGroup.SelectCurrent();
                    });
                }
            }

            propTriggers.ActivatorsPresenting = false;
            battleManager.SelectPropActivator(null);

            SetPropHighlighted(lastHighlighted, false);

            // Undo is offered after closing a prop's activators only outside the Move phase and
            // only when the current unit has zero movement points left.
            if (activate != null && battleManager.SelectedPhase != PlayerSelectedAction.Move && battleManager.GetHumanPlayer().GetCurrentUnit().GetMovementPoints() == 0)
                undoMove.gameObject.SetActive(true);
        }

        /// <summary>
        /// At most one prop is outlined at a time; this tracks it so the next highlight or hide can
        /// switch it off.
        /// </summary>
        private IActivate lastHighlighted;

        /// <summary>
        /// Outlines a prop and tracks it. Anything that is not a Prop, or a Prop without an
        /// InteractableOutline, is ignored and lastHighlighted stays unchanged, so passing null
        /// does nothing. Turning a highlight off clears the tracked prop.
        /// </summary>
        private void SetPropHighlighted(IActivate activate, bool highlighted)
        {
            if (!(activate is Prop prop))
                return;

            if (!prop.TryGetComponent<InteractableOutline>(out var outline))
                return;

            outline.Highlight(highlighted);

            if (activate is KillAllUnitsProp killAllUnitsProp)
                killAllUnitsProp.ShowHighlight(highlighted);

            lastHighlighted = highlighted ? activate : null;
        }

        public void ShowHideBusters()
        {
            boosterActionGroup.gameObject.SetActive(true);
        }

        /// <summary>
        /// Acts as a toggle. If the booster group is open, it closes and the current phase is
        /// re-applied through SwitchActions(false). Otherwise the group is rebuilt with one handler
        /// and, if there are boosters, shown alone with the other groups hidden.
        /// </summary>
        public void ShowBoosters()
        {
            if (boosterActionGroup.gameObject.activeInHierarchy)
            {
                boosterActionGroup.gameObject.SetActive(false);
                SwitchActions(false);
                return;
            }

            boosterActionGroup.ResetItems();
            boosterActionGroup.OnActionSelected -= OnBoosterSelected;

            boosterActionGroup.OnActionSelected += OnBoosterSelected;
            List<AttackItemAction> actions = battleManager.GetUnitAction().BoosterActions;
            if (actions.Count > 0)
            {
                // Each booster is cast to IActionItem because SetupGroup takes that list type.
                boosterActionGroup.SetupGroup(actions.Select(i => (IActionItem)i).ToList());

                boosterActionGroup.gameObject.SetActive(true);
                moveActionsGroup.gameObject.SetActive(false);
                attackActionsGroup.gameObject.SetActive(false);
                activateActions.gameObject.SetActive(false);
            }
            else
            {
                boosterActionGroup.gameObject.SetActive(false);
            }
        }

        private void OnAttackItemRemoved(IActionItem obj)
        {
            attackActionsGroup.RemoveItem(obj);
        }

        /// <summary>
        /// An activated Skip entry ends the turn and skips everything else. The sound plays only
        /// for real clicks, not programmatic selections.
        /// </summary>
        private void OnMoveSelected(ActionSelection actionSelection, bool clicked)
        {
            if (actionSelection.selectionState == ActionSelectionState.Activate && actionSelection.ID == "Skip")
            {
                SkipTurnAction();
                return;
            }

            if (clicked)
            {
                combatUISounds.OnActionSelect();
            }

            // If we don't toggle any, we will use the next value
            battleManager.SelectMoveAction(actionSelection.IsSelected ? moveActionsGroup.SelectedIndex : -1);
            // The info window closes when the move was deselected.
            if (!actionSelection.IsSelected)
                infoWindow.Hide();

            OnMoveTypeSelected?.Invoke(actionSelection.Title);
        }

        /// <summary>
        /// Finds the attack whose Name equals the selection title, taking the first match if names
        /// repeat. Its index is the position in the full AttackActions list. Targetless attacks
        /// follow the selection state: Select picks it, Activate fires it or skips the turn, and
        /// None does nothing. Targeted attacks are only selected or deselected.
        /// </summary>
        private void OnAttackSelected(ActionSelection selectedAction, bool clicked)
        {
            if (clicked)
            {
                combatUISounds.OnActionSelect();
            }

            if (selectedAction == null)
                return;

            List<IActionItem> actions = battleManager.GetUnitAction().AttackActions;
            AttackItemAction attackItemAction = actions.FindAll(action => action is AttackItemAction).Select(a => a as AttackItemAction).FirstOrDefault(a => a.Name == selectedAction.Title);

            if (attackItemAction == null)
                return;

            int index = actions.IndexOf(attackItemAction);
            if (attackItemAction.WithoutTarget)
            {
                switch (selectedAction.selectionState)
                {
                    case ActionSelectionState.None:
                        break;
                    case ActionSelectionState.Select:
                        // If we don't toggle any, we will use the next value
                        battleManager.SelectAttackAction(selectedAction.IsSelected ? index : -1);
                        break;
                    case ActionSelectionState.Activate:
                        // Skip and SkipDefend end the turn and return early, so the tutorial
                        // resume and OnActionSelected below do not run.
                        if (selectedAction.ID == "Skip" || selectedAction.ID == "SkipDefend")
                        {
                            SkipTurnAction();
                            return;
                        }
                        else if (!attackItemAction.IsInCooldown())
                        {
                            // An attack in cooldown is silently ignored on activation.
                            battleManager.ActivateAttackActionWithoutTarget();
                        }

                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                // If we don't toggle any, we will use the next value
                battleManager.SelectAttackAction(selectedAction.IsSelected ? index : -1);
            }

            if (!selectedAction.IsSelected)
                infoWindow.Hide();

            StartCoroutine(ResumeTutorial());
            OnActionSelected?.Invoke(selectedAction.Title);
        }

        /// <summary>
        /// Only real clicks use a booster. Clicks stay blocked until the battle manager calls back
        /// UnBlockClick. ShowBoosters then finds the group open and closes it, which re-applies the
        /// current phase.
        /// </summary>
        public void OnBoosterSelected(ActionSelection actionSelection, bool clicked)
        {
            if (clicked)
            {
                BlockClick();
                battleManager.ActivateBoosterItem(actionSelection.SelectionIndex, UnBlockClick);
                ShowBoosters();
            }
        }

        /// <summary>
        /// Booster and activate groups are not cleared.
        /// </summary>
        private void ClearActions()
        {
            moveActionsGroup.DeselectAll();
            attackActionsGroup.DeselectAll();
        }

        /// <summary>
        /// Selections are cleared before skipping so no highlighted action carries into the next
        /// turn.
        /// </summary>
        public void SkipTurnAction()
        {
            ClearActions();
            battleManager.SkipTurn();
            combatUISounds.SkipTurn();
        }

        /// <summary>
        /// Ignored while clicks are blocked. While the undo button is visible, the same input
        /// performs an undo instead of switching.
        /// </summary>
        public void SwitchActions()
        {
            if (graphicRaycaster.enabled)
            {
                if (undoMove.gameObject.activeInHierarchy)
                {
                    UndoMove();
                    return;
                }

                SwitchActions(true);
            }
        }

        /// <summary>
        /// True flips between Move and Attack, and requires the switch button to be active. False
        /// re-applies the current phase without flipping, which ShowBoosters uses to restore the
        /// bar. Phases other than Move or Attack only get the hide and clear steps.
        /// </summary>
        public void SwitchActions(bool shouldSwitchActions)
        {
            if (!switchActions.gameObject.activeInHierarchy && shouldSwitchActions)
            {
                return;
            }

            // Set before the phase change, so the next PlayerActionChanged treats that change as
            // manual.
            actionManuallySwitched = true;
            HideActivateActions(null);
            ClearActions();
            if (shouldSwitchActions)
            {
                if (battleManager.SelectedPhase == PlayerSelectedAction.Move)
                {
                    battleManager.SelectAttackPhase();
                    switchActions.transform.parent.GetComponent<Animator>().SetBool(_OPEN, true);
                    combatUISounds.MiniUp();
                }
                else if (battleManager.SelectedPhase == PlayerSelectedAction.Attack)
                {
                    battleManager.SelectMovePhase();
                    switchActions.transform.parent.GetComponent<Animator>().SetBool(_OPEN, false);
                    combatUISounds.MiniDown();
                }
            }
            else
            {
                if (battleManager.SelectedPhase == PlayerSelectedAction.Move)
                {
                    battleManager.SelectMovePhase();
                    switchActions.transform.parent.GetComponent<Animator>().SetBool(_OPEN, false);
                    combatUISounds.MiniDown();
                }
                else if (battleManager.SelectedPhase == PlayerSelectedAction.Attack)
                {
                    battleManager.SelectAttackPhase();
                    switchActions.transform.parent.GetComponent<Animator>().SetBool(_OPEN, true);
                    combatUISounds.MiniUp();
                }
            }
        }

        /// <summary>
        /// The latest list of activatable props from SetActionActivateIsPossible.
        /// </summary>
        List<IActivate> activatorIds = new List<IActivate>();

        private void SetActionActivateIsPossible(List<IActivate> activates)
        {
            activates.ForEach(p => { });

            // The list reference itself is stored. An empty list clears the prop triggers;
            // otherwise they are updated with the new list.
            isActivateActionPossible = activates.Count > 0;
            this.activatorIds = activates;

            if (!isActivateActionPossible)
            {
                ClearActivators();
            }
            else
            {
                propTriggers.UpdateItems(activatorIds);
            }
        }

        /// <summary>
        /// A selection that needs confirmation acts only once it reaches the Activate state, and is
        /// then reset to None so it must be confirmed again. Other selections activate on every
        /// call.
        /// </summary>
        private void OnActivateSelected(ActionSelection selectedAction, bool clicked)
        {
            if (selectedAction.confirmationNeeded)
            {
                if (selectedAction.selectionState != ActionSelectionState.Activate)
                    return;
                battleManager.ActivateAction(selectedAction.Node, selectedAction.Title);
                selectedAction.selectionState = ActionSelectionState.None;
            }
            else
            {
                battleManager.ActivateAction(selectedAction.Node, selectedAction.Title);
            }
        }

        /// <summary>
        /// Hides the action bar, info window and health bars, and shows the result screen one frame
        /// later. The turn-start handler is removed right away so a later turn start cannot reopen
        /// the HUD; UnSubscribeFromBattle removing it again is a no-op.
        /// </summary>
        private void ShowGameResult(bool isWinGame)
        {
            unitActionPanel.SetActive(false);

            StartCoroutine(DelayGameOverScreen(isWinGame));

            battleManager.OnPlayerTurnStarted -= PlayerTurnChanged;
            infoWindow.Hide();
            healthbars.RemoveAll();
        }

        /// <summary>
        /// Waiting one frame lets the rest of the game-result handlers run first. Clicks are
        /// re-enabled because earlier hide steps may have left them blocked.
        /// </summary>
        private IEnumerator DelayGameOverScreen(bool isWinGame)
        {
            yield return null;

            UnBlockClick();

            gameResultPanel.GetComponent<GameresultScreen>().SetScreenState(isWinGame);
            gameResultPanel.SetActive(true);
            GameresultScreen.OnGameResult += OnGameOverScreenClose;
        }

        /// <summary>
        /// Unsubscribes itself so each result screen closes this path only once. It hides the panel
        /// after two seconds of real time, unaffected by time scale, and detaches from the battle.
        /// battleManager is kept, so OnDestroy's second unsubscribe is a no-op.
        /// </summary>
        private void OnGameOverScreenClose(bool isWin)
        {
            GameresultScreen.OnGameResult -= OnGameOverScreenClose;
            StartCoroutine(DelayGameOverTurnOff());

            if (battleManager != null)
                UnSubscribeFromBattle();
        }

        private IEnumerator DelayGameOverTurnOff()
        {
            yield return new WaitForSecondsRealtime(2);
            gameResultPanel.SetActive(false);
        }

        public void TargetUnit(List<DamageInfo> damageInfos)
        {
            healthbars.TargetUnit(damageInfos);
        }

        /// <summary>
        /// Clicks are always blocked first. Showing re-enables them, then runs the callback, only
        /// after the animator finishes the panel-showing state. Hiding leaves clicks blocked,
        /// closes the booster group and never runs the callback.
        /// </summary>
        private void ShowActionBar(bool show, Action onActionBarShown = null)
        {
            BlockClick();
            if (show)
            {
                actionBarAnimator.SetBool(_SHOW, true);
                StartCoroutine(actionBarAnimator.WaitOnStateFinish(() =>
                {
                    UnBlockClick();
                    onActionBarShown?.Invoke();
                }, _IS_SHOWING_PLAYER_PANEL));
            }
            else
            {
                actionBarAnimator.SetBool(_SHOW, false);
                boosterActionGroup.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Disabling the raycaster makes the whole canvas ignore pointer input.
        /// </summary>
        private void BlockClick()
        {
            graphicRaycaster.enabled = false;
        }

        private void UnBlockClick()
        {
            graphicRaycaster.enabled = true;
        }

        /// <summary>
        /// Only the switch button and skip button are targets owned here; other identifiers return
        /// null.
        /// </summary>
        public override GameObject GetTutorialTarget(TutorialElementIdentifier identifier)
        {
            switch (identifier)
            {
                case TutorialElementIdentifier.ChangeBarIcon:
                    return switchActions.gameObject;
                case TutorialElementIdentifier.SkipButton:
                    return skipBattle.gameObject;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Works only while the result screen is open and carries a GameresultScreen.
        /// </summary>
        public void ShowInventory()
        {
            if (gameResultPanel.activeInHierarchy && gameResultPanel.TryGetComponent<GameresultScreen>(out var resultScreen))
            {
                resultScreen.ShowInventoryDefeatScreen();
            }
        }

        public bool IsTutorialInProgress()
        {
            return tutorialPanel.InProgress;
        }
    }
}
