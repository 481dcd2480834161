/*
 * Defines the contract for grid objects that can be activated and picked up. The contract covers
 * the node they occupy, the nodes they affect for UI display, their damage, and whether they share
 * a tile or apply on activation.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.Core
{
    public interface IActivate
    {
        public System.Action OnPickedUp { get; set; }
        
        public void Activate(Node node, Node node2, System.Action onFinished);
        public bool IsPossibleToMove(Node requiredNode);
        
        public List<string> ActivatorsIdTypes { get; }
        
        public Node CurrentNode { get; }
        
        public List<TilePropsUi> GetAffectedNode(IUnit unit);
        
        public int Damage { get; }
        
        public bool CanShareSpace { get; } 
        
        public bool ApplyOnActivate { get; }
        
        /// <summary>
        /// Default interface implementation: implementers that do not override it report no attack
        /// buffs, using a fresh empty list on each call.
        /// </summary>
        public List<BuffID> GetAttackBuffs(IUnit unit) => new List<BuffID>();
    }
}
