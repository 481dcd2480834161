/*
 * Records which boosters, books and newspapers the player has examined, and triggers collection
 * achievements. A static list holds the current saved game's items and moves through RecordData
 * and ApplyData. Books and newspapers are also merged into a per-story PlayerPrefs list through
 * CollectableAchievementSaver, and that list outlives any one saved game. AddItem filters and
 * deduplicates an item, updates both stores, checks achievements and then asks for a game save.
 */
using System;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem;
using VeldeFen.Highwater.Commons;
using VeldeFen.Highwater.Game.Realtime;
using VeldeFen.Highwater.Game.Realtime.ObservableItems;
using VeldeFen.Highwater.Social.Achievements;
using VeldeFen.Library.Localization;
using VeldeFen.Library.Utils;
using PixelCrushers;
using UnityEngine;

namespace VeldeFen.Highwater.SaversSystem
{
    public class ObservableSaver : Saver
    {

        [System.Serializable]
        public class ObservableDataItem
        {
            [LocalizedText, SerializeField] public string itemTitle;
            [LocalizedText, SerializeField] public string flavorText;
            [SerializeField] public ObservableItemType itemType;
        }

        /// <summary>
        /// This list is static, so it is shared by every instance and keeps its contents until
        /// ApplyData replaces it.
        /// </summary>
        private static List<ObservableDataItem> _observedData = new List<ObservableDataItem>();

        /// <summary>
        /// Parses the stored JSON on every access, so each call returns a fresh list for the
        /// current story.
        /// </summary>
        public static List<ObservableDataItem> BooksAndNewspapers => JsonHelper.FromJson<ObservableDataItem>(CollectableAchievementSaver.GetCollectables());
        public override void Awake()
        {
            ApplyData(SaveSystem.currentSavedGameData.GetData(key));
        }

        public override string RecordData()
        {
            var data = JsonHelper.ToJson(_observedData);
            return data;
        }

        public override void ApplyData(string s)
        {
            var data = JsonHelper.FromJson<ObservableDataItem>(s);

            // A null parse result resets the list to empty rather than keeping the previous game's
            // items.
            if (data == null) { _observedData = new List<ObservableDataItem>(); return; }

            data.ForEach(item =>
                {
                    // Boosters keep their saved type. Other items are typed again from their
                    // titles, and a title with neither word keeps its saved type.
                    if (item.itemType == ObservableItemType.Booster) return;

                    // Title matching is case-insensitive here, as is the check in AddItem.
                    var itemTitle = item.itemTitle.ToLower();

                    // Book wins over newspaper: a title that holds both words becomes Book.
                    if (itemTitle.Contains("book"))
                    {
                        item.itemType = ObservableItemType.Book;
                    }
                    else if (itemTitle.Contains("newspaper"))
                    {
                        item.itemType = ObservableItemType.Newspaper;
                    }
                });
            
            _observedData = data;
        }

        
        public static void AddItem(CommonObservable commonObservable, int boosterCount, int booksCount, int newspaperCount)
        {
            if (commonObservable is AttackActionObservable || commonObservable is InventoryObservable { IsBooster: false })
            {
                return;
            }
            
            
            
            // Titles are compared with ==, so this duplicate check is exact and case-sensitive. A
            // repeated title stops everything below, including the achievement check and the save.
            if (_observedData.Find(item => item.itemTitle == commonObservable.itemTitle) != null) return;

            // Inventory items become Booster, any other title containing book becomes Book, and
            // everything else becomes Newspaper. ApplyData differs here, since it keeps the saved
            // type for such titles.
            var observableItem = new ObservableDataItem
            {
                itemTitle = commonObservable.itemTitle,
                flavorText = commonObservable.flavorText,
                itemType = commonObservable is InventoryObservable
                    ? ObservableItemType.Booster
                    : commonObservable.itemTitle.ToLower().Contains("book")
                        ? ObservableItemType.Book
                        : ObservableItemType.Newspaper
            };

            _observedData.Add(observableItem);

            if (observableItem.itemType != ObservableItemType.Booster)
            {
                var savedCollectablesJson = CollectableAchievementSaver.GetCollectables();
                var observableSaverData = new List<ObservableDataItem>();
                // An empty string means nothing has been stored for this story yet, so the list
                // starts empty.
                if (savedCollectablesJson != "")
                {
                    observableSaverData = JsonHelper.FromJson<ObservableDataItem>(savedCollectablesJson);
                }
                if (observableSaverData.Find(p => p.itemTitle == observableItem.itemTitle) == null)
                {
                    observableSaverData.Add(observableItem);
                }
                CollectableAchievementSaver.SaveCollectables(JsonHelper.ToJson(observableSaverData));
            }
            

            CheckAchievements(observableItem, boosterCount, booksCount, newspaperCount);
            SaveSystemValues.SaveGame();
        }

        private static void CheckAchievements(ObservableDataItem observableDataItem, int boosterCount, int booksCount, int newspaperCount)
        {
            if (SaveSystemValues.StoryType != StoryType.Main) return;
            
            // Books and newspapers are counted in the stored per-story list, which AddItem has
            // just updated. Boosters are counted in the current game's static list.
            var observableJsonData = CollectableAchievementSaver.GetCollectables();
            
            var observableSavableData = JsonHelper.FromJson<ObservableDataItem>(observableJsonData);
        
            
            switch (observableDataItem.itemType)
            {
                case ObservableItemType.Book:
                    // Fires when the stored count equals the given total, e.g. booksCount 12 with
                    // 12 Book entries stored; a count above the total does not fire.
                    if (booksCount == observableSavableData.FindAll(i => i.itemType == ObservableItemType.Book).Count)
                    {
                        AchievementManager.Trigger(AchievementId.Bookworm);
                    }
                    break;
                case ObservableItemType.Newspaper:
                    if (newspaperCount == observableSavableData.FindAll(i => i.itemType == ObservableItemType.Newspaper).Count)
                    {
                        AchievementManager.Trigger(AchievementId.HighwaterToday);
                    }
                    break;
                case ObservableItemType.Booster:
                    if (boosterCount == _observedData.FindAll(i => i.itemType == ObservableItemType.Booster).Count)
                    {
                        AchievementManager.Trigger(AchievementId.SupplementJunkie);
                    }
                    break;
            }
        }
    }
    
    
}
