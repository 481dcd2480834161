/*
 * Handles moving ladder props; a null or non-ladder IActivate, or a node the prop rejects, ends
 * the call without any callback.
 */
using System;
using UnityEngine;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Activators
{
    public class MovingLaddersActivator : IActonActivators
    {
        public void Activate(string id, IActivate activate, IUnit unit, Node currentNode, Action<IActivate> onActionActivateIsPossible, Action onFinished)
        {
            if (activate == null)
                return;

            MovingLaddersProp prop = activate as MovingLaddersProp;
            if (prop == null || !prop.IsPossibleToMove(unit.currentNode))
                return;

            // Only the "Push Ladders" action starts the prop; any other id just reports that
            // activation is possible, and onFinished is not passed on.
            if (id == "Push Ladders")
            {
                prop.Activate(unit.currentNode, null, onFinished);
            }

            onActionActivateIsPossible?.Invoke(prop);
        }
    }
}
