// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: parts attached to a GameObject; MonoBehaviour runs coroutines.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject attachedTo;
        internal bool fillable;
        internal bool filled;

        public GameObject gameObject { get => attachedTo; internal set => attachedTo = value; }

        public Transform transform => attachedTo?.transform;

        public override string name { get => attachedTo?.name; set { if (attachedTo != null) attachedTo.name = value; } }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        internal bool awakened;
        internal bool enabledCalled;

        public bool enabled { get => enabledFlag; set => Engine.SetEnabled(this, value); }

        public bool isActiveAndEnabled => enabledFlag && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(this, routine);

        public void StopAllCoroutines() => Engine.StopAllCoroutines(this);
    }
}
