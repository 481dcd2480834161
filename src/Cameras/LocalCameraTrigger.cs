/*
 * Raises a virtual camera's priority while a tracked transform is inside a local box around this
 * object, and deactivates that camera otherwise. A coroutine re-checks every 0.1 seconds while
 * enabled. Boat-enter events record whether the character is in a boat, retarget the camera and
 * re-check at once. The land and boat flags decide in which of those states the area counts at
 * all, and Follow and LookAt are set on entry and cleared on exit when their flags allow.
 */
using System.Collections;
using System.Diagnostics;
using Cinemachine;
using VeldeFen.Highwater.Game.Characters;
using JetBrains.Annotations;
using UnityEngine;

namespace VeldeFen.Highwater.Cameras
{
    public class LocalCameraTrigger : MonoBehaviour
    {
        /// <summary>
        /// Shared by all instances; a WaitForSeconds can be yielded repeatedly, so one object
        /// serves every check.
        /// </summary>
        private static readonly WaitForSeconds _WAIT_INTERVAL = new WaitForSeconds(0.1f);

        /// <summary>
        /// Box in this object's local space; Reset makes it 2 by 1 by 2 around the origin, and the
        /// gizmo draws it in the same space.
        /// </summary>
        [SerializeField]
        private Bounds bounds;
        [SerializeField]
        private CinemachineVirtualCamera cameraToIncreasePriority;
        [SerializeField]
        private int priorityIncrease;
        [SerializeField]
        private Transform objectToTriggerCamera;
        [SerializeField]
        private bool isActiveOnLand = true;
        [SerializeField]
        private bool isActiveInBoat;
        [SerializeField]
        private bool isMainDockCamera;
        [SerializeField]
        private bool setFollowOnEnter = true;
        [SerializeField]
        private bool removeFollowOnExit = true;

        private bool wasInArea;
        /// <summary>
        /// Priority captured in Awake; entry adds priorityIncrease to this value rather than to the
        /// current one, so repeated checks never stack. With the default increase of 100, a
        /// priority of 10 becomes 110.
        /// </summary>
        private int defaultPriority;
        private bool isInBoat;

        public bool IsMainDockCamera => isMainDockCamera;

        [UsedImplicitly]
        private void Reset()
        {
            bounds = new Bounds(Vector3.zero, new Vector3(2, 1, 2));
            priorityIncrease = 100;
        }

        private void Awake()
        {
            defaultPriority = cameraToIncreasePriority.Priority;
            PlayableCharacterController.OnBoatEnter += ExplorationStateChange;
            // Starting as outside means the first check that finds the object inside counts as an
            // entry; a first check that finds it outside changes neither activation nor targets.
            wasInArea = false;
        }

        private void OnDestroy()
        {
            PlayableCharacterController.OnBoatEnter -= ExplorationStateChange;
        }

        /// <summary>
        /// Replaces the tracked transform, then applies the boat state and re-checks at once.
        /// </summary>
        public void ChangeObjectToTriggerCamera(bool inBoat, Transform characterTransform)
        {
            objectToTriggerCamera = characterTransform;
            ExplorationStateChange(inBoat, characterTransform);
        }

        private void ExplorationStateChange(bool inBoat, Transform characterTransform)
        {
            // Only fills a missing tracked object; an existing one is kept even when the event
            // names another character.
            if (objectToTriggerCamera == null)
            {
                objectToTriggerCamera = characterTransform;
            }

            // The main dock camera keeps its own targets here; any other camera aims at the
            // character right away, even before it enters the area.
            if (!isMainDockCamera)
            {
                cameraToIncreasePriority.LookAt = characterTransform;
                cameraToIncreasePriority.Follow = characterTransform;
            }
            isInBoat = inBoat;
            SetCameraPriority();
        }

        private void OnEnable()
        {
            StartCoroutine(PeriodicCharacterCheck());
        }

        private IEnumerator PeriodicCharacterCheck()
        {
            yield return _WAIT_INTERVAL;

            // Disabling this component ends the loop at its next check; OnEnable starts a fresh
            // one.
            while (enabled)
            {
                SetCameraPriority();
                yield return _WAIT_INTERVAL;
            }
        }

        private void SetCameraPriority()
        {
            bool isInDesignatedArea = IsInDesignatedArea();

            // Priority is written on every check, while activation and targets change only on
            // transitions below.
            cameraToIncreasePriority.Priority = isInDesignatedArea
                ? defaultPriority + priorityIncrease
                : defaultPriority;

            if (wasInArea != isInDesignatedArea)
            {
                if (isInDesignatedArea)
                {
                    cameraToIncreasePriority.gameObject.SetActive(true);
                    if (setFollowOnEnter)
                    {
                        cameraToIncreasePriority.Follow = objectToTriggerCamera;
                        cameraToIncreasePriority.LookAt = objectToTriggerCamera;
                    }
                }
                else
                {
                    cameraToIncreasePriority.gameObject.SetActive(false);
                    if (removeFollowOnExit)
                    {
                        cameraToIncreasePriority.Follow = null;
                        cameraToIncreasePriority.LookAt = null;
                    }
                }
            }

            wasInArea = isInDesignatedArea;
        }

        private bool IsInDesignatedArea()
        {
            // In a boat the area needs isActiveInBoat, on land it needs isActiveOnLand, and
            // without a tracked object it is always false.
            if (((!isInBoat || !isActiveInBoat) && (isInBoat || !isActiveOnLand)) || objectToTriggerCamera == null)
            {
                return false;
            }

            // Converting into local space makes the box follow this object's position, rotation
            // and scale.
            Vector3 localPos = transform.InverseTransformPoint(objectToTriggerCamera.position);

            return bounds.Contains(localPos);
        }

        [Conditional("UNITY_EDITOR")]
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.yellow;
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawWireCube(bounds.center, bounds.size);
        }
    }
}
