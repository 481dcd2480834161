/*
 * An undo snapshot of one grid node: the effects on it, its tile level, flooded, disabled and fire
 * flags, and references to its prop, active object and UnitOnStart unit. The effects list is
 * get-only and starts empty with each snapshot, so it can be filled but not replaced.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos
{
    public class NodeMemento : IMemento
    {
        public UndoType Order() => UndoType.Node;

        public List<ActionEffect> Effects { get; } = new List<ActionEffect>();
        public TileLevel TileLevel { get; set; }
        public bool TileFlooded { get; set; }
        public bool TileDisabled { get; set; }
        public IActivate PropObject { get; set; }
        public IActiveObject ActiveObject { get; set; }
        public Unit UnitOnStart { get; set; }
        public bool OnFire { get; set; }
    }
}
