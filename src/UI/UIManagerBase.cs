/*
 * Base for battle UI managers: it passes trait and buff changes to the healthbars display, sends
 * focus positions through a static event, and lets subclasses supply tutorial targets and input
 * gating.
 */
using System;
using VeldeFen.Highwater.BattleSystem;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.UI.Tutorial;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using static VeldeFen.Highwater.UI.Tutorial.TutorialData;

namespace VeldeFen.Highwater.UI
{
    public abstract class UIManagerBase : MonoBehaviour, ITutorialElement
    {

        [SerializeField] protected Healthbars healthbars = null;

        protected BattleManager battleManager = null;

        public abstract GameObject GetTutorialTarget(TutorialElementIdentifier identifier);

        /// <summary>
        /// Static, so subscribers hear focus requests from every manager instance.
        /// </summary>
        public static event Action<Vector3> OnFocus;

        public void SetFocus(Vector3 position)
        {
            OnFocus?.Invoke(position);
        }

        protected void OnTraitChange(IUnit unit, ITrait trait, bool active)
        {
            // battleManager starts null, so a subclass must assign it before these handlers run.
            healthbars.UpdateTraitBuffData(unit, trait, active);
            healthbars.UpdateBuffData(battleManager.ActiveEffects);
        }

        protected void OnBuffChange(ActionEffectExecutionTime executionTime)
        {
            // The execution time is ignored, and every buff change refreshes all active effects.
            healthbars.UpdateBuffData(battleManager.ActiveEffects);
        }

        public virtual bool IsInputEnabled() => true;
    }
}
