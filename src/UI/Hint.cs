/*
 * Shows a text message that fades in after half a second, stays for a duration (10 seconds by
 * default), then fades out and deactivates itself. Only one animation runs at a time: Show and
 * Hide stop the current coroutine before starting theirs. HideImmediate skips the fade entirely.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    public class Hint : MonoBehaviour
    {
        private Color textColor = Color.white;
        [SerializeField] private TextMeshProUGUI messageText;
        private Coroutine animationCoroutine;

        public void Show(string message, float duration = 10)
        {
            if (animationCoroutine != null) StopCoroutine(animationCoroutine);
            gameObject.SetActive(true);

            messageText.text = message;
            // Alpha is reset to 0 so every Show fades in from transparent, even if an earlier fade
            // was cut off.
            textColor.a = 0;
            messageText.color = textColor;
            animationCoroutine = StartCoroutine(HintAnimation(duration));
        }

        public void ChangeText(string message)
        {
            messageText.text = message;
        }

        public void Hide()
        {
            // If a parent is inactive, this object is turned off too, so the activeSelf check
            // below returns before StartCoroutine. A coroutine cannot start on an inactive object.
            if (!gameObject.activeInHierarchy)
            {
                gameObject.SetActive(false);
            }

            if (!gameObject.activeSelf) return;
            if (animationCoroutine != null)
            {
                StopCoroutine(animationCoroutine);
            }

            animationCoroutine = StartCoroutine(AnimateHide());
        }

        private IEnumerator HintAnimation(float duration = 10)
        {
            yield return new WaitForSeconds(.5f);
            // Alpha rises by twice the frame time, so the fade lasts about half a second. The
            // colour is applied before each increase.
            do
            {
                messageText.color = textColor;
                textColor.a += Time.deltaTime * 2;

                yield return null;
            } while (textColor.a < 1);

            // The last step can overshoot past 1, so alpha is pinned to exactly 1.
            textColor.a = 1;
            messageText.color = textColor;
            yield return new WaitForSeconds(duration);
            Hide();
        }

        private IEnumerator AnimateHide()
        {
            // Fades down from whatever alpha the text has now, so a hide during fade-in is shorter
            // than half a second.
            do
            {
                messageText.color = textColor;
                textColor.a -= Time.deltaTime * 2;

                yield return null;
            } while (textColor.a > 0);

            textColor.a = 0;
            messageText.color = textColor;
            // Clears the handle, deactivates the object and empties the text, leaving the hint
            // ready for the next Show.
            animationCoroutine = null;
            gameObject.SetActive(false);
            messageText.text = "";
        }

        public void HideImmediate()
        {
            if (!gameObject.activeSelf) return;
            if (animationCoroutine != null)
            {
                StopCoroutine(animationCoroutine);
            }

            // Deactivating also stops this object's coroutines. Alpha is left where it was, and
            // Show resets it.
            gameObject.SetActive(false);
        }
    }
}
