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
        private int effectDamage;

        public SwordItemAction(int range, string alias, int damage, int effectDamage, int totalAttacks, AnimationUnitSetup animationUnitSetup, WeaponItemType weaponItemType, IUnit owner, bool isTemporarily = false, bool isEquiptable = false) : base(range, alias, damage, totalAttacks, animationUnitSetup, owner, weaponItemType, isTemporarily, isEquiptable)
        {
            this.effectDamage = effectDamage;
        }
        
        public override void ApplyEffectsOnHit()
        {
            if (target?.GetActiveObject() is LockedTeslaCoil)
            {
                (target?.GetActiveObject() as LockedTeslaCoil).Activate();
                (xg as Unit).StartCoroutine(FinishAttack());
                return;
            }

            IAttackable attackabletarget = target?.GetActiveObject() as IAttackable;
            TakeDamage(attackabletarget, target, true);
        }
        
        protected void TakeDamage(IAttackable attackabletarget, Node targetNode, bool finishAttack = true)
        {
            this.finishAttack = finishAttack;
            // One extra point when the target faces the attacker's tile, read by indexing the
            // attacker's neighbours with the target's orientation.
            int dmg = attackabletarget != null && attackabletarget.GetCurrentOrientation() >= 0 && xg.currentNode.Neighbours[attackabletarget.GetCurrentOrientation()] == targetNode ? Damage + 1 : Damage;
            // Coward below half health or Weak loses one; integer halving means 7 max HP gives 3.
            if (xg.GetTraitByType<Coward>() != null && xg.GetHealthPoints() < xg.GetInitialHealthPoints() / 2 || xg.GetTraitByType<Weak>() != null)
                --dmg;
            if (xg.GetTraitByType<Brave>() != null && xg.GetHealthPoints() < xg.GetInitialHealthPoints() / 2 || xg.GetTraitByType<Strong>() != null)
                ++dmg;
            // Berserker doubles at or below half health, after the flat changes and before trait
            // bonuses: 3 becomes 6, then bonuses add on.
            if (xg.GetTraitByType<Berseker>() != null && xg.GetHealthPoints() <= xg.GetInitialHealthPoints() / 2)
                dmg *= 2;
            xg.GetAllTraitsByType<MeleeBonusTrait>()?.ForEach(t => dmg += t.Value);
            xg.GetAllTraitsByType<DamageAnatheme>()?.ForEach(t => dmg -= t.Value);
            // An active Evasive trait swaps the whole strike for triggering Evasive, so no damage
            // is dealt.
            if (!(xg.GetTraitByType<Evasive>() is Evasive { IsActive: true }))
            {
                if (attackabletarget is IUnit unitTarget)
                {
                    unitTarget.GetAllTraitsByType<MeleeDamageReductionTrait>().ForEach(t => dmg -= t.Value);
                    // Bloodlust is triggered when this hit is expected to kill, measured after the
                    // target's reductions, or against the fixed effectDamage for robots.
                    if (unitTarget.GetHealthPoints() <= (unitTarget is AIUnit robotTarget && (robotTarget.IsRobot || robotTarget.IsSpecificType(DecisionTreeType.RobotAI)) ? effectDamage : dmg) && xg.GetTraitByType<Bloodlust>() != null)
                        (xg.GetTraitByType<Bloodlust>() as Bloodlust).Activate();
                }
                if (attackabletarget is AIUnit aiUnit)
                {
                    // Robots take the fixed effectDamage, so all trait and facing changes are
                    // ignored for them.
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
                    attackabletarget?.TakeDamage(dmg, OnReactionFinished);
                }

                if (visualItem == null)
                {
                    ShowEffect(1, (xg as Unit).transform);
                }
            }

            // Evasive Role
            else if (xg.GetTraitByType<Evasive>() is Evasive { IsActive: true } evasive)
                evasive.Activate();
        }
    }
}
