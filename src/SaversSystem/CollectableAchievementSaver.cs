/*
 * Keeps a collectables JSON string in PlayerPrefs under a separate key for each story type,
 * outside the numbered save slots. Both public methods read SaveSystemValues.StoryType on every
 * call, so the story must be set before saving or reading, or the wrong key is used. Data kept
 * here belongs to no save slot, so it persists across different saved games.
 */
using UnityEngine;

namespace VeldeFen.Highwater.SaversSystem
{
    public static class CollectableAchievementSaver
    {
        private const string COLLECTABLES_JSON = "CollectablesJson";
        private const string COLLECTABLES_JSON_DLC_1 = "CollectablesJsonDlc1";
        private const string COLLECTABLES_JSON_DLC_2 = "CollectablesJsonDlc2";

        public static void SaveCollectables(string collectablesJson)
        {
            // A story type without a case writes nothing.
            switch (SaveSystemValues.StoryType)
            {
                case StoryType.Main:
                    SaveCollectablesMain(collectablesJson);
                    break;
                case StoryType.Ark:
                    SaveCollectablesDlc1(collectablesJson);
                    break;
                case StoryType.Aftermath:
                    SaveCollectablesDlc2(collectablesJson);
                    break;
            }
        }

        public static string GetCollectables()
        {
            switch (SaveSystemValues.StoryType)
            {
                case StoryType.Main:
                    return GetCollectablesMain();
                case StoryType.Ark:
                    return GetCollectablesDlc1();
                case StoryType.Aftermath:
                    return GetCollectablesDlc2();
                // Unknown story types read as an empty string, the same value PlayerPrefs returns
                // for a key that was never written.
                default:
                    return "";
            }
        }

        private static void SaveCollectablesMain(string collectablesJson)
        {
            PlayerPrefs.SetString(COLLECTABLES_JSON, collectablesJson);
        }

        private static string GetCollectablesMain()
        {
            // Returns an empty string until the first save for this story.
            return PlayerPrefs.GetString(COLLECTABLES_JSON);
        }

        private static void SaveCollectablesDlc1(string collectablesJson)
        {
            PlayerPrefs.SetString(COLLECTABLES_JSON_DLC_1, collectablesJson);
        }

        private static string GetCollectablesDlc1()
        {
            return PlayerPrefs.GetString(COLLECTABLES_JSON_DLC_1);
        }

        private static void SaveCollectablesDlc2(string collectablesJson)
        {
            PlayerPrefs.SetString(COLLECTABLES_JSON_DLC_2, collectablesJson);
        }

        private static string GetCollectablesDlc2()
        {
            return PlayerPrefs.GetString(COLLECTABLES_JSON_DLC_2);
        }
    }
}
