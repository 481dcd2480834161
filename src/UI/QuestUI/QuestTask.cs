/*
 * Fills one quest entry on the map with a done marker, a title and a description. The title gets a
 * localized mandatory label in parentheses, and the description goes through ThaiFontAdjuster when
 * the current language is Thai.
 */
using VeldeFen.Library.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.QuestUI
{
    public class QuestTask : MonoBehaviour
    {
        public const string MANDATORY_LABEL = "mandatory_label";
        [SerializeField] private Image done;
        [SerializeField] private TextMeshProUGUI taskName;
        [SerializeField] private TextMeshProUGUI taskDescription;


        public void SetUp(string taskName, string taskDes, bool isDone, bool isMandatory)
        {
            done.gameObject.SetActive(isDone);
            // A title "A" with label text "B" becomes "A (B)". Only the description goes through
            // the Thai adjustment, not the title.
            this.taskName.text = isMandatory ? $"{taskName} ({LocalizationManager.Instance.GetString(MANDATORY_LABEL)})" : taskName;
            if (LocalizationManager.Instance.currentLanguage == SystemLanguage.Thai)
            {
                taskDescription.text = ThaiFontAdjuster.Adjust(taskDes);
            }
            else
            {
                taskDescription.text = taskDes;
            }
        }
    }
}
