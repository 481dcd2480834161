using System;
using System.Collections.Generic;
using UnityEngine;
using VeldeFen.Highwater.BattleSystem;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Traits;
using Xunit;

namespace VeldeFen.Highwater.Tests.Battle
{
    public class BattleRulesTests : EngineTest
    {
        [Theory]
        [InlineData("", "A3", "A0 A1 A2 A3")]
        [InlineData("wall A1", "A2", "A0 B1 A2")]
        [InlineData("hill A1", "A2", "A0 B1 A2")]
        [InlineData("enemy B2", "A3", null)]
        public void GetPath_DetoursWallsAndLevelChangesAndStopsBesideEnemies(string obstacle, string goal, string expected)
        {
            var scene = new BattleScene();
            var hero = scene.AddUnit(scene.Human, "Hero", "A0");
            scene.AddUnit(scene.Enemy, "Foe", obstacle.StartsWith("enemy") ? obstacle[6..] : "E4");
            if (obstacle.StartsWith("wall")) scene.Node(obstacle[5..]).TileCharacteristics.passable = false;
            if (obstacle.StartsWith("hill")) scene.Node(obstacle[5..]).tileLevel = TileLevel.Elevated;
            scene.Start();

            var path = scene.Board.grid.GetPath(hero.currentNode, scene.Node(goal), 3);

            Assert.Equal(expected, path == null ? null : string.Join(" ", path.ConvertAll(n => n.name)));
        }

        [Theory]
        [InlineData(0, null, 3)]
        [InlineData(4, TraitsType.Strong, 3)]
        [InlineData(4, TraitsType.Weak, 5)]
        public void MeleeDamage_FromBehindAndAttackerTraits(int foeFacing, TraitsType? trait, int foeHealthAfter)
        {
            var scene = new BattleScene();
            scene.AddUnit(scene.Human, "Hero", "C1", traits: trait == null ? null : new[] { trait.Value });
            var foe = scene.AddUnit(scene.Enemy, "Foe", "C2", health: 6, facing: foeFacing);
            scene.Start();

            scene.Manager.SelectAttackPhase();
            scene.Manager.SelectAttackAction(0);
            scene.ClickTwice(scene.Node("C2"));

            Assert.Equal(foeHealthAfter, foe.GetHealthPoints());
        }

        /// <summary>Props that act between players (as the librarian does) each act once, and the cycle's end runs only once per cycle.</summary>
        [Fact]
        public void PropsBetweenPlayers_AllActOncePerTurn()
        {
            var scene = new BattleScene();
            scene.AddUnit(scene.Human, "Hero", "A0");
            scene.AddUnit(scene.Enemy, "Foe", "E4");
            var first = new GameObject("Prop1").AddComponent<BetweenPlayersProp>();
            var second = new GameObject("Prop2").AddComponent<BetweenPlayersProp>();
            BattleScene.Set(scene.Manager, "acriveProps", new List<TurnProp> { first, second });
            scene.Start();

            scene.Manager.SkipTurn();
            scene.Settle();

            Assert.True(scene.Manager.IsHumanPlayer);
            Assert.Equal(1, first.Turns);
            Assert.Equal(1, second.Turns);
        }

        public class BetweenPlayersProp : TurnProp
        {
            public int Turns;
            public override void OnTurnEnd(Action onActionFinished)
            {
                Turns++;
                onActionFinished();
            }
            public override bool HasVisibleActivity() => false;
            public override bool ShouldActivateOnHumanTurn() => true;
        }
    }
}
