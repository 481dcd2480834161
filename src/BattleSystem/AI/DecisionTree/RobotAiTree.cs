/*
 * Robot chain, shaped like the default one: a robot with a usable ranged attack and an adjacent
 * enemy moves away first. Otherwise the robot attack check, which may also pick a clone, cripple
 * or ranged action, leads to RobotAttackResult. Failing that, the robot moves or finishes.
 */
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.AI.Queries;
using VeldeFen.Highwater.BattleSystem.AI.Results;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class RobotAiTree : BasicTree
    {
        public override void Build(AIUnit client)
        {
            var zocMoveResult = new MoveResultRangeZOC();
            var moveResult = new MoveResult();
            var attackResult = new RobotAttackResult();
            var doneResult = new DoneResult();
            var canMoveCheck = new CanMoveQuery
            {
                Positive = moveResult,
                Negative = doneResult
            };
            var canAttackCheck = new RobotCanAttackQuery
            {
                Positive = attackResult,
                Negative = canMoveCheck
            };
            var shouldMoveZOC = new ShouldMoveZOC
            {
                Positive = zocMoveResult,
                Negative = canAttackCheck
            };
            firstNode = shouldMoveZOC;
        }
    }
}
