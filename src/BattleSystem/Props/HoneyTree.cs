/*
 * A unit shakes this tree to knock honey onto the tile beyond it. Activate records the activating
 * unit's node and the push direction, plays the unit's push animation and waits for its HitTarget
 * event. ApplyEffectsOnHit then drops the serialized Honey child on the far tile, gives a unit
 * standing there the HoneyTrait directly, or does nothing. In the first two cases the tree clears
 * its node and destroys itself, and every branch invokes onFinished.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class HoneyTree : Prop, IActivate
    {
        public const string ACTIVATOR_ID = "Honey Tree";

        [SerializeField] private Honey honey;
        private int direction;
        private Node startNode;
        private Action onFinished;
        private IActiveObject owner;

        public System.Action OnPickedUp { get; set; }

        public List<string> ActivatorsIdTypes => new List<string> { ACTIVATOR_ID };
        public bool CanShareSpace => false;
        public bool ApplyOnActivate => false;
        public Node CurrentNode => currentNode;
        public int Damage => 0;



        public void Activate(Node node, Node ownerNode, Action onFinished)
        {
            startNode = node;
            this.onFinished = onFinished;
            // The direction is computed from the activator's node to the tree. ApplyEffectsOnHit
            // reuses it to pick the tree's neighbour on that side.
            direction = ActionPullTargetFinderUtils.DirectionTargetNode(node, currentNode);

            owner = ownerNode?.GetActiveObject();

            (node.GetActiveObject() as IUnit).GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.PushShelf));
            (node.GetActiveObject() as IUnit).GetAnimationController().HitActionDefault();

            (node.GetActiveObject() as IUnit).GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
        }

        /// <summary>
        /// Unsubscribes on the first event it receives, whatever its type. Only a HitTarget event
        /// applies the effects.
        /// </summary>
        private void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            (startNode.GetActiveObject() as IUnit).GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
            if (animationEvent == AnimationEvents.HitTarget)
                ApplyEffectsOnHit();
        }

        private void ApplyEffectsOnHit()
        {
            Node honeyEndNode = currentNode.Neighbours[direction];
            if (CanMoveFromNode(honeyEndNode, currentNode) && honeyEndNode.GetActiveObject() == null)
            {
                // Reparents the honey before the tree is destroyed, because Unity destroys
                // children along with their parent and the honey would otherwise vanish with the
                // tree.
                honey.transform.SetParent(transform.parent);
                honey.Initialise(honeyEndNode);
                honey.transform.position = honeyEndNode.WorldPosition;
                currentNode.SetActiveObject(null);
                onFinished.Invoke();
                Destroy(gameObject);
            }
            else if (honeyEndNode.GetActiveObject() is IUnit)
            {
                (honeyEndNode.GetActiveObject() as IUnit).AddTemporaryTrait(new HoneyTrait());
                currentNode.SetActiveObject(null);
                onFinished.Invoke();
                Destroy(gameObject);
            }
            else
            {
                // The tile is blocked and holds no unit, so the tree and its honey stay in place
                // and the action just completes.
                onFinished.Invoke();
            }
        }

        /// <summary>
        /// A tile accepts the honey only if it exists, is passable, has a tile level no higher than
        /// the tree's tile and has its grid tile component enabled.
        /// </summary>
        private bool CanMoveFromNode(Node goToNode, Node currentNode)
        {
            return goToNode != null && goToNode.TileCharacteristics.passable
                   && (int)goToNode.tileLevel <= (int)currentNode.tileLevel && goToNode.GridTile.enabled;
        }

        /// <summary>
        /// Builds a preview holding the single tile the honey would land on, given this unit's
        /// position. It also overwrites the direction field that ApplyEffectsOnHit reads.
        /// </summary>
        public List<TilePropsUi> GetAffectedNode(IUnit unit)
        {
            direction = ActionPullTargetFinderUtils.DirectionTargetNode(unit.currentNode, currentNode);
            Node honeyEndNode = currentNode.Neighbours[direction];
            return new List<TilePropsUi>
            {
                new TilePropsUi
                {
                    Node = honeyEndNode
                }
            };
        }

        public bool IsPossibleToMove(Node requiredNode)
        {
            int direction = ActionPullTargetFinderUtils.DirectionTargetNode(requiredNode, currentNode);
            Node honeyEndNode = currentNode.Neighbours[direction];
            return CanMoveFromNode(honeyEndNode, currentNode);
        }
    }
}
