/*
 * An undo snapshot of a unit's battle state: HasMoved and turn state, movement and action points,
 * walk speed, health and shield damage, position and rotation, current and previous end nodes,
 * swimming and dead flags, the executing attack action and the equipped prop.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos
{
    public class UnitMemento : IMemento
    {
        public bool HasMoved { get; set; }
        public Units.UnitTurnState TurnState { get; set; }
        /// <summary>
        /// The four list properties, for activators, effects, traits and attack actions, are
        /// get-only and start empty, so a snapshot is filled by adding to them rather than by
        /// assigning new lists.
        /// </summary>
        public List<Core.IActivate> EnabledActivators { get; } = new List<Core.IActivate>();
        public int MovementPoints { get; set; }
        public float WalkSpeed { get; set; }
        public Grid.Node PreviousEndNode { get; set; }
        public List<BattleItems.ActionEffect> Effects { get; } = new List<BattleItems.ActionEffect>();
        public bool IsDead { get; set; }
        public List<Traits.ITrait> Traits { get; } = new List<Traits.ITrait>();
        public List<BattleItems.AttackItemAction> AttackActions { get; } = new List<BattleItems.AttackItemAction>();
        public Grid.Node CurrentNode { get; set; }
        public bool Swimming { get; set; }
        public Vector3 Position { get; set; }
        public Quaternion Rotation { get; set; }
        public int ActionPoints { get; set; }
        public BattleItems.AttackItemAction ExecutingActtackAction { get; set; }
        public int HealthPoints { get; set; }
        public int ShieldDamage { get; set; }
        public Props.Prop EquiptedProp { get; set; }
        public UndoType Order() => UndoType.Unit;
    }
}
