/*
 * Ends the AI unit's turn by clearing its remaining action and movement points, then skipping the
 * turn.
 */
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class DoneResult : DecisionResult
    {
        public override void Evaluate(AIUnit client)
        {
            client.RemoveActionPoints();
            client.RemoveMovementPoints();
            client.SkipTurn();
        }
    }
}
