/*
 * Bobs and spins an indicator above the spot where it was placed, and restarts the motion each
 * time it is enabled.
 */
using UnityEngine;
using static MathUtil; 

public class StationPointIndicatorController : MonoBehaviour
{
    [SerializeField]
    private float YOffset = 0.0f;

    [SerializeField]
    private float RotationSpeed = 90.0f;
    [SerializeField]
    private float JumpHeight = 5.0f;
    [SerializeField]
    private float JumpSpeed = 1.5f;

    private Vector3 OriginalPosition;
    private float CurrentTime = 0.0f;

	void Awake ()
    {
        // The start point is captured once in Awake, so each frame's placement overrides any later
        // move of the object.
        OriginalPosition = gameObject.transform.position;
	}

    void OnEnable()
    {
        // Placing the indicator at once avoids one frame at the old height after it is enabled
        // again.
        CurrentTime = 0.0f;
        UpdateTransform();
    }
	
	void Update ()
    {
        CurrentTime += Time.unscaledDeltaTime;
        UpdateTransform();
    }

    void UpdateTransform()
    {
        // The height is the start height plus YOffset and the bounce.
        gameObject.transform.position = new Vector3(OriginalPosition.x, OriginalPosition.y + YOffset + Interpolation.SmoothValue(CurrentTime * JumpSpeed) * JumpHeight, OriginalPosition.z);
        gameObject.transform.rotation = Quaternion.Euler(0, CurrentTime * RotationSpeed, 0);
    }
}
