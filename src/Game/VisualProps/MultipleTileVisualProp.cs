/*
 * Base for props that act over several grid nodes. Activate receives the nodes and a callback to
 * invoke once the prop's action is done.
 */
using System.Collections.Generic;
using UnityEngine;
using Node = VeldeFen.Highwater.BattleSystem.Grid.Node;

namespace VeldeFen.Highwater.Game.VisualProps
{
    public abstract class MultipleTileVisualProp : MonoBehaviour
    {
        public abstract void Activate(List<Node> nodes, System.Action onFinish);
    }
}
