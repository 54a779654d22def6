// Stand-in for the sound manager (the audio device): keeps the scene's song list, the music playing
// and the volumes, and writes one line for each call.
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public List<AudioClip> songs = new List<AudioClip>();
    public AudioClip music;
    public float volume = 1f, musicVolume = 1f;

    private static SoundManager Instance => FindObjectOfType<SoundManager>();

    public static List<AudioClip> GetCurrentSongList() => Instance.songs;

    public static void Play(AudioClip clip, bool loop)
    {
        Instance.music = clip;
        Debug.Log("music: " + clip?.name + (loop ? " (loop)" : ""));
    }

    public static void StopMusic()
    {
        Instance.music = null;
        Debug.Log("music: stopped");
    }

    public static void StopMusicImmediately()
    {
        Instance.music = null;
        Debug.Log("music: stopped at once");
    }

    public static void PlaySFX(string clipName)
    {
        Debug.Log("effect: " + clipName);
    }

    public static void SetVolume(float newVolume)
    {
        Instance.volume = newVolume;
        Debug.Log("effects volume: " + newVolume);
    }

    public static void SetVolumeMusic(float newVolume)
    {
        Instance.musicVolume = newVolume;
        Debug.Log("music volume: " + newVolume);
    }
}
