/*
 * Implements the activator interface with the same Activate signature as the other activators, but
 * Activate returns at once without touching the unit or invoking either callback.
 */
using System;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Activators
{
    public class CanShelfPropsActionActivator : IActonActivators
    {
        public void Activate(string id, IActivate activate, IUnit unit, Node currentNode, Action<IActivate> onActionActivateIsPossible, Action onFinished)
        {
            
        }
    }
}
