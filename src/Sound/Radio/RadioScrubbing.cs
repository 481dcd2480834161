/*
 * Plays an FMOD radio event at soundPosition starting from a configured minute and second. It ties
 * a UI Slider, in seconds, to the event's timeline. Each frame Update reads the timeline, moves
 * the slider without firing its callback and writes mm:ss text. Moving the slider calls
 * OnValueChange, which seeks and reloads the subtitles at the end of the frame. PlayingTime
 * reports the timeline in seconds to the subtitle player this component is passed to.
 */
using VeldeFen.Library.Subtitles;
using FMOD;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = System.Diagnostics.Debug;
using STOP_MODE = FMOD.Studio.STOP_MODE;

namespace VeldeFen.Highwater.Sound.Radio
{
    public class RadioScrubbing : MonoBehaviour, IPlayerSubtitle
    {
        [SerializeField] private Transform soundPosition;
        [SerializeField] private int startPosSec;
        [SerializeField] private int startPosMin;
        [SerializeField] private TextMeshProUGUI timerText;
        [SerializeField] private SubtitlePlayer subtitlePlayer;
        [SerializeField] private TextAsset subText;
        public EventReference radioEpisodeRef;
        private FMOD.Studio.EventInstance radioInstance;
        private Slider slider;
        private int length;
        private int currentPosition;
        private FMOD.Studio.EventDescription eventDescription;
        private float playingTime;
        private bool isPlaying;

        private void Awake()
        {
            TryGetComponent(out slider);
        }

        private void OnEnable()
        {
            // Stops any instance left from an earlier enable before a new one is created.
            radioInstance.stop(STOP_MODE.IMMEDIATE);
            radioInstance = RuntimeManager.CreateInstance(radioEpisodeRef);
            // FMOD timeline positions are in milliseconds; for example, 2 min 30 s gives (30 +
            // 120) * 1000 = 150000.
            currentPosition = (startPosSec + startPosMin * 60) * 1000;
            radioInstance.setTimelinePosition(currentPosition);
            radioInstance.set3DAttributes(RuntimeUtils.To3DAttributes(soundPosition));
            radioInstance.start();
            // Released right after starting, so FMOD frees the instance once it stops while the
            // handle stays usable during playback.
            radioInstance.release();
            radioInstance.getDescription(out eventDescription);
            eventDescription.getLength(out length);
            // The slider works in seconds, so the millisecond length and position are divided by
            // 1000.
            slider.maxValue = length / 1000f;
            slider.SetValueWithoutNotify(currentPosition / 1000f);

            subtitlePlayer.Initialize(this);
            subtitlePlayer.SetSubtitleSource(subText);
        }

        private void OnDisable()
        {
            radioInstance.stop(STOP_MODE.IMMEDIATE);
        }

        private void Update()
        {
            
                radioInstance.getTimelinePosition(out currentPosition);

                float currentTime = currentPosition / 1000f;

                slider.SetValueWithoutNotify(currentTime);

                // For example, 125.4 s gives sec 5 and min 2, shown as "02:05"; each part below 10
                // gets a leading zero.
                int sec = (int)(currentTime % 60);
                int min = (int)(currentTime / 60);
                timerText.text = (min > 9 ? "" : "0") + min + ":" + (sec > 9 ? "" : "0") + sec;
            
        }

        public void OnValueChange(float value)
        {
            currentPosition = Mathf.RoundToInt(value);
            // The slider value is in seconds and is converted to milliseconds for the seek.
            radioInstance.setTimelinePosition(Mathf.RoundToInt(value * 1000));
            StartCoroutine(DelaySubtitleReset());
            
        }

        private System.Collections.IEnumerator DelaySubtitleReset()
        {
            // Waits for the end of the frame before resetting the subtitle source, so the reset
            // follows this frame's updates.
            yield return new WaitForEndOfFrame();
            subtitlePlayer.SetSubtitleSource(subText);
        }



        public float PlayingTime
        {
            get
            {
                int position;
                radioInstance.getTimelinePosition(out position);
                // Reads the live timeline each call and converts milliseconds to seconds.
                return position/1000f;
            }
        }

        public bool IsPlaying => true;
    }
}
