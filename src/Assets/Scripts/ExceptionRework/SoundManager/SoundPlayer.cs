/*
 * Plays the game's audio through five assigned AudioSources plus one extra AudioSource made per
 * SoundInfo on demand. Instance searches the scene only when unset, and Awake overwrites it with
 * the awakening object. GetSound turns an ESoundType and an enum value into a SoundInfo from one
 * of three serialized lists, and PlaySound calls Play on it. Separate sources are child objects
 * kept in a dictionary keyed by SoundInfo, which the stop and query methods walk. Music playlists
 * chain through one coroutine at a time, which waits for the music source to stop, waits a delay,
 * then runs a callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class SoundPlayer : MonoBehaviour
{
    private static SoundPlayer instance;

    public static SoundPlayer Instance
    {
        get
        {
            // Also searches again after the cached object is destroyed, since Unity's == null is
            // true then.
            if (instance == null)
            {
                instance = FindObjectOfType<SoundPlayer>();
            }

            return instance;
        }
    }

    public AudioSource musicSource;
    public AudioSource ambientSource;
    public AudioSource extraAmbientSource;
    public AudioSource sfxSource;
    public AudioSource uiSource;

    [SerializeField] private AudioMixer audioMixer;
    [SerializeField] private float lowpassCutoff = 800f;
    [SerializeField] private float musicPlaylistDelay = 3f;

    // Indexed by ESfxType, EUISoundType and EWorldSfxType.
    [SerializeField] private SoundInfo[] sfxSounds;
    [SerializeField] private SoundInfo[] uiSounds;
    [SerializeField] private SoundInfo[] worldSfxSounds;

    private readonly Dictionary<SoundInfo, AudioSource> separateSources = new Dictionary<SoundInfo, AudioSource>();
    private Coroutine musicEndCoroutine;

    /// <summary>
    /// The extra source is returned whenever the main one plays, even if the extra one is playing
    /// too.
    /// </summary>
    public AudioSource FreeAmbientSource => ambientSource.isPlaying ? extraAmbientSource : ambientSource;

    private void Awake()
    {
        instance = this;
    }

    public SoundInfo GetSound(ESoundType category, int index)
    {
        // Music, Ambient or an index outside the list give null; PlaySound calls Play on the
        // result without a check, so each enum value needs an entry.
        SoundInfo[] sounds = category == ESoundType.SFX ? sfxSounds : category == ESoundType.UI ? uiSounds : category == ESoundType.WorldSFX ? worldSfxSounds : null;
        return sounds != null && index >= 0 && index < sounds.Length ? sounds[index] : null;
    }

    public void PlaySound(ESfxType sound, float startAtSecond = 0f)
    {
        GetSound(ESoundType.SFX, (int)sound).Play(startAtSecond);
    }

    public void PlaySound(EUISoundType sound)
    {
        GetSound(ESoundType.UI, (int)sound).Play();
    }

    public void ToggleLowpass(bool isOn)
    {
        // 22000 Hz leaves the audible range unfiltered; the mixer must expose a parameter named
        // LowpassCutoff.
        audioMixer.SetFloat("LowpassCutoff", isOn ? lowpassCutoff : 22000f);
    }

    public void FadeOut(AudioSource source, float time)
    {
        // Kept so that the source, once stopped, is back at its old volume for its next play.
        float volume = source.volume;
        LeanTween.value(source.gameObject, v => source.volume = v, volume, 0f, time).setOnComplete(() =>
        {
            source.Stop();
            source.volume = volume;
        });
    }

    public void FadeIn(AudioSource source, float time, float targetVolume)
    {
        source.volume = 0f;
        source.Play();
        LeanTween.value(source.gameObject, v => source.volume = v, 0f, targetVolume, time);
    }

    public AudioSource GetSeparateSource(SoundInfo sound)
    {
        // A missing entry or a destroyed source both get a new child GameObject named after the
        // sound, which replaces the entry.
        if (!separateSources.TryGetValue(sound, out AudioSource source) || source == null)
        {
            GameObject holder = new GameObject(sound.name);
            holder.transform.SetParent(transform);
            source = holder.AddComponent<AudioSource>();
            separateSources[sound] = source;
        }

        return source;
    }

    public void StopSeparateSource(SoundInfo sound)
    {
        if (separateSources.TryGetValue(sound, out AudioSource source) && source != null)
        {
            source.Stop();
        }
    }

    public void StopSeparateSources(ESoundType type)
    {
        foreach (KeyValuePair<SoundInfo, AudioSource> pair in separateSources)
        {
            if (pair.Key != null && pair.Key.type == type && pair.Value != null)
            {
                pair.Value.Stop();
            }
        }
    }

    public bool HasPlayingSeparate(ESoundType type, string clipName)
    {
        foreach (KeyValuePair<SoundInfo, AudioSource> pair in separateSources)
        {
            if (pair.Key != null && pair.Key.type == type && pair.Value != null && pair.Value.isPlaying && pair.Value.clip != null && pair.Value.clip.name == clipName)
            {
                return true;
            }
        }

        return false;
    }

    // Runs the callback a short delay after the music source stops (the next track of a playlist).
    public void RunCallbackOnMusicEnd(Action callback)
    {
        StopDelayMusicPlaylist();
        musicEndCoroutine = StartCoroutine(WaitMusicEnd(callback));
    }

    private IEnumerator WaitMusicEnd(Action callback)
    {
        while (musicSource.isPlaying)
        {
            yield return null;
        }

        yield return new WaitForSeconds(musicPlaylistDelay);
        // Cleared before the callback, so a callback that schedules the next track stores a
        // coroutine that StopDelayMusicPlaylist can still cancel.
        musicEndCoroutine = null;
        callback();
    }

    public void StopDelayMusicPlaylist()
    {
        if (musicEndCoroutine != null)
        {
            StopCoroutine(musicEndCoroutine);
            musicEndCoroutine = null;
        }
    }

    public void StopMusic()
    {
        // Cancelling first matters: with the source stopped, a pending wait would go on to run the
        // playlist callback.
        StopDelayMusicPlaylist();
        musicSource.Stop();
    }
}
