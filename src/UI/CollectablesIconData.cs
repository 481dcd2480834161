/*
 * An asset that maps each collectable's localized ID to a background sprite and an optional
 * thumbnail. A lookup matches an entry whose ID equals either the title key or the description
 * key. The count properties tally entries by substrings of the lowercased ID, chosen by the
 * current story type.
 */
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Library.Localization;
using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    [CreateAssetMenu(fileName = "CollectablesIconsData", menuName = "Game Icons/collectables icons", order = 0)]
    public class CollectablesIconData : ScriptableObject
    {
        [System.Serializable]
        public class CollectablesIconPair
        {
            [LocalizedText] public string id;
            public Sprite background;
            public Sprite thumbnail;
        }

        [SerializeField] private List<CollectablesIconPair> collectablesIconPairs;

        public Sprite GetBackgroundImage(string titleKey, string descKey)
        {
            return GetPair(titleKey, descKey).background;
        }

        public Sprite GetThumbnail(string titleKey, string descKey)
        {
            var pair = GetPair(titleKey, descKey);
            // Falls back to the background when no thumbnail is set.
            return pair.thumbnail != null ? pair.thumbnail : pair.background;
        }

        private CollectablesIconPair GetPair(string titleKey, string descKey)
        {
            // Returns the first match in list order, or null when no entry matches.
            return collectablesIconPairs.Find(p => p.id.Equals(titleKey) || p.id.Equals(descKey));
        }

        /// <summary>
        /// Ark counts IDs containing dlc_, Aftermath counts IDs containing dlc2_, and any other
        /// story type counts IDs without dlc. For example, Dlc2_Book_A lowercases to dlc2_book_a,
        /// which does not contain dlc_, so it counts only under Aftermath.
        /// </summary>
        public int Count =>
            SaveSystemValues.StoryType switch
            {
                StoryType.Ark => collectablesIconPairs.FindAll(i => i.id.ToLower().Contains("dlc_")).Count,
                StoryType.Aftermath => collectablesIconPairs.FindAll(i => i.id.ToLower().Contains("dlc2_")).Count,
                _ => collectablesIconPairs.FindAll(i => !i.id.ToLower().Contains("dlc")).Count
            };


        /// <summary>
        /// Uses the same story split as Count, limited to book IDs.
        /// </summary>
        public int BookCount =>
            SaveSystemValues.StoryType switch
            {
                StoryType.Ark => collectablesIconPairs.FindAll(i => i.id.ToLower().Contains("dlc_book")).Count,
                StoryType.Aftermath => collectablesIconPairs.FindAll(i => i.id.ToLower().Contains("dlc2_book")).Count,
                _ => collectablesIconPairs.FindAll(i =>
                    i.id.ToLower().Contains("book") && !i.id.ToLower().Contains("dlc")).Count
            };


        public int NewspaperCount =>
            SaveSystemValues.StoryType switch
            {
                StoryType.Ark => collectablesIconPairs.FindAll(i => i.id.ToLower().Contains("dlc_newspapeer")).Count,
                StoryType.Aftermath => collectablesIconPairs.FindAll(i => i.id.ToLower().Contains("dlc2_newspapers")).Count,
                _ => collectablesIconPairs.FindAll(i =>
                    i.id.ToLower().Contains("newspaper") && !i.id.ToLower().Contains("dlc")).Count
            };
    }
}
