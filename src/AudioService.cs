using System;
using UnityEngine;
using Zenject;

/// <summary>
/// Plays one-shot sounds on an audio source of the scene's root object, while the player has
/// sounds on.
/// </summary>
public class AudioService
{
    [Inject]
    private AudioLoader loader;
    [Inject]
    private BaseData data;
    [Inject(Id = "Root")]
    private GameObject root;

    private AudioSource source;

    [Inject]
    void Init()
    {
        source = root.AddComponent<AudioSource>();
    }

    public IObservable<AudioClip> Clip(string name)
    {
        return loader.Load(name);
    }

    public void Play(AudioClip clip)
    {
        if (data.SoundsOn.Value)
        {
            source.PlayOneShot(clip);
        }
    }
}
