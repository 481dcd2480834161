/*
 * Targets generators by returning the first node in the reachable list that holds a GeneratorProp
 * or GeneratorChildProp. The shared attack check in CanAttackQuery decides whether the attack goes
 * ahead.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Core;
using System.Collections.Generic;

namespace VeldeFen.Highwater.BattleSystem.AI.Queries
{
    public class CanAttackGeneratorQuery : CanAttackQuery
    {
        public CanAttackGeneratorQuery()
        {
            Decide = (AIUnit unit) => GetTargetQuerry(unit);
        }

        public override IAttackable GetTargetUnit(List<Node> reachableNodes, AIUnit unit)
        {
            return GetNextTargetGenerator(reachableNodes, unit);
        }
        /// <summary>
        /// Order matters, because the earliest generator in reachableNodes wins, not the nearest or
        /// weakest one.
        /// </summary>
        protected IAttackable GetNextTargetGenerator(List<Node> reachableNodes, AIUnit unit)
        {
            IUnit bestTarget = null;

            for (int i = 0; i < reachableNodes.Count; i++)
            {
                if (reachableNodes[i].GetActiveObject() is GeneratorChildProp || reachableNodes[i].GetActiveObject() is GeneratorProp)
                {
                    return reachableNodes[i].GetActiveObject() as IAttackable;
                }
            }

            // Nothing ever assigns bestTarget, so reaching this line means null: no generator is
            // in reach.
            return bestTarget;
        }
    }
}
