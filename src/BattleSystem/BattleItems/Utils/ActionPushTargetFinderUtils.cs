/*
 * Index helpers for pushing. They locate the pusher's slot among the target node's neighbours,
 * take the opposite slot and, if that tile is occupied, walk round the ring looking for a free
 * one. All results are slot indices into neighbour arrays, with -1 meaning nothing was found.
 */
using System.Linq;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Utils
{
    public static class ActionPushTargetFinderUtils
    {
        public static int FindMyNodeIndex(IActiveObject activeObject, Node enemyNode)
        {
            int indexOfMyNode = -1;

            // Indexes NeighboursAll directly, skipping null neighbours, so the result is the slot index.
            var validNeighbours  = enemyNode.NeighboursAll;
            
            for (int i = 0; i < validNeighbours.Length; i++)
            {
                if (validNeighbours[i] != null && validNeighbours[i] == activeObject.currentNode)
                {
                    indexOfMyNode = i;
                    break;
                }
            }

            return indexOfMyNode;
        }

        public static int FindTargetNode(int indexOfMyNode)
        {
            int numberOfNodes = 8;
            int targetNodeIndex = -1;
            // Picks the opposite slot with wrap-around: 2 becomes 6, and 5 becomes 1 (5 + 4 - 8).
            if (indexOfMyNode + numberOfNodes / 2 <= numberOfNodes - 1)
            {
                targetNodeIndex = indexOfMyNode + numberOfNodes / 2;
            }
            else
            {
                targetNodeIndex = indexOfMyNode + numberOfNodes / 2 - numberOfNodes;
            }

            return targetNodeIndex;
        }

        public static int FindFreeTargetNode(int indexOfMyNode, Node[] neighbours)
        {
            // Starts at the opposite slot and steps to lower indices, wrapping from 0 to the last
            // slot, for at most neighbours.Length steps, passing over the pusher's own slot. A
            // slot is returned if it has no active object or its ActivePropObject can share space.
            // With the pusher at 1 and slot 5 blocked, it tries 4, then 3, and so on; if every
            // slot is blocked it returns -1.
            int index = ActionPushTargetFinderUtils.FindTargetNode(indexOfMyNode);
            for (int i = 0; i < neighbours.Length; i++)
            {
                if (index != indexOfMyNode)
                {
                    if (neighbours[index].GetActiveObject() != null)
                    {
                        var pickupableProp = neighbours[index].ActivePropObject;
                        if (pickupableProp == null || !pickupableProp.CanShareSpace)
                        {
                            index--;
                            if (index < 0)
                            {
                                index = neighbours.Length-1;
                            }
                            continue;   
                        }
                    }
                    return index;
                }
                index--;
                if (index < 0)
                {
                    index = neighbours.Length-1;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the slot of currentNode among node's NeighboursAll, or -1 if the two are not
        /// adjacent.
        /// </summary>
        public static int DirectionOfPush(Node currentNode, Node node)
        {
            for (int i = 0; i < node.NeighboursAll.Length; i++)
            {
                Node neighbour = node.NeighboursAll[i];
                if (currentNode == neighbour)
                {
                    return i;
                }
            }

            return -1;
        }

    }
}
