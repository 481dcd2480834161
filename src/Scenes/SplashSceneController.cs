/*
 * Plays the PlayableDirector on this object as a splash cinematic while the MainMenu scene loads
 * in the background. After one second of scaled time it starts the load with activation held back.
 * It waits until the director stops playing, then lets the scene activate once progress reaches
 * 0.9. The stopped handler only unsubscribes itself.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

namespace VeldeFen.Highwater.Scenes
{
    [RequireComponent(typeof(PlayableDirector))]
    public class SplashSceneController : MonoBehaviour
    {
        private PlayableDirector splashCinematic;

        private void Awake()
        {
            // RequireComponent keeps a director on the object, so the lookup finds it.
            TryGetComponent(out splashCinematic);
            splashCinematic.stopped += CinematicFinished;
            splashCinematic.Play();
            StartCoroutine(LoadMainMenu());
        }

        private void CinematicFinished(PlayableDirector obj)
        {
            obj.stopped -= CinematicFinished;
        }

        public IEnumerator LoadMainMenu()
        {
            yield return new WaitForSeconds(1f);
            Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync("MainMenu");
            asyncLoad.allowSceneActivation = false;

            // Loading continues in the background while this polls the director state each frame.
            while (splashCinematic.state == PlayState.Playing)
            {
                yield return null;
            }

            while (!asyncLoad.isDone)
            {
                // Check if the load has finished
                if (asyncLoad.progress >= 0.9f)
                {
                    // Allow the scene to be activated
                    asyncLoad.allowSceneActivation = true;
                    Time.timeScale = 1f;
                }

                yield return null;
            }
        }
    }
}
