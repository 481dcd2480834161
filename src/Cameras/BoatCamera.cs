/*
 * Feeds a 2D look input into the X axis of the CinemachineFreeLook on the same object. While input
 * is held, heading recentering is turned off, and the stored setting is restored when input is
 * released. Stick input is scaled directly. Touch input becomes a value based on how far it moved
 * since the previous call, so SetCameraInput is meant to be called once per frame, with
 * lastRotation carrying state between calls.
 */
using Cinemachine;
using UnityEngine;

namespace VeldeFen.Highwater.Cameras
{
    public class BoatCamera : MonoBehaviour
    {
        private CinemachineFreeLook freeLookCamera;
        private bool hasFreeLookCam;
        // Variable to store last frame rotation input
        Vector2 lastRotation = Vector2.zero;
        /// <summary>
        /// Recenter setting that is restored whenever input drops to rest;
        /// SetRecenterToTargetEnabled keeps it up to date.
        /// </summary>
        bool isRecenterToTargetEnabled = true;
        
        private const float CAMERA_ROTATION_SPEED = 1f;
        
        void Start()
        {
            hasFreeLookCam = TryGetComponent(out freeLookCamera);
            freeLookCamera.m_RecenterToTargetHeading.m_enabled = isRecenterToTargetEnabled;
        }

        public void SetCameraInput(Vector2 input, bool cameraIsTouch)
        {
            // The threshold applies to the squared length, so any input shorter than 0.1 counts as
            // released.
            if (input.SqrMagnitude() > 0.01f)
            {
                freeLookCamera.m_RecenterToTargetHeading.m_enabled = false;
                    
                if (cameraIsTouch)
                {
                    // With touch, if x changed by 0.01 or less since the last call, the axis gets
                    // 0, so a finger that stays still stops the rotation.
                    freeLookCamera.m_XAxis.m_InputAxisValue = System.Math.Abs(lastRotation.x - input.x) > 0.01f ? GetUpdateAxis(input.x, lastRotation.x, 5) : 0;
                }
                else
                {
                    freeLookCamera.m_XAxis.m_InputAxisValue = input.x * CAMERA_ROTATION_SPEED;
                }
            }
            else
            {
                freeLookCamera.m_RecenterToTargetHeading.m_enabled = isRecenterToTargetEnabled;
                freeLookCamera.m_XAxis.m_InputAxisValue = 0;
            }
            
            lastRotation = input;
        }

        /// <summary>
        /// If newValue is smaller in size than oldValue, returns 2*|old| - |new| with newValue's
        /// sign, times multiplier; otherwise returns newValue * multiplier. Example: new 0.3, old
        /// 0.5, multiplier 5 gives (1.0 - 0.3) * 5 = 3.5.
        /// </summary>
        private static float GetUpdateAxis(float newValue, float oldValue, float multiplier=1)
        {
            var newAbs = Mathf.Abs(newValue);
            var oldAbs = Mathf.Abs(oldValue);
            if (newAbs < oldAbs)
            {
                newAbs *= -1;
                var dif = -newAbs - oldAbs;
                dif *= -1;
                oldAbs += dif;
                if (newValue < 0)
                    oldAbs *= -1;
                
                return oldAbs * multiplier;
            }

            return newValue * multiplier;
        }

        public void SetRecenterToTargetEnabled(bool isEnabled)
        {
            isRecenterToTargetEnabled = isEnabled;
            if (!hasFreeLookCam) return;
            freeLookCamera.m_RecenterToTargetHeading.m_enabled = isEnabled;
        }
    }
}
