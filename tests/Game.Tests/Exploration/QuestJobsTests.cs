/*
 * Sets up a dialogue database with three quests and one conversation, a QuestCollectable that
 * completes Ch1/FindFuel, plays Ch1/FuelFound and unlocks Ch1/GoHome, and a quest map calibrated
 * by two markers. The test opens the map before and after collecting to check that the icons
 * follow the boat and the leader. After collecting, it checks the quest states, the conversation
 * started, the Lua variable set by the dialogue entry, and the task list with its done marks and
 * names. Each Map press toggles the map, pausing the game and resuming it.
 */
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Realtime;
using VeldeFen.Highwater.UI.Dialog;
using VeldeFen.Highwater.UI.QuestUI;
using VeldeFen.Library.Localization;
using Xunit;

namespace VeldeFen.Highwater.Tests.Exploration
{
    public class QuestJobsTests : EngineTest
    {
        /// <summary>
        /// Builds a list entry that carries only a quest name, for the level quest lists.
        /// </summary>
        private static QuestConversationItem Quest(string name) => new QuestConversationItem { quest = name };

        [Fact]
        public void Job17_Quests_CompletionPlaysItsConversationAndShowsOnTheMap()
        {
            NewGame();
            QuestMap map = null;
            MapPositions icons = null;
            var level = Level.Load(extra: l =>
            {
                var db = DialogueManager.databaseManager.DefaultDatabase;
                db.items.Add(new Item { Name = "Ch1/FindFuel", DisplayName = "Fuel", Description = "Find fuel for the boat", State = QuestState.Active });
                db.items.Add(new Item { Name = "Ch1/GoHome", Description = "Sail home" });
                db.items.Add(new Item { Name = "Ch1/Secret", Description = "A secret" });
                var talk = new Conversation { id = 7, Title = "Ch1/FuelFound", ActorID = 1, ConversantID = 2 };
                // Entry 0 is an empty start entry; entry 4 carries the text "Got it!" that the
                // collectable names as its entry, and its script sets the Lua variable FuelLine
                // that the test reads back.
                talk.dialogueEntries.Add(new DialogueEntry { id = 0, DialogueText = "", conditionsString = "", userScript = "" });
                talk.dialogueEntries.Add(new DialogueEntry { id = 4, ActorID = 2, DialogueText = "Got it!", Sequence = "", conditionsString = "", userScript = "Variable[\"FuelLine\"] = true" });
                db.conversations.Add(talk);

                // Collecting completes Ch1/FindFuel, plays Ch1/FuelFound at the "Got it!" entry
                // and unlocks Ch1/GoHome.
                var fuel = Fill(Add<QuestCollectable>(Go("Fuel"), "mandatoryQuest",
                    new QuestConversationItem { quest = "Ch1/FindFuel", conversation = "Ch1/FuelFound", entry = "Got it!", questToUnlock = "Ch1/GoHome" }), 0, "collectableBoatSaver");
                fuel.transform.position = new Vector3(10, 0, 25);
                var info = Go("Quest Info Dialog");
                l.Manager.Set("questInfoDialogResponder", Fill(Add<FlavourDialogResponder>(info, "activationTriger", info.AddComponent<DialogueSystemTrigger>()), 1, "dialogCamera"));

                var quests = ScriptableObject.CreateInstance<LevelQuestData>().Set("levelQuestList", new List<LevelQuestPair>
                {
                    new LevelQuestPair
                    {
                        // The markers map world (0,0,0) to map (0,0) and world (0,0,100) to map
                        // (200,0), so 100 world units along z become 200 map units along map x: 2
                        // map units per world unit at a 90 degree orientation.
                        scene = Chapter1, mapOrientationAngle = 90,
                        markers = new List<LevelQuestMarker>
                        {
                            new LevelQuestMarker { mapMarkerPos = new Vector2(0, 0), worldMarkerPos = new Vector3(0, 0, 0) },
                            new LevelQuestMarker { mapMarkerPos = new Vector2(200, 0), worldMarkerPos = new Vector3(0, 0, 100) },
                        },
                        mandatoryQuests = new List<QuestConversationItem> { Quest("Ch1/FindFuel"), Quest("Ch1/GoHome") },
                        optionalQuests = new List<QuestConversationItem> { Quest("Ch1/Secret") },
                    },
                });
                icons = Fill(Add<MapPositions>(Go("Positions", l.Map.gameObject)), 0);
                map = l.Map.Set("levelQuestData", quests).Set("mapPositions", icons)
                    .Set("iconsData", FillAsset(ScriptableObject.CreateInstance<CharacterIconsData>()))
                    .Set("questTaskPrefab", Fill(Add<QuestTask>(Go("Task", l.Map.gameObject, false)), 0));
            });
            QuestLog.SetQuestState("Ch1/FindFuel", QuestState.Active);
            level.DockBoat();
            void MapShowsBoatAndLeader()
            {
                // 2 map units a world unit, turned 90 degrees: world (x, z) stands at map (2z, -2x).
                foreach (var (icon, body) in new[] { ("boat", (Component)level.Boat), ("leadCharacter", level.Leader) })
                {
                    var p = body.transform.position;
                    // For example, a leader docked at (0,0,25) should sit at map (50,0); the
                    // tolerance is 0.01.
                    Assert.True(Vector2.Distance(new Vector2(2 * p.z, -2 * p.x), ((Image)icons.Get(icon)).rectTransform.anchoredPosition) < 0.01f);
                }
            }
            // The first check runs before collecting; a second press closes the map again.
            level.Press("Map");
            EngineLoop.Run(2);
            MapShowsBoatAndLeader();
            level.Press("Map");
            EngineLoop.Run(2);

            level.WalkRight();
            level.Press("Interact");
            EngineLoop.Run(2);

            Assert.Equal(QuestState.Success, QuestLog.GetQuestState("Ch1/FindFuel"));
            // Collecting both completes the found quest and activates the quest it unlocks.
            Assert.Equal(QuestState.Active, QuestLog.GetQuestState("Ch1/GoHome"));
            Assert.Equal("Ch1/FuelFound", DialogueManager.instance.LastConversationStarted);
            Assert.True(DialogueLua.GetVariable("FuelLine").asBool);

            level.Press("Map");
            EngineLoop.Run(2);
            var tasks = map.GetComponentsInChildren<QuestTask>();
            Assert.Equal(GameState.GamePaused, LevelManager.CurrentGameState);
            // Only the two mandatory quests give tasks, in list order; the optional Ch1/Secret,
            // never given a state here, does not appear.
            Assert.Equal(new[] { "Find fuel for the boat", "Sail home" }, tasks.Select(t => ((TMP_Text)t.Get("taskDescription")).text));
            // Only the completed quest's task shows its done mark.
            Assert.Equal(new[] { true, false }, tasks.Select(t => ((Image)t.Get("done")).gameObject.activeSelf));
            // The task name is the quest's DisplayName followed by the localized mandatory label
            // in brackets.
            Assert.Equal($"Fuel ({LocalizationManager.Instance.GetString(QuestTask.MANDATORY_LABEL)})", ((TMP_Text)tasks[0].Get("taskName")).text);
            MapShowsBoatAndLeader();

            level.Press("Map");
            EngineLoop.Run(2);
            // The third press closes the map and resumes real time.
            Assert.False(map.gameObject.activeSelf);
            Assert.Equal(GameState.Realtime, LevelManager.CurrentGameState);
        }
    }
}
