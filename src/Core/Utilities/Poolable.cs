/*
 * Reuses copies of prefabs: TryGetPoolable hands out a parked copy of the prefab, or a new one,
 * and TryPool parks a copy again (inactive). An object that did not come from a pool is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core.Utilities
{
    public static class Poolable
    {
        /// <summary>
        /// Maps each prefab to its stack of parked, inactive copies.
        /// </summary>
        static readonly Dictionary<GameObject, Stack<GameObject>> s_Pools = new Dictionary<GameObject, Stack<GameObject>>();
        /// <summary>
        /// Maps each copy made by TryGetPoolable back to its prefab, so TryPool knows which stack
        /// it belongs to.
        /// </summary>
        static readonly Dictionary<GameObject, GameObject> s_Prefabs = new Dictionary<GameObject, GameObject>();

        public static GameObject TryGetPoolable(this GameObject prefab)
        {
            Stack<GameObject> pool;
            if (s_Pools.TryGetValue(prefab, out pool))
            {
                // Parked copies destroyed elsewhere come out as null and are skipped; when none is
                // left, a new copy is made.
                while (pool.Count > 0)
                {
                    GameObject parked = pool.Pop();
                    if (parked != null)
                    {
                        parked.SetActive(true);
                        return parked;
                    }
                }
            }
            GameObject copy = Object.Instantiate(prefab);
            // Only copies recorded here can be parked later.
            s_Prefabs[copy] = prefab;
            return copy;
        }

        public static T TryGetPoolable<T>(GameObject prefab) where T : Component
        {
            // Gives null when the prefab has no component of type T.
            return TryGetPoolable(prefab).GetComponent<T>();
        }

        public static void TryPool(this GameObject go)
        {
            GameObject prefab;
            if (go == null) return;
            // An object not made by TryGetPoolable, such as one placed in the scene, is destroyed
            // instead of parked.
            if (!s_Prefabs.TryGetValue(go, out prefab))
            {
                Object.Destroy(go);
                return;
            }
            go.SetActive(false);
            Stack<GameObject> pool;
            if (!s_Pools.TryGetValue(prefab, out pool))
            {
                pool = new Stack<GameObject>();
                s_Pools.Add(prefab, pool);
            }
            // Stops a copy from being parked twice, which would hand the same object out to two
            // callers.
            if (!pool.Contains(go)) pool.Push(go);
        }
    }
}
