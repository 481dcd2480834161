/*
 * Drives the inventory screen through pointer clicks. The test builds a minimal InventoryUI from
 * scroll views and slot templates, seeds start data in which the leader holds a tea booster and
 * the companion holds nothing, and then puts a crowbar, a harpoon and a soup into common stock. It
 * opens the screen, clicks the crowbar row twice to give it to the leader, switches to the
 * boosters tab and drops the soup into the leader's second slot. It checks the character and stock
 * lists after each move and checks the game state when the screen opens and closes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Realtime;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.UI;
using VeldeFen.Highwater.UI.InventoryUI;
using VeldeFen.Library.UI;
using Xunit;

namespace VeldeFen.Highwater.Tests.Exploration
{
    public class InventoryJobsTests : EngineTest
    {
        /// <summary>
        /// Creates a child InventoryItem bound to the icon holder, with a Button wired to
        /// OnSelectedItem so that a pointer click sent by Click reaches the slot's own handler.
        /// </summary>
        private static InventoryItem Slot(string name, Component parent, InventoryIconHolder icons)
        {
            var slot = Add<InventoryItem>(Go(name, parent.gameObject, false), "iconHolder", icons);
            slot.gameObject.AddComponent<Button>().onClick.AddPersistentListener(slot, nameof(InventoryItem.OnSelectedItem));
            slot.gameObject.AddComponent<ScrollMoveButton>();
            return Fill(slot, 0);
        }

        /// <summary>
        /// The scroll view gets a Content RectTransform child so that spawned rows have a parent;
        /// the test later searches stockRows.content for them.
        /// </summary>
        private static T Scroll<T>(string name, Component parent) where T : ScrollRect
        {
            var scroll = Go(name, parent.gameObject).AddComponent<T>();
            scroll.content = Go("Content", scroll.gameObject).AddComponent<RectTransform>();
            return scroll;
        }

        /// <summary>
        /// Sends a pointer-click event straight to the object's handlers, which is how the Buttons
        /// added in Slot and on the tab get pressed without input devices.
        /// </summary>
        private static void Click(Component target) =>
            ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

        [Fact]
        public void Job22_Inventory_MovesAWeaponAndABoosterFromStockToACharacter()
        {
            NewGame();
            SaveSystemValues.IsNewGame = true;
            // The crowbar has no character restriction, while the harpoon may only be equipped by
            // the companion; this is why the asserts below find the crowbar with the leader and
            // the harpoon still in stock.
            var crowbar = new WeaponInventoryDedicated { Weapon = WeaponItemType.Crowbar, AttackActions = { new AttackActionTypeDedicated() } };
            var harpoon = new WeaponInventoryDedicated { Weapon = WeaponItemType.Harpoon, EquiptableByCharacters = { Level.CompanionId } };
            // The tea goes into the leader's start data below; the soup is the only booster placed
            // in stock.
            var tea = new BoosterInventoryDedicated { inventoryType = InventoryType.MovementBoost, observableItem = ObservableItem.Coffee };
            var soup = new BoosterInventoryDedicated { inventoryType = InventoryType.HealthBoost, observableItem = ObservableItem.None };
            Inventory inventory = null;
            Button boostersTab = null;
            var level = Level.Load(extra: l =>
            {
                var icons = FillAsset(ScriptableObject.CreateInstance<InventoryIconHolder>());
                ((System.Collections.IList)icons.Get("weaponIcons")).Add(new InventoryIconHolder.WeaponIcon());
                // Start data: the leader holds the tea and the companion holds nothing.
                var start = ScriptableObject.CreateInstance<CharacterInventoryData>().Set("_items", new List<CharacterInventoryDataItem>
                {
                    new CharacterInventoryDataItem { CharacterId = Level.LeaderId, boosterItems = { tea } },
                    new CharacterInventoryDataItem { CharacterId = Level.CompanionId },
                });
                inventory = Add<Inventory>(Go("Inventory Data"), "inventoryDataSo", start);

                // The UI is given the level manager and an InventorySaver attached to the
                // inventory's own object.
                var ui = l.Inventory.Set("_levelManager", l.Manager).Set("_inventorySaver", inventory.gameObject.AddComponent<InventorySaver>());
                var row = Add<CharacterInventoryItem>(Go("Character", ui.gameObject, false), "characterIconsData", FillAsset(ScriptableObject.CreateInstance<CharacterIconsData>()));
                row.inventoryItems = new List<InventoryItem> { Slot("Slot 1", row, icons), Slot("Slot 2", row, icons) };
                row.gameObject.AddComponent<Button>().onClick.AddPersistentListener(row, nameof(CharacterInventoryItem.OnCharacterSelected));
                Fill(row, 0);
                boostersTab = Go("Boosters", ui.gameObject).AddComponent<Button>();
                boostersTab.onClick.AddPersistentListener(ui, nameof(InventoryUI.ShowBoosters));
                // Wires the templates and the three scroll areas; only the stock area is a
                // MoveScrollRect, and the field names are used exactly as spelled.
                ui.Set("_characterItemTemplate", row).Set("_inventoryItemTemplate", Slot("Stock Item", ui, icons))
                    .Set("_characterInventoryItem", Slot("Own Item", ui, icons)).Set("_charactersScroll", Scroll<ScrollRect>("Characters", ui))
                    .Set("_characterInvetoryScroll", Scroll<ScrollRect>("Character Items", ui)).Set("_commonInventoryScroll", Scroll<MoveScrollRect>("Stock", ui));
            });
            var stockRows = level.Inventory.Get("_commonInventoryScroll") as ScrollRect;
            // Items are added to stock only after the level has loaded.
            inventory.AddToInventory(crowbar);
            inventory.AddToInventory(harpoon);
            inventory.AddToInventory(soup);

            level.Press("Inventory");
            EngineLoop.Run(2);
            Assert.True(level.Inventory.gameObject.activeSelf);
            Assert.Equal(GameState.GamePaused, LevelManager.CurrentGameState);

            // The crowbar's row is found by reference through its _item field.
            var crowbarRow = stockRows.content.GetComponentsInChildren<InventoryItem>().Single(r => r._item == crowbar);
            // Two clicks on the same stock row, followed by one frame, must leave the crowbar in
            // the leader's weapons and only the harpoon in stock.
            Click(crowbarRow);
            Click(crowbarRow);
            EngineLoop.Run(1);
            Assert.Equal(new[] { crowbar }, inventory.GetCharacterInventory(Level.LeaderId).weaponItems);
            Assert.Equal(new[] { harpoon }, inventory.WeaponInventoryItems);

            Click(boostersTab);
            EngineLoop.Run(1);
            // The first character row is the leader, whose first slot shows the tea from the start
            // data.
            var nikos = level.Inventory.GetComponentsInChildren<CharacterInventoryItem>().First();
            Assert.Same(tea, nikos.inventoryItems[0]._item);
            // After the tab switch, the soup is the only booster in stock, so Single finds it;
            // clicking the leader's second slot then places it after the tea and empties booster
            // stock.
            Click(stockRows.content.GetComponentsInChildren<InventoryItem>().Single());
            Click(nikos.inventoryItems[1]);
            EngineLoop.Run(1);
            Assert.Equal(new[] { tea, soup }, inventory.GetCharacterInventory(Level.LeaderId).boosterItems);
            Assert.Empty(inventory.BoosterInventoryItems);

            // A second Inventory press closes the screen and resumes real time.
            level.Press("Inventory");
            EngineLoop.Run(2);
            Assert.False(level.Inventory.gameObject.activeSelf);
            Assert.Equal(GameState.Realtime, LevelManager.CurrentGameState);
        }
    }
}
