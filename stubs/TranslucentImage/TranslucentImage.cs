// Stand-in for LeTai's Translucent Image: an Image that blurs what a TranslucentImageSource camera sees (nothing is drawn here); LeTai.TranslucentImage is imported with nothing used.
using UnityEngine;
using UnityEngine.UI;

namespace LeTai.Asset.TranslucentImage
{
    public class TranslucentImage : Image
    {
        public TranslucentImageSource source { get; set; }
    }

    public class TranslucentImageSource : MonoBehaviour
    {
    }
}

namespace LeTai.TranslucentImage
{
    internal static class NamespaceMarker
    {
    }
}
