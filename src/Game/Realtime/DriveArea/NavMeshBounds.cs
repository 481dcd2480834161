/*
 * Keeps a tracked boat inside a set of drive areas and remembers where it was recently safe.
 * DriveArea tests a point against a circle of radius Width or against the local-space box
 * BoundingArea. LevelBounds polls once a second from a coroutine. When the tracked transform lies
 * outside every area, it raises OutOfBounds and can start a dialog. When the boat is inside and
 * passes the checks, its pose goes into five-slot ring buffers. Start reads TrackedObject when any
 * areas are set, so SetTracking has to have run before it.
 */
using System.Collections;
using VeldeFen.Highwater.Game.Realtime.Boat;
using VeldeFen.Highwater.UI.Dialog;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.AI;
using System.Collections.Generic;

namespace VeldeFen.Highwater.Game.Realtime.DriveArea
{
    /// <summary>
    /// One area of a level; Shape picks which of the two tests and which closest-point rule apply.
    /// </summary>
    public class DriveArea : MonoBehaviour
    {
        [SerializeField] public AreaShape Shape;
        [SerializeField, HideInInspector] public LevelBounds LevelBounds;
        [SerializeField, HideInInspector] public float Width;
        [SerializeField, HideInInspector] public float Length;
        /// <summary>
        /// Held in the transform's local space: both methods convert the query point with
        /// InverseTransformPoint before using it.
        /// </summary>
        public Bounds BoundingArea;

        public bool IsInArea(Vector3 position)
        {
            if (Shape == AreaShape.Circle)
            {
                // World-space distance, so Width is a radius in world units and the transform's
                // scale is ignored; the test is inclusive, e.g. centre origin, Width 10, position
                // (6,0,8) is at distance 10 and counts as inside.
                return Vector3.Distance(position, transform.position) <= Width;
            }

            // Every shape other than Circle falls through to the box test.
            return BoundingArea.Contains(transform.InverseTransformPoint(position));
        }

        public Vector3 GetClosestPoint(Vector3 position)
        {
            if (Shape == AreaShape.Square)
            {
                return transform.TransformPoint(BoundingArea.ClosestPoint(transform.InverseTransformPoint(position)));
            }

            // Every shape other than Square projects onto a sphere of radius Width in local space,
            // so points inside are pushed out to the rim, e.g. local (3,0,4) with Width 10 gives
            // (6,0,8); a point at the exact centre normalises to zero and returns the transform
            // origin.
            return transform.TransformPoint(transform.InverseTransformPoint(position).normalized * Width);
        }
    }

    public class LevelBounds : MonoBehaviour
    {
        [SerializeField]
        public List<DriveArea> areas;

        [SerializeField] private FlavourDialogResponder outOfBoundsDialog;
        
        public event System.Action OutOfBounds;

        public bool InReturnManoeuvre
        {
            get;
            set;
        }

        /// <summary>
        /// Five-slot ring buffers written in step; safeIndex is the next slot to overwrite, so it
        /// also holds the oldest sample.
        /// </summary>
        private readonly Vector3[] safeLocations = new Vector3[5];
        private readonly Vector3[] safeDirections = new Vector3[5];
        private bool isOutOfBoundsDialogNotNull;

        private Transform TrackedObject { get; set; }
        private BoatController Boat { get; set; }

        /// <summary>
        /// Reads the slot after safeIndex, the second-oldest of five, not the latest sample: with
        /// safeIndex 2 the write order was 3,4,0,1 and this returns slot 3.
        /// </summary>
        public Vector3 LastKnowSafePosition => safeLocations[(safeIndex + 1) % safeLocations.Length];
        public Vector3 LastKnowSafeDirection => safeDirections[(safeIndex + 1) % safeDirections.Length];

        /// <summary>
        /// One cached wait instance reused by every loop iteration and every LevelBounds.
        /// </summary>
        private static readonly WaitForSeconds _AREA_CHECK_WAIT_INTERVAL = new WaitForSeconds(1f);

        int safeIndex;

        private void Start()
        {
            // With no areas, no polling starts and the buffers keep their default zero vectors.
            if (areas.Count > 0)
            {
                isOutOfBoundsDialogNotNull = outOfBoundsDialog != null;
                StartCoroutine(CheckInArea());


                // Seeds every slot with the current pose, so LastKnowSafePosition and
                // LastKnowSafeDirection return a real pose before any sample is taken.
                for (int i = 0; i < safeLocations.Length; i++)
                {
                    safeLocations[i] = TrackedObject.position;
                    safeDirections[i] = TrackedObject.forward;
                }
            }
        }

        private IEnumerator CheckInArea()
        {
            // The loop ends the first time it finds the component disabled; Start runs only once,
            // so enabling the component again does not restart polling.
            while (enabled)
            {
                yield return _AREA_CHECK_WAIT_INTERVAL;

                if (!CheckIfInBounds())
                {
                    // No out-of-bounds event or dialog is raised during a return manoeuvre or
                    // outside the Realtime state.
                    if (!InReturnManoeuvre && LevelManager.CurrentGameState == GameState.Realtime)
                    {
                        OutOfBounds?.Invoke();
            
                        if (isOutOfBoundsDialogNotNull)
                        {
                            outOfBoundsDialog.StartDialogManually();
                        }
                    }
                }
                else
                {
                    if (!InReturnManoeuvre && LevelManager.CurrentGameState == GameState.Realtime)
                    {
                        // Poses taken while the boat is stuck or teleporting are never recorded.
                        if (!Boat.IsStuck() && !Boat.IsTeleporting)
                        {
                            // A sample is stored only below y 0 and only when all four ground
                            // probes in CheckPosition come back clear.
                            if (TrackedObject.position.y < 0f && IsCurrentLocationSafe())
                            {
                                safeLocations[safeIndex] = TrackedObject.position;
                                safeDirections[safeIndex] = TrackedObject.forward;

                                // Advances and wraps, e.g. 4 becomes 5 and then resets to 0.
                                safeIndex++;
                                if (safeIndex >= safeLocations.Length)
                                {
                                    safeIndex = 0;
                                }
                            }
                        }
                    }
                }
            }
        }

        private bool IsCurrentLocationSafe()
        {
            return CheckPosition(TrackedObject.position, TrackedObject.forward, TrackedObject.right);
        }

        /// <summary>
        /// Flattens forward and right, lifts the point to y 5 and casts four downward segments. The
        /// side pair starts one unit right and left of the point and reaches y -1. The other pair
        /// starts five units ahead, one unit right and left, and reaches y 0. The position counts
        /// as safe only when none of the segments hits the mask.
        /// </summary>
        private bool CheckPosition(Vector3 position, Vector3 forward, Vector3 right)
        {
            forward.y = 0;
            forward.Normalize();
            right.y = 0;
            right.Normalize();
            position.y = 5f;
            Vector3 rightRayStart = position + right;
            Vector3 leftRayStart = position - right;
            Vector3 forwardRayStart = position + 5f*forward + right;
            Vector3 backRayStart = position + 5f*forward - right;

            int waterLayer = 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("HasReflection");

            return !Physics.Linecast(rightRayStart, rightRayStart + Vector3.down * 6f, waterLayer) &&
                   !Physics.Linecast(leftRayStart, leftRayStart + Vector3.down * 6f, waterLayer) &&
                   !Physics.Linecast(forwardRayStart, forwardRayStart + Vector3.down * 5f, waterLayer) &&
                   !Physics.Linecast(backRayStart, backRayStart + Vector3.down * 5f, waterLayer);

        }

        /// <summary>
        /// True as soon as any area contains the tracked position; an empty list gives false.
        /// </summary>
        public bool CheckIfInBounds()
        {
            for (int i = 0; i < areas.Count; i++)
            {
                if (areas[i].IsInArea(TrackedObject.position)) return true;
            }

            return false;
        }
        
        /// <summary>
        /// Nearest candidate by squared distance across all areas; it indexes areas[0], so at least
        /// one area is required, and ties keep the earlier area.
        /// </summary>
        public Vector3 GetClosestPoint(Vector3 position)
        {
            Vector3 closestPoint = areas[0].GetClosestPoint(position);
            float sqrDistance = (closestPoint - position).sqrMagnitude;

            for (int i = 1; i < areas.Count; i++)
            {
                Vector3 point = areas[i].GetClosestPoint(position);
                float distance = (point - position).sqrMagnitude;
                if (distance < sqrDistance)
                {
                    closestPoint = point;
                    sqrDistance = distance;
                }
            }

            return closestPoint;
        }

        /// <summary>
        /// Stores both the transform and the controller and registers this bounds back with the
        /// boat through SetBounds.
        /// </summary>
        public void SetTracking(BoatController boatController)
        {
            TrackedObject = boatController.transform;

            Boat = boatController;

            Boat.SetBounds(this);
        }
    }
}
