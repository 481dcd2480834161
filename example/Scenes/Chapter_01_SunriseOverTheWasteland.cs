// The first chapter's level: LevelManager with its realtime manager and savers, and what their Awake and Start use
// (boat and its cameras, joysticks, the PC battle UI, the transition screen, the opening cinematic, the scene loader).
using Cinemachine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using VeldeFen.Highwater.Cameras;
using VeldeFen.Highwater.Cinematics;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.Game.Realtime.Boat;
using VeldeFen.Highwater.Game.Realtime.Locations;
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
        public const float OpeningSeconds = 60f;

        public static void Build()
        {
            Add<EventSystem>(Go("EventSystem"));
            var banks = MainMenu.EmptyBanks();
            var loader = Add<SceneLoader>(Go("SceneLoader"), "banksMap", banks);
            Add<CharactersPool>(Go("CharactersPool"));
            Add<LocationsPool>(Go("LocationsPool"));
            Add<DialogueSystemSaver>(Go("Dialogue Manager"), "_internalKeyValue", "dialogue");
            Add<ObservableSaver>(Go("Observables"), "_internalKeyValue", "observables");

            var cameras = Go("BoatCameras");
            var boatCameras = Add<BoatCameras>(cameras, "boatVirtualCamera", Add<CinemachineFreeLook>(Go("Boat Camera", cameras)),
                "boatReverseVirtualCamera", Add<CinemachineFreeLook>(Go("Boat Reverse Camera", cameras)));
            Go("Water").tag = "Water";
            var boatGo = Go("Boat");
            boatGo.AddComponent<Rigidbody>();
            Add<BoatEngine>(boatGo, "rudder", Go("Rudder", boatGo).transform);
            var boat = Add<BoatController>(boatGo, "cameraFocus", Go("CameraFocus", boatGo).transform);
            var leader = Go("Nikos");
            Add<PlayableCharacterController>(leader, "character", "Party/Nikos", "animator", leader.AddComponent<Animator>(),
                "navMeshAgent", leader.AddComponent<UnityEngine.AI.NavMeshAgent>());

            var joysticks = Go("Joysticks");
            var switcher = Add<JoystickControlSwitcher>(joysticks, "floatingJoystick", Add<FloatingJoystick>(Go("Floating", joysticks, false)),
                "cameraJoystick", Add<CameraJoystick>(Go("Camera", joysticks, false)));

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

            var levelGo = Go("LevelManager");
            var level = Add<LevelManager>(levelGo, "boat", boat, "boatCameras", boatCameras, "joystickControllSwitcher", switcher,
                "uiManagerPC", uiManagerPC, "banksMap", banks, "leadCharacterId", "Nikos");
            Add<LevelSaver>(levelGo, "_internalKeyValue", "level");
            Add<PartyStateSaver>(levelGo, "_internalKeyValue", "party");
            Add<RealtimeManager>(levelGo, "levelStartCinematic", openingPlayer, "transitionScreen", transition);
            ((SceneLoadEvent)typeof(LevelManager).GetField("sceneLoadEvent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(level)).AddListener(loader.LoadScene);
        }
    }
}
