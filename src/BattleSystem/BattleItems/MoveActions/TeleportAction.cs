/*
 * Moves the owner straight to the last node of the path through the turn-based agent, with no
 * walking along the path and no animation choice here. The range is set per instance, and the
 * search uses the teleport mode. The action has no cooldown and never continues to further nodes.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using System.Collections.Generic;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.MoveActions
{
    public class TeleportAction : IMoveActionItem
    {
        private UnitTurnBaseAgent turnBaseAgent;
        private int range;
        private AnimationUnitSetup animationSetup;

        public bool IsExecutableOnUnits => true;

        public bool Overtaken { get; set; }

        public AnimationUnitSetup AnimationSetup => animationSetup;

        public TeleportAction(UnitTurnBaseAgent turnBaseAgent, int range, AnimationUnitSetup animationSetup)
        {
            this.turnBaseAgent = turnBaseAgent;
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

        public string Name => "Teleport";

        public GridSearchType GetMovementSearchType()
        {
            return GridSearchType.Teleport;
        }

        /// <summary>
        /// Only the path's last node matters, and any nodes before it are ignored.
        /// </summary>
        public void Move(List<Node> path, bool somethingInHand = false)
        {
            turnBaseAgent.SetOnNode(path[path.Count - 1], true, true);
        }

        /// <summary>
        /// Accepts any path, and nothing here checks the destination node.
        /// </summary>
        public bool IsMoveExecutableOnPath(List<Node> path)
        {
            return true;
        }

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

        /// <summary>
        /// Returns false because the single SetOnNode call has already placed the unit.
        /// </summary>
        public bool ShouldMoveToNextNode()
        {
            return false;
        }
    }
}
