/*
 * Fills a panel with one button per usable action item and shows the name and full description of
 * the chosen one. Show removes skip actions from the given list in place, rebuilds the buttons
 * from a template and selects the first. Each button click moves the shared selection frame onto
 * that button and looks up the localized text by the item's Name.
 */
using System.Collections.Generic;
using VeldeFen.Library.Localization;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace VeldeFen.Highwater.UI
{
    public class CharacterActions : MonoBehaviour
    {
        public const string _ACTION_TITLE = "item_title_";
        public const string _ACTION_FULL_DESCRIPTION = "item_full_desc_";

        [SerializeField] private ActionGroupSelection actionGroupSelection;

        [SerializeField] private TextMeshProUGUI actionName;
        [SerializeField] private TextMeshProUGUI actionDescription;

        [SerializeField] private Button buttonPrefab;

        [SerializeField] private Image selectionFrame;

        private List<Button> buttonList = new List<Button>();
        private List<IActionItem> actionItems;

        public GameObject First { get; private set; }

        public void Show(List<IActionItem> actionItems)
        {
            // This changes the caller's list, and the stored list is that same object, so button
            // indices line up with actionItems.
            actionItems.RemoveAll((IActionItem action) => action is SkipItemAction);
            First = null;
            
            foreach (var button in buttonList)
            {
                Destroy(button.gameObject);
            }
            
            buttonList.Clear();

            this.actionItems = actionItems;
            gameObject.SetActive(true);

            for (var i = 0; i < actionItems.Count; i++)
            {
                // Clones sit beside the template under its parent; each sprite comes from the
                // group lookup by item Name.
                var newButton = Instantiate(buttonPrefab, buttonPrefab.transform.parent);
                newButton.image.sprite = actionGroupSelection.ActionImage(actionItems[i].Name);

                // Per-iteration copy so each listener keeps its own index.
                var index = i;
                newButton.onClick.AddListener(() => OnButtonClick(index));

                newButton.gameObject.SetActive(true);

                buttonList.Add(newButton);
            }

            if (buttonList.Count > 0)
            {
                First = buttonList[0].gameObject;
            }

            selectionFrame.gameObject.SetActive(buttonList.Count > 0);
            // Moving the frame to the last sibling draws it over the newly added buttons.
            selectionFrame.transform.SetAsLastSibling();

            if (buttonList.Count > 0)
            {
                OnButtonClick(0);
            }
            else
            {
                actionDescription.text = "";
                actionName.text = "";
            }
        }

        private void OnButtonClick(int index)
        {
            // Places the frame at the clicked button's anchored position.
            selectionFrame.rectTransform.anchoredPosition = buttonList[index].image.rectTransform.anchoredPosition;

            ShowForItem(actionItems[index].Name);
        }

        public void ShowForItem(string actionID)
        {
            // Keys are built by prefix: a Name of abc reads item_full_desc_abc and item_title_abc.
            actionDescription.text = LocalizationManager.Instance.GetString(_ACTION_FULL_DESCRIPTION + actionID);

            actionName.text = LocalizationManager.Instance.GetString(_ACTION_TITLE + actionID);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
