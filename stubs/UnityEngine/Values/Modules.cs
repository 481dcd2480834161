// Stand-in for ParticleSystem, UnityEngine.AI, UnityEngine.Animations and UnityEngine.Rendering(.Universal): values kept, agents walk straight lines.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Gives the value-type components a per-frame step; lives on a GameObject outside every scene.</summary>
    internal sealed class ValuesTicker : MonoBehaviour
    {
        private static ValuesTicker instance;
        internal static readonly List<Action<float>> Steps = new List<Action<float>>();

        internal static void Ensure()
        {
            if (instance != null && EngineLoop.behaviours.Contains(instance))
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

    public class ParticleSystem : Component
    {
        private bool playing;
        private readonly Values values = new Values();

        private class Values
        {
            public float startLifetimeMultiplier = 1f;
        }

        public struct MainModule
        {
            private readonly Values v;
            internal MainModule(ParticleSystem p) => v = p.values;
            public float startLifetimeMultiplier { get => v.startLifetimeMultiplier; set => v.startLifetimeMultiplier = value; }
        }

        public MainModule main => new MainModule(this);

        private IEnumerable<ParticleSystem> Tree(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public void Play() => Play(true);

        /// <summary>
        /// This only sets a flag on this system and, when withChildren is true, on its child
        /// systems; no particles are emitted or simulated, unlike Unity.
        /// </summary>
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem p in Tree(withChildren))
                p.playing = true;
        }

        public void Stop() => Stop(true);

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem p in Tree(withChildren))
                p.playing = false;
        }
    }
}

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public sealed class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    /// <summary>No mesh is baked here: every point counts as walkable and paths are straight lines.</summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>
        /// maxDistance and areaMask are ignored and the source position always counts as a hit;
        /// Unity returns false when no mesh point lies within maxDistance.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }

    /// <summary>Walks the transform straight toward the destination at speed on each frame, turning toward it at angularSpeed.</summary>
    public class NavMeshAgent : Behaviour
    {
        private Vector3 target;
        private bool moving, registered;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float stoppingDistance { get; set; }
        public bool updateRotation { get; set; } = true;
        public bool isStopped { get; set; }
        public Vector3 velocity { get; set; }
        public bool hasPath => moving;
        /// <summary>
        /// This is true for any enabled agent on an active object; Unity also needs the agent to be
        /// placed on a baked mesh.
        /// </summary>
        public bool isOnNavMesh => enabled && gameObject.activeInHierarchy;

        public Vector3 destination
        {
            get => target;
            set => SetDestination(value);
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

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) => isOnNavMesh && NavMesh.CalculatePath(transform.position, targetPosition, NavMesh.AllAreas, path);

        public void ResetPath()
        {
            moving = false;
            velocity = Vector3.zero;
        }

        /// <summary>
        /// This always succeeds, while Unity returns false when the position is not near a mesh.
        /// </summary>
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        /// <summary>
        /// The offset is applied as given; Unity keeps the moved agent on the mesh.
        /// </summary>
        public void Move(Vector3 offset) => transform.position += offset;

        private void Step(float dt)
        {
            if (isDestroyed)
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
            float dist = to.magnitude, stop = Mathf.Max(stoppingDistance, 1e-3f);
            if (dist <= stop)
            {
                ResetPath();
                return;
            }
            // The agent moves at full speed from its first frame, with none of the acceleration or
            // braking of Unity's agent.
            float stepLen = Mathf.Min(speed * dt, dist - stoppingDistance);
            Vector3 dir = to / dist;
            velocity = dir * speed;
            transform.position = pos + dir * stepLen;
            var flat = new Vector3(dir.x, 0f, dir.z);
            if (updateRotation && flat.sqrMagnitude > 1e-6f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
            if (dist - stepLen <= stop)
                moving = false;
        }
    }

    public class NavMeshObstacle : Behaviour { }
}

namespace UnityEngine.Animations
{
    public class ParentConstraint : Behaviour
    {
        public bool constraintActive { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext { }

    /// <summary>Nothing renders here, so the camera events are never raised.</summary>
    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
    }

    public class Volume : Behaviour { }
}

namespace UnityEngine.Rendering.Universal
{
    public static class UniversalRenderPipeline
    {
        /// <summary>
        /// The body is empty, so nothing is rendered, unlike Unity, which renders the camera.
        /// </summary>
        public static void RenderSingleCamera(ScriptableRenderContext context, Camera camera) { }
    }

    public enum CameraOverrideOption { Off, On, UsePipelineSettings }

    public class UniversalAdditionalCameraData : Behaviour
    {
        public bool renderShadows { get; set; } = true;
        public CameraOverrideOption requiresColorOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
        public CameraOverrideOption requiresDepthOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
        private int rendererIndex;

        public void SetRenderer(int index) => rendererIndex = index;
    }
}
