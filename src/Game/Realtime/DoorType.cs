/*
 * Two-valued enum that tells red doors from blue doors.
 */
namespace VeldeFen.Highwater.Game.Realtime
{
    public enum DoorType
    {
        Red, 
        Blue
    }
}
