/*
 * Wires a bear so that attacking comes first. If the default attack check succeeds it runs the
 * bear attack. Otherwise it moves when it has movement points and is idle, and if not it is done.
 */
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.AI.Queries;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class BearAiTree : BasicTree
    {
        public override void Build(AIUnit client)
        {
            var moveResult = new BearMoveResult();
            var attackResult = new BearAttackResult();
            var doneResult = new DoneResult();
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
