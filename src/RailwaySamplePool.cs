/*
 * Keeps one prefab per railway piece type and hands out instances, reusing deactivated copies
 * before instantiating new ones. Start must run first: it creates an empty free list for every
 * SampleType and fills SampleInstances from the serialized prefab fields. Acquire records the type
 * of each handed-out object in TypeMap. Release uses that record to deactivate the object and put
 * it back on the matching free list, while Remove only forgets the object. The price of each type
 * is a base amount scaled by a game design factor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RailwaySamplePool : MonoBehaviour
{
    /// <summary>
    /// Each value has a prefab field and a price case below. Route checks the Connect group when
    /// shaping its drawn line.
    /// </summary>
    public enum SampleType
    {
        Bad,
        LineH,
        LineV,
        BridgeHBigLeft,
        BridgeHBigMid,
        BridgeHBigRight,
        BridgeHSmallLeft,
        BridgeHSmallMid,
        BridgeHSmallRight,
        BridgeVBigUp,
        BridgeVBigMid,
        BridgeVBigDown,
        BridgeVSmallUp,
        BridgeVSmallMid,
        BridgeVSmallDown,
        Circle1,
        Circle2,
        Circle3,
        Circle4,
        ConnectLR,
        ConnectRL,
        ConnectUD,
        ConnectDU,
    }

    [SerializeField]
    private GameObject SampleBad;

    [SerializeField]
    private GameObject SampleLineH;

    [SerializeField]
    private GameObject SampleLineV;

    [SerializeField]
    private GameObject SampleBridgeHBigLeft;

    [SerializeField]
    private GameObject SampleBridgeHBigMid;

    [SerializeField]
    private GameObject SampleBridgeHBigRight;

    [SerializeField]
    private GameObject SampleBridgeHSmallLeft;

    [SerializeField]
    private GameObject SampleBridgeHSmallMid;

    [SerializeField]
    private GameObject SampleBridgeHSmallRight;

    [SerializeField]
    private GameObject SampleBridgeVBigUp;

    [SerializeField]
    private GameObject SampleBridgeVBigMid;

    [SerializeField]
    private GameObject SampleBridgeVBigDown;

    [SerializeField]
    private GameObject SampleBridgeVSmallUp;

    [SerializeField]
    private GameObject SampleBridgeVSmallMid;

    [SerializeField]
    private GameObject SampleBridgeVSmallDown;

    [SerializeField]
    private GameObject SampleCircle1;

    [SerializeField]
    private GameObject SampleCircle2;

    [SerializeField]
    private GameObject SampleCircle3;

    [SerializeField]
    private GameObject SampleCircle4;

    [SerializeField]
    private GameObject SampleConnectLR;

    [SerializeField]
    private GameObject SampleConnectRL;

    [SerializeField]
    private GameObject SampleConnectUD;

    [SerializeField]
    private GameObject SampleConnectDU;

    /// <summary>
    /// Prefab to copy for each type, filled in Start.
    /// </summary>
    private Dictionary<SampleType, GameObject> SampleInstances = new Dictionary<SampleType, GameObject>();

    /// <summary>
    /// Type of every object currently handed out. An object is either in here or in a free list,
    /// never both.
    /// </summary>
    private Dictionary<GameObject, SampleType> TypeMap = new Dictionary<GameObject, SampleType>();

    /// <summary>
    /// Deactivated objects ready for reuse, one list per type.
    /// </summary>
    private Dictionary<SampleType, List<GameObject>> Pool = new Dictionary<SampleType, List<GameObject>>();

    public void Start()
    {
        foreach (SampleType sampleType in Enum.GetValues(typeof(SampleType)))
        {
            Pool[sampleType] = new List<GameObject>();
        }

        SampleInstances[SampleType.Bad] = SampleBad;
        SampleInstances[SampleType.LineH] = SampleLineH;
        SampleInstances[SampleType.LineV] = SampleLineV;
        SampleInstances[SampleType.BridgeHBigLeft] = SampleBridgeHBigLeft;
        SampleInstances[SampleType.BridgeHBigMid] = SampleBridgeHBigMid;
        SampleInstances[SampleType.BridgeHBigRight] = SampleBridgeHBigRight;
        SampleInstances[SampleType.BridgeHSmallLeft] = SampleBridgeHSmallLeft;
        SampleInstances[SampleType.BridgeHSmallMid] = SampleBridgeHSmallMid;
        SampleInstances[SampleType.BridgeHSmallRight] = SampleBridgeHSmallRight;
        SampleInstances[SampleType.BridgeVBigUp] = SampleBridgeVBigUp;
        SampleInstances[SampleType.BridgeVBigMid] = SampleBridgeVBigMid;
        SampleInstances[SampleType.BridgeVBigDown] = SampleBridgeVBigDown;
        SampleInstances[SampleType.BridgeVSmallUp] = SampleBridgeVSmallUp;
        SampleInstances[SampleType.BridgeVSmallMid] = SampleBridgeVSmallMid;
        SampleInstances[SampleType.BridgeVSmallDown] = SampleBridgeVSmallDown;
        SampleInstances[SampleType.Circle1] = SampleCircle1;
        SampleInstances[SampleType.Circle2] = SampleCircle2;
        SampleInstances[SampleType.Circle3] = SampleCircle3;
        SampleInstances[SampleType.Circle4] = SampleCircle4;
        SampleInstances[SampleType.ConnectLR] = SampleConnectLR;
        SampleInstances[SampleType.ConnectRL] = SampleConnectRL;
        SampleInstances[SampleType.ConnectUD] = SampleConnectUD;
        SampleInstances[SampleType.ConnectDU] = SampleConnectDU;
    }

    /// <summary>
    /// Scales the base cost by the design factor and rounds it to an int. With a factor of 1.5, a
    /// big bridge piece costs 450 and a line piece costs 45. Bad has no case and falls into the
    /// default branch, which logs an error and returns 0.
    /// </summary>
    internal int GetSamplePrice(SampleType type)
    {
        switch (type)
        {

            case SampleType.LineH:
            case SampleType.LineV:
                return Mathf.RoundToInt(30.0f * GameDesign.RailwaySamplePriceFactor.Value);

            case SampleType.BridgeHBigLeft:
            case SampleType.BridgeHBigMid:
            case SampleType.BridgeHBigRight:
            case SampleType.BridgeVBigUp:
            case SampleType.BridgeVBigMid:
            case SampleType.BridgeVBigDown:
                return Mathf.RoundToInt(300.0f * GameDesign.RailwaySamplePriceFactor.Value);

            case SampleType.BridgeHSmallLeft:
            case SampleType.BridgeHSmallMid:
            case SampleType.BridgeHSmallRight:
            case SampleType.BridgeVSmallUp:
            case SampleType.BridgeVSmallMid:
            case SampleType.BridgeVSmallDown:
                return Mathf.RoundToInt(250.0f * GameDesign.RailwaySamplePriceFactor.Value);

            case SampleType.Circle1:
            case SampleType.Circle2:
            case SampleType.Circle3:
            case SampleType.Circle4:
                return Mathf.RoundToInt(150.0f * GameDesign.RailwaySamplePriceFactor.Value);

            case SampleType.ConnectLR:
            case SampleType.ConnectRL:
            case SampleType.ConnectUD:
            case SampleType.ConnectDU:
                return Mathf.RoundToInt(150.0f * GameDesign.RailwaySamplePriceFactor.Value);

            default:
                Debug.LogError("Unknown sample type: " + type.ToString());
                return 0;
        }
    }

    /// <summary>
    /// Reuses the most recently released instance of the type if there is one, otherwise
    /// instantiates the prefab. Either way the result is active and registered in TypeMap. Calling
    /// this before Start has run makes the Pool lookup throw.
    /// </summary>
    public GameObject Acquire(SampleType type)
    {
        List<GameObject> list = Pool[type];
        if (list.Count > 0)
        {
            GameObject result = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);

            result.SetActive(true);

            // TypeMap.Add throws for an object already present, so an instance can be handed out
            // only once until it is released.
            TypeMap.Add(result, type);

            return result;
        }
        GameObject mapInstance = Instantiate(SampleInstances[type]);

        TypeMap.Add(mapInstance, type);

        return mapInstance;
    }

    /// <summary>
    /// Deactivates the object and returns it to the free list for its type. An object that did not
    /// come from Acquire, or was already released, is missing from TypeMap, and the lookup throws.
    /// </summary>
    public void Release(GameObject sample)
    {
        sample.SetActive(false);
        SampleType sampleType = TypeMap[sample];
        TypeMap.Remove(sample);
        Pool[sampleType].Add(sample);
    }

    /// <summary>
    /// Stops tracking the object without deactivating it or adding it to a free list, so the object
    /// and its lifetime stay with the caller.
    /// </summary>
    public void Remove(GameObject sample)
    {
        SampleType sampleType = TypeMap[sample];
        TypeMap.Remove(sample);
    }

    /// <summary>
    /// These helpers depend only on the enum, so they can be called without a pool instance.
    /// </summary>
    internal static bool IsCircle(SampleType sampleType)
    {
        return sampleType == SampleType.Circle1 || sampleType == SampleType.Circle2 ||
            sampleType == SampleType.Circle3 || sampleType == SampleType.Circle4;
    }

    internal static bool IsConnect(SampleType sampleType)
    {
        return sampleType == SampleType.ConnectLR || sampleType == SampleType.ConnectRL ||
            sampleType == SampleType.ConnectUD || sampleType == SampleType.ConnectDU;
    }
}
