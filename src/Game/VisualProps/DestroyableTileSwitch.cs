/*
 * Activate only switches the serialized Animator on, letting it play whatever state it starts in.
 */
using UnityEngine;

namespace VeldeFen.Highwater.Game.VisualProps
{
    public class DestroyableTileSwitch : MonoBehaviour
    {
        [SerializeField] private Animator animator;

        public void Activate()
        {
            animator.enabled = true;
        }
    }
}
