/*
 * Shows the cost of track being built as text that faces the main camera and turns red when the
 * price cannot be paid. The text stays in place until Release is called. From then on it rises on
 * unscaled time, fades out over the last FadeOutTime seconds of LifeTime and then destroys itself.
 */
using UnityEngine;

public class RailwayBuilderPriceIndicatorController : MonoBehaviour
{
    /// <summary>
    /// The orange is given as 0–255 channel values divided down to Unity's 0–1 range.
    /// </summary>
    static Color AffordableColor = new Color(236.0f / 255.0f, 119.0f / 255.0f, 50.0f / 255.0f);
    static Color UnaffordableColor = Color.red;

    [SerializeField]
    private TextMesh PriceText = null;

    private bool Released = false;
    private float CurrentTime = 0.0f;

    [SerializeField]
    private float LifeTime = 1.0f;
    [SerializeField]
    private float FadeOutTime = 0.4f;
    [SerializeField]
    private float FlySpeed = 12.0f;

    private bool PriceAffordable = true;


    internal void SetValue(int value)
    {
        // A price of zero shows no text at all.
        if (value == 0)
            PriceText.text = string.Empty;
        else
            PriceText.text = value.ToString();
    }

    internal void SetPriceAffordable(bool affordable)
    {
        // Only a change of state touches the colour, so repeated calls with the same value do
        // nothing.
        if (PriceAffordable != affordable)
        {
            PriceAffordable = affordable;

            if (PriceAffordable)
                PriceText.color = AffordableColor;
            else
                PriceText.color = UnaffordableColor;
        }
    }

    internal void Release()
    {
        Released = true;
    }

    private void UpdateBillboard()
    {
        if (Camera.main == null)
        {
            Debug.LogError("No main camera");
            return;
        }

        Vector3 camera_rotation = Camera.main.transform.rotation.eulerAngles;
        // The text is turned to match the camera every frame, also before release.
        transform.localRotation = Quaternion.Euler(camera_rotation);
    }

    void Update()
    {
        if (Released)
        {
            CurrentTime += Time.unscaledDeltaTime;

            // With LifeTime 1 and FadeOutTime 0.4 the fade starts at 0.6 s, and at 0.8 s alpha is
            // (1 - 0.8) / 0.4 = 0.5. The fade is built on AffordableColor, whatever colour was
            // shown before.
            if (CurrentTime > LifeTime - FadeOutTime)
            {
                float alpha = (LifeTime - CurrentTime) / FadeOutTime;
                alpha = Mathf.Clamp01(alpha);

                PriceText.color = GameUtil.ColorRGBA(AffordableColor, alpha);
            }


            // Returning after Destroy skips moving and turning an object that is being removed.
            if (CurrentTime >= LifeTime)
            {
                Destroy(gameObject);
                return;
            }

            Vector3 delta = new Vector3(0, FlySpeed * Time.unscaledDeltaTime, 0);
            transform.position += delta;
        }

        UpdateBillboard();
    }

    void Awake()
    {
        // Runs when the indicator is created, before its creator sets the price. Clears the text;
        // the colour is set again after, because SetPriceAffordable does nothing when the state
        // has not changed.
        SetValue(0);
        SetPriceAffordable(true);
        PriceText.color = AffordableColor;
    }
}
