/*
 * Serializable record pairing an animation slot with its replacement clip, read by
 * UnitAnimationController.OverrideAnimation.
 */
using UnityEngine;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;

namespace VeldeFen.Highwater.BattleSystem.Animations
{
    [System.Serializable]
    public class AnimatorOverrideParameters
    {
        public AnimationClipType key;
        public AnimationIndex animationIndex;
        public AnimationClip overrideClip;
    }
}
