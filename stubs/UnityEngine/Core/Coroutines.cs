// Stand-in for UnityEngine's coroutine handle and yield instructions (Coroutine, WaitForSeconds, WaitWhile...) and AsyncOperation.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal Coroutine parent;
        internal Coroutine child;
        internal object waitingOn;
        internal int resumeFrame;
        internal float resumeTime;
        internal bool finished;
        internal bool stepping;
        internal bool endOfFrame;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float until;

        public WaitForSecondsRealtime(float time) => until = Time.realtimeSinceStartup + time;

        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate) => this.predicate = predicate;

        public override bool keepWaiting => predicate();
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;

        public override bool keepWaiting => !predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;

        public bool isDone => done;

        /// <summary>
        /// Jumps from 0 to 1 with nothing in between, while Unity reports partial progress as
        /// loading goes on.
        /// </summary>
        public float progress => done ? 1f : 0f;
    }
}
