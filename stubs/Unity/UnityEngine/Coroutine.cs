// Stand-in for UnityEngine's coroutines and yield instructions: stepped once a frame by PlayerLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    /// <summary>
    /// A plain class here, recognised only by Coroutine.Step; Unity's WaitUntil is a
    /// CustomYieldInstruction, an IEnumerator that checks its predicate each frame.
    /// </summary>
    public sealed class WaitUntil
    {
        internal readonly Func<bool> Predicate;

        public WaitUntil(Func<bool> predicate)
        {
            Predicate = predicate;
        }
    }

    public sealed class WaitWhile
    {
        internal readonly Func<bool> Predicate;

        public WaitWhile(Func<bool> predicate)
        {
            Predicate = predicate;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        Func<bool> waiting;

        internal readonly MonoBehaviour Owner;
        internal bool IsDone;
        int lastStepFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            stack.Push(routine);
        }

        /// <summary>Resumes the routine unless it already ran this frame or its current yield still waits; nested routines run at once, as in Unity.</summary>
        internal void Step()
        {
            if (IsDone || lastStepFrame == Time.frameCount || (waiting != null && waiting()))
                return;
            lastStepFrame = Time.frameCount;
            waiting = null;
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    IsDone = true;
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        float until = Time.time + wait.Seconds;
                        waiting = () => Time.time < until;
                        return;
                    case WaitUntil wait:
                        waiting = () => !wait.Predicate();
                        return;
                    case WaitWhile wait:
                        waiting = wait.Predicate;
                        return;
                    case Coroutine other:
                        waiting = () => !other.IsDone;
                        return;
                    default:
                        return;
                }
            }
            IsDone = true;
        }
    }
}
