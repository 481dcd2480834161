using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime.Docks
{
    /// <summary>
    /// Implemented by objects that can dock, such as the boat.
    /// </summary>
    public interface IDockable
    {
        /// <summary>
        /// True if can start docking process
        /// </summary>
        bool CanDock();

        /// <summary>
        /// True if can start undocking process
        /// </summary>
        bool CanUndock();

        /// <summary>
        /// Update all dock status from a boat object point of view
        /// </summary>
        /// <param name="dockingBounds">Docking detection bounds, used for all checks by boat</param>
        /// <param name="dockPosition">Position of the dock, used to apply same acceptable tolerance to all dock checks by boat</param>
        bool InDockArea(Bounds dockingBounds, Transform dockPosition);

        /// <summary>
        /// Takes a Dock directly, unlike InDockArea which takes raw bounds and a transform.
        /// </summary>
        bool IsInDockArea(Dock dock);
        /// <summary>
        /// tolerance is a distance allowance around the dock transform.
        /// </summary>
        bool NearDockingArea(Transform dock, float tolerance);
        Vector3 Position { get; }
    }
}
