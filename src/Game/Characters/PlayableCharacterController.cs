/*
 * Drives the party leader: Move stores clamped stick input, and Update turns it each frame into
 * camera-relative motion through the NavMeshAgent, or otherwise reads the agent's path speed, then
 * feeds the result to the animator's walk speed. InteractWithObject either runs an interaction at
 * once or starts a coroutine that waits until the leader reaches the interaction position. Nonzero
 * move input or a new interaction request stops that coroutine, since both share
 * interactionCoroutine. EnterBoat and ExitBoat reparent the transform, toggle the agent and the
 * animator's in-boat flag, and raise OnBoatEnter. IsInBoat reads that flag back, so Update ignores
 * stick input while seated.
 */
using System;
using System.Collections;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.Game.Realtime;
using VeldeFen.Library.Utils;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Characters
{
    /// <summary>
    /// The party leader the player walks; move input is taken relative to the main camera.
    /// </summary>
    [SelectionBase]
    public class PlayableCharacterController : BaseCharacter
    {
        [ActorPopup]
        [SerializeField]
        private string character;

        [SerializeField]
        public Transform leftHand;

        [SerializeField]
        public Transform rightHand;

        /// <summary>
        /// Degrees per second the leader turns towards the move direction.
        /// </summary>
        [SerializeField]
        private float turnSpeed = 720f;

        /// <summary>
        /// Raised with true on entering the boat and false on leaving it.
        /// </summary>
        public static event Action<bool, Transform> OnBoatEnter;

        private Vector2 moveInput;
        private float currentSpeed;
        private Coroutine interactionCoroutine;

        public override string GetCharacterId() => character;

        public void Move(Vector2 moveVector)
        {
            // Clamping stops diagonal input from exceeding full speed: (1, 1) becomes about (0.71,
            // 0.71), with magnitude 1.
            moveInput = Vector2.ClampMagnitude(moveVector, 1f);
            // Taking control with any nonzero input cancels a pending walk-to-interaction, so that
            // interaction never fires.
            if (moveInput.sqrMagnitude > 0f && interactionCoroutine != null)
            {
                StopCoroutine(interactionCoroutine);
                interactionCoroutine = null;
            }
        }

        public float CurrentSpeed() => currentSpeed;

        private void Update()
        {
            // With the agent disabled, as while seated in the boat, the leader reports zero speed
            // and the animator's walk speed is not updated this frame.
            if (!navMeshAgent.enabled)
            {
                currentSpeed = 0f;
                return;
            }

            if (moveInput.sqrMagnitude > 0f && !IsInBoat())
            {
                var view = Camera.main.transform;
                // Flattening the camera axes onto the ground keeps a tilted camera from slowing
                // the leader. Normalizing restores unit length after the projection shortens them.
                var forward = Vector3.ProjectOnPlane(view.forward, Vector3.up).normalized;
                var right = Vector3.ProjectOnPlane(view.right, Vector3.up).normalized;
                var direction = forward * moveInput.y + right * moveInput.x;

                // Stopping the agent halts any path it was following, so manual moves and pathing
                // don't compete.
                navMeshAgent.isStopped = true;
                // Speed scales with stick tilt: half tilt gives half of runSpeed.
                currentSpeed = direction.magnitude * runSpeed;
                navMeshAgent.Move(direction * (runSpeed * Time.deltaTime));
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(direction), turnSpeed * Time.deltaTime);
            }
            else
            {
                // Without input, speed is the agent's horizontal velocity only while it follows an
                // unstopped path; otherwise it is zero.
                currentSpeed = HasPath() && !navMeshAgent.isStopped ? navMeshAgent.velocity.GetHorizontalMagnitude() : 0f;
            }

            animator.SetFloat(AnimatorParameters.WALK_SPEED, currentSpeed, 0.05f, Time.deltaTime);
        }

        public override void GoToPosition(Vector3 position, bool fast)
        {
            GoToPosition(position, fast ? runSpeed : walkSpeed);
        }

        /// <summary>
        /// With walkTo the leader first walks to the interaction position; instant interactions and
        /// unreachable positions run at once.
        /// </summary>
        public void InteractWithObject(IInteractable interactable, bool walkTo)
        {
            if (interactionCoroutine != null)
                StopCoroutine(interactionCoroutine);
            interactionCoroutine = null;

            // When walkTo is false, the interaction is instant, or GoToPosition fails, the
            // interaction runs on the spot instead of starting a walk.
            if (!walkTo || interactable.IsInstantInteraction() || !GoToPosition(interactable.GetInteractionPosition(), walkSpeed))
            {
                interactable.ExecuteInteraction();
                return;
            }

            interactionCoroutine = StartCoroutine(WalkAndInteract(interactable));
        }

        private IEnumerator WalkAndInteract(IInteractable interactable)
        {
            // Polls each frame until the leader is within the default 0.3 horizontal tolerance of
            // the interaction position, which is reread every frame.
            while (!GeometryUtils.AreCloseEnoughHorizontally(transform.position, interactable.GetInteractionPosition()))
            {
                yield return null;
            }

            Stop();
            // Clearing the field before executing means later input no longer tries to stop this
            // finished coroutine.
            interactionCoroutine = null;
            interactable.ExecuteInteraction();
        }

        public bool IsInBoat() => animator.GetBool(AnimatorParameters.IN_BOAT);

        public void SetCarryingCollectable(bool carrying, bool isBall)
        {
            animator.SetBool(AnimatorParameters.CARRYING_COLLECTABLE, carrying);
            animator.SetBool(AnimatorParameters.CARRYING_BALL, isBall);
        }

        /// <summary>
        /// Same seating as a companion, and the boat entry is announced.
        /// </summary>
        public override void EnterBoat(Transform seat)
        {
            // Dropping stored input means the leader stays still after leaving the boat until new
            // input arrives.
            moveInput = Vector2.zero;
            transform.SetParent(seat, false);
            transform.position = seat.position;
            transform.forward = seat.forward;
            navMeshAgent.enabled = false;
            animator.SetBool(AnimatorParameters.IN_BOAT, true);
            OnBoatEnter?.Invoke(true, transform);
        }

        public override void ExitBoat(Vector3 groundPosition)
        {
            // The agent is re-enabled before Warp, so Warp acts on an active agent at
            // groundPosition.
            transform.SetParent(null);
            navMeshAgent.enabled = true;
            animator.SetBool(AnimatorParameters.IN_BOAT, false);
            transform.position = groundPosition;
            navMeshAgent.Warp(groundPosition);
            OnBoatEnter?.Invoke(false, transform);
        }
    }
}
