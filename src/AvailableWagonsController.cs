/*
 * Decides whether a wagon object counts as available. A non-empty allow list takes priority.
 * Otherwise a non-empty deny list excludes wagons, and when both lists are empty every wagon is
 * available.
 */
using System;
using UnityEngine;

public class AvailableWagonsController : MonoBehaviour
{
    [SerializeField]
    private GameObject[] AvailableWagons;
    [SerializeField]
    private GameObject[] UnavailableWagons;

    private void Start()
    {
        if (AvailableWagons.Length > 0 && UnavailableWagons.Length > 0)
        {
            Debug.LogError("Impossible to set both Available an Unavailable wagons. Will use available wagon list.");
        }
    }

    /// <summary>
    /// Matches wagons by GameObject reference equality. For example, with only UnavailableWagons
    /// set, a wagon in that array returns false and any other wagon returns true.
    /// </summary>
    internal bool IsAvailable(GameObject wagon)
    {
        if (AvailableWagons.Length > 0)
        {
            return Array.Exists(AvailableWagons, w => w == wagon);
        }
        else if (UnavailableWagons.Length > 0)
        {
            return !Array.Exists(UnavailableWagons, w => w == wagon);
        }
        return true;
    }
}
