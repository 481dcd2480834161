/*
 * Grants PerfectRun only when every listed generator reports full health.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Props;
using JetBrains.Annotations;
using UnityEngine;

namespace VeldeFen.Highwater.Social.Achievements.Implementation
{
    public class PerfectRunAchievementTrigger : MonoBehaviour
    {
        [SerializeField] private List<GeneratorProp> generators;

        [UsedImplicitly]
        public void TryTriggerAchievement()
        {
            foreach (GeneratorProp generatorProp in generators)
            {
                // Any generator below full health returns early; an empty list grants the
                // achievement immediately.
                if(!generatorProp.IsFullHealth){return;}
            }
            AchievementManager.Trigger(AchievementId.PerfectRun);
        }
    }
}
