// Stand-in for Zenject (Zenject): an installer component; the scene context gives it the scene's
// container and calls InstallBindings.
using UnityEngine;

namespace Zenject
{
    public class MonoInstaller : MonoBehaviour
    {
        [Inject]
        DiContainer container;

        protected DiContainer Container
        {
            get { return container; }
        }

        public virtual void InstallBindings()
        {
        }
    }
}
