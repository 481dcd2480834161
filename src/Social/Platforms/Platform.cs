/*
 * Pairs a social platform target with the PlatformBase prefab that AchievementManager instantiates
 * for it.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace VeldeFen.Highwater.Social.Platforms
{
    [Serializable]
    public class Platform
    {
        [SerializeField] private SocialPlatformTarget target;
        /// <summary>
        /// Assets serialized with the field name achievementPrefab still load into this field.
        /// </summary>
        [FormerlySerializedAs("achievementPrefab")] [SerializeField] private PlatformBase prefab;

        public SocialPlatformTarget Target => target;
        public PlatformBase Prefab => prefab;
    }
}
