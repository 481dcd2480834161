/*
 * An IMoveable prop, marked Obsolete, that is relocated by moving its grid registration and
 * snapping to the new node.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;
using VeldeFen.Highwater.BattleSystem.Animations;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    [System.Obsolete]
    public class BoxProp : Prop, IMoveable
    {
        public bool SetOnNode(Node node, bool isExecutor = true, System.Action onUnitKilled = null)
        {
            // Always returns true; the old node is cleared before the new node takes the box.
            currentNode.SetActiveObject(null);
            currentNode = node;
            node.SetActiveObject(this);
            transform.position = node.WorldPosition;
            return true;
        }
    }
}
