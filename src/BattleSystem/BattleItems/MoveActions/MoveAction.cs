/*
 * Handles the basic path move. Move picks a swim or walk animation from the owner's tile and
 * passes the path to the turn-based agent, which walks it node by node. StopActionOnNode decides
 * whether the unit must halt at a node because of a tile-level change or an adjacent enemy. As a
 * side effect, it destroys the unit's current tile when that tile breaks on traversal. The action
 * has no cooldown and is not aimed at units.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.MoveActions
{
    public class MoveAction : IMoveActionItem
    {
        private UnitTurnBaseAgent turnBaseAgent;
        private int movementPoints;
        private AnimationUnitSetup animationSetup;

        private Unit owner;

        public bool IsExecutableOnUnits => false;

        public bool Overtaken { get; set; }

        public AnimationUnitSetup AnimationSetup => animationSetup;

        public MoveAction(Unit owner, UnitTurnBaseAgent turnBaseAgent, int movementPoints, AnimationUnitSetup animationSetup)
        {
            this.owner = owner;
            this.turnBaseAgent = turnBaseAgent;
            this.movementPoints = movementPoints;
            this.animationSetup = animationSetup;
        }

        public int Range => movementPoints;
        public string Name => "Move";

        public GridSearchType GetMovementSearchType()
        {
            // Airborne AI units search the grid as flyers, and every other owner uses walking
            // search.
            if (owner is AIUnit aiu && aiu.InAir)
            {
                return GridSearchType.Flying;
            }

            return GridSearchType.BasicWalking;
        }
        public void Move(List<Node> path, bool somethingInHand = false)
        {

            // A sunken tile always means swimming. On other tiles, the walk animation is set only
            // when nothing is in hand; otherwise the current animation is left as it is.
            if (owner.currentNode.tileLevel == TileLevel.Sunken)
            {
                owner.UnitAnimatorBaseController.SetBasicSwimming();
            }
            else if (!somethingInHand)
            {
                owner.UnitAnimatorBaseController.SetBasicWalk();
            }

            turnBaseAgent.SetPath(path);
        }

        public bool IsMoveExecutableOnPath(List<Node> path)
        {
            return true;
        }

        public bool StopActionOnNode(Unit unit, Node node)
        {
            // This is true when any neighbour of node, other than the unit's own node and on the
            // unit's tile level, holds an enemy unit. Airborne AI units never trigger it.
            bool neighboursFilter = node.Neighbours.ToList().Any(N =>
            {
                if (N != null && N != unit.currentNode && N.tileLevel == unit.currentNode.tileLevel && N.GetActiveObject() != null && N.GetActiveObject() is IUnit activeObject && N.GetActiveObject().IsEnemyTo(unit))
                {
                    if (unit is AIUnit airUnit && airUnit.InAir)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            });

            bool flying = unit is AIUnit aiu && aiu.InAir;

            ITrait athletic = unit.GetTraitByType<Athletic>();
            bool mountaineer = unit.GetTraitByType<Mounteneer>() != null;
            // A level difference blocks the move, and flying clears the block. The mountaineer
            // check comes after the flying check and replaces the result even for flyers: a
            // mountaineer is blocked only while its own node is below level 0, whatever the level
            // of node.
            bool mountainBlock = unit.currentNode.tileLevel != node.tileLevel;

            if (flying)
            {
                mountainBlock = false;
            }

            if (mountaineer)
            {
                mountainBlock = unit.currentNode.tileLevel < 0;
            }


            // Querying has a side effect: if the unit's current tile breaks on traversal, the tile
            // is destroyed here.
            if (unit.currentNode.TileCharacteristics.destroyedOnTraversal)
            {
                unit.currentNode.DestroyTile();
            }



            // The unit stops on a level block, or next to an enemy unless it has the athletic
            // trait.
            return mountainBlock || (neighboursFilter && athletic == null);
        }

        public bool IsInCooldown()
        {
            return false;
        }

        public int RemaingingCooldown
        {
            get
            {
                return 0;
            }
        }

        public int Cooldown
        {
            get
            {
                return 0;
            }
        }

        public void DecreaseCooldown()
        {

        }

        /// <summary>
        /// Always true, so movement continues along the whole path, unlike pull, push, swap and
        /// teleport.
        /// </summary>
        public bool ShouldMoveToNextNode()
        {

            return true;
        }
    }
}
