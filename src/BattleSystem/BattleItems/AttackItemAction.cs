/*
 * Runs the shared flow of an attack item. ExecuteAction may first play a hack animation on the
 * controlling unit, and ExecuteInternal lets any object on the target node prepare itself. A
 * coroutine on the owner's agent then turns the owner toward the target, or pauses when the owner
 * is the target. After that, StartAction stores the owner, node and callback, arms the cooldown
 * and hands over to the subclass's StartItemAction. Subclasses report completion through
 * animationWaitingSystem, and CheckFinish then calls the stored callback. The class also holds
 * helpers for damage (trait bonus, half cover, falls), cooldowns and the visible weapon.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.AI.Core;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public abstract class AttackItemAction : IActionItem
    {
        /// <summary>
        /// Starts at -1 until the constructor sets it. DecreaseAttackTotal lowers it, and
        /// RemoveWeaponItemIfNeeded hides the weapon at zero or below.
        /// </summary>
        public int TotalAttacks { get; protected set; } = -1;
        /// <summary>
        /// Degrees per second passed to RotateTowards, so a 90 degree turn takes about a quarter of
        /// a second.
        /// </summary>
        private const float TURN_SPEED = 360f;
        protected IUnit _owner;
        /// <summary>
        /// Same backing field as Owner. ExecuteAction, HackerAnimEvents and SetActionParameters all
        /// overwrite it.
        /// </summary>
        protected IUnit owner { get => _owner; set => _owner = value; }
        protected Node target;
        protected Action onActionFinished;
        protected int range;
        private int _damage;

        public virtual GridSearchType searchType { get; protected set; }

        public int Damage
        {
            get
            {
                // The trait bonus is added only when the base damage is positive. Base 3 with
                // bonus 2 gives 5, while base 0 stays 0.
                DamageBonusTrait bonusTrait = _owner?.GetTraitByType<DamageBonusTrait>() as DamageBonusTrait;
                if (bonusTrait != null && _damage > 0)
                {
                    return _damage + bonusTrait.bonusDamage;
                }

                return _damage;
            }
            protected set => _damage = value;
        }

        public bool IsTemporarily { get; private set; }
        private AnimationUnitSetup animationSetup;
        protected VisuaItemObject visualItem;
        public abstract string Name { get; }

        public abstract bool CanExecuteOnTarget(IUnit owner, Node node);
        public bool IsEquiptable { get; private set; }
        protected Transform bullet;
        protected bool hasBullet;
        public int Cooldown { get; private set; }
        /// <summary>
        /// Set to Cooldown + 1 by StartAction and counted down by DecreaseCooldown.
        /// </summary>
        public int RemaingingCooldown { get; private set; }

        public bool Overtaken { get; set; } = false;
        public bool WithoutTarget { get; set; } = false;
        /// <summary>
        /// True whenever a cooldown was given. While it is false, IsInCooldown resets the remaining
        /// count to 0 and DecreaseCooldown does nothing.
        /// </summary>
        public bool IsCooldownActive { get; set; }

        public WeaponItemType WeaponItemType;
        /// <summary>
        /// Counts pending animations. Subclasses call SetInitial and Started, and the finish hooks
        /// below mark each one done.
        /// </summary>
        protected AnimationWaitingSystem animationWaitingSystem = new AnimationWaitingSystem();
        /// <summary>
        /// Set by OnAttackRemoved and read by RemoveVisualsIfNeeded once the action has finished.
        /// </summary>
        protected bool MarkedForRemoval;

        public AttackItemAction(int range, int totalAttacks, AnimationUnitSetup animationSetup, IUnit owner,
            bool isTemporarily = false, bool isEquiptable = false, int cooldown = 0,
            WeaponItemType weaponItemType = WeaponItemType.None)
        {
            _owner = owner;
            this.range = range;
            TotalAttacks = totalAttacks;
            IsTemporarily = isTemporarily;
            this.animationSetup = animationSetup;
            IsEquiptable = isEquiptable;
            Cooldown = cooldown;
            // No remaining cooldown at creation, so a new item can be used at once.
            RemaingingCooldown = 0;
            IsCooldownActive = cooldown > 0;
            WeaponItemType = weaponItemType;
            MarkedForRemoval = false;
        }

        public virtual bool ClearOnSelectionChange() => false;

        public virtual void ExecuteAction(IUnit owner, Node node, Action onFinish)
        {
            // For a hacked AI unit, the unit in control plays the hack clip first, and its
            // HitTarget event starts the real attack by the hacked owner. The node and callback go
            // into fields because the event handler receives only the event.
            if (owner.IsHacked && owner is AIUnit aiUnit)
            {
                _owner = owner;
                hackerUnit = aiUnit.UnitInControl;
                nodeToAttack = node;
                doOnFinish = onFinish;
                hackerUnit.GetAnimationController()
                    .OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.LinHack));
                hackerUnit.GetAnimationController().HitActionDefault();
                hackerUnit.GetAnimationEventReceiver().AnimationEvent += HackerAnimEvents;
            }
            else
            {
                ExecuteInternal(owner, node, onFinish);
            }
        }

        /// <summary>
        /// Hold a pending hacked attack between ExecuteAction and HackerAnimEvents.
        /// </summary>
        private Unit hackerUnit;
        private Node nodeToAttack;
        private Action doOnFinish;

        private void HackerAnimEvents(AnimationEvents animEvent)
        {
            if (animEvent == AnimationEvents.HitTarget)
            {
                // Unsubscribes before attacking, so one hack animation starts only one attack.
                // Events other than HitTarget are ignored.
                hackerUnit.GetAnimationEventReceiver().AnimationEvent -= HackerAnimEvents;
                hackerUnit = null;
                ExecuteInternal(_owner, nodeToAttack, doOnFinish);
            }
        }

        private void ExecuteInternal(IUnit owner, Node node, Action onFinish)
        {
            // When something occupies the node, subscribing and turning wait until that object's
            // preparation calls back.
            IActiveObject objectOnNode = node.GetActiveObject();
            if (objectOnNode != null)
            {
                objectOnNode.Attacker = owner;
                objectOnNode.PrepareObjectForExecuteAction(owner, node, () =>
                {
                    // Subscribes before the coroutine so the subclass handler sees events from the
                    // attack animation that StartItemAction starts later.
                    owner.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
                    owner.GetAgent().StartCoroutine(RotateOrAct(owner, node, () =>
                    {
                        // Wraps the caller's callback so visuals marked for removal are destroyed
                        // before the caller continues.
                        RemoveVisualsIfNeeded();
                        onFinish?.Invoke();
                    }));
                });
            }
            else
            {
                owner.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
                owner.GetAgent().StartCoroutine(RotateOrAct(owner, node, () =>
                {
                    RemoveVisualsIfNeeded();
                    onFinish?.Invoke();
                }));
                if (node.GetActiveObject() != null)
                    node.GetActiveObject().Attacker = owner;
            }
        }

        protected abstract void StartItemAction(IUnit owner, Node node);
        public abstract void ApplyEffectsOnHit();
        protected abstract void OnAnimationEventReceived(AnimationEvents animationEvent);

        private IEnumerator RotateToTarget(IUnit owner, Node node, Action onFinish)
        {
            Vector3 enemyPos;
            // Aims at the tile itself for an empty-tile action, otherwise at the occupant. Both
            // use the owner's height so the turn stays horizontal.
            if (CanBeExecutedOnEmptyTile(node) && node.GetActiveObject() == null)
                enemyPos = new Vector3(node.WorldPosition.x, owner.WorldPos().y, node.WorldPosition.z);
            else
                enemyPos = new Vector3(node.GetActiveObject().WorldPos().x, owner.WorldPos().y,
                    node.GetActiveObject().WorldPos().z);

            var ownerTransform = owner.GetAgent().transform;
            Vector3 targetDir = enemyPos - ownerTransform.position;
            targetDir.y = 0f;
            targetDir.Normalize();
            Quaternion goalOrientation = Quaternion.LookRotation(targetDir);
            // Plays the turn clip in the EmptyHandsWalk slot, using the item's own turn clip if
            // the visual has one and the shared Turn clip otherwise.
            if (visualItem != null && visualItem.GetTurnAnimationClip() != null)
                owner.GetAnimationController().OverrideAnimation(visualItem.GetTurnAnimationClip(),
                    AnimationIndex.EmptyHandsWalk);
            else
                owner.GetAnimationController().OverrideAnimation(
                    ItemAnimatorController.Instance.GetAnimation(AnimationClipType.Turn).overrideClip,
                    AnimationIndex.EmptyHandsWalk);
            // Repeats until the yaw is within 1 degree. Each pass first ramps WalkSpeed up to 1 at
            // 5 per second (about 0.2 s from 0), then rotates by TURN_SPEED times the frame time.
            while (Mathf.Abs(ownerTransform.eulerAngles.y - goalOrientation.eulerAngles.y) > 1)
            {
                while (owner.GetAnimationController().WalkSpeed < 1)
                {
                    owner.GetAnimationController().WalkSpeed += 5 * Time.deltaTime;
                    yield return _WAIT_FOR_UPDATE;
                }

                yield return _WAIT_FOR_UPDATE;
                ownerTransform.rotation =
                    Quaternion.RotateTowards(ownerTransform.rotation, goalOrientation, TURN_SPEED * Time.deltaTime);
            }

            // Ramps the turn animation back down before the attack starts.
            while (owner.GetAnimationController().WalkSpeed > 0)
            {
                owner.GetAnimationController().WalkSpeed -= 5 * Time.deltaTime;
                yield return _WAIT_FOR_UPDATE;
            }

            // The last decrement can go below zero, so the value is clamped to exactly 0.
            owner.GetAnimationController().WalkSpeed = 0;
            StartAction(owner, node, onFinish);
        }

        private IEnumerator RotateOrAct(IUnit owner, Node node, Action onFinish)
        {
            // When the owner targets itself there is nothing to turn toward, so a half-second
            // pause replaces the rotation.
            if (owner == node.GetActiveObject())
            {
                yield return new WaitForSeconds(0.5f);
                StartAction(owner, node, onFinish);
            }
            else
                yield return RotateToTarget(owner, node, onFinish);
        }


        private void StartAction(IUnit owner, Node node, Action onFinish)
        {
            SetActionParameters(owner, node, onFinish);
            // The extra 1 means a Cooldown of 2 stores 3, and IsInCooldown stays true until
            // DecreaseCooldown has run three times.
            if (Cooldown > 0) RemaingingCooldown = Cooldown + 1;
            StartItemAction(owner, node);
        }


        /// <summary>
        /// Stores the state that subclasses read (target, _owner) and that CheckFinish invokes.
        /// </summary>
        protected void SetActionParameters(IUnit owner, Node node, Action onFinish)
        {
            _owner = owner;
            target = node;
            onActionFinished = onFinish;
        }

        protected virtual void ApplyEffect(IUnit owner, Node node, ActionEffect effect)
        {
            // An effect marked to perform on apply runs through the owner as INSTANT and also
            // attaches to the target if it has a duration. Any other effect goes straight to the
            // target. With a null owner, only the duration part is applied.
            if (effect.ShouldPreformOnApply())
            {
                owner?.TryToExecuteEffect(effect, ActionEffectExecutionTime.INSTANT, owner, node);
                if (effect.IsInstantWithDuration())
                    effect.ApplyToTarget(owner, node);
                return;
            }

            effect.ApplyToTarget(owner, node);
        }

        public virtual int GetRange() => range;

        public void DecreaseAttackTotal()
        {
            TotalAttacks--;
        }

        protected void RemoveWeaponItemIfNeeded()
        {
            // Only hides the weapon. Destroying it happens in RemoveVisualsIfNeeded.
            if (TotalAttacks <= 0 && visualItem != null)
                visualItem.gameObject.SetActive(false);
        }

        public virtual void SetSelected(Unit owner, bool isSelected)
        {
            // Moves the weapon to the right hand at local zero and shows it only while selected.
            // Idle and walk use the weapon's clips when selected and available, and the basic
            // clips otherwise.
            if (visualItem != null && owner != null)
            {
                visualItem.gameObject.SetActive(isSelected);
                visualItem.transform.SetParent(owner.GetUnitEquipPositions()
                    .GetEquipPosition(UnitEquipPositions.EquipPosition.RightHand), false);
                visualItem.transform.localPosition = Vector3.zero;
                VisuaItemObject visual = visualItem.GetComponent<VisuaItemObject>();

                AnimatorOverrideParameters idleAnimation = visual.GetAnimation(AnimationIndex.EmptyHandsIdle);
                if (idleAnimation == null || !isSelected)
                {
                    owner.UnitAnimatorBaseController.SetBasicIdle();
                }
                else
                {
                    owner.GetAnimationController().OverrideAnimation(idleAnimation);
                }

                AnimatorOverrideParameters walkAnimation = visual.GetAnimation(AnimationIndex.EmptyHandsWalk);
                if (walkAnimation == null || !isSelected)
                {
                    owner.UnitAnimatorBaseController.SetBasicWalk();
                }
                else
                {
                    owner.GetAnimationController().OverrideAnimation(walkAnimation);
                }
            }
            else
            {
                // With no weapon, both animations reset to basic. With a null owner, nothing
                // happens.
                owner?.UnitAnimatorBaseController.SetBasicIdle();
                owner?.UnitAnimatorBaseController.SetBasicWalk();
            }
        }

        public void DisableVisualWeapon()
        {
            if (visualItem != null)
                visualItem.gameObject.SetActive(false);
        }

        public void ShowEffect(int id, Transform parent, Transform origin = null)
        {
            VisuaItemObject visual = visualItem?.GetComponent<VisuaItemObject>();
            if (visual != null)
            {
                // Treats AI units flagged as robots, or driven by the robot decision tree, as
                // robots so the weapon can pick a robot variant of the effect.
                bool isUnitRobot = target != null && target.GetActiveObject() is AIUnit aiUnit &&
                                   (aiUnit.IsRobot || aiUnit.IsSpecificType(DecisionTreeType.RobotAI));
                visual.EnableEffect(true, isUnitRobot, id, parent, origin);
            }
            else
                ShowParticlesWithoutVisualObject(id, parent, origin);
        }

        /// <summary>
        /// The default ignores positions and the estimate flag and returns Damage, trait bonus
        /// included.
        /// </summary>
        public virtual int GetCalculatedDamage(Node originNode, IUnit attacker, IAttackable target, bool isEstimate)
        {
            return Damage;
        }

        public virtual List<BuffID> GetAttackBuffs(IUnit targetUnit)
        {
            return new List<BuffID>();
        }

        protected int GetCalculatedHalfCoveredDamage(Node currentNode, Node targetNode,
            bool shouldDestroyHalfCover = true)
        {
            // A half cover on the path lowers damage, except for the listed range attacks and for
            // CanRangeItemAction when the owner is not an AI. The result never drops below 1:
            // damage 3 against DamageReduce 5 gives 1. Pass false to keep destroyable cover
            // intact, for example when estimating.
            var totalDamage = Damage;
            Node halfCoverNode = GridSearches.GetHalfCoverNodeOnPath(currentNode, targetNode, null);
            if (halfCoverNode != null && !(this is FlamingBarrelRangeAttack or ProjectileRangeAttack or VendingMachineRangeAttack
                                           || this is CanRangeItemAction && _owner is not AIUnit))
            {
                HalfCover halfCover = halfCoverNode.GetActiveObject() as HalfCover;
                totalDamage -= halfCover.DamageReduce;
                if (shouldDestroyHalfCover && halfCover.IsDestroyable)
                {
                    halfCover.DestroyHalfCover();
                }

                if (totalDamage < 1)
                {
                    totalDamage = 1;
                }
            }

            return totalDamage;
        }

        public IUnit Owner => _owner;

        public virtual void OnAttackRemoved()
        {
            MarkedForRemoval = true;
        }

        public virtual void OnAttackCleared()
        {
        }

        public bool IsInCooldown()
        {
            if (IsCooldownActive)
                return RemaingingCooldown > 0;
            // An inactive cooldown never blocks and clears any leftover count.
            RemaingingCooldown = 0;
            return false;
        }

        public void DecreaseCooldown()
        {
            if (!IsCooldownActive)
                return;
            RemaingingCooldown--;
            // Floors at 0, so extra calls after the cooldown ends have no effect.
            if (RemaingingCooldown < 0)
                RemaingingCooldown = 0;
        }

        public virtual bool CanBeExecutedOnEmptyTile(Node node)
        {
            return false;
        }

        public virtual List<DamageInfo> GetAffectedNodes(Node originNode, Node targetNode, IGrid grid)
        {
            return new List<DamageInfo>();
        }

        public virtual void MarkMoveNode(Node originNode, Node targetNode)
        {
        }

        public virtual void PutDownProp(Action onFinish)
        {
        }

        public virtual bool IsPropAction() => false;

        /// <summary>
        /// By default the item is removed after use and its ammo is used up at once.
        /// </summary>
        public virtual bool ShouldRemoveAfterUse() => true;
        public virtual bool IsInstantAmmoUse() => true;

        protected int GetFallDamage(Node initialNode, Node targetNode)
        {
            // Costs 4 per tile level of difference, or 0 when landing in a flooded, passable
            // sunken tile. Two levels onto dry ground give 8. A unit on the target node returns
            // just that. A blocking prop adds 1 and stuns the unit on the starting node for one
            // turn.
            bool isFlooded = targetNode.tileLevel == TileLevel.Sunken && targetNode.TileCharacteristics.flooded &&
                             targetNode.TileCharacteristics.passable;
            int fallDamage = Math.Abs((int)initialNode.tileLevel - (int)targetNode.tileLevel) * (isFlooded ? 0 : 4);
            if (targetNode.GetActiveObject() as Unit != null)
                return fallDamage;
            IActivate activePropObject = targetNode.ActivePropObject;
            if (activePropObject == null || activePropObject.CanShareSpace)
                return fallDamage;
            fallDamage += 1;
            ApplyEffect(initialNode.GetActiveObject() as IUnit, initialNode, new ActionEffectStun(1));
            return fallDamage;
        }

        protected void FallOnProp(Node initialNode, Node targetNode, IActivate activate, Action onFinish = null)
        {
            // Only a Prop reacts. If it can move, it is activated toward the landing, and a shelf
            // moves both parts to their neighbours at GetFallRequiredNode's index. If it cannot
            // move, it is destroyed (a shelf together with its connected part) and onFinish runs
            // at once.
            if (activate is Prop prop)
            {
                int nodeRequired = GetFallRequiredNode(initialNode, targetNode);
                if (activate.IsPossibleToMove(initialNode))
                {
                    if (prop is ShelfProp shelfProp)
                        shelfProp.ActivateInstantly(shelfProp.currentNode.Neighbours[nodeRequired],
                            shelfProp.GetConenction().currentNode.Neighbours[nodeRequired], onFinish);
                    else
                        prop.ActivateInstantly(initialNode, null, onFinish);
                }
                else
                {
                    if (prop is ShelfProp shelfProp)
                        UnityEngine.Object.Destroy(shelfProp.GetConenction().gameObject);
                    UnityEngine.Object.Destroy(prop.gameObject);
                    onFinish?.Invoke();
                }
            }
        }

        /// <summary>
        /// Index into Neighbours for moving a shelf. The default 0 suits subclasses without a
        /// direction.
        /// </summary>
        protected virtual int GetFallRequiredNode(Node initialNode, Node targetNode) => 0;

        protected void TakeDamageByFall(Unit moveUnit, Node node, int damage)
        {
            moveUnit.TakeDamage(damage);
            ActivatePropOnFall(moveUnit, node);
        }

        protected void ActivatePropOnFall(Unit moveUnit, Node node)
        {
            IActivate activePropObject = node.ActivePropObject;
            if (activePropObject == null || activePropObject.CanShareSpace)
                return;
            // The Strong trait lasts only while the prop is handled. The callback removes it and
            // then places the unit on the node.
            Strong strongTrait = new Strong();
            moveUnit.AddTemporaryTrait(strongTrait);
            FallOnProp(moveUnit.currentNode, node, activePropObject, () =>
            {
                moveUnit.RemoveTemporaryTrait(strongTrait);
                ((IMoveable)moveUnit).SetOnNode(node);
            });
        }

        public virtual bool CanBeUsedInWater() => false;

        protected virtual void CheckFinish()
        {
            // Calls the stored callback only after every animation registered with the waiting
            // system has finished.
            if (animationWaitingSystem.IsFinished)
                onActionFinished?.Invoke();
        }

        protected void OnReactionFinished()
        {
            animationWaitingSystem.Finished();
            CheckFinish();
        }

        /// <summary>
        /// Requires the owner to be a Unit, because the cast result is used directly.
        /// </summary>
        protected void SetupOnHitAnimationFinished(int animationHash, float delayOnEnd = 0f)
        {
            (_owner as Unit).CheckIsAnimationFinished(animationHash, OnHitAnimationFinished, delayOnEnd);
        }

        protected virtual void OnHitAnimationFinished()
        {
            animationWaitingSystem.Finished();
            CheckFinish();
        }

        protected virtual void ShowParticlesWithoutVisualObject(int id, Transform parent, Transform origin)
        {
        }

        /// <summary>
        /// One shared end-of-frame wait is reused by all rotation coroutines.
        /// </summary>
        private static readonly WaitForEndOfFrame _WAIT_FOR_UPDATE = new WaitForEndOfFrame();

        protected bool IsFromBehind(Node originNode, IAttackable attackabletarget, Node targetNode)
        {
            // True when the neighbour of originNode in the target's facing direction is
            // targetNode. A negative orientation means no facing, which gives false.
            return attackabletarget != null && attackabletarget.GetCurrentOrientation() >= 0 &&
                   originNode.Neighbours[attackabletarget.GetCurrentOrientation()] == targetNode;
        }

        private void RemoveVisualsIfNeeded()
        {
            // Acts only after OnAttackRemoved and only with a weapon visual. The owner's
            // animations go back to basic before the visual is destroyed.
            if (!MarkedForRemoval)
                return;
            if (!HasVisualItem)
                return;
            Unit owner = _owner as Unit;
            if (owner != null)
            {
                owner.UnitAnimatorBaseController.SetBasicIdle();
                owner.UnitAnimatorBaseController.SetBasicWalk();
            }
            UnityEngine.Object.Destroy(visualItem.gameObject);
        }

        public virtual bool CanBeExecutedOnOwner() => false;

        public static bool CanBleed(IUnit targetUnit)
        {
            // True unless the target has BleedingImmunity or is a robot AI unit. A null target
            // also gives true.
            return targetUnit?.GetTraitByType<BleedingImmunity>() == null &&
                   (!(targetUnit is AIUnit aiUnit) || !aiUnit.IsRobot && !aiUnit.IsSpecificType(DecisionTreeType.RobotAI));
        }


        public bool HasVisualItem => visualItem != null;
        /// <summary>
        /// Counts as one-handed when there is no weapon visual.
        /// </summary>
        public virtual bool IsOneHanded => visualItem == null || visualItem.GetComponent<VisuaItemObject>().IsOneHanded;
        public AnimationUnitSetup AnimationSetup => animationSetup;
    }
}
