// Stand-in for UnityEngine.Playables.PlayableDirector: plays its asset's graph on the frame loop for the asset's duration.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    /// <summary>
    /// A Behaviour in Unity; a MonoBehaviour here so the frame loop calls its Update. At the end of a
    /// Hold or None timeline it evaluates the last frame, stops and raises stopped; Loop wraps.
    /// </summary>
    public class PlayableDirector : MonoBehaviour, IExposedPropertyTable
    {
        private readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        private readonly Dictionary<string, Object> references = new Dictionary<string, Object>();
        [NonSerialized] private PlayableGraph graph;

        public PlayableAsset playableAsset { get; set; }
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.Hold;
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public double initialTime { get; set; }
        public double time { get; set; }
        public double duration => playableAsset != null ? playableAsset.duration : 0;
        [field: NonSerialized] public PlayState state { get; private set; }

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public void Play()
        {
            if (playableAsset == null || state == PlayState.Playing) return;
            if (!graph.IsValid())
            {
                time = initialTime;
                RebuildGraph();
            }
            state = PlayState.Playing;
            played?.Invoke(this);
        }

        public void Pause()
        {
            if (state != PlayState.Playing) return;
            state = PlayState.Paused;
            paused?.Invoke(this);
        }

        public void Stop()
        {
            if (!graph.IsValid()) return;
            graph.Destroy();
            state = PlayState.Paused;
            time = initialTime;
            stopped?.Invoke(this);
        }

        /// <summary>Runs one frame of the graph at the current time without advancing it.</summary>
        public void Evaluate()
        {
            if (playableAsset == null) return;
            if (!graph.IsValid()) RebuildGraph();
            Process(0f);
        }

        public void RebuildGraph()
        {
            graph.Destroy();
            graph = new PlayableGraph { d = new GraphData { director = this } };
            graph.d.roots.Add(playableAsset.CreatePlayable(graph, gameObject).n);
        }

        public void SetGenericBinding(Object key, Object value) => bindings[key] = value;

        public Object GetGenericBinding(Object key) => key != null && bindings.TryGetValue(key, out var v) ? v : null;

        public void SetReferenceValue(string id, Object value) => references[id] = value;

        public Object GetReferenceValue(string id, out bool idValid) => (idValid = references.TryGetValue(id, out var v)) ? v : null;

        public void ClearReferenceValue(string id) => references.Remove(id);

        private void Update()
        {
            if (state != PlayState.Playing || timeUpdateMode == DirectorUpdateMode.Manual) return;
            // DSPClock takes unscaled frame time in this stub, unlike Unity, which follows the
            // audio DSP clock.
            float dt = timeUpdateMode == DirectorUpdateMode.GameTime ? Time.deltaTime : Time.unscaledDeltaTime;
            time += dt;
            if (time >= duration && extrapolationMode == DirectorWrapMode.Loop && duration > 0) time %= duration;
            if (time < duration)
            {
                Process(dt);
                return;
            }
            // Hold also stops here and raises stopped, unlike Unity, where a Hold timeline keeps
            // playing on its last frame.
            time = duration;
            try { Process(dt); }
            finally { Stop(); }
        }

        private void OnDestroy() => graph.Destroy();

        private void Process(float dt)
        {
            var root = graph.d.roots[0];
            root.time = time;
            root.behaviour?.ProcessFrame(new Playable(root), new FrameData { deltaTime = dt, weight = 1f }, null);
        }
    }
}
