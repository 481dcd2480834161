/*
 * Resolves a melee hit. A LockedTeslaCoil target is activated instead of damaged; any other target
 * goes through TakeDamage, which builds the damage from Damage, facing and the traits of the owner
 * and the target. Robot AI units ignore that value and take the fixed effectDamage. An active
 * Evasive trait on the owner suppresses the hit and activates Evasive instead.
 */
using VeldeFen.Highwater.BattleSystem.AI.Core;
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
    public class SwordItemAction : MeleeItemAction
    {
        /// <summary>
        /// Fixed damage for robot units, unaffected by every trait modifier.
        /// </summary>
        private int effectDamage;

        public SwordItemAction(int range, string alias, int damage, int effectDamage, int totalAttacks, AnimationUnitSetup animationUnitSetup, WeaponItemType weaponItemType, IUnit owner, bool isTemporarily = false, bool isEquiptable = false) : base(range, alias, damage, totalAttacks, animationUnitSetup, owner, weaponItemType, isTemporarily, isEquiptable)
        {
            this.effectDamage = effectDamage;
        }
        
        public override void ApplyEffectsOnHit()
        {
            // The coil path deals no damage and finishes through a coroutine started on the owner
            // unit.
            if (target?.GetActiveObject() is LockedTeslaCoil)
            {
                (target?.GetActiveObject() as LockedTeslaCoil).Activate();
                (_owner as Unit).StartCoroutine(FinishAttack());
                return;
            }

            IAttackable attackabletarget = target?.GetActiveObject() as IAttackable;
            TakeDamage(attackabletarget, target, true);
        }
        
        protected void TakeDamage(IAttackable attackabletarget, Node targetNode, bool finishAttack = true)
        {
            this.finishAttack = finishAttack;
            // Adds 1 when the owner's neighbour in the direction of the target's orientation is
            // the target node; a null target or a negative orientation keeps the base Damage.
            int dmg = attackabletarget != null && attackabletarget.GetCurrentOrientation() >= 0 && _owner.currentNode.Neighbours[attackabletarget.GetCurrentOrientation()] == targetNode ? Damage + 1 : Damage;
            // By precedence this reads as (Coward and below half health) or Weak. Half uses
            // integer division, so with 9 initial health the threshold is 4, and a unit at 4
            // health is not below it.
            if (_owner.GetTraitByType<Coward>() != null && _owner.GetHealthPoints() < _owner.GetInitialHealthPoints() / 2 || _owner.GetTraitByType<Weak>() != null)
                --dmg;
            if (_owner.GetTraitByType<Brave>() != null && _owner.GetHealthPoints() < _owner.GetInitialHealthPoints() / 2 || _owner.GetTraitByType<Strong>() != null)
                ++dmg;
            // Berseker uses <=, unlike Coward and Brave. Trace: Damage 3, facing bonus gives 4,
            // Strong gives 5, and Berseker at 5 of 10 health doubles it to 10 before the flat
            // trait bonuses and reductions.
            if (_owner.GetTraitByType<Berseker>() != null && _owner.GetHealthPoints() <= _owner.GetInitialHealthPoints() / 2)
                dmg *= 2;
            _owner.GetAllTraitsByType<MeleeBonusTrait>()?.ForEach(t => dmg += t.Value);
            _owner.GetAllTraitsByType<DamageAnatheme>()?.ForEach(t => dmg -= t.Value);
            if (!(_owner.GetTraitByType<Evasive>() is Evasive { IsActive: true }))
            {
                if (attackabletarget is IUnit unitTarget)
                {
                    // Target reductions apply only to IUnit targets and only on this non-evasive
                    // path.
                    unitTarget.GetAllTraitsByType<MeleeDamageReductionTrait>().ForEach(t => dmg -= t.Value);
                    // Bloodlust is triggered when this hit is expected to kill, measured after the
                    // target's reductions, or against the fixed effectDamage for robots.
                    if (unitTarget.GetHealthPoints() <= (unitTarget is AIUnit robotTarget && (robotTarget.IsRobot || robotTarget.IsSpecificType(DecisionTreeType.RobotAI)) ? effectDamage : dmg) && _owner.GetTraitByType<Bloodlust>() != null)
                        (_owner.GetTraitByType<Bloodlust>() as Bloodlust).Activate();
                }
                if (attackabletarget is AIUnit aiUnit)
                {
                    if (aiUnit.IsRobot || aiUnit.IsSpecificType(DecisionTreeType.RobotAI))
                    {
                        attackabletarget.TakeDamage(effectDamage, OnReactionFinished);
                    }
                    else
                    {
                        attackabletarget.TakeDamage(dmg, OnReactionFinished);
                    }
                }
                else
                {
                    // Non-unit attackables take dmg without unit reductions; a null target takes
                    // nothing.
                    attackabletarget?.TakeDamage(dmg, OnReactionFinished);
                }

                // The fallback particle plays only when there is no visual item.
                if (visualItem == null)
                {
                    ShowEffect(1, (_owner as Unit).transform);
                }
            }

            // Evasive Role
            else if (_owner.GetTraitByType<Evasive>() is Evasive { IsActive: true } evasive)
                evasive.Activate();
        }
    }
}
