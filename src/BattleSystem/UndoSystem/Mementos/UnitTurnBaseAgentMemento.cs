/*
 * An undo snapshot for UnitTurnBaseAgent: its position, current and goal nodes, and its path,
 * which is a get-only list that starts empty.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Grid;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos
{
    public class UnitTurnBaseAgentMemento : IMemento
    {
        public UndoType Order() => UndoType.UnitTurnBaseAgent;

        public Vector3 Position { get; set; }
        public Node CurrentNode { get; set; }
        public Node GoalNode { get; set; }
        public List<Node> Path { get; } = new List<Node>();
    }
}
