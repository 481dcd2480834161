// Stand-in for UnityEngine (Unity engine core): coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// AsyncOperation.progress stays at 0.9 until the operation completes and then jumps to 1,
    /// rather than rising gradually from 0 as in Unity.
    /// </summary>
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal float resumeAt;
        internal int stepFrame, stepFixed;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public class WaitForSecondsRealtime : IEnumerator
    {
        private readonly float waitTime;
        private float until = -1f;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public object Current => null;
        public void Reset() { }

        public bool MoveNext()
        {
            if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
            if (Time.realtimeSinceStartup < until) return true;
            until = -1f;
            return false;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Action run;

        public bool isDone { get; private set; }
        public float progress => isDone ? 1f : 0.9f;
        public bool allowSceneActivation { get; set; } = true;

        internal void Complete()
        {
            run();
            isDone = true;
        }
    }
}
