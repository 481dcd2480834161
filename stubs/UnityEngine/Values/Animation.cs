// Stand-in for UnityEngine (Unity engine core): Animator and animation assets; parameters and played states are kept, nothing is animated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    public class AnimationClip : Object
    {
        public AnimationClip() { objectName = ""; }

        public float length { get; set; } = 1f;
    }

    public class RuntimeAnimatorController : Object
    {
        internal AnimationClip[] clips = new AnimationClip[0];

        public RuntimeAnimatorController() { objectName = ""; }

        public virtual AnimationClip[] animationClips => (AnimationClip[])clips.Clone();
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<AnimationClip, AnimationClip> overrides = new Dictionary<AnimationClip, AnimationClip>();

        public AnimatorOverrideController(RuntimeAnimatorController controller) => clips = controller != null ? controller.animationClips : new AnimationClip[0];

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
        private readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        private readonly Dictionary<int, (int hash, float start, float offset)> states = new Dictionary<int, (int, float, float)>();
        private readonly Dictionary<(AvatarIKGoal, int), object> ik = new Dictionary<(AvatarIKGoal, int), object>();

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
        public void SetFloat(int id, float v, float dampTime, float deltaTime) => SetFloat(id, v);
        public float GetFloat(int id) => Get<float>(id);
        public void SetInteger(int id, int v) => parameters[id] = v;
        public void SetBool(int id, bool v) => parameters[id] = v;
        public bool GetBool(int id) => Get<bool>(id);
        /// <summary>Kept as a set flag; no state machine consumes it here.</summary>
        public void SetTrigger(int id) => parameters[id] = true;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        public void SetLayerWeight(int layer, float weight) => layerWeights[layer] = weight;
        public float GetLayerWeight(int layer) => layerWeights.TryGetValue(layer, out float w) ? w : layer == 0 ? 1f : 0f;

        /// <summary>Makes the state current on the layer (-1 means layer 0); its normalized time then runs with Time.time.</summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) =>
            states[Math.Max(0, layer)] = (stateNameHash, Time.time, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => Play(StringToHash(stateName), layer, normalizedTime);

        /// <summary>The state last played on the layer; a clip of the controller with the state's name gives its length (else 1 s).</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (!states.TryGetValue(layerIndex, out var s))
                return default;
            float len = runtimeAnimatorController?.animationClips.FirstOrDefault(c => c != null && StringToHash(c.name) == s.hash)?.length ?? 1f;
            return new AnimatorStateInfo { shortNameHash = s.hash, normalizedTime = s.offset + (Time.time - s.start) * speed / Math.Max(len, 1e-4f) };
        }

        public bool IsInTransition(int layerIndex) => false;
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => default;

        public void Rebind()
        {
            parameters.Clear();
            states.Clear();
        }

        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => ik[(goal, 0)] = value;
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) => ik[(goal, 1)] = value;
        public void SetIKPosition(AvatarIKGoal goal, Vector3 p) => ik[(goal, 2)] = p;
        public void SetIKRotation(AvatarIKGoal goal, Quaternion r) => ik[(goal, 3)] = r;
    }
}
