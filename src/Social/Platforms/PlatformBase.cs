/*
 * Abstract component that every achievement backend derives from; AchievementManager calls
 * TriggerAchievement on the spawned instance.
 */
using VeldeFen.Highwater.Social.Achievements;
using UnityEngine;

namespace VeldeFen.Highwater.Social.Platforms
{
    public abstract class PlatformBase : MonoBehaviour
    {
        public abstract void TriggerAchievement(AchievementId achievementId);
    }
}
