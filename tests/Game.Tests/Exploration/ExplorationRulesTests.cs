/*
 * Exercises exploration rules in three groups: GeometryUtils on fixed numbers, the
 * LocalizationManager singleton on in-memory language files, and level interactions. The level
 * comes from Level.Load, with the objects each test adds through extra. Level tests begin with
 * NewGame and set quest or Lua state. They then dock the boat, walk right, press Interact and run
 * a fixed number of frames before asserting. Cinematic makes half-second timelines so cinematics
 * can end within those frames, and the localization test puts the shared singleton's handler,
 * settings, strings and language back in finally.
 */
using System;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using VeldeFen.Highwater.Cinematics;
using VeldeFen.Highwater.Game.Realtime;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Library.Localization;
using VeldeFen.Library.Utils;
using Xunit;

namespace VeldeFen.Highwater.Tests.Exploration
{
    public class ExplorationRulesTests : EngineTest
    {
        /// <summary>
        /// Height is ignored. (0,0,0) and (0,10,0.2) are 0.2 apart, within the 0.3 tolerance.
        /// (0,0,0) and (1,-3,1) are √2 ≈ 1.414 apart, just over 1.4.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 0, 0, 10, 0.2f, 0.3f, true)]
        [InlineData(0, 0, 0, 1, -3, 1, 1.4f, false)]
        public void GeometryUtils_CloseEnoughHorizontally_IgnoresHeight(float ax, float ay, float az, float bx, float by, float bz, float tolerance, bool close)
        {
            var a = new Vector3(ax, ay, az);
            var b = new Vector3(bx, by, bz);
            Assert.Equal(close, GeometryUtils.AreCloseEnoughHorizontally(a, b, tolerance));
            // The expected distance uses only x and z, compared to four decimal places.
            Assert.Equal(Mathf.Sqrt((ax - bx) * (ax - bx) + (az - bz) * (az - bz)), GeometryUtils.HorizontalDistance(a, b), 4);
        }

        /// <summary>
        /// Angles fold into (-180, 180]: 190 becomes -170 and -180 becomes 180, while 45 is
        /// unchanged.
        /// </summary>
        [Theory]
        [InlineData(45, 45)]
        [InlineData(190, -170)]
        [InlineData(-180, 180)]
        public void GeometryUtils_GetAngle180_WrapsIntoHalfOpenRange(float angle, float expected)
        {
            Assert.Equal(expected, angle.GetAngle180(), 4);
        }

        /// <summary>
        /// The rectangle spans x from -1 to 1 and z from -2 to 2. By row: a segment along z = 3
        /// misses; a diagonal through the centre crosses; z = 2 runs along the top edge and counts;
        /// a segment that stops at x = -1.5 never reaches the rectangle.
        /// </summary>
        [Theory]
        [InlineData(-5, 3, 5, 3, false)]
        [InlineData(-0.5f, 0.5f, 0.5f, -0.5f, true)]
        [InlineData(-5, 2, 5, 2, true)]
        [InlineData(-5, -5, -1.5f, 5, false)]
        public void GeometryUtils_LineIntersectsRectHorizontal_ClipsTheSegmentToTheRect(float ax, float az, float bx, float bz, bool crosses)
        {
            // A 2 (x) by 4 (z) rectangle around (0, 0): a segment that only touches its border counts.
            Assert.Equal(crosses, GeometryUtils.LineIntersectsRectHorizontal(new Vector3(ax, 7, az), new Vector3(bx, -7, bz), Vector3.zero, 2, 4));
        }

        [Fact]
        public void Localization_StringsComeFromTheLanguageFileAndChangeWithTheLanguage()
        {
            var settings = ScriptableObject.CreateInstance<LocalizationSettings>();
            // The English file holds a # line, dock_label, and lines with a literal backslash-n,
            // while the German file holds only dock_label.
            settings.languageList.Add(new Language { languageID = SystemLanguage.English, languageFile = new TextAsset("# comment=no\ndock_label=Dock the boat\nlines=one\\ntwo\n") });
            settings.languageList.Add(new Language { languageID = SystemLanguage.German, languageFile = new TextAsset("dock_label=Anlegen\n") });
            var localization = LocalizationManager.Instance;
            int changes = 0;
            // Counts OnLanguageChange calls; one ChangeLanguage is expected to raise it exactly
            // once.
            Action changed = () => changes++;
            localization.OnLanguageChange += changed;
            try
            {
                localization.currentLanguage = SystemLanguage.English;
                localization.InitializeLocalization(settings);
                Assert.Equal("Dock the boat", localization.GetString("dock_label"));
                // The stored backslash-n sequence comes back as a real newline.
                Assert.Equal("one\ntwo", localization.GetString("lines"));
                // A missing key, and a key taken from a # line, both come back as the key itself.
                Assert.Equal("missing_label", localization.GetString("missing_label"));
                Assert.Equal("# comment", localization.GetString("# comment"));

                localization.ChangeLanguage(SystemLanguage.German);
                Assert.Equal(1, changes);
                Assert.Equal(SystemLanguage.German, localization.currentLanguage);
                Assert.Equal("Anlegen", localization.GetString("dock_label"));
            }
            finally
            {
                // LocalizationManager.Instance is shared, so its handler, settings, strings and
                // language are put back even when an assert fails.
                localization.OnLanguageChange -= changed;
                localization.Set("settings", null);
                ((Dictionary<string, string>)localization.Get("strings")).Clear();
                localization.currentLanguage = SystemLanguage.English;
            }
        }

        private static T Cinematic<T>(string name) where T : CinematicPlayer
        {
            // The timeline has a fixed 0.5 s length and the director uses no wrap mode, so
            // playback stops at the end. With stopsGameplay false, play keeps running during it.
            var go = Go(name);
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            timeline.durationMode = TimelineAsset.DurationMode.FixedLength;
            timeline.fixedDuration = 0.5;
            var director = go.AddComponent<PlayableDirector>();
            director.playableAsset = timeline;
            director.extrapolationMode = DirectorWrapMode.None;
            return Add<T>(go, "stopsGameplay", false, "director", director);
        }

        /// <summary>
        /// Without the key, the gate stays, the quest stays active and the locked cinematic plays.
        /// With the key, the quest succeeds and the opened cinematic plays, but the gate clears
        /// only when a NavMeshObstacle is present.
        /// </summary>
        [Theory]
        [InlineData(true, true)]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void QuestObstacle_LuaConditionOnADialogueVariableDecidesIfItClears(bool hasKey, bool hasObstacle)
        {
            NewGame();
            QuestObstacle gate = null;
            CinematicPlayer locked = null, opened = null;
            var level = Level.Load(extra: l =>
            {
                // The gate's condition is a Lua expression over the dialogue variable HasKey.
                gate = Add<QuestObstacle>(Go("Gate"), "conditionToFinishQuest", "Variable[\"HasKey\"] == true");
                if (hasObstacle) gate.gameObject.AddComponent<NavMeshObstacle>();
                gate.transform.position = new Vector3(10, 0, 25);
                gate.mandatoryQuest.quest = "Ch1/OpenGate";
                locked = Cinematic<CinematicPlayer>("Locked");
                opened = Cinematic<CinematicPlayer>("Opened");
                Fill(gate.Set("firstEncounter", locked).Set("lastEncounter", opened), 0);
            });
            // The quest state and the variable are set after loading and before the interaction
            // reads them.
            QuestLog.SetQuestState("Ch1/OpenGate", QuestState.Active);
            DialogueLua.SetVariable("HasKey", hasKey);
            bool lockedPlayed = false, openedPlayed = false;
            locked.OnCinematicFinished += () => lockedPlayed = true;
            opened.OnCinematicFinished += () => openedPlayed = true;
            level.DockBoat();
            level.WalkRight();
            level.Press("Interact");
            EngineLoop.Run(60);

            // IsActive is expected true unless both key and obstacle are present; for example, the
            // row (true, false) gives !true || !false = true.
            Assert.Equal(!hasKey || !hasObstacle, gate.IsActive);
            Assert.Equal(hasKey ? QuestState.Success : QuestState.Active, QuestLog.GetQuestState("Ch1/OpenGate"));
            Assert.Equal(hasKey, openedPlayed);
            Assert.Equal(!hasKey, lockedPlayed);
        }

        [Fact]
        public void LevelBounds_SafePositionsAreOpenWaterOnly_AndUnstuckReturnsThere()
        {
            NewGame();
            var level = Level.Load(extra: l =>
            {
                // A 10 by 10 island collider centred at x = 20, far from the water point at x =
                // -20.
                var island = Go("Island").AddComponent<BoxCollider>();
                island.transform.position = new Vector3(20, 0, 0);
                island.size = new Vector3(10, 1, 10);
            });
            var water = new Vector3(-20, -0.1f, 0);

            // 360 frames in open water record the water point, and 360 more over the island at the
            // same height are expected not to replace it.
            level.Boat.transform.position = water;
            EngineLoop.Run(360);
            level.Boat.transform.position = new Vector3(20, -0.1f, 0);
            EngineLoop.Run(360);
            Assert.Equal(water, level.Bounds.LastKnowSafePosition);

            // Raised to y = 1 on the island, the boat is expected to be stuck within 200 frames,
            // with the HUD's unstuck button shown.
            level.Boat.transform.position = new Vector3(20, 1, 0);
            EngineLoop.Run(200);
            Assert.True(level.Boat.IsStuck());
            Assert.True(((UnityEngine.UI.Button)level.Hud.Get("unstuckButton")).gameObject.activeSelf);

            // Unstuck is expected to put the boat at the last safe point offset 0.2 on z, to two
            // decimals, with teleporting finished within 60 frames.
            level.Press("Unstuck");
            EngineLoop.Run(60);
            Assert.Equal(0, Vector3.Distance(water + new Vector3(0, 0, 0.2f), level.Boat.transform.position), 2);
            Assert.False(level.Boat.IsTeleporting);
        }
    
        [Fact]
        public void LaserDoors_PanelSwapsTheOpenColour_AndTheSaverKeepsIt()
        {
            // The manager starts on Red, so the red door's obstacle starts off and the blue door's
            // starts on.
            NewGame();
            LaserDoor red = null, blue = null;
            void Doors(Level l)
            {
                Add<LaserDoorsManager>(Go("Laser Doors"), "currentDoorState", DoorType.Red).gameObject.AddComponent<LaserDoorsManagerSaver>();
                red = Door(DoorType.Red);
                blue = Door(DoorType.Blue);
                Fill(Add<LaserDoorsPanelButton>(Go("Panel"), "doorTypeInControl", DoorType.Blue), 0).transform.position = new Vector3(10, 0, 25);
            }
            var level = Level.Load(extra: Doors);
            Assert.False(red.GetComponent<NavMeshObstacle>().enabled);
            Assert.True(blue.GetComponent<NavMeshObstacle>().enabled);

            level.DockBoat();
            level.WalkRight();
            // The panel controls Blue, and pressing it swaps which door blocks: red turns on and
            // blue turns off.
            level.Press("Interact");
            Assert.True(red.GetComponent<NavMeshObstacle>().enabled);
            Assert.False(blue.GetComponent<NavMeshObstacle>().enabled);

            SaveSystemValues.SaveGame();
            // Doors reassigns red and blue every time it runs, so a rebuild through this
            // registered builder makes the asserts below read the new doors.
            Register(Chapter1, () => Level.Build(Doors));
            SaveSystemValues.LoadGame();
            EngineLoop.Run(10);
            Assert.True(red.GetComponent<NavMeshObstacle>().enabled);
            Assert.False(blue.GetComponent<NavMeshObstacle>().enabled);
            // Blue's gate animator sits on a child object, hence GetComponentInChildren; its
            // IsOpen bool is expected to survive the load.
            Assert.True(blue.GetComponentInChildren<Animator>().GetBool(LaserDoorsManager.IsOpen));
        }

        private static LaserDoor Door(DoorType colour)
        {
            var door = Go(colour + " Door");
            door.AddComponent<NavMeshObstacle>();
            // The obstacle sits on the door itself, and the animator on its Gate child.
            return Fill(Add<LaserDoor>(door, "doorType", colour, "gateAnimator", Go("Gate", door).AddComponent<Animator>()), 0);
        }
    
        /// <summary>
        /// Ride and Up play in every case, and Guard plays between them only when its Lua condition
        /// on MetGuard holds. With ignoreQuestConditions true, the test sets no quest state.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Elevator_PlaysTheOptionalCinematicOnlyWhenItsConditionHolds(bool metTheGuard)
        {
            NewGame();
            CinematicPlayer ride = null, up = null;
            ConditionalCinematic guard = null;
            var level = Level.Load(extra: l =>
            {
                ride = Cinematic<CinematicPlayer>("Ride");
                up = Cinematic<CinematicPlayer>("Up");
                guard = Cinematic<ConditionalCinematic>("Guard").Set("condition", "Variable[\"MetGuard\"] == true");
                var elevator = Fill(Add<HightowerElevator>(Go("Elevator"), "elevator", ride, "optional", guard, "upCinematic", up, "ignoreQuestConditions", true), 0);
                elevator.transform.position = new Vector3(10, 0, 25);
            });
            DialogueLua.SetVariable("MetGuard", metTheGuard);
            var played = new List<string>();
            // foreach gives each iteration its own cinematic variable, so each handler adds its
            // own name, and played records the names in finish order.
            foreach (var cinematic in new[] { ride, guard, up }) cinematic.OnCinematicFinished += () => played.Add(cinematic.name);
            level.DockBoat();
            level.WalkRight();
            level.Press("Interact");
            EngineLoop.Run(180);

            Assert.Equal(metTheGuard ? new[] { "Ride", "Guard", "Up" } : new[] { "Ride", "Up" }, played);
            // Once used, the elevator is no longer what the interact button would run.
            Assert.Null(UnityEngine.Object.FindObjectOfType<VeldeFen.Highwater.Game.RealtimeManager>().Get("nearByObject"));
        }
    }
}
