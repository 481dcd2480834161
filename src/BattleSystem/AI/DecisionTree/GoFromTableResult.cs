/*
 * Sends the AI unit out of the battle through GoAwayFromBattle when this result is reached.
 */
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class GoFromTableResult : DecisionResult
    {
        public override void Evaluate(AIUnit client)
        {
            client.GoAwayFromBattle();
        }
    }
}
