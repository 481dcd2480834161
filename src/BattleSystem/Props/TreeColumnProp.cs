/*
 * A column prop whose movability checks the neighbour in the direction from the required node to
 * the column, and whose fall plays the TreeFall sound at its transform.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.Sound;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class TreeColumnProp : ColumnProp
    {
        public override bool IsPossibleToMove(Node requiredNode)
        {
            var newDir = ActionPullTargetFinderUtils.DirectionTargetNode(requiredNode, currentNode);
            var goToNode = currentNode.Neighbours[newDir];
            return CanMoveFromNode(goToNode, currentNode);
        }

        public override void PlayColumnPropSound()
        {
            ItemSoundPool.PlaySound("TreeFall", transform);
        }
    }
}
