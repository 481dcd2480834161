/*
 * Exercises the level flow through the engine test harness: loading a new game, sailing and the
 * return from the level bounds, docking, walking and reboarding, the transition to the Chapter2
 * scene, and saving and loading a docked party. Each Register call pairs a scene name with a
 * builder, so the Level built when that scene loads is captured for the asserts.
 */
using PixelCrushers;
using UnityEngine;
using UnityEngine.SceneManagement;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.SaversSystem;
using Xunit;

namespace VeldeFen.Highwater.Tests.Exploration
{
    public class LevelJobsTests : EngineTest
    {
        [Fact]
        public void Job10_StartLevel_NewGameSavesAndSeatsThePartyInTheBoat()
        {
            NewGame();

            var level = Level.Load();

            Assert.Equal(GameState.Realtime, LevelManager.CurrentGameState);
            Assert.True(level.Leader.IsInBoat());
            Assert.True(level.Boat.CanDock());
            // The boat has three seats; the leader and companion fill the first two and the third
            // stays empty.
            Assert.Equal(new[] { Level.LeaderId, Level.CompanionId, "" }, level.Boat.GetBoatPassangers());
            // Starting a new game writes a save whose slot 0 records Chapter1, and it also fills
            // slot 1.
            Assert.Equal(Chapter1, SaveSystem.storer.RetrieveSavedGameData(0).sceneName);
            Assert.True(SaveSystem.HasSavedGameInSlot(1));
        }
    
        [Fact]
        public void Job11_SailTheBoat_ThrottlesAndTurnsBackAtTheLevelBounds()
        {
            NewGame();
            var level = Level.Load();

            // Forward input for 120 frames, then forward-right for 60, then release for 30; the
            // values are sampled before each change.
            level.Action("Move").Trigger(new Vector2(0, 1));
            EngineLoop.Run(120);
            Vector3 ahead = level.Boat.transform.position;
            level.Action("Move").Trigger(new Vector2(1, 1));
            EngineLoop.Run(60);
            float power = level.Engine.EnginePower;
            float heading = level.Boat.transform.eulerAngles.y;
            level.Action("Move").Release();
            EngineLoop.Run(30);

            // Straight-ahead sailing moves along +z with less than 0.01 drift in x.
            Assert.True(ahead.z > 1 && Mathf.Abs(ahead.x) < 0.01f);
            // After steering right, the yaw lies between 10 and 180 degrees, a clockwise turn seen
            // from above.
            Assert.InRange(heading, 10f, 180f);
            // Once the input is released, engine power falls below the value it had while the
            // input was held.
            Assert.True(level.Engine.EnginePower < power);

            // Puts the boat outside the bounds, waits up to 200 frames for the return manoeuvre to
            // start, then up to 1000 frames for it to end with the boat back inside, x between 50
            // and 100.
            level.Boat.transform.position = new Vector3(150, 0, 0);
            EngineLoop.RunUntil(() => level.Bounds.InReturnManoeuvre, 200);
            Assert.True(EngineLoop.RunUntil(() => !level.Bounds.InReturnManoeuvre, 1000));
            Assert.True(level.Bounds.CheckIfInBounds());
            Assert.InRange(level.Boat.transform.position.x, 50f, 100f);
            Assert.Equal(GameState.Realtime, LevelManager.CurrentGameState);
        }
    
        [Fact]
        public void Job12_DockAndWalk_PartyLeavesTheBoatAndFollowsTheLeader()
        {
            NewGame();
            var level = Level.Load();

            level.DockBoat();

            Assert.False(level.Leader.IsInBoat());
            Assert.False(level.Boat.CanDock());
            // Docking puts the leader at the dock point and empties every seat.
            Assert.Equal(new Vector3(0, 0, 25), level.Leader.transform.position);
            Assert.Equal(new[] { "", "", "" }, level.Boat.GetBoatPassangers());

            level.Action("MoveGround").Trigger(new Vector2(0, 1));
            EngineLoop.Run(120);
            level.Action("MoveGround").Release();
            EngineLoop.Run(120);

            Assert.True(level.Leader.transform.position.z > 30);
            // After walking 120 frames and idling 120 more, the companion has caught up to within
            // 4 units of the leader.
            Assert.True(Vector3.Distance(level.Companion.transform.position, level.Leader.transform.position) < 4);

            // The leader is moved back to the dock point; pressing Interact there reboards, and
            // the companion takes seat index 1 again.
            level.Leader.transform.position = new Vector3(0, 0, 25);
            EngineLoop.Run(5);
            level.Press("Interact");
            EngineLoop.Run(2);

            Assert.True(level.Leader.IsInBoat());
            Assert.True(level.Boat.CanDock());
            Assert.Equal(Level.CompanionId, level.Boat.GetBoatPassangers()[1]);
        }
    
        [Fact]
        public void Job16_LevelTransition_LoadsNextScene()
        {
            NewGame();
            var level = Level.Load();
            Level next = null;
            Register(Chapter2, () => next = Level.Build());

            // Moving far back along -z brings up the interact prompt for the level exit.
            level.Boat.transform.position = new Vector3(0, 0, -200);
            EngineLoop.Run(10);
            Assert.True(level.Hud.IsInteractVisible());
            level.Press("Interact");
            // Checked before any frame runs, so the radio stops during the press itself.
            Assert.False(level.Radio.IsPlaying);
            // Waits up to 600 frames for Chapter2 to be built, then 10 more before checking the
            // scene and slot 0.
            EngineLoop.RunUntil(() => next != null, 600);
            EngineLoop.Run(10);

            Assert.Equal(Chapter2, SceneManager.GetActiveScene().name);
            Assert.True(next.Leader.IsInBoat());
            Assert.Equal(Chapter2, SaveSystem.storer.RetrieveSavedGameData(0).sceneName);
        }
    
        [Fact]
        public void Job20_SaveAndLoad_SaversRestoreTheDockedParty()
        {
            NewGame();
            var level = Level.Load();
            level.DockBoat();
            // The leader is moved off the dock point so the reload can show that the saved
            // position, not the dock point, is restored.
            level.Leader.transform.position = new Vector3(3, 0, 27);
            level.LevelSaver.JustSaveGame();

            Level loaded = null;
            Register(Chapter1, () => loaded = Level.Build());
            // Loading rebuilds Chapter1 through the builder registered above; 30 frames let the
            // load finish.
            SaveSystemValues.LoadGame();
            EngineLoop.Run(30);

            Assert.False(SaveSystemValues.IsLoading);
            Assert.False(loaded.Leader.IsInBoat());
            Assert.Equal(new Vector3(3, 0, 27), loaded.Leader.transform.position);
            Assert.Equal(14, loaded.Boat.transform.position.z, 3);
            Assert.False(loaded.Boat.CanDock());
        }
    }
}
