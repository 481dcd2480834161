/*
 * Performs a one-step push on an enemy. The target on the path's last node is moved one node
 * further away, and the pusher on the first node takes the target's old node.
 * ActionPushTargetFinderUtils turns the pusher-to-target relation into a neighbour slot around the
 * target. IsMoveExecutableOnPath validates that slot, and Move relies on that validation. The
 * action has no cooldown and never continues to further nodes.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using System.Collections.Generic;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.MoveActions
{
    public class PushAction : IMoveActionItem
    {
        private AnimationUnitSetup animationSetup;
        public int Range => 1;

        public bool IsExecutableOnUnits => true;

        public string Name => "Push";

        public AnimationUnitSetup AnimationSetup => animationSetup;

        public bool Overtaken { get; set; }

        public PushAction(AnimationUnitSetup animationSetup)
        {
            this.animationSetup = animationSetup;
        }

        public GridSearchType GetMovementSearchType()
        {
            return GridSearchType.SightReachable;
        }

        public bool IsMoveExecutableOnPath(List<Node> path)
        {
            // The first path node holds the pusher, and the last node holds the target.
            IActiveObject sourceUnit = path[0].GetActiveObject();
            IActiveObject target = path[path.Count - 1].GetActiveObject();

            // Only enemy targets that implement IMoveable can be pushed, and an empty last node
            // fails.
            if(target == null || !target.IsEnemyTo(sourceUnit) || !(target is IMoveable))
            {
                return false;
            }

            Node pushTarget = path[path.Count - 1].GetActiveObject().currentNode;

            int nodeIndex = ActionPushTargetFinderUtils.FindMyNodeIndex(sourceUnit, pushTarget);

            // Maps the pusher's slot index to the slot around the target node that the target is
            // pushed into.
            int nodeTargetIndex = ActionPushTargetFinderUtils.FindTargetNode(nodeIndex);

            // The landing node must exist, be empty, be a free tile, have an enabled grid tile,
            // and be no higher than the target's current tile. A push can therefore stay level or
            // go down, but not up.
            return pushTarget.Neighbours[nodeTargetIndex] != null 
                && pushTarget.Neighbours[nodeTargetIndex].GetActiveObject() == null
                && pushTarget.Neighbours[nodeTargetIndex].tileType == TileType.Free
                && pushTarget.Neighbours[nodeTargetIndex].tileLevel <= pushTarget.tileLevel
                && pushTarget.Neighbours[nodeTargetIndex].GridTile.enabled;
        }

        /// <summary>
        /// The target moves first, so its node is vacated before the pusher is set onto it.
        /// </summary>
        public void Move(List<Node> path, bool somethingInHand = false)
        {
            IActiveObject sourceUnit = path[0].GetActiveObject();
            IActiveObject target = path[path.Count - 1].GetActiveObject();

            Node pushTarget = target.currentNode;

            int nodeIndex = ActionPushTargetFinderUtils.FindMyNodeIndex(sourceUnit, pushTarget);

            int nodeTargetIndex = ActionPushTargetFinderUtils.FindTargetNode(nodeIndex);

            // This index chain matches the one in IsMoveExecutableOnPath, so Move lands the target
            // on the node that was checked there.
            Node newTargetNode = pushTarget.Neighbours[nodeTargetIndex];

            (target as IMoveable).SetOnNode(newTargetNode, false);

            (sourceUnit as IMoveable).SetOnNode(pushTarget, true);
        }
        
        /// <summary>
        /// A push is a single step, so it never halts partway along a path.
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
