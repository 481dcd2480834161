/*
 * Left/right variant of the subtitle size control. It shares SubtitleSize's saved value but raises
 * its own static SubtitleSizeSet event, so a listener that wants changes from both controls must
 * subscribe to each class.
 */
using VeldeFen.Library.Localization;
using System;
using System.Collections.Generic;
using static VeldeFen.Highwater.UI.Settings.SubtitleSize;

namespace VeldeFen.Highwater.UI.Settings
{
    public class SubtitleSizePC : LeftRightOptions
    {
        public static event Action<bool> SubtitleSizeSet;
        /// <summary>
        /// This nested enum hides the one imported from SubtitleSize. Both list NORMAL then LARGE,
        /// so their indices agree.
        /// </summary>
        public enum SubtitleFontSize
        {
            NORMAL,
            LARGE
        }

        private const string SUBTITLE_FONT_SIZE = "subtitle_font_size";

        protected override void Awake()
        {
            base.Awake();
            LocalizationManager.Instance.OnLanguageChange += SetOptions;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            LocalizationManager.Instance.OnLanguageChange -= SetOptions;
        }

        protected override void OnValueChange(int index)
        {
            SettingsValues.SetSubtitleSize(index);
            SubtitleSizeSet?.Invoke(index == (int)SubtitleFontSize.LARGE);
            // Rebuilding after saving re-reads the stored index, which keeps the displayed value
            // in line with what was saved.
            SetOptions();
        }

        protected override void SetOptions()
        {
            List<string> sizes = new();

            int length = Enum.GetNames(typeof(SubtitleFontSize)).Length;
            for (int i = 0; i < length; i++)
                sizes.Add(LocalizationManager.Instance.GetString(SUBTITLE_FONT_SIZE + ((SubtitleFontSize)i).ToString()));

            InitializeValueLabels(sizes);

            SetFirstIndex(SettingsValues.GetSubtitleSize());
        }
    }
}
