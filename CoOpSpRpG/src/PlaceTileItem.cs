/*
 * Handles a ship-module brush on a MicroCosm grid of 16-pixel cells. activate looks up the module
 * for the held item's color, turns the target pixel position into grid coordinates and runs
 * testPlacement. testPlacement checks the bounds and the ship's botD color under every cell the
 * module covers. It also counts cells marked preferOutside that touch an empty or off-array
 * neighbour, and compares that count with the module's externalReq. placeMod copies the module's
 * per-tile properties into cosm.tiles and fills a pooled SpriteUpdate packet. Both methods use
 * row-major indices of the form gridX + gridY * width.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
namespace CoOpSpRpG
{
    public class PlaceTileItem : Skill
    {
        
        public override void activate(Crew source, MicroCosm cosm, Vector2 target)
        {
            // The held item's color selects the module. A null result means no module is defined
            // for that color, and nothing happens.
            Module mod = TILEBAG.getModule(source.heldItem.color);
            if (mod != null)
            {
                // The cast truncates toward zero: a target of (40, 70) gives cell (2, 4), and an X
                // of -5 also gives column 0.
                int gridX = (int)(target.X / 16);
                int gridY = (int)(target.Y / 16);
                testPlacement(cosm, mod, gridX, gridY);
            }
        }

        /// <summary>
        /// The brush color is looked up again here. A color with no module leaves the grid and
        /// packet untouched.
        /// </summary>
        void placeMod(MicroCosm cosm, Color brush, int gridX, int gridY)
        {
            Module mod = TILEBAG.getModule(brush);
            if (mod != null)
            {
                SpriteUpdate packet = SpriteUpdate.newPooled();
                int width = cosm.width;
                int height = cosm.height;
                int encodedIndex;
                int targetY;
                int offsetX;
                // This is the anchor cell. With width 50, cell (2, 4) encodes to 202, and it is
                // sent with the brush color itself.
                encodedIndex = gridX + gridY * width;
                packet.add(encodedIndex, false, brush);
                Color c = new Color(100, 100, 100, 255);
                for (int i = 0; i < mod.tiles.Length; i++)
                {
                    // Module tile offsets are in pixels, so dividing by 16 gives cell offsets. An
                    // offset of (32, -16) from anchor (2, 4) lands on (4, 3).
                    offsetX = gridX + mod.tiles[i].X / 16;
                    targetY = gridY + mod.tiles[i].Y / 16;
                    encodedIndex = offsetX + (targetY * width);
                    // The first module tile is not added again in grey. The anchor entry above
                    // carries the brush color for it instead.
                    if (i != 0)
                    {
                        packet.add(encodedIndex, false, c);
                    }
                    // Every covered cell takes its art rectangle from the first module tile's U
                    // and V. Y stores the tile's position in the module's tile array.
                    cosm.tiles[encodedIndex].artSource = new Rectangle(mod.tiles[0].U, mod.tiles[0].V, 16, 16);
                    cosm.tiles[encodedIndex].Y = i;
                    cosm.tiles[encodedIndex].inside = mod.tiles[i].inside;
                    cosm.tiles[encodedIndex].blocking = mod.tiles[i].blocking;
                    cosm.tiles[encodedIndex].airBlocking = mod.tiles[i].airBlocking;
                    cosm.tiles[encodedIndex].connectUp = mod.tiles[i].connectUp;
                    cosm.tiles[encodedIndex].connectDown = mod.tiles[i].connectDown;
                    cosm.tiles[encodedIndex].connectLeft = mod.tiles[i].connectLeft;
                    cosm.tiles[encodedIndex].connectRight = mod.tiles[i].connectRight;
                    cosm.tiles[encodedIndex].repairable = mod.tiles[i].repairable;
                    cosm.tiles[encodedIndex].tileSheet = mod.tileSheet;
                    cosm.tiles[encodedIndex].rotation = mod.rotation;
                    // Setting alpha to 255 marks the cell as filled. testPlacement treats alpha 0
                    // as empty, both for shield anchors and for outside neighbours.
                    cosm.tiles[encodedIndex].A = 255;
                    cosm.tiles[encodedIndex].owner = null;
                }
            }
        }

        /// <summary>
        /// Returns true only when every check passes. A failed check sets the result to false, but
        /// the loop still visits the remaining cells.
        /// </summary>
        bool testPlacement(MicroCosm cosm, Module brushMod, int gridX, int gridY)
        {
            int width = cosm.width;
            int height = cosm.height;
            bool placeable = true;
            // If the anchor is off the grid, the method returns false without looking at the
            // module.
            if (gridX < width && gridY < height && gridY >= 0 && gridX >= 0)
            {
                if (brushMod != null)
                {
                    int targetX, targetY;
                    int encodedIndex;
                    // For shields, the only test is that the anchor cell's alpha is 0. The other
                    // module cells are not examined.
                    if (brushMod.type == ModuleType.shield)
                    {
                        // only test the center no farther
                        encodedIndex = gridX + gridY * width;
                        if (cosm.tiles[encodedIndex].A != 0)
                        {
                            placeable = false;
                        }
                    }
                    else
                    {
                        // Counts the module cells that qualify as external. This count is compared
                        // with externalReq after the loop.
                        int countExternalTile = 0;
                        for (int i = 0; i < brushMod.tiles.Count(); i++)
                        {
                            bool expandsOutside = false;
                            targetX = gridX + brushMod.tiles[i].X / 16;
                            targetY = gridY + brushMod.tiles[i].Y / 16;
                            // Any module cell that falls outside the grid makes placement fail.
                            if (targetX < width && targetY < height && targetY >= 0 && targetX >= 0)
                            {
                                encodedIndex = targetX + targetY * width;
                                // The ship's botD color under the cell must exactly match one of
                                // these two RGB triples. Any other color rejects the placement.
                                if ((cosm.ship.botD[encodedIndex].R == 33 && cosm.ship.botD[encodedIndex].G == 19 && cosm.ship.botD[encodedIndex].B == 11) ||
                                    (cosm.ship.botD[encodedIndex].R == 35 && cosm.ship.botD[encodedIndex].G == 100 && cosm.ship.botD[encodedIndex].B == 69))
                                {
                                    // Only preferOutside cells test their four flat-index
                                    // neighbours. A neighbour past either end of the tile array
                                    // counts as outside, as does a neighbour whose alpha is 0.
                                    if (brushMod.tiles[i].preferOutside)
                                    {
                                        if (encodedIndex + 1 < cosm.tiles.Length && cosm.tiles[encodedIndex + 1].A == 0)
                                        {
                                            expandsOutside = true;
                                        }
                                        else if (encodedIndex + 1 >= cosm.tiles.Length)
                                        {
                                            expandsOutside = true;
                                        }
                                        if (encodedIndex - 1 >= 0 && cosm.tiles[encodedIndex - 1].A == 0)
                                        {
                                            expandsOutside = true;
                                        }
                                        else if (encodedIndex - 1 < 0)
                                        {
                                            expandsOutside = true;
                                        }
                                        if (encodedIndex + width < cosm.tiles.Length && cosm.tiles[encodedIndex + width].A == 0)
                                        {
                                            expandsOutside = true;
                                        }
                                        else if (encodedIndex + width >= cosm.tiles.Length)
                                        {
                                            expandsOutside = true;
                                        }
                                        if (encodedIndex - width >= 0 && cosm.tiles[encodedIndex - width].A == 0)
                                        {
                                            expandsOutside = true;
                                        }
                                        else if (encodedIndex - width < 0)
                                        {
                                            expandsOutside = true;
                                        }
                                    }
                                }
                                else
                                {
                                    placeable = false;
                                }
                            }
                            else
                            {
                                placeable = false;
                            }
                            // A cell adds at most one to the count, however many of its neighbours
                            // qualify.
                            if (expandsOutside) countExternalTile++;
                        }
                        // With an externalReq of 2 and only one qualifying cell, placement fails.
                        // An externalReq of 0 or less never fails here.
                        if (countExternalTile < brushMod.externalReq)
                        {
                            placeable = false;
                        }
                    }

                }
                else
                {
                    placeable = false;// no module defined on that color 
                }
            }
            else
            {
                // off the map 
                placeable = false;
            }
            return placeable;
        }

    }
}
