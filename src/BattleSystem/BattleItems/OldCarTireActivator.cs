/*
 * Treats the activatable as an OldCarTireProp. If it can move from the acting unit's node, it
 * activates from that same node and is reported back to the caller.
 */
using System;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class OldCarTireActivator : IActonActivators
    {
        public void Activate(string id, IActivate activate, IUnit unit, Node currentNode,
            Action<IActivate> onActionActivateIsPossible, Action onFinished)
        {
            if (activate != null)
            {
                var buff = activate as OldCarTireProp;

                if (buff.IsPossibleToMove(unit.currentNode))
                {
                    // Unlike the other activators, this one starts from unit.currentNode and
                    // ignores the currentNode argument.
                    buff.Activate(unit.currentNode, null, onFinished);
                    onActionActivateIsPossible?.Invoke(buff);
                }
            }
        }
    }
}
