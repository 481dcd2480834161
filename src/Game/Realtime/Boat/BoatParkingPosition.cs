/*
 * Holds an entry point and a park point in this object's local space. When ParkSlowly is called,
 * it broadcasts both in world space through the static OnPark event that BoatParker handles. Start
 * pins both to a local height of -0.1 and pushes a too-close entry point out to STOP_DISTANCE
 * along the same line.
 */
using System;
using System.Diagnostics;
using VeldeFen.Library.Utils;
using JetBrains.Annotations;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime.Boat
{
    public class BoatParkingPosition : MonoBehaviour
    {
        [SerializeField] private Vector3 parkPosition;
        [SerializeField] private Vector3 entryPosition;
        [SerializeField] private bool isSilent = false;

        public static event Action<Vector3, Vector3, bool> OnPark;

        private void Start()
        {
            entryPosition.y = -0.1f;
            parkPosition.y = -0.1f;

            if (GeometryUtils.AreCloseEnough(parkPosition, entryPosition, BoatParker.STOP_DISTANCE))
            {
                // For example, park (0, -0.1, 0) and entry (0, -0.1, 5) give a new entry at (0,
                // -0.1, 16).
                entryPosition = parkPosition + (entryPosition - parkPosition).normalized * BoatParker.STOP_DISTANCE;
            }
        }

        /// <summary>
        /// The points are converted with the transform as it is at call time.
        /// </summary>
        [UsedImplicitly]
        public void ParkSlowly() 
            => OnPark?.Invoke(transform.TransformPoint(entryPosition), transform.TransformPoint(parkPosition), isSilent);

        [Conditional("UNITY_EDITOR")]
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.yellow;
            // Gizmos are drawn in local space to match the stored points.
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawSphere(parkPosition, 0.1f);
            Gizmos.DrawSphere(entryPosition, 0.1f);
            Gizmos.color = Color.red;
            Gizmos.DrawLine(parkPosition, entryPosition);
            
        }
    }
}
