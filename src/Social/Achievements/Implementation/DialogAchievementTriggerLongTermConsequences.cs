/*
 * While enabled, registers a Lua function named TriggerAchievementLongTermConsequences on this
 * instance, letting dialogue grant the LongTermConsequences achievement.
 */
using System;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Random = UnityEngine.Random;

namespace VeldeFen.Highwater.Social.Achievements.Implementation
{
    public class DialogAchievementTriggerLongTermConsequences : MonoBehaviour
    {
        void OnEnable()
        {
            Lua.RegisterFunction("TriggerAchievementLongTermConsequences", this,
                SymbolExtensions.GetMethodInfo(() => TriggerAchievementLongTermConsequences()));
        }

        void OnDisable()
        {
            // Removing it on disable means the function exists only while this component is
            // enabled.
            Lua.UnregisterFunction("TriggerAchievementLongTermConsequences");
        }

        public void TriggerAchievementLongTermConsequences()
        {
            AchievementManager.Trigger(AchievementId.LongTermConsequences);
        }
    }
}
