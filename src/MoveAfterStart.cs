using UnityEngine;

/// <summary>
/// Moves this object under FutureParent once it has started, keeping its place in the world.
/// </summary>
public class MoveAfterStart : MonoBehaviour
{
    public GameObject FutureParent;

    void Start()
    {
        transform.SetParent(FutureParent.transform, true);
    }
}
