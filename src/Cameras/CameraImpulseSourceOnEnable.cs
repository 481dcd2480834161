/*
 * Fires a Cinemachine impulse with the set force each time the object is enabled, only while the
 * camera shake setting is on.
 */
using Cinemachine;
using VeldeFen.Highwater.UI.Settings;
using UnityEngine;

namespace VeldeFen.Highwater.Cameras
{
    public class CameraImpulseSourceOnEnable : MonoBehaviour
    {
        [SerializeField]
        private CinemachineImpulseSource impulseSource;
        [Range(.1f,20)]
        [SerializeField]
        private float force;

        private void OnEnable()
        {
            if (SettingsValues.GetCameraShakeEnabled())
            {
                impulseSource.GenerateImpulseWithForce(force);
            }
        }
    }
}
