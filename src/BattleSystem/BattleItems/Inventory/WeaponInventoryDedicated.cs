/*
 * Serializable weapon entry: its WeaponItemType, the attack actions it grants, how many slots it
 * fills and which character ids may equip it; Inventory refuses entries whose Weapon is None.
 */
using System;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Serialization;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Inventory
{
    [Serializable]
    public class WeaponInventoryDedicated : InventoryTypeDedicated
    {
        [SerializeField] public WeaponItemType Weapon;

        [SerializeField] public List<AttackActionTypeDedicated> AttackActions = new List<AttackActionTypeDedicated>();

        /// <summary>
        /// Counted against the two weapon slots Inventory allows per character.
        /// </summary>
        [SerializeField] public int InventorySlotOccupation = 1;

        [Tooltip("If empty all character can carry this weapon or just the one that are in this list")]
        [ActorPopup]
        [SerializeField]
        [FormerlySerializedAs("EquiptedByCharacter")]
        public List<string> EquiptableByCharacters = new List<string>();
    }
}
