/*
 * While enabled, registers the Lua function TriggerAchievementMovieTriviaNight on this instance.
 * Dialogue can then grant MovieTriviaNights.
 */
using System;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Random = UnityEngine.Random;

namespace VeldeFen.Highwater.Social.Achievements.Implementation
{
    public class DialogAchievementTriggerMovieTriviaNight : MonoBehaviour
    {
        void OnEnable()
        {
            Lua.RegisterFunction("TriggerAchievementMovieTriviaNight", this,
                SymbolExtensions.GetMethodInfo(() => TriggerAchievementMovieTriviaNight()));
        }

        void OnDisable()
        {
            // After disable, Lua scripts can no longer call the function by this name.
            Lua.UnregisterFunction("TriggerAchievementMovieTriviaNight");
        }

        public void TriggerAchievementMovieTriviaNight()
        {
            AchievementManager.Trigger(AchievementId.MovieTriviaNights);
        }
    }
}
