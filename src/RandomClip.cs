using UnityEngine;
using Zenject;

/// <summary>
/// A set of clips; each Play plays one of them at random through the AudioService. An empty set
/// plays nothing.
/// </summary>
public class RandomClip : MonoBehaviour, Playable
{
    public AudioClip[] clips = new AudioClip[0];

    [Inject]
    private AudioService audio;

    public void Play()
    {
        if (clips.Length > 0)
        {
            audio.Play(clips[Random.Range(0, clips.Length)]);
        }
    }
}
