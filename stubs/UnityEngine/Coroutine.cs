// Stand-in for the Unity engine (UnityEngine.Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame,
// WaitWhile) and the engine's coroutine scheduler.
// StartCoroutine runs the routine at once up to its first yield. Then, each frame after Update: `null` and unknown
// values wait one frame, WaitForSeconds waits on Time.time, an AsyncOperation waits until isDone, a Coroutine until
// it ends; a yielded IEnumerator (WaitWhile included) runs nested in place. WaitForEndOfFrame resumes in
// the frame's end pass. Coroutines stop when their object is deactivated or destroyed, not when only disabled.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>Runs nested in the coroutine, one step a frame, while the predicate holds.</summary>
    public sealed class WaitWhile : IEnumerator
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public object Current => null;
        public bool MoveNext() => predicate();
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal double until;
        internal int yieldFrame;
        internal bool yieldedAtEnd;
        internal bool done;
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> all = new List<Coroutine>();
        static bool inEndPass;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            all.Add(c);
            Step(c);
            return c;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in all)
            {
                if (c.owner == (object)owner) c.done = true;
            }
        }

        internal static void Clear()
        {
            foreach (Coroutine c in all) c.done = true;
            all.Clear();
        }

        /// <summary>Resumes the coroutines whose wait is over: the main pass after Update, or the end pass.</summary>
        internal static void Run(bool endPass)
        {
            inEndPass = endPass;
            try
            {
                foreach (Coroutine c in all.ToArray())
                {
                    if (!c.done && Ready(c, endPass)) Step(c);
                }
            }
            finally { inEndPass = false; }
            all.RemoveAll(c => c.done);
        }

        static bool Ready(Coroutine c, bool endPass)
        {
            if (c.wait is WaitForEndOfFrame) return endPass && (c.yieldFrame < Time.frameCount || !c.yieldedAtEnd);
            if (endPass || c.yieldFrame >= Time.frameCount) return false;
            if (c.wait is WaitForSeconds) return Time.now >= c.until - 1e-5;
            if (c.wait is AsyncOperation op) return op.isDone;
            if (c.wait is Coroutine other) return other.done;
            return true;
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = y;
                c.yieldFrame = Time.frameCount;
                c.yieldedAtEnd = inEndPass;
                if (y is WaitForSeconds w) c.until = Time.now + w.seconds;
                return;
            }
        }
    }
}
