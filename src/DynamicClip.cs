using UnityEngine;
using Zenject;

/// <summary>
/// One clip, played through the AudioService.
/// </summary>
public class DynamicClip : MonoBehaviour, Playable
{
    public AudioClip clip;

    [Inject]
    private AudioService audio;

    public void Play()
    {
        audio.Play(clip);
    }
}
