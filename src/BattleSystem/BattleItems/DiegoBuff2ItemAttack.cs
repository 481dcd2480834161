/*
 * A self-buff that trades health for damage, usable only on the owner's tile. StartItemAction
 * plays the configured override animation. The HitTarget event then applies the effects once: it
 * takes one health point and raises the unit's bonus damage. Finally it waits for the default hit
 * animation to finish. The preview adds a zero-damage origin entry carrying the DiegoBuff2 buff.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class DiegoBuff2ItemAttack : AttackItemAction
    {
        private string name;
        private int _damageBoost;

        public override string Name => name;

        public DiegoBuff2ItemAttack(int range,int cooldown, string name, int totalAtacks, ItemAnimator.AnimationUnitSetup animationSetup,WeaponItemType weaponItemType, int damage, IUnit owner) : base(range, totalAtacks, animationSetup, owner,false,false, cooldown ,weaponItemType)
        {
            // An empty name falls back to "DiegoBuff2".
            this.name = name.Length > 0 ? name : "DiegoBuff2";
            // The damage argument is kept as a boost to the user's bonus damage, not as damage
            // this action deals.
            _damageBoost = damage;
            WithoutTarget = true;
        }

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            var unit = node.GetActiveObject() as IUnit;
            var result = unit != null && unit == owner;
            return  result;
        }

        protected override void StartItemAction(IUnit owner, Node node)
        {
            var unit = owner as Unit;
            unit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationSetup.animationClipType));
            unit.GetAnimationController().HitActionDefault();
            animationWaitingSystem.Started();
        }

        public override void ApplyEffectsOnHit()
        {
            var target = (this.target.GetActiveObject() as IUnit);
            if (target == null)
                return;
            // One health point is taken on every use, whatever the unit's current health.
            ApplyEffect(target, null, new ActionEffectHealth(-1));
            // If the trait already exists, the boost is added to it in place, so uses stack.
            // Example: with a boost of 2, a bonus of 3 becomes 5. Otherwise a new all-damage
            // increase effect is applied.
            if (target.GetTraitByType<DamageBonusTrait>() is DamageBonusTrait damageBonusTrait)
            {
                damageBonusTrait.bonusDamage += _damageBoost;
            }
            else
                ApplyEffect(target, null, new ActionEffectAllDamageIncrease(_damageBoost));
            // Completion waits for the default hit animation state to finish after the effects are
            // applied.
            SetupOnHitAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT);
        }


        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent!= AnimationEvents.HitTarget)
            {
                return;
            }

            // Unsubscribing on the first HitTarget means the health cost and boost are applied
            // only once per use.
            owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
            ApplyEffectsOnHit();
        }

        public override List<DamageInfo> GetAffectedNodes(Node originNode, Node targetNode, IGrid grid)
        {
            // The base preview is kept, and an origin entry with zero damage and the buff list
            // marks the user's tile.
            var result =  base.GetAffectedNodes(originNode, targetNode, grid);
            var unit = originNode.GetActiveObject() as IUnit;
            if (unit != null)
            {
                result.Add(new DamageInfo(unit,originNode,0,GetAttackBuffs(unit)));
            }
            return result;
        }
        
        /// <summary>
        /// Appends DiegoBuff2 to the base action's buff list for the unit.
        /// </summary>
        public override List<BuffID> GetAttackBuffs(IUnit targetUnit)
        {
            var result = base.GetAttackBuffs(targetUnit);
            result.Add(BuffID.DiegoBuff2);
            return result;
        }
    }
}
