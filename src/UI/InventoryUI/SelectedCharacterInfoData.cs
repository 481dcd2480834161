/*
 * Fills a character info panel with the character's localized name, built from "character_name_"
 * plus the character id. It also marks two weapon and two booster slot icons as used or available
 * from the counts in the character's inventory.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Library.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.InventoryUI
{
    public class SelectedCharacterInfoData : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI characterNameText;
        [SerializeField] private Sprite availableSlotIcon;
        [SerializeField] private Sprite usedSlotIcon;
        [SerializeField] private Image weaponSlot1;
        [SerializeField] private Image weaponSlot2;
        [SerializeField] private Image boosterSlot1;
        [SerializeField] private Image boosterSlot2;

        public void Setup(ICharacter character)
        {
            characterNameText.text = LocalizationManager.Instance.GetString("character_name_" + character.GetCharacterId());
            var characterInventory = Inventory.instance.GetCharacterInventory(character.GetCharacterId());
            // A missing inventory or item list counts as zero, so every slot shows as available.
            SetBoosterSlots(characterInventory?.boosterItems?.Count ?? 0);
            SetWeaponSlots(characterInventory?.weaponItems?.Count ?? 0);
        }

        private void SetBoosterSlots(int usedSlots)
        {
            // Only two slots are shown: one used item marks the first slot used and leaves the
            // second available, and counts above two fill both.
            boosterSlot1.sprite = usedSlots > 0 ? usedSlotIcon : availableSlotIcon;
            boosterSlot2.sprite = usedSlots > 1 ? usedSlotIcon : availableSlotIcon;
        }

        private void SetWeaponSlots(int usedSlots)
        {
            weaponSlot1.sprite = usedSlots > 0 ? usedSlotIcon : availableSlotIcon;
            weaponSlot2.sprite = usedSlots > 1 ? usedSlotIcon : availableSlotIcon;
        }
    }
}
