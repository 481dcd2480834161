/*
 * ScriptableObject asset listing configured weapons. The public GetWeapon turns an ObservableItem
 * into a WeaponItemType through a fixed switch, then returns the first listed weapon of that type.
 * Only observable items named in the switch can yield a weapon, and a mapped type missing from the
 * list still gives null.
 */
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.Game.Realtime;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Inventory
{
    [CreateAssetMenu(fileName = "WeaponsCollectionData", menuName = "Highwater/Weapons collection data", order = 0)]
    public class WeaponsCollectionMap : ScriptableObject
    {
        [SerializeField] private List<WeaponInventoryDedicated> weapons = new List<WeaponInventoryDedicated>();

        public List<WeaponInventoryDedicated> Weapons => weapons;

        /// <summary>
        /// Private lookup by type; with two entries of the same type the earlier one wins, and null
        /// comes back when none is listed.
        /// </summary>
        private WeaponInventoryDedicated GetWeapon(WeaponItemType itemType)
        {
            return weapons.FirstOrDefault(d => d.Weapon == itemType);
        }

        public WeaponInventoryDedicated GetWeapon(ObservableItem observableItem)
        {
            // Some pairs are spelled differently on each side, such as AK47 to Ak47, Sword to
            // SwordElectric and Crutch to Crouch, so a renamed member on either enum needs its
            // case here changed too.
            switch (observableItem)
            {
                case ObservableItem.FishingRod:
                    return GetWeapon(WeaponItemType.FishingRod);
                case ObservableItem.Crowbar:
                    return GetWeapon(WeaponItemType.Crowbar);
                case ObservableItem.Harpoon:
                    return GetWeapon(WeaponItemType.Harpoon);
                case ObservableItem.Knife:
                    return GetWeapon(WeaponItemType.Knife);
                case ObservableItem.Oar:
                    return GetWeapon(WeaponItemType.Oar);
                case ObservableItem.Wrench:
                    return GetWeapon(WeaponItemType.Wrench);
                case ObservableItem.Shiv:
                    return GetWeapon(WeaponItemType.Shiv);
                case ObservableItem.Crossbow:
                    return GetWeapon(WeaponItemType.Crossbow);
                case ObservableItem.AK47:
                    return GetWeapon(WeaponItemType.Ak47);
                case ObservableItem.NailGun:
                    return GetWeapon(WeaponItemType.NailGun);
                case ObservableItem.Shotgun:
                    return GetWeapon(WeaponItemType.Shotgun);
                case ObservableItem.Sword:
                    return GetWeapon(WeaponItemType.SwordElectric);
                case ObservableItem.Katana:
                    return GetWeapon(WeaponItemType.Katana);
                case ObservableItem.Hatchet:
                    return GetWeapon(WeaponItemType.Hatchet);
                case ObservableItem.Crutch:
                    return GetWeapon(WeaponItemType.Crouch);
            }

            // Reached for any ObservableItem without a case, such as None; the list is not
            // searched.
            return null;
        }
    }
}
