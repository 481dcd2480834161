/*
 * Parent-character track. It passes its characterId to the mixer, and it gives each ParentClip its
 * TimelineClip so the mixer can read clip start and end times.
 */
using System.ComponentModel;
using VeldeFen.Highwater.Game.Characters;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace VeldeFen.Highwater.Cinematics.Parent
{
    /// <summary>
    /// A track that contains ParentClips which parent a character to the bound Transform
    /// at runtime.
    /// </summary>
    [TrackColor(1f, 0.1f, 0.1f)]
    [TrackClipType(typeof(ParentClip))]
    [TrackBindingType(typeof(Transform))]
    [DisplayName("Custom Tools/Parent Character")]
    public class ParentTrack : TrackAsset
    {
        [ActorPopup]
        public string characterId;

        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            var scriptPlayable = ScriptPlayable<ParentMixerBehaviour>.Create(graph, inputCount);
            
            // The id is given to the mixer before any frame is processed; the mixer looks it up
            // lazily.
            scriptPlayable.GetBehaviour().CharacterId = characterId;

            // Every clip on this track is cast to ParentClip, so any other clip type would throw
            // here.
            foreach (var timelineClip in GetClips())
            {
                var playerAsset = (ParentClip)timelineClip.asset;
                playerAsset.clip = timelineClip;
            }
            
            return scriptPlayable;
        }
    }
}
