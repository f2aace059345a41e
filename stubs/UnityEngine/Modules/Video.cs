// Stand-in for UnityEngine.Video.VideoClip: a blank clip reference.
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
    }
}
