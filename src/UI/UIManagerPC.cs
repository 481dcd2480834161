/*
 * Runs the PC battle HUD. It connects the battle manager's events to the action bar, the move,
 * attack, booster and prop-activator groups, the character switcher, the enemy panel, health bars,
 * level goal and result screen, and it turns clicks and keyboard navigation back into battle
 * manager calls. Awake subscribes to static and panel events, BattleStarted then stores the battle
 * manager and subscribes to its events, and closing the result screen unsubscribes them again.
 * Input is gated by enabling and disabling the GraphicRaycaster around animations and asynchronous
 * battle operations. A tutorial can pause the turn flow: turn changes are delayed through
 * ResumeTutorial, and tutorial entries are shown one per turn indicator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.MoveActions;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.UndoSystem;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Sound;
using VeldeFen.Highwater.UI.Elements;
using VeldeFen.Highwater.UI.GridHandler;
using VeldeFen.Highwater.UI.Tutorial;
using VeldeFen.Library.Localization;
using UnityEngine;
using UnityEngine.UI;
using static VeldeFen.Highwater.BattleSystem.TBPlayer;

namespace VeldeFen.Highwater.UI
{
    /// <summary>
    /// Event handlers below are matched one-to-one between SubscribeToBattle and
    /// UnSubscribeFromBattle, so a handler added in one must be removed in the other.
    /// </summary>
    public class UIManagerPC : UIManagerBase
    {
        /// <summary>
        /// Static, so listeners need no instance reference. It is raised with the attack title only
        /// when OnAttackSelected runs to its end, not on skip, null selection or unknown title.
        /// </summary>
        public static event Action<string> OnActionSelected;
        /// <summary>
        /// Raised with the move button title from UpdateMoveActionsUI and OnMoveSelected; the Skip
        /// activation path in OnMoveSelected returns before raising it.
        /// </summary>
        public static event Action<string> OnMoveTypeSelected;

        /// <summary>
        /// Inspector references. Awake and SubscribeToBattle dereference several of them without
        /// checks, so a missing assignment throws during startup or battle start.
        /// </summary>
        [SerializeField] private HalfCoverIndicator halfCoverIndicator;
        [SerializeField] private LocalizationSettings localization;
        [SerializeField] private GameObject gameResultPanel;
        [SerializeField] private ChangeTurnIndicator changeTurnIndicator;
        [SerializeField] private CharacterSwitcher characterSwitcher;
        [SerializeField] private EnemyPanel enemyPanel; 
        [SerializeField] private PropTriggers propTriggers;
        [SerializeField] private CharacterInfo characterInfo;
        [SerializeField] private PropInfo propInfo;
        [SerializeField] private LevelGoalInfo levelGoalInfo;
        [SerializeField] private InfoWindow infoWindow;
        [SerializeField] private Button boosterButton;
        [SerializeField] private TutorialPanel tutorial;

        /// <summary>
        /// Its enabled flag is the only click gate here: BlockClick and UnBlockClick toggle it,
        /// IsInputEnabled reports it, Deselect and OpenProp check it, and WaitForRayCasterToEnable
        /// polls it.
        /// </summary>
        [SerializeField] private GraphicRaycaster graphicRaycaster;
        /// <summary>
        /// Only its Animator is used, cached in Awake and driven by ShowActionBar.
        /// </summary>
        [SerializeField] private GameObject unitActionPanel;
        [SerializeField] private ActionGroupSelection moveActionsGroup;
        [SerializeField] private ActionGroupSelection attackActionsGroup;
        /// <summary>
        /// The radial wrapper; most calls go through its ActionGroupSelection, while
        /// SetGroupSelected, Select and SetPropTrigger are called on the wrapper itself.
        /// </summary>
        [SerializeField] private ActionGroupSelectionRadial activateActions;
        [SerializeField] private ActionGroupSelection boosterActionGroup;
        [SerializeField] private TraitTriggerUI traitTriggerUI;

        /// <summary>
        /// IDs handed to both groups' SetInteractable along with the point checks; the same
        /// literals are compared directly in OnMoveSelected and OnAttackSelected.
        /// </summary>
        private List<string> skipIDs = new List<string> { "SkipDefend", "Skip" };

        /// <summary>
        /// Reset to 0 when a battle starts and incremented on every ShowTutorial call, even when no
        /// entry is shown. With a two-entry list, the first two calls show entries 0 and 1, and
        /// later calls only keep counting.
        /// </summary>
        private int tutorialIndex = 0;
        /// <summary>
        /// Rebuilt by SetupTutorialElements with four fixed entries. OnTutorialItemPrepare then
        /// swaps in at most one grid Tile before the list is handed to the tutorial panel.
        /// </summary>
        private readonly List<ITutorialElement> _tutorialElements = new List<ITutorialElement>();

        /// <summary>
        /// Hashes are computed once. _SHOW is the bool parameter set by ShowActionBar, and
        /// _IS_SHOWING_PLAYER_PANEL is the state ShowActionBar waits on before re-enabling input.
        /// </summary>
        private static readonly int _SHOW = Animator.StringToHash("Show");
        private static readonly int _OPEN = Animator.StringToHash("Open");
        private static readonly int _IS_SHOWING_PLAYER_PANEL = Animator.StringToHash("action_bar_show");

        private VeldeFen.Highwater.Sound.CombatUISounds combatUISounds;
        private GridInfo gridInfo;
        private bool isHumanTurn;
        private Animator actionBarAnimator;

        /// <summary>
        /// Subscribes only to events whose sources exist before a battle: the static level and
        /// battle-start events plus the scene panels. Battle-level events wait for BattleStarted,
        /// because battleManager is not set until then.
        /// </summary>
        private void Awake()
        {
            // Must be created before ShowInfo is assigned below and before SubscribeToBattle
            // subscribes gridInfo.OnNodeSelected.
            gridInfo = new GridInfo();

            actionBarAnimator = unitActionPanel.GetComponent<Animator>();
            LocalizationManager.Instance.InitializeLocalization(localization);
            LevelManager.OnGameStateChange += GameGameStateChanged;
            BattleManager.BattleStarted += BattleStarted;

            // The same instance is stopped in OnDestroy, handed to the character switcher in
            // SubscribeToBattle, and its EndBattle is subscribed to the game result event.
            combatUISounds = new CombatUISounds();
            gridInfo.ShowInfo = infoWindow.SetUpInfo;
            changeTurnIndicator.OnIndicatorClosed += OnChangeTurnIndicatorClosed;

            propTriggers.OnShowActivateActions += ShowActivateActions;
            propTriggers.OnHideActivateActions += HideActivateActions;
            tutorial.OnMandatoryAction += OnActionFromTutorial;
            tutorial.OnLongAction += OnLongActionFromTutorial;
            tutorial.OnItemPrepare += OnTutorialItemPrepare;
        }

        /// <summary>
        /// Mirrors every Awake subscription. It also removes the result-screen handler, in case the
        /// object is destroyed while that screen is open. Battle-level subscriptions are removed in
        /// OnGameOverScreenClose instead.
        /// </summary>
        private void OnDestroy()
        {
            BattleManager.BattleStarted -= BattleStarted;
            LevelManager.OnGameStateChange -= GameGameStateChanged;
            GameresultScreen.OnGameResult -= OnGameOverScreenClose;
            combatUISounds.StopAllSounds();
            changeTurnIndicator.OnIndicatorClosed -= OnChangeTurnIndicatorClosed;

            propTriggers.OnShowActivateActions -= ShowActivateActions;
            propTriggers.OnHideActivateActions -= HideActivateActions;
            tutorial.OnMandatoryAction -= OnActionFromTutorial;
            tutorial.OnLongAction -= OnLongActionFromTutorial;
            tutorial.OnItemPrepare -= OnTutorialItemPrepare;
        }

        /// <summary>
        /// Stores the battle manager before SubscribeToBattle, since every subscription
        /// dereferences it. Input is left blocked at the end whatever state it was in on entry; it
        /// reopens later through the turn indicator and action bar animation or through
        /// ResumeTutorial.
        /// </summary>
        private void BattleStarted(BattleManager battleStarting)
        {
            UnBlockClick();
            battleManager = battleStarting;
            // Restarts the tutorial sequence from its first entry for each battle.
            tutorialIndex = 0;
            SubscribeToBattle();
            SetupHelathbarController();
            // The argument is ignored; SetupEnemyPanel rescans all players each time.
            SetupEnemyPanel(null);
            BlockClick();

            combatUISounds.GridFadeIn();

            combatUISounds.StartBattle(battleStarting.specialMusic);
        }

        /// <summary>
        /// The canvas is shown only during Battle, and a pause keeps an already visible canvas
        /// visible. Examples: Battle enables it; GamePaused while enabled leaves it on; GamePaused
        /// while disabled keeps it off; any other state disables it. Without a Canvas component
        /// nothing happens.
        /// </summary>
        private void GameGameStateChanged(GameState gameState)
        {
            if (!TryGetComponent(out Canvas canvas))
            {
                return;
            }

            if (canvas.enabled && gameState == GameState.GamePaused)
            {
                return;
            }

            canvas.enabled = gameState == GameState.Battle;
        }
        
        /// <summary>
        /// OnUnitChanged gets three handlers: OnUnitChanged, SetActions and SetBoosterActions. A
        /// multicast delegate invokes them in subscription order, so the switcher and enemy panel
        /// update before the action groups are rebuilt.
        /// </summary>
        private void SubscribeToBattle()
        {
            battleManager.OnGameResult += ShowGameResult;
            battleManager.OnGameResult += HideLevelGoal;
            battleManager.OnGameResult += combatUISounds.EndBattle;
            battleManager.OnNodeSelected += gridInfo.OnNodeSelected;
            battleManager.OnPlayerTurnStarted += PlayerTurnChanged;
            battleManager.OnUnitChanged += OnUnitChanged;

            battleManager.OnUnitChanged += SetActions;
            
            characterSwitcher.OnNextUnit += SetNextPlayerUnit;
            characterSwitcher.OnPreviousUnit += SetPreviousPlayerUnit;
            characterSwitcher.OnCurrentUnit += FocusCurrentUnit;

            battleManager.onActionActivateIsPossible += SetActionActivateIsPossible;
            battleManager.OnPreAction += BattleManager_OnPreAction;
            battleManager.OnPostAction += BattleManager_OnPostAction;
            // Skipping shares the post-action handler, so the action bar comes back the same way
            // it does after a finished action or move.
            battleManager.OnSkip += BattleManager_OnPostAction;
            battleManager.onAttackListChanged += OnAttackListChanged;
            battleManager.OnPlayerActionChanged += PlayerActionChanged;

            // Movement uses the same pre and post handlers as actions, hiding the bar while a unit
            // walks.
            battleManager.OnPreMovement += BattleManager_OnPreAction;
            battleManager.OnPostMovement += BattleManager_OnPostAction;

            battleManager.OnBuffChange += OnBuffChange;
            battleManager.OnTraitChange += OnTraitChange;
            battleManager.OnTraitActivated += traitTriggerUI.TriggerTrait;

            battleManager.OnUnitChanged += SetBoosterActions;
            battleManager.OnUnitCreated += SetupEnemyPanel;
            battleManager.OnUnitCreated += OnUnitCreatedHpBar;
            battleManager.OnUnitTargetChanged += healthbars.TargetUnit;
            battleManager.onPropInHandsActivated += OnPropInHandsActivated;
            battleManager.ResetUnit += ResetUnitTurn;
            
            battleManager.HalfCoverIndicatorUpdate += halfCoverIndicator.Show;
            battleManager.onMoveActionsListChanged += SetMoveActionsUI;
            characterInfo.OnClose += OnCloseCharacterInfo;
            battleManager.OnLevelGoalSet += UpdateLevelGoal;

            // This and the ShowInfo and HideInfo assignments below use plain setters and
            // assignment, not +=. They are not reverted in UnSubscribeFromBattle, and a later
            // battle start overwrites them.
            characterSwitcher.SetCombatUISound(combatUISounds);
            
            attackActionsGroup.ShowInfo = infoWindow.SetUpInfo;
            moveActionsGroup.ShowInfo = infoWindow.SetUpInfo;
            boosterActionGroup.ShowInfo = infoWindow.SetUpInfo;
            activateActions.ActionGroupSelection.ShowInfo = infoWindow.SetUpInfo;
            
            attackActionsGroup.HideInfo = infoWindow.Hide;
            moveActionsGroup.HideInfo = infoWindow.Hide;
            boosterActionGroup.HideInfo = infoWindow.Hide;
            activateActions.ActionGroupSelection.HideInfo = infoWindow.Hide;
        }

        private void OnUnitCreatedHpBar(Unit obj)
        {
            healthbars.AddUnitHPBar(obj);
        }

        /// <summary>
        /// Must run against the same battleManager that SubscribeToBattle used. Its only caller is
        /// OnGameOverScreenClose, which checks it for null first.
        /// </summary>
        private void UnSubscribeFromBattle()
        {
            battleManager.OnGameResult -= ShowGameResult;
            battleManager.OnGameResult -= HideLevelGoal;
            battleManager.OnGameResult -= combatUISounds.EndBattle;
            battleManager.OnNodeSelected -= gridInfo.OnNodeSelected;
            battleManager.OnPlayerTurnStarted -= PlayerTurnChanged;
            battleManager.OnUnitChanged -= OnUnitChanged;
            characterSwitcher.OnNextUnit -= SetNextPlayerUnit;
            characterSwitcher.OnPreviousUnit -= SetPreviousPlayerUnit;
            characterSwitcher.OnCurrentUnit -= FocusCurrentUnit;
            battleManager.onActionActivateIsPossible -= SetActionActivateIsPossible;
            battleManager.OnPreAction -= BattleManager_OnPreAction;
            battleManager.OnPostAction -= BattleManager_OnPostAction;
            battleManager.OnSkip -= BattleManager_OnPostAction;
            battleManager.onAttackListChanged -= OnAttackListChanged;
            battleManager.OnPlayerActionChanged -= PlayerActionChanged;
            battleManager.OnPreMovement -= BattleManager_OnPreAction;
            battleManager.OnPostMovement -= BattleManager_OnPostAction;

            battleManager.OnBuffChange -= OnBuffChange;
            battleManager.OnTraitChange -= OnTraitChange;
            battleManager.OnTraitActivated -= traitTriggerUI.TriggerTrait;

            battleManager.OnUnitChanged -= SetBoosterActions;
            battleManager.OnUnitCreated -= SetupEnemyPanel;
            battleManager.OnUnitCreated -= OnUnitCreatedHpBar;
            battleManager.OnUnitTargetChanged -= healthbars.TargetUnit;
            battleManager.onPropInHandsActivated -= OnPropInHandsActivated;
            battleManager.ResetUnit -= ResetUnitTurn;
            
            battleManager.HalfCoverIndicatorUpdate -= halfCoverIndicator.Show;
            battleManager.onMoveActionsListChanged -= SetMoveActionsUI;
            characterInfo.OnClose -= OnCloseCharacterInfo;
            battleManager.OnLevelGoalSet -= UpdateLevelGoal;
        }

        /// <summary>
        /// Passes no callback and no delay. With a tutorial in progress the panel resumes
        /// immediately; otherwise nothing happens.
        /// </summary>
        private void OnCloseCharacterInfo(UIPanel obj)
        {
            StartCoroutine(ResumeTutorial(null, 0f));
        }

        /// <summary>
        /// Without a tutorial, the delegate runs at once inside ResumeTutorial. With a tutorial, it
        /// runs only after the half-second wait, when the tutorial panel invokes it. On AI turns
        /// the hide branch of ShowActionBar ignores its callback, so input stays blocked through
        /// the AI turn. The turn indicator's first callback passes control back to the battle
        /// manager and then shows the next tutorial entry; its second plays the turn-start sound.
        /// </summary>
        private void PlayerTurnChanged(bool isHuman, Action onPlayerUIShown)
        {
            isHumanTurn = isHuman;
            StartCoroutine(ResumeTutorial(delegate
            {
                if (!isHuman)
                {
                    ShowActionBar(false, UnBlockClick);
                    propTriggers.gameObject.SetActive(false);
                    infoWindow.Hide();
                }
                else
                {
                    // On a human turn the attack visuals are refreshed before the indicator plays.
                    // The action bar itself appears later, in OnChangeTurnIndicatorClosed.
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
            },.5f));
        }

        /// <summary>
        /// Assumes the current unit has at least one attack and that its first one is an
        /// AttackItemAction; the cast throws otherwise. A temporary first attack is entered
        /// directly at index 0 without rebuilding the groups. Otherwise the groups are rebuilt, and
        /// a push or "Shield" first attack cancels any selected prop trigger and selects the first
        /// attack button instead.
        /// </summary>
        private void OnAttackListChanged()
        {
            List<IActionItem> attackActions = battleManager.GetUnitAction(0).AttackActions;
            if (((AttackItemAction)attackActions[0]).IsTemporarily)
            {
                battleManager.SelectAttackPhaseWithoutActivators();
                battleManager.SelectAttackAction(0);
            }
            else
            {
                SetActions(battleManager.IsHumanPlayer);
                if (attackActions[0] is PushSmoothItemAttack || attackActions[0].Name == "Shield")
                {
                    if (propTriggers.SelectedIndex != -1)
                    {
                        propTriggers.Deselect();
                        attackActionsGroup.GetFirstAction().OnActionSelect();
                    }
                }
            }

            SetActionsInteractable();
        }

        /// <summary>
        /// Both arguments are ignored; any phase change only refreshes interactability and whether
        /// the switcher may change character.
        /// </summary>
        private void PlayerActionChanged(PlayerSelectedAction arg1, bool arg2)
        {
            SetActionsInteractable();
            characterSwitcher.SetCanSelectOtherCharacter(CanSelectOtherCharacter());
        }

        /// <summary>
        /// The attack group is enabled only with action points left, and the move group only with
        /// movement points left. Undo is offered only when movement is spent but actions remain.
        /// Examples: MP 0 and AP 1 enables undo; MP 0 and AP 0 does not; MP 2 does not.
        /// </summary>
        private void SetActionsInteractable()
        {
            Unit currentUnit = battleManager.GetUnitAction(0) as Unit;
            if (currentUnit == null)
            {
                return;
            }

            attackActionsGroup.SetInteractable(currentUnit.GetActionPoints() > 0, skipIDs);
            moveActionsGroup.SetInteractable(currentUnit.GetMovementPoints() > 0, skipIDs);

            moveActionsGroup.EnableUndoAction(currentUnit.GetMovementPoints() == 0 && currentUnit.GetActionPoints() > 0);
        }

        /// <summary>
        /// Walks backwards over every other index once, wrapping below zero. With 4 units and the
        /// current one at 1, it tries 0, then -1+4=3, then 2. It stops at the first selectable unit
        /// while the current unit can be let go. With a single unit the loop never runs and it
        /// returns false.
        /// </summary>
        private bool SetPreviousPlayerUnit()
        {
            TBPlayer player = battleManager.GetHumanPlayer();
            for (int i = 1; i < player.units.Count; i++)
            {
                int currentIndex = player.units.IndexOf(player.GetCurrentUnit(0) as Unit);
                int prevIndex = currentIndex - i;
                if (prevIndex < 0)
                {
                    prevIndex += player.units.Count;
                }

                if (player.units[prevIndex].CanBeSelected() && player.units[currentIndex].CanBeDeselected())
                {
                    player.SelectUnitByIndex(prevIndex);
                    // A unit in hacker mode is focused on its hacked unit's position rather than
                    // its own.
                    SetFocus(player.units[prevIndex].InHackerMode ? player.units[prevIndex].HackedUnit.WorldPos() : player.units[prevIndex].WorldPos());
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Same search as SetPreviousPlayerUnit but forwards using modulo. With 4 units and the
        /// current one at 2, it tries 3, 0, 1.
        /// </summary>
        private bool SetNextPlayerUnit()
        {
            TBPlayer player = battleManager.GetHumanPlayer();
            for (int i = 1; i < player.units.Count; i++)
            {
                int currentIndex = player.units.IndexOf(player.GetCurrentUnit(0) as Unit);
                int nextIndex = (currentIndex + i) % player.units.Count;

                if (player.units[nextIndex].CanBeSelected() && player.units[currentIndex].CanBeDeselected())
                {
                    player.SelectUnitByIndex(nextIndex);
                    SetFocus(player.units[nextIndex].InHackerMode? player.units[nextIndex].HackedUnit.WorldPos() : player.units[nextIndex].WorldPos());
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false when there is no current unit or it is not a Unit. Unlike switching, it
        /// always focuses the unit's own position, even in hacker mode.
        /// </summary>
        private bool FocusCurrentUnit()
        {
            Unit unit = battleManager.GetHumanPlayer().GetCurrentUnit(0) as Unit;

            if (unit == null)
            {
                return false;
            }
            SetFocus(unit.WorldPos());
            return true;
        }

        /// <summary>
        /// Rebuilds the radial menu for the given prop each time. The -= before += keeps exactly
        /// one OnActivateSelected subscription however often this runs. When triggers are already
        /// presenting, only the menu data is refreshed and it is not re-shown.
        /// </summary>
        private void ShowActivateActions(IActivate activate)
        {
            activateActions.ActionGroupSelection.ResetItems();
            activateActions.SetPropTrigger(activate);

            activateActions.ActionGroupSelection.OnActionSelected -= OnActivateSelected;
            activateActions.ActionGroupSelection.OnActionSelected += OnActivateSelected;
            activateActions.ActionGroupSelection.SetupActivatorsGroup(activate, true);

            if (!propTriggers.ActivatorsPresenting)
            {
                activateActions.gameObject.SetActive(true);
                activateActions.ActionGroupSelection.Show();
                activateActions.ActionGroupSelection.ShowSelectedInfo();

                // A prop that does not apply on activate is selected as an activator right away;
                // one that does keeps input blocked until the battle manager reports the
                // activation, which OnPropInHandsActivated handles.
                if (activate.ApplyOnActivate == false)
                {
                    battleManager.SelectPropActivator(activate);
                }
                else
                {
                    BlockClick();
                }
            }

            battleManager.GetBattleBoard().gridUI.UpdateVisuals();
        }

        /// <summary>
        /// Matches the single-argument event signature of propTriggers.OnHideActivateActions and
        /// forwards with setPhase true.
        /// </summary>
        private void HideActivateActions(IActivate activate = null)
        {
            HideActivateActions(activate, true);
        }
        
        /// <summary>
        /// Temporary attacks are removed when the prop applied on activate or the attack phase is
        /// active. The removal is asynchronous: input is blocked until its callback rebuilds the
        /// groups and reselects the first attack. Everything after that block runs immediately,
        /// without waiting for the callback.
        /// </summary>
        private void HideActivateActions(IActivate activate, bool setPhase)
        {
            if ((activate != null && activate.ApplyOnActivate) || battleManager.SelectedPhase == PlayerSelectedAction.Attack)
            {
                if (battleManager.GetUnitAction(0).AttackActions.Find(p => ((AttackItemAction)p).IsTemporarily) != null)
                {
                    BlockClick();
                    battleManager.RemoveTemporaryActions(() =>
                    {
                        SetActions(true);
                        attackActionsGroup.GetFirstAction().OnActionSelect();
                        UnBlockClick();
                    });
                }
            }

            propTriggers.ActivatorsPresenting = false;
            battleManager.SelectPropActivator(null);
            battleManager.GetBattleBoard().gridUI.ClearNodesVisual();
            battleManager.GetBattleBoard().gridUI.CancelUpdateVisuals();
            activateActions.ActionGroupSelection.ResetItems();

            // Closing a real activator outside the attack phase with movement spent brings Undo
            // back, the same rule as SetActionsInteractable.
            if (activate != null &&
                battleManager.SelectedPhase != PlayerSelectedAction.Attack &&
                battleManager.GetHumanPlayer().GetCurrentUnit(0).GetMovementPoints() == 0)
            {
                moveActionsGroup.EnableUndoAction(true);
            }
        }

        /// <summary>
        /// An empty list clears all triggers. Otherwise triggers are updated unless the first
        /// attack is temporary, in which case the existing triggers are left as they are. Both
        /// branches assume at least one attack in the non-empty case.
        /// </summary>
        private void SetActionActivateIsPossible(List<IActivate> activates)
        {
            var allActivatesCount = activates;
            if (activates.Count == 0)
            {
                ClearActivators();
            }
            else
            {
                if (!(battleManager.GetUnitAction(0).AttackActions[0] as AttackItemAction).IsTemporarily)
                {
                    propTriggers.UpdateItems(allActivatesCount);
                }
            }
        }

        private void ClearActivators(bool finished = true)
        {
            propTriggers.ResetItems();
        }

        /// <summary>
        /// Focus moves to the activator group and every other group is cleared. For actions needing
        /// confirmation, a first press only highlights the action; it activates when the state
        /// reaches Activate, and resetting to None means the next press starts over. Only the
        /// direct path blocks input.
        /// </summary>
        private void OnActivateSelected(ActionSelection selectedAction, bool clicked)
        {
            attackActionsGroup.SetGroupSelected(false);
            moveActionsGroup.SetGroupSelected(false);
            boosterActionGroup.SetGroupSelected(false);
            activateActions.SetGroupSelected(true);
            attackActionsGroup.DeselectAll();
            boosterActionGroup.DeselectAll();
            moveActionsGroup.DeselectAll();

            if (selectedAction.confirmationNeeded)
            {
                if (selectedAction.selectionState == ActionSelectionState.Activate)
                {
                    battleManager.ActivateAction(selectedAction.Node, selectedAction.Title);
                    selectedAction.selectionState = ActionSelectionState.None;
                }

                return;
            }

            BlockClick();
            battleManager.ActivateAction(selectedAction.Node, selectedAction.Title);
        }

        /// <summary>
        /// The activator and move groups are always reset and the move handler unhooked. An AI unit
        /// stops there and the attack group is left as it was. The final SetupGroup flag is inverse
        /// for the two groups: for a fresh, healthy unit move gets true and attack false; after
        /// moving, move gets false and attack true.
        /// </summary>
        private void SetActions(bool isHuman)
        {
            activateActions.ActionGroupSelection.ResetItems();
            moveActionsGroup.ResetItems();
            moveActionsGroup.OnActionSelected -= OnMoveSelected;
            if (!isHuman)
            {
                return;
            }

            moveActionsGroup.OnActionSelected += OnMoveSelected;
            Unit currentEnemy = battleManager.GetUnitAction(0) as Unit;

            List<IActionItem> movementList = new List<IActionItem>();
            // A crippled unit gets a single placeholder instead of its moves; otherwise every move
            // except SkipItemAction is listed.
            if (currentEnemy.IsCrippled)
            {
                movementList.Add(new DummyCrippleAction());
            }
            else
            {
                movementList = battleManager.GetUnitAction(0).MoveActions.FindAll(p => !(p is SkipItemAction));
            }

            moveActionsGroup.SetupGroup(movementList, 0, !currentEnemy.hasMooved);

            attackActionsGroup.ResetItems();
            attackActionsGroup.OnActionSelected -= OnAttackSelected;
            attackActionsGroup.OnActionSelected += OnAttackSelected;
            List<IActionItem> attackActionList = new List<IActionItem>();
            // A disarmed unit sees a placeholder plus the "Skip" attack when one exists, so it can
            // still end its turn from the attack group.
            if (currentEnemy.IsDisarmed)
            {
                var skipAction = battleManager.GetUnitAction(0).AttackActions.FirstOrDefault(action => action.Name == "Skip");
                attackActionList.Add(new DummyDisarmAction());
                if (skipAction != null)
                {
                    attackActionList.Add(skipAction);
                }
            }
            else
            {
                attackActionList = battleManager.GetUnitAction(0).AttackActions;
            }

            attackActionsGroup.SetupGroup(attackActionList, 0, (battleManager.GetUnitAction(0) as Unit)?.IsCrippled == true || currentEnemy.hasMooved);
        }

        /// <summary>
        /// Raised when the move list changes. It closes the activator menu first, then reselects
        /// the first move button.
        /// </summary>
        private void SetMoveActionsUI()
        {
            HideActivateActions(null);
            UpdateMoveActionsUI(moveActionsGroup.GetFirstAction());
        }

        /// <summary>
        /// Puts the focus back on the move group like OnMoveSelected does, but sends no selection
        /// to the battle manager; listeners only receive the title of the given action.
        /// </summary>
        private void UpdateMoveActionsUI(ActionSelection actionSelection)
        {
            attackActionsGroup.DeselectAll();
            boosterActionGroup.DeselectAll();
            attackActionsGroup.SetGroupSelected(false);
            moveActionsGroup.SetGroupSelected(true);
            boosterActionGroup.SetGroupSelected(false);
            activateActions.ActionGroupSelection.DeselectAll();
            activateActions.ActionGroupSelection.ResetItems();
            moveActionsGroup.SelectCurrent();
            
            OnMoveTypeSelected?.Invoke(actionSelection.Title);
        }

        /// <summary>
        /// Move phase is entered before the Skip check, so skipping also leaves the move phase set.
        /// Activating "Skip" ends the turn without raising OnMoveTypeSelected. A button that has
        /// been toggled off sends -1 instead of the group index.
        /// </summary>
        private void OnMoveSelected(ActionSelection actionSelection, bool clicked)
        {
            attackActionsGroup.DeselectAll();
            boosterActionGroup.DeselectAll();
            attackActionsGroup.SetGroupSelected(false);
            moveActionsGroup.SetGroupSelected(true);
            boosterActionGroup.SetGroupSelected(false);
            activateActions.SetGroupSelected(false);
            activateActions.ActionGroupSelection.DeselectAll();
            activateActions.ActionGroupSelection.ResetItems();
            
            battleManager.SelectMovePhase();
            
            if (actionSelection.selectionState == ActionSelectionState.Activate && actionSelection.ID == "Skip")
            {
                SkipTurnAction();
                return;
            }
            
            if (clicked)
            {
                combatUISounds.OnActionSelect();
            }
            battleManager.SelectMoveAction(actionSelection.IsSelected ? moveActionsGroup.SelectedIndex : -1);
            if (actionSelection.IsSelected == false)
            {
                infoWindow.Hide();
            }
            
            OnMoveTypeSelected?.Invoke(actionSelection.Title);
        }

        /// <summary>
        /// Focus goes to the attack group, the attack phase is entered and the activator menu is
        /// closed before the null check. A null selection therefore still changes the phase.
        /// </summary>
        private void OnAttackSelected(ActionSelection selectedAction, bool clicked)
        {

            activateActions.ActionGroupSelection.DeselectAll();
            boosterActionGroup.DeselectAll();
            
            attackActionsGroup.SetGroupSelected(true);
            moveActionsGroup.SetGroupSelected(false);
            boosterActionGroup.SetGroupSelected(false);
            activateActions.SetGroupSelected(false);
            moveActionsGroup.DeselectAll();
            battleManager.SelectAttackPhase();
            HideActivateActions(null, false);
            
            if (clicked)
            {
                combatUISounds.OnActionSelect();
            }

            if (selectedAction == null)
            {
                return;
            }

            var attackList = battleManager.GetUnitAction(0).AttackActions;
            // Looked up by title among AttackItemAction entries only, so placeholder actions such
            // as the disarm one never match.
            var action = attackList
                .FindAll(action => action is AttackItemAction)
                .Select(a => a as AttackItemAction)
                .FirstOrDefault(a => a.Name == selectedAction.Title);

            if (action == null)
            {
                // When the title is not found but temporary attacks exist, they are removed first.
                // This method then re-enters itself with the captured selection, where the title
                // may now match. If it still does not match, the second pass returns at the null
                // check below.
                if (attackList.Find(p => (p as AttackItemAction) is { IsTemporarily: true }) != null)
                {
                    ActionSelection tempSelected = selectedAction;
                    bool tempClicked = clicked;
                    activateActions.ActionGroupSelection.ResetItems();
                    battleManager.RemoveTemporaryActions(() => { OnAttackSelected(tempSelected, tempClicked); });
                    return;
                }
            }
            if (action == null)
            {
                return;
            }

            // Choosing a temporary attack itself also clears the temporary list, here without
            // waiting for a callback.
            if (action.IsTemporarily)
            {
                battleManager.RemoveTemporaryActions();
            }

            int index = attackList.IndexOf(action);
            // Targetless attacks follow the button state: Select toggles the selection (index or
            // -1), Activate fires the attack unless it is cooling down, and either Skip ID ends
            // the turn instead. Targeted attacks are only selected here.
            if (action.WithoutTarget)
            {
                switch (selectedAction.selectionState)
                {
                    case ActionSelectionState.None:
                        break;
                    case ActionSelectionState.Select:
                        {
                            battleManager.SelectAttackAction(selectedAction.IsSelected ? index : -1);
                        }
                        break;
                    case ActionSelectionState.Activate:

                        if (selectedAction.ID == "Skip" || selectedAction.ID == "SkipDefend")
                        {
                            SkipTurnAction();
                            return;
                        }
                        if (action.IsInCooldown())
                        {
                            break;
                        }

                        battleManager.ActivateAttackActionWithoutTarget();
                        break;
                    default:
                        // Any selection state beyond these three throws.
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                battleManager.SelectAttackAction(selectedAction.IsSelected ? index : -1);
            }

            if (selectedAction.IsSelected == false)
            {
                infoWindow.Hide();
            }
            
            // The tutorial, if running, resumes half a second after an attack choice;
            // OnActionSelected fires immediately.
            StartCoroutine(ResumeTutorial(timeToWait: .5f));
            OnActionSelected?.Invoke(selectedAction.Title);
        }

        /// <summary>
        /// Clears focus from all four groups, but deselects items only in the move and attack
        /// groups.
        /// </summary>
        private void ClearActions()
        {
            moveActionsGroup.DeselectAll();
            attackActionsGroup.DeselectAll();
            attackActionsGroup.SetGroupSelected(false);
            moveActionsGroup.SetGroupSelected(false);
            boosterActionGroup.SetGroupSelected(false);
            activateActions.SetGroupSelected(false);
        }

        /// <summary>
        /// Public so UI buttons can call it too. Skips from both move and attack buttons come
        /// through here.
        /// </summary>
        public void SkipTurnAction()
        {
            ClearActions();
            battleManager.SkipTurn();
            combatUISounds.SkipTurn();
        }

        /// <summary>
        /// Only the human side shows the bar and prop triggers when the indicator closes; onFinish
        /// waits for the bar's show animation.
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
        /// With no tutorial, onFinish runs synchronously before the first yield, so callers
        /// continue in the same frame. With a tutorial, it waits in scaled time, unblocks input,
        /// and hands onFinish to the panel, which decides when it runs.
        /// </summary>
        private IEnumerator ResumeTutorial(Action onFinish = null, float timeToWait = 0.5f)
        {
            if (!tutorial.InProgress)
            {
                onFinish?.Invoke();
                yield break;
            }

            yield return new WaitForSeconds(timeToWait);
            UnBlockClick();
            tutorial.ResumePanel(onFinish);
        }

        /// <summary>
        /// Input is blocked in both branches, but only the show branch re-enables it, once the
        /// animator finishes the panel state. The hide branch never calls onActionBarShown and also
        /// closes the radial menu and info window.
        /// </summary>
        private void ShowActionBar(bool show, Action onActionBarShown = null)
        {
            BlockClick();
            if (show)
            {
                actionBarAnimator.SetBool(_SHOW, true);
                StartCoroutine(actionBarAnimator.WaitOnStateFinish(delegate
                {
                    UnBlockClick();
                    onActionBarShown?.Invoke();
                }, _IS_SHOWING_PLAYER_PANEL));
            }
            else
            {
                actionBarAnimator.SetBool(_SHOW, false);
                activateActions.gameObject.SetActive(false);
                infoWindow.Hide();
            }
        }

        /// <summary>
        /// Shared by pre-action and pre-movement events; the unit argument is ignored.
        /// </summary>
        private void BattleManager_OnPreAction(IUnit unit)
        {
            BattleManager_OnAction(true);
        }

        /// <summary>
        /// Shared by post-action, post-movement and skip events; the unit argument is ignored.
        /// </summary>
        private void BattleManager_OnPostAction(IUnit unit)
        {
            BattleManager_OnAction(false);
        }

        /// <summary>
        /// Starting an action hides the bar and triggers. Finishing one shows them again only while
        /// some human unit is still selectable and alive. If the current unit has already moved and
        /// still has action points, the attack group is highlighted. When no unit qualifies, the
        /// bar stays hidden and input stays blocked.
        /// </summary>
        private void BattleManager_OnAction(bool startAction)
        {
            if (startAction)
            {
                ShowActionBar(false, null);
                propTriggers.gameObject.SetActive(false);
                if (propTriggers.gameObject.activeInHierarchy)
                {
                    HideActivateActions(null);
                }
            }
            else
            {
                TBPlayer player = battleManager.GetHumanPlayer();
                Unit curr = battleManager.GetUnitAction(0) as Unit;
                if (player.units.Find(p => p.CanBeSelected() && p.GetHealthPoints() > 0) != null)
                {
                    ShowActionBar(true, UnBlockClick);
                    propTriggers.gameObject.SetActive(true);
                    if (curr.hasMooved && curr.GetActionPoints() > 0)
                    {
                        attackActionsGroup.SelectCurrent();
                    }
                }
                else
                {
                    ShowActionBar(false, null);
                    propTriggers.gameObject.SetActive(false);
                }
            }
        }
        
        /// <summary>
        /// The enemy panel hears about every unit change, human or AI. Only human units reset Undo
        /// and refresh the switcher with their neighbours in both directions.
        /// </summary>
        private void OnUnitChanged(bool isPlayer)
        {
            Unit unit = battleManager.GetUnitAction(0) as Unit;
            if (unit == null)
            {
                return;
            }

            enemyPanel.CurrentEnemyPlayer(unit);
            if (isPlayer)
            {
                moveActionsGroup.EnableUndoAction(false);
                characterSwitcher.gameObject.SetActive(true);
                characterSwitcher.SetUnit(unit, GetPlayerNextUnit(-1), GetPlayerNextUnit(1));
                characterSwitcher.SetCanSelectOtherCharacter(CanSelectOtherCharacter());
            }
        }

        /// <summary>
        /// Adding Count keeps the index non-negative for direction -1. With 3 units and the current
        /// one at 0 going back, it tries (0-1+3)%3=2, then (0-2+3)%3=1. Both checks apply to the
        /// candidate, and it returns null when none fits or there is only one unit.
        /// </summary>
        private Unit GetPlayerNextUnit(int direction)
        {
            TBPlayer player = battleManager.GetHumanPlayer();
            for (int i = 1; i < player.units.Count; i++)
            {
                int currentIndex = player.units.IndexOf(player.GetCurrentUnit(0) as Unit);
                int nextIndex = (currentIndex + (direction * i) + player.units.Count) % player.units.Count;

                if (player.units[nextIndex].CanBeSelected() && player.units[nextIndex].CanBeDeselected())
                {
                    return player.units[nextIndex];
                }
            }

            return null;
        }

        /// <summary>
        /// Runs the same forward scan as SetNextPlayerUnit without selecting anything. Because it
        /// visits every other index, true means a switch in either direction would succeed.
        /// </summary>
        private bool CanSelectOtherCharacter()
        {
            TBPlayer player = battleManager.GetHumanPlayer();
            for (int i = 1; i < player.units.Count; i++)
            {
                int currentIndex = player.units.IndexOf(player.GetCurrentUnit(0) as Unit);
                int nextIndex = (currentIndex + i) % player.units.Count;

                if (player.units[nextIndex].CanBeSelected() && player.units[currentIndex].CanBeDeselected())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects every AIUnit from all players, whichever player owns it, and rebuilds the panel
        /// from scratch. It runs on battle start and on every unit creation.
        /// </summary>
        private void SetupEnemyPanel(Unit newUnit)
        {
            var enemies = new List<Unit>();
            foreach (var player in battleManager.Players)
            {
                foreach (var unit in player.units)
                {
                    if(!(unit is AIUnit))
                        continue;
                    
                    enemies.Add(unit);
                }
            }
            
            enemyPanel.Setup(enemies, OnEnemyUnitSelected);
        }
        
        private void OnEnemyUnitSelected(Unit unit)
        {
            SetFocus(unit.WorldPos());
        }

        /// <summary>
        /// RemoveAll runs before Setup so a new battle does not stack bars. Units from every player
        /// and the attackable props are set up in two separate calls.
        /// </summary>
        private void SetupHelathbarController()
        {
            var units = new List<Unit>();
            foreach (var player in battleManager.Players)
            {
                foreach (var unit in player.units)
                {
                    units.Add(unit);
                }
            }
            healthbars.RemoveAll();
            healthbars.Setup(units);
            healthbars.Setup(battleManager.AttackableProps());
        }
        
        private void HideLevelGoal(bool obj)
        {
            levelGoalInfo.HideLevelGoal();
        }

        private void UpdateLevelGoal(LevelGoal arg1, int arg2)
        {
            levelGoalInfo.SetLevelGoal(arg1, arg2);
        }

        /// <summary>
        /// Re-enables input after a prop held in hands is activated; ShowActivateActions blocks
        /// input for props that apply on activate.
        /// </summary>
        private void OnPropInHandsActivated()
        {
            UnBlockClick();
        }

        
        /// <summary>
        /// Only the turn-start handler is removed right away, so no later turn reopens the HUD. The
        /// other battle handlers stay until OnGameOverScreenClose.
        /// </summary>
        private void ShowGameResult(bool isWinGame)
        {
            StartCoroutine(DelayGameOverScreen(isWinGame));
            battleManager.OnPlayerTurnStarted -= PlayerTurnChanged;
            infoWindow.Hide();
            healthbars.RemoveAll();
        }

        /// <summary>
        /// Waits one frame. The result state is set before the panel is activated, and the close
        /// handler is attached only once the screen is showing.
        /// </summary>
        IEnumerator DelayGameOverScreen(bool isWinGame)
        {
            yield return null;
            UnBlockClick();
            gameResultPanel.GetComponent<GameresultScreen>().SetScreenState(isWinGame);
            gameResultPanel.SetActive(true);
            GameresultScreen.OnGameResult += OnGameOverScreenClose;
        }
        
        /// <summary>
        /// Removes itself first, so each shown screen triggers this once. The panel turns off two
        /// real-time seconds later, unaffected by Time.timeScale.
        /// </summary>
        private void OnGameOverScreenClose(bool isWin)
        {
            GameresultScreen.OnGameResult -= OnGameOverScreenClose;
            StartCoroutine(DelayGameOverTurnOff());
            if (battleManager != null)
            {
                UnSubscribeFromBattle();
            }
        }

        private IEnumerator DelayGameOverTurnOff()
        {
            yield return new WaitForSecondsRealtime(2);
            gameResultPanel.SetActive(false);
        }

        private void BlockClick()
        {
            graphicRaycaster.enabled = false;
        }

        private void UnBlockClick()
        {
            graphicRaycaster.enabled = true;
        }

        /// <summary>
        /// Input stays blocked until temporary actions are removed. Then the undo runs, the current
        /// unit's activators are rebuilt for the node it now stands on, and input reopens.
        /// </summary>
        public void UndoMove()
        {
            BlockClick();

            battleManager.RemoveTemporaryActions(() =>
            {
                UndoManager.Undo();
                Unit unit = battleManager.GetUnitAction(0) as Unit;
                unit.SetupActivators(unit.currentNode);
                UnBlockClick();
            }, false);
        }
        
        
        /// <summary>
        /// Positive directions go forward and anything else, including zero, goes back. Focus is
        /// cleared only when a switch actually happened.
        /// </summary>
        public void SelectCharacter(int direction)
        {
            if (direction > 0)
            {
                if (SetNextPlayerUnit())
                {
                    battleManager.ClearFocus();
                }
            }
            else
            {
                if (SetPreviousPlayerUnit())
                {
                    battleManager.ClearFocus();
                }
            }
        }
        
        /// <summary>
        /// Keyboard navigation across groups in the order booster, move, attack. Each group's
        /// Select returns whether it could move within itself; when it cannot, control passes to
        /// the neighbouring group. Example: at the last move button, +1 fails inside the move
        /// group, so the attack group's Select(+1, true) is called. Going back from the first
        /// attack tries the move group, then the booster group. The radial menu is handled on its
        /// own at the end.
        /// </summary>
        public void Select(int direction)
        {
            // Set before any navigation so the grid info reacts differently to the next info
            // event.
            gridInfo.shouldIgnoreNextInfo = true;
            if (boosterActionGroup.gameObject.activeInHierarchy && boosterActionGroup.IsInFocus)
            {
                if (boosterActionGroup.Select(direction))
                {
                    return;
                }

                if (direction > 0)
                {
                    moveActionsGroup.Select(0, true);
                    return;
                }
            }
            
            if (moveActionsGroup.IsInFocus)
            {
                if (moveActionsGroup.Select(direction))
                {
                    return;
                }

                if (direction < 0)
                {
                    if (boosterActionGroup.gameObject.activeInHierarchy && boosterActionGroup.Select(direction, true))
                    {
                        return;
                    }
                }

                if (direction > 0)
                {
                    attackActionsGroup.Select(direction, true);
                    return;
                }
            }

            if (attackActionsGroup.IsInFocus)
            {
                if (attackActionsGroup.Select(direction))
                {
                    return;
                }
                if (direction < 0)
                {
                    if (moveActionsGroup.Select(0, true))
                    {
                        return;
                    }

                    if (boosterActionGroup.Select(direction, true))
                    {
                        return;
                    }
                }
            }

            if (activateActions.IsInFocus)
            {
                activateActions.Select(direction, false);
            }
        }

        public void SwitchActions()
        {
        }

        /// <summary>
        /// Priority: a visible radial menu wins even without focus, then the focused booster,
        /// attack or move group. The move group counts only when Undo is enabled, and then
        /// confirming performs the undo. Only selections that need confirmation are fired again;
        /// everything else returns false.
        /// </summary>
        public bool Confirm()
        {
            ActionSelection action = null;
            
            if (activateActions.ActionGroupSelection.IsVisible)
            {
                action = activateActions.ActionGroupSelection.Selected;
            }
            else if (boosterActionGroup.IsVisible && boosterActionGroup.IsInFocus)
            {
                action = boosterActionGroup.Selected;
            }
            else if (attackActionsGroup.IsVisible && attackActionsGroup.IsInFocus)
            {
                action = attackActionsGroup.Selected;
            }
            else if(moveActionsGroup.IsVisible && moveActionsGroup.IsInFocus && moveActionsGroup.IsUndoEnabled)
            {
                UndoMove();
                return true;
            }

            if (action != null && action.confirmationNeeded)
            {
                action.OnActionSelect();
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Ignored while input is blocked, and each call peels back one layer: prop trigger, radial
        /// menu, move group, attack group. After deselecting a prop trigger, the first attack is
        /// reselected only once input is enabled again.
        /// </summary>
        public void Deselect()
        {
            if (graphicRaycaster.enabled)
            {
                if (propTriggers.SelectedIndex != -1)
                {
                    propTriggers.Deselect();
                    StartCoroutine(WaitForRayCasterToEnable(() => attackActionsGroup.GetFirstAction().OnActionSelect()));
                    return;
                }

                if (activateActions.ActionGroupSelection.IsVisible)
                {
                    activateActions.ActionGroupSelection.Deselect();
                    return;
                }

                if (moveActionsGroup.IsVisible)
                {
                    moveActionsGroup.Deselect();
                    return;
                }

                if (attackActionsGroup.IsVisible)
                {
                    attackActionsGroup.Deselect();
                    return;
                }
            }
        }

        /// <summary>
        /// Polls once per frame. If input never reopens, it keeps waiting until Unity stops the
        /// coroutine with the object.
        /// </summary>
        private IEnumerator WaitForRayCasterToEnable(Action onFinish)
        {
            while (!graphicRaycaster.enabled)
            {
                yield return null;
            }
            onFinish?.Invoke();
        }

        /// <summary>
        /// Prop opening requests are dropped while input is blocked.
        /// </summary>
        public void OpenProp(Node node)
        {
            if (graphicRaycaster.enabled)
            {
                propTriggers.TryOpenProp(node);
            }
        }

        /// <summary>
        /// Shows info for the acting unit; DisplayObjectInfo ignores anything that is not a Unit,
        /// including null.
        /// </summary>
        public void ToggleInfo()
        {
            DisplayObjectInfo(battleManager.GetUnitAction(0) as Unit);
        }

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
        /// ActionBar and MoveActionBar both point at the selected move button's frame. Identifiers
        /// not listed return null.
        /// </summary>
        public override GameObject GetTutorialTarget(TutorialData.TutorialElementIdentifier identifier)
        {
            switch (identifier)
            {
                case TutorialData.TutorialElementIdentifier.ActionBar:
                case TutorialData.TutorialElementIdentifier.MoveActionBar:
                    return moveActionsGroup.Selected.SelectionFrame.gameObject;
                case TutorialData.TutorialElementIdentifier.AttackActionBar:
                    return attackActionsGroup.Selected.SelectionFrame.gameObject;
            }

            return null;
        }

        /// <summary>
        /// The element list is rebuilt before each entry. The index advances even when the list is
        /// null, exhausted, or holds a null entry at that position.
        /// </summary>
        private void ShowTutorial()
        {
            SetupTutorialElements();

            if (battleManager.TutorialDataList != null && tutorialIndex < battleManager.TutorialDataList.Count)
            {
                TutorialData tutorialData = battleManager.TutorialDataList[tutorialIndex];
                if (tutorialData != null)
                {
                    tutorial.tutorialElements = _tutorialElements;
                    tutorial.SetTutorial(tutorialData);
                }
            }

            tutorialIndex++;
        }

        /// <summary>
        /// This HUD and the battle manager are registered as tutorial elements next to the enemy
        /// panel and the character switcher.
        /// </summary>
        private void SetupTutorialElements()
        {
            _tutorialElements.Clear();
            _tutorialElements.Add(enemyPanel);
            _tutorialElements.Add(characterSwitcher);
            _tutorialElements.Add(this);
            _tutorialElements.Add(battleManager);
        }

        /// <summary>
        /// The node is found by a linear search over all grid nodes by name. Move steps click the
        /// node: selection then advances the tutorial, while execution suspends the panel first.
        /// Attack selection highlights the current attack button and execution attacks the named
        /// tile, both after suspending. Other action types are ignored.
        /// </summary>
        private void OnActionFromTutorial(TutorialData.MandatoryTutorialElement mandatoryTutorialElement)
        {
            TutorialData.ActionType actionType = mandatoryTutorialElement.actionType;
            Node node = battleManager.GetBattleBoard().grid.GetAllNodes().ToList().Find(N => N.name == mandatoryTutorialElement.tileName);
            switch (actionType)
            {
                case TutorialData.ActionType.Move:
                    if (mandatoryTutorialElement.actionPhase == TutorialData.ActionPhase.Selection)
                    {
                        battleManager.GetHumanPlayer().NodeClicked(node);
                        tutorial.ShowNext();
                    }
                    else if (mandatoryTutorialElement.actionPhase == TutorialData.ActionPhase.Execution)
                    {
                        tutorial.SuspendPanel();
                        battleManager.GetHumanPlayer().NodeClicked(node);
                    }
                    break;
                case TutorialData.ActionType.Attack:
                    if (mandatoryTutorialElement.actionPhase == TutorialData.ActionPhase.Selection)
                    {
                        tutorial.SuspendPanel();
                        attackActionsGroup.SelectCurrent();
                    }
                    else
                    {
                        tutorial.SuspendPanel();
                        battleManager.AttackToNode(mandatoryTutorialElement.tileName);
                    }
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Only the two long info identifiers are handled, and the panel is suspended before the
        /// matching info view opens.
        /// </summary>
        private void OnLongActionFromTutorial(TutorialData.TutorialDataElement obj)
        {
            if (obj.identifier != TutorialData.TutorialElementIdentifier.CharacterInfoLong &&
                obj.identifier != TutorialData.TutorialElementIdentifier.EnemyInfoLong)
            {
                return;
            }

            tutorial.SuspendPanel();
            switch (obj.identifier)
            {
                case TutorialData.TutorialElementIdentifier.CharacterInfoLong:
                    characterSwitcher.ShowInfo();
                    break;
                case TutorialData.TutorialElementIdentifier.EnemyInfoLong:
                    enemyPanel.ShowInfoForTutorial();
                    break;
            }
        }

        /// <summary>
        /// Only mandatory items with mandatory data are handled. Both target identifiers swap out
        /// any existing Tile for the named node's tile, so the list holds at most one. Other
        /// identifiers leave the list as it is.
        /// </summary>
        private void OnTutorialItemPrepare(TutorialData.TutorialDataElement item)
        {
            if (item.elementType != TutorialData.TutorialElementType.Mandatory)
            {
                return;
            }

            TutorialData.MandatoryTutorialElement mandatoryData = item.mandatoryInfo;
            if (mandatoryData == null)
            {
                return;
            }

            Node node = battleManager.GetBattleBoard().grid.GetNode(mandatoryData.tileName);
            switch (item.identifier)
            {
                case TutorialData.TutorialElementIdentifier.MoveTargetTile:
                    _tutorialElements.RemoveAll(el => el is Tile);
                    _tutorialElements.Add(node.GridTile);
                    break;
                case TutorialData.TutorialElementIdentifier.AttackTargetTile:
                    _tutorialElements.RemoveAll(el => el is Tile);
                    _tutorialElements.Add(node.GridTile);
                    break;
                default:
                    return;
            }

            tutorial.tutorialElements = _tutorialElements;
        }

        /// <summary>
        /// AI units leave the group unchanged. Units without boosters hide it. The -= before +=
        /// keeps exactly one handler, and the items are cast to IActionItem for SetupGroup.
        /// </summary>
        private void SetBoosterActions(bool isHuman)
        {
            if (!isHuman)
            {
                return;
            }
            
            var boosterItems = battleManager.GetUnitAction(0).BoosterActions;
            if (boosterItems.Count > 0)
            {
                boosterActionGroup.ResetItems();

                boosterActionGroup.OnActionSelected -= OnBoosterSelected;
                boosterActionGroup.OnActionSelected += OnBoosterSelected;
                boosterActionGroup.SetupGroup(boosterItems.Select(i => (IActionItem) i).ToList(), 0, false);
                boosterActionGroup.gameObject.SetActive(true);
                return;
            }
            boosterActionGroup.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Every booster selection clears the battle phase. Activation happens only on a click
        /// while in the Activate state. The group is rebuilt right after the request, while input
        /// waits for the activation callback.
        /// </summary>
        private void OnBoosterSelected(ActionSelection selectedAction, bool clicked)
        {
            attackActionsGroup.SetGroupSelected(false);
            moveActionsGroup.SetGroupSelected(false);
            boosterActionGroup.SetGroupSelected(true);
            activateActions.SetGroupSelected(false);
            attackActionsGroup.DeselectAll();
            moveActionsGroup.DeselectAll();
            
            battleManager.SelectPhaseNone();
            if (clicked && selectedAction.selectionState == ActionSelectionState.Activate)
            {
                BlockClick();
                battleManager.ActivateBoosterItem(selectedAction.SelectionIndex, UnBlockClick);
                SetBoosterActions(true);
            }
        }
        
        /// <summary>
        /// isHuman is ignored; the reset always restores the human setup and shows the bar without
        /// a callback, so input stays blocked.
        /// </summary>
        private void ResetUnitTurn(bool isHuman)
        {
            SetActions(true);
            ShowActionBar(true, null);
            propTriggers.gameObject.SetActive(true);
        }

        public override bool IsInputEnabled()
        {
            return graphicRaycaster.enabled;
        }

        /// <summary>
        /// Does nothing unless the result panel is active and carries a GameresultScreen.
        /// </summary>
        public void ShowInventory()
        {
            if (!gameResultPanel.activeInHierarchy)
            {
                return;
            }
            
            if(gameResultPanel.TryGetComponent(out GameresultScreen gameresultScreen))
            {
                gameresultScreen.ShowInventoryDefeatScreen();
            }
        }

        public bool IsTutorialInProgress()
        {
            return tutorial.InProgress;
        }
    }
}
