/*
 * Handles attack execution for a robot unit. When the selected action is a clone action, it picks
 * a free destination node and executes the action there without running the base attack logic. Any
 * other action goes to AttackResult, with targets chosen by GetNextTargetUnit.
 */
using VeldeFen.Highwater.BattleSystem.AI.DecisionTree;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using System.Collections.Generic;
using System.Linq;

namespace VeldeFen.Highwater.BattleSystem.AI.Results
{
    public class RobotAttackResult : AttackResult
    {
        public override IAttackable GetTargetUnit(List<Node> reachableNodes, AIUnit unit)
        {
            return GetNextTargetUnit(reachableNodes, unit);
        }

        public override void Evaluate(AIUnit client)
        {
            if (client.GetSelectedItemAction() is CloneItemAction _)
            {
                Node cloneNode = GetCloneNode(client);
                if (cloneNode != null)
                {
                    // With no valid node, the method still returns, so the base attack is skipped
                    // this time.
                    client.TryExecuteAction(cloneNode);
                }

                return;
            }

            base.Evaluate(client);
        }

        /// <summary>
        /// Candidates are nodes in the action's reach with no targetable object, not flooded unless
        /// the unit is a Swimmer, not Disabled, and passable. Nodes with no enemy neighbour are
        /// preferred, and the pick within a set is random. UnityEngine.Random.Range with integer
        /// bounds excludes the maximum, so the index is always valid.
        /// </summary>
        private static Node GetCloneNode(AIUnit unit)
        {
            bool isSwimmer = unit.GetTraitByType<Swimmer>() != null;
            List<Node> nodes = unit.getReachableNodes(unit.currentNode, unit.GetSelectedItemAction())
                .Where(n => n.GetActiveObject()?.IsTargetable != true)
                .Where(n => !n.TileCharacteristics.flooded || isSwimmer)
                .Where(n => n.tileType != TileType.Disabled)
                .Where(n => n.TileCharacteristics.passable).ToList();

            if (nodes.Count == 0)
                return null;

            List<Node> freeNodes = nodes.Where(n => !n.HasEnemyInNeighbours(unit)).ToList();

            return freeNodes.Count == 0 ? nodes[UnityEngine.Random.Range(0, nodes.Count)] : freeNodes[UnityEngine.Random.Range(0, freeNodes.Count)];
        }
    }
}
