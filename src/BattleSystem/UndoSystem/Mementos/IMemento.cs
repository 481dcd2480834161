/*
 * A memento reports its UndoType through Order.
 */
namespace VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos
{
    public interface IMemento
    {
        UndoType Order();
    }
}
