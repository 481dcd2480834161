/*
 * A unit-targeted effect that, on its first accepted call, lowers the unit's move range and gives
 * it a melee damage bonus trait. It then switches its own timing to PRE_TURN and counts down one
 * turn per accepted call, removing the trait when the count reaches zero. For example, with
 * turnCount 2 the INSTANT call applies both changes, the first PRE_TURN call leaves 1, and the
 * second leaves 0 and removes the trait.
 */
using System.Collections;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class ActionEffectMeleeDamageWithMoveReduction : ActionEffect
    {
        /// <summary>
        /// Always zero or negative, because the constructor forces the sign.
        /// </summary>
        private readonly int _movePoints;
        private readonly ITrait _meleeBonusTrait;

        public ActionEffectMeleeDamageWithMoveReduction(int damage, int movePointsReduction,int turnCount)
        {
            this.turnCount = turnCount;
            effectType = ActionEffectType.UnitTarget;
            executionTime = ActionEffectExecutionTime.INSTANT;
            _meleeBonusTrait = new MeleeBonusTrait { bonusDamage = damage };
            // The sign of the argument is ignored, so both 3 and -3 are stored as -3.
            _movePoints = Mathf.Abs(movePointsReduction) * -1;
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit,
            Node node)
        {
            if (turnCount <= 0)
            {
                yield break;
            }

            // A null unitTarget lets any unit through; once it is set, only that unit passes.
            if (executionTime != this.executionTime || (unit != unitTarget && unitTarget != null))
            {
                yield break;
            }

            yield return null;

            if (ShouldPreformOnApply())
            {
                // After this, INSTANT calls fail the timing check, so the apply branch is not
                // reached again through INSTANT and later PRE_TURN calls do the countdown.
                this.executionTime = ActionEffectExecutionTime.PRE_TURN;
                unit.RangeReduction = _movePoints;
                unit.AddTemporaryTrait(_meleeBonusTrait);
                yield break;
            }

            turnCount--;
            if (turnCount <= 0)
            {
                unit.RemoveTemporaryTrait(_meleeBonusTrait);
            }
        }

        public override bool IsInstantWithDuration()
        {
            return true;
        }
    }
}
