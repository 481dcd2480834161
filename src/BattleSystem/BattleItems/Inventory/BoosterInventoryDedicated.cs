/*
 * Serializable booster entry with health, move, damage and turn values and the observable item it
 * stands for; the constructor sets inventoryType to None, which Inventory refuses to add.
 */
using System;
using VeldeFen.Highwater.Game.Realtime;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Inventory
{
    [Serializable]
    public class BoosterInventoryDedicated : InventoryTypeDedicated
    {
        [SerializeField] public int healthPoints;
        [SerializeField] public int movePoints;
        [SerializeField] public int damage;
        [SerializeField] public int turnCount;

        [SerializeField] public ObservableItem observableItem = ObservableItem.None;

        public BoosterInventoryDedicated() => inventoryType = InventoryType.None;
    }
}
