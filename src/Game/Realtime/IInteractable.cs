/*
 * Contract for objects the player can interact with, where CanInteractWith receives whether the
 * player is on the ground.
 */
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime
{
    public interface IInteractable
    {
        Vector3 GetInteractionPosition();
        bool CanInteractWith(bool playerOnGround);
        void ExecuteInteraction();
        bool IsInstantInteraction();
    }
}
