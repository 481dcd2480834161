/*
 * Viking chain: the generator-attack check runs first and leads to the Viking attack. Otherwise
 * the Viking moves when it can. Only when it cannot move does the ordinary Viking attack check
 * decide between attacking and DoneResult. Both attack branches share one VikingAttackResult
 * instance.
 */
using VeldeFen.Highwater.BattleSystem.AI.Queries;
using VeldeFen.Highwater.BattleSystem.AI.Results;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class VikingAITree : BasicTree
    {
        public override void Build(AIUnit client)
        {
            var moveResult = new VikingMoveResult();
            var attackResult = new VikingAttackResult();
            var doneResult = new DoneResult();
            var canAttackCheck = new VikingCanAttackQuery
{
                Positive = attackResult,
                Negative = doneResult
};
            var moveQuery = new CanMoveQuery
{
                Positive = moveResult,
                Negative = canAttackCheck
};
            var mongolCheck = new CanAttackGeneratorQuery
            {
                Positive = attackResult,
                Negative = moveQuery
            };
            firstNode = mongolCheck;
        }
    }
}
