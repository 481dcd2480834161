/*
 * Shows one weapon slot with an icon, a name and a state badge, and reports clicks to its owner.
 * Setup stores the weapon and resets the badge and highlight without raising events.
 * OnSelectedItem raises WeaponSelected for a clicked slot, SetState picks the badge sprite from
 * iconHolder, and MarkSelected(true) raises OnMarked so the owner can show the slot's details.
 */
using System;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.Sound;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.InventoryUI
{
    public class InventoryItemTest : MonoBehaviour
    {
        /// <summary>
        /// Which badge the slot shows: none, or the remove, add or swap icon.
        /// </summary>
        public enum InventoryItemState
        {
            None,
            Remove,
            Add,
            Swap,
        }
        
        private const string InventoryItemSelected = "event:/UI/Menu/Inventory Item Select";
        
        public const string INVENTORY_ITEM = "inventory_";
        
        [SerializeField] private InventoryIconHolder iconHolder;
        [SerializeField] private Image icon;
        [SerializeField] private Image stateIcon;
        [SerializeField] private TextMeshProUGUI nameLabel;
        [SerializeField] private Image selectedFrame;
        public event Action<WeaponInventoryDedicated> WeaponSelected;
        public event Action<WeaponInventoryDedicated> OnMarked;

        private InventoryItemState inventoryItemState = InventoryItemState.None;
        public InventoryItemState ItemState => inventoryItemState;
        
        public WeaponInventoryDedicated _item { get; private set; }
        
        public void Setup(string name, WeaponInventoryDedicated item, bool enabled)
        {
            // Slots without a Button component skip the enabled flag.
            if (TryGetComponent<Button>(out var button))
            {
                button.interactable = enabled;
            }
            _item = item;
            // A null item keeps the sprite already on the icon.
            icon.sprite = item is { } i ? iconHolder.GetWeaponIcon(i.Weapon) : icon.sprite;
            if (nameLabel != null)
                nameLabel.text = item is not null ? name : "MISSING";
            SetState(InventoryItemState.None);
            gameObject.SetActive(true);
            MarkSelected(false);
        }

        /// <summary>
        /// An empty slot raises no event but still plays the select sound.
        /// </summary>
        public void OnSelectedItem()
        {
            if(_item is { } i)
                WeaponSelected?.Invoke(i);
            SoundManager.Play2DEvent(InventoryItemSelected);
        }

        public void SetState(InventoryItemState newState)
        {
            // Slots holding WeaponItemType.None never show a badge, and this early return leaves
            // ItemState at its earlier value.
            if (_item is { Weapon: WeaponItemType.None })
            {
                stateIcon.gameObject.SetActive(false);
                return;
            }
            
            inventoryItemState = newState;
            switch (newState)
            {
                case InventoryItemState.None:
                    stateIcon.gameObject.SetActive(false);
                    break;
                case InventoryItemState.Add:
                    stateIcon.gameObject.SetActive(true);
                    stateIcon.sprite = iconHolder.AddIcon;
                    break;
                case InventoryItemState.Swap:
                    stateIcon.gameObject.SetActive(true);
                    stateIcon.sprite = iconHolder.SwapIcon;
                    break;
                case InventoryItemState.Remove:
                    stateIcon.gameObject.SetActive(true);
                    stateIcon.sprite = iconHolder.RemoveIcon;
                    break;
            }
        }

        public void MarkSelected(bool selected)
        {
            selectedFrame.enabled = selected;
            // Only marking raises OnMarked; unmarking just hides the frame, which is why Setup can
            // call MarkSelected(false) without notifying anyone. OnMarked may carry a null item.
            if (selected)
            {
                OnMarked?.Invoke(_item);
                SoundManager.Play2DEvent(InventoryItemSelected);
            }
        }
    }
}
