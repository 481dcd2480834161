/*
 * Contract for movement actions: Move follows a node path, and the other members cover range,
 * search type, path and unit checks, per-node stopping and a cooldown counter.
 */
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using System.Collections.Generic;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public interface IMoveActionItem : IActionItem
    {
        /// <summary>
        /// somethingInHand defaults to false when callers omit it.
        /// </summary>
        void Move(List<Node> path, bool somethingInHand = false);
        GridSearchType GetMovementSearchType();

        int Range { get; }
        bool IsExecutableOnUnits { get; }
        bool IsMoveExecutableOnPath(List<Node> path);
        bool StopActionOnNode(Unit unit, Node node);

        bool IsInCooldown();
        int RemaingingCooldown { get; }
        int Cooldown { get; }

        void DecreaseCooldown();

        bool ShouldMoveToNextNode();  

    }
}
