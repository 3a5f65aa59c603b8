/*
 * Holds two lingering animations. ShipConstructionAnimation builds a ship in place over time. Each
 * step it freezes the ship, turns a mass-based budget into a pixel count, and raises each
 * unfinished pixel's alpha in botD and topD to full. It publishes those changes as one pooled
 * SpriteUpdate and keeps up to droneCount repair drones flying from a source ship or station, or
 * from the ship itself. Once no unfinished pixel remains it recalls the drones, and on the
 * following step it may dock the ship to its source before detaching. SinidalBulletAnim rides a
 * bullet, spawning seven damage rings at fixed intervals while detonating nearby missiles, then
 * ends the bullet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class ShipConstructionAnimation : Animation
    {
        ulong source;

        bool fromSource;

        int count;

        Ship ship;

        bool finished = false;

        Vector2 pos;

        float rot;

        float pixelsToDo;

        List<DroneControlAnim> drones = new List<DroneControlAnim>();


        float pixelPerSecond = 60f;

        public ShipConstructionAnimation(Ship toConstruct, int droneCount, BattleSession session)
        {
            this.ship = toConstruct;
            this.count = droneCount;
            ship.findHitbox();
            // Every non-black botD pixel adds 2 to the mass. For example, 700 base mass plus 10
            // coloured pixels gives 720, which the rate below turns into 2 pixels per second.
            ulong mass = ship.checkMass();
            for (int i = 0; i < toConstruct.botD.Length; i++)
            {
                if (toConstruct.botD[i] != Color.Black) mass += 2;
            }
            // Float division keeps the fractional rate: a mass of 1000 gives about 2.78 pixels/s,
            // and masses under 360 still progress.
            pixelPerSecond = mass / 360f;
            pos = toConstruct.position;
            rot = toConstruct.rotationAngle;
            visible = true;
        }

        /// <summary>
        /// Same set-up as the constructor above, but it records sourceID so drones launch from that
        /// ship or station and the finished ship may dock to it.
        /// </summary>
        public ShipConstructionAnimation(Ship toConstruct, int droneCount, BattleSession session, ulong sourceID)
        {
            this.ship = toConstruct;
            this.count = droneCount;
            this.source = sourceID;
            this.fromSource = true;
            ship.findHitbox();
            ulong mass = ship.checkMass();
            for (int i = 0; i < toConstruct.botD.Length; i++)
            {
                if (toConstruct.botD[i] != Color.Black) mass += 2;
            }
            pixelPerSecond = mass / 360f;
            pos = toConstruct.position;
            rot = toConstruct.rotationAngle;
            visible = true;
        }

        public override void step(float elapsed, BattleSession session)
        {
            // On every step, including the final one, the ship is pinned to its starting pose and
            // kept in the dead-ship faction. Any movement or faction change made between steps is
            // therefore overwritten.
            ship.velocity = Vector2.Zero;
            ship.rotationVelocity = 0f;
            ship.position = pos;
            ship.rotationAngle = rot;
            ship.faction = CONFIG.deadShipFaction;
            ship.fadeOutTimer = -10f;

            Ship spawnship = ship;

            // The source is looked up among ships first, then stations; if it matches neither,
            // spawnship falls back to the ship under construction and drones are placed around it.
            if (fromSource && !session.allShips.TryGetValue(source, out spawnship))
            {
                foreach (Station station in session.stations)
                {
                    if (station.id == source)
                    {
                        spawnship = station;
                        break;
                    }
                }
                if (spawnship == null) spawnship = ship;
            }

            // finished is set in the step that finds no unfinished pixel, so docking and detaching
            // happen one step later.
            if (finished)
            {
                // Docking only when built from a separate source; if no dock spot is free the
                // ship is left undocked.
                if (fromSource && spawnship != ship && ship.docking.Count > 0)
                {
                    DockSpot spot = null;
                    // The first free dock spot on the source is used, and the new ship's first
                    // dock spot serves as the other pivot.
                    foreach (DockSpot ds in spawnship.docking)
                    {
                        if (ds.docked == null)
                        {
                            spot = ds;
                            break;
                        }
                    }
                    if (spot != null) spawnship.connectShips(ship, spot.pivotTile, ship.docking.First().pivotTile);
                }
                ship.constructionAnim = null;
                return;
            }

            // The fractional budget carries over between steps. At 2 pixels per second and 60
            // steps per second, each step adds about 0.033, so roughly every 30th step builds one
            // pixel.
            pixelsToDo += pixelPerSecond * elapsed;

            // Dropping destroyed or returned drones lets the count check below launch
            // replacements.
            drones.RemoveAll(r => r.destroyed || r.returned);

            if (pixelsToDo >= 1)
            {
                int pixels = (int)pixelsToDo;
                pixelsToDo -= pixels; //in case the step time is incredibly long! :P

                SpriteUpdate construction = null;

                bool done = true;

                // Pixels are scanned from the last index toward the first, so building proceeds in
                // that order.
                for (int i = ship.botD.Length - 1; i >= 0; i--)
                {
                    Color b = ship.botD[i];
                    // Fully black pixels and shield tile colours are skipped, so neither counts
                    // toward completion.
                    if (b.R + b.G + b.B > 0)
                    {
                        if (TILEBAG.isShieldTileColor(b))
                        {
                            continue;
                        }
                        Color t = ship.topD[i];
                        // A pixel is unfinished if either layer is below full alpha. After the
                        // budget runs out, the scan goes on only to learn that work remains, which
                        // keeps done false.
                        if (b.A < 255 || t.A < 255)
                        {
                            done = false;
                            if (pixels > 0)
                            {
                                pixels--;
                                if (construction == null) construction = SpriteUpdate.newPooled();
                                if (b.A < 255)
                                {
                                    // The recorded amount is the alpha still missing, for example
                                    // 255 − 55 = 200, which matches the jump to 255 made just
                                    // after.
                                    construction.add(i, false, false, (byte)(255 - b.A));
                                    ship.dataChangedB = true;
                                }
                                if (t.A < 255)
                                {
                                    construction.add(i, true, false, (byte)(255 - t.A));
                                    ship.dataChangedT = true;
                                }
                                ship.botD[i].A = 255;
                                ship.topD[i].A = 255;
                            }
                        }
                    }
                }

                if (construction != null)
                {
                    // A single update per step carries every pixel built in that step.
                    ship.publisher.publishClient(construction);
                }
                // done is true only when the whole array had nothing left to build; drones are
                // asked to return rather than being removed here.
                if (done)
                {
                    foreach (DroneControlAnim drone in drones)
                    {
                        drone.returnRequested = true;
                    }
                    finished = true;
                }
                else
                {
                    // Each building step launches at most one drone, until count drones are
                    // active.
                    if (drones.Count < count)
                    {
                        Missile attached = MISSILEBAG.createMissile(MissileType.repair_drone_t1);
                        // Drones start at a random offset within the source's bot width, or at a
                        // random valid pixel when the source is a separate ship or station.
                        attached.position = spawnship.position + RANDOM.squareVector(spawnship.bot.Width);

                        if (fromSource && spawnship != ship)
                        {
                            attached.position = spawnship.randomValidPixelSpot();
                        }

                        attached.grid = spawnship.grid;
                        attached.target = ship;
                        // ship.faction was set to the dead-ship faction at the start of this step,
                        // so the drone carries that faction.
                        attached.sourceFaction = ship.faction;
                        session.localFireShot(attached);
                        // A missile without a controller is fired but not tracked, so the next
                        // building step may launch another.
                        if (attached.controller != null)
                        {
                            DroneControlAnim dca = (DroneControlAnim)attached.controller;
                            dca.home = spawnship;
                            drones.Add(dca);
                        }
                    }
                }
            }
        }
    }

    public class SinidalBulletAnim : BulletPointAnim
    {
        public ulong source; //damage source for wave generation.

        int counter;

        const float waveSpeed = 500f;
        const float waveMaxSize = 200;

        bool buildFired;

        public SinidalBulletAnim()
        {
            visible = true;
        }

        /// <summary>
        /// Starting at −0.25 delays the first ring until 0.43 s; later rings come every 0.18 s, so
        /// the seventh arrives about 1.51 s in. Resetting the timer to 0 drops any overshoot.
        /// </summary>
        float timer = -0.25f;

        public override void step(float elapsed, BattleSession session)
        {
            if (!buildFired)
            {
                SCREEN_MANAGER.GameSounds[85].playAt(position);
                buildFired = true;
            }

            // Ring spawning stops after 7 rings; fiddleWith uses the same limit to end the bullet.
            if (counter < 7)
            {
                timer += elapsed;
                if (timer >= 0.18f)
                {
                    timer = 0f;
                    ExpandingHurtRing ring = new ExpandingHurtRing(waveMaxSize, waveMaxSize, 70);
                    ring.position = position;
                    ring.source = source;
                    session.newAnims.Enqueue(ring);

                    // Rings are queued in every session; only the visual burst and the sound are
                    // limited to the session the player is in.
                    if (session == PLAYER.currentSession)
                    {
                        PARTICLE.systems[10].addParticle(new Vector3(position, 0f),
                          0.3f, 2f, 10f, 650f, 0.16f, (byte)3, (byte)0);
                        PARTICLE.systems[10].addParticle(new Vector3(position, 0f),
                          0.5f, 4f, 10f, 750f, 0.19f, (byte)4, (byte)5);
                        SCREEN_MANAGER.GameSounds[84].playAt(position);
                    }

                    counter++;
                }
            }
        }

        /// <summary>
        /// Called with the bullet this animation rides. While rings remain, each call detonates
        /// every missile within 225 units of the bullet. After the seventh ring, it zeroes the
        /// bullet's lifespan and hides the animation.
        /// </summary>
        public override void fiddleWith(Bullet bullet, float elapsed, BattleSession session)
        {
            if (counter >= 7)
            {
                bullet.lifespan = 0f;
                visible = false;
            }
            else
            {
                foreach (Missile missile in session.allMissiles)
                {
                    float dist = Vector2.Distance(missile.position, bullet.position);
                    if (dist < 225)
                    {
                        missile.detonate();
                    }
                }
            }
        }
    }
}
