/*
 * Runs a turn-based battle. StartBattle wires the board, players, props, boat pusher and
 * evacuation zone together, and from then on the manager re-raises unit and player events as its
 * own events for UI and other listeners. Turns are driven by callbacks. Each player's preTurn and
 * postTurn delegates start the PreTurn and PostTurn coroutines. PostTurn advances
 * currentPlayerIndex; a wrap to index 0 runs the cycle props and PostCycle before the next
 * StartTurn, and any other index first runs props flagged for human turns. ActiveEffects is the
 * shared list that every timed hook scans and executes, while a set of bool flags keeps
 * IsInputAllowed false as these coroutines run.
 */
using Cinemachine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using VeldeFen.Library;
using VeldeFen.Highwater;
using FMODUnity;
using VeldeFen.Highwater.Inputs;
using VeldeFen.Highwater.BattleSystem;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.UndoSystem;
using VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos;
using VeldeFen.Highwater.Cameras;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.Graphics;
using VeldeFen.Highwater.UI;
using VeldeFen.Highwater.UI.Tutorial;
using VeldeFen.Highwater.UI.Dialog;
using VeldeFen.Highwater.Social.Achievements;


#pragma warning disable 0067


namespace VeldeFen.Highwater.BattleSystem
{
    /// <summary>
    /// Single control point for one battle and also an undo originator whose memento carries only
    /// the ActiveEffects list.
    /// </summary>
    public class BattleManager : BattleControlSystem, IBattleInput, ITutorialElement, IOriginator<IMemento>
    {
        /// <summary>
        /// Seconds PreTurn waits before it processes the new player's PRE_TURN effects.
        /// </summary>
        public const float CHANGE_PLAYER_TURN_DELAY = 1.0f;

        public EventReference specialMusic;
        [SerializeField]
        private List<TBPlayer> players;
        [SerializeField]
        private BattleBoard battleBoard;
        [SerializeField]                    
        private TurnBasedCamera battleCamera;
        [SerializeField]
        [ShowValueOnlyAttribute]
        public BoatPusher boatPusher;
        [SerializeField]
        [ShowValueOnlyAttribute]
        public BattlePosition boatPusherPosition;
        /// <summary>
        /// Every effect currently in play. It is seeded from effects already on board nodes in
        /// SetupBattleBoard and grows through OnEffectApplyed; CheckEffects and TryToExecuteEffect
        /// scan it, and the undo memento copies it.
        /// </summary>
        public List<ActionEffect> ActiveEffects { get; } = new List<ActionEffect>();

        [SerializeField][HideInInspector]                      
        private List<TurnProp> acriveProps = new List<TurnProp>();
        [Space]
        [SerializeField] private InCombatDialogHandler _inCombatDialogHandler;
        [SerializeField] private List<TutorialData> tutorialData;
        
        /// <summary>
        /// Created only when a TBPlayerHuman exists. It is checked after each movement, after each
        /// action and at every turn end.
        /// </summary>
        private EvacuationZoneController evacuationZoneController;
        /// <summary>
        /// Index of the acting player in players. OnPlayerTurnFinished advances it and skips
        /// eliminated players.
        /// </summary>
        int currentPlayerIndex;
        /// <summary>
        /// Set by OnBattleEnded. Once true, OnPlayerTurnFinished stops handing the turn to another
        /// player.
        /// </summary>
        bool isGameOver;
        /// <summary>
        /// Set on a human PreAction and cleared at the end of PostActionInternal, on the dead-unit
        /// exit there, or by BloodLustUnitReset.
        /// </summary>
        bool isShowingActivity;
        /// <summary>
        /// False for the first Preturn call, so the opening turn does not move the camera; Preturn
        /// sets it true afterwards.
        /// </summary>
        bool shouldFocusCameraOnPlayer = false;
        /// <summary>
        /// True while the end-of-cycle props and the PostCycle effects run.
        /// </summary>
        bool isPostCyclePeriod = false;
        /// <summary>
        /// True from ActivateBoosterItem until the player invokes the completion wrapper.
        /// </summary>
        bool isUsingBooster = false;
        /// <summary>
        /// Counts BloodLustUnitReset calls within the current turn. Preturn resets it, and a value
        /// of 4 or more triggers an achievement.
        /// </summary>
        int bloodLustCounter = 0;
        /// <summary>
        /// Starts true and is cleared only by the callback sent with OnPlayerTurnStarted on a human
        /// turn, so input stays blocked until a listener invokes that callback.
        /// </summary>
        bool isBattleInTransition = true;
        /// <summary>
        /// Set in PreMovement and cleared at the end of PostMovementInternal or in
        /// ActivateHumanPropTurns.
        /// </summary>
        bool isMovePeriod = false;
        bool isPreTurnPeriod = false;
        bool isPostTurnPeriod = false;

        /// <summary>
        /// Static, so listeners can learn of any battle without holding a manager reference; the
        /// instance comes as the argument.
        /// </summary>
        public static event System.Action<BattleManager> BattleStarted;
        public static event System.Action<BattleManager> BattleFinished;
        public event Action<bool> OnUnitChanged;
        public event Action<LevelGoal, int> OnLevelGoalSet;
        public event Action<IActiveObject> OnCurrentTargetSet;
        public override event Action<IUnit, string> OnUnitMove;
        public override event Action<IUnit, string> OnUnitDo;
        public override event Action<IUnit> OnSkip;
        public override event Action<IUnit, AttackItemAction> OnBoosterItemUsed;
        public override event Action<IUnit, string, string> OnActivate;
        public override event Action<IUnit, IActivate> OnPropInteraction;
        public override event Action OnBattleStarted;
        public override event Action OnUnitTurnFinished;        
        public override event Action OnUnitMoveFinished;
        public event Action<List<IActivate>> onActionActivateIsPossible;
        public event Action onPropInHandsActivated;
        public event Action onAttackListChanged;
        public event Action onMoveActionsListChanged;
        public event Action<IActionItem> OnAttackItemRemoved;
        public event Action<IUnit, ITrait, bool> OnTraitChange;
        public event Action<IUnit> OnPreMovement;
        public event Action<IUnit> OnPostMovement;
        public event Action<IUnit> OnPreAction;
        public event Action<IUnit> OnPostAction;   
        public event Action<Unit> OnUnitCreated;
        public event Action<ActionEffectExecutionTime> OnBuffChange;
        public override event Action<TBPlayer.PlayerSelectedAction,bool> OnPlayerActionChanged;
        public event Action<Unit> EnemyUnitClicked;
        /// <summary>
        /// true means the human side won and false means it lost. StartBattle subscribes
        /// OnBattleEnded here, and that handler removes itself on the first raise.
        /// </summary>
        public override event Action<bool> OnGameResult;
        /// <summary>
        /// The Action argument is non-null only on human turns; invoking it clears
        /// isBattleInTransition.
        /// </summary>
        public override event Action<bool, Action> OnPlayerTurnStarted;
        public event Action<bool> ResetUnit;
        public event Action<List<DamageInfo>> OnUnitTargetChanged;
        public event Action<IActiveObject> OnPressAndHoldNode;
        public event Action<Node> OnNodeSelected;
        public event Action OnGridDeselected;
        public event Action<TraitsType> OnTraitActivated;
        public event Action<Node> HalfCoverIndicatorUpdate;    
        
        public TurnBasedCamera BattleCamera => battleCamera;
        public List<TutorialData> TutorialDataList => tutorialData;
        /// <summary>
        /// True only on a human turn with no coroutine-driven phase running. Example: while a human
        /// unit walks, isMovePeriod is true, so this stays false until PostMovementInternal
        /// finishes.
        /// </summary>
        public bool IsInputAllowed => IsHumanPlayer && !isShowingActivity && !isBattleInTransition && !isPostCyclePeriod && !isUsingBooster && !isMovePeriod && !isPreTurnPeriod && !isPostTurnPeriod;

        #region Player Unit
        /// <summary>
        /// Not cached. Every read asks the acting player for its selected unit, so the value
        /// follows selection changes.
        /// </summary>
        IUnit CurrentUnit => players[currentPlayerIndex].GetCurrentUnit();
        #endregion Player Unit

        #region Common Functions

        /// <summary>
        /// Order matters. Undo history is cleared and this manager is added to it, and the board is
        /// initialized before the players so SetupPlayers can hand them its grid. The first
        /// player's StartTurn runs before the props, half cover and level goals are set up.
        /// </summary>
        public void StartBattle()
        {
            UndoManager.ClearHistory();
            UndoManager.AddToHistory(this);
            // A battle always opens with the first player in the list.
            currentPlayerIndex = 0;

            SetupBattleBoard();
            SetupPlayers();

            players[currentPlayerIndex].StartTurn(true);
            OnUnitChanged?.Invoke(IsHumanPlayer);
            OnBattleStarted?.Invoke();

            SetupBoatPusher();

            battleCamera.BattleStarted(this);
            BattleStarted?.Invoke(this);
            // Set again here so input stays blocked until the first human OnPlayerTurnStarted
            // callback clears it.
            isBattleInTransition = true;
            OnGameResult += OnBattleEnded;
            ShowPropOutline(true);

            SetuProps();
            SetupHalfCoverBuffs();
            // Sends Default first. The evacuation zone, AI players, generator props and boat
            // pusher may then raise OnLevelGoalSet again in that order.
            SetLevelGoal(LevelGoal.Default, 0);
            SetupEvacuationZone();
            SetupPlayersLevelGoal();
            SetupActiveProps();
            SetupBoatPusherLevelGoal();
        }

        /// <summary>
        /// Only GateProp entries among the board props receive BattleStarted; null slots are
        /// skipped.
        /// </summary>
        private void SetuProps()
        {
            foreach(var element in battleBoard.Props)
            {
                if(element != null && element is GateProp gatePropElement)
                {
                    gatePropElement.BattleStarted(this);    
                }
            }
          
        }

        /// <summary>
        /// Computes each unit's half-cover state once at battle start from the node it stands on,
        /// passing null as the first argument.
        /// </summary>
        private void SetupHalfCoverBuffs()
        {
            players.ForEach(p =>
            {
                p.units.ForEach(u => u.RefreshHalfCover(null, u.currentNode));
            });
        }

        /// <summary>
        /// Detaches the player, prop and boat-pusher handlers added during setup and destroys the
        /// flame objects of burn effects. It then empties ActiveEffects and the undo history.
        /// Per-unit handlers are removed earlier, in OnBattleEnded or OnUnitDied.
        /// </summary>
        public void EndBattle()
        {
            battleBoard.HideBoard();
            battleBoard.onNodePressAndHold -= OnPressAndHoldObject;

            players.ForEach(p =>
            {
                // These fields hold one assigned callback each, so they are nulled instead of
                // unsubscribed.
                p.postTurn = null;
                p.preTurn = null;
                p.resetTurn = null;
                p.nextCharacter = null;
                p.OnActionChanged -= PlayerActionChanged;
                p.OnUnitChanged -= UnitChanged;
                p.onUnitDied -= OnUnitDied;
                p.OnUnitTargetChanged -= TargetUnit;
                p.EnemyUnitClicked -= OnEnemyUnitClicked;
                p.OnUnitCreated -= OnNewUnitCreated;
                p.UnitTurnFinished -= UnitTurnFinished;
                p.UnitTurnMoveFinished -= UnitMoveFinished;
                p.OnHalfCoverIndicator -= OnHalfCoverIndicatorUpdate;

                var aI = p as TBPlayerAI;
                if(aI != null)
                {
                    aI.OnUnitSpawning -= OnUnitSpawning;
                }
                
            });

            acriveProps.ForEach(p =>
            {
                var activeProp = p as GeneratorProp;
                if(activeProp != null)
                {
                    activeProp.GameFinished -= OnGameResultProp;
                }
                else
                {
                    var prop = p as TheLibrarian;
                    if(prop != null)
                    {
                        // ShootingStarted was assigned as a delegate in SetupActiveProps, so it is
                        // cleared by nulling.
                        prop.ShootingStarted = null;
                    }
                }

                p.OnRemoveTurnProp -= RemoveTurnProp;
                
            });
            
            if(boatPusher != null)
            {
                boatPusher.GameFinished -= CheckBoatGameFinished;
            }
            
            // Flames are destroyed before Clear, because afterwards the effects that hold them are
            // no longer reachable from here.
            ActiveEffects.ForEach(effect =>
            {
                var burnEffect = effect as ActionEffectBurn;
                if(burnEffect != null && burnEffect.FlameObject != null)
                {
                    UnityEngine.Object.Destroy(burnEffect.FlameObject);
                }
            });

            
            ActiveEffects.Clear();
            UndoManager.ClearHistory();
        }

        /// <summary>
        /// Spawn hook for AI players. At the start, the camera shows an attack-style activity with
        /// the unit's position at both ends and no prop; at the end, the activity view is closed.
        /// </summary>
        private void OnUnitSpawning(Unit obj, bool isStart)
        {
            if(isStart)
            {
                battleCamera.ShowAttackActivity(obj.WorldPos(), obj.WorldPos(), null);
            }
            else
            {
                battleCamera.ActivityFinished();

            }
        }

        /// <summary>
        /// Highlights the node in the grid UI and lets a human player store it as its focus. On AI
        /// turns the cast yields null and that step is skipped. Listeners are notified either way.
        /// </summary>
        public void OnFocusNode(Node node)
        {
            battleBoard.gridUI.SelectedNode(node);
            (players[currentPlayerIndex] as IHumanPlayer)?.FocusNode(node);
            OnNodeSelected?.Invoke(node);
        }

        /// <summary>
        /// Clears the human player's focus, when there is one, and then deselects the grid through
        /// OnNothingClicked.
        /// </summary>
        public void ClearFocus()
        {
            (players[currentPlayerIndex] as IHumanPlayer)?.ClearFocus();
            OnNothingClicked();
        }

        /// <summary>
        /// Each player also receives this as nextCharacter in SetupPlayers, so players can recenter
        /// on their own unit.
        /// </summary>
        public void FocusCurrentCharacter()
        {
            FocusCharacter(CurrentUnit.WorldPos());
        }

        /// <summary>
        /// Centers the camera on the position and clears any focused node.
        /// </summary>
        public void FocusCharacter(Vector3 position)
        {
            battleCamera.SimpleFocus(position);
            ClearFocus();
        }

        /// <summary>
        /// Steps the human player's target selection in the given direction and focuses and centers
        /// the camera on the node it returns. On AI turns the cast yields null and nothing happens.
        /// </summary>
        public void SelectTarget(int direction)
        {
            Node node = (players[currentPlayerIndex] as IHumanPlayer)?.SelectTarget(direction);

            if (node != null)
            {
                OnFocusNode(node);
                battleCamera.SimpleFocus(node.WorldPosition);
            }
        }

        /// <summary>
        /// Null on AI turns, because only an IHumanPlayer exposes a focus node.
        /// </summary>
        public Node FocusNode => (players[currentPlayerIndex] as IHumanPlayer)?.GetFocusNode;

        /// <summary>
        /// A disabled tile counts as clicking nothing. Otherwise the camera recenters only when the
        /// tile was already selected, the player did not use the click and cursor mode is off.
        /// Example: clicking an already selected tile that the player ignores pans the camera to
        /// it.
        /// </summary>
        public void OnNodeClick(Node node, bool isInCursorMode = false)
        {
            if (node.TileCharacteristics.disabled)
            {
                OnNothingClicked();
                return;
            }

            // Read before the grid UI call below, so it reflects the selection as it was before
            // this click.
            bool isSelected = node.GridTile.IsSelected();
            battleBoard.gridUI.SelectedNode(node);

            bool didProcessInput = players[currentPlayerIndex].NodeClicked(node);
            if (isSelected && !didProcessInput && !isInCursorMode)
            {
                battleCamera.SimpleFocus(node.WorldPosition);
            }

            OnNodeSelected?.Invoke(node);
        }

        /// <summary>
        /// For a hacked Unit, the click goes to the node of its UnitInControl; any other unit uses
        /// its own node.
        /// </summary>
        public void OnUnitClicked(IUnit unit)
        {
            if (unit.IsHacked && unit is Unit currUnit)
            {
                OnNodeClick(currUnit.UnitInControl.currentNode);
            }
            else
            {
                OnNodeClick(unit.currentNode);
            }
        }

        /// <summary>
        /// Deselects the grid UI and tells listeners. It is used for disabled tiles, by ClearFocus
        /// and at every Preturn.
        /// </summary>
        public void OnNothingClicked()
        {
            battleBoard.gridUI.SelectedNode(null);
            OnGridDeselected?.Invoke();
        }

        /// <summary>
        /// Creates the list if it is null. The order of calls sets the turn order.
        /// </summary>
        public void AddPlayer(TBPlayer player)
        {
            if (players == null)
            {
                players = new List<TBPlayer>();
            }

            players.Add(player);
        }

        /// <summary>
        /// Props must be added before StartBattle, since SetupActiveProps subscribes only the props
        /// present at that point.
        /// </summary>
        public void AddActiveProp(TurnProp prop)
        {
            acriveProps.Add(prop);
        }

        /// <summary>
        /// Marks the game over so turns stop advancing, removes unit handlers from every unit still
        /// listed by a player, and lets each player finish. It then raises BattleFinished and turns
        /// prop outlines off.
        /// </summary>
        private void OnBattleEnded(bool win)
        {
            isGameOver = true;
            OnGameResult -= OnBattleEnded;
            players.ForEach(p => {
                p.units.ForEach(UnSubscribeUnitEvents);
                p.OnBattleFinish();
                });
            BattleFinished?.Invoke(this);
            ShowPropOutline(false);
        }

        /// <summary>
        /// Routes new node effects to OnEffectApplyed and seeds ActiveEffects with effects already
        /// attached to nodes; these bypass CanEffectBeAdded. It reads currentPlayerIndex, which
        /// StartBattle has just set to 0.
        /// </summary>
        private void SetupBattleBoard()
        {
            battleBoard.Initialize();
            battleBoard.grid.SetNodeEffectCallback(OnEffectApplyed);
            ActiveEffects.AddRange(battleBoard.grid.GetAllNodes().SelectMany(n => n.AttackEffects));
            battleBoard.onNodePressAndHold += OnPressAndHoldObject;
            battleBoard.gridUI.SetCurrentPlayer(players[currentPlayerIndex]);
        }

        /// <summary>
        /// For each player, hooks every current unit, assigns the turn-flow delegates and grid
        /// references, and subscribes to its events. It then rebuilds EnemyTeams as every other
        /// player not listed in its FriendlyTeams before calling its StartBattle. Example: with
        /// Human, AI1 and AI2, where Human lists AI1 as friendly, Human's EnemyTeams becomes [AI2].
        /// </summary>
        private void SetupPlayers()
        {
            players.ForEach(p =>
            {
                p.units.ForEach(SubscribeUnitEvents);
                p.postTurn = Postturn;
                p.preTurn = Preturn;
                p.resetTurn = ResetTurn;
                p.nextCharacter = FocusCurrentCharacter;
                p.grid = battleBoard.grid;
                p.gridUI = battleBoard.gridUI;
                p.OnActionChanged += PlayerActionChanged;
                p.OnUnitChanged += UnitChanged;
                p.onUnitDied += OnUnitDied;
                p.OnUnitTargetChanged += TargetUnit;
                p.EnemyUnitClicked += OnEnemyUnitClicked;
                p.OnUnitCreated += OnNewUnitCreated;
                p.UnitTurnFinished += UnitTurnFinished;
                p.UnitTurnMoveFinished += UnitMoveFinished;
                p.PreTurnFinished += OnPreTurnFinished;
                p.OnHalfCoverIndicator += OnHalfCoverIndicatorUpdate;
                p.EnemyTeams.Clear();
                p.EnemyTeams.AddRange(players.FindAll(p1 => p1 != p && !p.FriendlyTeams.Contains(p1)));
                p.StartBattle();

                    var aI = p as TBPlayerAI;
                if(aI != null)
                {
                    aI.OnUnitSpawning += OnUnitSpawning;
                }
            });
        }

        /// <summary>
        /// Only AI players receive the level-goal callback here.
        /// </summary>
        private void SetupPlayersLevelGoal()
        {
            players.ForEach(p =>
            {
                var aI = p as TBPlayerAI;
                if(aI != null)
                {
                    aI.SetLevelGoal(SetLevelGoal);
                }
            });
        }

        /// <summary>
        /// Takes the boatPusherPosition character from the pool, snaps it to the nearest grid node
        /// and initializes it. It then gives its animator and AnimationEventReceiver to the boat
        /// pusher and parents it there. When the pool gives no unit, the boat pusher still gets
        /// GameFinished wiring and OnLevelStarted.
        /// </summary>
        private void SetupBoatPusher()
        {
            if(boatPusher == null)
            {
                return;
            }

            boatPusher.GameFinished += CheckBoatGameFinished;

            //Setup Character
            var unit = CharactersPool.GetCharacter(boatPusherPosition.character, false)?.Unit;
            if(unit != null)
            {        
                Node currentNode = battleBoard.grid.GetClosestNodeOnGrid(unit.WorldPos());
                unit.transform.position = currentNode.WorldPosition;
                unit.Initialise();
                boatPusher.AnimatorController = unit.GetAnimationController();
                boatPusher.animationEventReceiver = unit.GetComponent<AnimationEventReceiver>();
                boatPusher.OwnerUnit = unit;
                // true keeps the world position the unit was just snapped to.
                unit.transform.SetParent(boatPusher.transform, true);
            }
            boatPusher.OnLevelStarted(SetLevelGoal);
            
        }

        /// <summary>
        /// Calls OnLevelStarted with SetLevelGoal a second time, after the evacuation zone, AI
        /// players and generators, so any goal it reports is raised after theirs.
        /// </summary>
        private void SetupBoatPusherLevelGoal()
        {
            if(boatPusher == null)
            {
                return;
            }
            
            boatPusher.OnLevelStarted(SetLevelGoal);
        }

        /// <summary>
        /// A GeneratorProp can end the battle through GameFinished and may set a goal. TheLibrarian
        /// gets the player list and a callback that focuses the camera on its own position when
        /// shooting starts. Every prop can remove itself through OnRemoveTurnProp.
        /// </summary>
        private void SetupActiveProps()
        {
            acriveProps.ForEach(p =>
            {
                var activeProp = p as GeneratorProp;
                if(activeProp != null)
                {
                    activeProp.GameFinished += OnGameResultProp;
                    activeProp.OnLevelStarted(SetLevelGoal);
                }
                else
                {
                    var prop = p as TheLibrarian;
                    if(prop != null)
                    {
                        prop.Players = players;
                        prop.ShootingStarted = () => {FocusCharacter(prop.WorldPos());};
                    }
                }

                p.OnRemoveTurnProp += RemoveTurnProp;
                
            });
        }

        private void OnGameResultProp(bool gameResult)
        {
            OnGameResult?.Invoke(gameResult);
        }

        /// <summary>
        /// Builds the zone controller from every grid node and the first TBPlayerHuman. Without a
        /// human player no evacuation win is ever checked.
        /// </summary>
        private void SetupEvacuationZone()
        {
            var p = players.FirstOrDefault(p =>  p is TBPlayerHuman);
            if (p == null) return;
            
            this.evacuationZoneController = new EvacuationZoneController(battleBoard.grid.GetAllNodes().ToList(), p);
            
            this.evacuationZoneController.OnLevelStarted(SetLevelGoal);
        }

        /// <summary>
        /// Must stay paired with UnSubscribeUnitEvents. It is used for starting units in
        /// SetupPlayers and for spawned units in OnNewUnitCreated.
        /// </summary>
        private void SubscribeUnitEvents(Unit u)
        {
            u.preMovemnet += PreMovement;
            u.onMoveToTile += OnMoveToTile;
            u.postMovemnet += PostMovement;
            u.preAction += PreAction;
            u.postAction += PostAction;
            u.preActivateAction += PreActivateAction;
            u.killedUnit += OnKillUnit;
            u.applyEffect += OnEffectApplyed;
            u.onActionActivateIsPossible += OnActionActivateIsPossible;
            u.onAttackListChanged += OnAttackListChanged;
            u.onMoveActionsListChanged += OnMoveActionsListChanged;
            u.OnCurrentTargetSet += CurrentTargetSet;
            u.OnAttackItemRemoved += AttackItemRemoved;
            u.OnTraitChange += TraitChange;
            u.UnitResetBloodLust += BloodLustUnitReset;
            u.OnTraitActivated += TraitActivated;
            u.onPropInHandsActivated += OnPropInHandsActivated;
        }

        /// <summary>
        /// Called for each unit in OnBattleEnded and for a single unit in OnUnitDied.
        /// </summary>
        private void UnSubscribeUnitEvents(Unit u)
        {
            u.preMovemnet -= PreMovement;
            u.onMoveToTile -= OnMoveToTile;
            u.postMovemnet -= PostMovement;
            u.preAction -= PreAction;
            u.postAction -= PostAction;
            u.killedUnit -= OnKillUnit;
            u.preActivateAction -= PreActivateAction;     
            u.applyEffect -= OnEffectApplyed;
            u.onActionActivateIsPossible -= OnActionActivateIsPossible;
            u.onAttackListChanged -= OnAttackListChanged;
            u.onMoveActionsListChanged -= OnMoveActionsListChanged;
            u.OnCurrentTargetSet -= CurrentTargetSet;
            u.OnAttackItemRemoved -= AttackItemRemoved;
            u.OnTraitChange -= TraitChange;
            u.UnitResetBloodLust -= BloodLustUnitReset;
            u.OnTraitActivated -= TraitActivated;
            u.onPropInHandsActivated -= OnPropInHandsActivated;
        }

        /// <summary>
        /// While any LogProp is active, the boat pusher's report is ignored. Otherwise the boat
        /// pusher is marked finished and its flag becomes the battle result.
        /// </summary>
        private void CheckBoatGameFinished(bool finished)
        {
            if(acriveProps.Any(P => P is LogProp))
            {
                return;
            }

            boatPusher.SetFinished();
            OnGameResult?.Invoke(finished); 
        }
        
        /// <summary>
        /// Toggles only board props that implement IActivate and carry an InteractableOutline; a
        /// KillAllUnitsProp also gets its own ShowOutline call.
        /// </summary>
        private void ShowPropOutline(bool show)
        {
            foreach(var prop in battleBoard.Props)
            {             
                if(prop != null && prop is IActivate && prop.TryGetComponent<InteractableOutline>(out var outline))
                {
                    outline.ShowOutline(show);
                    if (prop is KillAllUnitsProp killAllUnitsProp)
                    {
                        killAllUnitsProp.ShowOutline(show);
                    }
                }
            }
        }

        /// <summary>
        /// A spawned unit receives the same event wiring as a starting unit before listeners hear
        /// about it.
        /// </summary>
        private void OnNewUnitCreated(Unit unit)
        {
            SubscribeUnitEvents(unit);
            OnUnitCreated?.Invoke(unit);
        }

        /// <summary>
        /// This and the handlers below re-raise unit and player events as the manager's own events,
        /// so listeners subscribe in one place.
        /// </summary>
        private void OnPropInHandsActivated()
        {
            onPropInHandsActivated?.Invoke();
        }

        private void OnActionActivateIsPossible(List<IActivate>  list)
        {
            onActionActivateIsPossible?.Invoke(list);
        }

        private void OnAttackListChanged()
        {
            onAttackListChanged?.Invoke();
        }

        private void OnMoveActionsListChanged()
        {
            onMoveActionsListChanged?.Invoke();
        }

        private void CurrentTargetSet(IActiveObject activeObject)
        {
            OnCurrentTargetSet?.Invoke(activeObject);
        }

        private void AttackItemRemoved(IActionItem actionItem)
        {
            OnAttackItemRemoved?.Invoke(actionItem);
        }

        /// <summary>
        /// Refreshes grid visuals before listeners run, but only when the unit asks for it; the
        /// updateGrid flag is not passed on.
        /// </summary>
        private void TraitChange(IUnit unit, ITrait trait, bool active, bool updateGrid)
        {
            if (updateGrid)
                battleBoard.gridUI.UpdateVisuals();

            OnTraitChange?.Invoke(unit, trait, active);
        }

        private void TraitActivated(TraitsType traitsType)
        {
            OnTraitActivated?.Invoke(traitsType);
        }
        
        /// <summary>
        /// The unit does not wait for this dialog coroutine, because nothing passes back a
        /// continuation.
        /// </summary>
        private void PreActivateAction(IUnit obj)
        {
            StartCoroutine(PreActivateActionAsync(obj));
        }
        
        private IEnumerator PreActivateActionAsync(IUnit obj)
        {
            if (_inCombatDialogHandler != null)
                yield return StartCoroutine(_inCombatDialogHandler.ShowOnActivateActionDialog(obj));
        }

        private void OnHalfCoverIndicatorUpdate(Node node)
        {
            HalfCoverIndicatorUpdate?.Invoke(node);
        }

        private void OnEnemyUnitClicked(Unit u)
        {
            EnemyUnitClicked?.Invoke(u);
        }

        private void UnitChanged(bool isHuman)
        {
            OnUnitChanged?.Invoke(isHuman);
        }

        /// <summary>
        /// Listeners hear only about human unit turns, but battle status is checked after every
        /// unit turn, AI included.
        /// </summary>
        private void UnitTurnFinished()
        {
            if (IsHumanPlayer)
            {
                OnUnitTurnFinished?.Invoke();     
            }
            CheckBattleStatus();
        }
        
        private void UnitMoveFinished()
        {
            if (IsHumanPlayer)
            {
                OnUnitMoveFinished?.Invoke();     
            }
        }
        
        /// <summary>
        /// The current unit starts on Move when it still has movement points, and on Attack
        /// otherwise. Example: a unit with 0 movement points opens on Attack.
        /// </summary>
        private void OnPreTurnFinished()
        {
            OnUnitChanged?.Invoke(IsHumanPlayer);
            var answer = players[currentPlayerIndex].GetCurrentUnit().GetMovementPoints() > 0 ? TBPlayer.PlayerSelectedAction.Move : TBPlayer.PlayerSelectedAction.Attack;
            PlayerActionChanged(answer);
        }

        private void OnPressAndHoldObject(IActiveObject activeObject)
        {
            OnPressAndHoldNode?.Invoke(activeObject);
        }


        /// <summary>
        /// Clears grid lines and selection. Except on the very first call, it recenters on the
        /// human unit, or on its HackedUnit when in hacker mode, then starts PreTurn. The
        /// blood-lust counter restarts here each turn.
        /// </summary>
        private void Preturn(bool initialTurn = false)
        {
            battleBoard.gridUI.ClearNodesVisualLines();
            OnNothingClicked();

            if (IsHumanPlayer && shouldFocusCameraOnPlayer)
            {
                Unit tbPlayerUnit = CurrentUnit as Unit;
                battleCamera.SimpleFocus(tbPlayerUnit.InHackerMode ? tbPlayerUnit.HackedUnit.WorldPos() : tbPlayerUnit.WorldPos());
            }

            shouldFocusCameraOnPlayer = true;
            StartCoroutine(PreTurn(initialTurn));
            
            OnHalfCoverIndicatorUpdate(null); //To disable halfcover indicator for spawned enemies
            bloodLustCounter = 0;
        }

        private void ResetTurn()
        {
            ResetUnit?.Invoke(IsHumanPlayer);
        }

        private void Postturn()
        {
            StartCoroutine(PostTurn());
        }

        /// <summary>
        /// Blocks input, waits CHANGE_PLAYER_TURN_DELAY and runs PRE_TURN effects per unit, then
        /// plays the cycle and turn dialogs. On the opening turn, units of other players next to
        /// half cover crouch; later turns stand the acting player's crouching units up. Each crouch
        /// change waits 1 s, plus 1 s more if any changed.
        /// </summary>
        IEnumerator PreTurn(bool initialTurn = false)
        {
            isPreTurnPeriod = true;

            yield return new WaitForSeconds(CHANGE_PLAYER_TURN_DELAY);

            TBPlayer currentPlayer = players[currentPlayerIndex];
            // Iterates a copy, because changing currentPlayer.units inside a foreach over the live
            // list would throw.
            List<Unit> unitList = new List<Unit>();
            unitList.AddRange(currentPlayer.units);
            foreach (Unit unit in unitList)
            {
                if (CheckEffects(ActionEffectExecutionTime.PRE_TURN, unit))
                {
                    yield return StartCoroutine(TryToExecuteEffect(ActionEffectExecutionTime.PRE_TURN, unit));
                }
            }
            
            if (_inCombatDialogHandler != null)
            {
                // Index 0 means a new cycle has begun, so the pre-cycle dialog plays only then.
                if (currentPlayerIndex == 0)
                {
                    yield return StartCoroutine(_inCombatDialogHandler.ShowOnPreCycleDialog());
                }

                // The opening turn skips the pre-turn dialog.
                if (!initialTurn)
                {
                    yield return StartCoroutine(_inCombatDialogHandler.ShowOnPreTurnDialog());
                }
            }

            var found = false;

            if (initialTurn)
            {
                foreach (TBPlayer player in players)
                {
                    if (player != currentPlayer)
                    {
                        foreach (Unit tbPlayerUnit in player.units)
                        {
                            // Hacked units are skipped. A unit in hacker mode also crouches its
                            // HackedUnit when that unit stands beside half cover.
                            if (!tbPlayerUnit.IsHacked)
                            {
                                if (tbPlayerUnit.InHackerMode)
                                {
                                    AIUnit hackedUnit = tbPlayerUnit.HackedUnit;
                                    if (hackedUnit.currentNode.Neighbours.Any(N => N?.GetActiveObject() is HalfCover) && !hackedUnit.IsCrouchBlocked())
                                    {
                                        hackedUnit.SetInCrouch(true);
                                        found = true;
                                        yield return new WaitForSeconds(1f);
                                    }
                                }

                                if (tbPlayerUnit.currentNode.Neighbours.Any(N => N?.GetActiveObject() is HalfCover) && !tbPlayerUnit.IsCrouchBlocked())
                                {
                                    tbPlayerUnit.SetInCrouch(true);
                                    found = true;
                                    yield return new WaitForSeconds(1f);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (Unit unit in unitList)
                {
                    // Same hacked and hacker-mode handling as the opening branch, but this one
                    // stands units up instead of crouching them.
                    if (!unit.IsHacked)
                    {
                        if (unit.InHackerMode)
                        {
                            AIUnit hackedUnit = unit.HackedUnit;
                            if (hackedUnit.GetIsCrouching())
                            {
                                hackedUnit.SetInCrouch(false);
                                yield return new WaitForSeconds(1f);
                                found = true;
                            }
                        }

                        if (unit.GetIsCrouching())
                        {
                            unit.SetInCrouch(false);
                            yield return new WaitForSeconds(1f);
                            found = true;
                        }
                    }
                }
            }

            if (found)
            {
                yield return new WaitForSeconds(1f);
            }

            // Only human turns get the callback that clears isBattleInTransition; AI turns pass
            // null.
            OnPlayerTurnStarted?.Invoke(IsHumanPlayer, IsHumanPlayer ? () =>
            {
                isBattleInTransition = false;
            } : null);

            // Called after all waits, so the player continues only once crouch changes and dialogs
            // are done.
            currentPlayer.OnPreturnFinished();
            isPreTurnPeriod = false;
        }

        /// <summary>
        /// isMovePeriod blocks input until PostMovementInternal ends. Only human moves are
        /// announced to listeners.
        /// </summary>
        private void PreMovement(IUnit unit, string goalNode)
        {
            isMovePeriod = true;

            if (IsHumanPlayer)
            {
                OnPreMovement?.Invoke(unit);
                OnUnitMove?.Invoke(unit, goalNode);
            }

            StartCoroutine(PreMovementInternal(unit));
        }
        
        /// <summary>
        /// AI moves get a camera focus and short pauses. PRE_MOVEMENT effects skip the built-in
        /// resume, so the unit continues only after the camera starts following it.
        /// </summary>
        IEnumerator PreMovementInternal(IUnit unit)
        {
            if (!IsHumanPlayer)
            {
                yield return StartCoroutine(battleCamera.Focus(unit.WorldPos()));
                yield return new WaitForSeconds(0.2f);
            }

            if (CheckEffects(ActionEffectExecutionTime.PRE_MOVEMENT, unit))
            {
                yield return StartCoroutine(TryToExecuteEffect(ActionEffectExecutionTime.PRE_MOVEMENT, unit,null,true));
            }

            if (!IsHumanPlayer)
            {
                yield return new WaitForSeconds(0.3f);
            }

            battleCamera.Follow(unit, !IsHumanPlayer);

            unit.ContinueAfterEffect();
        }

        /// <summary>
        /// Runs once per tile stepped on. With a matching MOVE_TO_NODE effect, TryToExecuteEffect
        /// resumes the unit when it finishes; otherwise the unit is resumed at once, so each branch
        /// resumes it exactly once.
        /// </summary>
        private void OnMoveToTile(IUnit unit, Node node)
        {
            if (CheckEffects(ActionEffectExecutionTime.MOVE_TO_NODE, unit, node))
            {
                StartCoroutine(TryToExecuteEffect(ActionEffectExecutionTime.MOVE_TO_NODE, unit, node));
            }
            else
            {
                unit.ContinueAfterEffect();
            }
        }

        private void PostMovement(IUnit unit, Action postMovementFinished)
        {
            StartCoroutine(PostMovementInternal(unit, postMovementFinished));
        }

        /// <summary>
        /// Runs POST_MOVEMENT effects, resumes the unit, tells listeners about human moves and
        /// checks for an evacuation win. It then calls the unit's completion callback before
        /// releasing isMovePeriod.
        /// </summary>
        IEnumerator PostMovementInternal(IUnit unit, Action postMovementFinished)
        {
            battleCamera.Follow(unit, false);

            if (CheckEffects(ActionEffectExecutionTime.POST_MOVEMENT, unit))
            {
                yield return StartCoroutine(TryToExecuteEffect(ActionEffectExecutionTime.POST_MOVEMENT, unit, null, true));
            }

            unit.ContinueAfterEffect();
            if (IsHumanPlayer) OnPostMovement?.Invoke(unit);

            // IsCompleted can also report goals through SetLevelGoal; a true result raises a win.
            if (evacuationZoneController != null && evacuationZoneController.IsCompleted(SetLevelGoal)) OnGameResult?.Invoke(true);

            postMovementFinished?.Invoke();

            isMovePeriod = false;
        }

        /// <summary>
        /// AI actions force a grid UI refresh first. Human actions set isShowingActivity, which
        /// PostActionInternal clears.
        /// </summary>
        private void PreAction(IUnit unit, Node node)
        {
            if(unit is AIUnit)
            {
                players[currentPlayerIndex].ForceRefreshGridUI();
            }
                
            if (IsHumanPlayer)
            {
                isShowingActivity = true;
                OnPreAction?.Invoke(unit);
                OnUnitDo?.Invoke(unit, node.name);
            }

            StartCoroutine(PreActionInternal(unit, node));
        }

        /// <summary>
        /// Runs PRE_ACTION effects and focuses the acting unit on AI turns. The attack-activity
        /// camera then runs from attacker to target for 0.7 s before the unit is resumed and the
        /// pre-action dialog plays. A hacked AIUnit's camera line starts from its UnitInControl's
        /// node.
        /// </summary>
        IEnumerator PreActionInternal(IUnit unit, Node node)
        {
            if (CheckEffects(ActionEffectExecutionTime.PRE_ACTION, unit))
            {
                yield return StartCoroutine(TryToExecuteEffect(ActionEffectExecutionTime.PRE_ACTION, unit,null,true));
            }

            if (!IsHumanPlayer)
            {
                yield return battleCamera.Focus(unit.currentNode.WorldPosition);
                yield return new WaitForSeconds(0.2f);
            }

            battleCamera.ShowAttackActivity(unit.IsHacked && unit is AIUnit currUnit ? currUnit.UnitInControl.currentNode.WorldPosition : unit.currentNode.WorldPosition, node.WorldPosition, node.ActivePropObject);

            yield return new WaitForSeconds(0.7f);

            unit.ContinueAfterEffect();

            if (_inCombatDialogHandler == null) yield break;

            yield return StartCoroutine(_inCombatDialogHandler.ShowOnPreActionDialog(unit));
        }

        private void PostAction(IUnit unit, Action onFinished)
        {
            StartCoroutine(PostActionInternal(unit, onFinished));
        }

        /// <summary>
        /// Closes the activity view, waits 0.25 s and runs POST_ACTION effects. If the acting unit
        /// has no health left, it only clears isShowingActivity and raises OnPostAction for any
        /// player. Otherwise it resumes the unit, plays the dialog, calls onFinished, clears the
        /// flag, notifies human listeners and checks for an evacuation win.
        /// </summary>
        IEnumerator PostActionInternal(IUnit unit, Action onFinished)
        {
            battleCamera.ActivityFinished();

            yield return new WaitForSeconds(0.25f);

            if (CheckEffects(ActionEffectExecutionTime.POST_ACTION, unit))
            {
                yield return StartCoroutine(TryToExecuteEffect(ActionEffectExecutionTime.POST_ACTION, unit, null, true));
            }

            if (unit.GetHealthPoints() <= 0)
            {
                isShowingActivity = false;    
                OnPostAction?.Invoke(unit);
                
                yield break;
            }

            if (!IsHumanPlayer)
            {
                yield return new WaitForSeconds(0.25f);
            }

            unit.ContinueAfterEffect();
            if (_inCombatDialogHandler != null) yield return StartCoroutine(_inCombatDialogHandler.ShowOnPostActionDialog(unit));

            onFinished?.Invoke();
            isShowingActivity = false;
            
            if (IsHumanPlayer) 
            {
                OnPostAction?.Invoke(unit);                                
            }

            if (evacuationZoneController != null && evacuationZoneController.IsCompleted(SetLevelGoal)) OnGameResult?.Invoke(true);
        }

        /// <summary>
        /// Each reset closes the activity camera, unblocks input and counts toward the achievement.
        /// </summary>
        private void BloodLustUnitReset()
        {
            battleCamera.ActivityFinished();
            isShowingActivity = false;
            bloodLustCounter++;
            TryTriggerBloodLustAchievement();
        }
        
        /// <summary>
        /// Fires on the fourth reset in a turn and on every later one in that turn, since Preturn
        /// zeroes the counter.
        /// </summary>
        private void TryTriggerBloodLustAchievement()
        {
            if (bloodLustCounter < 4)
                return;

            AchievementManager.Trigger(AchievementId.UnbalancedMechanic);
        }

        /// <summary>
        /// Checks the achievement first. The first-kill dialog needs both a dialog handler and an
        /// attacker that is a Unit.
        /// </summary>
        private void OnKillUnit(IUnit target, IUnit attacker)
        {
            TryTriggerRevengeAchievement(target, attacker);
            if (_inCombatDialogHandler == null) return;

            if (attacker is Unit tbPlayerAttacker)
            {
                StartCoroutine(_inCombatDialogHandler.ShowDialogOnFirstKill(tbPlayerAttacker));
            }
        }
        
        /// <summary>
        /// Triggers only when a Unit attacker and an AIUnit target both have CharacterId equal to
        /// their fixed strings.
        /// </summary>
        private void TryTriggerRevengeAchievement(IUnit target, IUnit attacker)
        {
            if (attacker is not Unit player || player.CharacterId != "Animal/PigMonster")
                return;

            if (target is not AIUnit unit || unit.CharacterId != "Enemy/Doctor#Combat 17 Monster")
                return;

            AchievementManager.Trigger(AchievementId.RevengeOfThePig);
        }

        /// <summary>
        /// End-of-turn counterpart of PreTurn. It runs POST_TURN effects per unit and the post-turn
        /// dialog, yields one frame and clears per-unit turn state. It then crouches living,
        /// placed, non-hacked units beside half cover before handing over to OnPlayerTurnFinished.
        /// </summary>
        IEnumerator PostTurn()
        {
            isPostTurnPeriod = true;
            TBPlayer currentPlayer = players[currentPlayerIndex];

            List<Unit> unitList = new List<Unit>();
            unitList.AddRange(currentPlayer.units);

            foreach (Unit unit in unitList)
            {
                if (CheckEffects(ActionEffectExecutionTime.POST_TURN, unit))
                {
                    yield return StartCoroutine(TryToExecuteEffect(ActionEffectExecutionTime.POST_TURN, unit));
                }
            }
            
            if (_inCombatDialogHandler != null) yield return StartCoroutine(_inCombatDialogHandler.ShowOnPostTurnDialog());

            yield return null;
            
            ClearUnitsPostTurn(unitList);

            bool found = false;
            foreach (var unit in unitList)
            {
                // Units that died or left the grid while effects ran are skipped, since they have
                // no node to test.
                if (!unit.IsDead && unit.currentNode != null)
                {
                    if (!unit.IsHacked)
                    {
                        if (unit.InHackerMode)
                        {
                            AIUnit hackedUnit = unit.HackedUnit;
                            if (hackedUnit.currentNode.Neighbours.Any(N => N?.GetActiveObject() is HalfCover) && !hackedUnit.IsCrouchBlocked())
                            {
                                hackedUnit.SetInCrouch(true);
                                found = true;
                                yield return new WaitForSeconds(1f);
                            }
                        }

                        // If the unit stands next to a half cover, it should crouch
                         var blockMovement = unit.currentNode.Neighbours.Any(N => N?.GetActiveObject() is HalfCover);
                        
                        if (!unit.GetIsCrouching() & blockMovement && !unit.IsCrouchBlocked())
                        {
                            found = true;
                            unit.SetInCrouch(true);
                            yield return new WaitForSeconds(1f);
                        }
                    }
                }
            }

            if (found)
            {
                yield return new WaitForSeconds(1f);
            }

            OnPlayerTurnFinished(currentPlayer);
            isPostTurnPeriod = false;
        }

        /// <summary>
        /// Calls ClearUnitPostTurn on every unit in the list, before the crouch checks run.
        /// </summary>
        void ClearUnitsPostTurn(List<Unit> unitList)
        {
            foreach (Unit unit in unitList)
            {
                unit.ClearUnitPostTurn();
            }
        }

        /// <summary>
        /// Updates evacuation goals, ignoring the result, and stops if the battle has ended. It
        /// then advances to the next non-eliminated player, wrapping around. Example: with 3
        /// players at index 2 and player 0 eliminated, the index goes to 0, is skipped, and lands
        /// on 1. Human-turn props then run instead of the cycle props.
        /// </summary>
        private void OnPlayerTurnFinished(TBPlayer player)
        {
            evacuationZoneController?.IsCompleted(SetLevelGoal);

            if (isGameOver)
                return;

            do
            {
                currentPlayerIndex++;
                currentPlayerIndex = currentPlayerIndex % players.Count;
            }
            while (players[currentPlayerIndex].IsEliminated);

            // Check if we started a new cycle and we should activate active props
            if (currentPlayerIndex == 0)
            {
                // go to update end of Turn for animation props
                ActivatePropTurns();
            }
            else
            {
                ActivateHumanPropTurns();
            }
        }

        /// <summary>
        /// Queues the boat pusher first, then every active prop not flagged for human turns, and
        /// starts the chain. isPostCyclePeriod blocks input until PostCycle ends.
        /// </summary>
        private void ActivatePropTurns()
        {
            isPostCyclePeriod = true;
            propsToActivate.Clear();
            if (boatPusher != null)
            {
                propsToActivate.Add(boatPusher);
            }
            
            // filter only props that should be activated on current turn
            var filteredProps = acriveProps
                .Where(prop => !prop.ShouldActivateOnHumanTurn());
            
            // add filtered 
            foreach (TurnProp activeProp in filteredProps)
            {
                propsToActivate.Add(activeProp);
            }

            ActivateNextProp();
        }

        /// <summary>
        /// Force-clears isMovePeriod and isPostCyclePeriod, then queues only props flagged for
        /// human turns.
        /// </summary>
        private void ActivateHumanPropTurns()
        {
            isPostCyclePeriod = false;
            isMovePeriod = false;
            humanPropsToActivate.Clear();

            // filter only props that should be activated on current turn
            var filteredProps = acriveProps
                .Where(prop => prop.ShouldActivateOnHumanTurn());
            
            // add filtered 
            foreach (TurnProp activeProp in filteredProps)
            {
                humanPropsToActivate.Add(activeProp);
            }
            ActivateNextHumanProp();
        }

        /// <summary>
        /// Work queues consumed from the front. The queues hold their own entries, so removing a
        /// prop from acriveProps mid-chain does not drop it from a queue.
        /// </summary>
        private readonly List<TurnProp> propsToActivate = new List<TurnProp>();
        private readonly List<TurnProp> humanPropsToActivate = new List<TurnProp>();

        /// <summary>
        /// Each prop's OnTurnEnd receives this method back as its callback, forming a chain.
        /// Example: the queue [pusher, A] runs pusher, then A, then OnEndTurnPropAnimationFinished.
        /// </summary>
        void ActivateNextProp()
        {
            if (propsToActivate.Count == 0)
            {
                // We are ready to change to the next player ( or continue the next cycle )
                OnEndTurnPropAnimationFinished();
                return;
            }

            // Call next prop to be activated
            TurnProp currentProp = propsToActivate.First();
            propsToActivate.Remove(currentProp);

            StartCoroutine(ActivateProp(currentProp, ActivateNextProp));
        }


        /// <summary>
        /// When the queue is empty, it starts the current player's turn directly; PostCycle runs
        /// only for a new cycle.
        /// </summary>
        void ActivateNextHumanProp()
        {
            if (humanPropsToActivate.Count == 0)
            {
                // We are ready to change to the next player ( or continue the next cycle )
                battleBoard.gridUI.SetCurrentPlayer(players[currentPlayerIndex]);
                players[currentPlayerIndex].StartTurn(false);
                OnUnitChanged?.Invoke(IsHumanPlayer);
                return;
            }

            // Call next prop to be activated
            TurnProp currentProp = humanPropsToActivate.First();
            humanPropsToActivate.Remove(currentProp);

            StartCoroutine(ActivateProp(currentProp, ActivateNextHumanProp));
        }

        /// <summary>
        /// Focuses the camera only for props with visible activity. The prop is then told to end
        /// its turn with the next step of its own queue as its callback.
        /// </summary>
        IEnumerator ActivateProp(TurnProp currentProp, Action activateNext)
        {
            if (currentProp.HasVisibleActivity())
            {
                yield return battleCamera.Focus(currentProp.WorldPos());    
            }

            // The prop must invoke activateNext, or the queue stops and the next turn never
            // starts.
            currentProp.OnTurnEnd(activateNext);
        }

        void OnEndTurnPropAnimationFinished()
        {
            battleBoard.gridUI.SetCurrentPlayer(players[currentPlayerIndex]);
            StartCoroutine(PostCycle());
        }

        /// <summary>
        /// Runs POST_CYCLE_TURN effects for every unit of every player, walking the flattened list
        /// from the last unit to the first. It then does the same for every node with no unit,
        /// plays the post-cycle dialog, unblocks input and starts the turn of the player at index
        /// 0.
        /// </summary>
        IEnumerator PostCycle()
        {
            List<Unit> allUnits = players.SelectMany(p => p.units).ToList();
            for (int i = allUnits.Count - 1; i >= 0; i--)
            {
                if (CheckEffects(ActionEffectExecutionTime.POST_CYCLE_TURN, allUnits[i]))
                {
                    yield return StartCoroutine(TryToExecuteEffect(ActionEffectExecutionTime.POST_CYCLE_TURN, allUnits[i]));
                }
            }

            var allNodes = battleBoard.grid.GetAllNodes();
            foreach (Node node in allNodes)
            {
                if (CheckEffects(ActionEffectExecutionTime.POST_CYCLE_TURN, null, node))
                {
                    yield return StartCoroutine(TryToExecuteEffect(ActionEffectExecutionTime.POST_CYCLE_TURN, null, node));
                }
            }

            if (_inCombatDialogHandler != null) yield return StartCoroutine(_inCombatDialogHandler.ShowOnPostCycleDialog());

            isPostCyclePeriod = false;
            players[currentPlayerIndex].StartTurn(false);
        }

        /// <summary>
        /// True as soon as any effect should run for this timing, unit and node. It lets callers
        /// skip starting TryToExecuteEffect and its end-of-frame wait when nothing applies.
        /// </summary>
        bool CheckEffects(ActionEffectExecutionTime currentEvent, IUnit unit, Node node = null)
        {
            for (int i = 0; i < ActiveEffects.Count; i++)
            {
                if (ActiveEffects[i].ShouldPreformEffect(currentEvent, unit, node))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Waits for frame end, then walks ActiveEffects from the back so RemoveAt does not shift
        /// effects not yet visited; effects added during the loop wait for a later pass. Every
        /// effect gets TryToExecuteEffect, but the camera focuses only on matching ones that ask
        /// for it. Finished effects are removed after 0.2 s with OnBuffChange raised, and the unit
        /// is resumed unless the caller resumes it itself.
        /// </summary>
        IEnumerator TryToExecuteEffect(ActionEffectExecutionTime currentEvent, IUnit unit = null, Node node = null, bool skipUnitContinueAfterEffect = false)
        {
            yield return new WaitForEndOfFrame();
            for (int i = ActiveEffects.Count - 1; i >= 0; i--)
            {
                var effect = ActiveEffects[i];
                if(effect.ShouldPreformEffect(currentEvent, unit, node) && effect.ShouldFocusBeforePerform(currentEvent, unit, node))
                {
                    yield return StartCoroutine(battleCamera.Focus(effect.GetEffectPosition()));
                }

                yield return StartCoroutine(effect.TryToExecuteEffect(currentEvent, unit, node));

                if (effect.IsEffectDone())
                {
                    yield return new WaitForSeconds(0.2f);
                    ActiveEffects.RemoveAt(i);
                    OnBuffChange?.Invoke(currentEvent);
                }
            }

            if (!skipUnitContinueAfterEffect)
                unit?.ContinueAfterEffect();
        }

        /// <summary>
        /// Called for unit applyEffect events and for node effects registered in SetupBattleBoard.
        /// </summary>
        private void OnEffectApplyed(ActionEffect effect)
        {
            if (CanEffectBeAdded(effect))
            {
                ActiveEffects.Add(effect);
                OnBuffChange?.Invoke(ActionEffectExecutionTime.INSTANT);
            }
        }

        /// <summary>
        /// Allows at most one bleeding effect and one cripple effect per target unit. Example: a
        /// second bleeding on unit A is dropped, while bleeding on unit B is accepted; other effect
        /// types always pass.
        /// </summary>
        private bool CanEffectBeAdded(ActionEffect effect)
        {
            if (effect is ActionEffectBleeding && ActiveEffects.Any(p => (p is ActionEffectBleeding && p.UnitTarget == effect.UnitTarget)))
                return false;
            if (effect is CrippleActionEffect && ActiveEffects.Find(p => (p is CrippleActionEffect && p.UnitTarget == effect.UnitTarget)) != null) 
                return false;                
            return true;
        }

        private void PlayerActionChanged(TBPlayer.PlayerSelectedAction selectedAction)
        {
            OnPlayerActionChanged?.Invoke(selectedAction, IsHumanPlayer);
        }
        #endregion Common Fuctions

        #region General 
        public void SetBattleBoard(BattleBoard board)
        {
            battleBoard = board;
        }

        public BattleBoard GetBattleBoard()
        {
            return battleBoard;
        }

        public IUnitAction GetUnitAction(int indexOffset = 0)
        {
            return (players[currentPlayerIndex].GetCurrentUnit(indexOffset));
        }

        /// <summary>
        /// Human turns only. It clears grid visuals and removes the first effect whose exact type
        /// is TheLibrarianMarkEffect, so subclasses are not matched. The unit is read before the
        /// skip, so OnSkip reports the unit that was skipped.
        /// </summary>
        public override void SkipTurn()
        {
            if (IsHumanPlayer)
            {
                battleBoard.gridUI.ClearNodesVisual();
                IUnit unit = CurrentUnit;

                var effect = ActiveEffects.FirstOrDefault(item => item.GetType() == typeof(TheLibrarianMarkEffect));
                if (effect != null)
                    ActiveEffects.Remove(effect);

                players[currentPlayerIndex].SkipUnitTurn();
                OnSkip?.Invoke(unit);
            }
        }

        public override string SelectedUnitName => CurrentUnit.UnitName;
        /// <summary>
        /// Decided only by the acting player's type.
        /// </summary>
        public override bool IsHumanPlayer => players[currentPlayerIndex] is TBPlayerHuman;

        /// <summary>
        /// True when the acting player is in the human player's FriendlyTeams; this requires a
        /// human player in the list.
        /// </summary>
        public override bool IsFriendlyPlayer
        {
            get
            {
                return GetHumanPlayer().FriendlyTeams.Contains(players.ElementAt(currentPlayerIndex));
            }
        }
        #endregion General

        #region Action Availability
        public void SelectMoveAction(int itemIndex)
        {
            players[currentPlayerIndex].SelectMoveAction(itemIndex);
        }

        public void SelectAttackAction(int itemIndex)
        {
            players[currentPlayerIndex].SelectAttackAction(itemIndex);
        }

        /// <summary>
        /// Always acts through the human player, whoever's turn it is, and does nothing if there is
        /// no human player or its current unit is not a Unit.
        /// </summary>
        public void ActivateAttackActionWithoutTarget()
        {
            var humanPlayer = GetHumanPlayer() as TBPlayerHuman;
            if (humanPlayer == null)
                return;

            Unit unit = humanPlayer.GetCurrentUnit() as Unit;
            if (unit == null)
                return;

            humanPlayer.ExecuteAttackActionWithoutTarget();
        }

        public void UpdateAttackActionVisuals()
        {
            players[currentPlayerIndex].UpdateAttackActionVisuals();
        }

        public override void SelectAttackPhase()
        {
            battleBoard.gridUI.ClearNodesVisualLines();
            players[currentPlayerIndex].SelectAction(TBPlayer.PlayerSelectedAction.Attack);
            OnHalfCoverIndicatorUpdate(null); //Needed to reset Halfcover Indicator
        }
        
        /// <summary>
        /// Same as SelectAttackPhase, except the player selects attack through
        /// SelectActionWithoutActivators.
        /// </summary>
        public void SelectAttackPhaseWithoutActivators()
        {
            battleBoard.gridUI.ClearNodesVisualLines();
            players[currentPlayerIndex].SelectActionWithoutActivators(TBPlayer.PlayerSelectedAction.Attack);
            OnHalfCoverIndicatorUpdate(null); //Needed to reset Halfcover Indicator
        }

        public override void SelectMovePhase()
        {
            players[currentPlayerIndex].SelectAction(TBPlayer.PlayerSelectedAction.Move);
        }

        public override void SelectPhaseNone()
        {
            players[currentPlayerIndex].SelectAction(TBPlayer.PlayerSelectedAction.None);
        }

        public override TBPlayer.PlayerSelectedAction SelectedPhase
        {
            get
            {
                return players[currentPlayerIndex].CurrentSelectedAction;
            }
        }
        
        /// <summary>
        /// Listeners are told first, so the report names the unit that is current before the action
        /// runs.
        /// </summary>
        public void ActivateAction(Node node, string id)
        {
            if (IsHumanPlayer) OnActivate?.Invoke(CurrentUnit, id, node.name);
            players[currentPlayerIndex].ActivateAction(node, id);
        }

        /// <summary>
        /// isUsingBooster blocks input until the player calls the wrapper, which clears the flag
        /// before the caller's onFinish. On human turns the index is also read from
        /// CurrentUnit.BoosterActions.
        /// </summary>
        public void ActivateBoosterItem(int index, Action onFinish)
        {
            if (IsHumanPlayer) OnBoosterItemUsed?.Invoke(CurrentUnit, CurrentUnit.BoosterActions[index]);
            isUsingBooster = true;
            players[currentPlayerIndex].ActivateBoosterItem(index, () => {
                isUsingBooster = false;
                onFinish?.Invoke();
            });
        }
        #endregion Action Availability

        #region AI API
        /// <summary>
        /// Casts to Unit, so every unit reported as dead must be a Unit.
        /// </summary>
        private void OnUnitDied(IUnit unit)
        {
            UnSubscribeUnitEvents((Unit) unit);
            CheckBattleStatus();
        }

        /// <summary>
        /// Skipped while any LogProp is active. A human player with no units means a loss.
        /// Otherwise it counts non-hacked units of AI players not friendly to the human, and the
        /// first AIUnit whose IsGameOver returns true decides the result. With no such unit and a
        /// count of zero, the human wins. Example: two hostile AI units that are both hacked count
        /// as zero, so the result is a win.
        /// </summary>
        private void CheckBattleStatus()
        {
            if(acriveProps.Any(P => P is LogProp))
            {
                return;
            }

            TBPlayer playerHuman = players.Find(P => P is TBPlayerHuman);
            if (playerHuman != null && playerHuman.units.Count == 0)
            {
                OnGameResult?.Invoke(false);
                return;
            }
            int numberOfAiUnits = 0;
            bool specialUnitCondition = false;
            bool specialConditionResult = false;
            
            players.FindAll(P => (P is TBPlayerAI && !playerHuman.FriendlyTeams.Contains(P))).ForEach(P =>
            {
                numberOfAiUnits += P.units.Where(u => !u.IsHacked).ToList().Count;
                P.units.ForEach(u => 
                {
                    var AIUnity = u as AIUnit;
                    if(AIUnity != null && !specialUnitCondition && AIUnity.IsGameOver(out specialConditionResult, SetLevelGoal))
                    {
                        specialUnitCondition = true;
                    }
                });
            });

            if (specialUnitCondition)
            {
                OnGameResult?.Invoke(specialConditionResult);
                return;
            }

            // Check if all Human players enemies are eliminated
            if (numberOfAiUnits == 0)
            {
                OnGameResult?.Invoke(true);
            }
        }

        /// <summary>
        /// The single callback every goal source receives; it only forwards to OnLevelGoalSet.
        /// </summary>
        private void SetLevelGoal(LevelGoal goal, int param)
        {
            OnLevelGoalSet?.Invoke(goal, param);
        }
        

        #endregion AI API

        #region Human Player API
        /// <summary>
        /// First TBPlayerHuman in the list, or null.
        /// </summary>
        public TBPlayer GetHumanPlayer()
        {
            return players.Find(P => P is TBPlayerHuman);
        }

        public List<TBPlayer> Players => players;

        #endregion Human Player API

        #region Prop API
        /// <summary>
        /// Collects the boat pusher, active GeneratorProp and GeneratorChildProp entries, then any
        /// other board prop implementing IAttackable except GatePropElement. Board props already
        /// collected are not added again.
        /// </summary>
        public List<Prop> AttackableProps()
        {
            List<Prop> props = new List<Prop>();

            if(boatPusher != null)
            {
                props.Add(boatPusher);
            }

            
            foreach(var prop in acriveProps)
            {
                if(prop is GeneratorProp || prop is GeneratorChildProp)
                {
                    props.Add(prop);
                }
            }

            battleBoard.Props.ForEach(p => 
            {
                if(p != null && !props.Contains(p))
                {
                    if(p is IAttackable && !(p is GatePropElement))
                    {
                        props.Add(p);  
                    }
                }       
            });

            return props;
        }

        public void SelectPropActivator(IActivate activate)
        {
            if (IsHumanPlayer) OnPropInteraction?.Invoke(CurrentUnit, activate);
            players[currentPlayerIndex].SelectPropActivator(activate);
        }
        #endregion Prop API

        #region Temporary Action

        public void RemoveTemporaryActions(Action onFinish = null, bool animated = true)
        {
            players[currentPlayerIndex].RemoveTemporaryActions(onFinish, animated);
        }
        #endregion Temporary Action

        void TargetUnit(List<DamageInfo> damageInfos)
        {
            OnUnitTargetChanged?.Invoke(damageInfos);
        }

        /// <summary>
        /// Called through OnRemoveTurnProp, subscribed for every prop in SetupActiveProps.
        /// </summary>
        private void RemoveTurnProp(TurnProp prop)
        {
            acriveProps.Remove(prop);
        }

        #region RPA
        /// <summary>
        /// Scripted-input entry. It selects the first unit of the acting player with that UnitName,
        /// or logs an error if there is none.
        /// </summary>
        public override void SelectUnitByName(string name)
        {
            int itemIndex = -1;
            for (int i = 0; i < players[currentPlayerIndex].units.Count; i++)
            {
                if (players[currentPlayerIndex].units[i].UnitName == name)
                {
                    itemIndex = i;
                    break;
                }
            }

            if (itemIndex >= 0)
            {
                players[currentPlayerIndex].SelectUnitByIndex(itemIndex);
            }
            else
            {
                Debug.LogError("Unit not found");
            }
        }

        /// <summary>
        /// Valid only in the Move phase. It finds the node by name and sends NodeClicked twice with
        /// it, as two clicks on one tile.
        /// </summary>
        public override void MoveToNode(string nodeName)
        {
            if (players[currentPlayerIndex].GetCurrentPlayerAction() != TBPlayer.PlayerSelectedAction.Move)
            {
                Debug.LogError("Unit is not in MOVE state");
                return;
            }

            var node = battleBoard.grid.GetAllNodes().ToList().Find(N => N.name == nodeName);
            players[currentPlayerIndex].NodeClicked(node);
            players[currentPlayerIndex].NodeClicked(node);
        }

        /// <summary>
        /// Same name-to-index lookup over the current unit's AttackActions, selecting the first
        /// match.
        /// </summary>
        public override void SelectActionByName(string name)
        {
            int itemIndex = -1;
            for (int i = 0; i < GetUnitAction().AttackActions.Count; i++)
            {
                if (GetUnitAction().AttackActions[i].Name == name)
                {
                    itemIndex = i;
                    break;
                }
            }

            if (itemIndex >= 0)
            {
                players[currentPlayerIndex].SelectAttackAction(itemIndex);
            }
            else
            {
                Debug.LogError("Action not found!");
            }
        }

        /// <summary>
        /// Same lookup over MoveActions.
        /// </summary>
        public override void SelectMoveTypeByName(string name)
        {
            int itemIndex = -1;
            for (int i = 0; i < GetUnitAction().MoveActions.Count; i++)
            {
                if (GetUnitAction().MoveActions[i].Name == name)
                {
                    itemIndex = i;
                    break;
                }
            }

            if (itemIndex >= 0)
            {
                players[currentPlayerIndex].SelectMoveAction(itemIndex);
            }
            else
            {
                Debug.LogError("Move type not found!");
            }
        }

        /// <summary>
        /// Attack-phase counterpart of MoveToNode, with the same two clicks on the named node.
        /// </summary>
        public override void AttackToNode(string nodeName)
        {
            if (players[currentPlayerIndex].GetCurrentPlayerAction() != TBPlayer.PlayerSelectedAction.Attack)
            {
                Debug.LogError("Unit is not in ATTACK state");
                return;
            }

            var node = battleBoard.grid.GetAllNodes().ToList().Find(N => N.name == nodeName);
            players[currentPlayerIndex].NodeClicked(node);
            players[currentPlayerIndex].NodeClicked(node);
        }

        /// <summary>
        /// Requires the Attack phase. When the named node holds a Prop, it selects that prop as the
        /// activator and then activates the action id on the node; both calls notify listeners on
        /// human turns.
        /// </summary>
        public override void ActivateProp(string nodeName, string action)
        {
            if (players[currentPlayerIndex].GetCurrentPlayerAction() != TBPlayer.PlayerSelectedAction.Attack)
            {
                Debug.LogError("Unit is not in ATTACK state");
                return;
            }

            var node = battleBoard.grid.GetAllNodes().ToList().Find(N => N.name == nodeName);

            if (node.GetActiveObject() is Prop)
            {
                var prop = node.ActivePropObject;
                SelectPropActivator(prop);
                ActivateAction(node, action);
            }
        }

        /// <summary>
        /// Resolves the booster name to the index of its first match and hands off to the index
        /// overload.
        /// </summary>
        public override void ActivateBoosterItem(string name, Action onFinish)
        {
            int itemIndex = -1;
            for (int i = 0; i < GetUnitAction().BoosterActions.Count; i++)
            {
                if (GetUnitAction().BoosterActions[i].Name == name)
                {
                    itemIndex = i;
                    break;
                }
            }

            ActivateBoosterItem(itemIndex, onFinish);
        }

        #endregion RPA

        /// <summary>
        /// Units listed by every player, plus the boat pusher's owner unit when one is attached.
        /// </summary>
        public List<Unit> GetAliveUnitsPool()
        {
            var result = players.SelectMany(p => p.units).ToList();
            if (boatPusher != null)
            {
                if (boatPusher.OwnerUnit != null)
                {
                    result.Add(boatPusher.OwnerUnit);
                }
            }

            return result;
        }

        /// <summary>
        /// PropHelp targets the first ShieldProp, falling back to the first board prop.
        /// LeverPropActivateHelp targets the first DisableTilesProp, and ZoneOfControlHelp the
        /// first tile in a zone of control. Other identifiers, or targets not found, give null.
        /// </summary>
        public GameObject GetTutorialTarget(TutorialData.TutorialElementIdentifier identifier)
        {
            var shield = battleBoard.Props.FirstOrDefault(p => p is ShieldProp)?.gameObject;
            var prop = shield != null ? shield : battleBoard.Props.FirstOrDefault()?.gameObject;

            return identifier switch
            {
                TutorialData.TutorialElementIdentifier.PropHelp => prop,
                TutorialData.TutorialElementIdentifier.LeverPropActivateHelp =>
                    battleBoard.Props.FirstOrDefault(p => p is DisableTilesProp)?.gameObject,
                TutorialData.TutorialElementIdentifier.ZoneOfControlHelp =>
                    battleBoard.grid.GetAllNodes().Select(n => n.GridTile)
                        .FirstOrDefault(t => t.InZoneOfControl())?.gameObject,
                _ => null,
            };
        }

        #region Undo
        /// <summary>
        /// Empty until first requested; OriginatorId then creates one Guid and keeps returning it.
        /// </summary>
        private Guid _originatorId = Guid.Empty;
        
        public Guid OriginatorId()
        {
            return _originatorId != Guid.Empty ? _originatorId : _originatorId = Guid.NewGuid();
        }
        
        /// <summary>
        /// Copies the list of effect references, not the effects, since ActionEffect is a class.
        /// Restoring brings back which effects are active, not their internal state.
        /// </summary>
        public IMemento CreateMemento()
        {
            var memento = new BattleManagerMemento();
            
            memento.ActiveEffects.Clear();
            memento.ActiveEffects.AddRange(ActiveEffects);

            return memento;
        }
        
        /// <summary>
        /// Ignores mementos of any other type; otherwise it replaces ActiveEffects with the stored
        /// references.
        /// </summary>
        public void SetupFromMemento(IMemento memento)
        {
            if (memento is not BattleManagerMemento bufferMemento)
                return;
            
            ActiveEffects.Clear();
            ActiveEffects.AddRange(bufferMemento.ActiveEffects);
        }
        #endregion Undo
    }
}
