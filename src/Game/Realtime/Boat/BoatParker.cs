/*
 * Moves the boat into a parking spot when BoatParkingPosition raises its static OnPark event,
 * which every BoatParker subscribes to. The coroutine snaps the boat to the entry point facing the
 * park point, waits two physics steps and turns on parking mode. It then feeds half forward
 * throttle each physics step until the boat is within STOP_DISTANCE horizontally, releases the
 * throttle, lets it coast for 2.8 s, and ends parking with a full stop.
 */
using System.Collections;
using VeldeFen.Library.Utils;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime.Boat
{
    [RequireComponent(typeof(BoatController))]
    public class BoatParker : MonoBehaviour
    {
        private BoatController boat;
        /// <summary>
        /// BoatParkingPosition also uses it to keep the entry point at least this far out, so the
        /// approach loop has distance to cover.
        /// </summary>
        public const int STOP_DISTANCE = 16;

        private void Awake()
        {
            TryGetComponent(out boat);
            BoatParkingPosition.OnPark += ParkSlowly;
        }

        private void OnDestroy()
        {
            BoatParkingPosition.OnPark -= ParkSlowly;
        }

        private void ParkSlowly(Vector3 entryPosition, Vector3 parkPosition, bool isSilent)
        {
            StartCoroutine(Park(entryPosition, parkPosition, isSilent));
        }

        private IEnumerator Park(Vector3 entryP, Vector3 parkP, bool isSilent)
        {
            boat.Stop();
            transform.position = entryP;
            transform.forward = (parkP - entryP).normalized;
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
            boat.Parking(true, isSilent);

            while (!GeometryUtils.AreCloseEnoughHorizontally(parkP, transform.position, STOP_DISTANCE))
            {
                boat.ParkingMove(Vector2.up * 0.5f);
                yield return new WaitForFixedUpdate();
            }

            boat.ParkingMove(Vector2.zero);

            yield return new WaitForSeconds(2.8f); 

            boat.Parking(false, isSilent);
            boat.Stop();
        }
    }
}
