using System;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace VeldeFen.Highwater.Cinematics
{
    /// <summary>
    /// Cinematic that plays only while its Lua condition holds.
    /// </summary>
    public class ConditionalCinematic : CinematicPlayer
    {
        [SerializeField, LuaConditionsWizard]
        private string condition;

        /// <summary>
        /// Returns false without playing when the condition fails; otherwise onFinished runs once
        /// the cinematic ends.
        /// </summary>
        public bool PlayWithCallback(Action onFinished)
        {
            if (!string.IsNullOrWhiteSpace(condition) && !Lua.IsTrue(condition))
                return false;

            void Finished()
            {
                OnCinematicFinished -= Finished;
                onFinished?.Invoke();
            }

            OnCinematicFinished += Finished;
            Play();
            return true;
        }
    }
}
