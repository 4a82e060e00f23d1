/*
 * Registry of built railway samples, keyed by object and holding each one's collider, so
 * EnableColliders can switch them all at once. Objects without a collider are rejected with an
 * error, and adding the same object twice throws from Dictionary.Add.
 */
using System.Collections.Generic;
using UnityEngine.Assertions;
using UnityEngine;

class RailwaySampleManager
{
    Dictionary<GameObject, Collider> RailwaySamples = new Dictionary<GameObject, Collider>();

    internal RailwaySampleManager()
    {

    }

    internal void Add(GameObject sample)
    {
        var collider = sample.GetComponent<Collider>();
        if (null == collider)
        {
            Debug.LogError("Railway sample object '" + sample.name + "' must have collider");
            return;
        }

        RailwaySamples.Add(sample, collider);
    }

    internal void Remove(GameObject sample)
    {
        RailwaySamples.Remove(sample);
    }

    internal void EnableColliders(bool enable)
    {
        foreach (var collider in RailwaySamples.Values)
        {
            collider.enabled = enable;
        }
    }
}
