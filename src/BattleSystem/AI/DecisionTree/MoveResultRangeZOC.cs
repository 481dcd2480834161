/*
 * Chooses a destination for an AI unit among the nodes it can walk to within range. It keeps nodes
 * from which its priority action would reach a target found by AttackResult.GetNextTargetUnit and
 * that are not in an enemy's zone of control, a check skipped for units with the Athletic trait.
 * When more than one node remains, a direction filter over grid coordinates narrows the list,
 * trying up to eight direction vectors. The starting vector is an offset derived from the adjacent
 * enemy with the most health. The first surviving node becomes the destination, and the path to it
 * is trimmed to fit movement range. With no candidate or no path, movement points are cleared and
 * a new decision is requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;
using Math = System.Math;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class MoveResultRangeZOC : DecisionResult
    {
        public override void Evaluate(AIUnit client)
        {
            List<Node> reachableNodes 
                = client.getAllMovementReachableNodes(client.currentNode, GridSearchType.BasicWalking, client.GetRange());
            List<Node> usefulPositions = new List<Node>();
            bool hasAthletic = client.GetTraitByType<Athletic>() != null; //does not need ZoC

            AttackItemAction useful = client.GetPriorityAction();
            
            for (int i = 0; i < reachableNodes.Count; i++)
            {
                var targets = client.getReachableNodes(reachableNodes[i], useful);

                #region ZoC
                // A node is in zone of control when any neighbour, other than the client's current
                // node and on the client's tile level, holds an enemy unit.
                bool isInZOC = !hasAthletic
                               && reachableNodes[i].Neighbours.ToList().Any(N =>
                                   N != null 
                                   && N != client.currentNode
                                   && N.tileLevel == client.currentNode.tileLevel 
                                   && N.GetActiveObject() != null 
                                   && N.GetActiveObject() is IUnit 
                                   && N.GetActiveObject().IsEnemyTo(client)); 
                #endregion

                // The result is only tested for being an IActiveObject, so any pick, including a
                // hacked enemy or a BoatPusher, marks the node as useful.
                if (AttackResult.GetNextTargetUnit(targets, client) is IActiveObject && !isInZOC)
                {
                    usefulPositions.Add(reachableNodes[i]);
                }
            }

            // With no adjacent enemy the index stays 0, and equal health keeps the lower neighbour
            // index because the comparison is strict.
            int indexMaxHP = 0;
            int maxHP = 0;
            for (int i = 0; i < client.currentNode.Neighbours.Length; i++)
            {
                var neighbour = client.currentNode.Neighbours[i];
                if (neighbour != null && neighbour.GetActiveObject() is IUnit unit && unit.IsEnemyTo(client) && unit.GetHealthPoints() > maxHP)
                {
                    maxHP = unit.GetHealthPoints();
                    indexMaxHP = i;
                }
            }

            // Maps neighbour index i to (8 - i) % 8: index 0 stays 0, index 3 gives 5 and index 7
            // gives 1; the result is the starting offset into vl.
            indexMaxHP = (8 - indexMaxHP) % 8;
            
            //fikifiltering
            int biggestVComponent = 0;
            // Eight unit (x, y) steps, four along the axes and four diagonal, each a 45-degree
            // turn from the one before.
            List<Tuple<int, int>> vl = new List<Tuple<int, int>>()
            {
                new Tuple<int, int>(0, 1),
                new Tuple<int, int>(1, 1),
                new Tuple<int, int>(1, 0),
                new Tuple<int, int>(1, -1),
                new Tuple<int, int>(0, -1),
                new Tuple<int, int>(-1, -1),
                new Tuple<int, int>(-1, 0),
                new Tuple<int, int>(-1, 1)
            };

            if (usefulPositions.Count > 1)
            {
                //filtering with morphological trasformations MT1, MT2, MT3
                var resultPos = usefulPositions;
                //for all of 8 directions (only first direction needed in vl filter)
                for (int d = 0; d < vl.Count; d++)
                {
                    // Each direction filters the current usefulPositions, which earlier rounds may
                    // already have narrowed.
                    biggestVComponent = 0;
                    resultPos = new List<Node>();
                    //MT1
                    var v = vl[(indexMaxHP + d) % vl.Count];
                    for (int i = 0; i < usefulPositions.Count; i++)
                    {
                        // vCom counts whole steps of v from the client's node that bring it closer
                        // to the candidate in Manhattan distance; offset (3, 1) with v = (1, 1)
                        // gives 1, since the distance goes from 4 to 2 and then stays at 2.
                        var vCom = Vcomponent(client.getNodeCoordinates(client.currentNode),
                            client.getNodeCoordinates(usefulPositions[i]), v, 0);
                        // Kept only when the remainder after vCom steps has no negative
                        // coordinate; in the example above the remainder (2, 0) passes.
                        if (IsPositiveDirection(client.getNodeCoordinates(client.currentNode),
                                client.getNodeCoordinates(usefulPositions[i]), v, vCom))
                        {
                            // Only candidates with the largest vCom survive, and a larger value
                            // clears earlier ones. Because biggestVComponent starts at 0,
                            // candidates with vCom 0 are kept until a larger value appears.
                            if (vCom == biggestVComponent)
                            {
                                resultPos.Add(usefulPositions[i]);
                            }
                            //MT2
                            else if (vCom > biggestVComponent)
                            {
                                resultPos.Clear();
                                biggestVComponent = vCom;
                                resultPos.Add(usefulPositions[i]);
                            }
                        }
                    }

                    //MT3
                    var resultPosAfterFiki = new List<Node>();
                    // Among those, keeps the candidates with the smallest FikiFilter2 value, which
                    // works on each candidate's own coordinates, not its offset from the client,
                    // after subtracting biggestVComponent steps of v.
                    int minFiki = int.MaxValue;
                    for (int i = 0; i < resultPos.Count; i++)
                    {
                        int k = FikiFilter2(client.getNodeCoordinates(resultPos[i]), v, biggestVComponent);
                        if (minFiki == k)
                        {
                            resultPosAfterFiki.Add(resultPos[i]);
                        }
                        else if (k < minFiki)
                        {
                            minFiki = (k);
                            resultPosAfterFiki.Clear();
                            resultPosAfterFiki.Add(resultPos[i]);
                        }
                    }

                    resultPos = resultPosAfterFiki;

                    // An empty round leaves the previous candidates in place, so the filtering
                    // never empties usefulPositions.
                    if (resultPos.Count > 0)
                    {
                        usefulPositions = resultPos;
                    }

                    // Stops once zero or one candidate survives; otherwise the next direction
                    // breaks the remaining ties.
                    if (resultPos.Count < 2)
                    {
                        break;
                    }
                }
            }
            
            if (usefulPositions.Count == 0)
            {
                client.RemoveMovementPoints();
                client.DecideOnNextAction();
                return;
            }
            
            // If several candidates remain after all eight directions, the first in list order,
            // which follows reachable-node order, is chosen.
            var targetMove = usefulPositions[0];
            List<Node> path = client.getPathToNode(client, targetMove);
            if (path != null)
            {
                // Drops nodes from the far end until the path's cost fits the client's movement
                // range.
                while (client.getPathCost(path) > client.GetRange())
                {
                    path.RemoveAt(path.Count - 1);
                }
            }

            if (path != null)
            {
                client.MoveOnPath(path);
                return;
            }
            else
            {
                client.RemoveMovementPoints();
                client.DecideOnNextAction();
            }
        }

        
        /// <summary>
        /// Recursively raises k while one more step of v strictly lowers the Manhattan distance
        /// between the destination offset and k steps of v; a zero v returns the starting k,
        /// because the distance never drops.
        /// </summary>
        private int Vcomponent(Tuple<int, int> startPos, Tuple<int, int> destination, Tuple<int, int> v, int k)
        {
            int nextX = Mathf.Abs(destination.Item1 - startPos.Item1 - (k + 1) * v.Item1);
            int nextY = Mathf.Abs(destination.Item2 - startPos.Item2 - (k + 1) * v.Item2);
            int currentX = Mathf.Abs(destination.Item1 - startPos.Item1 - k * v.Item1);
            int currentY = Mathf.Abs(destination.Item2 - startPos.Item2 - k * v.Item2);
            if (nextX + nextY < currentX + currentY)
            {
                return Vcomponent(startPos, destination, v, k + 1);
            }

            return k;
        }

        /// <summary>
        /// True when the offset left after k steps of v has both coordinates at zero or above.
        /// </summary>
        private bool IsPositiveDirection(Tuple<int, int> startPos, Tuple<int, int> destination, Tuple<int, int> v, int k)
        {
            var x = destination.Item1 - startPos.Item1 - k * v.Item1;
            var y = destination.Item2 - startPos.Item2 - k * v.Item2;
            if (x < 0 || y < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Manhattan length of the destination's coordinates minus k steps of v; (4, 2) with v =
        /// (1, 0) and k = 3 gives 1 + 2 = 3.
        /// </summary>
        private int FikiFilter2(Tuple<int, int> destination, Tuple<int, int> v, int k)
        {
            return Math.Abs(destination.Item1 - k * v.Item1) + Math.Abs(destination.Item2 - k * v.Item2);
        }

        /// <summary>
        /// Loop form of Vcomponent, starting the count at step; for the same inputs it returns the
        /// same k as Vcomponent called with k = step.
        /// </summary>
        private int Vcomponent2(Tuple<int, int> startPos, Tuple<int, int> destination, Tuple<int, int> v, int step)
        {
            var k = step;
            int nextX, nextY, currentX, currentY;
            do
            {
                nextX = Mathf.Abs(destination.Item1 - startPos.Item1 - (k + 1) * v.Item1);
                nextY = Mathf.Abs(destination.Item2 - startPos.Item2 - (k + 1) * v.Item2);
                currentX = Mathf.Abs(destination.Item1 - startPos.Item1 - k * v.Item1);
                currentY = Mathf.Abs(destination.Item2 - startPos.Item2 - k * v.Item2);
                if (nextX + nextY < currentX + currentY)
                {
                    k++;
                }
            }
            while (nextX + nextY < currentX + currentY); 

            return k;
        }
    }
}
