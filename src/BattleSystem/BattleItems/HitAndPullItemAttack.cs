/*
 * Carries out a hook attack that moves its target one neighbour tile. Props go to their own pull
 * methods. Enemy units either slide to the tile or drop to a lower one and take fall damage, and a
 * unit already on that tile is shoved aside or killed. Control runs from StartItemAction's
 * animation, through the owner's HitTarget event, to ApplyEffectsOnHit, which may fly the hook out
 * first; AttackAction then picks a handler by target type. Each animated step registers with
 * animationWaitingSystem and is released by a completion callback, and CheckFinish reports the
 * action done only once that system is finished. MarkMoveNode and CanExecuteOnTarget apply the
 * same tile rules in advance for targeting.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Library.Utils;
using System;
using System.Collections;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class HitAndPullItemAttack : AttackItemAction
    {
        /// <summary>
        /// Slide speed in world units per second, scaled by Time.deltaTime in PullObject, so a gap
        /// of 3 units takes about half a second.
        /// </summary>
        private const float PULL_OBJECT_SPEED = 6f;
        private const float END_WAIT_TIME = 1f;

        private readonly string alias;

        public override string Name => alias;

        /// <summary>
        /// The unit whose landing animation was last overridden; OnAnimationEventReceived reloads
        /// its basic animations. It stays null until some unit has landed and survived.
        /// </summary>
        private Unit targetUnit;

        /// <summary>
        /// Left null when the visual item has no bullet.
        /// </summary>
        private readonly BulletLineRendererTrail hook;

        public HitAndPullItemAttack(int range, int cooldown, string alias, int damage, int totalAttacks,
            ItemAnimator.AnimationUnitSetup animationUnitSetup, IUnit owner, Inventory.WeaponItemType weaponItemType) : base(
            range, totalAttacks, animationUnitSetup, owner, false, false, cooldown, weaponItemType)
        {
            searchType = GridSearchType.SightReachableElevated;
            // An empty alias falls back to "Hit&Pull"; alias must not be null, since Length is
            // read directly.
            this.alias = alias.Length > 0 ? alias : "Hit&Pull";
            Damage = damage;
            visualItem = VisualItemGenerator.Instance.Get(animationUnitSetup.visualItemType);
            // Bullet mode needs both a visual item and a bullet on it; otherwise the pull starts
            // at hit time with no hook flight.
            if (HasVisualItem && visualItem.GetBullet() != null)
            {
                bullet = visualItem.GetBullet();
                hook = visualItem.GetHook();
                hasBullet = true;
            }
        }

        public override void ApplyEffectsOnHit()
        {
            // The hook must reach the target before anything is pulled, so the attack is deferred
            // into a coroutine on the owner unit; without a bullet the pull is immediate.
            if (hasBullet)
            {
                ((Unit)owner).StartCoroutine(MoveBulletToTarget());
            }
            else
            {
                AttackAction();
            }
        }

        private IEnumerator MoveBulletToTarget()
        {
            // Waits for the hook to finish flying to the target's HookPosition, then pauses 0.3 s
            // before pulling.
            yield return ((Unit)owner).StartCoroutine(hook.Hook(target.GetActiveObject().HookPosition));
            yield return new WaitForSeconds(0.3f);
            AttackAction();
        }

        private void AttackAction()
        {
            // Handlers are tried in order and the first matching type wins; a target matching
            // none, such as a unit that is not an enemy, gets no effect here.
            if (target.GetActiveObject() is ShelfProp shelfProp)
            {
                ActionOnShelfProps(shelfProp);
            }
            else if(target.GetActiveObject() is ShoppingCartProp || target.GetActiveObject() is OldCarTireProp)
            {
                // Relies on both prop kinds being TravelingProp; the as-cast would otherwise pass
                // null.
                ActionOnTravelingProps(target.GetActiveObject() as TravelingProp);
            }
            else if(target.GetActiveObject() is MultipleTileProp multipleTileProp)
            {
                ActionOnMultipleTileProp(multipleTileProp);
            }
            else if(target.GetActiveObject() is IActiveObject targetActiveObject && targetActiveObject.IsEnemyTo(owner) && targetActiveObject is Unit enemyUnit)
            {
                ActionOnMovableActors(enemyUnit);
            }
        }

        #region ActionOnProp

        private void ActionOnShelfProps(ShelfProp shelfProp)
        {
            // The direction index into NeighboursAll comes from the target and owner nodes. The
            // same index moves both the shelf and its connected piece, so the two stay side by
            // side.
            int direction = ActionPullTargetFinderUtils.DirectionTargetNode(target.GetActiveObject().currentNode, owner.currentNode);

            if (!shelfProp.IsPossibleToPull(owner.currentNode)) return;
            // One pending entry is released by the pull's completion callback before CheckFinish
            // runs; ReturnHook is passed as a separate callback for retracting the hook.
            animationWaitingSystem.Started();
            shelfProp.PullShelf(shelfProp.currentNode.NeighboursAll[direction], shelfProp.GetConenction().currentNode.NeighboursAll[direction], () =>
            {
                animationWaitingSystem.Finished();
                CheckFinish();
            }, ReturnHook);
        }

        private void ActionOnTravelingProps(TravelingProp travelProp)
        {
            if (!travelProp.IsPossibleToPull(owner.currentNode)) return;
            animationWaitingSystem.Started();
            travelProp.PullProp(owner.currentNode, () =>
            {
                animationWaitingSystem.Finished();
                CheckFinish();
            }, ReturnHook);
        }

        private void ActionOnMultipleTileProp(MultipleTileProp multipleTilesProp)
        {
            // Checked with IsPossibleToMove and pulled with null for both nodes, unlike the shelf
            // pull, which supplies destination nodes.
            if (!multipleTilesProp.IsPossibleToMove(owner.currentNode)) return;
            animationWaitingSystem.Started();
            multipleTilesProp.PullProp(null, null , () =>
            {
                animationWaitingSystem.Finished();
                CheckFinish();
            }, ReturnHook);
        }
        #endregion

        #region ActionOnUnit

        /// <summary>
        /// The pull goes ahead only if the destination can be entered and is empty or holds a unit
        /// other than the owner. Otherwise the enemy only takes Damage and plays its hurt reaction.
        /// </summary>
        private void ActionOnMovableActors(Unit enemyUnit)
        {
            Node enemyNode = enemyUnit.currentNode;

            int enemyDirectionNode = ActionPullTargetFinderUtils.DirectionTargetNode(enemyNode, owner.currentNode);

            // The occupant of the destination tile, if any, becomes the secondary target that must
            // be shoved or landed on.
            IActiveObject secondLocationObject = enemyNode.NeighboursAll[enemyDirectionNode].GetActiveObject();

            if (CanMoveUnitFromNode(enemyNode, enemyDirectionNode) &&
                    (secondLocationObject == null || secondLocationObject is Unit) && secondLocationObject != owner)
            {
                bool isPrimaryFallingOnSecondary = false;

                // Stays -1 when there is no secondary or it has no free tile.
                int secondObjectDir = -1;

                if (secondLocationObject != null)
                {
                    secondObjectDir = GetDirectionForSecondary(secondLocationObject, enemyDirectionNode);

                    
                    // The primary lands on the secondary when the secondary stands lower. For
                    // example, an enemy on level 2 and a secondary on level 1 gives true, while
                    // equal levels give false.
                    isPrimaryFallingOnSecondary = (int)secondLocationObject.currentNode.tileLevel < (int)enemyNode.tileLevel;


                    // On level ground the secondary is cleared first so the primary can slide in.
                    // If the secondary has no free tile, the pull is cancelled and the enemy is
                    // only damaged.
                    if (!isPrimaryFallingOnSecondary)
                    {
                        if (secondObjectDir >= 0)
                        {
                            MoveSecondaryTarget(secondLocationObject, secondObjectDir, isPrimaryFallingOnSecondary);
                        }
                        else
                        {
                            animationWaitingSystem.Started();
                            enemyUnit.ApplyDamage(Damage);
                            enemyUnit.PlayAnimationsAfterDamage(OnReactionFinished, Damage, ReturnHook);
                            return;
                        }
                    }
                }

                // Fall damage for the drop from the enemy's tile to the destination;
                // HandleFallenOnNode applies it only if positive.
                int enemyFallDamage = GetFallDamage(enemyUnit.currentNode, enemyNode.NeighboursAll[enemyDirectionNode]);

                    // The callback runs only on the drop path, after the primary lands. There the
                    // secondary is moved (2 extra damage if it slides rather than falls) or killed
                    // when it has nowhere to go.
                    MovePrimaryTarget(enemyUnit, enemyNode, enemyDirectionNode, enemyFallDamage, delegate
                    {
                        if (!isPrimaryFallingOnSecondary)
                            return;

                        if (secondObjectDir >= 0)
                        {
                            MoveSecondaryTarget(secondLocationObject, secondObjectDir, isPrimaryFallingOnSecondary);
                        }
                        else
                        {
                            Unit unit = secondLocationObject as Unit;
                            unit?.KillUnit();
                        }
                    });
            }
            else
            {
                animationWaitingSystem.Started();
                enemyUnit.ApplyDamage(Damage);
                enemyUnit.PlayAnimationsAfterDamage(OnReactionFinished, Damage, ReturnHook);
            }
        }

        /// <summary>
        /// Tries the pull direction, then dir + 1, then dir − 1, wrapping within 0–7. Each try
        /// needs an enterable, empty tile, and -1 means none was found. Example: dir 7 tries 7,
        /// then 0, then 6.
        /// </summary>
        private int GetDirectionForSecondary(IActiveObject secondLocationObject, int dir)
        {
            int secondObjectDir = dir;


            bool canFall = CanMoveUnitFromNode(secondLocationObject.currentNode, secondObjectDir)
                   && secondLocationObject.currentNode.NeighboursAll[secondObjectDir]?.GetActiveObject() == null;

            if (!canFall)
            {
                secondObjectDir = dir + 1;

                if (secondObjectDir > 7)
                {
                    secondObjectDir = 0;
                }

                canFall = CanMoveUnitFromNode(secondLocationObject.currentNode, secondObjectDir)
                    && secondLocationObject.currentNode.NeighboursAll[secondObjectDir]?.GetActiveObject() == null;
            }

            if (!canFall)
            {
                secondObjectDir = dir - 1;

                if (secondObjectDir < 0)
                {
                    secondObjectDir = 7;
                }

                canFall = CanMoveUnitFromNode(secondLocationObject.currentNode, secondObjectDir)
                    && secondLocationObject.currentNode.NeighboursAll[secondObjectDir]?.GetActiveObject() == null;
            }

            if (!canFall)
            {
                secondObjectDir = -1;
            }

            return secondObjectDir;
        }

        /// <summary>
        /// Chooses between a drop and a slide by comparing tile levels as ints; onFallen is invoked
        /// only on the drop path.
        /// </summary>
        private void MovePrimaryTarget(IActiveObject enemyUnit, Node enemyNode, int requiredNode, int enemyFallDamage, Action onFallen)
        {
            Node targetNode = enemyNode.NeighboursAll[requiredNode];

            Unit targetEnemy = (Unit)enemyUnit;

            int orientation = targetEnemy.GetCurrentOrientation();

            if ((int)enemyNode.tileLevel > (int)targetNode.tileLevel)
            {
                FallPrimaryTarget(requiredNode, enemyFallDamage, targetEnemy, orientation, targetNode, onFallen);
            }
            else
            {
                // Two entries are registered: the first is released when the slide coroutine ends,
                // the second when the death or hit-reaction animation ends.
                animationWaitingSystem.Started();
                targetEnemy.StartCoroutine(PullObject(targetEnemy, enemyNode.NeighboursAll[requiredNode],true , OnReactionFinished));

                // Damage lands while the slide is still running, so a killed unit plays its death
                // animation and PullObject skips placing it on the new node.
                targetEnemy.ApplyDamage(Damage);

                animationWaitingSystem.Started();
                if (targetEnemy.healthPoints <= 0)
                {
                    targetEnemy.AnimateDeath(OnReactionFinished);
                    return;
                }

                targetEnemy.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.ReactOnPull));
                targetEnemy.GetAnimationController().HitReaction();
                targetEnemy.CheckIsAnimationFinished(AnimatorParameters.States.HIT_REACTION, OnReactionFinished);
            }
        }

        private void FallPrimaryTarget(int requiredNode, int enemyFallDamage, Unit targetEnemy, int orientation, Node targetNode, Action onFallen)
        {
            animationWaitingSystem.Started();
            targetEnemy.ApplyDamage(Damage);

            // Counts as a forward fall when the unit faces the pull direction or one of its two
            // neighbours. For example, requiredNode 0 accepts orientations 7 (via the + 7 mod 8
            // wrap), 0 and 1.
            bool fallFront = orientation == requiredNode || orientation == (requiredNode + 7) % 8
                    || orientation == (requiredNode + 1) % 8;

            // On landing, onFallen runs first so the secondary is moved or killed, then the hook
            // is retracted, then the landing itself is resolved.
            targetEnemy.GetAgent().FallToNode(targetNode, fallFront, () =>
            {
                onFallen?.Invoke();
                ReturnHook();
                HandleFallenOnNode(enemyFallDamage, targetEnemy, targetNode, fallFront);
            });
        }


        /// <summary>
        /// Landing step shared by primary and secondary targets. It applies fall damage, lets props
        /// react, places the unit, plays an impact effect, and then plays a death or stumble clip
        /// chosen by water and fall side.
        /// </summary>
        private void HandleFallenOnNode(int enemyFallDamage, Unit targetEnemy, Node targetNode, bool fallFront)
        {
            if (enemyFallDamage > 0)
            {
                targetEnemy.ApplyDamage(enemyFallDamage);
            }

            ActivatePropOnFall(targetEnemy, targetNode);

            // If placement fails, no effect or animation plays here, and OnReactionFinished is
            // left with SetOnNode.
            if (!targetEnemy.SetOnNode(targetNode, false, OnReactionFinished)) return;

            if (targetEnemy.Swimming)
            {
                targetEnemy.PlayWaterSplashEffect();
            }
            else
            {
                targetEnemy.PlayGroundSlamEffect();
            }

            // Fall damage can kill the unit, so death uses the fall-specific front or back clip
            // instead of the stumble.
            if (targetEnemy.healthPoints <= 0)
            {
                AnimatorOverrideParameters deathAnim = ItemAnimatorController.Instance.GetAnimation(fallFront ? AnimationClipType.DeathOnFallFront : AnimationClipType.DeathOnFallBack);

                targetEnemy.GetAnimationController().OverrideAnimation(deathAnim);
                targetEnemy.AnimateDeath(OnReactionFinished);
                return;
            }

            // Recorded so OnAnimationEventReceived knows which unit to restore.
            targetUnit = targetEnemy;

            AnimatorOverrideParameters onFallAnim = targetEnemy.Swimming
                ? ItemAnimatorController.Instance.GetAnimation(fallFront ? AnimationClipType.ReactOnFallInWaterFront : AnimationClipType.ReactOnFallInWaterBack)
                : ItemAnimatorController.Instance.GetAnimation(fallFront ? AnimationClipType.ReactOnFallFront : AnimationClipType.ReactOnFallBack);


            targetEnemy.GetAnimationController().OverrideAnimation(onFallAnim);
            targetEnemy.GetAnimationController().HitReaction();
            targetEnemy.CheckIsAnimationFinished(AnimatorParameters.States.HIT_REACTION, OnReactionFinished);
            // The local handler removes itself on its first AnimationStarted event, so the
            // override is undone once.
            targetEnemy.GetAnimationEventReceiver().AnimationEvent += OnStumbleAnimationEvent;

            // Each landed unit gets its own handler, so it unsubscribes and restores only itself.
            void OnStumbleAnimationEvent(AnimationEvents animationEvent)
            {
                if (animationEvent != AnimationEvents.AnimationStarted) return;
                targetEnemy.GetAnimationEventReceiver().AnimationEvent -= OnStumbleAnimationEvent;
                targetUnit = targetEnemy;
                OnAnimationEventReceived(animationEvent);
            }
        }

        /// <summary>
        /// Moves a unit shoved out of the primary's way, dropping it when its destination is lower.
        /// The extra 2 damage applies only when the slide is caused by the primary landing on it.
        /// </summary>
        private void MoveSecondaryTarget(IActiveObject secondEnemy, int requiredNode, bool isPrimaryFallingOnSecondary)
        {
            Node secondTargetNode = secondEnemy.currentNode.NeighboursAll[requiredNode];

            Unit secondTargetEnemy = secondEnemy as Unit;

            int secondTargetOrientation = secondTargetEnemy.GetCurrentOrientation();

            if ((int)secondEnemy.currentNode.tileLevel > (int)secondTargetNode.tileLevel)
            {
                int enemyFallDamage = GetFallDamage(secondTargetEnemy.currentNode, secondTargetNode);

                FallSecondaryTarget(secondTargetOrientation, requiredNode, secondTargetEnemy, secondTargetNode, enemyFallDamage);
            }
            else
            {
                if (isPrimaryFallingOnSecondary)
                    secondTargetEnemy.ApplyDamage(2);

                // One entry is registered here, released by OnReactionFinished from either the
                // death animation or the slide coroutine.
                animationWaitingSystem.Started();
                if (secondTargetEnemy.healthPoints <= 0)
                {
                    secondTargetEnemy.AnimateDeath(OnReactionFinished);
                    return;
                }

                // isPrimary is false, so this slide does not start retracting the hook.
                secondTargetEnemy.StartCoroutine(PullObject(secondTargetEnemy, secondTargetNode, false, OnReactionFinished));
                secondTargetEnemy.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.ReactOnHit));
                secondTargetEnemy.GetAnimationController().HitReaction();
            }

        }

        /// <summary>
        /// A falling secondary takes no item Damage, only the fall damage applied on landing.
        /// </summary>
        private void FallSecondaryTarget(int secondTargetOrientation, int requiredNode, Unit secondTargetEnemy, Node secondTargetNode, int enemyFallDamage)
        {
            animationWaitingSystem.Started();

            bool fallFront = secondTargetOrientation == requiredNode || secondTargetOrientation == (requiredNode + 7) % 8
                    || secondTargetOrientation == (requiredNode + 1) % 8;

            secondTargetEnemy.GetAgent().FallToNode(secondTargetNode, fallFront, () =>
            {
                HandleFallenOnNode(enemyFallDamage, secondTargetEnemy, secondTargetNode, fallFront);
            });
        }
        #endregion

        /// <summary>
        /// Flat damage: origin, owner, target and the estimate flag are all ignored.
        /// </summary>
        public override int GetCalculatedDamage(Node originNode, IUnit owner, IAttackable attackabletarget, bool isEstimate)
        {
            return Damage;
        }

        /// <summary>
        /// Moves the unit toward the tile centre each frame until it is within 0.1 units, then
        /// places it on the node unless it died on the way. For the primary it waits 0.5 s and
        /// starts the unhook, then calls onFinish without waiting for the unhook to end.
        /// </summary>
        private IEnumerator PullObject(Unit moveUnit, Node node, bool isPrimary = false, Action onFinish = null)
        {
            while (!GeometryUtils.AreCloseEnough(moveUnit.transform.position, node.GridTile.transform.position, 0.1f))
            {
                moveUnit.transform.position = Vector3.MoveTowards(moveUnit.transform.position, node.GridTile.transform.position, PULL_OBJECT_SPEED * Time.deltaTime);
                yield return new WaitForEndOfFrame();
            }

            if(!moveUnit.IsDead)
                moveUnit.SetOnNode(node);

            if (isPrimary)
            {
                yield return new WaitForSeconds(0.5f);
                ((Unit)owner).StartCoroutine(FinishHookAttack());
            }

            onFinish?.Invoke();
        }

        protected override void CheckFinish()
        {
            // Called after each tracked step and returns early until animationWaitingSystem
            // reports IsFinished. It then resets the hook visuals and reports the whole action
            // done.
            if (!animationWaitingSystem.IsFinished) return;

            if (hasBullet && HasVisualItem)
            {
                visualItem.Reset();
            }

            onActionFinished?.Invoke();
        }

        /// <summary>
        /// Callback handed to prop pulls and damage reactions; without a bullet no hook was fired,
        /// so nothing is done.
        /// </summary>
        private void ReturnHook()
        {
            if(hasBullet)
            {
                ((Unit)owner).StartCoroutine(FinishHookAttack());
            }
        }

        private IEnumerator FinishHookAttack()
        {
            yield return ((Unit)owner).StartCoroutine(hook.UnHook());
        }

        /// <summary>
        /// Moving is allowed only if the neighbour exists, is passable, has an enabled tile, is not
        /// disabled and is not higher than the current tile. A pull therefore keeps a unit level or
        /// drops it, never lifts it.
        /// </summary>
        private bool CanMoveUnitFromNode(Node enemyNode, int direction)
        {
            return enemyNode.NeighboursAll[direction] != null && enemyNode.NeighboursAll[direction].tileType == TileType.Passable
                    && enemyNode.NeighboursAll[direction].tileLevel <= enemyNode.tileLevel && !enemyNode.NeighboursAll[direction].TileCharacteristics.disabled && enemyNode.NeighboursAll[direction].GridTile.enabled;
        }

        /// <summary>
        /// Mirrors AttackAction for targeting: shelf and travelling props use their own pull
        /// checks, multi-tile props are allowed for any non-AI owner, and anything else must be an
        /// enemy implementing IMoveable. An AI owner aiming at a multi-tile prop falls through to
        /// that last rule.
        /// </summary>
        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            if(node.GetActiveObject() is ShelfProp)
            {
                return ((ShelfProp)node.GetActiveObject()).IsPossibleToPull(owner.currentNode);
            }
            else if(node.GetActiveObject() is ShoppingCartProp || (object)node.GetActiveObject() is OldCarTireProp)
            {
                return ((TravelingProp)node.GetActiveObject()).IsPossibleToPull(owner.currentNode);
            }
            else if(node.GetActiveObject() is MultipleTileProp && !(owner is AIUnit))
            {
                return true;
            }
            else
            {
                return node.GetActiveObject() != null && node.GetActiveObject().IsEnemyTo(owner) &&
                    node.GetActiveObject() is IMoveable;
            }
        }

        /// <summary>
        /// HitTarget from the owner starts the effects, and AnimationStarted, forwarded by a landed
        /// unit's handler, restores that unit's basic animations through targetUnit.
        /// </summary>
        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent == AnimationEvents.HitTarget)
            {
                owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                ApplyEffectsOnHit();
            }
            else if(animationEvent == AnimationEvents.AnimationStarted)
            {
                targetUnit.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                targetUnit.LoadBasicAnimations();
            }
        }

        protected override void StartItemAction(IUnit owner, Node node)
        {
            // The owner's attack animation is registered as pending before it plays, so
            // CheckFinish cannot finish before the swing ends.
            animationWaitingSystem.Started();
            SetupOnHitAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT);
            Unit unit = (Unit)owner;
            unit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationSetup.animationClipType));
            unit.GetAnimationController().HitActionDefault();
        }

        /// <summary>
        /// Previews the pull for the targeting UI: a multi-tile prop lights its affected path, with
        /// IsLast marking the end. For other targets, an arrow marks where the pulled target or the
        /// shoved secondary would end up.
        /// </summary>
        public override void MarkMoveNode(Node originNode, Node targetNode)
        {
            if (targetNode.GetActiveObject() is MultipleTileProp propMultipleTile)
            {
                foreach (TilePropsUi tilePropsUi in propMultipleTile.GetAffectedNode(owner))
                {
                    tilePropsUi.Node.GridTile.SetAsPropPath(Tile.HighlightState.MOVEMENT_REACHED, tilePropsUi.IsLast);
                }
            }
            else
            {
                int direction = ActionPullTargetFinderUtils.DirectionTargetNode(targetNode, originNode);

                if (CanMoveUnitFromNode(targetNode, direction))
                {
                    if (targetNode.NeighboursAll[direction]?.GetActiveObject() == null ||
                        targetNode.NeighboursAll[direction].GetActiveObject() is Unit)
                    {
                        if (targetNode.NeighboursAll[direction]?.GetActiveObject() != null)
                        {
                            IActiveObject secondLocationObject = targetNode.NeighboursAll[direction].GetActiveObject();

                            // Only the straight direction is previewed for a secondary, although
                            // GetDirectionForSecondary can also pick the two side directions when
                            // the pull happens.
                            if (CanMoveUnitFromNode(secondLocationObject.currentNode, direction)
                                    && secondLocationObject.currentNode.NeighboursAll[direction].GetActiveObject() == null)
                            {
                                // The arrow index is the direction shifted by one, so direction 0
                                // becomes 1 and 7 becomes 8.
                                secondLocationObject.currentNode.NeighboursAll[direction].GridTile
                                        .MarkTileArrow(direction + 1);
                            }
                        }
                        else
                        {
                            targetNode.NeighboursAll[direction]?.GridTile.MarkTileArrow(direction + 1);
                        }
                    }
                }
            }
        }
    }
}
