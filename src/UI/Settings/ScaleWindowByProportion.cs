/*
 * Swaps this transform between its authored scale and a uniform ultrawide scale whenever either
 * resolution settings class reports a change. The choice depends on whether the screen aspect
 * ratio exceeds 1.8.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.Settings
{
    public class ScaleWindowByProportion : MonoBehaviour
    {
        private float targetProportion = 1.8f;

        [SerializeField]
        private float targetScaleForUltraWide;

        private Vector3 originalScale;


        private void Awake()
        {
            ResolutionSettings.onResolutionChanged += OnResolutionChanged;
            ResolutionSettingsPC.onResolutionChanged += OnResolutionChanged;

            // Captured before the first check, so an ultrawide start does not record the ultrawide
            // scale as the original.
            originalScale = transform.localScale;

            OnResolutionChanged();
        }

        private void OnDestroy()
        {
            ResolutionSettings.onResolutionChanged -= OnResolutionChanged;
            ResolutionSettingsPC.onResolutionChanged -= OnResolutionChanged;
        }

        private void OnResolutionChanged()
        {
            // Example: 2560x1080 gives 2.37 and uses the ultrawide scale, while 1920x1080 gives
            // 1.78 and restores the original.
            if (((float)Screen.width / Screen.height) > targetProportion)
            {
                transform.localScale = targetScaleForUltraWide * Vector3.one;
                return;
            }

            transform.localScale = originalScale;
        }
    }
}
