/*
 * Static helpers that manage FMOD banks per scene using a BanksMap. They start loading a scene's
 * missing banks with sample data, wait for loading to finish, and unload banks listed for other
 * scenes that the given scene does not use.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace VeldeFen.Highwater.Sound.Banks
{
    public static class AudioResourceManager
    {
        public static void StartLoadingBanks(string sceneName, BanksMap banksMap)
        {
            BanksMap.SceneBanks sceneBanks = banksMap.GetBanksForScene(sceneName);
            
            // A scene with no map entry loads no banks.
            if (sceneBanks == null) {return;}
            foreach (string banksFile in sceneBanks.Banks)
            {
                if (RuntimeManager.HasBankLoaded(banksFile)) continue;
                // The true argument also loads the bank's sample data, which WaitForBanksToLoad
                // waits on afterwards.
                RuntimeManager.LoadBank(banksFile, true);
            }
        }

        public static IEnumerator WaitForBanksToLoad()
        {
            // Waits on all banks FMOD is loading, not only this scene's, and then on their sample
            // data.
            while (!RuntimeManager.HaveAllBanksLoaded)
            {
                yield return null;
            }

            while (RuntimeManager.AnySampleDataLoading())
            {
                yield return null;
            }
        }
        
        public static void UnloadUnusedBanks(string sceneName, BanksMap banksMap)
        {
            IEnumerable<string> banksToUnload = banksMap.GetUnusedBanks(sceneName);
            foreach (string banksFile in banksToUnload)
            {
                // Banks that are not loaded are skipped, including names repeated in the unused
                // list.
                if (!RuntimeManager.HasBankLoaded(banksFile)) continue;
                
                RuntimeManager.UnloadBank(banksFile);
            }
        }
    }
}
