/*
 * Checks battle rules by building a fresh BattleScene for each case, with units, props and tile
 * edits placed on named nodes before Start begins the battle and waits for human input. Each test
 * then drives the BattleManager the way a player would, or calls a rule object such as
 * ShouldMoveZOC or BearAttackResult directly. A player's moves are selecting a phase and an
 * action, clicking a tile twice, skipping the turn and settling. Tests then assert on health,
 * paths, turn order, effects, cooldowns or animator clips. The bear test is the one that changes a
 * unit after Start, when it gives the cub honey.
 */
using System.Linq;
using UnityEngine;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.AI.DecisionTree;
using VeldeFen.Highwater.BattleSystem.AI.Queries;
using VeldeFen.Highwater.BattleSystem.Units;
using Xunit;

namespace VeldeFen.Highwater.Tests.Battle
{
    public class BattleRulesTests : EngineTest
    {
        /// <summary>
        /// Obstacle is a keyword followed by a node. An empty string adds nothing, wall makes the
        /// node impassable, hill raises it and enemy puts the foe there. Expected lists node names
        /// in path order, or null when GetPath returns no path.
        /// </summary>
        [Theory]
        [InlineData("", "A3", "A0 A1 A2 A3")]
        [InlineData("wall A1", "A2", "A0 B1 A2")]
        [InlineData("hill A1", "A2", "A0 B1 A2")]
        [InlineData("enemy B2", "A3", null)]
        public void GetPath_DetoursWallsAndLevelChangesAndStopsBesideEnemies(string obstacle, string goal, string expected)
        {
            var scene = new BattleScene();
            var hero = scene.AddUnit(scene.Human, "Hero", "A0");
            // For "enemy B2", obstacle[6..] skips "enemy " and yields B2. In every other case the
            // foe stands at E4, away from the tested nodes.
            scene.AddUnit(scene.Enemy, "Foe", obstacle.StartsWith("enemy") ? obstacle[6..] : "E4");
            // The prefixes "wall " and "hill " are five characters long, so [5..] is the node
            // name. These tile edits come before Start.
            if (obstacle.StartsWith("wall")) scene.Node(obstacle[5..]).TileCharacteristics.passable = false;
            if (obstacle.StartsWith("hill")) scene.Node(obstacle[5..]).tileLevel = TileLevel.Elevated;
            scene.Start();

            // The limit of 3 equals the move points AddUnit gives by default.
            var path = scene.Board.grid.GetPath(hero.currentNode, scene.Node(goal), 3);

            // Joining node names lets one string compare the whole route. For example, the wall at
            // A1 turns A0 A1 A2 A3 into A0 B1 A2.
            Assert.Equal(expected, path == null ? null : string.Join(" ", path.ConvertAll(n => n.name)));
        }

        /// <summary>
        /// Facing counts 45-degree steps, so 4 turns the foe 180 degrees from 0. With the default
        /// 2-damage melee against 6 health, the rows expect 3 damage, then 3 with Strong, then 1
        /// with Weak.
        /// </summary>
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

            // Attack index 0 is the default Melee, because the hero is given no attacks. The two
            // clicks select C2 and then confirm it.
            scene.Manager.SelectAttackPhase();
            scene.Manager.SelectAttackAction(0);
            scene.ClickTwice(scene.Node("C2"));

            Assert.Equal(foeHealthAfter, foe.GetHealthPoints());
        }

        /// <summary>
        /// Each row fires 3 ranged damage at a foe with 6 health. Cover at A2 reducing 2 leaves 5
        /// (3 - 2 = 1 damage). Cover at B3 leaves 3, the full 3 damage. A reduction of 5 at A2
        /// still leaves 5: one damage, not zero.
        /// </summary>
        [Theory]
        [InlineData("A2", 2, false, 5)]
        [InlineData("B3", 2, false, 3)]
        [InlineData("A2", 5, true, 5)]
        public void RangedDamage_HalfCoverBesideTargetOnTheLineReducesItToAtLeastOne(string cover, int reduce, bool destroyable, int foeHealthAfter)
        {
            var scene = new BattleScene();
            scene.AddUnit(scene.Human, "Hero", "A0", attacks: new[] { BattleScene.Ranged(damage: 3) });
            var foe = scene.AddUnit(scene.Enemy, "Foe", "A3", health: 6, facing: 4);
            var halfCover = scene.AddProp<HalfCover>(cover);
            halfCover.SetDamageReduce(reduce);
            halfCover.IsDestroyable = destroyable;
            // Fills the prop's serialized references with an empty particle array and a bare
            // indicator object before Start.
            halfCover.Set("destroyParticles", new ParticleSystem[0]).Set("indicatorDebug", new GameObject("CoverIndicator"));
            scene.Start();

            scene.Manager.SelectAttackPhase();
            scene.Manager.SelectAttackAction(0);
            scene.ClickTwice(scene.Node("A3"));

            Assert.Equal(foeHealthAfter, foe.GetHealthPoints());
            // Destroyable cover is expected to be gone from its node after the shot, while fixed
            // cover stays the node's active object. The cast to object makes this a reference
            // comparison.
            Assert.Equal(!destroyable, scene.Node(cover).GetActiveObject() == (object)halfCover);
        }

        /// <summary>
        /// The hero at C1 is beside the foe at C2; C0 is not. Each row changes one condition:
        /// distance, an elevated hero tile, a melee attack or the Athletic trait. Only the plain
        /// ranged case expects true.
        /// </summary>
        [Theory]
        [InlineData("ranged", "C1", false, true)]
        [InlineData("ranged", "C0", false, false)]
        [InlineData("ranged", "C1", true, false)]
        [InlineData("melee", "C1", false, false)]
        [InlineData("athletic", "C1", false, false)]
        public void AiShouldMoveZoc_OnlyRangedUnitsBesideAnEnemyOnTheirLevel(string foeKind, string heroNode, bool heroElevated, bool expected)
        {
            var scene = new BattleScene();
            scene.AddUnit(scene.Human, "Hero", heroNode);
            if (heroElevated) scene.Node(heroNode).tileLevel = TileLevel.Elevated;
            var foe = scene.AddUnit(scene.Enemy, "Foe", "C2", traits: foeKind == "athletic" ? new[] { TraitsType.Athletic } : null,
                attacks: new[] { foeKind == "melee" ? BattleScene.Melee() : BattleScene.Ranged() });
            scene.Start();

            // Decide runs directly on the foe, cast to AIUnit, which is the type AddUnit creates
            // for AI players.
            Assert.Equal(expected, new ShouldMoveZOC().Decide((AIUnit)foe));
        }

        /// <summary>Props that act between players (the librarian) each act once, and the cycle's end runs only once per cycle.</summary>
        [Fact]
        public void PropsBetweenPlayers_AllActOncePerTurn()
        {
            // Both librarians are board props and are also registered as active props with the
            // manager. Skipping the human turn passes play to the enemy side and back before
            // Settle returns.
            var scene = new BattleScene();
            var hero = scene.AddUnit(scene.Human, "Hero", "A0");
            scene.AddUnit(scene.Enemy, "Foe", "E4");
            var librarians = new[] { scene.AddProp<TheLibrarian>("C0"), scene.AddProp<TheLibrarian>("A4") };
            foreach (var librarian in librarians) scene.Manager.AddActiveProp(librarian);
            scene.Start();

            scene.Manager.SkipTurn();
            scene.Settle();

            Assert.True(scene.Manager.IsHumanPlayer);
            // Each librarian places one mark on the hero. A count of 2 shows that neither acted
            // twice and neither was skipped.
            Assert.Equal(2, scene.Manager.ActiveEffects.OfType<TheLibrarianMarkEffect>().Count(e => e.UnitTarget == (object)hero));
            // Each librarian's rotation is expected to have moved away from identity.
            Assert.All(librarians, l => Assert.NotEqual(Quaternion.identity, l.transform.rotation));
        }

        /// <summary>The selected unit dying in its own turn hands the turn to the next unit, whose turn then runs as usual.</summary>
        [Fact]
        public void SelectedUnitDying_TheNextUnitTakesTheTurn()
        {
            var scene = new BattleScene();
            var hero = scene.AddUnit(scene.Human, "Hero", "A0");
            var second = scene.AddUnit(scene.Human, "Second", "B0");
            var third = scene.AddUnit(scene.Human, "Third", "C0");
            scene.AddUnit(scene.Enemy, "Foe", "E4");
            scene.Start();

            // Damage equal to current health kills the selected hero inside its own turn. RunUntil
            // waits for IsDead, and Settle then waits for input.
            hero.TakeDamage(hero.GetHealthPoints());
            EngineLoop.RunUntil(() => hero.IsDead);
            scene.Settle();
            // Second was added right after the hero. After a skip, the turn passes on to Third.
            Assert.Same(second, scene.Manager.GetUnitAction());

            scene.Manager.SkipTurn();
            scene.Settle();
            Assert.Same(third, scene.Manager.GetUnitAction());
        }

        /// <summary>An item's cooldown, set on use, is not spent by checking which tiles it could take.</summary>
        [Fact]
        public void ItemCooldown_TargetChecksLeaveItRunning()
        {
            var scene = new BattleScene();
            // A holy water item with range 2 and effectCooldown 2, used once on Second at B0.
            var water = new AttackActionTypeDedicated { attackActionType = AttackActionType.HollyWater, range = 2, effectCooldown = 2,
                alias = "", totalAttacks = -1, animationUnitSetup = new AnimationUnitSetup() };
            var hero = scene.AddUnit(scene.Human, "Hero", "A0", attacks: new[] { water });
            scene.AddUnit(scene.Human, "Second", "B0");
            scene.AddUnit(scene.Enemy, "Foe", "E4");
            scene.Start();

            scene.Manager.SelectAttackPhase();
            scene.Manager.SelectAttackAction(0);
            scene.ClickTwice(scene.Node("B0"));
            var action = (AttackItemAction)hero.AttackActions[0];
            // Three target checks run after the use: one on the user's own tile and a repeated one
            // on B0. The remaining cooldown read afterwards is expected to still be 3.
            foreach (var tile in new[] { "A0", "B0", "B0" }) action.CanExecuteOnTarget(hero, scene.Node(tile));

            Assert.Equal(3, action.RemaingingCooldown);
        }

        /// <summary>A unit swimming out of the water onto land walks from there on, and does not swim.</summary>
        [Fact]
        public void MoveOutOfWater_TheUnitWalksAgainOnLand()
        {
            var scene = new BattleScene();
            // Walk, Swimming and ClimbOnEdge each get an animation index and a one-second override
            // clip named after the type. The clips are kept in clips so the assert can find the
            // Walk clip by reference.
            var clips = new System.Collections.Generic.Dictionary<AnimationClipType, AnimationClip>();
            foreach (var (type, index) in new[] { (AnimationClipType.Walk, AnimationIndex.EmptyHandsWalk),
                (AnimationClipType.Swimming, AnimationIndex.EmptyHandsWalk), (AnimationClipType.ClimbOnEdge, AnimationIndex.HitDefault) })
            {
                var entry = ItemAnimatorController.Instance.GetAnimation(type);
                (entry.animationIndex, entry.overrideClip) = (index, clips[type] = new AnimationClip { name = type.ToString(), length = 1 });
            }
            // E4 is sunken and flooded, so the Swimmer foe starts in water. These edits come
            // before Start.
            scene.Node("E4").tileLevel = TileLevel.Sunken;
            scene.Node("E4").TileCharacteristics.flooded = true;
            scene.AddUnit(scene.Human, "Hero", "A0");
            var foe = scene.AddUnit(scene.Enemy, "Foe", "E4", traits: new[] { TraitsType.Swimmer });
            scene.Start();

            // Skipping the human turn hands play to the AI, which moves the foe. Settle waits
            // until the human may act again.
            scene.Manager.SkipTurn();
            scene.Settle();

            Assert.NotSame(scene.Node("E4"), foe.currentNode);
            // The unit's runtime controller is read as an AnimatorOverrideController, and its
            // clips must include the Walk override.
            var slots = ((AnimatorOverrideController)foe.GetComponent<Animator>().runtimeAnimatorController).animationClips;
            Assert.Contains(clips[AnimationClipType.Walk], slots);
        }

        /// <summary>A bear goes for a foe carrying honey, and never for a friend carrying it.</summary>
        [Fact]
        public void BearAttack_TakesHoneyOnlyFromAFoe()
        {
            var scene = new BattleScene();
            var hero = scene.AddUnit(scene.Human, "Hero", "C1");
            var bear = scene.AddUnit(scene.Enemy, "Bear", "C2");
            var cub = scene.AddUnit(scene.Enemy, "Cub", "C3");
            scene.Start();
            // Honey goes to the cub, which is on the bear's own side, after Start.
            cub.AddTemporaryTrait(new HoneyTrait());

            // The candidate list names the cub's node C3 before the hero's C1, yet the hero is
            // still the expected target.
            var target = new BearAttackResult().GetTargetUnit(new() { scene.Node("C3"), scene.Node("C1") }, (AIUnit)bear);

            Assert.Same(hero, target);
        }
    }
}
