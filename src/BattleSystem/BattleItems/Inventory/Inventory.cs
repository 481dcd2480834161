/*
 * Scene-wide store for items: a shared pool of weapon and booster entries plus per-character lists
 * copied on first use from a CharacterInventoryData asset. Add, remove and replace calls edit
 * these lists and, unless told not to, call SaveSystemValues.SaveGame after the change. The
 * capacity rules, two weapon slots and two boosters per character, sit only in the Can... checks;
 * the add methods do not repeat them. Every per-character call goes through GetCharacterInventory,
 * which may rebuild the data from the asset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.SaversSystem;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Inventory
{
    public class Inventory : MonoBehaviour
    {
        /// <summary>
        /// Cached instance; stays null until a lookup finds an Inventory in the scene.
        /// </summary>
        private static Inventory _instance;

        public static Inventory instance
        {
            get
            {
                // Unity's overloaded == treats a destroyed object as null, so a destroyed instance
                // is looked up again; if no Inventory exists, null is returned and the search
                // repeats on the next access.
                if (_instance != null)
                    return _instance;

                _instance = FindObjectOfType<Inventory>();
                return _instance;
            }
        }

        /// <summary>
        /// Asset holding each character's starting items; read only by SetToInitialData.
        /// </summary>
        [SerializeField] private CharacterInventoryData inventoryDataSo;

        /// <summary>
        /// This list and the booster list below form the shared pool that AddToInventory and
        /// RemoveFromInventory change; they are not tied to any character.
        /// </summary>
        public List<WeaponInventoryDedicated> WeaponInventoryItems { get; set; } =
            new List<WeaponInventoryDedicated>();

        public List<BoosterInventoryDedicated> BoosterInventoryItems { get; set; } =
            new List<BoosterInventoryDedicated>();
        
        private List<CharacterInventoryDataItem> _characterInventoryDataItems;

        public List<CharacterInventoryDataItem> CharacterInventoryData
        {
            get
            {
                // An empty list counts as missing, so assigning an empty list makes the next read
                // rebuild the data from the asset.
                if (_characterInventoryDataItems == null || _characterInventoryDataItems.Count == 0)
                {
                    SetToInitialData();
                }

                return _characterInventoryDataItems;
            }
            set => _characterInventoryDataItems = value;
        }

        /// <summary>
        /// Discards all per-character changes and rebuilds every entry from inventoryDataSo.
        /// </summary>
        public void SetToInitialData()
        {
            _characterInventoryDataItems = new List<CharacterInventoryDataItem>();
            inventoryDataSo.Items.ForEach(i =>
            {
                // Each list is copied so adding or removing here leaves the asset's lists
                // untouched; the item objects inside are still the same instances the asset holds.
                CharacterInventoryDataItem characterInventoryDataItem = new CharacterInventoryDataItem()
                {
                    CharacterId = i.CharacterId,
                    boosterItems = new List<BoosterInventoryDedicated>(i.boosterItems),
                    weaponItems = new List<WeaponInventoryDedicated>(i.weaponItems)
                };
                
                _characterInventoryDataItems.Add(characterInventoryDataItem);
            });
        }

        /// <summary>
        /// Always returns true; an item of any other subtype is not added, yet the save still runs.
        /// </summary>
        public bool AddToInventory(InventoryTypeDedicated inventoryItem, bool saveInSystem = true)
        {
            switch (inventoryItem)
            {
                case WeaponInventoryDedicated weaponInventoryDedicated:
                    WeaponInventoryItems.Add(weaponInventoryDedicated);
                    break;
                case BoosterInventoryDedicated boosterInventoryDedicated:
                    BoosterInventoryItems.Add(boosterInventoryDedicated);
                    break;
            }

            if (saveInSystem)
            {
                SaveSystemValues.SaveGame();
            }

            return true;
        }
        
        /// <summary>
        /// Returns false only when the character has no entry; duplicate and capacity checks live
        /// in CanBeAddedToUnitInventory, not here.
        /// </summary>
        public bool AddToUnitInventory(string characterId, InventoryTypeDedicated inventoryItem, bool saveInSystem = true)
        {
            CharacterInventoryDataItem characterInventoryDataItem = GetCharacterInventory(characterId);

            if (characterInventoryDataItem == null)
            {
                return false;
            }
            
            switch (inventoryItem)
            {
                case WeaponInventoryDedicated weaponInventoryDedicated:
                    characterInventoryDataItem.weaponItems.Add(weaponInventoryDedicated);
                    break;
                case BoosterInventoryDedicated boosterInventoryDedicated:
                    characterInventoryDataItem.boosterItems.Add(boosterInventoryDedicated);
                    break;
            }

            if (saveInSystem)
            {
                SaveSystemValues.SaveGame();
            }

            return true;
        }

        /// <summary>
        /// List.Remove drops only the first matching entry and does nothing when the item is
        /// absent; the save runs either way.
        /// </summary>
        public void RemoveFromInventory(InventoryTypeDedicated inventoryItem, bool saveChange = true)
        {
            switch (inventoryItem)
            {
                case WeaponInventoryDedicated weaponInventoryDedicated:
                    WeaponInventoryItems.Remove(weaponInventoryDedicated);
                    break;
                case BoosterInventoryDedicated boosterInventoryDedicated:
                    BoosterInventoryItems.Remove(boosterInventoryDedicated);
                    break;
            }

            if (saveChange)
            {
                SaveSystemValues.SaveGame();
            }
        }
        
        public void RemoveFromUnitInventory(string characterId, InventoryTypeDedicated inventoryItem, bool saveChange = true)
        {
            CharacterInventoryDataItem characterInventoryDataItem = GetCharacterInventory(characterId);
            
            if (characterInventoryDataItem == null)
            {
                return;
            }
            
            switch (inventoryItem)
            {
                case WeaponInventoryDedicated weaponInventoryDedicated:
                    characterInventoryDataItem.weaponItems.Remove(weaponInventoryDedicated);
                    break;
                case BoosterInventoryDedicated boosterInventoryDedicated:
                    characterInventoryDataItem.boosterItems.Remove(boosterInventoryDedicated);
                    break;
            }

            if (saveChange)
            {
                SaveSystemValues.SaveGame();
            }
        }

        /// <summary>
        /// Removes by type rather than by instance: every booster entry whose inventoryType equals
        /// booster.BoosterType goes, so two entries of the same type are both removed.
        /// </summary>
        public void RemoveBoosterFromUnitInventory(string characterId, Booster booster, bool saveChange = true)
        {
            CharacterInventoryDataItem characterInventoryDataItem = GetCharacterInventory(characterId);
            
            if (characterInventoryDataItem == null)
            {
                return;
            }
            
            characterInventoryDataItem.boosterItems.RemoveAll(i => i.inventoryType == booster.BoosterType);

            if (saveChange)
            {
                SaveSystemValues.SaveGame();
            }
        }
        
        /// <summary>
        /// Decides whether an item may be added to a character without swapping anything out; the
        /// weapon branch also requires CanCarryWeapon.
        /// </summary>
        public bool CanBeAddedToUnitInventory(string characterId, InventoryTypeDedicated inventoryItem)
        {
            CharacterInventoryDataItem characterInventoryDataItem = GetCharacterInventory(characterId);

            if (characterInventoryDataItem == null)
            {
                return false;
            }
            
            switch (inventoryItem)
            {
                case WeaponInventoryDedicated weaponInventoryDedicated:
                    if (characterInventoryDataItem.weaponItems.Contains(inventoryItem) ||
                        weaponInventoryDedicated.Weapon == WeaponItemType.None)
                    {
                        //Can't carry two weapons
                        return false;
                    }
                    // Same as count + occupation <= 2: empty with a 1-slot weapon gives -1 + 1 = 0
                    // and passes; holding one and adding a 1-slot weapon gives 0 + 1 = 1 and
                    // passes; holding one and adding a 2-slot weapon gives 0 + 2 = 2 and fails.
                    if ((characterInventoryDataItem.weaponItems.Count - 1) + weaponInventoryDedicated.InventorySlotOccupation < 2  && CanCarryWeapon(characterId, weaponInventoryDedicated))
                    {
                        return true;
                    }
                    break;
                case BoosterInventoryDedicated boosterInventoryDedicated:
                    // The same item twice, or an entry still of type None, is refused.
                    if (characterInventoryDataItem.boosterItems.Contains(inventoryItem) ||
                        boosterInventoryDedicated.inventoryType == InventoryType.None)
                    {
                        return false;
                    }
                    // Holding 0 or 1 booster lets another in; at 2 the check fails.
                    if (characterInventoryDataItem.boosterItems.Count < 2)
                    {
                        return true;
                    }
                    break;
            }
            
            return false;
        }

        /// <summary>
        /// An empty EquiptableByCharacters list lets every character carry the weapon; otherwise
        /// the id must equal an entry exactly, by ordinal, case-sensitive comparison.
        /// </summary>
        public static bool CanCarryWeapon(string characterId, WeaponInventoryDedicated weaponInventoryDedicated)
        {
            return weaponInventoryDedicated.EquiptableByCharacters.Count == 0 ||
                   weaponInventoryDedicated.EquiptableByCharacters.Exists(c => c.Equals(characterId));
        }

        /// <summary>
        /// The branch follows oldItem's type and newItem is cast to the same weapon type, so both
        /// must be of one kind.
        /// </summary>
        public bool CanBeSwappedWith(string characterId, InventoryTypeDedicated oldItem, InventoryTypeDedicated newItem)
        {
            CharacterInventoryDataItem characterInventoryDataItem = GetCharacterInventory(characterId);
            
            if (characterInventoryDataItem == null)
            {
                return false;
            }
            
            switch (oldItem)
            {
                case WeaponInventoryDedicated currentWeaponInventoryDedicated:
                    WeaponInventoryDedicated weaponInventoryDedicated = newItem as WeaponInventoryDedicated;
                    
                    // Frees the old weapon's slots before counting the new one: holding one 1-slot
                    // weapon and swapping it for a 2-slot weapon gives 1 - 1 + 2 = 2, which is
                    // allowed.
                    if (characterInventoryDataItem.weaponItems.Count - currentWeaponInventoryDedicated.InventorySlotOccupation +
                        weaponInventoryDedicated.InventorySlotOccupation <= 2
                        && CanCarryWeapon(characterId, weaponInventoryDedicated))
                    {
                        return true;
                    }
                    break;
                case BoosterInventoryDedicated boosterInventoryDedicated:
                    // count - 1 < 2 means the swap passes whenever the character holds two or
                    // fewer boosters.
                    if (characterInventoryDataItem.boosterItems.Count - 1 < 2)
                    {
                        return true;
                    }
                    break;
            }
            
            return false;
        }

        /// <summary>
        /// Same duplicate, None and CanCarryWeapon rules as CanBeAddedToUnitInventory but with no
        /// slot count, so it only asks whether the item suits the character.
        /// </summary>
        public bool CanCharacterCarryThisItem(string characterId, InventoryTypeDedicated inventoryItem)
        {
            CharacterInventoryDataItem characterInventoryDataItem = GetCharacterInventory(characterId);

            if (characterInventoryDataItem == null)
            {
                return false;
            }
            
            switch (inventoryItem)
            {
                case WeaponInventoryDedicated weaponInventoryDedicated:
                    if (characterInventoryDataItem.weaponItems.Contains(inventoryItem) ||
                        weaponInventoryDedicated.Weapon == WeaponItemType.None)
                    {
                        //Can't carry two weapons
                        return false;
                    }
                    if (CanCarryWeapon(characterId, weaponInventoryDedicated))
                    {
                        return true;
                    }
                    break;
                case BoosterInventoryDedicated boosterInventoryDedicated:
                    if (characterInventoryDataItem.boosterItems.Contains(inventoryItem) ||
                        boosterInventoryDedicated.inventoryType == InventoryType.None)
                    {
                        return false;
                    }
                    return true;
            }
            
            return false;
        }

        /// <summary>
        /// This overload checks neither item and returns true for any pair.
        /// </summary>
        public bool CanBeSwappedWith(InventoryTypeDedicated oldItem, InventoryTypeDedicated newItem)
        {
            return true;
        }

        /// <summary>
        /// Replaces oldItem in place, so the new item keeps the same list position; the branch
        /// follows oldItem's type.
        /// </summary>
        public void ReplaceUnitItem(string characterId, InventoryTypeDedicated oldItem, InventoryTypeDedicated newItem,
            bool saveChange = true)
        {
            CharacterInventoryDataItem characterInventoryDataItem = GetCharacterInventory(characterId);
            
            if (characterInventoryDataItem == null)
            {
                return;
            }

            int index;
            
            switch (oldItem)
            {
                case WeaponInventoryDedicated weaponInventoryDedicated:
                    // oldItem must already be in the character's list, since IndexOf returns -1
                    // otherwise and the indexer throws ArgumentOutOfRangeException; newItem must
                    // be the same subtype, or the as cast stores null.
                    index = characterInventoryDataItem.weaponItems.IndexOf(weaponInventoryDedicated);
                    characterInventoryDataItem.weaponItems[index] = newItem as WeaponInventoryDedicated;
                    break;
                case BoosterInventoryDedicated boosterInventoryDedicated:
                    index = characterInventoryDataItem.boosterItems.IndexOf(boosterInventoryDedicated);
                    characterInventoryDataItem.boosterItems[index] = newItem as BoosterInventoryDedicated;
                    break;
            }

            if (saveChange)
            {
                SaveSystemValues.SaveGame();
            }
        }
        
        /// <summary>
        /// Reading CharacterInventoryData can trigger SetToInitialData; returns the first entry
        /// with an equal id, or null when the character is unknown.
        /// </summary>
        public CharacterInventoryDataItem GetCharacterInventory(string characterId)
        {
            return CharacterInventoryData.FirstOrDefault(c => c.CharacterId == characterId);
        }
    }
}
