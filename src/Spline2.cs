/*
 * Shared contract for 2D curves: add points, then query position, direction and length by position
 * along the curve.
 */
using UnityEngine;

public abstract class Spline2
{
    public abstract void AddPoint(Vector2 point);
    public abstract int GetNumPoints();
    public abstract float GetLength();
    public abstract Vector2 GetPosition(float splinePos);
    public abstract Vector2 GetDirection(float splinePos, float dirOffset);
}
