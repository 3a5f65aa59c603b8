/*
 * Turns a ship module into a dockable airlock. configure, run once the ship's tiles are known,
 * links to or creates the DockSpot that matches this lock's pivot tile. It then points that spot
 * at an interior walking destination and builds an InsideDockSpot portal, which it adds to the
 * caller's list. Crew enter through tryUse, which queues them on the linked spot. configure may
 * set dockingSetupNeeded, while clearDocking and destructionRequested are public, and animate
 * consumes all three flags once per call. activate and getState treat the tiles flagged
 * preferOutside as the outer door, toggling and reading their blocking state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class Airlock : Module, Activateable
    {
        /// <summary>
        /// Per-direction offsets, in tile units, added to a tile's grid position to place the
        /// DockSpot; only the one matching connectDirection is used.
        /// </summary>
        public Vector2 leftSpot, upSpot, rightSpot, downSpot;
        /// <summary>
        /// Set from rotation by getSpot and configure: 0 is left, 1 up, 4 right and 7 down;
        /// rotations 2, 3 and any other value leave the previous direction in place.
        /// </summary>
        public ConnectDirection connectDirection;
        /// <summary>
        /// Tile offset from the first tile to the pivot tile: pivot index = first index + pivotX +
        /// pivotY * width, and a DockSpot is matched to this lock through that index in pivotTile.
        /// </summary>
        public int pivotX, pivotY;
        /// <summary>
        /// DockSpot linked by configure; until then it is null, and tryUse queues nobody.
        /// </summary>
        public DockSpot spot;
        /// <summary>
        /// Index of the node at the bottom-right corner of tiles[5], set by configure when that
        /// node exists.
        /// </summary>
        public int node;

        /// <summary>
        /// Portal built by configure for the chosen direction; animate changes its visibility, so
        /// configure must run first.
        /// </summary>
        InsideDockSpot ourPortalAnim;
        /// <summary>
        /// One-shot requests that the next animate call handles and resets: show the portal and
        /// trigger security locks, or hide the portal.
        /// </summary>
        public bool dockingSetupNeeded,clearDocking;
        /// <summary>
        /// Handled by the next animate call and always reset there, even when the cosm is a station
        /// and nothing is destroyed.
        /// </summary>
        public bool destructionRequested;
        /// <summary>
        /// While true, activate ignores every request.
        /// </summary>
        public bool locked;

        public Airlock(ModTile[] list):base(list)
        {
            type = ModuleType.airlock;
        }

        public Airlock()
        {
            type = ModuleType.airlock;
        }

        public void trip(ShipActor crew, MicroCosm cosm)
        {
        }

        public string getTip()
        {
            return "Activate airlock";
        }

        /// <summary>
        /// Makes every non-blocking tile of the lock trigger this module; blocking tiles are
        /// skipped, so a tile that is closed at this moment gets no trigger.
        /// </summary>
        public void setActiveTiles(MicroCosm cosm)
        {
            foreach (ModTile tile in tiles)
            {
                if (!tile.blocking)
                {
                    tile.setTrigger(this);
                }
            }
        }

        /// <summary>
        /// Announces the loss only for real damage with a cosm attached; shard removal stays
        /// silent.
        /// </summary>
        public override void whenBroken(bool shardRemoval)
        {
            if (!shardRemoval && cosm != null)
            {
                cosm.announce("-airlock");
            }
        }

        /// <summary>
        /// Breaks the lock apart in one SpriteUpdate sent to the server. Outer-door tiles keep
        /// their A value, and every other tile has A lowered to a random damage value when that
        /// value is smaller. An exception anywhere in the loop skips the publish.
        /// </summary>
        public void destroy()
        {
            try
            {
                int count = 0;
                SpriteUpdate newTiles = SpriteUpdate.newPooled();
                for (int i = 0; i < tiles.Length; i++)
                {
                    ModTile tile = tiles[i];
                    if (tile.preferOutside)
                    {
                        newTiles.add(tile.X, false, true, tile.A);
                        count++;
                        // Vacuum spreads from the second outer-door tile onward; the first one
                        // found only gets its sprite update.
                        if (count > 1)
                        {
                            cosm.spreadVaccume((uint)tile.X);
                        }
                    }
                    else
                    {
                        // Damage is 45 plus a random roll. With A = 200 and damage = 120 the tile
                        // drops to 120, while with A = 80 it keeps 80.
                        byte damage = (byte)(45 + RANDOM.Next(200));
                        if (tile.A > damage)
                        {
                            newTiles.add(tile.X, false, true, damage);
                        }
                        else
                        {
                            newTiles.add(tile.X, false, true, tile.A);
                        }
                    }
                }
                // All tile changes go out as a single update after the loop.
                cosm.publisher.publishServer(newTiles);
            }
            catch { }
        }

        /// <summary>
        /// Fetches the animation for this module's animIndex, rotation and bounding box, places it
        /// at the module's pixel position, stores it as the current animation and syncs the door
        /// toggle to getState. Returns null when no animation is found.
        /// </summary>
        public override ModuleAnimation getAnim(int width)
        {
            Rectangle bounds = getBoundingBox(width);
            ModuleAnimation areturn = ANIMBAG.getModAnim(animIndex, rotation, bounds, this);
            if (areturn != null)
            {
                // Grid index to pixels at 16 per tile: width 10 and location 23 give column 3, row
                // 2, so the offset is (48, 32).
                areturn.offset = new Vector2((location % width) * 16, (location / width) * 16);
                areturn.rotation = rotation;
                animation = areturn;
                // When the animation is not a ModDoorAnim, the as cast yields null, the assignment
                // throws, and the catch leaves the toggle unset.
                try
                {
                    (animation as ModDoorAnim).toggle = getState();
                }
                catch { }
                return areturn;
            }
            return null;
        }

        /// <summary>
        /// Toggles the outer door (the preferOutside tiles) between blocking and open, for both
        /// movement and air. With an animation, the toggle happens only while the door animation
        /// rests at step 0 or at maxStep, so requests made mid-swing are ignored. Without an
        /// animation it toggles at once and plays no sound.
        /// </summary>
        public void activate(Crew crew, MicroCosm cosm, Vector2 target)
        {
            if (!locked)
            {
                if (animation != null)
                {
                    ModDoorAnim doorAnim = animation as ModDoorAnim;
                    if (doorAnim.step == doorAnim.maxStep)
                    {
                        // Sound 36 plays from the maxStep end and sound 37 from step 0, each only
                        // when sound is enabled.
                        if (CONFIG.sound) SCREEN_MANAGER.GameSounds[36].play();
                        for (int i = 0; i < tiles.Length; i++)
                        {
                            if (tiles[i].preferOutside)
                            {
                                tiles[i].blocking = !tiles[i].blocking;
                                tiles[i].airBlocking = !tiles[i].airBlocking;
                                // toggle mirrors the open state of the tile just flipped; with
                                // several outer tiles, the last one wins.
                                doorAnim.toggle = !tiles[i].blocking;
                            }
                        }
                        return;
                    }
                    if (doorAnim.step == 0)
                    {
                        if (CONFIG.sound) SCREEN_MANAGER.GameSounds[37].play();
                        for (int i = 0; i < tiles.Length; i++)
                        {
                            if (tiles[i].preferOutside)
                            {
                                tiles[i].blocking = !tiles[i].blocking;
                                tiles[i].airBlocking = !tiles[i].airBlocking;
                                doorAnim.toggle = !tiles[i].blocking;
                            }
                        }
                        return;
                    }
                }
                else
                {
                    for (int i = 0; i < tiles.Length; i++)
                    {
                        if (tiles[i].preferOutside)
                        {
                            tiles[i].blocking = !tiles[i].blocking;
                            tiles[i].airBlocking = !tiles[i].airBlocking;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Open means the first preferOutside tile does not block; a lock with no such tile reports
        /// closed.
        /// </summary>
        public bool getState()
        {
            for (int i = 0; i < tiles.Length; i++)
            {
                if (tiles[i].preferOutside)
                {
                    return !tiles[i].blocking;
                }
            }
            return false;
        }

        /// <summary>
        /// Hands a crew member to the linked dock spot. Anyone other than the player's avatar is
        /// first removed from the cosm's crew table by id. If no spot is linked, that removal still
        /// happens but the crew member is not queued.
        /// </summary>
        public void tryUse(Crew c)
        {
            if (c != PLAYER.avatar)
            {
                Crew oug;
                cosm.crew.TryRemove(c.id, out oug);
            }
            if (spot != null) { spot.incomingCrew.Enqueue(c); }
        }


        /// <summary>
        /// Applies the flags in a fixed order: show, then hide, then destroy. If both show and hide
        /// are set before one call, the portal ends hidden.
        /// </summary>
        public override void animate(float elapsed)
        {
            if (dockingSetupNeeded)
            {
                ourPortalAnim.visible = true;
                dockingSetupNeeded = false;
                // Docking setup also asks the cosm to trigger its security locks.
                cosm.triggerSecurityLocks = true;
            }
            if (clearDocking)
            {
                ourPortalAnim.visible = false;
                clearDocking = false;
            }
            // Destruction is refused on a station cosm.
            if (destructionRequested && !cosm.isStation)
            {
                destroy();
            }
            destructionRequested = false;
        }

        /// <summary>
        /// Builds a DockSpot for tile index i without registering it, using the same direction,
        /// offset and angle rules as configure but with no airlock set. It also overwrites
        /// connectDirection as a side effect, and returns null if the direction matches none of the
        /// four cases.
        /// </summary>
        public DockSpot getSpot(int i, int width, Ship ship)
        {
            DockSpot returner = null;
            // Index to grid coordinates: i = 23 and width 10 give (3, 2).
            Vector2 loc = new Vector2(i % width, i / width);
            // Pivot index: i = 23, pivot (1, 2) and width 10 give 23 + 1 + 20 = 44, stored as
            // pivotTile for matching in configure.
            int indexer = i + pivotX + (pivotY * width);
            switch (rotation)
            {
                case 0:
                    //left
                    connectDirection = ConnectDirection.left;
                    break;
                case 1:
                    connectDirection = ConnectDirection.up;
                    break;
                case 4:
                    connectDirection = ConnectDirection.right;
                    break;
                case 7:
                    connectDirection = ConnectDirection.down;
                    break;
                case 2:
                    //fall through...
                case 3:
                    break;
            }
            // Spot angles: right -π/2, left π/2, down 0, up π.
            switch (connectDirection)
            {
                case ConnectDirection.right:
                    returner = new DockSpot(ship, null, loc + rightSpot, (float)(-Math.PI / 2));
                    returner.pivotTile = (uint)indexer;
                    break;
                case ConnectDirection.left:
                    returner = new DockSpot(ship, null, loc + leftSpot, (float)(Math.PI / 2));
                    returner.pivotTile = (uint)indexer;
                    break;
                case ConnectDirection.down:
                    returner = new DockSpot(ship, null, loc + downSpot, 0);
                    returner.pivotTile = (uint)indexer;
                    break;
                case ConnectDirection.up:
                    returner = new DockSpot(ship, null, loc + upSpot, (float)(Math.PI));
                    returner.pivotTile = (uint)indexer;
                    break;
            }
            return returner;
        }


        /// <summary>
        /// Links this lock to the ship's docking data and builds its interior portal. The order
        /// matters. It first reuses any DockSpot whose pivotTile matches, then derives the
        /// direction from rotation, and creates and registers a new spot only if none matched. Only
        /// once a spot exists does it set the walking destination and build the portal.
        /// </summary>
        public void configure(ModTile[] allTiles, int width, Ship ship,List<InsideDockSpot> portals)
        {
            // tiles must hold at least six entries here.
            if (tiles[5].botRight != null)
                node = tiles[5].botRight.index;

            int tile0 = tiles[0].X;
            int indexer = tile0 + pivotX + (pivotY * width);
            // A matching spot is adopted and pointed back at this lock; the loop stops at the
            // first match.
            foreach (DockSpot ss in ship.docking)
            {
                if (ss.pivotTile == indexer)
                {
                    spot = ss;
                    spot.airlock = this;
                    if (spot.docked != null)
                    {
                        // When the adopted spot is already docked, showing the portal is deferred
                        // to the next animate call.
                        dockingSetupNeeded = true;
                    }
                    break;
                }
            }


            // Grid position of the first tile, in tiles, used as the base for the spot.
            Vector2 loc = new Vector2(tiles[0].X % width, tiles[0].X / width);
            switch (rotation)
            {
                case 0:
                    //left
                    connectDirection = ConnectDirection.left;
                    break;
                case 1:
                    connectDirection = ConnectDirection.up;
                    break;
                case 4:
                    connectDirection = ConnectDirection.right;
                    break;
                case 7:
                    connectDirection = ConnectDirection.down;
                    break;
                case 2:
                    //fall through...
                case 3:
                    break;
            }
            // A new spot is created with this lock attached and added to ship.docking, so a later
            // configure of the same pivot finds it.
            if (spot == null)
            {
                switch (connectDirection)
                {
                    case ConnectDirection.right:
                        spot = new DockSpot(ship, this, loc + rightSpot, (float)(-Math.PI / 2));
                        spot.pivotTile = (uint)indexer;
                        ship.docking.Add(spot);
                        break;
                    case ConnectDirection.left:
                        spot = new DockSpot(ship, this, loc + leftSpot, (float)(Math.PI / 2));
                        spot.pivotTile = (uint)indexer;
                        ship.docking.Add(spot);
                        break;
                    case ConnectDirection.down:
                        spot = new DockSpot(ship, this, loc + downSpot, 0);
                        spot.pivotTile = (uint)indexer;
                        ship.docking.Add(spot);
                        break;
                    case ConnectDirection.up:
                        spot = new DockSpot(ship, this, loc + upSpot, (float)(Math.PI));
                        spot.pivotTile = (uint)indexer;
                        ship.docking.Add(spot);
                        break;
                }
            }
            if (spot != null)
            {
                // The interior destination is the walking location of the bottom-right node of one
                // neighbour of the first tile, divided by 16. The neighbour depends on direction:
                // slot 6 for right, 4 for down, and 7 for left and up. The destination stays unset
                // when that neighbour or its node is missing.
                switch (connectDirection)
                {
                    case ConnectDirection.right:
                        ModTile cap = tiles[0];
                cap = cap.neighbors[6];
                        if (cap != null)
                            if (cap.botRight != null)
                            {
                                spot.internalDestination = cosm.walkingLocation(cap.botRight.index)/16;
                            }
                        
                        break;
                    case ConnectDirection.left:
                        ModTile capa = tiles[0];
                        capa = capa.neighbors[7];
                        if (capa != null)
                            if (capa.botRight != null)
                            {
                                spot.internalDestination = cosm.walkingLocation(capa.botRight.index) / 16;
                            }
                        break;
                    case ConnectDirection.down:
                        ModTile capb = tiles[0];
                        capb = capb.neighbors[4];
                        if (capb != null)
                            if (capb.botRight != null)
                            {
                                spot.internalDestination = cosm.walkingLocation(capb.botRight.index) / 16;
                            }
                        break;
                    case ConnectDirection.up:
                        ModTile capc = tiles[0];
                        capc = capc.neighbors[7];
                        if (capc != null)
                            if (capc.botRight != null)
                            {
                                spot.internalDestination = cosm.walkingLocation(capc.botRight.index) / 16;
                            }
                        break;
                }

                // Portal anchor: the module's pixel position plus half the bounding box. For
                // example, location 23, width 10 and a 48x32 box give (48, 32) + (24, 16) = (72,
                // 48).
                Rectangle rec = getBoundingBox(width);
                Vector2 locOffset = new Vector2(rec.Width /2, rec.Height / 2);
                int yVal = location / width;
                int xVal = location % width;
                yVal *= 16;
                xVal *= 16;
                Vector2 loca = new Vector2(xVal, yVal);
                // Each direction pushes drawLoc 48 pixels outward on its axis and grows the
                // collide rectangle by 8 pixels on every side of the art. It also fills validTiles
                // by shifting each tile index one box length across.
                switch (connectDirection)
                {
                    case ConnectDirection.right:
                        ourPortalAnim = new InsideDockSpot(ConnectDirection.right);
                        ourPortalAnim.drawLoc = loca + locOffset + new Vector2(48, 0);
                        ourPortalAnim.collideRegion = new Rectangle(
                            (int)( ourPortalAnim.drawLoc.X - ourPortalAnim.drawOrigin.X - 8),
                            (int)(ourPortalAnim.drawLoc.Y - ourPortalAnim.drawOrigin.Y - 8),
                            ourPortalAnim.artSource.Width+16,
                            ourPortalAnim.artSource.Height+16);
                        ourPortalAnim.validTiles = new uint[tiles.Length];
                        for (int i = 0; i < tiles.Length; i++)
                        {
                            // Right shifts by the box width in tiles: a width of 48 pixels is 3
                            // tiles, so tile 23 maps to 26.
                            ourPortalAnim.validTiles[i] = (uint)(tiles[i].X + (rec.Width / 16));
                        }
                        break;
                    case ConnectDirection.left:
                        ourPortalAnim = new InsideDockSpot(ConnectDirection.left);
                        ourPortalAnim.drawLoc = loca + locOffset + new Vector2(-48, 0);
                        ourPortalAnim.collideRegion = new Rectangle(
                             (int)(ourPortalAnim.drawLoc.X - ourPortalAnim.drawOrigin.X -8),
                            (int)(ourPortalAnim.drawLoc.Y - ourPortalAnim.drawOrigin.Y-8),
                             ourPortalAnim.artSource.Width + 16,
                            ourPortalAnim.artSource.Height+16);
                        ourPortalAnim.validTiles = new uint[tiles.Length];
                        for (int i = 0; i < tiles.Length; i++)
                        {
                            uint f = (uint)(rec.Width / 16);
                            // The subtraction runs only when it cannot go below zero; otherwise
                            // that entry keeps the array default of 0.
                            if(f <=tiles[i].X)
                            ourPortalAnim.validTiles[i] = (uint)tiles[i].X - f;
                        }
                        break;
                    case ConnectDirection.down:
                        ourPortalAnim = new InsideDockSpot(ConnectDirection.down);
                        ourPortalAnim.drawLoc = loca + locOffset + new Vector2(0, 48);
                        // Vertical directions use the art height as the rectangle width and the
                        // art width as its height.
                        ourPortalAnim.collideRegion = new Rectangle(
                            (int)(ourPortalAnim.drawLoc.X - ourPortalAnim.drawOrigin.X-8),
                            (int)(ourPortalAnim.drawLoc.Y - ourPortalAnim.drawOrigin.Y-8),
                            ourPortalAnim.artSource.Height+16,
                            ourPortalAnim.artSource.Width+16);
                        ourPortalAnim.validTiles = new uint[tiles.Length];
                        for (int i = 0; i < tiles.Length; i++)
                        {
                            // Down shifts by whole rows: a 32-pixel-high box in a width-10 grid
                            // adds 2 * 10 = 20.
                            ourPortalAnim.validTiles[i] = (uint)(tiles[i].X + (rec.Height / 16 * width));
                        }
                        break;
                    case ConnectDirection.up:
                        ourPortalAnim = new InsideDockSpot(ConnectDirection.up);
                        ourPortalAnim.drawLoc = loca + locOffset + new Vector2(0, -48);
                        ourPortalAnim.collideRegion = new Rectangle(
                            (int)(ourPortalAnim.drawLoc.X - ourPortalAnim.drawOrigin.X -8),
                            (int)(ourPortalAnim.drawLoc.Y - ourPortalAnim.drawOrigin.Y-8),
                            ourPortalAnim.artSource.Height+16,
                            ourPortalAnim.artSource.Width+16);
                        ourPortalAnim.validTiles = new uint[tiles.Length];
                        for (int i = 0; i < tiles.Length; i++)
                        {
                            uint f = (uint)(rec.Height / 16 * width);
                            if(f <=tiles[i].X)
                            ourPortalAnim.validTiles[i] = (uint)tiles[i].X - f;
                        }
                        break;
                }
                // The portal points back to this lock and is handed to the caller's list; no
                // portal is built when spot stayed null.
                ourPortalAnim.lockToUse = this;
                portals.Add(ourPortalAnim);
            }
        }
    }
}
