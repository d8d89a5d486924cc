// Stand-in for Zenject (Zenject): the scene context. When its scene starts (Awake, before the
// scene's other scripts), it makes the scene's container, runs the installers on its own object
// and its children, injects every script of the scene (active or not), creates the NonLazy
// bindings, then calls Initialize on each object bound as IInitializable.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zenject
{
    [DefaultExecutionOrder(-10000)]
    public class SceneContext : MonoBehaviour
    {
        public DiContainer Container { get; private set; }

        void Awake()
        {
            Container = new DiContainer();
            foreach (MonoInstaller installer in GetComponentsInChildren<MonoInstaller>(true))
            {
                Container.Inject(installer);
                installer.InstallBindings();
            }
            foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
            {
                foreach (MonoBehaviour script in root.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    Container.Inject(script);
                }
            }
            Container.ResolveRoots();
            foreach (IInitializable initializable in Container.ResolveAll<IInitializable>().Distinct(ReferenceEqualityComparer.Instance).ToList())
            {
                initializable.Initialize();
            }
        }
    }
}
