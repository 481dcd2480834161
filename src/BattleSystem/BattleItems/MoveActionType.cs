/*
 * Movement action kinds with explicit values 0 to 6.
 */
namespace VeldeFen.Highwater.BattleSystem.BattleItems
{ 
    public enum MoveActionType
    {
        Move = 0,
        Jump = 1,
        Teleport = 2,
        Swap = 3,
        Push = 4,
        Pull = 5,
        JumpStun = 6
    }

}
