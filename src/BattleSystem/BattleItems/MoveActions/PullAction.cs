/*
 * Performs a one-step pull on an enemy. The unit on the path's first node steps to the neighbour
 * slot chosen by ActionPullTargetFinderUtils, and the target on the last node moves into the node
 * the puller left. IsMoveExecutableOnPath validates the target and the puller's landing node. Move
 * assumes those checks have passed and runs no checks of its own. The action has no cooldown and
 * never continues to further nodes.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using System.Collections.Generic;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.MoveActions
{
    public class PullAction : IMoveActionItem
    {
        private AnimationUnitSetup animationSetup;
        public int Range => 1;

        public bool IsExecutableOnUnits => true;

        public string Name => "Pull";

        public AnimationUnitSetup AnimationSetup => animationSetup;

        public bool Overtaken { get; set; }

        public PullAction(AnimationUnitSetup animationSetup)
        {
            this.animationSetup = animationSetup;
        }

        public GridSearchType GetMovementSearchType()
        {
            return GridSearchType.SightReachable;
        }

        public bool IsMoveExecutableOnPath(List<Node> path)
        {
            // The first path node holds the acting unit, and the last node holds the target.
            IActiveObject sourceUnit = path[0].GetActiveObject();
            IActiveObject target = path[path.Count - 1].GetActiveObject();

            // Only enemy targets that implement IMoveable qualify, and an empty last node fails.
            if(target == null || !target.IsEnemyTo(sourceUnit) || !(target is IMoveable))
            {
                return false;
            }

            Node pullTarget = path[path.Count - 1].GetActiveObject().currentNode;

            int nodeIndex = ActionPullTargetFinderUtils.FindMyNodeIndex(sourceUnit, pullTarget);

            // The puller's destination must exist, be empty, be a free tile, have an enabled grid
            // tile, and sit no higher than the target. For example, a target on level 1 allows a
            // destination on level 0 or 1 but not level 2.
            return sourceUnit.currentNode.Neighbours[nodeIndex] != null 
                && sourceUnit.currentNode.Neighbours[nodeIndex].GetActiveObject() == null
                && sourceUnit.currentNode.Neighbours[nodeIndex].tileType == TileType.Free
                && sourceUnit.currentNode.Neighbours[nodeIndex].tileLevel <= pullTarget.tileLevel
                && sourceUnit.currentNode.Neighbours[nodeIndex].GridTile.enabled;
        }

        public void Move(List<Node> path, bool somethingInHand = false)
        {
            IActiveObject sourceUnit = path[0].GetActiveObject();
            IActiveObject target = path[path.Count - 1].GetActiveObject();
           
            Node pullTarget = target.currentNode;

            // This must give the same slot as the check in IsMoveExecutableOnPath, or the puller
            // could land on an unchecked node.
            int nodeIndex = ActionPullTargetFinderUtils.FindMyNodeIndex(sourceUnit, pullTarget);

            // Saved first because the puller's currentNode is about to change, and the target
            // needs the old node.
            Node formerSourceNode = sourceUnit.currentNode;

            (sourceUnit as IMoveable).SetOnNode(sourceUnit.currentNode.Neighbours[nodeIndex], true);

            (target as IMoveable).SetOnNode(formerSourceNode, false);
        }

        /// <summary>
        /// A pull is a single step, so it never halts partway along a path.
        /// </summary>
        public bool StopActionOnNode(Unit unit, Node node)
        {
            return false;
        }

        public bool IsInCooldown()
        {
            return false;
        }

        public int RemaingingCooldown
        {
            get
            {
                return 0;
            }
        }

        public int Cooldown
        {
            get
            {
                return 0;
            }
        }

        public void DecreaseCooldown()
        {
         
        }

        public bool ShouldMoveToNextNode()
        {
            return false;
        }
    }
}
