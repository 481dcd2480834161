/*
 * Counts down a saveable launch timer from 58:33 in 0.1-second steps and reports each step through
 * OnTimerUpdate. It pauses while the game state or the result screen says it shouldn't run.
 * Falling below ten seconds ends the normal countdown and triggers the lost-launch sequence.
 * CinematicCountdown instead replaces the countdown with an unconditional final count from a given
 * time. The timer and the run flag are saved and restored through the Dialogue System save system
 * under one key.
 */
using VeldeFen.Highwater.Cinematics;
using VeldeFen.Highwater.Game.Characters;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime
{
    public class LaunchTimer : Saver
    {
        const float LAST_SECONDS = 10f;
        public Action<float> OnTimerUpdate;
        
        [SerializeField]
        private List<TransitionManager> transitionMangers;

        [SerializeField]
        private List<BaseCharacter> characters;

        [SerializeField]
        private List<CinematicPlayer> cinematics;

        [SerializeField]
        private CinematicPlayer rocketLaunchLost;

        [Header("Timer properties")]
        [SerializeField]
        private bool isRunningDuringBattle;

        [SerializeField]
        private bool isRunningDuringCinematic;

        [SerializeField]
        private bool isRunningDuringDialog;

        [SerializeField][LuaScriptWizard]
        private string onTimeExpired;
        
        private float timer;
        /// <summary>
        /// Starts false and is recomputed only on game-state and result-screen events, or restored
        /// from a save, so the countdown holds until one of those arrives.
        /// </summary>
        private bool shouldRun;

        private Coroutine countDownCoroutine;

        private bool resultScreenPresenting;

        private GameState gameState;

        private void Awake()
        {
            LevelManager.OnGameStateChange += GameStateChanged;
            UI.GameresultScreen.OnScreenPresenting += GameResultScreenPresenting;
        }
        private void OnDestroy()
        {
            LevelManager.OnGameStateChange -= GameStateChanged;
            UI.GameresultScreen.OnScreenPresenting -= GameResultScreenPresenting;
        }

        private void GameStateChanged(GameState state)
        {
            gameState = state;
            SetShouldRun();
        }

        private void GameResultScreenPresenting(bool presenting)
        {
            resultScreenPresenting = presenting;
            SetShouldRun();
        }

        private void SetShouldRun()
        {
            // Battle (including preparing), cinematic and dialog each pause the timer unless their
            // flag allows running there, and a presenting result screen pauses it too. For
            // example, in Dialog with isRunningDuringDialog off, the result is false.
            shouldRun =
                ((isRunningDuringBattle ||
                !(gameState is GameState.Battle || gameState is GameState.PreparingForBattle))
                && (isRunningDuringCinematic ||
                gameState is not GameState.Cinematic) &&
                (isRunningDuringDialog ||
                 gameState is not GameState.Dialog)) && !resultScreenPresenting;
        }    

        private void Start()
        {
            timer = 60 * 58 + 33; // 58:33

            countDownCoroutine = StartCoroutine(CountDown());
        }

        private IEnumerator CountDown()
        {

            while (enabled)
            {
                yield return new WaitForSeconds(0.1f);

                if (shouldRun)
                    timer -= 0.1f;

                // Checked even while paused, so a value restored below ten launches on the next
                // tick; no update is sent for the launching tick.
                if (timer < LAST_SECONDS)
                {
                    LaunchRocket();
                    break;
                }
                else
                {
                    OnTimerUpdate?.Invoke(timer);
                }
            }
            
        }

        public void CinematicCountdown(float startTime)
        {
            // Stopping the main countdown keeps it from launching the rocket while the final
            // seconds play.
            if(countDownCoroutine != null)
                StopCoroutine(countDownCoroutine);
            timer = startTime;

            StartCoroutine(FinalSeconds());
        }

        private IEnumerator FinalSeconds()
        {
            OnTimerUpdate?.Invoke(timer);

            // Ticks regardless of shouldRun, and ends once the timer drops below zero without
            // launching anything.
            while (enabled)
            {
                yield return new WaitForSeconds(0.1f);
                timer -= 0.1f;

                if (timer < 0)
                {
                    yield break;
                }
                else
                {
                    OnTimerUpdate?.Invoke(timer);
                }
            }

        }

        private void LaunchRocket()
        {
            // Unhooking state changes keeps later events from recomputing shouldRun; the
            // result-screen handler stays attached.
            LevelManager.OnGameStateChange -= GameStateChanged;
            foreach (var item in characters)
            {
                item.transform.parent = null;
            }

            foreach (var item in cinematics)
            {
                item.SkipCinematic();
            }
            
            foreach (var item in transitionMangers)
            {
                item.battleSystem.gameObject.SetActive(false);
            }
            
            // The Lua script is optional; a blank or whitespace-only value skips it.
            if (!string.IsNullOrWhiteSpace(onTimeExpired))
            {
                Lua.Run(onTimeExpired);
            }
            rocketLaunchLost.Play();

            shouldRun = false;
        }

        public override string key => "LaunchTimer";
        public override string RecordData()
        {
            return SaveSystem.Serialize(new Data() { timer = timer, shouldRun = shouldRun });
        }

        public override void ApplyData(string s)
        {
            Data data = SaveSystem.Deserialize<Data>(s);
            // A null result leaves the current values untouched.
            if (data == null) return;
            timer = data.timer;
            shouldRun = data.shouldRun;
        }

        [Serializable]
        public class Data
        {
            public float timer;
            public bool shouldRun;
        }
    }
}
