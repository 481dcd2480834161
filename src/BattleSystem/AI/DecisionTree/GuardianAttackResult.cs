/*
 * Guardian targeting: first the unit that attacked the guardian's owner, then the unit that
 * attacked the guardian itself, each only when standing on a reachable node; otherwise the default
 * GetNextTargetUnit ranking.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class GuardianAttackResult : AttackResult
    {
        public override IAttackable GetTargetUnit(List<Node> reachableNodes, AIUnit unit)
        {
            IAttackable target = null;

            if (unit.Owner.Attacker != null)
            {
                // Matches the node occupant by reference; an attacker that is not an IUnit gives
                // null and falls through to the next check.
                target = (reachableNodes.Find((node) => node.GetActiveObject() == unit.Owner.Attacker)?.GetActiveObject() as IUnit);
            }
            if (target == null && unit.Attacker != null)
            {
                target = (reachableNodes.Find((node) => node.GetActiveObject() == unit.Attacker)?.GetActiveObject() as IUnit);
            }
            
            if (target == null)
            {
                target = GetNextTargetUnit(reachableNodes, unit);
            }
            
            return target;
        }
    }
}
