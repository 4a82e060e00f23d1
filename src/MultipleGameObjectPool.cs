/*
 * Keeps one GameObjectPool per template object, created on first use, and remembers which pool
 * each acquired object came from. Acquire routes to the template's pool and records the object.
 * Release returns it to that pool and forgets it, while RemoveAcquired only forgets it, without
 * calling the pool.
 */
using UnityEngine;
using System.Collections.Generic;

internal class MultipleGameObjectPool
{
  private Dictionary<GameObject, GameObjectPool> Pool = new Dictionary<GameObject, GameObjectPool>();
  /// <summary>
  /// Maps each acquired object to its owning pool; Dictionary.Add in Acquire throws if the same
  /// object is recorded twice.
  /// </summary>
  private Dictionary<GameObject, GameObjectPool> ObjectPoolMap = new Dictionary<GameObject, GameObjectPool>();

  internal int InstanceCount { get { return Pool.Keys.Count; } }

  internal int ObjectCount
  {
    get
    {
      int res = 0;
      foreach (var pool in Pool.Values)
      {
        res += pool.Count;
      }

      return res;
    }
  }

  /// <summary>
  /// A null instance is logged but not rejected; a duplicate is logged and ignored.
  /// </summary>
  internal void AddInstance(GameObject instance)
  {
    if (null == instance)
    {
      Debug.LogError("Trying to pass null as instance. ");
    }

    if (Pool.ContainsKey(instance))
    {
      Debug.LogError("Failed to add instance to muli game object pool. Instance already added: " + instance.name);
    }
    else
    {
      Pool.Add(instance, new GameObjectPool(instance));
    }
  }

  internal GameObject Acquire(GameObject instance)
  {
    // auto add instance 
    if (!Pool.ContainsKey(instance))
      AddInstance(instance);

    var pool = Pool[instance];
    var obj = pool.Acquire();
    ObjectPoolMap.Add(obj, pool);

    return obj;
  }

  internal void Release(GameObject obj)
  {
    if (ObjectPoolMap.ContainsKey(obj))
    {
      ObjectPoolMap[obj].Release(obj);
      ObjectPoolMap.Remove(obj);
    }
    else
    {
      Debug.LogError("Trying to release object '" + obj.name + "' which was not acquired earlier. ");
    }
  }

  internal void RemoveAcquired(GameObject obj)
  {
    if (ObjectPoolMap.ContainsKey(obj))
    {
      ObjectPoolMap.Remove(obj);
    }
    else
    {
      Debug.LogError("Cant remove object '" + obj.name + "'. Need to acuire it first.");
    }
  }

  /// <summary>
  /// Acquired counts the objects still mapped, meaning those neither released nor removed.
  /// </summary>
  internal void PrintDebug()
  {
    Debug.Log("Mult object pool. Num instaces: " + InstanceCount);
    Debug.Log("\tObject count: " + ObjectCount);
    Debug.Log("\tAcquired: " + ObjectPoolMap.Count);

    foreach (var instance in Pool.Keys)
    {
      Debug.Log("\tInstance '" + instance.name + "', objects: " + Pool[instance].Count);
    }
  }
}
