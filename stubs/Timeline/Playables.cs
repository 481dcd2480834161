// Stand-in for UnityEngine.Playables (Unity playables): graphs of playables whose behaviours the director runs frame by frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public enum DirectorWrapMode { Hold, Loop, None }

    public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }

    public interface IExposedPropertyTable
    {
        void SetReferenceValue(string id, Object value);
        Object GetReferenceValue(string id, out bool idValid);
        void ClearReferenceValue(string id);
    }

    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        public string exposedName;
        public Object defaultValue;

        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver != null && !string.IsNullOrEmpty(exposedName))
            {
                var value = resolver.GetReferenceValue(exposedName, out bool valid);
                if (valid) return value as T;
            }
            return defaultValue as T;
        }
    }

    public struct FrameData
    {
        public float deltaTime { get; internal set; }
        public float weight { get; internal set; }
    }

    /// <summary>
    /// Only ProcessFrame and OnPlayableDestroy exist here, unlike Unity, which also calls
    /// OnGraphStart, OnBehaviourPlay, PrepareFrame and others.
    /// </summary>
    public abstract class PlayableBehaviour
    {
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
        public virtual void OnPlayableDestroy(Playable playable) { }

        internal PlayableBehaviour Clone() => (PlayableBehaviour)MemberwiseClone();
    }

    internal sealed class PlayableNode
    {
        public GraphData graph;
        public PlayableBehaviour behaviour;
        public readonly List<PlayableNode> inputs = new List<PlayableNode>();
        /// <summary>
        /// Only the director and the timeline set this field from outside, and nothing else
        /// advances it, unlike Unity, where each playable's local time moves on with evaluation at
        /// its own speed.
        /// </summary>
        public double time;

        public PlayableNode(GraphData graph, PlayableBehaviour behaviour, int inputCount)
        {
            this.graph = graph;
            this.behaviour = behaviour;
            for (int i = 0; i < inputCount; i++) SetInput(i, null);
            graph?.nodes.Add(this);
        }

        public void SetInput(int index, PlayableNode input)
        {
            while (inputs.Count <= index)
                inputs.Add(null);
            inputs[index] = input;
        }
    }

    internal sealed class GraphData
    {
        public PlayableDirector director;
        public readonly List<PlayableNode> nodes = new List<PlayableNode>();
        public readonly List<PlayableNode> roots = new List<PlayableNode>();
        public bool destroyed;
    }

    public struct PlayableGraph
    {
        internal GraphData d;

        public IExposedPropertyTable GetResolver() => d?.director;
        public Playable GetRootPlayable(int index) => new Playable(d.roots[index]);
        public bool IsValid() => d != null && !d.destroyed;

        internal void Destroy()
        {
            if (!IsValid()) return;
            d.destroyed = true;
            foreach (var n in d.nodes.ToArray()) n.behaviour?.OnPlayableDestroy(new Playable(n));
        }
    }

    public struct Playable
    {
        internal PlayableNode n;

        internal Playable(PlayableNode node) => n = node;

        internal static Playable Create(PlayableGraph graph, int inputCount = 0) => new Playable(new PlayableNode(graph.d, null, inputCount));

        public int GetInputCount() => n.inputs.Count;
        public Playable GetInput(int inputIndex) => new Playable(n.inputs[inputIndex]);
        public double GetTime() => n.time;
        public PlayableGraph GetGraph() => new PlayableGraph { d = n.graph };
    }

    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        private PlayableNode n;

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => Create(graph, null, inputCount);

        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0) =>
            new ScriptPlayable<T> { n = new PlayableNode(graph.d, template != null ? template.Clone() : new T(), inputCount) };

        public T GetBehaviour() => (T)n.behaviour;

        public static implicit operator Playable(ScriptPlayable<T> playable) => new Playable(playable.n);

        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            if (playable.n != null && !(playable.n.behaviour is T)) throw new InvalidCastException("Playable is not a ScriptPlayable<" + typeof(T).Name + ">");
            return new ScriptPlayable<T> { n = playable.n };
        }
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);

        public virtual double duration => 0;
    }
}
