/*
 * Approximates a closed Catmull-Rom curve with a polyline so that positions can be looked up by
 * distance travelled instead of by the curve's parameter. Control points go into an inner
 * CatmullRomSpline. Build then samples that curve into mPoints and fills mSegmentsLength with the
 * running distance at each sample. GetPosition, GetDirection and GetLength return meaningful
 * values only after Build has run. Build also turns control-point indices into distances along the
 * polyline for the caller.
 */
using System.Collections.Generic;
using UnityEngine;

public class CatmullRomPolyLine : Spline2
{
    /// <summary>
    /// Sum of all sample-to-sample distances, set by Build; it stays zero until then.
    /// </summary>
    private float TotalLength;

    private CatmullRomSpline BaseSpline = new CatmullRomSpline();
    private List<Vector2> mPoints = new List<Vector2>();
    /// <summary>
    /// Entry i is the distance from mPoints[0] to mPoints[i], so it never decreases and has one
    /// entry per sample.
    /// </summary>
    private List<float> mSegmentsLength = new List<float>();

    public void Build(int PointsBetween, List<int> gridPointIndexList, out List<float> gridPoindDistanceList)
    {
        // With fewer than 4 control points nothing is sampled and the output list is null.
        if (BaseSpline.GetNumPoints() < 4)
        {
            gridPoindDistanceList = null;
            return;
        }

        PointsBetween = Mathf.Max(1, PointsBetween);

        // Example: PointsBetween 3 gives gridWidth 0.25, so control point i yields samples at i,
        // i+0.25, i+0.5 and i+0.75.
        float gridWidth = 1f / (PointsBetween + 1);
        // The last span runs from the last control point back to the first, because the base
        // spline wraps its indices.
        for (int i = 0; i != BaseSpline.GetNumPoints(); ++i)
        {
            float basePointPos = i;
            for (int k = 0; k <= PointsBetween; ++k)
            {
                mPoints.Add(BaseSpline.GetPosition(basePointPos + gridWidth * k));
            }
        }

        // Closing sample at parameter N, where N is the control point count; its segment index
        // wraps back to the first control point.
        mPoints.Add(BaseSpline.GetPosition(BaseSpline.GetLength()));

        // The running sum is kept in double so rounding does not build up over many samples.
        double sum = 0.0;
        // On a first Build TotalLength is still zero, so mPoints[0] gets distance zero.
        mSegmentsLength.Add(TotalLength);

        for (int i = 1; i < mPoints.Count; ++i)
        {
            sum += (mPoints[i] - mPoints[i - 1]).magnitude;
            mSegmentsLength.Add((float)sum);
        }

        TotalLength = (float)sum;

        for (int i = 0; i != gridPointIndexList.Count; ++i)
        {
            // Changes the caller's list in place. Example: with PointsBetween 3, control index 2
            // becomes 2 + 2*3 = 8, the sample taken exactly at that control point.
            gridPointIndexList[i] += gridPointIndexList[i] * PointsBetween;
        }

        gridPoindDistanceList = new List<float>();
        foreach (int index in gridPointIndexList)
        {
            // Distance along the polyline of that control point's sample.
            gridPoindDistanceList.Add(mSegmentsLength[index]);
        }
    }

    public override void AddPoint(Vector2 point)
    {
        BaseSpline.AddPoint(point);
    }

    public override Vector2 GetDirection(float splinePos, float dirOffset)
    {
        return (GetPosition(splinePos + dirOffset) - GetPosition(splinePos)).normalized;
    }

    public override float GetLength()
    {
        return TotalLength;
    }

    public override int GetNumPoints()
    {
        return mPoints.Count;
    }

    public int GetBaseSplineNumPoints()
    {
        return BaseSpline.GetNumPoints();
    }

    public override Vector2 GetPosition(float splinePos)
    {
        // Before Build, or with fewer than 5 samples, the result is the zero vector.
        if (mPoints.Count < 5)
        {
            return Vector2.zero;
        }
        // A negative position is measured back from the end; only one TotalLength is added.
        if (splinePos < 0f)
        {
            splinePos = TotalLength + splinePos;
        }
        // Positions past the end wrap by whole lengths; a position exactly equal to TotalLength is
        // kept.
        while (splinePos > TotalLength)
        {
            splinePos -= TotalLength;
        }

        // A linear scan handles the first four segments before the binary search below.
        if (splinePos < mSegmentsLength[4])
        {
            for (int i = 1; i != 5; ++i)
            {
                if (mSegmentsLength[i] > splinePos)
                {
                    Vector2 p1 = mPoints[i - 1];
                    Vector2 p2 = mPoints[i];
                    float posOnSegment = splinePos - mSegmentsLength[i - 1];
                    // Moves from p1 toward p2 by the distance left inside this segment.
                    return p1 + (p2 - p1).normalized * posOnSegment;
                }
            }
        }

        if (splinePos == 0f)
        {
            return mPoints[0];
        }
        // Binary search for a segment whose two running distances bracket splinePos; count caps
        // the number of iterations at the number of entries.
        int start = 0;
        int end = mPoints.Count - 1;

        for (int count = 0; count != mSegmentsLength.Count; ++count)
        {
            int index = start + ((end - start) / 2);

            // The search narrowed down to the first sample.
            if (index == 0)
            {
                return mPoints[0];
            }

            if (mSegmentsLength[index] < splinePos)
            {
                // splinePos lies in the segment from index to index+1.
                if (mSegmentsLength[index + 1] >= splinePos)
                {
                    Vector2 p1 = mPoints[index];
                    Vector2 p2 = mPoints[index + 1];
                    float posOnSegment = splinePos - mSegmentsLength[index];
                    return p1 + (p2 - p1).normalized * posOnSegment;
                }
                else
                {
                    start = index + 1;
                }
            }
            else
            {
                // splinePos lies in the segment just before index.
                if (mSegmentsLength[index - 1] <= splinePos)
                {
                    Vector2 p1 = mPoints[index - 1];
                    Vector2 p2 = mPoints[index];
                    float posOnSegment = splinePos - mSegmentsLength[index - 1];

                    return p1 + (p2 - p1).normalized * posOnSegment;
                }
                else
                {
                    end = index - 1;
                }
            }
        }

        // Reached only if the search runs out of iterations.
        return Vector2.zero;
    }
}
