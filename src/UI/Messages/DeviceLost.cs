/*
 * Shows a timed on-screen notice when the gamepad in use is disconnected. It listens to the Input
 * System's user change events from Awake until OnDestroy. On a matching loss it runs a coroutine
 * that fades a canvas group in, holds it, fades it out and deactivates it. All of this runs on
 * unscaled time, so it also works while the game is paused.
 */
using System.Collections;
using VeldeFen.Highwater.Inputs;
using VeldeFen.Highwater.Sound;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;

namespace VeldeFen.Highwater.UI.Messages
{
    public class DeviceLost : MonoBehaviour
    {
        [SerializeField] private float duration;
        [SerializeField] private float fadeInTime;
        [SerializeField] private float fadeOutTime;
        [SerializeField] private CanvasGroup canvasGroup;

        private void Awake()
        {
            InputUser.onChange += OnInputUserChanged;
            // The notice starts hidden and inactive, and only the coroutine turns it on.
            canvasGroup.alpha = 0;
            canvasGroup.gameObject.SetActive(false);
        }
        
        private void OnDestroy()
        {
            InputUser.onChange -= OnInputUserChanged;
        }

        private void OnInputUserChanged(InputUser user, InputUserChange change, InputDevice device)
        {
            // Only a device loss for a user whose control scheme is named "Gamepad", while a
            // controller is the active input, triggers the message. A null scheme fails the name
            // test.
            if (InputManager.IsControllerInUse && change == InputUserChange.DeviceLost && user.controlScheme?.name == "Gamepad")
            {
                StartCoroutine(DeviceLostMessage());
            }
        }
        
        private IEnumerator DeviceLostMessage()
        {
            canvasGroup.gameObject.SetActive(true);
            canvasGroup.alpha = 0;
            
            var t = 0f;
            while (t < fadeInTime)
            {
                // Fade example: with fadeInTime 0.5, after 0.25 seconds t / fadeInTime is 0.5 and
                // the notice is half visible.
                canvasGroup.alpha = Mathf.Lerp(0, 1, t / fadeInTime);
                yield return new WaitForEndOfFrame();
                t += Time.unscaledDeltaTime;
            }
            canvasGroup.alpha = 1;
            
            yield return new WaitForSecondsRealtime(duration);
            
            t = 0f;
            while(t < fadeOutTime)
            {
                canvasGroup.alpha = Mathf.Lerp(1, 0, t / fadeOutTime);
                yield return new WaitForEndOfFrame();
                t += Time.unscaledDeltaTime;
            }
            canvasGroup.alpha = 0;
            canvasGroup.gameObject.SetActive(false);
        }
    }
}
