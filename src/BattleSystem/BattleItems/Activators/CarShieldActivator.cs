/*
 * Activates a car prop for a unit: a non-null activate object is taken as a CarProp, and it is
 * activated and reported only when it says it can move from the unit's current node.
 */
using System;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Activators
{
    public class CarShieldActivator : IActonActivators
    {
        public void Activate(string id, IActivate activate, IUnit unit, Node currentNode, Action<IActivate> onActionActivateIsPossible, Action onFinished)
        {
            if (activate != null)
            {
                CarProp carProp = activate as CarProp;
                if (carProp.IsPossibleToMove(unit.currentNode))
                {
                    // The unit's node is passed as both node arguments and onFinished goes to the
                    // prop; if the move check fails, neither callback runs.
                    carProp.Activate(unit.currentNode, unit.currentNode, onFinished);
                    onActionActivateIsPossible?.Invoke(carProp);
                }
            }
        }
    }
}
