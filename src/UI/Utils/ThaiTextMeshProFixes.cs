/*
 * Forces a TextMeshPro label to a normal font style while the current language is Thai, and
 * restores its authored style otherwise, applying this at Awake and on each language change.
 */
using VeldeFen.Library.Localization;
using TMPro;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Utils
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class ThaiTextMeshProFixes : MonoBehaviour
    {
        private TextMeshProUGUI textMeshProUGUI;
        private FontStyles fontStyles;

        void Awake()
        {
            TryGetComponent(out textMeshProUGUI);
            // Cached before any change so the authored style can be restored after switching away
            // from Thai.
            fontStyles = textMeshProUGUI.fontStyle;
            OnLanguageChange();
            LocalizationManager.Instance.OnLanguageChange += OnLanguageChange;
        }

        private void OnDestroy()
        {
            LocalizationManager.Instance.OnLanguageChange -= OnLanguageChange;
        }

        private void OnLanguageChange()
        {
            if (LocalizationManager.Instance.currentLanguage == SystemLanguage.Thai)
            {
                textMeshProUGUI.fontStyle = FontStyles.Normal;
            }
            else
            {
                textMeshProUGUI.fontStyle = fontStyles;
            }
        }
    }
}
