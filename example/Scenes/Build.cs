// The scenes the start can build, registered with the engine under the names the game loads them by.
using UnityEngine;

namespace Example.Scenes
{
    public static class Build
    {
        public static void RegisterScenes()
        {
            EngineLoop.RegisterScene("Splash", Splash.Build);
            EngineLoop.RegisterScene("MainMenu", MainMenu.Build);
            EngineLoop.RegisterScene("Chapter_00_IntroMessage", Chapter_00_IntroMessage.Build);
            EngineLoop.RegisterScene("Chapter_01_SunriseOverTheWasteland", Chapter_01_SunriseOverTheWasteland.Build);
        }
    }
}
