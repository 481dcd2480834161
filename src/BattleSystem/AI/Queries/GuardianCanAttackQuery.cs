/*
 * Attack check for guardians that picks a target in priority order: first the unit that attacked
 * the guardian's owner, then the one that attacked the guardian, then the inherited
 * GetNextTargetUnit. Each of the first two counts only if it is the active object on one of the
 * reachable nodes.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.AI.DecisionTree;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.Queries
{
    public class GuardianCanAttackQuery : CanAttackQuery
    {
        public GuardianCanAttackQuery()
        {
            Decide = (AIUnit unit) => GetTargetQuerry(unit);
        }


        public override IAttackable GetTargetUnit(List<Node> reachableNodes, AIUnit unit)
        {
            IAttackable targetUnit = null;
            if(unit.Owner.Attacker != null)
            {
                // The as IUnit cast yields null for a non-unit object, which lets the next
                // fallback run.
                targetUnit = reachableNodes.Find(node => node.GetActiveObject() == unit.Owner.Attacker)?.GetActiveObject() as IUnit;
            }
            if(targetUnit == null && unit.Attacker != null)
            {
                targetUnit = reachableNodes.Find(node => node.GetActiveObject() == unit.Attacker)?.GetActiveObject() as IUnit;
            }
            if(targetUnit == null)
            {
                targetUnit = GetNextTargetUnit(reachableNodes, unit);
            }
            return targetUnit;
        }

    }
}
