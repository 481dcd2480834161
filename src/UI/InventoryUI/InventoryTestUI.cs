/*
 * Test inventory panel that lists the player's units, the selected unit's weapons and a pool of
 * common weapons read from JSON files, and lets weapons move between the unit and the pool at
 * runtime. Show finds the TBPlayerHuman and builds the unit list once, then selects the first
 * unit, which shows its weapons and the pool. Clicking a pool weapon adds it to the unit. Clicking
 * a unit weapon marks it Remove and badges every pool weapon the unit can take as Add or Swap;
 * clicking the same weapon again removes it. Any marked item fills the title, stats and
 * description labels through SetItemInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VeldeFen.Highwater.BattleSystem;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Sound;
using VeldeFen.Highwater.UI.Consts;
using VeldeFen.Library.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace VeldeFen.Highwater.UI.InventoryUI
{
    public class InventoryTestUI : UIPanel
    {
        /// <summary>
        /// Plain serializable mirror of a stored weapon, shaped for JsonUtility, which reads public
        /// or [SerializeField] fields. ShowCommonInventoryWeapons turns it into a
        /// WeaponInventoryDedicated.
        /// </summary>
        [Serializable]
        public class WeaponInventoryDedicatedJsonRead : InventoryTypeDedicated
        {
            [SerializeField]
            public WeaponItemType weapon;
            [SerializeField]
            public List<AttackActionTypeDedicatedJsonRead> attackActions = new();
            [SerializeField] 
            public int inventorySlotOccupation = 1;
        }

        /// <summary>
        /// One attack action as it appears in a stored weapon file. Its cooldown lands in
        /// effectCooldown on the converted action.
        /// </summary>
        [Serializable]
        public class AttackActionTypeDedicatedJsonRead
        {
            [SerializeField]
            public AttackActionType action;
            [SerializeField]
            public int range;
            [SerializeField]
            public int cooldown;
            [SerializeField]
            public string alias;
            [SerializeField]
            public int damage;
            [SerializeField]
            public int effectDamage;
            [SerializeField]
            public int totalAttacks;
            [SerializeField]
            public AnimationUnitSetup animationUnitSetup;
            [SerializeField]
            public GameObject propToCreate;
            [SerializeField] 
            public bool IsActive = true;
        }

        [SerializeField]
        private LevelManager _levelManager;

        [Header("UI Items")]
        [SerializeField]
        protected CharacterInventoryItemTest _characterItemTemplate;
        [SerializeField]
        protected InventoryItemTest _inventoryItemTemplate;
        [SerializeField]
        protected InventoryItemTest _characterInventoryItem;
        [SerializeField]
        protected ScrollRect _charactersScroll;
        [SerializeField]
        protected ScrollRect _characterInvetoryScroll;
        [SerializeField]
        protected ScrollRect _commonInventoryScroll;
        [SerializeField]
        private SelectedCharacterInfoDataTest _characterInfoData;
        [SerializeField]
        private GameObject weaponIndicator;
        [SerializeField]
        private GameObject boosterIndicator;
        
        [SerializeField]
        private TextMeshProUGUI weaponButtonLabel;
        [SerializeField]
        private TextMeshProUGUI boosterButtonLabel;
        [SerializeField]
        private TextMeshProUGUI availableItemsLabel;
        
        [SerializeField]
        private TextMeshProUGUI itemTitle;
        [SerializeField]
        private TextMeshProUGUI itemStats;
        [SerializeField]
        private TextMeshProUGUI itemDescription;
        
        /// <summary>
        /// Pool items in the common scroll.
        /// </summary>
        protected readonly List<InventoryItemTest> inventoryItemTemplates = new();
        
        /// <summary>
        /// Items for the selected unit's own weapons, rebuilt by ShowInventoryWeapons.
        /// </summary>
        private readonly List<InventoryItemTest> characterInvetoryItemTemplates = new();
        protected readonly List<CharacterInventoryItemTest> characterItemTemplates = new();
        private IUnit _selectedCharacter;
        private bool isShowingBoosters = false;
        
        /// <summary>
        /// Unit weapon item last marked Remove. CharacterWeaponSelected compares against it to tell
        /// a first click from a confirming second click.
        /// </summary>
        private InventoryItemTest selectedInventoryItem;

        public static event Action<bool> GamePaused;
        public TBPlayerHuman playerHuman;
        
        private bool initialized;
        
        public void Show()
        {
            // The unit list is built once. Later calls only reactivate the panel and keep the
            // current selection and lists.
            if (!initialized)
            {
                playerHuman = FindObjectOfType<TBPlayerHuman>();
                initialized = true;
                ShowCharacters();
            }
            
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false); 
        }

        private void ShowCommonInventoryWeapons()
        {
            // The pool is rebuilt from disk on every call, so edits to the stored files show up
            // the next time it is shown.
            ClearInventoryItems();
            string path =  Application.dataPath + "/Highwater/Data/StoredWeapons";
            // Only the top folder is searched, and files come in the order the file system returns
            // them.
            string[] fileNames = Directory.EnumerateFiles(path, "*.json").ToArray();
            foreach (var fileName in fileNames)
            {
                var item = ParseWeapon(fileName);
                List<AttackActionTypeDedicated> attckActions = new();
                // Copies each JSON action field by field into the runtime action type.
                foreach (var attackAction in item.attackActions)
                {
                    attckActions.Add(new AttackActionTypeDedicated()
                    {
                        attackActionType = attackAction.action,
                        range = attackAction.range,
                        effectCooldown = attackAction.cooldown,
                        alias = attackAction.alias,
                        damage = attackAction.damage,
                        effectDamage = attackAction.effectDamage,
                        totalAttacks = attackAction.totalAttacks,
                        animationUnitSetup = attackAction.animationUnitSetup,
                        propToCreate = attackAction.propToCreate,
                        IsActive = attackAction.IsActive
                    });
                }
                var itemDedicated = new WeaponInventoryDedicated()
                {
                    AttackActions = attckActions,
                    Weapon = item.weapon
                };
                var template = Instantiate(_inventoryItemTemplate, _commonInventoryScroll.content);
                inventoryItemTemplates.Add(template);
                var name = fileName.Split(new []{'/', '\\'}).Last().Split('.').First();
                // Each pool item is labelled with its weapon type name.
                template.Setup(itemDedicated.Weapon.ToString(), itemDedicated, true);
                // Clicking a pool item adds it to the unit; marking it fills the info labels.
                template.WeaponSelected += CommonWeaponSelected;
                template.OnMarked += SetItemInfo;
            }
        }

        private WeaponInventoryDedicatedJsonRead ParseWeapon(string path)
        {
            return JsonUtility.FromJson<WeaponInventoryDedicatedJsonRead>(File.ReadAllText(path));
        }

        private bool IsConsoleMode()
        {
            // Returns true unconditionally, so the SelectFirst calls it guards always run.
            return true;
        }

        private void CommonWeaponSelected(WeaponInventoryDedicated weapon)
        {
            (_selectedCharacter as Unit).AddWeaponRuntime(weapon);
            // The unit list is rebuilt before marking, so the new items are among those
            // MarkClicked checks.
            ShowInventoryWeapons(_selectedCharacter);
            MarkClicked(weapon);
        }

        private void CharacterWeaponSelected(WeaponInventoryDedicated weapon)
        {
            // Second click on the weapon already marked Remove: take it off the unit, then rebuild
            // both lists from the unit and the stored files.
            if (selectedInventoryItem != null && selectedInventoryItem._item == weapon && selectedInventoryItem.ItemState == InventoryItemTest.InventoryItemState.Remove)
            {
                (_selectedCharacter as Unit).RemoveWeaponRuntime(weapon);
                ClearInventoryItems();
                ShowCommonInventoryWeapons();
                ShowInventoryWeapons(_selectedCharacter);
            }
            else
            {
                // First click: highlight the weapon, clear all unit badges and forget the previous
                // Remove mark.
                MarkClicked(weapon);
                var charInventory = Inventory.instance;
                var unit = _selectedCharacter.UnitName;
                characterInvetoryItemTemplates.ForEach(p => p.SetState(InventoryItemTest.InventoryItemState.None));
                selectedInventoryItem = null;
                
                // Replacement badges are worked out again on every pick of a character weapon.
                if (selectedInventoryItem == null)
                {
                    var hasFoundReplacement = false;
                    WeaponInventoryDedicated replacementWeapon = null;
                    // The clicked unit item becomes the Remove candidate for the next click.
                    selectedInventoryItem =
                        characterInvetoryItemTemplates.Find(p => p._item == weapon);
                    selectedInventoryItem.SetState(InventoryItemTest.InventoryItemState.Remove);

                    // Pool weapons the unit can take get an Add badge when the clicked slot is
                    // empty (WeaponItemType.None) and a Swap badge otherwise. For example,
                    // clicking an empty slot with two fitting pool weapons gives both an Add
                    // badge.
                    inventoryItemTemplates.ForEach(p =>
                    {
                        if (Inventory.instance.CanBeAddedToUnitInventory(_selectedCharacter.UnitName,
                                p._item))
                        {
                            p.SetState((weapon.Weapon == WeaponItemType.None)
                                ? InventoryItemTest.InventoryItemState.Add
                                : InventoryItemTest.InventoryItemState.Swap);
                            if (!hasFoundReplacement)
                            {
                                replacementWeapon = p._item;
                                // The first fitting pool item is stored in firstToFocus.
                                firstToFocus = p.gameObject;
                            }
                            hasFoundReplacement = true;
                        }
                    });
                    
                    if (hasFoundReplacement && IsConsoleMode())
                    {
                        SelectFirst();
                    }
                }
            }
        }

        protected void OnCharacterSelected(IUnit obj)
        {
            // Highlights the entry whose CharacterID equals the unit's UnitName and dims the rest.
            characterItemTemplates.ForEach(c =>
                c.SetSelected(c.CharacterID == obj.UnitName));
            _selectedCharacter = obj;
            _characterInfoData.Setup(obj);
            // Switches to the weapon view, which rebuilds both lists for the new unit.
            ShowWeapons();
        }

        private void ShowInventoryWeapons(IUnit character)
        {
            // Old items are unsubscribed and destroyed before one item is created per entry in the
            // unit's weapon list.
            ClearCharacterInventoryItems();
            (character as Unit)
                .WeaponInventoryItems
                .ForEach(w =>
                {
                    var template = Instantiate(_characterInventoryItem, _characterInvetoryScroll.content);
                    characterInvetoryItemTemplates.Add(template);
                    template.Setup(w.Weapon.ToString(), w, true);
                    template.WeaponSelected += CharacterWeaponSelected;
                    template.OnMarked += SetItemInfo;
                });
            if (IsConsoleMode())
            {
                SelectFirst();
            }
        }

        private void ClearCharacterInventoryItems()
        {
            characterInvetoryItemTemplates.ForEach(c =>
            {
                c.WeaponSelected -= CharacterWeaponSelected;
                c.OnMarked -= SetItemInfo;
                Destroy(c.gameObject);
            });
            characterInvetoryItemTemplates.Clear();
        }
        private void ClearInventoryItems()
        {
            // Destroys every pool item and empties the list so the next fill starts fresh.
            inventoryItemTemplates.ForEach(c =>
            {
                c.WeaponSelected -= CharacterWeaponSelected;
                c.OnMarked -= SetItemInfo;
                Destroy(c.gameObject);
            });
            inventoryItemTemplates.Clear();
        }

        public void ShowWeapons()
        {
            // Resets the Remove candidate and the tab state before the lists are rebuilt, so a
            // stale candidate can never match a new item.
            selectedInventoryItem = null;
            isShowingBoosters = false;
            weaponIndicator.SetActive(true);
            boosterIndicator.SetActive(false);
            weaponButtonLabel.color = ColorConsts.SelectedYellow;
            boosterButtonLabel.color = Color.white;
            ShowInventoryWeapons(_selectedCharacter);
            ShowCommonInventoryWeapons();
            availableItemsLabel.text = LocalizationManager.Instance.GetString("available_weapons_label");
        }

        private const string ITEM_INFO_LABEL = "inventory_item_info_label";
        
        private const string ITEM_INFO_HINT = "inventory_item_info_hint";
        
        private void SetItemInfo(WeaponInventoryDedicated inventoryItem)
        {
            
            // With nothing marked, shows the localized label and hint instead of details.
            if (inventoryItem is null)
            {
                itemTitle.text = LocalizationManager.Instance.GetString(ITEM_INFO_LABEL);
                itemStats.text = LocalizationManager.Instance.GetString(ITEM_INFO_HINT);
                itemDescription.text = "";
            }
            else if(inventoryItem is {Weapon: not WeaponItemType.None}weapon)
            {
                // Stats come from the first attack action only, so the weapon needs at least one;
                // any part with a value of zero or less is left out. For damage 12, range 0 and
                // ammo 3, the line reads "damage label: 12; ammo label: 3; " using the localized
                // labels.
                var action = weapon.AttackActions[0];
                var damageText = action.damage > 0 ? LocalizationManager.Instance.GetString("damage_label") + ": " + action.damage +"; " : "";
                var rangeText = action.range > 0 ? LocalizationManager.Instance.GetString("range_label") + ": " + action.range + "; " : "";
                var totalAttacksText = action.totalAttacks > 0 ? LocalizationManager.Instance.GetString("ammo_label") + ": " + action.totalAttacks + "; " : "";
                var itemStatsString = damageText + rangeText + totalAttacksText;
                // Title and description keys are built from the weapon type name.
                var itemDescriptionString = LocalizationManager.Instance.GetString("large_desc_" + weapon.Weapon.ToString());
                var itemTitleString = LocalizationManager.Instance.GetString("item_title_" + weapon.Weapon.ToString());
                itemTitle.text = itemTitleString;
                itemStats.text = itemStatsString;
                itemDescription.text = itemDescriptionString;
            }
            else
            {
                // A slot holding WeaponItemType.None clears all three labels.
                itemTitle.text = "";
                itemStats.text = "";
                itemDescription.text = "";
            }
        }

        private void MarkClicked(WeaponInventoryDedicated inventoryItem)
        {
            // Every item in both lists is marked or unmarked. Each matching item raises OnMarked,
            // which updates the info labels, and plays the select sound.
            inventoryItemTemplates.ForEach(p => p.MarkSelected(p._item == inventoryItem));
            characterInvetoryItemTemplates.ForEach(p => p.MarkSelected(p._item == inventoryItem));
        }

        public override void ActionSelect()
        {
            // The select action returns the panel to the weapon view of the current unit.
            ShowWeapons();
        }

        public override void SecondaryMovement(float direction)
        {
            // Steps to the next or previous unit, wrapping at both ends; a direction of zero
            // counts as backwards. With 3 units, forward from index 2 gives 0, and backward from 0
            // gives (0 - 1 + 3) % 3 = 2.
            var index = characterItemTemplates.FindIndex(p => p.CharacterID == _selectedCharacter.UnitName);
            if (direction > 0)
            {
                index = ((index + 1) % characterItemTemplates.Count);
            }
            else
            {
                index = ((index - 1 + characterItemTemplates.Count) % characterItemTemplates.Count);
            }
            characterItemTemplates[index].OnCharacterSelected();
        }
        

        protected override void ClosePanel()
        {
            Hide();
        }
        
        protected void ShowCharacters()
        {
            // Creates one entry per unit in the player's list, each wired to OnCharacterSelected.
            playerHuman.units.ForEach(c =>
            {
                var template = Instantiate(_characterItemTemplate, _charactersScroll.content);
                characterItemTemplates.Add(template);
                template.Setup(c);
                template.CharacterSelected += OnCharacterSelected;
            });
            // With no units nothing is selected, so the selected unit stays null.
            var firstUnit = playerHuman.units.FirstOrDefault();
            if (firstUnit != null)
            {
                OnCharacterSelected(firstUnit);
            }
        }

        public void SaveNewWeapons()
        {
            
        }
    }
}
