/*
 * Shows a localized loading label and cycles zero to three dots beside it, one step every 0.1
 * seconds, while the object stays active.
 */
using System.Collections;
using VeldeFen.Library.Localization;
using TMPro;
using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    public class LoadingText : MonoBehaviour
    {
        [SerializeField] private string localizationKey;

        private TextMeshProUGUI label;
        [SerializeField] private TextMeshProUGUI dotsLabel;

        private void Awake()
        {
            // With no TextMeshProUGUI on the same object, the component disables itself and its
            // GameObject.
            if (TryGetComponent(out label))
            {
                label.text = LocalizationManager.Instance.GetString(localizationKey);
            }
            else
            {
                enabled = false;
                gameObject.SetActive(false);
            }
        }

        private void OnEnable()
        {
            // Started on every enable; deactivating the object stops the coroutine.
            StartCoroutine(AnimateText());
        }

        private IEnumerator AnimateText()
        {
            var k = 0;
            while (gameObject.activeInHierarchy)
            {
                // k runs 0, 1, 2, 3 and wraps at 4, so the dot pattern repeats every 0.4 seconds.
                if (k > 3) k = 0;
                yield return new WaitForSeconds(.1f);

                // The label is re-read each step, so a language change appears without
                // re-enabling.
                label.text = LocalizationManager.Instance.GetString(localizationKey);
                dotsLabel.text = "";
                for (var i = 0; i < k; i++)
                {
                    dotsLabel.text += ".";
                }

                k++;
            }
        }
    }
}
