using System;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Inputs;
using UnityEngine;
using UnityEngine.Playables;

namespace VeldeFen.Highwater.Cinematics
{
    /// <summary>
    /// Plays its director and tells the game when the cinematic starts, can be skipped and ends.
    /// </summary>
    [RequireComponent(typeof(PlayableDirector))]
    public class CinematicPlayer : MonoBehaviour
    {
        [SerializeField] private PlayableDirector director;
        [SerializeField] private bool stopsGameplay = true;
        [SerializeField] private bool keepRadioPlaying;
        [SerializeField] private bool skipAllowed;
        [SerializeField] private bool playOnAwake;

        public static event Action<GameState> OnGameStateChanged;
        public static event Action<bool> ShowTransition;
        public static event Action<CinematicPlayer> OnSkipableStart;
        public static event Action<CinematicPlayer> CinematicFinishedPlaying;
        public static event Action SkipNextRadioPause;
        public event Action OnCinematicFinished;

        private bool playing;

        private void Awake()
        {
            if (director == null)
                TryGetComponent(out director);
            director.stopped += DirectorStopped;
        }

        /// <summary>
        /// Like an audio source's play on awake, this replays each time the object is enabled.
        /// </summary>
        private void OnEnable()
        {
            if (playOnAwake)
                Play();
        }

        private void OnDestroy()
        {
            director.stopped -= DirectorStopped;
            CinematicInput.OnSkip -= SkipCinematic;
        }

        public void SetSkipAllowed() => skipAllowed = true;

        public void Play()
        {
            // The radio reads this flag during the state change, so it is raised first.
            if (keepRadioPlaying)
                SkipNextRadioPause?.Invoke();
            if (stopsGameplay)
                OnGameStateChanged?.Invoke(GameState.Cinematic);
            // A cinematic starts in view, so a fade left over from a load or teleport is lifted.
            ShowTransition?.Invoke(false);
            playing = true;
            if (skipAllowed)
            {
                CinematicInput.OnSkip -= SkipCinematic;
                CinematicInput.OnSkip += SkipCinematic;
                OnSkipableStart?.Invoke(this);
            }
            director.Play();
        }

        public void Stop() => director.Stop();

        /// <summary>
        /// Also keeps a loop that plays on awake from starting again when the object is re-enabled.
        /// </summary>
        public void StopWithAwakeOverride()
        {
            playOnAwake = false;
            Stop();
        }

        /// <summary>
        /// Applies the last frame and stops, which finishes the cinematic.
        /// </summary>
        public void SkipCinematic()
        {
            if (!playing)
                return;
            director.time = director.duration;
            director.Evaluate();
            director.Stop();
        }

        private void DirectorStopped(PlayableDirector obj)
        {
            if (!playing)
                return;
            playing = false;
            CinematicInput.OnSkip -= SkipCinematic;
            if (stopsGameplay)
                OnGameStateChanged?.Invoke(GameState.Realtime);
            CinematicFinishedPlaying?.Invoke(this);
            OnCinematicFinished?.Invoke();
        }
    }
}
