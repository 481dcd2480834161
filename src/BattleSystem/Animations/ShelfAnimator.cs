using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Animations
{
    public class ShelfAnimator : MonoBehaviour
    {
        [SerializeField] Animator animator;

        /// <summary>
        /// Trigger names must match the shelf animator's parameters exactly.
        /// </summary>
        public void ActivateLeft()
        {
            animator.SetTrigger("Left");
        }

        public void ActivateRight()
        {
            animator.SetTrigger("Right");
        }
    }
}
