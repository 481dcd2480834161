/*
 * Interaction needs only the player on the ground, ignoring the base reminder-conversation check.
 */
using VeldeFen.Highwater.Game.Realtime.ObservableItems;

namespace VeldeFen.Highwater.Game.Realtime
{
    public abstract class Observable : Interactable
    {
        public override bool CanInteractWith(bool playerOnGround)
        {
            return playerOnGround;
        }
    }
}
