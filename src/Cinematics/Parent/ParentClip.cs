using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace VeldeFen.Highwater.Cinematics.Parent
{
    /// <summary>
    /// A Playable asset that creates a PlayableBehaviour at runtime that then gets passed data at runtime
    /// via a TrackMixer.
    /// </summary>
    [Serializable]
    public class ParentClip : PlayableAsset, ITimelineClipAsset
    {
        /// <summary>
        /// No blending or extrapolation; the mixer treats each clip as on or off.
        /// </summary>
        public ClipCaps clipCaps => ClipCaps.None;

        [HideInInspector] public ParentBehaviour template;

        public TimelineClip clip { get; set; }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            // Every instance of the clip gets its own behaviour carrying its TimelineClip.
            var playable = ScriptPlayable<ParentBehaviour>.Create(graph, template);
            var clone = playable.GetBehaviour();
            clone.clip = clip;
            return playable;
        }
    }
}
