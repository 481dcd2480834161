/*
 * One entry in an inventory menu that shows a weapon or booster and reports when the player marks
 * or picks it. Setup fills the icon and localized name from the held item, sets whether its Button
 * can be pressed, clears the state badge and frame, and shows the object. Unity's select and
 * deselect events go through MarkSelected, which toggles the frame and, on select, raises OnMarked
 * and plays a sound. OnSelectedItem raises WeaponSelected or BoosterSelected by item type. Setup
 * should run first, since the other methods read _item.
 */
using System;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.Sound;
using VeldeFen.Library.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.InventoryUI
{
    public class InventoryItem : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        #region Fmod events
        /// <summary>
        /// FMOD event path, played both when the entry is marked and when it is picked.
        /// </summary>
        const string InventoryItemSelected = "event:/UI/Menu/Inventory Item Select";
        #endregion

        #region Helper

        public InventoryTypeDedicated _item { get; private set; }
        /// <summary>
        /// Prefix of localization keys: the key is this prefix plus the item value as a string, so
        /// a Fist weapon looks up "item_title_Fist".
        /// </summary>
        public const string INVENTORY_ITEM = "item_title_"; 
        #endregion
        [SerializeField] private InventoryIconHolder iconHolder;
        [SerializeField] private Image icon;
        [SerializeField] private Image stateIcon;
        [SerializeField] private TextMeshProUGUI nameLabel;
        [SerializeField] private Image selectedFrame;
        /// <summary>
        /// Last state that SetState accepted. It is left unchanged for exempt items, so ItemState
        /// can differ from the state last requested.
        /// </summary>
        private InventoryItemState inventoryItemState;
        public InventoryItemState ItemState => inventoryItemState;
       
        public void Setup(InventoryTypeDedicated item, bool enabled)
        {
            // The Button is optional; without one, only the visuals are set.
            if (TryGetComponent(out Button button))
            {
                button.interactable = enabled;
            }
            _item = item;
            // Item types other than weapon and booster keep the sprite already on the icon.
            icon.sprite = item switch
            {
                WeaponInventoryDedicated weaponInventoryItem => iconHolder.GetWeaponIcon(weaponInventoryItem.Weapon),
                BoosterInventoryDedicated boosterInventoryItem => iconHolder.GetBoosterIcon(boosterInventoryItem.observableItem),
                _ => icon.sprite
            };

            if (nameLabel != null)
            {
                nameLabel.text = item switch
                {
                    WeaponInventoryDedicated weaponInventoryItem => LocalizationManager.Instance.GetString(
                    INVENTORY_ITEM + weaponInventoryItem.Weapon),
                    BoosterInventoryDedicated boosterInventoryItem => LocalizationManager.Instance.GetString(
                    INVENTORY_ITEM + boosterInventoryItem.observableItem),
                    _ => "MISSING",
                };
            }

            // Resetting here keeps a reused entry from showing an old badge or frame.
            // MarkSelected(false) hides the frame without raising OnMarked or playing a sound.
            SetState(InventoryItemState.None);
            gameObject.SetActive(true);
            MarkSelected(false);
        }
        public event Action<WeaponInventoryDedicated> WeaponSelected;
        public event Action<BoosterInventoryDedicated> BoosterSelected;
        public event Action<InventoryTypeDedicated> OnMarked;
        
        /// <summary>
        /// For any other item type no event is raised, but the sound still plays.
        /// </summary>
        public void OnSelectedItem()
        {
            switch (_item)
            {
                case WeaponInventoryDedicated weaponInventoryItem:
                    WeaponSelected?.Invoke(weaponInventoryItem);
                    break;
                case BoosterInventoryDedicated boosterInventoryItem:
                    BoosterSelected?.Invoke(boosterInventoryItem);
                    break;
            }
            SoundManager.Play2DEvent(InventoryItemSelected);  
        }
        
        public void SetState(InventoryItemState newState)
        {      
            // Fist weapons and hobobouncer boosters never show a badge: they return before the
            // state is stored.
            switch (_item)
            {
                case WeaponInventoryDedicated weaponInventoryItem:
                    {
                        if (weaponInventoryItem.Weapon == WeaponItemType.Fist)
                        {
                            stateIcon.gameObject.SetActive(false);
                            return;
                        }
                        break;
                    }
                case BoosterInventoryDedicated boosterInventory:
                    {
                        if (boosterInventory.inventoryType == InventoryType.hobobouncer)
                        {
                            stateIcon.gameObject.SetActive(false);
                            return;
                        }
                        break;
                    }
            }
            
            inventoryItemState = newState;
                     
            // A value outside the enum is stored, but the badge is left as it was.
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
                default:
                    break;
            }
        }

        /// <summary>
        /// Only a true argument raises OnMarked and plays the sound; false just hides the frame.
        /// </summary>
        public void MarkSelected(bool selected)
        {
            selectedFrame.enabled = selected;
            if (selected)
            {
                OnMarked?.Invoke(_item);
                SoundManager.Play2DEvent(InventoryItemSelected);  /// Playing InventoryItemSelect when item is selected
            }
        }
        
        public GameObject GetSelectionFrame => selectedFrame.gameObject;
        public GameObject GetStateFrame => stateIcon.gameObject;

        /// <summary>
        /// Both handlers run when Unity's EventSystem moves selection onto or off this entry.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            MarkSelected(true);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            MarkSelected(false);
        }

        /// <summary>
        /// None is the default value, so a fresh entry reads as None until SetState stores
        /// something else.
        /// </summary>
        public enum InventoryItemState
        {
            None,
            Remove,
            Add,
            Swap,
        }
    }
}
