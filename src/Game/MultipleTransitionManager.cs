/*
 * Keeps parallel lists of battle objects and transition managers that share one battle index.
 * SetBattle picks that index, either from the given number or from a dialogue variable, and shows
 * only that battle; the Initiate methods then show and start the matching transition manager. When
 * the scene loads with a battle pending, Start reads the index from the dialogue variable and
 * activates that manager at once.
 */
using VeldeFen.Highwater.Game;
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace VeldeFen.Highwater.Game
{
    public class MultipleTransitionManager : MonoBehaviour
    {
        /// <summary>
        /// Indexed by the same battleID as battles, so the two lists must line up entry for entry.
        /// </summary>
        [SerializeField] private List<TransitionManager> transitionManagers;
        [SerializeField] private List<GameObject> battles;

        int battleID;
        void Start()
        {
            if (TransitionManager.SHOULD_LOAD_BATTLE)
            {
                ClearBattleData();
            }
        }

        public void SetBattle(int option)
        {
            battleID = option;
            battles.ForEach(p => p.SetActive(false));
            
            battles[battleID].SetActive(true);
        }

        public void SetBattle()
        {
            battleID = DialogueLua.GetVariable("Chapter_06_SelectedEnemy").asInt;
            battles.ForEach(p => p.gameObject.SetActive(false));
            battles[battleID].gameObject.SetActive(true);
        }

        public void InitiateBattle()
        {
            // Relies on battleID having been set by a SetBattle call; until then it is 0, the
            // first entry.
            transitionManagers.ForEach(tm => tm.gameObject.SetActive(false));
            transitionManagers[battleID].gameObject.SetActive(true);
            transitionManagers[battleID].InitiateBattle();
        }

        public void InitiateBattleAndSave()
        {
            transitionManagers.ForEach(tm => tm.gameObject.SetActive(false));
            transitionManagers[battleID].gameObject.SetActive(true);
            transitionManagers[battleID].InitiateBattleAndSave();
        }

        public void ClearBattleData()
        {
            SetBattle();
            StartBattleInstant();
        }

        public void StartBattleInstant()
        {
            transitionManagers[battleID].gameObject.SetActive(true);
        }
    }
}
