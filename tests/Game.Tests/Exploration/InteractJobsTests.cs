/*
 * Tests two exploration interactions end to end through the engine test harness, building extra
 * scene objects inside the callback passed to Level.Load. One test docks the boat, walks to a book
 * observable and checks the hint text, the pause while the book is open, the completed quest, and
 * the saver record after closing. The other puts a trigger collider in the boat's path, moves
 * forward and checks that the achievement is unlocked through the Steam user stats and that the
 * trigger turns itself off. The static SteamManager.Initialized flag is shared between tests, so
 * Dispose resets it.
 */
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using Steamworks;
using UnityEngine;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Realtime.ObservableItems;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.UI;
using VeldeFen.Highwater.Social.Achievements;
using VeldeFen.Highwater.Social.Achievements.Implementation;
using VeldeFen.Highwater.Social.Platforms;
using Xunit;

namespace VeldeFen.Highwater.Tests.Exploration
{
    public class InteractJobsTests : EngineTest
    {
        /// <summary>
        /// Job21 sets the static SteamManager.Initialized flag to true, so it is cleared before
        /// base teardown; otherwise later tests in the same process would start with Steam already
        /// seen as initialized.
        /// </summary>
        public override void Dispose()
        {
            SteamManager.Initialized = false;
            base.Dispose();
        }

        /// <summary>
        /// Called from the level-load callback: builds the book, ties it to quest
        /// Chapter_01/ReadTheBook, and adds a database item whose Description is the hint text that
        /// Job13 asserts.
        /// </summary>
        private static CommonObservable Book(Level l)
        {
            var book = Fill(Add<CommonObservable>(Go("Book"), "itemTitle", "ch1_book_title", "flavorText", "ch1_book_lore"), 0);
            // Same z as the dock point (0,0,25) where Job12 shows the leader standing after
            // docking, offset 10 along x.
            book.transform.position = new Vector3(10, 0, 25);
            book.mandatoryQuest.quest = "Chapter_01/ReadTheBook";
            var db = DialogueManager.databaseManager.DefaultDatabase;
            db.items.Add(new Item { Name = "Chapter_01/ReadTheBook", Description = "Read the old book", State = QuestState.Active });
            // The icon pair id equals the book's itemTitle, so the collectables data has an entry
            // for this book.
            l.Collectables.Set("collectablesIconPairs", new List<CollectablesIconData.CollectablesIconPair> { new CollectablesIconData.CollectablesIconPair { id = "ch1_book_title" } });
            return book;
        }

        [Fact]
        public void Job13_Interact_ObservableShowsHintPanelAndCompletesItsQuest()
        {
            NewGame();
            CommonObservable book = null;
            // The book is captured from inside the callback so the test keeps a reference to it
            // after the level is built.
            var level = Level.Load(extra: l => book = Book(l));
            // The quest is set Active through QuestLog after loading, in addition to the State
            // given to the database item.
            QuestLog.SetQuestState("Chapter_01/ReadTheBook", QuestState.Active);
            level.DockBoat();

            level.WalkRight();
            // The hint shows the quest item's Description before any interaction.
            Assert.Equal("Read the old book", ((TMPro.TMP_Text)level.Hint.Get("messageText")).text);
            Assert.True(level.Hud.IsInteractVisible());

            level.Press("Interact");
            EngineLoop.Run(2);
            Assert.True(level.Observables.IsShowing());
            // Opening the observable pauses the game and completes its quest straight away, before
            // it is closed.
            Assert.Equal(GameState.GamePaused, LevelManager.CurrentGameState);
            Assert.Equal(QuestState.Success, QuestLog.GetQuestState("Chapter_01/ReadTheBook"));

            level.Observables.CloseObservable();
            EngineLoop.Run(3);
            Assert.False(level.Observables.IsShowing());
            Assert.Equal(GameState.Realtime, LevelManager.CurrentGameState);
            // After closing, the saver's book list holds an entry matched by itemTitle.
            Assert.Contains(ObservableSaver.BooksAndNewspapers, i => i.itemTitle == "ch1_book_title");
        }
    
        [Fact]
        public void Job21_Achievements_TriggerUnlocksTheAchievementOnSteam()
        {
            // Reset again in Dispose.
            SteamManager.Initialized = true;
            AchievementTrigger trigger = null;
            var level = Level.Load(extra: l =>
            {
                var prefab = Add<SteamPlatform>(Go("Steam Platform Prefab"));
                // Only one platform, Steam, is listed, and its prefab is the SteamPlatform
                // component created just above.
                var platform = new Platform().Set("target", SocialPlatformTarget.Steam).Set("prefab", prefab);
                var platforms = ScriptableObject.CreateInstance<SocialPlatforms>().Set("platforms", new List<Platform> { platform });
                Add<AchievementManager>(Go("Achievements"), "socialPlatforms", platforms);
                // The trigger reacts only to objects tagged "Player", which is why the leader's
                // tag is set a few lines below.
                trigger = Add<AchievementTrigger>(Go("Ferris Wheel"), "tagToTrigger", "Player", "achievementId", AchievementId.Hurricane);
                // Placed ahead on +z, the direction that Move (0,1) sails the boat in Job11.
                trigger.transform.position = new Vector3(0, 0, 8);
                // The collider must be a trigger for trigger-enter events to reach
                // AchievementTrigger.
                trigger.gameObject.AddComponent<BoxCollider>().isTrigger = true;
                l.Leader.tag = "Player";
            });

            level.Action("Move").Trigger(new Vector2(0, 1));
            // Waits up to 600 frames for the trigger to deactivate itself, the sign that it has
            // fired.
            EngineLoop.RunUntil(() => !trigger.gameObject.activeSelf, 600);

            // The achievement is looked up by the enum member's name.
            SteamUserStats.GetAchievement(nameof(AchievementId.Hurricane), out bool achieved);
            Assert.True(achieved);
            Assert.False(trigger.gameObject.activeSelf);
        }
    }
}
