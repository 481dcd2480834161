/*
 * Keeps one history per registered originator, keyed by its ID, and records or undoes all of them
 * together. Bulk Record and Undo raise their event first and then visit the histories in ascending
 * UndoType order. ClearItemsHistory clears the histories and unregisters a fixed set of originator
 * types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.MoveActions;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.UI;
using PixelCrushers;
namespace VeldeFen.Highwater.BattleSystem.UndoSystem
{
    public static class UndoManager
    {
        private static readonly Dictionary<Guid, ItemHistory> HistoryDictionary = new Dictionary<Guid, ItemHistory>();

        public static void AddToHistory(IOriginator<IMemento> item)
        {
            // Registering an ID that is already known is ignored, so constructors and single-item
            // Record can call this freely.
            if(!HistoryDictionary.ContainsKey(item.OriginatorId()))
                HistoryDictionary.Add(item.OriginatorId(), new ItemHistory(item));
        }

        public static void ClearHistory()
        {
            HistoryDictionary.Clear();
        }

        public static event Action OnRecord;
        public static event Action OnUndo;
        
        public static event Action<IOriginator<IMemento>> OnRecordItem;
        
        public static void Record()
        {
            // The event is raised before the dictionary is enumerated, so handlers that register
            // new originators get them recorded in this same pass.
            OnRecord?.Invoke();
            // Any originator whose class GetUndoItemType does not map throws here and aborts the
            // whole pass.
            foreach (var pair in HistoryDictionary.OrderBy(pair => GetUndoItemType(pair.Value.Originator)))
            {
                pair.Value.Record();
            }
        }

        public static void Record(IOriginator<IMemento> item)
        {
            AddToHistory(item);
            OnRecordItem?.Invoke(item);
            // AddToHistory above has already added the key, so this indexer lookup finds it.
            HistoryDictionary[item.OriginatorId()]?.Record();
        }

        public static void Undo()
        {
            OnUndo?.Invoke();
            foreach (var pair in HistoryDictionary.OrderBy(pair => GetUndoItemType(pair.Value.Originator)))
            {
                pair.Value.Undo();
            }
        }

        /// <summary>
        /// Every history is cleared first, then only the listed types are unregistered; units,
        /// agents, players, the battle manager and IgnoreDamage stay registered.
        /// </summary>
        public static void ClearItemsHistory()
        {
            HistoryDictionary.Values.ToList().ForEach(i => i.Clear());
            var guidsToRemove = HistoryDictionary.Where(pair => GetUndoItemType(pair.Value.Originator)
                is UndoType.Tile or UndoType.Node or UndoType.ActionEffectStun
                or UndoType.ActionEffectSetOnFire or UndoType.ActionJumpStun or UndoType.HealthBar
                or UndoType.Shield or UndoType.CarProp).Select(pair => pair.Key).ToList();
            
            // The predicate receives each key and drops the keys collected above.
            HistoryDictionary.RemoveAll(item => guidsToRemove.Contains(item));
        }

        public static void RemoveItemFromHistory(IOriginator<IMemento> originator)
        {
            HistoryDictionary.RemoveAll(item => originator.OriginatorId() == item);
        }

        /// <summary>
        /// Arms are tried from top to bottom, so a class matching several takes the first; a class
        /// not listed throws ArgumentOutOfRangeException.
        /// </summary>
        private static UndoType GetUndoItemType(IOriginator<IMemento> originator) => originator switch
        {
            BattleManager => UndoType.BattleManager,
            IUnit => UndoType.Unit,
            UnitTurnBaseAgent => UndoType.UnitTurnBaseAgent,
            Tile => UndoType.Tile,
            TBPlayerHuman => UndoType.Player,
            IgnoreDamage => UndoType.IgnoreDamage,
            Node => UndoType.Node,
            Healthbar => UndoType.HealthBar,
            ActionEffectStun => UndoType.ActionEffectStun,
            JumpStunAction => UndoType.ActionJumpStun,
            ShieldProp => UndoType.Shield,
            ActionEffectSetOnFire => UndoType.ActionEffectSetOnFire,
            CarProp => UndoType.CarProp,
            _ => throw new ArgumentOutOfRangeException(nameof(originator), originator, null)
        };
    }
}
