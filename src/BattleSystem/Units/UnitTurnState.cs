/*
 * A unit's turn phase: idle, moving or running an action.
 */
namespace VeldeFen.Highwater.BattleSystem.Units
{
    public enum UnitTurnState
    {
        Idle,
        Moving,
        ActionInProgress,
    }
}
