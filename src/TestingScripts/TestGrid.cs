/*
 * Test harness that puts a unit agent on grid node (0,0) of the scene's BattleBoard and tracks the
 * node under the cursor. Hovering logs that node's neighbours and, unless a move is under way,
 * asks the grid for a path from the unit's node. A left click on a hovered node calls
 * MoveUnitToPos. The agent callbacks advance the agent, update unitNode and clear the moving flag.
 */
using VeldeFen.Highwater.BattleSystem;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.TestingScripts
{
    public class TestGrid : MonoBehaviour
    {
        private BattleBoard battleBoard;
        private UnitTurnBaseAgent unit;
        private Node hoverNode;
        private Node unitNode;

        [SerializeField]
        private UnitTurnBaseAgent unitAgent;
        private bool isMooving;

        private void Start()
        {
            battleBoard = FindObjectOfType<BattleBoard>();
            // unit comes from a scene search, while unitAgent is assigned in the inspector, and
            // the two may be different objects. The node-reached callback is set on unit, and the
            // destination callback on unitAgent.
            unit = FindObjectOfType<UnitTurnBaseAgent>();
            unitNode = battleBoard.grid.GetNode(0, 0);
            unitAgent.transform.position = unitNode.WorldPosition;
            unitAgent.onDestinationReached = OnMoveFinis;
            unit.onNodeReached = OnMoveToNextNode;
        }

        private void OnNodeHover(Node node, bool isHover)
        {
            // When the cursor leaves, hoverNode becomes null. LogNeighbours ignores a null node,
            // and Update then issues no click move.
            hoverNode = isHover ? node : null;
            LogNeighbours(hoverNode);

            if (isMooving)
            {
                return;
            }

            battleBoard.grid.GetPath(unitNode, node);
        }

        private void Update()
        {
            // The null-conditional covers the case where no mouse is present, and comparing with
            // true treats that null as not pressed.
            if (UnityEngine.InputSystem.Mouse.current?.leftButton.wasPressedThisFrame == true && hoverNode != null)
            {
                MoveUnitToPos(hoverNode);
            }
        }

        private void MoveUnitToPos(Node node)
        {
        }

        public void OnMoveToNextNode(Node node)
        {
            unitAgent.MoveToNextNode();
            unitNode = node;
        }

        public void OnMoveFinis()
        {
            isMooving = false;
        }

        private void LogNeighbours(Node node)
        {
            if (node == null)
            {
                return;
            }

            var s = node.name + "\n";

            // Empty neighbour slots are skipped. The log shows the node name on its own line, then
            // the neighbour names, each followed by a comma.
            for (var i = 0; i < node.Neighbours.Length; i++)
            {
                if (node.Neighbours[i] != null)
                {
                    s += node.Neighbours[i].name + ",";
                }
            }

            Debug.Log(s);
        }
    }
}
