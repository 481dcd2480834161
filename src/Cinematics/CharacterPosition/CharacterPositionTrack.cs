using System.ComponentModel;
using VeldeFen.Highwater.Game.Characters;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace VeldeFen.Highwater.Cinematics.CharacterPosition
{
    /// <summary>
    /// A track that contains CharacterPositionClips which move a BaseCharacter along a path
    /// or to a position at runtime.
    /// </summary>
    [TrackColor(0.1f, 0.1f, 1.0f)]
    [TrackClipType(typeof(CharacterPositionClip))]
    [TrackBindingType(typeof(BaseCharacter))]
    [DisplayName("Custom Tools/Character Position")]
    public class CharacterPositionTrack : TrackAsset
    {
        /// <summary>
        /// Gives each clip asset its TimelineClip so the mixer can read its timing.
        /// </summary>
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            foreach (var timelineClip in GetClips())
            {
                var playerAsset = (CharacterPositionClip)timelineClip.asset;
                playerAsset.clip = timelineClip;
            }
            
            return ScriptPlayable<CharacterPositionMixerBehaviour>.Create(graph, inputCount);
        }
    }
}
