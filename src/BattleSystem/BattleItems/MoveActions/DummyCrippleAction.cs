/*
 * Acts as a move action that never does anything: Move is empty, no path is executable, no node
 * stops it, and range and cooldown are both 0.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.MoveActions
{
    public class DummyCrippleAction : IMoveActionItem
    {
        public string Name => "DummyCripple";
        /// <summary>
        /// This property has no setter and no initializer, so AnimationSetup is always null.
        /// </summary>
        public AnimationUnitSetup AnimationSetup { get; }
        public bool Overtaken { get; set; }

        public void Move(List<Node> path, bool somethingInHand = false)
        {
           
        }

        public GridSearchType GetMovementSearchType()
        {
            return GridSearchType.BasicWalking;
        }

        public int Range => 0;
        public bool IsExecutableOnUnits => false;
        /// <summary>
        /// Because every path is rejected, this action can never run through a path check.
        /// </summary>
        public bool IsMoveExecutableOnPath(List<Node> path)
        {
            return false;
        }

        public bool StopActionOnNode(Unit unit, Node node)
        {
            return false;
        }
        
        public bool IsInCooldown()
        {
            return false;
        }
        
        public int RemaingingCooldown => 0;
        public int Cooldown => 0;

        public void DecreaseCooldown()
        {
            
        }

        public bool ShouldMoveToNextNode()
        {
            return false;
        }
    }
}
