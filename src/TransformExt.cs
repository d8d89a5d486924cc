using UnityEngine;

public static class TransformExt
{
    /// <summary>
    /// Destroys every child (the engine removes them at the end of the frame).
    /// </summary>
    public static void DestroyChildren(this Transform transform)
    {
        foreach (Transform child in transform)
        {
            Object.Destroy(child.gameObject);
        }
    }
}
