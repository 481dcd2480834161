using PixelCrushers;
using UnityEngine;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.UI;
using Xunit;

namespace VeldeFen.Highwater.Tests.Exploration
{
    public class LevelJobsTests : EngineTest
    {
        [Fact]
        public void Job10_StartLevel_NewGameSavesAndSeatsThePartyInTheBoat()
        {
            ExplorationScene.NewGame();

            var level = Level.Load();

            Assert.Equal(GameState.Realtime, LevelManager.CurrentGameState);
            Assert.True(level.Leader.IsInBoat());
            Assert.True(level.Boat.CanDock());
            Assert.Equal(new[] { Level.LeaderId, Level.CompanionId, "" }, level.Boat.GetBoatPassangers());
            Assert.Equal(ExplorationScene.Chapter1, SaveSystem.storer.RetrieveSavedGameData(0).sceneName);
            Assert.True(SaveSystem.HasSavedGameInSlot(1));
        }
    
        [Fact]
        public void Job11_SailTheBoat_ThrottlesAndTurnsBackAtTheLevelBounds()
        {
            ExplorationScene.NewGame();
            var level = Level.Load();
            var body = level.Boat.GetComponent<Rigidbody>();

            level.Action("Move").Trigger(new Vector2(0, 1));
            EngineLoop.Run(60);
            float power = level.Engine.EnginePower;
            level.Action("Move").Release();
            EngineLoop.Run(30);

            Assert.True(power > 0.1f);
            Assert.True(body.velocity.z > 0);
            Assert.True(level.Engine.EnginePower < power);

            level.Boat.transform.position = new Vector3(150, 0, 0);
            EngineLoop.RunUntil(() => level.Bounds.InReturnManoeuvre, 200);
            Assert.True(EngineLoop.RunUntil(() => !level.Bounds.InReturnManoeuvre, 1000));
            Assert.True(level.Bounds.CheckIfInBounds());
            Assert.Equal(GameState.Realtime, LevelManager.CurrentGameState);
        }
    }
}
