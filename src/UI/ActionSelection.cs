/*
 * Drives one selectable action tile. Start copies the Title, Range, Damage and Amo strings into
 * their labels once. Selection calls keep the IsSelected flag, the Animator's Active bool, the
 * selected frame and the optional checkmark in step. OnActionSelect and OnSelected advance
 * selectionState, then raise OnSelect with the tile and a clicked flag. OnDeselect, also run from
 * OnDisable, resets the state and the visuals. Derived tiles can override OnActionSelect and reuse
 * SelectedCallback and SetSelectedState.
 */
using System;
using VeldeFen.Highwater;
using VeldeFen.Highwater.BattleSystem.Grid;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace VeldeFen.Highwater.UI
{
    public class ActionSelection : MonoBehaviour
    {
        /// <summary>
        /// Hashed once so every SetBool call passes the integer id instead of hashing the parameter
        /// name each time.
        /// </summary>
        protected static readonly int _ACTIVE = Animator.StringToHash("Active");
        public int SelectionIndex;
        [UnityEngine.SerializeField] protected Animator animator;
        [SerializeField] private TextMeshProUGUI title;
        [SerializeField] private TextMeshProUGUI range;
        [SerializeField] private TextMeshProUGUI damage;
        [SerializeField] private TextMeshProUGUI amo;
        [SerializeField] private Image defaultImage;
        [SerializeField] private Image cooldownImage;
        [SerializeField] private TextMeshProUGUI cooldownText;
        [SerializeField] protected Image selectedFrame;
        [SerializeField] private RectTransform checkmark;
        [SerializeField] private Button button;

        public GameObject LeftSeparator { get; set; }

        public bool IsSelected { get; set; }

        public Node Node { get; set; }

        public string ID { get; set; }

        public string Title { get; set; }

        public bool confirmationNeeded { get; private set; }

        public event Action<ActionSelection, bool> OnSelect;

        private string _range = "";

        public string Range
        {
            // A non-empty value gains a leading colon and space, so "3" reads back as ": 3"; an
            // empty value stays empty and the label shows nothing.
            get => _range.Length > 0 ? $": {_range}" : "";
            set => _range = value;
        }

        private string _damage = "";

        public string Damage
        {
            get => _damage.Length > 0 ? $": {_damage}" : "";
            set
            {
                // The damage label is hidden when the new value is empty; the null check covers
                // tiles that have no damage label.
                if (damage) damage.gameObject.SetActive(value != "");
                _damage = value;
            }
        }

        private string _amo = "";

        public string Amo
        {
            get => _amo.Length > 0 ? $": {_amo}" : "";
            set => _amo = value;
        }

        public string Suffix { get; set; }

        public GameObject SelectionFrame { get; private set; }

        /// <summary>
        /// Labels are filled only here, so Title, Range, Damage and Amo must be set before the
        /// first frame; later changes do not rewrite the text.
        /// </summary>
        private void Start()
        {
            SelectionFrame = defaultImage.gameObject;

            animator.SetBool(_ACTIVE, IsSelected);

            title.text = Title;
            if (range)
            {
                range.text = Range;
            }
            
            if (damage)
            {
                damage.text = Damage;
            }
            
            if (amo)
            {
                amo.text = Amo;
            }
        }


        /// <summary>
        /// Keeps the animator in step with IsSelected each time the tile is re-enabled.
        /// </summary>
        private void OnEnable()
        {
            animator.SetBool(_ACTIVE, IsSelected);
        }

        public virtual void OnActionSelect()
        {
            OnSelected(true);
        }

        protected void SelectedCallback(bool selected)
        {
            OnSelect?.Invoke(this, selected);
        }

        public ActionSelectionState selectionState { get; set; } = ActionSelectionState.None;

        public void OnSelected(bool clicked = false)
        {
            // Each call steps the state up by one and stops at Activate, so repeated selections
            // settle on Activate instead of running past the last value.
            selectionState = selectionState >= ActionSelectionState.Activate ? ActionSelectionState.Activate : selectionState + 1;

            // The visual switch runs only on the first selection, but the callback still fires on
            // every call.
            if (!IsSelected) SetSelectedState();
            
            SelectedCallback(clicked);
        }

        protected void SetSelectedState()
        {
            IsSelected = true;
            animator.SetBool(_ACTIVE, IsSelected);
            selectedFrame.gameObject.SetActive(true);
            SetCheckmark();
        }

        private void OnDisable()
        {
            // Disabling always clears selection, so a re-enabled tile comes back unselected and in
            // the None state.
            OnDeselect();
        }

        public void OnDeselect()
        {
            selectionState = ActionSelectionState.None;
            selectedFrame.gameObject.SetActive(false);
            IsSelected = false;
            animator.SetBool(_ACTIVE, IsSelected);
            SetCheckmark();
        }

        public void SetCooldown(int currentTime, int totalTime)
        {
            cooldownImage.gameObject.SetActive(true);
            // The float cast makes this a fractional fill: currentTime 2 and totalTime 4 give 0.5.
            // The text shows the raw current value.
            cooldownImage.fillAmount = (float)currentTime / totalTime;
            cooldownText.text = $"{currentTime}";
        }

        public virtual void SetDefaultImage(Sprite sprite)
        {
            if (defaultImage) defaultImage.sprite = sprite;
        }

        public void SetConfirmation(bool confirmation)
        {
            confirmationNeeded = confirmation;
            SetCheckmark();
        }

        private void SetCheckmark()
        {
            if (checkmark == null) return;
            // The checkmark shows only while the tile is both selected and marked as needing
            // confirmation; tiles without a checkmark skip this.
            checkmark.gameObject.SetActive(confirmationNeeded & IsSelected);
        }

        public void SetInteractable(bool interactable)
        {
            button.interactable = interactable;
        }

        public bool IsInteractable => button.interactable;

    }
}
