/*
 * Moments at which an action effect can run, numbered 0 (INSTANT) to 8 (POST_CYCLE_TURN) in
 * declaration order; IUnit.TryToExecuteEffect takes one.
 */
namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public enum ActionEffectExecutionTime
    {
        INSTANT,
        PRE_TURN,
        PRE_MOVEMENT,
        MOVE_TO_NODE,
        POST_MOVEMENT,
        PRE_ACTION,
        POST_ACTION,
        POST_TURN,
        POST_CYCLE_TURN,
    }
}
