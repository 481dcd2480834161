/*
 * Fills a dropdown with the localized name of each configured language and selects the active one.
 * Choosing an option applies that language through SettingsValues. The options are rebuilt on
 * every language change, so the names appear in the new language.
 */
using VeldeFen.Library.Localization;
using VeldeFen.Library.UI;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Settings
{
    public class LanguageDropDown : DropDownController
    {
        private const string _LANGUAGE_PREFIX = "language_";
        
        [SerializeField] private LocalizationSettings localizationSettings;

        protected override void Awake()
        {
            base.Awake();
            SetOptions();
            LocalizationManager.Instance.OnLanguageChange += SetOptions;
        }

        private void OnDestroy()
        {
            LocalizationManager.Instance.OnLanguageChange -= SetOptions;
        }

        protected override void SetOptions()
        {
            // Options are cleared first so each rebuild does not append a second copy of every
            // name.
            dropdown.ClearOptions();
            List<string> languages = new();

            int languageIndex = 0;
            for (int i = 0; i < localizationSettings.languageList.Count; i++)
            {
                Language lang = localizationSettings.languageList[i];
                // Each name is looked up under the prefix joined with the string form of the
                // language ID.
                languages.Add(LocalizationManager.Instance.GetString(_LANGUAGE_PREFIX + lang.languageID.ToString()));

                if (LocalizationManager.Instance.currentLanguage == lang.languageID)
                {
                    // If no entry matches the current language, the index stays 0 and the first
                    // language is shown.
                    languageIndex = i;
                }
            }

            dropdown.AddOptions(languages);

            // The selection is set without notification so that rebuilding the list does not
            // re-trigger OnValueSelected and apply the language again.
            dropdown.SetValueWithoutNotify(languageIndex);
        }

        public override void OnValueSelected(int value)
        {
            // The option index maps straight into languageList because options were added in list
            // order.
            SettingsValues.SetLanguage(localizationSettings.languageList[value].languageID);
        }
    }
}
