// Stand-in for UnityEngine.UI (Unity UI): Graphic and the drawn components, which keep the values they are given.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        /// <summary>
        /// Null when unset in this stub, unlike Unity, which falls back to defaultMaterial.
        /// </summary>
        public Material material { get; set; }
        public bool raycastTarget { get; set; } = true;
        public virtual Material materialForRendering => material;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        private float fill = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get => fill;
            set => fill = Mathf.Clamp01(value);
        }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }
}
