/*
 * Saves and restores a unit's attack action list through the save system under this saver's key.
 * Awake applies any stored data right after base setup, so the restored list is in place as soon
 * as the component wakes.
 */
using System;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Units;
using PixelCrushers;
using UnityEngine;
using UnityEngine.Serialization;

namespace VeldeFen.Highwater.SaversSystem
{
    [RequireComponent(typeof(Unit))]
    public class CharacterDataSaver : Saver
    {
        private Unit _unit;

        [Serializable]
        public class Data
        {
            public List<AttackActionTypeDedicated> attackActions;
        }

        private Data _data = new Data();

        public override void Awake()
        {
            base.Awake();
            TryGetComponent(out _unit);

            ApplyData(SaveSystem.currentSavedGameData.GetData(key));
        }

        public override string RecordData()
        {
            _data.attackActions = _unit.AttackActionsType;
            
            return SaveSystem.Serialize(_data);
        }

        public override void ApplyData(string s)
        {
            // A null result returns early, and a record with no list leaves the unit's attacks as
            // they are.
            var data = SaveSystem.Deserialize<Data>(s, _data);

            if (data == null) return;

            _data = data;

            if (_data.attackActions != null)
            {
                _unit.AttackActionsType = _data.attackActions;
            }
        }
    }
}
