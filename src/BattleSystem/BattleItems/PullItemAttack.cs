/*
 * Moves whatever stands on the target tile one tile along a direction derived from the target's
 * node and the owner's node, once the owner's attack animation reports a hit. StartItemAction
 * plays the owner's clip. The HitTarget event then reaches OnAnimationEventReceived, which calls
 * ApplyEffectsOnHit. That method optionally flies the bullet to the target first, and AttackAction
 * then picks a handler by the kind of object on the tile. Props move through their own activation
 * calls. Enemy units are either slid over by the PullObject coroutine or dropped with a fall
 * animation when the destination is lower, and a unit already standing there may be shoved one
 * tile further. Fallen units are kept in fallenUnits and share the event handler, which finishes
 * the action and restores their animations; the shouldCallback field decides whether CheckFinish
 * may also report completion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Library.Utils;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    [Obsolete]
    public class PullItemAttack : AttackItemAction
    {
        private const float BULLET_SPEED = 20;
        /// <summary>
        /// Passed to Vector3.MoveTowards scaled by Time.deltaTime, so it is world units per second;
        /// at 0.8 a one-unit step takes roughly a second.
        /// </summary>
        private const float PULL_OBJECT_SPEED = .8f;
        /// <summary>
        /// Seconds handed to SetupOnHitAnimationFinished as the wait after the hit animation.
        /// </summary>
        private const float END_WAIT_TIME = 1;

        /// <summary>
        /// Returned by Name; an empty alias given to the constructor becomes "Pull".
        /// </summary>
        private readonly string alias;
        /// <summary>
        /// Unit whose fall or death animation is being set up in the latest fall callback; each
        /// callback overwrites it.
        /// </summary>
        private Unit targetUnit;
        /// <summary>
        /// Units given a fall, drown or death clip plus an event subscription;
        /// OnAnimationEventReceived releases them and empties the list.
        /// </summary>
        private readonly List<Unit> fallenUnits = new List<Unit>();

        /// <summary>
        /// Copied from PullObject's argument. It is false while a middle unit's fall animation is
        /// pending, so CheckFinish leaves completion to the animation event path.
        /// </summary>
        private bool shouldCallback = true;

        public PullItemAttack(int range, string alias, int damage, int totalAttacks, IUnit owner,
            ItemAnimator.AnimationUnitSetup animationUnitSetup,
            Inventory.WeaponItemType weaponItemType) : base(range, totalAttacks, animationUnitSetup, owner, false,
            false, 0, weaponItemType)
        {
            searchType = GridSearchType.SightReachableElevated;
            this.alias = alias.Length > 0 ? alias : "Pull";
            Damage = damage;
            visualItem = VisualItemGenerator.Instance.Get(animationUnitSetup.visualItemType);
            // The bullet is only taken when a visual item exists and offers one, which lets
            // ApplyEffectsOnHit animate it before the pull resolves.
            if (HasVisualItem && visualItem.GetBullet() != null)
            {
                bullet = visualItem.GetBullet();
                hasBullet = true;
            }
        }

        public override string Name => alias;

        public override void ApplyEffectsOnHit()
        {
            // The wait is armed on both paths below, whether or not a bullet flies first.
            SetupOnHitAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT, END_WAIT_TIME);
            // Without a bullet the pull resolves in this same call; otherwise it waits for the
            // coroutine, which runs on the owner.
            if (bullet == null)
            {
                AttackAction();
                return;
            }

            ((Unit)owner).StartCoroutine(MoveBulletToTarget());
        }

        /// <summary>
        /// Detaches the bullet so it sits in world space and turns it toward the target tile. It
        /// waits for the end of the frame, then snaps the bullet onto that tile and resolves the
        /// pull; PullObject later drags the bullet along with the pulled unit.
        /// </summary>
        private IEnumerator MoveBulletToTarget()
        {
            bullet.transform.SetParent(null);
            bullet.transform.LookAt(target.GridTile.transform.position);
            yield return new WaitForEndOfFrame();
            bullet.transform.position = target.GridTile.transform.position;
            AttackAction();
        }

        /// <summary>
        /// The first matching case wins. Anything not covered, such as an empty tile or an object
        /// that is friendly or not IMoveable, leaves the board unchanged.
        /// </summary>
        private void AttackAction()
        {
            var activeObject = target.GetActiveObject();

            switch (activeObject)
            {
                case ShelfProp shelfProp:
                    ActionOnShelfProps();
                    break;
                case ShoppingCartProp _:
                case OldCarTireProp _:
                case MovingLaddersProp _:
                    ActionOnTravelingProps();
                    break;
                case MultipleTileProp multipleTileProp:
                    ActionOnMultipleTileProp(multipleTileProp);
                    break;
                default:
                {
                    if (activeObject != null && activeObject.IsEnemyTo(owner) && activeObject is IMoveable)
                    {
                        ActionOnMoveableActors(activeObject);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// A shelf occupies its node and a connected node. The same direction index is applied to
        /// both, so both halves shift in parallel. SetOwner runs before the movability check, and a
        /// failed check leaves the shelf and the visual item untouched.
        /// </summary>
        private void ActionOnShelfProps()
        {
            int pushNodeIndex = ActionPullTargetFinderUtils.DirectionTargetNode(target.GetActiveObject().currentNode,
                owner.currentNode);
            ShelfProp shelfObject = (ShelfProp)target.GetActiveObject();
            shelfObject.SetOwner(owner);
            if (!shelfObject.IsPossibleToMove(owner.currentNode))
            {
                return;
            }

            visualItem?.Reset();
            shelfObject.ActivateInstantly(shelfObject.currentNode.Neighbours[pushNodeIndex],
                shelfObject.GetConenction().currentNode.Neighbours[pushNodeIndex], onActionFinished);
        }

        private void ActionOnTravelingProps()
        {
            // Unlike the shelf, the direction from DirectionTargetNode is first converted by
            // FindTargetNode, and the resulting neighbour is passed as both arguments of
            // ActivateInstantly.
            int pushNodeIndex =
                ActionPullTargetFinderUtils.FindTargetNode(
                    ActionPullTargetFinderUtils.DirectionTargetNode(target.GetActiveObject().currentNode,
                        owner.currentNode));
            TravelingProp travelingPush = (TravelingProp)target.GetActiveObject();

            if (!travelingPush.IsPossibleToMove(owner.currentNode))
            {
                return;
            }

            visualItem?.Reset();
            travelingPush.ActivateInstantly(travelingPush.currentNode.Neighbours[pushNodeIndex],
                travelingPush.currentNode.Neighbours[pushNodeIndex], onActionFinished);
        }

        /// <summary>
        /// The prop chooses its own destination: Activate gets null for both nodes and only the
        /// finished callback.
        /// </summary>
        private void ActionOnMultipleTileProp(MultipleTileProp multipleTilesProp)
        {
            if (!multipleTilesProp.IsPossibleToMove(owner.currentNode))
            {
                return;
            }

            visualItem?.Reset();
            multipleTilesProp.Activate(null, null, onActionFinished);
        }

        /// <summary>
        /// requiredNode is one of eight neighbour indices, derived from the enemy's node and the
        /// owner's node. If that neighbour fails CanMoveUnitFromNode or holds a non-unit object,
        /// only the half-cover damage at the end applies. A unit standing on the destination is
        /// shoved one step further in the same direction first; if it cannot go, the target just
        /// takes damage.
        /// </summary>
        private void ActionOnMoveableActors(IActiveObject enemyUnit)
        {
            Node enemyNode = enemyUnit.currentNode;
            int requiredNode =
                ActionPullTargetFinderUtils.DirectionTargetNode(enemyNode, owner.currentNode);
            bool shouldWaitAnimation = false;
            if (CanMoveUnitFromNode(enemyNode, requiredNode))
            {
                if (enemyNode.Neighbours[requiredNode].GetActiveObject() == null ||
                    enemyNode.Neighbours[requiredNode].GetActiveObject() is Unit)
                {
                    // Computed before any unit moves, from the target's original node to its
                    // destination.
                    var enemyFallDamage = GetFallDamage(enemyUnit.currentNode, enemyNode.Neighbours[requiredNode]);
                    //Move middle unit
                    IActiveObject activeObject = enemyNode.Neighbours[requiredNode].GetActiveObject();
                    if (activeObject is Unit secondEnemy)
                    {
                        int middleNodeIndex = ActionPullTargetFinderUtils.FindMyNodeIndex(enemyUnit, secondEnemy.currentNode);
                        // Saved so the level difference can still be measured after SetOnNode
                        // changes currentNode.
                        Node middleStartNode = secondEnemy.currentNode;
                        if (CanMoveUnitFromNode(secondEnemy.currentNode, requiredNode) &&
                            secondEnemy.currentNode.Neighbours[requiredNode].GetActiveObject() == null)
                        {
                            // A strictly lower landing tile gets a fall animation.
                            // shouldWaitAnimation then makes the target's PullObject run without
                            // the CheckFinish callback, leaving completion to the fallen unit's
                            // animation event.
                            if (secondEnemy.currentNode.tileLevel > secondEnemy.currentNode.Neighbours[requiredNode].tileLevel)
                            {
                                int orientationIndex = secondEnemy.GetCurrentOrientation();
                                // True when the unit faces the fall direction or either adjacent
                                // direction. With requiredNode 0, orientations 7, 0 and 1 count,
                                // since (0 + 7) % 8 is 7 and (0 + 1) % 8 is 1.
                                bool fallFront = orientationIndex == requiredNode || orientationIndex == (requiredNode + 7) % 8 ||
                                    orientationIndex == (requiredNode + 1) % 8;
                                shouldWaitAnimation = true;
                                secondEnemy.GetAgent()
                                    .FallToNode(secondEnemy.currentNode.Neighbours[requiredNode], fallFront, () =>
                                    {
                                        secondEnemy.SetOnNode(secondEnemy.currentNode.Neighbours[requiredNode]);
                                        // Read inside the callback after SetOnNode, so currentNode
                                        // is already the landing node and the level difference is
                                        // measured from the middle unit's original node.
                                        int fallLevel = Math.Abs(middleStartNode.tileLevel - secondEnemy.currentNode.tileLevel);
                                        if (fallLevel > 0)
                                        {
                                            TakeDamageByFall(secondEnemy, secondEnemy.currentNode.Neighbours[requiredNode], fallLevel);
                                        }

                                        // A dead unit gets the fall clip, then the
                                        // prepare-for-death clip, and returns early without a hit
                                        // reaction. A living unit gets a drowning clip when
                                        // swimming, or an out-of-balance clip otherwise.
                                        targetUnit = secondEnemy;
                                        if (targetUnit.GetAnimationController()
                                            .IsFlagSet(AnimatorParameters.IS_DEAD))
                                        {
                                            targetUnit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.
                                                GetAnimation(fallFront
                                                    ? AnimationClipType.DeadFallBackward
                                                    : AnimationClipType.DeadFallForward));

                                            targetUnit.GetAnimationController().OverrideAnimation(
                                                ItemAnimatorController.Instance.
                                                GetAnimation(fallFront
                                                    ? AnimationClipType.PrepareForDeath
                                                    : AnimationClipType.PrepareForDeathBackward));
                                            // Subscribing the fallen unit lets its
                                            // AnimationStarted or Dead event finish the whole
                                            // action in OnAnimationEventReceived.
                                            targetUnit.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
                                            fallenUnits.Add(targetUnit);
                                            return;
                                        }

                                        if (targetUnit.Swimming)
                                        {
                                            targetUnit.GetAnimationController().OverrideAnimation(
                                                ItemAnimatorController.Instance.GetAnimation(fallFront
                                                    ? AnimationClipType.SwimDrownForward
                                                    : AnimationClipType.SwimDrownBackward));
                                        }
                                        else
                                        {
                                            targetUnit.GetAnimationController().OverrideAnimation(
                                                ItemAnimatorController.Instance.GetAnimation(fallFront
                                                    ? AnimationClipType.OutOfBalanceForward
                                                    : AnimationClipType.OutOfBalanceBackward));
                                        }

                                        targetUnit.GetAnimationController().HitReaction();
                                        targetUnit.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
                                        fallenUnits.Add(targetUnit);
                                    });
                            }
                            else
                            {
                                // CanMoveUnitFromNode rules out a higher tile, so this branch is a
                                // same-level move, done instantly without animation.
                                secondEnemy.SetOnNode(secondEnemy.currentNode.Neighbours[requiredNode]);
                                var fallLevel = Math.Abs(middleStartNode.tileLevel - secondEnemy.currentNode.tileLevel);

                                if (fallLevel > 0)
                                {
                                    TakeDamageByFall(secondEnemy, secondEnemy.currentNode.Neighbours[requiredNode],
                                        fallLevel);
                                }
                            }
                        }
                        else
                        {
                            // The shove is blocked, so the target does not move and only takes
                            // half-cover damage; returning here keeps it out of the occupied tile.
                            visualItem?.Reset();
                            var possibleDamage = GetCalculatedHalfCoveredDamage(owner.currentNode, target, true);
                            //If secondEnemy cannot move to the next square use normal dmg
                            ((IAttackable)target.GetActiveObject()).TakeDamage(possibleDamage, onActionFinished);
                            return;
                        }
                    }

                    // enemyUnit.currentNode is still the target's original node here. A lower
                    // destination uses the fall animation; otherwise execution continues below,
                    // where PullObject slides the target while ReactOnPull plays.
                    if (enemyUnit.currentNode.tileLevel > enemyNode.Neighbours[requiredNode].tileLevel)
                    {
                        int orientationIndex = ((Unit)enemyUnit).GetCurrentOrientation();
                        bool fallFront = orientationIndex == requiredNode || orientationIndex == (requiredNode + 7) % 8 ||
                            orientationIndex == (requiredNode + 1) % 8;
                        ((Unit)enemyUnit).GetAgent()
                            .FallToNode(enemyNode.Neighbours[requiredNode], fallFront, () =>
                            {
                                // Visual reset, weapon removal, node update and fall damage all
                                // wait until the fall animation ends. The return after this call
                                // skips PullObject for this case.
                                visualItem?.Reset();
                                RemoveWeaponItemIfNeeded();

                                ((Unit)enemyUnit).SetOnNode(enemyNode.Neighbours[requiredNode]);

                                if (enemyFallDamage > 0)
                                {
                                    TakeDamageByFall((Unit)enemyUnit, enemyNode.Neighbours[requiredNode],
                                        enemyFallDamage);
                                }

                                // The death check follows the fall damage, so a unit killed by the
                                // fall gets the death clips instead of the hit reaction.
                                if (((Unit)enemyUnit).GetAnimationController()
                                    .IsFlagSet(AnimatorParameters.IS_DEAD))
                                {
                                    targetUnit = (Unit)enemyUnit;
                                    targetUnit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.
                                        GetAnimation(fallFront
                                            ? AnimationClipType.DeadFallBackward
                                            : AnimationClipType.DeadFallForward));

                                    targetUnit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.
                                        GetAnimation(fallFront
                                            ? AnimationClipType.PrepareForDeath
                                            : AnimationClipType.PrepareForDeathBackward));
                                    targetUnit.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
                                    fallenUnits.Add(targetUnit);
                                    return;
                                }

                                targetUnit = (Unit)enemyUnit;

                                if (targetUnit.Swimming)
                                {
                                    targetUnit.GetAnimationController().OverrideAnimation(
                                        ItemAnimatorController.Instance.GetAnimation(fallFront
                                            ? AnimationClipType.SwimDrownForward
                                            : AnimationClipType.SwimDrownBackward));
                                }
                                else
                                {
                                    targetUnit.GetAnimationController().OverrideAnimation(
                                        ItemAnimatorController.Instance.GetAnimation(fallFront
                                            ? AnimationClipType.OutOfBalanceForward
                                            : AnimationClipType.OutOfBalanceBackward));
                                }

                                targetUnit.GetAnimationController().HitReaction();
                                targetUnit.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
                                fallenUnits.Add(targetUnit);
                            });
                        return;
                    }

                    ((Unit)enemyUnit).StartCoroutine(PullObject((Unit)enemyUnit, enemyNode.Neighbours[requiredNode],
                        enemyFallDamage, !shouldWaitAnimation));
                    ((Unit)enemyUnit).GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance
                        .GetAnimation(AnimationClipType.ReactOnPull));
                    ((Unit)enemyUnit).GetAnimationController().HitReaction();
                    return;
                }
            }

            // Reached when the target's destination is missing, impassable, higher, disabled or
            // holds a non-unit object.
            int damage = GetCalculatedHalfCoveredDamage(owner.currentNode, target, true);
            ((IAttackable)target.GetActiveObject()).TakeDamage(damage, onActionFinished);
        }

        /// <summary>
        /// Runs on the pulled unit. Each frame it moves the unit toward the destination tile by
        /// PULL_OBJECT_SPEED times Time.deltaTime and keeps the bullet on it, stopping once
        /// GeometryUtils.AreCloseEnough accepts the position at tolerance .1f. The unit is then
        /// registered on the node, takes any positive fall damage, and the visual item is reset.
        /// </summary>
        private IEnumerator PullObject(Unit moveUnit, Node node, int possibleDamage = 0, bool shouldCallback = true)
        {
            // The parameter shares the field's name, hence this. to store it.
            this.shouldCallback = shouldCallback;
            while (!GeometryUtils.AreCloseEnough(moveUnit.transform.position, node.GridTile.transform.position,
                .1f))
            {
                moveUnit.transform.position = Vector3.MoveTowards(moveUnit.transform.position,
                    node.GridTile.transform.position, PULL_OBJECT_SPEED * Time.deltaTime);
                if (bullet != null)
                {
                    bullet.transform.position = moveUnit.transform.position;
                }

                yield return new WaitForEndOfFrame();
            }

            moveUnit.SetOnNode(node);

            if (possibleDamage > 0)
            {
                TakeDamageByFall(moveUnit, node, possibleDamage);
            }

            visualItem?.Reset();
            RemoveWeaponItemIfNeeded();
        }

        protected override void CheckFinish()
        {
            // Completion is reported here only when it has not been handed to a falling unit's
            // animation event and the waiting system has finished.
            if (shouldCallback && animationWaitingSystem.IsFinished)
            {
                onActionFinished?.Invoke();
            }
        }

        /// <summary>
        /// The destination neighbour must exist, be passable, be no higher than the current tile
        /// and have an enabled grid tile. The null test comes first, so the later checks never
        /// touch a missing neighbour.
        /// </summary>
        private bool CanMoveUnitFromNode(Node enemyNode, int requiredNode)
        {
            return enemyNode.Neighbours[requiredNode] != null &&
                (enemyNode.Neighbours[requiredNode].tileType == TileType.Passable) &&
                enemyNode.Neighbours[requiredNode].tileLevel <= enemyNode.tileLevel &&
                enemyNode.Neighbours[requiredNode].GridTile.enabled;
        }

        /// <summary>
        /// Mirrors AttackAction's dispatch. A shelf asks the prop; carts and ladders also need
        /// their neighbour at the DirectionTargetNode index to be empty; a multi-tile prop
        /// qualifies only for owners that are not AIUnit. Otherwise only enemy IMoveable objects
        /// qualify.
        /// </summary>
        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            var activeObject = node.GetActiveObject();

            switch (activeObject)
            {
                case ShelfProp shelfProp:
                    return shelfProp.IsPossibleToMove(owner.currentNode);
                case ShoppingCartProp _:
                case MovingLaddersProp _:
                {
                    int nodeIndex = ActionPullTargetFinderUtils.DirectionTargetNode(node, owner.currentNode);
                    return activeObject.currentNode.Neighbours[nodeIndex].GetActiveObject() == null && 
                           ((TravelingProp)activeObject).IsPossibleToMove(owner.currentNode);
                }
                case MultipleTileProp _ when !(owner is AIUnit):
                    return true;
                default:
                    return activeObject != null && activeObject.IsEnemyTo(owner) && activeObject is IMoveable;
            }
        }

        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            // The owner is unsubscribed before ApplyEffectsOnHit, so a repeated hit event cannot
            // pull twice. HitTarget then stops at the next check, being neither AnimationStarted
            // nor Dead.
            if (animationEvent == AnimationEvents.HitTarget)
            {
                owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                ApplyEffectsOnHit();
            }

            if (animationEvent != AnimationEvents.AnimationStarted && animationEvent != AnimationEvents.Dead)
            {
                return;
            }
            
            // The first AnimationStarted or Dead event from any subscriber finishes the action and
            // releases all fallen units at once.
            onActionFinished?.Invoke();
            // Every unit subscribed inside a fall callback is unsubscribed and restored here.
            foreach (Unit fallenUnit in fallenUnits)
            {
                fallenUnit.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                fallenUnit.LoadBasicAnimations();
            }

            // Cleared so that later events find nothing left to undo.
            fallenUnits.Clear();
        }

        /// <summary>
        /// Plays the clip named by AnimationSetup on the owner and starts its default hit action;
        /// the HitTarget event handled in OnAnimationEventReceived drives the pull.
        /// </summary>
        protected override void StartItemAction(IUnit owner, Node node)
        {
            Unit unitOwner = (Unit)owner;

            unitOwner.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance
                .GetAnimation(AnimationSetup.animationClipType));
            unitOwner.GetAnimationController().HitActionDefault();
        }
        
        public override int GetCalculatedDamage(Node originNode, IUnit owner, IAttackable attackabletarget, bool isEstimate)
        {
            // originNode and isEstimate are ignored. Damage runs from the owner's current node to
            // the target unit's node with the flag false, and attackabletarget must be an IUnit
            // for the cast to succeed.
            return GetCalculatedHalfCoveredDamage(owner.currentNode, ((IUnit)attackabletarget).currentNode,
                false);
        }

        protected override int GetFallRequiredNode(Node initialNode, Node targetNode)
        {
            // initialNode must hold a Unit. FindMyNodeIndex gives its index relative to
            // targetNode, and FindTargetNode converts that into the neighbour index the fall uses.
            return ActionPullTargetFinderUtils.FindTargetNode(
                ActionPullTargetFinderUtils.FindMyNodeIndex(((Unit)initialNode.GetActiveObject()), targetNode));
        }
    }
}
