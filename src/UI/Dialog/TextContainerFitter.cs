/*
 * Sizes a dialogue text box to its text and resizes the box's parent around it. SetSize runs on
 * enable and whenever the text's preferred size differs from the cached one. It takes the text's
 * preferred height and a width clamped to the layout element's range and widened to fit the name
 * text. It then keeps the parent's extra height, re-pivots the parent toward the pointer and
 * requests a layout rebuild.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.Dialog
{
    [AddComponentMenu("Layout/TMP Dialog Size Fitter")]
    public class TextContainerFitter : MonoBehaviour
    {
        #region Variables
        [SerializeField] private TextMeshProUGUI name_TMProUGUI;
        [SerializeField] private TextMeshProUGUI m_TMProUGUI;

        public TextMeshProUGUI TextMeshPro
        {
            get
            {
                // Falls back to the first TextMeshProUGUI on this object or its children;
                // TMPRectTransform is filled only on this path.
                if (m_TMProUGUI == null && transform.GetComponentInChildren<TextMeshProUGUI>())
                {
                    m_TMProUGUI = transform.GetComponentInChildren<TextMeshProUGUI>();
                    m_TMPRectTransform = m_TMProUGUI.rectTransform;
                }
                return m_TMProUGUI;
            }
        }

        RectTransform m_RectTransform;
        RectTransform m_ParentRectTransform;

        public RectTransform rectTransform
        {
            get
            {
                if (m_RectTransform == null)
                {
                    m_RectTransform = GetComponent<RectTransform>();
                }
                return m_RectTransform;
            }
        }

        public RectTransform parentRectTransform
        {
            get
            {
                if (m_ParentRectTransform == null)
                {
                    m_ParentRectTransform = (RectTransform)rectTransform.parent.gameObject.GetComponent<RectTransform>();
                }
                return m_ParentRectTransform;
            }
        }

        [SerializeField] private RectTransform pointer;

        [SerializeField]
        private LayoutElement textLayout;

        RectTransform m_TMPRectTransform;
        public RectTransform TMPRectTransform => m_TMPRectTransform;

        float m_PreferredHeight;
        public float PreferredHeight
        {
            get { return m_PreferredHeight; }
        }

        float m_PreferredWidth;
        public float PreferredWidth
        {
            get { return m_PreferredWidth; }
        }
        #endregion

        #region Core
        /// <summary>
        /// Method to update the size of the container
        /// </summary>
        private void SetSize()
        {
            // Empty or unmeasured text has a zero preferred size, so the box keeps its last size.
            if (TextMeshPro == null || TextMeshPro.preferredHeight == 0 || TextMeshPro.preferredWidth == 0)
            {
                return;
            }

            m_PreferredHeight = TextMeshPro.preferredHeight;
            m_PreferredWidth = Mathf.Clamp(TextMeshPro.preferredWidth, textLayout.minWidth, textLayout.preferredWidth);
            
            // For example, text 500 wide with a layout range of 100 to 400 and a name 120 wide
            // gives a width of 400.
            m_PreferredWidth = Mathf.Max(m_PreferredWidth, name_TMProUGUI.preferredWidth);
            // Measured before resizing so the parent keeps the same extra height: a parent of 120
            // and a box of 100 give 20, so 60 of text makes the parent 80.
            var heightDiff = parentRectTransform.sizeDelta.y - rectTransform.sizeDelta.y;
            rectTransform.sizeDelta = new Vector2(PreferredWidth, PreferredHeight);

            SetupParentTransform(heightDiff);

            SetDirty();
        }

        private void SetupParentTransform(float heightDiff)
        {
            parentRectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, rectTransform.sizeDelta.y + heightDiff);

            // Guards the division. Pivot x is the pointer's position as a fraction of the width,
            // counted from the right edge when the position is negative: a width of 200 with
            // pointer x -40 gives 0.8, and with pointer x 40 gives 0.2.
            if (parentRectTransform.sizeDelta.x > 0f)
            {
                float x = pointer.anchoredPosition.x < 0f ? (parentRectTransform.sizeDelta.x + pointer.anchoredPosition.x) / parentRectTransform.sizeDelta.x : pointer.anchoredPosition.x / parentRectTransform.sizeDelta.x;
                parentRectTransform.pivot = new Vector2(x, parentRectTransform.pivot.y);
            }
        }

        private void OnEnable()
        {
            SetSize();
        }
        private void LateUpdate()
        {
            // The cached width is clamped, so when clamping changes it this comparison stays
            // unequal and SetSize repeats every frame.
            if (PreferredHeight != TextMeshPro.preferredHeight ||
                PreferredWidth != TextMeshPro.preferredWidth)
            {
                SetSize();
            }
        }

        //Mimic LayoutComponent behaviours
        public bool IsActive()
        {
            return isActiveAndEnabled;
        }

        /// <summary>
        /// Mark the layout as dirty.
        /// </summary>
        private void SetDirty()
        {
            if (!IsActive())
                return;

            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        /// <summary>
        /// Callback for when the rect transform has changed.
        /// </summary>
        private void OnRectTransformDimensionsChange()
        {
            SetDirty();
        }
        #endregion
    }
}
