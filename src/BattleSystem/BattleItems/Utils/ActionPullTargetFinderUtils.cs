/*
 * Index helpers for pulling. They find which neighbour slot of an enemy node the puller stands in,
 * the slot opposite it, and the direction from one tile to another as a 45° sector measured from
 * the first tile's facing.
 */
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Utils
{
    public static class ActionPullTargetFinderUtils
    {
        /// <summary>
        /// Returns the slot in enemyNode.Neighbours that holds the object's current node, or -1
        /// when the two are not adjacent.
        /// </summary>
        public static int FindMyNodeIndex(IActiveObject activeObject, Node enemyNode)
        {
            int indexOfMyNode = -1;

            for (int i = 0; i < enemyNode.Neighbours.Length; i++)
            {
                if (enemyNode.Neighbours[i] == activeObject.currentNode)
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
            // Picks the opposite slot in an eight-slot ring: indices of 4 or more lose 4, the rest
            // gain 4. So 1 gives 5, 6 gives 2, and -1 gives 3.
            if (indexOfMyNode - numberOfNodes / 2 >= 0)
            {
                targetNodeIndex = indexOfMyNode - numberOfNodes / 2;
            }
            else
            {
                targetNodeIndex = indexOfMyNode + numberOfNodes / 2;
            }

            return targetNodeIndex;
        }

        public static int DirectionTargetNode(Node @from, Node to)
        {
            UnityEngine.Transform targetTransform = to.GridTile.transform;
            UnityEngine.Transform myTransform = from.GridTile.transform;
            UnityEngine.Vector3 targetPosition = new (targetTransform.position.x, 0 ,targetTransform.position.z);
            UnityEngine.Vector3 myPosition = new(myTransform.position.x, 0, myTransform.position.z);
            // The flat angle between the offset and from's forward runs 0 to 180; if the offset is
            // more than 90° from right (to the left), it becomes 360 minus that angle, giving a
            // clockwise angle. Integer division by 45 gives the sector: right is 2, behind is 4,
            // left is 6, and 45° forward-left (315) is 7.
            int result = UnityEngine.Mathf.RoundToInt(UnityEngine.Vector3.Angle(targetPosition - myPosition, myTransform.forward));
            int rightCheck = UnityEngine.Mathf.RoundToInt(UnityEngine.Vector3.Angle(targetPosition - myPosition, myTransform.right));
            if (rightCheck > 90)
            {
                result = 360 - result;
            }
            return result/45;
        }
        
        
    }
}
