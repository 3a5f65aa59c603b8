/*
 * Sets up a ship interior in three parts: a walkable node grid, the crew and their positions, and
 * the turret and rotation data. Tile colours in bot, the tiles and top layers, and the grid size
 * in width, height and length are read by almost every method here. populateNodes builds
 * smartNodes, a grid one column and one row smaller than the tile grid. placeCrewByBeds reads
 * smartNodes in its fallback, so populateNodes must run first. nodeResetPassCounter is shared by
 * markNodesDirty, resetSomeNodes and resetNodes, which lets node resets be spread over several
 * calls or finished at once.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;
using Microsoft.Xna.Framework.Graphics;


namespace CoOpSpRpG
{
    public partial class MicroCosm : Process, UpdateRoot
    {
        /// <summary>
        /// Creates up to numcrew crew and stands each one at the first node that findNearbyNodes
        /// returns within 2 of its spawning tile. A tile coloured 255,176,107 or 255,176,108 gives
        /// one crew member, and a bedroom module gives br.beds crew, all standing at the same spot.
        /// If these fall short, the rest are put at one shared fallback node. The finished
        /// dictionary is then given to a new CrewManager.
        /// </summary>
        private void placeCrewByBeds(byte numcrew)
        {
            crew = new ConcurrentDictionary<byte, Crew>();
            Queue<Crew> queue = new Queue<Crew>();
            int c = 0;
            for (int i = 0; i < length; i++)
            {
                // The count is checked again before each kind of tile, because one tile can match
                // a colour check and also be a bedroom module.
                if (c >= numcrew) break;
                if (bot[i].R == 255 && bot[i].G == 176 && bot[i].B == 107)
                {
                    List<int> possibleInds = findNearbyNodes(i, 2);
                    if (possibleInds != null && possibleInds.Count > 0)
                    {
                        c++;
                        int ind = possibleInds.First();
                        Vector2 loc = walkingLocation(ind);
                        Crew cc = new Crew();
                        cc.position = loc;
                        cc.currentCosm = this;
                        queue.Enqueue(cc);
                    }
                }
                if (c >= numcrew) break;
                if (bot[i].R == 255 && bot[i].G == 176 && bot[i].B == 108)
                {
                    List<int> possibleInds = findNearbyNodes(i, 2);
                    if (possibleInds != null && possibleInds.Count > 0)
                    {
                        c++;
                        int ind = possibleInds.First();
                        Vector2 loc = walkingLocation(ind);
                        Crew cc = new Crew();
                        cc.position = loc;
                        cc.currentCosm = this;
                        queue.Enqueue(cc);
                    }
                }
                if (c >= numcrew) break;
                Module mod = TILEBAG.getModule(bot[i]);
                if (mod != null && mod.type == ModuleType.bedroom)
                {
                    List<int> possibleInds = findNearbyNodes(i, 2);
                    if (possibleInds != null && possibleInds.Count > 0)
                    {
                        Bedroom br = mod as Bedroom;
                        for (int j = 0; j < br.beds; j++)
                        {
                            // c is raised before the cap check, so a bedroom with 4 beds and only
                            // 2 places left adds exactly 2 crew.
                            c++;
                            int ind = possibleInds.First();
                            Vector2 loc = walkingLocation(ind);
                            Crew cc = new Crew();
                            cc.position = loc;
                            cc.currentCosm = this;
                            queue.Enqueue(cc);
                            if (c >= numcrew) break;
                        }
                    }
                }
            }

            crew = new ConcurrentDictionary<byte, Crew>();
            // Ids are handed out in tile-scan order, starting at nextCrewId, which keeps rising
            // across calls.
            while (queue.Count > 0)
            {
                Crew temp = queue.Dequeue();
                temp.id = nextCrewId;
                nextCrewId++;
                crew[temp.id] = temp;
            }

            if (c < numcrew)
            {
                //add crew for lack of personal quarters
                SmartNode selectedNode = null;
                for (int i = 0; i < length; i++)
                {
                    // The fallback takes the first bed-coloured tile, or the first pure red tile
                    // with R from 121 to 124, that has a nearby node. A bed tile with no nearby
                    // node is skipped, and the scan goes on.
                    if (bot[i].R == 255 && bot[i].G == 176 && (bot[i].B == 107 || bot[i].B == 108))
                    {
                        List<int> possibleInds = findNearbyNodes(i, 2);
                        if (possibleInds == null || possibleInds.Count <= 0) continue;
                        selectedNode = smartNodes[possibleInds.First()];
                        break;
                    }
                    if ((bot[i].R == 124 || bot[i].R == 123 || bot[i].R == 122 || bot[i].R == 121) && bot[i].G == 0 && bot[i].B == 0)
                    {
                        List<int> inds = findNearbyNodes(i, 2);
                        if (inds != null && inds.Count > 0)
                        {
                            selectedNode = smartNodes[inds.First()];
                            break;
                        }
                    }
                }
                if (selectedNode == null)
                {
                    // As a last resort, the first passable node in index order is used. If there
                    // is none, the extra crew are not created.
                    for (int i = 0; selectedNode == null && i < travelLength; i++)
                    {
                        if (smartNodes[i] != null && smartNodes[i].passable) selectedNode = smartNodes[i];
                    }
                }
                if (selectedNode != null)
                {
                    for (int i = 0; i < numcrew - c; i++)
                    {
                        Crew ctemp = new Crew();
                        ctemp.id = nextCrewId;
                        nextCrewId++;
                        Vector2 loc = walkingLocation(selectedNode.index);
                        ctemp.position = loc;
                        ctemp.currentCosm = this;
                        crew[ctemp.id] = ctemp;
                    }
                }
            }
            manager = new CrewManager(this, crew);
        }

        /// <summary>
        /// Maps ship mass to a crew count, using strict greater-than thresholds. For example, 60000
        /// is above 50000 but not above 75000, so it gives 5. Exactly 5000 gives 1, and any mass of
        /// 5000 or less also gives 1.
        /// </summary>
        private static int getCrewCountForMass(ulong mass)
        {
            if (mass > 140000) return 9;
            if (mass > 110000) return 8;
            if (mass > 90000) return 7;
            if (mass > 75000) return 6;
            if (mass > 50000) return 5;
            if (mass > 28000) return 4;
            if (mass > 18000) return 3;
            if (mass > 5000) return 2;
            return 1;
        }

        public override void init()
        {
            EVENTS.initCosm(this);
        }

        /// <summary>
        /// Removes the ship's particle and animation state. It also empties every pending
        /// SpriteUpdate from publisher.toMicroCosm, so no queued update is applied after this
        /// point.
        /// </summary>
        public void initializeShip(Ship ship)
        {
            ship.particleEmitters = null;
            ship.particleEmitterTimers = null;
            ship.emitters = null;
            ship.clearAnims();
            // The return value of TryDequeue is ignored, and the loop ends once IsEmpty reports
            // the queue as empty.
            while (!publisher.toMicroCosm.IsEmpty)
            {
                SpriteUpdate temp;
                publisher.toMicroCosm.TryDequeue(out temp);
            }
            ship.cleanThisUp = false;
        }

        /// <summary>
        /// Adds up the distance from centerOfMass to each counted tile and divides the total by 16.
        /// A tile counts if it is air-blocking with A above 0 and U not equal to 5, or if its top
        /// layer has A above 0. A tile that meets both tests adds its distance twice.
        /// </summary>
        private void setMoment()
        {
            moment = 0;
            float cols = width;
            for (int i = 0; i < length; i++)
            {
                ModTile tile = tiles[i];
                if (tile.A > 0 && tile.U != 5 && tile.airBlocking)
                {
                    // cols is a float, so i / cols is float division and lever.Y is not rounded
                    // down to a whole row.
                    lever.X = i % cols;
                    lever.Y = i / cols;
                    moment += Vector2.Distance(centerOfMass, lever);
                }
                if (top[i].A > 0)
                {
                    lever.X = i % cols;
                    lever.Y = i / cols;
                    moment += Vector2.Distance(centerOfMass, lever);
                }
            }
            moment /= 16;
        }

        /// <summary>
        /// Builds the node graph in three passes. The first links each tile to its 8 neighbours and
        /// creates a node at the corner shared by every 2x2 block of tiles that has a non-black bot
        /// colour. The second links the nodes to each other and to their corner tiles. The third
        /// calls checkBlocked.
        /// </summary>
        private void populateNodes()
        {
            smartNodes = new SmartNode[travelLength];
            int setPlaces = 0;
            for (int i = 0; i < length; i++)
            {
                bool L = false;
                bool R = false;
                bool D = false;
                int mapPlaces = 0;
                if (bot[i].R != 0 || bot[i].G != 0 || bot[i].B != 0) mapPlaces++; //center
                if (i % width > 0)
                {
                    L = true;
                    // The neighbour slots are 0 up-left, 1 up, 2 up-right, 3 left, 4 right, 5
                    // down-left, 6 down and 7 down-right. A slot stays unset where the tile is on
                    // the edge of the grid.
                    tiles[i].neighbors[3] = tiles[i - 1];
                }
                if (i % width < width - 1)
                {
                    R = true;
                    int ind = i + 1;
                    tiles[i].neighbors[4] = tiles[ind];
                    if (bot[ind].R != 0 || bot[ind].G != 0 || bot[ind].B != 0) mapPlaces++; //right
                }
                if (i - width >= 0)
                {
                    if (L) tiles[i].neighbors[0] = tiles[(i - width) - 1];
                    tiles[i].neighbors[1] = tiles[i - width];
                    if (R) tiles[i].neighbors[2] = tiles[(i - width) + 1];
                }
                if (i + width < length)
                {
                    D = true;
                    if (L) tiles[i].neighbors[5] = tiles[(i + width) - 1];
                    int ind = i + width;
                    tiles[i].neighbors[6] = tiles[ind];
                    if (bot[ind].R != 0 || bot[ind].G != 0 || bot[ind].B != 0) mapPlaces++; //down
                    if (R) tiles[i].neighbors[7] = tiles[(i + width) + 1];
                }
                if (D && R)
                {
                    int ind = i + width + 1;
                    //rightDown quad
                    if (bot[ind].R != 0 || bot[ind].G != 0 || bot[ind].B != 0) mapPlaces++;
                    // Subtracting the row number drops one column for each row. With width 10,
                    // tile 23 (row 2, column 3) gives node 21, which is row 2, column 3 in a grid
                    // 9 nodes wide.
                    int nodeInd = i - i / width;
                    if (mapPlaces > 0)
                    {
                        smartNodes[nodeInd] = new SmartNode();
                        smartNodes[nodeInd].index = nodeInd;
                    }
                    else smartNodes[nodeInd] = null;
                    setPlaces++;
                }
            }
            // Node rows are tempWidth wide, so i / tempWidth is the node's row r. i + r is then
            // the tile at the node's row and column, that is, its top-left tile.
            int tempWidth = width - 1;
            for (int i = 0; i < travelLength; i++)
            {
                if (smartNodes[i] != null)
                {
                    if (i % tempWidth > 0)
                    {
                        smartNodes[i].neighbors[3] = smartNodes[i - 1];
                    }
                    if (i % tempWidth < tempWidth - 1)
                    {
                        smartNodes[i].neighbors[4] = smartNodes[i + 1];
                    }
                    if (i - tempWidth > 0)
                    {
                        if (i % tempWidth > 0)
                        {
                            // i - width is the same as i - tempWidth - 1, which is the node one
                            // row up and one column left.
                            smartNodes[i].neighbors[0] = smartNodes[i - width];
                            if (tiles[i + (i / tempWidth)] != null)
                            {
                                smartNodes[i].topLeft = tiles[i + (i / tempWidth)];
                                tiles[i + (i / tempWidth)].botRight = smartNodes[i];
                            }
                        }
                        smartNodes[i].neighbors[1] = smartNodes[i - tempWidth];
                        // width - 2 equals tempWidth - 1, so the right-hand links are skipped for
                        // nodes in the last node column.
                        if (i % tempWidth < width - 2)
                        {
                            smartNodes[i].neighbors[2] = smartNodes[i - (tempWidth - 1)];
                            if (tiles[i + 1 + (i / tempWidth)] != null)
                            {
                                smartNodes[i].topRight = tiles[i + 1 + (i / tempWidth)];
                                tiles[i + 1 + (i / tempWidth)].botLeft = smartNodes[i];
                            }
                        }
                    }
                    if (i + tempWidth < travelLength)
                    {
                        if (i % tempWidth > 0)
                        {
                            smartNodes[i].neighbors[5] = smartNodes[i + tempWidth - 1];
                            if (tiles[i + width + (i / tempWidth)] != null)
                            {
                                smartNodes[i].botLeft = tiles[i + width + (i / tempWidth)];
                                tiles[i + width + (i / tempWidth)].topRight = smartNodes[i];
                            }
                        }
                        smartNodes[i].neighbors[6] = smartNodes[i + tempWidth];
                        if (i % tempWidth < width - 2)
                        {
                            smartNodes[i].neighbors[7] = smartNodes[i + tempWidth + 1];
                            if (tiles[i + width + 1 + (i / tempWidth)] != null)
                            {
                                smartNodes[i].botRight = tiles[i + width + 1 + (i / tempWidth)];
                                tiles[i + width + 1 + (i / tempWidth)].topLeft = smartNodes[i];
                            } 
                        }
                    }
                }
            }
            // checkBlocked runs in a separate pass, so it only runs once every node's links and
            // corner tiles have been set.
            for (int i = 0; i < travelLength; i++)
            {
                if (smartNodes[i] != null) smartNodes[i].checkBlocked();
            }
        }

        /// <summary>
        /// Resets at most width - 1 nodes per call, which is about one node row, so a full reset
        /// can be spread across updates. For example, with width 10 and the counter at 0, nodes 0
        /// to 8 are reset and the counter ends at 9. end is capped at smartNodes.Length - 1.
        /// </summary>
        private void resetSomeNodes()
        {
            if (nodeResetPassCounter >= smartNodes.Length) return;
            int end = Math.Min(smartNodes.Length - 1, nodeResetPassCounter + (width - 1));
            while (nodeResetPassCounter < end)
            {
                SmartNode temp = smartNodes[nodeResetPassCounter];
                if (temp != null)
                {
                    temp.reset();
                }
                nodeResetPassCounter++;
            }
        }

        /// <summary>
        /// Resets every node from the current counter to the end of the array in a single call.
        /// </summary>
        public void resetNodes()
        {
            while (nodeResetPassCounter < smartNodes.Length)
            {
                SmartNode temp = smartNodes[nodeResetPassCounter];
                if (temp != null)
                {
                    temp.reset();
                }
                nodeResetPassCounter++;
            }
        }

        /// <summary>
        /// Sets the counter back to 0, so the next resetSomeNodes or resetNodes calls start again
        /// from the first node.
        /// </summary>
        public void markNodesDirty()
        {
            nodeResetPassCounter = 0;
        }

        /// <summary>
        /// Gives turrets their offsets in tile-scan order: the first powered mount found goes to
        /// turs[0], the next to turs[1], and so on. Each offset is measured from the centre of the
        /// grid. A null turret slot still uses up a mount. completedTiles makes sure a mount that
        /// covers several tiles is counted only once.
        /// </summary>
        private void positionTurrets(ref Turret[] turs)
        {
            if (turs != null)
            {
                int ti = 0;
                int numTus = turs.Count();
                List<Module> completedTiles = new List<Module>();
                for (int i = 0; i < length; i++)
                {
                    if (ti < numTus)
                    {
                        if (tiles[i].owner != null && tiles[i].owner.type == ModuleType.powered_mount && !completedTiles.Contains(tiles[i].owner))
                        {
                            PoweredTurretMount tur = tiles[i].owner as PoweredTurretMount;

                            // For example, with width 20, height 10, i = 45 and a mount offset of
                            // (0.5, 0.5), c = 5 + 0.5 - 10 = -4.5 and r = 2 + 0.5 - 5 = -2.5.
                            float c = i % width;
                            float r = i / width;
                            c += tur.offset.X;
                            r += tur.offset.Y;
                            c -= width / 2;
                            r -= height / 2;
                            if (turs[ti] != null)
                            {
                                turs[ti].offset = new Vector2(c, r);
                            }
                            ti++;
                            completedTiles.Add(tur);
                        }
                    }
                }
            }
        }
    }
}
