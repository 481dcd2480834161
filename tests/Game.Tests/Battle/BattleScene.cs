/*
 * Builds a complete battle in code from plain GameObjects so the real BattleManager can run it
 * frame by frame. The constructor works in a fixed order: shared animation, effect and inventory
 * objects, then the board with one tile per grid node, the cameras, an event system and the UI
 * canvas. The two players come next, and the manager comes last, taking the players, board and
 * camera. Each group is created inactive and switched on only after its fields are filled. Units
 * and props are added afterwards; Start begins the battle, Settle and ClickTwice run frames and
 * feed input, and ControllerAssets supplies the animator state machines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using VeldeFen.Highwater.BattleSystem;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Cameras;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.Inputs;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.UI;
using VeldeFen.Highwater.UI.Elements;
using VeldeFen.Highwater.UI.Tutorial;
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
        /// <summary>
        /// These are the handles tests drive or inspect. Each is set once, in the constructor.
        /// </summary>
        public readonly BattleManager Manager;
        public readonly BattleBoard Board;
        public readonly TBPlayerHuman Human;
        public readonly TBPlayerAI Enemy;
        public readonly UIManagerPC Ui;
        public readonly Healthbars Healthbars;
        public readonly GameresultScreen ResultScreen;

        /// <summary>
        /// The defaults give a 5 by 5 grid, whose nodes the tests name from A0 to E4.
        /// </summary>
        public BattleScene(int width = 5, int length = 5)
        {
            // The false argument keeps the object inactive until SetActive(true) below, after its
            // components' fields are set.
            var shared = Go("Shared", null, false);
            var map = ScriptableObject.CreateInstance<AnimationMap>();
            // Creates one override entry per AnimationClipType value, keyed by that value, with
            // every other field left at its default.
            map.Set("animations", Enum.GetValues(typeof(AnimationClipType)).Cast<AnimationClipType>()
                .Select(k => new AnimatorOverrideParameters { key = k }).ToList());
            Add<ItemAnimatorController>(shared, "animationMap", map);
            // A single effect named HollyWater, whose particle effect is a bare GameObject.
            Add<VisualItemGenerator>(shared, "visualEffects", new List<VisualEffect> { new VisualEffect { effectName = "HollyWater", particleEffect = new GameObject("HollyWater") } });
            var inventoryData = ScriptableObject.CreateInstance<CharacterInventoryData>();
            // An empty item list, so the inventory starts with nothing.
            inventoryData.Set("_items", new List<CharacterInventoryDataItem>());
            Add<BattleInventory>(shared, "inventoryDataSo", inventoryData);
            shared.SetActive(true);

            var boardGo = Go("BattleBoard", null, false);
            Board = boardGo.AddComponent<BattleBoard>();
            Board.grid = new GridT();
            Board.grid.CreateGrid(width, length);
            Board.grid.SetNodePositions(Vector3.zero, boardGo.transform);
            var buffIcons = ScriptableObject.CreateInstance<BuffIconData>();
            buffIcons.Set("buffIconPairs", new List<BuffIconData.BuffIconPair>());
            // Each node gets its own tile object at the node's position. The node is then handed
            // that Tile and a fresh TileCharacteristics by reflection, so a test can change one
            // node's passable or flooded flag without touching any other node.
            foreach (var node in Board.grid.GetAllNodes())
            {
                var tileGo = Go(node.name, boardGo);
                tileGo.transform.position = node.WorldPosition;
                tileGo.layer = LayerMask.NameToLayer("UI");
                // The flat box, 1.5 wide on x and z and 0.1 high, gives each tile a collider on
                // the UI layer.
                tileGo.AddComponent<BoxCollider>().size = new Vector3(1.5f, 0.1f, 1.5f);
                var mesh = tileGo.AddComponent<MeshRenderer>();
                mesh.sharedMaterial = new Material((Shader)null);
                // The Tile receives the renderer, a buff icon sprite on its own object, and empty
                // buff icon data shared by every tile.
                node.Set("gridTile", Add<Tile>(tileGo, "meshRenderer", mesh, "buffIcon", Add<SpriteRenderer>(Go("Buff")), "buffIconData", buffIcons));
                node.Set("tileCharacteristics", new TileCharacteristics());
            }
            // The board's tile template is a bare Tile on an object outside the board.
            Board.gridTile = new GameObject("TileTemplate").AddComponent<Tile>();
            boardGo.SetActive(true);

            var cameraGo = Go("BattleCamera", null, false);
            var vcam = Add<CinemachineVirtualCamera>(Go("VCam"));
            // The orbital transposer is added to the virtual camera before TurnBasedCamera
            // receives it.
            vcam.AddCinemachineComponent<CinemachineOrbitalTransposer>();
            var camera = Add<TurnBasedCamera>(cameraGo, "virtualCamera", vcam, "activityCamera", Add<CinemachineVirtualCamera>(Go("ActivityCam")),
                "target", Go("CameraTarget").transform);
            cameraGo.SetActive(true);

            // Camera.main returns an enabled camera tagged MainCamera, so the tag makes this the
            // main camera. It looks down on the board from above and behind.
            var main = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            main.transform.position = new Vector3(3, 12, -6);
            main.transform.LookAt(new Vector3(3, 0, 3));
            // An EventSystem for the UI's buttons and pointer events.
            new GameObject("EventSystem").AddComponent<EventSystem>();
            // The canvas stays inactive while the health bars, the result screen and UIManagerPC
            // are attached, and is switched on after all three.
            var canvas = Go("Battle UI", null, false);
            // Bar(canvas, false) makes an inactive health bar that serves only as the template.
            Healthbars = Add<Healthbars>(Go("Healthbars", canvas), "healthbarTemplate", Bar(canvas, false).gameObject);
            ResultScreen = AddResultScreen(canvas);
            Ui = AddUi(canvas);
            canvas.SetActive(true);

            // Both players start with empty unit lists, which AddUnit appends to.
            Human = new GameObject("Human").AddComponent<TBPlayerHuman>();
            Human.units = new List<Unit>();
            Enemy = new GameObject("Enemy").AddComponent<TBPlayerAI>();
            Enemy.units = new List<Unit>();

            var managerGo = Go("BattleManager", null, false);
            // The manager is created last so its fields can point at the players (human first,
            // then AI), the board and the turn-based camera. boatPusherPosition is a
            // BattlePosition built from an empty string and zeros.
            Manager = Add<BattleManager>(managerGo, "players", new List<TBPlayer> { Human, Enemy }, "battleBoard", Board, "battleCamera", camera,
                "boatPusherPosition", new BattlePosition("", 0, 0, 0));
            managerGo.SetActive(true);
        }

        /// <summary>A unit as a character prefab holds it: character, Unit (AIUnit for the AI), agent, animator and its event receiver.</summary>
        public Unit AddUnit(TBPlayer player, string name, string node, int health = 5, int move = 3, int facing = 0,
            TraitsType[] traits = null, params AttackActionTypeDedicated[] attacks)
        {
            // The unit object stays inactive until every component and field is in place.
            var go = Go(name, null, false);
            go.transform.position = Board.grid.GetNode(node).WorldPosition;
            // Facing counts 45-degree turns about the vertical axis, so facing 4 gives a yaw of
            // 180.
            go.transform.eulerAngles = new Vector3(0, facing * 45, 0);
            var animator = go.AddComponent<Animator>();
            // Each unit gets its own new controller from ControllerAssets.Unit.
            animator.runtimeAnimatorController = ControllerAssets.Unit();
            go.AddComponent<UnitTurnBaseAgent>();
            go.AddComponent<UnitAnimatorBaseController>();
            // Fields are name/value pairs set by reflection, and initialHelathPoints is spelled
            // exactly as it appears here. The move value fills both the initial and current
            // movement points and the range of the single Move action. Each unit carries one
            // health boost of 2 points for 1 turn, and gets one default Melee attack when no
            // attacks are passed.
            var fields = new object[] { "animator", animator, "animationEventReceiver", Add<AnimationEventReceiver>(go), "unitName", name,
                "initialHelathPoints", health, "initialMovementPoint", move, "movementPoints", move,
                "traitsType", (traits ?? new TraitsType[0]).Select(t => new TraitsDedicated { traitsType = t }).ToList(),
                "boosterInventoryItems", new List<BoosterInventoryDedicated>
                {
                    new BoosterInventoryDedicated { inventoryType = InventoryType.HealthBoost, healthPoints = 2, turnCount = 1 }
                },
                "moveActionsType", new List<MoveActionTypeDedicate>
                {
                    new MoveActionTypeDedicate { moveActionType = MoveActionType.Move, range = move, animationUnitSetup = new AnimationUnitSetup() }
                },
                "attackActionsType", (attacks.Length > 0 ? attacks : new[] { Melee() }).ToList() };
            // AI players get an AIUnit, the type the AI tests cast to; every other player gets a
            // plain Unit. Both receive the same fields.
            Unit unit = player is TBPlayerAI ? Add<AIUnit>(go, fields) : Add<Unit>(go, fields);
            // NpcCharacter ties the character to the unit, the animator and a NavMeshAgent added
            // here.
            Add<NpcCharacter>(go, "character", name, "turnBased", unit, "animator", animator, "navMeshAgent", go.AddComponent<NavMeshAgent>());
            go.transform.SetParent(player.transform);
            go.SetActive(true);
            // The unit is listed only after activation, and each player's list keeps the order of
            // the AddUnit calls.
            player.units.Add(unit);
            return unit;
        }

        /// <summary>A prop standing on a board node, listed in the board's props.</summary>
        public T AddProp<T>(string node) where T : VeldeFen.Highwater.BattleSystem.Props.Prop
        {
            var go = Go(typeof(T).Name, null, false);
            go.transform.position = Node(node).WorldPosition;
            var prop = go.AddComponent<T>();
            // The node is set before the board lists the prop and before the object wakes.
            prop.currentNode = Node(node);
            Board.AddProp(prop);
            go.SetActive(true);
            return prop;
        }

        /// <summary>A health bar as the HUD holds it: a bar of image pips over a background.</summary>
        private static Healthbar Bar(GameObject parent, bool active = true)
        {
            var bar = Go("Healthbar", parent, active);
            // The pip is an inactive template for the bar's indicators, each of which shows one
            // Image.
            var pip = Go("Pip", bar, false);
            Add<HelathbarIndicator>(pip, "indicatorImage", Add<Image>(pip));
            // Each bar gets its own empty buff icon data.
            var buffIcons = ScriptableObject.CreateInstance<BuffIconData>();
            buffIcons.Set("buffIconPairs", new List<BuffIconData.BuffIconPair>());
            return Add<Healthbar>(bar, "indicatorTemplate", pip, "background", Picture(bar, "Background").gameObject, "buffIconData", buffIcons,
                "buffIconPrefab", Picture(bar, "Buff"), "buffIconsParent", Go("Buffs", bar).AddComponent<RectTransform>());
        }

        private static Image Picture(GameObject parent, string name = "Image") => Add<Image>(Go(name, parent));

        /// <summary>The result panel the battle UI opens with the battle's result.</summary>
        private static GameresultScreen AddResultScreen(GameObject canvas)
        {
            // The panel is inactive. The victory and defeat sprites are made from no texture, and
            // its buttons have no handlers.
            var go = Go("GameResult", canvas, false);
            return Add<GameresultScreen>(go, "animator", go.AddComponent<Animator>(), "title", Text(go, ""), "message", Text(go, ""),
                "background", Picture(go), "victory", Sprite.Create(null, default, default), "defeat", Sprite.Create(null, default, default),
                "button", Button(go, "Next", null), "fullScreenButton", Button(go, "Full", null), "inventoryButton", Button(go, "Inventory", null),
                "winColor", Color.green, "loseColor", Color.red);
        }

        /// <summary>
        /// UIManagerPC with the parts the battle canvas holds: the action bar (its animator and move, attack, booster and prop
        /// action groups), turn indicator, character switcher, enemy panel, prop triggers, info panels and the tutorial panel.
        /// </summary>
        private UIManagerPC AddUi(GameObject canvas)
        {
            // Character and booster icon data are empty, while the weapon icons hold one default
            // entry.
            var icons = ScriptableObject.CreateInstance<CharacterIconsData>();
            icons.Set("characterIconPairs", new List<CharacterIconsData.CharacterIconPair>());
            var inventoryIcons = ScriptableObject.CreateInstance<InventoryIconHolder>();
            inventoryIcons.Set("boosterIcons", new List<InventoryIconHolder.BoosterIcon>());
            inventoryIcons.Set("weaponIcons", new List<InventoryIconHolder.WeaponIcon> { new InventoryIconHolder.WeaponIcon() });
            var info = Add<CharacterInfo>(Go("CharacterInfo", canvas, false));
            var actionBar = Go("ActionBar", canvas);
            actionBar.AddComponent<Animator>().runtimeAnimatorController = ControllerAssets.ActionBar();
            // The inactive Action object is the single templateItem that every action group
            // receives.
            var item = Go("Action", canvas, false);
            Add<ActionSelection>(item, "animator", item.AddComponent<Animator>(), "title", Text(item, ""), "defaultImage", Picture(item),
                "selectedFrame", Picture(item, "Frame"), "button", item.AddComponent<Button>());
            // Each Group call makes a new ActionGroupSelection under the action bar, labelled with
            // its name and sharing the template item and the inventory icons.
            ActionGroupSelection Group(string name) => Add<ActionGroupSelection>(Go(name, actionBar), "templateItem", item,
                "groupLabel", Text(actionBar, name), "inventoryIconHolder", inventoryIcons);
            // The Activate group later also gets ActionGroupSelectionRadial, and that component is
            // what UIManagerPC receives as activateActions.
            var activate = Group("Activate").gameObject;
            activate.AddComponent<RectTransform>();
            // An inactive template row for the enemy panel, with its own health bar.
            var enemy = Go("Enemy", canvas, false);
            enemy.AddComponent<RectTransform>();
            Add<EnemyPanelItem>(enemy, "characterIconsData", icons, "characterInfo", info, "image", Picture(enemy), "healthbar", Bar(enemy));
            // An inactive template for prop buttons, with open and close hints.
            var prop = Go("PropButton", canvas, false);
            prop.AddComponent<RectTransform>();
            Add<PropActivator>(prop, "animator", prop.AddComponent<Animator>(), "openHint", Go("Open", prop), "closeHint", Go("Close", prop));
            // The tutorial's mandatory action is a button that also carries LongClickButton.
            var tutorial = Go("Tutorial", canvas, false);
            var longClick = Button(tutorial, "Action", null);
            longClick.gameObject.AddComponent<LongClickButton>();
            var switcher = Go("CharacterSwitcher", canvas);
            var window = Go("InfoWindow", canvas, false);
            var trait = Go("TraitTrigger", canvas, false);
            // Arguments evaluate left to right, so the Move, Attack and Booster groups are created
            // in that order under the action bar, after Activate. The half-cover indicator gets
            // eight cover objects, and the action bar receives its RectTransform inside the
            // character switcher's arguments.
            return Add<UIManagerPC>(Go("UIManagerPC", canvas),
                "healthbars", Healthbars, "localization", Example.Scenes.MainMenu.Languages(), "gameResultPanel", ResultScreen.gameObject,
                "unitActionPanel", actionBar, "moveActionsGroup", Group("Move"), "attackActionsGroup", Group("Attack"),
                "boosterActionGroup", Group("Booster"), "activateActions", activate.AddComponent<ActionGroupSelectionRadial>(),
                "graphicRaycaster", canvas.AddComponent<GraphicRaycaster>(), "characterInfo", info,
                "halfCoverIndicator", Add<HalfCoverIndicator>(Go("HalfCover", canvas, false), "indicatorList",
                    Enumerable.Range(0, 8).Select(i => Go("Cover" + i, canvas)).ToList()),
                "changeTurnIndicator", Add<ChangeTurnIndicator>(Go("TurnIndicator", canvas, false), "title", Text(canvas, ""), "background", Picture(canvas)),
                "characterSwitcher", Add<CharacterSwitcher>(switcher, "characterIconsData", icons, "characterInfo", info, "heroName", Text(switcher, ""),
                    "heroIcon", Picture(switcher), "prevHeroIcon", Picture(switcher), "nextHeroIcon", Picture(switcher),
                    "iconsParent", Go("Icons", switcher).AddComponent<RectTransform>(), "healthbar", Bar(switcher),
                    "arrowIndicators", Go("Arrows", switcher), "actionBar", actionBar.AddComponent<RectTransform>()),
                "enemyPanel", Add<EnemyPanel>(Go("EnemyPanel", canvas), "parentTemplate", Go("Row", canvas, false).AddComponent<RectTransform>(), "template", enemy),
                "propTriggers", Add<PropTriggers>(Go("PropTriggers", canvas), "propButtonTemplate", prop),
                "levelGoalInfo", Add<LevelGoalInfo>(Go("LevelGoal", canvas, false), "label", Text(canvas, "")),
                "infoWindow", Add<InfoWindow>(window, "title", Text(window, ""), "smallDesc", Text(window, ""), "clickToExpandHint", Text(window, ""),
                    "leftArrow", Go("Left", window).AddComponent<RectTransform>(), "rightArrow", Go("Right", window).AddComponent<RectTransform>()),
                "traitTriggerUI", Add<TraitTriggerUI>(trait, "animationParent", trait.AddComponent<RectTransform>(), "image", Picture(trait), "textMeshProUGUI", Text(trait, "")),
                "tutorial", Add<TutorialPanel>(tutorial, "mandatoryAction", longClick));
        }

        /// <summary>
        /// The battle's input: TbInputManager with the PC and (inactive) mobile UI, its Battle actions bound to its handlers as the
        /// scene's PlayerInput events bind them, and a mouse.
        /// </summary>
        public InputActionMap AddInput()
        {
            // A new Mouse becomes Mouse.current for the Input System.
            Mouse.current = new Mouse();
            // TbInputManager gets the PC UI and an inactive plain UIManager as its other UI.
            var input = Add<TbInputManager>(Go("TbInputManager"), "uiInputPC", Ui, "uiInput", Go("UIManager", null, false).AddComponent<UIManager>());
            var battle = new InputActionMap("Battle");
            // Each action's performed event calls the TbInputManager method of the same name.
            // Delegate.CreateDelegate throws if no such method matches Action<CallbackContext>.
            foreach (var name in new[] { "SelectCharacter", "Select", "SelectTarget" })
                battle.AddAction(name).performed += (Action<InputAction.CallbackContext>)Delegate.CreateDelegate(typeof(Action<InputAction.CallbackContext>), input, name);
            // The map is enabled and returned so a test can raise its actions.
            battle.Enable();
            return battle;
        }

        /// <summary>
        /// The default melee attack has range 1, 2 damage and totalAttacks 1, with the alias Kick
        /// unless another is given.
        /// </summary>
        public static AttackActionTypeDedicated Melee(int damage = 2, string alias = "Kick") => new AttackActionTypeDedicated
        {
            attackActionType = AttackActionType.Melee, range = 1, damage = damage, alias = alias, totalAttacks = 1,
            animationUnitSetup = new AnimationUnitSetup()
        };

        /// <summary>
        /// The default ranged attack has range 4 and 3 damage, the values the ranged cover test
        /// counts with.
        /// </summary>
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

        /// <summary>Runs frames until the battle waits for the human: input allowed to the same unit for a second.</summary>
        public bool Settle(int maxFrames = 6000)
        {
            // unit and since persist across frames: they hold the last input-ready unit and the
            // time it was first seen.
            object unit = null;
            float since = 0;
            // Returns whatever EngineLoop.RunUntil reports after at most maxFrames frames.
            return EngineLoop.RunUntil(() =>
            {
                // While input is not allowed, now is null, so such a frame never counts as
                // settled.
                object now = Manager.IsInputAllowed ? Manager.GetUnitAction() : null;
                // The scene counts as settled only once the same unit has been ready for at least
                // one second of Time.time. For example, a unit ready from 2.0 on settles at the
                // first frame at 3.0 or later. A change of unit, or a frame without input,
                // restarts the clock.
                if (now != null && now == unit) return Time.time - since >= 1f;
                (unit, since) = (now, Time.time);
                return false;
            }, maxFrames);
        }

        /// <summary>A player's clicks on a tile in later frames: the first selects it, the second confirms.</summary>
        public void ClickTwice(Node node)
        {
            // A frame before, between and after the clicks puts each click in its own frame.
            // Settle then waits for input to be steady again.
            EngineLoop.Frame();
            Manager.OnNodeClick(node);
            EngineLoop.Frame();
            Manager.OnNodeClick(node);
            EngineLoop.Frame();
            Settle();
        }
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
            new AnimatorState("Walk", Clip("EmptyHandsWalk")),
            new AnimatorState("Hit-Default", Clip("HitDefault", (0.5f, "HitTarget"), (1f, "AnimationFinished")), "EmptyHands"),
            new AnimatorState("ReactToHit", Clip("EmptyHandsReact", (1f, "AnimationFinished")), "EmptyHands"),
            new AnimatorState("Resurrect", Clip("Resurrect", (1f, "AnimationFinished")), "EmptyHands"),
            new AnimatorState("Dead", Clip("Death", (1f, "OnDead"), (1f, "AnimationFinished"))))
        {
            // Only these four states are entered through a parameter; nothing in this list leads
            // into EmptyHands or Walk.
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

        /// <summary>
        /// Events carry only a time and a function name. For example, Hit-Default calls HitTarget
        /// at 0.5 and AnimationFinished at 1.
        /// </summary>
        private static AnimationClip Clip(string name, params (float time, string function)[] events) => new AnimationClip
        {
            name = name, events = events.Select(e => new AnimationEvent { time = e.time, functionName = e.function }).ToArray()
        };
    }
}
