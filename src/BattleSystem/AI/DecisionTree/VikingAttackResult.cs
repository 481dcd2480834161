/*
 * Picks an attack target that prefers generators: the first reachable node, in list order, holding
 * a GeneratorProp or GeneratorChildProp wins; otherwise AttackResult's usual choice is used.
 */
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using System.Collections.Generic;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class VikingAttackResult : AttackResult
    {

        public override IAttackable GetTargetUnit(List<Node> reachableNodes, AIUnit unit)
        {
            for(int i = 0; i < reachableNodes.Count; i++)
            {
                if (reachableNodes[i].GetActiveObject() is GeneratorProp || reachableNodes[i].GetActiveObject() is GeneratorChildProp)
                {
                    return reachableNodes[i].GetActiveObject() as IAttackable;
                }
            }

            // Reached when no node holds a generator, including when reachableNodes is empty.
            return AttackResult.GetNextTargetUnit(reachableNodes, unit);
        }
    }
}
