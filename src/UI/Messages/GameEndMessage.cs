/*
 * Shows a sequence of localized end-of-game lines, taking the win list or the loss list according
 * to the flag passed to ShowEndMessage. Each line fades in over fadeInTime, holds for its own
 * duration, fades out over fadeOutTime and is followed by pauseTime of blank text. All of it runs
 * on scaled time, and there is no skip and no callback when the list ends.
 */
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.Inputs;
using VeldeFen.Highwater.Scenes;
using VeldeFen.Library.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.Messages
{
    public class GameEndMessage : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI textMeshProUGUI;
        
        [Header("Message properties")]
        [SerializeField]
        private float fadeInTime;

        [SerializeField]
        private float fadeOutTime, pauseTime;

        [SerializeField] private List<MessageBase> winMessages;
        [SerializeField] private List<MessageBase> looseMessages;
        private static readonly WaitForEndOfFrame _WAIT_FOR_UPDATE = new WaitForEndOfFrame();

        private void Start()
        {
            // The text starts invisible, so nothing shows before ShowEndMessage is called.
            SetTextColor(0);
        }

        public void ShowEndMessage(bool isWin)
        {
            StartCoroutine(ShowEndMessageInternal(isWin));
        }

        private IEnumerator ShowEndMessageInternal(bool isWin)
        {
            // An empty list ends the coroutine at once and leaves the text invisible.
            var messageData = isWin ? winMessages : looseMessages;
            for (int i = 0; i < messageData.Count; i++)
            {
                SetTextColor(0);
                
                var t = 0f;
                var animTime = fadeInTime;

                textMeshProUGUI.text = LocalizationManager.Instance.GetString(messageData[i].messageID);
                while (t < animTime)
                {
                    var alpha = Mathf.Lerp(0, 1, t / animTime);

                    SetTextColor(alpha);

                    yield return _WAIT_FOR_UPDATE;

                    t += Time.deltaTime;
                }

                SetTextColor(1);

                t = 0;
                // Example: a message with duration 5 stays at full alpha for about 5 seconds of
                // game time.
                while (t < messageData[i].duration)
                {
                    yield return _WAIT_FOR_UPDATE;

                    t += Time.deltaTime;
                }

                t = 0f;
                animTime = fadeOutTime;

                while (t < animTime)
                {
                    var alpha = Mathf.Lerp(1, 0, t / animTime);

                    SetTextColor(alpha);

                    yield return _WAIT_FOR_UPDATE;

                    t += Time.deltaTime;
                }

                SetTextColor(0);
                yield return new WaitForSeconds(pauseTime);
            }
        }

        private void SetTextColor(float alpha)
        {
            textMeshProUGUI.color = new Color(textMeshProUGUI.color.r, textMeshProUGUI.color.g, textMeshProUGUI.color.b, alpha);
        }
    }
    
}
