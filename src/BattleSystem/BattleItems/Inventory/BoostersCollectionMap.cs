/*
 * ScriptableObject asset listing booster entries, with a lookup from an ObservableItem to the
 * first entry configured for it.
 */
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.Game.Realtime;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Inventory
{
    [CreateAssetMenu(fileName = "BoostersCollectionData", menuName = "Highwater/Boosters collection data", order = 0)]
    public class BoostersCollectionMap : ScriptableObject
    {
        [SerializeField] private List<BoosterInventoryDedicated> data = new List<BoosterInventoryDedicated>();

        public List<BoosterInventoryDedicated> Data => data;

        public BoosterInventoryDedicated GetBooster(ObservableItem item)
        {
            // Returns null when no entry matches; entries left at their default
            // ObservableItem.None are what a lookup of None finds.
            return data.FirstOrDefault(d => d.observableItem == item);
        }
    }
}
