/*
 * Simulates a train as an ordered list of wagons and locomotives that runs along a looping route
 * and reserves route points under and ahead of itself; a point it cannot reserve makes it brake.
 * The train position is a route distance at the rear of the list's first entry, and each later
 * entry sits further along, so the last entry is the front. Work goes through three reusable
 * behaviour objects swapped by SetBehaviour: moving, arriving at a station, and working a station,
 * where wagons unload, transship and load one per operation interval. EditableTrain changes the
 * same private state while a train is assembled and placed, and Statistics gathers speed,
 * distance, income and cargo figures from both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Running order is SetRoute, then Start (recomputes type, length and speed limits and takes the
/// first locks), then Update each frame; Stop releases the locks and clears the route.
/// </summary>
internal class Train
{
    internal int Index { get; private set; }
    /// <summary>
    /// The three behaviour instances are built once in the constructor and reused; mBehaviour
    /// always refers to one of them, and each switch reruns that behaviour's Init.
    /// </summary>
    private Train.Behaviour mBehaviour;
    private Train.BehaviourMoving mBehaviourMoving;
    private Train.BehaviourArrivingStation mBehaviourArrivingStation;
    private Train.BehaviourOnStation mBehaviourOnStation;
    /// <summary>
    /// Station being approached or worked, set by the moving behaviour when a station point comes
    /// in range and cleared only by Start and Stop, so it still names the last station after
    /// departure.
    /// </summary>
    private Station mNearestStation;
    /// <summary>
    /// Set to the worked station when station work finishes, so UnloadStation keeps naming that
    /// station even before the next one is found.
    /// </summary>
    private Station mPreviousStation;
    private TrainManager mTrainManager;

    private IRoute mRoute;
    private RouteManager mRouteManager;
    /// <summary>
    /// Cached by SetRoute and used for wrapping positions and lock intervals past the route end.
    /// </summary>
    private float mRouteLength = 0;

    /// <summary>
    /// These starting values apply until UpdateTrainParameters replaces them; BehaviourMoving reads
    /// mMaxSpeed and mDeceleration in its constructor, so it sees only these defaults.
    /// </summary>
    private float mMaxSpeed = 50;
    private float mAcceleration = 40; // m/s^2
    private float mDeceleration = 50; // m/s^2
    private float mSpeed = 0;

    /// <summary>
    /// Route distance of the rear of mWagons[0]; UpdateTrainPosition pulls it back by one route
    /// length once it passes the end.
    /// </summary>
    private float mTrainPosition = 0;
    internal const float mWagonOffset = 1f;
    /// <summary>
    /// Floor for mTrainLength, so even a single short wagon locks at least this much route.
    /// </summary>
    private const float mTrainMinLength = 10f;
    /// <summary>
    /// Whole train length including gaps; mWagonLength counts only non-locomotive entries and is
    /// used to aim the station check at the middle of the cargo part.
    /// </summary>
    private float mTrainLength;
    private float mWagonLength;
    /// <summary>
    /// Smallest reserved block ahead, and the window searched for a single point to lock when the
    /// train stands still or is starting.
    /// </summary>
    private const float mBlockMinLength = 45;

    /// <summary>
    /// Order matters: index 0 is the rear and the last entry is the front, read by positioning,
    /// numbering and GetFirstLocomotive.
    /// </summary>
    private List<Train.Wagon> mWagons = new List<Train.Wagon>();
    /// <summary>
    /// Indices of route points this train has locked; UnlockPoints unlocks every one and empties
    /// the list, so nothing may lock a point without recording it here.
    /// </summary>
    private List<int> mLockedPoints = new List<int>();

    private bool mActive = true;

    internal Train.Statistics TrainStatistics { get; private set; }

    internal Station UnloadStation
    {
        get
        {
            // Prefers the station left most recently, falling back to the one currently being
            // approached or worked.
            return mPreviousStation != null ? mPreviousStation : mNearestStation;
        }
    }

    internal Train.Type TrainType { get; private set; }

    /// <summary>
    /// Distance reserved ahead while moving, recomputed as the larger of the max speed and
    /// mBlockMinLength; 50 until the first recompute.
    /// </summary>
    internal float BlockLength { get; private set; }

    private Train.EditableTrain mEditableTrain;

    internal Train(RouteManager routeManager, TrainManager trainManager, int index)
    {
        // The behaviours are created after the field initialisers, so BehaviourMoving is built
        // against the default speed values.
        BlockLength = 50;
        TrainType = Train.Type.None;
        mRouteManager = routeManager;
        mTrainManager = trainManager;
        mEditableTrain = new Train.EditableTrain(this);
        Index = index;
        mBehaviourMoving = new Train.BehaviourMoving(this);
        mBehaviourArrivingStation = new Train.BehaviourArrivingStation(this);
        mBehaviourOnStation = new Train.BehaviourOnStation(this);
        SetBehaviour(mBehaviourMoving);
        TrainStatistics = new Train.Statistics();
    }

    /// <summary>
    /// Init may itself call SetBehaviour again (the arriving behaviour does when no station point
    /// exists), so the last behaviour set wins.
    /// </summary>
    private void SetBehaviour(Train.Behaviour behaviour)
    {
        mBehaviour = behaviour;
        mBehaviour.Init();
    }

    internal bool IsMoving()
    {
        // Station work counts as not moving; approach to a station still counts as moving.
        return mBehaviour == mBehaviourMoving || mBehaviour == mBehaviourArrivingStation;
    }

    internal void SetActive(bool active)
    {
        mActive = active;

        // Activation refreshes the station count for the statistics; without a route the flag is
        // still set, only an error is logged.
        if (active)
        {
            if (mRoute != null)
            {
                TrainStatistics.NumStationsOnRoute = mRoute.GetNumStations(TrainType);
            }
            else
            {
                Debug.LogError("Train is activated but route is not set.");
            }
        }
    }

    internal bool IsActive()
    {
        return mActive;
    }

    internal Train.EditableTrain GetEditableTrain()
    {
        return mEditableTrain;
    }

    /// <summary>
    /// Exposes the live list; the private setter discards any value.
    /// </summary>
    internal IEnumerable<Train.Wagon> Wagons
    {
        get
        {
            return mWagons;
        }
        private set
        {
            // Do nothing
        }
    }

    internal void Update(float delta)
    {
        // Inactive or routeless trains neither move nor collect statistics.
        if (mActive == false)
        {
            return;
        }

        if(mRoute == null)
        {
            return;
        }

        mBehaviour.Update(delta);

        // Statistics advance only on positive time steps, so a zero or negative delta leaves time
        // and distance unchanged.
        if(delta > 0f)
        {
            TrainStatistics.Update(mSpeed, delta);
        }
    }

    /// <summary>
    /// The lock result drives the speed: success accelerates, failure brakes. Example: accel 32,
    /// max 40, speed 30, delta 0.5 gives 46, clamped to 40; a failed lock with decel 40 gives 10.
    /// </summary>
    private void UpdateTrainAcceleration(float delta)
    {
        if (UpdateRoutePointLock())
        {
            mSpeed += mAcceleration * delta;
            mSpeed = Mathf.Min(mSpeed, mMaxSpeed);
        }
        else
        {
            mSpeed -= mDeceleration * delta;
            mSpeed = Mathf.Max(mSpeed, 0);
        }
    }

    private void UpdateTrainPosition(float delta)
    {
        mTrainPosition += delta * mSpeed;

        // A single subtraction, so one step must advance by less than one route length to land
        // back inside the route.
        if (mTrainPosition > mRouteLength)
        {
            mTrainPosition -= mRouteLength;
        }
    }

    private void UpdateWagonPositions()
    {
        var curPosition = mTrainPosition;

        var locomotive = GetFirstLocomotive();
        if (locomotive != null)
        {
            // The front locomotive is forced to face forward; the Rotated setter also masks the
            // flag with CanBeRotated.
            locomotive.Rotated = false;
        }

        foreach (var wagon in mWagons)
        {
            // Each wagon starts where the previous ended plus the gap; e.g. at 100 with lengths 12
            // and 15, wagons sit at 100 and 113.
            wagon.SetPosition(mRoute, curPosition);
            curPosition += wagon.mLength + mWagonOffset;
        }
    }

    internal bool CanAddWagon(Wagon w)
    {
        // An untyped train (empty, or only cargo-less entries) accepts anything.
        if (TrainType == Type.None)
        {
            return true;
        }

        // A locomotive without cargo fits any train type.
        if (w.GetLocomotive() != null && w.CargoType == Cargo.Type.None)
        {
            return true;
        }

        if (w.CargoType.TrainType == TrainType)
        {
            return true;
        }

        return false;
    }

    internal bool AddWagon(Wagon w)
    {
        // Appending recomputes only the type; length, speed and capacity wait for
        // UpdateTrainParameters.
        if (CanAddWagon(w))
        {
            mWagons.Add(w);
            UpdateTrainType();
            return true;
        }
        else
        {
            return false;
        }
    }

    internal void SetRoute(IRoute route)
    {
        // Passing null clears the route but keeps the old cached length.
        mRoute = route;

        if (mRoute != null)
        {
            mRouteLength = mRoute.GetLength();
        }
    }

    internal IRoute GetRoute()
    {
        return mRoute;
    }

    internal bool Start(float startPosition)
    {
        if (mRoute == null)
        {
            return false;
        }

        // mActive is set directly here, not through SetActive, so the station count is not
        // refreshed by Start.
        TrainStatistics.Reset();
        mActive = true;
        mNearestStation = null;
        mPreviousStation = null;
        mSpeed = 0;

        mTrainPosition = startPosition;
        UpdateTrainParameters();

        // The read-only checks run first so the usual failure leaves nothing locked; TryLock with
        // forceLock can still hold part of the body when a later lock fails, which the else branch
        // releases.
        if (CanLock(mRoute, mTrainPosition, mTrainLength) && CanLockOne(mRoute, mRoute.GetValidPosition(mTrainPosition + mTrainLength), mBlockMinLength))
        {
            if (TryLock(mTrainPosition, mTrainLength, true) && TryLockOne(mRoute.GetValidPosition(mTrainPosition + mTrainLength), mBlockMinLength))
            {
                SetBehaviour(mBehaviourMoving);

                foreach (var wagon in mWagons)
                {
                    wagon.mObject.SetActive(true);
                }

                return true;
            }
            else
            {
                UnlockPoints();
            }
        }

        return false;
    }

    /// <summary>
    /// UnlockPoints must run before mRoute is cleared, because it needs the route to find the point
    /// objects.
    /// </summary>
    internal void Stop()
    {
        TrainStatistics.Reset();
        UnlockPoints();
        mRoute = null;

        foreach (var wagon in mWagons)
        {
            wagon.mObject.SetActive(false);
        }

        mNearestStation = null;
        mPreviousStation = null;
    }

    internal float GetTrainLength()
    {
        return mTrainLength;
    }

    internal bool HasWagon(Wagon w)
    {
        foreach (var wagon in mWagons)
        {
            if (wagon == w)
            {
                return true;
            }
        }
        return false;
    }

    internal bool HasLocomotives()
    {
        foreach (var wagon in mWagons)
        {
            if (wagon.GetLocomotive() != null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when at least one non-locomotive entry exists.
    /// </summary>
    internal bool HasWagons()
    {
        foreach (var wagon in mWagons)
        {
            if (wagon.GetLocomotive() == null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// mWagonOffset is the gap between wagons, 1. Example: lengths 12 and 15 give the second wagon an
    /// offset of 13.
    /// </summary>
    internal float GetWagonOffset(Wagon w)
    {
        var offset = 0f;

        foreach (var wagon in mWagons)
        {
            if (w == wagon)
            {
                return offset;
            }
            offset += wagon.mLength + mWagonOffset;
        }

        // When w is not in the train, the sum over all entries, including a gap after the last, is
        // returned.
        return offset;
    }

    /// <summary>
    /// Numbers wagons from the front: the last entry is 1 and index 0 is Count; e.g. with 3
    /// entries, index 0 gives 3. Returns -1 when w is absent.
    /// </summary>
    internal int GetWagonNumber(Wagon w)
    {
        var number = 0;

        foreach (var wagon in mWagons)
        {
            if (wagon == w)
            {
                return mWagons.Count - number;
            }
            number++;
        }

        return -1;
    }

    /// <summary>
    /// The front entry is the last one; null when the list is empty or the front entry is a plain
    /// wagon.
    /// </summary>
    internal Train.Locomotive GetFirstLocomotive()
    {
        if (mWagons.Count > 0)
        {
            var wagon = mWagons[mWagons.Count - 1];
            return wagon.GetLocomotive();
        }
        return null;
    }

    /// <summary>
    /// Returns the entry whose running length first exceeds the offset, counting each gap with the
    /// following wagon. Example: lengths 12 and 15 give 5 -&gt; first, 12.5 -&gt; second (ends at
    /// 28); offsets past 28 give the last entry.
    /// </summary>
    internal Train.Wagon GetWagon(float wagonOffset)
    {
        if (mWagons.Count == 0)
        {
            return null;
        }

        float wagonDistance = 0f;

        foreach (var wagon in mWagons)
        {
            if (wagonDistance > 0)
            {
                wagonDistance += mWagonOffset;
            }
            wagonDistance += wagon.mLength;
            if (wagonOffset < wagonDistance)
            {
                return wagon;
            }
        }

        return mWagons[mWagons.Count - 1];
    }

    internal int GetNumWagons()
    {
        var numWagons = 0;
        foreach (var wagon in mWagons)
        {
            if (wagon.GetLocomotive() == null)
            {
                numWagons++;
            }
        }

        return numWagons;
    }

    /// <summary>
    /// Every entry that is not a plain wagon is a locomotive, so the difference is exact.
    /// </summary>
    internal int GetNumLocomotives()
    {
        return mWagons.Count - GetNumWagons();
    }

    internal int GetNumLocoWagons()
    {
        return mWagons.Count;
    }

    internal Train.Wagon GetWagonAt(int index)
    {
        if(index < 0 || index >= mWagons.Count)
        {
            return null;
        }
        return mWagons[index];
    }

    internal bool IsEmpty()
    {
        return mWagons.Count == 0;
    }

    /// <summary>
    /// Called after every change to the wagon list so type, length, speed limits and capacity agree
    /// with it.
    /// </summary>
    private void UpdateTrainParameters()
    {
        UpdateTrainType();
        UpdateTrainLength();
        UpdateSpeedParameters();
        UpdateTrainCargoCapacityParameters();
    }

    private void UpdateTrainType()
    {
        // Takes the first entry whose cargo maps to a train type other than None; entries before
        // it are skipped.
        TrainType = Train.Type.None;

        foreach (var wagon in mWagons)
        {
            if (wagon.CargoType.TrainType != TrainType)
            {
                TrainType = wagon.CargoType.TrainType;
                return;
            }
        }
    }

    /// <summary>
    /// Example: wagons 12 and 15 plus a locomotive of 20 give a train length of 12+1+15+1+20=49 and
    /// a wagon length of 12+1+15=28.
    /// </summary>
    private void UpdateTrainLength()
    {
        mTrainLength = 0f;
        mWagonLength = 0f;

        foreach (var wagon in mWagons)
        {
            if (mTrainLength > 0)
            {
                mTrainLength += mWagonOffset;
            }
            mTrainLength += wagon.mLength;

            if (wagon.GetLocomotive() == null)
            {
                if (mWagonLength > 0)
                {
                    mWagonLength += mWagonOffset;
                }
                mWagonLength += wagon.mLength;
            }
        }

        // Empty or very short trains are treated as 10 long.
        mTrainLength = Mathf.Max(mTrainMinLength, mTrainLength);
    }

    private void UpdateSpeedParameters()
    {
        var locomotivesPoolWeight = GetLocomotiveTotalPoolWeight();
        var wagonsTotalWeight = GetWagonTotalWeight();

        float slopeSpeed = 0;
        // Locomotives able to pull all wagon weight run at the fastest locomotive's speed.
        if (locomotivesPoolWeight >= wagonsTotalWeight)
        {
            slopeSpeed = GetMaxLocoSpeed();
        }
        else
        {
            // Overload halves pull per excess weight. Example: pool 100, wagons 150, loco speed 60
            // gives 60*100/(100+2*50)=30.
            slopeSpeed = GetMaxLocoSpeed() * locomotivesPoolWeight / (locomotivesPoolWeight + (2f * (wagonsTotalWeight - locomotivesPoolWeight)));
        }

        // The slowest entry of any kind also caps the speed; with no entries both terms are 0.
        mMaxSpeed = Mathf.Min(GetMinMaxLocoWagonSpeed(), slopeSpeed);
        // Acceleration, deceleration and block length all scale with the resulting max speed; e.g.
        // max 40 gives accel 32, decel 40, block 45.
        mAcceleration = mMaxSpeed * 0.8f;
        mDeceleration = mMaxSpeed;
        BlockLength = Mathf.Max(mMaxSpeed, mBlockMinLength);
        // Keeps the current speed inside the new limit after wagons change.
        mSpeed = Mathf.Min(mSpeed, mMaxSpeed);

        TrainStatistics.SetSpeedParameters(mMaxSpeed, GetMinMaxLocoWagonSpeed(), GetMaxLocoSpeed());
        TrainStatistics.SetWeightParameters(locomotivesPoolWeight, wagonsTotalWeight);
    }

    private void UpdateTrainCargoCapacityParameters()
    {
        TrainStatistics.ResetCargoCapacity();
        foreach (var wagon in mWagons)
        {
            TrainStatistics.AddCargoCapacity(wagon.CargoType, wagon.CargoCapacity);
        }
    }

    private void UpdateTrainCurrentCargoStatistics()
    {
        TrainStatistics.ResetCurrentCagoAmount();
        foreach (var wagon in Wagons)
        {
            foreach (var cargoList in wagon.CargoContainer.CargoLists)
            {
                foreach (var cargo in cargoList)
                {
                    TrainStatistics.AddCurrentCargoAmount(cargo.CargoType, cargo.Count);
                }
            }
        }
    }

    /// <summary>
    /// Returns 0 when the train has no locomotive.
    /// </summary>
    private int GetMaxLocoSpeed()
    {
        int maxLocoSpeed = 0;

        foreach (var wagon in mWagons)
        {
            var locomotive = wagon.GetLocomotive();
            if (locomotive != null)
            {
                var maxSpeed = wagon.MaxSpeed;
                if (maxLocoSpeed < maxSpeed)
                {
                    maxLocoSpeed = maxSpeed;
                }
            }
        }

        return maxLocoSpeed;
    }

    private int GetMinMaxLocoWagonSpeed()
    {
        if (mWagons.Count == 0)
        {
            return 0;
        }

        // Starts at the int maximum so the first entry always replaces it.
        int minMaxSpeed = Int32.MaxValue;

        foreach (var wagon in mWagons)
        {
            if (wagon.MaxSpeed < minMaxSpeed)
            {
                minMaxSpeed = wagon.MaxSpeed;
            }
        }

        return minMaxSpeed;
    }

    private float GetMaxSpeed()
    {
        return mMaxSpeed;
    }

    private int GetWagonTotalWeight()
    {
        int totalWeight = 0;

        foreach (var wagon in mWagons)
        {
            if (wagon.IsLocomotive() == false)
            {
                totalWeight += wagon.Weight;
            }
        }

        return totalWeight;
    }

    /// <summary>
    /// Sum of MaxPoolWeight over locomotives, compared against plain wagon weight in
    /// UpdateSpeedParameters.
    /// </summary>
    private int GetLocomotiveTotalPoolWeight()
    {
        int totalWight = 0;

        foreach (var wagon in mWagons)
        {
            if (wagon.IsLocomotive())
            {
                totalWight += wagon.GetLocomotive().MaxPoolWeight;
            }
        }

        return totalWight;
    }

    /// <summary>
    /// Rebuilds the whole lock set each call: releases everything, relocks the body, then the area
    /// ahead. Returns true only if every needed point was free.
    /// </summary>
    private bool UpdateRoutePointLock()
    {
        // When nothing is held, nothing is relocked and the call reports success.
        if(mLockedPoints.Count == 0)
        {
            return true;
        }

        // Releasing first lets the body and block relock points this train already held.
        UnlockPoints();

        bool tryLockResult = TryLock(mTrainPosition, mTrainLength, true);

        // A standing train reserves only the first point within mBlockMinLength ahead; a moving
        // one reserves every point in BlockLength.
        if (mSpeed == 0f)
        {
            tryLockResult &= TryLockOne((mTrainPosition + mTrainLength) % mRouteLength, mBlockMinLength);
        }
        else
        {
            tryLockResult &= TryLock((mTrainPosition + mTrainLength) % mRouteLength, BlockLength, true);
        }

        return tryLockResult;
    }

    private void UnlockPoints()
    {
        // Point indices are only meaningful with a route, so without one nothing is unlocked and
        // the list is kept.
        if(mRoute == null)
        {
            if(mLockedPoints.Count > 0)
            {
                Debug.Log("Error. Train has locked points, but has no root.");
            }
            return;
        }

        foreach (var point in mLockedPoints)
        {
            mRoute.GetPoint(point).Unlock();
        }
        mLockedPoints.Clear();
    }

    /// <summary>
    /// Scratch list shared by TryLock calls; cleared at the end of each call so it is empty between
    /// calls.
    /// </summary>
    private List<int> TempLockedPoints = new List<int>();

    /// <summary>
    /// Locks route points lying strictly between position and position + distance. With forceLock,
    /// the points found free are kept locked even if another one is busy.
    /// </summary>
    private bool TryLock(float position, float distance, bool forceLock)
    {
        float start = position;
        float finish = position + distance;
        bool result = true;

        // Every point is tested against the interval; point order on the route is not relied on
        // here.
        for (int i = 0; i != mRoute.GetNumPointDistances(); i++)
        {
            var pointDistance = mRoute.GetPointDistance(i);
            // Interval wraps past the route end. Example: length 200, position 190, distance 30
            // give finish 220, so points below 20 or above 190 qualify.
            if (finish > mRouteLength)
            {
                if (pointDistance < (finish - mRouteLength) || pointDistance > start)
                {
                    if (mRoute.GetPoint(i).CanLock())
                    {
                        TempLockedPoints.Add(i);
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            else
            {
                if (pointDistance > start && pointDistance < finish)
                {
                    if (mRoute.GetPoint(i).CanLock())
                    {
                        TempLockedPoints.Add(i);
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
        }

        // Without forceLock a single busy point means nothing is locked; with it, the free points
        // are held regardless.
        if (result || forceLock)
        {
            mLockedPoints.AddRange(TempLockedPoints);

            foreach (var point in TempLockedPoints)
            {
                mRoute.GetPoint(point).Lock();
            }
        }

        TempLockedPoints.Clear();

        return result;
    }

    /// <summary>
    /// Same interval tests as TryLock, read-only, stopping at the first busy point.
    /// </summary>
    private static bool CanLock(IRoute route, float position, float distance)
    {
        var routeLength = route.GetLength();
        float start = position;
        float finish = position + distance;

        for (int i = 0; i != route.GetNumPointDistances(); i++)
        {
            var pointDistance = route.GetPointDistance(i);
            if (finish > routeLength)
            {
                if (pointDistance < (finish - routeLength) || pointDistance > start)
                {
                    if (route.GetPoint(i).CanLock() == false)
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (pointDistance > start && pointDistance < finish)
                {
                    if (route.GetPoint(i).CanLock() == false)
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// First point in route order whose distance lies in [start, finish); Int32.MaxValue signals
    /// none.
    /// </summary>
    private static int GetNearestPointIndexInterval(IRoute route, float start, float finish)
    {
        for (int i = 0; i != route.GetNumPointDistances(); i++)
        {
            var pointDistance = route.GetPointDistance(i);
            if (pointDistance >= start && pointDistance < finish)
            {
                return i;
            }
        }

        return Int32.MaxValue;
    }

    /// <summary>
    /// A wrapping window is searched in two parts. Example: length 200, position 180, distance 45
    /// search [180, 201) first, then [-1, 25).
    /// </summary>
    private static int GetNearestPointIndex(IRoute route, float position, float distance)
    {
        float finish = position + distance;
        float routeLength = route.GetLength();
        if (finish > routeLength)
        {
            // The upper bound of routeLength + 1 and the lower bound of -1 make both route ends
            // inclusive.
            int index = GetNearestPointIndexInterval(route, position, routeLength + 1);
            if (index != Int32.MaxValue)
            {
                return index;
            }
            else
            {
                return GetNearestPointIndexInterval(route, -1, finish % routeLength);
            }
        }
        else
        {
            return GetNearestPointIndexInterval(route, position, finish);
        }
    }

    /// <summary>
    /// Locks at most one point: the one GetNearestPointIndex picks in the window. False when no
    /// point lies in the window or it is busy.
    /// </summary>
    private bool TryLockOne(float position, float distance)
    {
        if (mRoute.GetNumPointDistances() == 0)
        {
            // If no points - we have nothing to lock
            return true;
        }

        var pointIndex = GetNearestPointIndex(mRoute, position, distance);
        if (pointIndex == Int32.MaxValue)
        {
            return false;
        }

        if (mRoute.GetPoint(pointIndex).CanLock())
        {
            mLockedPoints.Add(pointIndex);
            mRoute.GetPoint(pointIndex).Lock();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Read-only twin of TryLockOne with the same outcomes.
    /// </summary>
    private static bool CanLockOne(IRoute route, float position, float distance)
    {
        if (route.GetNumPointDistances() == 0)
        {
            // If no points - we have nothing to lock
            return true;
        }

        var pointIndex = GetNearestPointIndex(route, position, distance);
        if (pointIndex == Int32.MaxValue)
        {
            return false;
        }

        return route.GetPoint(pointIndex).CanLock();
    }

    /// <summary>
    /// Checks a new one-wagon train at the given position, using the same length floor and
    /// single-point block check as Start.
    /// </summary>
    internal static bool CanCreateTrain(Train.Wagon w, Route route, float routePosition)
    {
        var trainLength = Mathf.Max(mTrainMinLength, w.mLength);
        return CanLock(route, route.GetValidPosition(routePosition), trainLength) && CanLockOne(route, route.GetValidPosition(routePosition + trainLength), Train.mBlockMinLength);
    }

    /// <summary>
    /// Compares point objects, so it works only while a route is set.
    /// </summary>
    internal bool HasLockedPoint(PathGrid.Point point)
    {
        foreach (var pointIndex in mLockedPoints)
        {
            if(mRoute.GetPoint(pointIndex) == point)
            {
                return true;
            }
        }
        return false;
    }

    internal void EnableWagonColliders(bool enable)
    {
        foreach (var wagon in mWagons)
        {
            wagon.mCollider.enabled = enable;
        }
    }

    /// <summary>
    /// Untyped trains report no station at float.MaxValue, which keeps the moving behaviour from
    /// ever switching to arrival.
    /// </summary>
    internal float GetDistanceToNearestStation(out PathGrid.Point station)
    {
        if (TrainType == Type.None)
        {
            station = null;
            return float.MaxValue;
        }

        // Measured from the middle of the plain-wagon section, which starts at the rear while
        // locomotives stay after the wagons.
        return mRoute.GetDistanceToStation(TrainType, mRoute.GetValidPosition(mTrainPosition + mWagonLength / 2), out station, true);
    }

    internal void SetMaterial(Material material)
    {
        foreach (var wagon in mWagons)
        {
            wagon.SetMaterial(material);
        }
    }

    /// <summary>
    /// Most frequent original material across entries; ties go to whichever key the dictionary
    /// enumerates first, since only a strictly higher count replaces the result.
    /// </summary>
    internal Material GetPreferedMaterial()
    {
        if (mWagons.Count == 0)
        {
            return null;
        }

        var materialCountList = new Dictionary<Material, int>();

        foreach (var wagon in mWagons)
        {
            if (materialCountList.ContainsKey(wagon.mOriginalMaterial))
            {
                materialCountList[wagon.mOriginalMaterial]++;
            }
            else
            {
                materialCountList.Add(wagon.mOriginalMaterial, 1);
            }
        }

        Material resultMaterial = null;
        int resultCount = 0;
        foreach (var material in materialCountList.Keys)
        {
            var count = materialCountList[material];
            if (count > resultCount)
            {
                resultMaterial = material;
                resultCount = count;
            }
        }

        return resultMaterial;
    }

    /// <summary>
    /// Unweighted mean of wagon positions; zero vector for an empty train.
    /// </summary>
    internal Vector3 GetCenterOfMass()
    {
        if(mWagons.Count == 0)
        {
            return Vector3.zero;
        }

        var result = Vector3.zero;

        foreach (var wagon in mWagons)
        {
            result += wagon.GetPosition();
        }
        result /= mWagons.Count;

        return result;
    }

    internal void PrintDebug()
    {
        Debug.Log("Pos: " + mTrainPosition + ", Len: " + mTrainLength + ", WagonLen: " + mWagonLength);
    }

    /// <summary>
    /// One car of a train; locomotives are the subclass, and IsLocomotive is decided by the
    /// GetLocomotive override.
    /// </summary>
    internal class Wagon
    {
        internal GameObject mObject;
        internal Collider mCollider;
        internal float mWheelBase;
        internal float mLength;
        internal float mYPosition;

        private bool mRotated = false;
        internal Material mOriginalMaterial;

        internal Wagon(
            WagonPrefabData prefabData, int prefabIndex,
            GameObject obj, float wheelBase, float Length,
            bool bought)
        {
            CargoType = Cargo.Type.Get(prefabData.CargoType);
            CargoCapacity = prefabData.Capacity;
            CargoContainer = new CargoContainer();
            CanBeRotated = prefabData.CanBeRotated;
            Weight = prefabData.WagonWeight;
            MaxSpeed = prefabData.MaxSpeed;
            FullPrice = prefabData.Price;

            PrefabIndex = prefabIndex;

            mObject = obj;
            mCollider = mObject.GetComponent<Collider>();
            mWheelBase = wheelBase;
            mLength = Length;
            Bought = bought;

            // Half the mesh height, used as the resting height above the ground.
            mYPosition = obj.GetComponent<MeshRenderer>().bounds.extents.y;

            mOriginalMaterial = mObject.GetComponent<Renderer>().material;

            // The error is only logged; construction completes with a null collider.
            if(null == mCollider)
            {
                Debug.LogError("Wagon '" + mObject.name + "' must have collider");
            }
        }

        internal bool Bought { get; private set; }

        internal int PrefabIndex { get; private set; }

        internal bool CanBeRotated { get; private set; }

        /// <summary>
        /// Can only become true when the prefab allows rotation; assigning true otherwise leaves it
        /// false.
        /// </summary>
        internal bool Rotated
        {
            get
            {
                return mRotated;
            }
            set
            {
                mRotated = value & CanBeRotated;
            }
        }

        internal Cargo.Type CargoType { get; private set; }
        internal int CargoCapacity { get; private set; }

        internal CargoContainer CargoContainer { get; private set; }

        internal int Weight { get; private set; }

        internal int MaxSpeed { get; private set; }

        internal int FullPrice { get; private set; }

        internal int Price
        {
            get
            {
                // Full price scaled by the locomotive or wagon factor, rounded to an int.
                return Mathf.RoundToInt(FullPrice * (IsLocomotive() ? GameDesign.LocomotivePriceFactor.Value : GameDesign.WagonPriceFactor.Value));
            }
        }

        internal bool IsLocomotive()
        {
            return GetLocomotive() != null;
        }

        internal virtual Train.Locomotive GetLocomotive()
        {
            return null;
        }

        internal int GetFreeCargoSpace()
        {
            // Wagons without cargo report no space, so loading skips them.
            if (CargoType == Cargo.Type.None)
            {
                return 0;
            }

            return CargoCapacity - CargoContainer.GetTotalCount();
        }

        /// <summary>
        /// Keeps the stored height and ignores p.y.
        /// </summary>
        internal void SetPosition(Vector3 p)
        {
            mObject.transform.position = new Vector3(p.x, mYPosition, p.z);
        }

        internal void ResetRotation()
        {
            mObject.transform.rotation = Quaternion.identity;
        }

        /// <summary>
        /// Samples two route points a wheelbase apart around the wagon's middle. Example: position
        /// 10, length 12, wheelbase 8 samples 12 and 20, centre 16.
        /// </summary>
        internal void SetPosition(IRoute route, float position)
        {
            var p1 = route.GetPosition(position + mLength / 2f - mWheelBase / 2f);
            var p2 = route.GetPosition(position + mLength / 2f + mWheelBase / 2f);
            var center = (p2 + p1) / 2f;
            var norm = (p2 - p1).normalized;
            // Route positions are two-dimensional, with their y used as world z; the model is
            // raised 0.5 above its resting height.
            mObject.transform.position = new Vector3(center.x, mYPosition + 0.5f, center.y);

            if (mRotated)
            {
                // A rotated wagon faces the opposite way along the same track direction.
                mObject.transform.rotation = Quaternion.LookRotation(new Vector3(norm.x, 0f, norm.y)) * Quaternion.Euler(0f, 180f, 0f);
            }
            else
            {
                mObject.transform.rotation = Quaternion.LookRotation(new Vector3(norm.x, 0f, norm.y));
            }
        }

        internal Vector3 GetPosition()
        {
            return mObject.transform.position;
        }

        internal void SetMaterial(Material material)
        {
            mOriginalMaterial = material;
            mObject.GetComponent<Renderer>().material = mOriginalMaterial;
        }

        /// <summary>
        /// Bought takes the result of SpendMoney, so it stays false when payment fails.
        /// </summary>
        internal bool Buy()
        {
            if(Bought)
            {
                Debug.LogError("Failed to buy wagon of locomotive. It is already bought.");
                return false;
            }

            Bought = Game.Statistics.SpendMoney(Price);
            return Bought;
        }

        internal bool BoughtOrBuy()
        {
            if (Bought == false)
            {
                return Buy();
            }

            return true;
        }

        /// <summary>
        /// Refunds the sell price only for bought entries and clears the flag, so a second Sell
        /// does nothing.
        /// </summary>
        internal void Sell()
        {
            if (Bought)
            {
                Game.Statistics.AddMoney(GetSellPrice());
                Bought = false;
            }
        }

        internal int GetSellPrice()
        {
            return Mathf.RoundToInt(Price * GameDesign.LocoWagonSellPriceFactor.Value);
        }
    }

    /// <summary>
    /// Locomotives pull weight up to MaxPoolWeight and may refuse to be combined with others
    /// through CanBeInterlocked.
    /// </summary>
    internal class Locomotive : Wagon
    {
        internal Locomotive(WagonPrefabData prefabData, int prefabIndex, GameObject obj, float wheelBase, float Length, bool bought) : base(prefabData, prefabIndex, obj, wheelBase, Length, bought)
        {
            CanBeInterlocked = prefabData.CanLocoBeInterlocked;
            MaxPoolWeight = prefabData.MaxLocoWeight;
        }

        internal bool CanBeInterlocked { get; private set; }

        internal int MaxPoolWeight { get; private set; }

        internal override Train.Locomotive GetLocomotive()
        {
            return this;
        }
    }

    /// <summary>
    /// Editing facade over a Train's private state, used while a train is assembled or dragged;
    /// InsertWagon is tentative until Apply, and Reset undoes it.
    /// </summary>
    internal class EditableTrain
    {
        private Train mTrain;
        /// <summary>
        /// Last wagon placed by InsertWagon since the last Apply or Reset; Reset removes it from
        /// the train.
        /// </summary>
        private Train.Wagon mInsertedWagon;

        internal EditableTrain(Train train)
        {
            mTrain = train;
        }

        internal enum CheckInsertResult
        {
            Unknown,
            Ok,
            WrongWagonType,
            CantInterlock,
            WagonOutsideTrain,
            WrongWagonLocoTrainPosition,
            AnotherTrainBlocks,
        }

        internal bool CanInsertWagon(Train.Wagon w, float routePosition, out Train.EditableTrain.CheckInsertResult result)
        {
            // Check Wagon is inside train
            if (mTrain.mRoute.IsPositionInsideInterval(routePosition, mTrain.mTrainPosition, mTrain.mTrainLength + Train.mWagonOffset + w.mLength / 2f) == false)
            {
                // Example: train at 100 with length 28 and a 10-long wagon accepts positions in an
                // interval of length 28+1+5=34 starting at 100.
                result = CheckInsertResult.WagonOutsideTrain;
                return false;
            }

            // If wagon is already in train - return OK. We will Set only position.
            if (mTrain.HasWagon(w))
            {
                // Re-inserting a wagon already in the train skips the type, interlock and lock
                // checks.
                result = CheckInsertResult.Ok;
                return true;
            }

            // Check we can add wagon to current train.
            if (mTrain.CanAddWagon(w) == false)
            {
                result = CheckInsertResult.WrongWagonType;
                return false;
            }

            if (CanInterlock(w) == false)
            {
                result = CheckInsertResult.CantInterlock;
                return false;
            }

            // Check we can lock insert points. 
            // Mocking our wagon in train and try lock. We need restore train length after checking.
            var tempTrainLength = mTrain.mTrainLength;
            mTrain.mTrainLength += Train.mWagonOffset + w.mLength;
            var res = mTrain.UpdateRoutePointLock();
            mTrain.mTrainLength = tempTrainLength;
            // Running again with the true length restores the lock set for the current train.
            mTrain.UpdateRoutePointLock();

            // If the train held no locks, UpdateRoutePointLock reports success without trying, so
            // this check then passes.
            if (res)
            {
                result = CheckInsertResult.Ok;
            }
            else
            {
                result = CheckInsertResult.AnotherTrainBlocks;
            }

            return res;
        }

        internal bool InsertWagon(Train.Wagon w, float routePosition)
        {
            Train.EditableTrain.CheckInsertResult result;
            if (CanInsertWagon(w, routePosition, out result) == false)
            {
                // A failed insert also drops the previously tentative wagon.
                Reset();
                return false;
            }

            // Calculate Wagon center position
            var wagonCenterPos = Train.mWagonOffset + w.mLength / 2f;
            var routeLength = mTrain.mRoute.GetLength();

            // Removing first lets an existing wagon be moved to a new slot.
            mTrain.mWagons.Remove(w);
            var insertIndex = 0;
            // Slots start one gap plus half the new wagon's length behind the train. Example:
            // train at 100, lengths 12 and 15, new wagon 10: start 94, slot 0 covers 13 from 94,
            // slot 1 covers 16 from 107, later positions give index 2.
            var curPosition = mTrain.mTrainPosition - wagonCenterPos;

            if(curPosition < 0)
            {
                curPosition = routeLength + curPosition;
            }

            foreach (var wagon in mTrain.mWagons)
            {
                if (mTrain.mRoute.IsPositionInsideInterval(routePosition, curPosition, wagon.mLength + Train.mWagonOffset))
                {
                    // A locomotive dropped on a plain wagon's slot goes right after all plain
                    // wagons.
                    if (w.IsLocomotive() && wagon.IsLocomotive() == false)
                    {
                        insertIndex = mTrain.GetNumWagons();
                    }
                    break;
                }
                // A plain wagon never passes a locomotive, so it lands before the locomotives.
                if (wagon.GetLocomotive() != null && w.GetLocomotive() == null)
                {
                    break;
                }
                insertIndex++;
                curPosition += wagon.mLength + Train.mWagonOffset;

                if (curPosition > routeLength)
                {
                    curPosition -= routeLength;
                }
            }

            // Editing stops the train so the new length and limits take effect from rest.
            mTrain.mSpeed = 0;
            mTrain.mWagons.Insert(insertIndex, w);
            mTrain.UpdateTrainParameters();
            mTrain.UpdateWagonPositions();
            mTrain.UpdateRoutePointLock();

            mInsertedWagon = w;

            return true;
        }

        /// <summary>
        /// Removes with the same recompute as insertion, but the removal is not tracked for Reset.
        /// </summary>
        internal void RemoveWagon(Train.Wagon w)
        {
            mTrain.mSpeed = 0;
            mTrain.mWagons.Remove(w);

            mTrain.UpdateTrainParameters();
            mTrain.UpdateWagonPositions();
            mTrain.UpdateRoutePointLock();
        }

        /// <summary>
        /// Commits the tentative insert: Reset will no longer remove it.
        /// </summary>
        internal void Apply()
        {
            mInsertedWagon = null;
            mTrain.UpdateTrainCurrentCargoStatistics();
        }

        internal void Reset()
        {
            // With no tentative wagon, List.Remove(null) finds nothing and only the recompute
            // runs.
            mTrain.mWagons.Remove(mInsertedWagon);

            mTrain.UpdateTrainParameters();
            mTrain.UpdateWagonPositions();
            mTrain.UpdateTrainCurrentCargoStatistics();

            mInsertedWagon = null;
        }

        internal void UpdateWagons()
        {
            mTrain.UpdateWagonPositions();
        }

        /// <summary>
        /// Moves the whole train and rebuilds its locks at the new place.
        /// </summary>
        internal void SetPosition(float position)
        {
            mTrain.mTrainPosition = position;
            mTrain.UpdateWagonPositions();
            mTrain.UpdateRoutePointLock();
        }

        internal float GetPosition()
        {
            return mTrain.mTrainPosition;
        }

        /// <summary>
        /// Drags start from position 0 with every lock released and speed zero; afterwards
        /// UpdateRoutePointLock does not lock while nothing is held.
        /// </summary>
        internal void StartDragging()
        {
            SetPosition(0);
            UpdateWagons();

            mTrain.UnlockPoints();
            mTrain.mSpeed = 0f;
        }

        /// <summary>
        /// Performs a full trial lock at the current position, then releases it, so it leaves no
        /// locks either way.
        /// </summary>
        internal bool CanStart()
        {
            if (mTrain.mRoute == null)
            {
                return false;
            }

            // Example: route 200, train 49, block 50 passes since 99 is not above 200.
            if (mTrain.mTrainLength + mTrain.BlockLength > mTrain.mRoute.GetLength())
            {
                // We could not have train bigger then this value, because of blockage algorithm 
                return false;
            }

            if (Train.CanLock(mTrain.mRoute, mTrain.mTrainPosition, mTrain.mTrainLength) && Train.CanLockOne(mTrain.mRoute, mTrain.mRoute.GetValidPosition(mTrain.mTrainPosition + mTrain.mTrainLength), mBlockMinLength))
            {
                bool result = mTrain.TryLock(mTrain.mTrainPosition, mTrain.mTrainLength, true);
                if (result)
                {
                    result &= mTrain.TryLockOne(mTrain.mRoute.GetValidPosition(mTrain.mTrainPosition + mTrain.mTrainLength), mBlockMinLength);
                }
                mTrain.UnlockPoints();
                return result;
            }
            return false;
        }

        internal bool Start()
        {
            if (CanStart())
            {
                return mTrain.Start(mTrain.mTrainPosition);
            }
            return false;
        }

        /// <summary>
        /// Only empties the list; type, length and speed limits keep their old values until the
        /// next recompute.
        /// </summary>
        internal void RemoveWagons()
        {
            mTrain.mWagons.Clear();
        }

        /// <summary>
        /// Plain wagons always pass; a locomotive passes only if no locomotive is present, or it
        /// and every present locomotive can be interlocked.
        /// </summary>
        internal bool CanInterlock(Train.Wagon w)
        {
            var loco = w.GetLocomotive();
            if (loco == null)
            {
                return true;
            }

            foreach (var wagon in mTrain.Wagons)
            {
                var loco2 = wagon.GetLocomotive();
                if (loco2 != null)
                {
                    if (loco2.CanBeInterlocked == false || loco.CanBeInterlocked == false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Snapshot of an editable train for display, filled by FillInfo.
        /// </summary>
        internal class Info
        {
            internal int LocomotivesCount = 0;
            internal int WagonsCount = 0;
            internal int PoolWeight = 0;
            internal int Weight = 0;
            internal float MaxSpeed = 0;
            internal Train.Type TrainType = Train.Type.None;
            internal CargoAmount Capacity = new CargoAmount();
        }

        internal void FillInfo(Train.EditableTrain.Info info)
        {
            info.TrainType = mTrain.TrainType;
            info.LocomotivesCount = mTrain.GetNumLocomotives();
            info.WagonsCount = mTrain.GetNumWagons();
            info.PoolWeight = mTrain.GetLocomotiveTotalPoolWeight();
            info.Weight = mTrain.GetWagonTotalWeight();
            info.MaxSpeed = mTrain.GetMaxSpeed();

            // Capacity is rebuilt from scratch so repeated fills do not accumulate.
            info.Capacity.Reset();
            foreach (var wagon in mTrain.Wagons)
            {
                info.Capacity.Add(wagon.CargoType, wagon.CargoCapacity);
            }
        }
    }

    /// <summary>
    /// Running totals for one train; Reset clears everything including cargo arrays, and Start and
    /// Stop both call it.
    /// </summary>
    internal class Statistics
    {
        internal Statistics()
        {
            Reset();
        }

        internal int NumStationsOnRoute { get; set; }
        internal long TotalIncome { get; set; }
        /// <summary>
        /// Income per minute is reported only after a minute on route. Example: 1200 over 120 s
        /// gives 1200/2=600.
        /// </summary>
        internal float IncomePerMinute
        {
            get
            {
                if(TimeOnRoute > 60)
                {
                    return TotalIncome / (TimeOnRoute / 60f);
                }
                else
                {
                    return 0;
                }
            }
        }
        internal float TimeOnRoute { get; private set; }
        internal float CurrentMaxSpeed { get; private set; }
        internal float MaxSpeed { get; private set; }
        internal float MaxLocomotiveSpeed { get; private set; }
        internal float AverageSpeed
        {
            get
            {
                // Needs more than one second on route; before that 0 is reported.
                if(TimeOnRoute > 1f)
                {
                    return PassedDistance / TimeOnRoute;
                }
                else
                {
                    return 0;
                }
            }
        }
        internal float CurrentSpeed { get; private set; }
        internal float PassedDistance { get; private set; }
        
        // Cargo types
        long[] CargoDelivered;
        /// <summary>
        /// Cargo arrays are indexed by CargoTypeEnum and sized Cargo.Type.Count; the None type is
        /// never stored.
        /// </summary>
        long[] CurrentCargoAmount;
        long[] CargoCapacity;

        internal int LocomotiveMaxPoolWeight { get; private set; }
        internal int WagonTotalWeight { get; private set; }

        internal void Reset()
        {
            NumStationsOnRoute = 0;
            TotalIncome = 0;
            // Fresh arrays replace the old ones rather than clearing them.
            CargoDelivered = new long[Cargo.Type.Count];
            CurrentCargoAmount = new long[Cargo.Type.Count];
            CargoCapacity = new long[Cargo.Type.Count];
            TimeOnRoute = 0;
            CurrentMaxSpeed = 0;
            MaxSpeed = 0;
            MaxLocomotiveSpeed = 0;
            PassedDistance = 0;
            LocomotiveMaxPoolWeight = 0;
            WagonTotalWeight = 0;
        }

        internal void PrintDebug()
        {
            Debug.Log("NumStationsOnRoute : " + NumStationsOnRoute);
            Debug.Log("TotalIncome : " + TotalIncome);
            Debug.Log("IncomePerMinute : " + IncomePerMinute);
            Debug.Log("TimeOnRoute : " + TimeOnRoute);
            Debug.Log("CurrentMaxSpeed : " + CurrentMaxSpeed);
            Debug.Log("MaxSpeed : " + MaxSpeed);
            Debug.Log("MaxLocomotiveSpeed : " + MaxLocomotiveSpeed);
            Debug.Log("AverageSpeed : " + AverageSpeed);
            Debug.Log("CurrentSpeed : " + CurrentSpeed);
            Debug.Log("PassedDistance : " + PassedDistance);
            Debug.Log("CargoDelivered Passanger: " + CargoDelivered[0]);
            Debug.Log("CargoDelivered Coal: " + CargoDelivered[1]);
            Debug.Log("CargoDelivered Oil: " + CargoDelivered[2]);
            Debug.Log("CargoDelivered Container: " + CargoDelivered[3]);
            Debug.Log("CurrentCargoAmount Passanger: " + CurrentCargoAmount[0]);
            Debug.Log("CurrentCargoAmount Coal: " + CurrentCargoAmount[1]);
            Debug.Log("CurrentCargoAmount Oil: " + CurrentCargoAmount[2]);
            Debug.Log("CurrentCargoAmount Container: " + CurrentCargoAmount[3]);
        }

        internal void SetSpeedParameters(float currentMaxSpeed, float maxSpeed, float maxLocomotiveSpeed)
        {
            CurrentMaxSpeed = currentMaxSpeed;
            MaxSpeed = maxSpeed;
            MaxLocomotiveSpeed = maxLocomotiveSpeed;
        }

        /// <summary>
        /// Distance grows by speed times time; e.g. speed 20 for 0.5 s adds 10.
        /// </summary>
        internal void Update(float curSpeed, float deltaTime)
        {
            CurrentSpeed = curSpeed;
            TimeOnRoute += deltaTime;
            PassedDistance += curSpeed * deltaTime;
        }

        internal long GetCargoDelivered(Cargo.Type cargoType)
        {
            if (cargoType != Cargo.Type.None)
            {
                return CargoDelivered[(int)cargoType.CargoTypeEnum];
            }
            return 0;
        }

        internal void AddCargoDelivered(Cargo.Type cargoType, long amount)
        {
            if (cargoType != Cargo.Type.None)
            {
                CargoDelivered[(int)cargoType.CargoTypeEnum] += amount;
            }
        }

        internal long GetCurrentCargoAmount(Cargo.Type cargoType)
        {
            if (cargoType != Cargo.Type.None)
            {
                return CurrentCargoAmount[(int)cargoType.CargoTypeEnum];
            }
            return 0;
        }

        internal void AddCurrentCargoAmount(Cargo.Type cargoType, long amount)
        {
            if (cargoType != Cargo.Type.None)
            {
                CurrentCargoAmount[(int)cargoType.CargoTypeEnum] += amount;
            }
        }

        internal void ResetCurrentCagoAmount()
        {
            CurrentCargoAmount = new long[Cargo.Type.Count];
        }

        internal long GetCargoCapacity(Cargo.Type cargoType)
        {
            if (cargoType != Cargo.Type.None)
            {
                return CargoCapacity[(int)cargoType.CargoTypeEnum];
            }
            return 0;
        }

        internal void AddCargoCapacity(Cargo.Type cargoType, long amount)
        {
            if (cargoType != Cargo.Type.None)
            {
                CargoCapacity[(int)cargoType.CargoTypeEnum] += amount;
            }
        }

        internal void ResetCargoCapacity()
        {
            CargoCapacity = new long[Cargo.Type.Count];
        }

        internal void SetWeightParameters(int locomotiveMaxPoolWeight, int wagonTotalWeight)
        {
            LocomotiveMaxPoolWeight = locomotiveMaxPoolWeight;
            WagonTotalWeight = wagonTotalWeight;
        }
    }

    /// <summary>
    /// State of the train's station cycle; Init runs on every switch into the state, Update each
    /// frame while active.
    /// </summary>
    internal abstract class Behaviour
    {
        protected internal Train mTrain;

        internal abstract void Update(float delta);

        internal abstract void Init();

        internal Behaviour(Train train)
        {
            mTrain = train;
        }
    }

    /// <summary>
    /// Drives the train along the route and hands over to arrival once a station point lies within
    /// mStationCheckDistance.
    /// </summary>
    internal class BehaviourMoving : Train.Behaviour
    {
        private float mStationCheckDistance = 10f;

        internal BehaviourMoving(Train train) : base(train)
        {
            // Computed once from the constructor-time speed values, not from limits recalculated
            // later.
            mStationCheckDistance = MathUtil.GetAccelerationDistance(mTrain.mMaxSpeed, mTrain.mDeceleration);
        }

        internal override void Update(float delta)
        {
            mTrain.UpdateTrainAcceleration(delta);
            mTrain.UpdateTrainPosition(delta);
            mTrain.UpdateWagonPositions();

            PathGrid.Point station;
            // The station is recorded before the switch so the arrival and station behaviours can
            // use it.
            if (mTrain.GetDistanceToNearestStation(out station) < mStationCheckDistance && station != null)
            {
                mTrain.mNearestStation = station.GetStation();
                mTrain.SetBehaviour(mTrain.mBehaviourArrivingStation);
            }
        }

        internal override void Init()
        {
        }
    }

    /// <summary>
    /// Brakes towards the station point found on entry and hands over to station work once the
    /// distance starts to grow.
    /// </summary>
    internal class BehaviourArrivingStation : Train.Behaviour
    {
        private PathGrid.Point mStationPoint;
        private float mDistanceToStation = 0;

        internal BehaviourArrivingStation(Train train) : base(train) { }

        internal override void Update(float delta)
        {
            if (mStationPoint == null)
            {
                return;
            }

            PathGrid.Point p;
            var distanceToStation = mTrain.GetDistanceToNearestStation(out p);
            float maxSpeed = 0;

            // While the distance keeps shrinking or stays equal, the train moves with speed capped
            // by the stopping speed for the remaining distance.
            if (distanceToStation <= mDistanceToStation)
            {
                mDistanceToStation = distanceToStation;
                maxSpeed = MathUtil.GetMaxSpeedToStop(mDistanceToStation, mTrain.mDeceleration);

                mTrain.UpdateTrainAcceleration(delta);
                // The extra 0.5 keeps the train creeping when the stopping speed approaches zero.
                mTrain.mSpeed = Math.Min(mTrain.mSpeed, maxSpeed + 0.5f);
                mTrain.UpdateTrainPosition(delta);
                mTrain.UpdateWagonPositions();
            }
            else
            {
                // A larger distance than last frame means the point was passed, so the train halts
                // there.
                mTrain.mSpeed = 0;
                mTrain.SetBehaviour(mTrain.mBehaviourOnStation);
            }
        }

        internal override void Init()
        {
            // Starts from the current distance so the first Update proceeds as long as the train
            // does not move away.
            mDistanceToStation = mTrain.GetDistanceToNearestStation(out mStationPoint);
            if (mStationPoint == null)
            {
                // We didn't find sation point for this station => We cannot unload cargo => Go back o moving
                mTrain.SetBehaviour(mTrain.mBehaviourMoving);
            }
        }
    }

    /// <summary>
    /// Works a station in three passes over the wagons: unload, transship, load. Each operation
    /// interval handles at most one wagon with something to do; the indices persist across frames
    /// so every wagon is visited once per pass.
    /// </summary>
    internal class BehaviourOnStation : Train.Behaviour
    {
        float CurrentTime = 0f;
        int UnloadingCargoIndex = 0;
        int TransshippingCargoIndex = 0;
        int LoadingCargoIndex = 0;

        internal BehaviourOnStation(Train train) : base(train) { }

        internal override void Update(float delta)
        {
            CurrentTime += delta;

            // One second by default; cargo and civic trains use their design settings.
            var opeartionTimeLength = 1f;
            switch (mTrain.TrainType)
            {
                case Train.Type.Cargo:
                    opeartionTimeLength = GameDesign.CargoOperationTimeLength.Value;
                    break;
                case Train.Type.Civic:
                    opeartionTimeLength = GameDesign.PassengersOperationTimeLength.Value;
                    break;
                default:
                    break;
            }

            if (CurrentTime >= opeartionTimeLength)
            {
                // Subtracting keeps the leftover time for the next operation.
                CurrentTime -= opeartionTimeLength;

                var wagonCount = mTrain.GetNumLocoWagons();

                // Example: three wagons with only index 1 unloading: the first interval skips 0,
                // unloads 1 and returns; the next skips 2 and moves on to transshipping.
                while (UnloadingCargoIndex < wagonCount)
                {
                    var wagon = mTrain.GetWagonAt(UnloadingCargoIndex);
                    UnloadingCargoIndex++;

                    if (ProcessUnloadCargo(wagon))
                    {
                        mTrain.UpdateTrainCurrentCargoStatistics();
                        return;
                    }
                }

                while (TransshippingCargoIndex < wagonCount)
                {
                    var wagon = mTrain.GetWagonAt(TransshippingCargoIndex);
                    TransshippingCargoIndex++;

                    if (ProcessTransshipCargo(wagon))
                    {
                        mTrain.UpdateTrainCurrentCargoStatistics();
                        return;
                    }
                }

                while (LoadingCargoIndex < wagonCount)
                {
                    var wagon = mTrain.GetWagonAt(LoadingCargoIndex);
                    LoadingCargoIndex++;

                    if (ProcessLoadCargo(wagon))
                    {
                        mTrain.UpdateTrainCurrentCargoStatistics();
                        return;
                    }
                }

                // All passes done: the station becomes the previous one and the train departs.
                mTrain.mPreviousStation = mTrain.mNearestStation;
                mTrain.SetBehaviour(mTrain.mBehaviourMoving);
            }
        }

        /// <summary>
        /// Resets the passes each time the train arrives.
        /// </summary>
        internal override void Init()
        {
            CurrentTime = 0;
            UnloadingCargoIndex = 0;
            TransshippingCargoIndex = 0;
            LoadingCargoIndex = 0;
        }

        /// <summary>
        /// Variant that processes all wagons in one go, then tidies empty cargo and refreshes the
        /// station and train views.
        /// </summary>
        private void ProcessCargoAtOnce()
        {
            if (mTrain.mNearestStation != null)
            {
                ProcessUnloadCargo();
                ProcessTransshipCargo();
                ProcessLoadCargo();

                mTrain.mNearestStation.CargoContainer.RemoveEmptyCargo();
                foreach (var wagon in mTrain.Wagons)
                {
                    wagon.CargoContainer.RemoveEmptyCargo();
                }

                mTrain.mNearestStation.UpdateCargoInidcator();
                mTrain.mTrainManager.UpdateTrainView(mTrain);
            }
        }

        private void ProcessUnloadCargo()
        {
            // Collects every wagon's cargo for the station and records it only in the game
            // statistics.
            var cargoList = new List<Cargo>();
            foreach (var wagon in mTrain.Wagons)
            {
                cargoList.AddRange(wagon.CargoContainer.Peek(mTrain.mNearestStation));
            }

            if (cargoList.Count > 0)
            {
                foreach (var cargo in cargoList)
                {
                    Game.Statistics.AddCargoDelivered(cargo.CargoType, cargo.Count);
                }
                Debug.Log("Unloading cargo: " + cargoList.Count);
            }
        }

        /// <summary>
        /// Handles one wagon: records the cargo in the train, route and game statistics and adds
        /// the game's returned value as income; true when anything was unloaded.
        /// </summary>
        private bool ProcessUnloadCargo(Train.Wagon w)
        {
            var cargoList = w.CargoContainer.Peek(mTrain.mNearestStation);

            if (cargoList.Count > 0)
            {
                int income = 0;
                foreach (var cargo in cargoList)
                {
                    mTrain.TrainStatistics.AddCargoDelivered(cargo.CargoType, cargo.Count);
                    mTrain.GetRoute().Statistics.AddCargoDelivered(cargo.CargoType, cargo.Count);
                    income += (int)Game.Statistics.AddCargoDelivered(cargo.CargoType, cargo.Count);
                }

                mTrain.mNearestStation.UpdateCargoInidcator();
                mTrain.mTrainManager.UpdateWagonView(w);
                w.CargoContainer.RemoveEmptyCargo();

                mTrain.mTrainManager.StartMoneyEarnedIndicator(w, income);
                mTrain.TrainStatistics.TotalIncome += income;
                mTrain.GetRoute().Statistics.TotalIncome += income;

                return true;
            }

            return false;
        }

        private void ProcessTransshipCargo()
        {
            foreach (var wagon in mTrain.Wagons)
            {
                ProcessTransshipCargoRaw(wagon);
            }
        }

        private bool ProcessTransshipCargo(Train.Wagon w)
        {
            var processedCargo = ProcessTransshipCargoRaw(w);

            if (processedCargo > 0)
            {
                mTrain.mNearestStation.UpdateCargoInidcator();
                mTrain.mTrainManager.UpdateWagonView(w);
                w.CargoContainer.RemoveEmptyCargo();

                mTrain.mTrainManager.StartCargoTransshippedIndicator(w, w.CargoType, processedCargo);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Cargo whose next station towards its destination is missing or not on this route is
        /// moved to the station and counted as awaiting; returns the moved count.
        /// </summary>
        private int ProcessTransshipCargoRaw(Train.Wagon w)
        {
            int cargoCount = 0;
            var cargoList = w.CargoContainer.GetCargoList();
            foreach (var cargo in cargoList)
            {
                var s = mTrain.mRouteManager.GetStationMap(cargo.CargoType.TrainType);
                var nextStation = s.GetNextStation(mTrain.mNearestStation, cargo.DestStation);
                if (cargo.Count > 0)
                {
                    if (nextStation == null || (nextStation != null && mTrain.mRoute.HasStation(nextStation) == false))
                    {
                        cargoCount += cargo.Count;
                        Game.Statistics.AddCargoAwait(cargo.CargoType, cargo.Count);
                        mTrain.mNearestStation.CargoContainer.MoveCargo(cargo, cargo.Count);
                    }
                }
            }
            return cargoCount;
        }

        private void ProcessLoadCargo()
        {
            foreach (var wagon in mTrain.Wagons)
            {
                ProcessLoadCargoRaw(wagon);
            }
        }

        private bool ProcessLoadCargo(Train.Wagon w)
        {
            var processedCargo = ProcessLoadCargoRaw(w);

            if(processedCargo > 0)
            {
                mTrain.mNearestStation.UpdateCargoInidcator();
                mTrain.mTrainManager.UpdateWagonView(w);
                mTrain.mNearestStation.CargoContainer.RemoveEmptyCargo();

                mTrain.mTrainManager.StartCargoLoadedIndicator(w, w.CargoType, processedCargo);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Loads cargo whose next station is on this route, up to the wagon's free space; returns
        /// the count moved.
        /// </summary>
        private int ProcessLoadCargoRaw(Train.Wagon w)
        {
            int cargoCount = 0;
            int freeSpace = w.GetFreeCargoSpace();
            if (freeSpace > 0)
            {
                // The station container is asked for cargo of the wagon's type and this route,
                // bounded by the free space.
                var loadCargoList = mTrain.mNearestStation.CargoContainer.GetCargoList(w.CargoType, mTrain.GetRoute(), freeSpace);
                foreach (var loadCargo in loadCargoList)
                {
                    var s = mTrain.mRouteManager.GetStationMap(loadCargo.CargoType.TrainType);
                    var nextStation = s.GetNextStation(mTrain.mNearestStation, loadCargo.DestStation);
                    if (nextStation != null && mTrain.mRoute.HasStation(nextStation))
                    {
                        var movedCount = w.CargoContainer.MoveCargo(loadCargo, freeSpace);
                        if (movedCount > 0)
                        {
                            freeSpace -= movedCount;
                            cargoCount += movedCount;
                            Game.Statistics.RemoveCargoAwait(loadCargo.CargoType, movedCount);

                            // Stops as soon as the wagon is full.
                            if (freeSpace == 0)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return cargoCount;
        }
    }

    /// <summary>
    /// Train category taken from cargo; None marks a train with no typed cargo, which accepts any
    /// wagon.
    /// </summary>
    internal enum Type
    {
        Civic,
        Cargo,
        None,
    }
}
