/*
 * Decides whether a unit should attack, trying a charge attack before the shared attack check in
 * CanAttackQuery. A charge is chosen only when the unit has action points, owns a charge action
 * that is off cooldown, and can see at least one enemy along a clear straight line. If the charge
 * cannot be used, the base check runs, and the lowest-health search in CanAttackQuery picks its
 * target.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.Core;
using System.Collections.Generic;
using System.Linq;

namespace VeldeFen.Highwater.BattleSystem.AI.Queries
{
    public class BisonCanAttackQuery : CanAttackQuery
    {
        public BisonCanAttackQuery()
        {
            // The decision delegate points at the overridden GetTargetQuerry, so the tree runs the
            // charge check first.
            Decide = (AIUnit unit) => GetTargetQuerry(unit);
        }

        public override IAttackable GetTargetUnit(List<Node> reachableNodes, AIUnit unit)
        {
            return GetNextTargetUnit(reachableNodes, unit);
        }
        protected override bool GetTargetQuerry(AIUnit unit)
        {
            // The base check runs only when the charge check fails, so a chosen charge action is
            // never replaced by the base selection.
            return TrySetChargeAttack(unit) || base.GetTargetQuerry(unit);
        }

        private bool TrySetChargeAttack(AIUnit unit)
        {
            if (unit.GetActionPoints() <= 0)
            {
                return false;
            }

            bool hasChargeAction = unit.AttackActions.Any(d => d is ChargeItemAction);
            if (!hasChargeAction)
            {
                return false;
            }

            IActionItem action =
                unit.AttackActions.FirstOrDefault(c => (c as ChargeItemAction)?.IsInCooldown() == false);
            if (action == null)
            {
                return false;
            }

            List<IUnit> enemies = unit.getEnemyUnits();
            List<Unit> reachableUnits = new List<Unit>();
            enemies.ForEach(enemy =>
            {
                // A line is blocked by any tile on a different level from the unit's tile, or by a
                // flooded or impassable tile.
                bool obstacleInWay = GridSearches.GetNodesOnLine(unit.currentNode, enemy.currentNode, unit.getGrid(), true)
                    .Any(node => node.tileLevel != unit.currentNode.tileLevel || node.TileCharacteristics.flooded || !node.TileCharacteristics.passable);
                if (!obstacleInWay)
                {
                    // Each enemy with a clear line is marked targetable, even though only the
                    // count of such enemies decides the result.
                    enemy.SetTargetable();
                    reachableUnits.Add(enemy as Unit);
                }
            });

            if (!reachableUnits.Any())
                return false;

            // The charge action is selected by its index, and the method reports success without
            // checking any single target.
            unit.SelectAttackAction(unit.AttackActions.IndexOf(action));
            return true;
        }
    }
}
