/*
 * A one-use post-action effect that damages and stuns its bound target. TryToExecuteEffect returns
 * early when the effect is used up, in the wrong phase, aimed at another unit or facing a dead
 * unit. Otherwise it hands a damage callback to _onShooting and polls every 0.2 seconds until the
 * damage reaction clears _takeDamageInProgress.
 */
using System;
using System.Collections;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class TheLibrarianMarkEffect : ActionEffect
    {
        private readonly int _damage;
        private bool _takeDamageInProgress;
        /// <summary>
        /// Receives true with the damage callback, then false with null once the damage has landed;
        /// it must invoke the callback, or the coroutine keeps polling.
        /// </summary>
        private readonly Action<bool, Action> _onShooting;

        public TheLibrarianMarkEffect(int damage, Action<bool, Action> onShooting)
        {
            _damage = damage;
            _onShooting = onShooting;
            
            turnCount = 1;
            effectType = ActionEffectType.GlobalTarget;
            executionTime = ActionEffectExecutionTime.POST_ACTION;
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node)
        {
            Debug.Log("TheLibrarianMarkEffect tryToExecuteEffect");
            if (turnCount <= 0)
            {
                yield break;
            }

            if (executionTime != this.executionTime)
            {
                yield break;
            }

            // A null unitTarget lets the effect run on any unit passed in.
            if (unit != unitTarget && unitTarget != null)
            {
                yield break;
            }

            // A dead unit still uses up the single turn, so the effect does not try again.
            if (((Unit) unit).IsDead)
            {
                turnCount--;
                yield break;
            }

            _takeDamageInProgress = true;
            _onShooting.Invoke(_takeDamageInProgress, () =>
            {
                ((IAttackable) unit).TakeDamage(_damage, () =>
                {
                    _takeDamageInProgress = false;
                    _onShooting.Invoke(_takeDamageInProgress, null);
                    turnCount--;
                    if (((Unit) unit).IsDead)
                    {
                        return;
                    }

                    // The stun is applied only if the target survived the damage.
                    new ActionEffectStun(1).ApplyToTarget(unit, unit.currentNode);
                });
            });

            while (_takeDamageInProgress)
            {
                yield return new WaitForSeconds(0.2f);
            }

            yield return null;
        }

        public override BuffID GetBuffID()
        {
            return BuffID.RobotMark;
        }
    }
}
