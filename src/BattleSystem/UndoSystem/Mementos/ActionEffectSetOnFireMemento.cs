/*
 * An undo snapshot holding a turn count, tagged with the ActionEffectSetOnFire undo type.
 */
namespace VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos
{
    public class ActionEffectSetOnFireMemento : IMemento
    {
        public int TurnCount { get; set; }
        public UndoType Order() => UndoType.ActionEffectSetOnFire;
    }
}
