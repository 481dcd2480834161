/*
 * Runs an inventory screen that moves weapons and boosters between a shared pool and the slots of
 * each boat passenger. Show builds one card per passenger that has inventory data and selects the
 * first card. Each selection rebuilds the pool list for the active tab, weapons or boosters, and
 * points the slot list at that passenger's card. Clicks work in two steps held in
 * selectedInventoryItem: the first marks a source and highlights targets, the second adds,
 * removes, swaps or re-targets through the Inventory singleton, then OnCharacterSelected rebuilds
 * the views. GamePaused is raised with true while the screen opens and with false when Hide runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.Inputs;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.Sound;
using VeldeFen.Highwater.UI.Consts;
using VeldeFen.Highwater.UI.Tutorial;
using static VeldeFen.Highwater.UI.Tutorial.TutorialData;
using VeldeFen.Library.Localization;
using VeldeFen.Library.UI;
using PixelCrushers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.InventoryUI
{
    public class InventoryUI : UIPanel, ITutorialElement
    {
        /// <summary>
        /// Sound event paths played through SoundManager when the panel opens and closes.
        /// </summary>
        private const string InventoryOpened = "event:/UI/Menu/Open Inventory";
        private const string InventoryClosed = "event:/UI/Menu/Close Inventory";

        private const int WEAPON_SLOTS = 2;
        private const int BOOSTER_SLOTS = 2;

        private const string ITEM_INFO_LABEL = "inventory_item_info_label";
        private const string ITEM_INFO_HINT = "inventory_item_info_hint";

        /// <summary>
        /// Raised with true from Show and false from Hide. Being static, subscribers need no
        /// reference to the panel instance.
        /// </summary>
        public static event Action<bool> GamePaused;

        /// <summary>
        /// Supplies the boat passengers that ShowCharacters turns into character cards.
        /// </summary>
        [SerializeField] private LevelManager _levelManager;

        [Header("UI Items")] [SerializeField] private CharacterInventoryItem _characterItemTemplate;
        [SerializeField] private InventoryItem _inventoryItemTemplate;
        [SerializeField] private InventoryItem _characterInventoryItem;

        [SerializeField] private ScrollRect _charactersScroll;
        [SerializeField] private ScrollRect _characterInvetoryScroll;
        /// <summary>
        /// Parent of the shared-pool cards. Its child count is set on every pool rebuild, and child
        /// and parent sizes are set once in Show.
        /// </summary>
        [SerializeField] private MoveScrollRect _commonInventoryScroll;
        [SerializeField] private SelectedCharacterInfoData _characterInfoData;

        [SerializeField] private TextMeshProUGUI weaponButtonLabel;
        [SerializeField] private TextMeshProUGUI boosterButtonLabel;

        [SerializeField] private TextMeshProUGUI availableItemsLabel;

        [SerializeField] private TextMeshProUGUI itemTitle;
        [SerializeField] private TextMeshProUGUI itemStats;
        [SerializeField] private TextMeshProUGUI itemDescription;

        /// <summary>
        /// Kept as the last child of the pool content, after the cards each rebuild adds.
        /// </summary>
        [SerializeField] private Transform itemsScrollFiller;
        
        /// <summary>
        /// Receives saved inventory data in Show when loadSavedData is true, before any card is
        /// built from the inventory.
        /// </summary>
        [SerializeField] private InventorySaver _inventorySaver;

        /// <summary>
        /// Pool cards for the active tab only. Each rebuild destroys and refills them.
        /// </summary>
        private readonly List<InventoryItem> inventoryItemTemplates = new List<InventoryItem>();
        /// <summary>
        /// Slot elements of the selected passenger. OnCharacterSelected clears the list without
        /// destroying anything and refills it from that passenger's card.
        /// </summary>
        private readonly List<InventoryItem> characterInvetoryItemTemplates = new List<InventoryItem>();

        /// <summary>
        /// One card per passenger that has an inventory data entry, in the order
        /// GetAllBoatPassengers returned them.
        /// </summary>
        private readonly List<CharacterInventoryItem> characterItemTemplates = new List<CharacterInventoryItem>();

        /// <summary>
        /// Passenger whose slots are shown. Pool building and the click handlers read its id, so it
        /// must be set before any pool rebuild.
        /// </summary>
        private ICharacter _selectedCharacter;

        /// <summary>
        /// Active tab. OnCharacterSelected reads it to decide which pool to rebuild, and
        /// ActionSelect flips it.
        /// </summary>
        private bool isShowingBoosters;

        /// <summary>
        /// Source of a pending two-step action, either a pool card or a slot element. Null means
        /// the next click starts a new action. ShowWeapons and ShowBoosters reset it, so every
        /// rebuild drops any pending action.
        /// </summary>
        private InventoryItem selectedInventoryItem;

        /// <summary>
        /// Acts as a toggle: calling it while the panel is active closes the panel instead of
        /// opening it.
        /// </summary>
        public void Show(bool loadSavedData = false)
        {
            if (gameObject.activeInHierarchy)
            {
                Hide();
                return;
            }

            // Saved data is applied before ShowCharacters, so the cards reflect the restored
            // inventory. With no stored data for the current slot, the live inventory is used
            // unchanged.
            if (loadSavedData)
            {
                var savedGameData = SaveSystem.storer.RetrieveSavedGameData(SaveSystemValues.CurrentSaveSlot);
                if (savedGameData != null)
                {
                    _inventorySaver.ApplyData(savedGameData.GetData(_inventorySaver.key));
                }
            }

            // The object is activated first so the built cards and focus calls work on an active
            // hierarchy. ShowCharacters then selects the first passenger, which builds the pool
            // and sets its child count before the sizes below are applied.
            gameObject.SetActive(true);
            ShowCharacters();
            SetItemInfo(null);
            GamePaused?.Invoke(true);
            SoundManager.Play2DEvent(InventoryOpened);
            // The parent width of 1260 is nine times the 140 child size.
            _commonInventoryScroll.InitializeChildSize(Vector2.one * 140);
            _commonInventoryScroll.InitializeParentSize(new Vector2(1260, 140));
        }

        /// <summary>
        /// Passes loadSavedData as false, so no saved data is applied.
        /// </summary>
        public void Show()
        {
            Show(false);
        }

        /// <summary>
        /// Deactivates the panel and destroys the pool cards and character cards, so the next Show
        /// rebuilds everything from the current inventory.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
            ClearInventoryItems();
            ClearCharacterItems();
            ClearCharacterInventoryItems();

            GamePaused?.Invoke(false);
            SoundManager.Play2DEvent(InventoryClosed);
        }


        /// <summary>
        /// Builds one pool card per weapon in the shared inventory. _selectedCharacter must be set,
        /// because each card's carry flag needs its id.
        /// </summary>
        private void ShowCommonInventoryWeapons()
        {
            ClearInventoryItems();

            var iterator = 0;

            Inventory.instance.WeaponInventoryItems.ForEach(weapon =>
            {
                var newIemTemplate = Instantiate(_inventoryItemTemplate, _commonInventoryScroll.content);
                inventoryItemTemplates.Add(newIemTemplate);
                
                // The second argument tells the card whether the selected passenger can carry this
                // weapon, so one pool looks different per passenger.
                newIemTemplate.Setup(weapon, 
                    Inventory.instance.CanCharacterCarryThisItem(
                        _selectedCharacter.GetCharacterId(),
                        weapon
                        ));
                newIemTemplate.WeaponSelected += CommonWeaponSelected;
                newIemTemplate.OnMarked += SetItemInfo;
                // Each card's ScrollMoveButton gets its position in the pool (0, 1, 2, and so on).
                // OnButtonMoveEvent passes that index back to the scroll rect when focus moves.
                var moveScrollButton = newIemTemplate.GetComponent<ScrollMoveButton>();
                moveScrollButton.OnMove += OnButtonMoveEvent;
                moveScrollButton.SetIndex(iterator);
                iterator++;
            });
            
            // The child count is the number of cards plus two. For example, five weapons gives
            // seven.
            _commonInventoryScroll.InitializeChildCount(inventoryItemTemplates.Count + 2);
            // New cards are appended after the filler, so the filler is moved back to the end.
            itemsScrollFiller.SetAsLastSibling();
        }

        /// <summary>
        /// Booster counterpart of ShowCommonInventoryWeapons. It has the same card wiring and
        /// indexing, but subscribes BoosterSelected.
        /// </summary>
        private void ShowCommonInventoryBoosters()
        {
            ClearInventoryItems();

            var iterator = 0;

            Inventory.instance.BoosterInventoryItems.ForEach(booster =>
            {
                var newIemTemplate = Instantiate(_inventoryItemTemplate, _commonInventoryScroll.content);
                inventoryItemTemplates.Add(newIemTemplate);
                newIemTemplate.Setup(booster, 
                    Inventory.instance.CanCharacterCarryThisItem(
                        _selectedCharacter.GetCharacterId(),
                        booster));
                newIemTemplate.BoosterSelected += CommonBoosterSelected;
                newIemTemplate.OnMarked += SetItemInfo;
                var moveScrollButton = newIemTemplate.GetComponent<ScrollMoveButton>();
                moveScrollButton.OnMove += OnButtonMoveEvent;
                moveScrollButton.SetIndex(iterator);
                iterator++;
            });
            
            _commonInventoryScroll.InitializeChildCount(inventoryItemTemplates.Count + 2);
            itemsScrollFiller.SetAsLastSibling();
        }

        /// <summary>
        /// True while a controller is the active input. The click handlers use it to decide whether
        /// to move focus themselves.
        /// </summary>
        private bool IsConsoleMode()
        {
            return InputManager.IsControllerInUse;
        }

        /// <summary>
        /// Handles a click on a pool booster. A first click marks it as the source and highlights
        /// the passenger's slots. A second click adds it, re-targets to another pool booster, or
        /// swaps it with a filled slot chosen earlier.
        /// </summary>
        private void CommonBoosterSelected(BoosterInventoryDedicated booster)
        {
            // Runs before the null check, so the clicked card is highlighted even when no
            // passenger is selected.
            MarkClicked(booster);

            var inventory = Inventory.instance;

            if (_selectedCharacter == null)
                return;

            var characterId = _selectedCharacter.GetCharacterId();

            // Every state in both lists is cleared first, so each branch below only has to set the
            // states it wants shown.
            inventoryItemTemplates.ForEach(p => p.SetState(InventoryItem.InventoryItemState.None));
            characterInvetoryItemTemplates.ForEach(p => p.SetState(InventoryItem.InventoryItemState.None));

            // First click: the clicked pool booster becomes the source.
            if (selectedInventoryItem == null)
            {
                InventoryItem target = null;
                var hasFoundEmpty = false;
                // Every slot is marked Swap, and the first slot whose inventoryType is None is
                // remembered as the focus target. For example, slots [filled, empty, empty] give
                // the second slot.
                characterInvetoryItemTemplates.ForEach(p =>
                {
                    p.SetState(InventoryItem.InventoryItemState.Swap);
                    if (p._item is BoosterInventoryDedicated slot && !hasFoundEmpty &&
                        slot.inventoryType == InventoryType.None)
                    {
                        hasFoundEmpty = true;
                        target = p;
                    }
                });

                // The source is the pool card holding this booster, matched by item.
                selectedInventoryItem = inventoryItemTemplates.Find(p => p._item == booster);
                // Focus goes to the first empty slot, or to slot 0 when all are filled.
                if (!hasFoundEmpty)
                {
                    firstToFocus = characterInvetoryItemTemplates[0].gameObject;
                }
                else
                {
                    firstToFocus = target.gameObject;
                }

                // Focus moves only under controller input. Mouse users pick the slot themselves.
                if (IsConsoleMode())
                {
                    SelectFirst();
                }

                // Set after the reset above, so the source stays marked Add while the slots show
                // Swap.
                selectedInventoryItem.SetState(InventoryItem.InventoryItemState.Add);
                return;
            }

            // Clicking the same booster twice, or clicking it after an empty slot was chosen, adds
            // the booster to the passenger.
            if (selectedInventoryItem._item == booster ||
                (selectedInventoryItem._item as BoosterInventoryDedicated).inventoryType == InventoryType.None)
            {
                // When the passenger cannot take the booster, nothing changes and the pending
                // source is kept.
                if (!inventory.CanBeAddedToUnitInventory(characterId, booster))
                    return;

                selectedInventoryItem.SetState(InventoryItem.InventoryItemState.Add);
                // The pool is only reduced after the add succeeds, so a failed add leaves the
                // booster in the pool.
                if (!inventory.AddToUnitInventory(characterId, booster, false))
                    return;
                inventory.RemoveFromInventory(booster, true);
                // Rebuilds the views. Through ShowBoosters this also resets selectedInventoryItem
                // to null.
                OnCharacterSelected(_selectedCharacter);
                return;
            }

            // The earlier source was another pool card, so the source moves to this booster and no
            // inventory change is made.
            if (inventoryItemTemplates.Contains(selectedInventoryItem))
            {
                selectedInventoryItem.SetState(InventoryItem.InventoryItemState.None);
                selectedInventoryItem = inventoryItemTemplates.Find(p => p._item == booster);
                selectedInventoryItem.SetState(InventoryItem.InventoryItemState.Add);
                return;
            }

            // The earlier source was a filled slot: the slot's item goes back to the pool and this
            // booster leaves the pool in its place. When the swap is not allowed, nothing changes.
            if (inventory.CanBeSwappedWith(characterId, selectedInventoryItem._item, booster))
            {
                inventory.ReplaceUnitItem(characterId, selectedInventoryItem._item, booster, true);
                inventory.AddToInventory(selectedInventoryItem._item, false);
                inventory.RemoveFromInventory(booster, true);
                OnCharacterSelected(_selectedCharacter);
            }
        }

        /// <summary>
        /// Weapon version of CommonBoosterSelected, with the same branch order. An empty slot is
        /// marked by WeaponItemType.None.
        /// </summary>
        private void CommonWeaponSelected(WeaponInventoryDedicated weapon)
        {
            MarkClicked(weapon);

            var inventory = Inventory.instance;

            if (_selectedCharacter == null)
                return;

            var characterId = _selectedCharacter.GetCharacterId();

            inventoryItemTemplates.ForEach(p => p.SetState(InventoryItem.InventoryItemState.None));
            characterInvetoryItemTemplates.ForEach(p => p.SetState(InventoryItem.InventoryItemState.None));

            // Here the source is found before the slot loop, while the booster version finds it
            // after. The loop does not read it, so the result is the same.
            if (selectedInventoryItem == null)
            {
                InventoryItem target = null;
                var hasFoundEmpty = false;

                selectedInventoryItem = inventoryItemTemplates.Find(p => p._item == weapon);
                characterInvetoryItemTemplates.ForEach(p =>
                {
                    p.SetState(InventoryItem.InventoryItemState.Swap);
                    if (p._item is WeaponInventoryDedicated characterWeapon &&
                        !hasFoundEmpty && characterWeapon.Weapon ==
                        WeaponItemType.None)
                    {
                        hasFoundEmpty = true;
                        target = p;
                    }
                });

                if (!hasFoundEmpty)
                {
                    firstToFocus = characterInvetoryItemTemplates[0].gameObject;
                }
                else
                {
                    firstToFocus = target.gameObject;
                }

                if (IsConsoleMode())
                {
                    SelectFirst();
                }

                selectedInventoryItem.SetState(InventoryItem.InventoryItemState.Add);
                return;
            }

            if (selectedInventoryItem._item == weapon ||
                (selectedInventoryItem._item as WeaponInventoryDedicated).Weapon == WeaponItemType.None)
            {
                if (!inventory.CanBeAddedToUnitInventory(characterId, weapon))
                    return;

                selectedInventoryItem.SetState(InventoryItem.InventoryItemState.Add);
                if (!inventory.AddToUnitInventory(characterId, weapon, false))
                    return;
                inventory.RemoveFromInventory(weapon, true);
                OnCharacterSelected(_selectedCharacter);
                return;
            }

            if (inventoryItemTemplates.Contains(selectedInventoryItem))
            {
                selectedInventoryItem.SetState(InventoryItem.InventoryItemState.None);
                selectedInventoryItem = inventoryItemTemplates.Find(p => p._item == weapon);
                selectedInventoryItem.SetState(InventoryItem.InventoryItemState.Add);
                return;
            }

            if (inventory.CanBeSwappedWith(characterId, selectedInventoryItem._item, weapon))
            {
                inventory.ReplaceUnitItem(characterId, selectedInventoryItem._item, weapon, false);
                inventory.AddToInventory(selectedInventoryItem._item, false);
                inventory.RemoveFromInventory(weapon, true);

                OnCharacterSelected(_selectedCharacter);
            }
        }

        /// <summary>
        /// Handles a click on one of the passenger's weapon slots. A first click marks the slot for
        /// removal and highlights pool weapons the passenger can take. A second click empties the
        /// slot, fills an empty slot from a chosen pool weapon, re-targets to another slot, or
        /// swaps with the chosen pool weapon.
        /// </summary>
        private void CharacterWeaponSelected(WeaponInventoryDedicated weapon)
        {
            MarkClicked(weapon);

            var inventory = Inventory.instance;
            var characterId = _selectedCharacter.GetCharacterId();

            // Only slot states are cleared here. Pool highlights from a first click stay until a
            // rebuild.
            characterInvetoryItemTemplates.ForEach(p => p.SetState(InventoryItem.InventoryItemState.None));

            // First click: the clicked slot becomes the source and is marked Remove.
            if (selectedInventoryItem == null)
            {
                var hasFoundReplacement = false;
                WeaponInventoryDedicated replacementWeapon = null;
                selectedInventoryItem = characterInvetoryItemTemplates.Find(p => p._item == weapon);
                selectedInventoryItem.SetState(InventoryItem.InventoryItemState.Remove);
                // Each pool weapon the passenger can take is shown as Add when the clicked slot is
                // empty and Swap when it is filled. Only the first match becomes the focus target.
                inventoryItemTemplates.ForEach(p =>
                {
                    if (Inventory.instance.CanBeAddedToUnitInventory(_selectedCharacter.GetCharacterId(), p._item))
                    {
                        p.SetState(weapon.Weapon == WeaponItemType.None ? InventoryItem.InventoryItemState.Add : InventoryItem.InventoryItemState.Swap);
                        if (!hasFoundReplacement)
                        {
                            replacementWeapon = p._item as WeaponInventoryDedicated;
                            firstToFocus = p.gameObject;
                        }
                        hasFoundReplacement = true;
                    }
                });
                // Focus moves only when a usable pool weapon exists and a controller is in use.
                if (hasFoundReplacement && IsConsoleMode())
                {
                    SelectFirst();
                }
                return;
            }

            // Clicking the same slot twice sends its weapon back to the pool. An empty slot has
            // nothing to return, so the click is ignored.
            if (selectedInventoryItem._item == weapon)
            {
                if (weapon.Weapon == WeaponItemType.None)
                    return;

                if (_selectedCharacter != null)
                {
                    inventory.RemoveFromUnitInventory(characterId, weapon, false);
                }

                // The weapon is added to the pool after leaving the passenger, then the rebuild
                // clears the pending source.
                inventory.AddToInventory(weapon, true);
                OnCharacterSelected(_selectedCharacter);
                return;
            }

            // The target is an empty slot, so the earlier source, a pool weapon, is added to the
            // passenger.
            if (weapon.Weapon == WeaponItemType.None)
            {
                if (!inventory.CanBeAddedToUnitInventory(characterId, selectedInventoryItem._item))
                {
                    // When the source cannot be added, the source silently becomes this empty slot
                    // and no states change.
                    selectedInventoryItem = characterInvetoryItemTemplates.Find(p => p._item == weapon);
                    return;
                }

                selectedInventoryItem.SetState(InventoryItem.InventoryItemState.Add);
                // As in the pool handlers, the pool loses the item only after the passenger gains
                // it.
                if (!inventory.AddToUnitInventory(characterId, selectedInventoryItem._item, false))
                    return;
                inventory.RemoveFromInventory(selectedInventoryItem._item, true);
                OnCharacterSelected(_selectedCharacter);
                return;
            }


            // The earlier source was another slot, so the source moves to this slot without
            // changing the inventory.
            if (characterInvetoryItemTemplates.Contains(selectedInventoryItem))
            {
                selectedInventoryItem.SetState(InventoryItem.InventoryItemState.None);
                selectedInventoryItem = characterInvetoryItemTemplates.Find(p => p._item == weapon);
                selectedInventoryItem.SetState(InventoryItem.InventoryItemState.Remove);
                return;
            }

            // The earlier source was a pool weapon: it replaces this slot's weapon, and the
            // displaced weapon goes back to the pool.
            if (inventory.CanBeSwappedWith(weapon, selectedInventoryItem._item))
            {
                inventory.ReplaceUnitItem(characterId, weapon, selectedInventoryItem._item, true);
                inventory.AddToInventory(weapon, true);
                inventory.RemoveFromInventory(selectedInventoryItem._item, true);
                OnCharacterSelected(_selectedCharacter);
            }
        }


        /// <summary>
        /// Booster version of CharacterWeaponSelected. An empty slot is marked by
        /// InventoryType.None.
        /// </summary>
        private void CharacterBoosterSelected(BoosterInventoryDedicated booster)
        {
            // Unlike the weapon version, this returns before MarkClicked and before reading the
            // character id when no passenger is selected.
            if (_selectedCharacter == null)
                return;

            var inventory = Inventory.instance;
            var characterId = _selectedCharacter.GetCharacterId();

            MarkClicked(booster);

            characterInvetoryItemTemplates.ForEach(p => p.SetState(InventoryItem.InventoryItemState.None));

            if (selectedInventoryItem == null)
            {
                var hasFoundReplacement = false;
                BoosterInventoryDedicated replacementWeapon = null;
                selectedInventoryItem = characterInvetoryItemTemplates.Find(p => p._item == booster);
                selectedInventoryItem.SetState(InventoryItem.InventoryItemState.Remove);
                inventoryItemTemplates.ForEach(p =>
                {
                    if (Inventory.instance.CanBeAddedToUnitInventory(_selectedCharacter.GetCharacterId(), p._item))
                    {
                        p.SetState(booster.inventoryType == InventoryType.None ? InventoryItem.InventoryItemState.Add : InventoryItem.InventoryItemState.Swap);
                        if (!hasFoundReplacement)
                        {
                            replacementWeapon = p._item as BoosterInventoryDedicated;
                            firstToFocus = p.gameObject;
                        }
                        hasFoundReplacement = true;
                    }
                });
                if (hasFoundReplacement && IsConsoleMode())
                {
                    SelectFirst();
                }
                return;
            }

            // A second click on the same booster slot returns the booster to the pool, unless the
            // slot is empty.
            if (selectedInventoryItem._item == booster)
            {
                if (booster.inventoryType == InventoryType.None)
                    return;

                if (_selectedCharacter != null)
                {
                    inventory.RemoveFromUnitInventory(characterId, booster, false);
                }

                inventory.AddToInventory(booster, true);
                OnCharacterSelected(_selectedCharacter);
                return;
            }

            if (booster.inventoryType == InventoryType.None)
            {
                if (!inventory.CanBeAddedToUnitInventory(characterId, selectedInventoryItem._item))
                {
                    selectedInventoryItem = characterInvetoryItemTemplates.Find(p => p._item == booster);
                    return;
                }

                selectedInventoryItem.SetState(InventoryItem.InventoryItemState.Add);
                if (!inventory.AddToUnitInventory(characterId, selectedInventoryItem._item, false))
                    return;
                inventory.RemoveFromInventory(selectedInventoryItem._item, true);
                OnCharacterSelected(_selectedCharacter);
                return;
            }

            if (characterInvetoryItemTemplates.Contains(selectedInventoryItem))
            {
                selectedInventoryItem.SetState(InventoryItem.InventoryItemState.None);
                selectedInventoryItem = characterInvetoryItemTemplates.Find(p => p._item == booster);
                selectedInventoryItem.SetState(InventoryItem.InventoryItemState.Remove);
                return;
            }

            if (inventory.CanBeSwappedWith(characterId, booster, selectedInventoryItem._item))
            {
                inventory.ReplaceUnitItem(characterId, booster, selectedInventoryItem._item, true);
                inventory.AddToInventory(booster, true);
                inventory.RemoveFromInventory(selectedInventoryItem._item, true);
                OnCharacterSelected(_selectedCharacter);
            }
        }

        /// <summary>
        /// Builds the character cards and selects the first one, which also builds the pool and
        /// slot views.
        /// </summary>
        private void ShowCharacters()
        {
            var characters = _levelManager.GetAllBoatPassengers();

            // Passengers with no entry in CharacterInventoryData are dropped, so every card has an
            // inventory behind it.
            characters.RemoveAll(p =>
                !Inventory.instance.CharacterInventoryData.Select(data => data.CharacterId)
                    .Contains(p.GetCharacterId()));

            var contentTransfom = _charactersScroll.content;
            characters.ForEach(c =>
            {
                var newItem = Instantiate(_characterItemTemplate, contentTransfom);
                characterItemTemplates.Add(newItem);
                // Slot clicks on a card go to the character handlers, and hovering or marking an
                // item updates the info text.
                newItem.Setup(c,
                    CharacterWeaponSelected,
                    CharacterBoosterSelected, SetItemInfo);
                newItem.CharacterSelected += OnCharacterSelected;
            });

            // With no passengers left, nothing is selected, so the pool is not built and
            // _selectedCharacter keeps its old value.
            var firstCharacter = characters.FirstOrDefault();
            if (firstCharacter != null)
                OnCharacterSelected(firstCharacter);
        }

        /// <summary>
        /// Makes obj the selected passenger and rebuilds everything shown for it. Every completed
        /// inventory change calls this to refresh the screen.
        /// </summary>
        private void OnCharacterSelected(ICharacter obj)
        {
            // Only the card whose id matches obj is shown as selected.
            characterItemTemplates.ForEach(c => c.SetSelected(c.CharacterID == obj.GetCharacterId()));

            // The list is pointed at the card's own slot elements. The old elements are not
            // destroyed, because they belong to their cards.
            characterInvetoryItemTemplates.Clear();
            characterInvetoryItemTemplates.AddRange(
                characterItemTemplates.Find(c => c.CharacterID == obj.GetCharacterId()).inventoryItems);

            // Set before the rebuild below, because the pool builders read this passenger's id for
            // each card's carry flag.
            _selectedCharacter = obj;
            _characterInfoData.Setup(obj);

            // The active tab is kept when switching passengers.
            if (isShowingBoosters)
            {
                ShowBoosters();
            }
            else
            {
                ShowWeapons();
            }

            // Focus always goes to the first slot of the selected card, whatever input is in use,
            // replacing any focus the tab rebuild set.
            firstToFocus = characterItemTemplates.Find(c => c.CharacterID == obj.GetCharacterId()).inventoryItems[0]
                .gameObject;
            SelectFirst();
        }

        private void ShowInventoryWeapons(string characterId)
        {
            ClearCharacterInventoryItems();

            Inventory.instance.GetCharacterInventory(characterId).weaponItems.ForEach(w =>
            {
                var inventoryUIElement = Instantiate(_characterInventoryItem, _characterInvetoryScroll.content);
                characterInvetoryItemTemplates.Add(inventoryUIElement);
                inventoryUIElement.Setup(w, true);
                inventoryUIElement.WeaponSelected += CharacterWeaponSelected;
                inventoryUIElement.OnMarked += SetItemInfo;
            });
            var foundEmpty = false;
            for (var i = characterInvetoryItemTemplates.Count; i < WEAPON_SLOTS; i++)
            {
                var inventoryUIElement = Instantiate(_characterInventoryItem, _characterInvetoryScroll.content);
                characterInvetoryItemTemplates.Add(inventoryUIElement);
                inventoryUIElement.Setup(new WeaponInventoryDedicated(), true);
                inventoryUIElement.WeaponSelected += CharacterWeaponSelected;
                inventoryUIElement.OnMarked += SetItemInfo;
                if (!foundEmpty)
                {
                    firstToFocus = inventoryUIElement.gameObject;
                    foundEmpty = true;
                }
            }

            if (!foundEmpty)
            {
                firstToFocus = characterInvetoryItemTemplates[0].gameObject;
            }

            if (IsConsoleMode())
            {
                SelectFirst();
            }
        }
        private void ShowInventoryBusters(string characterId)
        {
            ClearCharacterInventoryItems();

            Inventory.instance.GetCharacterInventory(characterId).boosterItems.ForEach(b =>
            {
                var inventoryUIElement = Instantiate(_characterInventoryItem, _characterInvetoryScroll.content);
                characterInvetoryItemTemplates.Add(inventoryUIElement);
                inventoryUIElement.Setup(b, true);
                inventoryUIElement.BoosterSelected += CharacterBoosterSelected;
                inventoryUIElement.OnMarked += SetItemInfo;
            });
            
            var foundEmpty = false;
            for (var i = characterInvetoryItemTemplates.Count; i < BOOSTER_SLOTS; i++)
            {
                var inventoryUIElement = Instantiate(_characterInventoryItem, _characterInvetoryScroll.content);
                characterInvetoryItemTemplates.Add(inventoryUIElement);
                inventoryUIElement.Setup(new BoosterInventoryDedicated(), true);
                inventoryUIElement.BoosterSelected += CharacterBoosterSelected;
                inventoryUIElement.OnMarked += SetItemInfo;
                if (!foundEmpty)
                {
                    firstToFocus = inventoryUIElement.gameObject;
                    foundEmpty = true;
                }
            }

            if (!foundEmpty)
            {
                firstToFocus = characterInvetoryItemTemplates[0].gameObject;
            }

            if (IsConsoleMode())
            {
                SelectFirst();
            }

        }

        /// <summary>
        /// Unsubscribes and destroys every character card, then empties the list so ShowCharacters
        /// starts from zero.
        /// </summary>
        private void ClearCharacterItems()
        {
            characterItemTemplates.ForEach(c =>
            {
                c.CharacterSelected -= OnCharacterSelected;
                Destroy(c.gameObject);
            });

            characterItemTemplates.Clear();
        }

        /// <summary>
        /// Unsubscribes and destroys every slot element in the current list, then empties it.
        /// </summary>
        private void ClearCharacterInventoryItems()
        {
            characterInvetoryItemTemplates.ForEach(c =>
            {
                c.BoosterSelected -= CharacterBoosterSelected;
                c.WeaponSelected -= CharacterWeaponSelected;
                c.OnMarked -= SetItemInfo;
                Destroy(c.gameObject);
            });

            characterInvetoryItemTemplates.Clear();
        }

        /// <summary>
        /// Destroys every pool card and empties the list. Both pool builders call it first, so
        /// cards never pile up across rebuilds.
        /// </summary>
        private void ClearInventoryItems()
        {
            inventoryItemTemplates.ForEach(c =>
            {
                c.BoosterSelected -= CharacterBoosterSelected;
                c.WeaponSelected -= CharacterWeaponSelected;
                c.OnMarked -= SetItemInfo;
                Destroy(c.gameObject);
            });
            
            inventoryItemTemplates.Clear();
        }

        /// <summary>
        /// Switches to the weapons tab: drops any pending action, highlights the weapons label,
        /// rebuilds the pool with weapons, and switches every card to its weapon slots. It needs a
        /// selected passenger.
        /// </summary>
        public void ShowWeapons()
        {
            // Clearing the source here means a half-finished two-step action does not carry over
            // into the rebuilt view.
            selectedInventoryItem = null;
            isShowingBoosters = false;
            weaponButtonLabel.color = ColorConsts.SelectedYellow;
            boosterButtonLabel.color = Color.white;
            
            ShowCommonInventoryWeapons();

            availableItemsLabel.text = LocalizationManager.Instance.GetString("available_weapons_label");
            // Every card switches, not just the selected one, so switching passengers later shows
            // the same tab.
            characterItemTemplates.ForEach(c => c.SetForWeapons());

            // Under controller input, focus goes to the selected card's first slot. Mouse users
            // keep their current focus.
            if (IsConsoleMode())
            {
                firstToFocus = characterItemTemplates.Find(c => c.CharacterID == _selectedCharacter.GetCharacterId())
                    .inventoryItems[0].gameObject;
                SelectFirst();
            }
        }

        /// <summary>
        /// Booster counterpart of ShowWeapons, with the labels and card mode swapped.
        /// </summary>
        public void ShowBoosters()
        {
            selectedInventoryItem = null;
            isShowingBoosters = true;
            weaponButtonLabel.color = Color.white;
            boosterButtonLabel.color = ColorConsts.SelectedYellow;
            
            ShowCommonInventoryBoosters();

            availableItemsLabel.text = LocalizationManager.Instance.GetString("available_boosters_label");
            characterItemTemplates.ForEach(c => c.SetForBoosters());

            if (IsConsoleMode())
            {
                firstToFocus = characterItemTemplates.Find(c => c.CharacterID == _selectedCharacter.GetCharacterId())
                    .inventoryItems[0].gameObject;
                SelectFirst();
            }
        }

        /// <summary>
        /// Fills the title, stats and description text for a marked item. A null item or an empty
        /// weapon slot clears all three fields.
        /// </summary>
        private void SetItemInfo(InventoryTypeDedicated inventoryItem)
        {
            if (inventoryItem == null)
            {
                itemTitle.text = "";
                itemStats.text = "";
                itemDescription.text = "";
                return;
            }
            // An empty slot holds a WeaponInventoryDedicated whose Weapon is None, so it clears
            // the text like null does.
            if (inventoryItem is WeaponInventoryDedicated weaponInventoryDedicated)
            {
                if (weaponInventoryDedicated.Weapon == WeaponItemType.None)
                {
                    itemTitle.text = "";
                    itemStats.text = "";
                    itemDescription.text = "";
                    return;
                }
                    

                // Only the first attack action feeds the stats, so the weapon must have at least
                // one.
                AttackActionTypeDedicated attackActionTypeDedicated =
                    weaponInventoryDedicated.AttackActions[0];

                var weaponStatsLabel = itemStats;
                var weaponDescriptionLabel = itemDescription;
                var weaponTitleLabel = itemTitle;
                
                // Each stat appears only when above zero, and each ends with "; ". For example,
                // damage 3, range 0 and totalAttacks 5 give "<damage_label>: 3; <ammo_label>: 5;
                // ".
                var damageString = attackActionTypeDedicated.damage > 0
                    ? LocalizationManager.Instance.GetString("damage_label") + ": " + attackActionTypeDedicated.damage.ToString() + "; "
                    : string.Empty;
                damageString += attackActionTypeDedicated.range > 0
                    ? LocalizationManager.Instance.GetString("range_label") + ": " + attackActionTypeDedicated.range.ToString() + "; "
                    : string.Empty;
                damageString += attackActionTypeDedicated.totalAttacks > 0
                    ? LocalizationManager.Instance.GetString("ammo_label") + ": " + attackActionTypeDedicated.totalAttacks.ToString() + "; "
                    : string.Empty;

                // Localisation keys use the enum name as a suffix, so renaming a WeaponItemType
                // value needs matching string keys.
                var itemDesc = LocalizationManager.Instance.GetString("large_desc_" + weaponInventoryDedicated.Weapon);
                var titleText = LocalizationManager.Instance.GetString("item_title_" + weaponInventoryDedicated.Weapon);

                weaponTitleLabel.text = titleText;
                weaponStatsLabel.text = damageString;
                weaponDescriptionLabel.text = itemDesc;
            }
            else if (inventoryItem is BoosterInventoryDedicated boosterInventoryDedicated)
            {
                // Boosters get a title and description keyed by observableItem and no stats line.
                // Items of any other type leave the text as it was.
                var itemDesc = LocalizationManager.Instance.GetString("large_desc_" +
                    boosterInventoryDedicated.observableItem);
                var titleText = LocalizationManager.Instance.GetString("item_title_" +
                    boosterInventoryDedicated.observableItem);
                var weaponTitleLabel = titleText;
                var weaponStatsLabel = "";
                var weaponDescriptionLabel = itemDesc;

                itemTitle.text = weaponTitleLabel;
                itemStats.text = weaponStatsLabel;
                itemDescription.text = weaponDescriptionLabel;
            }
        }

        /// <summary>
        /// Highlights the clicked item in both lists and clears the highlight on every other card,
        /// comparing by item.
        /// </summary>
        private void MarkClicked(InventoryTypeDedicated inventoryItem)
        {
            inventoryItemTemplates.ForEach(p => p.MarkSelected(p._item == inventoryItem));
            characterInvetoryItemTemplates.ForEach(p => p.MarkSelected(p._item == inventoryItem));
        }

        /// <summary>
        /// Flips between the two tabs. Each tab rebuild also clears any pending two-step action.
        /// </summary>
        public override void ActionSelect()
        {
            if (isShowingBoosters)
            {
                ShowWeapons();
            }
            else
            {
                ShowBoosters();
            }
        }

        /// <summary>
        /// Cycles the selected passenger with wrap-around. A positive direction goes forward, and
        /// zero or negative goes back.
        /// </summary>
        public override void SecondaryMovement(float direction)
        {
            var index = characterItemTemplates.FindIndex(p => p.CharacterID == _selectedCharacter.GetCharacterId());
            if (direction > 0)
            {
                // With three cards at index 2, forward gives (2+1)%3 = 0. Backward from 0 gives
                // (0-1+3)%3 = 2.
                index = (index + 1) % characterItemTemplates.Count;
            }
            else
            {
                index = (index - 1 + characterItemTemplates.Count) % characterItemTemplates.Count;
            }

            // Selection goes through the card itself rather than calling OnCharacterSelected here
            // directly.
            characterItemTemplates[index].OnCharacterSelected();
        }
        
        /// <summary>
        /// Routes the base panel's close request to Hide, so the unpause event and close sound
        /// happen there too.
        /// </summary>
        protected override void ClosePanel()
        {
            Hide();
        }

        /// <summary>
        /// Returns the object a tutorial step should point at. It returns null for unknown
        /// identifiers and for the pool targets when the pool is empty.
        /// </summary>
        public GameObject GetTutorialTarget(TutorialData.TutorialElementIdentifier identifier)
        {
            GameObject result;
            switch (identifier)
            {
                case TutorialData.TutorialElementIdentifier.Boosters:
                    result = boosterButtonLabel.gameObject;
                    break;
                case TutorialData.TutorialElementIdentifier.WeaponSelect:
                    // Both pool targets use the first pool card, which is a weapon only while the
                    // weapons tab is active.
                    result = inventoryItemTemplates.FirstOrDefault()?.GetSelectionFrame;
                    break;
                case TutorialData.TutorialElementIdentifier.WeaponAdd:
                    result = inventoryItemTemplates.FirstOrDefault()?.GetStateFrame;
                    break;
                default:
                    result = null;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Lets the tutorial click the first pool card as a player would. It does nothing when the
        /// pool is empty.
        /// </summary>
        public void SelectCommonWeaponFromTutorial()
        {
            var targetWeapon = inventoryItemTemplates.FirstOrDefault();
            if (targetWeapon != null)
            {
                targetWeapon.OnSelectedItem();
            }
        }
        
        /// <summary>
        /// Passes a pool card's index, set when the pool was built, and the move direction to the
        /// scroll rect.
        /// </summary>
        private void OnButtonMoveEvent(int id, Vector2 moveDirection)
        {
            _commonInventoryScroll.OnButtonSelected(id, moveDirection);
        }
    }
}
