/*
 * Serializable pairs of an action alias and a character id, kept in a ScriptableObject asset made
 * from the editor's create menu, with a lookup from alias to entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Inventory
{
    [Serializable]
    public class AttackActionItem
    {
        public string ActionAlias => actionAlias;

        public string CharacterId => characterId;

        [SerializeField] private string actionAlias;

        [ActorPopup] 
        [SerializeField]
        private string characterId;
    }
    
    [CreateAssetMenu(fileName = "AttackActionsCollectionMap", menuName = "Highwater/Attack actions collection data", order = 0)]
    public class AttackActionsCollectionMap : ScriptableObject
    {
        [SerializeField] private List<AttackActionItem> data = new List<AttackActionItem>();

        public List<AttackActionItem> Data => data;

        public AttackActionItem GetItem(string actionAlias)
        {
            // The comparison is ordinal and case-sensitive; with duplicate aliases the earliest
            // entry in the list wins, and null comes back when nothing matches.
            return data.FirstOrDefault(d => d.ActionAlias.Equals(actionAlias));
        }
    }
}
