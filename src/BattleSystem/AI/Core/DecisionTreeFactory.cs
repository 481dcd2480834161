/*
 * Maps each DecisionTreeType value to a decision tree object, and every call constructs and
 * returns a new instance.
 */
using VeldeFen.Highwater.BattleSystem.AI.DecisionTree;

namespace VeldeFen.Highwater.BattleSystem.AI.Core
{
    public static class DecisionTreeFactory
    {

        /// <summary>
        /// DefaultAI has no arm of its own. Like any value outside the declared members, for
        /// example (DecisionTreeType)42, it falls through to DefaultAITree.
        /// </summary>
        public static ITree GetTree(DecisionTreeType treeType) => treeType switch
        {
            DecisionTreeType.GuardianAI => new GuardianAITree(),
            DecisionTreeType.VikingAI => new VikingAITree(),
            DecisionTreeType.SuicidalAI => new SuicidalAiTree(),
            DecisionTreeType.BearAI => new BearAiTree(),
            DecisionTreeType.MonsterAI => new MonsterAITree(),
            DecisionTreeType.RobotAI => new RobotAiTree(),
            DecisionTreeType.AlphavilleCivilianAI => new AlphavilleCivilianAiTree(),
            DecisionTreeType.AlphavilleBison => new BisonAiTree(),
            _ => new DefaultAITree()
        };

    }
}
