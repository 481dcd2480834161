/*
 * An undo snapshot holding the damage instance count that IgnoreDamage saves and restores.
 */
namespace VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos
{
    public class IgnoreDamageMemento : IMemento
    {
        public int DamageInstanceCount { get; set; }
        public UndoType Order() => UndoType.IgnoreDamage;
    }
}
