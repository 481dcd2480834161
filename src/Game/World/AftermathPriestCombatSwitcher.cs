/*
 * Chooses between two versions of a battle, depending on a Dialogue System Lua condition for the
 * priest's presence. ActivateBattles shows combat1 plus either the priest and the with-priest
 * combat or the without-priest combat. The trigger, initiate and finish methods then forward to
 * the matching TransitionManager. The condition is re-evaluated on every call, so if it changes
 * between calls, later steps address the other battle.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;

namespace VeldeFen.Highwater.Game.World
{
    public class AftermathPriestCombatSwitcher : MonoBehaviour
    {
        [SerializeField] private GameObject combat1;
        [SerializeField] private GameObject combatWithPriest;
        [SerializeField] private GameObject combatWithoutPriest;
        [SerializeField] private GameObject priest;

        [SerializeField] private TransitionManager transitionManagerWithPriest;
        [SerializeField] private TransitionManager transitionManagerWithoutPriest;

        [SerializeField] private UnityEvent onTriggerWithPriest;
        [SerializeField] private UnityEvent onTriggerWithoutPriest;

        /// <summary>
        /// Lua condition text set through the conditions wizard; Lua.IsTrue on it picks the branch
        /// in every method.
        /// </summary>
        [LuaConditionsWizard(false)]
        [SerializeField] string priestPresent = string.Empty;
        public void ActivateBattles()
        {
            this.combat1.gameObject.SetActive(true);
            if (Lua.IsTrue(priestPresent))
            {
                this.priest.gameObject.SetActive(true);
                this.combatWithPriest.gameObject.SetActive(true);
                this.combatWithoutPriest.gameObject.SetActive(false);
            }
            else
            {
                this.priest.gameObject.SetActive(false);
                this.combatWithPriest.gameObject.SetActive(false);
                this.combatWithoutPriest.gameObject.SetActive(true);
            }
        }

        public void TriggerActiveBattle()
        {
            if (Lua.IsTrue(priestPresent))
            {
                // The priest's visibility is set again here to match the condition at trigger
                // time. The event then runs before the transition starts.
                this.priest.SetActive(true);
                this.onTriggerWithPriest?.Invoke();
                this.transitionManagerWithPriest.TriggerStart();
            }
            else
            {
                this.priest.SetActive(false);
                this.onTriggerWithoutPriest?.Invoke();
                this.transitionManagerWithoutPriest.TriggerStart();
            }
        }

        public void InitiateActiveBattle()
        {
            if (Lua.IsTrue(priestPresent))
            {
                this.transitionManagerWithPriest.InitiateBattle();
            }
            else
            {
                this.transitionManagerWithoutPriest.InitiateBattle();
            }
        }

        public void FinishActiveBattle()
        {
            if (Lua.IsTrue(priestPresent))
            {
                this.transitionManagerWithPriest.FinishBattle();
            }
            else
            {
                this.transitionManagerWithoutPriest.FinishBattle();
            }
        }
    }
}
