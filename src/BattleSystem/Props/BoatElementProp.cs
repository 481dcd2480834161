/*
 * A piece of a multi-tile boat that steps one tile in a given direction and reports whether the
 * tile in that direction is taken.
 */
using VeldeFen.Highwater.BattleSystem.Grid;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class BoatElementProp : Prop
    {
        public void Move(int orientation)
        {
            Node toNode = currentNode.Neighbours[orientation];
            // With no neighbour in that direction the element stays where it is.
            if (toNode != null)
            {
                currentNode.SetActiveObject(null);
                currentNode = toNode;
                currentNode.SetActiveObject(this);
                this.transform.position = currentNode.WorldPosition;
            }
        }

        public bool IsTileOccupied(int orientation)
        {
            if(currentNode.Neighbours[orientation] == null)
            {
                // A missing tile counts as free, not occupied.
                return false;
            }
            return currentNode.Neighbours[orientation].GetActiveObject() != null;
        }
    }
}
