/*
 * Implements a two-part shelf prop that topples onto the tiles beside it when pushed or pulled,
 * damaging attackable objects there. Each half holds the other in connectedProp, and only the main
 * half shows its visual. Hook position, fall animation, node clearing and hiding are all resolved
 * across both halves. Activation either waits for the owner's push animation to fire HitTarget or
 * applies the effects at once. A coroutine then works out the fall direction, damages up to two
 * targets and frees both nodes. It waits for every damage callback before it reports completion
 * and deactivates both halves. IsPossibleToMove and IsPossibleToPull check that both halves have
 * room to fall.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    [Serializable]
    public class ShelfProp : Prop, IActivate
    {
        [SerializeField] private ShelfProp connectedProp;
        [SerializeField] public GameObject visualObject;
        [SerializeField] private Transform hookPosition;

        [SerializeField] private int damage = 1;

        /// <summary>
        /// Counter shared by every shelf instance; each constructor takes the next value, so the
        /// first shelf built gets ID 1. SetIDExternal can overwrite the result.
        /// </summary>
        private static int id;

        public System.Action OnPickedUp { get; set; }

        public override Transform HookPosition
        {
            get
            {
                // When this half's visual is hidden but the partner's is shown, the partner's hook
                // is used. The partner takes the else branch because its own visual is active, so
                // the call does not bounce back here.
                if (!visualObject.activeInHierarchy && connectedProp.visualObject.activeInHierarchy)
                {
                    return connectedProp.HookPosition;
                }
                else
                {
                    return hookPosition;
                }
            }
        }

        public int ID { get; private set; }
        public int ConnectionID { get; private set; }
        public const string ACTIVATOR_ID_SHELF = "PushShelf";

        public virtual List<string> ActivatorsIdTypes => new List<string>() {ACTIVATOR_ID_SHELF};
        
        /// <summary>
        /// Set through SetOwner; while it is null, Activate skips the push animation and applies
        /// the fall immediately.
        /// </summary>
        protected IUnit owner;
        protected Node initiatedFromNode;
        public System.Action OnFinished;

        public Node CurrentNode => currentNode;
        public int Damage => damage;

        public bool CanShareSpace => false;
        public virtual bool ApplyOnActivate => false;
        System.Action _onReturnHook;
        /// <summary>
        /// Set only by PullShelf; it switches ApplyEffectsOnHit from the push direction finder to
        /// the pull one.
        /// </summary>
        bool isPulling;

        public ShelfProp()
        {
            ID = id += 1;
        }

        public void Activate(Node node, Node node2, System.Action onFinished)
        {
            initiatedFromNode = node;
            OnFinished = onFinished;
            // With an owner, the effects wait until the current attack action is removed and the
            // push animation raises its event; without one they run straight away.
            if (owner != null)
            {
                (owner as Unit).RemoveCurrentAttackAction(() =>
                {
                    owner.GetAnimationController()
                        .OverrideAnimation(ItemAnimatorController.Instance
                            .GetAnimation(BattleItems.ItemAnimator.AnimationClipType.PushShelf));
                    owner.GetAnimationController().HitActionDefault();
                    // This handler is removed again inside OnAnimationEventReceived.
                    owner.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
                });
            }
            else
            {
                ApplyEffectsOnHit();
            }
        }

        /// <summary>
        /// Number of TakeDamage calls still waiting for their DamageReceived callback;
        /// ActivateAndDamage does not report completion while it is above zero.
        /// </summary>
        int doingDamageCounter;

        public void PullShelf(Node node, Node node2, System.Action onFinished, System.Action returnHook)
        {
            // ActivateAndDamage invokes the return hook after both nodes are cleared and before
            // the visuals are hidden.
            isPulling = true;
            _onReturnHook = returnHook;
            Activate(node, node2, onFinished);
        }

        /// <summary>
        /// Bypasses the owner animation path, so the fall starts on this call.
        /// </summary>
        public override void ActivateInstantly(Node node, Node node2, System.Action onFinished)
        {
            initiatedFromNode = node;
            OnFinished = onFinished;
            ApplyEffectsOnHit();
        }

        protected virtual void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            // Unsubscribes on the first event of any kind, so the effects are applied only when
            // that first event is HitTarget.
            if (owner != null)
            {
                owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
            }

            if (animationEvent == AnimationEvents.HitTarget)
            {
                ApplyEffectsOnHit();
            }
        }

        protected void ApplyEffectsOnHit()
        {
            int direction = 0;
            if (!isPulling)
            {
                direction = ActionPushTargetFinderUtils.DirectionOfPush(currentNode, initiatedFromNode);
            }
            else
            {
                direction = ActionPullTargetFinderUtils.DirectionTargetNode(currentNode, initiatedFromNode);
            }

            // Directions 3 through 7 play the left fall animation and any other value plays the
            // right one. Both halves receive the same side so they fall together.
            bool isLeft = direction == 6 ||
                          direction == 7 ||
                          direction == 5 ||
                          direction == 4 ||
                          direction == 3;
            ActivateAnimation(isLeft);
            connectedProp.ActivateAnimation(isLeft);
            // OnFinished is read at this point, so Activate and ActivateInstantly set it before
            // calling here.
            StartCoroutine(ActivateAndDamage(direction, OnFinished));
            DisableGlowingEffect();
        }

        public void SetOwner(IUnit owner)
        {
            this.owner = owner;
        }

        public void ActivateAnimation(bool isLeft)
        {
            // Only the visible half animates and plays the fall sound; the hidden half does
            // nothing.
            if (visualObject.activeSelf)
            {
                if (isLeft)
                {
                    visualObject.GetComponent<ShelfAnimator>().ActivateLeft();
                }
                else
                {
                    visualObject.GetComponent<ShelfAnimator>().ActivateRight();
                }

                ItemSoundPool.PlaySound("ShelfFall",this.transform);
            }
        }

        IEnumerator ActivateAndDamage(int direction, Action onFinished)
        {
            
            // Each half hits the neighbour in the same direction from its own node, so a shelf
            // spanning two tiles strikes two tiles. Direction must be a valid index into
            // NeighboursAll, and a null neighbour goes to the else branch.
            var f1 = currentNode.NeighboursAll[direction];
            var f2 = connectedProp.currentNode.NeighboursAll[direction];
            yield return new WaitForSeconds(0.5f);
            // The counter is reset after the delay, just before the damage calls that raise it.
            doingDamageCounter = 0;
            if (f1?.GetActiveObject() != null && f1.GetActiveObject() is IAttackable)
            {
                // Fall damage is added to the base damage; for example, a base of 1 and a fall
                // bonus of 2 deal 3.
                int additionalDamage = GetFallDamage(currentNode, f1);
                doingDamageCounter = doingDamageCounter + 1;
                (f1.GetActiveObject() as IAttackable)?.TakeDamage(damage + additionalDamage, DamageReceived, false);
                PlayGroundSlam(true, f1.GridTile.transform);
            }
            else
            {
                // The slam effect still plays when there is no attackable target, with a null
                // transform if the neighbour is missing.
                PlayGroundSlam(false, f1?.GridTile.transform);
            }

            if (f2?.GetActiveObject() != null && f2.GetActiveObject() is IAttackable)
            {
                int additionalDamage = GetFallDamage(currentNode, f2);
                doingDamageCounter = doingDamageCounter + 1;
                (f2.GetActiveObject() as IAttackable)?.TakeDamage(damage + additionalDamage, DamageReceived, false);
                PlayGroundSlam(true, f2.GridTile.transform);
            }
            else
            {
                PlayGroundSlam(false, f2?.GridTile.transform);
            }

            // Both nodes are cleared before the return hook runs, so the tiles already read as
            // free when it fires.
            ResetNode();
            connectedProp.ResetNode();
            yield return new WaitForSeconds(1f);
            
            _onReturnHook?.Invoke();
            yield return new WaitForSeconds(0.1f);
            visualObject.SetActive(false);
            connectedProp.visualObject.SetActive(false);

            // Waits frame by frame until every TakeDamage call has called back. With two targets
            // the counter starts at 2 and needs both callbacks to reach 0.
            while (doingDamageCounter > 0)
            {
                yield return null;
            }

            onFinished?.Invoke();
            yield return new WaitForSeconds(0.1f);
            connectedProp.gameObject.SetActive(false);
            // Deactivating this GameObject stops coroutines running on it, so it comes last, after
            // onFinished.
            gameObject.SetActive(false);
        }

        private void DamageReceived()
        {
            doingDamageCounter = doingDamageCounter - 1;
        }

        public void ResetNode()
        {
            currentNode.SetActiveObject(null);
        }

        public bool IsPossibleToMove(Node node)
        {
            // direction points from the requesting node to the shelf, which is the way both halves
            // must move. direction2 points back from the shelf to the requester and must be one of
            // the allowed activation sides.
            int direction = ActionPullTargetFinderUtils.DirectionTargetNode(node, currentNode);
            int direction2 = ActionPullTargetFinderUtils.DirectionTargetNode(currentNode, node);
            // The direction from the partner to this half gives the axis the shelf lies on, and
            // that axis selects the allowed sides.
            int mainDirectionCon2 = ActionPullTargetFinderUtils.DirectionTargetNode(connectedProp.currentNode, currentNode);
            List<int> avaiableActivateionPositions = GetAvaiableActivateionPositions(mainDirectionCon2);
            return CanMoveFromNode(currentNode, direction) && CanMoveFromNode(connectedProp.currentNode, direction) &&
                   avaiableActivateionPositions.Contains(direction2);
        }

        public bool IsPossibleToPull(Node node)
        {
            // For a pull both halves move toward the requester, so one direction serves as both
            // the movement check and the side check.
            int direction = ActionPullTargetFinderUtils.DirectionTargetNode(currentNode, node);
            int requiredDirection = direction;
            int mainDirectionCon2 = ActionPullTargetFinderUtils.DirectionTargetNode(connectedProp.currentNode, currentNode);
            List<int> avaiableActivateionPositions = GetAvaiableActivateionPositions(mainDirectionCon2);
            return CanMoveFromNode(currentNode, requiredDirection) &&
                   CanMoveFromNode(connectedProp.currentNode, requiredDirection) && avaiableActivateionPositions.Contains(direction);
        }

        List<int> GetAvaiableActivateionPositions(int unableDirection)
        {
            var outList = new List<int>();
            // For example, halves joined along direction 0 or 4 can be activated only from 2 or 6,
            // and the reverse also holds. Any other axis returns an empty list, which makes every
            // move and pull check fail.
            if (unableDirection == 0 || unableDirection == 4)
            {
                outList.Add(2);
                outList.Add(6);
            }
            else if (unableDirection == 2 || unableDirection == 6)
            {
                outList.Add(0);
                outList.Add(4);
            }
            return outList;
        }

        bool CanMoveFromNode(Node node, int requiredNode)
        {
            // A move needs an in-range, non-null neighbour that holds no Prop, a Normal tile no
            // higher than the current one, and an enabled grid tile. Objects on that neighbour
            // that are not Props do not block.
            if (requiredNode < node.Neighbours.Length && node.Neighbours[requiredNode] != null)
            {
                if (!(node.Neighbours[requiredNode].GetActiveObject() != null &&
                      node.Neighbours[requiredNode].GetActiveObject() is Prop))
                {
                    if (node.Neighbours[requiredNode].tileType == TileType.Normal &&
                        (int) node.Neighbours[requiredNode].tileLevel <= (int) node.tileLevel)
                    {
                        return node.Neighbours[requiredNode].GridTile.enabled;
                    }
                }
            }

            return false;
        }

        public void SetupConnection(ShelfProp connectedProp, bool isMain)
        {
            // Only the main half shows its visual; HookPosition and ActivateAnimation defer to
            // whichever half is visible.
            visualObject.SetActive(isMain);
            this.connectedProp = connectedProp;
        }

        public ShelfProp GetConenction()
        {
            return connectedProp;
        }

        public void SetIDExternal(int id)
        {
            ID = id;
        }

        public void SetConnectionIDExternal(int id)
        {
            ConnectionID = id;
        }

        public void SetDamage(int damage)
        {
            this.damage = damage;
        }

        public List<TilePropsUi> GetAffectedNode(IUnit unit)
        {
            // Both affected tiles use the same neighbour index, one beside each half, and each is
            // marked as last.
            var index = ActionPushTargetFinderUtils.FindTargetNode(ActionPushTargetFinderUtils.FindMyNodeIndex(unit, CurrentNode));
            return new List<TilePropsUi>()
            {
                new TilePropsUi() {Node = currentNode.Neighbours[index], IsLast = true},
                new TilePropsUi() {Node = this.GetConenction().currentNode.Neighbours[index], IsLast = true}
            };
        }

        public override void SetTargetable(bool isTargetable)
        {
            // Passes true whatever argument is given, so the shelf stays targetable.
            base.SetTargetable(true);
        }
    }
}
