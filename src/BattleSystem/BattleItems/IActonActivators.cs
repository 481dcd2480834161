/*
 * Activation contract taking an id, the activated object, the acting unit and its node, plus one
 * callback for when activation becomes possible and one for when it finishes.
 */
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using System;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public interface IActonActivators
    {
        void Activate(string id, IActivate activate, IUnit unit, Node currentNode, Action<IActivate> onActionActivateIsPossible, Action onFinished);
    }
}
