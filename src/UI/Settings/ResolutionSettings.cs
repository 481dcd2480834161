using VeldeFen.Library.Settings;
using VeldeFen.Library.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Settings
{
    public class ResolutionSettings : DropDownController
    {
        private List<string> resolutions;
        private Dictionary<string, List<string>> refreshRates;

        /// <summary>
        /// Static event, raised by SetNewResolution only when the screen size is seen to change.
        /// </summary>
        public static event Action onResolutionChanged;

        protected override void Awake()
        {
            base.Awake();
            SetOptions();
        }

        public override void OnValueSelected(int value)
        {
            // The current fullscreen state is passed on, so picking a resolution never toggles
            // fullscreen.
            StartCoroutine(SetNewResolution(resolutions[value], Screen.fullScreen));
        }

        protected override void SetOptions()
        {
            // The resolution list filled here is the same list OnValueSelected indexes into.
            DisplaySettings.GetResolutionsAndRefreshRate(out resolutions, out refreshRates);

            List<string> resolutionsLabelIds = new();

            int resolutionIndex = 0;

            for (int i = 0; i < resolutions.Count; i++)
            {
                resolutionsLabelIds.Add(resolutions[i]);

                // The match is a string comparison; if none matches, index 0 is selected.
                if (DisplaySettings.GetCurrentResolution() == resolutions[i])
                {
                    resolutionIndex = i;
                }
            }

            dropdown.AddOptions(resolutionsLabelIds);

            dropdown.SetValueWithoutNotify(resolutionIndex);
        }

        /// <summary>
        /// Applies a resolution string and watches for a few frames to see whether the screen size
        /// changed. It raises onResolutionChanged if it sees a change, then always runs onFinish.
        /// Being public and static, it can be started from outside this dropdown.
        /// </summary>
        public static IEnumerator SetNewResolution(string resolutionString, bool fullscreen, Action onFinish = null)
        {
            // The string is expected in the form "1920x1080", which splits into 1920 and 1080;
            // int.Parse throws on any other shape.
            string[] xSplit = resolutionString.Split('x');

            int width = int.Parse(xSplit[0]);
            int height = int.Parse(xSplit[1]);

            // The size before the call is kept so a change can be detected afterwards.
            int lastWidth = Screen.width;
            int lastHeight = Screen.height;

            Screen.SetResolution(width, height, fullscreen);

            // The size is checked three times: once in the same frame and then after each of two
            // yielded frames; if it is still unchanged, no event is raised.
            for (int i = 0; i < 3; i++)
            {
                if (lastHeight != Screen.height || lastWidth != Screen.width)
                {
                    onResolutionChanged?.Invoke();
                    break;
                }

                yield return null;
            }

            // onFinish runs whether or not a change was seen.
            onFinish?.Invoke();
        }
    }
}
