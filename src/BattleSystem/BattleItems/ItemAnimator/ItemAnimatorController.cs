/*
 * Exposes one AnimationMap through a static Instance, so code such as JumpStunAction can fetch
 * override parameters by clip type without holding a reference.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator
{
    public class ItemAnimatorController : MonoBehaviour
    {
        [SerializeField]
        private AnimationMap animationMap;

        public static ItemAnimatorController Instance { get; private set; }

        private void Awake()
        {
            // The first instance to wake keeps the slot, and later instances do not replace it.
            if (Instance == null)
            {
                Instance = this;
            }
        }

        public AnimatorOverrideParameters GetAnimation(AnimationClipType key)
        {
            return animationMap.Find(key);
        }
    }
}
