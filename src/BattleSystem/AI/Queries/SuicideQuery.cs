/*
 * Passes only on the turn equal to EndTurn: with EndTurn 5 it fails on turns 4 and 6.
 */
using VeldeFen.Highwater.BattleSystem.AI.DecisionTree;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.Queries
{
    public class SuicideQuery : DecisionQuery
    {
        public SuicideQuery()
        {
            Decide = (AIUnit unit) =>
                unit.CurrentTurn == unit.EndTurn;
        }
    }
}
