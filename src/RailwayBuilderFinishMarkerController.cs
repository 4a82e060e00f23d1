/*
 * Keeps one price indicator, instantiated from a prefab, hovering 10 units above this marker and
 * following the marker's enabled state. CreateNewInidcator must run before the value and
 * affordability setters, which otherwise only log an error.
 */
using UnityEngine;

public class RailwayBuilderFinishMarkerController : MonoBehaviour
{
    [SerializeField]
    private GameObject PriceIndicatorInstance;

    private GameObject Indicator;
    private RailwayBuilderPriceIndicatorController Controller;

    /// <summary>
    /// Instantiates only when no indicator exists; repeated calls keep the current one.
    /// </summary>
    internal void CreateNewInidcator()
    {
        if (null == Indicator)
        {
            Indicator = Object.Instantiate(PriceIndicatorInstance);
            Controller = Indicator.GetComponent<RailwayBuilderPriceIndicatorController>();
        }
    }

    /// <summary>
    /// Passes the indicator to its controller's Release and drops both references, so the next
    /// CreateNewInidcator instantiates a fresh one.
    /// </summary>
    internal void ReleaseInidicator()
    {
        if (Indicator)
        {
            Controller.Release();
            Indicator = null;
            Controller = null;
        }
        else
        {
            Debug.LogError("Can't release indicator. Indicator was not instantiated.");
        }
    }

    internal void SetInidcatorValue(int value)
    {
        if (Controller != null)
        {
            Controller.SetValue(value);
        }
        else
        {
            Debug.LogError("Can't set indicator value. Indicator was not instantiated.");
        }
    }

    internal void SetPriceAffordable(bool affordable)
    {
        if (Controller != null)
        {
            Controller.SetPriceAffordable(affordable);
        }
        else
        {
            Debug.LogError("Can't set indicator value. Indicator was not instantiated.");
        }
    }

    internal void OnEnable()
    {
        if (null != Indicator)
        {
            Indicator.SetActive(true);
        }
    }

    internal void OnDisable()
    {
        if (null != Indicator)
        {
            Indicator.SetActive(false);
        }
    }

    /// <summary>
    /// Runs every frame so the indicator keeps following the marker.
    /// </summary>
    internal void Update()
    {
        if (Indicator != null)
        {
            Indicator.transform.position = transform.position + new Vector3(0, 10, 0);
        }
    }
}
