// Stand-in for UnityEngine's Coroutine and yield instructions (WaitForSeconds, WaitForSecondsRealtime, WaitForFixedUpdate, WaitForEndOfFrame, WaitUntil, WaitWhile); Host runs them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, Realtime, FixedUpdate, EndOfFrame, Until, While, Coroutine }

        internal MonoBehaviour owner;
        internal string methodName;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal Wait wait;
        internal int yieldFrame;
        internal double resumeTime;
        internal Func<bool> predicate;
        internal List<Coroutine> waiters = new List<Coroutine>();

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Unlike Unity, where it is a CustomYieldInstruction and so an IEnumerator, this is a plain
    /// holder of its value; WaitUntil and WaitWhile below are the same.
    /// </summary>
    public class WaitForSecondsRealtime
    {
        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time) { waitTime = time; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitUntil
    {
        internal Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    public sealed class WaitWhile
    {
        internal Func<bool> predicate;

        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
    }
}
