/*
 * On Start, the three scroll views are widened to ScaledWidth one at a time. Each is resized only
 * if the panel would keep more than MinSize of width, and the width each one takes is subtracted
 * before the next is checked.
 */
using UnityEngine;

public class TrainEditorPanelController : MonoBehaviour
{
    [SerializeField] GameObject LocoWagonScrollView1 = default;
    [SerializeField] GameObject LocoWagonScrollView2 = default;
    [SerializeField] GameObject LocoWagonScrollView3 = default;
    [SerializeField] int MinSize = 1200;
    [SerializeField] int ScaledWidth = 263;

    // Start is called before the first frame update
    void Start()
    {
        RectTransform rect = gameObject.GetComponent<RectTransform>();
        int unusedSpace = (int)rect.rect.width;

        unusedSpace -= TryScaleUI(unusedSpace, LocoWagonScrollView1);
        unusedSpace -= TryScaleUI(unusedSpace, LocoWagonScrollView2);
        unusedSpace -= TryScaleUI(unusedSpace, LocoWagonScrollView3);
    }

    int TryScaleUI(int unusedSpace, GameObject scrollView)
    {
        RectTransform rect = scrollView.GetComponent<RectTransform>();
        // Example: with 1800 of unused space and a view 200 wide, change is 63; since 1800 is
        // greater than 1263 the view is resized and 63 is returned. If the view is already wider
        // than ScaledWidth, change is negative.
        int change = ScaledWidth - Mathf.RoundToInt(rect.rect.width);
        if (unusedSpace > MinSize + change)
        {
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ScaledWidth);
            return change;
        }
        return 0;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
