/*
 * Offers the same normal/large dialog size choice as a left/right selector. Labels are rebuilt
 * after each change or language switch. Each change stores the chosen index and raises this
 * class's own static event with whether index 1 (large) was chosen.
 */
using System;
using VeldeFen.Library.Localization;
using System.Collections.Generic;

namespace VeldeFen.Highwater.UI.Settings
{
    public class DialogFontSizePC : LeftRightOptions
    {
        private const string FONT_SIZE = "dialog_font_size";
        public static event Action<bool> FontSizeSet;

        /// <summary>
        /// Sizes of dialog text.
        /// </summary>
        public enum FontSize
        {
            NORMAL = 0,
            LARGE
        }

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

        protected override void SetOptions()
        {
            List<string> options = new List<string>();
            for (int i = 0; i < Enum.GetValues(typeof(FontSize)).Length; i++)
            {
                options.Add(LocalizationManager.Instance.GetString(FONT_SIZE + ((FontSize)i)));
            }
            InitializeValueLabels(options);
            // Re-selects the stored index after the labels are rebuilt, so the shown choice
            // matches the setting.
            SetFirstIndex(SettingsValues.GetDialogSize());
        }
        
        protected override void OnValueChange(int index)
        {
            SettingsValues.SetDialogSize(index);
            FontSizeSet?.Invoke(index == 1);
            // Runs after the index is saved, so the rebuilt labels pick up the new stored index.
            SetOptions();
        }
    }
}
