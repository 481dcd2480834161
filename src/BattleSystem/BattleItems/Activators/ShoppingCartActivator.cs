/*
 * Activates a shopping cart prop in one of two modes chosen by the action id, after rejecting a
 * null or non-cart IActivate or a node the cart refuses.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Activators
{
    public class ShoppingCartActivator : IActonActivators
    {
        public void Activate(string id, IActivate activate, IUnit unit, Node currentNode, Action<IActivate> onActionActivateIsPossible, Action onFinished)
        {
            if (activate == null)
                return;

            ShoppingCartProp prop = activate as ShoppingCartProp;
            if (prop == null || !prop.IsPossibleToMove(unit.currentNode))
                return;

            // For "Push Cart" the second node is null; any other id passes the unit's node again,
            // and either way the caller is notified afterwards.
            if (id == "Push Cart")
            {
                prop.Activate(unit.currentNode, null, onFinished);
            }
            else
            {
                prop.Activate(unit.currentNode, unit.currentNode, onFinished);
            }

            onActionActivateIsPossible?.Invoke(prop);
        }
    }
}
