using UnityEngine;

internal static class SplineUtil
{

  /// <summary>
  /// Catmull-Rom point between p1 (t = 0) and p2 (t = 1). p0 and p3 only shape the tangents. The
  /// points are passed by ref but not modified.
  /// </summary>
  internal static Vector3 GetCatmullRomPosition(float t, ref Vector3 p0, ref Vector3 p1, ref Vector3 p2, ref Vector3 p3)
  {
    // Basically, a catmull rom spline consists of two very similar functions, each made up of several utility computations on the controll points.

    Vector3 a = 2f * p1;
    Vector3 b = p2 - p0;
    Vector3 c = 2f * p0 - 5f * p1 + 4f * p2 - p3;
    Vector3 d = -p0 + 3f * p1 - 3f * p2 + p3;
    Vector3 pos = 0.5f * (a + (b * t) + (c * t * t) + (d * t * t * t));

    return pos;
  }

  internal static Vector2 GetCatmullRomPosition(float t, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
  {
    // Basically, a catmull rom spline consists of two very similar functions, each made up of several utility computations on the controll points.

    Vector2 a = 2f * p1;
    Vector2 b = p2 - p0;
    Vector2 c = 2f * p0 - 5f * p1 + 4f * p2 - p3;
    Vector2 d = -p0 + 3f * p1 - 3f * p2 + p3;
    Vector2 pos = 0.5f * (a + (b * t) + (c * t * t) + (d * t * t * t));

    return pos;
  }
}
