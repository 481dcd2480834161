// The intro message scene: FirstTimeMessage with its message, camera, text and skip label, and the scene loader it hands over with.
using System.Collections.Generic;
using Cinemachine;
using UnityEngine.EventSystems;
using VeldeFen.Highwater.Scenes;
using VeldeFen.Highwater.UI.HUD;
using VeldeFen.Highwater.UI.Messages;
using static Example.Scenes.Kit;

namespace Example.Scenes
{
    public static class Chapter_00_IntroMessage
    {
        public static void Build()
        {
            Add<EventSystem>(Go("EventSystem"));
            var loader = Add<SceneLoader>(Go("SceneLoader"), "banksMap", MainMenu.EmptyBanks());
            var canvas = Go("Canvas");
            var message = new MessageData { messageID = "intro_message_1", duration = 1f, messageCamera = Add<CinemachineVirtualCamera>(Go("Message Camera")) };
            Add<FirstTimeMessage>(Go("FirstTimeMessage"), "sceneLoader", loader, "loadingScreen", Go("LoadingScreen", canvas, false),
                "fadeInTime", 0.5f, "fadeOutTime", 0.5f, "pauseTime", 0.2f, "messageData", new List<MessageData> { message },
                "textMeshProUGUI", Text(canvas, ""), "skipLabel", Add<SkipLabel>(Go("SkipLabel", canvas, false)));
        }
    }
}
