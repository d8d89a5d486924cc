using UnityEngine;
using Zenject;

/// <summary>
/// Instantiates prefabs (or Resources paths) and injects every component of the new object and
/// its children through the container, as the scene's own components are.
/// </summary>
public class GameInstantiator
{
    [Inject]
    private DiContainer container;

    public GameObject Instantiate(string resourcePath)
    {
        return Instantiate(Resources.Load<GameObject>(resourcePath));
    }

    public GameObject Instantiate(string resourcePath, Vector3 position, Quaternion rotation)
    {
        return Instantiate(Resources.Load<GameObject>(resourcePath), position, rotation);
    }

    public GameObject Instantiate(GameObject prefab)
    {
        return inject(Object.Instantiate(prefab));
    }

    public GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        return inject(Object.Instantiate(prefab, position, rotation));
    }

    private GameObject inject(GameObject instance)
    {
        foreach (var component in instance.GetComponentsInChildren<MonoBehaviour>(true))
        {
            container.Inject(component);
        }
        return instance;
    }
}
