// Stand-in for UnityEngine (Unity engine core): RectTransform, a Transform with anchors, pivot and size.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        private Vector2 anchorMinField = new Vector2(0.5f, 0.5f), anchorMaxField = new Vector2(0.5f, 0.5f);
        private Vector2 pivotField = new Vector2(0.5f, 0.5f), sizeDeltaField = new Vector2(100f, 100f);

        public Vector2 anchorMin
        {
            get => anchorMinField;
            set => Keep(() => anchorMinField = value);
        }

        public Vector2 anchorMax
        {
            get => anchorMaxField;
            set => Keep(() => anchorMaxField = value);
        }

        public Vector2 pivot
        {
            get => pivotField;
            set => Keep(() => pivotField = value);
        }

        public Vector2 sizeDelta
        {
            get => sizeDeltaField;
            set => Keep(() => sizeDeltaField = value);
        }

        public Vector2 anchoredPosition
        {
            get => new Vector2(localPos.x, localPos.y) - AnchorReference();
            set
            {
                var r = AnchorReference();
                localPosition = new Vector3(r.x + value.x, r.y + value.y, localPos.z);
            }
        }

        public Rect rect
        {
            get
            {
                var s = ParentSize();
                float w = sizeDeltaField.x + s.x * (anchorMaxField.x - anchorMinField.x);
                float h = sizeDeltaField.y + s.y * (anchorMaxField.y - anchorMinField.y);
                return new Rect(-pivotField.x * w, -pivotField.y * h, w, h);
            }
        }

        private Vector2 ParentSize() => parentT is RectTransform p ? p.rect.size : Vector2.zero;

        private Vector2 AnchorReference()
        {
            if (!(parentT is RectTransform p)) return Vector2.zero;
            var r = p.rect;
            return new Vector2(r.x + r.width * Mathf.Lerp(anchorMinField.x, anchorMaxField.x, pivotField.x),
                r.y + r.height * Mathf.Lerp(anchorMinField.y, anchorMaxField.y, pivotField.y));
        }

        private void Keep(System.Action change)
        {
            var a = anchoredPosition;
            var size = rect.size;
            change();
            anchoredPosition = a;
            if (go != null && rect.size != size) EngineLoop.SendMessage(go, "OnRectTransformDimensionsChange", null, false);
        }
    }
}
