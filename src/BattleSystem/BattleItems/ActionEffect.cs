/*
 * Implements the shared behaviour of battle effects that attach either to a grid node or to a
 * unit. ApplyToTarget reads effectType to choose what to record: the owner, the node or the
 * attacked unit. It then passes the effect to that target's applyEffect callback and subscribes to
 * node-entry and unit-death events. Later, the turn loop asks ShouldPreformEffect whether the
 * effect fires for a given execution time and target, and asks IsEffectDone when it may be
 * dropped. Subclasses supply TryToExecuteEffect and may override the hooks for applicability,
 * particles, node entry, death and completion.
 */
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public abstract class ActionEffect : IBuffEffect
    {
        /// <summary>
        /// Only the Owner* effect types set this; the other types clear it to null.
        /// </summary>
        protected IUnit unitOwner;
        /// <summary>
        /// At most one of unitTarget and nodeTarget is non-null after ApplyToTarget, and
        /// GetEffectPosition prefers the unit.
        /// </summary>
        protected IAttackable unitTarget;
        protected Node nodeTarget;
        /// <summary>
        /// The effect counts as active while this is above zero. ShouldPreformEffect refuses to
        /// fire, and IsEffectDone reports completion, once it reaches 0 or below.
        /// </summary>
        protected int turnCount;

        protected ActionEffectType effectType;
        protected ActionEffectExecutionTime executionTime;
        public IAttackable UnitTarget => unitTarget;

        public            abstract IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node);

        /// <summary>
        /// Sets the target fields for the current effectType and hands this effect to the node's or
        /// unit's applyEffect. The subscriptions after the switch depend on which field ended up
        /// set.
        /// </summary>
        public virtual void ApplyToTarget(IUnit unit, Node node)
        {
            switch (effectType)
            {
                case ActionEffectType.Ground:
                    // An invalid target is logged but not returned from, so execution carries on
                    // with the null values.
                    if (node == null)
                        Debug.LogError($" INVALID TARGET");

                    unitOwner = null;
                    nodeTarget = node;
                    unitTarget = null;
                    // This is the only branch that guards the node and its callback with
                    // null-conditionals.
                    node?.applyEffect?.Invoke(this);
                    break;

                case ActionEffectType.OwnerGround:
                    if (node == null || unit == null)
                        Debug.LogError($" INVALID TARGET");

                    unitOwner = unit;
                    nodeTarget = node;
                    unitTarget = null;
                    node.applyEffect(this);
                    break;

                case ActionEffectType.UnitTarget:
                    if (node == null || node.GetActiveObject() == null)
                        Debug.LogError($" INVALID TARGET");

                    unitOwner = null;
                    nodeTarget = null;
                    // The target is whatever active object stands on the node, cast to
                    // IAttackable, so it is null if that object is not attackable.
                    unitTarget = node.GetActiveObject() as IAttackable;
                    
                    // CanBeApplied defaults to true, and subclasses can refuse here to skip both
                    // applying the effect and showing particles.
                    if (CanBeApplied(unitTarget as Unit))
                    {
                        unitTarget.applyEffect(this);

                        ShowParticles();
                    }
                    
                    break;

                case ActionEffectType.OwnerUnitTarget:
                    if (unit == null || node == null || node.GetActiveObject() == null)
                        Debug.LogError($" INVALID TARGET");

                    unitOwner = unit;
                    nodeTarget = null;
                    unitTarget = node.GetActiveObject() as IAttackable;

                    unitTarget.applyEffect(this);
                    break;

                case ActionEffectType.GlobalTarget:
                    if (unit == null)
                        Debug.LogError($" INVALID TARGET");

                    unitOwner = null;
                    nodeTarget = null;
                    // For GlobalTarget the passed unit itself becomes the target, and the node
                    // argument is ignored.
                    unitTarget = unit;

                    unitTarget.applyEffect(this);
                    break;
            }

            // Node-bound effects listen for units entering their node; IsEffectDone removes this
            // handler.
            if(nodeTarget != null)
                nodeTarget.OnUnitReachedNode += OnUnitReachedNode;

            // Only concrete Unit targets expose onUnitDied, so an IAttackable that is not a Unit
            // gets no death subscription.
            if (unitTarget is Unit unitDead)
            {
                unitDead.onUnitDied += OnUnitDied;
            }
        }

        protected virtual void OnUnitReachedNode(Unit unit)
        {
        }

        protected virtual bool CanBeApplied(IUnit unit)
        {
            return true;
        }

        /// <summary>
        /// The base method unsubscribes itself, so overrides should call base or the handler stays
        /// attached to the dead unit.
        /// </summary>
        protected virtual void OnUnitDied(IUnit unit)
        {
            unit.onUnitDied -= OnUnitDied;
        }

        /// <summary>
        /// Fires only when the execution time matches and turns remain. It then compares the stored
        /// target with the node (for ground types) or the unit (for unit types) by reference. Any
        /// effectType not listed returns false.
        /// </summary>
        public bool ShouldPreformEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node)
        {
            if (this.executionTime != executionTime || turnCount <= 0)
                return false;

            switch (effectType)
            {
                case ActionEffectType.Ground:
                    return nodeTarget == node;
                case ActionEffectType.OwnerGround:
                    return nodeTarget == node;
                case ActionEffectType.UnitTarget:
                    return unitTarget == unit;
                case ActionEffectType.OwnerUnitTarget:
                    return unitTarget == unit;
                case ActionEffectType.GlobalTarget:
                    return unitTarget == unit;
            }

            return false;
        }
        
        public virtual bool ShouldFocusBeforePerform(ActionEffectExecutionTime eventTime, IUnit unit, Node node)
        {
            return true;
        }

        public bool ShouldPreformOnApply()
        {
            return executionTime == ActionEffectExecutionTime.INSTANT;
        }

        public virtual bool IsInstantWithDuration() => false;

        /// <summary>
        /// Has side effects: when turnCount is 0 or below, each call unsubscribes the node handler
        /// and runs OnEffectDone.
        /// </summary>
        public bool IsEffectDone()
        {
            var isDone = turnCount <= 0;
            if (isDone && nodeTarget != null)
                nodeTarget.OnUnitReachedNode -= OnUnitReachedNode;

            if (isDone)
                OnEffectDone();

            return isDone;
        }

        /// <summary>
        /// If the item lacks a VisuaItemObject, nothing happens; otherwise the effect is shown for
        /// 2 seconds of scaled game time and then hidden.
        /// </summary>
        protected IEnumerator ShowHitEffect(VisuaItemObject visualItem)
        {
            var visualItemObject = visualItem?.GetComponent<VisuaItemObject>();
            if (visualItemObject != null)
            {
                visualItemObject.EnableEffect(true);
                yield return new WaitForSeconds(2.0f);
                visualItemObject.EnableEffect(false);
            }
        }

        public IActiveObject GetTargetObject() => unitTarget as IActiveObject;
        
        public virtual BuffID GetBuffID()
        {
            return BuffID.None;
        }

        protected virtual void ShowParticles()
        {
        }

        protected virtual void OnEffectDone()
        {
        }

        /// <summary>
        /// Returns the unit's world position, falling back to the node's position and then to the
        /// origin.
        /// </summary>
        public Vector3 GetEffectPosition()
        {
            if (unitTarget != null)
                return GetTargetObject().WorldPos();

            if (nodeTarget != null)
                return nodeTarget.WorldPosition;

            return Vector3.zero;
        }
    }
}
