/*
 * Treats the activatable as a LogProp. If it can move from the acting unit's node, it is activated
 * from currentNode with no second node, and the caller's callback receives the prop. If the move
 * check fails, nothing is activated and neither callback runs.
 */
using System;
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class LogActivator : IActonActivators
    {
        public void Activate(string id, IActivate activate, IUnit unit, Node currentNode,
            Action<IActivate> onActionActivateIsPossible, Action onFinished)
        {
            if (activate != null)
            {
                var index = ActionPushTargetFinderUtils.FindMyNodeIndex(unit, activate.CurrentNode);
                var targetNode = ActionPushTargetFinderUtils.FindTargetNode(index);

                var buff = activate as LogProp;

                // The check uses unit.currentNode while Activate is given the currentNode
                // argument.
                if (buff.IsPossibleToMove(unit.currentNode))
                {
                    buff.Activate(currentNode, null, onFinished);
                    onActionActivateIsPossible?.Invoke(buff);
                }
            }
        }
    }
}
