/*
 * Base for the unit decision trees. Build must set firstNode before Execute runs, since Execute
 * evaluates it directly. By default the tree never ends the level, and level start does nothing.
 */
using System;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public abstract class BasicTree : ITree
    {
        protected Decision firstNode;

        public abstract void Build(AIUnit client);

        public virtual void Execute(AIUnit client)
        {
            firstNode.Evaluate(client);
        }

        public virtual bool IsGameOver(AIUnit client, out bool result, Action<LevelGoal, int> levelGoalChanged)
        {
            result = false;
            return false;
        }

        public virtual void OnLevelStarted(AIUnit client, Action<LevelGoal, int> levelGoalChanged)
        {
        }
    }
}
