/*
 * Melee attack limited by tile height and usable in water. It can strike an enemy IAttackable only
 * when the height step between the two tiles is allowed, and it deals damage through the base
 * TakeDamage to whatever attackable occupies the target node. Selection changes are ignored, and
 * CanBeUsedInWater reports true.
 */
using UnityEngine;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class UnderWaterMeleeItemAction : MeleeItemAction
    {
        private string alias;
        public override string Name => alias;
        private int ownerOrientation = -1;

        public UnderWaterMeleeItemAction(int range, string alias, int damage, int totalAttacks,
            ItemAnimator.AnimationUnitSetup animationUnitSetup, WeaponItemType weaponItemType, IUnit owner,
            bool isTemporarily = false, bool isEquiptable = false) : base(range, alias, damage,
            totalAttacks, animationUnitSetup, owner, weaponItemType, isTemporarily, isEquiptable)
        {
            // An empty alias falls back to "UnderWaterMelee".
            this.alias = alias.Length > 0 ? alias : "UnderWaterMelee";
        }

        public override void SetSelected(Unit owner, bool isSelected)
        {
        }

        public override void ApplyEffectsOnHit()
        {
            // The null-conditional call and the as-cast yield null when there is no target node,
            // no occupant, or an occupant that is not IAttackable.
            IAttackable target = this.target?.GetActiveObject() as IAttackable;
            TakeDamage(target, this.target);
        }

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            // The height rules apply only when the levels differ. Elevated on either side blocks
            // the attack, a Normal or Hill attacker reaches Sunken only if it is flooded, and a
            // Sunken attacker cannot reach Normal or Hill. For example, Normal to flooded Sunken
            // passes, and Hill to Normal passes.
            if (owner.currentNode.tileLevel != node.tileLevel)
            {
                if (owner.currentNode.tileLevel == TileLevel.Elevated)
                {
                    return false;
                }

                if (node.tileLevel == TileLevel.Elevated)
                {
                    return false;
                }

                if (owner.currentNode.tileLevel is TileLevel.Normal or TileLevel.Hill && node.tileLevel == TileLevel.Sunken &&
                    !node.TileCharacteristics.flooded)
                {
                    return false;
                }

                if (owner.currentNode.tileLevel is TileLevel.Sunken && node.tileLevel is TileLevel.Normal or TileLevel.Hill)
                {
                    return false;
                }
            }
            // Whatever the heights, the node must hold an occupant that is an enemy and
            // IAttackable.
            if (node.GetActiveObject() != null && node.GetActiveObject().IsEnemyTo(owner) && node.GetActiveObject() is IAttackable)
            {
                return true;
            }
            return false;
        }

        public override bool CanBeUsedInWater()
        {
            return true;
        }
    }
}
