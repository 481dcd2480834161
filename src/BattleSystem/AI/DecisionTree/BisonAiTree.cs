/*
 * Gives the bison an attack-first chain that uses its own attack check and attack action. When no
 * attack applies, it falls back to the shared MoveResult if it can move, and otherwise to
 * DoneResult.
 */
using VeldeFen.Highwater.BattleSystem.AI.Queries;
using VeldeFen.Highwater.BattleSystem.AI.Results;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class BisonAiTree : BasicTree
    {
        public override void Build(AIUnit client)
        {
            var moveResult = new MoveResult();
            var attackResult = new BisonAttackResult();
            var doneResult = new DoneResult();
            var moveQuery = new CanMoveQuery
            {
                Positive = moveResult,
                Negative = doneResult
            };
            var canAttackCheck = new BisonCanAttackQuery
            {
                Positive = attackResult,
                Negative = moveQuery
            };
            firstNode = canAttackCheck;
        }
    }
}
