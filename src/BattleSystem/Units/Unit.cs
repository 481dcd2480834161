/*
 * Runs one battle unit on the turn-based grid: it holds movement and action points, health, traits
 * and the lists of move, attack and booster actions, and drives them through the grid agent, the
 * animation controller and undo snapshots. Initialise builds everything from the serialized setup
 * and any saved inventory. Selection methods pick a current move or attack, and MoveOnPath,
 * DoAction and TryExecuteAction start the turn steps. Callbacks from the agent (OnNodeReached,
 * OnMovementFinish) and from actions (ContinueAfterEffect, OnActionFinished) move turnState
 * forward, and outside listeners on postAction and postMovemnet hand control back until
 * onTurnFinished is raised. Damage, death, resurrection, swimming and hacking another unit all
 * work on the same point fields, and CreateMemento and SetupFromMemento snapshot those fields for
 * undo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.Activators;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.BattleItems.MoveActions;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.UndoSystem;
using VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.Graphics;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.Sound;
using VeldeFen.Highwater.UI;
using FMODUnity;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace VeldeFen.Highwater.BattleSystem.Units
{
    [SelectionBase]
    public class Unit : MonoBehaviour, IUnit, IUnitData, IUnitEventTrigger, IUnitAction, IMoveable, IAttackable, IActiveObject,
        IOriginator<IMemento>
    {
        public int UnitsNeededForSpawn = -1;
        /// <summary>
        /// Sentinel stored in movementPoints by DisableMove; IsCrippled compares against it, and
        /// RestoreMovementPoints keeps it during a bloodlust reset.
        /// </summary>
        private const int MOVEMENT_CRIPPLED = -1;
        /// <summary>
        /// Sentinel stored in actionPoints by DisableAttack; IsDisarmed compares against it, and
        /// MoveActions then offers the skip entry.
        /// </summary>
        private const int ATTACK_DISARMED = -1;
        [SerializeField] private Animator animator;
        
        /// <summary>
        /// Moves left this turn: OnNodeReached subtracts one per tile entered, OnMovementFinish
        /// zeroes it and RestoreMovementPoints refills it from initialMovementPoint; -1 marks a
        /// crippled unit.
        /// </summary>
        [SerializeField] protected int movementPoints;

        /// <summary>
        /// Refill value for movementPoints; Slow and Fast traits adjust it once in
        /// SetupInitialMovementPoints, and AddMovementPoints raises it when the current count goes
        /// above it.
        /// </summary>
        [SerializeField] private int initialMovementPoint;

        /// <summary>
        /// Single action slot: 1 when an action is available, 0 once spent, -1 when disarmed;
        /// Initialise, RestoreActionPoints and the drop and release handlers set it back to 1.
        /// </summary>
        [SerializeField] [HideInInspector] protected int actionPoints;
        public int healthPoints;
        /// <summary>
        /// Maximum health; ApplyDamage compares health against half of it for Berseker, and
        /// resurrection and RestoreFullHealthPoints refill healthPoints to it.
        /// </summary>
        [SerializeField] private int initialHelathPoints;
        /// <summary>
        /// Team ids that IsEnemyTo treats as allies, even when the type or the team differs.
        /// </summary>
        [SerializeField] private List<int> friendlyTeamIds = new List<int>();
        [SerializeField] protected UnitTurnBaseAgent turnBaseAgent;
        protected List<AttackItemAction> attackActions = new List<AttackItemAction>();
        /// <summary>
        /// Attack chosen through SelectAttackAction; ContinueAfterEffect executes it, and
        /// CheckAttackCount may remove it once its uses run out.
        /// </summary>
        protected AttackItemAction currentAttack;
        /// <summary>
        /// Attack being replaced, kept until the ChangedWeapon animation event so that its visual
        /// weapon can be hidden at that moment.
        /// </summary>
        protected AttackItemAction previousAttack;
        
        /// <summary>
        /// Attack whose effects are playing right now; ShowParticle sends animation particle ids to
        /// it.
        /// </summary>
        protected AttackItemAction executingAttackAction;
        /// <summary>
        /// One shared skip entry appended to the move and attack lists; WithDefend chooses whether
        /// skipping also defends.
        /// </summary>
        private readonly SkipItemAction skipItemAction = new SkipItemAction();
        private readonly List<AttackItemAction> boosterActions = new List<AttackItemAction>();
        protected List<IMoveActionItem> moveActions = new List<IMoveActionItem>();
        private TraitsManager traitsManager = new TraitsManager();
        [SerializeField] private UnitEquipPositions equipPositions;
        [SerializeField] private AnimationEventReceiver animationEventReceiver;
        [SerializeField] private bool overrideIdleAnimationDisabled;
        private List<ITrait> temporaryTraits = new List<ITrait>();
        public Func<IUnit, Node, IUnit> onCloneSelf;
        public Func<Node, AttackItemAction, List<Node>> getReachableNodes;
        protected IActivate currentActiaveAction;
        private List<IActivate> enabledActivators = new List<IActivate>();
        /// <summary>
        /// postAction saved by RememberPostActionOnDeath; OnActionFinished calls it when postAction
        /// has been cleared in the meantime.
        /// </summary>
        private Action<Unit, Action> deathPostAction;
        protected UnitAnimationController unitAnimationController;
        /// <summary>
        /// Guards SetupInitialMovementPoints, so trait bonuses are added to initialMovementPoint
        /// only once even if Initialise runs again.
        /// </summary>
        private bool movePointsSetByInitialTraits;
        /// <summary>
        /// One-shot callback set by RemoveCurrentAttackAction; it runs and is cleared when the
        /// weapon-change animation event arrives.
        /// </summary>
        private Action OnWeaponRemoved;
        public const int fallDamageMultiplier = 4;
        /// <summary>
        /// Target stored by DoAction and consumed by ContinueAfterEffect, which resets it to null.
        /// </summary>
        protected Node nodeTarget;
        /// <summary>
        /// Stays -1 until SetStartOrientation is called; SetOrentation ignores negative values, so
        /// applying it while unset leaves the rotation untouched.
        /// </summary>
        private int startOrientation = -1;

        [SerializeField] private List<MoveActionTypeDedicate> moveActionsType;
        [SerializeField] private List<AttackActionTypeDedicated> attackActionsType;
        [SerializeField] private List<TraitsDedicated> traitsType;
        [SerializeField] private List<WeaponInventoryDedicated> weaponInventoryItems;
        [SerializeField] private List<BoosterInventoryDedicated> boosterInventoryItems;
        [SerializeField] private PlayableDirector spawningCinematic;
        [SerializeField] private EventReference spawnSoundReference;
        [SerializeField] private PlayableDirector goFromTableCinematic;
        [SerializeField] private Transform spawningStartPosition;

        protected IMoveActionItem currentMoveAction;
        [SerializeField] [HideInInspector] private string unitName;
        /// <summary>
        /// Empty until OriginatorId first runs; that call then creates one Guid and keeps it for
        /// undo lookups.
        /// </summary>
        private Guid _originatorId = Guid.Empty;
        private bool isTargetable;
        [SerializeField] private int teamID;
        [SerializeField] public Unit Owner;
        /// <summary>
        /// Extra damage reduction from an equipped shield or car door. ApplyDamage adds it to
        /// DamageReduction, and dropping the prop resets it to 0.
        /// </summary>
        private int shieldDamage;
        private Prop equiptedProp;
        private CharacterFadeOut characterFadeOut;

        public List<ActionEffect> AttackEffects { get; private set; } = new List<ActionEffect>();
        public event Action UnitResetBloodLust;

        public event Action<IActiveObject> OnCurrentTargetSet;

        public Node currentNode { get; set; }
        /// <summary>
        /// Node where the last move started or ended; MoveOnPath, OnSetOnNode, SetStartPosition and
        /// SkipTurn set it.
        /// </summary>
        public Node previousEndNode { get; set; } 
        public AttackItemAction CurrentAttack => currentAttack;
        public List<int> FriendlyTeamIds => friendlyTeamIds;
        public Action<ActionEffect> applyEffect { get; set; }
        public bool isSelected { get; private set; }
        public bool hasMooved { get; private set; }
        public bool InHackerMode { get; set; }
        public bool IsHacked { get; set; }
        public GameObject HackedEffect { get; set; }
        public Transform HookPosition => GetUnitEquipPositions().GetEquipPosition(UnitEquipPositions.EquipPosition.HookPosition);
        public AIUnit HackedUnit { get; private set; }

        /// <summary>
        /// Set on a hacked unit to the unit that controls it; null otherwise.
        /// </summary>
        public Unit UnitInControl { get; private set; }
        public bool IsClone { get; set; }

        public bool IsCrippled
        {
            get { return movementPoints == MOVEMENT_CRIPPLED; }
        }
        public bool IsDisarmed
        {
            get { return actionPoints == ATTACK_DISARMED; }
        }

        public UnitTurnState turnState { get; protected set; }
        public Node CurrentNode
        {
            get { return currentNode; }
        }

        public List<IActionItem> MoveActions
        {
            get
            {
                List<IActionItem> weaponActions;
                // Swimming narrows the list to plain MoveAction items; a HitAndRun unit that has
                // already acted also gets a skip entry that does not defend.
                if (Swimming)
                {
                    weaponActions = moveActions.FindAll((a => a is MoveAction)).Cast<IActionItem>().ToList();
                    if (GetTraitByType<HitAndRun>() != null && actionPoints == 0)
                    {
                        weaponActions.Add(skipItemAction.WithDefend(false));
                    }
                    return weaponActions;
                }

                // While this unit controls another unit, that unit's move actions are offered
                // instead, with no skip entry.
                if (InHackerMode)
                {
                    return HackedUnit.moveActions.Cast<IActionItem>().ToList();
                }

                weaponActions = moveActions.Cast<IActionItem>().ToList();
                var actionCount = actionPoints;
                // Skip is offered only once the action is spent (0) or disarmed (-1); with 1 point
                // left the unit can still act.
                if (actionCount is 0 or -1)
                {
                    weaponActions.Add(skipItemAction.WithDefend(false));
                }

                return weaponActions;
            }
        }

        public bool Swimming { get; private set; }

        /// <summary>
        /// The order of the checks sets precedence: swimming, then an equipped prop, then hacker
        /// mode, then temporary attacks. SelectAttackAction indexes whichever list this returns,
        /// not attackActions directly.
        /// </summary>
        public List<IActionItem> AttackActions
        {
            get
            {
                if (Swimming)
                {
                    var underWaterActions = attackActions.FindAll(a => a is UnderWaterMeleeItemAction).Cast<IActionItem>().ToList();
                    underWaterActions.Add(skipItemAction.WithDefend(false));
                    return underWaterActions;
                }
                if (IsEquipted())
                {
                    // An equipped prop limits the choices to its equiptable actions plus a skip
                    // that also defends.
                    var equipActions = attackActions.FindAll(a => a.IsEquiptable).Cast<IActionItem>().ToList();
                    equipActions.Add(skipItemAction.WithDefend(true));
                    return equipActions;
                }
                if (InHackerMode)
                {
                    var hackedUnitAttackActions = HackedUnit.attackActions.Cast<IActionItem>().ToList();
                    hackedUnitAttackActions.Add(skipItemAction.WithDefend(false));
                    return hackedUnitAttackActions;
                }

                // Any temporary attack hides all other attacks and the skip entry, so the unit
                // must use it or clear it.
                if (attackActions.Any(a => a.IsTemporarily))
                {
                    return attackActions.FindAll(a => a.IsTemporarily).Cast<IActionItem>().ToList();
                }
                var casted = attackActions.Cast<IActionItem>().ToList();
                casted.Add(skipItemAction.WithDefend(false));
                return casted;
            }
        }

        public List<AttackItemAction> BoosterActions => boosterActions;
        public Node NodeTarget => nodeTarget;

        public List<AttackActionTypeDedicated> AttackActionsType
        {
            get => attackActionsType;
            set => attackActionsType = value;
        }

        public List<WeaponInventoryDedicated> WeaponInventoryItems => weaponInventoryItems;

        public List<TraitsDedicated> TraitsType => traitsType;
        public PlayableDirector SpawningCinematic => spawningCinematic;

        public EventReference SpawnSoundReference => spawnSoundReference;
        public Transform SpawningStartPosition => spawningStartPosition;

        public PlayableDirector GoFromTableCinematic => goFromTableCinematic;

        public IMoveActionItem CurrentMove => currentMoveAction;

        public bool IsTargetable => isTargetable;

        public string CharacterId { get; set; }

        public bool IsDead { get; protected set; }

        public IActivate SelectedActivateProp { get; private set; }
        public IUnit Attacker { get; set; }

        public int DamageReduction { get; set; }
        public Action<int, Unit> OnRangeReduction;
        private int _rangeReduction;

        /// <summary>
        /// Setting this raises OnRangeReduction with the new value; GetRange adds the stored value
        /// to the move range.
        /// </summary>
        public int RangeReduction
        {
            get => _rangeReduction;

            set
            {
                _rangeReduction = value;
                OnRangeReduction?.Invoke(_rangeReduction, this);
            }
        }

        public int StartOrentation => startOrientation;

        public UnitAnimatorBaseController UnitAnimatorBaseController { get; private set; }
        public List<ITrait> TemporaryTraits => temporaryTraits;

        /// <summary>
        /// Order matters here. Traits load before SetupInitialMovementPoints reads Slow and Fast,
        /// and that runs before the move actions are built from initialMovementPoint. Attack
        /// actions are rebuilt before the inventory inserts its weapon actions at the front.
        /// SetupAnimationOverride must run first, because unitAnimationController is passed to the
        /// agent and its SetTurnBase coroutine starts here.
        /// </summary>
        public virtual void Initialise()
        {
            IsDead = false;
            actionPoints = 1;
            turnState = UnitTurnState.Idle;
            // The agent comes from this GameObject; an AIUnit whose InAir is set passes true to
            // its Initialize.
            TryGetComponent(out turnBaseAgent);
            turnBaseAgent.Initialize(unitAnimationController, this is AIUnit {InAir: true});
            // These agent callbacks send per-node, placement and destination events back into this
            // unit's movement handling.
            turnBaseAgent.onNodeReached = OnNodeReached;
            turnBaseAgent.onSetOnNode = OnSetOnNode;
            turnBaseAgent.onDestinationReached = OnMovementFinish;
            turnBaseAgent.OnStartMoving += OnStartMoving;
            SetupTraits();
            SetupInitialMovementPoints();
            LoadMoveActions();
            LoadAttackActions();
            LoadInventory();
            LoadBasicAnimations();
            GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
            StartCoroutine(unitAnimationController.SetTurnBase(true));
        }

        private void OnStartMoving(List<Node> path)
        {
            OnStartMove?.Invoke(path);
        }

        public event Action<List<Node>> OnStartMove;

        public Action<TraitsType> OnTraitActivated { get; set; }
        public Action<IUnit, bool> onEquipted { get; set; }
        public Action<IUnit, IUnit> killedUnit { get; set; }
        public Action<IUnit, string> preMovemnet { get; set; }
        public Action<IUnit, Node> onMoveToTile { get; set; }

        public Action<IUnit, Action> postMovemnet { get; set; }

        public Action<IUnit, Node> preAction { get; set; }
        public Action<IUnit, Action> postAction { get; set; }
        public Action<IUnit> onTurnFinished { get; set; }
        public Action<IUnit> onUnitDied { get; set; }
        public Action<IUnit> onMoveFinished { get; set; }

        public Action<IUnit> onHackerModeChange { get; set; }

        public Action<IUnit> preActivateAction { get; set; }
        public Action<IUnit> postActivateAction { get; set; }
        public Func<IGrid> getGrid { get; set; }

        public bool IsDestroyed => IsDead;

        /// <summary>
        /// Creates the animation controller from the Animator and the override set; Initialise
        /// needs it to exist.
        /// </summary>
        public void SetupAnimationOverride(AnimatorOverrideController aoc)
        {
            unitAnimationController = new UnitAnimationController(animator, aoc);
        }

        public void InitialiseIsSwimming()
        {
            SetSwimmingAnimation(currentNode);
        }

        /// <summary>
        /// At battle end, unsubscribes from animation events and clears traits, held items, any
        /// hacking link and visual effects.
        /// </summary>
        public void OnBattleFinish()
        {
            GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
            ClearStuff();
        }
        
        /// <summary>
        /// Builds one move action per serialized entry, each seeded with initialMovementPoint and
        /// the agent.
        /// </summary>
        private void LoadMoveActions()
        {
            MoveActionFactory factory = new MoveActionFactory();
            moveActions = new List<IMoveActionItem>();

            foreach (MoveActionTypeDedicate moveActionTypeDedicate in moveActionsType)
            {
                moveActions.Add(factory.CreateAction(this, moveActionTypeDedicate.moveActionType, moveActionTypeDedicate.range, moveActionTypeDedicate.cooldown, turnBaseAgent, initialMovementPoint, moveActionTypeDedicate.animationUnitSetup));
            }
        }

        /// <summary>
        /// Only entries flagged IsActive produce attacks; the list is replaced, so any previous
        /// attacks are dropped.
        /// </summary>
        private void LoadAttackActions()
        {
            attackActions = new List<AttackItemAction>();
            foreach (AttackActionTypeDedicated action in attackActionsType.Where(action => action.IsActive))
            {
                CreateAttackAction(action);
            }
        }

        public void CreateAttackAction(AttackActionTypeDedicated action)
        {
            attackActions.Add(AttackActionFactory.CreateAction(action.attackActionType,
                action.range, action.effectCooldown, action.alias, action.damage, action.effectDamage, this,
                action.totalAttacks, action.animationUnitSetup, WeaponItemType.None, action.propToCreate));
        }

        /// <summary>
        /// Uses the saved inventory for CharacterId when the global inventory has one, otherwise
        /// the serialized lists. Weapons and their actions are walked backwards, and each action is
        /// inserted at index 0, which leaves them in source order ahead of the setup-built attacks.
        /// For example, weapons A and B with actions [a1, a2] and [b1] end as a1, a2, b1, followed
        /// by the rest.
        /// </summary>
        private void LoadInventory()
        {
            var savedInventory = BattleItems.Inventory.Inventory.instance.GetCharacterInventory(CharacterId);
            var allWeapons = savedInventory?.weaponItems ?? weaponInventoryItems;
            var allBoosters = savedInventory?.boosterItems ?? boosterInventoryItems;
            for (var i = allWeapons.Count - 1; i >= 0; --i)
            {
                var weaponInventoryDedicated = allWeapons[i];
                for (var i1 = weaponInventoryDedicated.AttackActions.Count - 1; i1 >= 0; --i1)
                {
                    var inventoryAction = weaponInventoryDedicated.AttackActions[i1];
                    // A Crouch weapon grants CrippleImmunity, added only if the unit does not
                    // already have one.
                    if (weaponInventoryDedicated.Weapon == WeaponItemType.Crouch)
                    {
                        if (temporaryTraits.Find(p => p is CrippleImmunity) == null)
                        {
                            temporaryTraits.Add(new CrippleImmunity());
                        }
                    }
                    var attackAction = AttackActionFactory.CreateAction(inventoryAction.attackActionType,
                        inventoryAction.range, inventoryAction.effectCooldown, inventoryAction.alias,
                        inventoryAction.damage, inventoryAction.effectDamage, this, inventoryAction.totalAttacks,
                        inventoryAction.animationUnitSetup, weaponInventoryDedicated.Weapon,
                        inventoryAction.propToCreate);
                    attackActions.Insert(0, attackAction);
                }
            }

            // Boosters are rebuilt from scratch; null entries, and entries for which the factory
            // returns null, are skipped.
            boosterActions.Clear();
            allBoosters.ForEach(b =>
            {
                if (b != null)
                {
                    var item = BoosterTypeFactory.CreateBooster(b.inventoryType, b.observableItem, b.healthPoints,
                        b.movePoints, b.damage, b.turnCount);
                    if (item != null)
                    {
                        boosterActions.Add(item);
                    }
                }
            });
        }

        /// <summary>
        /// Runtime version of the inventory load: the weapon is recorded in the serialized list,
        /// its actions are appended at the end with no prop to create, and listeners are told the
        /// attack list changed.
        /// </summary>
        public void AddWeaponRuntime(WeaponInventoryDedicated weaponInventoryDedicated)
        {
            weaponInventoryItems.Add(weaponInventoryDedicated);
            for (var i1 = weaponInventoryDedicated.AttackActions.Count - 1; i1 >= 0; --i1)
            {
                var inventoryAction = weaponInventoryDedicated.AttackActions[i1];
                if (weaponInventoryDedicated.Weapon == WeaponItemType.Crouch)
                {
                    if (temporaryTraits.Find(p => p is CrippleImmunity) == null)
                    {
                        temporaryTraits.Add(new CrippleImmunity());
                    }
                }
                var attackAction = AttackActionFactory.CreateAction(inventoryAction.attackActionType,
                    inventoryAction.range, inventoryAction.effectCooldown, inventoryAction.alias,
                    inventoryAction.damage, inventoryAction.effectDamage, this, inventoryAction.totalAttacks,
                    inventoryAction.animationUnitSetup, weaponInventoryDedicated.Weapon, null);
                attackActions.Add(attackAction);
            }
            onAttackListChanged?.Invoke();
        }

        /// <summary>
        /// Removes the weapon entry and every attack tagged with its WeaponItemType, then tells
        /// listeners the attack list changed.
        /// </summary>
        public void RemoveWeaponRuntime(WeaponInventoryDedicated weaponInventoryDedicated)
        {
            weaponInventoryItems.Remove(weaponInventoryDedicated);
            for (var i1 = weaponInventoryDedicated.AttackActions.Count - 1; i1 >= 0; --i1)
            {
                attackActions.RemoveAll(A => A.WeaponItemType == weaponInventoryDedicated.Weapon);
            }

            onAttackListChanged?.Invoke();
        }

        /// <summary>
        /// Without a UnitAnimatorBaseController component, the unit falls back to the shared idle
        /// and walk clips; otherwise that component sets up its own clips on the controller.
        /// </summary>
        public void LoadBasicAnimations()
        {
            UnitAnimatorBaseController = gameObject.GetComponent<UnitAnimatorBaseController>();
            if (UnitAnimatorBaseController == null)
            {
                GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.ClassicIdle));
                GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.Walk));
                return;
            }
            UnitAnimatorBaseController.Setup(GetAnimationController());
        }

        /// <summary>
        /// When this unit controls a hacked unit, that unit's character is scheduled for
        /// destruction before the link is released.
        /// </summary>
        private void ClearStuff()
        {
            traitsManager.ClearTraits();
            RemoveItemInstant();
            currentAttack = null;
            if (InHackerMode)
            {
                if (HackedUnit.TryGetComponent(out BaseCharacter character))
                {
                    character.ScheduleDestroy = true;
                }
                HandeReleaseOnDead();
            }
            DestroyVisualEffects();
        }
        
        private void SetupTraits()
        {
            traitsManager.LoadSavedTraits(unitName);
            traitsManager.AddTraits(traitsType);
        }

        /// <summary>
        /// Example: initialMovementPoint 4 with a Slow value of 1 and no Fast gives 3; adding a
        /// Fast value of 2 as well gives 5.
        /// </summary>
        private void SetupInitialMovementPoints()
        {
            if (movePointsSetByInitialTraits)
            {
                return;
            }
            var slow = GetTraitByType<Slow>();
            var fast = GetTraitByType<Fast>();
            var slowValue = slow != null ? -slow.Value : 0;
            slowValue += fast != null ? fast.Value : 0;
            initialMovementPoint += slowValue;
            movePointsSetByInitialTraits = true;
        }

        /// <summary>
        /// Resumes the flow after an effect has paused it. While Moving, it advances the agent to
        /// the next node. While ActionInProgress, it returns to Idle, executes currentAttack on
        /// nodeTarget if a point is left (with OnActionFinished as the completion callback), then
        /// updates ammo through CheckAttackCount; actionPoints ends at 0 in that branch either way.
        /// </summary>
        public virtual void ContinueAfterEffect()
        {
            if (turnState == UnitTurnState.Moving)
            {
                turnBaseAgent.MoveToNextNode();
            }
            else if (turnState == UnitTurnState.ActionInProgress)
            {
                turnState = UnitTurnState.Idle;
                if (GetActionPoints() > 0)
                {
                    // Listeners learn the target object, or null for an empty tile, before the
                    // attack runs.
                    OnCurrentTargetSet?.Invoke(nodeTarget != null ? nodeTarget.GetActiveObject() : null);
                    executingAttackAction = currentAttack;
                    currentAttack?.ExecuteAction(this, nodeTarget, OnActionFinished);
                    actionPoints = 0;
                }
                CheckAttackCount();
                actionPoints = 0;
            }
            nodeTarget = null;
        }

        /// <summary>
        /// Runs when an attack completes. An active Bloodlust marks itself used and raises
        /// UnitResetBloodLust instead of ending the action. A drop action hands over to
        /// HandleDropAction. Otherwise postAction receives ContinueAfterPostAction as its
        /// continuation.
        /// </summary>
        public virtual void OnActionFinished()
        {
            if (GetTraitByType<Bloodlust>() is Bloodlust {IsActive: true} trait)
            {
                TraitActivated(Traits.TraitsType.Bloodlust);
                trait.SetActivated();
                UnitResetBloodLust?.Invoke();
                return;
            }

            if (currentAttack is DropItemAction)
            {
                HandleDropAction();
                return;
            }
            executingAttackAction = null;
            postAction?.Invoke(this, ContinueAfterPostAction);
            if (postAction == null)
            {
                deathPostAction?.Invoke(this, null);
            }
            deathPostAction = null;
        }

        /// <summary>
        /// Spends all points and ends the turn inside the postAction continuation: the node is told
        /// the turn ended, temporary attacks are removed with animation, and only then does
        /// onTurnFinished fire.
        /// </summary>
        public void SkipTurn()
        {
            // A unit that still had movement left marks its current tile as where its move ended.
            if (movementPoints > 0)
            {
                previousEndNode = currentNode;
            }
            movementPoints = 0;
            actionPoints = 0;
            turnState = UnitTurnState.Idle;
            postAction?.Invoke(this, () =>
            {
                currentNode.UnitEndTurn();
                RemoveTemporarilyAttacks(true, () =>
                {
                    onTurnFinished?.Invoke(this);
                }, true);
            });
        }

        /// <summary>
        /// Saves postAction only for a selected unit whose current attack is HitAndPullItemAttack,
        /// so OnActionFinished can still continue if postAction is gone by then.
        /// </summary>
        public void RememberPostActionOnDeath()
        {
            if (currentAttack is HitAndPullItemAttack && isSelected)
            {
                deathPostAction = postAction;
            }
        }

        /// <summary>
        /// HitAndRun with moves left keeps the turn open: listeners refresh the move list and the
        /// activators are cleared. Otherwise the turn ends: onTurnFinished is raised, temporary
        /// attacks are removed, a single-use current attack is dropped and the node is told.
        /// Without an onTurnFinished listener, none of the ending steps run.
        /// </summary>
        protected void ContinueAfterPostAction()
        {
            if (GetTraitByType<HitAndRun>() != null && movementPoints > 0)
            {
                TraitActivated(Traits.TraitsType.HitAndRun);
                onMoveActionsListChanged?.Invoke();
                enabledActivators.Clear();
                onActionActivateIsPossible?.Invoke(enabledActivators);
            }
            else
            {
                if (onTurnFinished == null)
                {
                    return;
                }

                onTurnFinished(this);
                RemoveTemporarilyAttacks(true, null);
                if (currentAttack != null
                    && currentAttack.ShouldRemoveAfterUse())
                {
                    RemoveCurrentAttackAction();
                }

                currentNode.UnitEndTurn();
            }
        }

        /// <summary>
        /// Starts movement along path only when a path exists, the range is positive, the unit is
        /// Idle and the current move action, if any, accepts the path; returns whether movement
        /// started.
        /// </summary>
        public bool MoveOnPath(List<Node> path, bool recordMove = false)
        {
            if (path == null)
            {
                return false;
            }
            if (GetRange() <= 0)
            {
                return false;
            }
            if (turnState != UnitTurnState.Idle)
            {
                return false;
            }
            if (currentMoveAction?.IsMoveExecutableOnPath(path) == false)
            {
                return false;
            }

            // The undo snapshot is taken before any state below changes, so undoing restores the
            // position and points from before the move.
            if (recordMove)
            {
                RecordMove(path);
            }

            turnState = UnitTurnState.Moving;
            hasMooved = true;
            currentMoveAction?.Move(path, equiptedProp != null);
            // preMovemnet receives the name of the last node on the path, which is the
            // destination.
            preMovemnet?.Invoke(this, path.Last().name);
            // previousEndNode becomes the starting node; OnSetOnNode and the cover refresh read it
            // later.
            previousEndNode = currentNode;
            return true;
        }

        /// <summary>
        /// Registers this unit and its agent with the undo manager and records them; a hacked unit
        /// also records its controller, so both revert together.
        /// </summary>
        public void AddToHistory()
        {
            UndoManager.AddToHistory(this);
            UndoManager.AddToHistory(turnBaseAgent);
            UndoManager.Record(this);
            UndoManager.Record(turnBaseAgent);
            var unitInControl = UnitInControl;
            if (unitInControl == null)
            {
                return;
            }
            UndoManager.AddToHistory(unitInControl);
            UndoManager.AddToHistory(unitInControl.turnBaseAgent);
            UndoManager.Record(unitInControl);
            UndoManager.Record(unitInControl.turnBaseAgent);
        }

        /// <summary>
        /// Clears earlier item history, registers every node and tile on the path, records them,
        /// then records the unit itself.
        /// </summary>
        private void RecordMove(List<Node> path)
        {
            UndoManager.ClearItemsHistory();
            path.ForEach(n =>
            {
                UndoManager.AddToHistory(n);
                UndoManager.AddToHistory(n.GridTile);
            });
            UndoManager.Record();
            AddToHistory();
        }

        /// <summary>
        /// Only starts the action: the state becomes ActionInProgress and the target is stored, and
        /// ContinueAfterEffect is where currentAttack then runs against nodeTarget. The call is
        /// ignored without an action point or when the unit is not Idle.
        /// </summary>
        public void DoAction(Node node)
        {
            if (GetActionPoints() <= 0)
            {
                return;
            }
            if (turnState != UnitTurnState.Idle)
            {
                return;
            }

            turnState = UnitTurnState.ActionInProgress;
            nodeTarget = node;
            preAction?.Invoke(this, node);
        }

        /// <summary>
        /// A defending action switches the selection to the highest-damage attack instead of
        /// counting ammo. TotalAttacks of -1 means unlimited uses. Otherwise an instant-ammo attack
        /// loses one use here, and an attack at 0 or below is removed and deselected; for example,
        /// TotalAttacks 1 with instant ammo drops to 0 and is removed.
        /// </summary>
        public void CheckAttackCount()
        {
            if (currentAttack is DeffendingItemAction)
            {
                var bestAction =
                    attackActions.OrderByDescending(A => A.Damage).FirstOrDefault();
                SelectAttackAction(attackActions.IndexOf(bestAction));
                return;
            }
            if (currentAttack == null)
            {
                return;
            }

            if (currentAttack.TotalAttacks == -1)
            {
                return;
            }

            if (currentAttack.IsInstantAmmoUse())
            {
                currentAttack.DecreaseAttackTotal();
            }

            if (currentAttack.TotalAttacks <= 0)
            {
                currentAttack.OnAttackRemoved();
                attackActions.Remove(currentAttack);
                currentAttack = null;
            }
        }

        /// <summary>
        /// Unequips the held prop. All equiptable attacks go, the action point returns, movement is
        /// restored if the unit has not moved, and the prop goes back onto the unit's node as its
        /// active object with its visual detached. onEquipted(false) and the basic idle wait for
        /// the postAction continuation.
        /// </summary>
        private void HandleDropAction()
        {
            shieldDamage = 0;
            attackActions.RemoveAll(A => A.IsEquiptable);
            actionPoints = 1;
            RemoveCurrentAttackAction();
            onAttackListChanged?.Invoke();
            if (!hasMooved)
            {
                RestoreMovementPoints();
            }

            // The node's active prop is taken from equiptedProp before that field is cleared
            // below; a prop that is not an IActivate leaves the node with null.
            currentNode.ActivePropObject = equiptedProp as IActivate;
            switch (equiptedProp)
            {
                case CarDoorProp carDoorProp:
                    carDoorProp.GetVisualItem().transform.SetParent(null, true);
                    ResetProp(carDoorProp);
                    break;
                case ShieldProp shieldProp:
                    shieldProp.GetVisualItem().transform.SetParent(null, true);
                    ResetProp(shieldProp);
                    shieldProp.DroppedDown();
                    break;
                default:
                    ResetProp(equiptedProp);
                    break;
            }
            // Activators are recalculated so that the dropped prop can be picked up again from
            // this node.
            SetupActivators(currentNode);
            equiptedProp = null;
            postAction?.Invoke(this, () =>
            {
                onEquipted?.Invoke(this, false);
                UnitAnimatorBaseController.SetBasicIdle();
            });
        }

        /// <summary>
        /// Moves the prop onto the unit's tile, links it to the node, shows it and resets its scale
        /// to 1.
        /// </summary>
        private void ResetProp(Prop prop)
        {
            prop.gameObject.transform.position = currentNode.GridTile.transform.position;
            prop.currentNode = currentNode;
            prop.gameObject.SetActive(true);
            prop.transform.localScale = new Vector3(1f,1f,1f);
        }

        /// <summary>
        /// Ends hacking by choice. Attacks this unit took over are removed from the hacked unit and
        /// both links are cleared. This unit then gets its action and movement back before
        /// listeners refresh.
        /// </summary>
        public void HandleReleaseAction()
        {
            HackedUnit.attackActions.RemoveAll(a => a.Overtaken);
            actionPoints = 1;
            RemoveCurrentAttackAction();
            HackedUnit.UnitInControl = null;
            HackedUnit = null;

            onAttackListChanged?.Invoke();
            onMoveActionsListChanged?.Invoke();
            RestoreMovementPoints();
            turnState = UnitTurnState.Idle;
            postAction?.Invoke(this, () =>
            {
                UnitAnimatorBaseController.SetBasicIdle();
                onHackerModeChange?.Invoke(this);
            });
        }

        /// <summary>
        /// Breaks the hacking link without restoring any points; used when either side dies or the
        /// battle ends.
        /// </summary>
        private void HandeReleaseOnDead()
        {
            RemoveCurrentAttackAction();
            HackedUnit.attackActions.RemoveAll(a => a.Overtaken);
            HackedUnit.IsHacked = false;
            HackedUnit.HackedEffect?.SetActive(false);
            HackedUnit.UnitInControl = null;
            HackedUnit = null;
            InHackerMode = false;
        }

        /// <summary>
        /// Walks attackActions from the end so removals do not skip entries. With forceRemove
        /// false, only attacks whose ClearOnSelectionChange is true are removed. With isAnimated,
        /// the first prop action met puts its prop down and the method returns at once: that attack
        /// is removed and onFinish runs from the animation callback, while temporary attacks at
        /// lower indexes stay. Otherwise onFinish runs once at the end, even if nothing was
        /// removed.
        /// </summary>
        public void RemoveTemporarilyAttacks(bool forceRemove = true, Action onFinish = null, bool isAnimated = false)
        {
            var removalOccured = false;
            var hasAnimatedBefore = false;
            for (var i = attackActions.Count - 1; i >= 0; i--)
            {
                var attack = attackActions[i];
                if (!attack.IsTemporarily)
                {
                    continue;
                }

                if (!forceRemove && !attack.ClearOnSelectionChange())
                {
                    continue;
                }
                
                if (!hasAnimatedBefore && isAnimated && attack.IsPropAction())
                {
                    attack.PutDownProp(() =>
                    {
                        attack.OnAttackCleared();
                        OnAttackItemRemoved?.Invoke(attack);
                        removalOccured = true;
                        attackActions.Remove(attack);
                        onFinish?.Invoke();
                    });
                    return;
                }
                
                attack.OnAttackCleared();
                OnAttackItemRemoved?.Invoke(attack);
                removalOccured = true;
                attackActions.Remove(attack);
            }
            onFinish?.Invoke();
        }

        public int GetActionPoints()
        {
            return actionPoints;
        }

        /// <summary>
        /// Returns the move range plus MovementRangeTrait boosts from temporary traits plus
        /// RangeReduction as stored. Example: Range 3, boost 1 and RangeReduction -1 give 3.
        /// Without a current move action the sum is null and ?? turns it into 0, so MoveOnPath
        /// refuses to move.
        /// </summary>
        public int GetRange()
        {
            var bonusRange = 0;
            foreach (var ITrait in temporaryTraits)
            {
                if (ITrait is MovementRangeTrait movementRangeTrait)
                {
                    bonusRange += movementRangeTrait.movementBoost;
                }
            }
            return (currentMoveAction?.Range + bonusRange) + _rangeReduction ?? 0;
        }

        public int GetHealthPoints()
        {
            return healthPoints;
        }
        
        public int GetInitialHealthPoints()
        {
            return initialHelathPoints;
        }

        /// <summary>
        /// Agent callback for each node entered; a dead unit ignores it. If the move action stops
        /// on this node, the unit settles there and the agent finishes movement without spending a
        /// point. Otherwise one point is spent and the listeners and the node are told.
        /// </summary>
        private void OnNodeReached(Node node)
        {
            if (IsDead)
            {
                return;
            }
            RefreshHalfCover(previousEndNode, currentNode);
            if (currentMoveAction?.StopActionOnNode(this, node) ?? false)
            {
                SwitchActiveObject(node);
                SetupActivators(node);
                SetSwimmingAnimation(node);
                StartCoroutine(turnBaseAgent.FinishMovement());
                return;
            }

            SwitchActiveObject(node);
            SetSwimmingAnimation(node);
            SetupActivators(node);
            movementPoints--;
            onMoveToTile(this, node);
            node.UnitReachedNode(this);
        }

        /// <summary>
        /// Lists the props the unit could use from node and raises onActionActivateIsPossible. This
        /// is skipped for a hacked unit or one with no action left, and the previous list then
        /// stays as it was.
        /// </summary>
        public void SetupActivators(Node node)
        {
            if (IsHacked || actionPoints == 0)
            {
                return;
            }

            var activatorNodes = GetPotentialActivatorNodes(node).ToList();
            enabledActivators.Clear();
            foreach (var ActivatorNode in activatorNodes)
            {
                if (IsPosibleToActivateObject(node, ActivatorNode))
                {
                    enabledActivators.Add(ActivatorNode.ActivePropObject);
                }
            }
            onActionActivateIsPossible?.Invoke(enabledActivators);
        }

        /// <summary>
        /// Half cover next to node replaces idle with the half-cover clip unless
        /// overrideIdleAnimationDisabled is set; otherwise basic idle is set, but only when no prop
        /// is held.
        /// </summary>
        private void SetHalfCoverAnimation(Node node)
        {
            if (node.Neighbours.Any(N => N?.GetActiveObject() is HalfCover) && !overrideIdleAnimationDisabled)
            {
                GetAnimationController().OverrideAnimation(
                    ItemAnimatorController.Instance.GetAnimation(AnimationClipType.HalfCoverIdle));
                return;
            }

            if (equiptedProp == null)
            {
                UnitAnimatorBaseController.SetBasicIdle();
            }
        }

        /// <summary>
        /// Raises the InCoverTrait change with updateGrid false: added when any neighbour of
        /// currentNode holds HalfCover, removed otherwise. Nothing happens for a null node.
        /// </summary>
        public void RefreshHalfCover(Node previousNode, Node currentNode)
        {
            if (currentNode != null)
            {
                var inCover = currentNode.Neighbours.Any(N
                    => N?.GetActiveObject() is HalfCover);
                OnTraitHasChanged(new InCoverTrait(), inCover, false);
            }
        }

        /// <summary>
        /// A Sunken, flooded node makes the unit swim: its height snaps to the node, its pitch is
        /// zeroed and the swim idle plays, with the splash only on entering the water. Leaving such
        /// a node restores the basic idle. When the state flips, onAttackListChanged fires, because
        /// AttackActions and MoveActions depend on Swimming.
        /// </summary>
        protected void SetSwimmingAnimation(Node node)
        {
            var isSwimming = Swimming;
            if (node.tileLevel == TileLevel.Sunken && node.TileCharacteristics.flooded)
            {
                Swimming = true;
                transform.position = new Vector3(transform.position.x, node.WorldPosition.y, transform.position.z);
                transform.rotation = Quaternion.Euler(0f, transform.eulerAngles.y, transform.eulerAngles.z);
                UnitAnimatorBaseController.SetBasicSwimmingIdle();
                if (!isSwimming)
                {
                    PlayWaterSplashEffect();
                }
            }
            else if (Swimming)
            {
                Swimming = false;
                UnitAnimatorBaseController.SetBasicIdle();
            }

            if (isSwimming != Swimming)
            {
                onAttackListChanged?.Invoke();
            }
        }

        /// <summary>
        /// Candidates are the unit's own node when it holds a prop that can share space and is not
        /// a moving ladder, then neighbours holding a prop that cannot share space or is a moving
        /// ladder, nearest first by tile distance.
        /// </summary>
        private IEnumerable<Node> GetPotentialActivatorNodes(Node node)
        {
            var activateNodes = new List<Node>();
            var currentActivate = node.ActivePropObject;
            if (currentActivate is {CanShareSpace: true} && !(currentActivate is MovingLaddersProp))
            {
                activateNodes.Add(node);
            }

            activateNodes.AddRange(node.Neighbours.ToList().FindAll((n =>
                    n != null && n.ActivePropObject != null &&
                    (!n.ActivePropObject.CanShareSpace || n.ActivePropObject is MovingLaddersProp)))
                .OrderBy(A => Vector3.Distance(node.GridTile.transform.position, A.GridTile.transform.position)));
            return activateNodes;
        }

        /// <summary>
        /// Nothing can be activated while the unit holds an equiptable prop. A car also needs the
        /// Strong trait; every other prop depends only on its IsPossibleToMove check from node.
        /// </summary>
        private bool IsPosibleToActivateObject(Node node, Node activateObjectNode)
        {
            if (IsEquipted() || activateObjectNode == null || activateObjectNode.ActivePropObject == null)
            {
                return false;
            }

            switch (activateObjectNode.ActivePropObject)
            {
                case VendingMachineProp or FlamingBarrelProp or ColumnProp or StatueColumnProp
                    or StatueColumnPorpElement:
                    return activateObjectNode.ActivePropObject.IsPossibleToMove(node);
                case CarProp:
                    return GetTraitByType<Strong>() != null
                           && activateObjectNode.ActivePropObject.IsPossibleToMove(node);
                default:
                    return activateObjectNode.ActivePropObject.IsPossibleToMove(node);
            }
        }

        /// <summary>
        /// Agent callback when the unit is placed directly on a node: cover is refreshed, the end
        /// node is set to the current one and the unit claims node.
        /// </summary>
        private void OnSetOnNode(Node node)
        {
            RefreshHalfCover(previousEndNode, currentNode);
            previousEndNode = currentNode;
            SwitchActiveObject(node);
        }

        /// <summary>
        /// Agent callback at the destination. A tile marked destroyedOnTraversal is destroyed and
        /// the unit is re-placed on it through SetOnNode, which can kill it. Remaining points are
        /// dropped and the state returns to Idle before postMovemnet receives MovementFinished as
        /// its continuation.
        /// </summary>
        private void OnMovementFinish()
        {
            RefreshHalfCover(previousEndNode, currentNode);
            if (currentNode.TileCharacteristics.destroyedOnTraversal)
            {
                currentNode.DestroyTile();
                SetOnNode(currentNode, false);
            }
            currentNode.UnitReachedNode(this);
            movementPoints = 0;
            hasMooved = true;
            turnState = UnitTurnState.Idle;
            GetAnimationController().WalkSpeed = 0;
            postMovemnet?.Invoke(this, MovementFinished);
        }

        /// <summary>
        /// For a hacked unit, finishing its move also finishes its controller's move; otherwise
        /// onMoveFinished is raised.
        /// </summary>
        private void MovementFinished()
        {
            var unit = UnitInControl;
            if (unit != null)
            {
                unit.OnMovementFinish();
            }
            else
            {
                onMoveFinished?.Invoke(this);
            }
        }

        public Vector3 WorldPos()
        {
            return transform.position;
        }

        /// <summary>
        /// First removes attacks with no uses left; after each removal the index is set to -1, so
        /// the loop restarts at 0 over the shortened list. Then the action point returns and every
        /// attack and booster cooldown ticks down once.
        /// </summary>
        public void RestoreActionPoints()
        {
            var attackCount = attackActions.Count;
            for (var i = 0; i < attackCount; i++)
            {
                var action = attackActions[i];
                if (action.TotalAttacks == 0)
                {
                    action.OnAttackRemoved();
                    attackActions.Remove(action);
                    currentAttack = null;
                    i = -1;
                    attackCount = attackActions.Count;
                }
            }

            actionPoints = CanRestoreActionPoints() ? 1 : 0;
            attackActions.ForEach(A => A.DecreaseCooldown());
            boosterActions.ForEach(A => A.DecreaseCooldown());
        }

        private bool CanRestoreActionPoints() => true;

        /// <summary>
        /// Refills movement from initialMovementPoint and marks the unit as not moved. On a
        /// bloodlust reset, a crippled unit stays crippled and counts as moved. An Immobile unit
        /// gets 0 points and counts as moved. Move cooldowns then tick down and listeners are told
        /// the target is cleared.
        /// </summary>
        public void RestoreMovementPoints(bool isBloodLustReset = false)
        {
            OnRestorePoints?.Invoke();
            if (GetTraitByType<Immobile>() == null)
            {
                var activeMovePoints = isBloodLustReset && movementPoints == MOVEMENT_CRIPPLED;
                movementPoints = activeMovePoints ? MOVEMENT_CRIPPLED : initialMovementPoint;
                hasMooved = activeMovePoints;
            }
            else
            {
                movementPoints = 0;
                hasMooved = true;
            }
            moveActions.ForEach(A => A.DecreaseCooldown());
            OnCurrentTargetSet?.Invoke(null);
        }

        public event Action OnRestorePoints;

        public void SetUnitStartTurn()
        {
            currentNode.UnitStartTurn(this);
        }

        public void RemoveActionPoints()
        {
            actionPoints = 0;
        }

        public void RemoveMovementPoints()
        {
            movementPoints = 0;
        }

        /// <summary>
        /// Cripples the unit: -1 matches MOVEMENT_CRIPPLED, and the unit counts as having moved.
        /// </summary>
        public void DisableMove()
        {
            hasMooved = true;
            movementPoints = -1;
        }
        
        /// <summary>
        /// Matches ATTACK_DISARMED, so MoveActions adds the skip entry.
        /// </summary>
        public void DisableAttack()
        {
            actionPoints = -1;
        }

        public UnitAnimationController GetAnimationController()
        {
            return unitAnimationController;
        }

        /// <summary>
        /// Selectable while the unit has movement or an action left and is not under another unit's
        /// control.
        /// </summary>
        public bool CanBeSelected() => (movementPoints > 0 || actionPoints > 0) && !IsHacked;

        /// <summary>
        /// Deselection is allowed before moving, after the action is spent, or while crippled.
        /// </summary>
        public bool CanBeDeselected() => !hasMooved || actionPoints == 0 || movementPoints == -1;

        /// <summary>
        /// There are two ways to act. An attack usable on an empty tile fires there directly.
        /// Otherwise node must hold a targetable object, the unit's tile level as an int must be
        /// non-negative or the attack must be usable in water, and the attack must accept the
        /// target. Both paths drop the remaining movement unless the unit has HitAndRun, and the
        /// second path keeps a crippled -1.
        /// </summary>
        public bool TryExecuteAction(Node node)
        {
            if (actionPoints > 0 && currentAttack != null && currentAttack.CanBeExecutedOnEmptyTile(node))
            {
                if (GetTraitByType<HitAndRun>() == null)
                {
                    movementPoints = 0;
                }

                DoAction(node);
                return true;
            }

            if (actionPoints > 0)
            {
                var targetObject = node.GetActiveObject();
                if (targetObject != null && targetObject.IsTargetable)
                {
                    if ((int)currentNode.tileLevel > -1 || (currentAttack?.CanBeUsedInWater() ?? false))
                    {
                        Unit unit = this;
                        // In hacker mode, the target check is made from the hacked unit.
                        if (InHackerMode)
                        {
                            unit = HackedUnit;
                        }
                        if (currentAttack?.CanExecuteOnTarget(unit, node) ?? false)
                        {
                            if (GetTraitByType<HitAndRun>() == null && movementPoints != -1)
                            {
                                movementPoints = 0;
                            }
                            DoAction(node);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same checks as TryExecuteAction without changing any state, always made from this unit
        /// and without the water condition.
        /// </summary>
        public bool CanExecuteCurrentActionOnTarget(Node node)
        {
            var attackAction = currentAttack;
            if (actionPoints > 0 && attackAction != null && attackAction.CanBeExecutedOnEmptyTile(node))
            {
                return true;
            }

            if (actionPoints > 0 && node.GetActiveObject() != null && node.GetActiveObject().IsTargetable
                                 && attackAction != null && attackAction.CanExecuteOnTarget(this, node))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Places the unit without movement: sets the node, refreshes cover, moves the transform
        /// and registers the unit as the node's active object.
        /// </summary>
        public void SetStartPosition(Node node)
        {
            currentNode = node;
            RefreshHalfCover(previousEndNode, currentNode);
            previousEndNode = currentNode;
            transform.position = node.WorldPosition;
            node.SetActiveObject(this);
        }

        /// <summary>
        /// Selecting recomputes the usable props for the current node; deselecting leaves them as
        /// they are.
        /// </summary>
        public void SetSelected(bool selected)
        {
            isSelected = selected;
            if (selected)
            {
                SetupActivators(currentNode);
            }
        }

        /// <summary>
        /// Activates the enabled prop on node if it is still usable from the current node, and the
        /// first matching case picks the activator. Props that finish as an action raise preAction
        /// and use OnPropActionFinished, which spends the action. Held items use
        /// onPropInHandsActivated, and OverwatchProp gets no callback. The unit turns to face a
        /// prop on another node before activating it.
        /// </summary>
        public void ActivateAction(Node node, string id)
        {
            // activate is null when node has no enabled activator; IsPosibleToActivateObject then
            // returns false for the null node.
            var activate = enabledActivators.Find(AC => AC.CurrentNode == node);
            if (IsPosibleToActivateObject(currentNode, activate?.CurrentNode))
            {
                IActonActivators actionActivator = null;
                Action callback = null;
                switch (activate)
                {
                    case ShelfProp:
                        actionActivator = new ShelfPropsActionActivator();
                        preAction?.Invoke(this, activate.CurrentNode);
                        callback = OnPropActionFinished;
                        break;
                    case ShoppingCartProp:
                        actionActivator = new ShoppingCartActivator();
                        preAction?.Invoke(this, activate.CurrentNode);
                        callback = OnPropActionFinished;
                        break;
                    case ProjectileProp:
                        actionActivator = new ProjectileActivator();
                        callback = onPropInHandsActivated;
                        break;
                    case OverwatchProp:
                        actionActivator = new OverwatchActivator();
                        break;
                    case TreeColumnProp:
                        actionActivator = new ColumnActivator();
                        preAction?.Invoke(this, activate.CurrentNode);
                        callback = OnPropActionFinished;
                        break;
                    case ColumnProp:
                        actionActivator = new ColumnActivator();
                        preAction?.Invoke(this, activate.CurrentNode);
                        callback = OnPropActionFinished;
                        break;
                    case StatueColumnProp:
                        actionActivator = new StatueColumnActivator();
                        preAction?.Invoke(this, activate.CurrentNode);
                        callback = OnPropActionFinished;
                        break;
                    case StatueColumnPorpElement:
                        actionActivator = new StatueColumnActivator();
                        preAction?.Invoke(this, activate.CurrentNode);
                        callback = OnPropActionFinished;
                        break;
                    case HoneyTree:
                        actionActivator = new HoneyActivator();
                        preAction?.Invoke(this, activate.CurrentNode);
                        callback = OnPropActionFinished;
                        break;
                    case VendingMachineProp:
                        actionActivator = new VendingMachineActivator();
                        callback = onPropInHandsActivated;
                        break;
                    case ShieldProp:
                        actionActivator = new ShieldActivator();
                        callback = onPropInHandsActivated;
                        break;
                    case CarProp:
                        actionActivator = new CarShieldActivator();
                        callback = onPropInHandsActivated;
                        break;
                    case FlamingBarrelProp:
                        actionActivator = new FlamingBarrelActivator();
                        callback = onPropInHandsActivated;
                        break;
                    case DisableTilesProp:
                        actionActivator = new DisableTileActivator();
                        preAction?.Invoke(this, activate.CurrentNode);
                        callback = OnPropActionFinished;
                        break;
                    case KillAllUnitsProp:
                        actionActivator = new KillTileActivator();
                        preAction?.Invoke(this, activate.CurrentNode);
                        callback = OnPropActionFinished;
                        break;
                    case FireCanPileProp:
                        actionActivator = new FireCanPileActivator();
                        callback = onPropInHandsActivated;
                        break;
                    case LogProp:
                        actionActivator = new LogActivator();
                        preAction?.Invoke(this, activate.CurrentNode);
                        callback = OnPropActionFinished;
                        break;
                    case OldCarTireProp:
                        actionActivator = new OldCarTireActivator();
                        preAction?.Invoke(this, activate.CurrentNode);
                        callback = OnPropActionFinished;
                        break;
                    case MovingLaddersProp:
                        actionActivator = new MovingLaddersActivator();
                        preAction?.Invoke(this, activate.CurrentNode);
                        callback = OnPropActionFinished;
                        break;
                    default:
                        actionActivator = new CanPileActivator();
                        callback = onPropInHandsActivated;
                        break;
                }

                if (currentNode != activate?.CurrentNode)
                {
                    GetAgent().transform.LookAt(new Vector3(activate.CurrentNode.WorldPosition.x, this.transform.position.y, activate.CurrentNode.WorldPosition.z));
                }
                currentActiaveAction = activate;
                preActivateAction?.Invoke(this);
                actionActivator.Activate(id, activate, this, currentNode, OnActivatedObject, callback);
            }
        }

        /// <summary>
        /// Spends the action, and the movement too unless the unit has HitAndRun, then runs the
        /// normal action-finished flow.
        /// </summary>
        private void OnPropActionFinished()
        {
            actionPoints = 0;
            if (GetTraitByType<HitAndRun>() == null)
            {
                movementPoints = 0;
            }

            OnActionFinished();
        }

        public event Action<List<IActivate>> onActionActivateIsPossible;
        public event Action onPropInHandsActivated;
        public event Action onAttackListChanged;
        public event Action onMoveActionsListChanged;
        public event Action<IActionItem> OnAttackItemRemoved;

        public event Action<IUnit, ITrait, bool, bool> OnTraitChange;

        /// <summary>
        /// Props with ApplyOnActivate return here; for the others postActivateAction fires and
        /// listeners receive an empty activator list.
        /// </summary>
        private void OnActivatedObject(IActivate activate)
        {
            if (activate.ApplyOnActivate)
            {
                return;
            }
            postActivateAction?.Invoke(this);
            enabledActivators.Clear();
            onActionActivateIsPossible?.Invoke(enabledActivators);
        }

        /// <summary>
        /// index refers to boosterActions. The booster becomes the current attack and runs on the
        /// unit's own node. It is removed from the list right after execution starts, and a Booster
        /// is also taken out of the saved inventory for CharacterId.
        /// </summary>
        public void ActivateBoosterItem(int index, Action onFinish)
        {
            currentAttack = boosterActions[index];
            currentAttack.ExecuteAction(this, currentNode, () =>
            {
                onFinish?.Invoke();
                onAttackListChanged?.Invoke();
            });
            boosterActions.Remove(currentAttack);
            if (currentAttack is BattleItems.Inventory.Booster booster)
            {
                BattleItems.Inventory.Inventory.instance.RemoveBoosterFromUnitInventory(CharacterId, booster, false);
            }
        }

        /// <summary>
        /// Applies the damage first, then plays the hit or death reaction for the resulting health.
        /// </summary>
        public void TakeDamage(int damage, Action onReactionFinished = null, bool isFromBehind = false)
        {
            ApplyDamage(damage);
            PlayAnimationsAfterDamage(onReactionFinished, damage, null, isFromBehind);
        }
        
        /// <summary>
        /// An IgnoreDamage trait with instances left absorbs the whole hit and loses one instance,
        /// and it is removed at 0. Otherwise DamageReduction plus shieldDamage is subtracted, but a
        /// hit smaller than the reduction still deals 1: with a reduction of 3, damage 5 gives 2
        /// and damage 2 gives 1. An active TickSkinned replaces the result with its own value, and
        /// god mode sets damage to 0 for any unit that is not an AIUnit.
        /// </summary>
        public void ApplyDamage(int damage)
        {
            if (this.GetTraitByType<IgnoreDamage>() is IgnoreDamage {DamageInstanceCount: > 0} ignoreDamage)
            {
                ignoreDamage.DamageInstanceCount--;
                if (ignoreDamage.DamageInstanceCount <= 0)
                {
                    RemoveTemporaryTrait(ignoreDamage);
                }

                return;
            }
            var fullReduction = DamageReduction + shieldDamage;
            damage = (damage >= fullReduction) ? damage - fullReduction : 1;

            if (this.GetTraitByType<TickSkinned>() is TickSkinned {IsActive: true} tickSkin)
            {
                damage = tickSkin.Value;
            }
            if (this is not AIUnit && IngameMenu.godMode)
            {
                damage = 0;
            }
            healthPoints -= damage;
            // Berseker is announced when health falls to half the maximum or below, using integer
            // division: a maximum of 9 triggers at 4.
            if (healthPoints <= (initialHelathPoints / 2)
                && traitsType.Find(i => i.traitsType == Traits.TraitsType.Berseker) != null)
            {
                OnTraitHasChanged(new Berseker(), true);
            }
        }

        /// <summary>
        /// Picks clips by state: in water, behind a shield, or by damage and direction. At 0 health
        /// or below it plays the death; otherwise it plays the hit reaction, and onReactionHit runs
        /// when that ends, followed by onReactionFinished 0.5 s later.
        /// </summary>
        public void PlayAnimationsAfterDamage(Action onReactionFinished, int damage, Action onReactionHit = null, bool isFromBehind = false)
        {
            if (Swimming)
            {
                UnitAnimatorBaseController.SetBasicReactInWaterClip();
                UnitAnimatorBaseController.SetBasicDeathInWaterClip();
            }
            else if (equiptedProp is ShieldProp)
            {
                // While shielding, the last attack in the list becomes the executing one, so
                // ShowParticle sends reaction particles to it.
                executingAttackAction = attackActions[^1];
                GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.ReactWithShield));
            }
            else
            {
                UnitAnimatorBaseController.SetBasicHitReaction(damage, isFromBehind);
                UnitAnimatorBaseController.SetBasicDeath(damage);
            }
       
            if (healthPoints <= 0)
            {
                AnimateDeath(onReactionFinished);
                return;
            }
            GetAnimationController().HitReaction();
            StartCoroutine(
                WaitAnimation(AnimatorParameters.States.HIT_REACTION, onAnimationFinish: () =>
                    {
                        onReactionHit?.Invoke();
                        HitReactionFinished(onReactionFinished);
                    }, delayOnEnd: 0.5f, initDelay: 0.5f));
        }

        /// <summary>
        /// Uses up SecondWind, clears a charge attack's cooldown and plays the resurrection; health
        /// is refilled only when that animation ends.
        /// </summary>
        private void ApplyResurrection(SecondWind secondWind, Action onReactionFinished)
        {
            secondWind.Deactivate();
            var chargeItemAction =
                AttackActions.FirstOrDefault(action => action is ChargeItemAction) as AttackItemAction;
            if (chargeItemAction != null)
            {
                chargeItemAction.IsCooldownActive = false;
            }

            UnitAnimatorBaseController.SetBasicResurrect();
            AnimateResurrection(() =>
            {
                healthPoints = initialHelathPoints;
                onReactionFinished?.Invoke();
            });
        }

        /// <summary>
        /// killedUnit fires before any animation, even when SecondWind then revives the unit. An
        /// active SecondWind clears the dead flag after the death clip and resurrects the unit;
        /// otherwise the unit fades out when the clip ends.
        /// </summary>
        public void AnimateDeath(Action onReactionFinished)
        {
            killedUnit?.Invoke(this, Attacker);
            GetAnimationController().SetDead();
            if (GetTraitByType<SecondWind>() is SecondWind {IsActive: true} secondWind)
            {
                StartCoroutine(
                    WaitAnimation(AnimatorParameters.States.DEAD, onAnimationFinish: () =>
                    {
                        GetAnimationController().ClearDead();
                    }, delayOnEnd: 0, initDelay: 0.5f));
                ApplyResurrection(secondWind, onReactionFinished);
                return;
            }
            StartCoroutine(
                WaitAnimation(AnimatorParameters.States.DEAD, onAnimationFinish: () =>
                {
                    DeadReactionFinished(onReactionFinished);
                }, delayOnEnd: 0, initDelay: 0.5f));
        }

        private void AnimateResurrection(Action onReactionFinished)
        {
            GetAnimationController().Resurrect();
            StartCoroutine(
                WaitAnimation(AnimatorParameters.States.RESURRECT,
                    onAnimationFinish: () => { onReactionFinished?.Invoke(); }, 0.5f, 0.5f));
        }

        /// <summary>
        /// Starts a wait for the given animator state and runs onAnimationFinish after it ends and
        /// delayOnEnd has passed.
        /// </summary>
        public void CheckIsAnimationFinished(int animationHash, Action onAnimationFinish, float delayOnEnd = 1f, float initDelay = 0.5f)
        {
            StartCoroutine(
                WaitAnimation(animationHash, onAnimationFinish: () => { onAnimationFinish?.Invoke(); }, delayOnEnd,
                    0.5f));
        }

        /// <summary>
        /// Waits initDelay, then until the animator enters the state, then until it leaves the
        /// state or reaches normalized time 1, then delayOnEnd before calling back;
        /// onAnimationFinish must not be null.
        /// </summary>
        IEnumerator WaitAnimation(int animationHash, Action onAnimationFinish, float delayOnEnd = 1f, float initDelay = 0.5f)
        {
            yield return new WaitForSeconds(initDelay);
            while (!unitAnimationController.IsInState(animationHash))
            {
                yield return new WaitForEndOfFrame();
            }

            while (unitAnimationController.IsInState(animationHash) && unitAnimationController.GetNormalizedTime() < 1f)
            {
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForSeconds(delayOnEnd);
            onAnimationFinish();
        }

        IEnumerator WaitToFinishAction(Action onReactionFinished = null)
        {
            yield return new WaitForSeconds(0.5f);
            onReactionFinished?.Invoke();
        }

        private void HitReactionFinished(Action onReactionFinished = null)
        {
            StartCoroutine(WaitToFinishAction(onReactionFinished));
        }

        /// <summary>
        /// Removes visual effects and fades the character out, then calls onFadeOut before the
        /// death bookkeeping in OnUnitFadeout.
        /// </summary>
        private void DeadReactionFinished(Action onReactionFinished = null, Action onFadeOut = null)
        {
            DestroyVisualEffects();
            characterFadeOut = new CharacterFadeOut(gameObject);
            StartCoroutine(characterFadeOut.FadeOut(() =>
            {
                onFadeOut?.Invoke();
                OnUnitFadeout(onReactionFinished);
            }));
        }

        /// <summary>
        /// Destroys every child VisualItemIdentificator, including inactive ones.
        /// </summary>
        private void DestroyVisualEffects()
        {
            var childList = GetComponentsInChildren<VisualItemIdentificator>(true);
            if (childList != null && childList.Length > 0)
            {
                foreach (var item in childList)
                {
                    Destroy(item.gameObject);
                }
            }
            var equipedWeapon = GetComponentInChildren<VisualItemIdentificator>(true);
            Destroy(equipedWeapon?.gameObject);
        }

        /// <summary>
        /// Releases any unit this one controls, marks itself dead, frees its node and releases its
        /// controller if it was hacked. It then reports the death and deactivates the GameObject;
        /// RestoreCharacter runs last, on the already inactive object.
        /// </summary>
        private void OnUnitFadeout(Action onReactionFinished)
        {
            if (HackedUnit != null)
            {
                HackedUnit.IsHacked = false;
                HackedUnit.HackedEffect?.SetActive(false);
                HackedUnit.OnTraitHasChanged(new HackedTrait(), false);
                HandeReleaseOnDead();
            }
            IsDead = true;
            ClearActiveObject();
            currentNode = null;
            if (IsHacked)
            {
                UnitInControl.HandeReleaseOnDead();
            }
            IsHacked = false;
            HackedEffect?.SetActive(false);
            onReactionFinished?.Invoke();
            onUnitDied?.Invoke(this);
            gameObject.SetActive(false);
            characterFadeOut.RestoreCharacter();
        }

        private void SwitchActiveObject(Node node)
        {
            ClearActiveObject();
            currentNode = node;
            currentNode.SetActiveObject(this);
        }

        /// <summary>
        /// Clears the node's active object only when it is this unit, so another occupant is left
        /// in place.
        /// </summary>
        protected void ClearActiveObject()
        {
            if (currentNode.GetActiveObject() is Unit unit
                && unit == this)
            {
                currentNode.SetActiveObject(null);
            }
        }

        /// <summary>
        /// hideBody skips the death animation and fades out at once; otherwise int.MaxValue damage
        /// makes the reaction pick its death clip for a fatal hit.
        /// </summary>
        public void KillUnit(bool hideBody = false, Action onReactionFinished = null)
        {
            healthPoints = 0;
            if (hideBody)
            {
                killedUnit?.Invoke(this, Attacker);
                DestroyVisualEffects();
                characterFadeOut = new CharacterFadeOut(gameObject);
                OnUnitFadeout(onReactionFinished);
                return;
            }
            PlayAnimationsAfterDamage(onReactionFinished, int.MaxValue);
        }

        /// <summary>
        /// Skips both the damage step and the death animation and goes straight to the fade-out.
        /// </summary>
        public void KillUnitInstantly(Action onReactionFinished = null, Action onFadeOut = null)
        {
            healthPoints = 0;
            DeadReactionFinished(onReactionFinished, onFadeOut);
        }

        public void SetIsEneemyTo(Func<Unit, bool> isEnemyTo)
        {
        }

        public AttackItemAction GetSelectedItemAction()
        {
            return currentAttack;
        }

        /// <summary>
        /// Runs the effect as a coroutine on this unit and returns it so that the caller can wait
        /// on it.
        /// </summary>
        public Coroutine TryToExecuteEffect(ActionEffect actionEffect, ActionEffectExecutionTime executionTime, IUnit unit, Node node)
        {
            return StartCoroutine(actionEffect.TryToExecuteEffect(executionTime, unit, node));
        }

        /// <summary>
        /// Falls back to basic walking when no move action is selected.
        /// </summary>
        public GridSearchType GetMovementSearchType()
        {
            return currentMoveAction?.GetMovementSearchType() ?? GridSearchType.BasicWalking;
        }

        public UnitEquipPositions GetUnitEquipPositions()
        {
            return equipPositions;
        }

        public AnimationEventReceiver GetAnimationEventReceiver()
        {
            return animationEventReceiver;
        }

        public UnitTurnBaseAgent GetAgent()
        {
            return turnBaseAgent;
        }

        /// <summary>
        /// Only the serialized setup list changes; built actions stay as they are until Initialise
        /// rebuilds them from it.
        /// </summary>
        public void AddMoveActions(MoveActionTypeDedicate moveAction)
        {
            moveActionsType.Add(moveAction);
        }

        public void AddAttackActions(AttackActionTypeDedicated attackAction)
        {
            attackActionsType.Add(attackAction);
        }

        /// <summary>
        /// Empties the serialized setup lists; actions already built are not touched.
        /// </summary>
        public void ClearUnit()
        {
            moveActionsType.Clear();
            attackActionsType.Clear();
            weaponInventoryItems.Clear();
            boosterInventoryItems.Clear();
            traitsType.Clear();
        }

        /// <summary>
        /// A weapon fits only while the slot count plus its slot occupation stays at 2 or below and
        /// the inventory allows the character to carry it; one weapon held plus an occupation of 2
        /// gives 3 and is refused. At most 2 boosters are kept, and any other item type is ignored.
        /// </summary>
        public void AddToInventory(InventoryTypeDedicated inventoryItem)
        {
            switch (inventoryItem)
            {
                case WeaponInventoryDedicated wInventoryDedicated:
                    if (weaponInventoryItems.Count + wInventoryDedicated.InventorySlotOccupation <= 2
                        && BattleItems.Inventory.Inventory.CanCarryWeapon(CharacterId, wInventoryDedicated))
                    {
                        weaponInventoryItems.Add(wInventoryDedicated);
                    }

                    break;
                case BoosterInventoryDedicated boosterInventory:
                    if (boosterInventoryItems.Count < 2)
                    {
                        boosterInventoryItems.Add(boosterInventory);
                    }

                    break;
            }
        }

        public void AddTrait(TraitsDedicated trait)
        {
            traitsType.Add(trait);
        }

        /// <summary>
        /// GetTraitByType checks temporary traits before managed ones; listeners are told with
        /// updateGrid true.
        /// </summary>
        public void AddTemporaryTrait(ITrait trait)
        {
            temporaryTraits.Add(trait);
            OnTraitHasChanged(trait, true);
        }

        public void OnTraitHasChanged(ITrait trait, bool added, bool updateGrid = true)
        {
            OnTraitChange?.Invoke(this, trait, added, updateGrid);
        }

        public void RemoveTemporaryTrait(ITrait trait)
        {
            temporaryTraits.Remove(trait);
            OnTraitHasChanged(trait, false);
        }

        /// <summary>
        /// Sets both the current value and the refill value.
        /// </summary>
        public void SetMovePoints(int movementPoints)
        {
            initialMovementPoint = this.movementPoints = movementPoints;
        }

        /// <summary>
        /// Sets both the current health and the maximum.
        /// </summary>
        public void SetHelathPoints(int healthPoints)
        {
            this.healthPoints = initialHelathPoints = healthPoints;
        }

        public void RestoreFullHealthPoints()
        {
            healthPoints = initialHelathPoints;
        }

        public bool IsMoveActionExecutableOnUnits()
        {
            return currentMoveAction?.IsExecutableOnUnits ?? false;
        }

        public bool IsMoveOnPathExecutable(List<Node> path)
        {
            return currentMoveAction?.IsMoveExecutableOnPath(path) ?? false;
        }

        /// <summary>
        /// -1 or an out-of-range index clears the move and reports false. A move in cooldown
        /// returns without calling onFinish. Otherwise temporary attacks that clear on selection
        /// change are removed, with animation, before the move is selected and true is reported.
        /// </summary>
        public void SelectMoveAction(int actionIndex, Action<bool> onFinish)
        {
            if (actionIndex == -1 || actionIndex >= moveActions.Count)
            {
                currentMoveAction = null;
                onFinish?.Invoke(false);
                return;
            }

            if (moveActions[actionIndex].IsInCooldown())
            {
                return;
            }

            RemoveTemporarilyAttacks(false, () =>
            {
                currentMoveAction = moveActions[actionIndex];
                onFinish?.Invoke(true);
            }, true);
        }

        /// <summary>
        /// actionIndex refers to the filtered AttackActions list. -1 or an out-of-range index
        /// clears the selection, and an attack in cooldown leaves it unchanged. When neither the
        /// old nor the new attack has a visual item, the new one is selected at once; otherwise a
        /// draw animation starts and selection completes in OnAnimationEventReceived. A
        /// non-temporary selection then clears temporary attacks that clear on selection change and
        /// refreshes the activators.
        /// </summary>
        public void SelectAttackAction(int actionIndex)
        {
            if (SelectHackedUnitAction(actionIndex))
            {
                return;
            }
            AttackItemAction attackItemAction;
            if (actionIndex == -1 || actionIndex >= AttackActions.Count)
            {
                currentAttack = null;
            }
            else
            {
                previousAttack = currentAttack;

                var hasPreviousVisualItem = currentAttack?.HasVisualItem ?? false;
                attackItemAction = AttackActions[actionIndex] as AttackItemAction;
                if (attackItemAction.IsInCooldown())
                {
                    return;
                }

                currentAttack = attackItemAction;
                if (!hasPreviousVisualItem && !currentAttack.HasVisualItem)
                {
                    currentAttack.SetSelected(this, true);
                }
                else if (equiptedProp == null && currentAttack.IsOneHanded)
                {
                    if ((hasPreviousVisualItem || currentAttack.HasVisualItem) && previousAttack != currentAttack)
                    {
                        // In water, the old visual weapon is hidden directly instead of playing
                        // the draw animation.
                        if (Swimming && hasPreviousVisualItem)
                        {
                            previousAttack.DisableVisualWeapon();
                        }
                        else
                        {
                            GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance
                                .GetAnimation(AnimationClipType.DrawItemOneHand));
                            GetAnimationController().ChangeWeapon();
                        }
                    }
                }
                else if (equiptedProp == null)
                {
                    GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance
                        .GetAnimation(AnimationClipType.DrawItemTwoHands));
                    GetAnimationController().ChangeWeapon();
                }
            }

            if (currentAttack == null || currentAttack.IsTemporarily)
            {
                return;
            }
            RemoveTemporarilyAttacks(false, () =>
            {
                SetupActivators(currentNode);
            }, true);
        }

        /// <summary>
        /// While this unit controls a hacked unit, attack selection is passed on to that unit and
        /// this unit keeps no current attack.
        /// </summary>
        private bool SelectHackedUnitAction(int actionIndex)
        {
            if (HackedUnit is not {IsHacked: true})
            {
                return false;
            }
            HackedUnit.SelectAttackAction(actionIndex);
            currentAttack = null;
            return true;
        }

        /// <summary>
        /// Only ChangedWeapon matters. The previous attack is deselected, the one-shot
        /// OnWeaponRemoved callback runs and all visual weapons are hidden, then the current attack
        /// is selected so that its visual appears.
        /// </summary>
        private void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent != AnimationEvents.ChangedWeapon)
            {
                return;
            }

            if (previousAttack != null)
            {
                previousAttack?.SetSelected(this, false);
                OnWeaponRemoved?.Invoke();
                AttackActions.ForEach(p =>
                {
                    if (p is AttackItemAction attackItemAction)
                    {
                        attackItemAction.DisableVisualWeapon();
                    }
                });
            }
            previousAttack = null;
            OnWeaponRemoved = null;
            currentAttack?.SetSelected(this, true);
        }

        /// <summary>
        /// Places the unit through the agent and decides whether it survives. It dies on a sunken
        /// tile that is neither passable nor flooded, on any flooded tile without Swimmer, and on a
        /// sunken tile without Swimmer or while the node reports itself available. Water deaths
        /// splash; other deaths play a ground slam, with the fall sound only for the impassable dry
        /// pit. Returns false on death, and a surviving dry unit away from half cover stops
        /// crouching.
        /// </summary>
        public bool SetOnNode(Node node, bool isExecutor = true, Action onUnitKilled = null)
        {
            turnBaseAgent.SetOnNode(node, isExecutor, true);
            var hasSwimTrait = GetTraitByType<Swimmer>() != null;
            if ((node.tileLevel == TileLevel.Sunken && !node.TileCharacteristics.passable && !node.TileCharacteristics.flooded)
                || (!hasSwimTrait && node.TileCharacteristics.flooded) || (node.tileLevel == TileLevel.Sunken && (!hasSwimTrait || node.IsAvailable())))
            {
                KillUnit(onReactionFinished: onUnitKilled);
                if (node.TileCharacteristics.flooded || node.TileCharacteristics.flooedHere)
                {
                    PlayWaterSplashEffect();
                }
                else
                {
                    if (node.tileLevel == TileLevel.Sunken && !node.TileCharacteristics.passable && !node.TileCharacteristics.flooded)
                    {
                        PlayInfinitePitSound();
                    }
                    PlayGroundSlamEffect();
                }
                return false;
            }

            SetSwimmingAnimation(node);
            if (!Swimming)
            {
                if (!node.Neighbours.Any(N =>
                        N?.GetActiveObject() is HalfCover) && (GetIsCrouching() || unitAnimationController.IsCrouchingSet()))
                {
                    SetInCrouch(false);
                }
            }
            return true;
        }

        /// <summary>
        /// A hacked unit judges by its controller's type, and a hacked target is judged by its
        /// controller's type. Otherwise a different type, a different team or a hacked target
        /// counts as an enemy, unless the target's team is in friendlyTeamIds. Example: two units
        /// of the same type on team 1 are not enemies.
        /// </summary>
        public bool IsEnemyTo(IActiveObject activeObject)
        {
            if (activeObject == null)
            {
                return false;
            }
            
            if (IsHacked)
            {
                return UnitInControl.GetType() != activeObject.GetType();
            }

            if (activeObject.IsHacked
                && activeObject is Unit unit)
            {
                return GetType() != unit.UnitInControl.GetType();
            }

            return (GetType() != activeObject.GetType() || activeObject.TeamID != TeamID || activeObject.IsHacked)
                   && !friendlyTeamIds.Contains(activeObject.TeamID);
        }

        public void SetTargetable(bool isTargetable)
        {
            this.isTargetable = isTargetable;
        }

        public int GetMovementPoints()
        {
            return movementPoints;
        }

        public UnitTurnState GetCurrentState()
        {
            return turnState;
        }

        public string UnitName
        {
            get => unitName;
            set => unitName = value;
        }

        /// <summary>
        /// Orientation counts 45° steps: 2 gives 90°.
        /// </summary>
        public void SetOrientation(int orientation)
        {
            transform.rotation = Quaternion.Euler(0, orientation * 45, 0);
        }

        /// <summary>
        /// Inverse of SetOrientation: the yaw is rounded, brought into 0–359 and divided by 45 with
        /// integer division, so 135° gives 3 and 100° gives 2.
        /// </summary>
        public int GetCurrentOrientation()
        {
            var rotation = Math.Round(transform.localRotation.eulerAngles.y);
            int roundedangle = Mathf.RoundToInt((float)rotation);
            while (roundedangle < 0)
            {
                roundedangle += 360;
            }
            roundedangle = roundedangle % 360;
            return (roundedangle / 45);
        }

        public void SetStartOrientation(int orientation)
        {
            startOrientation = orientation;
        }

        /// <summary>
        /// Negative values, such as the unset startOrientation of -1, leave the rotation as it is.
        /// </summary>
        public void SetOrentation(int orentation)
        {
            if (orentation >= 0)
            {
                transform.localEulerAngles = (float)(orentation * 45) * Vector3.up;
            }
        }

        /// <summary>
        /// Matches the exact type only and checks temporary traits first, so a temporary trait
        /// hides a managed one of the same type.
        /// </summary>
        public ITrait GetTraitByType<T>() where T : ITrait
        {
            var temporaryTrait = temporaryTraits.Find(t => t.GetType() == typeof(T));
            if (temporaryTrait != null)
            {
                return temporaryTrait;
            }

            return traitsManager.GetTraitByType<T>();
        }

        /// <summary>
        /// Only temporary traits are searched.
        /// </summary>
        public List<ITrait> GetAllTraitsByType<T>() where T : ITrait
        {
            return temporaryTraits.FindAll(t => t.GetType() == typeof(T));
        }

        /// <summary>
        /// The index is taken from AttackActions after the add, so it matches the list that
        /// SelectAttackAction indexes.
        /// </summary>
        public void AddTemporaryAttackaction(AttackItemAction action)
        {
            AddAttackAction(action);
            SelectAttackAction(AttackActions.IndexOf(action));
        }

        /// <summary>
        /// A car door or a shield adds a melee or push attack, as set by the prop's AttackAction,
        /// using its damage, plus a drop action, and sets the shield reduction; any other prop is
        /// only stored. onEquipted(true) fires in every case.
        /// </summary>
        public void EquipProp(Prop equipProp)
        {
            equiptedProp = equipProp;
            if (equipProp is CarDoorProp carDoorProp)
            { 
                var invokeTransform = carDoorProp.GetVisualItem();
                if (carDoorProp.AttackAction == AttackActionType.Melee)
                {
                    AddAttackAction(
                        new MeleItemAttackWithObject(invokeTransform, 1, "Shield", carDoorProp.Damage, -1,
                            new AnimationUnitSetup { animationClipType = AnimationClipType.DoorAttack }, 
                            WeaponItemType.Shield, this));
                }
                else
                {
                    AddAttackAction(new PushSmoothItemAttack(1, "Shield", carDoorProp.Damage, -1,
                        new AnimationUnitSetup { animationClipType = AnimationClipType.PushDoor }, this, true,
                        WeaponItemType.Shield));
                }
                AddAttackAction(new DropItemAction(invokeTransform, "Drop",
                    new AnimationUnitSetup { animationClipType = AnimationClipType.DropShield }));
                shieldDamage = carDoorProp.ReducedDamage;
            }
            else if (equipProp is ShieldProp shieldProp)
            {
                var invokeTransform = shieldProp.GetVisualItem();
                if (shieldProp.AttackAction == AttackActionType.Melee)
                {
                    AddAttackAction(
                        new MeleItemAttackWithObject(invokeTransform, 1, "Shield", shieldProp.Damage, -1,
                            new AnimationUnitSetup { animationClipType = AnimationClipType.PickupShield }, 
                            WeaponItemType.Shield, this));
                }
                else
                {
                    AddAttackAction(new PushSmoothItemAttack(1, "Shield", shieldProp.Damage, -1,
                        new AnimationUnitSetup { animationClipType = AnimationClipType.PushShield }, this, true,
                        WeaponItemType.Shield));
                }

                AddAttackAction(new DropItemAction(invokeTransform, "Drop",
                    new AnimationUnitSetup { animationClipType = AnimationClipType.DropShield }));
                shieldDamage = shieldProp.ReducedDamage;
            }
            onEquipted?.Invoke(this, true);
        }

        /// <summary>
        /// Links this unit and the hacked one both ways, marks the target hacked and shows its
        /// effect, creating it at the hook position the first time. The hacked unit gains an
        /// instant detonate that uses the damage of this unit's DetonateAttack, which must exist,
        /// and a release action.
        /// </summary>
        public void SetRobotActions(AIUnit hackedUnit)
        {
            HackedUnit = hackedUnit;
            HackedUnit.UnitInControl = this;
            HackedUnit.IsHacked = true;
            HackedUnit.OnTraitHasChanged(new HackedTrait(), true);
            if (HackedUnit.HackedEffect == null)
            {
                var obj = VisualItemGenerator.Instance.GetParticle("Hacked");
                HackedUnit.HackedEffect = Instantiate(obj, HackedUnit.HookPosition);
            }

            HackedUnit.HackedEffect?.SetActive(true);
            InHackerMode = true;

            var damage = attackActions.Find(A => A is DetonateAttack).Damage;
            HackedUnit.AddAttackAction(new DetonateInstantAttack(damage, 0, -1,
                new AnimationUnitSetup { animationClipType = AnimationClipType.LinHack }, this, false));
            HackedUnit.AddAttackAction(new ReleaseItemAction("Release",
                new AnimationUnitSetup { animationClipType = AnimationClipType.DropShield }));
            onHackerModeChange?.Invoke(this);
        }

        private void AddAttackAction(AttackItemAction action)
        {
            attackActions.Add(action);
            onAttackListChanged?.Invoke();
        }

        public void AddHealthPoints(int points)
        {
            healthPoints += points;
            if (healthPoints > initialHelathPoints)
            {
                initialHelathPoints = healthPoints;
            }
        }

        public void AddMovementPoints(int points)
        {
            movementPoints += points;
            if (movementPoints > initialMovementPoint)
            {
                initialMovementPoint = movementPoints;
            }
        }

        public int TeamID
        {
            get => teamID;
            set => teamID = value;
        }

        public IActivate GetCurrentActivateAction => currentActiaveAction;

        public void SelectPropActivator(IActivate activate)
        {
            SelectedActivateProp = activate;
        }

        /// <summary>
        /// Holding a prop is detected by any equiptable attack being in the list.
        /// </summary>
        public bool IsEquipted()
        {
            return attackActions.Exists(a => a.IsEquiptable);
        }

        public List<DamageInfo> GetCurrentAttackAoeNodes(Node origin, Node target, IGrid grid)
        {
            return currentAttack.GetAffectedNodes(origin, target, grid);
        }

        public void MarkMoveNode(Node origin, Node target)
        {
            currentAttack.MarkMoveNode(origin, target);
        }

        /// <summary>
        /// An attack with a visual item is deselected and the holster animation starts; onFinish
        /// then runs from OnAnimationEventReceived. Without a visual item, onFinish runs at once.
        /// </summary>
        public void RemoveCurrentAttackAction(Action onFinish = null)
        {
            if (currentAttack is {HasVisualItem: true})
            {
                previousAttack = currentAttack;
                SelectAttackAction(-1);
                OnWeaponRemoved = onFinish;
                GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance
                    .GetAnimation(AnimationClipType.DrawItemOneHand));
                GetAnimationController().ChangeWeapon();
            }
            else if (currentAttack != null)
            {
                SelectAttackAction(-1);
                onFinish?.Invoke();
            }
            else
            {
                onFinish?.Invoke();
            }
        }

        /// <summary>
        /// Immediate version without animation: hides the visual and drops any held prop.
        /// </summary>
        public void RemoveItemInstant()
        {
            if (currentAttack is {HasVisualItem: true})
            {
                currentAttack?.SetSelected(this, false);
            }

            if (equiptedProp != null)
            {
                HandleDropAction();
            }
        }

        public void LeaveTb()
        {
            StartCoroutine(unitAnimationController.SetTurnBase(false));
            enabled = false;
        }

        /// <summary>
        /// With a shield or car prop held, the unit first turns toward owner's node and calls
        /// onFinish afterwards; otherwise onFinish runs at once.
        /// </summary>
        public void PrepareObjectForExecuteAction(IUnit owner, Node node, Action onFinish)
        {
            if (equiptedProp != null
                && (equiptedProp is ShieldProp or CarProp))
            {
                StartCoroutine(RotateToTargetNode(owner.currentNode, onFinish));
                return;
            }

            onFinish?.Invoke();
        }

        /// <summary>
        /// The yaw difference is wrapped into 0–360 and rounded to 45° steps: -100° becomes 260°,
        /// and 260 / 45 = 5 with 35 left over, which is more than 22.5, so 6 steps or 270°. At
        /// 600°/s that takes 0.45 s, and LerpAngle takes the shorter way, so a 270° step turns 90°
        /// the other way. The exact final angle is set after the loop.
        /// </summary>
        IEnumerator RotateToTargetNode(Node nodeTarget, Action onFinish)
        {
            var directionToTarget = (new Vector3(nodeTarget.WorldPosition.x,
                currentNode.WorldPosition.y, nodeTarget.WorldPosition.z) - currentNode.WorldPosition);
            GetAnimationController().OverrideAnimation(
                ItemAnimatorController.Instance.GetAnimation(AnimationClipType.Taunt));
            GetAnimationController().WalkSpeed = 1f;
            var rotationSpeed = 600f;
            var angleToRotate = Quaternion.LookRotation(directionToTarget).eulerAngles - transform.eulerAngles;
            var angle = angleToRotate.y;

            while (angle < 0)
            {
                angle += 360;
            }

            var roundedAngle = (int)angle / 45;
            if (angle % 45 > 45f / 2)
            {
                roundedAngle++;
            }

            angle = roundedAngle * 45;

            var targetAngle = transform.localEulerAngles.y + angle;
            var currentAngle = transform.localEulerAngles.y;
            var animateTime = angle / rotationSpeed;
            var t = 0f;
            var currentStepAngle = 0f;
            while (t < animateTime)
            {
                currentStepAngle = Mathf.LerpAngle(currentAngle, targetAngle, t / animateTime);
                transform.localEulerAngles =
                    new Vector3(transform.localEulerAngles.x, currentStepAngle, transform.localEulerAngles.z);
                yield return new WaitForEndOfFrame();
                t += Time.deltaTime;
            }

            currentStepAngle = Mathf.LerpAngle(currentAngle, targetAngle, 1f);
            transform.localEulerAngles =
                new Vector3(transform.localEulerAngles.x, currentStepAngle, transform.localEulerAngles.z);
            GetAnimationController().WalkSpeed = 0f;
            onFinish?.Invoke();
        }

        /// <summary>
        /// Passes the call to onCloneSelf, which must be set.
        /// </summary>
        public IUnit CloneSelf(Node atNode)
        {
            return onCloneSelf.Invoke(this, atNode);
        }

        /// <summary>
        /// Animation particle events go to the attack that is executing; they are ignored when
        /// there is none.
        /// </summary>
        public virtual void ShowParticle(int id)
        {
            executingAttackAction?.ShowEffect(id, transform, null);
        }

        protected virtual void PlayInfinitePitSound()
        {
            ItemSoundPool.PlaySound("FallDeathHuman", transform);
        }

        /// <summary>
        /// Spawns the splash on the current tile with its height set to the water surface; the
        /// sound is optional.
        /// </summary>
        public void PlayWaterSplashEffect(bool withSound = true)
        {
            var waterSplashPrefab = VisualItemGenerator.Instance.GetParticle("WaterSplash");
            if (waterSplashPrefab != null)
            {
                var waterSplash =
                    Instantiate(waterSplashPrefab, currentNode.GridTile.transform);
                waterSplash.transform.localPosition = Vector3.zero;
                waterSplash.transform.localEulerAngles = Vector3.zero;
                var position = waterSplash.transform.position;
                position.y = Water.WaterHeight;
                waterSplash.transform.position = position;
            }

            if (withSound)
            {
                ItemSoundPool.PlaySound("WaterSplashBig", transform);
            }
        }

        public void PlayGroundSlamEffect()
        {
            var groundSlamPrefab = VisualItemGenerator.Instance.GetParticle("GroundSlam");
            if (groundSlamPrefab != null)
            {
                var groundSlam =
                    Instantiate(groundSlamPrefab, currentNode.GridTile.transform);
                groundSlam.transform.localPosition = Vector3.zero;
                groundSlam.transform.localEulerAngles = Vector3.zero;
                groundSlam.transform.localScale = Vector3.one * 2;
            }
        }

        private void TraitActivated(TraitsType traitsType)
        {
            OnTraitActivated?.Invoke(traitsType);
        }

        protected void SetOnDie()
        {
            onUnitDied?.Invoke(this);
        }

        /// <summary>
        /// Restores the fields captured by CreateMemento and replaces the list contents; any other
        /// memento type is ignored. Dry units without a prop get the basic idle and walk clips,
        /// swimming units get the swim clips, and a dry unit holding a prop keeps its current
        /// clips.
        /// </summary>
        public void SetupFromMemento(IMemento memento)
        {
            if (memento is not UnitMemento unitMemento)
            {
                return;
            }

            var unitTransform = transform;
            hasMooved = unitMemento.HasMoved;
            turnState = unitMemento.TurnState;
            GetAnimationController().WalkSpeed = unitMemento.WalkSpeed;
            movementPoints = unitMemento.MovementPoints;
            previousEndNode = unitMemento.PreviousEndNode;
            currentNode = unitMemento.CurrentNode;
            enabledActivators.Clear();
            enabledActivators.AddRange(unitMemento.EnabledActivators);
            IsDead = unitMemento.IsDead;
            Swimming = unitMemento.Swimming;
            unitTransform.position = unitMemento.Position;
            unitTransform.rotation = unitMemento.Rotation;
            actionPoints = unitMemento.ActionPoints;
            AttackEffects.Clear();
            AttackEffects.AddRange(unitMemento.Effects);
            temporaryTraits.Clear();
            temporaryTraits.AddRange(unitMemento.Traits);
            executingAttackAction = unitMemento.ExecutingActtackAction;
            healthPoints = unitMemento.HealthPoints;
            attackActions.Clear();
            attackActions.AddRange(unitMemento.AttackActions);
            equiptedProp = unitMemento.EquiptedProp;
            
            if (equiptedProp == null && !Swimming)
            {
                UnitAnimatorBaseController.SetBasicIdle();
                UnitAnimatorBaseController.SetBasicWalk();
            }
            else if (Swimming)
            {
                UnitAnimatorBaseController.SetBasicSwimming();
                UnitAnimatorBaseController.SetBasicSwimmingIdle();
            }
            shieldDamage = unitMemento.ShieldDamage;
            onAttackListChanged?.Invoke();
        }

        /// <summary>
        /// Captures points, state, node links, transform, health, the held prop and the shield
        /// reduction. List elements are copied into the memento's own lists, so later changes to
        /// this unit's lists do not alter the snapshot.
        /// </summary>
        public IMemento CreateMemento()
        {
            var unitTransform = transform;
            var unitMemento = new UnitMemento
            {
                HasMoved = hasMooved,
                TurnState = turnState,
                MovementPoints = movementPoints,
                WalkSpeed = GetAnimationController().WalkSpeed,
                PreviousEndNode = previousEndNode,
                CurrentNode = currentNode,
                IsDead = IsDead,
                Swimming = Swimming,
                Position = unitTransform.position,
                Rotation = unitTransform.rotation,
                ActionPoints = actionPoints,
                ExecutingActtackAction = executingAttackAction,
                HealthPoints = healthPoints,
                EquiptedProp = equiptedProp
            };
            
            unitMemento.Effects.AddRange(AttackEffects);
            unitMemento.Traits.AddRange(temporaryTraits);
            unitMemento.EnabledActivators.AddRange(enabledActivators);
            unitMemento.AttackActions.AddRange(attackActions);
            unitMemento.ShieldDamage = shieldDamage;
            return unitMemento;
        }

        /// <summary>
        /// Lazy id: created on the first call and reused after that.
        /// </summary>
        public Guid OriginatorId()
        {
            return _originatorId == Guid.Empty ? _originatorId = Guid.NewGuid() : _originatorId;
        }

        public bool CanBeExecutedOnSelf()
        {
            return currentAttack.CanBeExecutedOnOwner();
        }

        public void ClearUnitPostTurn()
        {
            UndoManager.ClearItemsHistory();
        }

        /// <summary>
        /// Crouching first puts the current attack away and sets the crouch flag from the
        /// completion callback, which may wait for the weapon animation; standing up happens at
        /// once. Cover is refreshed either way.
        /// </summary>
        public virtual void SetInCrouch(bool isCrouching)
        {
            if (isCrouching)
            {
                RemoveCurrentAttackAction(() =>
                {
                    unitAnimationController.SetCrouching(true);
                });
            }
            else
            {
                unitAnimationController.SetCrouching(false);
            }
            
            RefreshHalfCover(null, currentNode);
        }

        public bool GetIsCrouching()
        {
            return unitAnimationController.IsInState(AnimatorParameters.States.CROUCH);
        }

        /// <summary>
        /// Holding a shield or having overwatch selected prevents crouching.
        /// </summary>
        public bool IsCrouchBlocked()
        {
            if (equiptedProp is ShieldProp || currentAttack is OverwatchItemAttack)
            {
                return true;
            }

            return false;
        }

        public void Talk(bool shouldTalk)
        {
            unitAnimationController.SetTalking(shouldTalk);
        }
    }
}
