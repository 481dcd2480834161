/*
 * Saves and restores the three inventory lists of a sibling Inventory component through the
 * PixelCrushers save system. On a new game Awake resets the inventory and calls SaveGame(0), then
 * clears the new-game flag so later loads apply stored data. Otherwise it applies the data stored
 * under this saver's key. It also writes fresh save data after each won battle result, but not
 * after a loss.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.UI;
using System.Collections.Generic;
using PixelCrushers;
using VeldeFen.Highwater.SaversSystem;

namespace VeldeFen.Highwater
{
    public class InventorySaver : Saver
    {
        private Inventory _inventory;
        protected Data _data = new Data();
        public override void Awake()
        {
            _inventory = GetComponent<Inventory>();
            if (SaveSystemValues.IsNewGame)
            {
                _inventory.SetToInitialData();
                // The new-game flag is cleared only after this save, so the first load of a new
                // game does not read stale data.
                SaveSystemValues.SaveGame(0);
                SaveSystemValues.IsNewGame = false;
            }
            else
                ApplyData(SaveSystem.currentSavedGameData.GetData(key));
            GameresultScreen.OnGameResult += OnGameResult;
        }

        public override void OnDestroy()
        {
            GameresultScreen.OnGameResult -= OnGameResult;
        }

        /// <summary>
        /// Losses are ignored, so the saved inventory keeps its state from the last win or load.
        /// </summary>
        private void OnGameResult(bool isWin)
        {
            if (!isWin) return;
            SaveSystem.UpdateSaveData(this, RecordData());
        }


        public override string RecordData()
        {
            _data.characterInventoryData = _inventory.CharacterInventoryData;
            _data.boosterItems = _inventory.BoosterInventoryItems;
            _data.weaponItems = _inventory.WeaponInventoryItems;
            return SaveSystem.Serialize(_data);
        }

        public override void ApplyData(string s)
        {
            // The current _data is passed to Deserialize along with the string. A null result
            // returns early and leaves both _data and the inventory unchanged.
            Data data = SaveSystem.Deserialize<Data>(s, _data);
            if (data == null) return;
            _data = data;
            _inventory.CharacterInventoryData = _data.characterInventoryData;
            _inventory.WeaponInventoryItems = _data.weaponItems;
            _inventory.BoosterInventoryItems = _data.boosterItems;
        }

        /// <summary>
        /// The serialized shape of the inventory. Each list starts empty, so a fresh saver records
        /// empty lists, not nulls.
        /// </summary>
        [System.Serializable]
        public class Data
        {
            public List<CharacterInventoryDataItem> characterInventoryData = new List<CharacterInventoryDataItem>();
            public List<BoosterInventoryDedicated> boosterItems = new List<BoosterInventoryDedicated>();
            public List<WeaponInventoryDedicated> weaponItems = new List<WeaponInventoryDedicated>();
        }
    }
}
