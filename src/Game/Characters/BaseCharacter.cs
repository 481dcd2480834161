/*
 * Drives a character in real-time play: it moves the character with a NavMesh agent, seats it in a
 * boat and takes it out, hands control to a turn-based Unit for battle and takes it back, places
 * its speech bubble and supplies its bubble sound events. On Awake each instance announces itself
 * through the static Register event and subscribes to the static dialog-position events. It also
 * wraps its animator controller in an override controller filled from a CharacterAnimationOverride
 * asset. Dialog events reach every character, and a character acts only when the event's id equals
 * its own GetCharacterId. Subclasses supply the id, boat seating and the bool-speed GoToPosition.
 */
using System;
using System.Collections;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Cinematics;
using VeldeFen.Highwater.Game.Realtime.Animation;
using VeldeFen.Highwater.Game.Realtime.Docks;
using VeldeFen.Highwater.Sound;
using VeldeFen.Library.Utils;
using FMODUnity;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.AI;

namespace VeldeFen.Highwater.Game.Characters
{
    public abstract class BaseCharacter : MonoBehaviour, ICharacter, IBubbleSound, IDockable
    {
        public const int MAX_BOOSTER_SLOTS = 2;
        public const int MAX_WEAPON_SLOTS = 2;

        [SerializeField]
        private Color characterColor = Color.white;

        /// <summary>
        /// Bubble height above the feet, used only when no headRoot is assigned.
        /// </summary>
        [SerializeField]
        private float height = 2.2f;

        [SerializeField]
        public Transform headRoot;

        [SerializeField]
        public Unit turnBased;
        
        [SerializeField]
        public NavMeshAgent navMeshAgent;
        
        [SerializeField]
        public Animator animator;

        [SerializeField]
        private CharacterAnimationOverride characterAnimationOverride;

        [SerializeField]
        protected float runSpeed = 4f;

        [SerializeField]
        protected float walkSpeed = 2f;

        /// <summary>
        /// Cleared by dialog positioning. Set back to true on return to real-time, on a
        /// follow-teleport, or when a dialog ends with setFollowOnFinish.
        /// </summary>
        public bool ShouldFollow { get; set; } = true;

        [Header("Bubble sounds")]
        [SerializeField]
        public EventReference statementRef;
        [SerializeField]
        public EventReference exclamationRef;
        [SerializeField]
        public EventReference questionRef;

        public abstract string GetCharacterId();
        public abstract void EnterBoat(Transform seat);
        public abstract void ExitBoat(Vector3 groundPosition);
        public abstract void GoToPosition(Vector3 position, bool fast);
        /// <summary>
        /// Parent captured in Awake. SetParent returns the character here when it is called without
        /// a parent.
        /// </summary>
        private Transform defaultParent;
        private bool hasHeadRoot;
        /// <summary>
        /// Cached head-to-feet height for the bubble. It starts at 0 and is replaced only when
        /// skipCache is set or the head height changes by more than 0.2 units.
        /// </summary>
        private float lastHeadFeetDiff;
        /// <summary>
        /// Raised from every character's Awake. A listener only sees characters that wake after it
        /// has subscribed.
        /// </summary>
        public static event Action<ICharacter> Register;
        private AnimationEventReceiver animationEventReceiver;

        private Coroutine dialogPositionCoroutine;

        /// <summary>
        /// One-shot flags: while set, TryEnterBoat or TryExitBoat skips the move once, and the flag
        /// is cleared either way.
        /// </summary>
        public bool SkipEnterBoat { get; set; }
        public bool SkipExitBoat { get; set; }
        public Unit Unit => turnBased;

        private void Awake()
        {
            // Falls back to a Unit on the same GameObject when none is assigned in the inspector.
            if (turnBased == null)
            {
                TryGetComponent(out turnBased);
            }

            TryGetComponent(out animationEventReceiver);
            
            Register?.Invoke(this);
            // These are static events, so OnDestroy must remove the same handlers or destroyed
            // characters would keep receiving them.
            CharacterDialogPosition.GoToPosition += GoToPositionCommand;
            CharacterDialogPosition.GoToPositionFollow += GoToPositionCommandFollow;
            CharacterDialogPosition.DialogAtPositionFinished += DialogAtPositionFinished;

            AnimatorOverrideController aoc = null;
            // The override controller is built only when the animator, its controller and the
            // override asset all exist. Otherwise aoc stays null and is still passed to the Unit
            // below.
            if (animator != null && characterAnimationOverride != null && animator.runtimeAnimatorController != null)
            {
                aoc = new AnimatorOverrideController(animator.runtimeAnimatorController);
                animator.runtimeAnimatorController = aoc;
                characterAnimationOverride.Override(aoc);
            }

            if (turnBased != null)
            {
                // The Unit receives the same id that dialog events are matched against.
                turnBased.CharacterId = GetCharacterId();
                turnBased.SetupAnimationOverride(aoc);
            }

            defaultParent = transform.parent;
            hasHeadRoot = headRoot != null;
        }

        private void OnDestroy()
        {
            CharacterDialogPosition.GoToPosition -= GoToPositionCommand;
            CharacterDialogPosition.GoToPositionFollow -= GoToPositionCommandFollow;
            CharacterDialogPosition.DialogAtPositionFinished -= DialogAtPositionFinished;
        }

        public Transform GetTransform() => transform;

        public void SetParent(Transform t, bool hasParent)
        {
            // Reparents only when the animator is not in the boat state or when a new parent is
            // given. With hasParent false the character returns to defaultParent and keeps its
            // world position.
            if (!animator.GetBool(AnimatorParameters.IN_BOAT) | hasParent)
                transform.SetParent(hasParent ? t : defaultParent, true);
        }

        public Color GetCharacterColor() => characterColor;

        /// <summary>
        /// With no headRoot, the bubble sits at the feet plus a fixed height. Otherwise it sits at
        /// the feet plus the cached head height. Example: if the cached value is 1.8, a head at 1.9
        /// above the feet keeps 1.8, while a head at 2.05 differs by 0.25 and replaces it.
        /// </summary>
        public Vector3 GetBubbleRootPosition(bool skipCache)
        {
            if (!hasHeadRoot)
            {
                return transform.position + height * Vector3.up;
            }

            var currentHeadFeetDiff = headRoot.position.y - transform.position.y;

            if (skipCache || Mathf.Abs(lastHeadFeetDiff - currentHeadFeetDiff) > 0.2f)
            {
                lastHeadFeetDiff = currentHeadFeetDiff;
            }

            return transform.position + lastHeadFeetDiff * Vector3.up;
        }

        /// <summary>
        /// Returns true only when ExitBoat ran. A set SkipExitBoat suppresses exactly one call and
        /// is then reset.
        /// </summary>
        public bool TryExitBoat(Vector3 groundPosition)
        {
            var result = false;
            if (!SkipExitBoat)
            {
                ExitBoat(groundPosition);
                result = true;
            }

            SkipExitBoat = false;
            return result;
        }

        /// <summary>
        /// Same one-shot skip rule as TryExitBoat, using SkipEnterBoat.
        /// </summary>
        public bool TryEnterBoat(Transform seat)
        {
            var result = false;
            if (!SkipEnterBoat)
            {
                EnterBoat(seat);
                result = true;
            }

            SkipEnterBoat = false;
            return result;
        }

        /// <summary>
        /// Hands control to the turn-based Unit. Disabling this component stops the subclasses'
        /// Update from driving walk speed, and the agent is turned off.
        /// </summary>
        public void SwitchToTb()
        {
            navMeshAgent.enabled = false;
            enabled = false;
            turnBased.enabled = true;
            if (animationEventReceiver != null)
            {
                animationEventReceiver.IsInBattle = true;
            }
        }

        /// <summary>
        /// Reactivates the GameObject if it is inactive, then re-enables the agent and leaves the
        /// Unit's turn-based mode. It restores following, the default parent and unit scale, and
        /// finally calls the GoingBackToRt hook for subclasses.
        /// </summary>
        public void SwitchToRt()
        {
            if (!gameObject.activeInHierarchy)
            {
                gameObject.SetActive(true);
            }

            navMeshAgent.enabled = true;
            enabled = true;

            turnBased.LeaveTb();
            ShouldFollow = true;
            // Goes through SetParent, so the default parent is not restored while the animator
            // still reports being in the boat.
            SetParent(null, false);
            transform.localScale = Vector3.one;

            if (animationEventReceiver != null)
            {
                animationEventReceiver.IsInBattle = false;    
            } 
            
            GoingBackToRt();
        }

        protected virtual void GoingBackToRt()
        {
        }


        /// <summary>
        /// A maxSpeed of zero or less falls back to runSpeed, so 0 gives 4 with the default
        /// runSpeed.
        /// </summary>
        public void GoToPositionFollow(Vector3 position, float maxSpeed)
        {
            GoToPosition(position, maxSpeed > 0 ? maxSpeed : runSpeed);
        }

        public virtual void DisableAvoidance()
        {
        }

        /// <summary>
        /// Starts NavMesh movement and reports whether it started. The agent is enabled first and
        /// stays enabled even when the method returns false. It returns false when the agent is off
        /// the mesh, when the character is in the boat, or when the path is not complete.
        /// </summary>
        public bool GoToPosition(Vector3 position, float speed)
        {
            navMeshAgent.enabled = true;
            if (!navMeshAgent.isOnNavMesh)
            {
                return false;
            }

            if (animator.GetBool(AnimatorParameters.IN_BOAT))
            {
                return false;
            }

            NavMeshPath path = new NavMeshPath();
            navMeshAgent.CalculatePath(position, path);
            // Partial and invalid paths are rejected, so the character never walks only part of
            // the way.
            if (path.status != NavMeshPathStatus.PathComplete)
            {
                return false;
            }

            navMeshAgent.isStopped = false;
            navMeshAgent.speed = speed;
            navMeshAgent.destination = position;
            return true;
        }

        public bool HasPath()
        {
            return navMeshAgent.enabled && navMeshAgent.hasPath;
        }

        public void SetPosition(Vector3 position)
        {
            navMeshAgent.Warp(position);
        }

        /// <summary>
        /// Handler for the dialog GoToPosition event; inactive characters and other ids ignore it.
        /// Both teleporting and walking clear ShouldFollow.
        /// </summary>
        private void GoToPositionCommand(string characterType, Transform positionTransform, bool run, bool isTeleport)
        {
            if (!gameObject.activeInHierarchy || characterType != GetCharacterId())
            {
                return;
            }

            if (isTeleport)
            {
                TeleportToDialogPosition(positionTransform);
                return;
            }

            GoToDialogPosition(positionTransform, run);
        }

        /// <summary>
        /// Like GoToPositionCommand, except that a teleport leaves ShouldFollow true. Walking still
        /// clears it in GoToDialogPosition.
        /// </summary>
        private void GoToPositionCommandFollow(string characterType, Transform positionTransform, bool run, bool isTeleport)
        {
            if (!gameObject.activeInHierarchy || characterType != GetCharacterId())
            {
                return;
            }

            if (isTeleport)
            {
                TeleportToDialogPosition(positionTransform, true);
                return;
            }

            GoToDialogPosition(positionTransform, run);
        }

        private void TeleportToDialogPosition(Transform dialogTransform, bool shouldFollow = false)
        {
            ShouldFollow = shouldFollow;
            // Looks for the nearest NavMesh point within 1 unit on any area. If there is none, the
            // character neither moves nor turns, although ShouldFollow has already changed.
            if (NavMesh.SamplePosition(dialogTransform.position, out var navMeshHit, 1f, -1))
            {
                navMeshAgent.Warp(navMeshHit.position);
                transform.forward = dialogTransform.forward;
            }
        }

        /// <summary>
        /// Ends the dialog walk for this id, and turns following back on only when
        /// setFollowOnFinish asks for it.
        /// </summary>
        private void DialogAtPositionFinished(string characterType, bool setFollowOnFinish)
        {
            if (characterType == GetCharacterId())
            {
                if (setFollowOnFinish)
                {
                    ShouldFollow = true;
                }

                StopDialogPositionMovement();
            }
        }

        private void GoToDialogPosition(Transform dialogTransform, bool run)
        {
            ShouldFollow = false;
            
            // Snaps the agent onto the NavMesh near its current spot before pathing.
            if (NavMesh.SamplePosition(transform.position, out var navMeshHit, 1f, -1))
            {
                navMeshAgent.Warp(navMeshHit.position);
            }
            
            // Any earlier dialog walk is stopped first, so only one coroutine steers the
            // character.
            StopDialogPositionMovement();
            dialogPositionCoroutine = StartCoroutine(GoToDialogPositionInternal(dialogTransform, run));
        }

        public void StopDialogPositionMovement()
        {
            if (dialogPositionCoroutine != null)
            {
                StopCoroutine(dialogPositionCoroutine);
            }
        }

        private static readonly WaitForFixedUpdate _WAIT_FOR_FIXED_UPDATE = new WaitForFixedUpdate();

        /// <summary>
        /// Walks to the dialog spot in three phases, stepping on fixed updates. First it moves
        /// until horizontally close to the target. Then it turns in place toward the target's
        /// flattened forward at 2 radians per second until within 1 degree. Finally it waits for
        /// the agent's path to clear and calls Stop. Example: a 90 degree turn (about 1.57 radians)
        /// takes about 0.79 seconds.
        /// </summary>
        private IEnumerator GoToDialogPositionInternal(Transform dialogTransform, bool run)
        {
            // Uses the abstract bool overload, which subclasses map to run or walk speed.
            GoToPosition(dialogTransform.position, run);

            while (!GeometryUtils.AreCloseEnoughHorizontally(transform.position, dialogTransform.position))
            {
                yield return _WAIT_FOR_FIXED_UPDATE;
            }

            var direction = dialogTransform.forward;
            // Flattened so the turn happens around the vertical axis only.
            direction.y = 0f;
            while (Mathf.Abs(GeometryUtils.GetAngle180(Vector3.SignedAngle(transform.forward, direction, Vector3.up))) > 1f)
            {
                var to = Vector3.RotateTowards(transform.forward, direction, 2f * Time.fixedDeltaTime, 0);
                transform.rotation = Quaternion.LookRotation(to);

                yield return _WAIT_FOR_FIXED_UPDATE;
            }

            while (HasPath())
            {
                yield return _WAIT_FOR_FIXED_UPDATE;
            }

            Stop();
        }

        /// <summary>
        /// Halts the agent and sets the walk parameter to zero directly, with no damping.
        /// </summary>
        public void Stop()
        {
            navMeshAgent.isStopped = true;
            animator.SetFloat(AnimatorParameters.WALK_SPEED, 0);
        }

        /// <summary>
        /// Detaches to the scene root, keeping world position, and lets root motion move the
        /// character.
        /// </summary>
        public void UnParent()
        {
            transform.SetParent(null, true);
            animator.applyRootMotion = true;
        }
        

        public void OnDialogActionStart()
        {

        }

        public void OnDialogActionEnd()
        {

        }


        /// <summary>
        /// Characters can be undocked but never docked.
        /// </summary>
        public bool CanDock() => false;

        public bool CanUndock() => true;
        

        public bool InDockArea(Bounds dockingBounds, Transform dock)
        {
            // The position is converted into the dock's local space, so dockingBounds is read in
            // dock-local coordinates.
            return dockingBounds.Contains(dock.InverseTransformPoint(transform.position));
        }

        public bool IsInDockArea(Dock dock) => false;

        /// <summary>
        /// Rebuilds the animation overrides from the given asset. Unlike Awake, it does not store
        /// the asset or set the character id. It does nothing if the animator, its controller or
        /// the asset is missing.
        /// </summary>
        [UsedImplicitly]
        public void SetOverride(CharacterAnimationOverride characterAnimationOverride)
        {
            AnimatorOverrideController aoc = null;
            if (animator != null && characterAnimationOverride != null && animator.runtimeAnimatorController != null)
            {
                aoc = new AnimatorOverrideController(animator.runtimeAnimatorController);
                animator.runtimeAnimatorController = aoc;
                characterAnimationOverride.Override(aoc);
                if (turnBased != null)
                {
                    turnBased.SetupAnimationOverride(aoc);
                }
            }
        }

        public bool NearDockingArea(Transform dock, float tolerance)
        {
            return GeometryUtils.AreCloseEnoughHorizontally(transform.position, dock.position, tolerance);
        }

        public Vector3 Position => transform.position;

        public bool ScheduleDestroy { get; set; }

        /// <summary>
        /// Each bubble kind returns its serialized event reference unchanged.
        /// </summary>
        public EventReference GetStatementSoundEvent()
        {
            return statementRef;
        }

        public EventReference GetQuestionSoundEvent()
        {
            return questionRef;
        }

        public EventReference GetExclamationSoundEvent()
        {
            return exclamationRef;
        }
    }
}
