/*
 * Assembles the decision chain for an evacuating civilian. While it can move, it heads toward an
 * evacuation zone. Once it stands on one, it takes the go-from-table action. Otherwise it attacks
 * if the Viking attack check finds a target, or it ends its decision. Nodes are created leaves
 * first because each query needs its branches when it is constructed.
 */
using VeldeFen.Highwater.BattleSystem.AI.Queries;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class AlphavilleCivilianAiTree : BasicTree
    {
        public override void Build(AIUnit client)
        {
            var moveResult = new AlphavilleCivilianMoveResult();
            var attackResult = new VikingAttackResult();
            var doneResult = new DoneResult();
            var goFromTableResult = new GoFromTableResult();
            var canAttackCheck = new VikingCanAttackQuery
            {
                Positive = attackResult,
                Negative = doneResult
            };
            var canGoFromTable = new CanGoFromTable
            {
                Positive = goFromTableResult,
                Negative = canAttackCheck
            };
            var moveQuery = new CanMoveQuery()
            {
                Positive = moveResult,
                Negative = canGoFromTable
            };
            firstNode = moveQuery;
        }
    }
}
