/*
 * A pushable ladder that, while it stands on a node, opens a passage between that node and its
 * neighbour in the ladder's orientation direction. Orientation is an index in 45-degree steps. It
 * sets both the visual rotation and the two sides from which the ladder may be pushed or pulled.
 * MoveStarted closes the passage at the node being left and MoveEnded opens it at the node
 * reached, each time in both directions.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;
using VeldeFen.Highwater.BattleSystem.Grid;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class MovingLaddersProp : TravelingProp
    {
        public const string ACTIVATOR_ID_PUSH_LADDERS = "Push Ladders";

        [SerializeField] private Transform hookPosition;

        public override Transform HookPosition => hookPosition;
        public override List<string> ActivatorsIdTypes => new List<string> { ACTIVATOR_ID_PUSH_LADDERS };
        public override bool CanShareSpace => true;

        [SerializeField] private int orientation;

        public void SetOrientation(int propOrientation)
        {
            orientation = propOrientation;
            // Rotates about Y by 45 degrees per step; for example, orientation 2 gives 90 degrees.
            transform.localEulerAngles = Vector3.up * (propOrientation * 45);
        }

        public override bool IsPossibleToMove(Node node)
        {
            int direction = ActionPullTargetFinderUtils.DirectionTargetNode(node, currentNode);
            // Two direction indices are used. direction, computed from the activator's node to the
            // ladder, picks the destination neighbour. directionActiveObject, computed the other
            // way, must be one of the allowed activation positions.
            int directionActiveObject = ActionPullTargetFinderUtils.DirectionTargetNode(currentNode, node);
            Node ladderEndNode = currentNode.Neighbours[direction];
            List<int> availableActivationPositions = GetAvailableActivationPositions();
            return CanMoveFromNode(ladderEndNode, currentNode) && (availableActivationPositions.Contains(directionActiveObject));
        }

        public override bool IsPossibleToPull(Node fromNode)
        {
            int direction = ActionPullTargetFinderUtils.DirectionTargetNode(currentNode, fromNode);
            int directionActiveObject = ActionPullTargetFinderUtils.DirectionTargetNode(fromNode, currentNode);
            // Reads the destination from NeighboursAll of the node of the object on the ladder's
            // node, so an entry cleared in Neighbours does not hide it.
            Node ladderEndNode = currentNode.GetActiveObject().currentNode.NeighboursAll[direction];
            List<int> availableActivationPositions = GetAvailableActivationPositions();
            return CanMoveFromNode(ladderEndNode, currentNode) && (availableActivationPositions.Contains(directionActiveObject));
        }

        /// <summary>
        /// Only perpendicular sides are allowed. Orientation 0 or 4 gives positions 2 and 6, and
        /// orientation 2 or 6 gives 0 and 4. Any other orientation gives an empty list, which makes
        /// IsPossibleToMove and IsPossibleToPull return false.
        /// </summary>
        private List<int> GetAvailableActivationPositions()
        {
            List<int> positions = new List<int>();
            switch (orientation)
            {
                case 0:
                case 4:
                    {
                        positions.Add(2);
                        positions.Add(6);
                        break;
                    }
                case 2:
                case 6:
                    {
                        positions.Add(0);
                        positions.Add(4);
                        break;
                    }
            }
            return positions;
        }

        protected override bool CanBeRotated() => false;

        protected override void MoveStarted(Node startNode)
        {
            // With no neighbour in the orientation direction there is no passage to close.
            Node firstFirstCornerNeighbour = startNode.Neighbours[orientation];
            if (firstFirstCornerNeighbour == null) return;

            int indexFirstFirstCornerNeighbor = firstFirstCornerNeighbour.GetNodeIndexFromDirection(orientation);
            // The passage is closed on both nodes: each node gets an unpassable index and loses
            // its Neighbours entry toward the other.
            startNode.AddUnpassableNeighboursNodeIndex(indexFirstFirstCornerNeighbor);
            startNode.Neighbours[orientation] = null;

            int reverseDirection = ActionPullTargetFinderUtils.DirectionTargetNode(firstFirstCornerNeighbour, startNode);
            int indexFirstCornerNeighborReverse =
                firstFirstCornerNeighbour.GetNodeIndexFromDirection(reverseDirection);
            firstFirstCornerNeighbour.AddUnpassableNeighboursNodeIndex(indexFirstCornerNeighborReverse);
            firstFirstCornerNeighbour.Neighbours[reverseDirection] = null;
        }

        protected override void MoveEnded(Node endNode)
        {
            // Uses NeighboursAll because Neighbours[orientation] may have been cleared by an
            // earlier MoveStarted on this node.
            Node firstFirstCornerNeighbour = endNode.NeighboursAll[orientation];
            if (firstFirstCornerNeighbour == null) return;

            int indexFirstFirstCornerNeighbor = firstFirstCornerNeighbour.GetNodeIndexFromDirection(orientation);
            endNode.RemoveUnpassableNeighbourNodeIndex(indexFirstFirstCornerNeighbor);
            endNode.Neighbours[orientation] = firstFirstCornerNeighbour;

            int reverseDirection = ActionPullTargetFinderUtils.DirectionTargetNode(firstFirstCornerNeighbour, endNode);
            int indexFirstCornerNeighborReverse =
                firstFirstCornerNeighbour.GetNodeIndexFromDirection(reverseDirection);
            firstFirstCornerNeighbour.RemoveUnpassableNeighbourNodeIndex(indexFirstCornerNeighborReverse);
            firstFirstCornerNeighbour.Neighbours[reverseDirection] = endNode;
        }
    }
}
