/*
 * Default chain: a ranged unit standing next to an enemy first steps away with the zone-of-control
 * move. Otherwise it attacks when the default check finds a target, moves when it still can, and
 * finishes with DoneResult.
 */
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.AI.Queries;
using VeldeFen.Highwater.BattleSystem.AI.Results;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class DefaultAITree : BasicTree
    {
        public override void Build(AIUnit client)
        {
            var zocMoveResult = new MoveResultRangeZOC();
            var moveResult = new MoveResult();
            var attackResult = new DefaultAttackResult();
            var doneResult = new DoneResult();
            var canMoveCheck = new CanMoveQuery
{
                Positive = moveResult,
                Negative = doneResult
};
            var canAttackCheck = new DefaultCanAttackQuery
{
                Positive = attackResult,
                Negative = canMoveCheck
};
            // Sitting at the root, this check weighs stepping away from an adjacent enemy before
            // any attack is considered.
            var shouldMoveZOC = new ShouldMoveZOC
            {
                Positive = zocMoveResult,
                Negative = canAttackCheck
            };
            firstNode = shouldMoveZOC;
        }
    }
}
