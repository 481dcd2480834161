using VeldeFen.Highwater.Game.Realtime;
using VeldeFen.Highwater.UI.QuestUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a badge with the number of quests completed since the quest map was last opened. Opening
/// the map clears it.
/// </summary>
public class QuestMapButton : MonoBehaviour
{
    [SerializeField]
    private Image notifImage;
    [SerializeField]
    private TextMeshProUGUI notifLabel;
    private int notifCount;
    void Awake()
    {
        Interactable.QuestSuccess += OnQuestCompleted;
        QuestMap.MapOpend += OnOpen;
    }

    protected void OnDestroy()
    {
        Interactable.QuestSuccess -= OnQuestCompleted;
        QuestMap.MapOpend -= OnOpen;
    }

    private void OnQuestCompleted(QuestConversationItem obj)
    {
        // The count keeps rising until OnOpen runs, even while the badge is showing.
        notifCount++;
        notifLabel.text = notifCount.ToString();
        notifImage.gameObject.SetActive(true);
        // Moves the button last among its siblings so it draws on top of them.
        transform.SetAsLastSibling();
    }

    public void OnOpen()
    {
        notifCount = 0;
        notifImage.gameObject.SetActive(false);
    }
}
