/*
 * Selects which tree DecisionTreeFactory.GetTree builds; DefaultAI is 0, so an unset field of this
 * type yields DefaultAITree.
 */
namespace VeldeFen.Highwater.BattleSystem.AI.Core
{
    public enum DecisionTreeType
    { 
        DefaultAI,
        GuardianAI,
        VikingAI,
        SuicidalAI,
        BearAI,
        MonsterAI,
        RobotAI,
        AlphavilleCivilianAI,
        AlphavilleBison
    }
}
