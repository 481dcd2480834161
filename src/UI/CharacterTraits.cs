/*
 * Builds a row of trait icon buttons from a list of traits and shows the localized title and full
 * description of the selected trait, with a frame moved over its button. Each Show destroys the
 * previous buttons, clones the prefab into the prefab's own parent and then selects index 0.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Library.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI
{
    public class CharacterTraits : MonoBehaviour
    {
        public const string _TRAIT_TITLE = "trait_title_";
        public const string _TRAIT_FULL_DESCRIPTION = "trait_full_desc_";

        [SerializeField] private TraitIconData traitIconData;
        [SerializeField] private TextMeshProUGUI actionName;
        [SerializeField] private TextMeshProUGUI actionDescription;
        [SerializeField] private Button buttonPrefab;
        [SerializeField] private Image selectionFrame;

        /// <summary>
        /// The first button, used as the focus target, or null when the list is empty.
        /// </summary>
        public GameObject First { get; private set; }

        List<Button> buttonList = new List<Button>();

        private List<TraitsDedicated> traitsDedicateds;

        public void Show(List<TraitsDedicated> traitsDedicateds)
        {
            First = null;
            foreach (var button in buttonList)
            {
                Destroy(button.gameObject);
            }

            buttonList.Clear();
            this.traitsDedicateds = traitsDedicateds;
            gameObject.SetActive(true);

            for (var i = 0; i < traitsDedicateds.Count; i++)
            {
                var newButton = Instantiate(buttonPrefab, buttonPrefab.transform.parent);
                newButton.image.sprite = traitIconData.GetTraitIcon(traitsDedicateds[i].traitsType);
                // Copied on each pass so every listener captures its own index instead of the
                // single shared loop variable.
                var index = i;
                newButton.onClick.AddListener(() => { OnButtonClick(index); });
                newButton.gameObject.SetActive(true);
                buttonList.Add(newButton);
            }

            if (buttonList.Count > 0) First = buttonList[0].gameObject;

            // Moving the selection frame to the last sibling draws it above the newly added
            // buttons.
            selectionFrame.transform.SetAsLastSibling();
            OnButtonClick(0);
        }

        private void OnButtonClick(int index)
        {
            // With no traits, clears both texts and hides the frame instead of indexing an empty
            // list.
            if (buttonList.Count == 0)
            {
                actionDescription.text = "";
                actionName.text = "";
                selectionFrame.gameObject.SetActive(false);
                return;
            }

            selectionFrame.gameObject.SetActive(true);
            selectionFrame.rectTransform.anchoredPosition = buttonList[index].image.rectTransform.anchoredPosition;
            // The enum name of the trait type forms the suffix of both localization keys.
            ShowForItem(traitsDedicateds[index].traitsType.ToString());
        }

        public void ShowForItem(string actionID)
        {
            actionDescription.text = LocalizationManager.Instance.GetString($"{_TRAIT_FULL_DESCRIPTION}{actionID}");
            actionName.text = LocalizationManager.Instance.GetString($"{_TRAIT_TITLE}{actionID}");
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
