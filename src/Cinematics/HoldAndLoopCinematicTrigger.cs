/*
 * Starts this object's PlayableDirector on Awake and pauses it half a second later, so the
 * cinematic waits on its opening frames. When the Player-tagged object enters the trigger,
 * playback resumes and the collider is turned off, so this happens only once. When the director
 * then stops, the loopAfter director is played.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;

namespace VeldeFen.Highwater.Cinematics
{
    [RequireComponent(typeof(Collider))]
    [RequireComponent(typeof(PlayableDirector))]
    public class HoldAndLoopCinematicTrigger : MonoBehaviour
    {
        [SerializeField] PlayableDirector loopAfter;
        
        private PlayableDirector playableDirector;
        
        private void Awake()
        {
            TryGetComponent(out playableDirector);
            playableDirector.Play();
            StartCoroutine(PauseCinematic());
        }

        private IEnumerator PauseCinematic()
        {
            yield return new WaitForSeconds(0.5f);
            playableDirector.Pause();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                // Cancels a pending pause, for the case where the player arrives within the first
                // 0.5 s, so it cannot freeze the resumed cinematic.
                StopAllCoroutines();
                // Subscribed before Play and removed in Finished, so loopAfter is started once.
                playableDirector.stopped += Finished;
                playableDirector.Play();
                
                if(TryGetComponent<Collider>(out var col))
                    col.enabled = false;
            }
        }

        private void Finished(PlayableDirector obj)
        {
            playableDirector.stopped -= Finished;
            loopAfter.Play();
        }
    }
}
