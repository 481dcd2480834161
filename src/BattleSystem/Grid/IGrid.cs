/*
 * Grid contract covering several jobs: building the grid and its nodes, node lookup by index, and
 * pathfinding with optional limits. It also covers path cost, reachable-node search through a
 * supplied search function, and conversion between nodes, indices and world positions.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Grid
{
    public interface IGrid
    {
        void SetNodeEffectCallback(Action<ActionEffect> applyEffect);
        void CreateGrid(int width, int length);
        void CreateNodes();
        Node GetNode(int i, int j);
        Node GetNodeUnsafe(int i, int j);
        Node GetNode(int i, int j, int direction);
        /// <summary>
        /// maxDistance defaults to -1 and both flags default to false, so GetPath(origin, goal)
        /// passes those values.
        /// </summary>
        List<Node> GetPath(Node origin, Node goal, int maxDistance = -1, bool ignoreStoppingTransitions = false, bool enableOnOccupied = false);
        List<Node> GetPathIgnoringObstales(Node origin, Node goal, int maxDistance = -1, bool ignoreStoppingTransitions = false, bool enableOnOccupied = false);
        float GetPathCost(List<Node> nodes);
        void Initialization();
        Node[] GetAllNodes();
        List<Node> GetReachableNodes(Func<Node, int, IGrid, List<Node>> searchAlgorithm, Node origin, int maxDistance, IGrid grid);
        Node GetClosestNodeOnGrid(Vector3 worldPos);
        /// <summary>
        /// The node's two grid indices come back as a Tuple&lt;int, int&gt;.
        /// </summary>
        Tuple<int, int> FindNodeIndex(Node node);
        int Lenght { get; }
        int Width { get; }
    }
}
