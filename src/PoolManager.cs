using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

/// <summary>
/// Keeps inactive copies of Prefab under this object for reuse. A user activates the object it
/// gets and deactivates it when done, which hands it back.
/// </summary>
public class PoolManager : MonoBehaviour
{
    public GameObject Prefab;
    public bool AllowGrowth;
    public int initialSize;
    [Inject]
    public GameInstantiator instantiator;

    private List<GameObject> pooled;

    public void Init()
    {
        pooled = new List<GameObject>();
        for (int i = 0; i < initialSize; i++)
        {
            add();
        }
    }

    /// <summary>
    /// An inactive pooled object; a new one when all are in use and the pool may grow, else null.
    /// A pool that was not set up with Init yet is set up on its first use.
    /// </summary>
    public GameObject GetPooledObject()
    {
        if (pooled == null)
        {
            Init();
        }
        var free = pooled.FirstOrDefault(o => !o.activeSelf);
        if (free == null && AllowGrowth)
        {
            free = add();
        }
        return free;
    }

    private GameObject add()
    {
        GameObject o = instantiator.Instantiate(Prefab);
        o.SetActive(false);
        o.transform.SetParent(transform, false);
        pooled.Add(o);
        return o;
    }
}
