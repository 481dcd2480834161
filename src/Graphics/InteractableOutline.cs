/*
 * Fades a shader highlight on the child renderers that sit on the Interactable layer. It does this
 * through one shared MaterialPropertyBlock instead of per-renderer material instances. ShowOutline
 * fades _HighlightOpacity between 0 and 1, and Highlight fades _HighlightColor between white and
 * cyan, each over about 0.2 s.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VeldeFen.Highwater.Graphics
{
    public class InteractableOutline : MonoBehaviour
    {
        private static readonly int _HIGHLIGHT_OPACITY = Shader.PropertyToID("_HighlightOpacity");
        private static readonly int _HIGHLIGHT_COLOR = Shader.PropertyToID("_HighlightColor");
        private List<Renderer> renderers;
        private MaterialPropertyBlock propertyBlock;

        private void Awake()
        {
            // Renderers are collected once here. Children added later, or moved onto the layer
            // afterwards, are not affected.
            renderers = GetComponentsInChildren<Renderer>().ToList().FindAll(r => r.gameObject.layer == LayerMask.NameToLayer("Interactable"));
            propertyBlock = new MaterialPropertyBlock();
            propertyBlock.SetFloat(_HIGHLIGHT_OPACITY, 0);
            propertyBlock.SetColor(_HIGHLIGHT_COLOR, Color.white);
            SetPropertyBlockToRenderers();
        }

        private void SetPropertyBlockToRenderers()
        {
            foreach (var render in renderers) render.SetPropertyBlock(propertyBlock);
        }

        public void ShowOutline(bool active)
        {
            // Stopping all coroutines also halts a running Highlight fade, and Highlight likewise
            // halts an outline fade. The interrupted value stays where it stopped.
            StopAllCoroutines();
            // Coroutines cannot start on an inactive object, so the request is dropped and the
            // current values remain.
            if (gameObject.activeInHierarchy)
                StartCoroutine(ShowOutlineInternal(active));
        }

        private IEnumerator ShowOutlineInternal(bool active)
        {
            var startValue = active ? 0 : 1;
            var endValue = active ? 1 : 0;

            var t = 0f;
            while (t < 1f)
            {
                // At a rate of 5 per second, t reaches 1 after about 0.2 s. The last step may
                // overshoot 1, which Lerp clamps to the end value.
                t += 5f * Time.deltaTime;

                propertyBlock.SetFloat(_HIGHLIGHT_OPACITY, Mathf.Lerp(startValue, endValue, t));
                SetPropertyBlockToRenderers();
                yield return null;
            }
        }

        public void Highlight(bool highlighted)
        {
            StopAllCoroutines();
            if (gameObject.activeInHierarchy)
                StartCoroutine(HighlightInternal(highlighted));
        }

        private IEnumerator HighlightInternal(bool highlighted)
        {
            var startColor = highlighted ? Color.white : Color.cyan;
            var newColor = highlighted ? Color.cyan : Color.white;

            var t = 0f;
            while (t < 1f)
            {
                t += 5f * Time.deltaTime;
                propertyBlock.SetColor(_HIGHLIGHT_COLOR, Color.Lerp(startColor, newColor, t));
                SetPropertyBlockToRenderers();
                yield return null;
            }
        }
    }
}
