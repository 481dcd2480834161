/*
 * Places a cinematic virtual camera at an offset from a boat that turns only with the boat's
 * heading, aims it at the boat, then shifts it so the boat sits off center. The shift turns
 * screenX and screenY, as fractions of the view, into world distance at the boat's range, using
 * the main camera's field of view and aspect.
 */
using UnityEngine;
using Cinemachine;

namespace VeldeFen.Highwater.Cameras
{
    [RequireComponent(typeof(CinemachineVirtualCamera))]
    public class BoatCinematicCamera : MonoBehaviour
    {
        [SerializeField]
        private Vector3 offset;
        /// <summary>
        /// Example: at distance 10 with a 60 degree field of view the visible height is about 11.5,
        /// so screenY 0.5 moves the camera about 5.8 down and the boat appears higher in frame.
        /// </summary>
        [SerializeField]
        [Range(-0.5f,0.5f)]
        private float screenX, screenY;

        private Transform boatTransform;
        private Camera mainCamera;
        private void Start()
        {
            mainCamera = Camera.main;
        }

        private void LateUpdate()
        {
            // The offset follows yaw only, so pitch and roll of the boat do not swing the camera.
            transform.position = TransformPointIgnoreRotationExceptY(boatTransform, offset);

            Vector3 diffReverse = boatTransform.position - transform.position;
            // The aim must come before the shift, because right and up below are the axes of this
            // look direction.
            transform.forward = diffReverse.normalized;

            float dist = diffReverse.magnitude;
            float verticalDiff = GetVerticalDiff(dist);

            transform.position -= transform.right * (screenX * verticalDiff * mainCamera.aspect);
            transform.position -= transform.up * (screenY * verticalDiff);
        }

        private float GetHorizontalCameraWidth(float distance)
        {
            return GetVerticalDiff(distance) * mainCamera.aspect;
        }

        private float GetVerticalDiff(float distance)
        {
            // Height of the view frustum at the given distance: 2 * tan(fov / 2) * distance.
            return 2 * Mathf.Tan(mainCamera.fieldOfView * .5f * Mathf.Deg2Rad) * distance;
        }

        private static Vector3 TransformPointIgnoreRotationExceptY(Transform transform, Vector3 position)
        {
            // Zeroing x and z keeps only the heading, so the matrix has position and yaw but no
            // pitch, roll or scale.
            var angles = transform.rotation;
            var angleEuler = angles.eulerAngles;
            angleEuler.x = 0;
            angleEuler.z = 0;
            angles.eulerAngles = angleEuler;
            var matrix = Matrix4x4.TRS(transform.position, angles, Vector3.one);
            return matrix.MultiplyPoint3x4(position);
        }
    }
}
