// Part of the engine stand-in (UnityEngine.SceneManagement): the loaded scene, built from its view file.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public bool isLoaded => name != null && name == Engine.sceneName;

        // The root objects of the scene (not those kept by DontDestroyOnLoad).
        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            if (isLoaded)
            {
                foreach (GameObject go in Engine.SceneObjects())
                {
                    if ((object)go.transform.parent == null && !go.dontDestroyOnLoad)
                    {
                        roots.Add(go);
                    }
                }
            }
            return roots.ToArray();
        }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(Engine.sceneName);
    }
}
