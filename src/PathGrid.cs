/*
 * Holds a rectangular grid of points on which railway track is laid. Each point has a terrain
 * type, two-way links to other points with the track sample placed between them, a running
 * direction, route records, a lock flag and an optional station. The constructor lays out
 * Width×Height points CellSize apart from an offset and marks terrain from named coordinate lists.
 * Track is added by CanAddLink, which checks terrain and direction, followed by AddLink, which
 * writes the link into both points. The overlap and spacing checks and the nearby-rail and
 * nearby-route lookups read those same per-point link lists.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
    
/// <summary>
/// Owns every Point; links are stored inside the points, and the grid's methods keep both ends of
/// each link in step.
/// </summary>
class PathGrid {
    /// <summary>
    /// Indexed [x, y] with 0 &lt;= x &lt; Width and 0 &lt;= y &lt; Height; the constructor fills
    /// every cell, so no valid index holds null.
    /// </summary>
    private Point[,] Grid;
    /// <summary>
    /// Point (i, j) sits at world x = offset.x + i*cellSize and world z = offset.y + j*cellSize.
    /// Example: 3×2 grid, offset (10, 20), cellSize 5 gives MinCoord (10,0,20) and MaxCoord
    /// (20,0,25).
    /// </summary>
    internal PathGrid(int wid, int heig, Dictionary<string, List<Tuple<int,int>>> pointData, Vector2 offset, float cellSize) {
        Width = wid;
        Height = heig;
        CellSize = cellSize;
        Grid = new Point[Width, Height];
        MinCoord = new Vector3(offset.x, 0, offset.y);
        MaxCoord = new Vector3(MinCoord.x + (Width-1) * cellSize, 0, MinCoord.z + (Height-1) * cellSize);

        for(int i = 0; i != Width; ++i) {
            for(int j = 0; j != Height; ++j) {
                Grid[i,j] = new Point(offset.x + i * cellSize, offset.y + j * cellSize, i, j);
            }
        }

        // Terrain lists are applied in a fixed order and each overwrites the last, so a cell in
        // several lists ends up Blocked over water, and water over a one-direction type. A missing
        // key skips that type.
        if(pointData.ContainsKey("GridHOnlyObject")) {
            SetPointType(Point.PType.HorizontalOnly, pointData["GridHOnlyObject"]);
        }
        if(pointData.ContainsKey("GridVOnlyObject")) {
            SetPointType(Point.PType.VerticalOnly, pointData["GridVOnlyObject"]);
        }
        if(pointData.ContainsKey("GridWaterBigObject")) {
            SetPointType(Point.PType.WaterBig, pointData["GridWaterBigObject"]);
        }
        if(pointData.ContainsKey("GridWaterSmallObject")) {
            SetPointType(Point.PType.WaterSmall, pointData["GridWaterSmallObject"]);
        }
        if(pointData.ContainsKey("GridBlockObject")) {
            SetPointType(Point.PType.Blocked, pointData["GridBlockObject"]);
        }        
    }

    /// <summary>
    /// World positions of the first and last corner points (y is 0), used only to clamp positions
    /// in MakeValidCoord(Vector3).
    /// </summary>
    internal Vector3 MinCoord { get; private set; }
    internal Vector3 MaxCoord { get; private set; }
    internal int Width { get; private set; }
    internal int Height { get; private set; }
    internal float CellSize { get; private set; }

    /// <summary>
    /// Out-of-range entries are logged and skipped rather than thrown, so one bad coordinate does
    /// not stop the rest of the list from being applied.
    /// </summary>
    private void SetPointType(Point.PType type, List<Tuple<int,int>> points) {
        foreach(Tuple<int,int> p in points) {
            if(IsValidCoord(p.First, p.Second)) {
                Grid[p.First, p.Second].SetPointType(type);
            } else {
                Debug.LogError("Invalid point coord (" + p.First + ", " + p.Second + ") Must be >= 0, x < " + Width + ", y < " + Height);
            }
        }

    }

    /// <summary>
    /// Maps world x/z to indices by dividing by the cell size truncated to an int and adding
    /// (Width-1)/2, which places the world origin at the grid's middle index. Example: CellSize 10,
    /// Width 11, bounds.min.x -23 gives -2.3 + 5 = 2.7, truncated to 2.
    /// </summary>
    internal void SetPointType(Bounds bounds, Point.PType type) {
        Vector2Int min = MakeValidCoord((int)(bounds.min.x / (int)CellSize + (Width-1)/2), (int)(bounds.min.z / (int)CellSize + (Height-1)/2));
        Vector2Int max = MakeValidCoord((int)(bounds.max.x / (int)CellSize + (Width-1)/2), (int)(bounds.max.z / (int)CellSize + (Height-1)/2));

        // After this shift the loops cover min+1 through the clamped max, both ends included.
        // Example: min 2, max 4 marks columns 3 and 4. Because clamping happens first, indices
        // stay between 1 and Width-1, so column and row 0 are not reached here.
        min = min + Vector2Int.one;
        max = max + Vector2Int.one;

        for(int i = min.x; i < max.x; ++i) {
            for(int j = min.y; j < max.y; ++j) {
                Point p = GetPointOrNull(i,j);
                if(p != null) {
                    p.SetPointType(type);
                }
            }
        }
    }

    /// <summary>
    /// Logs and returns null for an index outside the grid. Use GetPointOrNull when probing near an
    /// edge, where misses are expected.
    /// </summary>
    internal Point GetPoint(int x, int y) {
        if(IsValidCoord(x, y)) {
            return Grid[x, y];
        }
        Debug.LogError("Invalid point coord: x=" + x + ", y = " + y );
        return null; 
    }

    internal Point GetPointOrNull(int x, int y) {
        if(IsValidCoord(x,y)) {
            return Grid[x, y];
        }
        return null;
    }

    internal bool IsValidCoord(int x, int y) {
        if(x < 0 || y < 0 || x >= Width || y >= Height) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Clamps each axis on its own. Example on a 5×5 grid: (-3, 7) becomes (0, 4).
    /// </summary>
    internal Vector2Int MakeValidCoord(int x, int y) {
        if(x < 0) x = 0;
        if(x >= Width) x = Width-1;
        if(y < 0) y = 0;
        if(y >= Height) y = Height-1;
        return new Vector2Int(x,y);
    }

    internal Vector2Int MakeValidCoord(Vector2Int coord) {
        return MakeValidCoord(coord.x, coord.y);
    }

    /// <summary>
    /// Clamps world x and z into the MinCoord..MaxCoord box. The returned y is 0 whatever the input
    /// y was.
    /// </summary>
    internal Vector3 MakeValidCoord(Vector3 coord) {
        Vector3 validCoord = new Vector3(Mathf.Max(MinCoord.x, coord.x), 0f, Mathf.Max(MinCoord.z, coord.z));
        validCoord.x = Mathf.Min(validCoord.x, MaxCoord.x);
        validCoord.z = Mathf.Min(validCoord.z, MaxCoord.z);
        return validCoord;
    }

    /// <summary>
    /// Checks the range first, because HasNeighbours throws on an invalid index. This makes the
    /// method usable for scanning windows that cross the grid edge.
    /// </summary>
    internal bool HasRailwayInCoord(int x, int y) {
        if(IsValidCoord(x, y) == false) return false;
        return HasNeighbours(x, y);
    }

    /// <summary>
    /// Scans the 5×5 block of cells around searchAreaCenter. For each link of a railed point it
    /// measures the distance from position3D to the link centre and to both endpoints. A link whose
    /// smallest distance beats the best so far (starting at 15 world units) wins, and its closer
    /// endpoint is kept. Returns searchAreaCenter when nothing is nearer than 15.
    /// </summary>
    internal Vector2Int FindNearestPointOnRailway(Vector2Int searchAreaCenter, Vector3 position3D) {
        int coordOffset = 2;
        Point nearestPoint = null;
        float nearestDistance = 15f;

        for(int i = searchAreaCenter.x - coordOffset; i <= searchAreaCenter.x + coordOffset; ++i) {
            for(int j = searchAreaCenter.y - coordOffset; j <= searchAreaCenter.y + coordOffset; ++j) {
                Point p = GetPointOrNull(i, j);
                if(p == null) continue;
                if(p.HasNeighbours() == false) continue;

                foreach(Point.Neighbour n in p.Neighbours) {
                    float dist1 = (n.center - position3D).magnitude;
                    float dist2 = (p.GetPosition3D() - position3D).magnitude;
                    float dist3 = (n.point.GetPosition3D() - position3D).magnitude;

                    float nearest = Mathf.Min(dist1, dist2, dist3);
                    // Example: link centre 4 away, p 6 away, neighbour 9 away. The nearest value
                    // is 4, which is under 15, and p is chosen because 6 < 9; the centre only
                    // decides whether the link wins.
                    if(nearest < nearestDistance) {
                        nearestDistance = nearest;
                        nearestPoint = dist2 < dist3 ? p : n.point; 
                    }
                }
            }
        }

        if(nearestPoint != null) {
            return new Vector2Int(nearestPoint.X, nearestPoint.Y);
        } else {
            return searchAreaCenter;
        }
    }

    /// <summary>
    /// Unions the routes of every railed point in the 5×5 window around coord; the set removes
    /// duplicates.
    /// </summary>
    internal HashSet<Route> CollectRoutesNearCoord(Vector2Int coord) {
        HashSet<Route> result = new HashSet<Route>();
        int radius = 2;
        for(int i = -radius; i <= radius; ++i) {
            for(int j = -radius; j <= radius; ++j) {
                if(HasRailwayInCoord(coord.x + i, coord.y + j)) {                   
                    HashSet<Route> routes = GetPoint(coord.x + i, coord.y + j).GetUniqueRoutes();
                    // GetUniqueRoutes returns null for a point that never stored a route, so such
                    // points add nothing.
                    if(routes != null) {
                        result.UnionWith(routes);
                    }   
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Looks only at locked railed points in the 5×5 window and asks the train manager which train
    /// holds each lock. It collects that train's route when GetRoute yields a Route; the `as` cast
    /// gives null for any other type, and that case is skipped.
    /// </summary>
    internal HashSet<Route> CollectRoutesWithTrainNearCoord(Vector2Int coord) {
        HashSet<Route> result = new HashSet<Route>();
        int radius = 2;
        for(int i = -radius; i <= radius; ++i) {
            for(int j = -radius; j <= radius; ++j) {
                if(IsValidCoord(coord.x + i, coord.y + j) == false) continue;
                if(HasRailwayInCoord(coord.x + i, coord.y + j)) {                   
                    Point point = GetPoint(coord.x + i, coord.y + j);
                    if(point.IsLocked()) {
                        Train train = Game.mTrainManager.FindTrainAtLockedPoint(point);
                        if(train == null) {
                            Debug.LogError("Failed to find train at locked point.");
                        } else {
                            Route r = train.GetRoute() as Route;
                            if(r != null) {
                                result.Add(r);
                            }
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// These three accessors throw on an invalid index instead of returning a default, so callers
    /// must range-check first.
    /// </summary>
    internal bool HasNeighbours(int x, int y) {
        if(IsValidCoord(x, y) == false) {
            throw new System.Exception("Invalid grid coord: x = " + x + ", y = " + y);
        }
        return Grid[x,y].HasNeighbours();
    }          

    internal bool IsDirectionValid(int x, int y, Point.Direction newDir) {
        if(IsValidCoord(x, y) == false) {
            throw new System.Exception("Invalid grid coord: x = " + x + ", y = " + y);
        }        
        return Grid[x,y].IsDirectionValid(newDir);
    }

    internal Point.Direction GetDirection(int x, int y) {
        if(IsValidCoord(x, y) == false) {
            throw new System.Exception("Invalid grid coord: x = " + x + ", y = " + y);
        }        
        return Grid[x,y].GetDirection();
    }


    /// <summary>
    /// Rejection order: an index off the grid, an existing link (HasLink throws if only one side is
    /// linked), either end Blocked, then the water rules, then each point's own direction rule.
    /// Example: water at (3,4) linked to (3,6) as Horizontal fails, because horizontal links over
    /// water need y1 == y2.
    /// </summary>
    internal bool CanAddLink(int x1, int y1, int x2, int y2, Point.Direction direction1, Point.Direction direction2) {
        if(IsValidCoord(x1, y1) == false || IsValidCoord(x2, y2) == false) {
            return false;
        } 

        Point p1 = Grid[x1, y1];
        Point p2 = Grid[x2, y2];        

        if(HasLink(p1, p2)) {
            return false;
        }   

        Point.PType type1 = p1.GetPointType();
        Point.PType type2 = p2.GetPointType();
        if(type1 == Point.PType.Blocked || type2 == Point.PType.Blocked) {
            return false;
        }
        // Over water both ends must share one direction, and the link must lie along that axis:
        // same row for Horizontal, same column for Vertical.
        if(type1 == Point.PType.WaterBig || type2 == Point.PType.WaterBig || type1 == Point.PType.WaterSmall || type2 == Point.PType.WaterSmall) {
            if(direction1 != direction2) {
                return false;
            }
            if(direction1 == Point.Direction.Horizontal && y1 != y2) {
                return false;
            }
            if(direction1 == Point.Direction.Vertical && x1 != x2) {
                return false;
            }            
        }

        // IsDirectionValid also applies HorizontalOnly/VerticalOnly terrain and requires agreement
        // with any links the point already has.
        return p1.IsDirectionValid(direction1) && p2.IsDirectionValid(direction2);
    }


    /// <summary>
    /// True only when the points are linked and the sample type stored on p1's side equals type;
    /// p2's copy is not consulted.
    /// </summary>
    internal bool HasLink(int x1, int y1, int x2, int y2, RailwaySamplePool.SampleType type) {
        if(IsValidCoord(x1, y1) == false || IsValidCoord(x2, y2) == false) {
            return false;
        }

        Point p1 = Grid[x1, y1];
        Point p2 = Grid[x2, y2];

        if(HasLink(p1, p2) == false) {
            return false;
        }
        return p1.GetNeighbour(p2).type == type;
    }
    
    /// <summary>
    /// Throws when CanAddLink refuses. Both points get an entry with the same centre, sample object
    /// and type, which keeps the both-sides rule that HasLink enforces. Directions are set after
    /// the links, and SetDirection throws if a point already runs the other way.
    /// </summary>
    internal void AddLink(int x1, int y1, int x2, int y2, Vector3 linkCenter, Point.Direction direction1, Point.Direction direction2, GameObject sample, 
                          RailwaySamplePool.SampleType type) {
        if(CanAddLink(x1, y1, x2, y2, direction1, direction2) == false) {
            throw new Exception("Can't add new link between neighbours.");
        }

        Point p1 = Grid[x1, y1];
        Point p2 = Grid[x2, y2];

        p1.AddNeighbour(p2, linkCenter, sample, type);
        p2.AddNeighbour(p1, linkCenter, sample, type);

        p1.SetDirection(direction1);
        p2.SetDirection(direction2);
    }   

    /// <summary>
    /// The candidate link is the 2D polyline point1 → pointCenter → point2 in world x/z. Each
    /// existing link is treated as the two segments point → centre → neighbour. The search window
    /// is the index box of the two ends widened by 1, or by 2 when the link is straight (same row
    /// or column).
    /// </summary>
    internal bool HasLinkIntersection(int x1, int y1, int x2, int y2, Vector2 point1, Vector2 pointCenter, Vector2 point2) {
        int offset = 1;
        if(x1 == x2 || y1 == y2) offset = 2;
        MathUtil.MinMax xMinMax = new MathUtil.MinMax(x1, x2);
        MathUtil.MinMax yMinMax = new MathUtil.MinMax(y1, y2);
        Vector2 point = new Vector2();
        for(int x = xMinMax.Min - offset; x <= xMinMax.Max + offset; ++x) {
            for(int y = yMinMax.Min - offset; y <= yMinMax.Max + offset; ++y) {
                Point p1 = GetPointOrNull(x, y);
                if(p1 == null) continue;
                if(p1.HasNeighbours() == false) continue;

                foreach(Point.Neighbour n in p1.Neighbours) {
                    Vector2 center2 = new Vector2(n.center.x, n.center.z);
                    // Two links whose centres lie within 0.05 of each other count as overlapping
                    // even if no segments cross.
                    if(MathUtil.IsNear(pointCenter, center2, 0.05f)) {
                        return true;
                    }
                    // Each of the candidate's two halves is tested against both halves of the
                    // existing link, four tests in all. A crossing counts unless MathUtil.IsNear
                    // reports it within 0.05 of point1 or point2, which lets links share end
                    // points.
                    if(MathUtil.Intersection(point1, pointCenter, p1.GetPosition2D(), center2, ref point)) {
                        if(MathUtil.IsNear(point, point1, point2, 0.05f) == false) {
                            return true;
                        }
                    }
                    if(MathUtil.Intersection(point1, pointCenter, center2, n.point.GetPosition2D(), ref point)) {
                        if(MathUtil.IsNear(point, point1, point2, 0.05f) == false) {
                            return true;
                        }
                    }

                    if(MathUtil.Intersection(pointCenter, point2, p1.GetPosition2D(), center2, ref point)) {
                        if(MathUtil.IsNear(point, point1, point2, 0.05f) == false) {
                            return true;
                        }
                    }
                    if(MathUtil.Intersection(pointCenter, point2, center2, n.point.GetPosition2D(), ref point)) {
                        if(MathUtil.IsNear(point, point1, point2, 0.05f) == false) {
                            return true;
                        }
                    }
                }
           }
        }        
        return false;
    }

    /// <summary>
    /// Compares the new sample's index box against every nearby existing sample that needs the
    /// check, using the private overload. It returns false at the first clash. SampleType.Bad is
    /// only logged; NeedSamplePlacementCheck exempts it, so the method then returns true.
    /// </summary>
    internal bool CheckSampleTypePlacement(int x1, int y1, int x2, int y2, RailwaySamplePool.SampleType sampleType) {
        if(sampleType == RailwaySamplePool.SampleType.Bad) {
            Debug.LogError("SampleType.Bad is invalid.");
        }
        if(NeedSamplePlacementCheck(sampleType) == false) {
            return true;
        }
        MathUtil.MinMax xMinMax = new MathUtil.MinMax(x1, x2);
        MathUtil.MinMax yMinMax = new MathUtil.MinMax(y1, y2);
        MathUtil.MinMax minmax1, minmax2;
        
        // Reused through Reset for each neighbour rather than created per pair.
        minmax1 = new MathUtil.MinMax(0,0);
        minmax2 = new MathUtil.MinMax(0,0);
        
        int offset = 1;
        // The window is the new link's index box widened by one cell on every side. A link with
        // both ends in the window is visited from each end, which gives the same answer twice.
        for(int x = xMinMax.Min - offset; x <= xMinMax.Max + offset; ++x) {
            for(int y = yMinMax.Min - offset; y <= yMinMax.Max + offset; ++y) {
                Point p1 = GetPointOrNull(x, y);
                if(p1 == null) continue;
                if(p1.HasNeighbours() == false) continue;

                foreach(Point.Neighbour n in p1.Neighbours) {
                    if(NeedSamplePlacementCheck(n.type) == false) continue;
                    // Builds the existing link's index box from the visited point and its
                    // neighbour.
                    minmax1.Reset(x, n.point.X);
                    minmax2.Reset(y, n.point.Y);
                    bool samplePlacementValid = CheckSampleTypePlacement(xMinMax, yMinMax, sampleType, minmax1, minmax2, n.type);
                    if(samplePlacementValid == false) {
                        return false;
                    }
                }
            }
        }
    
        return true;
    }

    /// <summary>
    /// Clash rules on grid index boxes, where x1/y1 belong to the first sample and x2/y2 to the
    /// second. Pairs are listed in both orders, so swapping the arguments gives the same result.
    /// Returns true when no rule fires.
    /// </summary>
    private bool CheckSampleTypePlacement(
            MathUtil.MinMax x1, MathUtil.MinMax y1, RailwaySamplePool.SampleType sampleType1,
            MathUtil.MinMax x2, MathUtil.MinMax y2, RailwaySamplePool.SampleType sampleType2) {
        if(sampleType1 == sampleType2) {
            if(sampleType1 == RailwaySamplePool.SampleType.ConnectDU || sampleType1 == RailwaySamplePool.SampleType.ConnectUD) {
                // Two equal up/down connect samples on the same bottom row clash if their left
                // columns are less than 3 apart. Example: x1.Min 2 and x2.Min 4 differ by 2, so
                // the placement is rejected.
                if(y1.Min == y2.Min && Mathf.Abs(x1.Min - x2.Min) < 3) {
                    return false;
                }
                // Rows one apart clash when the horizontal overlap, measured on the side the slope
                // leans toward, is 1 or 2 cells. Example for ConnectDU: x1 [2,6], y1.Min 3 against
                // x2 [5,9], y2.Min 4 gives 6 - 5 = 1, so it is rejected.
                if(Mathf.Abs(y1.Min-y2.Min) == 1) {
                    if(sampleType1 == RailwaySamplePool.SampleType.ConnectDU) {
                        int xOffset = (y1.Min < y2.Min) ? (x1.Max - x2.Min) : (x2.Max - x1.Min);
                        if(xOffset == 1 || xOffset == 2) return false;
                    }
                    if(sampleType1 == RailwaySamplePool.SampleType.ConnectUD) {
                        int xOffset = (y1.Min < y2.Min) ? (x2.Max - x1.Min) : (x1.Max - x2.Min);
                        if(xOffset == 1 || xOffset == 2) return false;
                    }
                }                    
            }
            // The left/right connect rules mirror the rules above with the x and y axes swapped.
            if(sampleType1 == RailwaySamplePool.SampleType.ConnectLR || sampleType1 == RailwaySamplePool.SampleType.ConnectRL) {
                if(x1.Min == x2.Min && Mathf.Abs(y1.Min - y2.Min) < 3) {
                    return false;
                }
                if(Mathf.Abs(x1.Min - x2.Min) == 1) {
                    if(sampleType1 == RailwaySamplePool.SampleType.ConnectLR) {
                        int yOffset = (x1.Min < x2.Min) ? (y1.Max - y2.Min) : (y2.Max - y1.Min);
                        if(yOffset == 1 || yOffset == 2) return false;
                    }
                    if(sampleType1 == RailwaySamplePool.SampleType.ConnectRL) {
                        int yOffset = (x1.Min < x2.Min) ? (y2.Max - y1.Min) : (y1.Max - y2.Min);
                        if(yOffset == 1 || yOffset == 2) return false;
                    }
                }                   
            }
        }
        // Circle2 next to Circle4 clashes when the Circle4 box starts one column right and one row
        // below; the next check is the mirror case with the arguments reversed.
        if(sampleType1 == RailwaySamplePool.SampleType.Circle2 && sampleType2 == RailwaySamplePool.SampleType.Circle4 && 
                x2.Min - x1.Min == 1 && y2.Min - y1.Min == -1) {
            return false;
        }
        if(sampleType2 == RailwaySamplePool.SampleType.Circle2 && sampleType1 == RailwaySamplePool.SampleType.Circle4 && 
                x1.Min - x2.Min == 1 && y1.Min - y2.Min == -1) {
            return false;
        }
        // Circle1 and Circle3 clash when the Circle3 box starts one column right and one row
        // above, in either order.
        if(sampleType1 == RailwaySamplePool.SampleType.Circle1 && sampleType2 == RailwaySamplePool.SampleType.Circle3 && 
                x2.Min - x1.Min == 1 && y2.Min - y1.Min == 1) {
            return false;
        }
        if(sampleType2 == RailwaySamplePool.SampleType.Circle1 && sampleType1 == RailwaySamplePool.SampleType.Circle3 && 
                x1.Min - x2.Min == 1 && y1.Min - y2.Min == 1) {
            return false;
        }            

        // Circle pairs also clash when one box's edge touches the other's and the far edges on the
        // other axis differ by exactly one.
        if(sampleType1 == RailwaySamplePool.SampleType.Circle1 && sampleType2 == RailwaySamplePool.SampleType.Circle3) {
            if((x1.Max == x2.Min && y1.Max - y2.Max == 1) || (y1.Max == y2.Min && x1.Max - x2.Max == 1)) {
                return false;
            }
        }
        if(sampleType1 == RailwaySamplePool.SampleType.Circle3 && sampleType2 == RailwaySamplePool.SampleType.Circle1) {
            if((x2.Max == x1.Min && y2.Max - y1.Max == 1) || (y2.Max == y1.Min && x2.Max - x1.Max == 1)) {
                return false;
            }
        }
        if(sampleType1 == RailwaySamplePool.SampleType.Circle2 && sampleType2 == RailwaySamplePool.SampleType.Circle4) {
            if((x1.Max == x2.Min && y2.Max - y1.Max == 1) || (y1.Min == y2.Max && x1.Max - x2.Max == 1)) {
                return false;
            }
        }
        if(sampleType1 == RailwaySamplePool.SampleType.Circle4 && sampleType2 == RailwaySamplePool.SampleType.Circle2) {
            if((x2.Max == x1.Min && y1.Max - y2.Max == 1) || (y1.Max == y2.Min && x2.Max - x1.Max == 1)) {
                return false;
            }
        }

        // The helper sorts the pair into circle and connect roles. Valid is false for any other
        // mix, and then the remaining rules are skipped.
        CircleConnectSampleHelper circleConnect = new CircleConnectSampleHelper(x1, y1, sampleType1, x2, y2, sampleType2);
        if(circleConnect.Valid) {
            if(circleConnect.CircleType == RailwaySamplePool.SampleType.Circle1) {
                if(circleConnect.ConnectType == RailwaySamplePool.SampleType.ConnectRL) {
                    // For each circle and connect pairing, the boxes clash when they touch along
                    // the named edge and the offset between their edges on the other axis is 0 or
                    // 1. Example: circle Y.Max 5, connect Y.Max 4 with circle X.Max equal to
                    // connect X.Min gives offset 1, so it is rejected.
                    int offset = circleConnect.CircleBounds.Y.Max - circleConnect.ConnectBounds.Y.Max;
                    if(circleConnect.CircleBounds.X.Max == circleConnect.ConnectBounds.X.Min) {
                        if(offset == 0 || offset == 1) return false;
                    } 
                }
                if(circleConnect.ConnectType == RailwaySamplePool.SampleType.ConnectUD) {
                    int offset = circleConnect.CircleBounds.X.Max - circleConnect.ConnectBounds.X.Max;
                    if(circleConnect.CircleBounds.Y.Max == circleConnect.ConnectBounds.Y.Min) {
                        if(offset == 0 || offset == 1) return false;
                    }                        
                }
            } else if(circleConnect.CircleType == RailwaySamplePool.SampleType.Circle2) {
                if(circleConnect.ConnectType == RailwaySamplePool.SampleType.ConnectLR) {
                    int offset = circleConnect.ConnectBounds.Y.Min - circleConnect.CircleBounds.Y.Min;
                    if(circleConnect.CircleBounds.X.Max == circleConnect.ConnectBounds.X.Min) {
                        if(offset == 0 || offset == 1) return false;
                    }
                }
                if(circleConnect.ConnectType == RailwaySamplePool.SampleType.ConnectDU) {
                    int offset = circleConnect.CircleBounds.X.Max - circleConnect.ConnectBounds.X.Max;
                    if(circleConnect.CircleBounds.Y.Min == circleConnect.ConnectBounds.Y.Max) {
                        if(offset == 0 || offset == 1) return false;
                    }                        
                }
            } else if(circleConnect.CircleType == RailwaySamplePool.SampleType.Circle3) {
                if(circleConnect.ConnectType == RailwaySamplePool.SampleType.ConnectRL) {
                    int offset = circleConnect.ConnectBounds.Y.Min - circleConnect.CircleBounds.Y.Min;
                    if(circleConnect.CircleBounds.X.Min == circleConnect.ConnectBounds.X.Max) {
                        if(offset == 0 || offset == 1) return false;
                    } 
                }
                if(circleConnect.ConnectType == RailwaySamplePool.SampleType.ConnectUD) {
                    int offset = circleConnect.ConnectBounds.X.Min - circleConnect.CircleBounds.X.Min;
                    if(circleConnect.CircleBounds.Y.Min == circleConnect.ConnectBounds.Y.Max) {
                        if(offset == 0 || offset == 1) return false;
                    }                        
                }
            } else if(circleConnect.CircleType == RailwaySamplePool.SampleType.Circle4) {
                if(circleConnect.ConnectType == RailwaySamplePool.SampleType.ConnectLR) {
                    int offset = circleConnect.CircleBounds.Y.Max - circleConnect.ConnectBounds.Y.Max;
                    if(circleConnect.CircleBounds.X.Min == circleConnect.ConnectBounds.X.Max) {
                        if(offset == 0 || offset == 1) return false;
                    } 
                }
                if(circleConnect.ConnectType == RailwaySamplePool.SampleType.ConnectDU) {
                    int offset = circleConnect.ConnectBounds.X.Min - circleConnect.CircleBounds.X.Min;
                    if(circleConnect.CircleBounds.Y.Max == circleConnect.ConnectBounds.Y.Min) {
                        if(offset == 0 || offset == 1) return false;
                    }                        
                }
            }
        }
        
        return true;
    }

    /// <summary>
    /// Straight lines, every bridge piece and Bad skip the spacing check. All other sample types,
    /// including circles and connects, are checked.
    /// </summary>
    private bool NeedSamplePlacementCheck(RailwaySamplePool.SampleType sampleType) {
        switch(sampleType) {
            case RailwaySamplePool.SampleType.Bad:
            case RailwaySamplePool.SampleType.LineH:
            case RailwaySamplePool.SampleType.LineV:
            case RailwaySamplePool.SampleType.BridgeHBigLeft:
            case RailwaySamplePool.SampleType.BridgeHBigMid:
            case RailwaySamplePool.SampleType.BridgeHBigRight:
            case RailwaySamplePool.SampleType.BridgeHSmallLeft:
            case RailwaySamplePool.SampleType.BridgeHSmallMid:
            case RailwaySamplePool.SampleType.BridgeHSmallRight:
            case RailwaySamplePool.SampleType.BridgeVBigUp:
            case RailwaySamplePool.SampleType.BridgeVBigMid:
            case RailwaySamplePool.SampleType.BridgeVBigDown:
            case RailwaySamplePool.SampleType.BridgeVSmallUp:
            case RailwaySamplePool.SampleType.BridgeVSmallMid:
            case RailwaySamplePool.SampleType.BridgeVSmallDown:
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// For circle and connect samples, every cell lying under the sample, given as an offset from
    /// the box's minimum corner, must be Normal terrain. Example: a ConnectUD box with minimum
    /// (4,7) checks (5..7,7) and (5..7,8). A cell off the grid is logged and skipped rather than
    /// rejected. Other types pass.
    /// </summary>
    internal bool CheckPointsUnderBigSamples(MathUtil.MinMax x1, MathUtil.MinMax y1, RailwaySamplePool.SampleType sampleType) {
        if(RailwaySamplePool.IsCircle(sampleType) || RailwaySamplePool.IsConnect(sampleType)) {
            Vector2Int[] midpoints = CircleConnectSampleHelper.GetMidPointCoordOfsets(sampleType);
            foreach(Vector2Int offset in midpoints) {
                Point p = GetPointOrNull(x1.Min + offset.x, y1.Min + offset.y);
                if(p == null) {
                    Debug.LogError("No mid point in coord: " + new Vector2Int(x1.Min + offset.x, y1.Min + offset.y));
                    continue;
                }
                if(p.GetPointType() != Point.PType.Normal) {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Removes both sides only when linked; HasLink throws first if just one side has the entry.
    /// </summary>
    internal void RemoveLink(Point p1, Point p2) {        
        if(HasLink(p1, p2)) {
            p1.RemoveNeighbour(p2);
            p2.RemoveNeighbour(p1);
        }
    }
    
    /// <summary>
    /// Returns false for an index off the grid instead of throwing.
    /// </summary>
    internal bool HasLink(int x1, int y1, int x2, int y2) {
        if(IsValidCoord(x1, y1) == false || IsValidCoord(x2, y2) == false) {
            return false;
        }          
        return HasLink(Grid[x1,y1], Grid[x2,y2]);    
    }

    /// <summary>
    /// Enforces that links are symmetric. Example: p1 lists p2 but p2 does not list p1, so XOR is
    /// true and an exception is thrown. Neither side listed returns false.
    /// </summary>
    internal bool HasLink(Point p1, Point p2) {
        bool neighbor1 = p1.HasNeighbour(p2);
        bool neighbor2 = p2.HasNeighbour(p1);
        if( (neighbor1 ^ neighbor2) == true ) {
            throw new Exception("Point link error. Both neighbours must have links to each other (" + p1.X + "," + p1.Y 
             + "),(" + p2.X + "," + p2.Y + ")");
        }
        return neighbor1 && neighbor2;
    }


    /// <summary>
    /// Runs Point.DebugCheck on every cell; problems are only logged.
    /// </summary>
    internal void DebugCheckPoints() {
        for(int x = 0; x != Width; ++x) {
            for(int y = 0; y != Height; ++y) {
                Grid[x,y].DebugCheck(x,y);
            }
        }
    }


    /// <summary>
    /// One grid node. It holds its world position, its indices, terrain and direction, link lists,
    /// parallel route lists, a lock flag and a station. Its link and route lists are created on
    /// first use, so a fresh point has none of them.
    /// </summary>
    internal class Point {
    /// <summary>
    /// x and y are the world x and z coordinates; indexX and indexY are the grid indices. mType
    /// starts as Normal, the enum's first value.
    /// </summary>
    internal Point(float x, float y, int indexX, int indexY) {
        mPosition = new Vector2(x, y);
        X = indexX;
        Y = indexY;
    }
        internal enum Direction { Horizontal, Vertical, None };
        /// <summary>
        /// int.MaxValue is the resting value. DebugCheck reports any other value as an error, so
        /// anything that writes this field must set it back.
        /// </summary>
        internal int PathDistance = int.MaxValue;           
        internal enum PType { Normal, Blocked, WaterBig, WaterSmall, HorizontalOnly, VerticalOnly};

        private PType mType;
        private Direction mDirection = Direction.None;

        /// <summary>
        /// Blocked counts as neither water nor ground.
        /// </summary>
        internal static bool IsWater(PType type) {
            return type == PType.WaterBig || type == PType.WaterSmall;
        }

        internal static bool IsGround(PType type) {
            return type == PType.Normal || type == PType.HorizontalOnly || type == PType.VerticalOnly;
        }

        internal int X { get; private set; }
        internal int Y { get; private set;}
        internal void SetPointType(PType type) {
            mType = type;
            UpdateDebugObject();
        }

        internal PType GetPointType() {
            return mType;
        }

        /// <summary>
        /// Exposes the live list, which is null until the first link is added, so callers test
        /// HasNeighbours before iterating. The setter does nothing.
        /// </summary>
        internal IEnumerable<Neighbour> Neighbours { 
            get { return mNeighbours; } 
            private set { ; }
        }

        private List<Neighbour> mNeighbours;
        /// <summary>
        /// Holds links taken out of mNeighbours by BlockNeighboure until they are unblocked; they
        /// are then invisible to HasNeighbours and to lookups.
        /// </summary>
        private List<Neighbour> mBlockedNeighbours;
        private Vector2 mPosition;

        /// <summary>
        /// Parallel lists: entry i means route Routes[i] leaves this point toward
        /// RouteNextPoint[i]. Both are created together in InitRouteData and always edited at the
        /// same index.
        /// </summary>
        private List<Route> Routes;
        private List<Point> RouteNextPoint;

        private GameObject DebugObject;
        private bool Locked;
        private Station mStation;

        internal bool HasNeighbours() {
            if(mNeighbours == null) return false;
            return mNeighbours.Count > 0;
        }


        /// <summary>
        /// Throws on a duplicate neighbour. After each add the list is sorted by each entry's
        /// GetHashCode value, so order does not follow insertion.
        /// </summary>
        internal void AddNeighbour(Point neighbour, Vector3 center, GameObject sample, RailwaySamplePool.SampleType type) {
            if(mNeighbours == null) {
                mNeighbours = new List<Neighbour>();
            }
            foreach(Neighbour n in mNeighbours) {
                if(n.point == neighbour) {
                    throw new System.Exception("Neighbour point already in list");
                }
            }

            mNeighbours.Add(new Neighbour(neighbour, center, sample, type));
			mNeighbours.Sort((Neighbour x, Neighbour y) => {
				return x.GetHashCode().CompareTo(y.GetHashCode());
			});
        }

        internal void RemoveNeighbour(Point point) {
            if(mNeighbours == null) {
                return;
            }
            // Stops at the first match; the break is needed because removing from a List while a
            // foreach continues over it throws InvalidOperationException.
            foreach(Neighbour n in mNeighbours) {
                if(n.point == point) {
                    mNeighbours.Remove(n);
                    break;
                }
            }  
            // With no links left the direction returns to None, so the point can later take either
            // direction.
            if(mNeighbours.Count == 0) {
                mDirection = Direction.None;
            }     
        }

        internal bool HasNeighbour(Point neighbour) {
            if(mNeighbours == null) return false;
            foreach(Neighbour n in mNeighbours) {
                if(n.point == neighbour) return true;
            } 
            return false;
        }

        /// <summary>
        /// Returns Neighbour.Zero (null point, type Bad) when there is no link, so callers can test
        /// the point or the type.
        /// </summary>
        internal Neighbour GetNeighbour(Point point) {
            if(mNeighbours == null) return Neighbour.Zero;
            foreach(Neighbour n in mNeighbours) {
                if(n.point == point) return n;
            } 
            return Neighbour.Zero;
        }

        internal bool HasBlockedNeighbour(Point neighbour) {
            if(mBlockedNeighbours == null) return false;
            foreach(Neighbour n in mBlockedNeighbours) {
                if(n.point == neighbour) return true;
            }
            return false;
        }

        /// <summary>
        /// Moves the entry to the blocked list on this point only; DebugCheck expects the other
        /// point to block this one too. Returning right after Remove avoids continuing an
        /// enumeration of a changed list.
        /// </summary>
        internal void BlockNeighboure(Point np) {
            if(mBlockedNeighbours == null) {
                mBlockedNeighbours = new List<Neighbour>();
            }

            foreach(Neighbour n in mNeighbours) {
                if(n.point == np) {
                    mNeighbours.Remove(n);
                    mBlockedNeighbours.Add(n);
			        mBlockedNeighbours.Sort((Neighbour x, Neighbour y) => {
				        return x.GetHashCode().CompareTo(y.GetHashCode());
			        });
                    return;
                }
            }            
        }

        /// <summary>
        /// Moves the entry back and re-sorts so the order matches AddNeighbour's.
        /// </summary>
        internal void UnblockNeighboure(Point np) {
            if(mBlockedNeighbours == null) return;
            foreach(Neighbour n in mBlockedNeighbours) {
                if(n.point == np) {
                    mNeighbours.Add(n);
			        mNeighbours.Sort((Neighbour x, Neighbour y) => {
				        return x.GetHashCode().CompareTo(y.GetHashCode());
			        });
                    mBlockedNeighbours.Remove(n);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns every blocked link at once and empties the blocked list.
        /// </summary>
        internal void UnblockNeighboures() {
            if(mBlockedNeighbours == null) return;
            mNeighbours.AddRange(mBlockedNeighbours);
            mNeighbours.Sort((Neighbour x, Neighbour y) => {
				return x.GetHashCode().CompareTo(y.GetHashCode());
			});
            mBlockedNeighbours.Clear();
        }        

        /// <summary>
        /// Vector3.zero means no link to that neighbour.
        /// </summary>
        internal Vector3 GetLinkCenter(Point neighbour) {
            if(mNeighbours == null) {
                return Vector3.zero;
            }            
            foreach(Neighbour n in mNeighbours) {
                if(n.point == neighbour) {
                    return n.center;
                }
            }
            return Vector3.zero;
        }

        /// <summary>
        /// For connect samples it returns five points along the link through its centre, offset
        /// ±13.33 and ±6.665 along the long axis and ±4.25 and ±2.41 across. DU rises in z as x
        /// grows; UD falls. The array is reversed so it runs from this point toward neighbour.
        /// Example: ConnectDU centre (100,50) with this point left of the neighbour gives
        /// (86.67,45.75) … (113.33,54.25).
        /// </summary>
        internal Vector2[] GetLinkMiddlePoints(Point neighbour) {
            if(mNeighbours == null) {
                return null;
            }
            foreach(Neighbour n in mNeighbours) {
                if(n.point == neighbour) {
                    switch(n.type) {
                        case RailwaySamplePool.SampleType.ConnectDU: {
                            Vector2[] result = new Vector2[5];
                            result[0] = new Vector2(n.center.x - 13.33f, n.center.z - 4.25f);
                            result[1] = new Vector2(n.center.x - 6.665f, n.center.z - 2.41f);
                            result[2] = new Vector2(n.center.x, n.center.z);
                            result[3] = new Vector2(n.center.x + 6.665f, n.center.z + 2.41f);
                            result[4] = new Vector2(n.center.x + 13.33f, n.center.z + 4.25f);
                            if(mPosition.x > neighbour.mPosition.x) {
                                Array.Reverse(result);
                            }
                            return result;
                        }
                        case RailwaySamplePool.SampleType.ConnectUD: {
                            Vector2[] result = new Vector2[5];
                            result[0] = new Vector2(n.center.x - 13.33f, n.center.z + 4.25f);
                            result[1] = new Vector2(n.center.x - 6.665f, n.center.z + 2.41f);
                            result[2] = new Vector2(n.center.x, n.center.z);
                            result[3] = new Vector2(n.center.x + 6.665f, n.center.z - 2.41f);
                            result[4] = new Vector2(n.center.x + 13.33f, n.center.z - 4.25f);
                            if(mPosition.x > neighbour.mPosition.x) {
                                Array.Reverse(result);
                            }
                            return result;
                        }
                        case RailwaySamplePool.SampleType.ConnectLR: {
                            Vector2[] result = new Vector2[5];
                            result[0] = new Vector2(n.center.x - 4.25f, n.center.z - 13.33f);
                            result[1] = new Vector2(n.center.x - 2.41f, n.center.z - 6.665f);
                            result[2] = new Vector2(n.center.x, n.center.z);
                            result[3] = new Vector2(n.center.x + 2.41f, n.center.z + 6.665f);
                            result[4] = new Vector2(n.center.x + 4.25f, n.center.z + 13.33f);
                            if(mPosition.y > neighbour.mPosition.y) {
                                Array.Reverse(result);
                            }
                            return result;
                        }
                        case RailwaySamplePool.SampleType.ConnectRL: {
                            Vector2[] result = new Vector2[5];
                            result[0] = new Vector2(n.center.x + 4.25f, n.center.z - 13.33f);
                            result[1] = new Vector2(n.center.x + 2.41f, n.center.z - 6.665f);
                            result[2] = new Vector2(n.center.x, n.center.z);
                            result[3] = new Vector2(n.center.x - 2.41f, n.center.z + 6.665f);
                            result[4] = new Vector2(n.center.x - 4.25f, n.center.z + 13.33f);
                            if(mPosition.y > neighbour.mPosition.y) {
                                Array.Reverse(result);
                            }
                            return result;
                        }
                        // Circle samples give two points on a radius-20 arc centred on a corner of
                        // the two points' box, at π/6 and π/3. Circle1 uses the lower-left corner:
                        // (xmin+17.32, ymin+10) and (xmin+10, ymin+17.32). Circle2–4 use the other
                        // corners, with the reversal rule chosen per case.
                        case RailwaySamplePool.SampleType.Circle1: {
                            Vector2[] result = new Vector2[2];
                            float xmin = Mathf.Min(mPosition.x, neighbour.mPosition.x);
                            float ymin = Mathf.Min(mPosition.y, neighbour.mPosition.y);
                            result[0] = new Vector2(xmin + Mathf.Cos(  Mathf.PI/3 / 2) * 20f,   
                                                    ymin + Mathf.Sin(  Mathf.PI/3 / 2) * 20f);
                            result[1] = new Vector2(xmin + Mathf.Cos(2*Mathf.PI/3 / 2) * 20f,   
                                                    ymin + Mathf.Sin(2*Mathf.PI/3 / 2) * 20f);
                            if(mPosition.y > neighbour.mPosition.y) {
                                Array.Reverse(result);
                            }
                            return result; 
                        }
                        case RailwaySamplePool.SampleType.Circle2: {
                            Vector2[] result = new Vector2[2];
                            float xmin = Mathf.Min(mPosition.x, neighbour.mPosition.x);
                            float ymax = Mathf.Max(mPosition.y, neighbour.mPosition.y);
                            result[0] = new Vector2(xmin + Mathf.Cos(  Mathf.PI/3 / 2) * 20f,   
                                                    ymax - Mathf.Sin(  Mathf.PI/3 / 2) * 20f);
                            result[1] = new Vector2(xmin + Mathf.Cos(2*Mathf.PI/3 / 2) * 20f, 
                                                    ymax - Mathf.Sin(2*Mathf.PI/3 / 2) * 20f);
                            if(mPosition.y < neighbour.mPosition.y) {
                                Array.Reverse(result);
                            } 
                            return result;
                        }
                        case RailwaySamplePool.SampleType.Circle3: {
                            Vector2[] result = new Vector2[2];
                            float xmax = Mathf.Max(mPosition.x, neighbour.mPosition.x);
                            float ymax = Mathf.Max(mPosition.y, neighbour.mPosition.y);
                            result[0] = new Vector2(xmax - Mathf.Cos(  Mathf.PI/3 / 2) * 20f,  
                                                    ymax - Mathf.Sin(  Mathf.PI/3 / 2) * 20f);
                            result[1] = new Vector2(xmax - Mathf.Cos(2*Mathf.PI/3 / 2) * 20f, 
                                                    ymax - Mathf.Sin(2*Mathf.PI/3 / 2) * 20f);
                            if(mPosition.y < neighbour.mPosition.y) {
                                Array.Reverse(result);
                            } 
                            return result;
                        }
                        case RailwaySamplePool.SampleType.Circle4: {
                            Vector2[] result = new Vector2[2];
                            float xmax = Mathf.Max(mPosition.x, neighbour.mPosition.x);
                            float ymin = Mathf.Min(mPosition.y, neighbour.mPosition.y);
                            result[0] = new Vector2(xmax - Mathf.Cos(  Mathf.PI/3 / 2) * 20f,  
                                                    ymin + Mathf.Sin(  Mathf.PI/3 / 2) * 20f);
                            result[1] = new Vector2(xmax - Mathf.Cos(2*Mathf.PI/3 / 2) * 20f,    
                                                    ymin + Mathf.Sin(2*Mathf.PI/3 / 2) * 20f);
                            if(mPosition.y > neighbour.mPosition.y) {
                                Array.Reverse(result);
                            } 
                            return result;
                        }
                        // Any other sample type, such as a straight line or bridge, has no middle
                        // points and yields null.
                        default: return null;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// The terrain restriction applies even to an unlinked point. Otherwise a point without
        /// active links accepts any direction, and a linked one only its current direction.
        /// Example: a VerticalOnly point asked about Horizontal gives false.
        /// </summary>
        internal bool IsDirectionValid(Direction newDir) {
            if(mType == PType.HorizontalOnly && newDir != Direction.Horizontal) {
                return false;
            } else if(mType == PType.VerticalOnly && newDir != Direction.Vertical) {
                return false;
            }
            if(HasNeighbours() == false) {
                return true;
            }
            return mDirection == newDir;
        }


        internal Direction GetDirection() {
            return mDirection;
        }

        internal Vector2 GetPosition2D() {
            return mPosition;
        }

        internal Vector3 GetPosition3D() {
            return new Vector3(mPosition.x, 0f, mPosition.y);
        }

        internal Vector2Int GetArrayCoord() {
            return new Vector2Int(X,Y);
        }

        /// <summary>
        /// Accepts the value only when the point has no direction yet or already has this one; a
        /// conflicting value throws.
        /// </summary>
        internal void SetDirection(Direction dir) {
            if(mDirection == Direction.None || mDirection == dir) {
                mDirection = dir;
            } else {
                throw new Exception("Impossible to set new direction to point.");
            }
        }   

        /// <summary>
        /// Checks that blocked links are blocked on both sides and that PathDistance was reset. It
        /// only logs and never throws; x and y are used only in the message.
        /// </summary>
        internal void DebugCheck(int x, int y) {
            if(mBlockedNeighbours != null) {
                foreach(Neighbour p in mBlockedNeighbours) {
                    if(p.point.HasBlockedNeighbour(this) == false) {
                        Debug.Log("Block neighboure error. Both neighbours must have each other in blocked list");
                    }
                }
            }

            if(PathDistance != int.MaxValue) {
                Debug.Log("Bad path distance: (x=" + x + ", y=" + y + ", dist=" + PathDistance + ")");
            }
        }

        /// <summary>
        /// One side of a link: the other point, the link centre in world space (its z serves as 2D
        /// y), the placed sample object and its type.
        /// </summary>
        internal struct Neighbour {
            public Point point;
            public Vector3 center;
            public GameObject sample;            
            public RailwaySamplePool.SampleType type;
            public Neighbour(Point p, Vector3 c, GameObject s, RailwaySamplePool.SampleType t) {
                point = p;
                center = c;
                sample = s;
                type = t;
            }
            /// <summary>
            /// Sentinel returned by GetNeighbour for "not linked".
            /// </summary>
            public static Neighbour Zero = new Neighbour(null, Vector3.zero, null, RailwaySamplePool.SampleType.Bad);
        }

        private bool HasRouteData() {
            if(RouteNextPoint == null || Routes == null) {
                return false;
            }
            return true;
        }

        private void InitRouteData() {
            if(HasRouteData()) {
                return;
            }
            RouteNextPoint = new List<Point>();
            Routes = new List<Route>();
        }

        /// <summary>
        /// Refuses when nextPoint already records any route leading back to this point, whichever
        /// route that is.
        /// </summary>
        internal bool CanAddRoute(Point nextPoint) {
            return !nextPoint.HasNextPoint(this); //Cannot have loop in one route
        }

        internal bool HasNextPoint(Point point) {
            if(RouteNextPoint == null) {
                return false;
            }
            return RouteNextPoint.Contains(point);
        }

        /// <summary>
        /// Logs and skips a refused route. Otherwise both lists grow together, so one route may
        /// appear several times with different next points.
        /// </summary>
        internal void AddRoute(Point nextPoint, Route route) {
            if(CanAddRoute(nextPoint) == false) {
                Debug.Log("Can't add route from " + this.GetPosition2D() + " to " + nextPoint.GetPosition2D());
                return;
            }

            InitRouteData();
            RouteNextPoint.Add(nextPoint);
            Routes.Add(route);
        }

        internal void RemoveAllRoutes() {
            if(HasRouteData() == false) {
                return;
            }
            RouteNextPoint.Clear();
            Routes.Clear();
        }

        /// <summary>
        /// Removes every occurrence of route, deleting the same index from both lists so they stay
        /// aligned.
        /// </summary>
        internal void RemoveRoute(Route route) {
            if(HasRouteData() == false) {
                return;
            }
            while(true) {
                int index = Routes.FindIndex(x => x == route);
                if(index == -1) {
                    break;
                }
                Routes.RemoveAt(index);
                RouteNextPoint.RemoveAt(index);
            }
        }

        /// <summary>
        /// Counts how many next-point entries route has at this point.
        /// </summary>
        internal int GetNumRoutes(Route route) {
            if(HasRouteData() == false) {
                return 0;
            }
            int num = 0;
            foreach(Route r in Routes) {
                if(r == route) num++;
            }
            return num;
        }

        internal bool HasRoute(Route route) {
            if(HasRouteData() == false) {
                return false;
            }
            return Routes.Contains(route);
        }

        internal bool HasRoutes() {
            if(HasRouteData() == false) {
                return false;
            }
            return Routes.Count > 0;
        }

        /// <summary>
        /// Adds to the caller's set and does not clear it, so several calls can accumulate into one
        /// set.
        /// </summary>
        internal void GetRoutes(Point nextPoint, HashSet<Route> routes) {
            if(HasRouteData() == false) {
                return;
            }
            for(int i = 0; i != Routes.Count; ++i) {
                if(RouteNextPoint[i] == nextPoint) {
                    routes.Add(Routes[i]);
                }
            }
        }

        /// <summary>
        /// Returns null when no route was ever added, but an empty set after RemoveAllRoutes;
        /// callers must handle both.
        /// </summary>
        internal HashSet<Route> GetUniqueRoutes() {
            if(HasRouteData() == false) {
                return null;
            }
            HashSet<Route> result = new HashSet<Route>();
            result.UnionWith(Routes);
            return result;
        }

        internal void SetDebugObject(GameObject debugObject) {
            DebugObject = debugObject;
            UpdateDebugObject();
        }

        internal bool IsLocked() {
            return Locked;
        }

        /// <summary>
        /// Test-and-set: false means the point was already locked and nothing changed. Unlock
        /// clears the flag unconditionally.
        /// </summary>
        internal bool Lock() {
            if(Locked) return false;
            Locked = true;
            UpdateDebugObject();
            return true;
        }
        internal bool CanLock() {
            return !Locked;
        }
        internal void Unlock() {
            Locked = false;
            UpdateDebugObject();
        }

        internal bool HasStation() {
            return mStation != null;
        }
        internal Station GetStation() {
            return mStation;
        }
        /// <summary>
        /// Does not refresh the debug object; the station's scale appears at the next SetPointType,
        /// Lock, Unlock or SetDebugObject.
        /// </summary>
        internal void SetStation(Station station) {
            mStation = station;
        }


        /// <summary>
        /// No-op without a debug object. When unlocked it is coloured by terrain type at height 3;
        /// when locked it is red at height 20. A station then overrides the scale: civic (1,20,1),
        /// cargo (3,20,3).
        /// </summary>
        private void UpdateDebugObject() {
            if(null == DebugObject) return;
            if(Locked == false) {
                if(mType == PType.Normal) {
                    DebugObject.GetComponent<Renderer>().material.color = Color.white;
                } else if(mType == PType.Blocked) {
                    DebugObject.GetComponent<Renderer>().material.color = Color.black;
                } else if(mType == PType.WaterBig) {
                    DebugObject.GetComponent<Renderer>().material.color = Color.blue;
                } else if(mType == PType.WaterSmall) {
                    DebugObject.GetComponent<Renderer>().material.color = new Color(0.5f,0.5f,1f);
                } else if(mType == PType.HorizontalOnly) {
                    DebugObject.GetComponent<Renderer>().material.color = Color.magenta;
                } else if(mType == PType.VerticalOnly) {
                    DebugObject.GetComponent<Renderer>().material.color = Color.cyan;
                }
                DebugObject.transform.localScale = new Vector3(1, 3, 1);
            } else {
                DebugObject.GetComponent<Renderer>().material.color = Color.red;
                DebugObject.transform.localScale = new Vector3(1, 20, 1);
            }
            if(HasStation()) {
                if(GetStation().TrainType == Train.Type.Civic) {
                    DebugObject.transform.localScale = new Vector3(1, 20, 1);
                } else if(GetStation().TrainType == Train.Type.Cargo) {
                    DebugObject.transform.localScale = new Vector3(3, 20, 3);
                }
            }
        }
    }

    /// <summary>
    /// Offset tables of the cells lying under each circle or connect sample, measured from the
    /// sample box's minimum corner. LR and RL share one table, as do UD and DU.
    /// </summary>
    private class CircleConnectSampleHelper {
        private static Vector2Int[] Circle1MidPoints = 
            new Vector2Int[] { new Vector2Int(1,1), new Vector2Int(2,1), new Vector2Int(1,2) };
        private static Vector2Int[] Circle2MidPoints = 
            new Vector2Int[] { new Vector2Int(1,1), new Vector2Int(2,1), new Vector2Int(1,0) };
        private static Vector2Int[] Circle3MidPoints = 
            new Vector2Int[] { new Vector2Int(1,1), new Vector2Int(1,0), new Vector2Int(0,1) };
        private static Vector2Int[] Circle4MidPoints = 
            new Vector2Int[] { new Vector2Int(1,1), new Vector2Int(0,1), new Vector2Int(1,2) };
        private static Vector2Int[] ConnectLRMidPoints = 
            new Vector2Int[] { new Vector2Int(0,1), new Vector2Int(0,2), new Vector2Int(0,3), 
                                new Vector2Int(1,1), new Vector2Int(1,2), new Vector2Int(1,3)};
        private static Vector2Int[] ConnectUDMidPoints = 
            new Vector2Int[] { new Vector2Int(1,0), new Vector2Int(2,0), new Vector2Int(3,0), 
                                new Vector2Int(1,1), new Vector2Int(2,1), new Vector2Int(3,1)};

        /// <summary>
        /// Returns the shared static arrays themselves, so callers must not modify them. Any other
        /// type is logged and gives null.
        /// </summary>
        internal static Vector2Int[] GetMidPointCoordOfsets(RailwaySamplePool.SampleType sampleType) {
            switch(sampleType) {
                case RailwaySamplePool.SampleType.Circle1:
                    return Circle1MidPoints;
                case RailwaySamplePool.SampleType.Circle2:
                    return Circle2MidPoints;
                case RailwaySamplePool.SampleType.Circle3:
                    return Circle3MidPoints;
                case RailwaySamplePool.SampleType.Circle4:
                    return Circle4MidPoints;
                case RailwaySamplePool.SampleType.ConnectLR:
                case RailwaySamplePool.SampleType.ConnectRL:
                    return ConnectLRMidPoints;
                case RailwaySamplePool.SampleType.ConnectUD:
                case RailwaySamplePool.SampleType.ConnectDU:
                    return ConnectUDMidPoints;
                default:
                    Debug.LogError("No mid point for sample: " + sampleType);
                    return null;
            }
        }

        /// <summary>
        /// Assigns the circle and connect roles whichever argument order they come in. For any
        /// other pair Valid is false and the bounds and types keep their defaults.
        /// </summary>
        internal CircleConnectSampleHelper(
                                MathUtil.MinMax x1, MathUtil.MinMax y1, RailwaySamplePool.SampleType sampleType1, 
                                MathUtil.MinMax x2, MathUtil.MinMax y2, RailwaySamplePool.SampleType sampleType2) {
            if(RailwaySamplePool.IsCircle(sampleType1) && RailwaySamplePool.IsConnect(sampleType2)) {
                CircleBounds = new MathUtil.BoundingBox2(x1, y1); 
                CircleType = sampleType1;
                ConnectBounds = new MathUtil.BoundingBox2(x2, y2);
                ConnectType = sampleType2;
                Valid = true;
            } else if(RailwaySamplePool.IsCircle(sampleType2) && RailwaySamplePool.IsConnect(sampleType1)) {
                ConnectBounds = new MathUtil.BoundingBox2(x1, y1); 
                ConnectType = sampleType1;
                CircleBounds = new MathUtil.BoundingBox2(x2, y2);
                CircleType = sampleType2;
                Valid = true;
            } else {
                Valid = false;
            }
        }


        internal MathUtil.BoundingBox2 CircleBounds;
        internal RailwaySamplePool.SampleType CircleType;
        internal MathUtil.BoundingBox2 ConnectBounds;
        internal RailwaySamplePool.SampleType ConnectType;
        internal bool Valid;
    }
}
