/*
 * Runs one sector of the single-player world each frame and keeps it joined to the eight sectors
 * around it. update steps this session fully, then steps one neighbor per frame in turn, using a
 * coarser time step and bullet and missile checks only. localUpdate moves everything in the
 * sector. Near sector edges it borrows ships from neighbors into sessionVisitors, shifted into
 * this sector's coordinates, and it hands ships that cross an edge to the world or, for the
 * player's ship, to the next session. sessionLeavers and sessionVisitors are shared by
 * localUpdate, deportVisitors and shareNeighbors.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using Microsoft.Xna.Framework.Audio;
using QuikGraph.Algorithms;
using System.Windows.Forms;

namespace CoOpSpRpG
{
    public class BattleSessionSP : BattleSession
    {
        /// <summary>
        /// Ships found in another grid during a pass. They are passed to
        /// PLAYER.currentWorld.globalPlaceShip and dropped from allShips only after the enumeration
        /// that found them, because allShips cannot change while it is enumerated; then the list is
        /// cleared.
        /// </summary>
        protected List<Ship> sessionLeavers = new List<Ship>();
        /// <summary>
        /// Ships borrowed from neighbor sessions into this session's allShips. Their positions are
        /// shifted by the neighbor's offset, so they can lie beyond ±100000. They skip the normal
        /// edge crossing in localUpdate and are wrapped back home by whole 200000 sector widths.
        /// </summary>
        protected List<Ship> sessionVisitors = new List<Ship>();
        
        /// <summary>
        /// Index, in allShips enumeration order, of the one ship given massRefresh this frame. It
        /// advances by one per localUpdate and wraps to 0 at the ship count, so with 5 ships the
        /// refreshed index runs 1, 2, 3, 4, 0, 1.
        /// </summary>
        int oneToRefresh = 0;

        /// <summary>
        /// Frame time summed since the neighbor rotation last restarted.
        /// </summary>
        float neighborUpdateAccum = 0f;
        /// <summary>
        /// Time step handed to each neighbor. Each neighbor is stepped once every eight frames, so
        /// this is the sum of the previous eight frames; it is 0 during the first rotation.
        /// </summary>
        float neighborUpdateElapsed = 0f;
        /// <summary>
        /// Slot 0 to 7 of neighbors that is stepped this frame.
        /// </summary>
        int neighCounter = 0;

        public BattleSessionSP() :
            base()
        {
        }

        /// <summary>
        /// Sets the flag that update checks and pauses the shared PROCESS_REGISTER; unpause
        /// reverses both.
        /// </summary>
        public override void pause()
        {
            paused = true;
            PROCESS_REGISTER.pause();
        }

        public override void unpause()
        {
            paused = false;
            PROCESS_REGISTER.start();
        }

        /// <summary>
        /// Runs the full simulation for this sector, then a cheap step for one neighbor.
        /// base.update still runs while paused.
        /// </summary>
        public override void update(float elapsed)
        {
            if (!paused)
            {
                localUpdate(elapsed);
                checkCollisions(elapsed);
                doCloudInteractions();
                checkDocking(elapsed);
                neighborUpdateAccum += elapsed;
                // At 60 frames per second, eight frames of 1/60 s add up to about 0.133 s, which
                // becomes the step for the next rotation.
                if (neighCounter >= 8)
                {
                    neighCounter = 0;

                    neighborUpdateElapsed = neighborUpdateAccum;
                    neighborUpdateAccum = 0f;
                }
                // A null slot is skipped but still uses up its frame, so each slot is visited once
                // every eight frames.
                if (neighbors[neighCounter] != null)
                {
                    BattleSessionSP neigh = neighbors[neighCounter] as BattleSessionSP;
                    // The neighbor's own links are cleared before it steps. shareNeighbors fills
                    // them in again if the player's ship enters that session.
                    for (int k = 0; k < 8; ++k)
                    {
                        neigh.neighbors[k] = null;
                    }

                    // A neighbor gets only the coarse step and checkCollisionsSimple. It does not
                    // get clouds, docking or the full checkCollisions.
                    neigh.localUpdate(neighborUpdateElapsed);
                    neigh.checkCollisionsSimple(neighborUpdateElapsed);
                }
                neighCounter++;
            }
            base.update(elapsed);
        }

        /// <summary>
        /// Reuses the deposits stored for this grid in oreTracker if there are any; otherwise
        /// generateOreSpawners makes new ones.
        /// </summary>
        public void initializeOre()
        {
            if (oreTracker != null)
            {
                List<DepositeBasic> deps;
                if (oreTracker.spawners.TryGetValue(grid, out deps))
                {
                    bool depleted = false;
                    foreach (var v in deps)
                    {
                        deposits.Add(v);
                        // One deposit with oreSpawned false is enough to discard every ore body in
                        // the session and queue this grid for a fresh spawn.
                        if (!v.oreSpawned)
                        {
                            depleted = true;
                        }
                    }
                    if (depleted)
                    {
                        foreach (var v in ore)
                        {
                            // Ore bodies are also keyed in allShips, so they are removed there
                            // before the ore list is emptied.
                            allShips.Remove(v.id);
                        }
                        ore.Clear();
                        oreTracker.oreSpawnEvent.Enqueue(grid);
                    }
                }
                else
                {
                    generateOreSpawners();
                }
            }
        }

        /// <summary>
        /// Returns every borrowed ship to its real sector. Each while loop moves the ship one
        /// sector width per step until it lies within ±100000; for example, X = 350000 in grid X 2
        /// takes two steps to reach X = -50000 in grid X 4. Docked ships take the parent's new
        /// grid. Visitors that end up in this grid stay in allShips as local ships, and
        /// sessionVisitors is emptied either way.
        /// </summary>
        public void deportVisitors()
        {
            foreach (var v in sessionVisitors)
            {
                while (v.position.X > 100000f)
                {
                    v.grid.X++;
                    v.position.X -= 200000f;
                    foreach (var d in v.docked)
                    {
                        d.grid = v.grid;
                    }
                }
                while (v.position.Y > 100000f)
                {
                    v.grid.Y++;
                    v.position.Y -= 200000f;
                    foreach (var d in v.docked)
                    {
                        d.grid = v.grid;
                    }
                }
                while (v.position.X < -100000f)
                {
                    v.grid.X--;
                    v.position.X += 200000f;
                    foreach (var d in v.docked)
                    {
                        d.grid = v.grid;
                    }
                }
                while (v.position.Y < -100000f)
                {
                    v.grid.Y--;
                    v.position.Y += 200000f;
                    foreach (var d in v.docked)
                    {
                        d.grid = v.grid;
                    }
                }
                if (v.grid != grid)
                {
                    sessionLeavers.Add(v);
                }
            }
            foreach (var v in sessionLeavers)
            {
                // globalPlaceShip receives the ship with its grid and position already restored to
                // its home sector.
                PLAYER.currentWorld.globalPlaceShip(v);
                allShips.Remove(v.id);
            }
            sessionLeavers.Clear();

            sessionVisitors.Clear();
        }

        /// <summary>
        /// Runs one frame for this sector, in this order: deposits, shards, cargo, stations,
        /// corpses, interdictors and gates, visitor return, borrowing from neighbors, ships,
        /// animations, leavers, AI, then newly created shards. Each list that loses items mid-pass
        /// either loses one per frame followed by a break, or collects them in a side list that is
        /// removed after the loop.
        /// </summary>
        public void localUpdate(float elapsed)
        {
            foreach (var v in deposits)
            {
                v.Update(elapsed, this);
            }

            foreach (var v in shards)
            {
                v.update(elapsed);
            }

            // Removes at most one fully faded shard per frame; the break ends the enumeration once
            // the list has changed.
            foreach (var v in shards)
            {
                if (v.fadeOut == 0)
                {
                    shards.Remove(v);
                    break;
                }
            }

            // Above 1000 shards, insignificant ones are culled. If more than 500 remain, the
            // static Shard.sigsize is raised, and that value is shared by every session.
            if (shards.Count > 1000)
            {
                shards.RemoveAll(isInsignificant);
                if (shards.Count > 500)
                {
                    Shard.sigsize++;
                }
            }

            // A cargo pod whose update returns true is removed, at most one per frame.
            foreach (var v in cargo)
            {
                if (v.update(elapsed))
                {
                    cargo.Remove(v);
                    break;
                }
            }
            
            foreach (var v in stations)
            {
                v.mandatoryUpdate(elapsed, this);
                // Stations other than the player's ship and the current game's home base eject
                // parked derelicts.
                if (v != PLAYER.currentShip)
                {
                    if (PLAYER.currentGame == null || v.id != PLAYER.currentGame.homeBaseId)
                    {
                        if (v.docked.Count > 0)
                        {
                            foreach (var vv in v.docked)
                            {
                                // At most one dead-faction ship is ejected per station per frame.
                                // It must not be the player's ship or the team's owned ship, must
                                // have nothing docked to it, and a team must exist.
                                if (vv != PLAYER.currentShip && vv.faction == CONFIG.deadShipFaction && PLAYER.currentTeam != null && vv.id != PLAYER.currentTeam.ownedShip && vv.docked.Count == 0)
                                {
                                    vv.performUndock(this);
                                    // Equal positions are skipped because normalizing a zero
                                    // vector gives NaN. Otherwise the ship is pushed straight away
                                    // at 80 units of speed and given a random spin between -1.5
                                    // and 1.5.
                                    if (v.position != vv.position)
                                    {
                                        vv.velocity += Vector2.Normalize(vv.position - v.position) * 80f;
                                        vv.rotationVelocity += (float)((RANDOM.NextDouble() * 3.0) - 1.5);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            Crew newc;
            // newcorpses is a concurrent queue filled elsewhere. It is drained here into corpses,
            // skipping any already present.
            while (newcorpses.TryDequeue(out newc))
            {
                if (!corpses.Contains(newc))
                {
                    corpses.Add(newc);
                }
            }
            foreach (var v in corpses)
            {
                v.updateExternal(elapsed);
            }

            // The first dead corpse found is removed this frame; a non-player corpse leaves a
            // biomass cargo pod where it was.
            foreach (var v in corpses)
            {
                if (v.state == CrewState.dead)
                {
                    if (!v.isPlayer)
                    {
                        CargoPod c = new CargoPod(new InventoryItem(InventoryItemType.biomass), v.position);
                        cargo.Add(c);
                    }
                    corpses.Remove(v);
                    break;
                }
            }

            // interdict and ra stay zero unless an interdictor is chosen, and the ship loop uses
            // them only when one exists.
            Vector2 interdict = new Vector2();
            float ra = 0f;
            // Interdictors and gates are handled only in the session the player is in.
            if (this == PLAYER.currentSession)
            {
                // One interdictor is tested per frame, in turn. Its X and Y are the centre and its
                // Z the radius inside which ship boosts are ended below. With three interdictors,
                // each is checked every third frame.
                interdictStepper++;
                if (interdictStepper >= interdictors.Count)
                {
                    interdictStepper = 0;
                }
                if (interdictors.Count > 0)
                {
                    interdict = new Vector2(interdictors[interdictStepper].X, interdictors[interdictStepper].Y);
                    ra = interdictors[interdictStepper].Z;

                    if (this == PLAYER.currentSession)
                    {
                        interdictTimer += elapsed;
                        // Every 3 seconds each interdictor is marked with a particle of size 4
                        // times its radius.
                        if (interdictTimer >= 3f)
                        {
                            interdictTimer = 0f;
                            foreach (var v in interdictors)
                            {
                                PARTICLE.systems[10].addParticle(new Vector3(v.X, v.Y, 0f), 0.38f, 0.3f, 0f, 4f * v.Z, 1f, 4, 4);
                            }
                        }
                    }
                }

                // nearWarp is cleared every frame and set again only while the player's ship is
                // within 500 units of a gate.
                PLAYER.nearWarp = null;
                if (dbGateExists)
                {
                    if (PLAYER.currentShip != null && Vector2.Distance(dbGateSpot, PLAYER.currentShip.position) < 500f)
                    {
                        PLAYER.nearWarp = "gate_active";
                    }
                }
                else
                {
                    if (gateName != null && PLAYER.currentShip != null && Vector2.Distance(gateSpot, PLAYER.currentShip.position) < 500f)
                    {
                        PLAYER.nearWarp = gateName;
                        // Reaching an active gate stores it through CHARACTER_DATA and sets
                        // dbGateExists. Later frames then test dbGateSpot instead of gateName.
                        if (gateName.Contains("_active"))
                        {
                            CHARACTER_DATA.storeGate(grid, gateSpot, 1);
                            dbGateExists = true;
                            dbGateSpot = gateSpot;
                        }
                    }
                }
            }

            oneToRefresh++;
            if (oneToRefresh >= allShips.Values.Count)
            {
                oneToRefresh = 0;
            }

            int count = 0;
            // At most one visitor per frame that has drifted back inside ±99999 is dropped from
            // sessionVisitors and stays as a local ship. Visitors more than 10000 units from the
            // player are wrapped back home. With no player ship, none are wrapped.
            foreach (var v in sessionVisitors)
            {
                if (Math.Abs(v.position.X) < 99999f && Math.Abs(v.position.Y) < 99999f){
                    sessionVisitors.Remove(v);
                    break;
                }
                if(PLAYER.currentShip != null && Vector2.Distance(v.position, PLAYER.currentShip.position) > 10000f){
                    while (v.position.X > 100000f)
                    {
                        v.grid.X++;
                        v.position.X -= 200000f;
                        foreach (var d in v.docked)
                        {
                            d.grid = v.grid;
                        }
                    }
                    while (v.position.Y > 100000f)
                    {
                        v.grid.Y++;
                        v.position.Y -= 200000f;
                        foreach (var d in v.docked)
                        {
                            d.grid = v.grid;
                        }
                    }
                    while (v.position.X < -100000f)
                    {
                        v.grid.X--;
                        v.position.X += 200000f;
                        foreach (var d in v.docked)
                        {
                            d.grid = v.grid;
                        }
                    }
                    while (v.position.Y < -100000f)
                    {
                        v.grid.Y--;
                        v.position.Y += 200000f;
                        foreach (var d in v.docked)
                        {
                            d.grid = v.grid;
                        }
                    }
                    if (v.grid != grid)
                    {
                        sessionLeavers.Add(v);
                    }
                }
            }
            // Leavers are removed from sessionVisitors here, after the loop, so the enumeration
            // above is not disturbed.
            foreach (var v in sessionLeavers)
            {
                sessionVisitors.Remove(v);
                PLAYER.currentWorld.globalPlaceShip(v);
                allShips.Remove(v.id);
            }
            sessionLeavers.Clear();
            

            // Borrowing runs only for the player's session, when CONFIG.openMP is off and the
            // player has a ship. For each neighbor whose collision area meets the view, the view
            // and the player's position are moved into that neighbor's coordinates by subtracting
            // its offset. Ships there that are in view and within 10000 units move into this
            // session, with the offset added to their positions. With an offset of (200000, 0), a
            // ship at X = -95000 there appears at X = 105000 here.
            if (this == PLAYER.currentSession && !CONFIG.openMP && PLAYER.currentShip != null)
            {
                for (int j = 0; j < neighborCollides.Length; ++j)
                {
                    if (PLAYER.viewableArea.Intersects(neighborCollides[j]))
                    {
                        if (neighbors[j] != null)
                        {
                            BattleSession neigh = neighbors[j];
                            Rectangle target = new Rectangle(PLAYER.viewableArea.X, PLAYER.viewableArea.Y, PLAYER.viewableArea.Width, PLAYER.viewableArea.Height);
                            target.X -= (int)neighborOffsets[j].X;
                            target.Y -= (int)neighborOffsets[j].Y;
                            Vector2 playerPos = PLAYER.currentShip.position;
                            playerPos -= neighborOffsets[j];
                            bool doMiss = false;
                            bool deAniming = false;
                            foreach (var v in neigh.allShips.Values)
                            {
                                if (v.bBox.Intersects(target) && Vector2.Distance(playerPos, v.position) < 10000f)
                                {
                                    deAniming = true;
                                    sessionVisitors.Add(v);
                                    allShips[v.id] = v;
                                    v.position += neighborOffsets[j];
                                    v.grid = grid;
                                    v.findHitbox();

                                    // Missiles aimed at a borrowed ship come along with it,
                                    // together with their controller animation.
                                    foreach (var m in neigh.allMissiles)
                                    {
                                        if (m.target == v)
                                        {
                                            allMissiles.Add(m);
                                            if (m.controller != null)
                                            {
                                                animations.Add((Animation)(m.controller));
                                            }
                                            doMiss = true;
                                        }
                                    }
                                }
                            }
                            // Every current visitor id is removed from the neighbor, including ids
                            // borrowed on earlier frames.
                            if (deAniming)
                            {
                                foreach (var v in sessionVisitors)
                                {
                                    neigh.allShips.Remove(v.id);
                                }
                            }

                            // All of this session's missiles are removed from the neighbor's
                            // lists, not only the ones just taken.
                            if (doMiss)
                            {
                                foreach (var vm in allMissiles)
                                {
                                    neigh.allMissiles.Remove(vm);
                                    neigh.animations.Remove((Animation)vm.controller);
                                }
                            }
                        }
                    }
                }
            }

            // Each ship is updated, collided with terrain unless boostStage is 3 or more, and has
            // its boost ended inside the chosen interdictor's radius. Ships marked removeThis are
            // despawned after the loop.
            foreach (var v in allShips.Values)
            {
                if (count == oneToRefresh)
                {
                    v.massRefresh = true;
                }
                count++;

                v.mandatoryUpdate(elapsed, this);
                if (v.boostStage < 3)
                {
                    // rocks is a reused list that the terrain query fills for the ship's bounding
                    // box.
                    terrain.GetItems(v.bBox, ref rocks);
                    foreach (var r in rocks)
                    {
                        r.doCollision(v);
                    }
                }
                if (this == PLAYER.currentSession && interdictors.Count > 0 && Vector2.Distance(interdict, v.position) < ra)
                {
                    v.endBoost();
                }

                if (v.removeThis)
                {
                    sessionGarbage.Add(v);
                }
                else if(!sessionVisitors.Contains(v))
                {
                    // A local ship past an edge moves one grid step and is placed just inside the
                    // opposite edge; for example, X = 100010 in grid X 5 becomes X = -99999 in
                    // grid X 6. This is one step per axis per frame. Visitors are skipped, since
                    // their coordinates lie outside the edges by design.
                    if (v.position.X > 100000f)
                    {
                        v.grid.X++;
                        v.position.X = -99999f;
                        foreach (var d in v.docked)
                        {
                            d.grid = v.grid;
                        }
                    }
                    if (v.position.Y > 100000f)
                    {
                        v.grid.Y++;
                        v.position.Y = -99999f;
                        foreach (var d in v.docked)
                        {
                            d.grid = v.grid;
                        }
                    }
                    if (v.position.X < -100000f)
                    {
                        v.grid.X--;
                        v.position.X = 99999f;
                        foreach (var d in v.docked)
                        {
                            d.grid = v.grid;
                        }
                    }
                    if (v.position.Y < -100000f)
                    {
                        v.grid.Y--;
                        v.position.Y = 99999f;
                        foreach (var d in v.docked)
                        {
                            d.grid = v.grid;
                        }
                    }
                    if (v == PLAYER.currentShip)
                    {
                        // The player's ship changes session only while the avatar exists and is
                        // not dead. The ship is removed here, added to its new grid's session as a
                        // fly-in, and that session gets this one's links through shareNeighbors.
                        // Visitors are sent home before nearby objects are handed over.
                        if (v.grid != grid && PLAYER.avatar != null && PLAYER.avatar.state != CrewState.dead)
                        {
                            allShips.Remove(v.id);
                            PLAYER.currentSession = PLAYER.currentWorld.getSession(v.grid);
                            PLAYER.currentSession.addLocalShip(v, SessionEntry.flyin);
                            shareNeighbors(PLAYER.currentSession);
                            deportVisitors();
                            // For an adjacent sector, pos2 is that sector's entry in
                            // neighborOffsets. If the new session is not among the neighbors, pos2
                            // stays zero.
                            if (Math.Abs(v.grid.X - grid.X) < 2 && Math.Abs(v.grid.Y - grid.Y) < 2)
                            {
                                Vector2 pos2 = Vector2.Zero;
                                for (int j = 0; j < neighbors.Length; ++j)
                                {
                                    if (neighbors[j] == PLAYER.currentSession)
                                    {
                                        pos2 = neighborOffsets[j];
                                        break;
                                    }
                                }
                                // The player's position in the new sector plus pos2 gives its
                                // position in this sector's coordinates. That point picks which
                                // in-view ships within 10000 units are handed over.
                                Vector2 other = PLAYER.currentShip.position;
                                other += pos2;
                                BattleSessionSP other2 = PLAYER.currentSession as BattleSessionSP;
                                foreach (var v2 in allShips.Values)
                                {
                                    if (v2 != v && v2.bBox.Intersects(PLAYER.viewableArea) && Vector2.Distance(other, v2.position) < 10000f)
                                    {
                                        sessionVisitors.Remove(v2);
                                        other2.allShips[v2.id] = v2;
                                        v2.position -= pos2;
                                        // A handed-over ship that is still outside ±100000 after
                                        // the shift becomes a visitor of the new session.
                                        if (Math.Abs(v2.position.X) > 100000f || Math.Abs(v2.position.Y) > 100000f)
                                        {
                                            other2.sessionVisitors.Add(v2);
                                        }
                                        v2.grid = other2.grid;
                                        v2.findHitbox();
                                    }
                                }
                                // After the loop, everything now in the new session, including the
                                // moved ships, is taken out of this session's allShips.
                                foreach (var k in PLAYER.currentSession.allShips.Keys)
                                {
                                    allShips.Remove(k);
                                }
                                // Bullets in view are shifted into the new sector and their
                                // animations move with them. Their keys are removed from this
                                // session afterwards.
                                foreach (var k in allBullets.Keys)
                                {
                                    Bullet b = allBullets[k];
                                    if (b.bBox.Intersects(PLAYER.viewableArea))
                                    {
                                        b.position -= pos2;
                                        PLAYER.currentSession.allBullets[k] = b;
                                        if (b.anim != null)
                                        {
                                            PLAYER.currentSession.animations.Add((Animation)b.anim);
                                            animations.Remove((Animation)b.anim);
                                        }
                                    }
                                }
                                foreach (var k in PLAYER.currentSession.allBullets.Keys)
                                {
                                    allBullets.Remove(k);
                                }
                                // A missile with no target moves if it belongs to the player's
                                // faction; a targeted one moves if its target is now in the new
                                // grid. Each moved missile is shifted, re-fired in the new
                                // session, and its controller and trail animations are dropped
                                // here.
                                foreach (var vm in allMissiles)
                                {
                                    if (vm.target == null)
                                    {
                                        if (vm.sourceFaction == v.faction)
                                        {
                                            vm.grid = other2.grid;
                                            other2.allMissiles.Add(vm);
                                            vm.position -= pos2;
                                            vm.fire(other2);
                                            missileRemove.Add(vm);
                                        }
                                    }
                                    else if (vm.target.grid == other2.grid)
                                    {
                                        vm.grid = other2.grid;
                                        other2.allMissiles.Add(vm);
                                        vm.position -= pos2;
                                        vm.fire(other2);
                                        missileRemove.Add(vm);
                                    }
                                }
                                foreach (var vm in missileRemove)
                                {
                                    allMissiles.Remove(vm);
                                    animations.Remove((Animation)vm.controller);
                                    animations.Remove((Animation)vm.trail);
                                }
                                missileRemove.Clear();
                            }
                            // The break is needed because allShips changed during this
                            // enumeration, so the remaining ships are not updated this frame.
                            EVENTS.reportChangeSector(grid, v.grid);
                            break;
                        }
                    }
                    else if (v.grid != grid)
                    {
                        // Other ships that changed grid are placed in the world after the loop.
                        sessionLeavers.Add(v);
                    }
                }
            }
            // Despawning waits until the ship loop has ended.
            foreach (var v in sessionGarbage)
            {
                despawnShip(v);
            }
            sessionGarbage.Clear();

            while (newAnims.Count > 0)
            {
                animations.Add(newAnims.Dequeue());
            }
            // With debugAnimations set, exceptions from an animation step propagate. Otherwise an
            // exception ends the stepping of the remaining animations for this frame and is
            // discarded.
            if (CONFIG.debugAnimations)
            {
                foreach (var v in animations)
                {
                    v.step(elapsed, this);
                    if (!v.visible)
                    {
                        particleTrash.Add(v);
                    }
                }
            }
            else
            {
                try
                {
                    foreach (var v in animations)
                    {
                        v.step(elapsed, this);
                        if (!v.visible)
                        {
                            particleTrash.Add(v);
                        }
                    }
                }
                catch { }
            }
            // Animations that became invisible are removed after enumeration.
            foreach (var v in particleTrash)
            {
                animations.Remove(v);
            }

            particleTrash.Clear();

            foreach (var v in sessionLeavers)
            {
                PLAYER.currentWorld.globalPlaceShip(v);
                allShips.Remove(v.id);
            }
            sessionLeavers.Clear();
            ai.stepAI(elapsed);


            // Shards created during the frame are added as ships only now, after every enumeration
            // of allShips has ended.
            while (shardsCreated.Count > 0)
            {
                Ship o = shardsCreated.Dequeue();
                allShips[o.id] = o;
            }

        }

        /// <summary>
        /// Reduced hit testing used when stepping a neighbor: bullets against ships, then missiles
        /// against their target or any enemy ship.
        /// </summary>
        public void checkCollisionsSimple(float elapsed)
        {
            foreach (var v in myBullets)
            {
                if (v.update(elapsed, this))
                {
                    myRemove.Add(v);
                    v.clearAnim(false);
                }
                else
                {
                    // A bullet that moved 10 units or less is tested by bounding-box overlap. A
                    // longer move is sampled along the path, so fast bullets cannot skip past a
                    // ship.
                    float dist = Vector2.Distance(v.position, v.lastPos);
                    if (dist <= 10f)
                    {
                        foreach (var w in allShips.Values)
                        {
                            if (w.faction != v.sourceFaction && w.bBox.Intersects(v.bBox))
                            {
                                Vector2 hit;
                                if (w.doCollision(v, out hit, this))
                                {
                                    myRemove.Add(v);
                                    v.clearAnim(hit, true);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // count is the move length divided by 10, rounded down. A 35-unit move
                        // gives count 3, so three 1-by-1 samples are taken about 11.67 units
                        // apart, the last at the bullet's current position.
                        int count = (int)(dist / 10f);
                        Vector2 steps = (v.position - v.lastPos) / count;
                        Rectangle midTarget = new Rectangle(0, 0, 1, 1);
                        Vector2 movePos = v.lastPos;
                        bool keepLooking = true;
                        for (int j = 0; keepLooking && j < count; ++j)
                        {
                            movePos += steps;
                            midTarget.X = (int)movePos.X;
                            midTarget.Y = (int)movePos.Y;

                            foreach (var w in allShips.Values)
                            {
                                if (w.faction != v.sourceFaction && w.bBox.Intersects(midTarget))
                                {
                                    // The first enemy ship whose box contains a sample ends the
                                    // search, even if doCollision reports no hit.
                                    keepLooking = false;
                                    Vector2 hit;
                                    if (w.doCollision(v, out hit, this))
                                    {
                                        myRemove.Add(v);
                                        v.clearAnim(hit, true);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            foreach (var v in allMissiles)
            {
                if(v.update(elapsed, this))
                {
                    missileRemove.Add(v);
                }
            }
            foreach (var v in missileRemove)
            {
                v.finalize();
                allMissiles.Remove(v);
            }
            missileRemove.Clear();

            // Spent bullets are returned to BULLETBAG.storage for reuse.
            foreach (var v in myRemove)
            {
                myBullets.Remove(v);
                BULLETBAG.storage.Enqueue(v);
            }
            myRemove.Clear();

            // Only missiles without a controller are tested here. A targeted missile is tested
            // against its target alone, chosen by exact runtime type, so a subclass of Ship or
            // SpaceTerrain matches neither branch. An untargeted missile hits the first
            // overlapping ship of another faction.
            foreach (var v in allMissiles)
            {
                if (v.controller == null)
                {
                    if (v.target != null)
                    {
                        if (v.bBox.Intersects(v.target.bBox))
                        {
                            if (v.target.GetType() == typeof(Ship))
                            {
                                if ((v.target as Ship).missileCollision(v, this))
                                {
                                    missileRemove.Add(v);
                                }
                            }
                            else if(v.target.GetType() == typeof(SpaceTerrain))
                            {
                                if ((v.target as SpaceTerrain).testCollision(v, this))
                                {
                                    missileRemove.Add(v);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var w in allShips.Values)
                        {
                            if (v.bBox.Intersects(w.bBox) && v.sourceFaction != w.faction)
                            {
                                if (w.missileCollision(v, this))
                                {
                                    missileRemove.Add(v);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            foreach (var v in missileRemove)
            {
                v.finalize();
                allMissiles.Remove(v);
            }
            missileRemove.Clear();
        }

        /// <summary>
        /// Visitors are sent back to their home sectors before the base shutdown.
        /// </summary>
        public override void shutDown()
        {
            deportVisitors();
            base.shutDown();
        }

        void extractShip(Ship s)
        {
            allShips.Remove(s.id);
        }
        

        /// <summary>
        /// Copies this session's links into the session the player moved to. Slots are laid out 0 1
        /// 2 / 3 · 4 / 5 6 7 around the sector, with 1 at grid Y - 1 and 3 at grid X - 1. Only
        /// links that are also adjacent to the new session are copied. A straight move fills five
        /// slots and a diagonal move three; the other slots keep their earlier values.
        /// </summary>
        void shareNeighbors(BattleSession session)
        {
            if (this.grid.X == session.grid.X)
            {
                if (this.grid.Y == session.grid.Y - 1)
                {
                    // Moving down one row: this session becomes slot 1, and its slots 3, 4, 5 and
                    // 7 become the new slots 0, 2, 3 and 4.
                    session.neighbors[0] = this.neighbors[3];
                    session.neighbors[1] = this;
                    session.neighbors[2] = this.neighbors[4];

                    session.neighbors[3] = this.neighbors[5];
                    session.neighbors[4] = this.neighbors[7];
                }
                if (this.grid.Y == session.grid.Y + 1)
                {
                    session.neighbors[3] = this.neighbors[0];
                    session.neighbors[4] = this.neighbors[2];

                    session.neighbors[5] = this.neighbors[3];
                    session.neighbors[6] = this;
                    session.neighbors[7] = this.neighbors[4];
                }
            }
            if (session.grid.X - 1 == this.grid.X)
            {
                if (session.grid.Y - 1 == this.grid.Y)
                {
                    // Diagonal move down and right: this session becomes the new slot 0, next to
                    // its own slots 4 and 6.
                    session.neighbors[0] = this;
                    session.neighbors[1] = this.neighbors[4];

                    session.neighbors[3] = this.neighbors[6];
                }
                if (session.grid.Y == this.grid.Y)
                {
                    // Move one column right: this session becomes slot 3, and its upper and lower
                    // rows shift one column left.
                    session.neighbors[0] = this.neighbors[1];
                    session.neighbors[1] = this.neighbors[2];

                    session.neighbors[3] = this;


                    session.neighbors[5] = this.neighbors[6];
                    session.neighbors[6] = this.neighbors[7];
                }
                if (session.grid.Y + 1 == this.grid.Y)
                {
                    session.neighbors[3] = this.neighbors[1];

                    session.neighbors[5] = this;
                    session.neighbors[6] = this.neighbors[4];
                }
            }
            if (session.grid.X + 1 == this.grid.X)
            {
                if (session.grid.Y - 1 == this.grid.Y)
                {
                    session.neighbors[1] = this.neighbors[3];
                    session.neighbors[2] = this;

                    session.neighbors[4] = this.neighbors[6];
                }
                if (session.grid.Y == this.grid.Y)
                {
                    session.neighbors[1] = this.neighbors[0];
                    session.neighbors[2] = this.neighbors[1];

                    session.neighbors[4] = this;

                    session.neighbors[6] = this.neighbors[5];
                    session.neighbors[7] = this.neighbors[6];
                }
                if (session.grid.Y + 1 == this.grid.Y)
                {
                    session.neighbors[4] = this.neighbors[1];

                    session.neighbors[7] = this;
                    session.neighbors[6] = this.neighbors[3];
                }
            }
            // Wraps visitors by 200000 per step, one full sector width. The leavers found are then
            // thrown away.
            foreach (var v in sessionVisitors)
            {
                while (v.position.X > 100000f)
                {
                    v.grid.X++;
                    v.position.X -= 200000f;
                    foreach (var d in v.docked)
                    {
                        d.grid = v.grid;
                    }
                }
                while (v.position.Y > 100000f)
                {
                    v.grid.Y++;
                    v.position.Y -= 200000f;
                    foreach (var d in v.docked)
                    {
                        d.grid = v.grid;
                    }
                }
                while (v.position.X < -100000f)
                {
                    v.grid.X--;
                    v.position.X += 200000f;
                    foreach (var d in v.docked)
                    {
                        d.grid = v.grid;
                    }
                }
                while (v.position.Y < -100000f)
                {
                    v.grid.Y--;
                    v.position.Y += 200000f;
                    foreach (var d in v.docked)
                    {
                        d.grid = v.grid;
                    }
                }
                if (v.grid != grid)
                {
                    sessionLeavers.Add(v);
                }
            }
            sessionLeavers.Clear();
        }

    }
}
