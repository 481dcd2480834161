/*
 * Melee bite attack that heals its owner. Starting the action plays the attack clip, sets the
 * waiting system's initial count to 2 and attaches a one-shot LifeStealEffect to the owner. That
 * effect restores up to lifeStealDamage health without exceeding initial health. Hit particles are
 * chosen by name, with a robot variant for robot AI targets.
 */
using System.Collections;
using VeldeFen.Highwater.BattleSystem.AI.Core;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    /// <summary>
    /// Heals the unit it runs on by damage, capped at initial health. Example: with 7 of 10 health
    /// and damage 5, 7+5=12 exceeds 10, so 3 is added; with 4 of 10 health the full 5 is added.
    /// </summary>
    public class LifeStealEffect : ActionEffect
    {
        private readonly int damage;

        public LifeStealEffect(int damage)
        {
            this.damage = damage;
            this.turnCount = 1;
            this.effectType = ActionEffectType.OwnerUnitTarget;
            this.executionTime = ActionEffectExecutionTime.INSTANT;
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node)
        {
            if (turnCount > 0)
            {
                if (executionTime == this.executionTime && unit.GetHealthPoints() < unit.GetInitialHealthPoints())
                {
                    if ((unit.GetHealthPoints() + damage) > unit.GetInitialHealthPoints())
                    {
                        unit.AddHealthPoints(unit.GetInitialHealthPoints() - unit.GetHealthPoints());
                    }
                    else
                    {
                        unit.AddHealthPoints(damage);
                    }
                }
                // The single turn is spent on any call, even when the timing does not match or
                // health is full, so the heal can happen only once.
                turnCount--;
                yield return null;
            }
        }
    }
    public class LifestealItemAttack : MeleeItemAction
    {
        private string alias;
        public override string Name => alias;

        private int bleedingDamage;
        private int lifeStealDamage;

        public LifestealItemAttack(int range, string alias, int damage, int lifestealDamage, int totalAttacks, ItemAnimator.AnimationUnitSetup animationUnitSetup,
            IUnit owner, WeaponItemType weaponItemType, bool isTemporarily = false, bool isEquiptable = false) : base(range, alias, damage, totalAttacks, animationUnitSetup, owner, weaponItemType, isTemporarily, isEquiptable)
        {
            // lifestealDamage is the heal amount, separate from the Damage passed to the base
            // class.
            this.lifeStealDamage = lifestealDamage;
            this.alias = alias.Length > 0 ? alias : "Bite attack";
        }

        protected override void StartItemAction(IUnit owner, Node node)
        {
            var unit = (Unit)owner;

            unit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationSetup.animationClipType));
            unit.GetAnimationController().HitActionDefault();
            animationWaitingSystem.SetInitial(2);
            SetupOnHitAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT, 0f);
            // The effect's type is OwnerUnitTarget and its heal amount is lifeStealDamage.
            ApplyEffect(owner, node, new LifeStealEffect(lifeStealDamage));
        }
        protected override void ShowParticlesWithoutVisualObject(int id, Transform parent, Transform origin)
        {
            // The particle key is Name, with "Robot" appended for robot targets, for example "Bite
            // attackRobot"; no particle is spawned when the key has no entry.
            var ps = Name;
            if (target.GetActiveObject() is AIUnit aIUnit)
            {
                if(aIUnit.IsRobot || aIUnit.IsSpecificType(DecisionTreeType.RobotAI))
                {
                    ps += "Robot";
                }
            }

            var particleSystem = VisualItemGenerator.Instance.GetParticle(ps);
            if (particleSystem == null) return;
            GameObject particle = GameObject.Instantiate(particleSystem, parent);
            particle.transform.localPosition = Vector3.zero;
            particle.transform.localEulerAngles = Vector3.zero;

        }
    }
}
