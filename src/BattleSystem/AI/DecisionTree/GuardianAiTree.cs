/*
 * Guardian chain: the guardian attack check goes first and prefers whoever attacked the guardian's
 * owner or the guardian itself. Failing that, the guardian moves if it has movement points and is
 * idle, and otherwise it is done.
 */
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.AI.Queries;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class GuardianAITree : BasicTree
    {
        public override void Build(AIUnit client)
        {
            var moveResult = new GuardianMoveResult();
            var attackResult = new GuardianAttackResult();
            var doneResult = new DoneResult();
            var canMoveCheck = new CanMoveQuery
            {
                Positive = moveResult,
                Negative = doneResult
            };
            var canAttackCheck = new GuardianCanAttackQuery
            {
                Positive = attackResult,
                Negative = canMoveCheck
            };
            firstNode = canAttackCheck;
        }
    }
}
