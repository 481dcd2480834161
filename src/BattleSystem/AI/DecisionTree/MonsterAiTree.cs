/*
 * Monster chain: the monster attacks through MonsterAttackResult when the default attack check
 * finds a target. Otherwise, if it has movement points and is idle, it moves with
 * JumpStunMoveResult. If neither applies, DoneResult ends its decision.
 */
using VeldeFen.Highwater.BattleSystem.AI.Queries;
using VeldeFen.Highwater.BattleSystem.AI.Results;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class MonsterAITree : BasicTree
    {
        public override void Build(AIUnit client)
        {
            var doneResult = new DoneResult();
            var moveResult = new JumpStunMoveResult();
            var attackResult = new MonsterAttackResult();
            var moveQuery = new CanMoveQuery
            {
                Positive = moveResult,
                Negative = doneResult
            };
            var canAttackCheck = new DefaultCanAttackQuery
            {
                Positive = attackResult,
                Negative = moveQuery
            };
            firstNode = canAttackCheck;
        }
    }
}
