/*
 * Scrolls this object's renderer texture at a steady rate per second, keeping each offset
 * component within 0 to 1.
 */
using UnityEngine;

public class TextureDynamicOffset : MonoBehaviour
{
    Renderer mRenderer;

    Vector2 mOffset = new Vector2(0f, 0f);

    [SerializeField]
    Vector2 mOffsetSpeed = new Vector2(1f, 1f);

    void Start()
    {
        mRenderer = gameObject.GetComponent<Renderer>();
    }

    void Update()
    {
        // Unscaled time keeps the scroll moving while the time scale is zero.
        mOffset.x += mOffsetSpeed.x * Time.unscaledDeltaTime;
        mOffset.y += mOffsetSpeed.y * Time.unscaledDeltaTime;

        //Avoid overflow of the mOffset variable (increases over time)
        mOffset.x -= Mathf.Floor(mOffset.x);
        mOffset.y -= Mathf.Floor(mOffset.y);

        mRenderer.material.mainTextureOffset = mOffset;
    }
}
