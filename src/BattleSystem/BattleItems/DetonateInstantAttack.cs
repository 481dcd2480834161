/*
 * A self-detonation in which the owner dies to trigger the blast. StartItemAction subscribes to
 * animation events and plays the owner's death animation. The DeadAttack event applies the
 * detonation to the chosen node. When the DEAD state finishes, a one-second coroutine removes the
 * owning AI unit and then calls CheckFinish. The action accepts any node, including empty tiles
 * and the owner's own tile, and its preview covers the neighbours of the target node.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.Character;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class DetonateInstantAttack : AttackItemAction
    {
        public override string Name => "Detonate";

        public DetonateInstantAttack(int damage, int range,int totalAtacks, AnimationUnitSetup animationSetup, IUnit owner, bool isTemporarily = false,bool isEquiptable = false, int cooldown = 0, WeaponItemType weaponItemType = WeaponItemType.None) : base(range,totalAtacks, animationSetup,owner,isTemporarily,isEquiptable,cooldown, weaponItemType)
        {
            Damage = damage;
            Overtaken = true;
            WithoutTarget = true;
        }

        protected override void StartItemAction(IUnit owner, Node node)
        {
            this.owner = owner;
            // The subscription is made before SetDead so the DeadAttack event raised by the death
            // animation is not missed.
            owner.GetAnimationEventReceiver().AnimationEvent +=  AnimationEventReceived ;
            target = node;
            owner.GetAnimationController().SetDead();
            (owner as Unit)?.CheckIsAnimationFinished(AnimatorParameters.States.DEAD, OnUnitDied, 1f, 0.5f);
                
        }

        private void AnimationEventReceived( AnimationEvents animationEvent)
        {
            if (animationEvent == AnimationEvents.DeadAttack)
            {
                // The handler unsubscribes on the first DeadAttack, so the detonation is applied
                // only once. Other events leave the subscription in place.
                owner.GetAnimationEventReceiver().AnimationEvent -=  AnimationEventReceived;
                ApplyEffectsOnHit();
            }
        }

        public override void ApplyEffectsOnHit()
        {
            ApplyEffect(owner, target, new ActionEffectDetonation(target,Damage));
        }
        
        /// <summary>
        /// The owner is expected to be an AIUnit; the release waits in a coroutine hosted on that
        /// unit.
        /// </summary>
        void OnUnitDied()
        {
            var unit = owner as AIUnit;
            unit.StartCoroutine(DelayRelease(unit));
        }
        
        /// <summary>
        /// After one second the unit is removed at once, and CheckFinish is passed as the callback
        /// so the action completes only after the removal.
        /// </summary>
        IEnumerator DelayRelease(AIUnit unit)
        {
            yield return new WaitForSeconds(1f);
            unit.KillUnitInstantly(null,CheckFinish);
            
        }

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            return true;
        }
        public override bool CanBeExecutedOnEmptyTile(Node node)
        {
            return true;
        }

        /// <summary>
        /// Left empty because this action's events go through AnimationEventReceived, which is
        /// subscribed in StartItemAction.
        /// </summary>
        protected override void OnAnimationEventReceived(AnimationEvents animationEvent) { }
        public override bool CanBeExecutedOnOwner()
        {
            return true;
        }

        /// <summary>
        /// Like the ranged detonation preview, but it casts to IAttackable, so non-unit occupants
        /// also appear as damage targets.
        /// </summary>
        public override List<DamageInfo> GetAffectedNodes(Node originNode, Node targetNode, IGrid grid)
        {
            List<DamageInfo> result = new List<DamageInfo>();
            foreach (Node node in targetNode.Neighbours)
            {
                var unit = node?.GetActiveObject() as IAttackable;
                result.Add(new DamageInfo(unit,node,Damage));
            }

            return result;
        }
    }
}
