/*
 * Moves a unit across grid nodes one step per MoveToNextNode call, once Initialize has supplied
 * the animation controller and SetPath, SetOnNode or StartSpecialMovement has set the current and
 * goal nodes. Each call starts one coroutine, tracked in moveCoroutine so that overlapping calls
 * are ignored. That coroutine is a walk, a water jump or a ladder climb chosen from the two tiles'
 * levels, or FinishMovement once the goal is reached. Steps end by snapping onto the node and
 * raising onNodeReached, and the finish raises onDestinationReached. Position, nodes and path can
 * be saved and restored as undo mementos.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.UndoSystem;
using VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos;
using VeldeFen.Highwater.Sound;
using VeldeFen.Library.Utils;
using FMOD.Studio;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Units
{
    // Component used for the turn based path finding.
    // The component controls the unit movement and manages the animations.
    public class UnitTurnBaseAgent : MonoBehaviour, IOriginator<IMemento>
    {
     
        /// <summary>
        /// Units per second; a 2-unit step at 4 takes 0.5 seconds. Steps that start on water use
        /// swimingSpeed instead.
        /// </summary>
        [SerializeField]
        private float moveSpeed = 4f;
        [SerializeField]
        private float turnSpeed = 15f;
        [SerializeField]
        private float swimingSpeed = 0.8f;
        /// <summary>
        /// Walk blend change per second, raised toward 1 while walking and lowered to 0 at the
        /// finish; at 2 a full ramp takes 0.5 seconds.
        /// </summary>
        [SerializeField]
        private float blendSpeed = 2f;

        public Action<Node> onNodeReached;
        public Action<Node> onSetOnNode;
        public Action onDestinationReached;
        /// <summary>
        /// Raised with the whole path each time MoveToNextNode starts a step or the finish.
        /// </summary>
        public event Action<List<Node>> OnStartMoving;

        private UnitAnimationController animator;

        private List<Node> path;
        
        private Node currentNode;
        private Node goalNode;

        private Guid _originatorId = Guid.Empty;


        /// <summary>
        /// Non-null while a step or the finish runs; MoveToNextNode ignores calls until it is
        /// cleared.
        /// </summary>
        private Coroutine moveCoroutine;
        /// <summary>
        /// Turn started by RegularMovement; FinishMovement waits until RotateUnitToNode sets it to
        /// null at the end of any turn.
        /// </summary>
        private Coroutine rotationCoroutine;

        /// <summary>
        /// When true, steps between Default and Elevated walk instead of using ladders.
        /// </summary>
        private bool inAir;

        /// <summary>
        /// Set by StartSpecialMovement; the next MoveToNextNode call runs it once instead of
        /// moving.
        /// </summary>
        private Action onReady;

        private static readonly WaitForFixedUpdate _WAIT_FOR_FIXED_UPDATE = new WaitForFixedUpdate();

        private const float FALL_SPEED = 4f;

        //FMOD params
        private const string LADDER_CLIMB = "event:/Combat Sounds/Ladder/Climb";
        private const string SWIMMING_REF = "event:/SFX/Water/Swim";

        private EventInstance climbLadderReference;
        private EventInstance swimmingReference;

        public void Initialize(UnitAnimationController unitAnimationController, bool inAir)
        {
            this.animator = unitAnimationController;
            this.inAir = inAir;
        }
 
        /// <summary>
        /// The first node becomes current and the last becomes the goal; an empty list throws. The
        /// list object itself is kept and later refilled by SetupFromMemento.
        /// </summary>
        public void SetPath(List<Node> path)
        {
            currentNode = path[0];

            this.path = path;
            goalNode = path[path.Count - 1];
        }

        /// <summary>
        /// Advances at most one step per call, so a path of n nodes takes n-1 step calls plus one
        /// more at the goal for the stop.
        /// </summary>
        public void MoveToNextNode()
        {
            if (onReady != null) //means there are pending actions
            {
                onReady();
                onReady = null;
                return;
            }

            if (moveCoroutine != null) return;
            if (currentNode == null) return;

            // play sound effect if started moving on a water tile
            if (currentNode.tileLevel == TileLevel.Sunken)
            {
                // Starts the swim sound only when leaving the path's first node; a step from dry
                // ground stops it at once.
                if (currentNode == path[0])
                {
                    swimmingReference =
                        SoundManager.Play3DEvent(SWIMMING_REF, transform, null);
                }
            }
            else
            {
                swimmingReference.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            }

            moveCoroutine = StartCoroutine(currentNode == goalNode ? FinishMovement() : MoveToNextNodeEnumerator());
            OnStartMoving?.Invoke(path);
        }

        public IEnumerator FinishMovement()
        {
            swimmingReference.setParameterByName("To The End", 1, false);
            //Slow-down speed
            while (animator.WalkSpeed > 0)
            {
                // At blendSpeed 2 and a 0.02 fixed step the blend drops 0.04 per step, reaching 0
                // from 1 in 25 steps; the clamp lands exactly on 0 so the loop ends.
                animator.WalkSpeed = Mathf.Clamp01(animator.WalkSpeed - blendSpeed * Time.fixedDeltaTime);
                yield return _WAIT_FOR_FIXED_UPDATE;
            }

            //Wait Rotation end
            while (rotationCoroutine != null)
            {
                yield return _WAIT_FOR_FIXED_UPDATE;
            }

            // Cleared before the event so that a MoveToNextNode call from a handler is not
            // ignored.
            moveCoroutine = null;
            onDestinationReached?.Invoke();
        }

        private IEnumerator MoveToNextNodeEnumerator()
        {
            Node nextNode = path[path.IndexOf(currentNode) + 1];
            // Water checks come first, so leaving water onto any level at or above Default is
            // always a jump, never a ladder.
            if (currentNode.tileLevel == TileLevel.Sunken && nextNode.tileLevel >= TileLevel.Default)
            {
                yield return StartCoroutine(JumpFromWaterMove(nextNode));
            }
            else if (currentNode.tileLevel >= TileLevel.Default && nextNode.tileLevel == TileLevel.Sunken)
            {
                yield return StartCoroutine(JumpInWaterMovement(nextNode));
            }
            else if (currentNode.tileLevel == TileLevel.Default && nextNode.tileLevel == TileLevel.Elevated &&
                     !inAir)
            {
                yield return StartCoroutine(ClimbLadder(nextNode));
            }
            else if (currentNode.tileLevel == TileLevel.Elevated && nextNode.tileLevel == TileLevel.Default &&
                     !inAir)
            {
                yield return StartCoroutine(ClimbDownLadder(nextNode));
            }

            else
            {
                yield return StartCoroutine(RegularMovement(nextNode));
            }

            //Adjust Y position
            transform.position = nextNode.WorldPosition;
            currentNode = nextNode;
            moveCoroutine = null;
            onNodeReached?.Invoke(currentNode);
        }

        private IEnumerator RegularMovement(Node nextNode)
        {
            var isStartSwimming = currentNode.tileLevel == TileLevel.Sunken;
            var isEndSwimming = nextNode.tileLevel == TileLevel.Sunken;

            var speed = isStartSwimming ? swimingSpeed : moveSpeed;
            // Uses horizontal distance only, e.g. 3 units at swim speed 0.8 takes 3.75 seconds;
            // height adds no time.
            var moveTime = GeometryUtils.HorizontalDistance(currentNode.WorldPosition, nextNode.WorldPosition) / speed;
            // 'To The End' stays 0 only when both tiles are sunken.
            swimmingReference.setParameterByName("To The End", isStartSwimming && isEndSwimming ? 0 : 1, false);
            var startTime = Time.time;
 
            // The turn runs alongside the translation and is stored so FinishMovement can wait on
            // it.
            if (rotationCoroutine != null) StopCoroutine(rotationCoroutine);
            rotationCoroutine = StartCoroutine(RotateUnitToNode(nextNode.WorldPosition));
            
            // Vector3.Lerp clamps its factor at 1, so the unit reaches the node and the 0.1
            // tolerance ends the loop.
            while (!GeometryUtils.AreCloseEnough(transform.position, nextNode.WorldPosition, 0.1f))
            {
                var currentSpeed = animator.WalkSpeed;
                if (currentSpeed < 1)
                {
                    animator.WalkSpeed = Mathf.Clamp01(currentSpeed + blendSpeed * Time.fixedDeltaTime);
                }

                transform.position = Vector3.Lerp(currentNode.WorldPosition, nextNode.WorldPosition, (Time.time - startTime) / moveTime);
                yield return _WAIT_FOR_FIXED_UPDATE;
            }
        }

        private IEnumerator ClimbDownLadder(Node nextNode)
        {
            if (rotationCoroutine != null) StopCoroutine(rotationCoroutine);
            // Faces the next node mirrored through the unit: standing at x 0 with the node at x 1,
            // it faces x -1, so it climbs down backwards.
            yield return StartCoroutine(RotateUnitToNode(nextNode.WorldPosition -
                                                         2 * (nextNode.WorldPosition - transform.position)));
            animator.SetIsOnLadder(true);
            animator.SetHasTransition(true);
            animator.SecondaryBlend = 0;
            ItemSoundPool.PlaySound("LadderDown", transform);
            while (!animator.IsInState(AnimatorParameters.States.SECONDARY_BLEND))
            {
                yield return _WAIT_FOR_FIXED_UPDATE;
            }

            ItemSoundPool.PlaySound("LadderDownPose", transform);
            // The per-step drop grows by 0.2 times the fixed step, so at 0.02 the unit moves
            // 0.004, then 0.008, and so on, until it is below the node.
            var velocity = 0f;
            while (transform.position.y > nextNode.WorldPosition.y)
            {
                velocity += 0.2f * Time.fixedDeltaTime;
                transform.position -= Vector3.up * velocity;
                yield return _WAIT_FOR_FIXED_UPDATE;
            }

            animator.WalkSpeed = 0;
            animator.SetHasTransition(false);
            animator.SetIsOnLadder(false);
            ItemSoundPool.PlaySound("LadderDown", transform);
            while (!GeometryUtils.AreCloseEnough(transform.position, nextNode.WorldPosition, 0.1f))
            {
                transform.position = Vector3.MoveTowards(transform.position, nextNode.WorldPosition,
                    Time.fixedDeltaTime * 3);
                yield return _WAIT_FOR_FIXED_UPDATE;
            }

            transform.position = nextNode.WorldPosition;
        }

        /// <summary>
        /// Rises at 1 unit per second until 1.35 below the node, e.g. to 1.65 for a node at height
        /// 3, then switches animation and slides onto the node at 3 units per second.
        /// </summary>
        private IEnumerator ClimbLadder(Node nextNode)
        {
            if (rotationCoroutine != null) StopCoroutine(rotationCoroutine);
            yield return StartCoroutine(RotateUnitToNode(nextNode.WorldPosition));
            animator.SetIsOnLadder(true);
            animator.SetHasTransition(false);
            animator.SecondaryBlend = 1;
            climbLadderReference = SoundManager.Play3DEvent(LADDER_CLIMB, transform, null);
            yield return new WaitForSeconds(.1f);
            while (transform.position.y < (nextNode.WorldPosition.y - 1.35))
            {
                transform.position +=
                    (Vector3.up * (1 * Time.fixedDeltaTime));
                yield return _WAIT_FOR_FIXED_UPDATE;
            }

            animator.SetHasTransition(true);
            animator.SetIsOnLadder(false);
            climbLadderReference.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            ItemSoundPool.PlaySound("LadderUP", transform);
            animator.SecondaryBlend = 0;
            // The wait ends when the unit is horizontally within 0.3 of the node or when the
            // animator reaches the empty-hands state.
            while (!(GeometryUtils.AreCloseEnoughHorizontally(transform.position, nextNode.WorldPosition, 0.3f)) &&
                   !animator.IsInState(AnimatorParameters.States.EMPTY_HANDS))
            {
                yield return _WAIT_FOR_FIXED_UPDATE;
            }

            while (!GeometryUtils.AreCloseEnough(transform.position, nextNode.WorldPosition, 0.1f))
            {
                transform.position = Vector3.MoveTowards(transform.position, nextNode.WorldPosition,
                    Time.fixedDeltaTime * 3);
                yield return _WAIT_FOR_FIXED_UPDATE;
            }

            transform.position = nextNode.WorldPosition;
        }

        private void OnDestroy()
        {
            climbLadderReference.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        /// <summary>
        /// With a UnitAnimatorBaseController the unit moves along the jump; without one, only an
        /// animation and a sound play, and the caller's snap moves it.
        /// </summary>
        private IEnumerator JumpInWaterMovement(Node nextNode)
        {
            animator.SetHasTransition(false);
            if (rotationCoroutine != null) StopCoroutine(rotationCoroutine);
            yield return StartCoroutine(RotateUnitToNode(new Vector3(nextNode.WorldPosition.x,
                transform.position.y, nextNode.WorldPosition.z)));
            UnitAnimatorBaseController baseAnimator;
            if (TryGetComponent(out baseAnimator))
            {
                baseAnimator.SetBasicJumpInWater();
                //cooldown
                animator.HitActionDefault();

                var startPos = transform.position;
                var endPos = nextNode.WorldPosition;
                // Moves over three quarters of the clip, e.g. 0.9 seconds for a 1.2-second clip.
                var animTime = baseAnimator.GetBasicJumpInWaterClip().length * 0.75f;
                var t = 0f;

                ItemSoundPool.PlaySound("EnterWater", transform);

                while (t < animTime)
                {
                    transform.position = Vector3.Lerp(startPos, endPos, t / animTime);
                    // Uses frame time, since this loop yields once per frame, not once per fixed
                    // step.
                    t += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }

                transform.position = nextNode.WorldPosition;
                baseAnimator.SetBasicSwimming();
                baseAnimator.SetBasicSwimmingIdle();
            }
            else
            {
                animator.OverrideAnimation(
                    ItemAnimatorController.Instance.GetAnimation(AnimationClipType.JumpInWatter));
                //cooldown
                animator.HitActionDefault();
                ItemSoundPool.PlaySound("EnterWater", transform);
            }
        }

        /// <summary>
        /// Mirror of JumpInWaterMovement for leaving water, ending in the walk and idle states.
        /// </summary>
        private IEnumerator JumpFromWaterMove(Node nextNode)
        {
            if (rotationCoroutine != null) StopCoroutine(rotationCoroutine);
            yield return StartCoroutine(RotateUnitToNode(new Vector3(nextNode.WorldPosition.x,
                transform.position.y, nextNode.WorldPosition.z)));
            UnitAnimatorBaseController baseAnimator;
            if (TryGetComponent(out baseAnimator))
            {
                baseAnimator.SetBasicJumpOutOfWater();
                //cooldown
                animator.HitActionDefault();

                ItemSoundPool.PlaySound("ExitWater", transform);

                var startPos = transform.position;
                var endPos = nextNode.WorldPosition;
                var animTime = baseAnimator.GetBasicJumpOutOfWaterClip().length * 0.75f;
                var t = 0f;

                while (t < animTime)
                {
                    transform.position = Vector3.Lerp(startPos, endPos, t / animTime);
                    t += Time.deltaTime;

                    yield return new WaitForEndOfFrame();
                }

                transform.position = nextNode.WorldPosition;
                baseAnimator.SetBasicWalk();
                baseAnimator.SetBasicIdle();
            }
            else
            {
                animator.OverrideAnimation(
                    ItemAnimatorController.Instance.GetAnimation(AnimationClipType.ClimbOnEdge));
                //cooldown
                animator.HitActionDefault();
                ItemSoundPool.PlaySound("ExitWater", transform);
            }
        }

        /// <summary>
        /// Turns by at most turnSpeed times the fixed step in radians per step, facing away from
        /// the point when backwards is set; at 15 and 0.02 that is 0.3 radians, so a half turn
        /// takes 11 steps.
        /// </summary>
        public IEnumerator RotateUnitToNode(Vector3 nodePosition, bool backwards = false)
        {
            var targetDirection = (nodePosition - transform.position);
            if (backwards) targetDirection *= -1;
                 
            var prevDirection = targetDirection;
            
            while (true)
            {
                var step = turnSpeed * Time.fixedDeltaTime;
                targetDirection.y = 0f;
                Vector3 newDir = Vector3.RotateTowards(transform.forward, targetDirection, step, 0.0f);
                transform.rotation = Quaternion.LookRotation(newDir);

                // Unity's Vector3 equality is approximate, so the loop ends once a step no longer
                // changes the facing.
                if (prevDirection == newDir)
                {
                    break;
                }
                else
                {
                    prevDirection = newDir;
                }

                yield return _WAIT_FOR_FIXED_UPDATE;
            }

            rotationCoroutine = null;
        }

        /// <summary>
        /// Runs outside moveCoroutine, so the busy check in MoveToNextNode does not cover a fall.
        /// </summary>
        public void FallToNode(Node nextNode, bool front, Action onFinish)
        {
            StartCoroutine(FallToNodeCoroutine(nextNode, front, onFinish));
        }

        private IEnumerator FallToNodeCoroutine(Node nextNode, bool fallFront, Action onFinish)
        {
            animator.OverrideAnimation(
                ItemAnimatorController.Instance.GetAnimation(
                    fallFront ? AnimationClipType.FallToNodeFrontPose : AnimationClipType.FallToNodeBackPose));
            animator.HitReaction();

            yield return new WaitForSeconds(0.1f);
            
            if (rotationCoroutine != null) StopCoroutine(rotationCoroutine);
            yield return StartCoroutine(RotateUnitToNode(nextNode.WorldPosition, !fallFront));
            animator.OverrideAnimation(
                ItemAnimatorController.Instance.GetAnimation(fallFront
                    ? AnimationClipType.FallToNodeFrontFall
                    : AnimationClipType.FallToNodeBackFall));
            
            if (!fallFront)
            {
                yield return new WaitForSeconds(0.5f);
            }
            
            var fallSpeed = FALL_SPEED;
            // Targets the tile's transform, not the node's world position, and stops within 0.1
            // above it before snapping.
            while (transform.position.y > nextNode.GridTile.transform.position.y + .1f)
            {
                // Gravity's y is negative when gravity points down, so speed grows: from 4, a 0.02
                // step at -9.81 gives about 4.196.
                fallSpeed -= Physics.gravity.y * Time.fixedDeltaTime;
                transform.position = Vector3.MoveTowards(transform.position, nextNode.GridTile.transform.position,
                    fallSpeed * Time.fixedDeltaTime);
                yield return _WAIT_FOR_FIXED_UPDATE;
            }

            transform.position = nextNode.GridTile.transform.position;
            onFinish?.Invoke();
        }

        /// <summary>
        /// Sets the current and goal nodes without touching the path, and parks onReady for the
        /// next MoveToNextNode call.
        /// </summary>
        public void StartSpecialMovement(Node currentNode, Node goalNode, System.Action onReady)
        {
            this.currentNode = currentNode;
            this.goalNode = goalNode;
            this.onReady = onReady;
        }

        /// <summary>
        /// Teleports the unit and replaces the path with a one-node list, so the node is both
        /// current and goal and the next step call plays the stop.
        /// </summary>
        public void SetOnNode(Node node, bool isExecutor = true, bool destinationReached = true)
        {
            //clear path
            var list = new List<Node>();
            list.Add(node);
            SetPath(list);
            transform.position = node.WorldPosition;
            currentNode = node;
            // The executor raises onNodeReached and, if destinationReached is set,
            // onDestinationReached; any other unit raises only onSetOnNode.
            if (isExecutor)
            {
                onNodeReached?.Invoke(currentNode);
                if (destinationReached) onDestinationReached?.Invoke();
            }
            else
            {
                onSetOnNode?.Invoke(currentNode);
            }
        }

        public Guid OriginatorId() => _originatorId == Guid.Empty ? _originatorId = Guid.NewGuid() : _originatorId;
        /// <summary>
        /// Path entries are copied into the memento's own list, so later edits to the path leave
        /// the snapshot unchanged.
        /// </summary>
        public IMemento CreateMemento()
        {
            var memento = new UnitTurnBaseAgentMemento()
            {
                Position = transform.position,
                CurrentNode = currentNode,
                GoalNode = goalNode
            };

            if (path != null)
            {
                memento.Path.Clear();
                memento.Path.AddRange(path);
            }

            return memento;
        }

        public void SetupFromMemento(IMemento memento)
        {
            if (memento is not UnitTurnBaseAgentMemento agentMemento) return;
            transform.position = agentMemento.Position;
            currentNode = agentMemento.CurrentNode;

            // Refilled in place, so the list that SetPath stored stays the same object; with no
            // path yet, the saved path is not applied.
            if (path != null)
            {
                path.Clear();
                path.AddRange(agentMemento.Path);
            }

            // Facing, animator state and running coroutines are not restored.
            goalNode = agentMemento.GoalNode;
        }
    }
}
