/*
 * Holds a designer-made list of animator override parameters and returns the first entry whose key
 * matches the requested clip type.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator
{
    [CreateAssetMenu(fileName = "AnimationMap", menuName = "Highwater/AnimationMap", order = 0)]
    public class AnimationMap : ScriptableObject
    {
        [SerializeField]
        private List<AnimatorOverrideParameters> animations;

        public AnimatorOverrideParameters Find(AnimationClipType key)
        {
            return animations.Find(E => E.key == key);
        }
    }
}
