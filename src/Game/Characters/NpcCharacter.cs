/*
 * Real-time non-player character that takes its id from a dialogue actor name and syncs walk speed
 * from its agent. Update tolerates a missing NavMesh agent, and the id can be changed at runtime.
 */
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Library.Utils;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Characters
{
    [SelectionBase]
    public class NpcCharacter : BaseCharacter
    {
        [ActorPopup]
        [SerializeField]
        private string character;

        private bool _haveNavMeshAgent;

        private void Start()
        {
            // Checked once in Start; Update then skips the walk-speed sync when no agent is
            // assigned.
            _haveNavMeshAgent = navMeshAgent != null;
        }

        public override string GetCharacterId() => character;


        private void Update()
        {
            if (_haveNavMeshAgent && navMeshAgent.enabled)
            {
                animator.SetFloat(AnimatorParameters.WALK_SPEED, navMeshAgent.velocity.GetHorizontalMagnitude(), 0.1f, Time.deltaTime);
            }
        }

        public override void GoToPosition(Vector3 position, bool fast)
        {
            navMeshAgent.enabled = true;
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

        public override void ExitBoat(Vector3 groundPosition)
        {
            // A character with this exact id stays seated, because ExitBoat returns without moving
            // it.
            if (character == "Enemy/Suicidal Guard")
            {
                return;
            }

            transform.SetParent(null);
            navMeshAgent.enabled = true;
            animator.SetBool(AnimatorParameters.IN_BOAT, false);
            transform.position = groundPosition;
            navMeshAgent.Warp(groundPosition);
        }

        /// <summary>
        /// Replaces the id used for dialog matching and pool lookups. The Unit keeps the id it
        /// received in Awake.
        /// </summary>
        public void SetCharacterID(string caracterID)
        {
            character = caracterID;
        }
    }
}
