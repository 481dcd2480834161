/*
 * Gives an object that has a StudioEventEmitter but no collider a trigger sphere whose world-space
 * radius matches the emitter's OverrideMaxDistance. It runs once in Start and adds nothing if any
 * Collider is already attached.
 */
using FMODUnity;
using UnityEngine;

namespace VeldeFen.Highwater.Sound
{
    public class AddColliderOnStartFmod : MonoBehaviour
    {
        void Start()
        {
            if (TryGetComponent<Collider>(out var _))
            {
                return;
            }

            if (TryGetComponent<StudioEventEmitter>(out StudioEventEmitter studioEventEmitter))
            {
                Vector3 object_scale = transform.lossyScale;
                float scale = object_scale.x;
                if (object_scale.y > scale)
                    scale = object_scale.y;
                if (object_scale.z > scale)
                    scale = object_scale.z;
                // A SphereCollider's radius is scaled by the largest lossy-scale axis, so dividing
                // by that axis keeps the world radius equal to the distance. For example, distance
                // 20 at scale (2, 4, 1) gives a local radius of 5.
                float radius = studioEventEmitter.OverrideMaxDistance / scale;

                var sphereCollider = gameObject.AddComponent<SphereCollider>();
                sphereCollider.isTrigger = true;
                sphereCollider.radius = radius;
            }
        }
    }
}
