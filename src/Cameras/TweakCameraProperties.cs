/*
 * Caches the Cinemachine virtual camera in Awake, so SetFOV only works after Awake has run.
 */
using Cinemachine;
using UnityEngine;

namespace VeldeFen.Highwater.Cameras
{
    [RequireComponent(typeof(CinemachineVirtualCamera))]
    public class TweakCameraProperties : MonoBehaviour
    {
        private CinemachineVirtualCamera _camera;

        private void Awake()
        {
            TryGetComponent(out _camera);
        }

        public void SetFOV(float fov)
        {
            _camera.m_Lens.FieldOfView = fov;
        }
    }
}
