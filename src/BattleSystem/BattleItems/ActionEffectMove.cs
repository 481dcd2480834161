/*
 * A unit-targeted effect that adds a movement range trait on its first accepted INSTANT call and
 * then switches its own timing to PRE_TURN. Each later accepted PRE_TURN call takes one from
 * turnCount, and the trait is removed when the count reaches zero.
 */
using System.Collections;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class ActionEffectMove : ActionEffect
    {
        private readonly ITrait movementTrait;

        public ActionEffectMove(int movePoints,int turnCount)
        {
            this.turnCount = turnCount;
            effectType = ActionEffectType.UnitTarget;
            executionTime = ActionEffectExecutionTime.INSTANT;
            // One trait instance is kept so that the same object can be removed later.
            movementTrait = new MovementRangeTrait { movementBoost = movePoints };
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node)
        {
            if (turnCount <= 0)
            {
                yield break;
            }

            // A null unitTarget accepts any unit; otherwise only the target passes.
            if (executionTime != this.executionTime || (unit != unitTarget && unitTarget != null))
            {
                yield break;
            }

            yield return null;

            if (ShouldPreformOnApply())
            {
                unit.AddTemporaryTrait(movementTrait);
                // This timing switch stops a second INSTANT call from adding the trait again.
                this.executionTime = ActionEffectExecutionTime.PRE_TURN;
                yield break;
            }

            // With turnCount 1, the first PRE_TURN call after applying removes the trait.
            turnCount--;
            if (turnCount <= 0)
            {
                unit.RemoveTemporaryTrait(movementTrait);
            }
        }

        public override bool IsInstantWithDuration()
        {
            return true;
        }
    }
}
