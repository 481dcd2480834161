/*
 * Treats the activatable as a CanPileProp. If it can move from the acting unit's current node, it
 * activates the prop from currentNode with no second node and then reports it through
 * onActionActivateIsPossible. If the move check fails, nothing happens and onFinished is only
 * handed to the prop when it does activate.
 */
using System;
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class CanPileActivator :IActonActivators
    {
        public void Activate(string id, IActivate activate, IUnit unit, Node currentNode,
            Action<IActivate> onActionActivateIsPossible, Action onFinished)
        {
            if (activate != null)
            {
                var index = ActionPushTargetFinderUtils.FindMyNodeIndex(unit, activate.CurrentNode);
                var targetNode = ActionPushTargetFinderUtils.FindTargetNode(index);

                var buff = activate as CanPileProp;

                // The check uses unit.currentNode while Activate receives the currentNode
                // argument, so the two can differ.
                if (buff.IsPossibleToMove(unit.currentNode))
                {
                    buff.Activate(currentNode, null, onFinished);
                    onActionActivateIsPossible?.Invoke(buff);
                }
            }
        }
    }
}
