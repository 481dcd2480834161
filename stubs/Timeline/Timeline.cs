// Stand-in for UnityEngine.Timeline (Unity Timeline): timeline, track and clip assets; a timeline's graph runs each track's mixer over its clips.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Flags]
    public enum ClipCaps { None = 0, Looping = 1, Extrapolation = 2, ClipIn = 4, SpeedMultiplier = 8, Blending = 16, All = 31 }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        /// <summary>
        /// Ignores the color, unlike Unity, where the attribute keeps it for the editor's track
        /// header.
        /// </summary>
        public TrackColorAttribute(float r, float g, float b) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        /// <summary>
        /// Ignores the clip type, unlike Unity, which keeps it to decide which clips the track
        /// accepts.
        /// </summary>
        public TrackClipTypeAttribute(Type clipClass) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public readonly Type type;

        public TrackBindingTypeAttribute(Type type) => this.type = type;
    }

    public class TimelineClip
    {
        public double start { get; set; }
        public double duration { get; set; }
        public double end => start + duration;
        public Object asset { get; set; }
        public string displayName { get; set; }
    }

    public class TimelineAsset : PlayableAsset
    {
        public enum DurationMode { BasedOnClips, FixedLength }

        private readonly List<TrackAsset> tracks = new List<TrackAsset>();

        public DurationMode durationMode { get; set; }
        public double fixedDuration { get; set; }

        public override double duration => durationMode == DurationMode.FixedLength ? fixedDuration
            : tracks.SelectMany(t => t.GetClips()).Select(c => c.end).DefaultIfEmpty(0).Max();

        public IEnumerable<TrackAsset> GetOutputTracks() => tracks;

        public T CreateTrack<T>(string name) where T : TrackAsset
        {
            var track = CreateInstance<T>();
            track.name = name;
            tracks.Add(track);
            return track;
        }

        /// <summary>
        /// Builds each unmuted track's mixer first (where the game's tracks hand the clips their
        /// TimelineClip), then the clips' playables as its inputs.
        /// </summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var timeline = new TimelinePlayable();
            foreach (var track in tracks.Where(t => !t.muted))
            {
                var clips = track.GetClips().ToList();
                var mixer = track.CreateTrackMixer(graph, owner, clips.Count);
                for (int i = 0; i < clips.Count; i++)
                {
                    mixer.n.SetInput(i, ((PlayableAsset)clips[i].asset).CreatePlayable(graph, owner).n);
                }
                timeline.tracks.Add((track, clips, mixer, track.GetType().GetCustomAttribute<TrackBindingTypeAttribute>()?.type));
            }
            return new Playable(new PlayableNode(graph.d, timeline, 0));
        }

        private sealed class TimelinePlayable : PlayableBehaviour
        {
            public readonly List<(TrackAsset track, List<TimelineClip> clips, Playable mixer, Type bindingType)> tracks = new List<(TrackAsset, List<TimelineClip>, Playable, Type)>();

            /// <summary>
            /// Sets each clip's local time, then runs the track's mixer with the track's binding
            /// (a bound GameObject gives its component of the track's binding type).
            /// </summary>
            public override void ProcessFrame(Playable playable, FrameData info, object playerData)
            {
                double time = playable.GetTime();
                var director = playable.GetGraph().d.director;
                foreach (var (track, clips, mixer, bindingType) in tracks)
                {
                    var binding = director.GetGenericBinding(track);
                    if (binding is GameObject go && bindingType != null && typeof(Component).IsAssignableFrom(bindingType)) binding = go.GetComponent(bindingType);
                    mixer.n.time = time;
                    for (int i = 0; i < clips.Count; i++)
                        mixer.n.inputs[i].time = Math.Max(0, time - clips[i].start);
                    try
                    {
                        mixer.n.behaviour?.ProcessFrame(mixer, info, binding);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }

    public abstract class TrackAsset : PlayableAsset
    {
        private readonly List<TimelineClip> clips = new List<TimelineClip>();

        public bool muted { get; set; }

        public IEnumerable<TimelineClip> GetClips() => clips;

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) => Playable.Create(graph, inputCount);

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => Playable.Create(graph);

        /// <summary>Adds a clip of a new T at time 0, as long as the asset's duration or 5 seconds.</summary>
        public TimelineClip CreateClip<T>() where T : PlayableAsset
        {
            var asset = CreateInstance<T>();
            var clip = new TimelineClip { asset = asset, duration = asset.duration > 0 ? asset.duration : 5, displayName = typeof(T).Name };
            clips.Add(clip);
            return clip;
        }
    }
}
