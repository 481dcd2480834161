/*
 * Lets the player aim a photo virtual camera by pitch and yaw, within limits around the rotation
 * it had at Awake. Move only stores input; Update applies it every frame, but only while this
 * camera is live. EnableEffect and DisableEffect switch the post-processing volume found on the
 * same object.
 */
using UnityEngine;
using Cinemachine;
using VeldeFen.Library.Utils;
using UnityEngine.Rendering;

namespace VeldeFen.Highwater.Cameras
{
    public class TakePhotoCamera : MonoBehaviour
    {
        [SerializeField]
        private float horizontalRange = 10, verticalRange = 10, movementSpeed = 10;

        private CinemachineVirtualCamera virtualCamera;
        private Vector3 neutralOrientationVector;
        private Volume postEffectVolume;
        private Vector2 moveVector;
        private void Awake()
        {
            TryGetComponent(out virtualCamera);
            TryGetComponent(out postEffectVolume);

            neutralOrientationVector = transform.eulerAngles;

            // Only x and y are converted, because those are the two axes Update clamps around
            // these values.
            neutralOrientationVector.x = GeometryUtils.TranslateAngleToUnityAngles(neutralOrientationVector.x);
            neutralOrientationVector.y = GeometryUtils.TranslateAngleToUnityAngles(neutralOrientationVector.y);

            transform.eulerAngles = neutralOrientationVector;
        }


        public void Move(Vector2 vector2)
        {
            moveVector = vector2;
        }

        void Update()
        {
            if (!CinemachineCore.Instance.IsLive(virtualCamera))
            {
                return;
            }

            // Horizontal input turns yaw and vertical input turns pitch, at movementSpeed degrees
            // per second.
            var deltaX = movementSpeed * moveVector.x * Time.deltaTime;
            var deltaY = movementSpeed * moveVector.y * Time.deltaTime;

            Vector3 angle = transform.eulerAngles;
            // Subtracting makes positive vertical input look up, since a positive x rotation in
            // Unity tilts the view down.
            float x = angle.x - deltaY;
            float y = angle.y + deltaX;

            // eulerAngles come back in 0 to 360; mapping to -180 to 180 lets clamping work across
            // zero. For example, 350 becomes -10 and stays inside a range of 10 around 0.
            x = FixAngle(x);
            y = FixAngle(y);

            angle.x = Mathf.Clamp(x, neutralOrientationVector.x - verticalRange, neutralOrientationVector.x + verticalRange);
            angle.y = Mathf.Clamp(y, neutralOrientationVector.y - horizontalRange, neutralOrientationVector.y + horizontalRange);

            transform.eulerAngles = angle;


            // Moves any angle into (-180, 180] by whole turns.
            static float FixAngle(float eulerAnglesX)
            {
                while (eulerAnglesX <= -180)
                {
                    eulerAnglesX += 360;
                }
                while (eulerAnglesX > 180)
                {
                    eulerAnglesX -= 360;
                }
                return eulerAnglesX;
            }
        }

        public void EnableEffect()
        {
            postEffectVolume.enabled = true;
        }

        public void DisableEffect()
        {
            postEffectVolume.enabled = false;
        }
    }
}
