/*
 * Open, non-looping Cinemachine path through local-space waypoints, with position given in path
 * units from 0 to waypoint count minus 1. Smooth Bezier control points are computed lazily from
 * the waypoints and cached until InvalidateDistanceCache clears them. Each evaluation first maps a
 * position to a pair of neighbouring waypoints and a fraction between them, then returns
 * world-space results through the object's transform.
 */
using System;
using Cinemachine;
using Cinemachine.Utility;
using UnityEngine;

namespace VeldeFen.Highwater.Cinematics
{
    public class CustomPath : CinemachinePathBase
    {
        public Vector3[] wayPoints = new Vector3[0];

        /// <summary>
        /// Cached per-segment Bezier handles; null or a wrong length means they are rebuilt on the
        /// next evaluation.
        /// </summary>
        private Vector3[] controlPoints1;
        private Vector3[] controlPoints2;

        public override float MinPos => 0;
        /// <summary>
        /// Example: 4 waypoints give a range of 0..3; with 0 or 1 waypoint the range is just 0.
        /// </summary>
        public override float MaxPos => Math.Max(wayPoints.Length - 1, 0);
        public override bool Looped => false;
        public override int DistanceCacheSampleStepsPerSegment => m_Resolution;

        /// <summary>
        /// Runs after inspector edits so that moved waypoints are not evaluated with stale control
        /// points.
        /// </summary>
        private void OnValidate()
        {
            InvalidateDistanceCache();
        }

        private void Reset()
        {
            // Default path is two points 10 units apart along local z.
            wayPoints = new[] { new Vector3(0, 0, -5), new Vector3(0, 0, 5) };
            m_Appearance = new Appearance();
            InvalidateDistanceCache();
        }

        public override void InvalidateDistanceCache()
        {
            base.InvalidateDistanceCache();
            // The cache check in UpdateControlPoints only compares lengths, so moving a waypoint
            // without calling this leaves the old handles in place.
            controlPoints1 = null;
            controlPoints2 = null;
        }

        public override Vector3 EvaluatePosition(float pos)
        {
            // With no waypoints, this returns the object's own world position.
            var localPos = Vector3.zero;
            
            if (wayPoints.Length != 0)
            {
                UpdateControlPoints();
                pos = GetBoundingIndices(pos, out var indexA, out var indexB);
                if (indexA == indexB)
                    localPos = wayPoints[indexA];
                else
                    localPos = SplineHelpers.Bezier3(
                        pos - indexA,
                        wayPoints[indexA], controlPoints1[indexA],
                        controlPoints2[indexA], wayPoints[indexB]);
            }

            return transform.TransformPoint(localPos);
        }
        
        public override Vector3 EvaluateTangent(float pos)
        {
            var localTangent = transform.rotation * Vector3.forward;
            
            if (wayPoints.Length > 1)
            {
                UpdateControlPoints();
                pos = GetBoundingIndices(pos, out var indexA, out var indexB);
                if (!Looped && indexA == wayPoints.Length - 1)
                    indexA--;
                localTangent = SplineHelpers.BezierTangent3(
                    pos - indexA,
                    wayPoints[indexA], controlPoints1[indexA],
                    controlPoints2[indexA], wayPoints[indexB]);
            }

            return transform.TransformDirection(localTangent);
        }

        /// <summary>
        /// Returns a world rotation that faces along the tangent with the path object's up; with no
        /// waypoints or a near-zero tangent it returns the object's rotation.
        /// </summary>
        public override Quaternion EvaluateOrientation(float pos)
        {
            var localRot = transform.rotation;
            
            if (wayPoints.Length != 0)
            {
                pos = GetBoundingIndices(pos, out var indexA, out var indexB);
                if (indexA != indexB)
                    UpdateControlPoints();
                var tangent = EvaluateTangent(pos);
                if (!tangent.AlmostZero())
                {
                    var up = transform.rotation * Vector3.up;
                    localRot = Quaternion.LookRotation(tangent, up);
                }
            }

            return localRot;
        }

        /// <summary>
        /// Returns the position brought into range and outputs the segment around it. Example with
        /// 4 points: 1.25 gives A=1, B=2 and t=0.25. At 3, B would be 4, so both step back to A=2,
        /// B=3, and t=1 lands on the last waypoint.
        /// </summary>
        private float GetBoundingIndices(float pos, out int indexA, out int indexB)
        {
            pos = StandardizePos(pos);
            var numKeys = wayPoints.Length;
            if (numKeys < 2)
                indexA = indexB = 0;
            else
            {
                indexA = Mathf.FloorToInt(pos);
                if (indexA >= numKeys)
                {
                    pos -= MaxPos;
                    indexA = 0;
                }

                indexB = indexA + 1;
                if (indexB == numKeys)
                {
                    // Looped is always false on this path, so the last segment is reused rather
                    // than wrapped.
                    if (Looped)
                        indexB = 0;
                    else
                    {
                        --indexB;
                        --indexA;
                    }
                }
            }

            return pos;
        }

        private void UpdateControlPoints()
        {
            var numKeys = wayPoints?.Length ?? 0;
            // Rebuilds only when there are at least two waypoints and the cached arrays are
            // missing or sized differently.
            if (numKeys <= 1 || (controlPoints1 != null && controlPoints1.Length == numKeys && controlPoints2 != null && controlPoints2.Length == numKeys))
                return;
            // Converted to Vector4 because that is what SplineHelpers.ComputeSmoothControlPoints
            // takes; only xyz are copied back.
            var knots = new Vector4[numKeys];
            var cp1 = new Vector4[numKeys];
            var cp2 = new Vector4[numKeys];
            for (var i = 0; i < numKeys; ++i)
                knots[i] = wayPoints[i];
            SplineHelpers.ComputeSmoothControlPoints(ref knots, ref cp1, ref cp2);
            controlPoints1 = new Vector3[numKeys];
            controlPoints2 = new Vector3[numKeys];
            for (var i = 0; i < numKeys; ++i)
            {
                controlPoints1[i] = cp1[i];
                controlPoints2[i] = cp2[i];
            }
        }
    }
}
