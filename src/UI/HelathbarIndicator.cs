/*
 * Colours a health bar indicator image and can make it pulse to black and back in a loop. Each
 * half of the pulse takes 0.7 seconds of scaled time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI
{
    public class HelathbarIndicator : MonoBehaviour
    {
        private const float FADE_OUT_TIME = 0.7f;
        [SerializeField] private Image indicatorImage;
        private Color initColor;
        private Coroutine blinkingCoroutine;

        public void SetColor(Color color)
        {
            indicatorImage.color = color;
            // Kept as the colour to fade from, and the colour restored when blinking is turned
            // off.
            initColor = color;
        }

        public void SetBLinkingActive(bool isActive)
        {
            if (isActive)
            {
                blinkingCoroutine = StartCoroutine(BlinkingAnimation());
            }
            else if (blinkingCoroutine != null)
            {
                // Stopping resets the image to the colour last passed to SetColor, whatever point
                // the fade had reached.
                StopCoroutine(blinkingCoroutine);
                indicatorImage.color = initColor;
            }
        }

        private IEnumerator BlinkingAnimation()
        {
            while (enabled)
            {
                // Each phase starts t at 0.01 and ends once t reaches 0.7. At 60 fps that is about
                // 42 frames per phase, and Mathf.Min keeps the lerp factor at or below 1.
                var t = 0.01f;
                // Fade In
                while (t < FADE_OUT_TIME)
                {
                    indicatorImage.color = Color.Lerp(initColor, Color.black, Mathf.Min(1, t / FADE_OUT_TIME));
                    yield return null;
                    t += Time.deltaTime;
                }

                t = 0.01f;
                // Fade Out
                while (t < FADE_OUT_TIME)
                {
                    indicatorImage.color = Color.Lerp(Color.black, initColor, Mathf.Min(1, t / FADE_OUT_TIME));
                    yield return null;
                    t += Time.deltaTime;
                }
            }
        }
    }
}
