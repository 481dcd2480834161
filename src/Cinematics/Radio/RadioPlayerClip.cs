/*
 * Radio clip asset. Each clip either plays a radio event or turns the radio off when entered, and
 * it can also turn the radio off when left. CreatePlayable copies these settings and the
 * TimelineClip that RadioPlayerTrack assigned into a clone of the template behaviour.
 */
using System;
using VeldeFen.Highwater.Sound.Radio;
using FMODUnity;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace VeldeFen.Highwater.Cinematics.Radio
{
    /// <summary>
    /// A Playable asset that creates a PlayableBehaviour at runtime that then gets passed data at runtime
    /// via a TrackMixer.
    /// </summary>
    [Serializable]
    public class RadioPlayerClip : PlayableAsset, ITimelineClipAsset
    {
        /// <summary>
        /// When true, radioEvent is ignored and entering the clip turns the radio off.
        /// </summary>
        public bool isTurnOffCommand = false;
        
        [EventRef]
        public string radioEvent;
        
        /// <summary>
        /// Has effect only on play clips, not on turn-off commands.
        /// </summary>
        public bool isTurnOffOnEnd = false;
        
        public ClipCaps clipCaps => ClipCaps.None;

        [HideInInspector] public RadioPlayerBehaviour template;

        public TimelineClip clip { get; set; }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<RadioPlayerBehaviour>.Create(graph, template);
            var clone = playable.GetBehaviour();
            clone.isTurnOffCommand = isTurnOffCommand;
            clone.radioEvent = radioEvent;
            clone.isTurnOffOnEnd = isTurnOffOnEnd;
            clone.clip = clip;
            return playable;
        }
    }
}
