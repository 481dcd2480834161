/*
 * Melee push attack: when the owner's hit animation raises its hit event, the enemy on the target
 * node is shoved one tile directly away from the owner. If a unit stands on the destination tile,
 * that unit is shoved too, sideways if straight ahead is blocked, or the enemy takes damage in
 * place when neither can move. Moving onto a lower tile becomes a fall, which adds fall damage and
 * ends in a stumble or death animation. Movements and reactions register with
 * animationWaitingSystem and report back through OnReactionFinished. targetUnit carries the unit
 * whose stumble start ends the action.
 */
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.AI.Core;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Library.Utils;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems{
    public class HitAndPushItemAttack : AttackItemAction
    {
        /// <summary>
        /// Speed, in units per second, at which PushObject slides a pushed unit; a one-unit gap
        /// closes in about 1/6 s.
        /// </summary>
        private const float PUSH_OBJECT_SPEED = 6f;

        private string alias;
        public override string Name => alias;

        /// <summary>
        /// Unit whose stumble animation is awaited; it is set in HandleFallenOnNode and read when
        /// AnimationStarted arrives, where its basic animations are restored.
        /// </summary>
        private Unit targetUnit;

        public HitAndPushItemAttack(int range, string alias, int damage, int totalAttacks,
            ItemAnimator.AnimationUnitSetup animationUnitSetup, IUnit owner, WeaponItemType weaponItemType) : base(
            range, totalAttacks, animationUnitSetup, owner, false, false, 0, weaponItemType)
        {
            searchType = GridSearchType.SightReachableElevated;

            // An empty alias falls back to the default name.
            this.alias = alias.Length > 0 ? alias : "Hit&Push";
            Damage = damage;
            visualItem = VisualItemGenerator.Instance.Get(animationUnitSetup.visualItemType);

            if (HasVisualItem)
            {
                // The bullet, if any, is dragged along with the pushed unit in PushObject.
                if (visualItem.GetBullet() != null)
                {
                    bullet = visualItem.GetBullet();
                    hasBullet = true;
                }
            }
        }

        public override void ApplyEffectsOnHit()
        { 
            var activeObject = target.GetActiveObject();
            // Only enemy units are pushed; anything else on the node is left alone and takes no
            // damage.
            if (activeObject == null || !activeObject.IsEnemyTo(owner) || activeObject is not Unit enemyUnit) return;
            ActionOnMovableActors(enemyUnit);
        }

        #region HIT AND PUSH

        /// <summary>
        /// Chooses between a push and a blocked hit. The push direction is the neighbour index from
        /// the owner toward the enemy. The push goes ahead only if that neighbour is walkable, not
        /// higher, enabled, holds no non-unit object and is not the owner; otherwise the enemy
        /// takes half-cover damage in place.
        /// </summary>
        private void ActionOnMovableActors(Unit enemyUnit)
        {
            var enemyNode = enemyUnit.currentNode;
            var requiredNode = ActionPullTargetFinderUtils.DirectionTargetNode(owner.currentNode, enemyNode);
            IActiveObject secondLocationObject = enemyNode.NeighboursAll[requiredNode]?.GetActiveObject();

            if (CanMoveUnitFromNode(enemyNode, requiredNode) && (secondLocationObject == null ||
                                                                 secondLocationObject is Unit) &&
                                                                 (object)secondLocationObject != owner)
            {
                var isPrimaryFallingOnSecondary = false;

                // -1 means the secondary unit has no free tile to be pushed onto.
                var directionForeSecondary = -1;
                if (secondLocationObject != null)
                {
                    directionForeSecondary = GetDirectionForSecondary(secondLocationObject, requiredNode);
                  
                    // True when the secondary stands lower than the enemy, so the enemy drops onto
                    // it; the secondary is then moved only after the fall lands, in the callback
                    // below.
                    isPrimaryFallingOnSecondary =
                        secondLocationObject.currentNode.tileLevel < enemyNode.tileLevel;

                    if (!isPrimaryFallingOnSecondary)
                    {
                        // On level ground the secondary is shoved first, so its tile is vacated
                        // before the enemy moves in.
                        if (directionForeSecondary >= 0)
                        {
                            MoveSecondaryTarget(secondLocationObject, directionForeSecondary,
                                isPrimaryFallingOnSecondary);
                        }
                        else
                        {
                            // With the secondary boxed in, the enemy cannot move either and just
                            // takes Damage, without any fall.
                            animationWaitingSystem.Started();
                            enemyUnit.ApplyDamage(Damage);
                            enemyUnit.PlayAnimationsAfterDamage(OnReactionFinished, Damage, null, false);
                            return;
                        }
                    }
                }

                var enemyFallDamage = GetFallDamage(enemyUnit.currentNode, enemyNode.NeighboursAll[requiredNode]);
                // This callback runs only from the fall branch of MovePrimaryTarget.
                MovePrimaryTarget(enemyUnit, enemyNode, requiredNode, enemyFallDamage, () =>
                {
                    if (!isPrimaryFallingOnSecondary)
                    {
                        return;
                    }

                    if (directionForeSecondary >= 0)
                    {
                        MoveSecondaryTarget(secondLocationObject, directionForeSecondary, isPrimaryFallingOnSecondary);
                    }
                    else
                    {
                        // A secondary that cannot get out from under a falling unit is killed.
                        if (secondLocationObject is Unit secondUnit)
                        {
                            secondUnit.KillUnit();
                        }
                    }
                });
            }
            else
            {
                // Blocked push: damage is reduced by the target's half cover as seen from the
                // owner.
                var baseDamage = GetCalculatedHalfCoveredDamage(owner.currentNode, target,true);
                
                animationWaitingSystem.Started();
                enemyUnit.ApplyDamage(baseDamage);
                enemyUnit.PlayAnimationsAfterDamage(OnReactionFinished, baseDamage,null,false);
            }
        }
        
        /// <summary>
        /// Estimates use the same half-cover damage as a blocked push, measured from the owner's
        /// current node; originNode and isEstimate are not used.
        /// </summary>
        public override int GetCalculatedDamage(Node originNode, IUnit owner,IAttackable attackabletarget, bool isEstimate)
        {
            return GetCalculatedHalfCoveredDamage(owner.currentNode, (attackabletarget as IUnit).currentNode);
        }


        /// <summary>
        /// A unit can be shoved along requiredNode only onto an existing, enabled ground tile no
        /// higher than its own, so pushes go level or downward, never up. Occupancy is not checked
        /// here.
        /// </summary>
        private bool CanMoveUnitFromNode(Node enemyNode, int requiredNode) =>
            (enemyNode.Neighbours[requiredNode] != null &&
            enemyNode.Neighbours[requiredNode].tileType == TileType.Ground &&
            enemyNode.Neighbours[requiredNode].tileLevel <= enemyNode.tileLevel &&
            enemyNode.Neighbours[requiredNode].GridTile.enabled);

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            if (node.GetActiveObject() == null)
            {
                return false;
            }

            // Only enemies implementing IMoveable can be chosen, although ApplyEffectsOnHit
            // further requires a Unit.
            return node.GetActiveObject().IsEnemyTo(owner) && node.GetActiveObject() is IMoveable;
        }

        /// <summary>
        /// HitTarget comes from the owner's hit animation and triggers the push. AnimationStarted
        /// is forwarded from a stumbling unit's handler and ends the action: it signals
        /// onActionFinished and restores targetUnit's basic animations.
        /// </summary>
        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent == AnimationEvents.HitTarget)
            {
                // Unsubscribing first stops a repeated hit event from pushing twice.
                owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                ApplyEffectsOnHit();
            }

            if (animationEvent == AnimationEvents.AnimationStarted)
            {
                onActionFinished?.Invoke();
                targetUnit.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                targetUnit.LoadBasicAnimations();
            }
        }

        /// <summary>
        /// Plays the item's attack clip on the owner; the rest of the attack waits for its
        /// HitTarget event.
        /// </summary>
        protected override void StartItemAction(IUnit owner, Node node)
        {
            var unit = (Unit) owner;
            unit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationSetup.animationClipType));
            unit.GetAnimationController().HitActionDefault();
        }

        /// <summary>
        /// Coroutine that moves moveUnit toward the node's tile each frame at PUSH_OBJECT_SPEED
        /// until it is within 0.1 units, then registers the unit on the node if it is still alive.
        /// callForOwner resets the visual item, which only the primary target's push requests;
        /// onFinish reports completion to the waiting system.
        /// </summary>
        private IEnumerator PushObject(Unit moveUnit, Node node, bool callForOwner = true, System.Action onFinish = null)
        {
            while (!GeometryUtils.AreCloseEnough(moveUnit.transform.position, node.GridTile.transform.position, 0.1f))
            {
                moveUnit.transform.position = Vector3.MoveTowards(moveUnit.transform.position, node.GridTile.transform.position, PUSH_OBJECT_SPEED * Time.deltaTime);
                if (bullet != null)
                {
                    bullet.transform.position = moveUnit.transform.position;
                }
                yield return new WaitForEndOfFrame();
            }

            if (moveUnit != null && !moveUnit.IsDead)
            {
                moveUnit.SetOnNode(node);
            }
            if (callForOwner)
            {
                visualItem?.Reset();
            }
            onFinish?.Invoke();
        }


        #endregion

        #region HELPERS

        /// <summary>
        /// Picks the direction to shove the secondary: first dir, then dir+1, then dir-1, wrapping
        /// over directions 0 to 7. A candidate needs a movable tile with no active object on it.
        /// For dir 7 the order is 7, 0, 6; for dir 0 it is 0, 1, 7. Returns -1 when all three fail.
        /// </summary>
        private int GetDirectionForSecondary(IActiveObject secondLocationObject, int dir)
        {
            var directionForSecondary = dir;
            var canMoveSecond = CanMoveUnitFromNode(secondLocationObject.currentNode, directionForSecondary) &&
                                secondLocationObject.currentNode.NeighboursAll[directionForSecondary]?.GetActiveObject() ==
                                null;
            if (!canMoveSecond)
            {
                directionForSecondary = dir + 1;
                if (directionForSecondary > 7)
                {
                    directionForSecondary = 0;
                }

                canMoveSecond = CanMoveUnitFromNode(secondLocationObject.currentNode, directionForSecondary) &&
                                secondLocationObject.currentNode.NeighboursAll[directionForSecondary]?.GetActiveObject() ==
                                null;
            }

            if (!canMoveSecond)
            {
                directionForSecondary = dir - 1;
                if (directionForSecondary < 0)
                {
                    directionForSecondary = 7;
                }

                canMoveSecond = CanMoveUnitFromNode(secondLocationObject.currentNode, directionForSecondary) &&
                                secondLocationObject.currentNode.NeighboursAll[directionForSecondary]?.GetActiveObject() ==
                                null;
            }

            if (!canMoveSecond)
            {
                directionForSecondary = -1;
            }

            return directionForSecondary;
        }


        /// <summary>
        /// Shoves the secondary one tile along requiredNode; a lower destination turns into a fall
        /// with fall damage instead.
        /// </summary>
        private void MoveSecondaryTarget(IActiveObject secondEnemy, int requiredNode, bool isPrimaryFallingOnSecondary)
        {
            var targetTransformPushed = secondEnemy.currentNode.NeighboursAll[requiredNode];
            var secondTargetEnemy = secondEnemy as Unit; // second target always is a character

            var secondTargetOrientation = secondTargetEnemy.GetCurrentOrientation();

            if (secondEnemy.currentNode.tileLevel > targetTransformPushed.tileLevel)
            {
                var enemyFallDamage = GetFallDamage(secondTargetEnemy.currentNode, targetTransformPushed);
                FallSecondaryTarget(secondTargetOrientation, requiredNode, secondTargetEnemy, targetTransformPushed,
                    enemyFallDamage);
                return;
            }

            if (isPrimaryFallingOnSecondary)
            {
                // Being landed on costs the secondary 2 points, only on this level-push path and
                // not when it falls.
                secondTargetEnemy.ApplyDamage(2);
            }

            animationWaitingSystem.Started();
            // callForOwner is false, so the item visual is not reset by the secondary's push.
            secondTargetEnemy.StartCoroutine(PushObject(secondTargetEnemy, targetTransformPushed,false, OnReactionFinished));
            secondTargetEnemy.GetAnimationController().OverrideAnimation(
                ItemAnimatorController.Instance.GetAnimation(ItemAnimator.AnimationClipType.ReactOnHit));
            secondTargetEnemy.GetAnimationController().HitReaction();
        }

        private void FallSecondaryTarget(int secondTargetOrientation, int requiredNode, Unit secondTargetEnemy,
            Node secondTargetNode, int enemyFallDamage)
        {
            animationWaitingSystem.Started();
            // fallFront is true when the unit faces the push direction or either neighbouring
            // direction; for requiredNode 0 that means orientations 0, 7 and 1.
            var fallFront = (secondTargetOrientation == requiredNode ||
                             secondTargetOrientation == (requiredNode + 7)
                                 % 8 ||
                             secondTargetOrientation == (requiredNode + 1)
                                 % 8);

            secondTargetEnemy.GetAgent().FallToNode(secondTargetNode, fallFront,
                () => HandleFallenOnNode(enemyFallDamage, secondTargetEnemy, secondTargetNode, fallFront));
        }

        /// <summary>
        /// Runs when a fall lands: applies fall damage, places the unit, plays a splash or ground
        /// effect, then either the death animation or a stumble whose start event ends the action.
        /// </summary>
        private void HandleFallenOnNode(int enemyFallDamage, Unit targetEnemy, Node targetNode, bool fallFront)
        {
            if (enemyFallDamage > 0)
            {
                targetEnemy.ApplyDamage(enemyFallDamage);
            }

            ActivatePropOnFall(targetEnemy, targetNode);
            // When SetOnNode returns false, no landing effect or animation is played here.
            var onFall = targetEnemy.SetOnNode(targetNode, false, OnReactionFinished);
            if (!onFall) return;
            if (targetEnemy.Swimming)
            {
                targetEnemy.PlayWaterSplashEffect();
            }
            else
            {
                targetEnemy.PlayGroundSlamEffect();
            }

            if (targetEnemy.healthPoints <= 0)
            {
                var animationOverrideOnDeath =
                    ItemAnimatorController.Instance.GetAnimation(fallFront ? ItemAnimator.AnimationClipType.DieFront : ItemAnimator.AnimationClipType.DieBack);
                targetEnemy.GetAnimationController().OverrideAnimation(animationOverrideOnDeath);
                targetEnemy.AnimateDeath(OnReactionFinished);
                return;
            }

            // Records this unit so OnAnimationEventReceived can restore its animations.
            targetUnit = targetEnemy;

            // A front fall selects the Backwards stumble clips and a back fall the Forward ones,
            // both in water and on ground.
            var animationOverride = targetEnemy.Swimming ?
                ItemAnimatorController.Instance.GetAnimation(fallFront ? ItemAnimator.AnimationClipType.FallStumbleInWaterBackwards : ItemAnimator.AnimationClipType.FallStumbleInWaterForward) : 
                ItemAnimatorController.Instance.GetAnimation(fallFront ? ItemAnimator.AnimationClipType.GroundStumbleBackwards : ItemAnimator.AnimationClipType.GroundStumbleForward);
            targetEnemy.GetAnimationController().OverrideAnimation(animationOverride);
            targetEnemy.GetAnimationController().HitReaction();
            targetEnemy.CheckIsAnimationFinished(AnimatorParameters.States.HIT_REACTION, OnReactionFinished);
            targetEnemy.GetAnimationEventReceiver().AnimationEvent += OnStumbleAnimationEvent;

            // Each stumbling unit gets its own handler, so it unsubscribes and restores only itself.
            void OnStumbleAnimationEvent(AnimationEvents animationEvent)
            {
                if (animationEvent != AnimationEvents.AnimationStarted) return;
                targetEnemy.GetAnimationEventReceiver().AnimationEvent -= OnStumbleAnimationEvent;
                // Reassigned because the primary and the secondary can both stumble and the field
                // holds whichever was set last; this makes the forwarded call restore this unit.
                targetUnit = targetEnemy;
                OnAnimationEventReceived(animationEvent);
            }
        }

        /// <summary>
        /// Moves the enemy one tile along requiredNode. A lower destination becomes a fall.
        /// Otherwise the enemy slides there through PushObject and takes Damage, with two waits
        /// started: one for the slide and one for the death or pull reaction. onFallen is passed
        /// only to the fall branch.
        /// </summary>
        private void MovePrimaryTarget(IActiveObject enemyUnit, Node enemyNode, int requiredNode, int enemyFallDamage, System.Action onFallen)
        {
            var initialNode = enemyNode.NeighboursAll[requiredNode];
            var enemyTarget = (Unit) enemyUnit;

            var orientation = enemyTarget.GetCurrentOrientation();

            if (enemyNode.tileLevel > initialNode.tileLevel)
            {
                FallPrimaryTarget(requiredNode, enemyFallDamage, enemyTarget, orientation, initialNode, onFallen);
                return;
            }

            animationWaitingSystem.Started();
            enemyTarget.StartCoroutine(PushObject(enemyTarget, enemyNode.NeighboursAll[requiredNode],true, OnReactionFinished));
            enemyTarget.ApplyDamage(Damage);
            animationWaitingSystem.Started();
            if (enemyTarget.healthPoints <= 0)
            {
                enemyTarget.AnimateDeath(OnReactionFinished);
            }
            else
            {
                enemyTarget.GetAnimationController().OverrideAnimation(
                    ItemAnimatorController.Instance.GetAnimation(
                        ItemAnimator.AnimationClipType.ReactOnPull));
                enemyTarget.GetAnimationController().HitReaction();
                enemyTarget.CheckIsAnimationFinished(AnimatorParameters.States.HIT_REACTION, OnReactionFinished);
            }
        }

        /// <summary>
        /// The enemy takes Damage before falling and fall damage on landing, so a fall deals both.
        /// </summary>
        private void FallPrimaryTarget(int requiredNode, int enemyFallDamage, Unit targetEnemy, int orientation,
            Node targetNode,System.Action onFallen)
        {
            animationWaitingSystem.Started();
            // Enemy fall on neighbor node only
            targetEnemy.ApplyDamage(Damage);
            var fallFront = (orientation == requiredNode || orientation == (requiredNode + 7) %
                             8 ||
                             orientation == (requiredNode + 1) % 8);
           
            targetEnemy.GetAgent().FallToNode(targetNode, fallFront,
                () => 
                {
                    // onFallen runs before the landing is handled, so a secondary underneath is
                    // moved or killed before the primary is placed on the node.
                    onFallen?.Invoke();
                    HandleFallenOnNode(enemyFallDamage, targetEnemy, targetNode, fallFront);
                });
        }

        #endregion
    }
}
