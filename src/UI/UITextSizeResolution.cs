/*
 * Switches a TextMeshPro label between its authored font size and a low-resolution size when the
 * screen height is at or below LOW_RES_HEIGHT, rechecking on each PC resolution change.
 */
using VeldeFen.Highwater.UI.Settings;
using TMPro;
using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class UITextSizeResolution : MonoBehaviour
    {
        public const int LOW_RES_HEIGHT = 800;
        [SerializeField] private float fontSizeOnLowRes;
        private float originalFontSize;

        private TextMeshProUGUI textMeshProUGUI;
        
        void Awake()
        {
            TryGetComponent(out textMeshProUGUI);
            originalFontSize = textMeshProUGUI.fontSize;
            CheckRes();
            ResolutionSettingsPC.onResolutionChanged += CheckRes;
        }

        private void OnDestroy()
        {
            ResolutionSettingsPC.onResolutionChanged -= CheckRes;
        }

        private void CheckRes()
        {
            // A size below 5, such as an unset 0, disables the switch.
            if (fontSizeOnLowRes < 5)
            {
                return;
            }
            // Example: with an authored size of 36 and a low-res size of 28, a screen 720 pixels
            // high uses 28, and at 1080 the label returns to 36.
            if (Screen.height <= LOW_RES_HEIGHT)
            {
                textMeshProUGUI.fontSize = fontSizeOnLowRes;
            }
            else
            {
                textMeshProUGUI.fontSize = originalFontSize;
            }
        }
    }
}
