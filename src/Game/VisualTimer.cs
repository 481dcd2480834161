/*
 * Shows a LaunchTimer's time on four digit meshes, one for each digit of MM:SS. Whenever the timer
 * reports an update, it sets the _Number shader property on each mesh's material.
 */
using System;
using VeldeFen.Highwater.Game.Realtime;
using UnityEngine;

namespace VeldeFen.Highwater.Game
{
    public class VisualTimer : MonoBehaviour
    {
        private static readonly int NUMBER = Shader.PropertyToID("_Number");
        [SerializeField] private LaunchTimer launchTimer;
        [SerializeField] private MeshRenderer minut1;
        [SerializeField] private MeshRenderer minut2;
        [SerializeField] private MeshRenderer second1;
        [SerializeField] private MeshRenderer second2;

        private void Start()
        {
            if (launchTimer != null)
            {
                launchTimer.OnTimerUpdate += SetTime;
            }
        }

        private void OnDestroy()
        {
            if (launchTimer != null)
            {
                launchTimer.OnTimerUpdate -= SetTime;
            }
        }

        /// <summary>
        /// Formats the seconds as two-digit total minutes and two-digit seconds. For example, 125.7
        /// seconds gives 02 and 05, so the digits 0, 2, 0, 5.
        /// </summary>
        private void SetTime(float time)
        {
            var timeSpan = TimeSpan.FromSeconds(time);
            string minutes = $"{(int)timeSpan.TotalMinutes:D2}";
            string seconds = $"{timeSpan.Seconds:D2}";

            SetTimeForDigit(minut1, minutes[0].ToString());
            SetTimeForDigit(minut2, minutes[1].ToString());
            SetTimeForDigit(second1, seconds[0].ToString());
            SetTimeForDigit(second2, seconds[1].ToString());
        }

        private void SetTimeForDigit(MeshRenderer renderer, string time)
        {
            // Using renderer.material gives each renderer its own material instance, so every
            // digit keeps its own number.
            renderer.material.SetFloat(NUMBER, int.Parse(time));
        }
    }
}
