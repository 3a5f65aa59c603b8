/*
 * Defines a ship-derived body that has a per-pixel collision mask, plus a plain data holder for
 * drawn stellar objects. The constructors pass art to the base Ship and store the mask.
 * mandatoryUpdate runs the per-frame tick: pending docks, status effects, consoles, emitters,
 * teardown and draining of publisher queues. Bullets are tested pixel by pixel against the mask
 * through the two bodies' transforms. collide lazily builds cached world-space boxes for 32x32
 * mask tiles on its first call, then erases overlapping pixels from a ship, publishes the erased
 * pixels and pushes the ship away.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public class Station : Ship
    {
        /// <summary>
        /// Row-major mask, one flag per art pixel, where true means solid; a null mask makes
        /// testCollision report no hits.
        /// </summary>
        public bool[] collisionData;
        /// <summary>
        /// World-space boxes of mask tiles that hold any solid pixel; collide builds them on first
        /// use and reuses them afterwards.
        /// </summary>
        public TerrainChunk[] chunks;
        /// <summary>
        /// Distance limit used by testProximity; none of the constructors set it.
        /// </summary>
        public float radius;
        /// <summary>
        /// Each constructor forwards its art to the matching base constructor, stores the collision
        /// mask and switches docking on.
        /// </summary>
        public Station(Texture2D topArt, Texture2D botArt, Texture2D bumpMap, Texture2D specMap, Texture2D emitMap, bool[] collision)
            : base(topArt, botArt, bumpMap, specMap, emitMap)
        {
            collisionData = collision;
            dockingActive = true;
        }

        public Station(Color[] topArt, Color[] botArt, Texture2D bumpMap, Texture2D specMap, Texture2D emitMap, int nwidth, int nheight, bool[] collision)
            : base(topArt, botArt, bumpMap, specMap, emitMap, nwidth, nheight)
        {
            collisionData = collision;
            dockingActive = true;
        }

        public Station(Color[] topArt, Color[] botArt, Color[] emitArt, Color[] specArt, Color[] bumpArt, int nwidth, int nheight, bool[] collision)
            : base(topArt, botArt, emitArt, specArt, bumpArt, nwidth, nheight)
        {
            collisionData = collision;
            dockingActive = true;
        }

        public Station(Color[] topArt, Color[] botArt, Color[] emitArt, Color[] specArt, Color[] bumpArt, int nwidth, int nheight, bool[] collision, bool noArt)
            : base(topArt, botArt, emitArt, specArt, bumpArt, nwidth, nheight, noArt)
        {
            collisionData = collision;
            dockingActive = true;
        }

        /// <summary>
        /// The finalizer calls Dispose(false), so only cleanup that does not touch other managed
        /// objects runs here.
        /// </summary>
        ~Station()
        {
            Dispose(false);
        }

        public override void mandatoryUpdate(float elapsed, BattleSession session)
        {
            animateVisibility(elapsed);
            if (docksToPerform != null)
            {
                if (docksToPerform.Count == 0)
                {
                    docksToPerform = null;
                }
                else
                {
                    // At most one pending dock is performed per frame: the loop breaks right after
                    // Remove, because removing during foreach would invalidate the enumerator.
                    // Entries whose partner is not in allShips stay queued and are retried.
                    foreach (DockStatus doc in docksToPerform)
                    {
                        if (session.allShips.ContainsKey(doc.partner))
                        {
                            Ship partner = session.allShips[doc.partner];
                            // Skips ships that are already attached either way, but still drops
                            // their entry.
                            if (!docked.Contains(partner) && partner != dockedAt)
                            {
                                connectShips(partner, doc.myTile, doc.theirTile);
                            }
                            docksToPerform.Remove(doc);
                            break;
                        }
                    }
                }
            }
            StatusEffect s = null;
            // Queued effects join the active list only when OnEffectAdded accepts them.
            while (newEffects.TryDequeue(out s))
            {
                if (s.OnEffectAdded(this))
                {
                    status.Add(s);
                }
            }
            if (opticalCloak > 0)
            {
                // The cloak fades at half a unit per second, so a value of 1.0 reaches 0 after two
                // seconds.
                opticalCloak -= elapsed * 0.5f;
                if (opticalCloak < 0)
                {
                    opticalCloak = 0;
                }
            }
            updateFloatyText();
            UpdateBubble();
            // Status effects do not tick in BattleSessionSC sessions; expired effects are
            // collected first and removed after the loop, because the list cannot change while it
            // is being enumerated.
            if (session.GetType() != typeof(BattleSessionSC))
            {
                foreach (StatusEffect se in status)
                {
                    if (se.update(this, session, elapsed))
                    {
                        droppedStatus.Add(se);
                    }
                }
            }
            foreach (StatusEffect s1 in droppedStatus)
            {
                status.Remove(s1);
            }
            droppedStatus.Clear();
            parseUpdates(session);
            // performDock runs every frame while the flag is set, including the frame on which the
            // timer passes 0.5 s and clears it.
            if (wantAutoRedock)
            {
                redockTimer += elapsed;
                if (redockTimer > 0.5)
                {
                    wantAutoRedock = false;
                }
                performDock(false, session);
            }
            if (visualEffectActive)
            {
                visualEffectTimer += elapsed;
            }
            if (consoles != null)
            {
                // Movement inputs are reset before updateMovement, so consoles cannot make the
                // station thrust or strafe.
                wantGoFast = false;
                goFast = false;
                desiredStrafingDir = Vector2.Zero;
                updateMovement(elapsed, session);
                foreach (Console c in consoles.Values)
                {
                    c.update(elapsed, session);
                }
            }
            findHitbox();
            audioEmitter.Position = new Vector3(position, 0);
            // Particle timers advance only when this station is in the player's current session.
            if (particleEmitters != null && session == PLAYER.currentSession)
            {
                for (int i = 0; i < particleEmitters.Length; i+=1)
                {
                    particleEmitterTimers[i] += elapsed;
                }
                ANIMBAG.emitParticles(this);
            }
            if (boardable != null)
            {
                boardWatchCounter += elapsed;
                // Boarding access lapses after six seconds. Exceptions from disposing the mask are
                // swallowed, and when one occurs the field is not nulled.
                if (boardWatchCounter >= 6)
                {
                    boardable = null;
                    try
                    {
                        boardingMask.Dispose();
                        boardingMask = null;
                    }
                    catch { }
                }
            }
            updateCargo(elapsed, session);
            floatCrew(session);
            updateAudio();
            if (turrets != null)
            {
                foreach (Turret t in turrets)
                {
                    if (t != null)
                    {
                        t.findTranslation();
                    }
                }
            }
            if (launchers != null)
            {
                foreach (LaunchPoint lp in launchers)
                {
                    lp.findTranslation();
                }
            }
            if (emitters != null)
            {
                // The loop assumes emitters has eight slots; empty slots are skipped.
                for (int i = 0; i < 8; i+=1)
                {
                    if (emitters[i] != null)
                    {
                        foreach (EmitPoint e in emitters[i])
                        {
                            e.parseEnergy();
                        }
                    }
                }
            }
            // Teardown runs once per request: the flag is cleared first, then docking is reset,
            // animations, consoles, docks and status are cleared, and the microcosm is marked dead
            // and released.
            if (cleanThisUp)
            {
                cleanThisUp = false;
                _toggleDocking(true);
                clearAnims();
                disconnectConsoles();
                sanitizeDocks();
                status.Clear();
                if (cosm != null)
                {
                    cosm.alive = false;
                    cosm = null;
                }
            }
            stepAnims(elapsed, session);
            if (CONFIG.rendering)
            {
                updateIcon(elapsed);
            }
            // Without a microcosm nothing consumes the publisher queues, so they are drained here:
            // sprite updates go back to their pool and the other messages are discarded, which
            // keeps the queues from growing.
            if (cosm == null)
            {
                if (data != null)
                {
                    data.ticks += elapsed;
                }
                if (publisher != null)
                {
                    SpriteUpdate s1;
                    while (publisher.toMicroCosm.TryDequeue(out s1))
                    {
                        s1.recycle();
                    }
                    ExplosionMessage em;
                    while (publisher.explosionToMicroCosm.TryDequeue(out em)) { }
                    uint p;
                    while (publisher.fireRemovedToMicroCosm.TryDequeue(out p)) { }
                    while (publisher.fireToMicroCosm.TryDequeue(out p)) { }
                }
            }
        }

        public override void updateFloatyText()
        {
            string nextText;
            // The whole queue is drained each call. Text appears only when the player's ship is on
            // the same grid and within 5000 units, and it is placed at a random offset inside a
            // square scaled by a quarter of the width. Otherwise the text is lost.
            while (floatyText.TryDequeue(out nextText))
            {
                if (PLAYER.currentShip != null && grid == PLAYER.currentSession.grid && Vector2.Distance(position, PLAYER.currentShip.position) <= 5000)
                {
                    FloatyText.present(nextText, position + RANDOM.squareVector(Width / 4));
                }
            }
        }

        public override bool doCollision(Bullet bullet, out Vector2 collideSpot, BattleSession session)
        {
            // The reported hit point is the bullet's own position, not the solid pixel it struck.
            collideSpot = bullet.position;
            return testCollision(bullet, session);
        }

        public override bool missileCollision(Missile bullet, BattleSession session)
        {
            // Missiles never register a hit on a station.
            return false;
        }

        public bool testProximity(Vector2 spot)
        {
            // A 1x1 rectangle gives a cheap bounding-box rejection before the distance check
            // against radius.
            Rectangle mark = new Rectangle((int)spot.X, (int)spot.Y, 1, 1);
            if (bBox.Intersects(mark))
            {
                if (Vector2.Distance(spot, position) < radius)
                {
                    return true;
                }
            }
            return false;
        }

        public override void _toggleDocking(bool act)
        {
            // Activates docking and every dock spot whatever value act has.
            dockingActive = true;
            foreach (DockSpot ds in docking)
            {
                ds.active = true;
            }
        }

        public override bool testCollision(Bullet bullet, BattleSession session)
        {
            if (collisionData == null)
            {
                return false;
            }
            if (bullet.bBox.Intersects(bBox))
            {
                // The bullet's world transform times the inverse of the station transform maps the
                // bullet's art origin into station pixel space. For example, a local point of
                // (10.4, 3.6) rounds to (10, 4), giving index 10 + 4 * top.Width.
                Matrix towardus = bullet.getTransform(bullet.position) * Matrix.Invert(transform);
                Vector2 local = Vector2.Transform(bullet.artOrigin, towardus);
                int lX = (int)Math.Round(local.X);
                int lY = (int)Math.Round(local.Y);
                if (0 <= lX && lX < Width && 0 <= lY && lY < Height)
                {
                    int index = lX + lY * top.Width;
                    if (collisionData[index])
                    {
                        if (bullet.effect != WeaponEffectType.none)
                        {
                            // The weapon effect is applied with the struck pixel index before the
                            // hit is reported.
                            WEAPON_EFFECT.apply(bullet.effect, bullet, this, index, session);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        private void buildChunks()
        {
            List<TerrainChunk> chs = new List<TerrainChunk>();
            // Integer division drops partial edge tiles: a width of 100 gives three columns
            // covering 96 pixels, and the remaining pixels never get a chunk.
            int widthChunks = bot.Width / 32;
            int heightChunks = bot.Height / 32;
            TerrainChunk tch = new TerrainChunk() { };
            for (int row = 0; row < heightChunks; row+=1)
            {
                for (int col = 0; col < widthChunks; col+=1)
                {
                    tch.startIndex = row * 32 * bot.Width + col * 32;
                    // The box starts with height 0, and the height doubles as a found flag that is
                    // set to 32 at the tile's first solid pixel.
                    tch.bBox = new Rectangle(col * 32, row * 32, 32, 0);
                    for (int cy = 0; cy < 32; cy+=1)
                    {
                        for (int cx = 0; cx < 32; cx+=1)
                        {
                            int i = row * 32 * bot.Width + col * 32 + cy * bot.Width + cx;
                            // Reading past the mask ends the scan of the current row.
                            if (i >= collisionData.Length)
                            {
                                break;
                            }
                            if (collisionData[i])
                            {
                                tch.bBox.Height = 32;
                                break;
                            }
                        }
                        // One solid pixel is enough to keep a tile, so the scan stops there and
                        // the flag is reset for the next tile.
                        if (tch.bBox.Height == 32)
                        {
                            chs.Add(tch);
                            tch.bBox.Height = 0;
                            break;
                        }
                    }
                }
            }
            chunks = chs.ToArray();
            // Local tile boxes become axis-aligned world boxes using the position and rotation at
            // build time. Later moves do not update them.
            Matrix trans = Matrix.CreateTranslation(new Vector3(-artOrigin, 0)) * Matrix.CreateRotationZ(rotationAngle) * Matrix.CreateTranslation(new Vector3(position, 0));
            for (int i = 0; i < chunks.Length; i+=1)
            {
                chunks[i].bBox = calculateBoundingRectangle(chunks[i].bBox, trans);
            }
        }

        public void collide(Ship ship)
        {
            SpriteUpdate su = null;
            int cost = 0;
            if (chunks == null)
            {
                buildChunks();
            }
            for (int i = 0; i < chunks.Length; i+=1)
            {
                if (ship.bBox.Intersects(chunks[i].bBox))
                {
                    // The station transform times the inverse of the ship transform maps station
                    // pixels into ship-local pixel coordinates.
                    Matrix towardUs = transform * Matrix.Invert(ship.transform);
                    for (int cy = 0; cy < 32; cy+=1)
                    {
                        for (int cx = 0; cx < 32; cx+=1)
                        {
                            int index = chunks[i].startIndex + cx + cy * top.Width;
                            if (collisionData[index])
                            {
                                // The tile's row and column come back from startIndex, and the
                                // pixel offset within the tile is added to them.
                                int px = cx + chunks[i].startIndex % Width;
                                int py = cy + chunks[i].startIndex / Width;
                                Vector2 shipSpot = Vector2.Transform(new Vector2(px, py), towardUs);
                                px = (int)Math.Round(shipSpot.X);
                                py = (int)Math.Round(shipSpot.Y);
                                if (0 <= px && px < ship.Width && 0 <= py && py < ship.Height)
                                {
                                    int shipIndex = px + py * ship.Width;
                                    if (ship.topD[shipIndex].A > 0)
                                    {
                                        if (su == null)
                                        {
                                            su = SpriteUpdate.newPooled();
                                        }
                                        // Each overlapped ship pixel is recorded with its previous
                                        // alpha in one pooled update, its alpha is added to cost,
                                        // and then it is erased and its layer flagged as changed.
                                        // The top and bottom layers are handled separately.
                                        su.add(shipIndex, true, true, ship.topD[shipIndex].A);
                                        cost += ship.topD[shipIndex].A;
                                        ship.topD[shipIndex].A = 0;
                                        ship.dataChangedT = true;
                                    }
                                    if (ship.botD[shipIndex].A > 0)
                                    {
                                        if (su == null)
                                        {
                                            su = SpriteUpdate.newPooled();
                                        }
                                        su.add(shipIndex, false, true, ship.botD[shipIndex].A);
                                        cost += ship.botD[shipIndex].A;
                                        ship.botD[shipIndex].A = 0;
                                        ship.dataChangedB = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The push points from the station's centre toward the ship, and it is applied only
            // when at least one pixel was erased.
            Vector2 direction = Vector2.Normalize(ship.position - position);
            if (su != null)
            {
                ship.publisher.publishClient(su);
                if (ship.cosm != null)
                {
                    // The impulse is cost times 20 divided by mass. For example, one fully opaque
                    // pixel gives 255 * 20 = 5100, and a mass of 100 gives a push of 51 units.
                    cost *= 20;
                    Vector2 impulse = direction * cost / ship.cosm.mass;
                    ship.velocity += impulse;
                    // When the push roughly follows the current motion (dot product above 0.2) and
                    // speed exceeds 50, the ship is given a spin and its speed is capped at 50.
                    if (Vector2.Dot(Vector2.Normalize(impulse), Vector2.Normalize(ship.velocity)) > 0.2 && ship.velocity.Length() > 50)
                    {
                        ship.rotationVelocity = -Vector2.Dot(Vector2.Normalize(impulse), Vector2.Normalize(ship.velocity)) * 0.4f;
                        ship.velocity = Vector2.Normalize(ship.velocity) * 50f;
                    }
                }
                else
                {
                    // Ships without a microcosm gain one unit of speed per fully opaque pixel
                    // erased.
                    ship.velocity += direction * (float)cost / 255f;
                }
            }
        }
    }

    /// <summary>
    /// Holds the texture, placement, scale, rotation, tint and a star flag for one drawn object. It
    /// has no behaviour of its own.
    /// </summary>
    public class StellarObject
    {
        public Texture2D type;
        public Vector2 position;
        public Vector2 origin;
        public float scale;
        public float rotation;
        public Color color;
        public bool star;

        public StellarObject()
        {
        }
    }
}
