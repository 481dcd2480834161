/*
 * Scales the TextMeshPro label on the same object between its authored font size and 1.3 times
 * that size. The choice follows the stored dialog size at wake and then both font-size selectors'
 * static events until the object is destroyed.
 */
using TMPro;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Settings
{
    public class DialogFontSize : MonoBehaviour
    {
        private TextMeshProUGUI textMeshProUGUI;
        private float startFontSize;

        private void Awake()
        {
            TryGetComponent(out textMeshProUGUI);
            // Captured once, so repeated switches always scale from the authored size instead of
            // compounding, e.g. 20 becomes 26 and then returns to 20.
            startFontSize = textMeshProUGUI.fontSize;
            UpdateFontSize(SettingsValues.GetDialogSize() == 1);
            DialogFontSizeDropdown.FontSizeSet += UpdateFontSize;
            DialogFontSizePC.FontSizeSet += UpdateFontSize;
        }

        private void OnDestroy()
        {
            DialogFontSizeDropdown.FontSizeSet -= UpdateFontSize;
            DialogFontSizePC.FontSizeSet -= UpdateFontSize;
        }

        private void UpdateFontSize(bool large)
        {
            textMeshProUGUI.fontSize = large ? 1.3f * startFontSize : startFontSize;
        }
    }
}
