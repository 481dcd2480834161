/*
 * Grid occupant contract: team membership and enemy test, node placement, world position,
 * targetability, health readings, hacked state, a hook transform and the last attacker.
 */
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using System;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Core
{
    public interface IActiveObject
    {
        public bool IsEnemyTo(IActiveObject activeObject);

        int TeamID { get; set; }
        Node currentNode { get; set; }
        void SetStartPosition(Node node);
        Vector3 WorldPos();
        /// <summary>
        /// Calling SetTargetable() with no argument passes true.
        /// </summary>
        void SetTargetable(bool isVisible = true);
        bool IsTargetable { get; }
        int GetHealthPoints();
        int GetInitialHealthPoints();
        void PrepareObjectForExecuteAction(IUnit owner, Node node, Action onFinish);
        bool IsHacked { get; set; }
        Transform HookPosition { get; }

        IUnit Attacker { get; set; }
    }
}
