/*
 * Lets the ship designer drag a trail of conduits across the grid, with each piece's shape picked
 * automatically. It also mirrors columns across a symmetry line, writes and erases module
 * footprints in the design color grid, and registers or unregisters modules with the power, turret
 * arc, console link and stat managers. A drag goes through placeConduits2, which keeps the last
 * three hovered cells in current2, oneBehind2 and twoBehind2. It calls smartPickConduit for the
 * color key whose tile has the wanted connection flags, then placeModTiles to write that key.
 * finishConduits clears the trail so the next drag starts fresh. onModulePlaced and
 * onModuleDeleted use getTouchingModulesOfType to find neighbours over the tiles grid.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using QuikGraph;
using QuikGraph.Algorithms;
using QuikGraph.Algorithms.ConnectedComponents;
using QuikGraph.Algorithms.RankedShortestPath;
using QuikGraph.Algorithms.ShortestPath;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoOpSpRpG
{
    public partial class ShipDesignRev4 : Screen
    {
        #region Functions

        #region Helper Functions [conduit]
        /// <summary>
        /// Runs on every hover during a conduit drag but does work only when the hovered cell
        /// differs from current2. canplace says whether a new conduit may go on (gridX, gridY).
        /// When it is false, an existing single-tile conduit there can still gain a connection
        /// toward the trail. trailLen2 picks the stage: 0 for the first cell, 1 for the second, and
        /// 2 for every later cell, because it stops counting at 2.
        /// </summary>
        void placeConduits2(bool canplace, int gridX, int gridY)
        {
            Point current3 = new Point(gridX, gridY);

            if (current2 != current3)
            {   // new tile hovered
                // One undo step per new cell, taken before any of the placements below. The
                // color-key placeModTiles overload used here saves no undo of its own, so all
                // shape changes made for one cell undo together.
                saveUndoStep();
                // Shifts the three-cell history so that stage 2 can see both where the trail came
                // from (twoBehind2) and where it is going (current2), relative to oneBehind2.
                twoBehind2 = oneBehind2;
                oneBehind2 = current2;
                current2 = current3;

                switch (trailLen2)
                {
                    case 0: // first tile of new drags
                        if (canplace)
                        {
                            // The drag direction is not known yet, so the first piece connects on
                            // all four sides.
                            Color col = smartPickConduit(true, true, true, true);
                            placeModTiles(col, gridX, gridY);
                            // freshConduit2 records whether the cell just handled got a new
                            // conduit from this drag. Stage 2 reads it to decide whether the
                            // previous cell may be rebuilt from scratch or may only gain one extra
                            // connection.
                            freshConduit2 = true;
                        }
                        else
                        {
                            // The cell is left as it is; stage 1 only adds a connection to it if
                            // it already holds a single-tile conduit.
                            freshConduit2 = false;
                        }
                        break;
                    case 1: // second drag tile
                        {
                            // The stage 1 branches below all do three things. If the first cell
                            // holds a single-tile conduit, it gets a connection toward the new
                            // cell and keeps its other three flags. A straight piece along the
                            // drag axis goes on the new cell if allowed. Otherwise, a single-tile
                            // conduit already on the new cell gets a connection back toward the
                            // trail.
                            Module module = moduleAt(oneBehind2.X, oneBehind2.Y);
                            // The four adjacency tests match only orthogonal neighbours. After a
                            // diagonal move or a jump of more than one cell none of them matches
                            // and nothing is placed, yet trailLen2 still advances.
                            if (oneBehind2.X == current2.X) // vertical lock
                            {
                                if (oneBehind2.Y == (current2.Y - 1)) // oneBehind is 1 cell above current
                                {

                                    if (module != null && module.type == ModuleType.conduit && module.tiles.Length == 1)
                                    {
                                        Conduit cond = (Conduit)module;
                                        // smartPickConduit takes its flags in the order left,
                                        // right, up, down. Here the existing flags are kept and
                                        // down is forced true, because the new cell lies directly
                                        // below.
                                        Color col = smartPickConduit(cond.tiles[0].connectLeft, cond.tiles[0].connectRight, cond.tiles[0].connectUp, true);
                                        placeModTiles(col, oneBehind2.X, oneBehind2.Y);
                                    }

                                    if (canplace)
                                    {
                                        // Straight vertical piece with only up and down set,
                                        // joining the trail cell above it.
                                        Color col = smartPickConduit(false, false, true, true);
                                        placeModTiles(col, gridX, gridY);
                                        freshConduit2 = true;
                                    }
                                    else
                                    {
                                        Module module2 = moduleAt(gridX, gridY);
                                        if (module2 != null && module2.type == ModuleType.conduit && module2.tiles.Count() == 1)
                                        {
                                            Conduit cond = (Conduit)module2;
                                            // The new cell lies below the trail, so its up side is
                                            // forced on and its other flags are kept.
                                            // freshConduit2 becomes false because this conduit was
                                            // not placed by the drag.
                                            Color col = smartPickConduit(cond.tiles[0].connectLeft, cond.tiles[0].connectRight, true, cond.tiles[0].connectDown);
                                            placeModTiles(col, gridX, gridY);
                                            freshConduit2 = false;
                                        }
                                    }
                                }
                                // Same as the branch above with the trail below the new cell, so
                                // the forced sides swap: up on the previous cell and down on the
                                // new one.
                                if (oneBehind2.Y == (current2.Y + 1)) // oneBehind is 1 cell below current
                                {
                                    if (module != null && module.type == ModuleType.conduit && module.tiles.Count() == 1)
                                    {
                                        Conduit cond = (Conduit)module;
                                        Color col = smartPickConduit(cond.tiles[0].connectLeft, cond.tiles[0].connectRight, true, cond.tiles[0].connectDown);
                                        placeModTiles(col, oneBehind2.X, oneBehind2.Y);
                                    }

                                    if (canplace)
                                    {
                                        Color col = smartPickConduit(false, false, true, true);
                                        placeModTiles(col, gridX, gridY);
                                        freshConduit2 = true;
                                    }
                                    else
                                    {
                                        Module module2 = moduleAt(gridX, gridY);
                                        if (module2 != null && module2.type == ModuleType.conduit && module2.tiles.Count() == 1)
                                        {
                                            Conduit cond = (Conduit)module2;
                                            Color col = smartPickConduit(cond.tiles[0].connectLeft, cond.tiles[0].connectRight, cond.tiles[0].connectUp, true);
                                            placeModTiles(col, gridX, gridY);
                                            freshConduit2 = false;
                                        }
                                    }
                                }
                            }
                            // Horizontal moves follow the same pattern with left and right. The
                            // side facing the other cell is forced on, and a fresh piece is a
                            // straight horizontal one with only left and right set.
                            if (oneBehind2.Y == current2.Y) // horiz
                            {
                                if (oneBehind2.X == (current2.X - 1)) // oneBehind is left of current
                                {
                                    if (module != null && module.type == ModuleType.conduit && module.tiles.Count() == 1) // if just placed onto a single conduit
                                    {
                                        Conduit cond = (Conduit)module;
                                        // The previous cell is left of the new one, so its right
                                        // side is forced on.
                                        Color col = smartPickConduit(cond.tiles[0].connectLeft, true, cond.tiles[0].connectUp, cond.tiles[0].connectDown);
                                        placeModTiles(col, oneBehind2.X, oneBehind2.Y);
                                    }

                                    if (canplace)
                                    {
                                        Color col = smartPickConduit(true, true, false, false);
                                        placeModTiles(col, gridX, gridY);
                                        freshConduit2 = true;
                                    }
                                    else
                                    {
                                        Module module2 = moduleAt(gridX, gridY);
                                        if (module2 != null && module2.type == ModuleType.conduit && module2.tiles.Count() == 1)
                                        {
                                            Conduit cond = (Conduit)module2;
                                            // The new cell is right of the trail, so its left side
                                            // is forced on.
                                            Color col = smartPickConduit(true, cond.tiles[0].connectRight, cond.tiles[0].connectUp, cond.tiles[0].connectDown);
                                            placeModTiles(col, gridX, gridY);
                                            freshConduit2 = false;
                                        }
                                    }
                                }
                                if (oneBehind2.X == (current2.X + 1)) // oneBehind is right of current
                                {
                                    if (module != null && module.type == ModuleType.conduit && module.tiles.Count() == 1) // if just placed onto a single conduit
                                    {
                                        Conduit cond = (Conduit)module;
                                        // The previous cell is right of the new one, so its left
                                        // side is forced on.
                                        Color col = smartPickConduit(true, cond.tiles[0].connectRight, cond.tiles[0].connectUp, cond.tiles[0].connectDown);
                                        placeModTiles(col, oneBehind2.X, oneBehind2.Y);
                                    }

                                    if (canplace)
                                    {
                                        Color col = smartPickConduit(true, true, false, false);
                                        placeModTiles(col, gridX, gridY);
                                        freshConduit2 = true;
                                    }
                                    else
                                    {
                                        Module module2 = moduleAt(gridX, gridY);
                                        if (module2 != null && module2.type == ModuleType.conduit && module2.tiles.Count() == 1)
                                        {
                                            Conduit cond = (Conduit)module2;
                                            // The new cell is left of the trail, so its right side
                                            // is forced on.
                                            Color col = smartPickConduit(cond.tiles[0].connectLeft, true, cond.tiles[0].connectUp, cond.tiles[0].connectDown);
                                            placeModTiles(col, gridX, gridY);
                                            freshConduit2 = false;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case 2: // path has been defined
                        if (!freshConduit2) // determined in step 2
                        {
                            // Here the previous cell was not freshly placed by this drag: it is a
                            // conduit that was already there, or a cell that could not take one.
                            // It therefore only gains a connection toward the new cell, exactly as
                            // in stage 1, and twoBehind2 is not consulted.
                            Module module = moduleAt(oneBehind2.X, oneBehind2.Y);
                            if (oneBehind2.X == current2.X) // vertical lock
                            {
                                if (oneBehind2.Y == (current2.Y - 1)) // oneBehind is 1 cell above current
                                {
                                    if (module != null && module.type == ModuleType.conduit && module.tiles.Count() == 1)
                                    {
                                        Conduit cond = (Conduit)module;
                                        Color col = smartPickConduit(cond.tiles[0].connectLeft, cond.tiles[0].connectRight, cond.tiles[0].connectUp, true);
                                        placeModTiles(col, oneBehind2.X, oneBehind2.Y);
                                    }

                                    if (canplace)
                                    {
                                        Color col = smartPickConduit(false, false, true, true);
                                        placeModTiles(col, gridX, gridY);
                                        freshConduit2 = true;
                                    }
                                    else
                                    {
                                        Module module2 = moduleAt(gridX, gridY);
                                        if (module2 != null && module2.type == ModuleType.conduit && module2.tiles.Count() == 1)
                                        {
                                            Conduit cond = (Conduit)module2;
                                            Color col = smartPickConduit(cond.tiles[0].connectLeft, cond.tiles[0].connectRight, true, cond.tiles[0].connectDown);
                                            placeModTiles(col, gridX, gridY);
                                            freshConduit2 = false;
                                        }
                                    }
                                }
                                if (oneBehind2.Y == (current2.Y + 1)) // oneBehind is 1 cell below current
                                {
                                    if (module != null && module.type == ModuleType.conduit && module.tiles.Count() == 1)
                                    {
                                        Conduit cond = (Conduit)module;
                                        Color col = smartPickConduit(cond.tiles[0].connectLeft, cond.tiles[0].connectRight, true, cond.tiles[0].connectDown);
                                        placeModTiles(col, oneBehind2.X, oneBehind2.Y);
                                    }

                                    if (canplace)
                                    {
                                        Color col = smartPickConduit(false, false, true, true);
                                        placeModTiles(col, gridX, gridY);
                                        freshConduit2 = true;
                                    }
                                    else
                                    {
                                        Module module2 = moduleAt(gridX, gridY);
                                        if (module2 != null && module2.type == ModuleType.conduit && module2.tiles.Count() == 1)
                                        {
                                            Conduit cond = (Conduit)module2;
                                            Color col = smartPickConduit(cond.tiles[0].connectLeft, cond.tiles[0].connectRight, cond.tiles[0].connectUp, true);
                                            placeModTiles(col, gridX, gridY);
                                            freshConduit2 = false;
                                        }
                                    }
                                }
                            }
                            if (oneBehind2.Y == current2.Y) // horiz
                            {
                                if (oneBehind2.X == (current2.X - 1)) // oneBehind is left of current
                                {
                                    if (module != null && module.type == ModuleType.conduit && module.tiles.Count() == 1)
                                    {
                                        Conduit cond = (Conduit)module;
                                        Color col = smartPickConduit(cond.tiles[0].connectLeft, true, cond.tiles[0].connectUp, cond.tiles[0].connectDown);
                                        placeModTiles(col, oneBehind2.X, oneBehind2.Y);
                                    }

                                    if (canplace)
                                    {
                                        Color col = smartPickConduit(true, true, false, false);
                                        placeModTiles(col, gridX, gridY);
                                        freshConduit2 = true;
                                    }
                                    else
                                    {
                                        Module module2 = moduleAt(gridX, gridY);
                                        if (module2 != null && module2.type == ModuleType.conduit && module2.tiles.Count() == 1)
                                        {
                                            Conduit cond = (Conduit)module2;
                                            Color col = smartPickConduit(true, cond.tiles[0].connectRight, cond.tiles[0].connectUp, cond.tiles[0].connectDown);
                                            placeModTiles(col, gridX, gridY);
                                            freshConduit2 = false;
                                        }
                                    }
                                }
                                if (oneBehind2.X == (current2.X + 1)) // oneBehind is right of current
                                {
                                    if (module != null && module.type == ModuleType.conduit && module.tiles.Count() == 1)
                                    {
                                        Conduit cond = (Conduit)module;
                                        Color col = smartPickConduit(true, cond.tiles[0].connectRight, cond.tiles[0].connectUp, cond.tiles[0].connectDown);
                                        placeModTiles(col, oneBehind2.X, oneBehind2.Y);
                                    }

                                    if (canplace)
                                    {
                                        Color col = smartPickConduit(true, true, false, false);
                                        placeModTiles(col, gridX, gridY);
                                        freshConduit2 = true;
                                    }
                                    else
                                    {
                                        Module module2 = moduleAt(gridX, gridY);
                                        if (module2 != null && module2.type == ModuleType.conduit && module2.tiles.Count() == 1)
                                        {
                                            Conduit cond = (Conduit)module2;
                                            Color col = smartPickConduit(cond.tiles[0].connectLeft, true, cond.tiles[0].connectUp, cond.tiles[0].connectDown);
                                            placeModTiles(col, gridX, gridY);
                                            freshConduit2 = false;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The previous cell was placed by this drag, so it can be rebuilt to
                            // join exactly its two neighbours. These flags give the previous
                            // cell's position relative to the new cell. For example, above means
                            // the previous cell must connect down, and left means it must connect
                            // right.
                            bool right = false, left = false, below = false, above = false;
                            if (oneBehind2.X == current2.X) // vertical lock
                            {
                                if (oneBehind2.Y == (current2.Y - 1)) // oneBehind is 1 cell above current
                                {
                                    above = true;
                                    // The new cell is handled as in stage 1; only the rebuild of
                                    // the previous cell afterwards differs.
                                    if (canplace)
                                    {
                                        Color col = smartPickConduit(false, false, true, true);
                                        placeModTiles(col, gridX, gridY);
                                        freshConduit2 = true;
                                    }
                                    else
                                    {
                                        Module module2 = moduleAt(gridX, gridY);
                                        if (module2 != null && module2.type == ModuleType.conduit && module2.tiles.Count() == 1)
                                        {
                                            Conduit cond = (Conduit)module2;
                                            Color col = smartPickConduit(cond.tiles[0].connectLeft, cond.tiles[0].connectRight, true, cond.tiles[0].connectDown);
                                            placeModTiles(col, gridX, gridY);
                                            freshConduit2 = false;
                                        }
                                    }
                                }
                                if (oneBehind2.Y == (current2.Y + 1)) // oneBehind is 1 cell below current
                                {
                                    below = true;
                                    if (canplace)
                                    {
                                        Color col = smartPickConduit(false, false, true, true);
                                        placeModTiles(col, gridX, gridY);
                                        freshConduit2 = true;
                                    }
                                    else
                                    {
                                        Module module2 = moduleAt(gridX, gridY);
                                        if (module2 != null && module2.type == ModuleType.conduit && module2.tiles.Count() == 1)
                                        {
                                            Conduit cond = (Conduit)module2;
                                            Color col = smartPickConduit(cond.tiles[0].connectLeft, cond.tiles[0].connectRight, cond.tiles[0].connectUp, true);
                                            placeModTiles(col, gridX, gridY);
                                            freshConduit2 = false;
                                        }
                                    }
                                }
                            }
                            if (oneBehind2.Y == current2.Y) // horiz
                            {
                                if (oneBehind2.X == (current2.X - 1)) // oneBehind is left of current
                                {
                                    left = true;
                                    if (canplace)
                                    {
                                        Color col = smartPickConduit(true, true, false, false);
                                        placeModTiles(col, gridX, gridY);
                                        freshConduit2 = true;
                                    }
                                    else
                                    {
                                        Module module2 = moduleAt(gridX, gridY);
                                        if (module2 != null && module2.type == ModuleType.conduit && module2.tiles.Count() == 1)
                                        {
                                            Conduit cond = (Conduit)module2;
                                            Color col = smartPickConduit(true, cond.tiles[0].connectRight, cond.tiles[0].connectUp, cond.tiles[0].connectDown);
                                            placeModTiles(col, gridX, gridY);
                                            freshConduit2 = false;
                                        }
                                    }
                                }
                                if (oneBehind2.X == (current2.X + 1)) // oneBehind is right of current
                                {
                                    right = true;
                                    if (canplace)
                                    {
                                        Color col = smartPickConduit(true, true, false, false);
                                        placeModTiles(col, gridX, gridY);
                                        freshConduit2 = true;
                                    }
                                    else
                                    {
                                        Module module2 = moduleAt(gridX, gridY);
                                        if (module2 != null && module2.type == ModuleType.conduit && module2.tiles.Count() == 1)
                                        {
                                            Conduit cond = (Conduit)module2;
                                            Color col = smartPickConduit(cond.tiles[0].connectLeft, true, cond.tiles[0].connectUp, cond.tiles[0].connectDown);
                                            placeModTiles(col, gridX, gridY);
                                            freshConduit2 = false;
                                        }
                                    }
                                }
                            }

                            // The previous cell is rebuilt after the new cell is placed. The side
                            // toward twoBehind2 is forced on, the side toward the new cell comes
                            // from the flags above, and all other sides are off, giving a straight
                            // or a corner. Example: a drag over (5,5), (5,6), (6,6). At (6,6),
                            // twoBehind2 is above oneBehind2 and left is true, so the call is
                            // smartPickConduit(false, true, true, false): a corner joining up and
                            // right.
                            Module module = moduleAt(oneBehind2.X, oneBehind2.Y);
                            if (module != null && module.type == ModuleType.conduit && module.tiles.Count() == 1) // oneBehind
                            {
                                // If twoBehind2 is not an orthogonal neighbour of oneBehind2, no
                                // branch matches and the previous cell keeps its shape.
                                if (twoBehind2.X == oneBehind2.X) // vertical
                                {
                                    if (twoBehind2.Y == (oneBehind2.Y - 1)) // twoBehind is above oneBehind
                                    {
                                        Color col = smartPickConduit(right, left, true, above);

                                        placeModTiles(col, oneBehind2.X, oneBehind2.Y);
                                    }
                                    if (twoBehind2.Y == (oneBehind2.Y + 1)) // twoBehind is below oneBehind
                                    {
                                        Color col = smartPickConduit(right, left, below, true);
                                        placeModTiles(col, oneBehind2.X, oneBehind2.Y);
                                    }
                                }
                                if (twoBehind2.Y == oneBehind2.Y) // horiz
                                {
                                    if (twoBehind2.X == (oneBehind2.X - 1)) // twoBehind is left of oneBehind
                                    {
                                        Color col = smartPickConduit(true, left, below, above);
                                        placeModTiles(col, oneBehind2.X, oneBehind2.Y);
                                    }
                                    if (twoBehind2.X == (oneBehind2.X + 1)) // twoBehind is right of oneBehind
                                    {
                                        Color col = smartPickConduit(right, true, below, above);
                                        placeModTiles(col, oneBehind2.X, oneBehind2.Y);
                                    }
                                }
                            }
                        }
                        break;
                }
                // The counter stops at 2, so every cell after the second takes the stage 2 path
                // until finishConduits resets the trail.
                if (trailLen2 < 2) trailLen2++;
            }
        }

        /// <summary>
        /// Returns the color key of the conduit variant, in the current brush's tier, whose first
        /// tile has exactly the four requested connection flags. The variants are read as
        /// consecutive G values starting from the tier's base conduit color, and the first exact
        /// match is returned. If the brush is in neither tier, or no variant matches, the result is
        /// black.
        /// </summary>
        Color smartPickConduit(bool connectLeft, bool connectRight, bool connectUp, bool connectDown)
        {
            // T1 is tried first. A brush that is not T1, or a T1 search with no match, falls
            // through to the T3 check below.
            if (TILEBAG.isSimpleT1ConduitTileColor(ref brushColor))
            {
                Color ret = TILEBAG.getSimpleT1ConduitTileColor();
                byte startG = ret.G;
                // startG + 11 is computed as an int, so the loop visits eleven G values, startG
                // through startG + 10.
                for (byte t = startG; t < startG + 11; t++)
                {
                    ret.G = t;



                    // A candidate is accepted only when all four flags are equal; a shape with
                    // three matching flags is skipped.
                    Module mod = TILEBAG.getModule(ret);
                    if (mod.tiles[0].connectLeft == connectLeft && mod.tiles[0].connectRight == connectRight && mod.tiles[0].connectUp == connectUp && mod.tiles[0].connectDown == connectDown)
                    {
                        return ret;
                    }
                }
            }
            if (TILEBAG.isSimpleT3ConduitTileColor(ref brushColor))
            {
                Color ret = TILEBAG.getSimpleT3ConduitTileColor();
                byte startG = ret.G;
                for (byte t = startG; t < startG + 11; t++)
                {
                    ret.G = t;



                    Module mod = TILEBAG.getModule(ret);
                    if (mod.tiles[0].connectLeft == connectLeft && mod.tiles[0].connectRight == connectRight && mod.tiles[0].connectUp == connectUp && mod.tiles[0].connectDown == connectDown)
                    {
                        return ret;
                    }
                }
            }
            // Black is the fallback key. placeModTiles(Color, ...) places nothing when
            // TILEBAG.getModule returns null for it.
            return new Color(0, 0, 0);
        }

        /// <summary>
        /// Ends a drag. The trail counters go back to 0 so the next drag starts at stage 0. The
        /// current points become (-1, -1) so the first cell of the next drag differs from them and
        /// gets handled. Both the trailLen/current pair and the trailLen2/current2 pair are reset.
        /// </summary>
        void finishConduits()
        {
            trailLen = 0;
            current = new Point(-1, -1);

            trailLen2 = 0;
            current2 = new Point(-1, -1);
        }
        #endregion


        #region mirror point finding functions
        /// <summary>
        /// finds the mirror tile X index given the target tile in question and the mirroring designs x coord
        /// </summary>
        int findMirrorX(int gridX, int symLine)
        {
            // The mirror axis lies between columns symLine - 1 and symLine. With symLine 10,
            // column 7 maps to 12 and 12 back to 7, while 9 and 10 swap. The two branches together
            // cover every integer, so this starting value is always replaced.
            int altX = gridX;

            if (gridX < symLine) // if we've placed on the thruster side
            {
                int dif = symLine - gridX;
                altX = symLine + dif - 1;
            }
            else if (gridX > (symLine - 1)) // if we've placed on the wing side
            {
                int dif = gridX - symLine;
                altX = symLine - dif - 1;
            }

            return altX;
        }
        /// <summary>
        /// finds a new X by creating a width value for the desired module
        /// </summary>
        public int findAltPlaceX(Module brush, Module mirror, int gridX, int gridY, int symLine)
        {
            // With either module missing, the unmirrored column is returned.
            if (brush == null || mirror == null)
            {
                return gridX;
            }
            // Stays -1 when the brush footprint straddles the axis, since neither branch below
            // applies; -1 is then the result.
            int altX = -1;
            // Both start at 0, so left is never above 0 and right never below 0, and the anchor
            // column always lies inside the span.
            int left = 0, right = 0;
            #region get left and right max colunm # of module being placed
            // get left most column
            foreach (ModTile t in brush.tiles)
            {
                // Tile X is a pixel offset from the anchor. Dividing by the 16-pixel cell width
                // gives a column offset, so X = 32 gives column 2.
                int check = t.X / 16;
                if (check < left)
                {
                    left = check;
                }
            }

            // get right most column
            foreach (ModTile t in brush.tiles)
            {
                int check = t.X / 16;
                if (check > right)
                {
                    right = check;
                }
            }
            #endregion
            #region get left and right max column # of module being replaced
            // The same column span is computed for the module that will be placed on the other
            // side, which can have a different span from the brush.
            int mirLeft = 0, mirRight = 0;
            // get left most column
            foreach (ModTile t in mirror.tiles)
            {
                int check = t.X / 16;
                if (check < mirLeft)
                {
                    mirLeft = check;
                }
            }
            // get right most column
            foreach (ModTile t in mirror.tiles)
            {
                int check = t.X / 16;
                if (check > mirRight)
                {
                    mirRight = check;
                }
            }
            #endregion

            // The whole footprint is left of the axis. Its rightmost column is mirrored, and the
            // anchor is shifted so the mirror's leftmost column lands there. Example: symLine 10,
            // gridX 6, right 2, mirLeft 0 gives dif 2 and altX 11, the mirror of column 8. With
            // mirLeft -1, altX is 12, so the leftmost tile still sits at 11.
            if ((gridX + right) < symLine) // if we've placed on the thruster side
            {
                int dif = symLine - (gridX + right);
                altX = symLine + (dif - mirLeft) - 1;
            }
            else if ((gridX + left) > (symLine - 1)) // if we've placed on the wing side
            {
                int dif = (gridX + left) - symLine;
                altX = symLine - (dif + mirRight) - 1;
            }

            return altX;
        }
        #endregion

        #region placeTileFuncs
        /// <summary>
        /// Looks up the module for a color key and places it without saving an undo step; a key
        /// that TILEBAG.getModule returns null for places nothing. Callers that need undo, such as
        /// placeConduits2, save it before calling.
        /// </summary>
        void placeModTiles(Color colorKey, int gridX, int gridY, bool updateRecentlyPlaced = true)
        {
            Module mod = TILEBAG.getModule(colorKey);
            if (mod != null)
            {
                placeModTiles(colorKey, mod, gridX, gridY, updateRecentlyPlaced, false);
            }
        }

        /// <summary>
        /// Writes a module into the design grid. Every covered cell is first set to grey
        /// (100,100,100) in R, G and B, with alpha left unchanged. The anchor cell then gets the
        /// color key itself, overwriting the grey when a tile sits at offset (0,0). No bounds
        /// checks are done here, so every covered cell must lie inside design.
        /// </summary>
        void placeModTiles(Color colorKey, Module mod, int gridX, int gridY, bool updateRecentlyPlaced = true, bool shouldSaveUndo = true)
        {
            if (shouldSaveUndo)
                saveUndoStep();
            // Only marks the cost as stale; nothing in this method computes it.
            costCalcRequested = true;
            for (int i = 0; i < mod.tiles.Length; i++)
            {
                // Tile offsets are in pixels, so dividing by tileWidth and tileHeight gives cell
                // offsets. The flat index is the column plus the row times designWidth.
                int curX = gridX + (mod.tiles[i].X / tileWidth);
                int curY = gridY + (mod.tiles[i].Y / tileHeight);
                int index = curX + (curY * designWidth);
                design[index].R = (byte)100;
                design[index].G = (byte)100;
                design[index].B = (byte)100;
            }
            // The anchor is written after the loop, so the grey pass cannot overwrite the key.
            int x = gridX + (gridY * designWidth);
            design[x] = colorKey;
            updateTile(x, true);
            ModulePlacedEvent?.Invoke(colorKey);

            if (updateRecentlyPlaced)
            {
                // The recently placed list is keyed on the base rotation color, and every simple
                // T1 or T3 conduit shape collapses to its tier's base conduit color. Rotations and
                // conduit shapes therefore share one entry.
                Color recentlyPlacedID = TILEBAG.getBaseRotationColor(colorKey);
                if (TILEBAG.isSimpleT1ConduitTileColor(ref recentlyPlacedID))
                {
                    recentlyPlacedID = TILEBAG.getSimpleT1ConduitTileColor();
                }
                if (TILEBAG.isSimpleT3ConduitTileColor(ref recentlyPlacedID))
                {
                    recentlyPlacedID = TILEBAG.getSimpleT3ConduitTileColor();
                }

                int index = recentlyPlacedModules.FindIndex(c => c == recentlyPlacedID);
                if (index >= 0) // if already exists
                {
                    // Returning here also skips RecentlyPlacedModulesChangedEvent, since nothing
                    // changed.
                    if (index == 0) // no change
                    {
                        return;
                    }
                    // remove and insert at beginning of list
                    recentlyPlacedModules.RemoveAt(index);
                    recentlyPlacedModules.Insert(0, recentlyPlacedID);
                }
                else // doesn't exist
                {
                    recentlyPlacedModules.Insert(0, recentlyPlacedID);
                    // The list is trimmed from the end to recentlyPlacedModulesLength. Example:
                    // with a limit of 5 and 5 entries, inserting a new one gives 6, and
                    // RemoveRange(5, 1) drops the oldest.
                    if (recentlyPlacedModules.Count > recentlyPlacedModulesLength)
                    {
                        int toRemoveRange = recentlyPlacedModules.Count - recentlyPlacedModulesLength;
                        recentlyPlacedModules.RemoveRange(recentlyPlacedModulesLength, toRemoveRange);
                    }
                }

                RecentlyPlacedModulesChangedEvent?.Invoke();
            }
        }

        /// <summary>
        /// Erases by flat index: converts it to grid coordinates and forwards.
        /// </summary>
        bool antiPlaceModTiles(Module brush, int index)
        {
            int gridX, gridY;
            TILE_HELPERS.getTileXY(index, designWidth, out gridX, out gridY);
            return antiPlaceModTiles(brush, gridX, gridY);
        }

        /// <summary>
        /// Erases whatever the brush would cover at (gridX, gridY) and returns true if anything was
        /// deleted. A null brush means delete mode, where only the module on that single cell is
        /// removed. Each affected cell is taken out of the selection before deletion.
        /// </summary>
        bool antiPlaceModTiles(Module brush, int gridX, int gridY)
        {
            // A negative column means there is no valid cell, so nothing is erased.
            if (gridX < 0) //HoverX == -1 also works
            {
                return false;
            }

            if (brush == null)
            { // Delete Tile mode
                Point gridPoint = new Point(gridX, gridY);
                removeFromSelection(gridPoint, gridPoint);
                return deleteModuleOn(gridX, gridY);
            }

            bool r = false;
            for (int i = 0; i < brush.tiles.Length; i++)
            {
                int curX = gridX + (brush.tiles[i].X / tileWidth);
                // Cells that fail these range checks are skipped, so a brush hanging off the edge
                // still erases its in-range part.
                if (curX < 0 || curX > designWidth)
                {
                    continue;
                }

                int curY = gridY + (brush.tiles[i].Y / tileHeight);
                if (curY < 0 || curY > designHeight)
                {
                    continue;
                }
                Point gridPoint = new Point(curX, curY);
                removeFromSelection(gridPoint, gridPoint);
                // deleteModuleOn comes first so it runs for every cell. Written as r ||
                // deleteModuleOn(...), short-circuiting would stop the deletions after the first
                // success.
                r = deleteModuleOn(curX, curY) || r;
            }
            return r;
        }
        #endregion

        /// <summary>
        /// Adds the mount menu for a powered turret mount placed at (gridX, gridY), with def as its
        /// flat index; other module types are ignored. No weapon is preselected here, and the index
        /// passed in is a local that is never read again.
        /// </summary>
        void placeTurretMetaIcons(Module brushMod, int gridX, int gridY, int def)
        {
            if (brushMod.type == ModuleType.powered_mount)
            {
                PoweredTurretMount workMount = (PoweredTurretMount)brushMod;
                int index = 0;
                placeMountMetaIcon(gridX, gridY, def, workMount, ref index, false);

                if (workMount.track != null)
                {
                    // Mounts with a track also get track indicators, built from the design color
                    // at def.
                    makeTurretTrackIndicators(design[def], def);
                }

                // Sorting after the add keeps metaData ordered with the new menu included;
                // placeMountMetaIcon sets its order to def.
                metaData.Sort();
            }
        }

        /// <summary>
        /// Builds a MountMenu at the cell's pixel position (16 pixels per cell), keyed by the flat
        /// index. It fills the menu with unlocked turret types that fit the mount and optionally
        /// preselects a weapon from the player profile. The menu is then appended to metaData and
        /// returned.
        /// </summary>
        MountMenu placeMountMetaIcon(int gridX, int gridY, int def, PoweredTurretMount m, ref int turretIndex, bool shouldSelectWeapon)
        {
            MountMenu workTurret = new MountMenu(new Vector2(gridX * 16, gridY * 16), (gridX + (gridY * designWidth)));

            string mountType = m.mountType.ToString();
            foreach (TurretType t in CHARACTER_DATA.unlockedTurrets())
            {
                // Fit is a substring test: a turret type is offered when its name contains the
                // mount type's name.
                if (t.ToString().Contains(mountType))
                {
                    workTurret.addTurret(t);
                }
            }

            if (shouldSelectWeapon)
            {
                // turretIndex walks the profile's turret list. It advances only when the profile
                // has an entry at that position, so successive mounts get successive entries.
                if (PLAYER.profile != null && PLAYER.profile.turrets != null && PLAYER.profile.turrets.Length > turretIndex)
                {
                    // A failing lookup or select is swallowed, and the index still advances past
                    // that entry.
                    try
                    {
                        workTurret.select(TURRET_BAG.turNames[PLAYER.profile.turrets[turretIndex]]);
                    }
                    catch { }
                    turretIndex++;
                }
            }
            // order holds the flat cell index.
            workTurret.order = def;
            metaData.Add(workTurret);
            return workTurret;
        }

        /// <summary>
        /// Returns the flat index one step from startIndex. Each direction is reduced to its sign,
        /// so (5, 0) moves one cell right and (1, -1) moves right and up; a zero direction returns
        /// -1. Row ends are not detected: with width 10, stepping right from index 19 (column 9,
        /// row 1) gives 20, which is column 0 of row 2.
        /// </summary>
        public static int getTileIndexInDirection(int startIndex, int xDir, int yDir, int width)
        {
            if (xDir == 0 && yDir == 0) return -1;
            xDir = Math.Sign(xDir);
            yDir = Math.Sign(yDir);
            startIndex += xDir;
            startIndex += yDir * width;
            return startIndex;
        }

        /// <summary>
        /// Returns the neighbouring tile, or null when the index fails isInBounds or the cell holds
        /// no tile. The -1 returned for a zero direction goes through the same isInBounds test.
        /// </summary>
        ModTile getTileInDirection(int startIndex, int xDir, int yDir)
        {
            startIndex = getTileIndexInDirection(startIndex, xDir, yDir, designWidth);
            if (isInBounds(startIndex))
            {
                ModTile tile = tiles[startIndex];
                if (tile != null)
                {
                    return tile;
                }
            }
            return null;
        }

        ModTile getTileInDirection(int gridX, int gridY, int xDir, int yDir)
        {
            // Row-major flat index, as used throughout this class.
            int startIndex = gridX + gridY * designWidth;
            return getTileInDirection(startIndex, xDir, yDir);
        }

        /// <summary>
        /// Collects the owners of type T of tiles orthogonally next to each tile of mod, using each
        /// tile's X as a flat design index. The list is not de-duplicated: a module touching mod
        /// along several tiles appears once per contact. A neighbouring tile owned by mod itself is
        /// included when mod is a T. A null mod gives an empty list.
        /// </summary>
        List<T> getTouchingModulesOfType<T>(Module mod) where T : Module
        {
            List<T> modules = new List<T>();
            if (mod != null)
            {
                foreach (ModTile t in mod.tiles)
                {
                    ModTile right = getTileInDirection(t.X, 1, 0);
                    ModTile left = getTileInDirection(t.X, -1, 0);
                    ModTile down = getTileInDirection(t.X, 0, 1);
                    ModTile up = getTileInDirection(t.X, 0, -1);

                    if (right != null)
                    {
                        T ret = right.owner as T;
                        if (ret != null)
                        {
                            modules.Add(ret);
                        }
                    }
                    if (left != null)
                    {
                        T ret = left.owner as T;
                        if (ret != null)
                        {
                            modules.Add(ret);
                        }
                    }
                    if (down != null)
                    {
                        T ret = down.owner as T;
                        if (ret != null)
                        {
                            modules.Add(ret);
                        }
                    }
                    if (up != null)
                    {
                        T ret = up.owner as T;
                        if (ret != null)
                        {
                            modules.Add(ret);
                        }
                    }
                }
            }
            return modules;
        }

        /// <summary>
        /// The color-key forms look up the module and forward to the module forms, which do nothing
        /// when the lookup gives null.
        /// </summary>
        void onModulePlaced(Color color, int gridX, int gridY)
        {
            Module module = TILEBAG.getModule(color);
            onModulePlaced(module, gridX, gridY);

        }
        void onTileDeleted(Color color, int gridX, int gridY)
        {
            Module module = TILEBAG.getModule(color);
            onModuleDeleted(module, gridX, gridY);
        }

        /// <summary>
        /// Converts the flat index to grid coordinates; for example, designWidth 40 and index 85
        /// give column 5, row 2.
        /// </summary>
        void onModulePlaced(Module module, int index)
        {
            int gridX = index % designWidth;
            int gridY = index / designWidth;
            onModulePlaced(module, gridX, gridY);
        }

        /// <summary>
        /// Registers a newly placed module with the managers according to its type, then refreshes
        /// stats. The steps are an optional placement sound, console links, power registration, and
        /// turret arcs with a mount menu. onModuleDeleted reverses these registrations.
        /// </summary>
        void onModulePlaced(Module module, int gridX, int gridY)
        {
            if (module != null)
            {
                int index = -1;
                TILE_HELPERS.getTileIndex(gridX, gridY, designWidth, out index);


                // The sound plays only when the cell holds a real module color: not empty or
                // transparent, and not a simple conduit, armor or shield tile.
                if (isInBounds(index) && isAudioEnabled)
                {
                    if (!TILEBAG.isEmptyTileColor(ref design[index]) && design[index] != Color.Transparent)
                        if (!TILEBAG.isSimpleConduitTileColor(ref design[index]) && !TILEBAG.isAnyArmorTileColor(ref design[index]))
                            if (!TILEBAG.isShieldTileColor(ref design[index]))
                            {
                                SCREEN_MANAGER.GameSounds[98].play();
                            }
                }
                if (module.type != ModuleType.Console_Access || module.type != ModuleType.Console_Connect)
                {
                    // A module that a connector can link with is attached to every console
                    // connector touching it.
                    if (ConsoleConnectionsManager.canConnectorLinkWith(module))
                    {
                        List<ConsoleConnect> consoleConnects = getTouchingModulesOfType<ConsoleConnect>(module);
                        foreach (ConsoleConnect c in consoleConnects)
                        {
                            consoleConnectionsManager.linkConnectorWithModule(c, module as Module);
                        }
                    }
                }

                // If it uses power, add it to the powerusers list
                if (module.GetType().IsSubclassOf(typeof(PowerUser)))
                {
                    // IsSubclassOf is false for PowerUser itself, so only derived types are added
                    // here.
                    PowerUser user = module as PowerUser;
                    powerManager.add(user);
                }

                // Conduits, capacitors, reactors and radiators are each passed to powerManager
                // through a type-specific cast.
                if (module.type == ModuleType.conduit)
                {
                    powerManager.add(module as Conduit);
                }

                if (module.type == ModuleType.capacitor)
                {
                    powerManager.add(module as Capacitor);
                }

                if (module.type == ModuleType.reactor)
                {
                    powerManager.add(module as Reactor);
                }

                if (module.type == ModuleType.radiator)
                {
                    powerManager.add(module as Radiator);
                }

                if (module.type == ModuleType.powered_mount)
                {
                    PoweredTurretMount workingModule = module as PoweredTurretMount;
                    // The as cast gives null when the class does not match the type tag; in that
                    // case no menu or arc is added.
                    if (workingModule != null)
                    {
                        // def is the flat cell index, used as the menu's position key and its
                        // order.
                        int def = gridX + (gridY * designWidth);
                        placeTurretMetaIcons(module, gridX, gridY, def);
                        turretArcsManager.addTurret(workingModule);
                    }
                }

                if (module.type == ModuleType.Turret_Track)
                {
                    turretArcsManager.addTurretTrack(module);
                }

                if (module.type == ModuleType.Console_Access)
                {
                    ConsoleAccess console = module as ConsoleAccess;
                    if (console != null)
                    {
                        // A new console links with every connector touching it.
                        List<ConsoleConnect> connectors = getTouchingModulesOfType<ConsoleConnect>(module);
                        foreach (ConsoleConnect c in connectors)
                        {
                            consoleConnectionsManager.linkConsole(console, c);
                        }
                    }
                }
                if (module.type == ModuleType.Console_Connect)
                {
                    ConsoleConnect connector = module as ConsoleConnect;
                    if (connector != null)
                    {
                        // A new connector links as a console with any touching ConsoleAccess. It
                        // links with every other touching module as a connected module.
                        List<Module> mods = getTouchingModulesOfType<Module>(module);
                        foreach (Module m in mods)
                        {
                            ConsoleAccess console = m as ConsoleAccess;
                            if (console != null)
                            {
                                consoleConnectionsManager.linkConsole(console, connector);
                            }
                            else
                            {
                                consoleConnectionsManager.linkConnectorWithModule(connector, m);
                            }
                        }
                    }
                }
                // Stats are refreshed last, after all registrations are done.
                statManager.recalculateStats_SelectedModule();
            }
        }


        /// <summary>
        /// Reverses onModulePlaced for a module being removed. It drops the module's tiles from the
        /// selection, unlinks console connections, and removes the module from the power and turret
        /// arc managers. It also resets the stat inspector if that was showing this module. Stats
        /// are not recalculated here.
        /// </summary>
        void onModuleDeleted(Module module, int gridX, int gridY)
        {
            if (module != null)
            {
                foreach (ModTile t in module.tiles)
                {
                    // Each tile's X is removed from the selection as a flat cell index.
                    selectedIndices.Remove(t.X);
                }

                if (module.type != ModuleType.Console_Access || module.type != ModuleType.Console_Connect)
                {
                    // Each touching console connector drops its link to this module.
                    if (ConsoleConnectionsManager.canConnectorLinkWith(module))
                    {
                        List<ConsoleConnect> consoleConnects = getTouchingModulesOfType<ConsoleConnect>(module);
                        foreach (ConsoleConnect c in consoleConnects)
                        {
                            consoleConnectionsManager.unlinkConnectorWithModule(c, module as Module);
                        }
                    }
                }

                // If it uses power, delete it from the powerusers list
                if (module.GetType().IsSubclassOf(typeof(PowerUser)))
                {
                    // Uses the same subclass test as placement, so whatever was added there is
                    // removed here.
                    PowerUser user = module as PowerUser;
                    powerManager.remove(user);
                }

                if (module.type == ModuleType.conduit)
                {
                    powerManager.remove(module as Conduit);
                }

                if (module.type == ModuleType.capacitor)
                {
                    powerManager.remove(module as Capacitor);
                }

                if (module.type == ModuleType.reactor)
                {
                    powerManager.remove(module as Reactor);
                }

                if (module.type == ModuleType.radiator)
                {
                    powerManager.remove(module as Radiator);
                }

                if (module.type == ModuleType.powered_mount)
                {
                    PoweredTurretMount workingModule = module as PoweredTurretMount;
                    if (workingModule != null)
                    {
                        turretArcsManager.removeTurret(workingModule);
                    }
                }

                if (module.type == ModuleType.Turret_Track)
                {
                    turretArcsManager.removeTurretTrack(module);
                }
                if (module.type == ModuleType.Console_Access)
                {
                    ConsoleAccess console = module as ConsoleAccess;
                    if (console != null)
                    {
                        // Consoles and connectors are removed from the connection manager as a
                        // whole, not link by link.
                        consoleConnectionsManager.removeConsole(console);
                    }
                }
                if (module.type == ModuleType.Console_Connect)
                {
                    ConsoleConnect connector = module as ConsoleConnect;
                    if (connector != null)
                    {
                        consoleConnectionsManager.removeConnector(connector);
                    }
                }
                // If the inspector shows this module, it is reset so it does not keep showing a
                // deleted module.
                if (module == statManager.InspectedModule)
                {
                    statManager.resetSelectedModule();
                }
            }
        }
        #endregion
    }
}
