/*
 * Serializable wrapper that holds a single InventoryType for Unity serialization.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    [System.Serializable]
    public class InventoryTypeDedicated
    {
        [SerializeField] 
        public InventoryType inventoryType;
    }
}
