/*
 * Viking attack check that uses the inherited GetTargetQuerry as its decision. It picks targets
 * with the inherited GetNextTargetUnit over the reachable nodes and adds no rules of its own.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.AI.DecisionTree;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.Queries
{
    public class VikingCanAttackQuery : CanAttackQuery
    {
        public VikingCanAttackQuery()
        {
            Decide = (AIUnit unit) => GetTargetQuerry(unit);
        }

        public override IAttackable GetTargetUnit(List<Node> reachableNodes, AIUnit unit)
        {
            return GetNextTargetUnit(reachableNodes, unit);
        }
    }
}
