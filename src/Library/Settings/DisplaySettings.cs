using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Library.Settings
{
    /// <summary>
    /// Resolutions as "WIDTHxHEIGHT" strings, e.g. "1920x1080".
    /// </summary>
    public static class DisplaySettings
    {
        /// <summary>
        /// Rebuilds both collections from the screen's modes: each resolution once, in the screen's
        /// order, and the refresh rates (Hz, as text) each one offers.
        /// </summary>
        public static void GetResolutionsAndRefreshRate(out List<string> resolutions, out Dictionary<string, List<string>> refreshRates)
        {
            resolutions = new List<string>();
            refreshRates = new Dictionary<string, List<string>>();
            foreach (var mode in Screen.resolutions)
            {
                var resolution = mode.width + "x" + mode.height;
                if (!refreshRates.TryGetValue(resolution, out var rates))
                {
                    resolutions.Add(resolution);
                    refreshRates[resolution] = rates = new List<string>();
                }

                rates.Add(mode.refreshRate.ToString());
            }
        }

        public static string GetCurrentResolution()
        {
            return Screen.width + "x" + Screen.height;
        }
    }
}
