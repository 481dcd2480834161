/*
 * Leaf node that acts on the unit instead of choosing a branch.
 */
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public abstract class DecisionResult : Decision
    {
        public abstract void Evaluate(AIUnit client);
    }
}
