/*
 * Shows the current level goal as localized text. The key is "level_goal_" plus the goal's enum
 * name, and each "##" in the text is replaced by a number. The text is rebuilt when the language
 * changes, and a button collapses or expands the label and background while swapping its own
 * sprite.
 */
using VeldeFen.Highwater.BattleSystem;
using VeldeFen.Library.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI
{
    public class LevelGoalInfo : MonoBehaviour
    {
        private const string LEVEL_GOAL_PREFIX = "level_goal_";
        [SerializeField] private Image backgroundImage;
        [SerializeField] private TextMeshProUGUI label;
        [SerializeField] private Image buttonImage;
        [SerializeField] private Sprite closeButtonSprite;
        [SerializeField] private Sprite openButtonSprite;
        private LevelGoal levelGoal;
        private int param;

        private void Awake()
        {
            LocalizationManager.Instance.OnLanguageChange += UpdateText;
        }

        private void OnDestroy()
        {
            LocalizationManager.Instance.OnLanguageChange -= UpdateText;
        }

        /// <summary>
        /// Rebuilds from the goal and number that SetLevelGoal stored. If the language changes
        /// before any call, the enum's default value and 0 are used.
        /// </summary>
        private void UpdateText()
        {
            var goalText = LocalizationManager.Instance.GetString(LEVEL_GOAL_PREFIX + levelGoal.ToString());
            // For example, a localized "Reach ## points" with param 5 becomes "Reach 5 points".
            label.text = goalText.Replace("##", param.ToString());
        }

        public void SetLevelGoal(LevelGoal levelGoal, int param)
        {
            gameObject.SetActive(true);
            this.levelGoal = levelGoal;
            this.param = param;
            var goalText = LocalizationManager.Instance.GetString(LEVEL_GOAL_PREFIX + levelGoal.ToString());
            label.text = goalText.Replace("##", param.ToString());
        }

        public void HideLevelGoal()
        {
            gameObject.SetActive(false);
        }

        public void OpenClose()
        {
            // The label's current visibility decides the direction: hiding it shows the open
            // sprite, and showing it shows the close sprite.
            if (label.gameObject.activeInHierarchy)
            {
                buttonImage.sprite = openButtonSprite;
                label.gameObject.SetActive(false);
                backgroundImage.enabled = false;
            }
            else
            {
                buttonImage.sprite = closeButtonSprite;
                label.gameObject.SetActive(true);
                backgroundImage.enabled = true;
            }
        }
    }
}
