/*
 * Moves a unit toward a target, or away from hazard tiles. The target is the taunt source or the
 * cheapest-to-reach enemy or attackable prop; if no obstacle-aware path exists, a pass that
 * ignores obstacles is tried. The path is cut to the unit's range, then shortened so it does not
 * end on a hazard tile or, if required, leave the starting tile level. Hazard tiles carry tesla or
 * plant damage, or stun unless the unit has StunImmunity. Every branch ends in MoveOnPath, or in
 * RemoveMovementPoints followed by DecideOnNextAction.
 */
using VeldeFen.Highwater.BattleSystem.AI.DecisionTree;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.Core;
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.Traits;

namespace VeldeFen.Highwater.BattleSystem.AI.Results
{
    public class MoveResult : DecisionResult
    {
        public override void Evaluate(AIUnit client)
        {
            bool hasStunImmunity = client.GetTraitByType<StunImmunity>() != null;

            List<IActiveObject> enemyUnits = client.getEnemyUnits().Cast<IActiveObject>().ToList();

            List<IActiveObject> allTarget = enemyUnits.Concat(client.getAttackableProps()).ToList();

            IActiveObject target = null;

            // Despite its name, escapeCost holds the path cost of the best target found so far.
            float escapeCost = float.PositiveInfinity;

            ActionEffectTaunt taunt = client.GetAttackActionEffectType<ActionEffectTaunt>() as ActionEffectTaunt;

            bool foundPath = false;

            if (taunt?.Target != null)
            {
                target = taunt.Target;

                foundPath = true;
            }
            else
            {
                foreach (IActiveObject target_ in allTarget)
                {
                    // With AvoidDifferentLevel set, targets on another tile level are never
                    // considered.
                    if (client.AvoidDifferentLevel && client.CurrentNode.tileLevel != target_.currentNode.tileLevel)
                    {
                        continue;
                    }

                    List<Node> pathToTarget = client.getNearestPathToAttack(client, target_.currentNode);
                    if (pathToTarget != null)
                    {
                        foundPath = true;
                    }

                    int attackCost = client.getPathCost(pathToTarget);
                    // Only a strictly lower cost replaces the current choice, so ties keep the
                    // target listed first, enemies before props.
                    if (target == null || escapeCost > attackCost)
                    {
                        target = target_;
                        escapeCost = attackCost;
                    }
                }
            }

            // The fallback pass keeps the first pass's target and cost, so it changes the choice
            // only for a strictly cheaper path.
            if (!foundPath)
            {
                foreach (IActiveObject target_ in allTarget)
                {
                    if (client.AvoidDifferentLevel && client.CurrentNode.tileLevel != target_.currentNode.tileLevel)
                    {
                        continue;
                    }

                    List<Node> pathToTarget = client.getPathToTargetIgnoringObstacles(client, target_.currentNode);
                    int attackCost = client.getPathCost(pathToTarget);
                    if (target == null || escapeCost > attackCost)
                    {
                        target = target_;
                        escapeCost = attackCost;
                    }
                }
            }

            // With no target, the unit either escapes a hazard it stands on or gives up its
            // movement and decides again.
            if (target == null)
            {
                if (IsDangerousNode(client.currentNode, hasStunImmunity))
                {
                    EscapeFromDanger(client, hasStunImmunity, enemyUnits);
                    return;
                }

                client.RemoveMovementPoints();
                client.DecideOnNextAction();
                return;
            }

            Node enemyNode = target.currentNode;

            List<Node> pathToNode = GetPathToNode(client, enemyNode);
            if (pathToNode == null)
            {
                if (IsDangerousNode(client.currentNode, hasStunImmunity))
                {
                    EscapeFromDanger(client, hasStunImmunity, enemyUnits);
                    return;
                }

                client.RemoveMovementPoints();
                client.DecideOnNextAction();
                return;
            }

            // Nodes are dropped from the end until the path cost fits within GetRange; for
            // example, a cost of 7 with a range of 5 is trimmed until the cost is 5 or less.
            while (client.getPathCost(pathToNode) > client.GetRange())
            {
                pathToNode.RemoveAt(pathToNode.Count - 1);
            }

            // A unit with no action points left that stands on a hazard escapes instead of
            // advancing.
            if (!CanAttackFromNode(client) && (IsDangerousNode(client.currentNode, hasStunImmunity)))
            {
                EscapeFromDanger(client, hasStunImmunity, enemyUnits);
                return;
            }

            ReducePathIfLastInDanger(pathToNode, hasStunImmunity);

            if (client.AvoidDifferentLevel)
            {
                ReducePathDifferentLevel(pathToNode);
            }

            // Only the start node remains, so moving would do nothing.
            if (pathToNode.Count == 1)
            {
                client.RemoveMovementPoints();
                client.DecideOnNextAction();
                return;
            }

            client.MoveOnPath(pathToNode);
        }

        /// <summary>
        /// Keeps only the prefix on path[0]'s tile level; for example, levels A, A, B, A leave the
        /// first two nodes.
        /// </summary>
        private void ReducePathDifferentLevel(List<Node> path)
        {
            int lastDifferentDistanceIndex = 0;
            for (int i = 1; i < path.Count; i++)
            {
                if (path[i].tileLevel != path[0].tileLevel)
                {
                    break;
                }

                lastDifferentDistanceIndex++;
            }

            while (path.Count - 1 > lastDifferentDistanceIndex)
            {
                path.RemoveAt(path.Count - 1);
            }
        }

        private bool CanAttackFromNode(AIUnit client)
        {
            return client.GetActionPoints() > 0;
        }

        /// <summary>
        /// Looks at every node reachable by basic walking within the unit's movement points and
        /// drops hazard tiles. It then picks the node with the smallest GetDesire sum, with ties
        /// keeping the first. If no safe node or no path is found, the unit ends its movement
        /// instead.
        /// </summary>
        private void EscapeFromDanger(AIUnit client, bool hasStunImmunity, List<IActiveObject> enemyUnits)
        {
            List<Node> allReachableNodes = client.getAllMovementReachableNodes(client.currentNode, GridSearchType.BasicWalking, client.GetMovementPoints());

            allReachableNodes.RemoveAll(n => IsDangerousNode(n, hasStunImmunity));

            if (allReachableNodes.Count == 0)
            {
                client.RemoveMovementPoints();
                client.DecideOnNextAction();
                return;
            }

            Node bestEscapeNode = allReachableNodes[0];
            float bestEscapeDesire = GetDesire(bestEscapeNode, enemyUnits);

            for (int i = 1; i < allReachableNodes.Count; i++)
            {
                float escapeDesire = GetDesire(allReachableNodes[i], enemyUnits);
                if (escapeDesire < bestEscapeDesire)
                {
                    bestEscapeNode = allReachableNodes[i];
                    bestEscapeDesire = escapeDesire;
                }
            }

            List<Node> pathToEscape = client.getPathToNode(client, bestEscapeNode);

            if (pathToEscape == null)
            {
                client.RemoveMovementPoints();
                client.DecideOnNextAction();
                return;
            }

            // A ranged unit stops at the first safe node after the start; for example, start,
            // hazard, safe1, safe2 becomes start, hazard, safe1.
            if(IsRange(client))
            {
                int lastEscapeNode = -1;
                for (int i = 1; i < pathToEscape.Count; i++)
                {
                    if (!IsDangerousNode(pathToEscape[i], hasStunImmunity))
                    {
                        lastEscapeNode = i;
                        break;
                    }
                }

                if (lastEscapeNode >= 0)
                {
                    while (pathToEscape.Count > lastEscapeNode + 1)
                    {
                        pathToEscape.RemoveAt(pathToEscape.Count - 1);
                    }
                }
            }

            client.MoveOnPath(pathToEscape);
        }

        /// <summary>
        /// True if any attack action is off cooldown, has range above 1, and has TotalAttacks above
        /// 0 or exactly -1.
        /// </summary>
        private bool IsRange(AIUnit unit)
        {
            bool isRange = false;

            for (int i = 0; i < unit.AttackActions.Count; i++)
            {
                if (unit.AttackActions[i] is AttackItemAction attackAction)
                {
                    if (attackAction.IsInCooldown())
                        continue;

                    if (attackAction.GetRange() > 1)
                    {
                        int totalAttacks = attackAction.TotalAttacks;

                        if (totalAttacks > 0 || totalAttacks == -1)
                        {
                            isRange = true;
                            break;
                        }
                    }
                }
            }

            return isRange;
        }

        /// <summary>
        /// Sums the squared world distances to every enemy; enemies 2 and 3 units away give 4 + 9 =
        /// 13.
        /// </summary>
        private static float GetDesire(Node escapeNode, List<IActiveObject> enemyUnits)
        {
            float distance = 0;

            foreach (IActiveObject enemy in enemyUnits)
            {
                distance += (enemy.currentNode.WorldPosition - escapeNode.WorldPosition).sqrMagnitude;
            }

            return distance;
        }

        private static List<Node> GetPathToNode(AIUnit client, Node targetNode)
        {
            return client.getNearestPathToAttack(client, targetNode) ?? (client.getPathToTargetIgnoringObstacles(client, targetNode));
        }

        /// <summary>
        /// Counts the hazard tiles at the end of the path, leaving out the start. If every node
        /// after the start is a hazard, the path is left as is; otherwise the trailing hazards are
        /// removed. For example, s, a, d, d becomes s, a, while s, d, d is unchanged.
        /// </summary>
        public static void ReducePathIfLastInDanger(List<Node> path, bool hasStunImmunity)
        {
            int lastIsDangerous = 0;
            for (int i = path.Count - 1; i >= 1; i--)
            {
                if (!IsDangerousNode(path[i], hasStunImmunity))
                {
                    break;
                }
                lastIsDangerous++;
            }

            if (lastIsDangerous < path.Count - 1)
            {
                while (path.Count > 1 && IsDangerousNode(path[path.Count - 1], hasStunImmunity))
                    path.RemoveAt(path.Count - 1);
            }
        }

        private static bool IsDangerousNode(Node node, bool hasStunImmunity)
        {
            BuffID conditionID = node.GridTile.GetBuffID();
            return conditionID == BuffID.GridDamageTesla || conditionID == BuffID.GridDamagePlant || (conditionID == BuffID.GridStun && !hasStunImmunity);
        }
    }
}
