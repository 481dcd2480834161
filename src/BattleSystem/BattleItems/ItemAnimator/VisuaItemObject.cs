/*
 * Sits on a weapon's visual prefab and carries what the battle code needs to animate and fire it:
 * per-index animation overrides, a turn clip, a bullet or hook trail, and effect prefabs.
 * VisualItemGenerator spawns it inactive, and callers read the getters and call EnableEffect to
 * show effects. Reset brings the bullet and hook back to their resting state. While ignoreRotation
 * is set, Update pins the object's world rotation every frame.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator
{
    public class VisuaItemObject : MonoBehaviour
    {
        /// <summary>
        /// GetAnimation searches this list by AnimationIndex, and the first entry with a matching
        /// index wins.
        /// </summary>
        [SerializeField]
        private List<AnimatorOverrideParameters> animations = new List<AnimatorOverrideParameters>();

        [SerializeField]
        private bool isOneHanded = true;

        [SerializeField]
        private AnimationClip turnAnimationOverride;

        [SerializeField]
        private Transform bullet;

        [SerializeField]
        private BulletLineRendererTrail hook;

        [SerializeField]
        private GameObject effect;

        [SerializeField]
        private GameObject effectOnOwner;

        [SerializeField]
        private GameObject effectOnOwnerRobot;

        [SerializeField]
        private GameObject effectOnTarget;

        [SerializeField]
        private GameObject effectOnTargetRobot;

        /// <summary>
        /// While this is true, Update sets the world rotation to identity every frame, which
        /// cancels any rotation inherited from the parent.
        /// </summary>
        [SerializeField]
        private bool ignoreRotation;

        [SerializeField]
        private float bulletSpeed;

        private void Start()
        {
            // The hook trail starts disabled, and Reset disables it again.
            if(hook != null)
            {
                hook.enabled = false;
            }
        }

        private void OnEnable()
        {
            // Hides the in-place effect each time the object is enabled, so an earlier activation
            // does not carry over.
            if(effect != null)
            {
                effect.gameObject.SetActive(false);
            }
        }

        public AnimatorOverrideParameters GetAnimation(AnimationIndex index)
        {
            var parameter = animations.Find(E => E.animationIndex == index);
            return parameter;
        }

        public AnimationClip GetTurnAnimationClip()
        {
            return turnAnimationOverride;
        }

        public Transform GetBullet()
        {
            return bullet;
        }

        public BulletLineRendererTrail GetHook()
        {
            return hook;
        }

        public float GetBulletSpeed()
        {
            return bulletSpeed;
        }

        public bool IsOneHanded
        {
            get
            {
                return isOneHanded;
            }
        }

        /// <summary>
        /// Only a bullet with no hook is reparented. Because worldPositionStays is false, it keeps
        /// its local position, rotation and scale values, which now apply relative to this object.
        /// </summary>
        public void Reset()
        {
            if(bullet != null && hook == null)
            {
                bullet.SetParent(transform, false);
            }

            if(hook != null)
            {
                hook.enabled = false;
            }
        }

        private void Update()
        {
            if (ignoreRotation)
            {
                transform.rotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// The id picks the effect. 0 toggles the built-in effect object. 1 spawns a copy of the
        /// owner effect under parent. 2 spawns a copy of the target effect under parent and turns
        /// it to face origin. When isRobot is true and a robot variant is set, that variant is used
        /// instead. Any other id, or a missing prefab for the chosen id, returns null.
        /// </summary>
        public GameObject EnableEffect(bool active, bool isRobot = false, int id = 0, Transform parent = null, Transform origin = null)
        {
            if(id == 0 && effect != null)
            {
                // Switching off first means a call with true on an already active effect still
                // goes through a full disable and enable cycle.
                effect.SetActive(false);
                effect.SetActive(active);

                return effect;
            }
            else if(id == 1 && effectOnOwner != null)
            {
                GameObject go = effectOnOwner;
                if(isRobot && effectOnOwnerRobot != null)
                {
                    go = effectOnOwnerRobot;
                }
                // The spawned copy is handed to the caller, and nothing here keeps or destroys it.
                GameObject particle = GameObject.Instantiate(go);
                // SetParent keeps the world position, so the local angles and position are zeroed
                // next to snap the copy onto the parent's origin.
                particle.transform.SetParent(parent);
                particle.transform.localEulerAngles = Vector3.zero;
                particle.transform.localPosition = Vector3.zero;
                particle.gameObject.SetActive(true);

                return particle;

            }
            else if(id == 2 && effectOnTarget != null)
            {
                GameObject go = effectOnTarget;
                if (isRobot && effectOnTargetRobot != null)
                {
                    go = effectOnTargetRobot;
                }
                GameObject particle = GameObject.Instantiate(go);
                particle.transform.SetParent(parent);
                particle.transform.localEulerAngles = Vector3.zero;
                particle.transform.localPosition = Vector3.zero;
                particle.gameObject.SetActive(true);
                // Points the copy's forward axis at origin, using world up.
                particle.transform.LookAt(origin, Vector3.up);

                return particle;
            }

            return null;
        }

        public void SetIgnoreRotation(bool ignore)
        {
            ignoreRotation = ignore;
        }
    }
}
