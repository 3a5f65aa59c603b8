/*
 * Builds navigation data from session terrain. TerrainProcessingPass turns each terrain item in
 * the session area into a circular NavObstacle. Advance then works through the obstacles in
 * bounded slices, pairing each with every later one and adding four NavAreas around each close
 * pair. NavEdge.MakeNavEdge rates how wide an agent can pass between two areas by bisecting on
 * trace radii, and the remaining classes hold task and request data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using QuikGraph;

namespace CoOpSpRpG.Gameplay_Management
{
    class TerrainProcessingPass
    {
        private NavigationManager Manager;

        public List<NavObstacle> NavObstacles;
        public List<NavArea> NavAreas;
        /// <summary>
        /// Index of the next obstacle to process; the pass is finished once it reaches
        /// NavObstacles.Count.
        /// </summary>
        private int CurrentIndex;

        public TerrainProcessingPass(NavigationManager nm)
        {
            Manager = nm;
            NavObstacles = new List<NavObstacle>();
            NavAreas = new List<NavArea>();
            CurrentIndex = 0;

            var terrainInSession = new List<SpaceTerrain>();
            // The order of this list is the order in which Advance processes obstacles.
            nm.ParentBattleSession.terrain.GetItems(BattleSession.sessionArea, ref terrainInSession);

            for (int i = 0; i < terrainInSession.Count(); i++)
            {
                NavObstacles.Add(new NavObstacle(terrainInSession[i]));
            }
        }

        public bool IsFinished()
        {
            return CurrentIndex >= NavObstacles.Count();
        }

        /// <summary>
        /// Processes up to the specified number of obstacles. Returns true if all obstacles have been processed during this call.
        /// </summary>
        /// <param name="steps"></param>
        /// <returns></returns>
        public bool Advance(int steps)
        {
            // A step count of zero or less processes every remaining obstacle in one call. Only
            // the call that processes the last obstacle returns true, and a call made after the
            // pass has finished returns false, so use IsFinished to check overall completion.
            bool allowZeroSteps = steps <= 0;
            while ((steps > 0 || allowZeroSteps) && !IsFinished())
            {
                // Each obstacle is paired only with later ones, so each unordered pair is tested
                // once; 4 obstacles give 3, 2, 1 and 0 pairings.
                ProcessObstacle(NavObstacles[CurrentIndex], CurrentIndex + 1);
                CurrentIndex++;
                steps--;
                if (IsFinished())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if screens can be made between navObstacle and each later obstacle and if so adds them to the navAreas
        /// </summary>
        private void ProcessObstacle(NavObstacle navObstacle, int startIndex)
        {
            if (startIndex >= NavObstacles.Count())
            {
                return;
            }

            for (int ni2 = startIndex; ni2 < NavObstacles.Count(); ni2++)
            {
                float distBetweenObs = Vector2.Distance(navObstacle.Position,NavObstacles[ni2].Position);
                // Keeps pairs whose edge-to-edge gap is within the pairing distance; centers 500
                // apart with radii 100 and 150 leave a gap of 250.
                if (distBetweenObs - navObstacle.Radius - NavObstacles[ni2].Radius <= Manager.TerrainPairingDistance)
                {
                    // Skips pairs where either center lies inside the other circle.
                    if (distBetweenObs >= Math.Max(navObstacle.Radius,NavObstacles[ni2].Radius))
                    {
                        Vector2 obsPos1 = navObstacle.Position;
                        Vector2 obsPos2 = NavObstacles[ni2].Position;
                        float radius1 = navObstacle.Radius;
                        float radius2 = NavObstacles[ni2].Radius;
                        Vector2 vectorBetweenObs = obsPos2 - obsPos1;
                        Vector2.Normalize(vectorBetweenObs);
                        // This is the length of obsPos2 - obsPos1, the center distance d.
                        float distToCenterBetweenObs = vectorBetweenObs.Length();
                        // 0.8660254 is sqrt(3)/2, so each inner area at avgPos plus or minus
                        // perpVector forms an equilateral triangle of side d with the two obstacle
                        // centers.
                        float distToScreenLeaf = 0.8660254f * distToCenterBetweenObs;
                        Vector2 avgPos = obsPos1 + vectorBetweenObs / 2;
                        Vector2 perpVector = Static.UTILITIES.GetNormal(ref vectorBetweenObs);
                        perpVector = Vector2.Normalize(perpVector) * distToScreenLeaf;
                        // False only when the two centers coincide.
                        if (distToCenterBetweenObs > 0)
                        {
                            //Make navareas
                            NavAreas.Add(new NavArea(obsPos2 + vectorBetweenObs, distToCenterBetweenObs - radius2, NavArea.AreaType.Secondary));
                            // The two Secondary areas sit a distance d beyond each center along
                            // the center line, each with radius d minus that obstacle's radius.
                            // With d 400 and radii 100 and 150, the area beyond the first obstacle
                            // gets radius 300 and the area beyond the second gets 250.
                            NavAreas.Add(new NavArea(obsPos1 - vectorBetweenObs, distToCenterBetweenObs - radius1,NavArea.AreaType.Secondary));

                            // Inner areas get radius d minus the larger radius, floored at 0; in
                            // the example that is 250, centered about 346 from the midpoint.
                            distToCenterBetweenObs -= Math.Max(radius1, radius2);
                            distToCenterBetweenObs = Math.Max(distToCenterBetweenObs, 0);
                            NavAreas.Add(new NavArea(avgPos + perpVector, distToCenterBetweenObs));//Inner left
                            NavAreas.Add(new NavArea(avgPos - perpVector, distToCenterBetweenObs));//Inner right
                        }
                    }
                }
            }
        }
    }

    public struct NavObstacle
    {
        public Vector2 Position;
        public float Radius;

        public NavObstacle(SpaceTerrain spaceTerrain)
        {
            Position = spaceTerrain.position;
            Radius = spaceTerrain.radius;
        }

        public NavObstacle(Vector2 position, float radius)
        {
            Position = position;
            Radius = radius;
        }
    }

    /// <summary>
    /// Circular candidate waypoint; Main by default, and Secondary for the outer areas that
    /// ProcessObstacle places beyond each pair.
    /// </summary>
    public struct NavArea : IComparable<NavArea>
    {
        public Vector2 Position;
        public float Radius;
        public AreaType Type;

        public enum AreaType
        {
            Main,
            Secondary
        }

        public NavArea(Vector2 position, float radius)
        {
            Position = position;
            Radius = radius;
            Type = AreaType.Main;
        }

        public NavArea(Vector2 position, float radius, AreaType type)
        {
            Position = position;
            Radius = radius;
            Type = type;
        }

        /// <summary>
        /// Orders by Radius alone, larger radius first, because both branches give the same result
        /// and Position never changes it. As an explicit interface member it is reachable only
        /// through IComparable&lt;NavArea&gt;.
        /// </summary>
        int IComparable<NavArea>.CompareTo(NavArea other)
        {
            if (Position == other.Position)
            {
                if(Radius < other.Radius)
                {
                    return 1;
                }
                else if(Radius == other.Radius)
                {
                    return 0;
                }
                return -1;
            }
            else
            {
                if (Radius < other.Radius)
                {
                    return 1;
                }
                else if (Radius == other.Radius)
                {
                    return 0;
                }
                return -1;
            }
        }

        /// <summary>
        /// Type is not compared, so a Main area and a Secondary area with the same position and
        /// radius are equal here.
        /// </summary>
        public bool Equals(NavArea other)
        {
            return (Position == other.Position && Radius == other.Radius);
        }
    }

    public class NavVertex
    {
        public Vector2 Position;

        public NavVertex(NavArea area)
        {
            Position = area.Position;
        }
    }

    /// <summary>
    /// Effectively a path between screens.
    /// </summary>
    public class NavEdge : Edge<NavArea>, IComparable<NavEdge>, IComparable
    {
        public float Distance;//Distance between the centers of the two screens.
        public float Size;//Largest agent size that fits through this edge, 0 if the edge is blocked.

        /// <summary>
        /// Connects two navAreas.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public NavEdge(NavArea source, NavArea target) : base(source, target)
        {
            Distance = Vector2.Distance(source.Position, target.Position);

            // Infinite Size means the AgentSize filter in AStarPathfinding never rejects this
            // edge.
            Size = float.PositiveInfinity;
        }

        /// <summary>
        /// Connects two navAreas.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <param name="size"></param>
        public NavEdge(NavArea source, NavArea target, float size) : base(source, target)
        {
            Distance = Vector2.Distance(source.Position, target.Position);

            Size =size;
        }

        /// <summary>
        /// Any argument that is not a NavEdge becomes null and compares as -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            var other = obj as NavEdge;

            return this.CompareTo(other);
        }

        /// <summary>
        /// Orders by Distance; null sorts after every edge.
        /// </summary>
        public int CompareTo(NavEdge other)
        {
            if (other == null)
            {
                return -1;
            }

            if(Distance == other.Distance)
            {
                return 0;
            }
            if (Distance > other.Distance)
            {
                return 1;
            }

            return -1;
        }

        /// <summary>
        /// Size is 0 when LineTrace reports true. Otherwise Size is twice the largest bisected
        /// radius, up to 724.07733, for which SphereTrace returned false.
        /// </summary>
        public static NavEdge MakeNavEdge(NavArea source, NavArea target, List<NavObstacle> navObstacles, List<int> helperArray)
        {
            helperArray.Clear();
            NavEdge newEdge = new NavEdge(source, target);

            newEdge.Size = 724.07733f;

            if (Static.UTILITIES.LineTrace(source.Position, target.Position, navObstacles))
            {
                newEdge.Size = 0;
                return newEdge;
            }

            // fail holds the largest probed radius for which SphereTrace returned false and
            // success the smallest for which it returned true; each new probe is their midpoint.
            float fail = 0;
            float success = 724.07733f;
            float current = success;

            while(true)
            {
                if(Static.UTILITIES.SphereTrace(source.Position,target.Position, current, navObstacles))
                {
                    success = current;   
                }
                else
                {
                    fail = current;
                }

                current = fail + (success - fail) / 2;

                // Stops when the first full-radius probe returns false, giving Size 1448.15466, or
                // once the interval is 5 or narrower. If SphereTrace switches from false to true
                // at radius 100, the probes are 724, 362, 181, 90.5, 135.8, 113.1, 101.8, 96.2 and
                // 99.0, and Size ends near 198.
                if (fail == 724.07733f || fail == success || success - fail <= 5)
                {
                    break;
                }
            }

            newEdge.Size = 2 * fail;

            return newEdge;
        }
    }

    #region NavTasks

    public class NavDataProcessingTaskState
    {
        public NavigationManager navManager;

        public NavDataProcessingTaskState(NavigationManager navManager)
        {
            this.navManager = navManager;
        }
    }

    /// <summary>
    /// Adds the index of the section to construct.
    /// </summary>
    public class NavSectionConstructionTaskState
    {
        public NavigationManager navManager;
        public int SectionIndex;

        public NavSectionConstructionTaskState(NavigationManager navManager, int index)
        {
            this.navManager = navManager;
            SectionIndex = index;
        }
    }

    public class GraphConstructionTaskState
    {
        public enum State
        {
            Waiting,
            Computing,
            Aborted,
            Cancelled,
            Completed
        }

        /// <summary>
        /// The constructor leaves this unset, so it starts at Waiting, the enum's first member.
        /// </summary>
        public State state;
        public NavigationManager navManager;
        public int startIndex;
        public int endIndex;

        public GraphConstructionTaskState(NavigationManager navManager, int startIndex, int endIndex)
        {
            this.navManager = navManager;
            this.startIndex = startIndex;
            this.endIndex = endIndex;
        }
    }

    public class PathfindingRequest
    {
        #region taskStates
        public enum State
        {
            Waiting,
            Computing,
            Aborted,
            Cancelled,
            Completed
        }
        #endregion

        #region thisClass
        public NavigationManager navManager;

        public int ID;
        public DateTime TimeRequested;
        /// <summary>
        /// Its default value is Waiting, the enum's first member.
        /// </summary>
        public State state;
        public bool AllowPartialPath;
        public bool SubdividePath;
        public Vector2 StartPos;
        public Vector2 TargetPos;
        public float AgentSize;

        public NavArea StartArea;
        public NavArea EndArea;

        public PathfindingResult Result;//Set if task is finished
        public Vector2[] Path;//Set if task finishes
        #endregion
    }
    #endregion
}
