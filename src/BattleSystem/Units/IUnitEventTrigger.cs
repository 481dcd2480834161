/*
 * Settable unit event callbacks. postMovemnet and postAction also receive an Action, and the
 * others receive the unit with a string or a node, or the unit alone.
 */
using VeldeFen.Highwater.BattleSystem.Grid;
using System;

namespace VeldeFen.Highwater.BattleSystem.Units
{
    public interface IUnitEventTrigger
    {
        Action<IUnit, string> preMovemnet { get; set; }
        Action<IUnit, Node> onMoveToTile { get; set; }
        Action<IUnit, Action> postMovemnet { get; set; }

        Action<IUnit, Node> preAction { get; set; }
        Action<IUnit, Action> postAction { get; set; }

        Action<IUnit> onUnitDied { get; set; }
    }


}
