/*
 * An undo snapshot of a cooldown and its remaining value, tagged with the ActionJumpStun undo
 * type.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.MoveActions;

namespace VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos
{
    public class JumpStunActionMemento : IMemento
    {
        public UndoType Order() => UndoType.ActionJumpStun;

        public int Cooldown { get; set; }
        public int RemainingCooldown { get; set; }
    }
}
