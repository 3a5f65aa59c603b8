/*
 * Runs A* search over a QuikGraph graph of NavArea vertices in bounded slices, so one search can
 * be spread over many calls. A caller sets AgentSize, starts a search with setStartAndEnd, then
 * calls advancePath while RequestState stays Calculating, until it becomes PathFound or
 * NoPathFound. The open and closed sets and the g, f and came-from maps persist between slices and
 * are cleared only by resetCalculation. CurrentPath lists areas from the last node reached back to
 * Start.
 */
using QuikGraph;

using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoOpSpRpG.Gameplay_Management {

    /// <summary>
    /// A star pathfinding class that determines whether the A star process is able to proceed at the moment.
    /// </summary>
    public class AStarPathfinding
    {
        public PathingRequestState RequestState { get { return State; } }
        /// <summary>
        /// Sentinel that no real search node matches. getBestCurrentNode returns it when no node is
        /// chosen, and advancePath uses it to tell whether any node was expanded.
        /// </summary>
        private static NavArea invalidArea = new NavArea(new Vector2(-1000001f), 0);

        #region OLD

        private IVertexAndEdgeListGraph<NavArea, NavEdge> Graph;
        private PathingRequestState State;
        private NavArea Start;
        private NavArea End;
        /// <summary>
        /// Smallest edge Size an edge needs in order to be followed, so edges with Size 0 are
        /// skipped for any positive AgentSize.
        /// </summary>
        public float AgentSize;

        /// <summary>
        /// Filled by reconstructPath from the reached node back to Start; while a search is
        /// unfinished it holds a partial path.
        /// </summary>
        public List<NavArea> CurrentPath;

        private HashSet<NavArea> ClosedSet;
        private HashSet<NavArea> OpenSet;
        
        private Dictionary<NavArea, float> gScoreMap;
        private Dictionary<NavArea, float> fScoreMap;
        private Dictionary<NavArea, NavArea> CameFrom;

        private int nodesVisited;
        #endregion

        private int endIndex = -1;

        #region startStuff
        /// <summary>
        /// Currently requires edge objects have additional variable to determine weight.
        /// 
        /// NOTE: Since start doesn't matter during non-active pathing, our pathfinding class doesn't have to care about that either.
        /// </summary>
        /// <param name="graph">a Quickgraph</param>
        public AStarPathfinding(IVertexAndEdgeListGraph<NavArea, NavEdge> graph)
        {
            Graph = graph;
            State = PathingRequestState.Waiting;

            ClosedSet = new HashSet<NavArea>();
            OpenSet = new HashSet<NavArea>();
            gScoreMap = new Dictionary<NavArea, float>();
            fScoreMap = new Dictionary<NavArea, float>();
            CameFrom = new Dictionary<NavArea, NavArea>();
            CurrentPath = new List<NavArea>();

            reset();
        }

        internal void reset()
        {
            // Far-off placeholder areas, so that the next real start and end differ from them and
            // are not rejected as unchanged by setStart and setEnd.
            Start = new NavArea(new Vector2(-10000000f), 0);
            End = new NavArea(new Vector2(10000000f), 0);
            endIndex = -1;

            State = PathingRequestState.Waiting;
            resetCalculation();
        }

        /// <summary>
        /// Clears only per-search data; Start, End and State are kept.
        /// </summary>
        internal void resetCalculation()
        {
            ClosedSet.Clear();
            OpenSet.Clear();
            gScoreMap.Clear();
            fScoreMap.Clear();
            CameFrom.Clear();
            CurrentPath.Clear();
            nodesVisited = 0;
        }
        #endregion

        /// <summary>
        /// setEnd does nothing while State is Waiting, so State must be set to Calculating first.
        /// initPath runs afterwards so the search restarts even when setEnd returned early because
        /// End was unchanged. If the new start has no out edges, Start is still replaced but false
        /// is returned.
        /// </summary>
        internal bool setStartAndEnd(NavArea start, NavArea end)
        {
            if (setStart(start))
            {
                State = PathingRequestState.Calculating;
                setEnd(end);
                initPath();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Specify the start of the path and returns whether the specified start has any adjacent vertices.
        /// </summary>
        /// <param name="start"></param>
        internal bool setStart(NavArea start)
        {
            if (Start.Equals(start))
            {
                return false;
            }
            Start = start;

            IEnumerable<NavEdge> edges = new List<NavEdge>();
            // TryGetOutEdges fails for a vertex outside the graph, so a start outside the graph
            // and a start with no out edges are both rejected.
            if (Graph.TryGetOutEdges(Start, out edges) && edges.Count() > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Specify the end of the path and restarts the path calculation.
        /// Also checks if the endpoint is part of the vertex list.
        /// </summary>
        /// <param name="end"></param>
        internal void setEnd(NavArea end)
        {
            if (State == PathingRequestState.Waiting)
            {
                return;
            }
            if (End.Equals(end))
            {
                return;
            }

            End = end;

            IEnumerable<NavEdge> edges = new List<NavEdge>();

            // Only graph membership is checked here; an end that has no out edges is still
            // accepted.
            if (Graph.TryGetOutEdges(End, out edges))
            {
                initPath();
            }
            else
            {
                State = PathingRequestState.NoPathFound;
                CurrentPath.Clear();
                finishPathing();
            }
        }

        #region A* Functions
        /// <summary>
        /// Seeds Start as the only open node, with g 0 and f equal to its straight-line distance to
        /// End.
        /// </summary>
        private void initPath()
        {
            resetCalculation();
            
            gScoreMap.Add(Start, 0);
            fScoreMap.Add(Start, heuristicCostEstimate(Start, End));
            State = PathingRequestState.Calculating;
            OpenSet.Add(Start);
        }

        /// <summary>
        /// Advances the path calculation a certain amount of steps. Usually this should be the start/end index.
        /// </summary>
        /// <param name="stepCount"></param>
        internal void advancePath(int stepCount)
        {
            if(State != PathingRequestState.Calculating)
            {
                return;
            }

            // A search whose start equals End is reported as NoPathFound rather than as a one-node
            // path.
            if (Start.Equals(End))
            {
                State = PathingRequestState.NoPathFound;
                CurrentPath.Clear();
                finishPathing();
                return;
            }

            // A step count of zero or less removes the limit and runs until End is reached or the
            // open set empties; advancePath(10) expands at most 10 nodes.
            bool allowZeroSteps = stepCount <= 0;

            NavArea current = invalidArea;
            List<NavArea> neighbors = new List<NavArea>();

            while ((stepCount > 0 || allowZeroSteps) && OpenSet.Count > 0)
            {
                stepCount--;
                nodesVisited++;

                // The heuristic and the edge costs are both Euclidean distances, so the estimate
                // never overestimates and End has its shortest g score the first time it is
                // picked.
                getBestCurrentNode(out current);

                //Rebuild path
                if (current.Equals(End))
                {
                    State = PathingRequestState.PathFound;

                    reconstructPath(current);

                    finishPathing();
                    return;
                }

                OpenSet.Remove(current);
                ClosedSet.Add(current);

                getNeighborVertices(current, ref neighbors);

                for (int neighborCounter = 0; neighborCounter < neighbors.Count; neighborCounter++)
                {
                    var neighbor = neighbors.ElementAt(neighborCounter);
                    if (ClosedSet.Contains(neighbor))
                    {
                        continue;
                    }
                    // A newly seen neighbor gets g infinity below, so the tentative score always
                    // wins and the neighbor receives an f score before it can be picked.
                    if (!OpenSet.Contains(neighbor))
                    {
                        OpenSet.Add(neighbor);
                    }

                    if (!gScoreMap.ContainsKey(current))
                    {
                        gScoreMap.Add(current, float.PositiveInfinity);
                    }
                    if (!gScoreMap.ContainsKey(neighbor))
                    {
                        gScoreMap.Add(neighbor, float.PositiveInfinity);
                    }
                    var tentativeGScore = gScoreMap[current] + distanceBetween(current, neighbor);
                    if (tentativeGScore >= gScoreMap[neighbor])
                    {
                        continue;
                    }
                    CameFrom[neighbor] = current;
                    gScoreMap[neighbor] = tentativeGScore;
                    fScoreMap[neighbor] = gScoreMap[neighbor] + heuristicCostEstimate(neighbor, End);
                }
            }
            // The open set is empty: every area reachable under the size filter was expanded
            // without reaching End.
            if (OpenSet.Count == 0)
            {
                State = PathingRequestState.NoPathFound;
                CurrentPath.Clear();
                return;
            }

            //Aborted. Reconstruct partial path
            if (!current.Equals(invalidArea))
            {
                // State stays Calculating, so the next call resumes from the saved open set.
                reconstructPath(current);
            }
        }

        /// <summary>
        /// Follows CameFrom until it reaches an area with no predecessor, which is Start.
        /// </summary>
        private void reconstructPath(NavArea current)
        {
            CurrentPath.Clear();
            CurrentPath.Add(current);
            while (CameFrom.ContainsKey(current))
            {
                current = CameFrom[current];
                CurrentPath.Add(current);
            }
        }

        private void finishPathing()
        {
        }

        /// <summary>
        /// result is cleared and refilled so that advancePath can reuse one list for every
        /// expansion. GetOtherVertex returns the edge's far end as seen from currentArea.
        /// </summary>
        private void getNeighborVertices(NavArea currentArea, ref List<NavArea> result)
        {
            result.Clear();

            IEnumerable<NavEdge> outEdges;
            Graph.TryGetOutEdges(currentArea, out outEdges);// Get all possible edges

            if (outEdges == null)
            {
                return;
            }

            int edgesCount = outEdges.Count();

            for (int ocounter = 0; ocounter < edgesCount; ocounter++)
            {
                var edge = outEdges.ElementAt(ocounter);
                if (edge.Size >= AgentSize)
                {
                    result.Add(edge.GetOtherVertex(currentArea));
                }
            }
        }

        /// <summary>
        /// Gets the most fit screen from the current screens.
        /// </summary>
        /// <returns></returns>
        private bool getBestCurrentNode(out NavArea nodeIndex)
        {
            // Sorts every f score on each call, closed nodes included, and returns the lowest one
            // still open. Equal scores come out in no fixed order because List.Sort is unstable.
            nodeIndex = invalidArea;

            if (OpenSet.Count == 0)
            {
                return false;
            }
            List<KeyValuePair<NavArea, float>> orderedFScoreKeyValues = fScoreMap.ToList();

            orderedFScoreKeyValues.Sort((pair1, pair2) =>
            {
                return pair1.Value.CompareTo(pair2.Value);
            });

            nodeIndex = orderedFScoreKeyValues.First().Key;

            for (int counter = 0; counter < orderedFScoreKeyValues.Count; counter++)
            {
                if (OpenSet.Contains(orderedFScoreKeyValues[counter].Key))
                {
                    nodeIndex = orderedFScoreKeyValues[counter].Key;

                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Estimates the distance between 2 vertices
        /// </summary>
        /// <param name="fromAreaIndex"></param>
        /// <param name="targetAreaIndex"></param>
        /// <returns></returns>
        private float distanceBetween(int fromAreaIndex, int targetAreaIndex)
        {
            // Looks vertices up by their position in the Graph.Vertices enumeration, walking the
            // sequence from the start for each ElementAt.
            return Vector2.Distance(Graph.Vertices.ElementAt(fromAreaIndex).Position, Graph.Vertices.ElementAt(targetAreaIndex).Position);
        }

        /// <summary>
        /// Estimates the distance between 2 vertices
        /// </summary>
        /// <param name="fromArea"></param>
        /// <param name="targetArea"></param>
        /// <returns></returns>
        private float distanceBetween(NavArea fromArea, NavArea targetArea)
        {
            // Edge cost is computed from the two area centers directly, not read from a NavEdge.
            return Vector2.Distance(fromArea.Position, targetArea.Position);
        }

        /// <summary>
        /// H is always the distance between 2 positions.
        /// </summary>
        /// <param name="fromArea"></param>
        /// <param name="targetArea"></param>
        /// <returns></returns>
        private float heuristicCostEstimate(NavArea fromArea, NavArea targetArea)
        {
            return Vector2.Distance(fromArea.Position, targetArea.Position);
        }
        #endregion
    }
}
