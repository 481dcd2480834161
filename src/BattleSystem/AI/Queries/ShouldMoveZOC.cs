/*
 * Decides whether a ranged unit should step out of an enemy's reach before doing anything else. It
 * passes only when all of these hold: the unit has a usable attack with range above 1, can move,
 * lacks the Athletic trait, has an adjacent enemy unit on the same tile level, and has no taunt
 * effect on its attack actions.
 */
using System.Linq;
using VeldeFen.Highwater.BattleSystem.AI.DecisionTree;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;

namespace VeldeFen.Highwater.BattleSystem.AI.Queries
{
    public class ShouldMoveZOC : DecisionQuery
    {
        public ShouldMoveZOC()
        {
            Decide = (AIUnit unit) =>
            {
                bool hasValidRanged = false;
                for (int i = 0; i < unit.AttackActions.Count; i++)
                {
                    var attack = unit.AttackActions[i] as AttackItemAction;
                    if (attack != null && !attack.IsInCooldown() && attack.GetRange() > 1)
                    {
                        // A TotalAttacks of -1 counts as usable alongside any positive count; 0
                        // does not.
                        if (attack.TotalAttacks > 0 || attack.TotalAttacks == -1)
                        {
                            hasValidRanged = true;
                            break;
                        }
                    }
                }
                var taunt = unit.GetAttackActionEffectType<ActionEffectTaunt>() as ActionEffectTaunt;
                bool canMove = unit.GetMovementPoints() > 0 && unit.GetCurrentState() == UnitTurnState.Idle;
                if (!canMove)
                {
                    return false;
                }
                // Athletic units never count as hemmed in. Neighbours on another tile level, empty
                // or non-unit tiles, and the unit's own tile are ignored.
                bool hasNeighbourEnemies = unit.GetTraitByType<Athletic>() == null 
                && unit.currentNode.Neighbours.ToList()
                .Any((N) => N != null && N != unit.currentNode && N.tileLevel == unit.currentNode.tileLevel 
                && N.GetActiveObject() != null && N.GetActiveObject() is IUnit && N.GetActiveObject().IsEnemyTo(unit.currentNode.GetActiveObject()));
                return hasValidRanged && canMove && hasNeighbourEnemies && taunt == null;
            };
        }
    }
}
