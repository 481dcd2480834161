/*
 * A stun that alternates between two phases on its target unit. At PRE_TURN it disables the unit's
 * attack and switches to POST_TURN. At POST_TURN it reactivates the unit's TickSkinned trait,
 * switches back and uses one turn. Applying the stun deactivates TickSkinned, and units with
 * StunImmunity cannot receive it. Particles are spawned and hidden through base-class hooks, and a
 * memento stores the turn count for undo.
 */
using System;
using System.Collections;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.Sound;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.UndoSystem;
using VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class ActionEffectStun : ActionEffect, IOriginator<IMemento>
    {
        /// <summary>
        /// The particle instance created by ShowParticles; it is hidden or destroyed later.
        /// </summary>
        private GameObject stunEffect;

        private Guid _originatorId = Guid.Empty;
        
        public ActionEffectStun(int turnCount)
        {
            this.turnCount = turnCount;
            effectType = ActionEffectType.UnitTarget;
            executionTime = ActionEffectExecutionTime.PRE_TURN;
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime eventTime, IUnit unit, Node node)
        {
            if (turnCount <= 0)
            {
                yield break;
            }

            // An exact match is required, so a null unitTarget matches no unit.
            if (eventTime != executionTime || unit != unitTarget)
            {
                yield break;
            }

            yield return null;

            // With turnCount 1: PRE_TURN disables attack; POST_TURN waits 0.2 seconds, reactivates
            // TickSkinned and leaves 0, so later calls stop at the first guard.
            if (eventTime == ActionEffectExecutionTime.PRE_TURN)
            {
                unit.DisableAttack();
                executionTime = ActionEffectExecutionTime.POST_TURN;
            }
            else
            {
                if (turnCount == 1)
                   yield return  new WaitForSeconds(0.2f); // delay for wait any anmimation clip if we do not disable it lesss 0.1 second 
                SetTickSkinnedActivation(true);
                executionTime = ActionEffectExecutionTime.PRE_TURN;
                // Only the POST_TURN half uses a turn, so each stunned turn takes one full
                // PRE/POST pair.
                turnCount--;
            }
        }

        public override bool ShouldFocusBeforePerform(ActionEffectExecutionTime eventTime, IUnit unit, Node node)
        {
            // Asks for camera focus only before the final POST_TURN step, when the stun ends.
            return eventTime == ActionEffectExecutionTime.POST_TURN && turnCount == 1;
        }

        public override BuffID GetBuffID()
        {
            return BuffID.Stun;
        }

        protected override void ShowParticles()
        {
            stunEffect = UnityEngine.Object.Instantiate(VisualItemGenerator.Instance.GetParticle("Stun"));
            // Parented at local zero so the particle follows the target; unitTarget must be a Unit
            // here.
            stunEffect.transform.SetParent((unitTarget as Unit).transform);
            stunEffect.transform.localPosition = Vector3.zero;
            stunEffect.transform.localEulerAngles = Vector3.zero;

            ItemSoundPool.PlaySound("EffectStun", stunEffect.transform);
        }

        protected override void OnEffectDone()
        {
            // Unity's overloaded null check also catches a particle object that was already
            // destroyed.
            if (stunEffect != null && stunEffect.gameObject != null)
            {
                stunEffect.gameObject.SetActive(false);
            }
        }

        protected override bool CanBeApplied(IUnit unit)
        {
            // A null unit or a unit with StunImmunity cannot be stunned.
            return unit != null && unit.GetTraitByType<StunImmunity>() == null;
        }

        public Guid OriginatorId()
        {
            return _originatorId == Guid.Empty ? _originatorId = Guid.NewGuid() : _originatorId;
        }

        public IMemento CreateMemento()
        {
            return new ActionEffectStunMemento
            {
                TurnCount = turnCount,
            };
        }

        public void SetupFromMemento(IMemento memento)
        {
            if(memento is not ActionEffectStunMemento actionEffectBurnMemento) return;
            turnCount = actionEffectBurnMemento.TurnCount;
            // Restoring resets the count and destroys the particle rather than only hiding it.
            if (stunEffect != null)
                UnityEngine.Object.Destroy(stunEffect);
        }

        public override void ApplyToTarget(IUnit unit, Node node)
        {
            base.ApplyToTarget(unit, node);
            // SetTickSkinnedActivation reads unitTarget, not the unit argument, so it runs after
            // the base call.
            SetTickSkinnedActivation(false);
        }

        /// <summary>
        /// Does nothing if the target is not a Unit or has no TickSkinned trait.
        /// </summary>
        private void SetTickSkinnedActivation(bool isActive)
        {
            var unit = unitTarget as Unit;
            if (unit == null)
            {
                return;
            }

            var tickSkinned = unit.GetTraitByType<TickSkinned>() as TickSkinned;
            if (tickSkinned == null)
            {
                return;
            }

            if (isActive)
            {
                Debug.Log("Tick skinned activated");
                tickSkinned.Activate();
            }
            else
            {
                Debug.Log("Tick skinned deactivated");
                tickSkinned.Deactivate();  
            }
        }
    }
}
