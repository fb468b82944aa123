/*
 * Plays clips from audioClips by name. Music uses one looping AudioSource, added on the first
 * PlaySong and reused, so a new song replaces the current one. Each sfx name gets its own
 * AudioSource, created on first use and kept in sfxSources. The mute flags are stored, so sources
 * created later start with the current setting, and toggling also updates the sources already
 * made.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : SingletonBehaviour<SoundManager>
{
    [SerializeField]
    private AudioClip[] audioClips;

    private readonly Dictionary<string, AudioSource> sfxSources = new Dictionary<string, AudioSource>();
    private AudioSource songSource;
    private bool isMuteSfx;
    private bool isMuteSong;

    public void PlaySong(string clipName)
    {
        if (songSource == null)
        {
            songSource = gameObject.AddComponent<AudioSource>();
            songSource.loop = true;
        }
        songSource.clip = GetClip(clipName);
        songSource.mute = isMuteSong;
        songSource.Play();
    }

    public void PlaySfx(string clipName)
    {
        GetSfxSource(clipName).Play();
    }

    public void PlaySfxInCoroutine(string clipName)
    {
        StartCoroutine(RoutinePlaySfx(clipName));
    }

    private IEnumerator RoutinePlaySfx(string clipName)
    {
        // Waits until the end of the current frame before playing.
        yield return new WaitForEndOfFrame();
        PlaySfx(clipName);
    }

    public void StopSfx(string clipName)
    {
        GetSfxSource(clipName).Stop();
    }

    public float GetSfxLength(string clipName)
    {
        return GetClip(clipName).length;
    }

    public void ToggleMuteSfx(bool mute)
    {
        isMuteSfx = mute;
        foreach (var source in sfxSources.Values)
        {
            source.mute = mute;
        }
    }

    public void ToggleMuteSong(bool mute)
    {
        isMuteSong = mute;
        if (songSource != null)
        {
            songSource.mute = mute;
        }
    }

    private AudioSource GetSfxSource(string clipName)
    {
        // There is one source per clip name, so playing a clip that is still sounding restarts it
        // rather than overlapping.
        if (!sfxSources.TryGetValue(clipName, out var source))
        {
            source = gameObject.AddComponent<AudioSource>();
            source.clip = GetClip(clipName);
            source.mute = isMuteSfx;
            sfxSources[clipName] = source;
        }
        return source;
    }

    private AudioClip GetClip(string clipName)
    {
        // Array.Find gives null for a name that is not in audioClips.
        return Array.Find(audioClips, clip => clip.name == clipName);
    }
}
