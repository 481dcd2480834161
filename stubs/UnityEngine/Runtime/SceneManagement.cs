// Stand-in for UnityEngine.SceneManagement: scenes loaded by name or build index through the host's builders.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly int handle;
        internal Scene(int handle) { this.handle = handle; }

        private SceneManager.SceneData Data => SceneManager.scenes.TryGetValue(handle, out var d) ? d : null;

        public string name => Data?.name;
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data != null;

        internal GameObject[] Roots()
        {
            int h = handle;
            return EngineLoop.objects.Where(g => !g.isDestroyed && g.tr.parentT == null && g.sceneHandle == h).ToArray();
        }
    }

    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public string name;
            public int buildIndex;
        }

        internal const int dontDestroyHandle = 1;
        internal static readonly Dictionary<int, SceneData> scenes = new Dictionary<int, SceneData>();
        internal static int activeHandle;
        private static int nextHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() => Init();

        internal static void Init()
        {
            scenes.Clear();
            scenes[dontDestroyHandle] = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1 };
            nextHandle = 2;
            activeHandle = NewScene("");
        }

        private static int NewScene(string nameOrPath)
        {
            int index = EngineLoop.SceneNames.IndexOf(nameOrPath);
            for (int i = 0; index < 0 && i < EngineLoop.SceneNames.Count; i++)
            {
                if (Path.GetFileNameWithoutExtension(EngineLoop.SceneNames[i]) == nameOrPath) index = i;
            }
            scenes[nextHandle] = new SceneData { name = Path.GetFileNameWithoutExtension(nameOrPath), buildIndex = index };
            return nextHandle++;
        }

        public static int sceneCountInBuildSettings => EngineLoop.SceneNames.Count;

        public static Scene GetActiveScene() => new Scene(activeHandle);

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);
        public static void LoadScene(int sceneBuildIndex) => LoadSceneAsync(EngineLoop.SceneNames[sceneBuildIndex]);

        /// <summary>
        /// Unity logs an error and loads nothing for a scene name missing from the build settings,
        /// but this stub still destroys the current scenes and makes a new one with buildIndex -1,
        /// built only if a builder matches the name.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation { run = () => Load(sceneName) };
            EngineLoop.operations.Add(op);
            return op;
        }

        private static void Load(string sceneName)
        {
            foreach (var h in scenes.Keys.ToArray())
            {
                if (h == dontDestroyHandle) continue;
                foreach (var go in new Scene(h).Roots()) EngineLoop.DestroyNow(go);
                // Unity raises SceneManager.sceneUnloaded for each scene it unloads, but this stub
                // has no such event and drops the scene silently.
                scenes.Remove(h);
            }
            activeHandle = NewScene(sceneName);
            if (!EngineLoop.builders.TryGetValue(sceneName, out var build))
            {
                EngineLoop.builders.TryGetValue(scenes[activeHandle].name, out build);
            }
            EngineLoop.BeginDefer();
            try
            {
                build?.Invoke();
            }
            finally
            {
                EngineLoop.EndDefer();
            }
            Time.levelLoadD = Time.timeD;
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) =>
            buildIndex >= 0 && buildIndex < EngineLoop.SceneNames.Count ? EngineLoop.SceneNames[buildIndex] : "";
    }
}
