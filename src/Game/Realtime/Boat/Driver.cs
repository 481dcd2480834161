/*
 * Uses IK to pull the boat driver's left hand to the steering pole, and sets the look-back
 * animator flag from boat movement.
 */
using VeldeFen.Highwater.BattleSystem.Character;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime.Boat
{
    [RequireComponent(typeof(Animator))]
    public class Driver : MonoBehaviour
    {
        private Animator animator;
        [Range(0, 1f)]
        public float weight = 1f;
        public bool isIkActive;

        public Transform steeringPole;

        private void Start()
        {
            animator = GetComponent<Animator>();
        }

        private void OnAnimatorIK(int layerIndex)
        {
            if (isIkActive)
            {
                // In the Cinematic game state the hand weight drops to 0, so animation alone moves
                // the hand even while IK is active.
                animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, LevelManager.CurrentGameState is GameState.Cinematic ? 0 : weight);
                animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, LevelManager.CurrentGameState is GameState.Cinematic ? 0 : weight);
            
                // The target is refreshed on every IK pass, so the hand follows the pole as it
                // moves.
                animator.SetIKPosition(AvatarIKGoal.LeftHand, steeringPole.position);
                animator.SetIKRotation(AvatarIKGoal.LeftHand, steeringPole.rotation);
            }
            else 
            { 
                animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 0);
                animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0);
            }
        }

        public void SetIkActive(bool active)
        {
            isIkActive = active;
        }
        public void SetMovement(Vector2 moveVector, bool isMovingForward)
        {
            // Looks back only when y is below -0.00001 and the boat is not moving forward, so an
            // input of exactly 0 never counts.
            animator.SetBool(AnimatorParameters.LOOK_BACK,  moveVector.y < -1e-05f && !isMovingForward);
        }
    }
}
