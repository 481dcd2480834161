/*
 * Keeps a timeline from leaving lasting changes. When this object's PlayableDirector starts, the
 * listed transforms and the active flags of the listed parent constraints are recorded. When the
 * director stops, they are written back. Resuming after a pause does not take a new snapshot, so
 * stop always restores the state from before the first play.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace VeldeFen.Highwater.Cinematics
{
    [RequireComponent(typeof(PlayableDirector))]
    public class StatePreserver : MonoBehaviour
    {
        /// <summary>
        /// World position and rotation are recorded, together with local scale.
        /// </summary>
        [SerializeField] List<Transform> preserveLocations;
        private PreserveLocation[] preserveLocationsData;
        
        [SerializeField] List<ParentConstraint> preserverParentConstraints;
        /// <summary>
        /// Index i matches preserverParentConstraints[i], so neither list may change size between
        /// play and stop.
        /// </summary>
        private bool[] parentConstraintActive;
        
        private PlayableDirector playableDirector;
        /// <summary>
        /// Set by a pause, so that the following play event is treated as a resume.
        /// </summary>
        private bool paused;
        
        private void Awake()
        {
            playableDirector = GetComponent<PlayableDirector>();
            playableDirector.played += PlayStarted;
            playableDirector.paused += PlayPaused;
            playableDirector.stopped += PlayStopped;
        }

        /// <summary>
        /// Unsubscribes from the director's events when this component is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            playableDirector.played -= PlayStarted;
            playableDirector.paused -= PlayPaused;
            playableDirector.stopped -= PlayStopped;
        }

        private void PlayStarted(PlayableDirector obj)
        {
            if (paused)
            {
                paused = false;
                return;
            }
            
            preserveLocationsData = new PreserveLocation[preserveLocations.Count];
            for (var index = 0; index < preserveLocations.Count; index++)
            {
                var t = preserveLocations[index];
                var data = new PreserveLocation()
                {
                    position = t.position,
                    rotation = t.rotation,
                    scale = t.localScale
                };
                preserveLocationsData[index] = data;
            }

            parentConstraintActive = new bool[preserverParentConstraints.Count];
            for (var index = 0; index < preserverParentConstraints.Count; index++)
            {
                var t = preserverParentConstraints[index];
                parentConstraintActive[index] = t.constraintActive;
            }
        }

        private void PlayPaused(PlayableDirector obj)
        {
            paused = true;
        }

        /// <summary>
        /// Relies on PlayStarted having filled both arrays; constraint flags are restored before
        /// the transforms.
        /// </summary>
        private void PlayStopped(PlayableDirector obj)
        {
            for (var index = 0; index < preserverParentConstraints.Count; index++)
            {
                var t = preserverParentConstraints[index];
                t.constraintActive = parentConstraintActive[index];
            }
            
            for (var index = 0; index < preserveLocations.Count; index++)
            {
                var t = preserveLocations[index];
                t.position = preserveLocationsData[index].position;
                t.rotation = preserveLocationsData[index].rotation;
                t.localScale = preserveLocationsData[index].scale;
            }
        }
        
        /// <summary>
        /// Mutable snapshot of one transform, stored by index alongside preserveLocations.
        /// </summary>
        private class PreserveLocation
        {
            public Vector3 position;
            public Quaternion rotation;
            public Vector3 scale;
        }
    }
}
