using VeldeFen.Highwater.Game.Characters;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime.Docks
{
    /// <summary>
    /// Implementations receive the whole party list and decide which members to dock or undock.
    /// </summary>
    public interface IDock
    {
        /// <summary>
        /// True if the radio should pause when in the dock
        /// </summary>
        bool ShouldPauseRadio { get; }

        /// <summary>
        /// The position where the party should end up when exiting the dock
        /// </summary>
        /// <returns>Ground position of the dock</returns>
        Vector3 GroundPosition();

        /// <summary>
        /// Docks characters that entered the area
        /// </summary>
        void FilterEnterCharacters(List<BaseCharacter> party);

        /// <summary>
        /// Undocks characters that exited the area
        /// </summary>
        void FilterExitCharacters(List<BaseCharacter> party);
    }
}
