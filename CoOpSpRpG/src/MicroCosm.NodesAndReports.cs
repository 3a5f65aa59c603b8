/*
 * Maps between node indices and pixel positions on the MicroCosm's node grid, where each node sits
 * at the corner shared by four tiles, and keeps the per-node passable, air and task flags in step
 * with the tile array. Explosion messages lower tile alpha through a stamped damage template. They
 * come either from the publisher's queue or from makeExplosion, which applies them locally and
 * also publishes them. Among the UpdateRoot members, spell reports go to rootRef and item-use
 * reports to rootRef or EVENTS, and the rest are left empty. TerrainConversionProc runs on its own
 * thread: it pads and stamps the terrain's pixels into a new Station, carves caves, and recolours
 * pixels for ore and addNeutLoot. It may also add monsters, then marks the station data as
 * changed, and commit later registers that station with the session and builds its MicroCosm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Concurrent;
using System.Threading;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public partial class MicroCosm : Process, UpdateRoot
    {
        /// <summary>
        /// Pixel position of node i, the corner shared by the four tiles of its quad; the same
        /// walk as findNearbyNodes.
        /// </summary>
        public Vector2 walkingLocation(int node)
        {
            // Node columns number width - 1 because nodes lie between tile columns; e.g. with
            // width 10, node 12 is column 12 % 9 = 3 and row 12 / 9 = 1, giving (64, 32), the
            // bottom-right corner of tile 13.
            return new Vector2((node % (width - 1) + 1) * 16, (node / (width - 1) + 1) * 16);
        }
        /// <summary>
        /// Index of the node nearest to the position, or -1 when it is off the node grid.
        /// </summary>
        public int nodeAt(Vector2 position)
        {
            // Inverts walkingLocation by rounding each coordinate to the nearest multiple of 16
            // and dropping the one-node offset; e.g. (70, 30) with width 10 gives x = floor(4.375
            // + 0.5) - 1 = 3 and y = floor(1.875 + 0.5) - 1 = 1, so node 3 + 1 * 9 = 12.
            int x = (int)Math.Floor(position.X / 16f + 0.5f) - 1;
            int y = (int)Math.Floor(position.Y / 16f + 0.5f) - 1;
            // Positions left of or above the first node, or right of the last node column, are
            // rejected; rows are only limited through travelLength, so any position past the last
            // node also yields -1.
            if (x < 0 || y < 0 || x >= width - 1 || x + y * (width - 1) >= travelLength)
                return -1;
            return x + y * (width - 1);
        }
        /// <summary>
        /// Takes the crew member out of this interior and hands it to the ship to float in space,
        /// as a failed entry does.
        /// </summary>
        public void ejectCrew(Crew victim)
        {
            // The result of TryRemove is ignored, so a crew member not listed in this cosm is
            // still detached and queued on the ship.
            Crew c;
            crew.TryRemove(victim.id, out c);
            victim.currentCosm = null;
            if (ship != null)
            {
                // Without a ship the crew member is detached from this cosm but queued nowhere.
                ship.newCorpses.Enqueue(victim);
            }
            // Only the local player's avatar switches the screen; other crew simply leave this
            // interior.
            if (victim == PLAYER.avatar)
            {
                SCREEN_MANAGER.goto_screen("EVA");
            }
        }
        /// <summary>
        /// Scans every node in index order, walking the same positions as walkingLocation, and
        /// returns the indices of non-null, passable nodes that checkRange accepts for the tile and
        /// range; the list comes back empty when none qualify.
        /// </summary>
        public List<int> findNearbyNodes(int tile, float range)
        {
            List<int> output = new List<int>();
            // Starting at X = 0 lets the first increment put node 0 at (16, 16); when X passes the
            // last node column at (width - 1) * 16 it wraps to 16 on the next row, e.g. with width
            // 10 node 8 sits at (144, 16) and node 9 at (16, 32).
            Vector2 position = new Vector2(0, 16);
            float stop = (width-1)*16;
            for(int i = 0; i < travelLength; i++)
            {
                position.X += 16;
                if(position.X > stop)
                {
                    position.X = 16;
                    position.Y += 16;
                }
                // Null entries are skipped before passable is read or the range is tested.
                if (smartNodes[i] != null && smartNodes[i].passable && checkRange(position, tile, range))
                    output.Add(i);
            }
            return output;
        }
        /// <summary>
        /// Same walk as the range overload, but using the checkRange overload that takes no range;
        /// when ignoreVaccumeNodes is true, nodes whose hasAir flag is false are also left out.
        /// </summary>
        public List<int> findNearbyNodes(int tile, bool ignoreVaccumeNodes)
        {
            List<int> output = new List<int>();
            Vector2 position = new Vector2(0, 16);
            float stop = (width - 1) * 16;
            for (int i = 0; i < travelLength; i++)
            {
                position.X += 16;
                if (position.X > stop)
                {
                    position.X = 16;
                    position.Y += 16;
                }
                if (smartNodes[i] != null)
                {
                    // When the flag is false every non-null node goes on to the passable and range
                    // test; the two nested ifs act as one condition.
                    if(ignoreVaccumeNodes == false || smartNodes[i].hasAir)
                    if (smartNodes[i].passable && checkRange(position, tile))
                        output.Add(i);
                }
            }
            return output;
        }
        /// <summary>
        /// Marks every passable node accepted by checkRange for the tile as having a task; it only
        /// sets hasTask and never clears it, so flags from earlier calls stay until something else
        /// resets them.
        /// </summary>
        public void flagNearbyNodes(int tile)
        {
            Vector2 position = new Vector2(0, 16);
            float stop = (width - 1) * 16;
            for (int i = 0; i < travelLength; i++)
            {
                position.X += 16;
                if (position.X > stop)
                {
                    position.X = 16;
                    position.Y += 16;
                }
                if (smartNodes[i] != null && smartNodes[i].passable && checkRange(position, tile))
                    smartNodes[i].hasTask = true;
            }
        }

        /// <summary>
        /// Only raises pathsCheck; the node flags are not recomputed until preparePathsCommit runs,
        /// which lowers it again.
        /// </summary>
        public void preparePaths() { pathsCheck = true; }
        public void preparePathsCommit()
        {
            pathsCheck = false;
            // Shadows the field with the node column count; this.width is still used below as the
            // tile row stride.
            int width = this.width - 1;
            int index;
            int supraIndex;
            for(int i = 0, count = this.travelLength; i < count; i++)
                if (smartNodes[i] != null)
                {
                    // Tiles have one more column than nodes, so adding the node's row to its index
                    // gives the top-left tile of its quad; e.g. with width 10, node 12 in row 1
                    // maps to tile 13, and the quad is tiles 13, 14, 23 and 24.
                    index = i/width;
                    supraIndex = index + i;
                    // A node is passable only when none of its four tiles is blocking and each has
                    // A of at least 100; a single failing tile closes it.
                    if (tiles[supraIndex].blocking || tiles[supraIndex+1].blocking ||
                        tiles[supraIndex + this.width].blocking || tiles[supraIndex + this.width+1].blocking 
                        || tiles[supraIndex].A < 100 || tiles[supraIndex + 1].A < 100 ||
                        tiles[supraIndex + this.width].A < 100 || tiles[supraIndex + this.width + 1].A < 100
                        )
                        smartNodes[i].passable = false;
                    else
                        smartNodes[i].passable = true;
                    // Air is judged separately from passability: hasAir needs all four tiles at
                    // air 50 or more, so a node can be passable yet airless.
                    if (tiles[supraIndex].air < 50 || tiles[supraIndex + 1].air < 50 ||
                        tiles[supraIndex + this.width].air < 50 || tiles[supraIndex + this.width + 1].air < 50)
                        smartNodes[i].hasAir = false;
                    else
                        smartNodes[i].hasAir = true;
                }
        }
        
        public void parseExplosions()
        {
            ExplosionMessage msg;
            // Messages drained from the publisher queue are applied with explode only, so unlike
            // makeExplosion they are not passed on to publisher.cosmExplosion; the loop ends as
            // soon as the queue reports empty.
            while (publisher.explosionToMicroCosm.TryDequeue(out msg)) { explode(msg); }
        }
        public void makeExplosion(ExplosionMessage msg)
        {
            // Damage is applied locally before the message is handed to the publisher.
            explode(msg);
            publisher.cosmExplosion(msg);
        }
        public void explode(ExplosionMessage msg)
        {
            // The flag is raised even when every template cell falls off the grid.
            highVelocitySplosion = true;
            // bp.map holds one damage value per template cell in row-major order, bp.width by
            // bp.height, and (originX, originY) is the cell placed on msg.location.
            ExplosionTemplate bp = BULLETBAG.explosions[msg.type];
            uint mapIndex = 0;
            uint xx;
            for (uint yy = 0; yy < bp.height; yy++)
            {
                for (xx = 0; xx < bp.width; xx++)
                {
                    // msg.location is a tile index split into column location % width and row
                    // location / width; e.g. location 23 with width 10 and a 3 by 3 template with
                    // origin (1, 1) touches columns 2 to 4 and rows 1 to 3.
                    int xp = (int)(msg.location % width + xx - bp.originX);
                    // Cells past the left or right edge are skipped rather than wrapped into the
                    // neighbouring row.
                    if (xp >= 0 && xp < width)
                    {
                        int yp = (int)(msg.location / width + yy - bp.originY);
                        if (yp >= 0 && yp < height)
                        {
                            uint tileIndex = (uint)(yp * width + xp);
                            // Alpha is lowered by the cell's damage but clamped at zero instead of
                            // going below it; e.g. A 40 hit by 100 becomes 0.
                            if (tiles[tileIndex].A >= bp.map[mapIndex])
                                tiles[tileIndex].A -= bp.map[mapIndex];
                            else
                                tiles[tileIndex].A = 0;
                            // checkHealth runs for the main layer only; the top layer's alpha is
                            // reduced the same way without it.
                            tiles[tileIndex].checkHealth();
                            if (top[tileIndex].A >= bp.map[mapIndex])
                                top[tileIndex].A -= bp.map[mapIndex];
                            else
                                top[tileIndex].A = 0;
                        }
                    }

                    // mapIndex advances for every cell, skipped or not, so it stays aligned with
                    // the template's row-major order.
                    mapIndex++;
                }
            }
            // breakThread is called once, after the whole template has been applied.
            breakThread();
        }

        #region UpdateRoot implemetation
        public void reportSpellMessage(byte[] data, Ship ship, SystemSpell spell)
        {
            // Spell reports reach the root only when rootRef is set; otherwise they are dropped.
            if (rootRef != null)
                rootRef.reportSpellMessage(data, ship, spell);
        }
        public void reportItemUse(Crew source, MicroCosm cosm, Vector2 target, byte[] payload = null)
        {
            // Item use is never dropped: it goes to rootRef when set, else to the global EVENTS
            // handler.
            if (rootRef != null)
                rootRef.reportItemUse(source, cosm, target, payload);
            else
                EVENTS.reportItemUse(source, cosm, target, payload);
        }

        /// <summary>
        /// From here to the end of the region every member has an empty body, so these reports are
        /// ignored by a MicroCosm; corpseDetection and cargoDetection are virtual and can be
        /// overridden.
        /// </summary>
        public void reportDock(bool docked, Ship parent, Ship child)
        {
            
        }

        public void reportTurretFired(Ship ship, Turret turret, Bullet bullet, Vector2 aim, bool isBeam)
        {
            
        }

        public void reportBulletCreated(Bullet bullet)
        {
        }

        public void reportBeamActive(byte direction, byte emitterIndex, Vector2 end, Ship origin, Ship hit, BeamParticleRev3 particle)
        {
        }

        public void reportMissile(Ship ship, Missile m)
        {
        }

        public void reportMissileHit(Actor hit, Missile m)
        {
        }

        public virtual void corpseDetection(Crew c)
        {

        }

        public virtual void cargoDetection(Vector2 position, bool added)
        {

        }

        public void dataPassUpdate(DatabaseHandler database)
        {
        }

        public void spriteUpdate(SpriteUpdate update)
        {
        }

        public void breakUpdate(ShipBreakUpdate update)
        {
        }

        public void explosionUpdate(ExplosionMessage update)
        {
        }

        public void fireStartUpdate(UInt64 id, uint tile)
        {
        }

        public void fireEndUpdate(UInt64 id, uint tile)
        {
        }
        public void sendChat(ChatMessage message)
        {
        }
        public void reportTurretReloaded(ulong shipID, Turret t)
        {
        }

        public void setShipPosition(Ship ship, Vector2 position, Vector2 velocity, float rotation, float rotationVelocity)
        {
        }public void changeShipPosition(Ship ship, Vector2 positionChange, Vector2 velocityChange, float rotationChange, float rotationVelocityChange)
        {
        }
        public void discovery(byte type)
        {
        }
        #endregion
    }
    /// <summary>
    /// Base for background jobs: alive defaults to false, and init and threadProc do nothing unless
    /// overridden.
    /// </summary>
    public class Process
    {
        /// <summary>
        /// TerrainConversionProc checks this between its steps; once it is false the remaining
        /// steps are skipped.
        /// </summary>
        public bool alive = false;

        public virtual void init()
        {
        }

        public virtual void threadProc()
        {
        }
    }

    /// <summary>
    /// One moving cutter of a cave in addCaves; each pass it carves around position, steps one
    /// pixel along directionalBias and may grow, shrink or spawn another branch.
    /// </summary>
    class CaveBranch
    {
        /// <summary>
        /// Wrapped back into the station's pixel range after every step.
        /// </summary>
        public int position = 0; //index on the image
        /// <summary>
        /// 0 to 7, clockwise from up, as read by nextSpot.
        /// </summary>
        public int directionalBias = 0; //main direction
        /// <summary>
        /// Fractional heading; its integer part becomes directionalBias each step, so a slowly
        /// drifting rotationRate curves the tunnel.
        /// </summary>
        public float direction = 0; //this will help cause branching
        /// <summary>
        /// Changed by a random amount of up to 0.03 either way each step and added to direction.
        /// </summary>
        public float rotationRate = 0;
        /// <summary>
        /// Only 0 to 3 carve anything in removeDirtRegion; a negative radius gets the branch
        /// removed.
        /// </summary>
        public int radius = 0; //how big the cave will be
        /// <summary>
        /// Counts steps since the last growth check; reset to 0 when it passes a random threshold
        /// below 32.
        /// </summary>
        public int entropy = 0; //how soon it begins to grow and stabilize
    }
    /// <summary>
    /// Turns one drilled SpaceTerrain into a Station on a worker thread, then hands it to the
    /// session through commit.
    /// </summary>
    public class TerrainConversionProc : Process
    {
        /// <summary>
        /// These colours are matched exactly, alpha included; a pixel in station.botD counts as
        /// uncarved rock only while it equals rockColor.
        /// </summary>
        static Color rockColor = new Color(45, 27, 16, 255);
        static Color oreColor = new Color(20, 15, 10, 255);
        static Color dirtColor = new Color(33, 19, 11, 255);
        /// <summary>
        /// Rock pixels left after the noise pass, lowered as caves are carved, and used by
        /// addNeutLoot as the range of rock ordinals it picks from.
        /// </summary>
        uint validCount = 0;

        SpaceTerrain target;
        Station station = null;
        /// <summary>
        /// Pixel index of the drilling point in the terrain's top texture, row-major with that
        /// texture's width.
        /// </summary>
        int pix;
        Thread thread0;

        DrillingInProgress anim;

        /// <summary>
        /// The drilling animation is added to the session right away, before any work starts; the
        /// worker turns it off when no station is built or when signalCompletion runs.
        /// </summary>
        public TerrainConversionProc(SpaceTerrain targetTerrain, int pixel, Vector2 animPos, Point g)
        {
            target = targetTerrain;
            pix = pixel;
            anim = new DrillingInProgress(this, animPos, g);
            PLAYER.currentSession.animations.Add(anim);
        }

        public override void init()
        {
            // Registered before the thread starts; threadProc deregisters it in its finally block,
            // even when a step throws.
            PROCESS_REGISTER.registerProcess(this);
            thread0 = new Thread(threadProc);
            // alive is set before Start so the thread's first check sees it true.
            alive = true;
            thread0.Start();
        }

        public override void threadProc()
        {
            // Steps run in this order because each later one edits the station that addDrillDirt
            // builds; each is skipped once alive is false.
            try
            {
                if (alive)
                    addDrillDirt();
                // addDrillDirt leaves station null when the drilled pixel is not solid, which ends
                // the job and the animation.
                if (station == null)
                {
                    alive = false;
                    anim.alive = false;
                }
                if (alive)
                    addCaves();
                if (alive)
                    addOre(1);
                if (alive)
                    addNeutLoot(6);
                if (alive)
                    addMonsters();
                if (alive)
                    signalCompletion();
            }
            finally
            {
                PROCESS_REGISTER.deRegisterProcess(this);
            }
        }

        /// <summary>
        /// Builds the station's pixel arrays from the terrain: it scores four directions for how
        /// open the rock is around pix, pads the image where probes run off its edges, copies every
        /// layer into the padded arrays, then stamps cave art for the winning direction.
        /// </summary>
        private void addDrillDirt()
        {
            int width = target.top.Width;
            int height = target.top.Height;
            // Nothing is built when the drilled pixel is not solid, so station stays null.
            if (target.collisionData[pix])
            {
                int index = 0;
                // In image terms slot 0 scores upward, 1 leftward, 2 rightward and 3 downward;
                // each starts at 1, gains 1 if the pixel two steps the opposite way is solid, and
                // loses 1 for every solid pixel along its probe.
                int[] weights = new int[4]; //{ n, e, w, s}
                // These count probe steps that fell outside the image: nieghborsNorth pads the
                // top, nieghborsEast the left, nieghborsWest the right and nieghborsSouth the
                // bottom.
                int nieghborsNorth = 0;
                int nieghborsEast = 0;
                int nieghborsWest = 0;
                int nieghborsSouth = 0;
                bool shiftBig = false;

                //neighbor influences
                weights[0]++;
                int row = pix / width;
                //north
                index = pix + width * 2; //start two below
                if(index < target.collisionData.Length)
                    if (target.collisionData[index])
                        weights[0] += 1;
                // The upward probe covers 30 pixels, i = 2 to 31; every step above row 0 adds a
                // padding row, e.g. pix in row 5 gives 26 rows of padding on top.
                for (int i = 2; i < 32; i++) //do a full run
                {
                    index = pix - width * i;
                    int row2 = index / width;
                    if (index >= 0 && row2 < row)
                        if (target.collisionData[index])
                            weights[0] -= 1;
                    if (index < 0 || row2 > row)
                    {
                        nieghborsNorth++;
                        shiftBig = true;
                    }
                }
                //east
                index = pix + 1 + width * 2;
                // A second upward probe in the next column to the right adds to the same score but
                // never adds padding.
                if (index < target.collisionData.Length)
                    if (target.collisionData[index])
                        weights[0] += 1;
                for (int i = 2; i < 32; i++)
                {
                    index = pix - width * i + 1;
                    int row2 = index / width;
                    if (index >= 0 && row2 < row)
                        if (target.collisionData[index])
                            weights[0] -= 1;
                }

                //east
                weights[1]++;
                int column = pix % width;
                //west
                index = pix + 2;
                if(index < target.collisionData.Length)
                    if(target.collisionData[index])
                    weights[1] += 1;
                // The leftward probe covers 32 pixels, i = 2 to 33; a step counts as off the image
                // when its index goes negative or wraps into the previous row, seen as a larger
                // column, e.g. pix in column 10 gives 23 columns of left padding.
                for (int i = 2; i < 34; i++)
                {
                    index = pix - i;
                    int column2 = index % width;
                    // Empty in-row pixels also reach the else branch, but only off-image steps
                    // change the counters.
                    if (index >= 0 && column2 < column && target.collisionData[index])
                        weights[1] -= 1;
                    else if (index < 0 || column2 > column)
                    {
                            nieghborsEast++;
                            shiftBig = true;
                    }
                }
                //north
                index = pix + 2 - width;
                if (index >= 0 && index < target.collisionData.Length)
                    if (target.collisionData[index])
                        weights[1] += 1;
                // Repeats the leftward scoring one row up, without padding.
                for (int i = 2; i < 34; i++)
                {
                    index = pix - i - width;
                    int column2 = index % width;
                    if (index >= 0 && column2 < column)
                        if (target.collisionData[index])
                            weights[1] -= 1;
                }

                //west
                weights[2]++;
                column = pix % width;
                //east
                index = pix - 2;
                if(index >= 0)
                    if(target.collisionData[index])
                    weights[2] += 1;
                // Rightward probe: steps past the array end or wrapping to a smaller column add
                // right padding.
                for (int i = 2; i < 34; i++)
                {
                    index = pix + i;
                    int column2 = index % width;
                    if (index < target.collisionData.Length && column2 > column && target.collisionData[index])
                        weights[2] -= 1;
                    else if (index >= target.collisionData.Length || column2 < column)
                    {
                            nieghborsWest++;
                            shiftBig = true;
                    }
                }
                //south
                index = pix - 2 + width;
                if (index >= 0)
                    if (target.collisionData[index])
                        weights[2] += 1;
                // Repeats the rightward scoring one row down, without padding.
                for (int i = 2; i < 34; i++)
                {
                    index = pix + i + width;
                    int column2 = index % width;
                    if (index < target.collisionData.Length && column2 > column)
                        if (target.collisionData[index])
                            weights[2] -= 1;
                }

                //south
                weights[3]++;
                row = pix / width;
                //north
                index = pix - width * 2;
                if (index >= 0)
                    if (target.collisionData[index])
                        weights[3] += 1;
                // Downward probe of 32 steps: steps past the last row add bottom padding.
                for (int i = 2; i < 34; i++)
                {
                    index = pix + width * i;
                    int row2 = index / width;
                    if (index < target.collisionData.Length && row2 > row && target.collisionData[index])
                        weights[3] -= 1;
                    else if (index >= target.collisionData.Length || row2 < row)
                    {
                            nieghborsSouth++;
                            shiftBig = true;
                    }
                }
                //west
                index = pix - width * 2 - 1;
                if (index >= 0)
                    if (target.collisionData[index])
                        weights[3] += 1;
                // Repeats the downward scoring one column to the left, without padding.
                for (int i = 2; i < 34; i++)
                {
                    index = pix + width * i - 1;
                    int row2 = index / width;
                    if (index < target.collisionData.Length && row2 > row)
                        if (target.collisionData[index])
                            weights[3] -= 1;
                }

                // Picks the highest score with a strict comparison, so ties go to the lower slot;
                // e.g. scores {3, 5, 5, 0} choose slot 1.
                index = weights[0]; //highest weight
                int highest = 0;
                for (int i = 1; i < 4; i++)
                    if (weights[i] > index)
                    {
                        highest = i;
                        index = weights[i];
                    }
                // dump takes the top texture's colours, while bump starts transparent and gets
                // rockColor for solid pixels; the other three arrays stay null when the terrain
                // lacks that texture.
                Color[] dump = null;
                Color[] bump = null;
                Color[] emit = null;
                Color[] lump = null;
                Color[] bumpMap = null;
                // Padding is only built when some probe ran off the image; the padded arrays then
                // hold the original pixels offset by nieghborsNorth rows and nieghborsEast
                // columns.
                if (shiftBig)
                {
                    // From here width and height mean the padded size and serve as the stride for
                    // everything below, including the Station.
                    width += nieghborsEast + nieghborsWest;
                    height += nieghborsNorth + nieghborsSouth;
                    int eventualLength = width*height;
                    dump = new Color[eventualLength];
                    bump = new Color[eventualLength];

                    // One buffer sized from collisionData serves every layer, so each texture is
                    // read at the terrain's pixel count.
                    Color[] temp = new Color[target.collisionData.Length];
                    target.top.GetData(temp);
                    int read = 0;
                    int collapsePoint;
                    for (int srcRow = nieghborsNorth; srcRow < nieghborsNorth + target.top.Height; srcRow++)
                        for (int srcCol = nieghborsEast; srcCol < nieghborsEast + target.top.Width; srcCol++)
                        {
                            // e.g. with 26 rows and 23 columns of padding, source pixel (0, 0)
                            // lands at 26 * width + 23.
                            collapsePoint = srcRow * width + srcCol;
                            dump[collapsePoint] = temp[read];
                            // Solid pixels get rockColor in bump and full alpha in dump, so the
                            // later passes can find rock by colour.
                            if(target.collisionData[read])
                            {
                                bump[collapsePoint] = rockColor;
                                dump[collapsePoint].A = 255;
                            }
                            read++;
                        }
                    //properties
                    if (target.spec != null)
                    {
                        lump = new Color[eventualLength];
                        target.spec.GetData(temp);
                        read = 0;
                        for (int srcRow = nieghborsNorth; srcRow < nieghborsNorth + target.spec.Height; srcRow++)
                            for (int srcCol = nieghborsEast; srcCol < nieghborsEast + target.spec.Width; srcCol++)
                            {
                                collapsePoint = srcRow * width + srcCol;
                                lump[collapsePoint] = temp[read];
                                read++;
                            }
                    }
                    if (target.emit != null)
                    {
                        emit = new Color[eventualLength];
                        target.emit.GetData(temp);
                        read = 0;
                        for (int srcRow = nieghborsNorth; srcRow < nieghborsNorth + target.emit.Height; srcRow++)
                            for (int srcCol = nieghborsEast; srcCol < nieghborsEast + target.emit.Width; srcCol++)
                            {
                                collapsePoint = srcRow * width + srcCol;
                                emit[collapsePoint] = temp[read];
                                read++;
                            }
                    }
                    if (target.bump != null)
                    {
                        bumpMap = new Color[eventualLength];
                        target.bump.GetData(temp);
                        read = 0;
                        for (int srcRow = nieghborsNorth; srcRow < nieghborsNorth + target.bump.Height; srcRow++)
                            for (int srcCol = nieghborsEast; srcCol < nieghborsEast + target.bump.Width; srcCol++)
                            {
                                collapsePoint = srcRow * width + srcCol;
                                bumpMap[collapsePoint] = temp[read];
                                read++;
                            }
                    }
                }
                else
                {
                    // Without padding the layers are read straight into arrays of the original
                    // size, and only solid pixels are marked.
                    int count = target.collisionData.Length;
                    dump = new Color[count];
                    bump = new Color[count];
                    target.top.GetData(dump);
                    for (int c = 0; c < count; c++)
                    {

                        if (target.collisionData[c])
                        {
                            bump[c] = rockColor;
                            dump[c].A = 255;
                        }
                    }
                    if (target.spec != null)
                    {
                        lump = new Color[count];
                        target.spec.GetData(lump);
                    }
                    if (target.emit != null)
                    {
                        emit = new Color[count];
                        target.emit.GetData(emit);
                    }
                    if (target.bump != null)
                    {
                        bumpMap = new Color[count];
                        target.bump.GetData(bumpMap);
                    }
                }

                // Each case stamps two art textures around the drilled pixel at a fixed offset,
                // the D_ art into bump and the other into dump; art pixels with alpha 0 leave the
                // target untouched.
                switch (highest)
                {
                    case 0: //north
                        // The second texture is read into the buffer sized for the first, so the
                        // two arts of a direction share one size.
                        Color[] tempB = new Color[SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_D_N].Width * SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_D_N].Height];
                        SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_D_N].GetData(tempB);
                        // Offsets include the padding; e.g. pix in column 40, row 30 with no
                        // padding starts this stamp at column 35, row 3.
                        int collapsePoint = nieghborsEast + pix % target.top.Width - 5;
                        int row1 = nieghborsNorth + pix / target.top.Width - 27;
                        int read = 0;
                        for (int srcRow = row1; srcRow < row1 + SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_D_N].Height; srcRow++)
                            for (int srcCol = collapsePoint; srcCol < collapsePoint + SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_D_N].Width; srcCol++)
                            {
                                if (tempB[read].A > 0)
                                    bump[srcRow * width + srcCol] = tempB[read];
                                read++;
                            }
                        SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_N].GetData(tempB);
                        read = 0;
                        for (int srcRow = row1; srcRow < row1 + SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_N].Height; srcRow++)
                            for (int srcCol = collapsePoint; srcCol < collapsePoint + SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_N].Width; srcCol++)
                            {
                                if (tempB[read].A > 0)
                                    dump[srcRow * width + srcCol] = tempB[read];
                                read++;
                            }
                        break;
                    case 1: //east
                        Color[] tempB2 = new Color[SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_D_E].Width * SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_D_E].Height];
                        SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_D_E].GetData(tempB2);
                        // Same stamping with this case's offsets, 27 columns left and 5 rows up.
                        int collapsePoint2 = pix % target.top.Width - 27 + nieghborsEast;
                        int row2 = pix / target.top.Width - 5 + nieghborsNorth;
                        int read2 = 0;
                        for (int srcRow = row2; srcRow < row2 + SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_D_E].Height; srcRow++)
                            for (int srcCol = collapsePoint2; srcCol < collapsePoint2 + SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_D_E].Width; srcCol++)
                            {
                                if (tempB2[read2].A > 0)
                                    bump[srcRow * width + srcCol] = tempB2[read2];
                                read2++;
                            }
                        SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_E].GetData(tempB2);
                        read2 = 0;
                        for (int srcRow = row2; srcRow < row2 + SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_E].Height; srcRow++)
                            for (int srcCol = collapsePoint2; srcCol < collapsePoint2 + SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_E].Width; srcCol++)
                            {
                                if (tempB2[read2].A > 0)
                                    dump[srcRow * width + srcCol] = tempB2[read2];
                                read2++;
                            }
                        break;
                    case 2: //south
                        Color[] tempB3 = new Color[SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_D_S].Width * SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_D_S].Height];
                        SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_D_S].GetData(tempB3);
                        // This case's offsets are 3 columns left and 5 rows up.
                        int collapsePoint3 = pix % target.top.Width - 3 + nieghborsEast;
                        int row3 = pix / target.top.Width - 5 + nieghborsNorth;
                        int read3 = 0;
                        for (int srcRow = row3; srcRow < row3 + SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_D_S].Height; srcRow++)
                            for (int srcCol = collapsePoint3; srcCol < collapsePoint3 + SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_D_S].Width; srcCol++)
                            {
                                if (tempB3[read3].A > 0)
                                    bump[srcRow * width + srcCol] = tempB3[read3];
                                read3++;
                            }
                        SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_S].GetData(tempB3);
                        read3 = 0;
                        for (int srcRow = row3; srcRow < row3 + SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_S].Height; srcRow++)
                            for (int srcCol = collapsePoint3; srcCol < collapsePoint3 + SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_S].Width; srcCol++)
                            {
                                if (tempB3[read3].A > 0)
                                    dump[srcRow * width + srcCol] = tempB3[read3];
                                read3++;
                            } 
                        break;
                    case 3: //west
                        Color[] tempB4 = new Color[SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_D_W].Width * SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_D_W].Height];
                        SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_D_W].GetData(tempB4);
                        // This case's offsets are 6 columns left and 3 rows up.
                        int collapsePoint4 = pix % target.top.Width - 6 + nieghborsEast;
                        int row4 = pix / target.top.Width - 3 + nieghborsNorth;
                        int read4 = 0;
                        for (int srcRow = row4; srcRow < row4 + SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_D_W].Height; srcRow++)
                            for (int srcCol = collapsePoint4; srcCol < collapsePoint4 + SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_D_W].Width; srcCol++)
                            {
                                if (tempB4[read4].A > 0)
                                    bump[srcRow * width + srcCol] = tempB4[read4];
                                read4++;
                            }
                        SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_W].GetData(tempB4);
                        read4 = 0;
                        for (int srcRow = row4; srcRow < row4 + SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_W].Height; srcRow++)
                            for (int srcCol = collapsePoint4; srcCol < collapsePoint4 + SCREEN_MANAGER.GameArt[(int)ART_INTERIORS.SPACE_CAVE_W].Width; srcCol++)
                            {
                                if (tempB4[read4].A > 0)
                                    dump[srcRow * width + srcCol] = tempB4[read4];
                                read4++;
                            }
                        break;
                }
                // The last argument is a new all-false array of dump's length; width and height
                // are the padded values when padding was added.
                station = new Station(dump, bump, emit, lump, bumpMap, width, height, new bool[dump.Length]);
                station.grid = PLAYER.currentSession.grid;
                // Grid, position, rotation and art origin are taken unchanged from the terrain.
                station.position = target.position;
                station.rotationAngle = target.rotationAngle;
                station.turrets = new Turret[0];
                station.artOrigin = target.artOrigin;
            }

        }
        /// <summary>
        /// Runs two noise fields over each rock pixel and turns it to dirt on the conditions below;
        /// remaining rock is counted in validCount, then random branching walkers carve the caves.
        /// </summary>
        void addCaves()
        {
            validCount = 0;
            double scale = 10;
            double nScale = 0.01;
            // nScale2 is twice nScale, so the second field varies twice as fast across the image.
            double nScale2 = 0.02;
            double fuzzLowA = 0.25;
            double fuzzHighA = 0.32f;
            double fuzzArtifactA = 0.92f;
            double fuzzArtifactB = 0.03f;
            // Fresh seeds on each run give every station its own pattern.
            double seedA = RANDOM.NextDouble() * scale;
            double seedB = RANDOM.NextDouble() * scale;
            double seedX = (RANDOM.NextDouble() * 200) - 100;
            double seedY = (RANDOM.NextDouble() * 200) - 100;
            double seedX2 = (RANDOM.NextDouble() * 200) - 100;
            double seedY2 = (RANDOM.NextDouble() * 200) - 100;
            int width = station.Width;
            int height = station.Height;
            int index;
            for (int row = 0; row < height; row++)
                for (int col = 0; col < width; col++)
                {
                    index = row*width + col;
                    if (station.botD[index] == rockColor) //only do noise for rock
                    {
                        double incX = seedX + col * nScale;
                        double incY = seedY + row * nScale;
                        double pixelValue = NOISE.GetNoise(incX, incY, seedA);
                        incX = seedX2 + col * nScale2;
                        incY = seedY2 + row * nScale2;
                        double pixelValue2 = NOISE.GetNoise(incX, incY, seedB);
                        // Values above 0.92 or below 0.03 in either field, exact equality of the
                        // two, or either value inside (0.25, 0.32) make dirt; everything else
                        // stays rock.
                        if (pixelValue > fuzzArtifactA || pixelValue < fuzzArtifactB
                            || pixelValue2 > fuzzArtifactA || pixelValue2 < fuzzArtifactB
                            || pixelValue == pixelValue2
                            || ((pixelValue > fuzzLowA && pixelValue < fuzzHighA)
                            || (pixelValue2 > fuzzLowA && pixelValue2 < fuzzHighA)))
                            station.botD[index] = dirtColor;
                        else
                            validCount++;
                    }
                }
            // One extra unit per 32000 rock pixels; e.g. validCount 100000 gives amount 4 and
            // count 4 + Next(2), so 4 or 5 caves, while amount 1 gives exactly 2 because Next(0)
            // returns 0.
            int amount = 1 + (int)(validCount / 32000);
            int count = 2 + (amount / 2) + RANDOM.Next(amount / 2);
            for (int i = 0; i < count; i++)
            {
                List<CaveBranch> branches = new List<CaveBranch>();
                CaveBranch root = new CaveBranch();
                root.position = RANDOM.Next(station.botD.Length);
                root.radius = 0; 
                root.directionalBias = RANDOM.Next(8);
                root.direction = root.directionalBias;

                branches.Add(root);
                // Shared by all branches of this cave: each entropy event on any branch spends
                // one, and once it runs out every event shrinks a branch until all are gone.
                int lifeTimeLimit = 20 + RANDOM.Next(60) + RANDOM.Next(amount*40);
                while (branches.Count > 0)
                {
                    // At most one dead branch is removed per pass; the break is needed because
                    // removing from a list inside its foreach would throw.
                    foreach (CaveBranch cb in branches)
                        if (cb.radius < 0)
                        {
                            branches.Remove(cb);
                            break;
                        }
                    // The count is taken before the loop, so branches spawned in this pass start
                    // moving on the next one.
                    index = branches.Count;
                    CaveBranch c;
                    for (int i2 = 0; i2 < index; i2++)
                    {
                        c = branches[i2];
                        // Keeps validCount equal to the remaining rock for addNeutLoot.
                        validCount -= removeDirtRegion(c.position, c.radius);
                        c.position = nextSpot(c);
                        // A negative step maps to its mirror: -5 becomes Length + 5, and the next
                        // check turns that into 5; a step past the end wraps to the start.
                        if (c.position < 0)
                            c.position = station.botD.Length - c.position;
                        if (c.position >= station.botD.Length)
                            c.position -= station.botD.Length;
                        c.direction += c.rotationRate;
                        // Direction wraps around the 8 headings both ways.
                        if (c.direction >= 8)
                            c.direction = 0;
                        if (c.direction < 0)
                            c.direction = 7.99f;
                        c.directionalBias = (int)c.direction;
                        c.rotationRate += (float)(RANDOM.NextDouble() - 0.5) * 0.06f;
                        c.entropy++;
                        // The threshold is redrawn each step from 0 to 31, so growth checks come
                        // at uneven intervals.
                        if (c.entropy > RANDOM.Next(32))
                        {
                            c.entropy = 0;
                            lifeTimeLimit--;
                            if (lifeTimeLimit > 0)
                            {
                                // While life remains, 1 in 4 events grow the radius, and otherwise
                                // 1 in 8 shrink it.
                                if (RANDOM.Next(4) == 0) //irregularly increase radus
                                {
                                    c.radius++;
                                    // Radius is capped at 3; hitting the cap spawns a radius-1
                                    // branch one step ahead in the same heading.
                                    if (c.radius > 3)
                                    {
                                        c.radius--;
                                        CaveBranch branch = new CaveBranch();
                                        branch.position = c.position;
                                        branch.radius = 1;
                                        branch.directionalBias = c.directionalBias;
                                        branch.direction = branch.directionalBias;
                                        branch.position = nextSpot(branch);
                                        branches.Add(branch);
                                    }
                                }
                                else if (RANDOM.Next(8) == 0)
                                    c.radius--;
                            }
                            else
                                c.radius--;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the index one pixel away in the given heading: 0 up, 2 right, 4 down, 6 left,
        /// odd values diagonal. No column check is made, so a sideways step off a row's end lands
        /// on the next or previous row; any other heading returns the position unchanged.
        /// </summary>
        int nextSpot(CaveBranch branch)
        {
            int spot = branch.position;
            switch (branch.directionalBias)
            {
                case (0):
                    return spot - station.bot.Width;
                case (1):
                    return spot - station.bot.Width + 1;
                case (2):
                    return spot + 1;
                case (3):
                    return spot + 1 + station.bot.Width;
                case (4):
                    return spot + station.bot.Width;
                case (5):
                    return spot + station.bot.Width - 1;
                case (6):
                    return spot - 1;
                case (7):
                    return spot - station.bot.Width - 1;
                default:
                    return spot;
            }
        }
        /// <summary>
        /// Returns how many rock pixels became dirt. Radius 0 takes the centre plus one random
        /// neighbour, 1 a plus shape, 2 the full 3 by 3 block, and 3 a radius-1 plus around each of
        /// the eight neighbours; other radii carve nothing. Overlaps count once because only rock
        /// is converted.
        /// </summary>
        uint removeDirtRegion(int position, int radius)
        {
            uint counter = 0;
            switch (radius)
            {
                case (0):
                    counter += removeDirt(position);
                    counter += removeDirt(position, RANDOM.Next(8), false);
                    break;
                case (1):
                    counter += removeDirt(position);
                    counter += removeDirt(position, 0, false);
                    counter += removeDirt(position, 2, false);
                    counter += removeDirt(position, 4, false);
                    counter += removeDirt(position, 6, false);
                    break;
                case (2):
                    counter += removeDirt(position);
                    counter += removeDirt(position, 0, false);
                    counter += removeDirt(position, 2, false);
                    counter += removeDirt(position, 4, false);
                    counter += removeDirt(position, 6, false);
                    counter += removeDirt(position, 1, false);
                    counter += removeDirt(position, 3, false);
                    counter += removeDirt(position, 5, false);
                    counter += removeDirt(position, 7, false);
                    break;
                case (3):
                    counter += removeDirt(position);
                    counter += removeDirt(position, 0, true);
                    counter += removeDirt(position, 2, true);
                    counter += removeDirt(position, 4, true);
                    counter += removeDirt(position, 6, true);
                    counter += removeDirt(position, 1, true);
                    counter += removeDirt(position, 3, true);
                    counter += removeDirt(position, 5, true);
                    counter += removeDirt(position, 7, true);
                    break;
            }
            return counter;
        }
        /// <summary>
        /// Offsets index by the same heading table as nextSpot, then clears either that single
        /// pixel or, when radius is true, a radius-1 plus around it; a heading outside 0 to 7
        /// returns 0.
        /// </summary>
        uint removeDirt(int index, int direction, bool radius)
        {
            uint counter = 0;
            switch (direction)
            {
                case (0):
                    int pos = index - station.bot.Width;
                    if (radius)
                        counter = removeDirtRegion(pos, 1);
                    else
                        counter = removeDirt(pos);
                    break;
                case (1):
                    int pos2 = index - station.bot.Width + 1;
                    if (radius)
                        counter = removeDirtRegion(pos2, 1);
                    else
                        counter = removeDirt(pos2);
                    break;
                case (2):
                    int pos3 = index + 1;
                    if (radius)
                        counter = removeDirtRegion(pos3, 1);
                    else
                        counter = removeDirt(pos3);
                    break;
                case (3):
                    int pos4 = index + 1 + station.bot.Width;
                    if (radius)
                        counter = removeDirtRegion(pos4, 1);
                    else
                        counter = removeDirt(pos4);
                    break;
                case (4):
                    int pos5 = index + station.bot.Width;
                    if (radius)
                        counter = removeDirtRegion(pos5, 1);
                    else
                        counter = removeDirt(pos5);
                    break;
                case (5):
                    int pos6 = index + station.bot.Width - 1;
                    if (radius)
                        counter = removeDirtRegion(pos6, 1);
                    else
                        counter = removeDirt(pos6);
                    break;
                case (6):
                    int pos7 = index - 1;
                    if (radius)
                        counter = removeDirtRegion(pos7, 1);
                    else
                        counter = removeDirt(pos7);
                    break;
                case (7):
                    int pos8 = index - station.bot.Width - 1;
                    if (radius)
                        counter = removeDirtRegion(pos8, 1);
                    else
                        counter = removeDirt(pos8);
                    break;
            }
            return counter;
        }
        uint removeDirt(int index)
        {
            // Out-of-range indices and pixels not exactly rockColor are left alone and count 0.
            if (station.botD.Length > index && index >= 0)
                if (station.botD[index] == rockColor)
                {
                    station.botD[index] = dirtColor;
                    return 1;
                }
            return 0;
        }
        /// <summary>
        /// Turns rock to ore where a single finer noise field, scale 0.08, is above 0.90 or below
        /// 0.03; it runs after the caves, so carved dirt stays dirt.
        /// </summary>
        void addOre(float value)
        {
            double scale = 10;
            double nScale = 0.08;
            double fuzzArtifactA = 0.90f;
            double fuzzArtifactB = 0.03f;
            double seed = RANDOM.NextDouble() * scale;
            double seedX = (RANDOM.NextDouble() * 200) - 100;
            double seedY = (RANDOM.NextDouble() * 200) - 100;
            int width = station.Width;
            int height = station.Height;
            int index;
            for (int row = 0; row < height; row++)
                for (int col = 0; col < width; col++)
                {
                    index = row * width + col;
                    if (station.botD[index] == rockColor) //only do noise for rock
                    {
                        double incX = seedX + col * nScale;
                        double incY = seedY + row * nScale;
                        double pixelValue = NOISE.GetNoise(incX, incY, seed);
                        if (pixelValue > fuzzArtifactA || pixelValue < fuzzArtifactB)
                            station.botD[index] = oreColor;
                    }
                }
        }
        /// <summary>
        /// Recolours randomly chosen rock pixels, picked by their ordinal among rock pixels in botD
        /// order.
        /// </summary>
        void addNeutLoot(int quality)
        {
            // count is 0 to quality - 1, and only count - 1 pixels are picked; e.g. quality 6 and
            // a roll of 4 picks 3, while rolls of 0 or 1 pick none.
            int count = RANDOM.Next(quality);
            if (count > 0)
            {
                List<uint> indicies = new List<uint>();
                while (count > 1)
                {
                    count--;
                    // Ordinals are drawn from 0 up to validCount - 2 and redrawn on a repeat, so
                    // every pick is distinct.
                    uint holder = (uint)(RANDOM.NextDouble() * (validCount - 2));
                    while (indicies.Contains(holder))
                        holder = (uint)(RANDOM.NextDouble() * (validCount - 2));
                    indicies.Add(holder);
                }

                uint index = 0;
                for (int j = 0; j < station.botD.Length; j++)
                {
                    if (station.botD[j] == rockColor)
                    {
                            if (indicies.Contains(index))
                            {
                                // The new RGB differs from oreColor only in blue and keeps the
                                // pixel's alpha; afterwards the pixel no longer matches rockColor.
                                station.botD[j].R = 20;
                                station.botD[j].G = 15;
                                station.botD[j].B = 11;
                            }
                            // index counts rock pixels only, matching the ordinals drawn above.
                            index++;
                    }
                }
            }
        }
        void addMonsters()
        {
            // One station in three gets monsters, with an argument drawn from 0 to 29.
            if (RANDOM.Next(3) == 0)
                station.data = MONSTERBAG.getMonsters(RANDOM.Next(30));
        }
        void signalCompletion()
        {
            // Last worker step: marks the station data as changed, applies it with setData and
            // stops the drilling animation.
            station.dataChangedB = true;
            station.setData();
            anim.alive = false;
        }

        public void commit()
        {
            // Nothing to commit when addDrillDirt built no station.
            if (station == null)
                return;
            // Registers whatever station exists at the time; the worker keeps editing station.botD
            // after creating it until signalCompletion, so a commit before then sees the station
            // before its later passes have run.
            station.setID(PLAYER.currentWorld.getUID());
            PLAYER.currentSession.stations.Add(station);
            // The interior is built from the station's top and bottom colour data, and the terrain
            // is removed only after docking is toggled on.
            MicroCosm mc = new MicroCosm(station, station.topD, station.botD, 0);
            mc.init();
            station.toggleDocking(true);
            PLAYER.currentSession.removeTerrain(target);
        }

    }

}
