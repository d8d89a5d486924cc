// Part of the engine stand-in (UnityEngine.Events): the events the UI components fire, and their listener delegates.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    // The persistent calls a view sets on an event: called before the listeners added in code, without the event's
    // arguments (a toggle's call reads isOn itself); Instantiate points their targets at the copies.
    public abstract class UnityEventBase
    {
        internal List<PersistentCall> persistentCalls = new List<PersistentCall>();

        protected void InvokePersistent()
        {
            foreach (PersistentCall persistent in persistentCalls.ToArray())
            {
                if (persistent.arg != null)
                {
                    ((UnityAction<string>)Delegate.CreateDelegate(typeof(UnityAction<string>), persistent.target, persistent.method))(persistent.arg);
                    continue;
                }
                ((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), persistent.target, persistent.method))();
            }
        }
    }

    // Listeners are called in the order they were added; one added or removed during Invoke takes effect on the next Invoke.
    public abstract class UnityEventBase<TAction> : UnityEventBase where TAction : Delegate
    {
        readonly List<TAction> listeners = new List<TAction>();

        public void AddListener(TAction call) => listeners.Add(call);

        public void RemoveListener(TAction call) => listeners.Remove(call);

        protected TAction[] Listeners() => listeners.ToArray();
    }

    // A call a view sets on an event (the editor's persistent call): a public method of a target component, without
    // arguments or with the string argument the view gives.
    [Serializable]
    internal class PersistentCall
    {
        public Object target;
        public string method;
        public string arg;
    }

    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke()
        {
            InvokePersistent();
            foreach (UnityAction call in Listeners())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0)
        {
            InvokePersistent();
            foreach (UnityAction<T0> call in Listeners())
            {
                call(arg0);
            }
        }
    }

    public class UnityEvent<T0, T1> : UnityEventBase<UnityAction<T0, T1>>
    {
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (UnityAction<T0, T1> call in Listeners())
            {
                call(arg0, arg1);
            }
        }
    }

    public class UnityEvent<T0, T1, T2> : UnityEventBase<UnityAction<T0, T1, T2>>
    {
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (UnityAction<T0, T1, T2> call in Listeners())
            {
                call(arg0, arg1, arg2);
            }
        }
    }

    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase<UnityAction<T0, T1, T2, T3>>
    {
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (UnityAction<T0, T1, T2, T3> call in Listeners())
            {
                call(arg0, arg1, arg2, arg3);
            }
        }
    }
}
