/*
 * Uses the shared AttackResult.GetNextTargetUnit ranking unchanged: lowest-health enemy, nearest
 * on ties, hacked enemies only as a fallback.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class DefaultAttackResult : AttackResult
    {
        public override IAttackable GetTargetUnit(List<Node> reachableNodes, AIUnit unit)
        {
            return GetNextTargetUnit(reachableNodes, unit);
        }
    }
}
