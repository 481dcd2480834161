/*
 * Thrown-can attack whose behaviour is switched by isFlamable. StartItemAction plays the hit
 * animation. The HitTarget event starts MoveProjectile, which flies the can in an arc to the
 * target and then calls ApplyEffectsOnHit. On a flammable throw, multi-tile props and flammable
 * piles get their own handlers and a stink cloud explodes. Any attackable occupant then takes
 * cover-adjusted, Lucky-reduced damage, and the target is set on fire from the fire-can prop's
 * template. The action ends one second later through FinishAttack. SetCanInHand and
 * OnAttackCleared show and hide the can held in the right hand.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;
using VeldeFen.Library.Utils;

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class CanRangeItemAction : AttackItemAction
    {
        /// <summary>
        /// Prefab expected to carry a FireCanPileProp; its fire template is used when a flammable
        /// can hits.
        /// </summary>
        private readonly GameObject _firecanProp;
        /// <summary>
        /// Duration passed to the fire effect from a direct flammable hit.
        /// </summary>
        private readonly int _turns;
        private bool isFlamable;

        protected string alias;
        public override string Name => alias;

        public override bool ClearOnSelectionChange()
        {
            return true;
        }

        public CanRangeItemAction(bool isFlamable, GameObject firecanProp, int turns, int range, string alias, int damage,
            IUnit owner, int totalAttacks, AnimationUnitSetup animationUnitSetup, bool isTemporarily=false)
            : base(range, totalAttacks, animationUnitSetup, owner, isTemporarily, false)
        {
            this.isFlamable = isFlamable;
            this._firecanProp = firecanProp;
            this._turns = turns;
            // Targets are searched by line of sight, including elevated tiles.
            searchType = GridSearchType.SightReachableElevated;
            this.alias = alias.Length > 0 ? alias : "Range";
            Damage = damage;
            // The projectile object comes from the visual item type in the animation setup;
            // MoveProjectile later moves it and hides it on impact.
            visualItem = VisualItemGenerator.Instance.Get(animationUnitSetup.visualItemType);
        }

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            // Since && binds tighter than ||, a flammable can accepts (enemy and IAttackable) or
            // (multi-tile prop or flammable pile, for non-AI owners only). A plain can accepts
            // only enemy Units.
            return isFlamable
                ? node.GetActiveObject() is { } ao && (ao.IsEnemyTo(owner) && ao is IAttackable || (ao is MultipleTileProp || ao is FlammablePileProp) && owner is not AIUnit)
                : node.GetActiveObject() is { } activeObject && activeObject.IsEnemyTo(owner) && activeObject is Unit;
        }

        public override List<BuffID> GetAttackBuffs(IUnit targetUnit)
        {
            List<BuffID> res = base.GetAttackBuffs(targetUnit);

            // Fire appears in the preview for any flammable throw, whatever the target.
            if (isFlamable) {
                res.Add(BuffID.Fire);
            }

            return res;
        }

        protected override void StartItemAction(IUnit owner, Node nodeTarget)
        {
            Unit unit = (Unit)owner;
            unit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationSetup.animationClipType));
            unit.GetAnimationController().HitActionDefault();
        }

        public override void ApplyEffectsOnHit()
        {
            // The flying can is hidden on impact; the burning reel uses its own sound and every
            // other item the bottle-break sound.
            visualItem.gameObject.SetActive(false);
            if (AnimationSetup.visualItemType == WeaponItemType.BurningReel) {
                ItemSoundPool.PlaySound("BurningReel", visualItem.transform);
            } else {
                ItemSoundPool.PlaySound("BottleBreak", visualItem.transform);
            }

            if (isFlamable) {
                // Multi-tile props and flammable piles return early, so they skip direct damage,
                // SetHitByFireCan and FinishAttack here.
                MultipleTileProp multipleTilesProp = target.GetActiveObject() as MultipleTileProp;
                if (multipleTilesProp != null)
                {
                    ActionOnMultipleTileProp(multipleTilesProp);
                    return;
                }
                FlammablePileProp flammablePileProp = target.GetActiveObject() as FlammablePileProp;
                if (flammablePileProp != null)
                {
                    ActionOnFlammablePileProp(flammablePileProp);
                    return;
                }

                // The stink cloud is read from ActivePropObject rather than the active object.
                // After it explodes, the normal damage path still runs.
                StinkCloud stinkCloud = target.ActivePropObject as StinkCloud;
                if (stinkCloud != null) {
                    stinkCloud.Explode();
                }
            }

            // An empty target tile takes no damage but still gets fire and the finish coroutine.
            IAttackable attackable = target.GetActiveObject() as IAttackable;
            if (attackable != null) {
                int calculatedDamage = GetCalculatedHalfCoveredDamage(_owner.currentNode, target, true);
                SetLucky(ref calculatedDamage);

                attackable.TakeDamage(calculatedDamage);
            }

            if (isFlamable)
            {
                // Fire is applied after damage, so the damage uses the target's state before it
                // burns.
                SetHitByFireCan();
            }

            (_owner as Unit).StartCoroutine(FinishAttack());

            // The finish coroutine waits one second, so these particles appear before
            // onActionFinished runs.
            ShowEffect(1, target.GridTile.transform, (_owner as Unit).transform);
        }

        private void SetHitByFireCan()
        {
            // If the prop has no FireCanPileProp component, no fire effect is applied and the
            // attack still finishes normally.
            if (_firecanProp.TryGetComponent<FireCanPileProp>(out var fireCanPileProp))
            {
                ApplyEffect(_owner, target, new ActionEffectSetOnFire(               
                    1,
                    fireCanPileProp.fireTemplate,
                    _turns));
            }

        }
        private void ActionOnMultipleTileProp(MultipleTileProp multipleTilesProp)
        {
            // Nothing happens unless the prop reports it can be moved from the owner's node; the
            // action's end is then passed to Activate as its callback.
            if (multipleTilesProp.IsPossibleToMove(_owner.currentNode)) {
                visualItem?.GetComponent<VisuaItemObject>().Reset();
                multipleTilesProp.Activate(null, null, onActionFinished);
            }
        }

        private void ActionOnFlammablePileProp(FlammablePileProp flammablePileProp)
        {
            visualItem?.GetComponent<VisuaItemObject>().Reset();
            if (target.GetActiveObject() != null)
            {
                // The pile's fire spreads to the target and every non-null neighbour, using the
                // pile's own template, turns and damage rather than this action's values.
                List<Node> nodesOnFire = new List<Node>() { target };
                target.Neighbours.Where(n => n != null).ToList().ForEach(n => nodesOnFire.Add(n));

                nodesOnFire.ForEach(n => {
                    ApplyEffect(_owner, n, new ActionEffectSetOnFire(
                        1,
                        flammablePileProp.fireTemplate,
                        flammablePileProp.Turns));
                    if (n.GetActiveObject() is IAttackable att)
                    {
                        // Marks a wait for each damaged occupant; each wait is released through
                        // OnReactionFinished.
                        animationWaitingSystem.Started();
                        att.TakeDamage(flammablePileProp.Damage, OnReactionFinished);
                    }
                });

                flammablePileProp.OnActivatePile();
            }
        }

        /// <summary>
        /// Lucky reduces damage by 1 with a floor of 1, and only when the target is not adjacent to
        /// the owner: 3 becomes 2, and 1 stays 1. A TurnCount of -1 never runs out. A positive
        /// count is spent per reduction, so at 1 it reduces once, drops to 0 and the temporary
        /// trait is removed.
        /// </summary>
        protected void SetLucky(ref int calculatedDamage)
        {
            if (target.GetActiveObject() is IUnit unit)
            {
                if (unit.GetTraitByType<Lucky>() is Lucky lucky)
                {
                    // OfType<Node> skips null neighbour slots before comparing each with the
                    // target.
                    bool theUnitIsNeighbour = _owner.currentNode.Neighbours.OfType<Node>().Any(N => N == target);

                    //Если юнит над тайлом, то не проверяем расстояние
                    if (!theUnitIsNeighbour)
                    {
                        if (lucky.TurnCount == -1 || lucky.TurnCount > 0)
                        {
                            calculatedDamage = Math.Max(1, calculatedDamage - 1);
                            if (lucky.TurnCount > 0)
                            {
                                lucky.TurnCount--;
                                if(lucky.TurnCount == 0) unit.RemoveTemporaryTrait(lucky);
                            }
                        }
                    }
                }
            }
        }

        private IEnumerator FinishAttack()
        {
            // Fixed one-second delay before reporting the action finished.
            yield return new WaitForSeconds(1);
            
            onActionFinished?.Invoke();
        }

        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent == AnimationEvents.HitTarget)
            {
                // Unsubscribing keeps a repeated HitTarget event from launching a second
                // projectile.
                _owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                ((Unit)_owner).StartCoroutine(MoveProjectile());
            }
        }

        private IEnumerator MoveProjectile()
        {
            Vector3 startPos = visualItem.transform.position;
            // The can aims one unit above the target node's world position.
            Vector3 endPos = target.WorldPosition + Vector3.up;
            
            // Detaching from the hand while keeping world position lets the can move freely
            // without jumping.
            visualItem.transform.SetParent(null, true);
            // Flight time is distance divided by 7, so a 14-unit throw takes 2 seconds; t /
            // animTime runs from 0 toward 1 along the parabola.
            float animTime = Vector3.Distance(startPos, endPos) / 7f;
            float t = 0;
            while (t < animTime)
            {
                visualItem.transform.position = GeometryUtils.ParabolaLerp(startPos, endPos, 1.5f, t / animTime);
                t += Time.deltaTime;
                // Each step waits for the end of the frame, so the advance by Time.deltaTime
                // matches real frame time.
                yield return new WaitForEndOfFrame();
            }
            
            ApplyEffectsOnHit();
        }

        /// <summary>
        /// Eyesight traits shift the base range by one each and cancel out when both are present;
        /// for example, range 4 with GoodEyesight gives 5.
        /// </summary>
        public override int GetRange() {
            int res = range;

            if (_owner.GetTraitByType<GoodEyesight>() != null) {
                res += 1;
            }

            if (_owner.GetTraitByType<BadEyesight>() != null) {
                res -= 1;
            }

            return res;
        }

        public override int GetCalculatedDamage(Node originNode, IUnit owner, IAttackable attackabletarget, bool isEstimate) {
            // originNode and isEstimate are ignored; damage is worked out from the owner's and the
            // target unit's current nodes.
            return GetCalculatedHalfCoveredDamage(owner.currentNode, (attackabletarget as IUnit).currentNode);
        }

        public override bool CanBeExecutedOnEmptyTile(Node node) {
            // Only flammable cans can be thrown at a tile that is empty or holds a flammable pile.
            return isFlamable && (node.GetActiveObject() is FlammablePileProp || node.GetActiveObject() == null);
        }

        /// <summary>
        /// Replaces the current visual with a can, shown in the owner's right hand at the equip
        /// point's origin.
        /// </summary>
        public void SetCanInHand() {
            visualItem = VisualItemGenerator.Instance.Get(WeaponItemType.Can);
            visualItem.gameObject.SetActive(true);
            visualItem.transform.SetParent(_owner.GetUnitEquipPositions().GetEquipPosition(UnitEquipPositions.EquipPosition.RightHand), false);
            visualItem.transform.localPosition = Vector3.zero;
        }
        
        public override List<DamageInfo> GetAffectedNodes(Node originNode, Node targetNode, IGrid grid)
        {
            if (!isFlamable) {
                return base.GetAffectedNodes(originNode, targetNode, grid);
            }
            // The flammable preview shows full Damage on the target and Damage - 1 on each
            // neighbour: Damage 3 gives 3 and 2. Neighbour entries reuse the target unit's buff
            // list, and a null neighbour still adds an entry with a null node.
            List<DamageInfo> nodesOnFire = new()
            {
                new(targetNode.GetActiveObject() as IAttackable, targetNode, Damage, GetAttackBuffs(targetNode.GetActiveObject() as Unit))
            };
            targetNode.Neighbours.ToList().ForEach(n => nodesOnFire.Add(new(n?.GetActiveObject() as IAttackable, n, Damage - 1, GetAttackBuffs(targetNode.GetActiveObject() as Unit))));
            return nodesOnFire;
        }

        public override void OnAttackCleared() {
            // Hides the can when the attack is cleared; does nothing if no visual item was ever
            // assigned.
            if (visualItem == null) {
                return;
            }

            visualItem.gameObject.SetActive(false);
        }
    }
}
