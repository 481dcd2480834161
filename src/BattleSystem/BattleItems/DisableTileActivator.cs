/*
 * Treats the activatable as a DisableTilesProp and makes the acting unit its owner. If the prop
 * can move from that unit's node, it activates from currentNode and the prop is reported back to
 * the caller.
 */
using System;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class DisableTileActivator : IActonActivators
    {
        public void Activate(string id, IActivate activate, IUnit unit, Node currentNode,
            Action<IActivate> onActionActivateIsPossible, Action onFinished)
        {
            if (activate != null)
            {
                var buff = activate as DisableTilesProp;
                // Owner is set before the check, so both the check and the activation see the
                // acting unit, even when activation is refused.
                buff.Owner = unit;
                if (buff.IsPossibleToMove(unit.currentNode))
                {
                    buff.Activate(currentNode, null, onFinished);
                    onActionActivateIsPossible?.Invoke(buff);
                }
            }
        }
    }
}
