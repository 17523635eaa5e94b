// Stands in for Unity's coroutine scheduler and yield instructions.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time) => seconds = time;
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// This is always true in this stub, so a yielded AsyncOperation resumes on the next tick;
        /// Unity's isDone stays false until the operation finishes.
        /// </summary>
        public virtual bool isDone => true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly IEnumerator routine;
        internal System.Func<bool> waiting;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> Running = new List<Coroutine>();

        internal static void Reset() => Running.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            Running.Add(co);
            // Unity runs a new coroutine up to its first yield at once.
            Step(co);
            return co;
        }

        internal static void Stop(Coroutine co)
        {
            if (co == null) return;
            co.done = true;
            Running.Remove(co);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in Running.ToArray())
                if (co.owner == owner && co.routine == routine) Stop(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in Running.ToArray())
                if (ReferenceEquals(co.owner, owner)) Stop(co);
        }

        internal static void Tick()
        {
            foreach (Coroutine co in Running.ToArray())
            {
                if (co.done) continue;
                // Only an owner that compares equal to null ends the coroutine here; Unity also
                // stops coroutines when the owner's GameObject is deactivated.
                if (co.owner == null)
                {
                    Stop(co);
                    continue;
                }
                if (co.waiting != null && co.waiting()) continue;
                Step(co);
            }
        }

        private static void Step(Coroutine co)
        {
            co.waiting = null;
            while (!co.done && co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                if (!top.MoveNext())
                {
                    co.stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    // A yielded IEnumerator runs nested, from this frame on.
                    co.stack.Push(nested);
                    continue;
                }
                co.waiting = Wait(current);
                return;
            }
            Stop(co);
        }

        private static System.Func<bool> Wait(object current)
        {
            switch (current)
            {
                case WaitForSeconds w:
                    float until = Time.time + w.seconds;
                    return () => Time.time < until;
                case WaitForSecondsRealtime r:
                    float realUntil = Time.unscaledTime + r.seconds;
                    return () => Time.unscaledTime < realUntil;
                case Coroutine other:
                    return () => !other.done;
                case AsyncOperation op:
                    return () => !op.isDone;
                default:
                    // null and anything else wait for the next frame.
                    return null;
            }
        }
    }
}
