using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VeldeFen.Highwater.BattleSystem;
using VeldeFen.Highwater.BattleSystem.AI.Core;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Cameras;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.UI;
using BattleInventory = VeldeFen.Highwater.BattleSystem.BattleItems.Inventory.Inventory;
using GridT = VeldeFen.Highwater.BattleSystem.Grid.Grid;

namespace VeldeFen.Highwater.Tests.Battle
{
    /// <summary>
    /// A battle scene as its scene file holds it: the shared animation/visual/inventory objects, a board whose grid
    /// nodes carry their tiles, a camera, a human and an AI player, and units (character + Unit + agent + animator).
    /// Serialized private fields are set by reflection before the objects wake, as scene loading does.
    /// </summary>
    public sealed class BattleScene
    {
        public readonly BattleManager Manager;
        public readonly BattleBoard Board;
        public readonly TBPlayerHuman Human;
        public readonly TBPlayerAI Enemy;

        /// <summary>What the game wrote to the error console (exceptions caught by the frame loop); still echoed there.</summary>
        public readonly System.IO.StringWriter Errors = new System.IO.StringWriter();

        public BattleScene(int width = 5, int length = 5)
        {
            Console.SetError(new Echo(Errors, BattleSceneConsole.Original));
            var shared = Inactive("Shared");
            var map = ScriptableObject.CreateInstance<AnimationMap>();
            map.Set("animations", Enum.GetValues(typeof(AnimationClipType)).Cast<AnimationClipType>()
                .Select(k => new AnimatorOverrideParameters { key = k }).ToList());
            shared.AddComponent<ItemAnimatorController>().Set("animationMap", map);
            shared.AddComponent<VisualItemGenerator>();
            var inventoryData = ScriptableObject.CreateInstance<CharacterInventoryData>();
            inventoryData.Set("_items", new List<CharacterInventoryDataItem>());
            shared.AddComponent<BattleInventory>().Set("inventoryDataSo", inventoryData);
            shared.SetActive(true);

            var boardGo = Inactive("BattleBoard");
            Board = boardGo.AddComponent<BattleBoard>();
            Board.grid = new GridT();
            Board.grid.CreateGrid(width, length);
            Board.grid.SetNodePositions(Vector3.zero, boardGo.transform);
            var buffIcons = ScriptableObject.CreateInstance<BuffIconData>();
            buffIcons.Set("buffIconPairs", new List<BuffIconData.BuffIconPair>());
            foreach (var node in Board.grid.GetAllNodes())
            {
                var tile = new GameObject(node.name).AddComponent<Tile>();
                tile.transform.SetParent(boardGo.transform);
                tile.transform.position = node.WorldPosition;
                var mesh = tile.gameObject.AddComponent<MeshRenderer>();
                mesh.sharedMaterial = new Material((Shader)null);
                tile.Set("meshRenderer", mesh);
                tile.Set("buffIcon", new GameObject("Buff").AddComponent<SpriteRenderer>());
                tile.Set("buffIconData", buffIcons);
                node.Set("gridTile", tile);
                node.Set("tileCharacteristics", new TileCharacteristics());
            }
            Board.gridTile = new GameObject("TileTemplate").AddComponent<Tile>();
            boardGo.SetActive(true);

            var cameraGo = Inactive("BattleCamera");
            var vcam = new GameObject("VCam").AddComponent<CinemachineVirtualCamera>();
            vcam.AddCinemachineComponent<CinemachineOrbitalTransposer>();
            var camera = cameraGo.AddComponent<TurnBasedCamera>();
            camera.Set("virtualCamera", vcam);
            camera.Set("activityCamera", new GameObject("ActivityCam").AddComponent<CinemachineVirtualCamera>());
            camera.Set("target", new GameObject("CameraTarget").transform);
            cameraGo.SetActive(true);

            Human = new GameObject("Human").AddComponent<TBPlayerHuman>();
            Human.units = new List<Unit>();
            Enemy = new GameObject("Enemy").AddComponent<TBPlayerAI>();
            Enemy.units = new List<Unit>();

            var managerGo = Inactive("BattleManager");
            Manager = managerGo.AddComponent<BattleManager>();
            Manager.Set("players", new List<TBPlayer> { Human, Enemy });
            Manager.Set("battleBoard", Board);
            Manager.Set("battleCamera", camera);
            Manager.boatPusherPosition = new BattlePosition("", 0, 0, 0);
            managerGo.SetActive(true);
        }

        /// <summary>A unit as a character prefab holds it: character, Unit (AIUnit for the AI), agent, animator and its event receiver.</summary>
        public Unit AddUnit(TBPlayer player, string name, string node, int health = 5, int move = 3, int facing = 0,
            TraitsType[] traits = null, params AttackActionTypeDedicated[] attacks)
        {
            var go = Inactive(name);
            go.transform.position = Board.grid.GetNode(node).WorldPosition;
            go.transform.eulerAngles = new Vector3(0, facing * 45, 0);
            var animator = go.AddComponent<Animator>();
            animator.runtimeAnimatorController = ControllerAssets.Unit();
            var receiver = go.AddComponent<AnimationEventReceiver>();
            go.AddComponent<UnitTurnBaseAgent>();
            go.AddComponent<UnitAnimatorBaseController>();
            Unit unit = player is TBPlayerAI ? go.AddComponent<AIUnit>() : go.AddComponent<Unit>();
            unit.Set("animator", animator);
            unit.Set("animationEventReceiver", receiver);
            unit.Set("unitName", name);
            unit.Set("initialHelathPoints", health);
            unit.Set("initialMovementPoint", move);
            unit.Set("movementPoints", move);
            unit.Set("traitsType", (traits ?? new TraitsType[0]).Select(t => new TraitsDedicated { traitsType = t }).ToList());
            unit.Set("weaponInventoryItems", new List<WeaponInventoryDedicated>());
            unit.Set("boosterInventoryItems", new List<BoosterInventoryDedicated>
            {
                new BoosterInventoryDedicated { inventoryType = InventoryType.HealthBoost, healthPoints = 2, turnCount = 1 }
            });
            unit.Set("moveActionsType", new List<MoveActionTypeDedicate>
            {
                new MoveActionTypeDedicate { moveActionType = MoveActionType.Move, range = move, animationUnitSetup = new AnimationUnitSetup() }
            });
            unit.Set("attackActionsType", (attacks.Length > 0 ? attacks : new[] { Melee() }).ToList());
            var character = go.AddComponent<NpcCharacter>();
            character.Set("character", name);
            character.turnBased = unit;
            character.animator = animator;
            character.navMeshAgent = go.AddComponent<NavMeshAgent>();
            go.transform.SetParent(player.transform);
            go.SetActive(true);
            player.units.Add(unit);
            return unit;
        }

        /// <summary>A prop standing on a board node, listed in the board's props.</summary>
        public T AddProp<T>(string node) where T : VeldeFen.Highwater.BattleSystem.Props.Prop
        {
            var go = Inactive(typeof(T).Name);
            var prop = go.AddComponent<T>();
            prop.currentNode = Node(node);
            Board.AddProp(prop);
            go.SetActive(true);
            return prop;
        }

        /// <summary>The HUD's health bars as the battle canvas holds them: a main camera and an inactive bar template of image pips.</summary>
        public static Healthbars AddHealthbars()
        {
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            var go = Inactive("Healthbars");
            var template = Inactive("Healthbar");
            template.transform.SetParent(go.transform);
            var pip = Inactive("Pip");
            pip.transform.SetParent(template.transform);
            var image = pip.AddComponent<Image>();
            pip.AddComponent<HelathbarIndicator>().Set("indicatorImage", image);
            var background = new GameObject("Background").AddComponent<Image>();
            background.transform.SetParent(template.transform);
            var bar = template.AddComponent<Healthbar>();
            bar.Set("indicatorTemplate", pip);
            bar.Set("background", background.gameObject);
            var bars = go.AddComponent<Healthbars>();
            bars.Set("healthbarTemplate", template);
            go.SetActive(true);
            return bars;
        }

        /// <summary>The result panel, shown with the battle's result as the battle UI does.</summary>
        public GameresultScreen AddResultScreen()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var screen = Inactive("GameResult").AddComponent<GameresultScreen>();
            screen.Set("animator", screen.gameObject.AddComponent<Animator>());
            foreach (var text in new[] { "title", "message" }) screen.Set(text, new GameObject(text).AddComponent<TextMeshProUGUI>());
            screen.Set("background", new GameObject("Background").AddComponent<Image>());
            foreach (var sprite in new[] { "victory", "defeat" }) screen.Set(sprite, Sprite.Create(null, default, default));
            foreach (var button in new[] { "button", "fullScreenButton", "inventoryButton" }) screen.Set(button, new GameObject(button).AddComponent<Button>());
            screen.Set("winColor", Color.green);
            screen.Set("loseColor", Color.red);
            Manager.OnGameResult += win =>
            {
                screen.SetScreenState(win);
                screen.gameObject.SetActive(true);
            };
            return screen;
        }

        public static AttackActionTypeDedicated Melee(int damage = 2, string alias = "Kick") => new AttackActionTypeDedicated
        {
            attackActionType = AttackActionType.Melee, range = 1, damage = damage, alias = alias, totalAttacks = 1,
            animationUnitSetup = new AnimationUnitSetup()
        };

        public static AttackActionTypeDedicated Ranged(int damage = 3, int range = 4) => new AttackActionTypeDedicated
        {
            attackActionType = AttackActionType.Range, range = range, damage = damage, alias = "Shot", totalAttacks = 1,
            animationUnitSetup = new AnimationUnitSetup()
        };

        public Node Node(string name) => Board.grid.GetNode(name);

        /// <summary>Starts the battle and runs frames until the human may give input.</summary>
        public void Start()
        {
            Manager.StartBattle();
            Settle();
        }

        /// <summary>Runs frames until the battle waits for the human (or is over).</summary>
        public bool Settle(int maxFrames = 6000) => EngineLoop.RunUntil(() => Manager.IsInputAllowed, maxFrames);

        /// <summary>A player's clicks on a tile in later frames: the first selects it, the second confirms.</summary>
        public void ClickTwice(Node node)
        {
            EngineLoop.Frame();
            Manager.OnNodeClick(node);
            EngineLoop.Frame();
            Manager.OnNodeClick(node);
            EngineLoop.Frame();
            Settle();
        }

        public static GameObject Inactive(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }
    }

    internal sealed class Echo : System.IO.StringWriter
    {
        private readonly System.IO.TextWriter copy, original;
        public Echo(System.IO.TextWriter copy, System.IO.TextWriter original) => (this.copy, this.original) = (copy, original);
        public override void Write(char value)
        {
            copy.Write(value);
            original.Write(value);
        }
    }

    internal static class BattleSceneConsole
    {
        public static readonly System.IO.TextWriter Original = Console.Error;
    }

    /// <summary>The content of the scene's controller assets, which the engine's Animator plays.</summary>
    public static class ControllerAssets
    {
        /// <summary>
        /// A unit: the turn-based layer (1) stands in EmptyHands; a trigger (or IsDead) enters a one-second clip whose events
        /// the unit's AnimationEventReceiver takes, and all but Dead go back to EmptyHands.
        /// </summary>
        public static AnimatorController Unit() => new AnimatorController(new AnimatorControllerLayer(), new AnimatorControllerLayer(
            new AnimatorState("EmptyHands", Clip("EmptyHandsIdle")),
            new AnimatorState("Hit-Default", Clip("HitDefault", (0.5f, "HitTarget"), (1f, "AnimationFinished")), "EmptyHands"),
            new AnimatorState("ReactToHit", Clip("EmptyHandsReact", (1f, "AnimationFinished")), "EmptyHands"),
            new AnimatorState("Resurrect", Clip("Resurrect", (1f, "AnimationFinished")), "EmptyHands"),
            new AnimatorState("Dead", Clip("Death", (1f, "OnDead"), (1f, "AnimationFinished"))))
        {
            transitions = new[]
            {
                new AnimatorTransition(null, "Hit-Default", "HitActionDefault"), new AnimatorTransition(null, "ReactToHit", "HitReaction"),
                new AnimatorTransition(null, "Resurrect", "Resurrecting"), new AnimatorTransition(null, "Dead", "IsDead")
            }
        });

        /// <summary>The PC action bar: hidden until Show, then action_bar_show plays a quarter second and holds; Show off hides it.</summary>
        public static AnimatorController ActionBar() => new AnimatorController(new AnimatorControllerLayer(
            new AnimatorState("action_bar_hidden", Clip("action_bar_hidden")),
            new AnimatorState("action_bar_show", new AnimationClip { name = "action_bar_show", length = 0.25f }))
        {
            transitions = new[] { new AnimatorTransition(null, "action_bar_show", "Show"), new AnimatorTransition("action_bar_show", "action_bar_hidden", "Show", false) }
        });

        private static AnimationClip Clip(string name, params (float time, string function)[] events) => new AnimationClip
        {
            name = name, events = events.Select(e => new AnimationEvent { time = e.time, functionName = e.function }).ToArray()
        };
    }
}
