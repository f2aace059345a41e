// Stand-in for UnityEngine.Events.UnityEvent and UnityEvent<T0>: runtime listeners only (no scene exists to wire persistent ones).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private List<UnityAction> listeners;

        private List<UnityAction> Listeners => listeners ??= new List<UnityAction>();

        public int GetPersistentEventCount() => 0;

        public void AddListener(UnityAction call) => Listeners.Add(call);

        public void RemoveAllListeners() => Listeners.Clear();

        public void Invoke()
        {
            foreach (UnityAction call in Listeners.ToArray())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] private List<UnityAction<T0>> listeners;

        private List<UnityAction<T0>> Listeners => listeners ??= new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => Listeners.Add(call);

        public void RemoveAllListeners() => Listeners.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}
