/*
 * Reuses copies of one template GameObject. Release deactivates an object and stores it. Acquire
 * reactivates the most recently released object, or instantiates a fresh copy when the pool is
 * empty.
 */
using System.Collections.Generic;
using UnityEngine;

internal class GameObjectPool
{
    private GameObject Instance;
    private List<GameObject> Pool = new List<GameObject>();

    internal GameObjectPool(GameObject instance)
    {
        Instance = instance;
    }

    /// <summary>
    /// Counts only idle pooled objects, not the ones handed out.
    /// </summary>
    internal int Count
    {
        get
        {
            return Pool.Count;
        }
    }

    internal GameObject Acquire()
    {
        if (Pool.Count == 0)
        {
            return Object.Instantiate(Instance);
        }
        else
        {
            GameObject obj = Pool[Pool.Count - 1];
            Pool.RemoveAt(Pool.Count - 1);
            obj.SetActive(true);
            return obj;
        }
    }

    internal void Release(GameObject obj)
    {
        obj.SetActive(false);
        Pool.Add(obj);
    }
}
