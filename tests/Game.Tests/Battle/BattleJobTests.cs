using System.Linq;
using UnityEngine;
using VeldeFen.Highwater.BattleSystem;
using VeldeFen.Highwater.BattleSystem.Units;
using Xunit;

namespace VeldeFen.Highwater.Tests.Battle
{
    public class BattleJobTests : EngineTest
    {
        [Fact]
        public void Job24_BattleStartAndTurnLoop()
        {
            var scene = new BattleScene();
            var hero = scene.AddUnit(scene.Human, "Hero", "A0");
            var foe = scene.AddUnit(scene.Enemy, "Foe", "E4");
            scene.Start();

            Assert.True(scene.Manager.IsHumanPlayer);
            Assert.Same(hero, scene.Manager.GetUnitAction());
            Assert.Same(scene.Node("A0"), hero.currentNode);
        }
    }
}
