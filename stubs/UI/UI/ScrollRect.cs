// Stand-in for UnityEngine.UI (Unity UI): ScrollRect, which keeps its content and values; nothing scrolls by itself.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
    }
}
