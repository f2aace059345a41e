/*
 * Static facade over the SoundPlayer singleton that sends SoundInfo playback to the ambient,
 * music, SFX, UI or per-sound separate audio sources, chosen by the sound's type and looping flag.
 * Looping music goes through PlayBackgroundMusic. It keeps the current music sound in shared
 * static state, records where a resumable track stopped, and either loops one clip or chains
 * playlist clips through end-of-music callbacks. Sound collections run as coroutines started
 * through GameManager, and the caller's coroutine list is emptied before each restart, so one list
 * holds one loop. Lookup helpers turn SFX, world SFX and UI enum values into SoundInfo by type and
 * index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public static class SoundManager
{
    private const float MUSIC_PLAYLIST_DELAY = 3f;
    public static void PlaySound(ESfxType sound, float startAtSecond = 0f)
    {
        SoundPlayer.Instance.PlaySound(sound, startAtSecond);
    }
    public static void PlaySound(EUISoundType sound)
    {
        SoundPlayer.Instance.PlaySound(sound);
    }

    public static void ToggleLowpass(bool isOn)
    {
        SoundPlayer.Instance.ToggleLowpass(isOn);
    }

    /// <summary>
    /// A zero startAtSecond takes the first branch, where looping ambient and SFX sounds start at a
    /// random point in the clip and looping music honours forcePlay. Any other start second is
    /// passed to looping ambient and SFX sounds, but looping music ignores both it and forcePlay.
    /// Non-looping sounds and all UI sounds play as one-shots from the start in either branch.
    /// </summary>
    public static void Play(this SoundInfo sound, float startAtSecond = 0f, bool forcePlay = false)
    {
        if (sound == null) return;
        if (startAtSecond == 0f)
        {
            switch (sound.type)
            {
                case ESoundType.Ambient:
                    // Looping ambient uses whichever source FreeAmbientSource returns, while
                    // ambient one-shots always go to the fixed ambientSource.
                    if (sound.isLooping)
                        SoundPlayer.Instance.FreeAmbientSource.PlayLooping(sound, true);
                    else
                        PlayOneShot(SoundPlayer.Instance.ambientSource, sound);
                    break;
                case ESoundType.Music:
                    if (sound.isLooping)
                        PlayBackgroundMusic(sound, null, forcePlay);
                    else
                        PlayOneShot(SoundPlayer.Instance.musicSource, sound);
                    break;
                case ESoundType.SFX:
                    if (sound.isLooping)
                        SoundPlayer.Instance.sfxSource.PlayLooping(sound, true);
                    else
                        PlayOneShot(SoundPlayer.Instance.sfxSource, sound);
                    break;
                case ESoundType.UI:
                    PlayOneShot(SoundPlayer.Instance.uiSource, sound);
                    break;
                default:
                    break;
            }
        }
        else
        {
            switch (sound.type)
            {
                case ESoundType.Ambient:
                    if (sound.isLooping)
                        SoundPlayer.Instance.FreeAmbientSource.PlayLooping(sound, startAtSecond);
                    else
                        PlayOneShot(SoundPlayer.Instance.ambientSource, sound);
                    break;
                case ESoundType.Music:
                    if (sound.isLooping)
                        PlayBackgroundMusic(sound);
                    else
                        PlayOneShot(SoundPlayer.Instance.musicSource, sound);
                    break;
                case ESoundType.SFX:
                    if (sound.isLooping)
                        SoundPlayer.Instance.sfxSource.PlayLooping(sound, startAtSecond);
                    else
                        PlayOneShot(SoundPlayer.Instance.sfxSource, sound);
                    break;
                case ESoundType.UI:
                    PlayOneShot(SoundPlayer.Instance.uiSource, sound);
                    break;
                default:
                    break;
            }
        }
    }


     /// <summary>
     /// For a music playlist, startSound picks the first track, wrapped into range: with 3 sounds,
     /// startSound -5 gives Abs(-5) % 3 = 2. The index is one static field shared by all
     /// collections, and an empty sounds array makes the modulo throw DivideByZeroException.
     /// </summary>
     public static void Play(this SoundCollectionInfo soundCollection, AudioSource soundPlayer, List<Coroutine> soundCoroutines, int startSound = 0)
    {
        if (soundCollection.isMusicPlaylist)
        {
            musicPlaylistIndex = Mathf.Abs(startSound) % soundCollection.sounds.Length;
        }
        // Every coroutine already in the list is stopped before the new loop is added, so
        // replaying with the same list replaces the running loop instead of stacking another one.
        for (int i = 0; i < soundCoroutines.Count; i++)
        {
            if (soundCoroutines[i] != null) GameManager.Instance.CoroutineStop(soundCoroutines[i]);
        }
        soundCoroutines.Clear();
        soundCoroutines.Add(GameManager.Instance.CoroutineStart(SoundCollectionLoop(soundCollection, soundPlayer, true)));
    }

    public static void Stop(this SoundCollectionInfo soundCollection, AudioSource soundPlayer, List<Coroutine> soundCoroutines)
    {
        for (int i = 0; i < soundCoroutines.Count; i++)
        {
            if (soundCoroutines[i] != null) GameManager.Instance.CoroutineStop(soundCoroutines[i]);
        }
        soundCoroutines.Clear();
    }

    public static void StopWithFade(this AudioSource soundSource, float fadeTime = 1f)
    {
        SoundPlayer.Instance.FadeOut(soundSource, fadeTime);
    }

    /// <summary>
    /// Runs until the source is destroyed or inactive in the hierarchy. Playlists advance the
    /// shared index cyclically, and other collections play a random member as a one-shot on
    /// soundPlayer.
    /// </summary>
    private static IEnumerator SoundCollectionLoop(SoundCollectionInfo soundCollection, AudioSource soundPlayer, bool firstLoop)
    {
        yield return new WaitForEndOfFrame();
        // Only non-playlist collections, and only on the first pass, wait up to maxDelay before
        // the first sound, which staggers their start.
        if (!soundCollection.isMusicPlaylist && firstLoop) yield return new WaitForSeconds(UnityEngine.Random.Range(0f, soundCollection.maxDelay));
        while (soundPlayer && soundPlayer.gameObject.activeInHierarchy)
        {
            SoundInfo sound;
            if (soundCollection.isMusicPlaylist)
            {
                sound = soundCollection.sounds[musicPlaylistIndex];
                // Playlist tracks go through Play with start 0 and forcePlay true, so looping
                // music restarts even when it is already current. The soundPlayer argument is only
                // switched to non-looping and is not played on.
                sound.Play(0, true);
                soundPlayer.loop = false;
                musicPlaylistIndex = (musicPlaylistIndex + 1) % soundCollection.sounds.Length;
            }
            else
            {
                sound = soundCollection.sounds[UnityEngine.Random.Range(0, soundCollection.sounds.Length)];
                soundPlayer.PlayOneShot(sound);
            }
            // A 120 s track with minDelay 2 and maxDelay 5 waits between 122 and 125 s.
            // Non-playlist collections wait only the 2 to 5 s random gap.
            yield return new WaitForSeconds((soundCollection.isMusicPlaylist ? sound.FirstClip.length : 0f) + UnityEngine.Random.Range(soundCollection.minDelay, soundCollection.maxDelay));
        }
    }

    /// <summary>
    /// Ambient stops both ambient sources. Types without a case, such as WorldSFX, reach only the
    /// separate-source stop that follows.
    /// </summary>
    public static void Stop(ESoundType type)
    {
        switch (type)
        {
            case ESoundType.Ambient:
                SoundPlayer.Instance.ambientSource.Stop();
                SoundPlayer.Instance.extraAmbientSource.Stop();
                break;
            case ESoundType.Music:
                SoundPlayer.Instance.musicSource.Stop();
                break;
            case ESoundType.SFX:
                SoundPlayer.Instance.sfxSource.Stop();
                break;
            case ESoundType.UI:
                SoundPlayer.Instance.uiSource.Stop();
                break;
            default:
                break;
        }
        SoundPlayer.Instance.StopSeparateSources(type);
    }
    public static void Stop(this SoundInfo sound)
    {
        Stop(sound.type);
    }

    /// <summary>
    /// Plays the given clip instead of a random one. Looping ambient starts at second 0 with normal
    /// speed and no fade, and SFX plays as a one-shot here even when it loops.
    /// </summary>
    public static void Play(this SoundInfo sound, AudioClip specificClip)
    {
        switch (sound.type)
        {
            case ESoundType.Ambient:
                if (sound.isLooping)
                    SoundPlayer.Instance.FreeAmbientSource.PlayLooping(sound, specificClip, 0f, false, false, 1f);
                else
                    PlayOneShot(SoundPlayer.Instance.ambientSource, sound, specificClip);
                break;
            case ESoundType.Music:
                if (sound.isLooping)
                    PlayBackgroundMusic(sound, specificClip);
                else
                    PlayOneShot(SoundPlayer.Instance.musicSource, sound, specificClip);
                break;
            case ESoundType.SFX:
                PlayOneShot(SoundPlayer.Instance.sfxSource, sound, specificClip);
                break;
            case ESoundType.UI:
                PlayOneShot(SoundPlayer.Instance.uiSource, sound, specificClip);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Picks a random clip from the sound and plays it once.
    /// </summary>
    public static void PlayOneShot(this AudioSource source, SoundInfo sound)
    {
        if (sound == null) return;
        PlayOneShot(source, sound, sound.RandomClip);
    }

    private static void PlayOneShot(this AudioSource source, SoundInfo sound, AudioClip clip)
    {
        if (sound == null || clip == null) return;
        // Pitch is randomised to 0.9–1.1 only while the source is idle, because a source's pitch
        // also applies to the one-shots already sounding on it. Otherwise it is reset to 1.
        if (sound.randomizePitch && !source.isPlaying) source.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
        else source.pitch = 1f;
        source.PlayOneShot(clip, sound.volumeScale);
    }

    /// <summary>
    /// With randomizeStart, the start time is anywhere within the chosen clip's length, so repeated
    /// loops do not all begin in step.
    /// </summary>
    public static void PlayLooping(this AudioSource source, SoundInfo sound, bool randomizeStart = true, bool halfSpeed = false, bool fadeIn = false, float fadeTime = 1f)
    {
        if (sound == null) return;
        var clip = sound.RandomClip;
        source.PlayLooping(sound, clip, randomizeStart ? UnityEngine.Random.Range(0f, clip.length) : 0f, halfSpeed, fadeIn, fadeTime);
    }

    public static void PlayLooping(this AudioSource source, SoundInfo sound, float startAtSecond, bool halfSpeed = false, bool fadeIn = false, float fadeTime = 1f)
    {
        if (sound == null) return;
        var clip = sound.RandomClip;
        source.PlayLooping(sound, clip, startAtSecond, halfSpeed, fadeIn, fadeTime);
    }

    /// <summary>
    /// isMusicPaused defers playlist advancement in PlayBackgroundMusicPlaylist until the music-end
    /// callback runs.
    /// </summary>
    public static void PauseMusic()
    {
        isMusicPaused = true;
        SoundPlayer.Instance.musicSource.Pause();
    }

    public static void UnpauseMusic()
    {
        isMusicPaused = false;
        SoundPlayer.Instance.musicSource.UnPause();
    }

    public static void MuteMusic(bool isMuted)
    {
        // Unmuting sets volume to 1, not to the sound's volumeScale that PlayLooping applied.
        SoundPlayer.Instance.musicSource.volume = isMuted ? 0 : 1;
    }

    /// <summary>
    /// Asking for the current music again does nothing unless forcePlay is set.
    /// </summary>
    public static void PlayBackgroundMusic(this SoundInfo sound, AudioClip specificClip = null, bool forcePlay = false)
    {
        if (sound == currentMusicSound && !forcePlay) return;

        SoundPlayer.Instance?.StopDelayMusicPlaylist();

        // Before switching, a resumable current sound remembers where to continue. It stores
        // either the next playlist clip from its start or the exact clip and time being played.
        if (currentMusicSound != null && currentMusicSound.isResumable && currentMusicSound != sound)
        {
            if (currentMusicSound.resumeFromNewTrack)
            {
                currentMusicSound.resumedClip = currentMusicSound.NextPlaylistClip(SoundPlayer.Instance.musicSource.clip);
                currentMusicSound.resumedTime = 0f;
            }
            else
            {
                currentMusicSound.resumedClip = SoundPlayer.Instance.musicSource.clip;
                currentMusicSound.resumedTime = SoundPlayer.Instance.musicSource.time;
            }
        }
        currentMusicSound = sound;

        // Clip priority is specificClip, then the clip saved when this sound was last left, then
        // its first clip. resumedTime is the start time even when a specificClip is given.
        AudioClip clip = specificClip != null ? specificClip : (sound.resumedClip == null ? sound.FirstClip : sound.resumedClip);
        if (sound.IsMusicPlaylist)
        {
            PlayBackgroundMusicPlaylist(sound, clip, sound.resumedTime);
        }
        else if (SoundPlayer.Instance != null)
        {
            SoundPlayer.Instance?.musicSource.PlayLooping(sound, clip, sound.resumedTime, false, false, 0f);
        }
    }

    /// <summary>
    /// While music is paused, playback waits for the end-of-music callback and then replays the
    /// same clip from 0, dropping resumedTime. Otherwise the clip plays once and the callback
    /// chains to the next playlist clip from 0.
    /// </summary>
    private static void PlayBackgroundMusicPlaylist(SoundInfo sound, AudioClip clip, float resumedTime)
    {
        if (isMusicPaused)
        {
            SoundPlayer.Instance.RunCallbackOnMusicEnd(() => PlayBackgroundMusicPlaylist(sound, clip, 0));
            return;
        }
        SoundPlayer.Instance.musicSource.PlayLooping(sound, clip, resumedTime, false, false, 0f);
        // PlayLooping sets loop to true, so turning it off afterwards makes the clip play through
        // once.
        SoundPlayer.Instance.musicSource.loop = false;
        SoundPlayer.Instance.RunCallbackOnMusicEnd(() => PlayBackgroundMusicPlaylist(sound, sound.NextPlaylistClip(clip), 0));
    }

    /// <summary>
    /// Does nothing for a null sound or clip or an inactive or disabled source. halfSpeed halves
    /// the volume (volumeScale 0.6 gives 0.3) and sets pitch 0.8. With fadeIn, the start is left to
    /// SoundPlayer.FadeIn, which fades towards the full volumeScale.
    /// </summary>
    private static void PlayLooping(this AudioSource source, SoundInfo sound, AudioClip clip, float specificTime, bool halfSpeed, bool fadeIn, float fadeTime)
    {
        if (sound == null || clip == null || !source.isActiveAndEnabled) return;
        source.loop = true;
        source.clip = clip;
        source.time = specificTime;
        source.volume = halfSpeed ? sound.volumeScale / 2f : sound.volumeScale;
        source.pitch = halfSpeed ? 0.8f : 1f;
        if (fadeIn)
        {
            SoundPlayer.Instance.FadeIn(source, fadeTime, sound.volumeScale);
            return;
        }
        source.Play();
    }

    /// <summary>
    /// Starts the sound on its separate source with default settings only when none of its clips is
    /// already playing there.
    /// </summary>
    public static void PlaySeparateIfNotPlaying(this SoundInfo soundInfo)
    {
        if (!soundInfo.IsPlayingSeparate())
        {
            soundInfo.PlaySeparate();
        }
    }

    /// <summary>
    /// replay stops the sound's separate source first. A randomised pitch spreads ±0.1 around the
    /// given pitch, so 1.5 gives 1.4–1.6.
    /// </summary>
    public static void PlaySeparate(this SoundInfo soundInfo, bool replay = false, float pitch = 1f)
    {
        if (!soundInfo || !soundInfo.FirstClip) return;
        if (replay) SoundPlayer.Instance.StopSeparateSource(soundInfo);
        var source = SoundPlayer.Instance.GetSeparateSource(soundInfo);
        source.Stop();
        source.loop = soundInfo.isLooping;
        source.clip = soundInfo.RandomClip;
        source.time = 0;
        source.volume = soundInfo.volumeScale;
        source.pitch = soundInfo.randomizePitch ? UnityEngine.Random.Range(pitch - 0.1f, pitch + 0.1f) : pitch;
        source.Play();
    }


    public static void PlaySeparate(this SoundInfo soundInfo, Location location, bool replay = false, int clipIndex = -1)
    {
        if (!soundInfo || !soundInfo.FirstClip) return;
        // Sounds located on a depth other than the selected one are skipped entirely.
        if (GameManager.Instance.CurrentLevel.SelectedDepth != location.z) return;
        if (replay) SoundPlayer.Instance.StopSeparateSource(soundInfo);
        var source = SoundPlayer.Instance.GetSeparateSource(soundInfo);
        // Tile coordinates are scaled by 32, and the position is offset by z times
        // Config.DEPTH_Y_OFFSET. Location (3,4,1) lands at (96,128) plus one depth offset.
        source.transform.position = new Vector3(location.x * 32, location.y * 32) + location.z * Config.DEPTH_Y_OFFSET;
        source.Stop();
        source.loop = soundInfo.isLooping;
        // A negative clipIndex, the default, chooses a random clip.
        source.clip = clipIndex < 0 ? soundInfo.RandomClip : soundInfo.ClipByIndex(clipIndex);
        source.time = 0;
        source.volume = soundInfo.volumeScale;
        source.pitch = soundInfo.randomizePitch ? UnityEngine.Random.Range(0.9f, 1.1f) : 1f;
        source.Play();
    }

    /// <summary>
    /// With no sound or first clip the given source is stopped, so passing an empty sound silences
    /// it. oneShot always plays the first clip and leaves pitch and volume as they are.
    /// </summary>
    public static void Play(this SoundInfo soundInfo, AudioSource source, bool oneShot = false)
    {
        if (!soundInfo || !soundInfo.FirstClip)
        {
            source.Stop();
            return;
        }
        if (oneShot)
        {
            source.PlayOneShot(soundInfo.FirstClip, soundInfo.volumeScale);
            return;
        }
        source.Stop();
        source.loop = soundInfo.isLooping;
        source.clip = soundInfo.RandomClip;
        source.time = 0;
        source.volume = soundInfo.volumeScale;
        source.pitch = soundInfo.randomizePitch ? UnityEngine.Random.Range(0.9f, 1.1f) : 1f;
        source.Play();
    }

    public static void StopSeparate(this SoundInfo soundInfo)
    {
        SoundPlayer.Instance.StopSeparateSource(soundInfo);
    }

    /// <summary>
    /// Compares each clip's name with the separate sources of the sound's type that are playing,
    /// and returns true on the first match.
    /// </summary>
    public static bool IsPlayingSeparate(this SoundInfo soundInfo)
    {
        foreach (AudioClip audioClip in soundInfo.Clips)
        {
            if (SoundPlayer.Instance.HasPlayingSeparate(soundInfo.type, audioClip.name))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Shared static state: the music sound last started through PlayBackgroundMusic, the playlist
    /// position used by every collection loop, and the pause flag read when playlist clips are
    /// chained.
    /// </summary>
    private static SoundInfo currentMusicSound;
    private static int musicPlaylistIndex;
    private static bool isMusicPaused;

    /// <summary>
    /// The enum value cast to int is the index passed to GetSound for the matching sound type.
    /// </summary>
    public static SoundInfo Sound(this ESfxType type)
    {
        return SoundPlayer.Instance.GetSound(ESoundType.SFX, (int)type);
    }

    public static SoundInfo Sound(this EWorldSfxType type)
    {
        return SoundPlayer.Instance.GetSound(ESoundType.WorldSFX, (int)type);
    }

    public static SoundInfo Sound(this EUISoundType type)
    {
        return SoundPlayer.Instance.GetSound(ESoundType.UI, (int)type);
    }
}
