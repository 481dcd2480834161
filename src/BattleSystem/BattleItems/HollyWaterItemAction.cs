/*
 * Support item used on the owner or on any non-enemy unit. The owner's attack animation starts a
 * wait, and on its hit event the holy-water effect is applied at once to the target, a particle is
 * spawned on the target and the end of the hit animation is awaited. GetAttackBuffs also reports
 * the HolyWater buff for the target.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class HollyWaterItemAction : AttackItemAction
    {
        private string alias;
        private const int TURN_COUNT = 1;

        public HollyWaterItemAction(int range, int effectCooldown, string alias, int totalAtacks, ItemAnimator.AnimationUnitSetup animationSetup,
            WeaponItemType weaponItemType, IUnit owner) : base(range, totalAtacks, animationSetup, owner, false, false, effectCooldown, weaponItemType)
        {
            searchType = GridSearchType.SightReachable;

            this.alias = alias.Length > 0 ? alias : "HollyWater";
        }

        public override string Name => alias;

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            var activeObject = node.GetActiveObject();
            // Allies, neutrals and the owner qualify.
            bool canExecute = activeObject != null && !activeObject.IsEnemyTo(owner);

            return canExecute;
        }

        public override void ApplyEffectsOnHit()
        {
            var targetUnit = target.GetActiveObject() as IUnit;
            // The effect is executed instantly on the target unit itself.
            targetUnit.TryToExecuteEffect(new ActionEffectHollyWater(targetUnit), ActionEffectExecutionTime.INSTANT, targetUnit, null);
            // Id 2 is the only one ShowParticlesWithoutVisualObject responds to.
            ShowEffect(2, (targetUnit as Unit).transform);
            SetupOnHitAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT);
        }

        protected override void StartItemAction(IUnit owner, Node node)
        {
            var ownerUnit = (Unit)owner;
            ownerUnit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationSetup.animationClipType));
            ownerUnit.GetAnimationController().HitActionDefault();
            animationWaitingSystem.Started();
        }

        public override List<BuffID> GetAttackBuffs(IUnit targetUnit)
        {
            var buffs = base.GetAttackBuffs(targetUnit);
            // Adds HolyWater on top of the base buffs.
            buffs.Add(BuffID.HolyWater);
            return buffs;
        }

        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent == AnimationEvents.HitTarget)
            {
                // Unsubscribing first keeps a repeated hit event from applying the effect twice.
                owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                ApplyEffectsOnHit();
            }
        }
        protected override void ShowParticlesWithoutVisualObject(int id, Transform parent, Transform origin)
        {
            if (id == 2)
            {
                // The particle is looked up by Name, so a custom alias needs its own particle
                // entry.
                var particle = GameObject.Instantiate(VisualItemGenerator.Instance.GetParticle(Name), parent);
                particle.transform.localPosition = Vector3.zero;
                particle.transform.localEulerAngles = Vector3.zero;
            }
        }

        public override bool CanBeExecutedOnOwner()
        {
            return true;
        }
    }
}
