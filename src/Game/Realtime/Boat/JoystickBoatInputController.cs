/*
 * Forwards the joystick direction to the boat input callback while the stick is held, and sends
 * one zero vector when it is cancelled.
 */
using UnityEngine;
namespace VeldeFen.Highwater.Game.Realtime.Boat
{
    public class JoystickBoatInputController : InputBoatController
    {
        private Joystick joystick;
        private void Start()
        {
            joystick = GetComponent<Joystick>();
            // Starts disabled and hidden, so something else must activate it before any input
            // flows.
            enabled = false;
            gameObject.SetActive(false);
        }

        private void Update()
        {
            if (joystick.JoystickArgData.isActive)
            {                    
                onInput?.Invoke(joystick.JoystickArgData.direction);
            }
            else if (joystick.JoystickArgData.isCancel == true)
            {
                onInput?.Invoke((Vector2.zero));
                // Clearing the cancel flag makes the zero vector fire only once per cancel.
                joystick.JoystickArgData.isCancel = false;
            }
        }
    }
}
