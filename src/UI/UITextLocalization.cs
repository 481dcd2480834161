/*
 * Fills a TextMeshPro label with the localized string for its key each time it is enabled and
 * whenever the language changes.
 */
using VeldeFen.Library.Localization;
using TMPro;
using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class UITextLocalization : MonoBehaviour
    {
        private TextMeshProUGUI textMeshProUGUI;
        
        [SerializeField, LocalizedText]
        private string localizationKey;
        
        private void Awake()
        {
            TryGetComponent(out textMeshProUGUI);
            LocalizationManager.Instance.OnLanguageChange += LocalizeText;
        }

        private void OnDestroy()
        {
            // Skips unsubscribing when the manager instance is already null at teardown.
            if (LocalizationManager.Instance != null)
            {
                LocalizationManager.Instance.OnLanguageChange -= LocalizeText;
            }
        }

        private void OnEnable()
        {
            LocalizeText();
        }

        private void LocalizeText()
        {
            textMeshProUGUI.text = LocalizationManager.Instance.GetString(localizationKey);
        }
        public void SetKey(string key)
        {
            // Does not refresh the label; the new key appears on the next enable or language
            // change.
            localizationKey = key;
        }
    }
}
