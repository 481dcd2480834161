/*
 * Local achievement backend that stores each triggered id in PlayerPrefs under its enum name.
 * Update watches the keyboard. Shift+O fills two text fields with achieved and missing ids and
 * shows the panel, and Shift+C deletes every achievement key. The panel hides when Shift is
 * released or O is released.
 */
using System;
using System.Linq;
using System.Text;
using VeldeFen.Highwater.Social.Achievements;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace VeldeFen.Highwater.Social.Platforms
{
    public class DebugPlatform : PlatformBase
    {
        [SerializeField] private RectTransform achievementPanel;
        [SerializeField] private TextMeshProUGUI achievedText;
        [SerializeField] private TextMeshProUGUI notAchievedText;

        public override void TriggerAchievement(AchievementId achievementId)
        {
            // Only the key's existence matters to ShowAchievements; the stored value 1 is never
            // read.
            PlayerPrefs.SetInt(achievementId.ToString(), 1);
        }

        private void Update()
        {
            // Comparing with == true treats a missing keyboard as no key pressed.
            if (Keyboard.current?.shiftKey.isPressed == true)
            {
                if (Keyboard.current?.oKey.wasPressedThisFrame == true)
                {
                    ShowAchievements();
                }
                else if (Keyboard.current?.cKey.wasPressedThisFrame == true)
                {
                    ClearAchievements();
                }
            }

            if (achievementPanel.gameObject.activeInHierarchy)
            {
                // Using != true means a missing keyboard also counts as Shift released and hides
                // the panel.
                if (Keyboard.current?.shiftKey.isPressed != true || Keyboard.current?.oKey.wasReleasedThisFrame == true)
                {
                    achievementPanel.gameObject.SetActive(false);
                }
            }
        }

        private void ShowAchievements()
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder notAchieved = new StringBuilder();
            // Walks every defined AchievementId and sorts each into one list by whether its
            // PlayerPrefs key exists.
            foreach (var value in Enum.GetValues(typeof(AchievementId)).Cast<AchievementId>())
            {
                string achievement = value.ToString();
                if (PlayerPrefs.HasKey(achievement))
                {
                    sb.AppendLine(achievement);
                }
                else
                {
                    notAchieved.AppendLine(achievement);
                }
            }

            achievedText.text = sb.ToString();
            notAchievedText.text = notAchieved.ToString();
            achievementPanel.gameObject.SetActive(true);
        }

        private void ClearAchievements()
        {
            foreach (var value in Enum.GetValues(typeof(AchievementId)).Cast<AchievementId>())
            {
                    string achievement = value.ToString(); 
                    // Deleting the keys makes every achievement show as not achieved.
                    PlayerPrefs.DeleteKey(achievement);
            }
        }
    }
}
