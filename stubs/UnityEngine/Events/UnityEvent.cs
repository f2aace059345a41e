// Stand-in for UnityEngine.Events.UnityEvent and UnityEvent<T0>: runtime listeners, and the persistent ones a scene or prefab holds (copied by Instantiate).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private List<UnityAction> listeners;
        private List<UnityAction> persistent = new List<UnityAction>();

        private List<UnityAction> Listeners => listeners ??= new List<UnityAction>();

        public int GetPersistentEventCount() => persistent.Count;

        // Host helper (not Unity API): a call wired in a scene or prefab; kept by RemoveAllListeners, copied with its target by Instantiate.
        public void AddPersistentListener(UnityAction call) => persistent.Add(call);

        public void AddListener(UnityAction call) => Listeners.Add(call);

        public void RemoveAllListeners() => Listeners.Clear();

        public void Invoke()
        {
            foreach (UnityAction call in persistent.Concat(Listeners).ToArray())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] private List<UnityAction<T0>> listeners;
        private List<UnityAction<T0>> persistent = new List<UnityAction<T0>>();

        private List<UnityAction<T0>> Listeners => listeners ??= new List<UnityAction<T0>>();

        public void AddPersistentListener(UnityAction<T0> call) => persistent.Add(call);

        public void AddListener(UnityAction<T0> call) => Listeners.Add(call);

        public void RemoveAllListeners() => Listeners.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in persistent.Concat(Listeners).ToArray())
            {
                call(arg0);
            }
        }
    }
}
