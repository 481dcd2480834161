// Stand-in for FMOD Studio (FMOD, FMOD.Studio): event instances, descriptions, buses and the studio system keep the values they are given.
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE }

    public struct VECTOR
    {
        public float x, y, z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position, forward, up;
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }

    internal sealed class EventState
    {
        public string path;
        public PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        public bool paused, released;
        public float volume = 1f, since;
        public int position;
        public ATTRIBUTES_3D attributes;
        public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool Running => state == PLAYBACK_STATE.PLAYING && !paused;

        /// <summary>Folds the time played since the last stamp into the timeline position (ms).</summary>
        public void Sync()
        {
            if (Running) position += Mathf.RoundToInt(Mathf.Max(0f, Time.unscaledTime - since) * 1000f);
            since = Time.unscaledTime;
        }
    }

    public struct EventInstance
    {
        internal EventState s;

        internal EventInstance(string path) => s = new EventState { path = path };

        private bool Valid => s != null && !(s.released && s.state == PLAYBACK_STATE.STOPPED);

        private RESULT Do(global::System.Action<EventState> a)
        {
            if (!Valid) return RESULT.ERR_INVALID_HANDLE;
            a(s);
            return RESULT.OK;
        }

        private RESULT Get<T>(global::System.Func<EventState, T> f, out T value)
        {
            value = Valid ? f(s) : default;
            return Valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT start() => Do(e => { e.Sync(); e.state = PLAYBACK_STATE.PLAYING; });
        /// <summary>
        /// The mode is ignored and the state goes straight to STOPPED, whereas FMOD with
        /// ALLOWFADEOUT passes through STOPPING until the fade ends.
        /// </summary>
        public RESULT stop(STOP_MODE mode) => Do(e => { e.Sync(); e.state = PLAYBACK_STATE.STOPPED; });
        public RESULT release() => Do(e => e.released = true);
        public RESULT setPaused(bool paused) => Do(e => { e.Sync(); e.paused = paused; });
        public RESULT getPaused(out bool paused) => Get(e => e.paused, out paused);
        public RESULT setVolume(float volume) => Do(e => e.volume = volume);
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) => Do(e => e.parameters[name] = value);
        /// <summary>
        /// Any name is accepted here and an unset one reads 0 with OK; FMOD returns an error for a
        /// parameter the event does not define.
        /// </summary>
        public RESULT getParameterByName(string name, out float value) => Get(e => e.parameters.TryGetValue(name, out var v) ? v : 0f, out value);
        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) => Do(e => e.attributes = attributes);
        public RESULT setTimelinePosition(int position) => Do(e => { e.Sync(); e.position = position; });
        public RESULT getTimelinePosition(out int position) => Get(e => { e.Sync(); return e.position; }, out position);
        public RESULT getPlaybackState(out PLAYBACK_STATE state) => Get(e => e.state, out state);
        public RESULT getDescription(out EventDescription description) => Get(e => new EventDescription { path = e.path }, out description);
    }

    public struct EventDescription
    {
        internal string path;

        public RESULT getPath(out string path)
        {
            path = this.path;
            return path == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        /// <summary>Event lengths are not known here: reports 0 ms.</summary>
        public RESULT getLength(out int length)
        {
            length = 0;
            return path == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }

    public struct Bus
    {
        internal static readonly Dictionary<string, (float volume, bool paused)> states = new Dictionary<string, (float, bool)>();
        internal string path;

        private (float volume, bool paused) State => states.TryGetValue(path, out var v) ? v : (1f, false);

        public RESULT setVolume(float volume)
        {
            states[path] = (volume, State.paused);
            return RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            states[path] = (State.volume, paused);
            return RESULT.OK;
        }

        public RESULT getPaused(out bool paused)
        {
            paused = State.paused;
            return RESULT.OK;
        }
    }

    public struct System
    {
        internal static readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            parameters[name] = value;
            return RESULT.OK;
        }

        /// <summary>
        /// An unknown name gives 0 and OK here, whereas FMOD reports an error for a global
        /// parameter that does not exist.
        /// </summary>
        public RESULT getParameterByName(string name, out float value)
        {
            parameters.TryGetValue(name, out value);
            return RESULT.OK;
        }
    }
}
