/*
 * A left/right cycling selector for language. Each step applies the language at the new index and
 * then rebuilds the labels. Rebuilding both translates the names and moves the shown selection to
 * the language that is now current. The base class builds the options on Awake.
 */
using VeldeFen.Library.Localization;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Settings
{
    public class LanguageSettingsPC : LeftRightOptions
    {
        private const string _LANGUAGE_PREFIX = "language_";

        [SerializeField] private LocalizationSettings localizationSettings;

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
            // The index must line up with languageList, because the labels were built in that
            // list's order.
            SettingsValues.SetLanguage(localizationSettings.languageList[index].languageID);

            // The base class does not redraw the label when the index moves, so this rebuild is
            // what updates the shown text.
            SetOptions();
        }

        protected override void SetOptions()
        {
            List<string> languages = new();

            int languageIndex = 0;
            for (int i = 0; i < localizationSettings.languageList.Count; i++)
            {
                Language lang = localizationSettings.languageList[i];
                languages.Add(LocalizationManager.Instance.GetString(_LANGUAGE_PREFIX + lang.languageID.ToString()));

                if (LocalizationManager.Instance.currentLanguage == lang.languageID)
                {
                    // If no entry matches the current language, the selector falls back to index
                    // 0.
                    languageIndex = i;
                }
            }

            // The labels must be set before SetFirstIndex, because it redraws by reading
            // valueLabels at the new index.
            InitializeValueLabels(languages);
            SetFirstIndex(languageIndex);
        }
    }
}
