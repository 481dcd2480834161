// Stand-in for UnityEngine.UI (Unity UI): layout components (not computed, values kept) and GraphicRaycaster.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour { }

    public class VerticalLayoutGroup : LayoutGroup { }

    public class GridLayoutGroup : LayoutGroup { }

    public class LayoutElement : UIBehaviour
    {
        public float minWidth { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
    }

    public static class LayoutRebuilder
    {
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        /// <summary>
        /// Hits the active raycast targets below it whose rectangle holds the position, read as world coordinates
        /// (a screen-space canvas), the last drawn first; nothing when its Canvas is disabled.
        /// </summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            if (TryGetComponent(out Canvas canvas) && !canvas.enabled)
                return;
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            for (int i = graphics.Length - 1; i >= 0; i--)
            {
                Graphic g = graphics[i];
                if (g.raycastTarget && g.IsActive() && g.rectTransform != null
                    && g.rectTransform.rect.Contains(g.rectTransform.InverseTransformPoint(eventData.position)))
                    resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, screenPosition = eventData.position });
            }
        }
    }
}
