/*
 * Names three docking situations: boat near the dock, boat inside the dock area, and character
 * inside the dock area.
 */
namespace VeldeFen.Highwater.Game.Realtime
{
    public enum DockingStatus
    {
        BoatNearDock,
        BoatInDockArea,
        CharacterInDockArea
    }
}
