/*
 * Activates a shield prop on the unit's own node when the prop allows it, then notifies the
 * caller; otherwise nothing runs.
 */
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using System;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Activators
{
    public class ShieldActivator : IActonActivators
    {
        public void Activate(string id, IActivate activate, IUnit unit, Node currentNode, Action<IActivate> onActionActivateIsPossible, Action onFinished)
        {
            if (activate == null)
                return;

            ShieldProp prop = activate as ShieldProp;

            // return if the activation is not possible
            if (prop.IsPossibleToMove(unit.currentNode))
            {
                // The unit's node is passed as both nodes, unlike the barrel activators, which
                // pass null as the second.
                prop.Activate(unit.currentNode, unit.currentNode, onFinished);
                onActionActivateIsPossible?.Invoke(prop);
            }
        }
    }
}
