// Stand-in for UnityEngine.AI, UnityEngine.Animations, UnityEngine.Rendering(.Universal) and ParticleSystem: values kept, agents walk straight lines.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>Gives the value-type components a per-frame step; lives on a GameObject outside every scene.</summary>
    internal sealed class ValuesTicker : MonoBehaviour
    {
        private static ValuesTicker instance;
        internal static readonly List<Action<float>> Steps = new List<Action<float>>();

        internal static void Ensure()
        {
            if (instance != null && !instance.isDestroyed && EngineLoop.behaviours.Contains(instance))
                return;
            var go = new GameObject("[Values ticker]") { hideFlags = HideFlags.HideAndDontSave };
            EngineLoop.objects.Remove(go);
            instance = go.AddComponent<ValuesTicker>();
        }

        private void Update()
        {
            foreach (Action<float> step in Steps.ToArray())
                step(Time.deltaTime);
        }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }

    public class ParticleSystem : Component
    {
        private bool playing, paused;
        private float startTime;
        internal readonly Values values = new Values();

        internal class Values
        {
            public float duration = 5f, startLifetime = 5f, startSpeed = 5f, startSize = 1f, startDelay, simulationSpeed = 1f;
            public float startLifetimeMultiplier = 1f, startSpeedMultiplier = 1f, startSizeMultiplier = 1f, rateOverTime = 10f;
            public float rateOverTimeMultiplier = 1f, gravityModifier;
            public bool loop = true, playOnAwake = true, emissionEnabled = true;
            public Color startColor = Color.white;
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace;
        }

        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public MinMaxCurve(float constant) : this() { this.constant = constant; constantMax = constant; }
            public static implicit operator MinMaxCurve(float v) => new MinMaxCurve(v);
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public MinMaxGradient(Color color) : this() => this.color = color;
            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c);
        }

        public struct MainModule
        {
            private readonly Values v;
            internal MainModule(Values v) => this.v = v;
            public float duration { get => v.duration; set => v.duration = value; }
            public bool loop { get => v.loop; set => v.loop = value; }
            public bool playOnAwake { get => v.playOnAwake; set => v.playOnAwake = value; }
            public MinMaxCurve startLifetime { get => v.startLifetime; set => v.startLifetime = value.constant; }
            public float startLifetimeMultiplier { get => v.startLifetimeMultiplier; set => v.startLifetimeMultiplier = value; }
            public MinMaxCurve startSpeed { get => v.startSpeed; set => v.startSpeed = value.constant; }
            public float startSpeedMultiplier { get => v.startSpeedMultiplier; set => v.startSpeedMultiplier = value; }
            public MinMaxCurve startSize { get => v.startSize; set => v.startSize = value.constant; }
            public float startSizeMultiplier { get => v.startSizeMultiplier; set => v.startSizeMultiplier = value; }
            public MinMaxCurve startDelay { get => v.startDelay; set => v.startDelay = value.constant; }
            public MinMaxGradient startColor { get => v.startColor; set => v.startColor = value.color; }
            public float simulationSpeed { get => v.simulationSpeed; set => v.simulationSpeed = value; }
            public MinMaxCurve gravityModifier { get => v.gravityModifier; set => v.gravityModifier = value.constant; }
            public int maxParticles { get => v.maxParticles; set => v.maxParticles = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => v.simulationSpace; set => v.simulationSpace = value; }
        }

        public struct EmissionModule
        {
            private readonly Values v;
            internal EmissionModule(Values v) => this.v = v;
            public bool enabled { get => v.emissionEnabled; set => v.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => v.rateOverTime; set => v.rateOverTime = value.constant; }
            public float rateOverTimeMultiplier { get => v.rateOverTimeMultiplier; set => v.rateOverTimeMultiplier = value; }
        }

        public MainModule main => new MainModule(values);
        public EmissionModule emission => new EmissionModule(values);

        public bool isPlaying => playing && !paused && (values.loop || Time.time - startTime < values.duration + values.startLifetime);
        public bool isPaused => paused;
        public bool isStopped => !isPlaying && !paused;
        public bool isEmitting => isPlaying && values.emissionEnabled;
        public float time => playing ? Mathf.Min(Time.time - startTime, values.duration) : 0f;
        public int particleCount { get; private set; }

        private IEnumerable<ParticleSystem> Tree(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem p in Tree(withChildren))
            {
                if (!p.playing || !p.isPlaying)
                    p.startTime = Time.time;
                p.playing = true;
                p.paused = false;
            }
        }

        public void Stop() => Stop(true);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem p in Tree(withChildren))
            {
                p.playing = p.paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                    p.particleCount = 0;
            }
        }

        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (ParticleSystem p in Tree(withChildren)) p.paused = p.playing; }

        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (ParticleSystem p in Tree(withChildren)) p.particleCount = 0; }

        public void Emit(int count) => particleCount = Math.Min(values.maxParticles, particleCount + count);
        public void Simulate(float t, bool withChildren = true, bool restart = true) { }
    }

    public class ParticleSystemRenderer : Renderer { }
}

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
    public enum ObstacleAvoidanceType { NoObstacleAvoidance, LowQualityObstacleAvoidance, MedQualityObstacleAvoidance, GoodQualityObstacleAvoidance, HighQualityObstacleAvoidance }

    public sealed class NavMeshPath
    {
        internal Vector3[] points = new Vector3[0];

        public Vector3[] corners => (Vector3[])points.Clone();
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
        public void ClearCorners() { points = new Vector3[0]; status = NavMeshPathStatus.PathInvalid; }
        public int GetCornersNonAlloc(Vector3[] results)
        {
            int n = Math.Min(results.Length, points.Length);
            Array.Copy(points, results, n);
            return n;
        }
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }
    }

    /// <summary>No mesh is baked here: every point counts as walkable and paths are straight lines.</summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = 0f, mask = 1, hit = true };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.points = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }

        public static int GetAreaFromName(string areaName) => areaName == "Walkable" ? 0 : areaName == "Not Walkable" ? 1 : areaName == "Jump" ? 2 : -1;
    }

    /// <summary>Walks the transform straight toward the destination at speed on each frame.</summary>
    public class NavMeshAgent : Behaviour
    {
        private Vector3 target;
        private bool moving;
        private bool registered;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float baseOffset { get; set; }
        public bool autoBraking { get; set; } = true;
        public bool autoRepath { get; set; } = true;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool updateUpAxis { get; set; } = true;
        public bool isStopped { get; set; }
        public int areaMask { get; set; } = NavMesh.AllAreas;
        public int avoidancePriority { get; set; } = 50;
        public ObstacleAvoidanceType obstacleAvoidanceType { get; set; } = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        public Vector3 velocity { get; set; }
        public Vector3 nextPosition { get => transform.position; set { } }
        public bool pathPending => false;
        public bool hasPath => moving;
        public bool isOnNavMesh => enabled && gameObject.activeInHierarchy;
        public bool isOnOffMeshLink => false;
        public NavMeshPathStatus pathStatus => NavMeshPathStatus.PathComplete;
        public Vector3 steeringTarget => moving ? target : transform.position;
        public float remainingDistance => moving ? Vector3.Distance(transform.position, target) : 0f;

        public Vector3 destination
        {
            get => target;
            set => SetDestination(value);
        }

        public NavMeshPath path
        {
            get
            {
                var p = new NavMeshPath();
                if (moving)
                    NavMesh.CalculatePath(transform.position, target, areaMask, p);
                return p;
            }
            set => SetPath(value);
        }

        public bool SetDestination(Vector3 position)
        {
            if (!isOnNavMesh)
                return false;
            target = position;
            moving = true;
            if (!registered)
            {
                registered = true;
                ValuesTicker.Steps.Add(Step);
            }
            ValuesTicker.Ensure();
            return true;
        }

        public bool SetPath(NavMeshPath p)
        {
            if (p == null || p.points.Length == 0)
                return false;
            return SetDestination(p.points[p.points.Length - 1]);
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath p) => isOnNavMesh && NavMesh.CalculatePath(transform.position, targetPosition, areaMask, p);

        public void ResetPath()
        {
            moving = false;
            velocity = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        public void Move(Vector3 offset) => transform.position += offset;

        private void Step(float dt)
        {
            if (isDestroyed || gameObject == null)
            {
                ValuesTicker.Steps.Remove(Step);
                registered = false;
                return;
            }
            if (!moving || !isActiveAndEnabled)
                return;
            if (isStopped || dt <= 0f)
            {
                velocity = Vector3.zero;
                return;
            }
            Vector3 pos = transform.position, to = target - pos;
            float dist = to.magnitude;
            if (dist <= Mathf.Max(stoppingDistance, 1e-3f))
            {
                ResetPath();
                return;
            }
            float stepLen = Mathf.Min(speed * dt, dist - stoppingDistance);
            Vector3 dir = to / dist;
            velocity = dir * speed;
            if (updatePosition)
                transform.position = pos + dir * stepLen;
            var flat = new Vector3(dir.x, 0f, dir.z);
            if (updateRotation && flat.sqrMagnitude > 1e-6f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
            if (dist - stepLen <= Mathf.Max(stoppingDistance, 1e-3f))
                moving = false;
        }
    }

    public enum NavMeshObstacleShape { Capsule, Box }

    public class NavMeshObstacle : Behaviour
    {
        public bool carving { get; set; }
        public NavMeshObstacleShape shape { get; set; } = NavMeshObstacleShape.Box;
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 1f;
    }
}

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }

    public class ParentConstraint : Behaviour
    {
        private readonly List<ConstraintSource> sources = new List<ConstraintSource>();

        public bool constraintActive { get; set; }
        public bool locked { get; set; }
        public float weight { get; set; } = 1f;
        public int sourceCount => sources.Count;

        public int AddSource(ConstraintSource source)
        {
            sources.Add(source);
            return sources.Count - 1;
        }

        public void RemoveSource(int index) => sources.RemoveAt(index);
        public ConstraintSource GetSource(int index) => sources[index];
        public void SetSource(int index, ConstraintSource source) => sources[index] = source;
    }
}

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext
    {
        public void Submit() { }
    }

    /// <summary>Nothing renders here, so the camera events are raised only by whoever calls Raise*.</summary>
    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;

        internal static void RaiseBeginCamera(Camera c) => beginCameraRendering?.Invoke(default, c);
        internal static void RaiseEndCamera(Camera c) => endCameraRendering?.Invoke(default, c);
    }

    public class VolumeProfile : ScriptableObject { }

    public class Volume : Behaviour
    {
        public bool isGlobal { get; set; } = true;
        public float weight { get; set; } = 1f;
        public float priority { get; set; }
        public VolumeProfile sharedProfile { get; set; }
        public VolumeProfile profile { get => sharedProfile; set => sharedProfile = value; }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public static class UniversalRenderPipeline
    {
        public static void RenderSingleCamera(ScriptableRenderContext context, Camera camera) { }
    }

    public enum CameraRenderType { Base, Overlay }
    public enum CameraOverrideOption { Off, On, UsePipelineSettings }

    public class UniversalAdditionalCameraData : Behaviour
    {
        public bool renderShadows { get; set; } = true;
        public bool renderPostProcessing { get; set; }
        public CameraOverrideOption requiresColorOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
        public CameraOverrideOption requiresDepthOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
        public CameraRenderType renderType { get; set; }
        public int volumeLayerMask { get; set; } = 1;
        public Transform volumeTrigger { get; set; }

        public void SetRenderer(int index) => rendererIndex = index;
        internal int rendererIndex;
    }
}
