/*
 * Two activators for barrel props with the same flow. After a null check, the IActivate is cast to
 * its prop type and the prop decides whether the unit's node allows the action. Only then is the
 * prop activated and the caller told through onActionActivateIsPossible; otherwise neither
 * callback is used.
 */
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using System;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Activators
{
    public class FireCanPileActivator : IActonActivators
    {
        public void Activate(string id, IActivate activate, IUnit unit, Node currentNode, Action<IActivate> onActionActivateIsPossible, Action onFinished)
        {
            if (activate == null)
                return;

            FireCanPileProp prop = activate as FireCanPileProp;

            if (prop.IsPossibleToMove(unit.currentNode))
            {
                // Passes the supplied currentNode rather than the unit's own node and leaves the
                // second node null; id is not consulted.
                prop.Activate(currentNode, null, onFinished);
                onActionActivateIsPossible?.Invoke(prop);
            }
        }
    }

    public class FlamingBarrelActivator : IActonActivators
    {
        public void Activate(string id, IActivate activate, IUnit unit, Node currentNode, Action<IActivate> onActionActivateIsPossible, Action onFinished)
        {
            if (activate == null)
                return;

            FlamingBarrelProp prop = activate as FlamingBarrelProp;
            if (prop.IsPossibleToMove(unit.currentNode))
            {
                prop.Activate(currentNode, null, onFinished);
                onActionActivateIsPossible?.Invoke(prop);
            }
        }
    }
}
