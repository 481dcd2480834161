/*
 * Moves a train from the first station to the last at constant speed in fixed-update steps. It
 * waits waitOnStation seconds, then jumps back to the first station and repeats while the
 * component stays enabled. A trip lasts 1/timeScale seconds, for example 2 s at the default 0.5.
 */
using System.Collections;
using UnityEngine;

namespace VeldeFen.Highwater.Game.World
{
    public class AlphavilleTrainOneWay : MonoBehaviour
    {
        private static readonly WaitForFixedUpdate _WAIT_FOR_FIXED_UPDATE = new WaitForFixedUpdate();

        [SerializeField] private Transform train;
        [SerializeField] private Transform firstStation;
        [SerializeField] private Transform lastStation;
        [SerializeField] private float timeScale = 0.5f;
        [SerializeField] private float waitOnStation;

        private void OnEnable()
        {
            StartCoroutine(MoveTrain());
        }

        private IEnumerator MoveTrain()
        {
            while (enabled)
            {
                train.position = firstStation.position;
                float t = 0f;
                while (t < 1f)
                {
                    yield return _WAIT_FOR_FIXED_UPDATE;
                    t += (Time.fixedDeltaTime * timeScale);
                    // Linear interpolation with no easing; Vector3.Lerp clamps t, so a last step
                    // past 1 still ends at the last station.
                    train.position = Vector3.Lerp(firstStation.position, lastStation.position, t);
                }
                train.position = lastStation.position;
                // A new WaitForSeconds is built each loop because waitOnStation is an inspector
                // value.
                yield return new WaitForSeconds(waitOnStation);
            }
        }
    }
}
