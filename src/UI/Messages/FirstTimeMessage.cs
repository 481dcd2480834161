/*
 * Plays the intro before the first chapter. On Start it walks through a list of messages,
 * switching a Cinemachine camera, a sound and a localized line of text for each, then shows the
 * loading screen and loads the first chapter scene. A simple skip from cinematic input shortens
 * the current message's hold, while a full skip ends the whole intro at once. A water ambience
 * plays from Awake until the object is disabled. MessageBase and MessageData describe each entry.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using VeldeFen.Highwater.Inputs;
using VeldeFen.Highwater.Scenes;
using VeldeFen.Highwater.Sound;
using VeldeFen.Highwater.UI.HUD;
using VeldeFen.Library.Localization;
using FMODUnity;
using TMPro;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Messages
{
    public class FirstTimeMessage : MonoBehaviour
    {
        [SerializeField] private SceneLoader sceneLoader;
        [SerializeField] private GameObject loadingScreen;
        
        [Header("Message properties")]
        [SerializeField]
        private float fadeInTime;

        [SerializeField]
        private float fadeOutTime, pauseTime;

        [SerializeField]
        private List<MessageData> messageData;

        [SerializeField] private TextMeshProUGUI textMeshProUGUI;

        [SerializeField] private SkipLabel skipLabel;

        private static readonly WaitForEndOfFrame _WAIT_FOR_UPDATE = new WaitForEndOfFrame();
        /// <summary>
        /// The completion callback is cleared before it is invoked, so whichever path finishes
        /// first, skip or normal end, calls it only once.
        /// </summary>
        private System.Action onFinish;
        private Coroutine coroutine;
        /// <summary>
        /// A simple skip sets this flag and the hold loop reads it. It is reset after each message,
        /// so one press shortens only the current message.
        /// </summary>
        private bool skipText = false;
        private FMOD.Studio.EventInstance waterInstance, soundInstance;
        public EventReference waterEventRef;

        private void Awake()
        {
            waterInstance = SoundManager.Play2DEvent(waterEventRef);
            CinematicInput.OnSkip += SkipText;
            CinematicInput.OnSimpleSkip += AdvanceText;
        }

        private void OnDisable()
        {
            // Stops both the ambience and the current message sound, letting them fade out, when
            // the intro object is disabled.
            waterInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            soundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        private void Start()
        {
            Show(Finished);
        }

        private void Finished()
        {
            loadingScreen.gameObject.SetActive(true);
            sceneLoader.LoadScene("Chapter_01_SunriseOverTheWasteland");
        }


        void OnDestroy()
        {
            CinematicInput.OnSkip -= SkipText;
            CinematicInput.OnSimpleSkip -= AdvanceText;
        }

        private void AdvanceText()
        {
            skipText = true;
        }

        public void Show(System.Action onFinish)
        {
            this.onFinish = onFinish;
            gameObject.SetActive(true);
            SetTextColor(0);
            coroutine = StartCoroutine(AnimateText());

            skipLabel.SetSkipableIntro(true);
        }

        private void SkipText()
        {
            skipLabel.SetSkipableIntro(false);
            // Stopping the coroutine halts the sequence mid-message. The text is then hidden and
            // the callback runs at once, which loads the chapter.
            StopCoroutine(coroutine);
            SetTextColor(0);
            var finish = onFinish;
            onFinish = null;
            finish?.Invoke();
        }

        private IEnumerator AnimateText()
        {
            SetTextColor(0);
            for (int i = 0; i < messageData.Count; i++)
            {
                if (i > 0)
                {
                    // Lowering the previous message's camera to -5 and raising the current one to
                    // 200 makes Cinemachine switch to the current shot.
                    messageData[i - 1].messageCamera.Priority = -5;
                }
                messageData[i].messageCamera.Priority = 200;
                SetTextColor(0);
                
                // Stops the previous message's sound before this message's sound starts.
                soundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                
                soundInstance = SoundManager.Play2DEvent(messageData[i].soundEventRef);
                
                var t = 0f;
                var animTime = fadeInTime;

                textMeshProUGUI.text = LocalizationManager.Instance.GetString(messageData[i].messageID);
                while (t < animTime)
                {
                    // Fade example: with fadeInTime 2, after 1 second t / animTime is 0.5 and the
                    // text is half transparent. Time.deltaTime is scaled, so the intro timings
                    // follow Time.timeScale.
                    var alpha = Mathf.Lerp(0, 1, t / animTime);
                    
                    SetTextColor(alpha);
                    
                    yield return _WAIT_FOR_UPDATE;
                    
                    t += Time.deltaTime;
                }

                SetTextColor(1);

                t = 0;
                // The hold ends after the message's duration, or as soon as a simple skip sets
                // skipText.
                while (t < messageData[i].duration && !skipText)
                {
                    yield return _WAIT_FOR_UPDATE;

                    t += Time.deltaTime;
                }

                skipText = false;
                
                t = 0f;
                animTime = fadeOutTime;
                
                textMeshProUGUI.text = LocalizationManager.Instance.GetString(messageData[i].messageID);
                while (t < animTime)
                {
                    var alpha = Mathf.Lerp(1, 0, t / animTime);

                    SetTextColor(alpha);

                    yield return _WAIT_FOR_UPDATE;

                    t += Time.deltaTime;
                }

                SetTextColor(0);
                yield return new WaitForSeconds(pauseTime);
                
                soundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }

            // Uses the same clear-then-invoke order as SkipText.
            var finishCallback = onFinish;
            onFinish = null;
            finishCallback?.Invoke();
        }

        private void SetTextColor(float alpha)
        {
            // Keeps the text's RGB and replaces only the alpha.
            textMeshProUGUI.color = new Color(textMeshProUGUI.color.r, textMeshProUGUI.color.g, textMeshProUGUI.color.b, alpha);
        }
    }

    [System.Serializable]
    public class MessageBase
    {
        [LocalizedText]
        public string messageID;

        /// <summary>
        /// The number of seconds a message stays fully visible between its fades. The default is 5.
        /// </summary>
        public float duration = 5;
    }

    [System.Serializable]
    public class MessageData : MessageBase
    {
        public CinemachineVirtualCamera messageCamera;

        public EventReference soundEventRef;
    }
}
