using UnityEngine;

namespace VeldeFen.Highwater.Inputs
{
    public interface IRealtimeInput
    {
        /// <summary>
        /// Called when player input a movement vector
        /// </summary>
        /// <param name="moveVector">Move vector</param>
        /// <param name="isTouch">Is click drive</param>
        void OnMove (Vector2 moveVector, bool isTouch = false);

        /// <summary>
        /// Called when player inputs a movement on land
        /// </summary>
        void OnMoveGround(Vector2 moveVector);

        /// <summary>
        /// Called when player moves the camera
        /// </summary>
        void OnMoveCamera(Vector2 moveVector, bool isTouch = false);

        /// <summary>
        /// Called when player initiates an interaction
        /// </summary>
        void Interact();

        /// <summary>
        /// Called when player triggers unstuck command
        /// </summary>
        void Unstuck();
    }
}
