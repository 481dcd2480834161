/*
 * Loads a scene asynchronously behind a transition. It stops any dialogue, raises
 * ShowTransition(true) and waits half a second of real time. It then starts the scene load with
 * activation held back and begins loading that scene's FMOD banks from banksMap. After an optional
 * one-second wait, it waits for the banks and their sample data. It lets the scene activate once
 * load progress reaches 0.9. It also listens to TransitionManager.ReloadBattle and reloads saved
 * data through SaveSystemValues without the extra delay.
 */
using System;
using System.Collections;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.Sound.Banks;
using VeldeFen.Library.Utils;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace VeldeFen.Highwater.Scenes
{
    [Serializable]
    public class SceneLoadEvent : UnityEngine.Events.UnityEvent<string> { }

    public class SceneLoader : MonoBehaviour
    {
        public static event System.Action<bool> ShowTransition;
        [SerializeField] private BanksMap banksMap;

        public BanksMap BanksMap => banksMap;

        /// <summary>
        /// Adds a one-second real-time wait to each load while true.
        /// </summary>
        [SerializeField] private bool simulateLoadDelay = true;

        public bool SimulateLoadDelay
        {
            get => simulateLoadDelay;
            set => simulateLoadDelay = value;
        }

        private void Start()
        {
            // Subscribed in Start and removed in OnDestroy, so the static event does not keep
            // calling a destroyed loader.
            TransitionManager.ReloadBattle += ReloadBattle;
        }

        private void OnDestroy()
        {
            TransitionManager.ReloadBattle -= ReloadBattle;
        }

        private void ReloadBattle()
        {
            // Stays false for the rest of this loader's life, so later loads also skip the delay.
            simulateLoadDelay = false;
            ShowTransition?.Invoke(true);
            SaveSystemValues.LoadGame(0);
        }

        public void LoadScene(string name)
        {
            // The coroutine runs on this component, so destroying it stops the load loop.
            StartCoroutine(LoadSceneAsync(name));
        }

        public IEnumerator LoadSceneAsync(string sceneName)
        {
            DialogueManager.StopConversation();
            ShowTransition?.Invoke(true);

            // Wait for transition to finish
            yield return new WaitForSecondsRealtime(0.5f);

            // Lower background priority lets Unity spend less time per frame on the load, at the
            // cost of a slower load.
            Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName);
            // Holding activation keeps progress at 0.9 and isDone false until it is allowed.
            asyncLoad.allowSceneActivation = false;
            AudioResourceManager.StartLoadingBanks(sceneName, banksMap);

            if (simulateLoadDelay)
            {
                yield return new WaitForSecondsRealtime(1f);
            }

            // Banks are awaited before the scene may activate, so the new scene starts with its
            // audio ready.
            yield return StartCoroutine(AudioResourceManager.WaitForBanksToLoad());

            while (!asyncLoad.isDone)
            {
                // Check if the load has finished
                if (asyncLoad.progress >= 0.9f)
                {
                    // Allow the scene to be activated
                    asyncLoad.allowSceneActivation = true;
                    // Resets time scale so the new scene starts unpaused; the real-time waits
                    // above still work if it was 0.
                    Time.timeScale = 1f;
                }

                yield return null;
            }
        }
    }
}
