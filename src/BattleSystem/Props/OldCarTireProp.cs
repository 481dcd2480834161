/*
 * Lets a unit pick up a tire prop lying on a grid node and carry it in its hands; the class is
 * marked obsolete. Activate removes the unit's current attack action, plays a pickup animation and
 * waits for the HitTarget animation event. At that point AddTireToHand parents the tire to the
 * unit, gives the unit a temporary tire-throw action and clears the prop from its node. SetRolling
 * and SetOnDestinationNode switch the visual child between a raised, tipped pose and its resting
 * pose. GetNodesInDirection walks the grid from the tire's node to list the nodes a push would
 * cross.
 */
using System;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using static VeldeFen.Highwater.BattleSystem.Units.UnitEquipPositions;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    [Obsolete]
    public class OldCarTireProp : TravelingProp
    {
        protected IUnit unit;
        /// <summary>
        /// Holds the caller's completion callback, because the inherited onFinished field is taken
        /// over by SetOnDestinationNode.
        /// </summary>
        private Action onDestinationReached;
        [SerializeField]
        private Transform visualObj;
        
        public override List<string> ActivatorsIdTypes => new List<string>()
        {
            "Push tire"
        };

        public override bool CanShareSpace => true;

        protected override void OnRotationFinished()
        {
            
        }

        public override void Activate(Node node, Node ownerNode, Action onFinished)
        {
            onDestinationReached = onFinished;
            // When the inherited onFinished callback is invoked, the tire's pose is reset first
            // and only then is the caller's callback run.
            this.onFinished = SetOnDestinationNode;
            
            // If the activator node holds no IUnit, the cast yields null and the call below throws
            // a NullReferenceException.
            unit = node.GetActiveObject() as IUnit;
                        
            // The pickup animation and the event subscription start only once the unit's current
            // attack action has been removed.
            unit!.RemoveCurrentAttackAction(() =>
            {
                unit.GetAnimationController().OverrideAnimation(
                    ItemAnimatorController.Instance.GetAnimation(AnimationClipType.PickupCan));
                
                unit.GetAnimationController().HitActionDefault();
                unit.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
            });
        }

        public void SetRolling()
        {
            // Raises the visual half a unit and turns it 90 degrees about its local z axis;
            // SetOnDestinationNode puts both values back to zero.
            visualObj.localPosition = Vector3.up * 0.5f;
            visualObj.localEulerAngles = Vector3.forward * 90;
        }
        
        private void SetOnDestinationNode()
        {
            visualObj.localPosition = Vector3.zero;
            visualObj.localEulerAngles = Vector3.zero;
            // Snaps the root onto the world position of the node the tire has settled on and
            // clears its rotation.
            transform.position = currentNode.WorldPosition;
            transform.localEulerAngles = Vector3.zero;
            onDestinationReached?.Invoke();
        }

        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent == AnimationEvents.HitTarget)
            {
                unit.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                AddTireToHand();
            }
            // The glow is turned off on every animation event, not only on HitTarget. The handler
            // is unsubscribed on HitTarget, so later events from this unit no longer reach it.
            DisableGlowingEffect();
        }
        
        private void AddTireToHand()
        {
            unit.GetAnimationController().OverrideAnimation(
                ItemAnimatorController.Instance.GetAnimation(AnimationClipType.ThrowStoneIdle));
            
            unit.AddTemporaryAttackaction(new ThrowTireItemAction(int.MaxValue, -1, new AnimationUnitSetup(), unit, 
                this, true, false, 0));
            
            // With worldPositionStays false the tire keeps its local offset under the right hand,
            // but the next lines move it in world space.
            gameObject.transform.SetParent(
                unit.GetUnitEquipPositions().GetEquipPosition(UnitEquipPositions.EquipPosition.RightHand), false);

            // Worldpoint halfway between the hands, for example right (1,0,0) and left (-1,0,0)
            // give (0,0,0).
            var localPos = (unit.GetUnitEquipPositions().GetEquipPosition(UnitEquipPositions.EquipPosition.RightHand)
                               .position + unit.GetUnitEquipPositions()
                               .GetEquipPosition(UnitEquipPositions.EquipPosition.LeftHand).position) / 2;
            
            gameObject.transform.position = localPos;

            // The tire now travels with the unit, so its old node no longer holds it.
            currentNode.ActivePropObject = null;
        }
        
        public override List<TilePropsUi> GetAffectedNode(IUnit unit)
        {
            return new List<TilePropsUi>();
        }
        

        /// <summary>
        /// Walks from this prop's node, not from originNode, along the neighbour index that leads
        /// from originNode to targetNode.
        /// </summary>
        public List<Node> GetNodesInDirection(Node originNode, Node targetNode)
        {

            // Finds the neighbour slot among the eight that equals targetNode; if none matches,
            // direction keeps its previous value.
            for (int i = 0; i < 8; i++)
            {
                if (originNode.Neighbours[i] != null && targetNode == originNode.Neighbours[i])
                {
                    direction =  i;
                }
            }
            
            var currentNode = this.currentNode;
            var nextNode = this.currentNode.Neighbours[direction];
            List<Node> affectedNodes = new List<Node>();

            // Each pass steps to the next node if a move is allowed; a node holding an active
            // object is added and ends the walk, and a failed move check also ends it.
            while (true)
            {
                nextNode = currentNode.Neighbours[direction];
                if (CanMoveFromNodeShowcase(nextNode, currentNode))
                {
                    currentNode = nextNode;
                    if(nextNode.GetActiveObject() != null)
                    {
                        affectedNodes.Add(nextNode);
                        break;
                    }
                }
                
                if (!CanMoveFromNodeShowcase(nextNode, currentNode))
                {
                    break;
                }
                
                affectedNodes.Add(nextNode);
            }

            return affectedNodes;
        }
    }
}
