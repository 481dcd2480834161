/*
 * An overwatch action that finishes as soon as it starts and places an overwatch effect on the
 * target node. The effect spends attacks through OnAttackUsed, and the action removes itself from
 * the owner when none are left. It targets any enemy Unit, searches elevated sight-reachable
 * nodes, and adds the Overwatch buff to the attack buffs. Each use is counted in a Dialogue System
 * variable that triggers an achievement.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Social.Achievements;
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class OverwatchItemAttack : AttackItemAction
    {
        /// <summary>
        /// The counter stops at this value, so the achievement fires at most once per stored
        /// counter.
        /// </summary>
        private const int NUMBER_OF_FLASHES_TO_TRIGGER_ACHIEVEMENT = 5;
        private string alias;
        public override string Name => alias;

        public OverwatchItemAttack(int range, string alias, int damage,
            IUnit owner,
            int totalAttacks,
            AnimationUnitSetup animationUnitSetup,
            bool isTemporarily = false)
            : base(range, totalAttacks, animationUnitSetup, owner, isTemporarily, false, 0, WeaponItemType.None)
        {
            searchType = GridSearchType.SightReachableElevated;
            this.alias = alias.Length > 0 ? alias : "Overwatch";
            this.Damage = damage;
            visualItem = VisualItemGenerator.Instance.Get(animationUnitSetup.visualItemType);
        }

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            // Unlike melee, there is no tile level or airborne check.
            return (node.GetActiveObject() is Unit)
                && node.GetActiveObject().IsEnemyTo(owner);
        }

        public override List<BuffID> GetAttackBuffs(IUnit targetUnit)
        {
            List<BuffID> attackBuffIDs = base.GetAttackBuffs(targetUnit);
            attackBuffIDs.Add(BuffID.Overwatch);
            return attackBuffIDs;
        }

        protected override void StartItemAction(IUnit owner, Node nodeTarget)
        {
            Unit attacker = (Unit)owner;
            // onActionFinished fires here, before the overwatch effect is applied on the next
            // line.
            ApplyEffectsOnHit();

            // The effect gets OnAttackUsed as its callback, so ammo is spent when the overwatch
            // triggers rather than now.
            ApplyEffect(owner, nodeTarget, new ActionEffectOverwatch(1, attacker, visualItem, OnAttackUsed));
        }
        public override void ApplyEffectsOnHit()
        {
            onActionFinished?.Invoke();
            CountOverwatchForAchievement();
        }

        private void CountOverwatchForAchievement()
        {
            // Example: a stored 4 becomes 5, is saved and triggers the achievement. A stored 5 is
            // left unchanged.
            int numberOfFlashesFired = DialogueLua.GetVariable("FlashInterruptCounter").asInt;
            if (numberOfFlashesFired < NUMBER_OF_FLASHES_TO_TRIGGER_ACHIEVEMENT)
            {
                numberOfFlashesFired++;
                DialogueLua.SetVariable("FlashInterruptCounter", numberOfFlashesFired);
                if (numberOfFlashesFired == NUMBER_OF_FLASHES_TO_TRIGGER_ACHIEVEMENT)
                {
                    AchievementManager.Trigger(AchievementId.SayCheese);
                }
            }
        }

        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            // Unsubscribes on any event, not only HitTarget.
            owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
            if (animationEvent == AnimationEvents.HitTarget)
            {
                ApplyEffectsOnHit();
            }
        }

        public override int GetRange() => range;

        public override bool ShouldRemoveAfterUse() => false;
        public override bool IsInstantAmmoUse() => false;

        private void OnAttackUsed()
        {
            DecreaseAttackTotal();
            // Removal happens only when the count lands exactly on zero.
            if (TotalAttacks == 0)
            {
                owner.RemoveCurrentAttackAction(null);
            }
        }
    }
}
