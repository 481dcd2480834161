/*
 * Passes only while the unit has more than zero movement points and is Idle; a unit in any other
 * state fails even with points left.
 */
using VeldeFen.Highwater.BattleSystem.AI.DecisionTree;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.Queries
{
    public class CanMoveQuery : DecisionQuery
    {
        public CanMoveQuery()
        {
            Decide = (AIUnit unit) =>
                unit.GetMovementPoints() > 0 && unit.GetCurrentState() == UnitTurnState.Idle;
        }
    }
}
