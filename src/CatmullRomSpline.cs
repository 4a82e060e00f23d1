/*
 * Stores the control points of a closed Catmull-Rom curve and evaluates it by parameter. The
 * integer part of the parameter picks the segment that starts at that control point. The fraction
 * is passed, with four wrapped neighbouring points, to SplineUtil.GetCatmullRomPosition.
 */
using System.Collections.Generic;
using UnityEngine;

public class CatmullRomSpline : Spline2
{
    private List<Vector2> Points = new List<Vector2>();

    public override void AddPoint(Vector2 point)
    {
        Points.Add(point);
    }

    public override int GetNumPoints()
    {
        return Points.Count;
    }

    public override float GetLength()
    {
        // The parameter range equals the point count: one unit per segment, including the closing
        // one.
        return Points.Count;
    }

    public override Vector2 GetPosition(float splinePos)
    {
        if (splinePos < 0)
        {
            splinePos = 0f;
        }
        // Example: 2.3 gives segment 2 with local t 0.3, using points 1, 2, 3 and 4, each wrapped.
        int currentPos = Mathf.FloorToInt(splinePos);

        splinePos -= currentPos;

        return SplineUtil.GetCatmullRomPosition(splinePos, Points[ClampListPos(currentPos - 1)], Points[ClampListPos(currentPos)],
            Points[ClampListPos(currentPos + 1)], Points[ClampListPos(currentPos + 2)]);
    }

    public override Vector2 GetDirection(float splinePos, float dirOffset)
    {
        return (GetPosition(splinePos + dirOffset) - GetPosition(splinePos)).normalized;
    }

    private bool IsCorrect()
    {
        return Points.Count >= 4;
    }

    private int ClampListPos(int pos)
    {
        // Wraps -1 to Count-1 and Count to 0. It is correct only for pos >= -Count. An empty list
        // throws DivideByZeroException.
        return (pos + Points.Count) % Points.Count;
    }
}
