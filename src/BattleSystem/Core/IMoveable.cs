/*
 * Single placement method; isExecutor defaults to true and onUnitKilled to null.
 */
using VeldeFen.Highwater.BattleSystem.Grid;
using System;

namespace VeldeFen.Highwater.BattleSystem.Core
{
    public interface IMoveable
    {
        bool SetOnNode(Node node, bool isExecutor = true, Action onUnitKilled = null);
    }
}
