// Stand-in for TMPro.TMP_FontAsset and UnityEngine.TextCore.FaceInfo: a font's face metrics, kept (scale is what the game sets).
using UnityEngine;
using UnityEngine.TextCore;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        [SerializeField] private FaceInfo m_FaceInfo = new FaceInfo { scale = 1f };

        public FaceInfo faceInfo { get => m_FaceInfo; set => m_FaceInfo = value; }
    }
}

namespace UnityEngine.TextCore
{
    [System.Serializable]
    public struct FaceInfo
    {
        [SerializeField] private float m_Scale;

        public float scale { get => m_Scale; set => m_Scale = value; }
    }
}
