/*
 * Acts as one half of a two-part car on the battle grid, whose door can be split off by activating
 * the car. Activate records undo state, then detaches the door and hands the move to doorProp only
 * when IsPossibleToMove on the door agrees. IsPossibleToMove derives direction indices between
 * nodes, checks that the neighbour in that direction is usable from both this node and the
 * connected half's node, and checks the allowed-direction list built from where the other half
 * lies. The only state saved in the memento is whether the door is still attached; damage and
 * affected-node queries are passed straight to doorProp.
 */
using System;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.UndoSystem;
using VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    /// <summary>
    /// A Car Prop which represents the operational or environmental elements in a battle
    /// - Car body blocks the Unit to climb on a Tile "Environment type tile
    /// - The door can be "attacked" to remove it from the body. 
    /// </summary>
    [Serializable]
    public class CarProp : Prop, IActivate, IOriginator<IMemento>
    {
        [SerializeField]
        private CarProp connectedProp;
        [SerializeField]
        private int damage = 1;
        // visual of you main part
        [SerializeField]
        private GameObject visualObject;

        private bool doorAttached = true;

        /// <summary>
        /// Shared by every CarProp instance and only ever incremented, so each constructed car gets
        /// a new number.
        /// </summary>
        private static int id;

        public int ID { get; private set; }

        public int ConnectionID { get; private set; }

        /// <summary>
        /// Builds a new one-element list on every read, so callers can change it without affecting
        /// the prop.
        /// </summary>
        public List<string> ActivatorsIdTypes => new List<string> { ACTIVATOR_ID_CAR };

        /// <summary>
        /// Constructor sets the ID
        /// </summary>
        public CarProp()
        {
            // Pre-increment, so the first car constructed gets ID 1, the second ID 2, and so on.
            ID = ++id;
        }

        #region IActivate

        public const string ACTIVATOR_ID_CAR = "Activate Car";

        public Node CurrentNode => currentNode;

        public int Damage => damage;

        public bool CanShareSpace => false;

        public bool ApplyOnActivate => true;

        public Action OnPickedUp { get; set; }

        [SerializeField]
        private CarDoorProp doorProp;

        public void Activate(Node node, Node node2, Action onFinished)
        {
            // Runs before doorAttached is cleared below, so whatever is recorded still sees the
            // door attached.
            UndoManager.Record(this);
            // Once doorAttached is false this whole block is skipped, so later activations only
            // turn off the glow.
            if (doorAttached && doorProp != null)
            {
                // The attack type is set before the door's own move check, which follows on the
                // next line.
                doorProp.AttackAction = AttackActionType.Melee;
                if (doorProp.IsPossibleToMove(node))
                {
                    doorAttached = false;
                    doorProp.Activate(node, node2, onFinished);
                }
            }

            // Runs whether or not the door was moved.
            DisableGlowingEffect();
        }

        public bool IsPossibleToMove(Node node)
        {
            // A detached door or an inactive door object means the car can never be activated
            // again.
            if (doorAttached == false || !doorProp.gameObject.activeInHierarchy)
            {
                return false;
            }

            // fromDirection and toDirection come from the same helper with the nodes swapped; both
            // are later used as indices into Neighbours.
            var fromDirection =
                ActionPullTargetFinderUtils.DirectionTargetNode(node, currentNode);
            var toDirection =
                ActionPullTargetFinderUtils.DirectionTargetNode(currentNode, node);
            // Direction from this half toward the connected half; it decides which directions are
            // allowed below.
            var blockDirection =
                ActionPullTargetFinderUtils.DirectionTargetNode(currentNode, connectedProp.currentNode);

            var avaibleActivateionPositions =
                GetAvaiableActivateionPositions(blockDirection, toDirection);

            // The neighbour in fromDirection must be usable from both halves of the car, not just
            // this one.
            var canMoveOnNodeCar = CanMoveFromNode(currentNode, fromDirection);
            var canMoveOnNodeCar2 = CanMoveFromNode(connectedProp.currentNode, fromDirection);
            var canMoveFromDestinations = avaibleActivateionPositions.Contains(toDirection);
            // All four checks must pass; the door's own check runs last and only if the others
            // succeeded.
            return canMoveOnNodeCar && canMoveOnNodeCar2 && canMoveFromDestinations
                                   && doorProp.IsPossibleToMove(node);
        }

        private bool CanMoveFromNode(Node node, int requiredNode)
        {
            // The length check comes first so the short-circuit keeps the array index in range;
            // the neighbour must be passable, enabled and no higher than this node.
            return requiredNode < node.Neighbours.Length &&
                   node.Neighbours[requiredNode] != null &&
                   node.Neighbours[requiredNode].tileType == TileType.Passable &&
                   node.Neighbours[requiredNode].tileLevel <= node.tileLevel &&
                   node.Neighbours[requiredNode].GridTile.enabled;
        }

        /// <summary>
        /// Called with toDirection as the second argument. Example: unableDirection 0 and
        /// fromDirection 2 gives [2, 6, 1, 7]. If fromDirection falls on the same axis pair as
        /// unableDirection (0/4 or 2/6), or unableDirection is anything other than 0, 2, 4 or 6,
        /// the list stays empty and the move is refused.
        /// </summary>
        private List<int> GetAvaiableActivateionPositions(int unableDirection, int fromDirection)
        {
            List<int> positions = new List<int>();

            if (unableDirection == 0 || unableDirection == 4)
            {
                if (fromDirection != 0 && fromDirection != 4)
                {
                    positions.Add(2);
                    positions.Add(6);
                    if(unableDirection == 0)
                    {
                        positions.Add(1);
                        positions.Add(7);
                    }
                    if (unableDirection == 4)
                    {
                        positions.Add(3);
                        positions.Add(5);
                    }
                }
            }
            else if (unableDirection == 2 || unableDirection == 6)
            {
                if (fromDirection != 2 && fromDirection != 6)
                {
                    positions.Add(0);
                    positions.Add(4);
                    if (unableDirection == 2)
                    {
                        positions.Add(1);
                        positions.Add(3);
                    }
                    if (unableDirection == 6)
                    {
                        positions.Add(5);
                        positions.Add(7);
                    }
                }
            }

            return positions;
        }
        #endregion


        /// <summary>
        /// Only the main half shows the visual. This sets just this side's reference; the partner's
        /// connectedProp is not changed by this call.
        /// </summary>
        public void SetupConnection(CarProp connectedProp, bool isMain)
        {
            visualObject.SetActive(isMain);
            this.connectedProp = connectedProp;
        }

        public CarProp GetConenction()
        {
            return connectedProp;
        }

        /// <summary>
        /// Sets ID for Undo-Redo operation
        /// </summary>
        /// <param name="id"></param>
        public void SetIDExternal(int id)
        {
            ID = id;
        }

        /// <summary>
        /// 	Sets Connection-ID for Undo-Redo operation
        /// </summary>
        /// <param name="id"></param>
        public void SetConnectionIDExternal(int id)
        {
            ConnectionID = id;
        }

        /// <summary>
        /// Both damage values go to the door; the car keeps neither.
        /// </summary>
        public void SetDamageAndReducedDamage(int damage, int reducedDamage)
        {
            doorProp.SetDamageAndReducedDamage(damage, reducedDamage);
        }

        public List<TilePropsUi> GetAffectedNode(IUnit unit)
        {
            return doorProp.GetAffectedNode(unit);
        }

        /// <summary>
        /// For state restore / reset
        /// </summary>
        private Guid _originatorId = Guid.Empty;

        /// <summary>
        /// Gets the Origin ID
        /// </summary>
        /// <returns>The Origin ID</returns>
        public Guid OriginatorId()
        {
            // Creates a Guid on the first call and returns that same value on every later call.
            if (_originatorId != Guid.Empty)
            {
                return _originatorId;
            }
            
            return _originatorId = Guid.NewGuid();
        }

        /// <summary>
        /// Create a Backup object via memento 
        /// </summary>
        /// <returns>An Object with current attackDoor </returns>
        public IMemento CreateMemento()
        {
            // Only doorAttached is captured; IDs, the connection and the door's own state are not
            // part of this memento.
            return new CarPropMemento()
            {
                DoorAttached = doorAttached
            };
        }

        /// <summary>
        /// Recreates an old Obj
        /// </summary>
        /// <param name="memento">The Memento to interpret and restore state</param>
        public void SetupFromMemento(IMemento memento)
        {
            // A memento of any other type is ignored and leaves the state as it was.
            if (memento is not CarPropMemento carMemento)
            {
                return;
            }

            doorAttached = carMemento.DoorAttached;
        }
    }
}
