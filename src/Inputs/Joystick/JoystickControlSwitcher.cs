/*
 * Holds the floating and camera joysticks. Awake hides the camera one, and Start hides both
 * through SwitchInternal, which sets each joystick's active state from its own flag.
 */
using UnityEngine;

namespace VeldeFen.Highwater.Inputs.Joystick
{
    public class JoystickControlSwitcher: MonoBehaviour
    {
        [SerializeField] private FloatingJoystick floatingJoystick;
        [SerializeField] private CameraJoystick cameraJoystick;

        private void Awake()
        {
            cameraJoystick.gameObject.SetActive(false);
        }

        private void Start()
        {
            SwitchInternal(false, false);
        }

        public void SwitchJoysticks(bool floatingJEnabled, bool cameraJEnabled)
        {
        }

        private void SwitchInternal(bool floatingJEnabled, bool cameraJEnabled)
        {
            floatingJoystick.gameObject.SetActive(floatingJEnabled);
            cameraJoystick.gameObject.SetActive(cameraJEnabled);
        }
    }
}
