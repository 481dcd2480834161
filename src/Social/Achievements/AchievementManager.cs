/*
 * Singleton kept across scene loads. It instantiates the PlatformBase prefab for the current
 * target as a child and forwards achievement triggers to it. The target is fixed to Steam by
 * GetCurrentPlatformTarget. Static callers use Trigger, which ignores calls when no instance
 * exists, and PlatformTarget, which returns Debug in that case.
 */
using System.Collections;
using VeldeFen.Highwater.Social.Platforms;
using UnityEngine;

namespace VeldeFen.Highwater.Social.Achievements
{
    public class AchievementManager : MonoBehaviour
    {
        private static AchievementManager _instance;
        [SerializeField] private SocialPlatforms socialPlatforms;
        private SocialPlatformTarget target;
        public static SocialPlatformTarget PlatformTarget => _instance != null ? _instance.target : SocialPlatformTarget.Debug;
        private PlatformBase _platform;
        
        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (_instance != this)
            {
                // Later copies destroy themselves, so the first instance survives scene changes.
                Destroy(gameObject);
            }
        }

        private IEnumerator Start()
        {
            target = GetCurrentPlatformTarget();
            // Needs socialPlatforms to have an entry for the target, because GetPlatform returns
            // null when none matches.
            _platform = Instantiate(socialPlatforms.GetPlatform(target).Prefab, transform, true);
            yield return null;
        }

        private static SocialPlatformTarget GetCurrentPlatformTarget()
        {
            return SocialPlatformTarget.Steam;
        }

        private void TriggerAchievement(AchievementId achievementId)
        {
            _platform.TriggerAchievement(achievementId);
        }

        public static void Trigger(AchievementId achievementId)
        {
            if (_instance == null) {return;}
            _instance.TriggerAchievement(achievementId);
        }
    }
}
