/*
 * Achievement backend that uses Steamworks through SteamManager. Update asks Steam for current
 * stats until the request succeeds. TriggerAchievement unlocks the achievement named after the
 * enum value and stores stats. It then checks every other id and also unlocks Boondoggle once all
 * of them are achieved.
 */
using System;
using VeldeFen.Highwater.Social.Achievements;
using JetBrains.Annotations;
using Steamworks;
using UnityEngine;

namespace VeldeFen.Highwater.Social.Platforms
{
    public class SteamPlatform: PlatformBase
    {
        private bool requestedStats;

        private void Awake()
        {
            if (!SteamManager.Initialized)
            {
                Debug.LogError("Steam Manager hasn't be initialized");
                return;
            }
            Debug.Log("<color=green>Steam Platform Loaded!</color>");
        }

        private void Update()
        {
            if (!requestedStats)
            {
                if (!SteamManager.Initialized)
                {
                    // When Steam is not initialized, requesting stops for good and is not retried
                    // later.
                    requestedStats = true;
                    return;
                }

                bool success = SteamUserStats.RequestCurrentStats();
            
                // A failed request leaves the flag false, so it is retried next frame.
                requestedStats = success;
            }
        }

        public override void TriggerAchievement(AchievementId achievementId)
        {
            if (!SteamManager.Initialized) {
                Debug.LogError("[ACHIEVEMENTS] Steam Manager hasn't be initialized");
                return;
            }
            // we have to use the same name as in the editor (case sensitive!)
            SteamUserStats.SetAchievement(achievementId.ToString());
            // we need to store stats for the achievements to be saved permanently.
            SteamUserStats.StoreStats();
            // Runs after each unlock, so Boondoggle is granted by whichever achievement completes
            // the set.
            TryTriggerPlatinumAchievement();
        }

        private void TryTriggerPlatinumAchievement()
        {
            bool completedAll = true;
            
            foreach (AchievementId id in Enum.GetValues(typeof(AchievementId)))
            {
                // Boondoggle is skipped so it does not block its own unlock.
                if(id == AchievementId.Boondoggle)continue;
                SteamUserStats.GetAchievement(id.ToString(), out bool achieved);
                if (!achieved)
                {
                    completedAll = false;
                    // The loop stops at the first locked achievement; no further ids are queried.
                    break;
                }
            }

            if (completedAll)
            {
                SteamUserStats.SetAchievement(AchievementId.Boondoggle.ToString());
                SteamUserStats.StoreStats();
            }
            
        }
    }
}
