/*
 * Debug helpers that write values to the Unity console. CreateLine also creates a new GameObject
 * with a LineRenderer that draws the given points shifted by an offset.
 */
using UnityEngine;

internal static class GameDebug
{
    internal static LineRenderer CreateLine(Vector3[] points, Vector3 offset)
    {
        string s = string.Empty;

        for (int k = 0; k != points.Length; ++k)
        {
            // The points are joined with ", " and no trailing separator.
            s += points[k] + (k != points.Length - 1 ? ", " : string.Empty);
        }

        Debug.Log(s);

        GameObject go = new GameObject();
        go.transform.position = Vector3.zero;
        go.transform.rotation = Quaternion.identity;

        LineRenderer line = go.AddComponent<LineRenderer>();
        line.positionCount = points.Length;
        line.startWidth = 0.5f;
        line.endWidth = 0.5f;

        int index = 0;

        foreach (Vector3 b in points)
        {
            // The offset applies only to the drawn positions, not to the logged text.
            line.SetPosition(index++, b + offset);
        }

        return line;
    }

    /// <summary>
    /// Logs the values as "[a, b, c]"; an empty call logs "[]".
    /// </summary>
    internal static void LogValues<T>(params T[] values)
    {
        string stemp = string.Empty;

        stemp += "[";

        for (int i = 0; i != values.Length; i++)
        {
            stemp += values[i].ToString();

            if (i != values.Length - 1)
            {
                stemp += ", ";
            }
        }

        stemp += "]";

        Debug.Log(stemp);
    }
}
