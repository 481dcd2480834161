// Stand-in for UnityEngine (Unity engine core): Animator and animation assets; an Animator plays the states, transitions and clip events of the controller data it is given.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    /// <summary>A clip's call at a time (seconds) of the clip: a message to the animator object's components, with the string if any.</summary>
    public class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public string stringParameter { get; set; }
    }

    public class AnimationClip : Object
    {
        public AnimationClip() { objectName = ""; }

        public float length { get; set; } = 1f;
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }

    public class RuntimeAnimatorController : Object
    {
        internal AnimationClip[] clips = new AnimationClip[0];

        public RuntimeAnimatorController() { objectName = ""; }

        public virtual AnimationClip[] animationClips => (AnimationClip[])clips.Clone();

        internal virtual AnimatorControllerLayer[] Layers => new AnimatorControllerLayer[0];

        internal virtual AnimationClip Resolve(AnimationClip clip) => clip;
    }

    /// <summary>A controller asset's content, given as data by whoever builds the scene: its layers.</summary>
    public class AnimatorController : RuntimeAnimatorController
    {
        public AnimatorController(params AnimatorControllerLayer[] layers)
        {
            this.layers = layers;
            clips = layers.SelectMany(l => l.states).Select(s => s.motion).Where(c => c != null).Distinct().ToArray();
        }

        public AnimatorControllerLayer[] layers { get; }

        internal override AnimatorControllerLayer[] Layers => layers;
    }

    /// <summary>A layer's states (the first is the one it starts in) and the transitions between them, tried in order.</summary>
    public class AnimatorControllerLayer
    {
        public AnimatorControllerLayer(params AnimatorState[] states) => this.states = states;

        public AnimatorState[] states { get; }
        public AnimatorTransition[] transitions { get; set; } = new AnimatorTransition[0];
    }

    /// <summary>A state playing its clip once; at the clip's end it moves on to exitState, or holds when that is null.</summary>
    public class AnimatorState
    {
        public AnimatorState(string name, AnimationClip motion, string exitState = null) => (this.name, this.motion, this.exitState) = (name, motion, exitState);

        public string name { get; }
        public AnimationClip motion { get; }
        public string exitState { get; }
    }

    /// <summary>
    /// Enters state `to` from state `from` (null: from any state) when the parameter equals `value`; a trigger is consumed
    /// by it, and a bool does not re-enter the state already playing.
    /// </summary>
    public class AnimatorTransition
    {
        public AnimatorTransition(string from, string to, string parameter, bool value = true) =>
            (this.from, this.to, this.parameter, this.value) = (from, to, parameter, value);

        public string from { get; }
        public string to { get; }
        public string parameter { get; }
        public bool value { get; }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<AnimationClip, AnimationClip> overrides = new Dictionary<AnimationClip, AnimationClip>();
        private readonly RuntimeAnimatorController source;

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            source = controller;
            clips = controller != null ? controller.animationClips : new AnimationClip[0];
        }

        internal override AnimatorControllerLayer[] Layers => source?.Layers ?? base.Layers;

        internal override AnimationClip Resolve(AnimationClip clip)
        {
            clip = source?.Resolve(clip) ?? clip;
            return clip != null && overrides.TryGetValue(clip, out AnimationClip o) && o != null ? o : clip;
        }

        public int overridesCount => clips.Length;

        public override AnimationClip[] animationClips => clips.Select(c => overrides.TryGetValue(c, out AnimationClip o) && o != null ? o : c).ToArray();

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> list)
        {
            list.Clear();
            list.AddRange(clips.Select(c => new KeyValuePair<AnimationClip, AnimationClip>(c, overrides.TryGetValue(c, out AnimationClip o) ? o : null)));
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> list)
        {
            foreach (var kv in list)
                if (Array.IndexOf(clips, kv.Key) >= 0)
                    overrides[kv.Key] = kv.Value;
        }
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
    }

    public struct AnimatorTransitionInfo
    {
        public int nameHash { get; internal set; }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        private readonly HashSet<int> triggers = new HashSet<int>();
        private readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        [NonSerialized] private readonly Dictionary<int, Playing> states = new Dictionary<int, Playing>();
        private readonly Dictionary<(AvatarIKGoal, int), object> ik = new Dictionary<(AvatarIKGoal, int), object>();

        private class Playing
        {
            public int hash;
            public AnimatorState state;
            public float normalizedTime;
            public bool started;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }

        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "")
                    h = (h ^ c) * 16777619;
                return (int)h;
            }
        }

        private T Get<T>(int id) => parameters.TryGetValue(id, out object v) && v is T t ? t : default;

        public void SetFloat(int id, float v) => parameters[id] = v;
        /// <summary>
        /// The damping is ignored and the value is set at once, whereas Unity eases the parameter
        /// toward it over dampTime.
        /// </summary>
        public void SetFloat(int id, float v, float dampTime, float deltaTime) => SetFloat(id, v);
        public float GetFloat(int id) => Get<float>(id);
        public void SetInteger(int id, int v) => parameters[id] = v;
        public void SetBool(int id, bool v) => parameters[id] = v;
        public bool GetBool(int id) => Get<bool>(id);

        /// <summary>Set until a transition of the controller consumes it.</summary>
        public void SetTrigger(int id)
        {
            parameters[id] = true;
            triggers.Add(id);
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        public void SetLayerWeight(int layer, float weight) => layerWeights[layer] = weight;
        public float GetLayerWeight(int layer) => layerWeights.TryGetValue(layer, out float w) ? w : layer == 0 ? 1f : 0f;

        /// <summary>Makes the state current on the layer (-1 means layer 0); its normalized time then runs on the frame loop.</summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            // Here -1 means layer 0, whereas Unity searches the layers for the first one holding
            // the state.
            layer = Math.Max(0, layer);
            var layers = runtimeAnimatorController?.Layers;
            states[layer] = new Playing
            {
                hash = stateNameHash,
                state = layers != null && layer < layers.Length ? layers[layer].states.FirstOrDefault(s => StringToHash(s.name) == stateNameHash) : null,
                normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime
            };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            states.TryGetValue(layerIndex, out Playing p) ? new AnimatorStateInfo { shortNameHash = p.hash, normalizedTime = p.normalizedTime } : default;

        /// <summary>
        /// Transitions here switch state at once with no blend, so this is always false and the
        /// transition info always default, unlike Unity, which reports a blend while it runs.
        /// </summary>
        public bool IsInTransition(int layerIndex) => false;
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => default;

        public void Rebind()
        {
            parameters.Clear();
            triggers.Clear();
            states.Clear();
        }

        /// <summary>The animation step of a frame: every active animator takes its transitions and advances its states.</summary>
        internal static void UpdateAll()
        {
            foreach (var a in FindObjectsOfType<Animator>())
            {
                if (a.isActiveAndEnabled) a.Step(Time.deltaTime * a.speed);
            }
        }

        private void Step(float delta)
        {
            var layers = runtimeAnimatorController?.Layers ?? new AnimatorControllerLayer[0];
            for (int i = 0; i < layers.Length; i++)
            {
                var layer = layers[i];
                if (!states.ContainsKey(i) && layer.states.Length > 0) Play(StringToHash(layer.states[0].name), i);
                states.TryGetValue(i, out Playing p);
                var t = layer.transitions.FirstOrDefault(x => Takes(x, p?.state));
                if (t != null) Play(StringToHash(t.to), i);
                else if (p?.state?.exitState != null && p.normalizedTime >= 1f) Play(StringToHash(p.state.exitState), i);
            }
            foreach (var p in states.Values.ToArray())
            {
                if (isDestroyed) return;
                Advance(p, delta);
            }
        }

        private bool Takes(AnimatorTransition t, AnimatorState current)
        {
            int id = StringToHash(t.parameter);
            if (t.from != null && t.from != current?.name || GetBool(id) != t.value) return false;
            if (triggers.Remove(id)) parameters[id] = false;
            else if (current?.name == t.to) return false;
            return true;
        }

        /// <summary>Moves the state's clip on by delta seconds and sends the events its time passes (those at its start too).</summary>
        private void Advance(Playing p, float delta)
        {
            var clip = p.state != null
                ? runtimeAnimatorController?.Resolve(p.state.motion)
                : runtimeAnimatorController?.animationClips.FirstOrDefault(c => c != null && StringToHash(c.name) == p.hash);
            float length = Math.Max(clip?.length ?? 1f, 1e-4f), from = p.normalizedTime * length, to = from + delta;
            bool first = !p.started;
            p.started = true;
            p.normalizedTime = to / length;
            if (p.state == null || clip == null) return;
            foreach (var e in clip.events)
            {
                if ((first ? e.time >= from : e.time > from) && e.time <= to) EngineLoop.SendMessage(gameObject, e.functionName, e.stringParameter);
            }
        }

        /// <summary>
        /// The IK goals and weights are only stored, and nothing poses any bones, as Unity does
        /// when they are set during OnAnimatorIK.
        /// </summary>
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => ik[(goal, 0)] = value;
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) => ik[(goal, 1)] = value;
        public void SetIKPosition(AvatarIKGoal goal, Vector3 p) => ik[(goal, 2)] = p;
        public void SetIKRotation(AvatarIKGoal goal, Quaternion r) => ik[(goal, 3)] = r;
    }
}
