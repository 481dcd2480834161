using System;
using VeldeFen.Highwater.Game.Characters;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace VeldeFen.Highwater.Cinematics.Parent
{
    /// <summary>
    /// A Playable behaviour that is played for each PlayerClip at runtime.
    /// </summary>
    [Serializable]
    public class ParentBehaviour : PlayableBehaviour
    {
        /// <summary>
        /// Set from the clip asset so the mixer can test whether the timeline is inside this clip.
        /// </summary>
        [NonSerialized]
        public TimelineClip clip;
        
        [NonSerialized]
        public bool isPlaying = false;
    }
}
