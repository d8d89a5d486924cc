/*
 * Base Zenject installer with helpers for subclasses: register a type as a non-lazy singleton
 * under its interfaces and itself, and bind audio and the encryptor.
 */
using UnityEngine;
using Zenject;
using System.Security.Cryptography;

public abstract class AbstractDependencyInstaller : MonoInstaller
{
    public DefaultAudioLoader Loader;
 
    protected void bindSingle<S>() where S : class
    {
        Container.BindInterfacesAndSelfTo<S>().AsSingle().NonLazy();
    }

    protected void bindAudio()
    {
        Container.Bind<AudioLoader>().FromInstance(Loader);
        bindSingle<AudioService>();
    }

    protected void bindEncryptor()
    {
        bindSingle<EncryptorImpl>();
    }
}
