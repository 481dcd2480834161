/*
 * Real-time companion that takes its id from a dialogue actor name and drives its walk animation
 * from the NavMesh agent each frame. It seats itself in the boat and leaves it, and can turn
 * smoothly to face a transform.
 */
using System.Collections;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.Game.Realtime.Animation;
using VeldeFen.Library.Utils;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Characters
{
    [SelectionBase]
    public class CompanionCharacterController : BaseCharacter
    {
        [ActorPopup]
        [SerializeField]
        private string character;
        
        /// <summary>
        /// Seconds that a FaceTransform turn takes.
        /// </summary>
        private float turnTime = 0.25f;

        private Coroutine turnCoroutine;

        private void Update()
        {
            if (navMeshAgent.enabled)
            {
                // Horizontal agent speed feeds the walk parameter with 0.05 s damping. Update does
                // not run while SwitchToTb has this component disabled.
                animator.SetFloat(AnimatorParameters.WALK_SPEED, navMeshAgent.velocity.GetHorizontalMagnitude(), 0.05f, Time.deltaTime);
            }
        }

        public override string GetCharacterId() => character;

        public override void GoToPosition(Vector3 position, bool fast)
        {
            GoToPosition(position, fast ? runSpeed : walkSpeed);
        }

        public override void EnterBoat(Transform seat)
        {
            transform.SetParent(seat, false);
            transform.position = seat.position;
            transform.forward = seat.forward;
            navMeshAgent.enabled = false;
            animator.SetBool(AnimatorParameters.IN_BOAT, true);
        }

        /// <summary>
        /// Moves the character to the scene root rather than to defaultParent. Warp then re-syncs
        /// the newly enabled agent with the new position.
        /// </summary>
        public override void ExitBoat(Vector3 groundPosition)
        {
            transform.SetParent(null);
            navMeshAgent.enabled = true;
            animator.SetBool(AnimatorParameters.IN_BOAT, false);
            transform.position = groundPosition;
            navMeshAgent.Warp(groundPosition);
        }

        /// <summary>
        /// A new call cancels any running turn, so the latest target wins.
        /// </summary>
        public void FaceTransform(Transform trans)
        {
            if (turnCoroutine != null)
                StopCoroutine(turnCoroutine);

            turnCoroutine = StartCoroutine(TurnToPos(trans.position));

        }

        /// <summary>
        /// Lerps rotation over turnTime, then sets the final rotation exactly. Targets within 0.1
        /// units (squared 0.01) are skipped, but onFinish still runs. The look direction keeps any
        /// height difference, so the character can tilt.
        /// </summary>
        IEnumerator TurnToPos(Vector3 pos, System.Action onFinish = null)
        {
            Vector3 dir = pos - this.transform.position;

            if (dir.sqrMagnitude > 0.01f)
            {
                Quaternion targetRotation = Quaternion.LookRotation(dir, Vector3.up);
                Quaternion startRotation = this.transform.rotation;

                float startTime = Time.time;
                while (startTime + turnTime > Time.time)
                {
                    transform.rotation = Quaternion.Lerp(startRotation, targetRotation, (Time.time - startTime) / turnTime);
                    yield return new WaitForEndOfFrame();
                }
                this.transform.rotation = targetRotation;
            }
            onFinish?.Invoke();
        }

    }
}
