// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvents holding runtime listeners and the
// persistent (Inspector-wired) calls that a prefab's data gives: {"m_PersistentCalls": [{"target": "#Path",
// "method": "Name"}]} calls the method of that name on a component of the target object, with the event's
// argument or, where the call names one ("argument": "#Path"), that object (or its component of the
// parameter's type); a method taking an int gets the call's own number ("intArgument": 2).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public class PersistentCall
    {
        public GameObject target;
        public string method;
        public GameObject argument;
        public int intArgument;
    }

    public abstract class UnityEventBase
    {
        public List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        protected void InvokePersistent(params object[] args)
        {
            foreach (var call in m_PersistentCalls.Where(c => c.target != null))
            {
                var found = call.target.GetComponents<Component>()
                    .Select(c => Tuple.Create(c, c.GetType().GetMethod(call.method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)))
                    .FirstOrDefault(m => m.Item2 != null);
                if (found == null)
                    throw new MissingMethodException(call.target.name, call.method);
                var parameters = found.Item2.GetParameters();
                var callArgs = args;
                if (parameters.Length == 1 && call.argument != null)
                {
                    var type = parameters[0].ParameterType;
                    callArgs = new object[] { type == typeof(GameObject) ? (object)call.argument : call.argument.GetComponent(type) };
                }
                else if (parameters.Length == 1 && parameters[0].ParameterType == typeof(int))
                {
                    callArgs = new object[] { call.intArgument };
                }
                found.Item2.Invoke(found.Item1, parameters.Length == 0 ? null : callArgs);
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);

        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke()
        {
            InvokePersistent();
            foreach (var listener in _listeners.ToArray())
                listener();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (var listener in _listeners.ToArray())
                listener(arg0);
        }
    }
}
