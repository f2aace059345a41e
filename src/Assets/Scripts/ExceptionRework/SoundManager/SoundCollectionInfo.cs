/*
 * Asset grouping sound assets with a music-playlist flag and a minimum and maximum delay, both 15
 * by default.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Sound collection data", menuName = "Sound data/Sound collection")]
public class SoundCollectionInfo : ScriptableObject
{
    public SoundInfo[] sounds;
    public bool isMusicPlaylist;
    public float minDelay = 15f;
    public float maxDelay = 15f;
}
