/*
 * Activates a honey tree prop for a unit: if the prop accepts the unit's current node, it is
 * activated at the supplied node with onFinished and the caller is then notified; otherwise
 * nothing happens, and id is ignored.
 */
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using System;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Activators
{
    public class HoneyActivator : IActonActivators
    {
        public void Activate(string id, IActivate activate, IUnit unit, Node currentNode, Action<IActivate> onActionActivateIsPossible, Action onFinished)
        {
            if (activate == null)
                return;

            HoneyTree prop = activate as HoneyTree;

            if (prop.IsPossibleToMove(unit.currentNode))
            {
                prop.Activate(currentNode, null, onFinished);
                onActionActivateIsPossible?.Invoke(prop);
            }
        }
    }
}
