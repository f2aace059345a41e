/*
 * Sound asset holding clips and playback settings, with helpers that pick a clip at random, by
 * seed, by index or as the next track of a looping music playlist; resumedTime and resumedClip
 * carry resume state and are cleared whenever the asset is enabled.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Sound data", menuName = "Sound data/Sound")]
public class SoundInfo : ScriptableObject
{
    [SerializeField] AudioClip[] clips = null;
    public IEnumerable<AudioClip> Clips => clips;

    [Range(0, 1)]
    public float volumeScale = 1f;
    public bool randomizePitch = false;
    public ESoundType type;
    public bool isLooping = false;

    public bool isResumable;
    public bool resumeFromNewTrack;

    [HideInInspector] public float resumedTime = 0f;
    [HideInInspector] public AudioClip resumedClip = null;

    public void OnEnable()
    {
        Reset();
    }

    public void Reset()
    {
        resumedTime = 0f;
        resumedClip = null;
    }

    /// <summary>
    /// A playlist needs the music type, looping, and at least two clips.
    /// </summary>
    public bool IsMusicPlaylist => type == ESoundType.Music && clips.Length > 1 && isLooping;

    /// <summary>
    /// A clip not found in the array leaves index at 0, so clips[1] is returned; the last clip
    /// wraps to the first, e.g. with three clips clips[2] gives clips[0].
    /// </summary>
    public AudioClip NextPlaylistClip(AudioClip currentClip)
    {
        if (!IsMusicPlaylist) return null;
        var index = 0;
        for (int i = 0; i < clips.Length; i++)
        {
            if (clips[i] == currentClip)
            {
                index = i;
                break;
            }
        }
        if (index == clips.Length - 1) return clips[0];
        else return clips[index + 1];
    }

    public AudioClip RandomClip
    {
        get
        {
            if (clips.Length == 0) return null;
            return clips[Random.Range(0, clips.Length)];
        }
    }

    public AudioClip FirstClip
    {
        get
        {
            if (clips.Length == 0) return null;
            return clips[0];
        }
    }

    /// <summary>
    /// Seeds the global generator for a single pick and then restores its state, so the same seed
    /// gives the same clip and other random sequences are unaffected.
    /// </summary>
    public AudioClip Clip(int seed)
    {
        var saveState = Random.state;
        Random.InitState(seed);
        var clip = RandomClip;
        Random.state = saveState;
        return clip;
    }

    public bool HasClip(AudioClip iClip)
    {
        foreach (var clip in clips)
        {
            if (iClip == clip) return true;
        }
        return false;
    }

    /// <summary>
    /// With overflow the index wraps, e.g. 5 with three clips gives clips[2]; without it, an index
    /// past the end logs an error and returns the last clip.
    /// </summary>
    public AudioClip ClipByIndex(int index, bool allowOverflow = true)
    {
        if (allowOverflow)
        {
            return clips[index % clips.Length];
        }
        else
        {
            if (index >= clips.Length)
            {
                Debug.LogError($"[{nameof(SoundInfo)} ({name})] {nameof(index)} [{index}] is out of {nameof(clips)} range [{clips.Length}]");
                return clips[clips.Length - 1];
            }
            return clips[index];
        }
    }
}
