/*
 * Fades a full-screen black image in or out when any of three static transition events asks for
 * it, or when Show or Hide is called directly. The alpha of backgroundColor holds the fade state,
 * and each new request stops the running coroutine. Fades use unscaled time, so they still run
 * while the time scale is zero.
 */
using VeldeFen.Highwater.Cinematics;
using VeldeFen.Highwater.Game.Realtime.Boat;
using VeldeFen.Highwater.Scenes;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.HUD
{
    public class TransitionScreen : MonoBehaviour
    {
        private Color backgroundColor = Color.black;
        private Image background;
        private Coroutine animationCoroutine;

        private void Awake()
        {
            TryGetComponent(out background);
            background.color = backgroundColor;
            BoatController.ShowTransitions += ShowTransition;
            SceneLoader.ShowTransition += ShowTransition;
            CinematicPlayer.ShowTransition += ShowTransition;
        }

        private void OnDestroy()
        {
            BoatController.ShowTransitions -= ShowTransition;
            SceneLoader.ShowTransition -= ShowTransition;
            CinematicPlayer.ShowTransition -= ShowTransition;
        }

        private void ShowTransition(bool visible)
        {
            if (visible)
                Show();
            else
                Hide();
        }

        public void Show()
        {
            // An already opaque screen is left alone. Otherwise the fade restarts from fully
            // transparent, even when a hide was halfway done.
            if (backgroundColor.a >= 1f)
                return;
            if (animationCoroutine != null)
                StopCoroutine(animationCoroutine);
            background.enabled = true;
            backgroundColor.a = 0f;
            background.color = backgroundColor;
            animationCoroutine = StartCoroutine(AnimateShow());
        }

        public void Hide()
        {
            // Unlike Show, Hide continues from the current alpha without resetting it.
            if (backgroundColor.a <= 0f)
                return;
            if (animationCoroutine != null)
                StopCoroutine(animationCoroutine);
            animationCoroutine = StartCoroutine(AnimateHide());
        }

        private IEnumerator AnimateShow()
        {
            do
            {
                background.color = backgroundColor;
                // At 4 alpha per second, a full fade takes 0.25 seconds. The colour is applied
                // before each increment, and the overshoot is pinned to 1 after the loop.
                backgroundColor.a += Time.unscaledDeltaTime * 4f;
                yield return null;
            } while (backgroundColor.a < 1f);
            //Reset opacity
            backgroundColor.a = 1f;
            background.color = backgroundColor;
        }

        //Disable image when finish
        private IEnumerator AnimateHide()
        {
            do
            {
                background.color = backgroundColor;
                backgroundColor.a -= Time.unscaledDeltaTime * 4f;
                yield return null;
            } while (backgroundColor.a > 0f);
            //Reset opacity
            backgroundColor.a = 0f;
            background.color = backgroundColor;
            animationCoroutine = null;
            // The image is disabled once fully transparent; Show re-enables it before fading in.
            background.enabled = false;
        }
    }
}
