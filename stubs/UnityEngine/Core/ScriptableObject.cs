// Stand-in for UnityEngine.ScriptableObject: a data object created with CreateInstance; Awake/OnEnable run on creation.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type) => Engine.CreateScriptableObject(type);
    }
}
