using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoOpSpRpG
{
    internal static class TILE_HELPERS
    {
        /// <summary>
        /// Returns the index of the tile in ship design data array that is given at [gridX, gridY].
        /// </summary>
        /// <param name="gridX">X coord that tile is located at within the design grid.</param>
        /// <param name="gridY">Y coord that tile is located at within the design grid.</param>
        /// <param name="designWidth"></param>
        /// <param name="tileIndex"></param>
        public static void getTileIndex(int gridX, int gridY, int designWidth, out int tileIndex)
        {
            // Row-major index: tile (3, 2) on a 10-wide grid is 2*10+3 = 23. No bounds check; an x
            // at or past designWidth lands on a later row.
            tileIndex = (gridY * designWidth) + gridX;
        }
        /// <summary>
        /// Returns the index of the tile in ship design data array that is given at tileLoc.
        /// </summary>
        /// <param name="tileLoc">X and Y coord that tile is located at within the design grid.</param>
        /// <param name="designWidth"></param>
        /// <param name="tileIndex"></param>
        public static void getTileIndex(Point tileLoc, int designWidth, out int tileIndex)
        {
            tileIndex = (tileLoc.Y * designWidth) + tileLoc.X;
        }
        /// <summary>
        /// Get the 2D coord of the tile that is located in an array with the designWdith at tileIndex.
        /// </summary>
        /// <param name="tileIndex"></param>
        /// <param name="designWidth"></param>
        /// <param name="gridX">X coord of tile.</param>
        /// <param name="gridY">Y coord of tile.</param>
        public static void getTileXY(int tileIndex, int designWidth, out int gridX, out int gridY)
        {
            // Inverse of getTileIndex: index 23 on a 10-wide grid gives x = 23 % 10 = 3, y = 23 /
            // 10 = 2. A negative index gives negative coords.
            gridX = tileIndex % designWidth;
            gridY = tileIndex / designWidth;
        }
        /// <summary>
        /// Get the 2D coord of the tile that is located in an array with the designWdith at tileIndex.
        /// </summary>
        /// <param name="tileIndex"></param>
        /// <param name="designWidth"></param>
        /// <param name="tileLoc">X and Y of tile.</param>
        public static void getTileLoc(int tileIndex, int designWidth, out Point tileLoc)
        {
            tileLoc.X = tileIndex % designWidth;
            tileLoc.Y = tileIndex / designWidth;
        }
        /// <summary>
        /// Offset a tile 1D index by 2D representation. CONDUIT USE ONLY because manual filtering for tiles that go off a line of the grid. 
        /// Think cursor moving right and going off the right side of the grid and retaining the same x index (Y changes though). Meh.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        /// <param name="designWidth"></param>
        public static int offsetIndex(int index, int offsetX, int offsetY, int designWidth)
        {
            // Works on the flat index, so a horizontal step off a row edge wraps onto the next or
            // previous row rather than failing; on a 10-wide grid, index 19 offset by +1 gives 20,
            // which is (0, 2). Vertical steps off the top or bottom give indices outside the
            // array.
            index += offsetX;
            index += (offsetY * designWidth);
            return index;
        }
    }

    /// <summary>
    /// Pathing request class used by ShipDesigner
    /// to constantly search for a conduit path
    /// given a start and end tile index on the design grid.
    /// </summary>
    public class ConduitPathingRequest
    {
        private ShipDesignRev4 parentScreen; // better but also bulkier way of accessing parent screen data that's public
        private PathingRequestState State;
        private ConduitTier Tier;

        // grid pnt coords
        private Point start;
        private Point end;

        /// <summary>
        /// Only ever cleared or read here; the search seeds from start alone.
        /// </summary>
        private List<int> StartPoints; // for now 1 (T1) or 2 (T3)
        private List<int> EndPoints; // always 1 for now

        public PathingRequestState RequestState { get { return State; } }
        public ConduitTier ConduitTier { get { return Tier; } set { this.Tier = value; } }

        // The final path decided upon, stored as a list obviously.
        public List<int> CurrentPath;

        // Across multiple calls to algorithm.
        private   HashSet<int> ClosedSet;
        private   HashSet<int> OpenSet;
        private   Dictionary<int, float>           gScoreMap;
        private   Dictionary<int, float>           fScoreMap;
        private   Dictionary<int, int>             CameFrom;
        private   int nodesVisited;
        /// <summary>
        /// Stays -1 until setEnd runs, so no tile matches it and the search cannot finish with
        /// PathFound before an end is set.
        /// </summary>
        private   int endIndex = -1; // for simple checking if tile we're looking at is the end tile/node index.

        /// <summary>
        /// Create a new pathing request.
        /// </summary>
        /// <param name="screen">The ShipDesigner to operate on.</param>
        public ConduitPathingRequest(ShipDesignRev4 screen)
        {
            this.parentScreen = screen;

            this.State = PathingRequestState.Waiting;
            this.Tier = ConduitTier.T1;

            this.ClosedSet = new HashSet<int>();
            this.OpenSet = new HashSet<int>();
            this.gScoreMap = new Dictionary<int, float>();
            this.fScoreMap = new Dictionary<int, float>();
            this.CameFrom = new Dictionary<int, int>();

            this.CurrentPath = new List<int>();

            // Puts start and end at (-1, -1) so any real first tile passes the "same as before"
            // check in setStart.
            this.reset();
        }
        /// <summary>
        /// Reset pathing request to initial state.
        /// </summary>
        internal void reset()
        {
            // (-1, -1) is never a grid tile, so the next setStart or setEnd is always treated as a
            // change.
            this.start = new Point(-1);
            this.end = new Point(-1);
            this.endIndex = -1;

            this.State = PathingRequestState.Waiting;
            
            this.resetCalculation();
        }
        /// <summary>
        /// Clears only search progress, keeping start, end and State; initPath relies on this to
        /// restart from the same endpoints.
        /// </summary>
        internal void resetCalculation()
        {
            this.ClosedSet.Clear();
            this.OpenSet.Clear();

            this.gScoreMap.Clear();
            this.fScoreMap.Clear();
            this.CameFrom.Clear();

            this.CurrentPath.Clear();

            this.nodesVisited = 0;
        }
        /// <summary>
        /// Set start and end pnts for the path, and begin the A-star pathing calculation requests.
        /// </summary>
        /// <param name="startX">X value of start tile.</param>
        /// <param name="startY">Y value of start tile.</param>
        /// <param name="endX">X value of end tile.</param>
        /// <param name="endY">Y value of end tile.</param>
        /// <returns>True if valid tile path input, otherwise false.</returns>
        internal bool setStartAndEnd(int startX, int startY, int endX, int endY)
        {
            // setEnd must come after State becomes Calculating, or it returns at once while still
            // Waiting.
            if (this.setStart(startX, startY))
            {
                this.State = PathingRequestState.Calculating;
                this.setEnd(endX, endY);
                // Restarts the search even when setEnd already did or returned early, so every
                // accepted new start gets a fresh calculation.
                this.initPath();

                return true;
            }
            
            return false;
        }
        /// <summary>
        /// Set new start of the path. 
        /// Won't be accepted if it is of an invalid tile type. (tiles with invalid conduit keys)
        /// </summary>
        /// <param name="gridX">X value of tile to use as new start</param>
        /// <param name="gridY">Y value of tile to use as new start</param>
        internal bool setStart(int gridX, int gridY)
        {
            // Returns false for an unchanged start, so the caller does not restart a search that
            // is already running.
            if (start.X == gridX && start.Y == gridY)
            {
                return false;
            }
            // Start is stored before validation; a rejected tile still becomes the remembered
            // start, and picking it again returns false at the check above.
            this.start.X = gridX;
            this.start.Y = gridY;

            int startIndex = -1;
            TILE_HELPERS.getTileIndex(start, parentScreen.designWidth, out startIndex);

            ModTile startTile = parentScreen.tiles[startIndex];
            // An empty tile is always a valid start.
            if (TILEBAG.isEmptyTileColor(ref parentScreen.design[startIndex]))
            {
                return true;
            }

            // A plain conduit of the current tier may start a branch from any side with empty
            // space, whatever its connect flags say.
            bool allowSpecialStart = false;
            if (startTile.owner != null && startTile.owner.type == ModuleType.conduit)
            {
                if (Tier == ConduitTier.T1 && 
                    TILEBAG.isSimpleT1ConduitTileColor(ref parentScreen.design[startIndex]))
                {
                    allowSpecialStart = true;
                }
                if (Tier == ConduitTier.T3 && 
                    TILEBAG.isSimpleT3ConduitTileColor(ref parentScreen.design[startIndex]))
                {
                    allowSpecialStart = true;
                }
            }
            if (allowSpecialStart)
            {
                int nearempties = 0; // Where new empty tiles can be born.
                // Neighbours past a row edge or outside the design array are skipped.
                int aboveIndex = TILE_HELPERS.offsetIndex(startIndex, 0, -1, parentScreen.designWidth);
                int belowIndex = TILE_HELPERS.offsetIndex(startIndex, 0,  1, parentScreen.designWidth);
                int leftIndex =  TILE_HELPERS.offsetIndex(startIndex, -1, 0, parentScreen.designWidth);
                int rightIndex = TILE_HELPERS.offsetIndex(startIndex,  1, 0, parentScreen.designWidth);
                int column = startIndex % parentScreen.designWidth;
                if (aboveIndex >= 0 && TILEBAG.isEmptyTileColor(ref parentScreen.design[aboveIndex]))
                {
                    nearempties++;
                }
                if (belowIndex < parentScreen.design.Length && TILEBAG.isEmptyTileColor(ref parentScreen.design[belowIndex]))
                {
                    nearempties++;
                }
                if (column < parentScreen.designWidth - 1 && TILEBAG.isEmptyTileColor(ref parentScreen.design[rightIndex]))
                {
                    nearempties++;
                }
                if (column > 0 && TILEBAG.isEmptyTileColor(ref parentScreen.design[leftIndex]))
                {
                    nearempties++;
                }
                if (nearempties > 0)
                {
                    return true;
                }
            }
            // Any other tile needs an empty neighbour on a side it can connect through.
            if (startTile.connectDown || startTile.connectLeft || startTile.connectRight || startTile.connectUp)
            {
                int empties = 0;
                int aboveIndex = TILE_HELPERS.offsetIndex(startIndex, 0, -1, parentScreen.designWidth);
                int belowIndex = TILE_HELPERS.offsetIndex(startIndex, 0,  1, parentScreen.designWidth);
                int leftIndex =  TILE_HELPERS.offsetIndex(startIndex, -1, 0, parentScreen.designWidth);
                int rightIndex = TILE_HELPERS.offsetIndex(startIndex,  1, 0, parentScreen.designWidth);
                int column = startIndex % parentScreen.designWidth;
                if (startTile.connectUp && aboveIndex >= 0 && TILEBAG.isEmptyTileColor(ref parentScreen.design[aboveIndex]))
                {
                    empties++;
                }
                if (startTile.connectDown && belowIndex < parentScreen.design.Length && TILEBAG.isEmptyTileColor(ref parentScreen.design[belowIndex]))
                {
                    empties++;
                }
                if (startTile.connectRight && column < parentScreen.designWidth - 1 && TILEBAG.isEmptyTileColor(ref parentScreen.design[rightIndex]))
                {
                    empties++;
                }
                if (startTile.connectLeft && column > 0 && TILEBAG.isEmptyTileColor(ref parentScreen.design[leftIndex]))
                {
                    empties++;
                }
                if (empties > 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Set new end of path. 
        /// Can be of any conduit type. Path is automatically reconstructed based on previously calculated pathways.
        /// Should be no lag or wait or anything due to finding it usually quickly.
        /// Save heavy calculation mostly only occurs in set STARTING point.
        /// </summary>
        /// <param name="gridX">X value of tile to use as new end</param>
        /// <param name="gridY">Y value of tile to use as new end</param>
        internal void setEnd(int gridX, int gridY)
        {
            // Ignored until a start has been accepted.
            if (State == PathingRequestState.Waiting)
                return;

            if (end.X == gridX && end.Y == gridY)
            {
                return;
            }
            this.end.X = gridX;
            this.end.Y = gridY;

            TILE_HELPERS.getTileIndex(end, parentScreen.designWidth, out endIndex);

            HashSet<int> neighbors = new HashSet<int>();
            // The end must have at least one passable neighbour; otherwise no path can reach it
            // and the search is skipped.
            this.getPassableNeighbors(endIndex, ref neighbors);

            if (neighbors.Count > 0)
            {
                this.initPath();
            }
            else
            {
                this.State = PathingRequestState.NoPathFound;
                this.CurrentPath.Clear();
                this.finishPathing();
            }
        }

        #region A* Path Finding Calls/Support
        /// <summary>
        /// Check if a color is a relevant free tile.
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        internal bool isTileFree(ref Color c)
        {
            // Free means empty.
            return TILEBAG.isEmptyTileColor(ref c);
        }
        /// <summary>
        /// Setup starting and initial calls to the algorithm.
        /// </summary>
        private void initPath()
        {
            // Every call restarts from scratch, dropping earlier progress.
            this.resetCalculation();

            int startIndex = -1;
            TILE_HELPERS.getTileIndex(start, parentScreen.designWidth, out startIndex);

            this.gScoreMap.Add(startIndex, 0.0f); // cost from start along best known path
            this.fScoreMap.Add(startIndex, heuristicCostEstimate(start, end)); // estimated cost for start (no move cost) to goal - an f score lol
            this.State = PathingRequestState.Calculating;

            // A start on a conduit of the current tier is searched from directly.
            if (this.isValidConduitKey(ref parentScreen.design[startIndex]))
            {
                this.OpenSet.Add(startIndex);
            }
            else
            {
                // A start on a module or other occupied tile cannot be walked through, so the
                // search starts from one of its empty connectable sides instead.
                if (!TILEBAG.isEmptyTileColor(ref parentScreen.design[startIndex]))
                {
                    // mark tile as closed. (wall)
                    this.ClosedSet.Add(startIndex);
                    // setup a starting OpenSet node that we can transition into
                    // after we check its neighbors for connections
                    // and see which is closest to the End.
                    int bestAdjacentIndex = -1;
                    ModTile startTile = this.parentScreen.tiles[startIndex];
                    HashSet<int> adjacents = new HashSet<int>();
                    Dictionary<int, float> dists = new Dictionary<int, float>();

                    if (startTile.connectDown || startTile.connectLeft || startTile.connectRight || startTile.connectUp)
                    {
                        // get adjacent tile indexes around the starting index
                        int connectable = 0;
                        int aboveIndex = TILE_HELPERS.offsetIndex(startIndex, 0,  -1, parentScreen.designWidth);
                        int belowIndex = TILE_HELPERS.offsetIndex(startIndex, 0,   1, parentScreen.designWidth);
                        int leftIndex  = TILE_HELPERS.offsetIndex(startIndex, -1,  0, parentScreen.designWidth);
                        int rightIndex = TILE_HELPERS.offsetIndex(startIndex,  1,  0, parentScreen.designWidth);
                        int column = startIndex % parentScreen.designWidth;
                        int endingIndex = -1;
                        TILE_HELPERS.getTileIndex(end, parentScreen.designWidth, out endingIndex);

                        if (startTile.connectUp && 
                            aboveIndex >= 0 && TILEBAG.isEmptyTileColor(ref parentScreen.design[aboveIndex]))
                        {
                            bestAdjacentIndex = aboveIndex;
                            adjacents.Add(aboveIndex);

                            float newDist = distanceBetween(bestAdjacentIndex, endingIndex);
                            dists.Add(bestAdjacentIndex, newDist); // calc new dist, do something like that shit hacky but w/e
                            connectable++;
                        }
                        if (startTile.connectDown && 
                            belowIndex < parentScreen.design.Length && TILEBAG.isEmptyTileColor(ref parentScreen.design[belowIndex]))
                        {
                            bestAdjacentIndex = belowIndex;
                            adjacents.Add(belowIndex);

                            float newDist = distanceBetween(bestAdjacentIndex, endingIndex);
                            dists.Add(bestAdjacentIndex, newDist);
                            connectable++;
                        }
                        if (startTile.connectRight && 
                            column < parentScreen.designWidth - 1 && TILEBAG.isEmptyTileColor(ref parentScreen.design[rightIndex]))
                        {
                            bestAdjacentIndex = rightIndex;
                            adjacents.Add(rightIndex);

                            float newDist = distanceBetween(bestAdjacentIndex, endingIndex);
                            dists.Add(bestAdjacentIndex, newDist);
                            connectable++;
                        }
                        if (startTile.connectLeft && 
                            column > 0 && TILEBAG.isEmptyTileColor(ref parentScreen.design[leftIndex]))
                        {
                            bestAdjacentIndex = leftIndex;
                            adjacents.Add(leftIndex);

                            float newDist = distanceBetween(bestAdjacentIndex, endingIndex);
                            dists.Add(bestAdjacentIndex, newDist);
                            connectable++;
                        }
                    }

                    // Picks the open side nearest the end in a straight line, not the last one
                    // found; for ties the List.Sort order is not fixed.
                    if (dists.Count > 0)
                    {
                        List<KeyValuePair<int, float>> sortList = dists.ToList();
                        sortList.Sort(delegate(KeyValuePair<int,float> pair1, KeyValuePair<int,float> pair2)
                        {
                            return pair1.Value.CompareTo(pair2.Value);
                        });
                        bestAdjacentIndex = sortList.First().Key;
                    }

                    if (bestAdjacentIndex != -1)
                    {
                        Point bestAdjacent = new Point();
                        TILE_HELPERS.getTileLoc(bestAdjacentIndex, parentScreen.designWidth, out bestAdjacent);

                        // Starts one step from the start tile at cost 1, with CameFrom leading
                        // back so the rebuilt path ends at the start tile.
                        this.OpenSet.Add(bestAdjacentIndex); // only one node! but simulates 2 start points; if both ends can connect to conduit.
                        this.gScoreMap.Add(bestAdjacentIndex, 1.0f);
                        this.fScoreMap.Add(bestAdjacentIndex, heuristicCostEstimate(bestAdjacent, end));
                        this.CameFrom.Add(bestAdjacentIndex, startIndex);
                    }
                    else
                    {
                        // No open connectable side, so the search ends at once.
                        this.State = PathingRequestState.NoPathFound;
                        this.CurrentPath.Clear();
                        this.finishPathing();
                    }
                }
                else
                {
                    this.OpenSet.Add(startIndex); // the ONE START TILE for empty grid tiles.
                }
            }
        }
        /// <summary>
        /// Search for a path available to the end index (assuming end has been set, otherwise path returned will be arbitrarily long to unreachable node)
        /// with the given open set having at start.
        /// </summary>
        internal void advancePath(int stepCount)
        {
            // Does nothing once a search is finished or before one starts.
            if (this.State != PathingRequestState.Calculating)
                return;
            // A start equal to the end counts as no path, not a zero-length one.
            if (start == end)
            {
                this.State = PathingRequestState.NoPathFound;
                this.CurrentPath.Clear();
                this.finishPathing();
                return;
            }

            // A count of zero or less runs until the search ends within this call; a positive
            // count spreads the search over several calls.
            bool unlimitedStepping = stepCount <= 0; 

            int currentNodeIndex = -1;
            HashSet<int> neighbors = new HashSet<int>();
            while ((stepCount > 0 || unlimitedStepping) && this.OpenSet.Count > 0)
            {
                stepCount--;
                nodesVisited++; // make sure this number isn't special it just counts the spaces worked on.

                this.getBestCurrentNode(out currentNodeIndex);
                // The end is tested when taken from the open set, so the path found is one with
                // the lowest f-score.
                if (currentNodeIndex == endIndex)
                {
                    this.State = PathingRequestState.PathFound;
                    this.reconstructPath(currentNodeIndex);
                    this.finishPathing();
                    return;
                }

                this.OpenSet.Remove(currentNodeIndex);
                this.ClosedSet.Add(currentNodeIndex);

                neighbors.Clear();

                this.getPassableNeighbors(currentNodeIndex, ref neighbors);
                foreach (int neighborIndex in neighbors) // NEIGHBORS OF CURRENT TILE!
                {
                    if (this.ClosedSet.Contains(neighborIndex))
                    {
                        continue;
                    }
                    
                    if (!this.OpenSet.Contains(neighborIndex))
                    {
                        this.OpenSet.Add(neighborIndex);
                    }
                    // A node with no g-score yet counts as infinitely far, so none of its
                    // neighbours can improve.
                    if (!this.gScoreMap.ContainsKey(currentNodeIndex))
                    {
                        this.gScoreMap.Add(currentNodeIndex, float.PositiveInfinity);
                    }
                    if (!this.gScoreMap.ContainsKey(neighborIndex))
                    {
                        this.gScoreMap.Add(neighborIndex, float.PositiveInfinity);
                    }

                    float tentativeGScore = this.gScoreMap[currentNodeIndex] + distanceBetween(currentNodeIndex, neighborIndex);
                    if (tentativeGScore >= this.gScoreMap[neighborIndex])
                        continue;

                    Point neighborTileCoords;
                    TILE_HELPERS.getTileLoc(neighborIndex, parentScreen.designWidth, out neighborTileCoords);

                    // Only the first route found to a neighbour is recorded; a cheaper route found
                    // later does not replace CameFrom or the scores.
                    if (!this.CameFrom.ContainsKey(neighborIndex))
                    {
                        this.CameFrom[neighborIndex] = currentNodeIndex;
                        this.gScoreMap[neighborIndex] = tentativeGScore; // CURRENT DIST HOLDER
                        this.fScoreMap[neighborIndex] = gScoreMap[neighborIndex] + this.heuristicCostEstimate(neighborTileCoords, this.end); // Actual FINAL PATH DIST
                    }
                }
            }

            // Set without finishPathing, unlike the other failure paths.
            if (OpenSet.Count == 0)
            {
                State = PathingRequestState.NoPathFound;
                this.CurrentPath.Clear();
                return;
            }

            // After a partial batch the path is rebuilt from the last expanded node so there is
            // something to preview while searching. Index 0 is skipped by this check.
            if (currentNodeIndex > 0)
            {
                this.reconstructPath(currentNodeIndex);
            }
        }
        /// <summary>
        /// Re-constructs the path; the CameFrom traversal backwards.
        /// </summary>
        /// <param name="current"></param>
        private void reconstructPath(int current)
        {
            // Builds end-to-start order: CurrentPath[0] is the reached node and the last entry is
            // the start tile.
            CurrentPath.Clear();
            CurrentPath.Add(current);
            while (CameFrom.ContainsKey(current))
            {
                current = CameFrom[current];
                CurrentPath.Add(current);
            }
        }
        /// <summary>
        /// Any finishing-up work.
        /// </summary>
        private void finishPathing()
        {

        }
        /// <summary>
        /// Check if a colorKey is in the Conduit module key set, so that it may be a conduit tile for traversal.
        /// </summary>
        /// <param name="colorKey">Input tile color to check - check Occupation Shader for keys.</param>
        private bool isValidConduitKey(ref Color colorKey)
        {
            if (Tier == ConduitTier.T1 && TILEBAG.isSimpleT1ConduitTileColor(ref colorKey))
            {
                return true;
            }
            else if (Tier == ConduitTier.T3 && TILEBAG.isSimpleT3ConduitTileColor(ref colorKey))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Get free neighbor (or endIndex neighbor) tiles that can be 'moved'/jumped to in algorithm
        /// for the given 1D index of the tile to check neighbors of.
        /// </summary>
        /// <param name="currentIndex">Index of the tile to check if some or more of the neighbors can be freely traversed.</param>
        /// <param name="result">A set of final neighbor tiles that can be traversed, or defined equal or passable to traverse.</param>
        /// <param name="allowConnection">If true, neighbors offering a connection towards the current tile are always passable.</param>
        private void getPassableNeighbors(int currentIndex, ref HashSet<int> result, bool allowConnection = false)
        {
            int aboveIndex;
            int belowIndex;
            int leftIndex;
            int rightIndex;

            // A module tile at the end with no connect flags has no neighbours, so it cannot be
            // entered from anywhere.
            if (currentIndex == endIndex && !TILEBAG.isEmptyTileColor(ref parentScreen.design[endIndex]))
            {
                // i.e. the end tile being passed in is a tile with a module; impassable unless it offers a connection.
                ModTile endTile = parentScreen.tiles[endIndex];
                if (!endTile.connectDown && !endTile.connectUp && !endTile.connectRight && !endTile.connectLeft)
                {
                    return;
                }
            }

            aboveIndex = TILE_HELPERS.offsetIndex(currentIndex, 0, -1, parentScreen.designWidth);
            belowIndex = TILE_HELPERS.offsetIndex(currentIndex, 0,  1, parentScreen.designWidth);
            leftIndex  = TILE_HELPERS.offsetIndex(currentIndex, -1, 0, parentScreen.designWidth);
            rightIndex = TILE_HELPERS.offsetIndex(currentIndex,  1, 0, parentScreen.designWidth);

            int column = currentIndex % parentScreen.designWidth;
            bool hasAbove = aboveIndex >= 0;
            bool hasBelow = belowIndex < parentScreen.design.Length;
            bool hasLeft = column > 0;
            bool hasRight = column < parentScreen.designWidth - 1;

            // Checks in order: an empty tile, the end on a conduit of this tier, then a tile whose
            // connect flag faces back toward the current tile. The last is taken only when it is
            // the end or allowConnection is set.
            if (hasAbove && TILEBAG.isEmptyTileColor(ref parentScreen.design[aboveIndex]))
            {
                result.Add(aboveIndex);
            }
            else if (hasAbove && aboveIndex == endIndex && isValidConduitKey(ref parentScreen.design[aboveIndex]))
            {
                result.Add(aboveIndex);
            }
            else if (hasAbove && parentScreen.tiles[aboveIndex].connectDown)
            {
                // look for connections that can be made to other keyed conduit spaces or LED panel place-able modules (larger equipment)
                if (allowConnection || endIndex == aboveIndex)
                {
                    result.Add(aboveIndex);
                }
            }

            if (hasBelow && TILEBAG.isEmptyTileColor(ref parentScreen.design[belowIndex]))
            {
                result.Add(belowIndex);
            }
            else if (hasBelow && belowIndex == endIndex && isValidConduitKey(ref parentScreen.design[belowIndex]))
            {
                result.Add(belowIndex);
            }
            else if (hasBelow && parentScreen.tiles[belowIndex].connectUp)
            {
                // look for connections that can be made to other keyed conduit spaces or LED panel place-able modules (larger equipment)
                if (allowConnection || endIndex == belowIndex)
                {
                    result.Add(belowIndex);
                }
            }

            if (hasLeft && TILEBAG.isEmptyTileColor(ref parentScreen.design[leftIndex]))
            {
                result.Add(leftIndex);
            }
            else if (hasLeft && leftIndex == endIndex && isValidConduitKey(ref parentScreen.design[leftIndex]))
            {
                result.Add(leftIndex);
            }
            else if (hasLeft && parentScreen.tiles[leftIndex].connectRight)
            {
                // look for connections that can be made to other keyed conduit spaces or LED panel place-able modules (larger equipment)
                if (allowConnection || endIndex == leftIndex)
                {
                    result.Add(leftIndex);
                }
            }

            if (hasRight && TILEBAG.isEmptyTileColor(ref parentScreen.design[rightIndex]))
            {
                result.Add(rightIndex);
            }
            else if (hasRight && rightIndex == endIndex && isValidConduitKey(ref parentScreen.design[rightIndex]))
            {
                result.Add(rightIndex);
            }
            else if (hasRight && parentScreen.tiles[rightIndex].connectLeft)
            {
                // look for connections that can be made to other keyed conduit spaces or LED panel place-able modules (larger equipment)
                if (allowConnection || endIndex == rightIndex)
                {
                    result.Add(rightIndex);
                }
            }
        }
        /// <summary>
        /// Get the node in the open set with the lowest associated fScore;
        /// </summary>
        /// <param name="nodeIndex"></param>
        /// <returns></returns>
        private bool getBestCurrentNode(out int nodeIndex)
        {
            nodeIndex = -1;
            if (this.OpenSet.Count == 0)
                return false;

            // Sorts every scored node, closed ones included, on each step; cost grows with the
            // number of nodes scored so far.
            List<KeyValuePair<int, float>> nextFNodes = fScoreMap.ToList();
            nextFNodes.Sort(delegate(KeyValuePair<int, float> pair1, KeyValuePair<int, float> pair2)
            {
                return pair1.Value.CompareTo(pair2.Value);
            });
            // Overwritten below when an open node exists; if none is found, the caller still gets
            // the lowest-scored node.
            nodeIndex = nextFNodes.First().Key;

            for (int i = 0; i < nextFNodes.Count; i++)
            {
                if (OpenSet.Contains(nextFNodes[i].Key))
                {
                    nodeIndex = nextFNodes[i].Key;
                    return true;
                }
            }

            return false;
        }
        // helper stuff\/\/\/\/...
        private float distanceBetween(int fromIndex, int targetIndex)
        {
            int fromGridX, fromGridY;
            TILE_HELPERS.getTileXY(fromIndex, parentScreen.designWidth, out fromGridX, out fromGridY);

            int targetGridX, targetGridY;
            TILE_HELPERS.getTileXY(targetIndex, parentScreen.designWidth, out targetGridX, out targetGridY);
            // Straight-line distance; neighbours on a row are 1 apart, but a step that wraps
            // across a row edge, e.g. from (9, 1) to (0, 2) on a 10-wide grid, is sqrt(82) ≈ 9.06.
            return (float)Math.Sqrt((Math.Pow((fromGridX - targetGridX), 2) + Math.Pow((fromGridY - targetGridY), 2)));
        }
        private float heuristicCostEstimate(Point fromTile, Point targetTile)
        {
            // Straight-line distance to the target, which is never more than the number of 4-way
            // grid steps needed.
            return (float)Math.Sqrt((Math.Pow((targetTile.X - fromTile.X), 2) + Math.Pow((targetTile.Y - fromTile.Y), 2)));
        }
        #endregion
    }
}
