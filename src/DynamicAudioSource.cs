using System;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// An audio source that follows the player's setting: music sources are muted while music is
/// off, the others while sounds are off.
/// </summary>
public class DynamicAudioSource : MonoBehaviour
{
    public AudioSource source;
    public bool Music;

    [Inject]
    private BaseData data;

    private IDisposable fade = Disposable.Empty;

    [Inject]
    void Init()
    {
        (Music ? data.MusicOn : data.SoundsOn)
            .Subscribe(on => source.mute = !on)
            .AddTo(this);
    }

    public void Play()
    {
        source.Play();
    }

    public void Stop()
    {
        source.Stop();
    }

    /// <summary>
    /// Moves the volume evenly to volume over duration, replacing a fade still running.
    /// </summary>
    public void fadeTo(float volume, TimeSpan duration)
    {
        fade.Dispose();
        float from = source.volume;
        float start = Time.time;
        float seconds = (float)duration.TotalSeconds;
        fade = Observable.EveryUpdate()
            .Select(_ => Mathf.Clamp01((Time.time - start) / seconds))
            .TakeWhile(part => part < 1f)
            .Concat(Observable.Return(1f))
            .Subscribe(part => source.volume = from + (volume - from) * part)
            .AddTo(this);
    }
}
