/*
 * Reports pointer entry and exit over the loco/wagon list to the info panel, which keeps the panel
 * open for a short delay while the pointer stays inside this area.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LocoWagonScrollViewController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private LocoWagonInfoPanelController LocoWagonInfoPanelController;

    public void OnPointerEnter(PointerEventData eventData)
    {
        LocoWagonInfoPanelController.SetScrollView(gameObject);
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        LocoWagonInfoPanelController.ResetScrollView(gameObject);
    }
}
