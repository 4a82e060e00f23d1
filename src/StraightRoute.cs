/*
 * Implements a route that is an unbounded straight line from an origin along a direction, with no
 * grid points and no stations.
 */
using System;
using UnityEngine;

internal class StraightRoute : IRoute
{
    private Vector2 mOrigin = Vector2.zero;
    private Vector2 mDirection = Vector2.left;

    internal StraightRoute(Vector2 origin, Vector2 direction, int index)
        : base(index)
    {
        mOrigin = origin;
        mDirection = direction;
    }

    internal void SetOrigin(Vector2 origin)
    {
        mOrigin = origin;
    }

    internal void SetDirection(Vector2 direction)
    {
        mDirection = direction;
    }

    /// <summary>
    /// Returning float.MaxValue keeps the base class's wrap-around arithmetic from folding ordinary
    /// positions.
    /// </summary>
    internal override float GetLength()
    {
        return float.MaxValue;
    }

    /// <summary>
    /// The direction is used as given, not normalised: with origin (0,0) and direction (2,0),
    /// position 3 maps to (6,0).
    /// </summary>
    internal override Vector2 GetPosition(float routePos)
    {
        return mOrigin + mDirection * routePos;
    }
    internal override PathGrid.Point GetPoint(int index)
    {
        return null;
    }

    /// <summary>
    /// With zero point distances, Build finds no stations, and both station searches return
    /// float.MaxValue.
    /// </summary>
    internal override int GetNumPointDistances()
    {
        return 0;
    }

    internal override float GetPointDistance(int index)
    {
        return 0.0f;
    }

    internal override Vector3 GetStartPosition()
    {
        return new Vector3(mOrigin.x, 0, mOrigin.y);
    }

    internal override float GetDistanceToStation(float position, out PathGrid.Point station, bool seekOnlyActive)
    {
        station = null;
        return float.MaxValue;
    }

    internal override float GetDistanceToStation(Train.Type trainType, float position, out PathGrid.Point station, bool seekOnlyActive)
    {
        station = null;
        return float.MaxValue;
    }

}
