/*
 * Left/right selector for water reflection quality with four localized options at indices 0 to 3:
 * off, low, medium and high. A choice is saved as the reflection scale and broadcast through
 * ShowWaterReflection with the same index, then the labels are rebuilt from the saved value.
 */
using VeldeFen.Library.Localization;
using System;
using System.Collections.Generic;

namespace VeldeFen.Highwater.UI.Settings
{
    public class WaterReflectionSettings : LeftRightOptions
    {
        public static event Action<int> ShowWaterReflection;

        protected override void OnValueChange(int index)
        {
            SettingsValues.SetReflectionScale(index);
            ShowWaterReflection?.Invoke(index);
            SetOptions();
        }

        protected override void SetOptions()
        {
            List<string> reflectionScales = new();
            reflectionScales.Add(LocalizationManager.Instance.GetString("off_label"));
            reflectionScales.Add(LocalizationManager.Instance.GetString("low_reflections_label"));
            reflectionScales.Add(LocalizationManager.Instance.GetString("medium_reflections_label"));
            reflectionScales.Add(LocalizationManager.Instance.GetString("high_refelctions_label"));

            InitializeValueLabels(reflectionScales);

            // With nothing saved this selects index 3, high.
            SetFirstIndex(SettingsValues.GetReflectionScale());
        }
    }
}
