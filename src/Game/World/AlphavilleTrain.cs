/*
 * Shuttles a train transform back and forth between two station transforms in fixed-update steps.
 * Each leg is eased with SmoothStep, and the train pauses seven seconds at each end. A leg lasts
 * 1/timeScale seconds of fixed time, so the default 0.5 gives two-second trips.
 */
using System.Collections;
using UnityEngine;

namespace VeldeFen.Highwater.Game.World
{
    public class AlphavilleTrain : MonoBehaviour
    {
        private static readonly WaitForFixedUpdate _WAIT_FOR_FIXED_UPDATE = new WaitForFixedUpdate();
        private static readonly WaitForSeconds _WAIT_ON_STATION = new WaitForSeconds(7);

        [SerializeField] private Transform train;
        [SerializeField] private Transform firstStation;
        [SerializeField] private Transform lastStation;
        [SerializeField] private float timeScale = 0.5f;

        private void OnEnable()
        {
            StartCoroutine(MoveTrain());
        }

        private IEnumerator MoveTrain()
        {
            // Checked once per round trip, so a disabled component finishes its current round trip
            // before the coroutine exits.
            while (enabled)
            {
                train.position = firstStation.position;
                float t = 0f;
                while (t < 1f)
                {
                    yield return _WAIT_FOR_FIXED_UPDATE;
                    t += (Time.fixedDeltaTime * timeScale);
                    // Station positions are read on every step, so stations that move are followed
                    // during the leg.
                    train.position = Vector3.Lerp(firstStation.position, lastStation.position, Mathf.SmoothStep(0f, 1f, t));
                }
                // Snaps exactly onto the station once t has reached 1.
                train.position = lastStation.position;
                yield return _WAIT_ON_STATION;
                t = 0;
                while (t < 1f)
                {
                    yield return _WAIT_FOR_FIXED_UPDATE;
                    t += (Time.fixedDeltaTime * timeScale);
                    train.position = Vector3.Lerp(lastStation.position, firstStation.position, Mathf.SmoothStep(0f, 1f, t));
                }
                train.position = firstStation.position;
                yield return _WAIT_ON_STATION;
            }
        }
    }
}
