// Part of the engine stand-in (UnityEngine): a particle system; it draws nothing.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public void Play()
        {
        }

        public void Emit(int count)
        {
        }
    }
}
