/*
 * Chooses the CanvasScaler mode once, in Awake, from the canvas's current width. Narrower than the
 * minimum or wider than the maximum switches to scale-with-screen-size using the small or big
 * reference resolution. Anything in between uses constant pixel size. A missing component logs an
 * error and leaves the scaler untouched.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasScalerContoller : MonoBehaviour
{
    [SerializeField] private int MinCanvasWidth = 1360;
    [SerializeField] private int MaxCanvasWidth = 1920;
    [SerializeField] private Vector2 SmallCanvasReferenceRes = new Vector2(1360, 768);
    [SerializeField] private Vector2 BigCanvasReferenceRes = new Vector2(1920, 1080);

    void Awake()
    {
        CanvasScaler CScaler = GetComponent<CanvasScaler>();
        if (null == CScaler) {
            Debug.LogError("Failed to get CanvasScaler component");
            return;
        }

        Canvas Canvas = GetComponent<Canvas>();
        if (null == Canvas) {
            Debug.LogError("Failed to get Canvas component");
            return;
        }

        RectTransform CanvasRect = Canvas.gameObject.GetComponent<RectTransform>();
        if (null == CanvasRect) {
            Debug.LogError("Failed to get canvas.gameObject RectTransform component");
            return;
        }

        // With the defaults, a 1280-wide canvas gets 1360x768 and a 2560-wide one gets 1920x1080.
        // A 1600-wide canvas stays at constant pixels, and so do widths of exactly 1360 or 1920,
        // because both comparisons are strict.
        if (CanvasRect.rect.width < MinCanvasWidth) {
            CScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            CScaler.referenceResolution = SmallCanvasReferenceRes;
        } else if (CanvasRect.rect.width > MaxCanvasWidth) {
            CScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            CScaler.referenceResolution = BigCanvasReferenceRes;
        } else {
            CScaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
        }
    }
}
