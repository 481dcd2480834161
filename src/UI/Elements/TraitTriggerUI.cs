/*
 * Shows a trait banner with a localized title. The text fades in over half a second, holds for
 * half a second, then fades out while rising, and the object is deactivated. Only Bloodlust and
 * HitAndRun set a sprite and play a sound. Any other type keeps the previous sprite and stays
 * silent.
 */
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.Sound;
using VeldeFen.Library.Localization;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.Elements
{
    public class TraitTriggerUI : MonoBehaviour
    {
        private const string TRAIT_BLOODLUST = "event:/Combat Sounds/Bloodlust";
        private const string TRAIT_HIT_AND_RUN = "event:/Combat Sounds/Hit and Run";

        [SerializeField]
        RectTransform animationParent;
        [SerializeField]
        Image image;
        [SerializeField]
        Sprite bloodLust, hitAndRun;
        [SerializeField]
        TextMeshProUGUI textMeshProUGUI;

        public void TriggerTrait(TraitsType traitsType)
        {
            // The key is built from the enum name, for example trait_title_Bloodlust.
            textMeshProUGUI.text = LocalizationManager.Instance.GetString($"trait_title_{traitsType}");

            // Alpha is zeroed before activation so the text does not show at its old alpha on the
            // first frame.
            Color c = textMeshProUGUI.color;
            c.a = 0;
            textMeshProUGUI.color = c;

            // The object must be active before StartCoroutine, since Unity will not start
            // coroutines on an inactive object.
            gameObject.SetActive(true);
            StartCoroutine(AnimateText());

            switch (traitsType)
            {
                case TraitsType.Bloodlust:
                    SoundManager.Play2DEvent(TRAIT_BLOODLUST);
                    image.sprite = bloodLust;
                    break;
                case TraitsType.HitAndRun:
                    SoundManager.Play2DEvent(TRAIT_HIT_AND_RUN);
                    image.sprite = hitAndRun; 
                    break;
            }
        }

        private IEnumerator AnimateText()
        {
            animationParent.anchoredPosition = Vector2.zero;

            Vector2 endPos = new Vector2(0f, 400f);

            float t = 0;
            float animtime = .5f;
            Color color = textMeshProUGUI.color;

            while (t < animtime)
            {
                color.a = Mathf.Lerp(0, 1f, t / animtime);
                textMeshProUGUI.color = color;
                yield return new WaitForEndOfFrame();
                t += Time.deltaTime;
            }
            // t can overshoot, for example 0.52 gives 1.04, but Lerp clamps, so the text ends
            // fully opaque.
            color.a = Mathf.Lerp(0, 1f, t / animtime);
            textMeshProUGUI.color = color;

            yield return new WaitForSeconds(.5f);

            t = 0;
            animtime = .5f;
            while (t < animtime)
            {
                color.a = Mathf.Lerp(1f, 0f, t / animtime);
                textMeshProUGUI.color = color;
                // Rises 400 units over the fade. The object is deactivated right after the loop
                // rather than lerped to the exact end.
                animationParent.anchoredPosition = Vector2.Lerp(Vector2.zero, endPos, t / animtime);
                yield return new WaitForEndOfFrame();
                t += Time.deltaTime;
            }

            gameObject.SetActive(false);
        }
    }
}
