/*
 * An undo snapshot of the battle manager's active action effects. The list is get-only and starts
 * empty, so a snapshot is filled by adding to it.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems;

namespace VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos
{
    public class BattleManagerMemento : IMemento
    {
        public UndoType Order() => UndoType.BattleManager;

        public List<ActionEffect> ActiveEffects { get; } = new List<ActionEffect>();
    }
}
