/*
 * Floats a sibling ActionGroupSelection over a prop in the world. SetPropTrigger stores the prop
 * node's world position, and LateUpdate projects it through the main camera every frame. Its own
 * Select steps through the sibling's buttons without undo handling and without skipping
 * non-interactable buttons.
 */
using System;
using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    using BattleSystem.BattleItems;
    using BattleSystem.BattleItems.Inventory;
    using BattleSystem.BattleItems.MoveActions;
    using BattleSystem.Core;
    using Consts;
    using Tutorial;
    using static Tutorial.TutorialData;
    using Library.Localization;
    using TMPro;
    using UnityEngine.UI;
    
    [RequireComponent(typeof(ActionGroupSelection))]
    public class ActionGroupSelectionRadial : MonoBehaviour {
        private ActionGroupSelection actionGroupSelection;
        /// <summary>
        /// Independent of the sibling's IsInFocus; SetGroupSelected changes only this flag.
        /// </summary>
        public bool IsInFocus { get;  private set; }
        [SerializeField] float verticalOffset = 50;
        private Vector3 myLocation = Vector3.zero;
        RectTransform rectTransform;
        
        /// <summary>
        /// Fetched lazily, so the sibling is found even when this is used before Awake.
        /// </summary>
        public ActionGroupSelection ActionGroupSelection {
            get {
                if(actionGroupSelection == null) {
                    TryGetComponent(out actionGroupSelection);
                }
                return actionGroupSelection;
            }
        }
        
        void Awake() {
            TryGetComponent(out actionGroupSelection);
            TryGetComponent(out rectTransform);
        }

        public void SetGroupSelected(bool selected) {
            IsInFocus = selected;
        }

        public void SetPropTrigger(IActivate activate)
        {
            myLocation = (activate.CurrentNode.WorldPosition);
        }

        /// <summary>
        /// The anchor is the world origin until SetPropTrigger runs. The offset assumes a
        /// 1080-pixel-high screen and scales with height: 50 at 1440 pixels becomes about 66.7
        /// pixels upward.
        /// </summary>
        private void LateUpdate()
        {
            var pos = Camera.main.WorldToScreenPoint(myLocation);
            pos = new Vector3(pos.x, pos.y + verticalOffset*Screen.height/1080f, pos.z);
            rectTransform.position = pos;
        }
        
        /// <summary>
        /// Returns false when the target is out of range; SelectedIndex changes only through the
        /// sibling's button callback.
        /// </summary>
        public bool Select(int direction, bool forceSelect = false) {
            int selection = ActionGroupSelection.SelectedIndex >= 0 ? (ActionGroupSelection.SelectedIndex + direction) : 0;
            if(forceSelect) {
                selection = direction > 0 ? 0 : (ActionGroupSelection.actions.Count - 1);
            } 

            if(selection >= 0 && selection < ActionGroupSelection.actions.Count) {
                if(ActionGroupSelection.SelectedIndex >= 0 && ActionGroupSelection.SelectedIndex < ActionGroupSelection.actions.Count) {
                    ActionGroupSelection.actions[ActionGroupSelection.SelectedIndex].OnDeselect();
                }

                ActionGroupSelection.actions[selection].OnSelected();
                return true;
            }

            return false;
        }
    }
}
