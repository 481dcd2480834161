/*
 * Two-valued enum recording whether a door is open or closed.
 */
namespace VeldeFen.Highwater.Game.Realtime
{
    public enum DoorState
    {
        Open, 
        Closed
    }
}
