// Stand-in for UnityEngine.AudioClip: a silent clip with a length.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>
        /// Settable here; read-only in Unity.
        /// </summary>
        public float length { get; set; }
    }
}
