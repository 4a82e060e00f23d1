/*
 * The passenger version of the station indicator, with a single count text that reacts only to the
 * passenger cargo type.
 */
using UnityEngine;

internal class StationIndicatorCivic : StationIndicator
{
    [SerializeField]
    private TextMesh PassengerCountMesh;

    [SerializeField]
    private GameObject PassengerImage; 

    internal override void EnableIndicator(bool enable)
    {
        enabled = enable;

        if (enabled)
        {
            PassengerCountMesh.text = "0"; 
        }
        else
        {
            PassengerCountMesh.text = string.Empty; 
        }
    }

    internal override void SetCargoCount(Cargo.Type cargoType, int count)
    {
        if (!enabled)
            Debug.LogError("Civic indicator is not enabled. Can't set cargo count. Indicator: " + gameObject.name);

        // The count is capped as in the cargo version, so 1200 shows as 999 by default; a disabled
        // indicator is only logged and still updated.
        count = Mathf.Min(MaxDisplayValue, count); 

        if (Cargo.Type.Passanger == cargoType && PassengerCountMesh != null)
        {
            PassengerCountMesh.text = count.ToString();
        }
    }
}
