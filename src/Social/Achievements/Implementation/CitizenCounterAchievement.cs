/*
 * Counts surviving civilians, those with healthPoints above 0, across two battles using the
 * Dialogue System Lua variable AliveCitizens. The first battle adds its survivors and writes the
 * sum back. The second adds its survivors locally and grants GoodSamaritan when the total equals
 * both arrays' lengths. For example, with 3 and 4 civilians and the variable at 0, 3 survivors
 * store 3, then 4 more give 7 == 7.
 */
using VeldeFen.Highwater.BattleSystem.Units;
using JetBrains.Annotations;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace VeldeFen.Highwater.Social.Achievements.Implementation
{
    public class CitizenCounterAchievement : MonoBehaviour
    {
        [SerializeField] private AIUnit[] civiliansFirstBattle;
        [SerializeField] private AIUnit[] civiliansSecondBattle;

        [UsedImplicitly]
        public void FirstBattleFinished()
        {
            int citizenCounter = DialogueLua.GetVariable("AliveCitizens").asInt;
            foreach (AIUnit civilian in civiliansFirstBattle)
            {
                if(civilian.healthPoints <= 0){continue;}
                citizenCounter++;
            }
            DialogueLua.SetVariable("AliveCitizens", citizenCounter);
        }
        
        [UsedImplicitly]
        public void SecondBattleFinished()
        {
            int citizenCounter = DialogueLua.GetVariable("AliveCitizens").asInt;
            foreach (AIUnit civilian in civiliansSecondBattle)
            {
                if(civilian.healthPoints <= 0){continue;}
                citizenCounter++;
            }

            // The second battle's sum is never written back to AliveCitizens.
            if (citizenCounter == civiliansFirstBattle.Length + civiliansSecondBattle.Length)
            {
                AchievementManager.Trigger(AchievementId.GoodSamaritan);
            }
        }
    }
}
