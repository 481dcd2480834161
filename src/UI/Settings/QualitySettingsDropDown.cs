/*
 * Dropdown listing localized quality level names. Selecting an entry sets Unity's quality level by
 * its index and raises the static OnQualityChanged event. The options are rebuilt on language
 * change and show the active quality level.
 */
using VeldeFen.Library.Localization;
using VeldeFen.Library.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Settings
{
    public class QualitySettingsDropDown : DropDownController
    {
        private const string QUALITY_LEVEL_PREFIX = "quality_level_";

        /// <summary>
        /// The event is static, so every instance raises it to the same subscribers, and it passes
        /// the new level index.
        /// </summary>
        public static event Action<int> OnQualityChanged;
        
        private readonly List<string> qualityLevels = new List<string>
        {
            "low",
            "medium",
            "high",
            "ultra_high"
        };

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

        public override void OnValueSelected(int value)
        {
            // The dropdown index is used as the Unity quality level, so the list order must follow
            // the project's quality levels; true also applies expensive changes.
            QualitySettings.SetQualityLevel(value, true);
            OnQualityChanged?.Invoke(value);
        }

        protected override void SetOptions()
        {
            dropdown.ClearOptions();

            // GetQualityLevels is virtual so a subclass can shorten the list; each name is
            // localized under the prefix, so "high" becomes the key quality_level_high.
            List<string> quality = GetQualityLevels().Select(level => LocalizationManager.Instance.GetString(QUALITY_LEVEL_PREFIX + level)).ToList();

            dropdown.AddOptions(quality);

            // Setting the value without notification keeps a rebuild from re-applying the quality
            // level.
            dropdown.SetValueWithoutNotify(QualitySettings.GetQualityLevel());
        }

        protected virtual List<string> GetQualityLevels()
        {
            return qualityLevels;
        }
    }
}
