/*
 * Handles two kinds of statue column activatables: the whole column and a single element. Each one
 * is checked for movement from the acting unit's node before it is activated and reported back to
 * the caller. Any other activatable type is ignored without error, and neither callback runs for
 * it.
 */
using System;
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class StatueColumnActivator : IActonActivators
    {
        public void Activate(string id, IActivate activate, IUnit unit, Node currentNode,
            Action<IActivate> onActionActivateIsPossible, Action onFinished)
        {
            if (activate != null)
            {
                IActivate movableProp = null;
                if (activate is StatueColumnProp statueColumnProp)
                {
                    movableProp = statueColumnProp;
                    // The whole column activates with no second node.
                    if (movableProp.IsPossibleToMove(unit.currentNode))
                    {
                        movableProp.Activate(currentNode, null, onFinished);
                        onActionActivateIsPossible?.Invoke(movableProp);
                    }
                    // Returns early so a matched column never reaches the element branch.
                    return;
                }

                if (activate is StatueColumnPorpElement statueColumnElement)
                {
                    movableProp = statueColumnElement;
                    if (movableProp.IsPossibleToMove(unit.currentNode))
                    {
                        // An element passes its own CurrentNode as the second node, unlike the
                        // whole column, which passes null.
                        movableProp.Activate(currentNode,movableProp.CurrentNode, onFinished);
                        onActionActivateIsPossible?.Invoke(movableProp);
                    }
                    
                }
            }
        }
    }
}
