// Stand-in for the Unity engine: MonoBehaviour, coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, live;
        public bool useGUILayout { get; set; }

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.Start(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var r = Engine.Call(this, methodName, value) as IEnumerator;
            return r == null ? null : Engine.Start(this, r, methodName);
        }
        public Coroutine StartCoroutine_Auto(IEnumerator routine) => StartCoroutine(routine);
        public void StopCoroutine(IEnumerator routine) { foreach (var c in Mine()) if (c.root == routine) c.done = true; }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopCoroutine(string methodName) { foreach (var c in Mine()) if (c.method == methodName) c.done = true; }
        public void StopAllCoroutines() { foreach (var c in Mine()) c.done = true; }
        IEnumerable<Coroutine> Mine() => Engine.routines.Where(c => c.owner == this).ToArray();

        public void Invoke(string methodName, float time) => Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, at = Time.time + time, rate = -1 });
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, at = Time.time + time, rate = repeatRate });
        public void CancelInvoke() => Engine.invokes.RemoveAll(i => i.owner == this);
        public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
        public bool IsInvoking() => Engine.invokes.Any(i => i.owner == this);
        public bool IsInvoking(string methodName) => Engine.invokes.Any(i => i.owner == this && i.method == methodName);
        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; } = true;
        /// <summary>
        /// Progress here is only 0 or 1, following isDone, whereas Unity reports fractional
        /// progress while an operation is still loading.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// Adding a handler calls it at once with this operation even if isDone is false, and
        /// removing one does nothing; Unity calls a new handler at once only when the operation has
        /// already finished, otherwise waits for completion, and does remove handlers.
        /// </summary>
        public event Action<AsyncOperation> completed { add { value(this); } remove { } }
    }

    /// <summary>A yield instruction that is an IEnumerator: it is run nested, waiting while keepWaiting.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> p; public WaitUntil(Func<bool> predicate) { p = predicate; }
        public override bool keepWaiting => !p();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> p; public WaitWhile(Func<bool> predicate) { p = predicate; }
        public override bool keepWaiting => p();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string method;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object wait;
        internal float until;
        internal int stepFrame;
        IEnumerator pushedNow;

        /// <summary>Runs until the next wait; false when finished.</summary>
        internal void Step()
        {
            stepFrame = Time.frameCount;
            wait = null;
            pushedNow = null;
            while (!done && stack.Count > 0)
            {
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; break; }
                if (!moved)
                {
                    stack.Pop();
                    // A nested routine that ends without yielding still costs its caller a frame, as the engine resumes it.
                    if (pushedNow == top && stack.Count > 0) { pushedNow = null; wait = null; return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator e2) { stack.Push(e2); pushedNow = e2 is CustomYieldInstruction ? null : e2; continue; }
                if (y is Coroutine c && c.done) continue;
                if (y is AsyncOperation a && a.isDone) { wait = null; return; }
                if (y is WaitForSeconds w) until = Time.time + w.seconds;
                wait = y;
                return;
            }
            done = true;
        }
        internal bool Ready(bool endOfFrame)
        {
            if (done) return false;
            switch (wait)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && stepFrame != Time.frameCount && Time.time >= until;
                case Coroutine c: return !endOfFrame && c.done;
                case AsyncOperation a: return !endOfFrame && a.isDone;
                default: return !endOfFrame && stepFrame != Time.frameCount;
            }
        }
    }
}
