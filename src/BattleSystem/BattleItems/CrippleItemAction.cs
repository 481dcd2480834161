/*
 * Damages an enemy target and, unless the target unit has CrippleImmunity, applies a one-turn
 * CrippleActionEffect. StartItemAction stores the target and plays the owner's animation. When
 * HitTarget arrives, the handler unsubscribes itself and ApplyEffectsOnHit runs. That method adds
 * the cripple, deals damage with OnReactionFinished as the callback, and sets up the wait for the
 * hit animation to finish. The base class receives a cooldown of 0.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class CrippleItemAction : AttackItemAction
    {
        private int effectCooldown;
        private string alias;
        private const int fixedTurnCount = 1;
        /// <summary>
        /// The damage that ApplyEffectsOnHit deals; it is kept in this class rather than in the
        /// base Damage property.
        /// </summary>
        private int damage;

        public CrippleItemAction(
            int damage,
            int range,
            int effectCooldown,
            string alias,
            int totalAttacks,
            VeldeFen.Highwater.BattleSystem.Units.IUnit owner,
            ItemAnimator.AnimationUnitSetup animationUnitSetup,
            WeaponItemType weaponItemType
            )
            : base(
                range: range,
                totalAttacks: totalAttacks,
                animationSetup: animationUnitSetup,
                owner: owner,
                isTemporarily: false,
                isEquiptable: false,
                cooldown: 0,
                weaponItemType
            )
        {
            searchType = GridSearchType.SightReachable;
            this.effectCooldown = effectCooldown;
            this.alias = alias.Length > 0 ? alias : "Cripple";
            this.damage = damage;
            visualItem = VisualItemGenerator.Instance.Get(animationUnitSetup.visualItemType);
        }

        public override string Name => alias;

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            // A null active object counts as not an enemy. Each call that finds an enemy also runs
            // DecreaseCooldown, so every check on a valid node has that side effect.
            var returnValue = node.GetActiveObject()?.IsEnemyTo(owner) ?? false;

            if (returnValue)
            {
                DecreaseCooldown();
            }

            return returnValue;
        }

        public override List<BuffID> GetAttackBuffs(IUnit targetUnit)
        {
            List<BuffID> buffs = base.GetAttackBuffs(targetUnit);
            if (targetUnit?.GetTraitByType<CrippleImmunity>() == null)
            {
                buffs.Add(BuffID.Cripple);
            }

            return buffs;
        }

        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent == AnimationEvents.HitTarget)
            {
                _owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                ApplyEffectsOnHit();
            }
        }

        protected override void StartItemAction(IUnit owner, Node node)
        {
            // The target is stored here so that ApplyEffectsOnHit, which runs later from the
            // animation event, knows which node was chosen.
            target = node;
            Unit unit = owner as Unit;
            unit.GetAnimationController()
                .OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationSetup.animationClipType));
            unit.GetAnimationController().HitActionDefault();
            // One completion is counted when the action starts, and a second one when
            // ApplyEffectsOnHit deals its damage.
            animationWaitingSystem.Started();
        }

        public override void ApplyEffectsOnHit()
        {
            // The cripple is applied before the damage call; a target that is not a unit gets only
            // the damage.
            var unit = target.GetActiveObject() as Unit;
            if (unit != null)
            {
                if (unit.GetTraitByType<CrippleImmunity>() == null)
                {
                    ApplyEffect(_owner, target, new CrippleActionEffect(fixedTurnCount));
                }
            }

            (target.GetActiveObject() as IAttackable).TakeDamage(damage, OnReactionFinished);
            animationWaitingSystem.Started();
            // Waits for the owner to leave IN_DEFAULT_HIT, after the damage reaction has been
            // registered.
            SetupOnHitAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT);
        }
    }
}
