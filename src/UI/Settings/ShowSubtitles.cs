/*
 * Subtitle toggle that starts from the saved setting and, on each change, saves it and broadcasts
 * the new state through the static ShowSubtitleEvent.
 */
using VeldeFen.Library.Settings;
using PixelCrushers.DialogueSystem;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.Settings
{
    public class ShowSubtitles : MonoBehaviour
    {
        public static event Action<bool> ShowSubtitleEvent;

        [SerializeField]
        private Toggle toggle;


        private void Awake()
        {
            toggle.isOn = SettingsValues.GetShouldShowSubtitles();
        }

        public void OnValueChange(bool value)
        {
            SettingsValues.SetShouldShowSubtitles(value);
            // Listeners receive true when subtitles should show.
            ShowSubtitleEvent?.Invoke(value);
        }
    }
}
