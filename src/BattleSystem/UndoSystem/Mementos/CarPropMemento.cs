/*
 * An undo snapshot holding whether a door is attached, tagged with the CarProp undo type.
 */
namespace VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos
{
    public class CarPropMemento : IMemento
    {
        public bool DoorAttached { get; set; }
        public UndoType Order() => UndoType.CarProp;
    }
}
