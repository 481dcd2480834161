/*
 * An undo snapshot holding a turn count, tagged with the ActionEffectStun undo type.
 */
namespace VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos
{
    public class ActionEffectStunMemento : IMemento
    {
        public UndoType Order() => UndoType.ActionEffectStun;

        public int TurnCount { get; set; }
    }
}
