/*
 * Swaps a RectTransform between its authored scale and a smaller uniform scale when the screen is
 * 800 pixels high or less, rechecking whenever the PC resolution setting changes.
 */
using VeldeFen.Highwater.UI.Settings;
using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class UIScaleResolution : MonoBehaviour
    {
        [SerializeField] private float scaleOnLowRes;
        private float originalScale;
        private RectTransform rectTransform;
        
        void Start()
        {
            TryGetComponent(out rectTransform);
            // Only the x component is kept, so restoring applies it uniformly to all axes.
            originalScale = rectTransform.localScale.x;
            CheckRes();
            ResolutionSettingsPC.onResolutionChanged += CheckRes;
        }

        private void OnDestroy()
        {
            ResolutionSettingsPC.onResolutionChanged -= CheckRes;
        }

        private void CheckRes()
        {
            // A value below 0.1, such as an unset 0, turns the feature off.
            if (scaleOnLowRes < 0.1f)
            {
                return;
            }
            if (Screen.height <= 800)
            {
                rectTransform.localScale = Vector3.one * scaleOnLowRes;
            }
            else
            {
                rectTransform.localScale = Vector3.one * originalScale;
            }
        }
    }
}
