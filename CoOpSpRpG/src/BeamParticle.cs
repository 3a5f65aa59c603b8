/*
 * Simulates and draws a continuous beam weapon that must be re-armed every frame. A caller invokes
 * maintain with the muzzle, the aim point and an energy amount, then step runs the frame, and step
 * clears the spool flag so the beam stops unless maintain is called again. While firing, sweep
 * marches along the beam to find where terrain or an enemy ship stops it. doDamage periodically
 * erodes alpha from that ship's top and bottom pixel layers through a byte stamp and records each
 * change in a per-ship SpriteUpdate, which applyUpdates publishes. bid and drawAdd render light
 * and sprites from the source, end and scroll state that step leaves behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// The animation for a beam weapon.
    /// </summary>
    public class BeamParticle : Animation
    {
        //INCLUDES TERRAIN AND SHIP COLLISION

        public float energyNeeded;

        //space x offset
        //in and out beam texture heights
        //in and out offset heights for scroll effect
        private Vector2 source, destination, end;
        /// <summary>
        /// Origins for the beam strips sit at the texture's horizontal centre and top edge, so each
        /// strip extends from its draw point along the rotated axis; the emit and hit origins are
        /// texture centres.
        /// </summary>
        private Vector2 artOriginIn, artOriginOut, hitOrigin, emitOrigin;
        /// <summary>
        /// Source rectangles for the strips: Height is set each step to the beam length, and Y is
        /// shifted to scroll the texture along the beam.
        /// </summary>
        private Rectangle artScalerIn, artScalerOut;
        /// <summary>
        /// Scroll speeds, in texture pixels per second, for the inner and outer strips.
        /// </summary>
        private float inRate, outRate;
        /// <summary>
        /// Accumulators for scrolling; only whole pixels are applied, and the fractional remainder
        /// is dropped when they reset.
        /// </summary>
        private float inTimer, outTimer;
        private Color inCol, outCol, hitCol;
        /// <summary>
        /// Seconds since the last damage pulse.
        /// </summary>
        private float pulseTime;
        public Texture2D beamInner, beamOuter, beamHit, beamEmit;

        /// <summary>
        /// Energy threshold: step keeps firing only while energyNeeded is at or below this value,
        /// and adds five times this value to energyNeeded per second of firing.
        /// </summary>
        public float maintainCost;
        /// <summary>
        /// Set by maintain and cleared at the end of every step, so the beam fires only on frames
        /// where maintain ran first.
        /// </summary>
        private bool spool;

        /// <summary>
        /// Beam angle from maintain, used to rotate the strips, the emitter sprite and the damage
        /// stamp.
        /// </summary>
        private float rotationAngle;
        private float hitRot;
        /// <summary>
        /// Scale of the impact sprite; reset to partScale each firing step and enlarged by doDamage
        /// for each damaged pixel on the non-aimed path.
        /// </summary>
        private float hitScale;
        private float partScale;
        private float emitScale;

        /// <summary>
        /// Pending pixel changes per ship, collected by doDamage and then published and cleared by
        /// applyUpdates every 15 pulses or when the beam stops.
        /// </summary>
        public Dictionary<Ship, SpriteUpdate> updates; 

        public Ship origin;
        /// <summary>
        /// aimed is the enemy whose opaque pixel lies under the destination point; hit is whatever
        /// ship the sweep actually reached. Both are cleared at the start of each firing step.
        /// </summary>
        private Ship hit, aimed;
        public float range;
        /// <summary>
        /// Step length, in world units, for the sweep march.
        /// </summary>
        private const int precision = 1;

        public bool isDamage;
        /// <summary>
        /// Damage stamp of collisionWidth by collisionHeight bytes in row-major order; each byte is
        /// the alpha removed from one ship pixel before colour modifiers apply.
        /// </summary>
        public byte[] collisionData;
        public ushort collisionHeight, collisionWidth;
        /// <summary>
        /// Pulses since the updates were last published.
        /// </summary>
        private int pulseCount;

        /// <summary>
        /// Reused list of terrain objects near the beam, refilled by each sweep.
        /// </summary>
        private List<SpaceTerrain> obstructions = null;

        /// <summary>
        /// Pooled particle id spawned at the impact point; zero disables hit particles.
        /// </summary>
        private uint hitParticle;
        private float hitParticleVelocity;
        /// <summary>
        /// Horizontal scale that stretches each strip texture to the requested width; the vertical
        /// scale stays 1 because the source rectangle height already equals the beam length.
        /// </summary>
        private Vector2 wideScaleIn, wideScaleOut;
        /// <summary>
        /// Number of times drawAdd stacks the beam layers; the constructor raises it to 2 for outer
        /// widths above 35.
        /// </summary>
        private int additerations = 1;
        /// <summary>
        /// Multiplier on the 0.05-second pulse interval; a value of 2 gives one pulse every 0.1
        /// seconds.
        /// </summary>
        public float rateMod = 1f;

        private Vector2 hitGlowAtten;

        /// <summary>
        /// Settings for the ionized charge added to a ship on the non-aimed damage path; a
        /// chargeAdd of zero or less adds nothing.
        /// </summary>
        public float chargeAdd, fireChance, overload;
        public float ratio = 0.25f;

        public bool tunedPolarity;

        /// <summary>
        /// Example: inwidth 8 with a 32-pixel-wide inner texture gives wideScaleIn.X = 0.25. The
        /// source rectangles start with zero height, so the strips have no length until the first
        /// firing step measures the beam.
        /// </summary>
        public BeamParticle(Texture2D inner, Texture2D outer, Texture2D emitAnim, float emitSize, Texture2D hit, float particleSize, float inPixelsPerSec, float outPixelsPerSec, uint particle, float partVel, Color insideColor, Color outsideColor, Color hitColor, float inwidth, float outwidth, Vector2 glowAtten)
        {
            emitScale = emitSize;
            partScale = particleSize;
            this.inCol = insideColor;
            this.outCol = outsideColor;
            this.hitCol = hitColor;
            this.hitParticle = particle;
            this.hitParticleVelocity = partVel;

            this.inRate = inPixelsPerSec;
            this.outRate = outPixelsPerSec;

            beamInner = inner;
            beamOuter = outer;
            beamHit = hit;
            beamEmit = emitAnim;

            artOriginIn = new Vector2(beamInner.Width / 2, 0);
            artOriginOut = new Vector2(beamOuter.Width / 2, 0);
            emitOrigin = new Vector2(beamEmit.Width / 2, beamEmit.Height / 2);
            hitOrigin = new Vector2(beamHit.Width / 2, beamHit.Height / 2);

            artScalerIn = new Rectangle(0, 0, beamInner.Width, 0);
            artScalerOut = new Rectangle(0, 0, beamOuter.Width, 0);

            wideScaleIn = new Vector2(inwidth / beamInner.Width, 1f);
            wideScaleOut = new Vector2(outwidth / beamOuter.Width, 1f);

            this.updates = new Dictionary<Ship, SpriteUpdate>();

            this.hitGlowAtten = glowAtten;

            this.pulseTime = 0f;

            if (outwidth > 35f)
            {
                additerations++;
            }
        }

        /// <summary>
        /// Firing requires both spool and energyNeeded at or below maintainCost; otherwise pending
        /// updates are flushed and the animation hides. With maintainCost 10 and elapsed 0.1, each
        /// firing step adds 5 to energyNeeded, so maintain must supply about that much charge per
        /// frame to keep energyNeeded from climbing past the threshold.
        /// </summary>
        public override void step(float elapsed, BattleSession session)
        {
            if (spool && energyNeeded <= maintainCost)
            {
                energyNeeded += maintainCost * elapsed * 5f;
                // Clearing both targets first means a ship found last frame receives no damage
                // unless this frame's sweep finds it again.
                hit = null;
                aimed = null;

                // sweep must run before the height update because it sets end, which gives the
                // strip length.
                sweep(session);

                artScalerIn.Height = (int)Vector2.Distance(source, end);
                artScalerOut.Height = artScalerIn.Height;
                // Example: inRate 120 and elapsed 1/60 give an inTimer of 2, so the inner strip's
                // source Y moves up 2 pixels this frame.
                inTimer += elapsed * inRate;
                outTimer += elapsed * outRate;
                if (inTimer >= 1)
                {
                    artScalerIn.Y -= (int)inTimer;
                    inTimer = 0;
                }
                if (outTimer >= 1)
                {
                    artScalerOut.Y -= (int)outTimer;
                    outTimer = 0;
                }

                // hitScale restarts from partScale each firing frame; doDamage may then enlarge
                // it.
                hitScale = partScale;

                pulseTime += elapsed;

                // At most one pulse fires per step, however large elapsed is. With rateMod 1 at 60
                // steps per second, a pulse fires roughly every third step.
                if (pulseTime >= 0.05 * rateMod)
                {
                    // A new random rotation for the impact sprite on each pulse.
                    hitRot = (float)(RANDOM.NextDouble() * MathHelper.TwoPi);
                    doDamage(session);
                    pulseTime = 0f;
                    pulseCount++;
                }

                // Publishing is batched: at 0.05 s per pulse, 15 pulses gather about 0.75 s of
                // damage per message.
                if (pulseCount >= 15)
                {
                    applyUpdates();
                    pulseCount = 0;
                }
            }
            else
            {
                // Flushing here means damage from a partial batch is still published when the beam
                // stops.
                applyUpdates();

                visible = false;
            }

            spool = false;
        }



        /// <summary>
        /// Sends each ship's batch through that ship's publisher, then empties the dictionary so
        /// the next pulse starts fresh batches.
        /// </summary>
        private void applyUpdates()
        {
            foreach (Ship s in this.updates.Keys)
            {
                SpriteUpdate u = this.updates[s];
                s.publisher.publishClient(u);
            }

            this.updates.Clear();
        }

        /// <summary>
        /// Finds where the beam ends. A first pass looks for an enemy ship on the same grid whose
        /// opaque top or bottom pixel lies under the destination point. If one exists, the march
        /// tests only terrain and that ship; otherwise it tests terrain and every ship of another
        /// faction. The march starts one step past source and checks terrain before ships at each
        /// point. The first collision sets end; if nothing is hit, end stays at full range.
        /// </summary>
        private void sweep(BattleSession session)
        {
            // A 1×1 rectangle at the destination allows a cheap bounding-box test before the
            // per-pixel check.
            Rectangle single = new Rectangle((int)destination.X, (int)destination.Y, 1, 1);
            foreach (Ship s in PLAYER.currentSession.allShips.Values)
            {
                if (s.faction != origin.faction && s.grid == this.grid && s.bBox.Intersects(single)) //ship might be intersected
                {
                    // Inverting the ship transform maps the world point into sprite pixel
                    // coordinates, which are then rounded to the nearest texel.
                    Matrix inverse = Matrix.Invert(s.transform);
                    Vector2 transformed = Vector2.Transform(this.destination, inverse);
                    int xTile = (int)Math.Round(transformed.X);
                    int yTile = (int)Math.Round(transformed.Y);
                    if (0 <= xTile && xTile < s.top.Width && 0 <= yTile && yTile < s.top.Height)//reject out-of-sprite textures
                    {
                        // Both layer arrays are indexed with the top texture's width.
                        Color current = s.topD[xTile + yTile * s.top.Width];
                        if (current.A > 0)
                        {
                            aimed = s;//partic intersected
                            break;
                        }
                        current = s.botD[xTile + yTile * s.top.Width];
                        if (current.A > 0)
                        {
                            aimed = s;//partic intersected
                            break;
                        }
                    }

                }
            }

            //full circle of prec 1
            end = this.source + Vector2.Normalize(this.destination - this.source) * this.range;
            // Axis-aligned box spanning source and end, used to fetch only nearby terrain. A
            // purely horizontal or vertical beam gives the box zero width or height.
            Rectangle sector = new Rectangle((int)Math.Min(end.X, source.X), (int)Math.Min(end.Y, source.Y), (int)Math.Abs(source.X - end.X), (int)Math.Abs(source.Y - end.Y));

            if (obstructions == null)
                obstructions = new List<SpaceTerrain>();

            PLAYER.currentSession.terrain.GetItems(sector, ref obstructions);
            // Example: source (0,0), destination (3,4) and precision 1 give a step of (0.6,0.8);
            // with range 100 the loop tests 99 points.
            Vector2 step = Vector2.Normalize(this.destination - this.source) * precision;
            Vector2 cur = this.source + step;
            int pos = precision;

            if (aimed != null)
            {
                while (pos < this.range)
                {
                    foreach (SpaceTerrain terr in obstructions)
                    {
                        if (terr.testCollision(cur, session))
                        {
                            end = cur;
                            return;//set by terrain
                        }
                    }

                    // Only the aimed ship is tested on this path, so another ship crossing the
                    // beam does not stop it.
                    if (aimed.testCollision(cur, session))
                    {
                        hit = aimed;
                        end = cur;
                        return;//set by aimed object
                    }

                    cur += step;
                    pos += precision;
                }
            }
            else
            {
                while (pos < this.range)
                {
                    foreach (SpaceTerrain terr in obstructions)
                    {
                        if (terr.testCollision(cur, session))
                        {
                            end = cur;
                            return;
                        }
                    }

                    foreach (Ship s in PLAYER.currentSession.allShips.Values)
                    {
                        if (s.faction != origin.faction && s.testCollision(cur, session))
                        {
                            hit = s;
                            end = cur;
                            return;
                        }
                    }

                    cur += step;
                    pos += precision;
                }
            }
        }

        /// <summary>
        /// Applies one damage pulse to hit, if the sweep found one. When hit is the aimed ship, it
        /// walks from the beam's end toward the destination to pick the stamp centre; otherwise the
        /// stamp is centred on end. On both paths alpha is removed from the top layer first and any
        /// remainder from the bottom layer. Each change is added to that ship's pooled
        /// SpriteUpdate, and the ship's data-changed flags are set.
        /// </summary>
        private void doDamage(BattleSession session)
        {
            if (hit != null)
            {
                if (hit == aimed)
                {
                    bool found = false;

                    Vector2 normal = Vector2.Normalize(destination - end);
                    Vector2 cur = end;
                    // There is one iteration per whole unit of distance. The last iteration
                    // (maxIndex 0) snaps cur exactly onto the destination, so the walk ends on the
                    // aim point if nothing earlier qualifies.
                    int maxIndex = (int)(destination - end).Length();
                    while (maxIndex >= 0 && !found)
                    {
                        if (maxIndex == 0)
                            cur = this.destination;
                        else
                            cur += normal;
                        maxIndex--;
                        Matrix inverse = Matrix.Invert(hit.transform);
                        Vector2 transformed = Vector2.Transform(cur, inverse);
                        int xTile = (int)Math.Round(transformed.X);
                        int yTile = (int)Math.Round(transformed.Y);
                        if (0 <= xTile && xTile < hit.top.Width && 0 <= yTile && yTile < hit.top.Height)//reject out-of-sprite textures
                        {
                            int index = xTile + yTile * hit.top.Width;
                            Color curT = hit.topD[index];
                            Color curB = hit.botD[index];
                            if (curT.A > 0 || curB.A > 0)
                            {
                                // The stamp is placed at the first opaque pixel whose bottom
                                // colour matches either of two specific RGB values, or at the
                                // destination itself.
                                if (curB.R == 10 && curB.G == 116 && curB.B == 255 || curB.R == 51 && curB.G == 51 && curB.B == 51 || cur == this.destination)
                                {
                                    end = cur;
                                    found = true;
                                    // Builds a mapping from stamp coordinates to ship pixels:
                                    // centre the stamp, rotate it by the beam angle, move it to
                                    // cur, then convert to ship-local space. The halving uses
                                    // integer division, so a width of 5 shifts by 2.
                                    inverse = Matrix.CreateTranslation(new Vector3(-collisionWidth / 2, -collisionHeight / 2, 0)) *
                                            Matrix.CreateRotationZ(rotationAngle) * Matrix.CreateTranslation(new Vector3(cur, 0)) *
                                            Matrix.Invert(hit.transform);
                                    // rowShift and columnShift are the ship-pixel steps for moving
                                    // one stamp column or row; start is the stamp's first pixel.
                                    Vector2 rowShift = Vector2.TransformNormal(Vector2.UnitX, inverse); //normal
                                    Vector2 columnShift = Vector2.TransformNormal(Vector2.UnitY, inverse);
                                    Vector2 start = Vector2.Transform(Vector2.Zero, inverse);
                                    SpriteUpdate update;
                                    if (this.updates.ContainsKey(hit))
                                        update = this.updates[hit];
                                    else
                                    {
                                        update = SpriteUpdate.newPooled();
                                        this.updates[hit] = update;
                                    }
                                    int i = 0;
                                    for (int colNum = 0; colNum < collisionHeight; colNum++)
                                    {
                                        Vector2 current = start;
                                        for (int col = 0; col < collisionWidth; col++)
                                        {
                                            xTile = (int)Math.Round(current.X);
                                            yTile = (int)Math.Round(current.Y);
                                            // On this path each stamp byte is doubled, so a byte
                                            // of 50 starts as 100.
                                            int value = 2 * collisionData[i];
                                            index = xTile + yTile * hit.top.Width;
                                            if (0 <= xTile && xTile < hit.top.Width && 0 <= yTile && yTile < hit.top.Height && value > 0)
                                            {
                                                curT = hit.topD[index];
                                                curB = hit.botD[xTile + yTile * hit.bot.Width];
                                                if (curT.A + curB.A > 0)
                                                {
                                                    // Example: a byte of 50 gives 100, halved to 50,
                                                    // minus 40 leaves 10. A byte of 20 gives 40, halved
                                                    // to 20, which is not above 43, so it becomes 4.
                                                    if (curB.R == 51 && curB.B == 51 && curB.G == 51)
                                                    {
                                                        value = value / 2;
                                                        if (value > 43)
                                                        {
                                                            value -= 40;
                                                        }
                                                        else
                                                        {
                                                            value = 4;
                                                        }
                                                    }
                                                    // A second colour test quarters the value.
                                                    if (curB.R == 10 && curB.B == 116 && curB.G == 255)
                                                    {
                                                        value = value / 4;
                                                    }
                                                    // The top alpha absorbs the whole value when it can;
                                                    // value is at most curT.A here, so it fits the byte
                                                    // cast.
                                                    if (curT.A >= value)
                                                    {
                                                        byte dent = (byte)value;
                                                        curT.A -= dent;
                                                        update.add(index, true, true, dent);
                                                        hit.topD[index] = curT;
                                                    }
                                                    else
                                                    {
                                                        // Otherwise the top pixel is zeroed and the leftover
                                                        // value goes to the bottom layer; damage beyond the
                                                        // bottom's remaining alpha is dropped.
                                                        if (curT.A > 0)
                                                        {
                                                            value -= curT.A;
                                                            update.add(index, true, true, curT.A);
                                                            curT.A = 0;
                                                            hit.topD[index] = curT;
                                                        }
                                                        if (curB.A >= value)
                                                        {
                                                            byte dent = (byte)value;
                                                            curB.A -= dent;
                                                            update.add(xTile + yTile * hit.bot.Width, false, true, dent);
                                                            hit.botD[xTile + yTile * hit.bot.Width] = curB;
                                                        }
                                                        else
                                                        {
                                                            update.add(xTile + yTile * hit.bot.Width, false, true, curB.A);
                                                            curB.A = 0;
                                                            hit.botD[xTile + yTile * hit.bot.Width] = curB;
                                                        }
                                                    }
                                                }
                                            }

                                            current += rowShift;
                                            i++;
                                        }
                                        start += columnShift;
                                    }
                                    hit.dataChangedT = true;
                                    hit.dataChangedB = true;

                                    spawnHitParticles();
                                }
                            }
                        }
                    }
                    // If no pixel qualified, end is reset to full range and no damage is applied
                    // this pulse.
                    if (!found)
                    {
                        end = this.source + Vector2.Normalize(this.destination - this.source) * this.range;
                        return;//why not anyway
                    }
                }
                else
                {
                    // The same stamp mapping as on the aimed path, centred on end instead.
                    Matrix inverse = Matrix.CreateTranslation(new Vector3(-collisionWidth / 2, -collisionHeight / 2, 0)) *
                        Matrix.CreateRotationZ(rotationAngle) * Matrix.CreateTranslation(new Vector3(end, 0)) *
                        Matrix.Invert(hit.transform);
                    Vector2 rowShift = Vector2.TransformNormal(Vector2.UnitX, inverse); //normal
                    Vector2 columnShift = Vector2.TransformNormal(Vector2.UnitY, inverse);
                    Vector2 start = Vector2.Transform(Vector2.Zero, inverse);

                    if (chargeAdd > 0)
                    {
                        IonizedParticleBuildup existing = null;
                        // The loop keeps the last status of exactly this type; subclasses are not
                        // matched.
                        foreach (var eff in hit.status)
                        {
                            if (eff.GetType() == typeof(IonizedParticleBuildup))
                            {
                                existing = eff as IonizedParticleBuildup;
                            }
                        }

                        if (existing == null)
                        {
                            existing = new IonizedParticleBuildup();
                            hit.status.Add(existing);
                        }

                        // The stamp centre, converted to ship-local coordinates, becomes the
                        // charge position.
                        var cent = Vector2.Transform(new Vector2(this.collisionWidth / 2, this.collisionHeight / 2), inverse);

                        existing.addCharge(cent, this.chargeAdd, this.inCol, 0.25f, this.fireChance, this.overload);
                    }

                    SpriteUpdate update;
                    if (this.updates.ContainsKey(hit))
                        update = this.updates[hit];
                    else
                    {
                        update = SpriteUpdate.newPooled();
                        this.updates[hit] = update;
                    }
                    for (int colNum = 0; colNum < collisionHeight; colNum++)
                    {
                        Vector2 current = start;
                        for (int col = 0; col < collisionWidth; col++)
                        {
                            int xTile = (int)Math.Round(current.X);
                            int yTile = (int)Math.Round(current.Y);
                            // Here the byte is used as it is, without doubling.
                            byte value = this.collisionData[col + colNum * collisionWidth];
                            if (0 <= xTile && xTile < hit.top.Width && 0 <= yTile && yTile < hit.top.Height && value > 0)
                            {
                                Color curT = hit.topD[xTile + yTile * hit.top.Width];
                                Color curB = hit.botD[xTile + yTile * hit.bot.Width];
                                if (curT.A + curB.A > 0)
                                {
                                    // Each damaged pixel grows the impact sprite by 0.004, so a
                                    // stamp that damages 100 pixels adds 0.4.
                                    hitScale += 0.004f;
                                    // The grey match quarters the value and the second colour
                                    // halves it; byte division truncates, so a byte of 3 quartered
                                    // becomes 0.
                                    if (curB.R == 51 && curB.B == 51 && curB.G == 51)
                                    {
                                        value = (byte)(value / 4);
                                    }
                                    if (curB.R == 10 && curB.B == 116 && curB.G == 255)
                                    {
                                        value = (byte)(value / 2);
                                    }
                                    // When the top alpha cannot absorb the value, the top pixel is
                                    // emptied and the subtraction leaves a positive remainder for
                                    // the bottom layer.
                                    if (curT.A >= value)
                                    {
                                        curT.A -= value;
                                        update.add(xTile + yTile * hit.top.Width, true, true, value);
                                        hit.topD[xTile + yTile * hit.top.Width] = curT;
                                    }
                                    else
                                    {
                                        if (curT.A > 0)
                                        {
                                            value -= curT.A;
                                            update.add(xTile + yTile * hit.top.Width, true, true, curT.A);
                                            curT.A = 0;
                                            hit.topD[xTile + yTile * hit.top.Width] = curT;
                                        }
                                        if (curB.A >= value)
                                        {
                                            curB.A -= value;
                                            update.add(xTile + yTile * hit.bot.Width, false, true, value);
                                            hit.botD[xTile + yTile * hit.bot.Width] = curB;
                                        }
                                        else
                                        {
                                            update.add(xTile + yTile * hit.bot.Width, false, true, curB.A);
                                            curB.A = 0;
                                            hit.botD[xTile + yTile * hit.bot.Width] = curB;
                                        }
                                    }
                                }
                            }

                            current += rowShift;
                        }
                        start += columnShift;
                    }

                    //AGGRO!!!
                    hit.aggro(origin.faction, session);

                    hit.dataChangedT = true;
                    hit.dataChangedB = true;

                    spawnHitParticles();
                }
            }
        }

        /// <summary>
        /// Spawns the configured particle at end, pushed back toward source by hitParticleVelocity
        /// and turned to face its velocity, and queues it on the current session.
        /// </summary>
        private void spawnHitParticles()
        {
            if (hitParticle != 0)
            {
                SimplePointAnim part = ANIMBAG.getSimpleAnim(hitParticle);
                part.velocity += Vector2.Normalize(source - end) * hitParticleVelocity;
                part.position = end;
                part.rotationAngle = SCREEN_MANAGER.VectorToAngle(part.velocity);
                PLAYER.currentSession.newAnims.Enqueue(part);
            }
        }


        /// <summary>
        /// Must be called before step on every frame the beam should fire; charge is subtracted
        /// from energyNeeded.
        /// </summary>
        public void maintain(Vector2 s, Vector2 d, float charge)
        {
            // The angle is taken from the vector pointing from the destination back to the source.
            rotationAngle = SCREEN_MANAGER.VectorToAngle(s - d);
            energyNeeded -= charge;
            source = s;
            destination = d;
            spool = true;
        }

        /// <summary>
        /// Lights the muzzle, and also the impact point when the beam stops more than 8 units short
        /// of full range.
        /// </summary>
        public override void bid()
        {
            LIGHTBAG.bid(this.source, this.outCol, hitGlowAtten);
            if (Vector2.Distance(this.end, this.source) < range - 8f)
            {
                LIGHTBAG.bid(this.end, this.outCol, hitGlowAtten);
            }
        }

        /// <summary>
        /// Uses support system to draw thick, aliased, directional laser beams!
        /// </summary>
        /// <param name="batch">The spriteBatch to draw it on.</param>
        public override void drawAdd(SpriteBatch batch)
        {
            // Stacks the inner strip, outer strip and emitter sprite additerations times. The
            // impact sprite is drawn only when the beam stops more than 8 units short of range,
            // the same test bid uses.
            Vector2 gun;

            gun = source;
            for (int i = 0; i < additerations; i++)
            {
                // The source rectangle carries both the beam length (Height) and the scroll offset
                // (Y).
                batch.Draw(beamInner, gun, artScalerIn, inCol, rotationAngle, artOriginIn, wideScaleIn, SpriteEffects.None, 0);
                batch.Draw(beamOuter, gun, artScalerOut, outCol, rotationAngle, artOriginOut, wideScaleOut, SpriteEffects.None, 0);
                batch.Draw(beamEmit, source, null, inCol, rotationAngle, emitOrigin, emitScale, SpriteEffects.None, 0);

                //hit effects:
                if (Vector2.Distance(this.end, this.source) < range - 8f)
                {
                    batch.Draw(beamHit, this.end, null, hitCol, hitRot, hitOrigin, hitScale, SpriteEffects.None, 0);
                }
            }
        }
    }
}
