/*
 * Subtitle size dropdown whose options are localized enum names, rebuilt whenever the language
 * changes. A selection is saved through SettingsValues and broadcast as a flag that is true only
 * for LARGE.
 */
using VeldeFen.Library.Localization;
using VeldeFen.Library.UI;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Settings
{
    public class SubtitleSize : global::VeldeFen.Library.UI.DropDownController
    {
        public static event Action<bool> SubtitleSizeSet;

        public enum SubtitleFontSize
        {
            NORMAL,
            LARGE
        }

        private const string SUBTITLE_FONT_SIZE = "subtitle_font_size";

        protected override void Awake()
        {
            SetOptions();
            LocalizationManager.Instance.OnLanguageChange += SetOptions;
        }

        private void OnDestroy()
        {
            LocalizationManager.Instance.OnLanguageChange -= SetOptions;
        }

        protected override void SetOptions()
        {
            dropdown.ClearOptions();
            List<string> sizes = new();

            int length = Enum.GetNames(typeof(SubtitleFontSize)).Length;
            for (int i = 0; i < length; i++)
                sizes.Add(LocalizationManager.Instance.GetString(SUBTITLE_FONT_SIZE + ((SubtitleFontSize) i).ToString()));

            dropdown.AddOptions(sizes);

            // Restores the saved index without notifying, so rebuilding the options neither calls
            // OnValueSelected nor saves again.
            dropdown.SetValueWithoutNotify(SettingsValues.GetSubtitleSize());
        }

        public override void OnValueSelected(int value)
        {
            SettingsValues.SetSubtitleSize(value);
            SubtitleSizeSet?.Invoke(value == (int) SubtitleFontSize.LARGE);
        }
    }
}
