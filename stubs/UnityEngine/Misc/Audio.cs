// Part of the engine stand-in (UnityEngine): sound. An AudioSource keeps the settings the code sets; nothing is heard.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        // A blank clip (the views' placeholders are made with it).
        public AudioClip()
        {
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public float volume = 1f;
        public float pitch = 1f;
        public bool mute;

        public void Play()
        {
        }

        public void Stop()
        {
        }

        public void PlayOneShot(AudioClip clip)
        {
        }
    }
}
