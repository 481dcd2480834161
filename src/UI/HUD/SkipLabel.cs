/*
 * Shows a hold-to-skip prompt with a filling progress bar while the skip input is held during a
 * skippable cinematic or intro. SkipStarted starts a fade-in and progress coroutine, and
 * SkipCanceled replaces it with a fade-out. A completed skip, or the end of the tracked cinematic,
 * hides the prompt and disables the component. At most one coroutine runs at a time, tracked in
 * coroutine.
 */
using VeldeFen.Highwater.Cinematics;
using VeldeFen.Highwater.Inputs;
using VeldeFen.Library.Localization;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.HUD
{
    public class SkipLabel : MonoBehaviour
    {
        private const float SKIP_HOLD_DURATION = 1.5f;
        private const float SHOW_HIDE_SPEED = 5f;

        /// <summary>
        /// One shared instance, so each step waits for the next physics step without allocating a
        /// new instruction.
        /// </summary>
        private static readonly WaitForFixedUpdate _WAIT_FOR_FIXED_UPDATE = new WaitForFixedUpdate();

        [SerializeField] private CanvasGroup skipGroup;
        [SerializeField] private Image progress;
        [SerializeField] private TextMeshProUGUI label;

        private Coroutine coroutine;
        private CinematicPlayer currentSkipableCinematic;
        private bool skipableIntro;

        private void Start()
        {
            CinematicInput.SkipStarted += SkipStarted;
            CinematicInput.SkipCanceled += SkipCanceled;
            CinematicInput.OnSkip += DisableLabel;
            CinematicPlayer.OnSkipableStart += SkipableCinematicStart;
            CinematicPlayer.CinematicFinishedPlaying += CinematicFinished;
            skipGroup.alpha = 0f;
            progress.fillAmount = 0f;
        }

        private void OnDestroy()
        {
            CinematicInput.SkipStarted -= SkipStarted;
            CinematicInput.SkipCanceled -= SkipCanceled;
            CinematicInput.OnSkip -= DisableLabel;
            CinematicPlayer.OnSkipableStart -= SkipableCinematicStart;
            CinematicPlayer.CinematicFinishedPlaying -= CinematicFinished;
        }

        private void SkipableCinematicStart(CinematicPlayer cinematic)
        {
            currentSkipableCinematic = cinematic;
        }

        public void SetSkipableIntro(bool skipable) => skipableIntro = skipable;

        private void CinematicFinished(CinematicPlayer cinematic)
        {
            // Only the cinematic recorded by OnSkipableStart clears the prompt; other cinematics
            // finishing are ignored.
            if (cinematic == currentSkipableCinematic)
            {
                currentSkipableCinematic = null;
                DisableLabel();
            }
        }

        private void DisableLabel()
        {
            CancelRunningCoroutine();
            skipGroup.alpha = 0f;
            enabled = false;
        }

        private void SkipStarted()
        {
            // The prompt reacts only when a skippable cinematic is tracked or the intro has been
            // flagged skippable.
            if (currentSkipableCinematic == null && !skipableIntro)
                return;

            label.text = LocalizationManager.Instance.GetString("hold_to_skip");
            CancelRunningCoroutine();
            coroutine = StartCoroutine(ShowSkip());
        }

        private void SkipCanceled()
        {
            if (currentSkipableCinematic == null && !skipableIntro)
                return;

            CancelRunningCoroutine();
            // A fade-out starts only if the label is at least partly visible.
            if (skipGroup.alpha > 0f)
                coroutine = StartCoroutine(HideSkip());
        }

        private void CancelRunningCoroutine()
        {
            if (coroutine != null)
                StopCoroutine(coroutine);
            coroutine = null;
        }

        private IEnumerator ShowSkip()
        {
            // t counts down 1.5 seconds in fixed steps, and the fill is 1 - t/1.5, so it is 0.5 at
            // t = 0.75. The label starts fading in once t drops below 1.3, after 0.2 seconds of
            // holding, and it is fully shown 0.2 seconds later. The loop ends with the bar full
            // and does not fire the skip itself.
            float t = SKIP_HOLD_DURATION;
            skipGroup.alpha = 0f;
            progress.fillAmount = 0f;
            while (t > 0f)
            {
                //Show the Skip label faster than timeout
                if (skipGroup.alpha < 1f && t < 1.3f)
                    skipGroup.alpha = Mathf.Clamp01(skipGroup.alpha + Time.fixedDeltaTime * SHOW_HIDE_SPEED);

                t -= Time.fixedDeltaTime;
                progress.fillAmount = Mathf.Lerp(1f, 0f, t / SKIP_HOLD_DURATION);
                yield return _WAIT_FOR_FIXED_UPDATE;
            }
        }

        private IEnumerator HideSkip()
        {
            // Alpha follows t alone, falling from 1 to 0 over 0.2 seconds; for example, t = 0.1
            // gives 0.5.
            float t = (1f / SHOW_HIDE_SPEED);
            while (t > 0f)
            {
                t -= Time.fixedDeltaTime;
                skipGroup.alpha = Mathf.Lerp(0f, 1f, t * SHOW_HIDE_SPEED);
                yield return _WAIT_FOR_FIXED_UPDATE;
            }

            skipGroup.alpha = 0f;
        }
    }
}
