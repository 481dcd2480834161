/*
 * Moves a flock transform along a Cinemachine path by distance, at flockSpeed units per second in
 * FixedUpdate, taking both position and orientation from the path. When the travelled distance
 * reaches the path length, it restarts from zero and re-randomises which birds are shown.
 */
using Cinemachine;
using UnityEngine;

namespace VeldeFen.Highwater.Game.World
{
    public class FlockOfBirds : MonoBehaviour
    {
        [SerializeField] private GameObject[] birds;
        [SerializeField] private float flockSpeed;

        [SerializeField, Space] private CinemachinePathBase path;
        /// <summary>
        /// Distance travelled so far; because it is serialized, it also sets the starting point on
        /// the path.
        /// </summary>
        [SerializeField] private float traveledPath;

        private void Start()
        {
            PrepareBirds();
        }

        private void FixedUpdate()
        {
            traveledPath += (flockSpeed * Time.fixedDeltaTime);
            transform.position = path.EvaluatePositionAtUnit(traveledPath, CinemachinePathBase.PositionUnits.Distance);
            transform.rotation = path.EvaluateOrientationAtUnit(traveledPath, CinemachinePathBase.PositionUnits.Distance);
            ResetPathIfEndReached();
        }

        private void ResetPathIfEndReached()
        {
            if (traveledPath < path.PathLength)
            {
                return;
            }

            traveledPath = 0f;
            PrepareBirds();
        }

        private void PrepareBirds()
        {
            foreach (var bird in birds)
            {
                bird.SetActive(true);
            }

            // Random.Range(3, 7) is re-evaluated at every loop test, so the number of passes
            // varies. Picks can also repeat, so fewer birds than passes may end up hidden.
            for (int i = 0; i < Random.Range(3, 7); i++)
            {
                birds[Random.Range(0, birds.Length)].SetActive(false);
            }
        }
    }
}
