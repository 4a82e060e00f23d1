/*
 * A base class for tooltip triggers. It holds the tooltip key and checks it with
 * TextMessages.Tooltips.CheckKey on Start. It also tells TooltipManager when the element is
 * pressed or left so the tooltip hides, while subclasses add the enter handler that supplies the
 * text.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TooltipControllerBase : MonoBehaviour, IPointerDownHandler , IPointerExitHandler
{
    [SerializeField] protected string TooltipValue;

    void Start()
    {
        TextMessages.Tooltips.CheckKey(TooltipValue);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Hide tooltip when the element is pressed
        Game.mGameRoot.TooltipManager.MousePressedOnElement(gameObject);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Game.mGameRoot.TooltipManager.MouseExitedElement(gameObject);
    }
}
