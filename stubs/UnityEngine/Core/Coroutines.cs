// Stand-in for the Unity engine: coroutines, the yield instructions and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new();
        internal object Waiting;
        internal int ReadyFrame;
        internal float ReadyTime;
        internal bool Done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        private bool m_AllowActivation = true;
        internal Action<AsyncOperation> Advance;

        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get => m_AllowActivation; set => m_AllowActivation = value; }
        public event Action<AsyncOperation> completed;

        internal void Finish()
        {
            progress = 1f;
            isDone = true;
            completed?.Invoke(this);
        }
    }
}

namespace UnityEngine.StandIn
{
    internal enum CoroutinePhase { Update, EndOfFrame }

    /// <summary>Runs every coroutine: the first step at once, the rest at the frame phase its yield names.</summary>
    internal static class Coroutines
    {
        private static readonly List<Coroutine> s_Running = new();

        internal static void Reset() => s_Running.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { Owner = owner };
            coroutine.Stack.Push(routine);
            s_Running.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine is not null && routine.Owner == owner) End(routine);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Running.ToArray())
                if (c.Owner == owner) End(c);
        }

        private static void End(Coroutine c)
        {
            c.Done = true;
            s_Running.Remove(c);
        }

        internal static void Resume(CoroutinePhase phase)
        {
            foreach (Coroutine c in s_Running.ToArray())
                if (!c.Done && Ready(c, phase)) Step(c);
        }

        private static bool Ready(Coroutine c, CoroutinePhase phase)
        {
            switch (c.Waiting)
            {
                case WaitForEndOfFrame: return phase == CoroutinePhase.EndOfFrame;
                case Coroutine inner: return inner.Done && phase == CoroutinePhase.Update;
                case AsyncOperation operation: return operation.isDone && phase == CoroutinePhase.Update;
                case WaitForSeconds: return phase == CoroutinePhase.Update && Time.frameCount >= c.ReadyFrame && Time.time >= c.ReadyTime;
                default: return phase == CoroutinePhase.Update && Time.frameCount >= c.ReadyFrame;
            }
        }

        private static void Step(Coroutine c)
        {
            while (true)
            {
                IEnumerator top = c.Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception exception)
                {
                    Debug.LogException(exception, c.Owner);
                    End(c);
                    return;
                }
                if (c.Done) return;
                if (!more)
                {
                    c.Stack.Pop();
                    if (c.Stack.Count > 0) continue;
                    End(c);
                    return;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    c.Stack.Push(nested);
                    continue;
                }
                c.Waiting = yielded;
                c.ReadyFrame = Time.frameCount + 1;
                if (yielded is WaitForSeconds seconds) c.ReadyTime = Time.time + seconds.Seconds;
                return;
            }
        }
    }
}
