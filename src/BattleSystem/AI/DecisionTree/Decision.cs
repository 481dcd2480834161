/*
 * Single-method contract: Evaluate acts on the AI unit passed in.
 */
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
  public interface Decision
  {
    void Evaluate(AIUnit client);
  }
}
