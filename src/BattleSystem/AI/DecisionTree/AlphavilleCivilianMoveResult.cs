/*
 * Moves a civilian toward the evacuation-zone tile with the cheapest path, cut down to what it can
 * cover this turn. Every evacuation tile is costed and the cheapest is kept. A path to it is then
 * fetched again, with an obstacle-ignoring fallback, and trimmed from its far end before
 * MoveOnPath runs.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class AlphavilleCivilianMoveResult : DecisionResult
    {
        public override void Evaluate(AIUnit client)
        {
            float shortestPathLength = 0;
            List<Node> allNodes = client.GetAllNodes();
            allNodes = allNodes.FindAll((T) => T.TileCharacteristics.isEvacuationZone);
            Node selectedNode = null;

            for (int i = 0; i < allNodes.Count; i++)
            {
                List<Node> path = client.getPathToNode(client, allNodes[i]);
                int pathCost = client.getPathCost(path);
                // Strict comparison keeps the first tile on ties: with costs 7, 4, 4 the second
                // tile wins. If there are no evacuation tiles, selectedNode stays null and the
                // method ends without acting.
                if (selectedNode == null || shortestPathLength > pathCost)
                {
                    selectedNode = allNodes[i];
                    shortestPathLength = pathCost;
                }
            }

            if (selectedNode != null)
            {
                List<Node> path = client.getPathToNode(client, selectedNode);
                if (path == null)
                {
                    path = client.getPathToNodeIgnoringObstacles(client, selectedNode);
                }

                if (path == null)
                {
                    // If this leaves no movement points, CanMoveQuery, which needs more than zero,
                    // fails on the next pass and the tree tries its other branches instead of
                    // moving again.
                    client.RemoveMovementPoints();
                    client.DecideOnNextAction();
                    return;
                }

                // Drops the last node until the cost fits the range. For a path costing 9 with
                // range 6, tail nodes are removed until getPathCost reports 6 or less.
                while (client.getPathCost(path) > client.GetRange())
                {
                    path.RemoveAt(path.Count - 1);
                }

                if (path != null)
                {
                    client.MoveOnPath(path, false);
                }
            }
        }
    }
}
