/*
 * PC resolution selector that lists the display's resolutions and marks the current one. On
 * selection it runs a coroutine that applies the chosen size and raises the static
 * onResolutionChanged event once Unity reports a new screen size. It then rebuilds the options.
 */
using VeldeFen.Library.Settings;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.Settings
{
    public class ResolutionSettingsPC : LeftRightOptions
    {
        public static event Action onResolutionChanged;

        private List<string> resolutions;
        private Dictionary<string, List<string>> refreshRates;

        protected override void OnValueChange(int index)
        {
            // Keeps the current fullscreen mode. SetOptions runs as the finish callback, so the
            // highlighted entry reflects the size actually in effect.
            StartCoroutine(SetNewResolution(resolutions[index], Screen.fullScreen, SetOptions));
        }

        protected override void SetOptions()
        {
            DisplaySettings.GetResolutionsAndRefreshRate(out resolutions, out refreshRates);

            List<string> onScreenResoluations = new();

            // Falls back to the first entry when the current resolution string matches none.
            int index = 0;
            for (int i = 0; i < resolutions.Count; i++)
            {
                onScreenResoluations.Add(resolutions[i]);

                if (DisplaySettings.GetCurrentResolution() == resolutions[i])
                    index = i;
            }

            InitializeValueLabels(onScreenResoluations);
            SetFirstIndex(index);
        }

        public static IEnumerator SetNewResolution(string resolutionString, bool fullscreen, Action onFinish = null)
        {
            // Expects "WIDTHxHEIGHT", e.g. "1920x1080" gives 1920 and 1080; int.Parse throws on
            // any other shape.
            string[] measurements = resolutionString.Split('x');
            int width = int.Parse(measurements[0]);
            int height = int.Parse(measurements[1]);

            int lastWidth = Screen.width;
            int lastHeight = Screen.height;

            Screen.SetResolution(width, height, fullscreen);

            // The screen size may update only after a frame, so it is checked right away and again
            // after one and two yielded frames. If the size never changes, for example because the
            // same resolution was chosen, no event fires but onFinish still runs.
            for (int i = 0; i < 3; i++)
            {
                if (lastHeight != Screen.height || lastWidth != Screen.width)
                {
                    onResolutionChanged?.Invoke();
                    break;
                }
                else
                    yield return null;
            }

            onFinish?.Invoke();
        }
    }
}
