/*
 * Left/right selector for the same four quality levels. Moving sets Unity's quality level by index
 * and raises this class's own static OnQualityChanged event. It then rebuilds the labels so the
 * text follows the level that is now active.
 */
using VeldeFen.Library.Localization;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Settings
{
    public class QualitySettingsDropDownPC : LeftRightOptions
    {
        private const string QUALITY_LEVEL_PREFIX = "quality_level_";

        private readonly List<string> qualityLevels = new List<string>
        {
            "low",
            "medium",
            "high",
            "ultra_high"
        };

        public static event Action<int> OnQualityChanged;

        protected override void OnValueChange(int value)
        {
            QualitySettings.SetQualityLevel(value, true);
            OnQualityChanged?.Invoke(value);

            // The rebuild is what redraws the label, since the base class does not redraw on a
            // move.
            SetOptions();
        }

        protected override void SetOptions()
        {
            List<string> quality = new();

            for (int i = 0; i < qualityLevels.Count; i++)
            {
                string qString = LocalizationManager.Instance.GetString(QUALITY_LEVEL_PREFIX + qualityLevels[i]);
                quality.Add(qString);
            }

            InitializeValueLabels(quality);
            // The index is read back from QualitySettings, so the selector shows the level Unity
            // actually holds.
            SetFirstIndex(QualitySettings.GetQualityLevel());
        }
    }
}
