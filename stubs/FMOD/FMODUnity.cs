// Stand-in for FMOD for Unity (FMODUnity): RuntimeManager, event references, the emitter and the editor attributes.
using System;
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public Guid Guid;
        public string Path;

        public bool IsNull => string.IsNullOrEmpty(Path) && Guid == Guid.Empty;

        public override string ToString() => Path ?? Guid.ToString();
    }

    [Serializable]
    public class ParamRef
    {
        public string Name;
    }

    public class EventRefAttribute : Attribute { }

    public class BankRefAttribute : Attribute { }

    public class ParamRefAttribute : Attribute { }

    public static class RuntimeManager
    {
        private static readonly HashSet<string> banks = new HashSet<string>();

        /// <summary>
        /// StudioSystem is an empty default value here, not the running Studio system that FMOD for
        /// Unity hands back.
        /// </summary>
        public static FMOD.Studio.System StudioSystem => default;

        /// <summary>Banks load at once, so all of them are loaded as soon as they are asked for.</summary>
        public static bool HaveAllBanksLoaded => true;

        public static EventInstance CreateInstance(string path) => new EventInstance(path);

        public static EventInstance CreateInstance(EventReference eventReference) => new EventInstance(eventReference.ToString());

        /// <summary>
        /// Any path gives a Bus here; FMOD for Unity throws for a bus it cannot find.
        /// </summary>
        public static Bus GetBus(string path) => new Bus { path = path };

        /// <summary>
        /// Only the name is recorded and loadSamples is ignored; FMOD for Unity actually loads the
        /// bank.
        /// </summary>
        public static void LoadBank(string bankName, bool loadSamples = false) => banks.Add(bankName);

        public static void UnloadBank(string bankName) => banks.Remove(bankName);

        public static bool HasBankLoaded(string bankName) => banks.Contains(bankName);

        public static bool AnySampleDataLoading() => false;
    }

    public static class RuntimeUtils
    {
        public static VECTOR ToFMODVector(this Vector3 v) => new VECTOR { x = v.x, y = v.y, z = v.z };

        public static ATTRIBUTES_3D To3DAttributes(this Vector3 position) =>
            new ATTRIBUTES_3D { position = position.ToFMODVector(), forward = Vector3.forward.ToFMODVector(), up = Vector3.up.ToFMODVector() };

        public static ATTRIBUTES_3D To3DAttributes(this Transform transform) =>
            new ATTRIBUTES_3D { position = transform.position.ToFMODVector(), forward = transform.forward.ToFMODVector(), up = transform.up.ToFMODVector() };
    }

    public class StudioEventEmitter : MonoBehaviour
    {
        public bool AllowFadeout = true;
        public float OverrideMaxDistance = -1f;

        [NonSerialized] private EventInstance instance;

        public void Stop()
        {
            instance.stop(AllowFadeout ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE);
            instance.release();
        }
    }
}
