// Stand-in for Odin Inspector's SerializedScriptableObject (a ScriptableObject that Odin serializes); Sirenix.Serialization is imported with nothing used.
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public class SerializedScriptableObject : ScriptableObject
    {
    }
}

namespace Sirenix.Serialization
{
    internal static class NamespaceMarker
    {
    }
}
