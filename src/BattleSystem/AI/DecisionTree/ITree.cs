/*
 * Contract for an AI decision tree: Build and Execute act on the controlled unit, and IsGameOver
 * and OnLevelStarted also receive a callback taking a LevelGoal and an int.
 */
using VeldeFen.Highwater.BattleSystem.Units;
using System;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
  public interface ITree
  {
    public void Execute(AIUnit client);
    void Build(AIUnit client);
    public bool IsGameOver(AIUnit client, out bool result, Action<LevelGoal, int> levelGoalChanged);

    public void OnLevelStarted(AIUnit client, Action<LevelGoal, int> levelGoalChanged);

  }

}
