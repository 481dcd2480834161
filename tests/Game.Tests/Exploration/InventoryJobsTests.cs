using System.Collections.Generic;
using System.Linq;
using UnityEngine;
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
        private static InventoryItem Slot(string name, Component parent, InventoryIconHolder icons)
        {
            var slot = ExplorationScene.Add<InventoryItem>(name, parent, false).Set("iconHolder", icons);
            slot.gameObject.AddComponent<Button>();
            slot.gameObject.AddComponent<ScrollMoveButton>();
            return ExplorationScene.Fill(slot, 0);
        }

        private static RectTransform Content(ScrollRect scroll) => scroll.content = ExplorationScene.Add<RectTransform>("Content", scroll);

        [Fact]
        public void Job22_Inventory_MovesAWeaponToACharacterAndABoosterBackToStock()
        {
            ExplorationScene.NewGame();
            SaveSystemValues.IsNewGame = true;
            var crowbar = new WeaponInventoryDedicated { Weapon = WeaponItemType.Crowbar, AttackActions = { new AttackActionTypeDedicated() } };
            var soup = new BoosterInventoryDedicated { inventoryType = InventoryType.HealthBoost, observableItem = ObservableItem.None };
            Inventory inventory = null;
            var level = Level.Load(extra: l =>
            {
                var icons = ExplorationScene.FillAsset(ScriptableObject.CreateInstance<InventoryIconHolder>());
                ((System.Collections.IList)icons.Get("weaponIcons")).Add(new InventoryIconHolder.WeaponIcon());
                var start = ScriptableObject.CreateInstance<CharacterInventoryData>().Set("_items", new List<CharacterInventoryDataItem>
                {
                    new CharacterInventoryDataItem { CharacterId = Level.LeaderId, boosterItems = { soup } },
                    new CharacterInventoryDataItem { CharacterId = Level.CompanionId },
                });
                inventory = ExplorationScene.Add<Inventory>("Inventory Data").Set("inventoryDataSo", start);

                var ui = l.Inventory.Set("_levelManager", l.Manager).Set("_inventorySaver", inventory.gameObject.AddComponent<InventorySaver>());
                var row = ExplorationScene.Add<CharacterInventoryItem>("Character", ui, false);
                row.inventoryItems = new List<InventoryItem> { Slot("Slot 1", row, icons), Slot("Slot 2", row, icons) };
                row.Set("characterIconsData", ExplorationScene.FillAsset(ScriptableObject.CreateInstance<CharacterIconsData>()));
                ExplorationScene.Fill(row, 0);
                var characters = ExplorationScene.Add<ScrollRect>("Characters", ui);
                var own = ExplorationScene.Add<ScrollRect>("Character Items", ui);
                var stock = ExplorationScene.Add<MoveScrollRect>("Stock", ui);
                Content(characters);
                Content(own);
                Content(stock);
                ui.Set("_characterItemTemplate", row).Set("_inventoryItemTemplate", Slot("Stock Item", ui, icons))
                    .Set("_characterInventoryItem", Slot("Own Item", ui, icons)).Set("_charactersScroll", characters)
                    .Set("_characterInvetoryScroll", own).Set("_commonInventoryScroll", stock);
            });
            var stockRows = level.Inventory.Get("_commonInventoryScroll") as ScrollRect;
            inventory.AddToInventory(crowbar);

            level.Press("Inventory");
            EngineLoop.Run(2);
            Assert.True(level.Inventory.gameObject.activeSelf);
            Assert.Equal(GameState.GamePaused, LevelManager.CurrentGameState);

            var crowbarRow = stockRows.content.GetComponentsInChildren<InventoryItem>().Single();
            crowbarRow.OnSelectedItem();
            crowbarRow.OnSelectedItem();
            EngineLoop.Run(1);
            Assert.Equal(new[] { crowbar }, inventory.GetCharacterInventory(Level.LeaderId).weaponItems);
            Assert.Empty(inventory.WeaponInventoryItems);

            level.Inventory.ShowBoosters();
            var soupSlot = level.Inventory.GetComponentsInChildren<CharacterInventoryItem>().First().inventoryItems[0];
            Assert.Same(soup, soupSlot._item);
            soupSlot.OnSelectedItem();
            soupSlot.OnSelectedItem();
            EngineLoop.Run(1);
            Assert.Empty(inventory.GetCharacterInventory(Level.LeaderId).boosterItems);
            Assert.Equal(new[] { soup }, inventory.BoosterInventoryItems);

            level.Press("Inventory");
            EngineLoop.Run(2);
            Assert.False(level.Inventory.gameObject.activeSelf);
            Assert.Equal(GameState.Realtime, LevelManager.CurrentGameState);
        }
    }
}
