/*
 * Slider for one audio bus. It loads the saved 0 to 1 volume scaled to the slider's range, shows a
 * localized percentage, and on each change saves the normalized value, which also sets the FMOD
 * bus. The enum names the buses: SettingsValues maps each one to a bus path and uses its name in
 * the save key.
 */
using VeldeFen.Highwater.UI.Consts;
using VeldeFen.Library.Localization;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.Settings
{
    public class VolumeControl : MonoBehaviour
    {
        public enum VolumeControlBuss
        {
            HPR,
            SoundEffect,
            UI,
            Ambiance,
            Music,
            Master
        }

        [SerializeField]
        private string label;

        [SerializeField]
        private TextMeshProUGUI labelAndValue;

        [SerializeField]
        private Slider slider;

        [SerializeField]
        private VolumeControlBuss bussType;

        [SerializeField]
        private bool isPC;

        void Start()
        {
            float value = SettingsValues.GetVolumeValue(bussType);
            // Example: a saved 0.5 on a slider with maxValue 10 shows 5. Setting it without
            // notifying avoids saving the value again on load.
            slider.SetValueWithoutNotify(value * slider.maxValue);

            SetText();
            LocalizationManager.Instance.OnLanguageChange += SetText;
        }

        private void OnDestroy()
        {
            LocalizationManager.Instance.OnLanguageChange -= SetText;
        }

        #region Text Setting

        public void SetText()
        {
            //Percentage format has %<value> in few languages so it has special formatting
            string value = $"<color=#{ColorUtility.ToHtmlStringRGB(ColorConsts.SelectedYellow)}>  {Mathf.RoundToInt((100 * slider.value / slider.maxValue))}%</color>";
            // The number is round(100*value/max), so 7 of 10 gives 70, wrapped in a SelectedYellow
            // color tag. The default form is "70%". Turkish puts the sign first, "%70", and
            // French, Spanish, German and Unknown add a space, "70 %".
            if (LocalizationManager.Instance.currentLanguage == SystemLanguage.Turkish)
                value = $"<color=#{ColorUtility.ToHtmlStringRGB(ColorConsts.SelectedYellow)}>  %{Mathf.RoundToInt((100 * slider.value / slider.maxValue))}</color>";
            else
            {
                switch(LocalizationManager.Instance.currentLanguage)
                {
                    case SystemLanguage.French:
                    case SystemLanguage.Spanish:
                    case SystemLanguage.German:
                    case SystemLanguage.Unknown:
                        value = $"<color=#{ColorUtility.ToHtmlStringRGB(ColorConsts.SelectedYellow)}>  {Mathf.RoundToInt((100 * slider.value / slider.maxValue))} %</color>";
                        break;
                }
            }

            // The PC layout shows only the value, while other layouts prefix it with the localized
            // label text.
            if (isPC)
            {
                labelAndValue.text = value;
                return;
            }

            labelAndValue.text = $"{LocalizationManager.Instance.GetString(label)}{value}";
        }
        #endregion

        public void OnValueChange(float sliderValue)
        {
            SetText();
            // The text is refreshed first, and the stored volume is normalized, so 7 of 10 saves
            // 0.7.
            SettingsValues.SetVolumeValue(bussType, sliderValue / slider.maxValue);
        }

        public void IncreaseVolume()
        {
            // Steps in slider units, and Slider clamps the result to its range. Setting value this
            // way raises the slider's change event, unlike SetValueWithoutNotify.
            slider.value += 0.1f;
        }

        public void DecreaseVolume()
        {
            slider.value -= 0.1f;
        }
    }
}
