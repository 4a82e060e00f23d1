/*
 * Station indicators show waiting cargo counts as text. The abstract base fixes the calls a
 * station makes and a shared display cap. The cargo version keeps one count text each for coal,
 * containers and oil; it shows "0" in each when enabled and blank text when disabled.
 */
using UnityEngine;

internal abstract class StationIndicator : MonoBehaviour
{
    internal abstract void EnableIndicator(bool enable);
    internal abstract void SetCargoCount(Cargo.Type cargoType, int count);

    /// <summary>
    /// Counts above this are shown as the cap, so 1500 shows as 999 by default.
    /// </summary>
    [SerializeField]
    internal int MaxDisplayValue = 999;
}

internal class StationIndicatorCargo : StationIndicator 
{
    [SerializeField]
    private TextMesh CoalCountMesh;

    [SerializeField]
    private TextMesh ContainerCountMesh;

    [SerializeField]
    private TextMesh OilCountMesh;

    [SerializeField]
    private GameObject CoalImage;

    [SerializeField]
    private GameObject ContainerImage;

    [SerializeField]
    private GameObject OilImage;

    internal override void EnableIndicator(bool enable)
    {
        // This also sets the component's enabled flag, which SetCargoCount checks.
        enabled = enable;

        if (enable)
        {
            CoalCountMesh.text = "0";
            ContainerCountMesh.text = "0";
            OilCountMesh.text = "0";
        }
        else
        {
            CoalCountMesh.text = string.Empty;
            ContainerCountMesh.text = string.Empty;
            OilCountMesh.text = string.Empty;
        }
    }

    internal override void SetCargoCount(Cargo.Type cargoType, int count)
    {
        // A disabled indicator is only logged here, and the count is still written.
        if (!enabled)
            Debug.LogError("Cargo indicator is not enabled. Can't set cargo count. Indicator: " + gameObject.name);

        count = Mathf.Min(MaxDisplayValue, count);
        string countText = count.ToString();

        // Any type other than these three changes nothing, and a missing text field is skipped.
        if (Cargo.Type.Coal == cargoType && CoalCountMesh != null)
        {
            CoalCountMesh.text = countText;
        }

        if (Cargo.Type.Container == cargoType && ContainerCountMesh != null)
        {
            ContainerCountMesh.text = countText;
        }

        if (Cargo.Type.Oil == cargoType && OilCountMesh != null)
        {
            OilCountMesh.text = countText;
        }
    }
}
