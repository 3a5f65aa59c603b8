/*
 * Builds a flow field over ship tiles. A submit call snapshots which cells of a 256 by 256 tile
 * window around a position are blocked, and which world points are targets. threadUpdate then
 * spreads step costs outward from the targets and stores at each cell a unit vector pointing back
 * toward the cell it was reached from, and getPath blends those vectors for a world position. The
 * processing flag passes work from a submit call to threadUpdate, and the two flow buffers let
 * getPath read the last finished field while the next is written.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace CoOpSpRpG
{
    /// <summary>
    /// Tiles are 16 world units wide; window cell [x][y] maps to cosm tile (x + startX, y +
    /// startY), where startX is the tile under the build position minus 128, so the build position
    /// sits at cell (128, 128).
    /// </summary>
    public class FlowField
    {
        /// <summary>
        /// Build position of the last finished threadUpdate; getPath takes its window origin from
        /// this so it matches the buffer getVect reads, even after a later submit has moved
        /// buildPos.
        /// </summary>
        Vector2 lastPos;
        /// <summary>
        /// Centre of the window for the pending or running build, set by the submit methods and
        /// read by threadUpdate.
        /// </summary>
        Vector2 buildPos;
        /// <summary>
        /// flow1 and flow2 are a double buffer. flipper selects which one is written, and the other
        /// one is read through getVect.
        /// </summary>
        public Vector2[][] flow1;
        public Vector2[][] flow2;
        public bool flipper = false;
        /// <summary>
        /// World positions the field flows toward: one point for a single-point build, or the
        /// living crew positions for submitBuild.
        /// </summary>
        private Vector2[] targets;
        /// <summary>
        /// Path cost per cell for the current run: 0 marks a cell not reached yet, target cells are
        /// seeded with -1, and each step adds 1 orthogonally or 1.4 diagonally.
        /// </summary>
        float[][] tileCost;
        /// <summary>
        /// True from a successful submit until threadUpdate finishes; while it is set, further
        /// submits are ignored, so the snapshot being processed is not overwritten.
        /// </summary>
        public bool processing = false;
        private Queue<Point> toCheck;
        private const int mapWidth = 256;
        private const int mapHalfWidth = mapWidth / 2;
        public ulong id;
        /// <summary>
        /// Marks cells the search may give a vector to but must not expand from: blocking tiles,
        /// null tiles and anything outside the cosm.
        /// </summary>
        public bool[][] tileBlocked;

        public FlowField()
        {
            flow1 = new Vector2[mapWidth][];
            for (int a = 0; a < mapWidth; a++)
                flow1[a] = new Vector2[mapWidth];
            flow2 = new Vector2[mapWidth][];
            for (int a = 0; a < mapWidth; a++)
                flow2[a] = new Vector2[mapWidth];
            tileBlocked = new bool[mapWidth][];
            for (int a = 0; a < mapWidth; a++)
                tileBlocked[a] = new bool[mapWidth];
            tileCost = new float[mapWidth][];
            for (int a = 0; a < mapWidth; a++)
                tileCost[a] = new float[mapWidth];
            toCheck = new Queue<Point>(mapWidth);
        }
        /// <summary>
        /// Snapshots blocking for a field with the single target pos; does nothing while a build is
        /// processing or when the cosm has no crew entries. Example: pos (800, 320) gives tile (50,
        /// 20), so startX = -78 and startY = -108, and cell (78, 108) is cosm tile (0, 0); cells
        /// with x below 78 are off the cosm and marked blocked.
        /// </summary>
        public void submitSinglepointBuild(MicroCosm cosm, Vector2 pos)
        {
            if (!processing && cosm.crew.Count > 0)
            {
                id = cosm.ship.id;
                buildPos = pos;
                targets = new Vector2[1];
                targets[0] = pos;
                int startX = (int)(pos.X / 16) - mapHalfWidth;
                int startY = (int)(pos.Y / 16) - mapHalfWidth;
                for (int y = 0; y < mapWidth; y++)
                {
                    //find the y index in the tiles
                    int cy = y + startY;
                    if (cy >= 0 && cy < cosm.height)
                    {
                        for (int x = 0; x < mapWidth; x++)
                        {
                            //find the x index in the tiles
                            int cx = x + startX;
                            if (cx >= 0 && cx < cosm.width)
                            {
                                //look up the tile in the tiles fb                                
                                int index = cosm.width * cy + cx;
                                // A missing tile counts as blocked just like a blocking one, so
                                // the field only spreads over existing open tiles.
                                if (cosm.tiles[index] != null)
                                {

                                    if (cosm.tiles[index].blocking)
                                        tileBlocked[x][y] = true;
                                    else
                                        tileBlocked[x][y] = false;
                                }
                                else
                                    tileBlocked[x][y] = true;
                            }
                            else
                                tileBlocked[x][y] = true;
                        }
                    }
                    else
                    {
                        // The whole row lies above or below the cosm, so every cell in it is
                        // blocked without per-tile checks.
                        for (int x = 0; x < mapWidth; x++)
                            tileBlocked[x][y] = true;
                    }
                }
                processing = true;
            }
        }
        /// <summary>
        /// Takes the same snapshot as submitSinglepointBuild, but with one target per crew member
        /// whose state is not dead, so each cell takes its direction from whichever target reaches
        /// it at the lowest cost.
        /// </summary>
        public void submitBuild(MicroCosm cosm, Vector2 pos)
        {
            if (!processing && cosm.crew.Count > 0)
            {
                id = cosm.ship.id;
                buildPos = pos;
                // The first pass counts living crew to size the target array; the second pass
                // fills it.
                var a = 0;
                foreach (var crew in cosm.crew.Values)
                    if (crew.state != CrewState.dead)
                        a++;
                targets = new Vector2[a];
                var l = 0;

                foreach (var crew in cosm.crew.Values)
                {
                    // The l < a check stops the fill once the array sized by the first pass is
                    // full, so a change in crew state between the two passes cannot index past its
                    // end.
                    if (crew.state != CrewState.dead && l < a)
                    {
                        targets[l] = crew.position;
                        l++;
                    }
                }

                int startX = (int)( pos.X / 16 ) - mapHalfWidth;
                int startY = (int)( pos.Y / 16 ) - mapHalfWidth;
                for (int y = 0; y < mapWidth; y++)
                {
                    //find the y index in the tiles
                    int cy = y + startY;
                    if (cy >= 0 && cy < cosm.height)
                    {
                        for (int x = 0; x < mapWidth; x++)
                        {
                            //find the x index in the tiles
                            int cx = x + startX;
                            if (cx >= 0 && cx < cosm.width)
                            {
                                //look up the tile in the tiles fb                                
                                int index = cosm.width * cy + cx;
                                if (cosm.tiles[index] != null)
                                {

                                    if (cosm.tiles[index].blocking)
                                        tileBlocked[x][y] = true;
                                    else
                                        tileBlocked[x][y] = false;
                                }
                                else
                                    tileBlocked[x][y] = true;
                            }
                            else
                                tileBlocked[x][y] = true;
                        }
                    }
                    else
                    {
                        for (int x = 0; x < mapWidth; x++)
                            tileBlocked[x][y] = true;
                    }
                }
                processing = true;
            }
        }
        /// <summary>
        /// Runs a pending build: clears costs, seeds the cells around each target, relaxes costs
        /// outward until no cell improves, then flips the buffers and clears processing. Does
        /// nothing when no build has been submitted.
        /// </summary>
        public void threadUpdate()
        {
            if (processing)
            {
                //First reset all costs
                for (int y = 0; y < mapWidth; y++)
                    for (int x = 0; x < mapWidth; x++)
                    {
                        // Costs must start at 0 on each run, since 0 is the not-reached marker the
                        // relaxation tests for.
                        tileCost[x][y] = 0;
                    }
                if (targets != null && targets.Length > 0)
                    foreach (var target in targets)
                    {
                        // This recomputes the same origin as the submit call from buildPos, so
                        // target tiles map into the same window.
                        var startX = ( int )( buildPos.X / 16 ) - mapHalfWidth;
                        var startY = ( int )( buildPos.Y / 16 ) - mapHalfWidth;

                        // The target's cell within the window; for example, with startX -78 a
                        // target at x 808 gives cell 50 + 78 = 128.
                        var starterX = (int)( Math.Round( target.X ) / 16 ) - startX;
                        var starterY = (int)( Math.Round( target.Y ) / 16 ) - startY;

                        // Requiring starterX and starterY above 0 keeps the cells at starterX - 1
                        // and starterY - 1 inside the window; targets outside this range seed
                        // nothing.
                        if (starterX > 0 && starterY > 0 && starterX < mapWidth && starterY < mapWidth)
                        {
                            // Seeds the four cells that meet at the top-left corner of the
                            // target's cell: its own cell and those west, north and northwest of
                            // it.
                            toCheck.Enqueue( new Point( starterX, starterY ) );
                            toCheck.Enqueue( new Point( starterX - 1, starterY ) );
                            toCheck.Enqueue( new Point( starterX, starterY - 1 ) );
                            toCheck.Enqueue( new Point( starterX - 1, starterY - 1 ) );
                            // dest is the world position of a seeded cell's top-left corner, so
                            // each seed vector points from that corner at the target itself rather
                            // than along a grid axis.
                            var dest = new Vector2( ( starterX + startX ) * 16, ( starterY + startY ) * 16 );
                            var vect = Vector2.Normalize( target - dest );
                            setVect( vect, starterX, starterY );

                            dest = new Vector2( ( starterX + startX - 1 ) * 16, ( starterY + startY ) * 16 );
                            vect = Vector2.Normalize( target - dest );
                            setVect( vect, starterX - 1, starterY );

                            dest = new Vector2( ( starterX + startX ) * 16, ( starterY + startY - 1 ) * 16 );
                            vect = Vector2.Normalize( target - dest );
                            setVect( vect, starterX, starterY - 1 );

                            dest = new Vector2( ( starterX + startX - 1 ) * 16, ( starterY + startY - 1 ) * 16 );
                            vect = Vector2.Normalize( target - dest );
                            setVect( vect, starterX - 1, starterY - 1 );

                            // A cost of -1 marks the seeds; relaxation only overwrites a cell
                            // whose cost is 0 or higher than the new cost, which can never drop
                            // below -1, so the seed vectors stay.
                            tileCost[starterX][starterY] = -1;
                            tileCost[starterX - 1][starterY] = -1;
                            tileCost[starterX][starterY - 1] = -1;
                            tileCost[starterX - 1][starterY - 1] = -1;
                        }
                    }
                // Each dequeued cell relaxes its eight neighbours, which re-enqueues any open
                // neighbour whose cost drops, so the loop ends only when no cost can improve;
                // toCheck is then empty for the next run.
                while (toCheck.Count > 0)
                {
                    var point = toCheck.Dequeue();
                    this.enqueueEdges( this.toCheck, point );
                }
                // The window origin is recorded and the buffers flipped only after the whole field
                // is written, so getVect and getPath switch to the new field together.
                lastPos = buildPos;
                this.flipper = !this.flipper;
                processing = false;
            }
        }
        /// <summary>
        /// Relaxes the eight neighbours of spot: a neighbour in the window that is unreached (cost
        /// 0) or costlier than spot's cost plus the step gets that cost and a unit vector pointing
        /// back toward spot. Example: with spot at cost 3, the west neighbour gets cost 4 and
        /// vector (1, 0), and the northwest neighbour gets 4.4 and about (0.707, 0.707).
        /// </summary>
        private void enqueueEdges(Queue<Point> toCheck, Point spot)
        {
            int cax = spot.X - 1; //west
            int cay = spot.Y;

            if (cax >= 0 && cax < mapWidth && cay >= 0 && cay < mapWidth)
            {
                if (tileCost[cax][cay] == 0 || tileCost[cax][cay] > tileCost[spot.X][spot.Y] + 1)
                {
                    // Blocked cells still take a cost and vector, so getPath returns a direction
                    // there too, but they are not enqueued, so the field never spreads through
                    // them.
                    if (!tileBlocked[cax][cay])
                    {
                        var point = new Point(cax, cay);
                        toCheck.Enqueue(point);
                    }
                    tileCost[cax][cay] = tileCost[spot.X][spot.Y] + 1f;
                    // Points east, from the west neighbour back toward spot; each branch below
                    // sets the vector opposite to its offset.
                    setVect( new Vector2( 1, 0 ), cax, cay );
                }
            }
            cax = spot.X + 1; //east
            cay = spot.Y;
            if (cax >= 0 && cax < mapWidth && cay >= 0 && cay < mapWidth)
            {
                if (tileCost[cax][cay] == 0 || tileCost[cax][cay] > tileCost[spot.X][spot.Y] + 1)
                {
                    if (!tileBlocked[cax][cay])
                    {
                        var point = new Point(cax, cay);
                        toCheck.Enqueue(point);
                    }
                    tileCost[cax][cay] = tileCost[spot.X][spot.Y] + 1;
                    setVect( new Vector2( -1, 0 ), cax, cay );
                }
            }
            cax = spot.X; //north
            cay = spot.Y - 1;
            if (cax >= 0 && cax < mapWidth && cay >= 0 && cay < mapWidth)
            {
                if (tileCost[cax][cay] == 0 || tileCost[cax][cay] > tileCost[spot.X][spot.Y] + 1)
                {
                    if (!tileBlocked[cax][cay])
                    {
                        var point = new Point(cax, cay);
                        toCheck.Enqueue(point);
                    }
                    tileCost[cax][cay] = tileCost[spot.X][spot.Y] + 1;
                    setVect( new Vector2( 0, 1 ), cax, cay );
                }
            }
            cax = spot.X; //south
            cay = spot.Y + 1;
            if (cax >= 0 && cax < mapWidth && cay >= 0 && cay < mapWidth)
            {
                if (tileCost[cax][cay] == 0 || tileCost[cax][cay] > tileCost[spot.X][spot.Y] + 1)
                {
                    if (!tileBlocked[cax][cay])
                    {
                        var point = new Point(cax, cay);
                        toCheck.Enqueue(point);
                    }
                    tileCost[cax][cay] = tileCost[spot.X][spot.Y] + 1;
                    setVect( new Vector2( 0, -1 ), cax, cay );
                }
            }

            cax = spot.X - 1; //northwest
            cay = spot.Y - 1;
            if (cax >= 0 && cax < mapWidth && cay >= 0 && cay < mapWidth)
            {
                // Diagonal steps cost 1.4, close to the square root of 2, so a diagonal route is
                // costed roughly by its length.
                if (tileCost[cax][cay] == 0 || tileCost[cax][cay] > tileCost[spot.X][spot.Y] + 1.4)
                {
                    if (!tileBlocked[cax][cay])
                    {
                        var point = new Point( cax, cay );
                        toCheck.Enqueue( point );
                    }
                    tileCost[cax][cay] = tileCost[spot.X][spot.Y] + 1.4f;
                    setVect( Vector2.Normalize( new Vector2( 1, 1 ) ), cax, cay );
                }
            }
            cax = spot.X + 1; //southeast
            cay = spot.Y + 1;
            if (cax >= 0 && cax < mapWidth && cay >= 0 && cay < mapWidth)
            {
                if (tileCost[cax][cay] == 0 || tileCost[cax][cay] > tileCost[spot.X][spot.Y] + 1.4)
                {
                    if (!tileBlocked[cax][cay])
                    {
                        var point = new Point( cax, cay );
                        toCheck.Enqueue( point );
                    }
                    tileCost[cax][cay] = tileCost[spot.X][spot.Y] + 1.4f;
                    setVect( Vector2.Normalize( new Vector2( -1, -1 ) ), cax, cay );
                }
            }
            cax = spot.X + 1; //northeast
            cay = spot.Y - 1;
            if (cax >= 0 && cax < mapWidth && cay >= 0 && cay < mapWidth)
            {
                if (tileCost[cax][cay] == 0 || tileCost[cax][cay] > tileCost[spot.X][spot.Y] + 1.4)
                {
                    if (!tileBlocked[cax][cay])
                    {
                        var point = new Point( cax, cay );
                        toCheck.Enqueue( point );
                    }
                    tileCost[cax][cay] = tileCost[spot.X][spot.Y] + 1.4f;
                    setVect( Vector2.Normalize( new Vector2( -1, 1 ) ), cax, cay );
                }
            }
            cax = spot.X - 1; //southwest
            cay = spot.Y + 1;
            if (cax >= 0 && cax < mapWidth && cay >= 0 && cay < mapWidth)
            {
                if (tileCost[cax][cay] == 0 || tileCost[cax][cay] > tileCost[spot.X][spot.Y] + 1.4)
                {
                    if (!tileBlocked[cax][cay])
                    {
                        var point = new Point( cax, cay );
                        toCheck.Enqueue( point );
                    }
                    tileCost[cax][cay] = tileCost[spot.X][spot.Y] + 1.4f;
                    setVect( Vector2.Normalize( new Vector2( 1, -1 ) ), cax, cay );
                }
            }
        }
        /// <summary>
        /// Writes into the buffer chosen by flipper. getVect reads from the other buffer.
        /// </summary>
        private void setVect( Vector2 vect, int x, int y )
        {
            if (flipper)
            {
                flow1[x][y] = vect;
            }
            else
            {
                flow2[x][y] = vect;
            }
        }
        /// <summary>
        /// Reads the buffer setVect is not writing, which after threadUpdate flips flipper is the
        /// one just filled: a run with flipper false writes flow2, then flipper becomes true and
        /// reads come from flow2. Cells the last run never reached keep whatever vector that buffer
        /// held before.
        /// </summary>
        private Vector2 getVect(int x, int y )
        {
            Vector2 rv;
            if (!flipper)
            {
                rv = flow1[x][y];
            }
            else
            {
                rv = flow2[x][y];
            }
            return rv;
        }
        /// <summary>
        /// Returns a unit direction for world position pos from the last finished field, or the
        /// zero vector when pos falls outside that window.
        /// </summary>
        public Vector2 getPath( Vector2 pos )
        {
            float offsetX = pos.X % 16;
            float offsetY = pos.Y % 16;
            // Takes the window origin from lastPos, the same origin the last finished threadUpdate
            // used.
            var startX = ( int )(lastPos.X / 16) - mapHalfWidth;
            var startY = ( int )(lastPos.Y / 16) - mapHalfWidth;
            var endX = (int)( Math.Round( pos.X ) / 16 ) - startX;
            var endY = (int)( Math.Round( pos.Y ) / 16 ) - startY;
            Vector2 rv = Vector2.Zero;
            if (endX >= 0 && endX < mapWidth && endY >= 0 && endY < mapWidth)
            {
                rv = getVect( endX, endY );
                // xr and yr run from 0 at the cell centre to 1 at its edge; for example, offsetX 2
                // gives xr 0.75, so the west neighbour's vector is added at weight 0.75, which
                // smooths the turn near cell borders.
                float xr = Math.Abs( offsetX - 8 ) / 8;
                float yr = Math.Abs( offsetY - 8 ) / 8;

                // Along each axis only the neighbour on the near side is mixed in, and a neighbour
                // outside the window is skipped.
                if (offsetX < 8)
                {
                    var x = endX - 1;
                    if (x >= 0)
                    {
                        rv += getVect( x, endY ) * xr;
                    }
                }
                else
                if (offsetX >= 8)
                {
                    var x = endX + 1;
                    if (x < mapWidth)
                    {
                        rv += getVect( x, endY ) * xr;
                    }
                }
                if (offsetY < 8)
                {
                    var y = endY - 1;
                    if (endX >= 0 && endX < mapWidth && y >= 0 && y < mapWidth)
                    {
                        rv += getVect( endX, y ) * yr;
                    }
                }
                else
                if (offsetY >= 8)
                {
                    var y = endY + 1;
                    if (endX >= 0 && endX < mapWidth && y >= 0 && y < mapWidth)
                    {
                        rv += getVect( endX, y ) * yr;
                    }
                }
                // If every vector summed here is zero, the zero vector is returned as is.
                if (rv != Vector2.Zero)
                    rv = Vector2.Normalize( rv );
            }

            return rv;
        }
    }
    public class BehaviorNode
    {
        public BehaviorNode( )
        {

        }
    }
    public class MemoryNode
    {
        public MemoryNode( )
        {

        }
    }
    /// <summary>
    /// Holds behaviour and memory nodes in concurrent dictionaries keyed by uint; update and
    /// navUpdate have empty bodies, so calling them changes nothing.
    /// </summary>
    public class SubsumptionTree
    {
        public ConcurrentDictionary<uint, BehaviorNode> nodes;
        public ConcurrentDictionary<uint, BehaviorNode> consoleNodes;
        public ConcurrentDictionary<uint, MemoryNode> data;

        public void update( float elapsed )
        {
        }
        public void navUpdate( BattleSession session, Ship ship,Console console, float elapsed )
        {
        }
    }
}
