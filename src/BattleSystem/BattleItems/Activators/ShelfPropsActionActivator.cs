/*
 * Activates a shelf prop from the unit's current node and reports success through
 * onActionActivateIsPossible.
 */
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using System;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Activators
{
    public class ShelfPropsActionActivator : IActonActivators
    {
        public void Activate(string id, IActivate activate, IUnit unit, Node currentNode, 
            Action<IActivate> onActionActivateIsPossible, Action onFinished)
        {
            if (activate == null)
                return;

            ShelfProp prop = activate as ShelfProp;

            // return if the activation is not possible
            prop.SetOwner(unit);
            // SetOwner runs before the check, so the unit is recorded as owner even when the move
            // is refused and nothing is activated.
            if (prop.IsPossibleToMove(unit.currentNode))
            {
                // Uses the unit's node, not the currentNode argument.
                prop.Activate(unit.currentNode, null, onFinished);
                onActionActivateIsPossible?.Invoke(prop);
            }
        }
    }
}
