/*
 * Level objectives, passed with an int to ITree's levelGoalChanged callbacks.
 */
namespace VeldeFen.Highwater.BattleSystem
{
    public enum LevelGoal
    {
        Default,
        ProtectBoat,
        ProtectGenerators,
        EvacuationZone,
        DefeatEnemyInTurns
    }
}
