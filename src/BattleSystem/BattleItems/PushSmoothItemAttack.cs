/*
 * Pushes an enemy one tile away from the attacker in one of eight grid directions. The enemy
 * slides smoothly when the landing tile is level or higher, and drops with fall damage when it is
 * lower, while the attacker steps one tile in the push direction. If another unit stands on the
 * landing tile, it is shoved aside first. When the enemy drops onto it from above, that unit is
 * instead shoved or killed once the fall ends. Each movement or animation the action waits on is
 * registered with animationWaitingSystem.Started() and given OnReactionFinished as its completion
 * callback, while a push that cannot happen reports through onActionFinished. The shared
 * targetUnit field carries a landed unit to OnAnimationEventReceived so its basic animations are
 * restored when its landing animation starts.
 */
using System;
using System.Collections;
using UnityEngine;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    /// <summary>
    /// Specialises PushItemAttack with coroutine-driven sliding, falls onto lower tiles and
    /// displacement of a second unit found on the landing tile.
    /// </summary>
    public class PushSmoothItemAttack : PushItemAttack
    {
        /// <summary>
        /// Speed of PushObject in world units per second, scaled by Time.deltaTime each frame; a
        /// one-unit slide takes about 0.25 seconds.
        /// </summary>
        const float PUSH_OBJECT_SPEED = 4f;

        /// <summary>
        /// Unit most recently landed by HandleFallenOnNode; OnAnimationEventReceived reads it to
        /// restore that unit's basic animations, so it must be set right before that call.
        /// </summary>
        Units.Unit targetUnit;
        /// <summary>
        /// All parameters are passed unchanged to PushItemAttack; no extra setup happens here.
        /// </summary>
        public PushSmoothItemAttack(int range, string alias, int damage, int totalAttacks, ItemAnimator.AnimationUnitSetup animationUnitSetup, Units.IUnit owner, bool isEquiptable = false, Inventory.WeaponItemType weaponItemType = Inventory.WeaponItemType.None) : base(range, alias, damage, totalAttacks, animationUnitSetup, owner, isEquiptable, weaponItemType)
        {
        }

        protected override void ActionOnMovableActors(Units.Unit enemyUnit)
        {
            bool isPrimaryFallingOnSecondary;
            int directionForeSecondary;

            // Captured before anything moves, so the direction and level checks use the enemy's
            // tile at the moment of the push.
            Grid.Node enemyNode = enemyUnit.currentNode;
            // Index 0 to 7 into NeighboursAll for the direction the enemy is pushed, derived from
            // where the attacker stands relative to it.
            int requiredNode = GetFallRequiredNode(_owner.currentNode, enemyNode);
            // MovePrimaryTarget clears this when the enemy falls, because the fall path then
            // resets the visual item and removes the weapon instead of the attacker's slide.
            bool animatePushOwner = true;


            // Whatever occupies the landing tile; null when the tile is empty or there is no
            // neighbour in that direction.
            Core.IActiveObject secondLocationObject = enemyNode.NeighboursAll[requiredNode]?.GetActiveObject();
            if (CanMoveUnitFromNode(enemyNode, requiredNode))
            {
                // Only an empty tile or a unit can be pushed into; any other active object blocks
                // the push and drops through to onActionFinished.
                if (secondLocationObject == null || secondLocationObject is Units.Unit)
                {
                    // Pushing the enemy into the attacker's own tile is refused.
                    if (secondLocationObject != _owner)
                    {// Unit is falling 
                     // Get fall damage & secondary unit resolve
                        isPrimaryFallingOnSecondary = false;
                        // -1 means the second unit has no free tile; it stays -1 when the landing
                        // tile is empty.
                        directionForeSecondary = -1;
                        if (secondLocationObject != null)
                        {
                            directionForeSecondary = GetDirectionForSecondary(secondLocationObject, requiredNode);
                            // True when the second unit is on a lower tile than the enemy, so the
                            // enemy drops onto it rather than shoving it sideways; the levels are
                            // compared as ints.
                            isPrimaryFallingOnSecondary = (int)secondLocationObject.currentNode.tileLevel < (int)enemyNode.tileLevel;

                            // On the same or a higher level, the second unit must leave first so
                            // the enemy has a tile to slide into; with nowhere to go, the whole
                            // push is cancelled before anything moves.
                            if (!isPrimaryFallingOnSecondary)
                            {
                                if (directionForeSecondary >= 0)
                                {
                                    MoveSecondaryTarget(secondLocationObject, directionForeSecondary, isPrimaryFallingOnSecondary);
                                }
                                else
                                {
                                    onActionFinished?.Invoke();
                                    return;
                                }
                            }
                        }

                        // Measured from the enemy's tile to the landing tile; MovePrimaryTarget
                        // picks falling or sliding from the same two levels.
                        int enemyFallDamage = GetFallDamage(enemyUnit.currentNode, enemyNode.NeighboursAll[requiredNode]);
                        // The callback runs only from the falling branch, after the enemy lands.
                        // Falling happens exactly when the landing tile is lower, which is also
                        // when isPrimaryFallingOnSecondary is true, so a unit below is shoved, or
                        // killed if it has no free neighbour, only after impact.
                        MovePrimaryTarget(enemyUnit, enemyNode, requiredNode, enemyFallDamage, ref animatePushOwner, () =>
                        {
                            if (!isPrimaryFallingOnSecondary)
                                return;

                            if (directionForeSecondary >= 0)
                            {
                                MoveSecondaryTarget(secondLocationObject, directionForeSecondary, isPrimaryFallingOnSecondary);
                            }
                            else if (secondLocationObject is Units.Unit myUnit)
                            {
                                myUnit.KillUnit();
                            }
                        });

                        // Registers the attacker's own slide, which runs alongside the enemy's
                        // movement toward the neighbour of the attacker's tile in the push
                        // direction.
                        animationWaitingSystem.Started();
                        (_owner as Unit).StartCoroutine(PushObject(_owner as Unit, _owner.currentNode.NeighboursAll[requiredNode], animatePushOwner, OnReactionFinished));
                        return;
                    }
                }
            }

            // Reached when the landing tile is blocked, holds the attacker or cannot be moved
            // into, so the action ends with nothing moved.
            onActionFinished?.Invoke();
        }


        /// <summary>
        /// Tries the push direction, then dir + 1, then dir - 1, wrapping across 0 and 7; each
        /// candidate must be movable and empty. For dir 7 the order is 7, 0, 6; for dir 0 it is 0,
        /// 1, 7. Returns -1 when all three fail.
        /// </summary>
        private int GetDirectionForSecondary(Core.IActiveObject secondLocationObject, int dir)
        {
            int nDir = dir;
            bool canUsetTarget = CanMoveUnitFromNode(secondLocationObject.currentNode, nDir) && secondLocationObject.currentNode.NeighboursAll[nDir]?.GetActiveObject() == null;

            if (!canUsetTarget)
            {
                nDir = dir + 1;
                if (nDir > 7)
                {
                    nDir = 0;
                }
                canUsetTarget = CanMoveUnitFromNode(secondLocationObject.currentNode, nDir) && secondLocationObject.currentNode.NeighboursAll[nDir]?.GetActiveObject() == null;
            }

            if (!canUsetTarget)
            {
                nDir = dir - 1;
                if (nDir < 0)
                {
                    nDir = 7;
                }
                canUsetTarget = CanMoveUnitFromNode(secondLocationObject.currentNode, nDir) && secondLocationObject.currentNode.NeighboursAll[nDir]?.GetActiveObject() == null;
            }

            if (!canUsetTarget)
                nDir = -1;

            return nDir;
        }


        /// <summary>
        /// Falls when the enemy's tile is higher than the landing tile, else slides. Sliding
        /// registers two waits: the movement coroutine and a reaction animation, which is a timed
        /// on-ground pose for suicidal AI units and a pull reaction for all others. Only the
        /// falling path clears callForOwner and uses onFallen.
        /// </summary>
        private void MovePrimaryTarget(Units.Unit enemyUnit, Grid.Node enemyNode, int requiredNode, int enemyFallDamage, ref bool callForOwner, Action onFallen)
        {
            Grid.Node fallOnNode = enemyNode.NeighboursAll[requiredNode];
            int enemyOrientation = enemyUnit.GetCurrentOrientation();

            if (enemyNode.tileLevel > fallOnNode.tileLevel)
            {   // FALLING SIDE
                callForOwner = false;

                FallPrimaryTarget(requiredNode, enemyFallDamage, enemyUnit, enemyOrientation, fallOnNode, onFallen);
            }
            else
            {   // WALKING    
                animationWaitingSystem.Started();
                enemyUnit.StartCoroutine(PushObject(enemyUnit, fallOnNode, false, OnReactionFinished));

                animationWaitingSystem.Started();
                if (enemyUnit is AIUnit aiUnit && aiUnit.IsSpecificType(AI.Core.DecisionTreeType.SuicidalAI))
                {
                    aiUnit.GetAnimationController().OverrideAnimation(ItemAnimator.ItemAnimatorController.Instance.GetAnimation(ItemAnimator.AnimationClipType.FallBackwardsOnGround));
                    aiUnit.GetAnimationController().HitActionDefault();
                    (_owner as Unit).StartCoroutine(SuicideAiCoroutine(aiUnit, OnReactionFinished));
                }
                else
                {
                    enemyUnit.GetAnimationController().OverrideAnimation(ItemAnimator.ItemAnimatorController.Instance.GetAnimation(ItemAnimator.AnimationClipType.ReactOnPull));
                    enemyUnit.GetAnimationController().HitReaction();
                    enemyUnit.CheckIsAnimationFinished(Character.AnimatorParameters.States.HIT_REACTION, OnReactionFinished);
                }
            }
        }

        /// <summary>
        /// Registers one wait covering the fall and its landing. fallFront is true when the enemy
        /// faces the push direction or either neighbouring one: for requiredNode 2, orientations 1,
        /// 2 and 3 fall forward and all others fall backward. onFallen runs before the landing is
        /// resolved, so a unit below reacts before damage and animations apply.
        /// </summary>
        private void FallPrimaryTarget(int requiredNode, int enemyFallDamage, Units.Unit targetEnemy, int orientation, Grid.Node targetNode, Action onFallen)
        {
            animationWaitingSystem.Started();
            bool fallFront = orientation == requiredNode || orientation == (requiredNode + 7) % 8 || orientation == (requiredNode + 1) % 8;
            // Reset here because the attacker's slide was told to skip it on this path.
            if (visualItem != null)
            {
                visualItem.Reset();
            }

            targetEnemy.GetAgent().FallToNode(targetNode, fallFront, () =>
            {
                onFallen?.Invoke();

                HandleFallenOnNode(enemyFallDamage, targetEnemy, targetNode, fallFront);
            });
        }

        /// <summary>
        /// Moves the unit on the enemy's landing tile toward the direction chosen by
        /// GetDirectionForSecondary, falling with its own fall damage if that tile is lower.
        /// secondEnemy is used as a Unit; ActionOnMovableActors only passes units here.
        /// </summary>
        private void MoveSecondaryTarget(Core.IActiveObject secondEnemy, int requiredNode, bool isPrimaryFallingOnSecondary)
        {
            Grid.Node fallOnNode = secondEnemy.currentNode.NeighboursAll[requiredNode];
            Units.Unit enemyUnit = secondEnemy as Units.Unit;
            int enemyOrientation = enemyUnit.GetCurrentOrientation();

            if (secondEnemy.currentNode.tileLevel > fallOnNode.tileLevel)
            {   // FALLING SIDE
                int secondTargetEnemyFallDamage = GetFallDamage(enemyUnit.currentNode, fallOnNode);

                FallSecondaryTarget(enemyOrientation, requiredNode, enemyUnit, fallOnNode, secondTargetEnemyFallDamage);
            }
            else
            {  // WALKING                  
                // A flat 2 damage when the enemy landed on it from above; the health check below
                // then decides whether it dies instead of reacting.
                if (isPrimaryFallingOnSecondary)
                {
                    enemyUnit.ApplyDamage(2);
                }

                animationWaitingSystem.Started();
                enemyUnit.StartCoroutine(PushObject(enemyUnit, fallOnNode, false, OnReactionFinished));

                animationWaitingSystem.Started();
                if (enemyUnit is AIUnit aiUnit && aiUnit.IsSpecificType(AI.Core.DecisionTreeType.SuicidalAI))
                {
                    aiUnit.GetAnimationController().OverrideAnimation(ItemAnimator.ItemAnimatorController.Instance.GetAnimation(ItemAnimator.AnimationClipType.FallBackwardsOnGround));
                    aiUnit.GetAnimationController().HitActionDefault();
                    (_owner as Unit).StartCoroutine(SuicideAiCoroutine(aiUnit, OnReactionFinished));
                }
                else if (enemyUnit.healthPoints <= 0)
                {
                    enemyUnit.AnimateDeath(OnReactionFinished);
                }
                else
                {
                    enemyUnit.GetAnimationController().OverrideAnimation(ItemAnimator.ItemAnimatorController.Instance.GetAnimation(ItemAnimator.AnimationClipType.ReactOnPull));
                    enemyUnit.GetAnimationController().HitReaction();
                    enemyUnit.CheckIsAnimationFinished(Character.AnimatorParameters.States.HIT_REACTION, OnReactionFinished);
                }
            }
        }

        /// <summary>
        /// Uses the same front/back rule as FallPrimaryTarget, but with no visual item reset and no
        /// callback before the landing.
        /// </summary>
        private void FallSecondaryTarget(int secondTargetOrientation, int requiredNode, Units.Unit secondTargetEnemy, Grid.Node secondTargetNode, int enemyFallDamage)
        {
            animationWaitingSystem.Started();
            bool fallFront = secondTargetOrientation == requiredNode || secondTargetOrientation == (requiredNode + 7) % 8 || secondTargetOrientation == (requiredNode + 1) % 8;

            secondTargetEnemy.GetAgent().FallToNode(secondTargetNode, fallFront, () =>
            {
                HandleFallenOnNode(enemyFallDamage, secondTargetEnemy, secondTargetNode, fallFront);
            });
        }

        /// <summary>
        /// Resolves a landing. Damage, prop activation and weapon removal come first, then the unit
        /// is placed on the node, and if SetOnNode returns false no effects or animations follow. A
        /// unit at zero health or below plays the matching fall animation into death. A survivor
        /// plays fall-to-idle, or fall-to-drown when swimming, and subscribes a handler that
        /// restores its basic animations when the next animation starts.
        /// </summary>
        private void HandleFallenOnNode(int enemyFallDamage, Units.Unit enemyUnit, Grid.Node targetNode, bool fallFront)
        {
            // Zero or negative fall damage applies nothing.
            if (enemyFallDamage > 0)
            {
                enemyUnit.ApplyDamage(enemyFallDamage);
            }

            ActivatePropOnFall(enemyUnit, targetNode);

            RemoveWeaponItemIfNeeded();

            if (!enemyUnit.SetOnNode(targetNode, false, OnReactionFinished))
            {
                return;
            }

            if (enemyUnit.Swimming)
            {
                enemyUnit.PlayWaterSplashEffect(true);
            }
            else
            {
                enemyUnit.PlayGroundSlamEffect();
            }

            if (enemyUnit.healthPoints <= 0)
            {
                Animations.AnimatorOverrideParameters animParams = ItemAnimator.ItemAnimatorController.Instance.GetAnimation(fallFront ? ItemAnimator.AnimationClipType.FallForwardOnGround : ItemAnimator.AnimationClipType.FallBackwardsOnGround);
                enemyUnit.GetAnimationController().OverrideAnimation(animParams);
                enemyUnit.AnimateDeath(OnReactionFinished);
                return;
            }

            // Set before the handler is attached; another landing can overwrite the field in the
            // meantime, which is why the handler sets it again.
            targetUnit = enemyUnit;
            Animations.AnimatorOverrideParameters animParams2;
            if (enemyUnit.Swimming)
            {
                animParams2 = ItemAnimator.ItemAnimatorController.Instance.GetAnimation(fallFront ? ItemAnimator.AnimationClipType.FallForwardOnGroundToDrown : ItemAnimator.AnimationClipType.FallBackwardsOnGroundToDrown);
            }
            else
            {
                animParams2 = ItemAnimator.ItemAnimatorController.Instance.GetAnimation(fallFront ? ItemAnimator.AnimationClipType.FallForwardOnGroundToIdle : ItemAnimator.AnimationClipType.FallBackwardsOnGroundToIdle);
            }

            enemyUnit.GetAnimationController().OverrideAnimation(animParams2);
            enemyUnit.GetAnimationController().HitReaction();
            enemyUnit.CheckIsAnimationFinished(Character.AnimatorParameters.States.HIT_REACTION, OnReactionFinished);

            enemyUnit.GetAnimationEventReceiver().AnimationEvent += OnStumbleAnimationEvent;

            // Each landed unit gets its own handler, so it unsubscribes and restores only itself.
            void OnStumbleAnimationEvent(Animations.AnimationEvents animationEvent)
            {
                if (animationEvent != Animations.AnimationEvents.AnimationStarted) return;
                enemyUnit.GetAnimationEventReceiver().AnimationEvent -= OnStumbleAnimationEvent;
                targetUnit = enemyUnit;
                OnAnimationEventReceived(animationEvent);
            }
        }

        /// <summary>
        /// HitTarget from the attacker detaches this method from the attacker's receiver and
        /// applies hit effects. AnimationStarted, reached through a landed unit's own handler,
        /// detaches it from that unit and reloads its basic animations, replacing the fall
        /// overrides.
        /// </summary>
        protected override void OnAnimationEventReceived(Animations.AnimationEvents animationEvent)
        {
            if (animationEvent == Animations.AnimationEvents.HitTarget)
            {
                _owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                ApplyEffectsOnHit();
            }
            else if (animationEvent == Animations.AnimationEvents.AnimationStarted)
            {
                // targetUnit is the landed unit whose own handler set it just before this call.
                targetUnit.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                targetUnit.LoadBasicAnimations();
            }
        }

        /// <summary>
        /// Waits 0.75 seconds so the falling-back hit can play, then leaves the unit in the idle
        /// on-ground pose before reporting completion.
        /// </summary>
        IEnumerator SuicideAiCoroutine(Units.Unit enemyUnit, Action onFinished = null)
        {

            yield return new WaitForSeconds(0.75f);

            enemyUnit.GetAnimationController().OverrideAnimation(ItemAnimator.ItemAnimatorController.Instance.GetAnimation(ItemAnimator.AnimationClipType.IdleFallBackwardsOnGround));
            onFinished?.Invoke();
        }

        /// <summary>
        /// Takes the attacker as the unit on initialNode, finds its neighbour index around
        /// targetNode, and maps that index through FindTargetNode to the push direction.
        /// </summary>
        protected override int GetFallRequiredNode(Grid.Node initialNode, Grid.Node targetNode)
        {
            Units.Unit myUnit = initialNode.GetActiveObject() as Units.Unit;
            int targetNodeIndex = ActionPushTargetFinderUtils.FindTargetNode(ActionPushTargetFinderUtils.FindMyNodeIndex(myUnit, targetNode));
            return targetNodeIndex;
        }

        //---------------------------------------------------------------------
        IEnumerator PushObject(Units.Unit moveUnit, Grid.Node node, bool callForOwner = true, Action onFinish = null)
        {
            // Moves the unit toward the tile's world position each frame at PUSH_OBJECT_SPEED
            // until it is within 0.1 units, then sets its grid node only if it is still alive.
            // Weapon cleanup runs only when callForOwner is true, so falling pushes leave it to
            // the landing code; onFinish reports the wait.
            while (!Library.Utils.GeometryUtils.AreCloseEnough(moveUnit.transform.position, node.GridTile.transform.position, 0.1f))
            {
                moveUnit.transform.position = Vector3.MoveTowards(moveUnit.transform.position, node.GridTile.transform.position, PUSH_OBJECT_SPEED * Time.deltaTime);
                yield return new WaitForEndOfFrame();
            }
            if (moveUnit != null && !moveUnit.IsDead)
            {
                moveUnit.SetOnNode(node);
            }

            if (callForOwner)
            {
                visualItem?.Reset();

                RemoveWeaponItemIfNeeded();
            }

            onFinish?.Invoke();
        }

        /// <summary>
        /// Spawns a particle parented to parent at zero local position and rotation: id 1 looks up
        /// the item name plus "React", id 2 the plain name. A missing particle or any other id
        /// shows nothing.
        /// </summary>
        protected override void ShowParticlesWithoutVisualObject(int id, Transform parent, Transform origin)
        {
#pragma warning disable
            // 1.REACT
            if (id == 1)
            {
                var particle = ItemAnimator.VisualItemGenerator.Instance.GetParticle(Name + "React");
                if (particle == null)
                    return;

                var tmp = GameObject.Instantiate(particle, parent);
                tmp.transform.localPosition = Vector3.zero;
                tmp.transform.localEulerAngles = Vector3.zero;
            }

            // 2.MOVE
            if (id == 2)
            {
                var particle = ItemAnimator.VisualItemGenerator.Instance.GetParticle(Name);
                if (particle == null)
                    return;

                var tmp = GameObject.Instantiate(particle, parent);
                tmp.transform.localPosition = Vector3.zero;
                tmp.transform.localEulerAngles = Vector3.zero;
            }
#pragma warning restore
        }

        /// <summary>
        /// Selecting or deselecting has no effect for this attack.
        /// </summary>
        public override void SetSelected(Units.Unit owner, bool isSelected)
        {
        }
    }
}
