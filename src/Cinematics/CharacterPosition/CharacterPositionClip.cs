/*
 * Character-position clip asset. It can move the bound character along a CustomPath using a timing
 * curve, or send it to a Transform, either instantly or by walking or running there. When the
 * graph is built, CreatePlayable clones the template behaviour and copies this asset's values into
 * the clone, resolving the exposed scene references. The TimelineClip stored in clip comes from
 * CharacterPositionTrack.CreateTrackMixer.
 */
using System;
using Cinemachine;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Library;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace VeldeFen.Highwater.Cinematics.CharacterPosition
{
    /// <summary>
    /// A Playable asset that creates a PlayableBehaviour at runtime that then gets passed data at runtime
    /// via a TrackMixer.
    /// </summary>
    [Serializable]
    public class CharacterPositionClip : PlayableAsset, ITimelineClipAsset
    {
        /// <summary>
        /// ExposedReference, so the scene path is looked up through the graph's resolver rather
        /// than stored in the asset.
        /// </summary>
        public ExposedReference<CustomPath> path;

        [ShowIf("isGoToCommand", false)]
        public AnimationCurve pathMovement = AnimationCurve.EaseInOut(0, 0, 1, 1);

        [ShowIf("isGoToCommand", false)]
        public float easyInDuration;
        
        public bool isGoToCommand;
        public ExposedReference<Transform> gotToPosition;
        
        [ShowIf("isGoToCommand", true)]
        public bool instant;
        /// <summary>
        /// Shown only for go-to clips that are not instant, the only case in which the mixer reads
        /// it.
        /// </summary>
        [ShowIf("isGoToCommand", true),ShowIf("instant", false)]
        public bool run;

        public ClipCaps clipCaps => ClipCaps.None;

        public CharacterPositionBehaviour template;

        public TimelineClip clip { get; set; }

        /// <summary>
        /// The rotation field is not copied here, so its value reaches the behaviour only through
        /// the template.
        /// </summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<CharacterPositionBehaviour>.Create(graph, template);
            var clone = playable.GetBehaviour();
            clone.pathMovement = pathMovement;
            clone.easyInDuration = easyInDuration;
            
            clone.path = path.Resolve(graph.GetResolver());
            clone.isGoToCommand = isGoToCommand;
            clone.instant = instant;
            clone.run = run;
            clone.gotToPosition = gotToPosition.Resolve(graph.GetResolver());
            clone.clip = clip;
            return playable;
        }
    }
}
