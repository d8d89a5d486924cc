/*
 * Lists a game object's direct children by walking its transform, yielding each child's game
 * object lazily as the caller iterates.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ext
{
    public static class GameObjectExt
    {
        /// <summary>
        /// The direct children, in order.
        /// </summary>
        public static IEnumerable<GameObject> Children(this GameObject gameObject)
        {
            // Enumerating a Transform visits only its direct children, not deeper descendants.
            foreach (Transform child in gameObject.transform)
            {
                yield return child.gameObject;
            }
        }
    }
}
