/*
 * Places a prompt button on screen 1.5 units above an interactable's interaction position, but
 * only while keyboard or controller input is in use. With pointer input, or with no object, it
 * returns to its starting position and disables itself.
 */
using VeldeFen.Highwater.Game.Realtime;
using VeldeFen.Highwater.Inputs;

using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    public class InteractionButton : MonoBehaviour
    {
        private Vector3 followPosition;
        private Camera camera1;
        private bool hasAwaken;
        private Vector3 originalPos;

        public void SetInteractionObject(IInteractable obj)
        {
            // The first call captures the starting position and the main camera. That position is
            // where the button goes whenever it is hidden.
            if (!hasAwaken)
            {
                hasAwaken = true;
                originalPos = this.transform.position;
                camera1 = Camera.main;
            }

            if (InputManager.IsKeyboardInUse || InputManager.IsControllerInUse)
            {
                if (obj != null)
                {
                    enabled = true;
                    followPosition = obj.GetInteractionPosition() + Vector3.up * 1.5f;
                    transform.position = camera1.WorldToScreenPoint(followPosition);
                    return;
                }
            }

            enabled = false;
            transform.position = originalPos;
        }

        /// <summary>
        /// Runs only while enabled, that is while an object is followed. It re-projects the fixed
        /// world point so the button tracks camera movement.
        /// </summary>
        private void LateUpdate()
        {
            if (!hasAwaken) return;
            transform.position = camera1.WorldToScreenPoint(followPosition);
        }
    }
}
