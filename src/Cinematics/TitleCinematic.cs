/*
 * Pauses a title cinematic 4.5 seconds after it first starts playing, then resumes it when the
 * player enters this trigger. Disabling the collider marks that the player has arrived. A pause
 * still waiting after that point then does nothing, and later entries do not call Play again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;

namespace VeldeFen.Highwater.Cinematics
{
    public class TitleCinematic : MonoBehaviour
    {
        private PlayableDirector titleCinematic;
        private Collider col;
        
        private void Start()
        {
            TryGetComponent(out titleCinematic);
            TryGetComponent(out col);
            titleCinematic.played += TitlePlayed;
        }

        private void TitlePlayed(PlayableDirector obj)
        {
            // Unsubscribes at once so that only the first play schedules the pause.
            obj.played -= TitlePlayed;
            StartCoroutine(PauseCinematic());
        }

        private IEnumerator PauseCinematic()
        {
            yield return new WaitForSeconds(4.5f);
            // If the player has already entered, the collider is off and the cinematic keeps
            // playing.
            if(col.enabled)
                titleCinematic.Pause();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                // Resumes only from a pause, so entering before the 4.5 s pause does not restart
                // playback.
                if(titleCinematic.state == PlayState.Paused)
                    titleCinematic.Play();
                
                col.enabled = false;
            }
        }
    }
}
