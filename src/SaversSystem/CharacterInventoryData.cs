/*
 * Asset that holds lists of booster and weapon inventory entries for each character ID, created
 * from the Game Inventory asset menu. Items returns the serialized list itself, so edits made
 * through it change the asset's data.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace VeldeFen.Highwater.SaversSystem
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "CharacterInventoryData", menuName = "Game Inventory/Character inventory data",
        order = 0)]
    public class CharacterInventoryData : ScriptableObject
    {
        [SerializeField] private List<CharacterInventoryDataItem> _items;

        public List<CharacterInventoryDataItem> Items => _items;
    }

    [System.Serializable]
    public class CharacterInventoryDataItem
    {
        [ActorPopup(false), SerializeField] private string characterId;
        /// <summary>
        /// Both lists start empty rather than null, so a newly created item can be appended to at
        /// once.
        /// </summary>
        [SerializeField] public List<BoosterInventoryDedicated> boosterItems = new List<BoosterInventoryDedicated>();
        [SerializeField] public List<WeaponInventoryDedicated> weaponItems = new List<WeaponInventoryDedicated>();

        public string CharacterId
        {
            set => characterId = value;
            get => characterId;
        }
        
        
    }
}
