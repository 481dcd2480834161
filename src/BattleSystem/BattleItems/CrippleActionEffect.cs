/*
 * Cripples a unit for turnCount turns. At PRE_TURN it disables the unit's movement and switches to
 * waiting for POST_TURN. At POST_TURN it lowers turnCount and switches back, so each count covers
 * one full turn. Calls for another unit, at the wrong time, or after the count is used up do
 * nothing.
 */
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class CrippleActionEffect : ActionEffect
    {
        public CrippleActionEffect(int turnCount)
        {
            this.turnCount = turnCount;
            effectType = ActionEffectType.UnitTarget;
            executionTime = ActionEffectExecutionTime.PRE_TURN;
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime eventTime, IUnit unit, Node node)
        {
            if(turnCount <= 0)
            {
                yield break;
            }
            if (eventTime != executionTime || unit != unitTarget)
            {
                yield break;
            }
            // Yielding one frame first means the effect always acts on a later frame than the one
            // that triggered it.
            yield return null;
            if (executionTime == ActionEffectExecutionTime.PRE_TURN)
            {
                unit.DisableMove();
                executionTime = ActionEffectExecutionTime.POST_TURN;
            }
            else
            {
                if (turnCount == 1)
                {
                    // A short pause happens only before the final expiry, which is the same case
                    // ShouldFocusBeforePerform reports.
                    yield return new WaitForSeconds(0.2f);                    
                }
                executionTime = ActionEffectExecutionTime.PRE_TURN;
                turnCount--;
            }
        }

        public override bool ShouldFocusBeforePerform(ActionEffectExecutionTime eventTime, IUnit unit, Node node)
        {
            if (eventTime == ActionEffectExecutionTime.POST_TURN && turnCount == 1)
            {
                return true;
            }
            return false;
        }

         public override BuffID GetBuffID() => BuffID.Cripple;
    }

}
