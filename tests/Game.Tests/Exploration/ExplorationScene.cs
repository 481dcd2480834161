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

        public static T Add<T>(string name, Component parent = null, bool active = true) where T : Component
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent.transform, false);
            go.SetActive(active);
            return go.AddComponent<T>();
        }

        private static readonly List<Action> pendingFills = new List<Action>();

        /// <summary>
        /// Fills, once the scene's own objects exist, the references a scene file would hold and a test does not
        /// care about: a game component the scene already has is referenced, else one is created down to
        /// <paramref name="depth"/>; engine components get new children, strings "", lists empty, serializable
        /// classes new. Fields named in skip stay empty.
        /// </summary>
        public static T Fill<T>(T c, int depth = 1, params string[] skip) where T : Component
        {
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
            for (var t = target.GetType(); t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (skip.Contains(f.Name) || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    object value = f.GetValue(target);
                    if (value is Object o ? o != null : value != null) continue;
                    value = Create(f.FieldType, f.Name, parent, depth, nest);
                    if (value != null) f.SetValue(target, value);
                }
            }
        }

        private static bool IsGame(Type type) => type.Assembly.GetName().Name == "Game";

        private static object Create(Type type, string name, Transform parent, int depth, int nest)
        {
            if (type == typeof(string)) return "";
            if (type == typeof(GameObject)) return Child(name, parent);
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract)
                {
                    var concrete = type.Assembly.GetTypes().Where(x => type.IsAssignableFrom(x) && !x.IsAbstract).ToArray();
                    type = concrete.Length == 1 ? concrete[0] : concrete.FirstOrDefault(x => x.Name.EndsWith("UGUI")) ?? type;
                }
                if (type.IsAbstract) return null;
                if (!IsGame(type)) return type == typeof(Transform) || type == typeof(RectTransform) ? Child(name, parent).transform : Child(name, parent).AddComponent(type);
                var existing = ((IEnumerable)typeof(Object).GetMethod("FindObjectsOfType", new[] { typeof(bool) }).MakeGenericMethod(type).Invoke(null, new object[] { true })).Cast<Object>().FirstOrDefault();
                if (existing != null || depth <= 0) return existing;
                var c = Child(name, parent).AddComponent(type);
                FillFields(c, c.transform, depth - 1, Array.Empty<string>(), 0);
                return c;
            }
            if (typeof(Object).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.IsValueType || type.IsGenericType
                || !type.IsDefined(typeof(SerializableAttribute)) || type.GetConstructor(Type.EmptyTypes) == null || nest > 3) return null;
            object obj = Activator.CreateInstance(type);
            FillFields(obj, parent, 0, Array.Empty<string>(), nest + 1);
            return obj;
        }

        private static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>Registers a scene's builder, as the scene file the game loads by that name.</summary>
        public static void Register(string scene, Action build)
        {
            EngineLoop.RegisterScene(scene, () =>
            {
                pendingFills.Clear();
                build();
                pendingFills.ForEach(f => f());
                pendingFills.Clear();
            });
        }

        /// <summary>Registers the scene's builder and loads it, as the game loads a scene by name.</summary>
        public static void Load(string scene, Action build)
        {
            Register(scene, build);
            SceneManager.LoadScene(scene);
            EngineLoop.Frame();
        }

        /// <summary>The input asset the scene's PlayerInput holds, with the actions the handlers read.</summary>
        public static InputActionAsset InputActions()
        {
            var asset = ScriptableObject.CreateInstance<InputActionAsset>();
            var exploration = asset.AddActionMap("Exploration");
            exploration.AddAction("Move");
            exploration.AddAction("MoveGround");
            exploration.AddAction("Interact", InputActionType.Button);
            exploration.AddAction("Unstuck", InputActionType.Button);
            exploration.AddAction("Inventory", InputActionType.Button);
            exploration.AddAction("Map", InputActionType.Button);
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
            Example.Scenes.Build.RegisterScenes();
            SaveSystemValues.StoryType = StoryType.Main;
            SaveSystemValues.SetNotLoading();
            SceneManager.LoadScene("MainMenu");
            EngineLoop.Frame();
            Example.Player.Press("New Game");
            Xunit.Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Chapter_00_IntroMessage", 600), "New Game loads no first scene");
        }
    }

    /// <summary>A chapter level as its scene holds it: level manager, boat with driver, leader, a companion, a dock.</summary>
    public class Level
    {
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

        public const string LeaderId = CharacterId.NIKOS;
        public const string CompanionId = CharacterId.GEORGE;

        /// <summary>Builds the level into the scene being loaded; extra adds the job's own objects.</summary>
        public static Level Build(Action<Level> extra = null)
        {
            var l = new Level();
            l.Root = new GameObject("Level");
            new GameObject("Water") { tag = "Water" }.transform.position = new Vector3(0, 0, 0);
            new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            Add<SaveSystem>("Save System");
            Add<CharactersPool>("Characters Pool");
            Add<LocationsPool>("Locations Pool");
            new GameObject("Brain", typeof(CinemachineBrain));
            var dialogue = Add<DialogueSystemController>("Dialogue Manager");
            l.DialogueUi = ExplorationScene.Fill(Add<HWStandardDialogUI>("Dialogue UI"), 0);
            foreach (string speaker in new[] { "NPC", "PC" })
            {
                var bubble = Add<Bubble>(speaker + " Bubble", l.DialogueUi);
                bubble.subtitleText = Text(bubble);
                bubble.portraitName = Text(bubble);
                if (speaker == "NPC") l.DialogueUi.npcSubtitlePanel = bubble; else l.DialogueUi.pcSubtitlePanel = bubble;
            }
            var buttons = new List<StandardUIResponseButton>();
            for (int i = 0; i < 2; i++)
            {
                var button = Add<DialogResponseButton>("Response", l.DialogueUi);
                button.button = button.gameObject.AddComponent<Button>();
                button.label = Text(button);
                buttons.Add(button);
            }
            l.DialogueUi.responseButtons = buttons.ToArray();
            dialogue.dialogueUI = l.DialogueUi;
            Add<UnityEngine.EventSystems.EventSystem>("Event System");

            l.Radio = ExplorationScene.Fill(Add<RadioPlayer>("Radio"), 2);

            l.Boat = Add<BoatController>("Boat");
            var body = l.Boat.gameObject.AddComponent<Rigidbody>();
            body.mass = 1500;
            body.angularDrag = 1;
            l.Boat.gameObject.AddComponent<BoxCollider>().size = new Vector3(1.6f, 1, 5);
            l.Boat.transform.position = new Vector3(0, 0, 0);
            l.Engine = l.Boat.GetComponent<BoatEngine>();
            var rudder = Add<Transform>("Rudder", l.Boat);
            rudder.localPosition = new Vector3(0, -0.2f, -2);
            l.Engine.Set("rudder", rudder).Set("propeller", Add<Transform>("Propeller", l.Boat)).Set("maxPropellerRotationSpeed", 100f);
            ExplorationScene.Fill(l.Boat.gameObject.AddComponent<BoatSoundController>(), 0);
            l.Boat.seats = new List<Transform> { Add<Transform>("0", l.Boat), Add<Transform>("1", l.Boat), Add<Transform>("2", l.Boat) };
            ExplorationScene.Fill(l.Boat, 0);

            l.Leader = Character<PlayableCharacterController>(LeaderId, new Vector3(0, 0, 0));
            l.Leader.gameObject.AddComponent<Driver>();
            l.Companion = Character<CompanionCharacterController>(CompanionId, new Vector3(1, 0, 0));

            l.Dock = Add<Dock>("Dock");
            l.Dock.transform.position = new Vector3(0, 0, 20);
            l.Dock.Set("groundPosition", new Vector3(0, 0, 5)).Set("dockingBounds", new Bounds(new Vector3(0, 0, -5), new Vector3(10, 4, 10)))
                .Set("dockingBoundsGround", new Bounds(new Vector3(0, 0, 5), new Vector3(6, 4, 6))).Set("shouldSave", true);
            ExplorationScene.Fill(l.Dock, 0, "fastTravel", "cinematicOnUnDock");

            var exit = Add<LoadSceneArea>("Exit");
            exit.transform.position = new Vector3(0, 0, -200);
            exit.Set("dockingBounds", new Bounds(Vector3.zero, new Vector3(20, 4, 20))).Set("sceneToLoad", new GameScene { name = ExplorationScene.Chapter2 });
            ExplorationScene.Fill(exit, 0, "exitCinematic", "exitCamera");

            var cameras = Add<BoatCameras>("Boat Cameras");
            cameras.boatVirtualCamera = Add<CinemachineFreeLook>("Boat Camera", cameras);
            cameras.boatReverseVirtualCamera = Add<CinemachineFreeLook>("Boat Reverse Camera", cameras);
            cameras.Set("boatEngine", l.Engine).Set("boatCamera", cameras.boatVirtualCamera.gameObject.AddComponent<BoatCamera>())
                .Set("reverseBoatCamera", cameras.boatReverseVirtualCamera.gameObject.AddComponent<BoatCamera>());
            ExplorationScene.Fill(cameras, 1);

            var level = l.Root;
            l.Manager = level.AddComponent<LevelManager>();
            var transition = Add<TransitionScreen>("Transition", l.Manager);
            transition.gameObject.AddComponent<Image>();
            l.Hud = ExplorationScene.Fill(Add<RealtimeUIManager>("HUD", l.Manager), 2);
            var compass = Add<CompassUI>("Compass", l.Hud);
            compass.gameObject.AddComponent<Image>();
            compass.Set("markers", new List<Image> { Add<Image>("Marker", compass), Add<Image>("Marker", compass) });
            l.Hud.Set("compassUI", ExplorationScene.Fill(compass, 0));
            l.Hint = Add<Hint>("Hint", l.Hud).Set("messageText", Add<TMPro.TextMeshProUGUI>("Text", l.Hud));
            var hints = level.AddComponent<HintManager>().Set("_hint", l.Hint);
            l.Hud.Set("hintManager", hints);
            l.LevelSaver = level.AddComponent<LevelSaver>();
            level.AddComponent<PartyStateSaver>();
            var realtime = level.AddComponent<RealtimeManager>();
            realtime.Set("rtUiManager", l.Hud).Set("transitionScreen", transition).Set("putInBoat", true).Set("forbiddenFollowZones", new BoxCollider[0]);
            ExplorationScene.Fill(realtime, 1, "questmap", "levelStartCinematic");
            l.Bounds = Add<LevelBounds>("Level Bounds");
            var area = Add<DriveArea>("Drive Area", l.Bounds);
            area.Shape = AreaShape.Circle;
            area.Width = 100;
            l.Bounds.areas = new List<DriveArea> { area };
            var banks = ExplorationScene.FillAsset(ScriptableObject.CreateInstance<BanksMap>());

            var uiPc = ExplorationScene.Fill(Add<UIManagerPC>("UI PC", null, false), 2);
            ExplorationScene.Fill(Add<TutorialPanel>("Tutorial", uiPc).Set("mandatoryAction", Add<LongClickButton>("Action", uiPc).gameObject.AddComponent<Button>()), 0);
            var joystick = Add<FloatingJoystick>("Joystick");
            joystick.Set("background", Add<RectTransform>("Background", joystick));
            l.Observables = ExplorationScene.Fill(Add<ObservableInfoPanel>("Observable Panel"), 1, "dialogResponder", "inventoryUI");
            l.Observables.Set("levelManager", l.Manager);
            l.Collectables = ExplorationScene.FillAsset(ScriptableObject.CreateInstance<CollectablesIconData>());
            l.Manager.Set("weaponsData", ExplorationScene.FillAsset(ScriptableObject.CreateInstance<WeaponsCollectionMap>()))
                .Set("boostersData", ExplorationScene.FillAsset(ScriptableObject.CreateInstance<BoostersCollectionMap>()))
                .Set("attackActionsCollectionMap", ExplorationScene.FillAsset(ScriptableObject.CreateInstance<AttackActionsCollectionMap>()))
                .Set("collectablesIconData", l.Collectables).Set("observablePanel", l.Observables);
            l.Manager.Set("boat", l.Boat).Set("leadCharacterId", LeaderId).Set("partyCharacters", new List<string> { CompanionId })
                .Set("boatCameras", cameras).Set("levelBounds", l.Bounds).Set("banksMap", banks).Set("uiManagerPC", uiPc)
                .Set("loadSceneAreas", new List<LoadSceneArea> { exit });
            ExplorationScene.Fill(l.Manager, 2, "levelBounds", "uiManager", "uiManagerPC", "explorationCameraTriggers");

            var loader = Add<SceneLoader>("Scene Loader").Set("banksMap", banks).Set("simulateLoadDelay", false);
            ((SceneLoadEvent)l.Manager.Get("sceneLoadEvent")).AddListener(loader.LoadScene);

            l.Actions = ExplorationScene.InputActions();
            var input = Add<PlayerInput>("Input", l.Manager);
            input.actions = l.Actions;
            input.defaultActionMap = "Exploration";
            l.Map = Add<QuestMap>("Quest Map", null, false);
            l.Inventory = Add<InventoryUI>("Inventory", null, false);
            realtime.Set("questmap", l.Map);
            var inputManager = level.AddComponent<InputManager>().Set("input", input).Set("questMap", l.Map).Set("inventoryUI", l.Inventory);
            ExplorationScene.Fill(inputManager, 1, "input");
            var map = l.Actions.FindActionMap("Exploration");
            map["Move"].performed += inputManager.Move;
            map["Move"].canceled += inputManager.Move;
            map["MoveGround"].performed += inputManager.MoveGround;
            map["MoveGround"].canceled += inputManager.MoveGround;
            map["Interact"].performed += inputManager.Interact;
            map["Unstuck"].performed += inputManager.Unstuck;
            foreach (var actions in new[] { map, l.Actions.FindActionMap("UI") })
            {
                actions["Map"].performed += inputManager.OnMapPressed;
                actions["Inventory"].performed += inputManager.OnInventoryPressed;
            }
            extra?.Invoke(l);
            ExplorationScene.Fill(l.Map, 1);
            ExplorationScene.Fill(l.Inventory, 1);
            return l;
        }

        private static T Add<T>(string name, Component parent = null, bool active = true) where T : Component => ExplorationScene.Add<T>(name, parent, active);

        private static UITextField Text(Component parent) => new UITextField { textMeshProUGUI = Add<TMPro.TextMeshProUGUI>("Text", parent) };

        private static T Character<T>(string id, Vector3 position) where T : BaseCharacter
        {
            var go = new GameObject(id);
            go.transform.position = position;
            var agent = go.AddComponent<NavMeshAgent>();
            var animator = go.AddComponent<Animator>();
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<BoxCollider>();
            var c = go.AddComponent<T>();
            c.navMeshAgent = agent;
            c.animator = animator;
            c.Set("character", id);
            return c;
        }

        /// <summary>Loads the level as the scene of that name and runs its first frames.</summary>
        public static Level Load(string scene = ExplorationScene.Chapter1, Action<Level> extra = null)
        {
            Level l = null;
            ExplorationScene.Load(scene, () => l = Build(extra));
            EngineLoop.Run(10);
            return l;
        }

        /// <summary>Sails the boat into the dock's area and docks: the party is ashore.</summary>
        public void DockBoat()
        {
            Boat.transform.position = new Vector3(0, 0, 14);
            EngineLoop.Run(5);
            Press("Interact");
            EngineLoop.Run(5);
        }

        /// <summary>Walks the leader right along the shore until x reaches 9, where the tests put what he meets.</summary>
        public void WalkRight()
        {
            Action("MoveGround").Trigger(new Vector2(1, 0));
            EngineLoop.RunUntil(() => Leader.transform.position.x >= 9, 600);
            Action("MoveGround").Release();
            EngineLoop.Run(2);
        }

        /// <summary>The action of that name in the map the player's input has on.</summary>
        public InputAction Action(string name) => Actions.actionMaps.Select(m => m.FindAction(name)).FirstOrDefault(a => a != null && a.enabled) ?? Actions.FindAction(name);

        /// <summary>A player's press of a button action.</summary>
        public void Press(string name)
        {
            Action(name).Trigger(1f);
            Action(name).Release();
        }
    }
}
