/*
 * An always-active trait of value one, mapped to the HolyWater buff ID, whose DamageInstanceCount
 * the undo system snapshots and restores. The constructor registers each instance with
 * UndoManager, so bulk Record and Undo include it.
 */
using System;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.UndoSystem;
using VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos;

namespace VeldeFen.Highwater.BattleSystem.Traits
{
    public class IgnoreDamage : ITrait, IBuffEffect, IOriginator<IMemento>
    {
        public bool IsActive => true;
        public int Value => 1;
        public int DamageInstanceCount { get; set; } = 1;

        public BuffID GetBuffID()
        {
            return BuffID.HolyWater;
        }

        private Guid _originatorId = Guid.Empty;

        /// <summary>
        /// The ID is created on the first call, which is the constructor's registration, and then
        /// kept for the object's life.
        /// </summary>
        public Guid OriginatorId() =>
            _originatorId == Guid.Empty ? _originatorId = Guid.NewGuid() : _originatorId;

        public IMemento CreateMemento() => new IgnoreDamageMemento()
            { DamageInstanceCount = DamageInstanceCount };

        public void SetupFromMemento(IMemento memento)
        {
            // A memento of any other type is ignored, and the count stays unchanged.
            if (memento is not IgnoreDamageMemento ignoreDamageMemento)
                return;
            
            DamageInstanceCount = ignoreDamageMemento.DamageInstanceCount;
        }

        public IgnoreDamage()
        {
            UndoManager.AddToHistory(this);
        }
    }
}
