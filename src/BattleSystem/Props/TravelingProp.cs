/*
 * Drives a grid prop that slides in a straight line when it is activated or pulled. Activate,
 * ActivateInstantly and PullProp each set the travel direction, the optional pushing unit and a
 * completion callback, then turn the prop to face that way. When a unit pushes, its push or ride
 * animation plays and the HitTarget animation event starts the slide; with no unit, the slide
 * starts as soon as rotation ends. Move walks the neighbours until blocked, animates to that node
 * and moves the prop's occupancy there. It then bounces and shoves, damages or activates whatever
 * stands on the next node, and finally invokes or hands on the stored callback.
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
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;
using VeldeFen.Library.Utils;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public abstract class TravelingProp : Prop, IActivate
    {
        /// <summary>
        /// Unit on the activating node. When set, the slide waits for its animation event, and when
        /// riding the unit is carried along. PullProp clears it.
        /// </summary>
        private IUnit owner;
        /// <summary>
        /// Index into currentNode.Neighbours used for rotation, the slide path and the follow-up
        /// push. GetAffectedNode also overwrites it.
        /// </summary>
        public int direction;
        [SerializeField] private int damage;
        protected Action onFinished;
        [SerializeField] private ParticleSystem trailEffect;
        [SerializeField] private ParticleSystem onHitEffect;
        /// <summary>
        /// When true, hits add stun and cripple effects and GetAttackBuffs reports them.
        /// </summary>
        [SerializeField] private bool isStun;
        /// <summary>
        /// Set only by PullProp. It runs once when the slide reaches its end node and is then
        /// cleared.
        /// </summary>
        private Action _onReturnHook = null;
        public Action OnPickedUp { get; set; } = null;
        /// <summary>
        /// True when the activating node is the owner's node: the owner rides along and ends on the
        /// node behind the cart.
        /// </summary>
        private bool isRiding = false;
        /// <summary>
        /// Counts the two completions the turn sequence waits for: the turn animation check and the
        /// rotation coroutine.
        /// </summary>
        private int syncCounter;
        /// <summary>
        /// One yield instruction shared by every frame-by-frame loop here.
        /// </summary>
        private static readonly WaitForEndOfFrame _WAIT_FOR_UPDATE = new WaitForEndOfFrame();

        public virtual List<string> ActivatorsIdTypes => new List<string>();
        
        public Node CurrentNode => currentNode;
        public int Damage => damage;
        public virtual bool CanShareSpace => false;
        public bool ApplyOnActivate => false;
        
        /// <summary>
        /// Direction runs from the activating node toward this prop's node. With a unit there,
        /// StartWithOwner first ends its current attack action; otherwise the prop just rotates and
        /// slides.
        /// </summary>
        public virtual void Activate(Node node, Node ownerNode, Action onFinished)
        {
            this.onFinished = onFinished;
            direction = ActionPullTargetFinderUtils.DirectionTargetNode(node, currentNode);
            owner = node?.GetActiveObject() as IUnit;
            isRiding = node == ownerNode;
            if (owner != null)
            {
                StartWithOwner();
            }
            else
            {
                StartCoroutine(Rotate(OnRotationFinished));
            }
        }

        /// <summary>
        /// Returns an empty list unless isStun is set. Otherwise it adds Stun and Cripple, each
        /// only if the unit lacks the matching immunity trait. A null unit gets both, because the
        /// null-conditional lookup yields null.
        /// </summary>
        public List<BuffID> GetAttackBuffs(IUnit unit)
        {
            var buffs = new List<BuffID>();
            if (!isStun) return buffs;
            if (unit?.GetTraitByType<StunImmunity>() == null)
            {
                buffs.Add(BuffID.Stun);
            }
            if (unit?.GetTraitByType<CrippleImmunity>() == null)
            {
                buffs.Add(BuffID.Cripple);
            }
            return buffs;
        }
        
        /// <summary>
        /// Starts the push preparation from the callback of removing the owner's current attack
        /// action. The cast requires the owner to be a Unit.
        /// </summary>
        private void StartWithOwner()
        {
            ((Unit) owner).RemoveCurrentAttackAction(() => StartCoroutine(PrepareCartAndOwnerForPush()));
        }

        private IEnumerator PrepareCartAndOwnerForPush()
        {
            // Pauses half a second, then checks the facing: if the cart already points at the next
            // node within 10 degrees, the turn animation is skipped.
            yield return new WaitForSeconds(0.5f);
            if (Mathf.Abs(GeometryUtils.GetAngle180(
                Vector3.SignedAngle((currentNode.Neighbours[direction].GridTile.transform.position - transform.position), transform.forward, Vector3.up))) <
                10f)
            {
                OnRotationFinished();
            }
            else
            {
                // Otherwise the owner plays the cart-turning clip and the cart rotates at that
                // clip's HitTarget event. OnRotationFinished waits until both the animation check
                // and the rotation report through TurnRotationCheck.
                var anim = ItemAnimatorController.Instance.GetAnimation(AnimationClipType.TurnShoppingCart);
                owner.GetAnimationController().OverrideAnimation(anim);
                owner.GetAnimationController().HitActionDefault();
                owner.GetAnimationEventReceiver().AnimationEvent += TurnAnimationEvent;
                // Reset before either callback can fire, so that only the second report starts the
                // push.
                syncCounter = 0;
                ((Unit) owner).CheckIsAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT, TurnRotationCheck, 1f, 0.5f);
            }
        }

        private void TurnAnimationEvent(AnimationEvents animationEvent)
        {
            if (animationEvent != AnimationEvents.HitTarget) return;
            // Unsubscribes first so later HitTarget events from the same receiver don't start
            // another rotation.
            owner.GetAnimationEventReceiver().AnimationEvent -= TurnAnimationEvent;
            StartCoroutine(Rotate(TurnRotationCheck, 1f));
        }

        private void TurnRotationCheck()
        {
            syncCounter++;
            // Reached only after both the animation-finished check and the rotation coroutine have
            // called in, in either order.
            if (syncCounter == 2)
            {
                OnRotationFinished();
            }
        }
        
        /// <summary>
        /// Direction runs from this prop toward fromNode, so the prop slides toward the puller.
        /// Clearing the owner means no animation gates the slide, and the return hook fires when
        /// the slide reaches its end.
        /// </summary>
        public void PullProp(Node fromNode, Action onMovementFinished, Action onReturnHook)
        {
            _onReturnHook = onReturnHook;
            onFinished = onMovementFinished;
            direction = ActionPullTargetFinderUtils.DirectionTargetNode(currentNode, fromNode);
            owner = null;
            isRiding = false;
            StartCoroutine(Rotate(OnRotationFinished));
        }

        /// <summary>
        /// Like Activate, but it never rides and skips the turn and attack-removal steps. Any unit
        /// found is still kept as owner, so its push animation gates the slide.
        /// </summary>
        public override void ActivateInstantly(Node node, Node node2, Action onFinished)
        {
            this.onFinished = onFinished;
            direction = ActionPullTargetFinderUtils.DirectionTargetNode(node, currentNode);
            owner = node?.GetActiveObject() as IUnit;
            isRiding = false;
            StartCoroutine(Rotate(OnRotationFinished));
        }

        /// <summary>
        /// With an owner, plays the push or push-and-ride clip and waits for its HitTarget event.
        /// Without one, the slide starts at once.
        /// </summary>
        protected virtual void OnRotationFinished()
        {
            if (owner != null)
            {
                owner.GetAnimationController().OverrideAnimation(!isRiding ? 
                    ItemAnimatorController.Instance.GetAnimation(AnimationClipType.PushCart) :
                    ItemAnimatorController.Instance.GetAnimation(AnimationClipType.PushAndRideCart)
                    );
                owner.GetAnimationController().HitActionDefault();
                owner.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
            }
            else
            {
                ApplyEffectsOnHit();
            }
        }

        /// <summary>
        /// Turns the prop in place toward the neighbour in direction, then calls rotationFinished.
        /// If CanBeRotated is false, the callback runs immediately.
        /// </summary>
        private IEnumerator Rotate(Action rotationFinished, float speed = 2.5f)
        {
            if (!CanBeRotated())
            {
                rotationFinished?.Invoke();
                yield break;
            }
            
            var rotNode = currentNode.Neighbours[direction];
            var targetDirection = (rotNode.GridTile.transform.position - transform.position);
            var prevDirection = targetDirection;

            while (true)
            {
                // Largest turn per frame, in radians. For example, 2.5 × 0.02 gives 0.05 with a
                // 0.02 s fixed step. The owner's turn sequence passes a speed of 1.
                float angle = (speed) * Time.fixedDeltaTime;
                var newDirection = Vector3.RotateTowards(transform.forward, targetDirection, angle, 0f);
                transform.rotation = Quaternion.LookRotation(newDirection);
                // Once the target direction is reached, RotateTowards keeps returning it, so an
                // unchanged direction between two frames ends the loop.
                if (prevDirection == newDirection)
                {
                    break;
                }

                prevDirection = newDirection;
                yield return _WAIT_FOR_UPDATE;
            }

            rotationFinished?.Invoke();
        }
        
        /// <summary>
        /// Acts only on the first HitTarget: it unsubscribes, starts the slide, then plays the ride
        /// or push sound.
        /// </summary>
        protected virtual void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent == AnimationEvents.HitTarget)
            {
                owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                ApplyEffectsOnHit();
                if (isRiding)
                {
                    PlayRideSound();
                }
                else
                {
                    PlayPushSound();
                }
            }
        }

        /// <summary>
        /// Starts the slide only if the first neighbour in direction passes CanMoveFromNode.
        /// Otherwise it returns without moving and without invoking onFinished.
        /// </summary>
        public void ApplyEffectsOnHit()
        {
            var goToNode = currentNode.Neighbours[direction];
            if (CanMoveFromNode(goToNode, currentNode))
            {
                MoveStarted(currentNode);
                StartCoroutine(Move(goToNode));
            }
        }

        /// <summary>
        /// Walks the whole path before moving anything: calculateCurrentNode ends on the last free
        /// node and prevNode on the node before it. For example, from A with B and C free and D
        /// blocked, it ends with C and B. ApplyEffectsOnHit has already checked the first step, so
        /// at least one step is taken.
        /// </summary>
        private IEnumerator Move(Node goToNode)
        {
            var prevNode = goToNode;
            var calculateCurrentNode = currentNode;
            do
            {
                goToNode = calculateCurrentNode.Neighbours[direction];
                // In a do-while, continue jumps to the condition, which fails for the same blocked
                // node and ends the walk.
                if (!CanMoveFromNode(goToNode, calculateCurrentNode)) continue;
                prevNode = calculateCurrentNode;
                calculateCurrentNode = goToNode;
            } while (CanMoveFromNode(goToNode, calculateCurrentNode));
            if (trailEffect != null)
            {
                trailEffect.Play(true);
            }
            float speed = 0;
            // Speed grows by 32 per second and is capped at 16 units per second, so the prop
            // accelerates from rest.
            while (!GeometryUtils.AreCloseEnough(transform.position, calculateCurrentNode.WorldPosition))
            {
                speed = Mathf.Clamp(speed + 32 * Time.deltaTime, 0f, 16f);
                transform.position = Vector3.MoveTowards(transform.position, calculateCurrentNode.WorldPosition, speed * Time.deltaTime);
                // A riding owner trails the cart toward prevNode at the same speed.
                if (owner != null && isRiding)
                {
                    ((Unit) owner).transform.position =
                        Vector3.MoveTowards(owner.WorldPos(), prevNode.WorldPosition, speed * Time.deltaTime);
                }
                yield return _WAIT_FOR_UPDATE;
            }
            
            _onReturnHook?.Invoke();
            _onReturnHook = null;

            if (trailEffect != null)
            {
                trailEffect.Stop(true);
            }
            // Props that can share space release only the node's prop slot, and moving ladders
            // also clear the active object. All other props clear the active object. The prop then
            // occupies the end node.
            if (CanShareSpace)
            {
                currentNode.ActivePropObject = null;
                if (this is MovingLaddersProp)
                {
                    currentNode.SetActiveObject(null);
                }
            }
            else
            {
                currentNode.SetActiveObject(null);
            }

            currentNode = calculateCurrentNode;
            currentNode.SetActiveObject(this);
            transform.position = calculateCurrentNode.WorldPosition;
            MoveEnded(calculateCurrentNode);

            // Places the riding owner on prevNode, the cell behind the cart.
            if (owner != null && isRiding)
            {
                (owner as Unit)?.SetOnNode(prevNode, false);
            }

            // Bounce at half the final speed: the prop moves forward while t climbs to 0.5 at 4
            // per second (about 0.125 s), then moves back by the same steps.
            var t = 0f;
            speed *= 0.5f;
            while (t < 0.5f)
            {
                t += 4 * Time.deltaTime;
                transform.position += transform.forward * (speed * Time.deltaTime);
                yield return _WAIT_FOR_UPDATE;
            }

            // The next node is pushed at the peak of the bounce.
            var pushingObject = PushObjectOnNextNode();
            while (t > 0)
            {
                t -= 4 * Time.deltaTime;
                transform.position -= transform.forward * (speed * Time.deltaTime);
                yield return _WAIT_FOR_UPDATE;
            }

            // When something was struck, onFinished has gone to its damage or shelf handling, so
            // it is not invoked here.
            if (pushingObject) yield break;

            yield return new WaitForSeconds(0.2f);
            onFinished?.Invoke();
            PlayHitPropSound();
        }

        /// <summary>
        /// Shelves are checked first; any other occupant is handled only if it is IAttackable.
        /// Returns true when the shelf or attackable path has taken over onFinished.
        /// </summary>
        private bool PushObjectOnNextNode()
        {
            var goToNode = currentNode.Neighbours[direction];
            if (goToNode?.GetActiveObject() is ShelfProp shelfProp)
            {
                PushShelf(shelfProp);
                return true;
            }

            if (goToNode?.GetActiveObject() != null)
            {
                if (goToNode.GetActiveObject() is IAttackable victim)
                {
                    PushAttackable(goToNode, victim);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// newdir runs from this prop to the victim. If the cell beyond the victim passes
        /// CanMoveFromNode, the victim is shoved one node further; otherwise it takes damage in
        /// place. Either way the damage call receives onFinished.
        /// </summary>
        private void PushAttackable(Node goToNode, IAttackable victim)
        {
            var newdir = ActionPullTargetFinderUtils.DirectionTargetNode(currentNode, goToNode);
            if (CanMoveFromNode(goToNode.GetActiveObject().currentNode.Neighbours[newdir],
                goToNode.GetActiveObject().currentNode))
            {
                var unit = victim as Unit;
                if (isStun)
                {
                    // Effects target goToNode while the victim still stands there, before
                    // SetOnNode moves it. The owner is passed as their source.
                    new ActionEffectStun(1).ApplyToTarget(owner, goToNode);
                    new CrippleActionEffect(1).ApplyToTarget(owner, goToNode);
                }
                unit.SetOnNode(
                    goToNode.GetActiveObject().currentNode.Neighbours[newdir], false);
                victim.TakeDamage(damage, onFinished);
                PlayHitEnemySound();
            }
            else
            {
                (goToNode.GetActiveObject() as IAttackable).TakeDamage(damage, onFinished);
                if (isStun)
                {
                    new ActionEffectStun(1).ApplyToTarget(owner, goToNode);
                    new CrippleActionEffect(1).ApplyToTarget(owner, goToNode);
                }
                PlayHitEnemySound();
            }

            if (onHitEffect != null)
            {
                StartCoroutine(ShowHitEffect());
            }
        }

        /// <summary>
        /// A movable shelf is activated from this prop's node and takes onFinished; otherwise
        /// onFinished runs at once. The prop-hit sound plays in both cases.
        /// </summary>
        private void PushShelf(ShelfProp shelfProp)
        {
            if (shelfProp.IsPossibleToMove(currentNode))
            {
                shelfProp.Activate(currentNode, null, onFinished);
            }
            else
            {
                onFinished?.Invoke();
            }

            PlayHitPropSound();
        }

        /// <summary>
        /// Plays the hit particles for one second; Move does not wait for this.
        /// </summary>
        private IEnumerator ShowHitEffect()
        {
            onHitEffect.Play(true);
            yield return new WaitForSeconds(1f);
            onHitEffect.Stop(true);
        }
        
        /// <summary>
        /// A step is allowed only onto an existing, empty, passable, enabled, non-disabled tile no
        /// higher than the current one, so travel never climbs.
        /// </summary>
        protected bool CanMoveFromNode(Node goToNode, Node currentNode)
        {
            return goToNode != null && goToNode.GetActiveObject() == null && goToNode.TileCharacteristics.passable &&
                   goToNode.tileLevel <= currentNode.tileLevel && !goToNode.TileCharacteristics.disabled &&
                   goToNode.GridTile.enabled;
        }

        /// <summary>
        /// Checks only the first step the prop would take when pushed from node.
        /// </summary>
        public virtual bool IsPossibleToMove(Node node)
        {
            var newdir = ActionPullTargetFinderUtils.DirectionTargetNode(node, currentNode);
            var goToNode = currentNode.Neighbours[newdir];
            return CanMoveFromNode(goToNode, currentNode);
        }
        
        /// <summary>
        /// Checks the first step toward fromNode, looked up in NeighboursAll of the node that holds
        /// this node's active object.
        /// </summary>
        public virtual bool IsPossibleToPull(Node fromNode)
        {
            var newdir = ActionPullTargetFinderUtils.DirectionTargetNode(currentNode, fromNode);
            var goToNode = currentNode.GetActiveObject().currentNode.NeighboursAll[newdir];
            return CanMoveFromNode(goToNode, currentNode);
        }

        /// <summary>
        /// Replaces the serialized damage that PushAttackable deals.
        /// </summary>
        public void SetDamage(int damage)
        {
            this.damage = damage;
        }

        /// <summary>
        /// Builds the preview path for a push from the unit's node and overwrites direction as a
        /// side effect. The looser showcase check ignores occupancy and disabled tiles; the walk
        /// stops at the first occupied node and includes it. For example, B empty and C occupied
        /// gives [B, C], with C marked IsLast.
        /// </summary>
        public virtual List<TilePropsUi> GetAffectedNode(IUnit unit)
        {
            direction = ActionPullTargetFinderUtils.DirectionTargetNode(unit.currentNode, currentNode);
            var curNode = currentNode;
            var goToNode = currentNode.Neighbours[direction];
            
            var ls = new List<TilePropsUi>();
            while (true)
            {
                goToNode = curNode.Neighbours[direction];
                if (CanMoveFromNodeShowcase(goToNode, curNode))
                {
                    curNode = goToNode;
                    if (goToNode.GetActiveObject() != null)
                    {
                        ls.Add(new TilePropsUi()
                        {
                            Node = goToNode
                        });
                        break;
                    }
                }
                // After a successful step, re-checking the new node against itself passes, so the
                // node is added. A failed step ends the walk.
                if (!CanMoveFromNodeShowcase(goToNode, curNode)) break;
                ls.Add(new TilePropsUi()
                {
                    Node = goToNode
                });
            }

            // Only the final entry gets IsLast. An empty list means the first step is blocked.
            if (ls.Count > 0)
            {
                ls[ls.Count - 1].IsLast = true;
            }

            return ls;
        }

        protected bool CanMoveFromNodeShowcase(Node goToNode, Node currentNode)
        {
            return goToNode != null && goToNode.tileLevel <= currentNode.tileLevel && goToNode.TileCharacteristics.passable &&
                   goToNode.GridTile.enabled;
        }

        /// <summary>
        /// These sound hooks and the move callbacks below do nothing here; subclasses override
        /// them.
        /// </summary>
        protected virtual void PlayRideSound() { }

        protected virtual void PlayPushSound() { }

        protected virtual void PlayHitEnemySound() { }
        
        protected virtual void PlayHitPropSound() { }
        
        /// <summary>
        /// Returning false makes Rotate report completion without turning.
        /// </summary>
        protected virtual bool CanBeRotated()
        {
            return true;
        }
        
        /// <summary>
        /// Called with the start node before the slide, and with the end node after occupancy is
        /// updated.
        /// </summary>
        protected virtual void MoveStarted(Node startNode) { }
        
        protected virtual void MoveEnded(Node endNode) { }
    }
}
