/*
 * End-to-end battle tests build a battle scene, place units for the human and enemy sides on named
 * grid nodes, start the battle, and then drive it with manager calls, input actions and node
 * clicks. The tests let the frame loop run and then assert on unit nodes, node occupancy, movement
 * and action points, health, turn order and HUD state. Job23 also wires a transition manager onto
 * an inactive trigger object and checks the loss-then-win path of the result screen through static
 * events. Job35 stands apart and checks sound-bank loading across a scene change. Every test
 * inherits the shared base, so an error the game logs also fails it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VeldeFen.Highwater.Scenes;
using VeldeFen.Highwater.Sound.Banks;
using VeldeFen.Highwater.UI;
using VeldeFen.Highwater.BattleSystem.UndoSystem;
using UnityEngine;
using VeldeFen.Highwater.BattleSystem;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.BattleSystem.Units;
using Xunit;

namespace VeldeFen.Highwater.Tests.Battle
{
    public class BattleJobTests : EngineTest
    {
        [Fact]
        public void Job23_IntoBattleAndBackThroughTransitionManager()
        {
            // The characters pool is created before anything else, so it already exists when the
            // trigger object is activated further down. The test keeps no reference to it.
            new GameObject("Characters").AddComponent<CharactersPool>();
            var scene = new BattleScene();
            var hero = scene.AddUnit(scene.Human, "Hero", "A0");
            var foe = scene.AddUnit(scene.Enemy, "Foe", "E4");
            // The hero is moved off its node on purpose. The assertions below expect it to end on
            // B2's world position, which comes from its starting position and not from this
            // transform.
            hero.transform.position = new Vector3(20, 0, 20);
            // The human and enemy starting positions are what the battle start uses. The asserts
            // expect (1, 2) to land the hero on B2 and (4, 4) to keep the foe on E4.
            scene.Human.startingPositions = new List<BattlePosition> { new BattlePosition("Hero", 1, 2, 0) };
            scene.Enemy.startingPositions = new List<BattlePosition> { new BattlePosition("Foe", 4, 4, 4) };
            // The trigger object is built inactive. It is switched on only after the collider, the
            // battle system and the transition manager are all set up, so its components wake up
            // with that setup complete.
            var go = Go("BattleTrigger", null, false);
            go.AddComponent<BoxCollider>();
            var system = go.AddComponent<BattleSystem.BattleSystem>();
            system.Setup(scene.Manager);
            // Serialized fields are set by their string names. Renaming `battleSystem` or
            // `overrideStartBattle` in the transition manager breaks this test when it runs, not
            // when it compiles.
            Add<TransitionManager>(go, "battleSystem", system, "overrideStartBattle", true);
            // The battle name is checked later as the pending battle name that a loss stores for
            // the reload.
            scene.Manager.battleName = "Ambush";
            var screen = scene.ResultScreen;
            go.SetActive(true);

            scene.Settle();

            // The human side moves first. The hero has been placed from its starting position, and
            // the foe stays on its own node.
            Assert.True(scene.Manager.IsHumanPlayer);
            Assert.Same(scene.Node("B2"), hero.currentNode);
            Assert.Equal(scene.Node("B2").WorldPosition, hero.transform.position);
            Assert.Same(foe, scene.Node("E4").GetActiveObject());

            // These counters record each `ReloadBattle` call and each state passed to
            // `OnGameStateChanged`. Both events are static, so they outlive the per-test engine
            // reset.
            int reloads = 0;
            var states = new List<GameState>();
            Action reload = () => reloads++;
            Action<GameState> state = states.Add;
            TransitionManager.ReloadBattle += reload;
            TransitionManager.OnGameStateChanged += state;
            // `PressNext` sets the result screen to a win or a loss, shows it, presses Next and
            // runs 60 frames so the transition can finish.
            void PressNext(bool win)
            {
                screen.SetScreenState(win);
                screen.gameObject.SetActive(true);
                screen.OnNext();
                EngineLoop.Run(60);
            }
            // The handlers are removed in `finally`, so a failing assertion does not leave these
            // lambdas attached to static events that later tests in the same process would fire.
            try
            {
                // A loss is expected to request exactly one battle reload and to keep the battle
                // name and the load-battle flag for it.
                PressNext(false);
                Assert.Equal(1, reloads);
                Assert.Equal("Ambush", TransitionManager.pendingBattleName);
                Assert.True(TransitionManager.SHOULD_LOAD_BATTLE);

                PressNext(true);
            }
            finally
            {
                TransitionManager.ReloadBattle -= reload;
                TransitionManager.OnGameStateChanged -= state;
            }

            // The reload count is still 1 after the win, so the win path must not reload. It is
            // expected to return to the Realtime state, clear the flag, hide the screen and
            // re-enable the hero's character and navmesh agent.
            Assert.Equal(1, reloads);
            Assert.Equal(GameState.Realtime, states.Last());
            Assert.False(TransitionManager.SHOULD_LOAD_BATTLE);
            Assert.False(screen.gameObject.activeSelf);
            var heroCharacter = hero.GetComponent<NpcCharacter>();
            Assert.True(heroCharacter.enabled && heroCharacter.navMeshAgent.enabled);
        }

        [Fact]
        public void Job24_BattleStartAndTurnLoop()
        {
            var scene = new BattleScene();
            var hero = scene.AddUnit(scene.Human, "Hero", "A0");
            var second = scene.AddUnit(scene.Human, "Second", "B0");
            var foe = scene.AddUnit(scene.Enemy, "Foe", "E4");
            var turns = new List<bool>();
            // The first argument of each turn start is recorded: true for the human side, false
            // for the enemy.
            scene.Manager.OnPlayerTurnStarted += (human, _) => turns.Add(human);
            scene.Start();
            Assert.Same(hero, scene.Manager.GetUnitAction());

            // Skipping the first human unit sets its movement points to 0 and passes the selection
            // to the second human unit.
            scene.Manager.SkipTurn();
            scene.Settle();
            Assert.Same(second, scene.Manager.GetUnitAction());
            Assert.Equal(0, hero.GetMovementPoints());

            // The second skip ends the human turn. The enemy turn then runs, because the foe
            // leaves E4, and control comes back to the human side. That gives the sequence true,
            // false, true, with each human unit's movement restored to 3.
            scene.Manager.SkipTurn();
            scene.Settle();

            Assert.Equal(new[] { true, false, true }, turns);
            Assert.NotSame(scene.Node("E4"), foe.currentNode);
            Assert.Same(hero, scene.Manager.GetUnitAction());
            Assert.Equal(3, hero.GetMovementPoints());
            Assert.Equal(3, second.GetMovementPoints());
            Assert.True(hero.GetActionPoints() > 0);
        }

        [Fact]
        public void Job25_SelectUnitAndActionWithFocusPreview()
        {
            var scene = new BattleScene();
            scene.AddUnit(scene.Human, "Hero", "A0");
            var second = scene.AddUnit(scene.Human, "Second", "C1");
            // The foe is placed next to the second human unit. This is the target whose damage
            // preview is checked below.
            scene.AddUnit(scene.Enemy, "Foe", "C2", facing: 4);
            var battle = scene.AddInput();
            scene.Start();
            List<DamageInfo> preview = null;
            // Only non-null target lists are kept, so a later event with null does not erase the
            // preview being asserted.
            scene.Manager.OnUnitTargetChanged += d => preview = d ?? preview;

            // `SelectCharacter` moves the selection from the hero to the next human unit, which
            // the assert below checks is the second one.
            battle["SelectCharacter"].Trigger(1f);
            scene.Settle();
            // The mouse is placed over E1's screen position and clicked, with a frame after the
            // press and after the release. The tile is expected to become the focus node with its
            // highlight shader property set to 1.
            var (mouse, tile) = (UnityEngine.InputSystem.Mouse.current, scene.Node("E1"));
            mouse.position.Set(Camera.main.WorldToScreenPoint(tile.WorldPosition));
            mouse.leftButton.Press();
            EngineLoop.Frame();
            mouse.leftButton.Release();
            EngineLoop.Frame();
            Assert.Same(tile, scene.Manager.FocusNode);
            Assert.Equal(1, tile.GridTile.GetComponent<MeshRenderer>().material.GetInt(Shader.PropertyToID("_TileHighlight")));
            // `Select` and then `SelectTarget`, each followed by a frame, move the selected unit
            // into the attack phase.
            battle["Select"].Trigger(1f);
            EngineLoop.Frame();
            battle["SelectTarget"].Trigger(1f);
            EngineLoop.Frame();

            Assert.Same(second, scene.Manager.GetUnitAction());
            Assert.Equal(TBPlayer.PlayerSelectedAction.Attack, scene.Manager.SelectedPhase);
            // Exactly one damage entry is expected, for 2 points. The attack tests below see the
            // same 2 points taken from health.
            Assert.Equal(2, Assert.Single(preview).Damage);

            // On a device with no mouse the battle's camera input goes on through the gamepad.
            UnityEngine.InputSystem.Mouse.current = null;
            // Besides the selection change, this step also relies on no error being logged, since
            // the base class fails the test on any logged exception.
            battle["SelectCharacter"].Trigger(1f);
            scene.Settle();
            Assert.NotSame(second, scene.Manager.GetUnitAction());
        }

        [Fact]
        public void Job26_MoveUnitOnGrid()
        {
            var scene = new BattleScene();
            var hero = scene.AddUnit(scene.Human, "Hero", "A0");
            scene.AddUnit(scene.Enemy, "Foe", "E4");
            scene.Start();

            // The first move action is chosen. The move is then given by clicking A2 twice.
            scene.Manager.SelectMoveAction(0);
            scene.ClickTwice(scene.Node("A2"));

            // Occupancy is checked from both sides: the unit's current node, the active object of
            // the new node and of the old one, and the world position.
            Assert.Same(scene.Node("A2"), hero.currentNode);
            Assert.Same(hero, scene.Node("A2").GetActiveObject());
            Assert.Null(scene.Node("A0").GetActiveObject());
            Assert.Equal(scene.Node("A2").WorldPosition, hero.transform.position);
        }

        [Fact]
        public void Job27_AttackWithWeapon()
        {
            var scene = new BattleScene();
            var hero = scene.AddUnit(scene.Human, "Hero", "C1");
            var foe = scene.AddUnit(scene.Enemy, "Foe", "C2", health: 5, facing: 4);
            // A second enemy is placed far away so that killing the first one cannot end the
            // battle. Job33 shows that the last enemy falling ends it.
            scene.AddUnit(scene.Enemy, "Other", "E4");
            scene.Start();

            scene.Manager.SelectAttackPhase();
            scene.Manager.SelectAttackAction(0);
            scene.ClickTwice(scene.Node("C2"));

            // The foe starts at 5 health and ends at 3, so the first attack action is expected to
            // deal 2.
            Assert.Equal(3, foe.GetHealthPoints());
        }

        [Fact]
        public void Job28_InteractWithProp()
        {
            var scene = new BattleScene();
            var hero = scene.AddUnit(scene.Human, "Hero", "A0");
            var trapped = scene.AddUnit(scene.Enemy, "Trapped", "E3");
            // The extra foe on E0 keeps the enemy side non-empty after the lever removes the unit
            // on E3.
            scene.AddUnit(scene.Enemy, "Foe", "E0");
            var lever = scene.AddProp<KillAllUnitsProp>("B0");
            // The lever's target list holds only E3. It is set by field name on the prop.
            lever.Set("nodeNames", new[] { "E3" });
            scene.Start();

            scene.Manager.SelectAttackPhase();
            scene.Manager.SelectPropActivator(lever);
            // The prop's activator is triggered on the lever's own node, B0, with the kill-all
            // activator id.
            scene.Manager.ActivateAction(scene.Node("B0"), KillAllUnitsProp.ACTIVATOR_ID_KILL_ALL_UNITS_TILE);
            scene.Settle();

            // The unit on E3 must leave the enemy list and its node. The lever deactivates itself,
            // and the hero on A0 is untouched.
            Assert.DoesNotContain(trapped, scene.Enemy.units);
            Assert.Null(scene.Node("E3").GetActiveObject());
            Assert.False(lever.gameObject.activeSelf);
            Assert.Same(hero, scene.Node("A0").GetActiveObject());
        }

        [Fact]
        public void Job29_UseBoosterItem()
        {
            var scene = new BattleScene();
            var hero = scene.AddUnit(scene.Human, "Hero", "A0", health: 5);
            scene.AddUnit(scene.Enemy, "Foe", "E4");
            scene.Start();
            bool finished = false;

            // The callback sets `finished`. The loop waits up to 2000 frames for it before
            // settling.
            scene.Manager.ActivateBoosterItem(0, () => finished = true);
            EngineLoop.RunUntil(() => finished, 2000);
            scene.Settle();

            Assert.True(finished);
            // Health goes from 5 to 7, so the first booster is expected to heal 2.
            Assert.Equal(7, hero.GetHealthPoints());
        }

        [Fact]
        public void Job30_SkipUnitTurn()
        {
            var scene = new BattleScene();
            var hero = scene.AddUnit(scene.Human, "Hero", "A0");
            scene.AddUnit(scene.Enemy, "Foe", "E4");
            scene.Start();

            // No settle follows, so both points must drop to 0 at once when the turn is skipped.
            scene.Manager.SkipTurn();

            Assert.Equal(0, hero.GetActionPoints());
            Assert.Equal(0, hero.GetMovementPoints());
        }

        [Fact]
        public void Job31_UndoLastMove()
        {
            var scene = new BattleScene();
            var hero = scene.AddUnit(scene.Human, "Hero", "A0");
            scene.AddUnit(scene.Enemy, "Foe", "E4");
            var crumbling = scene.Node("A1").TileCharacteristics;
            // A1 lies between A0 and A2 and is set to break when traversed. This lets the test
            // check that undo restores the tile as well as the unit.
            crumbling.destroyedOnTraversal = crumbling.descructable = true;
            scene.Start();
            scene.Manager.SelectMoveAction(0);
            scene.ClickTwice(scene.Node("A2"));
            var mesh = scene.Node("A1").GridTile.GetComponent<MeshRenderer>();
            // The crumbled state is captured before the undo, because the undo is expected to
            // reverse it.
            bool crumbled = crumbling.disabled && !mesh.enabled;

            // The temporary actions are removed with `UndoManager.Undo`. The hero, both nodes, the
            // tile, its mesh and the 3 movement points must all return to their state before the
            // move.
            scene.Manager.RemoveTemporaryActions(UndoManager.Undo, false);
            scene.Settle();

            Assert.True(crumbled);
            Assert.False(crumbling.disabled);
            Assert.True(mesh.enabled);
            Assert.Same(scene.Node("A0"), hero.currentNode);
            Assert.Same(hero, scene.Node("A0").GetActiveObject());
            Assert.Null(scene.Node("A2").GetActiveObject());
            Assert.Equal(scene.Node("A0").WorldPosition, hero.transform.position);
            Assert.Equal(3, hero.GetMovementPoints());
        }

        [Fact]
        public void Job32_AiTurn()
        {
            var scene = new BattleScene();
            var hero = scene.AddUnit(scene.Human, "Hero", "A0", health: 5);
            // The foe starts three nodes away on the same column as the hero, which has 5 health.
            var foe = scene.AddUnit(scene.Enemy, "Foe", "A3");
            scene.Start();

            // Skipping hands the turn to the AI. The AI is expected to advance the foe to A1, next
            // to the hero, hit it from 5 down to 3, and give the turn back to the human side.
            scene.Manager.SkipTurn();
            scene.Settle();

            Assert.True(scene.Manager.IsHumanPlayer);
            Assert.Equal(3, hero.GetHealthPoints());
            Assert.Same(scene.Node("A1"), foe.currentNode);
        }

        [Fact]
        public void Job33_WinWhenLastEnemyFalls()
        {
            var scene = new BattleScene();
            scene.AddUnit(scene.Human, "Hero", "C1");
            // A foe with 2 health is the only enemy, so one attack for 2 ends the battle in a win.
            scene.AddUnit(scene.Enemy, "Foe", "C2", health: 2, facing: 4);
            var screen = scene.ResultScreen;
            scene.Start();
            bool? result = null;
            scene.Manager.OnGameResult += win => result = win;

            scene.Manager.SelectAttackPhase();
            scene.Manager.SelectAttackAction(0);
            scene.ClickTwice(scene.Node("C2"));
            // The loop waits up to 2000 frames for `OnGameResult`, because the win arrives after
            // the attack resolves.
            EngineLoop.RunUntil(() => result != null, 2000);

            Assert.True(result);
            Assert.Empty(scene.Enemy.units);
            Assert.Null(scene.Node("C2").GetActiveObject());
            Assert.True(screen.gameObject.activeInHierarchy);
            // The result screen must be showing, with the background sprite set to the victory
            // sprite and the inventory button hidden.
            Assert.Same(screen.Get("victory"), ((Image)screen.Get("background")).sprite);
            Assert.False(((Button)screen.Get("inventoryButton")).gameObject.activeSelf);
        }

        [Fact]
        public void Job34_BattleHud_HealthBarPreviewsThenShowsDamage()
        {
            var scene = new BattleScene();
            scene.AddUnit(scene.Human, "Hero", "C1");
            var foe = scene.AddUnit(scene.Enemy, "Foe", "C2", health: 5, facing: 4);
            scene.AddUnit(scene.Enemy, "Other", "E4");
            scene.Start();
            // This is the single health bar owned by the foe. `Pips` reads its indicators' colours
            // in child order.
            var foeBar = scene.Healthbars.GetComponentsInChildren<Healthbar>().Single(b => b.OwnerUnit == foe);
            Color[] Pips() => foeBar.GetComponentsInChildren<HelathbarIndicator>().Select(p => p.GetComponent<Image>().color).ToArray();

            scene.Manager.SelectAttackPhase();
            scene.Manager.SelectAttackAction(0);
            EngineLoop.Frame();
            // Focusing C2 while the attack action is selected shows the damage preview. It gets 20
            // frames to apply before the colours are read.
            scene.Manager.OnFocusNode(scene.Node("C2"));
            EngineLoop.Run(20);
            var preview = Pips();
            scene.ClickTwice(scene.Node("C2"));

            // With 5 health and an attack expected to deal 2, the preview keeps the first 3 pips
            // red and shows the other 2 in some other colour. After the hit those 2 turn gray.
            Assert.Equal(new[] { Color.red, Color.red, Color.red }, preview.Take(3));
            Assert.All(preview.Skip(3), c => Assert.NotEqual(Color.red, c));
            Assert.Equal(new[] { Color.red, Color.red, Color.red, Color.gray, Color.gray }, Pips());
        }

        [Fact]
        public void Job35_Sound_SceneLoaderLoadsTheSceneBanksAndTheLevelUnloadsTheOthers()
        {
            // The three banks are unloaded first and only Menu is loaded, so the state starts as
            // if the game were in the menu.
            foreach (var bank in new[] { "Menu", "Common", "Combat" }) RuntimeManager.UnloadBank(bank);
            RuntimeManager.LoadBank("Menu");
            var map = ScriptableObject.CreateInstance<BanksMap>();
            BanksMap.SceneBanks Banks(string scene, params string[] banks) => new BanksMap.SceneBanks().Set("sceneName", scene).Set("banks", banks.ToList());
            // The map gives Menu the Menu and Common banks and gives Harbour the Combat and Common
            // banks. Common is shared, so it should stay loaded across the change.
            map.Set("map", new List<BanksMap.SceneBanks> { Banks("Menu", "Menu", "Common"), Banks("Harbour", "Combat", "Common") });
            var loader = Add<SceneLoader>(Go("SceneLoader", null, false), "banksMap", map);
            loader.gameObject.SetActive(true);

            loader.LoadScene("Harbour");
            // The loop waits up to 600 frames for Harbour to become the active scene. After that,
            // the banks not listed for it are unloaded.
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Harbour", 600));
            AudioResourceManager.UnloadUnusedBanks(SceneManager.GetActiveScene().name, map);

            Assert.True(RuntimeManager.HasBankLoaded("Combat"));
            Assert.True(RuntimeManager.HasBankLoaded("Common"));
            Assert.False(RuntimeManager.HasBankLoaded("Menu"));
        }

        [Fact]
        public void Job36_ScriptedBattleByNames()
        {
            var scene = new BattleScene();
            scene.AddUnit(scene.Human, "Hero", "A0");
            var second = scene.AddUnit(scene.Human, "Second", "B0");
            var foe = scene.AddUnit(scene.Enemy, "Foe", "B3", facing: 4);
            scene.Start();
            // The battle manager is used through `BattleControlSystem`, the API that selects
            // units, actions and nodes by name.
            BattleControlSystem pilot = scene.Manager;

            pilot.SelectUnitByName("Second");
            pilot.SelectMoveTypeByName("Move");
            EngineLoop.Frame();
            // The second unit moves from B0 to B2, next to the foe on B3, before attacking it.
            pilot.MoveToNode("B2");
            scene.Settle();
            pilot.SelectAttackPhase();
            pilot.SelectActionByName("Kick");
            EngineLoop.Frame();
            pilot.AttackToNode("B3");
            scene.Settle();

            Assert.Same(scene.Node("B2"), second.currentNode);
            // The foe is expected to end with 3 health after the Kick.
            Assert.Equal(3, foe.GetHealthPoints());
        }
    }
}
