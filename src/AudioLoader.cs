using System;
using UnityEngine;

/// <summary>
/// Where AudioService gets its clips from; set on the installer in the scene.
/// </summary>
public abstract class AudioLoader : MonoBehaviour
{
    public abstract IObservable<AudioClip> Load(string name);
}
