/*
 * Runs the scene selector: it groups the scenes in build settings by chapter folder, creates one
 * button per scene and loads the one picked. A toggle switches a static battle-only mode. In that
 * mode only scenes with battles stay visible, and picking a scene lists its combats, each of which
 * loads the scene with TransitionManager told which battle to start. Next and previous navigation
 * walk the chapter lists in order and load through a SceneLoader. In the two test battle scenes
 * the selector hides itself.
 */
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Scenes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace VeldeFen.Highwater.UI
{
    public class SceneLoaderController : MonoBehaviour
    {
        /// <summary>
        /// Build paths must start with this prefix to be listed, and the next path segment becomes
        /// the chapter key.
        /// </summary>
        private const string SCENES_FOLDER = "Assets/Highwater/Scenes/";

        [SerializeField] private GameObject contentPanel;
        [SerializeField] private SceneListItemController listItemPrefab;
        [Space]
        [SerializeField] private Toggle toggle;
        [SerializeField] private BattleMap battleMap;

        /// <summary>
        /// Maps each chapter folder to its scene file names; PopulateList fills it once in Start.
        /// </summary>
        private Dictionary<string, List<string>> chapters = new();
        private List<SceneListItemController> itemList = new();
        private List<SceneListItemController> combatList = new();

        private int currentSceneIndex;
        private bool isLoadingScene;

        /// <summary>
        /// Static, so the mode survives scene loads; Start writes it back into the toggle and into
        /// TransitionManager.
        /// </summary>
        public static bool BATTLE_ONLY = false;
        [SerializeField] private GameObject combatListParent;

        void Start()
        {
            string currentscene = SceneManager.GetActiveScene().name;
            if (currentscene == "testBattleBoard" || currentscene == "BattleSetup")
            {
                gameObject.SetActive(false);
                return;
            }

            PopulateList();
            currentSceneIndex = SceneManager.GetActiveScene().buildIndex;

            if (toggle != null)
            {
                // Set without notification, so OnToggleSwitch is not triggered during setup.
                toggle.SetIsOnWithoutNotify(BATTLE_ONLY);
                TransitionManager.SHOULD_LOAD_BATTLE = BATTLE_ONLY;
                toggle.onValueChanged.AddListener(OnToggleSwitch);
            }
            RefreshList();
        }

        public void OnToggleSwitch(bool isOn)
        {
            BATTLE_ONLY = toggle.isOn;
            RefreshList();
        }

        void RefreshList()
        {
            if (BATTLE_ONLY)
            {
                // Battle-only mode hides scenes for which the battle map reports no battle.
                itemList.ForEach(p =>
                {
                    p.gameObject.SetActive(battleMap.HasBattle(p.SceneName));
                });
            }
            else
            {
                // With battle-only off, this only destroys existing combat buttons, because new
                // ones are built only in battle-only mode.
                PopulateCombatList("");
                itemList.ForEach(p =>
                {
                    p.gameObject.SetActive(true);
                });
            }
        }

        private void PopulateList()
        {
            chapters = GetScenes();

            foreach (var entry in chapters)
            {
                if (contentPanel != null && listItemPrefab != null)
                {
                    entry.Value.ForEach(scene =>
                    {
                        SceneListItemController buttonInstance =
                            Instantiate(listItemPrefab, transform);
                        buttonInstance.gameObject.SetActive(true);
                        // Each lambda captures its own chapter entry and scene name.
                        buttonInstance.SetupItem(scene, () => OnSceneSelected(entry, scene));
                        // Assigning the parent keeps the world transform, so the local scale is
                        // reset to one afterwards.
                        buttonInstance.gameObject.transform.parent = contentPanel.transform;
                        buttonInstance.gameObject.transform.localScale = Vector3.one;
                        itemList.Add(buttonInstance);
                    });
                }
            }
        }
        void PopulateCombatList(string sceneName)
        {
            combatList.ForEach(p =>
            {
                Destroy(p.gameObject);
            });
            combatList.Clear();

            if (BATTLE_ONLY)
            {
                List<string> combats = battleMap.GetBattleList(sceneName);
                for (int i = 0; i < combats.Count; i++)
                {
                    SceneListItemController buttonInstance = Instantiate(listItemPrefab, transform);
                    buttonInstance.gameObject.SetActive(true);
                    // Copied so each lambda captures its own index rather than the shared loop
                    // variable.
                    int selI = i;
                    buttonInstance.SetupItemCombat(sceneName, combats[i], () => OnCombatSelected(sceneName, selI));
                    buttonInstance.gameObject.transform.parent = combatListParent.transform;
                    buttonInstance.gameObject.transform.localScale = Vector3.one;
                    combatList.Add(buttonInstance);
                }
            }
        }

        public void OnCombatSelected(string scene, int combatIndex)
        {
            // Finds the first chapter whose list contains the scene, which is needed to rebuild
            // the load path.
            var pair = new KeyValuePair<string, List<string>>();
            foreach (var kv in chapters)
            {
                if (kv.Value.Contains(scene))
                {
                    pair = kv;
                    break;
                }
            }
            // combatIndex is a position in battleMap.GetBattleList(scene), the same list the
            // combat buttons were built from.
            OpenSpecificScene(pair, scene, combatIndex);
        }

        public void OnSceneSelected(KeyValuePair<string, List<string>> entry, string scene)
        {
            if (BATTLE_ONLY)
            {
                // In battle-only mode, picking a scene only lists its combats; the load happens
                // when a combat is clicked.
                PopulateCombatList(scene);
            }
            else
            {
                OpenSpecificScene(entry, scene);
            }
        }
        private void OpenSpecificScene(KeyValuePair<string, List<string>> entry, string scene, int battleIndex = 0)
        {
            // The flag and battle name tell the loaded scene whether to start a battle; normal
            // mode writes an empty name.
            TransitionManager.SHOULD_LOAD_BATTLE = BATTLE_ONLY;
            if (BATTLE_ONLY)
            {
                TransitionManager.pendingBattleName = battleMap.GetBattleList(scene)[battleIndex];
            }
            else
            {
                TransitionManager.pendingBattleName = "";
            }
            // Example: chapter "A" and scene "B.unity" load "Assets/Highwater/Scenes/A/B.unity".
            SceneManager.LoadScene(SCENES_FOLDER + entry.Key + "/" + scene);
        }

        private static Dictionary<string, List<string>> GetScenes()
        {
            Dictionary<string, List<string>> sceneDictionary = new Dictionary<string, List<string>>();
            for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
            {
                var scenePath = SceneUtility.GetScenePathByBuildIndex(i);
                if (scenePath.StartsWith(SCENES_FOLDER))
                {
                    // Example: "Assets/Highwater/Scenes/A/X/B.unity" becomes "A/X/B.unity" and is
                    // filed under chapter "A" as "B.unity"; paths with no folder after the prefix
                    // are skipped.
                    scenePath = scenePath.Remove(0, SCENES_FOLDER.Length);
                    if (scenePath.Contains("/"))
                    {
                        var sceneName = scenePath.Split('/');
                        List<string> scenes;
                        if (!sceneDictionary.TryGetValue(sceneName[0], out scenes))
                        {
                            scenes = new List<string>();
                            sceneDictionary[sceneName[0]] = scenes;
                        }
                        scenes.Add(sceneName[sceneName.Length - 1]);
                    }
                }
            }
            return sceneDictionary;
        }

        public void GoToNextScene()
        {
            // This finds the current scene's position among the chapter scene paths, in list order.
            var scenePaths = chapters.SelectMany(kv => kv.Value.Select(s => SCENES_FOLDER + kv.Key + "/" + s)).ToList();
            int position = scenePaths.IndexOf(SceneUtility.GetScenePathByBuildIndex(currentSceneIndex));
            // Stops when the current scene is not listed, is the last one, or a load is already
            // running.
            if (position < 0 || scenePaths.Count - 1 <= position || isLoadingScene)
                return;

            // Blocks further next or previous requests from this instance once a load starts.
            isLoadingScene = true;
            LoadScene(scenePaths[position + 1]);
        }

        public void GoToPrevScene()
        {
            var scenePaths = chapters.SelectMany(kv => kv.Value.Select(s => SCENES_FOLDER + kv.Key + "/" + s)).ToList();
            int position = scenePaths.IndexOf(SceneUtility.GetScenePathByBuildIndex(currentSceneIndex));
            // Position 0 (the first scene) and -1 (not found) have no previous scene.
            if (position <= 0 || isLoadingScene)
                return;

            isLoadingScene = true;
            LoadScene(scenePaths[position - 1]);
        }

        public void OpenSceneSelector()
        {
            LoadScene("Assets/Highwater/Scenes/SceneSelector.unity");
        }

        public void ForceOpenSceneSelector()
        {
            // Loads build index 0 synchronously, bypassing the SceneLoader and the loading guard.
            SceneManager.LoadScene(0);
        }

        private void LoadScene(string sceneName)
        {
            // The loader lives on a new GameObject, but its coroutine runs on this component, so
            // it stops if this object is destroyed or disabled.
            var sceneLoader = new GameObject().AddComponent<SceneLoader>();
            sceneLoader.SimulateLoadDelay = false;
            StartCoroutine(sceneLoader.LoadSceneAsync(sceneName));
        }
    }
}
