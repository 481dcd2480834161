/*
 * Passes while the unit has action points and the current turn is still before EndTurn, so no gas
 * is poured on or after that turn.
 */
using VeldeFen.Highwater.BattleSystem.AI.DecisionTree;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.Queries
{
    public class ShouldPourGasQuery : DecisionQuery
    {
        public ShouldPourGasQuery()
        {
            Decide = (AIUnit unit) =>
                unit.GetActionPoints() > 0 && unit.CurrentTurn < unit.EndTurn;
        }
    }
}
