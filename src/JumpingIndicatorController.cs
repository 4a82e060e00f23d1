/*
 * Marks either a fixed world point or a moving object with an indicator that bobs up and down and
 * spins about the vertical axis. Show(Vector3) detaches the indicator and remembers the point,
 * while Show(Transform) parents it to the target. Whether the Transform field is null decides how
 * UpdateTransform places it each frame. The timer runs on unscaled time and stops while
 * Game.Paused is set, so the motion freezes then.
 */
using UnityEngine;
using static MathUtil;

public class JumpingIndicatorController : MonoBehaviour
{
    private Transform Transform = null;
    private Vector3 HighlightPosition = Vector3.zero;
    [SerializeField]
    private float YOffset = 0.0f;

    [SerializeField]
    private float RotationSpeed = 90.0f;
    [SerializeField]
    private float JumpHeight = 5.0f;
    [SerializeField]
    private float JumpSpeed = 1.5f;

    private float CurrentTime = 0.0f;
    
    internal void Show(Vector3 position)
    {
        CurrentTime = 0.0f;
        HighlightPosition = position;

        // Unparenting first makes the position below a world position, not one relative to a
        // previous target.
        gameObject.transform.parent = null;
        
        gameObject.transform.position = new Vector3(HighlightPosition.x, HighlightPosition.y + YOffset, HighlightPosition.z);
        gameObject.transform.rotation = Quaternion.identity;
        // Clearing the target switches UpdateTransform to the fixed-point branch.
        Transform = null;

        gameObject.SetActive(true);
    }

    internal void Show(Transform transform)
    {
        CurrentTime = 0.0f;
        Transform = transform;

        gameObject.transform.parent = Transform;
        // As a child it follows the target, and the offset is in the target's local space.
        gameObject.transform.localPosition = new Vector3(0.0f, YOffset, 0.0f); 
        gameObject.transform.rotation = Quaternion.identity;

        gameObject.SetActive(true);
    }

    internal void Hide()
    {
        // It is detached before it is deactivated, so it stops being a child of the former target.
        gameObject.transform.parent = null;
        Transform = null;

        gameObject.SetActive(false);
    } 

    void Update () 
    {
        if (!Game.Paused)
            CurrentTime += Time.unscaledDeltaTime; 

        UpdateTransform();
    }

    void UpdateTransform()
    {
        if (Transform != null)
        {
            // Only the local height changes here, because the parent carries the indicator along
            // with the target.
            gameObject.transform.localPosition = new Vector3(0.0f, YOffset + Interpolation.SmoothValue(CurrentTime * JumpSpeed) * JumpHeight, 0.0f);
        }
        else
        {
            // In fixed-point mode the height is the point's height plus YOffset and the bounce.
            gameObject.transform.position = new Vector3(HighlightPosition.x, HighlightPosition.y + YOffset + Interpolation.SmoothValue(CurrentTime * JumpSpeed) * JumpHeight, HighlightPosition.z);
        }

        // The rotation grows with time, so with RotationSpeed 90 it makes a quarter turn each
        // second of unpaused time.
        gameObject.transform.rotation = Quaternion.Euler(0, CurrentTime * RotationSpeed, 0);
    }
}
