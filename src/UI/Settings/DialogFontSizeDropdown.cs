/*
 * Fills a dropdown with localized dialog font size names and rebuilds them whenever the language
 * changes. On selection it stores the index and raises a static event telling listeners whether
 * the large size was picked.
 */
using System;
using System.Collections.Generic;
using VeldeFen.Library.Localization;
using VeldeFen.Library.UI;

namespace VeldeFen.Highwater.UI.Settings
{
    public class DialogFontSizeDropdown : DropDownController
    {
        private const string FONT_SIZE = "dialog_font_size";
        public static event Action<bool> FontSizeSet;

        public enum FontSize
        {
            NORMAL = 0,
            LARGE
        }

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
            List<string> options = new List<string>();
            for (int i = 0; i < Enum.GetValues(typeof(FontSize)).Length; i++)
            {
                // Keys are the prefix joined directly to the enum name, e.g. index 1 gives
                // "dialog_font_sizeLARGE".
                options.Add(LocalizationManager.Instance.GetString(FONT_SIZE + ((FontSize)i)));
            }
            dropdown.AddOptions(options);
            // Set without notify, so rebuilding after a language change does not fire the
            // dropdown's change callback or raise FontSizeSet again.
            dropdown.SetValueWithoutNotify(SettingsValues.GetDialogSize());
        }

        public override void OnValueSelected(int value)
        {
            SettingsValues.SetDialogSize(value);
            FontSizeSet?.Invoke(value == 1);
        }
    }
}
