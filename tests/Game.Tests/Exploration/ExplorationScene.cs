/*
 * Test scenes are built in code the way the game's scene files hold them. `Register` hands a
 * builder to the engine's scene loading, and `Fill` queues reflection-based filling of serialized
 * fields that run after the builder, once every object it creates exists. `Level.Build` assembles
 * a chapter level: dialogue UI, radio, boat, leader and companion, dock, exit area, cameras, HUD,
 * managers and input wiring. `Level.Load` registers and loads the level under a scene name, and
 * the level's helpers then dock the boat, walk and press input actions.
 */
global using static VeldeFen.Highwater.Tests.Exploration.ExplorationScene;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cinemachine;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.Cameras;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.Game.Realtime;
using VeldeFen.Highwater.Game.Realtime.Boat;
using VeldeFen.Highwater.Game.Realtime.Docks;
using VeldeFen.Highwater.Game.Realtime.DriveArea;
using VeldeFen.Highwater.Game.Realtime.Locations;
using VeldeFen.Highwater.Inputs;
using VeldeFen.Highwater.Inputs.Joystick;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.Scenes;
using VeldeFen.Highwater.Sound.Banks;
using VeldeFen.Highwater.Sound.Radio;
using VeldeFen.Highwater.UI;
using VeldeFen.Highwater.UI.Dialog;
using VeldeFen.Highwater.UI.InventoryUI;
using VeldeFen.Highwater.UI.QuestUI;
using VeldeFen.Highwater.UI.HUD;
using VeldeFen.Highwater.UI.Tutorial;
using Object = UnityEngine.Object;

namespace VeldeFen.Highwater.Tests.Exploration
{
    /// <summary>
    /// Builds what the exploration scenes hold, the way the scene files set them up: objects with their
    /// serialized fields set, loaded through the engine's scene loading so Awake runs after the build.
    /// </summary>
    public static class ExplorationScene
    {
        public const string Chapter1 = "Chapter_01_SunriseOverTheWasteland";
        public const string Chapter2 = "Chapter_02_BrutalistPlayground";

        /// <summary>
        /// Fills queued by `Fill` during a scene build are run by `Register` after the build. This
        /// order lets a fill reuse components the build creates later. `FillAsset` does not queue;
        /// it fills at once.
        /// </summary>
        private static readonly List<Action> pendingFills = new List<Action>();

        /// <summary>
        /// Fills, once the scene's own objects exist, the references a scene file would hold and a test does not
        /// care about: a game component the scene already has is referenced, else one is created down to
        /// <paramref name="depth"/>; engine components get new children, strings "", lists empty, serializable
        /// classes new. Fields named in skip stay empty.
        /// </summary>
        public static T Fill<T>(T c, int depth = 1, params string[] skip) where T : Component
        {
            // The closure captures the component, depth and skip list. Nesting of plain objects
            // starts again at 0.
            pendingFills.Add(() => FillFields(c, c.transform, depth, skip, 0));
            return c;
        }

        /// <summary>Fills an asset's lists and strings as its file would.</summary>
        public static T FillAsset<T>(T asset)
        {
            FillFields(asset, null, 0, Array.Empty<string>(), 0);
            return asset;
        }

        private static void FillFields(object target, Transform parent, int depth, string[] skip, int nest)
        {
            // The loop walks from the most derived type upward and stops at types from the
            // engine's own assembly and at `object`. This covers only fields declared by game or
            // library classes, and each field once, through `DeclaredOnly`.
            for (var t = target.GetType(); t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // This follows the engine's serialization rule for fields. A field is skipped
                    // if it is named in the skip list, is readonly, is neither public nor
                    // `SerializeField`, or is marked `NonSerialized`.
                    if (skip.Contains(f.Name) || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    object value = f.GetValue(target);
                    // Engine objects are tested with their overloaded `!=`, so a destroyed
                    // reference counts as empty and is refilled. Value-type fields box to non-null
                    // and are always skipped.
                    if (value is Object o ? o != null : value != null) continue;
                    value = Create(f.FieldType, f.Name, parent, depth, nest);
                    // `Create` returns null for types it does not handle. Those fields keep their
                    // current value.
                    if (value != null) f.SetValue(target, value);
                }
            }
        }

        private static object Create(Type type, string name, Transform parent, int depth, int nest)
        {
            if (type == typeof(string)) return "";
            if (type == typeof(GameObject)) return Child(name, parent);
            // Arrays and `List<>` fields get empty collections, not elements.
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (typeof(Component).IsAssignableFrom(type))
            {
                // For an abstract component type, the code picks its only concrete subtype in the
                // same assembly. If there are several, it picks the one whose name ends in UGUI;
                // if there is none, the type stays abstract and nothing is created.
                if (type.IsAbstract)
                {
                    var concrete = type.Assembly.GetTypes().Where(x => type.IsAssignableFrom(x) && !x.IsAbstract).ToArray();
                    type = concrete.Length == 1 ? concrete[0] : concrete.FirstOrDefault(x => x.Name.EndsWith("UGUI")) ?? type;
                }
                if (type.IsAbstract) return null;
                // Components from outside the assembly named Game are always created new on a
                // child. A `Transform` or `RectTransform` cannot be added, so the new child's own
                // transform is returned.
                if (type.Assembly.GetName().Name != "Game") return type == typeof(Transform) || type == typeof(RectTransform) ? Child(name, parent).transform : Child(name, parent).AddComponent(type);
                // `FindObjectsOfType<T>(true)` is invoked through reflection with the runtime type
                // and includes inactive objects. The first one found is reused.
                var existing = ((IEnumerable)typeof(Object).GetMethod("FindObjectsOfType", new[] { typeof(bool) }).MakeGenericMethod(type).Invoke(null, new object[] { true })).Cast<Object>().FirstOrDefault();
                // At depth 0 or below, only an existing component is returned, and null leaves the
                // field empty. For example, `Fill(c, 1)` creates a missing game component once,
                // and that component's own fields can only reuse existing ones.
                if (existing != null || depth <= 0) return existing;
                var c = Child(name, parent).AddComponent(type);
                // A newly created component is filled at once with one less depth and no skip
                // list.
                FillFields(c, c.transform, depth - 1, Array.Empty<string>(), 0);
                return c;
            }
            // Plain classes are created only when they are non-generic, concrete, `Serializable`
            // and have a parameterless constructor. Nesting stops after four levels: nest runs 0
            // to 3, and a request at 4 returns null. This stops recursion on classes that contain
            // themselves.
            if (typeof(Object).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.IsValueType || type.IsGenericType
                || !type.IsDefined(typeof(SerializableAttribute)) || type.GetConstructor(Type.EmptyTypes) == null || nest > 3) return null;
            object obj = Activator.CreateInstance(type);
            // Depth 0 is passed on, so components inside plain objects only reuse existing ones.
            FillFields(obj, parent, 0, Array.Empty<string>(), nest + 1);
            return obj;
        }

        private static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            // Every helper child gets a `RectTransform`, so it can sit under UI parents.
            go.AddComponent<RectTransform>();
            // `worldPositionStays` is false, so the child keeps local values. A null parent leaves
            // it at the scene root.
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>Registers a scene's builder, as the scene file the game loads by that name.</summary>
        public static void Register(string scene, Action build)
        {
            EngineLoop.RegisterScene(scene, () =>
            {
                // The queue is cleared before the build, so only this build's `Fill` calls run. It
                // is cleared again after, so nothing carries into the next scene. The fills run
                // only after `build` returns.
                pendingFills.Clear();
                build();
                pendingFills.ForEach(f => f());
                pendingFills.Clear();
            });
        }

        /// <summary>The input asset the scene's PlayerInput holds, with the actions the handlers read.</summary>
        public static InputActionAsset InputActions()
        {
            // The actions have no bindings, and tests fire them by name. Move and MoveGround take
            // the default value type; the others are buttons.
            var asset = ScriptableObject.CreateInstance<InputActionAsset>();
            var exploration = asset.AddActionMap("Exploration");
            exploration.AddAction("Move");
            exploration.AddAction("MoveGround");
            // Inventory and Map exist in both the Exploration and UI maps, so `Level.Action` finds
            // whichever map is enabled.
            foreach (string button in new[] { "Interact", "Unstuck", "Inventory", "Map" }) exploration.AddAction(button, InputActionType.Button);
            var ui = asset.AddActionMap("UI");
            ui.AddAction("Inventory", InputActionType.Button);
            ui.AddAction("Map", InputActionType.Button);
            asset.AddActionMap("Cinematic").AddAction("Skip", InputActionType.Button);
            asset.AddActionMap("Dialog");
            asset.AddActionMap("Battle");
            asset.AddActionMap("TakePhoto").AddAction("TakePhoto", InputActionType.Button);
            return asset;
        }

        /// <summary>Starts a game of the main story as the player does: New Game in the start's main menu, up to its first scene.</summary>
        public static void NewGame()
        {
            // Scene builders are registered first, so that loading MainMenu and the intro scene
            // runs them.
            Example.Scenes.Build.RegisterScenes();
            SaveSystemValues.StoryType = StoryType.Main;
            SaveSystemValues.SetNotLoading();
            SceneManager.LoadScene("MainMenu");
            // One frame runs so the menu's objects are awake before the New Game press.
            EngineLoop.Frame();
            Example.Player.Press("New Game");
            // The test waits up to 600 frames for the intro scene and fails with the message if it
            // never becomes active.
            Xunit.Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Chapter_00_IntroMessage", 600), "New Game loads no first scene");
        }
    }

    /// <summary>A chapter level as its scene holds it: level manager, boat with driver, leader, a companion, a dock.</summary>
    public class Level
    {
        /// <summary>
        /// These are references kept for tests. Every one is set by `Build`, and `Map` and
        /// `Inventory` start inactive.
        /// </summary>
        public LevelManager Manager;
        public InputActionAsset Actions;
        public BoatController Boat;
        public BoatEngine Engine;
        public PlayableCharacterController Leader;
        public CompanionCharacterController Companion;
        public Dock Dock;
        public RealtimeUIManager Hud;
        public Hint Hint;
        public RadioPlayer Radio;
        public LevelSaver LevelSaver;
        public LevelBounds Bounds;
        public ObservableInfoPanel Observables;
        public HWStandardDialogUI DialogueUi;
        public QuestMap Map;
        public InventoryUI Inventory;
        public CollectablesIconData Collectables;
        public GameObject Root;

        /// <summary>
        /// The two character ids also name the character GameObjects and, in the dialogue test, the
        /// Dialogue System actors.
        /// </summary>
        public const string LeaderId = CharacterId.NIKOS;
        public const string CompanionId = CharacterId.GEORGE;

        /// <summary>Builds the level into the scene being loaded; extra adds the job's own objects.</summary>
        public static Level Build(Action<Level> extra = null)
        {
            var l = new Level();
            l.Root = new GameObject("Level");
            // The water and the main camera are found by tag, so only the tag is set.
            new GameObject("Water") { tag = "Water" };
            new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            Add<SaveSystem>(Go("Save System"));
            Add<CharactersPool>(Go("Characters Pool"));
            Add<LocationsPool>(Go("Locations Pool"));
            new GameObject("Brain", typeof(CinemachineBrain));
            var dialogue = Add<DialogueSystemController>(Go("Dialogue Manager"));
            var dialogueUi = Go("Dialogue UI");
            // Each bubble gets two text fields, for its subtitle and for its speaker name.
            Bubble Speaker(string speaker)
            {
                var go = Go(speaker + " Bubble", dialogueUi);
                return Add<Bubble>(go, "subtitleText", Text(go), "portraitName", Text(go));
            }
            StandardUIResponseButton Response()
            {
                var go = Go("Response", dialogueUi);
                return Add<DialogResponseButton>(go, "button", go.AddComponent<Button>(), "label", Text(go));
            }
            // The dialogue UI is filled at depth 0, so its other game-component fields only reuse
            // components already in the scene.
            l.DialogueUi = Fill(Add<HWStandardDialogUI>(dialogueUi, "npcSubtitlePanel", Speaker("NPC"), "pcSubtitlePanel", Speaker("PC"),
                "responseButtons", new[] { Response(), Response() }), 0);
            dialogue.dialogueUI = l.DialogueUi;
            Add<UnityEngine.EventSystems.EventSystem>(Go("Event System"));

            l.Radio = Fill(Add<RadioPlayer>(Go("Radio")), 2);

            var boat = Go("Boat");
            l.Boat = boat.AddComponent<BoatController>();
            var body = boat.AddComponent<Rigidbody>();
            body.mass = 1500;
            body.angularDrag = 1;
            boat.AddComponent<BoxCollider>().size = new Vector3(1.6f, 1, 5);
            var rudder = Go("Rudder", boat).transform;
            rudder.localPosition = new Vector3(0, -0.2f, -2);
            // `BoatEngine` is fetched, not added, so this line relies on it being on the boat once
            // `BoatController` is there. Rudder, propeller and maximum propeller speed are set by
            // field name.
            l.Engine = boat.GetComponent<BoatEngine>().Set("rudder", rudder).Set("propeller", Go("Propeller", boat).transform).Set("maxPropellerRotationSpeed", 100f);
            Fill(boat.AddComponent<BoatSoundController>(), 0);
            l.Boat.seats = new List<Transform> { Go("0", boat).transform, Go("1", boat).transform, Go("2", boat).transform };
            // `Fill` is deferred, so the seats set above and any field set later in `Build` are
            // kept as they are.
            Fill(l.Boat, 0);

            l.Leader = Character<PlayableCharacterController>(LeaderId, new Vector3(0, 0, 0));
            // Only the leader gets a `Driver`.
            l.Leader.gameObject.AddComponent<Driver>();
            l.Companion = Character<CompanionCharacterController>(CompanionId, new Vector3(1, 0, 0));

            // The dock skips fast travel and the undock cinematic, so they stay empty. `DockBoat`
            // moves the boat to z 14, close to this dock at z 20.
            l.Dock = Fill(Add<Dock>(Go("Dock"), "groundPosition", new Vector3(0, 0, 5), "dockingBounds", new Bounds(new Vector3(0, 0, -5), new Vector3(10, 4, 10)),
                "dockingBoundsGround", new Bounds(new Vector3(0, 0, 5), new Vector3(6, 4, 6)), "shouldSave", true), 0, "fastTravel", "cinematicOnUnDock");
            l.Dock.transform.position = new Vector3(0, 0, 20);

            // The exit area is placed 200 units behind the start and loads the second chapter. Its
            // cinematic and camera stay empty.
            var exit = Fill(Add<LoadSceneArea>(Go("Exit"), "dockingBounds", new Bounds(Vector3.zero, new Vector3(20, 4, 20)), "sceneToLoad", new GameScene { name = Chapter2 }),
                0, "exitCinematic", "exitCamera");
            exit.transform.position = new Vector3(0, 0, -200);

            var cameras = Add<BoatCameras>(Go("Boat Cameras"));
            var boatCamera = Go("Boat Camera", cameras.gameObject);
            var reverseCamera = Go("Boat Reverse Camera", cameras.gameObject);
            // Both free-look cameras and both boat cameras are given by name before the fill, so
            // the fill does not create them.
            Fill(cameras.Set("boatVirtualCamera", Add<CinemachineFreeLook>(boatCamera)).Set("boatReverseVirtualCamera", Add<CinemachineFreeLook>(reverseCamera))
                .Set("boatEngine", l.Engine).Set("boatCamera", Add<BoatCamera>(boatCamera)).Set("reverseBoatCamera", Add<BoatCamera>(reverseCamera)), 1);

            var level = l.Root;
            l.Manager = level.AddComponent<LevelManager>();
            var transition = Add<TransitionScreen>(Go("Transition", level));
            transition.gameObject.AddComponent<Image>();
            var hud = Go("HUD", level);
            l.Hud = Fill(Add<RealtimeUIManager>(hud), 2);
            var compass = Go("Compass", hud);
            compass.AddComponent<Image>();
            l.Hud.Set("compassUI", Fill(Add<CompassUI>(compass, "markers", new List<Image> { Add<Image>(Go("Marker", compass)), Add<Image>(Go("Marker", compass)) }), 0));
            l.Hint = Add<Hint>(Go("Hint", hud), "messageText", Add<TMPro.TextMeshProUGUI>(Go("Text", hud)));
            l.Hud.Set("hintManager", Add<HintManager>(level, "_hint", l.Hint));
            l.LevelSaver = level.AddComponent<LevelSaver>();
            level.AddComponent<PartyStateSaver>();
            // `questmap` is skipped here because the quest map is created further down and
            // assigned then. The level start cinematic stays empty.
            var realtime = Fill(Add<RealtimeManager>(level, "rtUiManager", l.Hud, "transitionScreen", transition, "putInBoat", true), 1, "questmap", "levelStartCinematic");
            var bounds = Go("Level Bounds");
            var area = Add<DriveArea>(Go("Drive Area", bounds));
            // The only drive area is a circle 100 wide, which holds the level bounds the boat may
            // use.
            area.Shape = AreaShape.Circle;
            area.Width = 100;
            l.Bounds = Add<LevelBounds>(bounds, "areas", new List<DriveArea> { area });
            var banks = FillAsset(ScriptableObject.CreateInstance<BanksMap>());

            // The PC UI manager is built inactive with a tutorial panel and a long-click action
            // button under it.
            var uiPc = Fill(Add<UIManagerPC>(Go("UI PC", null, false)), 2);
            var action = Go("Action", uiPc.gameObject);
            Add<LongClickButton>(action);
            Fill(Add<TutorialPanel>(Go("Tutorial", uiPc.gameObject), "mandatoryAction", action.AddComponent<Button>()), 0);
            var joystick = Go("Joystick");
            Add<FloatingJoystick>(joystick, "background", Go("Background", joystick).AddComponent<RectTransform>());
            l.Observables = Fill(Add<ObservableInfoPanel>(Go("Observable Panel"), "levelManager", l.Manager), 1, "dialogResponder", "inventoryUI");
            l.Collectables = FillAsset(ScriptableObject.CreateInstance<CollectablesIconData>());
            // The level manager's data assets are filled at once. Its references are set by name
            // before its own deferred fill, which leaves the skipped fields empty.
            l.Manager.Set("weaponsData", FillAsset(ScriptableObject.CreateInstance<WeaponsCollectionMap>()))
                .Set("boostersData", FillAsset(ScriptableObject.CreateInstance<BoostersCollectionMap>()))
                .Set("attackActionsCollectionMap", FillAsset(ScriptableObject.CreateInstance<AttackActionsCollectionMap>()))
                .Set("collectablesIconData", l.Collectables).Set("observablePanel", l.Observables)
                .Set("boat", l.Boat).Set("leadCharacterId", LeaderId).Set("partyCharacters", new List<string> { CompanionId })
                .Set("boatCameras", cameras).Set("levelBounds", l.Bounds).Set("banksMap", banks).Set("uiManagerPC", uiPc)
                .Set("loadSceneAreas", new List<LoadSceneArea> { exit });
            Fill(l.Manager, 2, "levelBounds", "uiManager", "uiManagerPC", "explorationCameraTriggers");

            // The scene loader gets the same banks map as the level manager and no simulated
            // delay. The level's scene load event is routed to it.
            var loader = Add<SceneLoader>(Go("Scene Loader"), "banksMap", banks, "simulateLoadDelay", false);
            ((SceneLoadEvent)l.Manager.Get("sceneLoadEvent")).AddListener(loader.LoadScene);

            l.Actions = InputActions();
            var input = Add<PlayerInput>(Go("Input", level));
            input.actions = l.Actions;
            // Exploration is the map the player's input starts with. `Level.Action` prefers
            // whichever map is enabled.
            input.defaultActionMap = "Exploration";
            l.Map = Add<QuestMap>(Go("Quest Map", null, false));
            l.Inventory = Add<InventoryUI>(Go("Inventory", null, false));
            realtime.Set("questmap", l.Map);
            var inputManager = Fill(Add<InputManager>(level, "input", input, "questMap", l.Map, "inventoryUI", l.Inventory), 1);
            var map = l.Actions.FindActionMap("Exploration");
            // Move and MoveGround are wired for both `performed` and `canceled`, so releasing the
            // action stops the movement. Interact and Unstuck fire only on `performed`.
            map["Move"].performed += inputManager.Move;
            map["Move"].canceled += inputManager.Move;
            map["MoveGround"].performed += inputManager.MoveGround;
            map["MoveGround"].canceled += inputManager.MoveGround;
            map["Interact"].performed += inputManager.Interact;
            map["Unstuck"].performed += inputManager.Unstuck;
            // Map and Inventory respond from both the Exploration and UI maps, so they can be
            // toggled open and closed.
            foreach (var actions in new[] { map, l.Actions.FindActionMap("UI") })
            {
                actions["Map"].performed += inputManager.OnMapPressed;
                actions["Inventory"].performed += inputManager.OnInventoryPressed;
            }
            // The job's extra objects are added after the whole level exists but before the quest
            // map and inventory fills are queued. All fills run only after `Build` returns.
            extra?.Invoke(l);
            Fill(l.Map, 1);
            Fill(l.Inventory, 1);
            return l;
        }

        /// <summary>
        /// `Text` wraps a new TextMeshPro text, on a child of the parent, in a `UITextField`.
        /// </summary>
        private static UITextField Text(GameObject parent) => new UITextField { textMeshProUGUI = Add<TMPro.TextMeshProUGUI>(Go("Text", parent)) };

        /// <summary>
        /// Each character gets a NavMeshAgent, an Animator, a kinematic Rigidbody and a collider,
        /// and its id is set on the controller by field name.
        /// </summary>
        private static T Character<T>(string id, Vector3 position) where T : BaseCharacter
        {
            var go = new GameObject(id);
            go.transform.position = position;
            var agent = go.AddComponent<NavMeshAgent>();
            var animator = go.AddComponent<Animator>();
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<BoxCollider>();
            return go.AddComponent<T>().Set("navMeshAgent", agent).Set("animator", animator).Set("character", id);
        }

        /// <summary>Loads the level as the scene of that name and runs its first frames.</summary>
        public static Level Load(string scene = Chapter1, Action<Level> extra = null)
        {
            Level l = null;
            // The builder runs during the scene load. The `l` returned is whatever that build
            // stored, and it is null if the load did not run the builder within these 11 frames.
            Register(scene, () => l = Build(extra));
            SceneManager.LoadScene(scene);
            EngineLoop.Run(11);
            return l;
        }

        /// <summary>Sails the boat into the dock's area and docks: the party is ashore.</summary>
        public void DockBoat()
        {
            // The boat is moved to z 14, near the dock at z 20, and left five frames to register
            // its position before Interact docks it.
            Boat.transform.position = new Vector3(0, 0, 14);
            EngineLoop.Run(5);
            Press("Interact");
            EngineLoop.Run(5);
        }

        /// <summary>Walks the leader right along the shore until x reaches 9, where the tests put what he meets.</summary>
        public void WalkRight()
        {
            Action("MoveGround").Trigger(new Vector2(1, 0));
            // The wait's result is not checked, so callers assert the position themselves if they
            // rely on it.
            EngineLoop.RunUntil(() => Leader.transform.position.x >= 9, 600);
            Action("MoveGround").Release();
            EngineLoop.Run(2);
        }

        /// <summary>The action of that name in the map the player's input has on.</summary>
        public InputAction Action(string name) => Actions.actionMaps.Select(m => m.FindAction(name)).FirstOrDefault(a => a != null && a.enabled) ?? Actions.FindAction(name);

        /// <summary>A player's press of a button action.</summary>
        public void Press(string name)
        {
            // Trigger and release happen in the same frame, so only handlers on `performed` react
            // to the press.
            Action(name).Trigger(1f);
            Action(name).Release();
        }
    }
}
