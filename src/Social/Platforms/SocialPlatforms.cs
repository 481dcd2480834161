/*
 * Asset listing the Platform entries that AchievementManager looks up by target.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.Social.Platforms
{
    [CreateAssetMenu(fileName = "SocialPlatforms", menuName = "VeldeFen/Social Platforms", order = 0)]
    public class SocialPlatforms : ScriptableObject
    {
        [SerializeField] private List<Platform> platforms;

        public Platform GetPlatform(SocialPlatformTarget target)
        {
            // Linear search: with duplicate targets the first entry wins, and no match returns
            // null.
            for (int i = 0; i < platforms.Count; i++)
            {
                if (platforms[i].Target == target)
                {
                    return platforms[i];
                }
            }

            return null;
        }
    }
}
