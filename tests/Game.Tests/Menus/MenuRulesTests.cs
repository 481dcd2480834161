/*
 * Checks how saving maps to slots for the Ark story. Nothing is written while saving is off, story
 * and chapter saves land in fixed slots, and a load slot is resolved to the chapter saved earlier.
 */
using System.Linq;
using PixelCrushers;
using UnityEngine;
using UnityEngine.SceneManagement;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.UI;
using Xunit;

namespace VeldeFen.Highwater.Tests.Menus
{
    public class MenuRulesTests : MenuTest
    {
        /// <summary>
        /// Lists the occupied slots among 0 to 299 in ascending order.
        /// </summary>
        private static int[] Slots() => Enumerable.Range(0, 300).Where(SaveSystem.HasSavedGameInSlot).ToArray();

        [Fact]
        public void SaveSlots_StoryBaseSlotsChapterCopiesAndLoadMapping()
        {
            SceneManager.LoadScene("DLC_Ark_Chapter_2");
            EngineLoop.Frame();
            SaveSystemValues.SetNotShouldSave();
            SaveSystemValues.SaveGame(3);
            Assert.Empty(Slots());

            SaveSystemValues.SetIsShouldSave();
            SaveSystemValues.StoryType = StoryType.Ark;
            SaveSystemValues.SaveGame(3);
            SaveSystemValues.SaveGame(150);
            ChaptersMenu.SaveChapter("DLC_Ark_Chapter_2");
            Assert.Equal(new[] { 3, 21, 100 }, Slots());

            SceneManager.LoadScene("MainMenu");
            EngineLoop.Frame();
            // Slot 200 is not among the saved slots, yet loading it is expected to open the
            // chapter saved above.
            SaveSystemValues.LoadGame(200);
            EngineLoop.Frame();
            Assert.Equal("DLC_Ark_Chapter_2", SceneManager.GetActiveScene().name);
        }
    }
}
