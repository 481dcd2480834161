/*
 * Asset that maps weapon item types and observable booster items to inventory sprites. It also
 * holds the add, remove and swap icons.
 */
using System;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.Game.Realtime;

using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    [CreateAssetMenu(fileName = "InventoryIconData", menuName = "Quatevia Icons/inventory icons", order = 0)]

    public class InventoryIconHolder : ScriptableObject
    {
        [SerializeField] private Sprite removeIcon;
        [SerializeField] private Sprite addIcon;
        [SerializeField] private Sprite swapIcon;

        [SerializeField] private Sprite defaultBoosterIcon;
        [SerializeField] private List<WeaponIcon> weaponIcons;
        [SerializeField] private List<BoosterIcon> boosterIcons;

        public Sprite RemoveIcon => removeIcon;
        public Sprite AddIcon => addIcon;
        public Sprite SwapIcon => swapIcon;

        [Serializable]
        public class WeaponIcon
        {
            public Sprite sprite;
            public WeaponItemType weaponItemType;
        }
        
        [Serializable]
        public class BoosterIcon
        {
            public Sprite sprite;
            public ObservableItem observableItem;
        }

        /// <summary>
        /// A linear search by type. An unmatched type falls back to the first weapon entry, so
        /// weaponIcons needs at least one element.
        /// </summary>
        public Sprite GetWeaponIcon(WeaponItemType weaponItemType)
        {
            var weaponIcon = weaponIcons.Find(w => w.weaponItemType == weaponItemType);
            if (weaponIcon != null) return weaponIcon.sprite;
            return weaponIcons[0].sprite;
        }

        public Sprite GetBoosterIcon(ObservableItem observableItem)
        {
            // None returns the first weapon icon, not the default booster icon. Any other item
            // with no entry gets defaultBoosterIcon.
            if (observableItem == ObservableItem.None) return weaponIcons[0].sprite;
            
            var boosterIcon = boosterIcons.Find(w => w.observableItem == observableItem);
            if (boosterIcon != null) return boosterIcon.sprite;
            return defaultBoosterIcon;
        }
    }
}
