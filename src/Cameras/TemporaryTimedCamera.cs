using System.Collections;
using Cinemachine;
using UnityEngine;

namespace VeldeFen.Highwater.Cameras
{
    /// <summary>
    /// When this camera is activated, increase priority for duration and back to zero.
    /// Needs ForceCameraLive on Brain
    /// </summary>
    [RequireComponent(typeof(CinemachineVirtualCamera))]
    public class TemporaryTimedCamera : MonoBehaviour
    {
        [SerializeField]
        private float duration;

        /// <summary>
        /// Does nothing when there is no Cinemachine camera on this object.
        /// </summary>
        public void Activate()
        {
            if (TryGetComponent<ICinemachineCamera>(out var cam))
            {
                StartCoroutine(ActivateInternal(cam));
            }
        }

        private IEnumerator ActivateInternal(ICinemachineCamera cam)
        {
            // Set far above the other cameras so this one wins for the whole duration, then
            // dropped to zero.
            cam.Priority = 5000;
            yield return new WaitForSeconds(duration);
            cam.Priority = 0;
        }
    }
}
