// Stand-in for UnityEngine.UI (Unity UI): Selectable, Button, Toggle and Slider; their events invoke the listeners.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        private static readonly List<Selectable> selectables = new List<Selectable>();

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Image m_Image;

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
            }
        }

        public Image image
        {
            // Falls back to this object's Image here, unlike Unity, which returns its
            // targetGraphic as an Image.
            get => m_Image != null ? m_Image : m_Image = GetComponent<Image>();
            set => m_Image = value;
        }

        /// <summary>False when this or an enclosing CanvasGroup is not interactable.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
                return false;
            // Every enclosing CanvasGroup counts here, unlike Unity, which stops at a group whose
            // ignoreParentGroups is set.
            foreach (CanvasGroup group in GetComponentsInParent<CanvasGroup>())
                if (group.enabled && !group.interactable)
                    return false;
            return true;
        }

        protected override void OnEnable()
        {
            selectables.Add(this);
        }

        protected override void OnDisable()
        {
            selectables.Remove(this);
        }

        public Selectable FindSelectableOnLeft() => FindSelectable(Vector3.left);
        public Selectable FindSelectableOnRight() => FindSelectable(Vector3.right);
        public Selectable FindSelectableOnUp() => FindSelectable(Vector3.up);
        public Selectable FindSelectableOnDown() => FindSelectable(Vector3.down);

        /// <summary>The interactable selectable lying most nearly in the direction, nearer ones first.</summary>
        private Selectable FindSelectable(Vector3 dir)
        {
            dir = transform.rotation * dir;
            Selectable best = null;
            float bestScore = 0f;
            foreach (Selectable sel in selectables)
            {
                if (sel == this || !sel.IsInteractable())
                    continue;
                // Offsets run between transform positions here, unlike Unity, which measures from
                // the point on this selectable's rect edge toward the direction and skips
                // selectables whose navigation mode is None.
                Vector3 offset = sel.transform.position - transform.position;
                float dot = Vector3.Dot(dir, offset);
                if (dot <= 0f)
                    continue;
                float score = dot / offset.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = sel;
                }
            }
            return best;
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable sel = eventData.moveDir switch
            {
                MoveDirection.Left => FindSelectableOnLeft(),
                MoveDirection.Right => FindSelectableOnRight(),
                MoveDirection.Up => FindSelectableOnUp(),
                MoveDirection.Down => FindSelectableOnDown(),
                _ => null
            };
            if (sel != null && sel.IsActive())
                eventData.selectedObject = sel.gameObject;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable() && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => m_OnClick;

        private void Press()
        {
            if (IsActive() && IsInteractable())
                m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void Set(bool value, bool notify)
        {
            if (m_IsOn == value)
                return;
            m_IsOn = value;
            if (notify)
                onValueChanged.Invoke(value);
        }

        private void InternalToggle()
        {
            if (IsActive() && IsInteractable())
                isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();

        public float maxValue
        {
            get => m_MaxValue;
            set { m_MaxValue = value; Set(m_Value, true); }
        }

        public float value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            // The minimum is fixed at 0 here, unlike Unity's Slider, which has a settable minValue
            // and rounds when wholeNumbers is set.
            float newValue = Mathf.Clamp(input, 0f, m_MaxValue);
            if (m_Value == newValue)
                return;
            m_Value = newValue;
            if (notify)
                onValueChanged.Invoke(newValue);
        }
    }
}
