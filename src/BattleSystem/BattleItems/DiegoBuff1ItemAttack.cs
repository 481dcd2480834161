/*
 * A self-buff the owner uses on its own tile. StartItemAction plays the configured override
 * animation. The HitTarget animation event unsubscribes and runs ApplyEffectsOnHit. That method
 * heals up to 2 missing health points, grants one new trait, and then waits for the hit animation
 * to finish. The preview adds a zero-damage entry for the origin unit carrying the DiegoBuff1
 * buff.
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
    public class DiegoBuff1ItemAttack : AttackItemAction
    {
        private string name;

        public override string Name => name;

        public DiegoBuff1ItemAttack(int range,int cooldown, string name, int totalAtacks, ItemAnimator.AnimationUnitSetup animationSetup,WeaponItemType weaponItemType , IUnit owner) : base(range, totalAtacks, animationSetup, owner,false,false, cooldown, weaponItemType)
        {
            // An empty name falls back to "DiegoBuff1".
            this.name = name.Length > 0 ? name : "DiegoBuff1";
            WithoutTarget = true;
        }

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            var unit = node.GetActiveObject() as IUnit;
            // Only the tile holding the owner itself qualifies; empty tiles and other units are
            // rejected.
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
            // Missing health is capped at 2. Example: initial 10 and current 7 gives 3, capped to
            // 2. At full health the result is 0 and no heal is applied.
            int healthToGrant = target.GetInitialHealthPoints() - target.GetHealthPoints(); ;
            if (healthToGrant>0)
            {
                if (healthToGrant > 2)
                    healthToGrant = 2;
                ApplyEffect(target, null,  new ActionEffectHealth(healthToGrant));
            }
            
            ActionEffect actionEffect = null;

            // Each use grants at most one trait: Lucky first, then Bloodlust on a later use, and
            // nothing once the unit has both.
            if (target.GetTraitByType<Lucky>()==null)
            {
                actionEffect = new ActionEffectLuckyToSelf(1);
            }
            else if (target.GetTraitByType<Bloodlust>() == null)
            {
                actionEffect = new ActionEffectBloodlustToSelf(1);
            }

            if (actionEffect!=null)
            {
                ApplyEffect(target, null, actionEffect);
            }


            // The completion wait is set up only after the effects, so the action ends when the
            // default hit animation state finishes.
            SetupOnHitAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT);
        }


        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent!= AnimationEvents.HitTarget)
            {
                return;
            }

            // Unsubscribing on the first HitTarget makes the effects apply once. Other events are
            // ignored and keep the handler attached.
            owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
            ApplyEffectsOnHit();
        }

        public override List<DamageInfo> GetAffectedNodes(Node originNode, Node targetNode, IGrid grid)
        {
            // The base preview is kept, and an origin entry with zero damage is added so the
            // self-buff shows on the user's tile.
            var result =   base.GetAffectedNodes(originNode, targetNode, grid);
            var unit = originNode.GetActiveObject() as IUnit;
            if (unit != null)
            {
                result.Add(new DamageInfo(unit,originNode,0,GetAttackBuffs(unit)));
            }
            return result;
        }
        
        /// <summary>
        /// Appends DiegoBuff1 to whatever buffs the base action reports for the unit.
        /// </summary>
        public override List<BuffID> GetAttackBuffs(IUnit targetUnit)
        {
            var result = base.GetAttackBuffs(targetUnit);
            result.Add(BuffID.DiegoBuff1);
            return result;
        }
    }
}
