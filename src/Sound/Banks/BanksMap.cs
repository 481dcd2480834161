using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace VeldeFen.Highwater.Sound.Banks
{
    /// <summary>
    /// Asset mapping scene names to the FMOD banks each scene needs.
    /// </summary>
    [CreateAssetMenu(fileName = "Banks Map", menuName = "Quatevia Tools/Banks Map", order = 0)]
    public class BanksMap : ScriptableObject
    {
        [System.Serializable]
        public class SceneBanks
        {
            [SerializeField] private string sceneName;

            public string SceneName => sceneName;

            public List<string> Banks => banks;

            [SerializeField, BankRef] private List<string> banks = new List<string>();
        }

        [SerializeField] private List<SceneBanks> map;

        /// <summary>
        /// Gets the banks needed for looking for a scene 
        /// </summary>
        /// <param name="scene">Scene to look for</param>
        /// <returns></returns>
        public SceneBanks GetBanksForScene(string scene)
        {
            // Exact, case-sensitive name match; returns null when the scene is absent.
            return map.Find(p => p.SceneName == scene);
        }

        /// <summary>
        /// Looks for the banks that aren't used in a given scene
        /// </summary>
        /// <param name="sceneName">Scene name whose banks that will protect</param>
        /// <returns>An Enumerable of banks that are not the ones that the given scene</returns>
        public IEnumerable<string> GetUnusedBanks(string sceneName)
        {
            List<string> unused = new List<string>();
            // An unmapped scene protects nothing, so every mapped bank counts as unused.
            List<string> banks = GetBanksForScene(sceneName)?.Banks ?? new List<string>();

            foreach (SceneBanks p in map)
            {
                if (p.SceneName == sceneName) { continue; }

                foreach (string bank in p.Banks)
                {
                    if (banks.Contains(bank)) continue;

                    // A bank shared by two other scenes is added twice; unloading checks whether
                    // it is loaded first.
                    unused.Add(bank);
                }
            }

            return unused;
        }
    }
}
