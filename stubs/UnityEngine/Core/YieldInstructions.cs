// Part of the engine stand-in (UnityEngine): coroutines and the instructions a coroutine yields to wait.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal Coroutine waiter;
        internal object waitingOn;
        internal int readyFrame;
        internal float resumeTime;
        internal bool endOfFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }

    // An operation the engine finishes over some frames; a coroutine yielding it waits until isDone.
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;
        internal float m_Progress;
        internal bool m_AllowSceneActivation = true;

        public virtual bool isDone => m_IsDone;

        public virtual float progress => m_Progress;

        public bool allowSceneActivation
        {
            get => m_AllowSceneActivation;
            set => m_AllowSceneActivation = value;
        }
    }
}
