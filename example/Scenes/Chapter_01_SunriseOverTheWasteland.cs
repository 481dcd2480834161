// The first chapter's level: LevelManager with its realtime manager, savers and input manager, and what their Awake and
// Start use (camera, leader, boat and its cameras, joysticks, the PC battle UI, the transition screen, the opening cinematic, the
// pause menu, the scene loader).
using Cinemachine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using VeldeFen.Highwater.Cameras;
using VeldeFen.Highwater.Cinematics;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.Game.Realtime.Boat;
using VeldeFen.Highwater.Game.Realtime.Locations;
using VeldeFen.Highwater.Inputs;
using VeldeFen.Highwater.Inputs.Joystick;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.Scenes;
using VeldeFen.Highwater.UI;
using VeldeFen.Highwater.UI.HUD;
using VeldeFen.Highwater.UI.Tutorial;
using static Example.Scenes.Kit;

namespace Example.Scenes
{
    public static class Chapter_01_SunriseOverTheWasteland
    {
        public const float OpeningSeconds = 4f;

        /// <summary>The level's input actions, one map per game state (the actions this level's run uses).</summary>
        public static InputActionAsset Actions()
        {
            var asset = ScriptableObject.CreateInstance<InputActionAsset>();
            asset.AddActionMap("Exploration").AddAction("Pause", InputActionType.Button, "<Keyboard>/escape");
            asset.AddActionMap("UI").AddAction("Cancel", InputActionType.Button, "<Keyboard>/escape");
            foreach (var map in new[] { "Cinematic", "Dialog", "Battle", "TakePhoto" }) asset.AddActionMap(map);
            return asset;
        }

        public static void Build()
        {
            Add<EventSystem>(Go("EventSystem"));
            var banks = MainMenu.EmptyBanks();
            var loader = Add<SceneLoader>(Go("SceneLoader"), "banksMap", banks);
            Add<CharactersPool>(Go("CharactersPool"));
            Add<LocationsPool>(Go("LocationsPool"));
            Add<DialogueSystemSaver>(Go("Dialogue Manager"), "_internalKeyValue", "dialogue");
            Add<ObservableSaver>(Go("Observables"), "_internalKeyValue", "observables");

            var mainCamera = Go("Main Camera");
            mainCamera.tag = "MainCamera";
            mainCamera.AddComponent<Camera>();
            mainCamera.AddComponent<CinemachineBrain>();
            Go("Water").tag = "Water";
            var boatGo = Go("Boat");
            boatGo.AddComponent<Rigidbody>();
            var engine = Add<BoatEngine>(boatGo, "rudder", Go("Rudder", boatGo).transform);
            var boat = Add<BoatController>(boatGo, "cameraFocus", Go("CameraFocus", boatGo).transform);
            var cameras = Go("BoatCameras");
            var forward = Go("Boat Camera", cameras);
            var reverse = Go("Boat Reverse Camera", cameras);
            var boatCameras = Add<BoatCameras>(cameras, "boatVirtualCamera", Add<CinemachineFreeLook>(forward), "boatReverseVirtualCamera",
                Add<CinemachineFreeLook>(reverse), "boatCamera", Add<BoatCamera>(forward), "reverseBoatCamera", Add<BoatCamera>(reverse), "boatEngine", engine);
            var leader = Go("Nikos");
            Add<PlayableCharacterController>(leader, "character", "Party/Nikos", "animator", leader.AddComponent<Animator>(),
                "navMeshAgent", leader.AddComponent<UnityEngine.AI.NavMeshAgent>());

            var joysticks = Go("Joysticks");
            var floating = Go("Floating", joysticks, false);
            var camera = Go("Camera", joysticks, false);
            var switcher = Add<JoystickControlSwitcher>(joysticks, "floatingJoystick", Add<FloatingJoystick>(floating), "cameraJoystick", Add<CameraJoystick>(camera));

            var ui = Go("UI");
            var pcUi = Go("UIManagerPC", ui, false);
            var parts = Go("Parts", pcUi, false);
            var uiManagerPC = Add<UIManagerPC>(pcUi, "localization", MainMenu.Languages(), "unitActionPanel", Go("UnitActionPanel", parts),
                "infoWindow", Add<InfoWindow>(Go("InfoWindow", parts)), "changeTurnIndicator", Add<ChangeTurnIndicator>(Go("TurnIndicator", parts)),
                "propTriggers", Add<PropTriggers>(Go("PropTriggers", parts)), "tutorial", Add<TutorialPanel>(Go("Tutorial", parts)));
            var screen = Go("TransitionScreen", ui);
            screen.AddComponent<Image>();
            var transition = screen.AddComponent<TransitionScreen>();

            var opening = ScriptableObject.CreateInstance<TimelineAsset>();
            opening.durationMode = TimelineAsset.DurationMode.FixedLength;
            opening.fixedDuration = OpeningSeconds;
            var cinematic = Go("Opening Cinematic");
            cinematic.AddComponent<PlayableDirector>().playableAsset = opening;
            var openingPlayer = Add<CinematicPlayer>(cinematic, "director", cinematic.GetComponent<PlayableDirector>());

            var pause = Go("PauseMenu", ui, false);
            var pauseConfirm = Go("ConfirmationPanel", ui, false);
            var confirm = Add<ConfirmationPanel>(pauseConfirm);
            Button(pauseConfirm, "Yes", confirm.Confirm);
            Button(pauseConfirm, "No", confirm.OnCancelPressed);
            var godMode = Go("God Mode", pause);
            Text(godMode, "God Mode");
            var menu = Add<IngameMenu>(pause, "loadingScreen", Go("LoadingScreen", ui, false), "godModeButton", godMode.AddComponent<Toggle>(),
                "restartButton", Go("Restart", pause).AddComponent<RectTransform>(), "collectablesButton", Button(pause, "Collectables", null),
                "confirmationPanel", confirm);
            godMode.GetComponent<Toggle>().onValueChanged.AddListener(menu.CheckGodMode);
            Button(pause, "Resume", menu.Close);
            Button(pause, "Main Menu", menu.LoadMainMenu);

            var loadScene = new SceneLoadEvent();
            loadScene.AddListener(loader.LoadScene);
            var levelGo = Go("LevelManager");
            Add<LevelManager>(levelGo, "boat", boat, "boatCameras", boatCameras, "joystickControllSwitcher", switcher,
                "uiManagerPC", uiManagerPC, "banksMap", banks, "leadCharacterId", "Nikos", "sceneLoadEvent", loadScene);
            Add<LevelSaver>(levelGo, "_internalKeyValue", "level");
            Add<PartyStateSaver>(levelGo, "_internalKeyValue", "party");
            Add<RealtimeManager>(levelGo, "levelStartCinematic", openingPlayer, "transitionScreen", transition);
            var input = Actions();
            var player = Add<PlayerInput>(levelGo, "m_Actions", input, "m_DefaultActionMap", "Exploration");
            var inputManager = Add<InputManager>(levelGo, "inputBoatController", Add<JoystickBoatInputController>(floating),
                "inputCameraController", Add<JoystickBoatInputController>(camera), "inGameMenu", menu, "input", player);
            input["Exploration/Pause"].performed += inputManager.Pause;
            input["UI/Cancel"].performed += inputManager.OnCancelPressed;
        }
    }
}
