/*
 * Fires a serialized click event when the pointer is pressed rather than released, and logs an
 * error naming the object when no event is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonMouseDown : MonoBehaviour, IPointerDownHandler {
    [SerializeField]
    private Button.ButtonClickedEvent onClick;

    public void OnPointerDown(PointerEventData eventData) {
        if (null != onClick) {
            onClick.Invoke();
        } else {
            Debug.LogError("onClick event is not set in ButtonMouseDown. GameObject name: " + gameObject.name);
        }
    }
}
