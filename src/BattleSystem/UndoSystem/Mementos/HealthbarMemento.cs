/*
 * An undo snapshot of a health bar with two buff ID lists, current buffs and trait buffs. Both
 * lists are get-only and start empty.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems;

namespace VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos
{
    public class HealthbarMemento : IMemento
    {
        public UndoType Order() => UndoType.HealthBar;

        public List<BuffID> CurrentBuffs { get; } = new List<BuffID>();
        public List<BuffID> TraitBuffs { get; } = new List<BuffID>();
    }
}
