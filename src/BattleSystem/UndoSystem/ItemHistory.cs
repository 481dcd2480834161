/*
 * Pairs one originator with its own caretaker. Record saves the originator's current state, and
 * Undo restores the newest saved state, discarding it from the history.
 */
using VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos;

namespace VeldeFen.Highwater.BattleSystem.UndoSystem
{
    public class ItemHistory
    {
        private readonly Caretaker _caretaker = new Caretaker();
        private readonly IOriginator<IMemento> _originator;
        public IOriginator<IMemento> Originator => _originator;
        
        public ItemHistory(IOriginator<IMemento> originator) { _originator = originator; }

        public void Record() { _caretaker.AddMemento(_originator.CreateMemento()); }

        public void Undo()
        {
            var memento = _caretaker.GetMemento();
            // Undo with nothing recorded leaves the originator untouched.
            if (memento == null)
                return;
            _originator.SetupFromMemento(memento);
        }

        public void Clear() { _caretaker.Clear(); }
    }
}
