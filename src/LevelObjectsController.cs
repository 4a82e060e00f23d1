/*
 * Per-level holder of an optional water object. HasWater is true only when one is assigned.
 */
using UnityEngine;

public class LevelObjectsController : MonoBehaviour
{
    [SerializeField]
    internal GameObject WaterObject;

    internal bool HasWater
    {
        get
        {
            return WaterObject != null;
        }
    }
}
