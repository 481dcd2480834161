/*
 * Holds saved mementos as a last-in, first-out stack: AddMemento pushes one, GetMemento returns
 * and removes the newest, and Clear drops them all.
 */
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos;

namespace VeldeFen.Highwater.BattleSystem.UndoSystem
{
    public class Caretaker
    {
        private readonly List<IMemento> _items = new List<IMemento>();
        
        public void AddMemento(IMemento memento) { _items.Add(memento); }

        public IMemento GetMemento()
        {
            // On an empty list this is null, and null is returned unchanged.
            var item = _items.LastOrDefault();
            if (item != null)
                _items.Remove(item);
            return item;
        }

        public void Clear() { _items.Clear(); }
    }
}
