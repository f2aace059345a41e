/*
 * Stores the clip and loop flag passed to PlayVideo and activates the panel's GameObject.
 */
using UnityEngine;
using UnityEngine.Video;

public class VideoPanel : MonoBehaviour
{
    private VideoClip clip;
    private bool isLooping;

    public void PlayVideo(VideoClip clip, bool loop)
    {
        this.clip = clip;
        isLooping = loop;
        gameObject.SetActive(true);
    }
}
