/*
 * Swaps places with an enemy. The unit on the path's first node moves onto the target's node, and
 * the target moves onto the node the source left. The range is set per instance, and the search
 * uses line of sight. The action has no cooldown and never continues to further nodes.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using System.Collections.Generic;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.MoveActions
{
    public class SwapAction : IMoveActionItem
    {
        public bool Overtaken { get; set; }

        /// <summary>
        /// Reported through Range for the grid search that offers swap targets.
        /// </summary>
        private int range;

        private AnimationUnitSetup animationSetup;

        public SwapAction(int range, AnimationUnitSetup animationSetup)
        {
            this.range = range;
            this.animationSetup = animationSetup;
        }
        public int Range
        {
            get
            {
                return range;
            }
        }

        public bool IsExecutableOnUnits => true;

        public string Name => "Swap";

        public AnimationUnitSetup AnimationSetup => animationSetup;

        public GridSearchType GetMovementSearchType()
        {
            return GridSearchType.SightReachable;
        }

        public bool IsMoveExecutableOnPath(List<Node> path)
        {
            IActiveObject sourceUnit = path[0].GetActiveObject();

            // The only requirement is an enemy on the last path node. Tile type, level and
            // occupancy are not checked here.
            return path[path.Count - 1].GetActiveObject() != null && path[path.Count - 1].GetActiveObject().IsEnemyTo(sourceUnit);
        }

        public void Move(List<Node> path, bool somethingInHand = false)
        {
            IActiveObject sourceUnit = path[0].GetActiveObject();
            IActiveObject target = path[path.Count - 1].GetActiveObject();

            Node targetNode = target.currentNode;

            // Saved before the source moves because its currentNode changes, and the target must
            // land on the old node.
            Node formerSourceNode = sourceUnit.currentNode;

            (sourceUnit as IMoveable).SetOnNode(targetNode, true);

            (target as IMoveable).SetOnNode(formerSourceNode, false);
        }

        /// <summary>
        /// A swap is a single step, so it never halts partway along a path.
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
