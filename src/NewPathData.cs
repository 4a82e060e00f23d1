/*
 * Collects a path under construction: the placed sample game objects, the grid links between
 * points, and a running price. Each AddLink adds the sample type's price from the pool and marks
 * the path as bad if the link has type Bad. CheckPrice asks the game statistics whether the
 * current price plus one more sample can be afforded. The path counts as correct only when it has
 * no bad links and exactly one sample per link. Clear resets everything so the object can be
 * reused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


class NewPathData
{
    private readonly RailwaySamplePool SamplePool;
    private readonly List<GameObject> mSamples = new List<GameObject>();
    private readonly List<Link> mLinks = new List<Link>();

    /// <summary>
    /// Once any bad link is added, this stays true until Clear.
    /// </summary>
    private bool HasBadLinks;

    internal NewPathData(RailwaySamplePool samplePool)
    {
        Price = 0;
        SamplePool = samplePool;
    }

    internal int Price { get; private set; }

    internal void AddSample(GameObject sample)
    {
        mSamples.Add(sample);
    }

    internal void Clear()
    {
        // A count mismatch is only logged; both lists are cleared anyway.
        if (mSamples.Count != mLinks.Count)
        {
            Debug.Log("Error: Num samples in new path data must be equal to num links");
        }

        mSamples.Clear();
        mLinks.Clear();

        HasBadLinks = false;
        Price = 0;
    }

    internal void AddLink(Vector2Int p1, Vector2Int p2, Link.LinkType linkType, RailwaySamplePool.SampleType sampleType, PathGrid.Point.Direction startDirection, PathGrid.Point.Direction finishDirection)
    {
        mLinks.Add(new Link(p1, p2, linkType, sampleType, startDirection, finishDirection));
        
        if (linkType == Link.LinkType.Bad)
        {
            HasBadLinks = true;
        }

        Price += SamplePool.GetSamplePrice(sampleType);
    }

    internal bool CheckPrice(RailwaySamplePool.SampleType sampleType)
    {
        // For example, with Price 30 and a next sample costing 10, this asks whether 40 can be
        // spent.
        return Game.Statistics.CanSpendMoney(Price + SamplePool.GetSamplePrice(sampleType));
    }

    internal IEnumerable<GameObject> Samples { get { return mSamples; } private set { } }
    internal IEnumerable<Link> Links { get { return mLinks; } private set { } }

    internal int NumLinks()
    {
        return mLinks.Count;
    }

    internal Link GetLink(int index)
    {
        return mLinks[index];
    }

    internal int NumSamples()
    {
        return mSamples.Count;
    }

    internal GameObject GetSample(int index)
    {
        return mSamples[index];
    }
    
    /// <summary>
    /// A path with three links but two samples is not correct even if every link is Normal.
    /// </summary>
    internal bool IsCorrect { get { return !HasBadLinks && mLinks.Count == mSamples.Count; } private set { } }
       
    /// <summary>
    /// Holds the grid endpoints, entry and exit directions, kind and sample type of one path
    /// segment.
    /// </summary>
    internal class Link
    {
        public Vector2Int Start;
        public Vector2Int Finish;
        public PathGrid.Point.Direction StartDirection;
        public PathGrid.Point.Direction FinishDirection;
        public LinkType Type;
        public RailwaySamplePool.SampleType SampleType;
        public Link(Vector2Int p1, Vector2Int p2, LinkType type, RailwaySamplePool.SampleType sampleType, PathGrid.Point.Direction startDirection, PathGrid.Point.Direction finishDirection)
        {
            Start = p1;
            Finish = p2;
            Type = type;
            SampleType = sampleType;
            StartDirection = startDirection;
            FinishDirection = finishDirection;
        }

        public enum LinkType
        {
            Normal, Bad
        }
    }
}
