/*
 * Numeric helpers: constant-acceleration motion formulas, time-driven interpolators, non-repeating
 * shuffled sequences, component-wise vector operations, 2D segment intersection and
 * piecewise-linear key-frame curves. Each interpolator is used in the same order: Start, then
 * Update once per time step, then Value or ValueSmooth. Interpolator01 supplies the 0..1 progress
 * that the float, vector and provider variants pass to Lerp. ShuffledList draws through
 * ShuffledIndices, which builds its orders with Collection.GetShuffledIndexList.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

internal static class MathUtil
{
  /// <summary>
  /// GetKeyFrameValue and CheckKeyFrames both treat time gaps below this as duplicate frame times.
  /// </summary>
  internal const float FloatZeroTolerance = 0.00001f;

  /// <summary>
  /// Distance = acceleration * t² / 2 with t = speed / acceleration, which equals speed² / (2 *
  /// acceleration); speed 10 and acceleration 2 give t = 5 and a distance of 25. Zero acceleration
  /// returns float.MaxValue.
  /// </summary>
  internal static float GetAccelerationDistance(float speed, float acceleration)
  {
    if (acceleration == 0)
      return float.MaxValue;

    float timeToStop = speed / acceleration;
    return acceleration * timeToStop * timeToStop / 2;
  }

  /// <summary>
  /// Inverse of GetAccelerationDistance: distance 25 and deceleration 2 give a speed of 10.
  /// </summary>
  internal static float GetMaxSpeedToStop(float distance, float deceleration)
  {
    return GetSpeed(distance, deceleration);
  }

  /// <summary>
  /// Speed = acceleration * sqrt(2 * distance / acceleration), which equals sqrt(2 * acceleration *
  /// distance); distance 25 and acceleration 2 give t = 5 and a speed of 10.
  /// </summary>
  internal static float GetSpeed(float distance, float acceleration)
  {
    float t = Mathf.Sqrt(2 * distance / acceleration);
    return acceleration * t;
  }

  internal static class Interpolation
  {
    /// <summary>
    /// Time-driven progress from 0 to 1, embedded by the other interpolators.
    /// </summary>
    internal struct Interpolator01
    {
      /// <summary>
      /// Floor for InterpolationTime, so the division in Update never divides by zero.
      /// </summary>
      private const float MinInterpolationTime = 0.0001f;

      /// <summary>
      /// Starts already finished and holding value until Start is called.
      /// </summary>
      internal Interpolator01(float value)
      {
        CurrentTime = MinInterpolationTime;
        InterpolationTime = MinInterpolationTime;
        Value = value;
      }

      internal void Reset(float value)
      {
        CurrentTime = MinInterpolationTime;
        InterpolationTime = MinInterpolationTime;
        Value = value;
      }

      internal float CurrentTime { get; private set; }      // current time of interpolation
      internal float Value { get; private set; }
      /// <summary>
      /// Half-cosine ease: 0, 0.5 and 1 map to themselves, with zero slope at both ends.
      /// </summary>
      internal float ValueSmooth { get { return (Mathf.Cos(Mathf.PI * (Value - 1)) + 1f) / 2f; } private set { } }

      internal float InterpolationTime { get; private set; }               // interpolation time;
      internal bool IsOver { get { return CurrentTime >= InterpolationTime; } private set { } }

      internal void Start(float interpolationTime)
      {
        Value = 0;
        CurrentTime = 0;
        InterpolationTime = Mathf.Max(MinInterpolationTime, interpolationTime);
      }

      /// <summary>
      /// Snaps to exactly 1 at the end. Example: after Start(2), one Update(0.5) gives 0.25, and
      /// the fourth such update reaches 1 and sets IsOver.
      /// </summary>
      internal void Update(float delta)
      {
        CurrentTime += delta;
        if (IsOver)
        {
          CurrentTime = InterpolationTime;
          Value = 1;
        }
        else
        {
          Value = Mathf.Clamp01(CurrentTime / InterpolationTime);
        }
      }
    }

    /// <summary>
    /// Blends two fixed vectors. Before Start the default progress already reports IsOver with
    /// factor 0, so Value returns StartValue.
    /// </summary>
    internal struct InterpolatorVector3
    {
      private Interpolator01 Interpolator;

      internal Vector3 StartValue { get; private set; }
      internal Vector3 FinishValue { get; private set; }
      internal bool IsOver { get { return Interpolator.IsOver; } private set { } }

      internal Vector3 Value { get { return Lerp(StartValue, FinishValue, Interpolator.Value); } private set { } }
      internal Vector3 ValueSmooth { get { return Lerp(StartValue, FinishValue, Interpolator.ValueSmooth); } private set { } } 

      internal void Start(Vector3 startValue, Vector3 finishValue, float time)
      {
        StartValue = startValue;
        FinishValue = finishValue;
        Interpolator.Start(time);
      }

      internal void Update(float delta)
      {
        Interpolator.Update(delta);
      }
    }
    
    internal struct InterpolatorFloat
    {
      private Interpolator01 Interpolator;

      /// <summary>
      /// Both endpoints equal value and the progress is 1, so the interpolator starts finished at
      /// value.
      /// </summary>
      internal InterpolatorFloat(float value)
      {
        StartValue = value;
        FinishValue = value;
        Interpolator = new Interpolator01(1);
      }

      internal void Reset(float value)
      {
        StartValue = value;
        FinishValue = value;
        Interpolator.Reset(1);
      }

      internal float StartValue { get; private set; }
      internal float FinishValue { get; private set; }
      internal bool IsOver { get { return Interpolator.IsOver; } private set { }  }

      internal float Value { get { return Mathf.Lerp(StartValue, FinishValue, Interpolator.Value); } private set { } }
      internal float ValueSmooth { get { return Mathf.Lerp(StartValue, FinishValue, Interpolator.ValueSmooth); } private set { } }

      /// <summary>
      /// Example: Start(10, 20, 1) followed by Update(0.25) gives Value 12.5 and ValueSmooth about
      /// 11.46.
      /// </summary>
      internal void Start(float startValue, float finishValue, float time)
      {
        StartValue = startValue;
        FinishValue = finishValue;
        Interpolator.Start(time);
      }

      internal void Update(float delta)
      {
        Interpolator.Update(delta);
      }
    }

    /// <summary>
    /// Endpoint source that is queried again on every read, so a blend can follow a moving target;
    /// Stop freezes live sources at their current position.
    /// </summary>
    internal abstract class Position3Provider
    {
      internal abstract Vector3 GetPosition();
      internal abstract void Stop();
    }

    internal class Position3ProviderVector3 : Position3Provider
    {
      private Vector3 Position;

      internal Position3ProviderVector3(Vector3 position)
      {
        Position = position;  
      }

      internal override Vector3 GetPosition()
      {
        return Position;
      }

      internal override void Stop()
      {
        
      }
    }

    /// <summary>
    /// Calls GetHeightConstraintPosition on each read, so the result follows the controller's
    /// current state.
    /// </summary>
    internal class Position3ProviderVector3HeightConstraint : Position3Provider
    {
      private Vector3 Position;
      private CameraController Controller;
      private float DestHeight;

      internal Position3ProviderVector3HeightConstraint(Vector3 position, CameraController controller, float destHeight)
      {
        Position = position;
        Controller = controller;
        DestHeight = destHeight;
      }

      internal override Vector3 GetPosition()
      {
        return Controller.GetHeightConstraintPosition(Position, DestHeight);
      }

      internal override void Stop()
      {

      }
    }

    /// <summary>
    /// Tracks the train's centre of mass until Stop stores that position and drops the train. If
    /// built with a null train, it returns the zero vector.
    /// </summary>
    internal class Position3ProviderTrain : Position3Provider
    {
      private Train Train;
      private Vector3 Position;

      internal Position3ProviderTrain(Train train)
      {
        Train = train;
      }

      internal override Vector3 GetPosition()
      {
        if(Train != null)
          return Train.GetCenterOfMass();

        return Position;
      }

      /// <summary>
      /// Needs a train to still be held, since it reads Train before clearing it.
      /// </summary>
      internal override void Stop()
      {
        Position = Train.GetCenterOfMass();
        Train = null;
      }
    }

    /// <summary>
    /// Same as Position3ProviderTrain, except the centre of mass is passed through the controller's
    /// height constraint.
    /// </summary>
    internal class Position3ProviderTrainHeightConstraint : Position3Provider
    {
      private Train Train;
      private Vector3 Position;
      private CameraController Controller;
      private float DestHeight;

      internal Position3ProviderTrainHeightConstraint(Train train, CameraController controller, float destHeight)
      {
        Train = train;
        Controller = controller;
        DestHeight = destHeight;
      }

      internal override Vector3 GetPosition()
      {
        if (Train != null)
          return Controller.GetHeightConstraintPosition(Train.GetCenterOfMass(), DestHeight);

        return Position;
      }

      internal override void Stop()
      {
        Position = Controller.GetHeightConstraintPosition(Train.GetCenterOfMass(), DestHeight);
        Train = null;
      }
    }

    /// <summary>
    /// Like InterpolatorVector3, but both endpoints are re-queried from their providers on every
    /// read, so either end may move during the blend. Start must be called before any read.
    /// </summary>
    internal class Interpolator3Provider
    {
      private Interpolator01 Interpolator;

      internal Vector3 StartValue { get { return StartPosition.GetPosition(); } private set { } }
      internal Vector3 FinishValue { get { return FinishPosition.GetPosition(); } private set { } }
      internal bool IsOver { get { return Interpolator.IsOver; } private set { } }

      internal Vector3 Value { get { return Lerp(StartValue, FinishValue, Interpolator.Value); } private set { } }
      internal Vector3 ValueSmooth { get { return Lerp(StartValue, FinishValue, Interpolator.ValueSmooth); } private set { } }

      private Position3Provider StartPosition;
      private Position3Provider FinishPosition;

      internal void Start(Position3Provider startPosition, Position3Provider finishPosition, float time)
      {
        StartPosition = startPosition;
        FinishPosition = finishPosition;

        Interpolator.Start(time);
      }

      internal void Update(float delta)
      {
        Interpolator.Update(delta);
      }
    }


    internal static float SmoothValue01(float value)
    {
      return (Mathf.Cos(Mathf.PI * (value - 1)) + 1f) / 2f;
    }

    /// <summary>
    /// Ping-pong ease: even integer parts rise from 0 to 1 and odd ones fall back; 2.25 gives about
    /// 0.146 and 1.25 about 0.854. The cast truncates toward zero, so -0.25 yields 0.
    /// </summary>
    internal static float SmoothValue(float value)
    {
      int period = (int)value;
      float val = Mathf.Clamp01(value - period);

      if (period % 2 == 0)
      {
        return SmoothValue01(val);
      }
      else
      {
        return SmoothValue01(1f - val);
      }
    }

    /// <summary>
    /// Stores Value rather than computing it, and accepts a zero duration: that run is IsOver at
    /// once and jumps to FinishValue on the next Update.
    /// </summary>
    internal class LinearInterpolator
    {
      internal float StartValue { get; private set; }
      internal float FinishValue { get; private set; }
      internal bool IsOver { get { return CurrentTime >= InterpolationTime; } private set {  } }
      internal float InterpolationTime { get; private set; }
      internal float CurrentTime { get; private set; }

      internal float Value { get; private set; }
      /// <summary>
      /// A zero duration reports 1, since nothing remains to interpolate.
      /// </summary>
      internal float InterpolationFactor { get {
          if(InterpolationTime == 0)
            return 1; 
          return Mathf.Clamp01(CurrentTime / InterpolationTime);
        } private set { } }

      /// <summary>
      /// Zero duration leaves IsOver already true.
      /// </summary>
      internal void Reset(float value)
      {
        FinishValue = value;
        StartValue = value;
        Value = value;

        InterpolationTime = 0;
        CurrentTime = 0;
      }

      internal void Start(float startValue, float finishValue, float interpolationTime)
      {
        StartValue = startValue;
        FinishValue = finishValue;
        InterpolationTime = interpolationTime;

        CurrentTime = 0;
        Value = StartValue;
      }

      /// <summary>
      /// Retargets from the current Value, so a running blend changes destination without a jump.
      /// </summary>
      internal void Start(float finishValue, float interpolationTime)
      {
        Start(Value, finishValue, interpolationTime);
      }

      /// <summary>
      /// Replays the last run with the same endpoints and duration.
      /// </summary>
      internal void Restart()
      {
        CurrentTime = 0;
        Value = StartValue;
      }

      /// <summary>
      /// With zero duration and a non-negative step the IsOver branch runs, so the division only
      /// sees a positive time. Start(0, 10, 2) followed by Update(0.5) gives 2.5.
      /// </summary>
      internal void Update(float deltaTime)
      {
        CurrentTime += deltaTime;
        if (IsOver)
        {
          CurrentTime = InterpolationTime;
          Value = FinishValue;
        }
        else
        {
          float factor = CurrentTime / InterpolationTime;
          Value = Mathf.Lerp(StartValue, FinishValue, factor);
        }
      }
    }
  }


  internal static System.Random Random = new System.Random();

  internal static class Collection
  {
    internal static float Summ(params float[] values)
    {
      if (values.Length == 0)
      {
        Debug.LogError("Values array is empty");
        return 0;
      }

      float summ = 0;
      foreach (var v in values)
      {
        summ += v;
      }

      return summ;
    }

    /// <summary>
    /// Works in place: [0.2, 3] with a minimum of 1 becomes [1, 3].
    /// </summary>
    internal static void CheckMin(float[] values, float minValue)
    {
      for (int i = 0; i != values.Length; ++i)
      {
        values[i] = Mathf.Max(minValue, values[i]);
      }
    }

    /// <summary>
    /// Returns a new array with the same proportions summing to resultSumm: 10 and [1, 3] give a
    /// factor of 2.5 and the result [2.5, 7.5].
    /// </summary>
    internal static float[] ScaleElementSumm(float resultSumm, params float[] array)
    {
      if (array.Length == 0)
      {
        Debug.LogError("Array is empty");
        return null;
      }

      float arraySumm = 0;
      foreach (var v in array)
      {
        arraySumm += v;
      }

      float scaleFactor = resultSumm / arraySumm;
      float[] res = new float[array.Length];
      for (int i = 0; i != res.Length; ++i)
      {
        res[i] = array[i] * scaleFactor;
      }

      return res;
    }

    /// <summary>
    /// Builds 0..listSize-1 in ascending order, then hands the list to Algorithms.Shuffle.
    /// </summary>
    internal static List<int> GetShuffledIndexList(int listSize)
    {
      if (listSize <= 0)
      {
        Debug.LogError("List size is incorrect: " + listSize);
        return null;
      }

      List<int> sortedList = new List<int>();
      for (int i = 0; i < listSize; ++i)
      {
        sortedList.Add(i);
      }

      Algorithms.Shuffle(sortedList);

      return sortedList;
    }
  }


  // I need it to generate random sequence without repeating elements in a row
  // List has to be at least 2 elements long
  internal class ShuffledIndices
  {
    /// <summary>
    /// Indices 0..Count-1, reshuffled each time Next wraps around.
    /// </summary>
    private List<int> IndexArray;

    private int NextIndex;

    internal ShuffledIndices(int collectionSize)
    { 
      Reset(collectionSize);
    }

    internal int Count { get { return IndexArray != null ? IndexArray.Count : 0; } }

    /// <summary>
    /// Clamping the size to 1 keeps IndexArray non-null.
    /// </summary>
    internal void Reset(int collectionSize)
    {
      if (collectionSize < 1)
      {
        Debug.LogError("Collection size must be at least 1. Now: " + collectionSize);
        collectionSize = 1;
      }

      IndexArray = Collection.GetShuffledIndexList(collectionSize);
      NextIndex = 0;
    }

    /// <summary>
    /// On wrap, if the reshuffled first index equals the one just returned, the first and last
    /// entries swap. Example: size 3 returns 2, 0, 1, and a reshuffle to [1, 2, 0] becomes [0, 2,
    /// 1]. Size 1 always returns 0.
    /// </summary>
    internal int Next()
    {
      int res = IndexArray[NextIndex];
      NextIndex++;
      if (NextIndex >= IndexArray.Count)
      {
        NextIndex = 0;
        Algorithms.Shuffle(IndexArray);

        // we need to check if next element will be the same as the last. 
        if (res == IndexArray[NextIndex])
        {
          // swap with the last
          int tmp = IndexArray[0];
          IndexArray[0] = IndexArray[IndexArray.Count - 1];
          IndexArray[IndexArray.Count - 1] = tmp;
        }
      }

      return res;
    }
  }

  /// <summary>
  /// Draws items in an order from ShuffledIndices, which is kept the same size as the list.
  /// </summary>
  internal class ShuffledList<T>
  {
    private ShuffledIndices ShuffledIndices;
    private List<T> List = new List<T>();

    internal ShuffledList(T[] arr)
    {
      List.AddRange(arr);

      Reshuffle();
    }

    private void Reshuffle()
    {
      ShuffledIndices = new ShuffledIndices(List.Count);
    }

    /// <summary>
    /// Without reshuffle the order is still rebuilt on the next call to Next, because the counts
    /// then differ.
    /// </summary>
    internal void Add(T element, bool reshuffle)
    {
      List.Add(element);

      if (reshuffle)
      {
        Reshuffle();
      }
    }

    /// <summary>
    /// Needs at least one item to index.
    /// </summary>
    internal T Next()
    {
      if(ShuffledIndices.Count != List.Count)
        Reshuffle();

      return List[ShuffledIndices.Next()];
    }
  }

  internal static class Rand
  {
    /// <summary>
    /// NextDouble lies in [0, 1), so start can occur but finish, apart from rounding, cannot.
    /// Bounds 2 and 6 with a draw of 0.5 give 4.
    /// </summary>
    internal static float Next(float start, float finish)
    {
      float rand = (float)Random.NextDouble();

      return start + rand * (finish - start);
    }
  }

  internal static Vector3 Clamp(Vector3 value, Vector3 min, Vector3 max)
  {
    Vector3 result;
    result.x = Mathf.Clamp(value.x, min.x, max.x);
    result.y = Mathf.Clamp(value.y, min.y, max.y);
    result.z = Mathf.Clamp(value.z, min.z, max.z);
    return result;
  }

  /// <summary>
  /// Mathf.Lerp clamps factor to 0..1, so a factor outside that range gives one of the endpoints.
  /// </summary>
  internal static Vector3 Lerp(Vector3 from, Vector3 to, float factor)
  {
    Vector3 result;
    result.x = Mathf.Lerp(from.x, to.x, factor);
    result.y = Mathf.Lerp(from.y, to.y, factor);
    result.z = Mathf.Lerp(from.z, to.z, factor);
    return result;
  }

  internal static Vector3 Min(Vector3 v1, Vector3 v2)
  {
    return new Vector3(Mathf.Min(v1.x, v2.x), Mathf.Min(v1.y, v2.y), Mathf.Min(v1.z, v2.z));
  }

  /// <summary>
  /// Works per component, so the result may match no single input: (1, 5, 0) and (3, 2, 0) give (1,
  /// 2, 0).
  /// </summary>
  internal static Vector3 Min(params Vector3[] values)
  {
    if (values.Length == 0)
    {
      Debug.LogError("Values array is empty");
      return Vector3.zero;
    }

    if (values.Length == 1)
    {
      return values[0];
    }

    Vector3 res = values[0];
    for (int i = 1; i < values.Length; ++i)
    {
      res = Min(res, values[i]);
    }

    return res;
  }

  internal static Vector3 Max(Vector3 v1, Vector3 v2)
  {
    return new Vector3(Mathf.Max(v1.x, v2.x), Mathf.Max(v1.y, v2.y), Mathf.Max(v1.z, v2.z));
  }

  /// <summary>
  /// Works per component: (1, 5, 0) and (3, 2, 0) give (3, 5, 0).
  /// </summary>
  internal static Vector3 Max(params Vector3[] values)
  {
    if (values.Length == 0)
    {
      Debug.LogError("Values array is empty");
      return Vector3.zero;
    }

    if (values.Length == 1)
    {
      return values[0];
    }

    Vector3 res = values[0];
    for (int i = 1; i < values.Length; ++i)
    {
      res = Max(res, values[i]);
    }

    return res;
  }

  /// <summary>
  /// Orders the two values, so MinMax(5, 2) has Min 2 and Max 5.
  /// </summary>
  internal class MinMax
  {
    internal MinMax(int v1, int v2)
    {
      Min = Mathf.Min(v1, v2);
      Max = Mathf.Max(v1, v2);
    }

    internal int Min { get; private set; }
    internal int Max { get; private set; }

    internal void Reset(int v1, int v2)
    {
      Min = Mathf.Min(v1, v2);
      Max = Mathf.Max(v1, v2);
    }
  }

  /// <summary>
  /// Holds references, so a later Reset on either MinMax changes this box too.
  /// </summary>
  internal class BoundingBox2
  {
    internal MinMax X;
    internal MinMax Y;

    internal BoundingBox2(MinMax x, MinMax y)
    {
      X = x;
      Y = y;
    }
  }

  /// <summary>
  /// Each line is written as a x + b y + d = 0 with normal (-dir.y, dir.x), and the sign of an
  /// endpoint's value tells which side of the line it is on. Both products must be negative, so
  /// touching endpoints or collinear segments return false and leave out_intersection untouched.
  /// </summary>
  internal static bool Intersection(Vector2 start1, Vector2 end1, Vector2 start2, Vector2 end2, ref Vector2 out_intersection)
  {
    Vector2 dir1 = end1 - start1;
    Vector2 dir2 = end2 - start2;

    //считаем уравнения прямых проходящих через отрезки
    float a1 = -dir1.y;
    float b1 = dir1.x;
    float d1 = -(a1 * start1.x + b1 * start1.y);

    float a2 = -dir2.y;
    float b2 = dir2.x;
    float d2 = -(a2 * start2.x + b2 * start2.y);

    //подставляем концы отрезков, для выяснения в каких полуплоскотях они
    float seg1_line2_start = a2 * start1.x + b2 * start1.y + d2;
    float seg1_line2_end = a2 * end1.x + b2 * end1.y + d2;

    float seg2_line1_start = a1 * start2.x + b1 * start2.y + d1;
    float seg2_line1_end = a1 * end2.x + b1 * end2.y + d1;

    //если концы одного отрезка имеют один знак, значит он в одной полуплоскости и пересечения нет.
    if (seg1_line2_start * seg1_line2_end >= 0 || seg2_line1_start * seg2_line1_end >= 0) return false;

    // u is where the line-2 value, which changes linearly along segment 1, reaches zero. Example:
    // (0,0)-(2,0) against (1,-1)-(1,1) gives values 2 and -2, so u = 0.5 and the point is (1, 0).
    float u = seg1_line2_start / (seg1_line2_start - seg1_line2_end);
    out_intersection = start1 + u * dir1;

    return true;
  }

  internal static bool IsNear(Vector2 point1, Vector2 point2, float checkDist)
  {
    return (point1 - point2).magnitude <= checkDist;
  }

  /// <summary>
  /// True when either point is within checkDist of center, inclusive.
  /// </summary>
  internal static bool IsNear(Vector2 center, Vector2 point1, Vector2 point2, float checkDist)
  {
    return (point1 - center).magnitude <= checkDist || (point2 - center).magnitude <= checkDist;
  }

  /// <summary>
  /// Keeps x and z, so (3, 7, 4) becomes (3, 4).
  /// </summary>
  internal static Vector2 ConvertToVector2(Vector3 v)
  {
    return new Vector2(v.x, v.z);
  }

  /// <summary>
  /// Interpolates linearly between ascending frame times and holds the end values outside them; a
  /// gap below FloatZeroTolerance returns the later frame's value. Frames (0, 10) and (2, 20) at
  /// time 0.5 give 12.5.
  /// </summary>
  internal static float GetKeyFrameValue(Vector2[] keyFrames, float time)
  {
    if (keyFrames.Length == 0)
    {
      return 0;
    }
    else if (keyFrames.Length == 1)
    {
      return keyFrames[0].y;
    }

    if (keyFrames[0].x >= time)
    {
      return keyFrames[0].y;
    }

    for (int i = 1; i < keyFrames.Length; ++i)
    {
      if (time <= keyFrames[i].x)
      {
        float timeDiff = keyFrames[i].x - keyFrames[i - 1].x;
        if (Mathf.Abs(timeDiff) < FloatZeroTolerance)
          return keyFrames[i].y;

        float progress = (time - keyFrames[i - 1].x) / timeDiff;
        return Mathf.Lerp(keyFrames[i - 1].y, keyFrames[i].y, progress);
      }
    }

    return keyFrames[keyFrames.Length - 1].y;
  }

  internal static string KeyFrameToString(Vector2 kf)
  {
    return "Time: " + kf.x + ", value: " + kf.y;
  }

  /// <summary>
  /// Logs every bad pair instead of stopping at the first one.
  /// </summary>
  internal static bool CheckKeyFrames(Vector2[] keyFrames)
  {
    if (keyFrames == null || keyFrames.Length == 0)
    {
      Debug.LogError("Key frames array is empty");
      return false;
    }
    else if (keyFrames.Length == 1)
    {
      return true;
    }

    bool ret = true;
    for (int i = 1; i < keyFrames.Length; ++i)
    {
      var diff = keyFrames[i].x - keyFrames[i - 1].x;
      if (diff < 0)
      {
        Debug.LogError("Time in key frame " + (i - 1) + " is greater then time in frame " + i);
        ret = false;
      }
      else if (diff < FloatZeroTolerance)
      {
        Debug.LogError("Difference between two frames " + (i - 1) + " and " + i + " is too small. Currend difference = " + diff + " Must be at least: " + FloatZeroTolerance);
        ret = false;
      }
    }

    return ret;
  }

  /// <summary>
  /// Delta must be positive for the loop to end, and endTime is included only if the accumulated
  /// float reaches it exactly or stays below it; 0 to 1 by 0.5 samples 0, 0.5 and 1.
  /// </summary>
  internal static List<Vector2> GetKeyFrameValues(Vector2[] keyFrames, float startTime, float endTime, float delta)
  {
    float time = startTime;
    List<Vector2> ret = new List<Vector2>();

    while (time <= endTime)
    {
      ret.Add(new Vector2(time, GetKeyFrameValue(keyFrames, time)));
      time += delta;
    }

    return ret;
  }

  /// <summary>
  /// The mean is recomputed from all stored samples on each Get.
  /// </summary>
  internal class AverageFloat
  {
    internal List<float> Values = new List<float>();

    internal void Add(float value)
    {
      Values.Add(value);
    }

    internal float Get()
    {
      if (Values.Count == 0)
        return 0.0f;
      
      float summ = 0.0f;
      foreach (float val in Values)
      {
        summ += val;
      }

      return summ / Values.Count;
    }
  }
}
