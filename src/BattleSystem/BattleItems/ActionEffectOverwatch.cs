/*
 * An overwatch reaction that fires at PRE_ACTION for its target unit. If the owner is alive, it
 * strips the target's action points, plays a shoot animation on the owner and a react animation on
 * the target, and invokes onExecuted. The turn count drops on every trigger, even if the owner is
 * dead. While the owner lives and a visual item is set, it shows effects on both units and hides
 * the target-side effect one second later through a coroutine run on the owner.
 */
using System;
using System.Collections;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class ActionEffectOverwatch : ActionEffect
    {
        /// <summary>
        /// Cast to Unit when it is used, so it must be a Unit at runtime.
        /// </summary>
        private IUnit owner;
        private VisuaItemObject visualItem;
        private Action onExecuted;
        private GameObject stunVisualEffect;

        public ActionEffectOverwatch(int turnCount, IUnit owner, VisuaItemObject visualItem, Action onExecuted)
        {
            this.onExecuted = onExecuted;
            this.turnCount = turnCount;
            effectType = ActionEffectType.UnitTarget;
            executionTime = ActionEffectExecutionTime.PRE_ACTION;
            this.owner = owner;
            this.visualItem = visualItem;
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node)
        {
            if (turnCount > 0)
            {
                // An exact match is required, so a null unitTarget matches no real unit.
                if (executionTime == this.executionTime && unit == unitTarget)
                {
                    // Read before the frame wait, so the trigger is decided by the owner's state
                    // at the moment the event arrives.
                    var isOwnerDead = ((Unit)owner).IsDead;
                    yield return null;

                    
                    if (!isOwnerDead)
                    {
                        (unit as Unit).RemoveActionPoints();
                        
                        owner.GetAnimationController()
                            .OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.CameraTakeShoot));
                        owner.GetAnimationController().HitActionDefault();
                        
                        // The react clip is skipped while the target is already in the default hit
                        // state, so a hit animation that is already playing is not restarted.
                        if (!unit.GetAnimationController().IsInState(AnimatorParameters.States.IN_DEFAULT_HIT))
                        {
                            unit.GetAnimationController()
                                .OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.CameraReact));
                            unit.GetAnimationController().HitActionDefault();
                        }
                        
                        onExecuted?.Invoke();
                    }
                    
                    // The count drops even when the owner is dead, so the effect still runs out.
                    turnCount--;
                    
                    if(visualItem == null || isOwnerDead)
                        yield break;

                    visualItem.EnableEffect(true, false, 1, (owner as Unit).transform);
                    // Only the target-side effect handle is stored, because it is the only one
                    // DisableStunEffect hides.
                    stunVisualEffect = visualItem.EnableEffect(true, false, 2, (unit as Unit).transform);
                    (owner as Unit).StartCoroutine(DisableStunEffect());
                }
            }
        }

        /// <summary>
        /// Runs on the owner's MonoBehaviour and waits one second of scaled time before hiding the
        /// stored effect.
        /// </summary>
        IEnumerator DisableStunEffect()
        {
            yield return new WaitForSeconds(1);
            stunVisualEffect.gameObject.SetActive(false);
        }

        public override BuffID GetBuffID()
        {
            return BuffID.Overwatch;
        }
    }
}
