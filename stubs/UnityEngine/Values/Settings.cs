// Stand-in for UnityEngine (Unity engine core): Screen, QualitySettings, RenderSettings and their enums; they keep their values, resolution, full screen and quality level in PlayerPrefs across starts.
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Screen size, the full-screen flag and the quality level are read from and written to
    /// PlayerPrefs, so they last between runs. The other settings are plain static values.
    /// </summary>
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed list in this stub, whereas Unity reports the modes the monitor supports.
        /// </summary>
        private static readonly Resolution[] Modes =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 2560, height = 1440, refreshRate = 60 },
            new Resolution { width = 3840, height = 2160, refreshRate = 60 }
        };

        public static int width => PlayerPrefs.GetInt("Screen.width", 1920);
        public static int height => PlayerPrefs.GetInt("Screen.height", 1080);

        public static bool fullScreen
        {
            get => PlayerPrefs.GetInt("Screen.fullScreen", 1) != 0;
            set => PlayerPrefs.SetInt("Screen.fullScreen", value ? 1 : 0);
        }

        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions => (Resolution[])Modes.Clone();

        public static void SetResolution(int w, int h, bool full)
        {
            PlayerPrefs.SetInt("Screen.width", w);
            PlayerPrefs.SetInt("Screen.height", h);
            fullScreen = full;
        }
    }

    public static class QualitySettings
    {
        public static string[] names => new[] { "Low", "Medium", "High", "Ultra" };
        public static int vSyncCount { get; set; } = 1;
        public static float lodBias { get; set; } = 1f;
        public static int maximumLODLevel { get; set; }

        public static int GetQualityLevel() => PlayerPrefs.GetInt("QualitySettings.level", 2);
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        /// <summary>
        /// applyExpensiveChanges is ignored, and the four fixed names set the range, whereas Unity
        /// uses the project's own levels.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => PlayerPrefs.SetInt("QualitySettings.level", Mathf.Clamp(index, 0, names.Length - 1));
    }

    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Color subtractiveShadowColor { get; set; } = new Color(0.42f, 0.48f, 0.63f, 1f);
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
}
