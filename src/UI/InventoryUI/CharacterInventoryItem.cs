/*
 * Shows one character in the inventory screen: its icon, localized name and a row of slot items
 * filled from that character's entry in Inventory.instance. Setup must run first, because it
 * stores the character, caches its booster and weapon lists and wires every slot's events to the
 * caller's handlers. SetForBoosters or SetForWeapons then fill the slots, and SetSelected enlarges
 * the chosen entry.
 */
using System;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.Sound;
using VeldeFen.Library.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.InventoryUI
{
    public class CharacterInventoryItem : MonoBehaviour
    {
        private const string CharacterSelectedSound = "event:/UI/Menu/Inventory Character Select";
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private CharacterIconsData characterIconsData;
        [SerializeField] private Image icon;
        [SerializeField] private Image selectedBackground;
        private ICharacter _character;
        [SerializeField]
        private CanvasGroup itemsParent;
        /// <summary>
        /// Valid only after Setup, which stores the character.
        /// </summary>
        public string CharacterID => _character.GetCharacterId();
        [SerializeField]
        public List<InventoryItem> inventoryItems;
        /// <summary>
        /// Cached by Setup and read by SetForBoosters and SetForWeapons.
        /// </summary>
        private List<BoosterInventoryDedicated> boosters;
        private List<WeaponInventoryDedicated> weapons;
        [SerializeField]
        private TextMeshProUGUI characterName;

        public event Action<ICharacter> CharacterSelected;

        public void Setup(
            ICharacter character,
            Action<WeaponInventoryDedicated> onWeaponSelected,
            Action<BoosterInventoryDedicated> onBooserSelected,
            Action<InventoryTypeDedicated> onMarked)
        {
            _character = character;
            icon.sprite = characterIconsData.GetCharacterIcon(character.GetCharacterId());
            gameObject.SetActive(true);
            boosters = Inventory.instance.GetCharacterInventory(character.GetCharacterId()).boosterItems;
            weapons = Inventory.instance.GetCharacterInventory(character.GetCharacterId()).weaponItems;
            characterName.text = LocalizationManager.Instance.GetString("character_name_" + character.GetCharacterId());
            // Handlers are added without removing earlier ones, so a second Setup on the same
            // entry makes each slot event reach them twice.
            foreach (var inventoryItem in inventoryItems)
            {
                inventoryItem.BoosterSelected += onBooserSelected;
                inventoryItem.WeaponSelected += onWeaponSelected;
                inventoryItem.OnMarked += onMarked;
            }
        }

        public void SetForBoosters()
        {
            
            // Spare slots get an empty booster. With 5 slots and 2 boosters, slots 0-1 show the
            // boosters and slots 2-4 show empty ones; boosters past the slot count are not shown.
            for (int i = 0; i < inventoryItems.Count; i++)
            {
                if (i < boosters.Count)
                {
                    inventoryItems[i].Setup(boosters[i], true);
                }
                else
                {
                    inventoryItems[i].Setup(new BoosterInventoryDedicated(), true);
                }
            }
        }

        public void SetForWeapons()
        {
            
            // Same padding as for boosters, with empty weapons in the spare slots.
            for (int i = 0; i < inventoryItems.Count; i++)
            {
                if (i < weapons.Count)
                {
                    inventoryItems[i].Setup(weapons[i], true);
                }
                else
                {
                    inventoryItems[i].Setup(new WeaponInventoryDedicated(), true);
                }
            }
        }

        public void SetSelected(bool selected)
        {
            selectedBackground.enabled = selected;
            // Selected: 200 by 200, with slots at full scale and clickable. Otherwise: 150 by 150,
            // with slots at half scale and not clickable.
            rectTransform.sizeDelta = (selected ? 200 : 150) * Vector2.one;
            itemsParent.transform.localScale = (selected ? 1 : 0.5f) * Vector3.one;
            itemsParent.interactable = selected;
        }

        public void OnCharacterSelected()
        {
            // Before Setup there is no character, so neither the event nor the sound fires.
            if (_character != null)
            {
                CharacterSelected?.Invoke(_character);
                SoundManager.Play2DEvent(CharacterSelectedSound);
            }
        }
    }
}
