/*
 * Resolves a ranged attack from a unit against a target node. A hit animation event triggers
 * ApplyEffectsOnHit, which either flies the visual item's bullet to the target or resolves the hit
 * at once. OnBulletReachedPos then picks an outcome by the kind of object on the node: tesla coil,
 * gate, multi-tile prop or attackable. The shared damage path applies cover, Lucky and
 * DamageAnatheme reductions in that order. OnAttackCleared afterwards puts any carried prop back
 * on the grid.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class RangeItemAction : AttackItemAction
    {
        /// <summary>
        /// Display name, set once in the constructor; an empty alias falls back to "Range".
        /// </summary>
        protected string alias;
        /// <summary>
        /// Prop carried with the weapon, which OnAttackCleared puts back on the board or hides.
        /// </summary>
        protected GameObject propObj;
        private readonly bool shouldClear;

        public override string Name { get { return alias; } }

        /// <summary>
        /// A hacked AIUnit that is in the air searches with SightReachableElevated; every other
        /// case uses the type fixed in the constructor.
        /// </summary>
        public override GridSearchType searchType => (owner as AIUnit)?.InAir == true && (owner as AIUnit)?.IsHacked == true ? GridSearchType.SightReachableElevated : mySearchType;

        /// <summary>
        /// Chosen once at construction from whether the owner was an airborne AIUnit then, so later
        /// changes to InAir do not affect it.
        /// </summary>
        private readonly GridSearchType mySearchType;

        public RangeItemAction(int range, string alias, int damage, IUnit owner, int totalAttacks, ItemAnimator.AnimationUnitSetup animationUnitSetup, WeaponItemType weaponItemType, bool isTemporarily = false, GameObject prop = null, int cooldown = 0, bool shouldClear = false) : base(range, totalAttacks, animationUnitSetup, owner, isTemporarily, false, cooldown, weaponItemType)
        {
            mySearchType = (owner as AIUnit)?.InAir == true ? GridSearchType.Elevated : GridSearchType.SightReachable;
            this.alias = alias.Length > 0 ? alias : "Range";
            Damage = damage;
            propObj = prop;
            this.shouldClear = shouldClear;
            visualItem = VisualItemGenerator.Instance.Get(animationUnitSetup.visualItemType);
        }

        public override bool ClearOnSelectionChange()
        {
            return shouldClear;
        }

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            // An unactivated locked tesla coil can be targeted whatever its team, and an activated
            // one cannot; other targets must be hostile attackables.
            if (node.GetActiveObject() is LockedTeslaCoil)
                return !(node.GetActiveObject() as LockedTeslaCoil).IsActivated;
            return (node.GetActiveObject() != null && node.GetActiveObject().IsEnemyTo(owner) && node.GetActiveObject() is IAttackable);
        }

        protected override void StartItemAction(IUnit owner, Node nodeTarget)
        {
            Unit ownerUnit = (Unit)owner;
            ownerUnit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationSetup.animationClipType));
            ownerUnit.GetAnimationController().HitActionDefault();
            // Primes the waiting system with a count of 2 before the hit animation starts;
            // CheckFinish only ends the attack once the system reports it is finished.
            animationWaitingSystem.SetInitial(2);
            SetupOnHitAnimationFinished(Character.AnimatorParameters.States.IN_DEFAULT_HIT);
        }

        public override void ApplyEffectsOnHit()
        {
            // With a bullet, resolution waits for the flight coroutine; without a visual item or
            // bullet, the hit is resolved in the same call.
            if (visualItem != null && visualItem.GetBullet() != null)
            {
                bullet = visualItem.GetBullet();
                (owner as Unit).StartCoroutine(MoveBullet(OnBulletReachedPos));
            }
            else
            {
                OnBulletReachedPos();
            }
        }

        protected virtual void OnBulletReachedPos()
        {
            // The tesla coil and gate branches finish the action themselves after a one-second
            // delay, because no damage reaction is waited on.
            if (target?.GetActiveObject() is LockedTeslaCoil tCoil)
            {
                tCoil.Activate();
                (owner as Unit).StartCoroutine(FinishAttack());
            }
            else if (target?.GetActiveObject() is GateProp or GatePropElement)
            {
                (target.GetActiveObject() as IAttackable).TakeDamage(Damage);
                (owner as Unit).StartCoroutine(FinishAttack());
            }
            else if (target.GetActiveObject() is MultipleTileProp multipleTilesProp)
            {
                // Control passes to the prop, which gets onActionFinished as its completion
                // callback.
                ActionOnMultipleTileProp(multipleTilesProp);
            }
            else
            {
                // Only the general branch applies cover, Lucky and DamageAnatheme; gates take the
                // raw Damage. Example: cover gives 4, Lucky on a non-adjacent target drops it to
                // 3, and one DamageAnatheme of value 1 leaves 2.
                int calculatedDamage = GetCalculatedHalfCoveredDamage(owner.currentNode, target, true);
                // isEstimate is false here, so a real hit spends one of the Lucky trait's turns.
                SetLucky(ref calculatedDamage, target, false);
                List<ITrait> damageAnathemeTraits = owner.GetAllTraitsByType<DamageAnatheme>();
                damageAnathemeTraits?.ForEach(t => calculatedDamage -= t.Value);
                if (target.GetActiveObject() != null)
                {
                    (target.GetActiveObject() as IAttackable).TakeDamage(calculatedDamage, OnReactionFinished);
                    // Id 2 is the id ShowParticlesWithoutVisualObject uses for the hit particle,
                    // which is parented to the target and faces the attacker.
                    if (target.GetActiveObject() is Unit unitTarget) ShowEffect(2, unitTarget.transform, (owner as Unit).transform);
                }
            }
        }

        protected override void CheckFinish()
        {
            if (animationWaitingSystem.IsFinished)
            {
                (owner as Unit).StartCoroutine(FinishAttack());
            }
        }

        protected void ActionOnMultipleTileProp(MultipleTileProp multipleTilesProp)
        {
            // When the prop cannot move from the owner's node, nothing is activated.
            if (multipleTilesProp.IsPossibleToMove(owner.currentNode))
            {
                visualItem?.GetComponent<VisuaItemObject>().Reset();
                multipleTilesProp.Activate(null, null, onActionFinished);
            }
        }

        /// <summary>
        /// Lowers damage by 1 against a target unit holding Lucky, with a floor of 1, so 1 stays 1
        /// and 5 becomes 4. No reduction applies when the attacker is on a neighbouring node. A
        /// TurnCount of -1 means unlimited: it passes both checks and is never decremented. A
        /// positive count drops by one per real hit, and the trait is removed when it reaches 0;
        /// estimates never spend a turn.
        /// </summary>
        protected void SetLucky(ref int calculatedDamage, Node target, bool isEstimate = false)
        {
            var unit = target?.GetActiveObject() as IUnit;
            if (unit is null) return;
            var trait = unit.GetTraitByType<Lucky>() as Lucky;
            if (trait is null) return;
            if (owner.currentNode.Neighbours.OfType<Node>().Any(N => N == target)) return;
            if (trait.TurnCount != -1 && trait.TurnCount <= 0) return;
            calculatedDamage = Math.Max(1, calculatedDamage - 1);
            if (isEstimate) return;
            if (trait.TurnCount <= 0) return;
            trait.TurnCount--;
            if (trait.TurnCount == 0)
                unit.RemoveTemporaryTrait(trait);
        }

        protected IEnumerator FinishAttack()
        {
            // Waits one second before reporting completion.
            yield return new WaitForSeconds(1);
            onActionFinished?.Invoke();
        }

        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent == AnimationEvents.HitTarget)
            {
                // Unsubscribes before applying effects, so one subscription yields exactly one
                // hit.
                owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                ApplyEffectsOnHit();
            }
        }

        /// <summary>
        /// Eyesight traits shift the base range by one each; with both traits a range of 5 stays 5.
        /// </summary>
        public override int GetRange()
        {
            var range = this.range;
            if (owner.GetTraitByType<GoodEyesight>() != null) range++;
            if (owner.GetTraitByType<BadEyesight>() != null) range--;
            return range;
        }

        public override int GetCalculatedDamage(Node originNode, IUnit owner, IAttackable attackabletarget, bool isEstimate)
        {
            if (attackabletarget is null) return 0;
            // The owner's live node is preferred, and originNode is used only when no owner is
            // given.
            var ownerNode = owner?.currentNode ?? originNode;
            // A target that is not an IUnit yields a null node for the cover calculation and is
            // skipped by SetLucky.
            int calculatedDamage = GetCalculatedHalfCoveredDamage(ownerNode, (attackabletarget as IUnit)?.currentNode, false);
            SetLucky(ref calculatedDamage, (attackabletarget as IUnit)?.currentNode, isEstimate);
            return calculatedDamage;
        }

        public override void OnAttackCleared()
        {
            if (propObj != null)
            {
                Prop prop = propObj.GetComponent<Prop>();
                if (prop is not null)
                {
                    Node nodeToSet = null;
                    // A non-Unit owner leaves nodeToSet null, so the prop is hidden.
                    if (owner is Unit)
                    {
                        // A shareable prop goes back on the owner's own tile when that tile holds
                        // no prop.
                        if (prop is IActivate shareable && shareable.CanShareSpace && owner.currentNode.ActivePropObject == null)
                        {
                            nodeToSet = owner.currentNode;
                        }
                        else
                        {
                            // Scanning starts at the neighbour index equal to the owner's
                            // orientation and wraps around, so every neighbour is tried.
                            for (int k = 0; nodeToSet == null && k < owner.currentNode.Neighbours.ToList().Count; k++)
                            {
                                // Example: with 4 neighbours and orientation 3, the indices tried
                                // are 3, 0, 1, 2. A neighbour is taken only if it holds neither an
                                // active object nor a prop.
                                Node node = owner.currentNode.Neighbours.ToList()[(owner.GetCurrentOrientation() + k) % owner.currentNode.Neighbours.ToList().Count];
                                if (node != null && node.GetActiveObject() == null && node.ActivePropObject == null)
                                {
                                    nodeToSet = node;
                                }
                            }
                        }
                    }
                    if (nodeToSet != null)
                        prop.ResetProp(nodeToSet);
                    else
                        prop.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// The bullet is detached so that it flies in world space. Its parent, local position and
        /// local rotation are saved, then restored after the flight, and it is hidden before
        /// onFinish runs.
        /// </summary>
        public virtual IEnumerator MoveBullet(Action onFinish, bool shouldDisableObject = true)
        {
            bullet = visualItem.GetBullet();
            bullet.gameObject.SetActive(true);
            Vector3 localPos = bullet.localPosition;
            Vector3 localEuler = bullet.localEulerAngles;
            Transform parent = bullet.parent;
            float bulletSpeed = visualItem.GetBulletSpeed();
            // Speeds below 0.1 fall back to 6 units per second.
            if (bulletSpeed < 0.1f) bulletSpeed = 6;
            bullet.transform.SetParent(null, true);
            Vector3 endPos;
            // Units are aimed at their hook equip position; other targets are aimed half a unit
            // above the node's world position.
            if (target.GetActiveObject() is Unit targetUnit)
                endPos = targetUnit.GetUnitEquipPositions().GetEquipPosition(UnitEquipPositions.EquipPosition.HookPosition).position;
            else
                endPos = target.WorldPosition + Vector3.up * .5f;
            Vector3 startPos = bullet.transform.position;
            float t = 0;
            // Flight time is distance over speed: 3 units at speed 6 take 0.5 s. Lerp progress is
            // advanced by frame time.
            float animTime = Vector3.Distance(startPos, endPos) / bulletSpeed;
            while (t < animTime)
            {
                bullet.transform.position = Vector3.Lerp(startPos, endPos, t / animTime);
                t += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            // Holds the bullet at the target briefly before returning it.
            yield return new WaitForSeconds(0.1f);
            bullet.transform.SetParent(parent, false);
            bullet.localPosition = localPos;
            bullet.localEulerAngles = localEuler;
            bullet.gameObject.SetActive(false);
            onFinish?.Invoke();
        }

        protected override void ShowParticlesWithoutVisualObject(int id, Transform parent, Transform origin)
        {
            // Id 1 spawns the particle named after the weapon, attached to the owner; id 2 spawns
            // Name + " Hit" under parent, turned toward the owner.
            if (id == 1)
            {
                GameObject particle = VisualItemGenerator.Instance.GetParticle(Name);
                if (particle != null)
                {
                    GameObject newParticle = GameObject.Instantiate(particle);
                    newParticle.transform.SetParent((owner as Unit).transform);
                    newParticle.transform.localPosition = Vector3.zero;
                    newParticle.transform.localEulerAngles = Vector3.zero;
                }
            }
            if (id == 2)
            {
                GameObject particle = VisualItemGenerator.Instance.GetParticle(Name + " Hit");
                if (particle != null)
                {
                    GameObject newParticle = GameObject.Instantiate(particle);
                    newParticle.transform.SetParent(parent.transform);
                    newParticle.transform.localPosition = Vector3.zero;
                    newParticle.transform.localEulerAngles = Vector3.zero;
                    newParticle.transform.LookAt((owner as Unit).transform, Vector3.up);
                }
            }
        }
    }
}
