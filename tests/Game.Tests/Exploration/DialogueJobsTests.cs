/*
 * The test runs a two-choice conversation through the Dialogue System in a chapter level. A helper
 * builds the entries, and the level's extra builder adds the actors, the conversation, a trigger
 * area the leader walks into, and a responder that places the companion at a marked spot. The
 * checks cover the Dialog state and the radio stopping, the NPC line and speaker name, the two
 * response labels, the companion's arrival, and the chosen reply. They then check the Lua variable
 * its script sets and the return to exploration with the radio playing and the companion
 * following.
 */
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using VeldeFen.Highwater.Cinematics;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.UI.Dialog;
using Xunit;

namespace VeldeFen.Highwater.Tests.Exploration
{
    public class DialogueJobsTests : EngineTest
    {
        /// <summary>
        /// Each entry speaks as the given actor, with the conversant set to the other of actors 1
        /// and 2. Sequence, conditions and script start empty, so an entry runs nothing extra.
        /// Every link points into conversation 1.
        /// </summary>
        private static DialogueEntry Line(int id, int actor, string text, params int[] links)
        {
            var entry = new DialogueEntry { id = id, ActorID = actor, ConversantID = actor == 1 ? 2 : 1, DialogueText = text, Sequence = "", conditionsString = "", userScript = "" };
            foreach (int link in links) entry.outgoingLinks.Add(new Link { destinationConversationID = 1, destinationDialogueID = link });
            return entry;
        }

        [Fact]
        public void Job18_Dialogue_BubblesResponsesAndDialogPositions()
        {
            NewGame();
            InteractiveDialogueResponder responder = null;
            Transform spot = null;
            var level = Level.Load(extra: l =>
            {
                var db = DialogueManager.databaseManager.DefaultDatabase;
                db.actors.Add(new Actor { id = 1, Name = Level.LeaderId, IsPlayer = true });
                db.actors.Add(new Actor { id = 2, Name = Level.CompanionId });
                var talk = new Conversation { id = 1, Title = "Ch1/GeorgeTalk", ActorID = 1, ConversantID = 2 };
                // Entry 0 is the empty start and leads to the companion's question, entry 1. Entry
                // 1 links to entries 2 and 3, which become the two responses.
                talk.dialogueEntries.AddRange(new[]
                {
                    Line(0, 1, "", 1), Line(1, 2, "Where to?", 2, 3), Line(2, 1, "North"), Line(3, 1, "South"),
                });
                // Only the second response sets the variable, so the final check also proves which
                // button was clicked.
                talk.dialogueEntries[3].userScript = "Variable[\"WentSouth\"] = true";
                db.conversations.Add(talk);

                // The dialog position is tied to the companion's character id. Its spot at (4, 0,
                // 30) is where the companion is expected to end up.
                var position = Add<CharacterDialogPosition>(Go("George Spot"), "character", Level.CompanionId);
                spot = position.transform;
                spot.position = new Vector3(4, 0, 30);
                var talkArea = Go("George Talk");
                talkArea.transform.position = new Vector3(10, 0, 25);
                talkArea.AddComponent<BoxCollider>().isTrigger = true;
                var trigger = talkArea.AddComponent<DialogueSystemTrigger>();
                trigger.conversation = "Ch1/GeorgeTalk";
                // The responder is filled at depth 0 with `dialogCamera` left empty. It is
                // registered with the level manager below as its only dialog responder.
                responder = Fill(Add<InteractiveDialogueResponder>(talkArea, "activationTriger", trigger,
                    "characterPositions", new List<CharacterDialogPosition> { position }), 0, "dialogCamera");
                l.Manager.Set("dialogResponders", new List<DialogResponder> { responder });
            });
            var ui = level.DialogueUi;
            level.DockBoat();

            // The walk right is held until a conversation starts, for up to 600 frames, and then
            // released.
            level.Action("MoveGround").Trigger(new Vector2(1, 0));
            EngineLoop.RunUntil(() => DialogueManager.isConversationActive, 600);
            level.Action("MoveGround").Release();
            EngineLoop.Run(2);

            Assert.Equal(GameState.Dialog, LevelManager.CurrentGameState);
            Assert.False(level.Radio.IsPlaying);
            Assert.Equal("Where to?", ui.npcSubtitlePanel.subtitleText.text);
            Assert.Equal(Level.CompanionId, ui.npcSubtitlePanel.portraitName.text);
            // Continue moves from the NPC line to the response menu, which is then expected to
            // show both choices in order.
            ui.OnContinue();
            Assert.Equal(new[] { "North", "South" }, System.Array.ConvertAll(ui.responseButtons, b => b.text));

            // The test allows 240 frames for the companion to walk within 0.5 of its dialog spot.
            EngineLoop.Run(240);
            Assert.True(Vector3.Distance(spot.position, level.Companion.transform.position) < 0.5f);

            // Button index 1 is the second response, the one that sets the variable.
            ui.responseButtons[1].button.onClick.Invoke();
            EngineLoop.Run(2);
            Assert.Equal("South", ui.pcSubtitlePanel.subtitleText.text);
            ui.OnContinue();
            EngineLoop.Run(3);

            Assert.False(DialogueManager.isConversationActive);
            Assert.True(DialogueLua.GetVariable("WentSouth").asBool);
            Assert.Equal(GameState.Realtime, LevelManager.CurrentGameState);
            Assert.True(level.Radio.IsPlaying);
            Assert.True(level.Companion.ShouldFollow);
        }
    }
}
