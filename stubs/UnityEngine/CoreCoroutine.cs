// Stand-in for Unity's coroutines and yield instructions: a Coroutine steps its IEnumerator each frame and
// waits on null, WaitForSeconds (game time), WaitForEndOfFrame, CustomYieldInstruction, a nested
// IEnumerator or Coroutine, and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A Coroutine keeps a stack of nested enumerators, and Engine steps it each frame. It resumes
    /// only once the value it last yielded is ready. A WaitForSeconds takes its deadline from
    /// Time.time at the moment it is yielded.
    /// </summary>
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private readonly MonoBehaviour _owner;
        private object _waitingOn;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        internal bool Done { get; private set; }

        internal bool WaitsForEndOfFrame => _waitingOn is WaitForEndOfFrame;

        internal void Stop() => Done = true;

        private bool Ready()
        {
            switch (_waitingOn)
            {
                case null:
                    return true;
                case WaitForSeconds w:
                    return Time.time >= w.Until;
                case Coroutine c:
                    return c.Done;
                case AsyncOperation op:
                    return op.isDone;
                case IEnumerator e:
                    return !e.MoveNext();
                default:
                    return true;
            }
        }

        internal void Step()
        {
            if (Done || !Ready())
                return;
            _waitingOn = null;
            while (_stack.Count > 0)
            {
                if (Done || _owner == null)
                {
                    Done = true;
                    return;
                }
                var top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Done = true;
                    return;
                }
                if (!moved)
                {
                    _stack.Pop();
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    _stack.Push(nested);
                    continue;
                }
                if (current is WaitForSeconds ws)
                    ws.Until = Time.time + ws.Seconds;
                _waitingOn = current;
                return;
            }
            Done = true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        internal float Until;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public void Reset()
        {
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }

        /// <summary>
        /// Progress here is only ever 0 or 1, unlike Unity, which reports values in between while
        /// an operation runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;

        internal void Complete()
        {
            isDone = true;
        }
    }
}
