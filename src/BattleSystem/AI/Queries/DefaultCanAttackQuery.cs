/*
 * Attack check whose decision is the inherited GetTargetQuerry. Its target choice hands the
 * reachable nodes unchanged to the inherited GetNextTargetUnit, with no preference of its own.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.AI.DecisionTree;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.Queries
{
    public class DefaultCanAttackQuery : CanAttackQuery
    {
        public DefaultCanAttackQuery()
        {
            Decide = (AIUnit unit) => GetTargetQuerry(unit);
        }

        public override IAttackable GetTargetUnit(List<Node> reachableNodes, AIUnit unit)
        {
            return GetNextTargetUnit(reachableNodes, unit);
        }
    }
}
