/*
 * Lists a unit's move, attack and booster actions; SelectMoveAction picks a move by index and
 * reports a bool result through onFinish.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems;
using System;
using System.Collections.Generic;

namespace VeldeFen.Highwater.BattleSystem.Units
{
    public interface IUnitAction
    {
        List<IActionItem> MoveActions { get; }
        List<IActionItem> AttackActions { get; }
        void SelectMoveAction(int actionIndex, Action<bool> onFinish);
        List<AttackItemAction> BoosterActions { get; }
    }
}
