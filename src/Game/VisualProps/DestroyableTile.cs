/*
 * Sets the animator's Destroyed trigger and then raises OnTileDestroyed, so listeners run in the
 * same call that starts the animation.
 */
using UnityEngine;
using UnityEngine.Events;

namespace VeldeFen.Highwater.Game.VisualProps
{
    public class DestroyableTile : MonoBehaviour
    {
        public static readonly int DESTROYED = Animator.StringToHash("Destroyed");

        [SerializeField] private Animator animator;
        public UnityEvent OnTileDestroyed;

        public void DestroyTile()
        {
            animator.SetTrigger(DESTROYED);
            OnTileDestroyed?.Invoke();
        }
    }
}
