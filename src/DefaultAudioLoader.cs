using System;
using UniRx;
using UnityEngine;

/// <summary>
/// Loads a clip by its path under Resources.
/// </summary>
public class DefaultAudioLoader : AudioLoader
{
    public override IObservable<AudioClip> Load(string name)
    {
        return Observable.Return(Resources.Load<AudioClip>(name));
    }
}
