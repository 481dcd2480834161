/*
 * Undo-system contract: an originator has a Guid identity, snapshots its state into a memento of
 * type T and restores itself from one.
 */
using VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos;
using System;

namespace VeldeFen.Highwater.BattleSystem.UndoSystem
{
    public interface IOriginator<T> where T : IMemento
    {
        Guid OriginatorId();
        T CreateMemento();
        public void SetupFromMemento(T memento);
    }
}
