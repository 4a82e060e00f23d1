using UnityEngine.EventSystems;

/// <summary>
/// Tooltip with a fixed localized message looked up by TooltipValue.
/// </summary>
public class TooltipController : TooltipControllerBase, IPointerEnterHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Now tell that we are hovering this element and show tooltip if needed
        Game.mGameRoot.TooltipManager.MouseEnteredElement(gameObject, TextMessages.Tooltips.GetMessage(TooltipValue));
    }
}
