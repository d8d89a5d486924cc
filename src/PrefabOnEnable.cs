/*
 * Each time the object is enabled, its children are replaced with one fresh instance of the
 * prefab.
 */
using UnityEngine;

public class PrefabOnEnable : MonoBehaviour {
    [SerializeField] GameObject m_prefab;

    protected void OnEnable() {
        transform.DestroyChildren();
        var p = Instantiate(m_prefab, Vector3.zero, Quaternion.identity);
        p.transform.SetParent(transform, false);
    }
}
