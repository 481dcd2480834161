using System.ComponentModel;
using VeldeFen.Highwater.Sound.Radio;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace VeldeFen.Highwater.Cinematics.Radio
{
    /// <summary>
    /// A track that contains RadioPlayerClips which play or turn off radio segments
    /// on a RadioPlayer at runtime.
    /// </summary>
    [TrackColor(1f, 0.2f, 0.2f)]
    [TrackClipType(typeof(RadioPlayerClip))]
    [TrackBindingType(typeof(RadioPlayer))]
    [DisplayName("Custom Tools/Radio Player")]
    public class RadioPlayerTrack : TrackAsset
    {
        /// <summary>
        /// Each clip asset gets a reference to its TimelineClip here, because the mixer reads clip
        /// timing from the behaviour.
        /// </summary>
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            foreach (var timelineClip in GetClips())
            {
                // The cast assumes the track holds only RadioPlayerClips, which TrackClipType
                // enforces in the editor.
                var radioPlayerAsset = (RadioPlayerClip)timelineClip.asset;
                radioPlayerAsset.clip = timelineClip;
            }
            return ScriptPlayable<RadioPlayerMixerBehaviour>.Create(graph, inputCount);
        }
    }
}
