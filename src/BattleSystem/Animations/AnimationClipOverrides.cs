/*
 * Keeps original-to-replacement clip pairs and reads or swaps a replacement by the original clip's
 * name; UnitAnimationController fills, edits and reapplies it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Animations
{
    public class AnimationClipOverrides : List<KeyValuePair<AnimationClip, AnimationClip>>
    {
        public AnimationClip this[string name]
        {
            get { return this.Find(x => x.Key.name.Equals(name)).Value; }
            set
            {
                int index = this.FindIndex(x => x.Key.name.Equals(name));
                // An unknown name leaves the list unchanged, and reading one gives null.
                if (index != -1)
                    this[index] = new KeyValuePair<AnimationClip, AnimationClip>(this[index].Key, value);
            }
        }

        public AnimationClipOverrides(int capacity) : base(capacity)
        {
        }
    }
}
