/*
 * Shows a rising "+N" label with an icon that faces the main camera, fades in, then fades out and
 * goes away. Each frame Update moves it up, turns it to the camera and sets its alpha from the
 * elapsed time. Once LifeTime has passed, it goes back to the pool given through SetPool, or it is
 * destroyed when no pool was given. Reset restarts the timer, so a reused instance plays again
 * from the start.
 */
using UnityEngine;

public class CargoDeliveredIndicatorController : MonoBehaviour
{
    [SerializeField]
    private GameObject Icon = null;
    [SerializeField]
    private TextMesh Text = null;

    private float CurTime = 0.0f;
    private Material IconMaterial;
    private Material TextMaterial;

    private MultipleGameObjectPool Pool = null;

    private float FlySpeed = 10.0f;
    private float LifeTime = 1.5f;
    private float FadeOutTime = 0.3f;
    private float FadeInTime = 0.3f;

    internal void Reset()
    {
        CurTime = 0.0f;
        UpdateBillboard();
    }

    internal void SetPool(MultipleGameObjectPool pool)
    {
        Pool = pool;
    }

    internal void SetValue(int value)
    {
        // Positive values get a leading plus sign and zero or negative values print unchanged, so
        // 5 gives "+5" and -3 gives "-3".
        Text.text = (value > 0 ? "+" : string.Empty) + value.ToString();
    }

    private void UpdateBillboard()
    {
        if (Camera.main == null)
        {
            Debug.LogError("No main camera");
            return;
        }

        Vector3 camera_rotation = Camera.main.transform.rotation.eulerAngles;
        // Copying the camera's rotation keeps the label's face parallel to the screen.
        transform.rotation = Quaternion.Euler(camera_rotation);
    }

    private void UpdateFade()
    {
        float alpha = 1.0f;

        // Alpha rises over the first FadeInTime seconds and falls over the last FadeOutTime
        // seconds. With the defaults, 0.15 s gives 0.5 and 1.35 s gives (1.5 - 1.35) / 0.3 = 0.5.
        // The fade-out check runs second, so it wins if the two windows overlap.
        if (CurTime < FadeInTime)
        {
            alpha = CurTime / FadeInTime;
        }

        if (CurTime > LifeTime - FadeOutTime)
        {
            alpha = (LifeTime - CurTime) / FadeOutTime;
        }

        // After LifeTime the fade-out value turns negative, so it is clamped to 0.
        alpha = Mathf.Clamp01(alpha);

        IconMaterial.color = new Color(1.0f, 1.0f, 1.0f, alpha);
        TextMaterial.color = new Color(1.0f, 1.0f, 1.0f, alpha);
    }

    void Start()
    {
        Reset();

        // Renderer.material gives this renderer its own material instance, so changing its alpha
        // leaves other objects alone. The material starts transparent until the first Update sets
        // the fade.
        IconMaterial = Icon.GetComponent<Renderer>().material;
        IconMaterial.color = GameUtil.ColorTransparent;

        TextMaterial = Text.GetComponent<Renderer>().material; 
        TextMaterial.color = GameUtil.ColorTransparent;
    }

    void Update()
    {
        CurTime += Time.deltaTime;

        // With the default FlySpeed the label rises 10 units per second, scaled by game time
        // through deltaTime.
        Vector3 delta = Vector3.up * FlySpeed * Time.deltaTime;
        transform.position += delta;

        UpdateBillboard();
        UpdateFade();

        if (CurTime > LifeTime)
        {
            if (Pool != null)
                Pool.Release(gameObject);
            else
                Destroy(gameObject);
        }
    }
}
