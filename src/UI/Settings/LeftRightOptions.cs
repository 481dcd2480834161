/*
 * Base class for a selectable that cycles through a list of labels with left and right input,
 * while up and down move focus to neighbouring selectables. Subclasses implement SetOptions and
 * OnValueChange. SetOptions calls InitializeValueLabels before SetFirstIndex, and OnValueChange
 * applies the new index. The base runs SetOptions on Awake and on every language change. Left and
 * right wrap around both ends of the list.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.Settings
{
    public abstract class LeftRightOptions : Selectable
    {
        [SerializeField] private TextMeshProUGUI valueLabel;

        /// <summary>
        /// Index into valueLabels of the option being shown.
        /// </summary>
        protected int currentIndex;

        /// <summary>
        /// Holds the caller's list reference as passed to InitializeValueLabels.
        /// </summary>
        protected List<string> valueLabels;

        protected abstract void OnValueChange(int index);

        protected abstract void SetOptions();

        protected override void Awake()
        {
            base.Awake();
            // Options are built in Awake so labels exist before the first move or redraw.
            SetOptions();
            Library.Localization.LocalizationManager.Instance.OnLanguageChange += SetOptions;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Library.Localization.LocalizationManager.Instance.OnLanguageChange -= SetOptions;
        }

        protected void SetFirstIndex(int index)
        {
            currentIndex = index;
            // Only this path redraws the label, so OnValueChange implementations must lead back
            // here to update the text.
            RefreshVisual();
        }

        protected void InitializeValueLabels(List<string> valuesLabelsIds)
        {
            valueLabels = valuesLabelsIds;
        }

        public override void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                // Any other direction is ignored.
                default:
                    return;
                case MoveDirection.Right:
                    OnMoveRight();
                    return;
                case MoveDirection.Up:
                    Navigate(eventData, FindSelectableOnUp());
                    return;
                case MoveDirection.Left:
                    OnMoveLeft();
                    return;
                case MoveDirection.Down:
                    Navigate(eventData, FindSelectableOnDown());
                    return;
            }
        }

        private void Navigate(AxisEventData eventData, Selectable sel)
        {
            // Focus moves only to a target that exists and is active; otherwise the current
            // selection stays.
            if (sel != null && sel.IsActive())
                eventData.selectedObject = sel.gameObject;
        }

        public virtual void OnMoveLeft()
        {
            if (currentIndex - 1 >= 0)
            {
                currentIndex--;
            }
            else
            {
                // Moving left from the first entry wraps to the last: with 4 labels, index 0
                // becomes 3.
                currentIndex = valueLabels.Count - 1;
            }

            OnValueChange(currentIndex);
        }

        public virtual void OnMoveRight()
        {
            if (currentIndex + 1 < valueLabels.Count)
            {
                currentIndex++;
            }
            else
            {
                // Moving right from the last entry wraps to the first: with 4 labels, index 3
                // becomes 0.
                currentIndex = 0;
            }

            OnValueChange(currentIndex);
        }

        private void RefreshVisual()
        {
            // This assumes currentIndex lies within valueLabels; an empty list would throw here.
            valueLabel.text = valueLabels[currentIndex];
        }
    }
}
