/*
 * An undo snapshot holding the player's selected action, tagged with the Player undo type.
 */
namespace VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos
{
    public class TbPlayerMemento : IMemento
    {
        public TBPlayer.PlayerSelectedAction SelectedAction { get; set; }
        public UndoType Order() => UndoType.Player;
    }
}
