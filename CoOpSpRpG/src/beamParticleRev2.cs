/*
 * Simulates and draws a continuous beam weapon whose stats, colour and damage pattern come from a
 * mix of fire types. Each frame the owner calls maintain to aim the beam and pay energy, then
 * step. step charges the beam, then sweeps a ray for the first terrain or enemy ship, and on a
 * fixed pulse carves alpha out of that ship's pixel layers. Pixel changes are kept per ship in
 * pooled SpriteUpdate objects and published every ten pulses or when the beam stops. bid and
 * drawAdd then show the state that step left behind.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public class BeamParticleRev2 : Animation
    {
        /// <summary>
        /// The public stats are derived once in the constructor from the fire-type mix and read
        /// elsewhere. Only some are used inside this class, for example chargeAdd, fireChance and
        /// energyNuked feed ionization and zaps, and massAdded feeds the slow effect.
        /// </summary>
        public float chargeAdd = 0;
        public float fireChance = 0;
        public float energyNuked = 0;
        public float chargeDuration = 0;
        public float massAdded = 0;
        public float zapChance = 0;
        public float explodeChance = 0;
        public float efficiencyStacking = 0;
        public float explodeSlow = 0;
        /// <summary>
        /// end is where the beam actually stops. It starts at full range from source and is moved
        /// closer by sweep when terrain or a ship blocks the ray.
        /// </summary>
        private Vector2 source, destination, end;
        private Vector2 artOriginIn, artOriginOut;
        private Vector2 hitOrigin;
        private Vector2 emitOrigin;
        /// <summary>
        /// Source rectangles whose Height is set to the beam length each frame and whose Y is
        /// scrolled, so the beam texture moves along the beam.
        /// </summary>
        private Rectangle artScalerIn, artScalerOut;
        private float inRate, outRate;

        private float inTimer = 0;
        private float outTimer = 0;

        private Color inCol, outCol;
        private Color hitCol;

        /// <summary>
        /// Energy owed. maintain subtracts supplied charge and step adds cost while firing; the
        /// beam fires only while this stays at or below maintainCost.
        /// </summary>
        public float energyNeeded = 0;
        private float chargeTimer = 0;

        private float pulseTime = 0;

        public float maintainCost = 0;

        /// <summary>
        /// Counts slow-effect applications while hitting, capped at 10. Each count cuts the energy
        /// cost by efficiencyStacking.
        /// </summary>
        private float costReductionCounter = 0;

        /// <summary>
        /// Incremented to 2 in the constructor, so drawAdd draws every sprite twice.
        /// </summary>
        private int additerations = 1;

        /// <summary>
        /// Set by maintain and cleared at the end of every step, so the beam stays on only if
        /// maintain is called before each step.
        /// </summary>
        private bool spool = false;

        private float rotationAngle = 0;
        private float hitRot = 0;
        private float hitScale = 0;
        private float partScale = 0;

        public Texture2D beamInner, beamOuter, beamHit, beamEmit;
        /// <summary>
        /// Pending pixel edits per hit ship, built up over pulses and flushed by applyUpdates.
        /// </summary>
        public Dictionary<Ship, SpriteUpdate> updates;

        public Ship origin;
        private Ship hit;

        public float range = 0;
        private const int precision = 1; //One value per pixel.

        private ProceduralDamageMap map;
        private int pulseCount = 0;

        public float rateMod = 1;

        private List<SpaceTerrain> obstructions;

        private uint hitParticle;
        private float hitParticleVelocity;

        private Vector2 wideScaleIn, wideScaleOut;

        private Vector2 hitGlowAtten;

        /// <summary>
        /// The list must be non-empty, because power and colour are averaged by dividing by
        /// types.Count. Types not handled by the switch add nothing but still count in those
        /// averages.
        /// </summary>
        public BeamParticleRev2(List<FireType> types)
        {
            // Per-type strength falls off as 1/log2(count) when more than one type is mixed. With
            // 2 types each gives 1, with 4 types 0.5 each, and with 3 types about 0.63 each. A
            // single type gives 1.
            float strength = types.Count;
            if(strength > 1)
            {
                strength = 1.0f / (float)Math.Log(strength, 2);
            }
            // Colours are averaged in XYZ space and converted back to RGB, so for example red plus
            // yellow yields a blended beam colour.
            Vector3 redCol = ToolBox.RGBtoXYZ(new Vector3(1, 0, 0));
            Vector3 blueCol = ToolBox.RGBtoXYZ(new Vector3(0,1,1));
            Vector3 yellowCol = ToolBox.RGBtoXYZ(new Vector3(1, 1, 0));
            Vector3 index = Vector3.Zero;
            float redStrength = 0, yellowStrength = 0, blueStrength = 0;
            float regularPower = 0;
            float damage = 0;
            maintainCost = 0;
            range = 0;
            chargeDuration = 1;
            foreach(FireType type in types)
            {
                switch (type)
                {
                    case FireType.big_red:
                        {
                            redStrength += strength;
                            regularPower += 8;
                            index += redCol;
                            break;
                        }
                    case FireType.laser:
                        {
                            yellowStrength += strength;
                            regularPower += 3;
                            index += yellowCol;
                            break;
                        }
                    case FireType.cyan_beam:
                        {
                            blueStrength += strength;
                            regularPower += 5;
                            index += blueCol;
                            break;
                        }
                }
            }
            // Average of the per-type base powers. For big_red plus laser this is (8+3)/2 = 5.5,
            // which rounds to 6 for the damage map, and partScale becomes 1.2*5.5/8 = 0.825.
            regularPower /= types.Count;
            damage += 3 * blueStrength;
            damage += 5 * yellowStrength;
            damage += 8 * redStrength;
            
            maintainCost += 3 * blueStrength;
            maintainCost += 5 * yellowStrength;
            maintainCost += 7 * redStrength;

            range += 500 * blueStrength;
            range += 600 * yellowStrength;
            range += 450 * redStrength;
            

            chargeDuration += 0.2f * blueStrength;
            chargeDuration += 0.3f * yellowStrength;
            chargeDuration += 0.5f * redStrength;

            massAdded = blueStrength * 2000;
            zapChance = 0.1f * yellowStrength;

            efficiencyStacking = 0.01f * (yellowStrength + blueStrength);
            explodeChance = 0.15f * redStrength;

            chargeAdd = redStrength + blueStrength + yellowStrength;

            map = new ProceduralDamageMap((int)Math.Round(regularPower), damage * 100);
            partScale = 1.2f * (regularPower / 8);
            fireChance = 0.15f * redStrength;
            energyNuked = 10 * blueStrength;
            explodeSlow = blueStrength;

            inCol = new Color(255, 255, 255, 255);
            outCol = new Color(255, 255, 255, 255);
            hitCol = new Color(255, 255, 255, 255);
            index /= types.Count;
            inCol = new Color(ToolBox.XYZtoRGB(index));
            outCol = inCol;
            hitCol = inCol;

            hitParticle = 14;
            hitParticleVelocity = 90;

            inRate = 120;
            outRate = 30;

            beamInner = SCREEN_MANAGER.GameArt[64];
            beamOuter = SCREEN_MANAGER.GameArt[65];
            beamHit = SCREEN_MANAGER.AnimSheets[6];
            beamEmit = SCREEN_MANAGER.AnimSheets[6];
            artOriginIn = new Vector2(beamInner.Width / 2f, 0);
            artOriginOut = new Vector2(beamOuter.Width / 2f, 0);
            emitOrigin = new Vector2(beamEmit.Width / 2f, beamEmit.Height / 2f);
            hitOrigin = new Vector2(beamHit.Width / 2f, beamHit.Height / 2f);

            artScalerIn = new Rectangle(0, 0, beamInner.Width, 0);
            artScalerOut = new Rectangle(0, 0, beamOuter.Width, 0);

            // Horizontal scales that squeeze the inner texture to 7 pixels wide and the outer one
            // to 14, whatever the textures' actual widths.
            wideScaleIn = new Vector2(7f/beamInner.Width, 1);
            wideScaleOut = new Vector2(14f/beamOuter.Width, 1);

            updates = new Dictionary<Ship, SpriteUpdate>();

            hitGlowAtten = new Vector2(1.6f, 50);

            pulseTime = 0;
            additerations++;
        }

        /// <summary>
        /// The charging branch resets costReductionCounter, so the cost discount is only kept while
        /// the beam keeps firing. Losing the spool or owing too much energy resets all progress and
        /// hides the beam.
        /// </summary>
        public override void step(float elapsed, BattleSession session)
        {

            if (spool && energyNeeded <= maintainCost)
            {
                if(chargeTimer >= chargeDuration)
                {
                    // Example: with efficiencyStacking 0.02 and the counter at its cap of 10,
                    // minus is 0.8, so the beam costs 80% of maintainCost per second.
                    float minus = 1.0f - (costReductionCounter * efficiencyStacking);
                    energyNeeded += maintainCost * elapsed * minus;
                    // hit is cleared before sweep so that a beam blocked only by terrain, or
                    // hitting nothing, does no ship damage this frame.
                    hit = null;
                    sweep(session);
                    artScalerIn.Height = (int)Vector2.Distance(source, end);
                    artScalerOut.Height = artScalerIn.Height;
                    // Scroll amounts build up as fractions until they reach a whole pixel; then
                    // the integer part moves the source rectangle and the remainder is dropped. At
                    // 60 fps the inner texture moves 2 pixels per frame, and the outer one moves 1
                    // pixel every other frame.
                    inTimer += (elapsed * inRate);
                    outTimer += (elapsed * outRate);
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
                    hitScale = partScale;
                    pulseTime += elapsed;
                    // A damage pulse every 0.05*rateMod seconds; at rateMod 1 that gives 20 pulses
                    // per second and a flush every 0.5 s.
                    if (pulseTime >= 0.050 * rateMod)
                    {
                        hitRot = (float)(RANDOM.NextDouble() * (float)Math.PI * 2);
                        doDamage(session);
                        pulseTime = 0;
                        pulseCount++;
                    }
                    // The slow effect is only applied if the ship found by this frame's sweep is
                    // still hit at the tenth pulse, and the discount counter grows only when
                    // massAdded is non-zero.
                    if (pulseCount >= 10)
                    {
                        applyUpdates();
                        pulseCount = 0;
                        if(hit != null)
                        {
                            if (massAdded > 0)
                            {
                                hit.status.Add(new GravitonSlowEffect(massAdded, 5));
                                if (costReductionCounter < 10)
                                    costReductionCounter++;
                            }
                        }
                    }
                }
                else
                {
                    chargeTimer += elapsed;
                    costReductionCounter = 0;
                }
            }
            else
            {
                costReductionCounter = 0;
                pulseCount = 0;
                chargeTimer = 0;
                // Pending edits are flushed here too, so damage from a partial batch of pulses
                // still reaches clients when the beam stops.
                applyUpdates();
                visible = false;
            }
            spool = false;
        }

        /// <summary>
        /// Publishes each ship's accumulated SpriteUpdate to that ship's publisher, then clears the
        /// dictionary so the next pulses start new batches.
        /// </summary>
        private void applyUpdates()
        {
            foreach (Ship target in updates.Keys)
            {
                SpriteUpdate updateObj = updates[target];
                target.publisher.publishClient(updateObj);
            }
            updates.Clear();
        }

        /// <summary>
        /// Marches from source toward destination one pixel at a time, up to range. At each point
        /// terrain is tested before ships, so terrain blocks the ray even when a ship overlaps it.
        /// Only ships of a different faction from origin count. The first blocking point becomes
        /// end; if nothing blocks, end stays at full range.
        /// </summary>
        private void sweep(BattleSession session)
        {
            end = source + (Vector2.Normalize(destination - source) * range);
            // Bounding box of the full-length ray, used to fetch only nearby terrain.
            Rectangle collectFrom = new Rectangle((int)Math.Min(end.X, source.X), 
                (int)Math.Min(end.Y, source.Y), 
                (int)Math.Abs(source.X - end.X), 
                (int)Math.Abs(source.Y - end.Y));
            if (obstructions == null)
            {
                // The list is created once and reused across frames for the terrain query.
                obstructions = new List<SpaceTerrain>();
            }
            PLAYER.currentSession.terrain.GetItems(collectFrom, ref obstructions);
            Vector2 scope = Vector2.Normalize(destination - source) * precision;
            Vector2 ower = source + scope;
            for (float i = precision; i < range; i += precision)
            {
                foreach(SpaceTerrain trr in obstructions)
                {
                    if (trr.testCollision(ower, session))
                    {
                        end = ower;
                        return;
                    }
                }
                foreach (Ship target in (PLAYER.currentSession.allShips.Values))
                {
                    if (target.faction != origin.faction && target.testCollision(ower, session))
                    {
                        hit = target;
                        end = ower;
                        return;
                    }
                }
                ower += scope;
            }
        }

        private void doDamage(BattleSession session)
        {
            if (hit != null)
            {
                // Builds a transform from damage-map cell coordinates into the hit ship's local
                // pixel space. The map is centred on its middle, rotated to the beam angle, placed
                // at end, then brought into ship space through the inverse of the ship's
                // transform.
                Matrix cast = Matrix.CreateTranslation(new Vector3(-map.width / 2, -map.width / 2, 0f)) 
                    * Matrix.CreateRotationZ(rotationAngle) 
                    * Matrix.CreateTranslation(new Vector3(end, 0)) 
                    * Matrix.Invert(hit.transform);
                // Per-cell steps in ship pixel space for one map column and one map row; refugeRaw
                // is where map cell (0,0) lands.
                Vector2 xScope = Vector2.TransformNormal(Vector2.UnitX, cast);
                Vector2 yScope = Vector2.TransformNormal(Vector2.UnitY, cast);
                Vector2 refugeRaw = Vector2.Transform(Vector2.Zero, cast);
                SpriteUpdate updateObj;

                if(chargeAdd > 0)
                {
                    IonizedParticleBuildup ionizationStatus = null;
                    // Reuses an existing buildup effect of exactly this type, or adds a new one,
                    // so charge stacks on a single effect per ship.
                    foreach (StatusEffect test in hit.status)
                    {
                        if (test.GetType() == typeof(IonizedParticleBuildup))
                        {
                            ionizationStatus = test as IonizedParticleBuildup;
                        }
                    }
                    if (ionizationStatus == null)
                    {
                        ionizationStatus = new IonizedParticleBuildup();
                        hit.status.Add(ionizationStatus);
                    }
                    // Charge is placed at the centre of the damage map, expressed in ship space.
                    // energyNuked is passed negated.
                    Vector2 chargePos = Vector2.Transform(new Vector2(map.width / 2, map.width / 2), cast);
                    ionizationStatus.addCharge(chargePos, chargeAdd, inCol, 
                        0.25f, fireChance, -energyNuked);
                }

                // All pulses until the next flush write into the same pooled update for this ship.
                if (updates.ContainsKey(hit))
                {
                    updateObj = updates[hit];
                }
                else
                {
                    updateObj = SpriteUpdate.newPooled();
                    updates[hit] = updateObj;
                }
                // Zap: removes 200 to 249 alpha from one random valid pixel, in the top or bottom
                // layer with equal odds. Alpha is clamped at zero, and the update records only the
                // amount actually removed.
                if (zapChance > 0 && RANDOM.chance(zapChance))
                {
                    Matrix revRotate = Matrix.CreateRotationZ(hit.rotationAngle);
                    int idx = hit.randomValidPixel();
                    byte pwr = (byte)(200 + RANDOM.Next(50));
                    if(RANDOM.Next(2) == 0)
                    {
                        if(hit.topD[idx].A > pwr)
                        {
                            hit.topD[idx].A -= pwr;
                            updateObj.add(idx, true, true, pwr);
                        }
                        else
                        {
                            updateObj.add(idx, true, true, hit.topD[idx].A);
                            hit.topD[idx].A = 0;
                        }
                        hit.dataChangedT = true;
                    }
                    else
                    {
                        if(hit.botD[idx].A > pwr)
                        {
                            hit.botD[idx].A -= pwr;
                            updateObj.add(idx, false, true, pwr);
                        }
                        else
                        {
                            updateObj.add(idx, false, true, hit.botD[idx].A);
                            hit.botD[idx].A = 0;
                        }
                        hit.dataChangedB = true;
                    }
                    // Turns the pixel index back into x and y, makes it relative to the ship's art
                    // origin, rotates it by the ship's angle and adds its position. This gives the
                    // world point for the second bolt, which runs from the impact point to the
                    // zapped pixel.
                    Vector2 lightEnd = Vector2.Transform(new Vector2(idx % hit.Width, idx / hit.Width) - hit.artOrigin, revRotate) + hit.position;
                    PARTICLE.ligSystems[0].CreateBolt(new Vector3(source, 0), new Vector3(end, 0), 20, hitCol);
                    PARTICLE.ligSystems[0].CreateBolt(new Vector3(end, 0), new Vector3(lightEnd, 0), 20, hitCol);
                    // Only a positive energyNuked queues energy for the firing ship, and only if
                    // it has a cosm.
                    if (energyNuked > 0) //Negative means don't add.
                    {
                        if (origin.cosm != null)
                        {
                            origin.cosm.energyChanges.Enqueue(energyNuked);
                        }
                    }
                }
                // Walks every map cell: i picks the row by stepping yScope and k the column by
                // stepping xScope. Cells that land outside the ship's bitmap or have zero damage
                // are skipped.
                for (int i = 0; i < map.width; i++)
                {
                    Vector2 cur = refugeRaw;
                    for (int k = 0; k < map.width; k++)
                    {
                        int xr = (int)Math.Round(cur.X);
                        int yr = (int)Math.Round(cur.Y);
                        uint curDamage = map.getDamage(k, i);
                        if (0 <= xr && xr < hit.Width && 0 <= yr && yr < hit.Height
                            && curDamage > 0)
                        {
                            Color grassCol = hit.topD[xr + (yr * hit.Width)];
                            Color dirtCol = hit.botD[xr + (yr * hit.Width)];
                            if (grassCol.A + dirtCol.A > 0)
                            {
                                // The impact sprite grows by 0.004 for each damaged cell that
                                // still had material, so bigger contact areas give a larger hit
                                // flash.
                                hitScale += 0.004f;
                                // Bottom-layer pixels of these two exact colours take a quarter
                                // and half damage, and the reduction applies to the top layer as
                                // well.
                                if (dirtCol.R == 51 && dirtCol.B == 51 && dirtCol.G == 51)
                                    curDamage /= 4;
                                if (dirtCol.R == 10 && dirtCol.B == 116 && dirtCol.G == 255)
                                    curDamage /= 2;
                                // Top layer absorbs damage first, and only the overflow reaches
                                // the bottom layer. Example: damage 150 with top alpha 100 clears
                                // the top and takes 50 from the bottom. If the bottom alpha is
                                // only 30, it is cleared and the remaining 20 is lost.
                                if (grassCol.A >= curDamage)
                                {
                                    grassCol.A -= (byte)(curDamage);
                                    updateObj.add(xr + (yr * hit.Width), true, true, (byte)(curDamage));
                                    hit.topD[xr + (yr * hit.Width)] = grassCol;
                                }
                                else
                                {
                                    if (grassCol.A > 0)
                                    {
                                        curDamage -= grassCol.A;
                                        updateObj.add(xr + (yr * hit.Width), true, true, grassCol.A);
                                        grassCol.A = 0;
                                        hit.topD[xr + (yr * hit.Width)] = grassCol;
                                    }
                                    if (dirtCol.A >= curDamage)
                                    {
                                        dirtCol.A -= (byte)(curDamage);
                                        updateObj.add(xr + (yr * hit.Width), false, true, (byte)(curDamage));
                                        hit.botD[xr + (yr * hit.Width)] = dirtCol;
                                    }
                                    else
                                    {
                                        updateObj.add(xr + (yr * hit.Width), false, true, dirtCol.A);
                                        dirtCol.A = 0;
                                        hit.botD[xr + (yr * hit.Width)] = dirtCol;
                                    }
                                }
                            }
                        }
                        cur += xScope;
                    }
                    refugeRaw += yScope;
                }
                // After the pixel pass the ship is aggroed toward the firing faction and both
                // layers are marked changed, whether or not any pixel was altered.
                hit.aggro(origin.faction, session);
                hit.dataChangedT = true;
                hit.dataChangedB = true;
                spawnHitParticles();
            }
        }

        /// <summary>
        /// Queues one impact particle at end, pushed back toward source at hitParticleVelocity and
        /// rotated to face its velocity. A hitParticle id of 0 turns this off.
        /// </summary>
        private void spawnHitParticles()
        {
            if(hitParticle != 0)
            {
                SimplePointAnim pointie = ANIMBAG.getSimpleAnim(hitParticle);
                pointie.velocity = pointie.velocity + (Vector2.Normalize(source - end) * hitParticleVelocity);
                pointie.position = end;
                pointie.rotationAngle = SCREEN_MANAGER.VectorToAngle(pointie.velocity);
                PLAYER.currentSession.newAnims.Enqueue(pointie);
            }
        }

        /// <summary>
        /// Called each frame before step: aims the beam, pays charge against energyNeeded and arms
        /// spool for that step only. The angle is taken from the vector pointing from the target
        /// back to the source.
        /// </summary>
        public void maintain(Vector2 s, Vector2 d, float charge)
        {
            rotationAngle = SCREEN_MANAGER.VectorToAngle((s - d));
            energyNeeded -= charge;
            source = s;
            destination = d;
            spool = true;
        }

        /// <summary>
        /// A light at the source always, and one at the end only when the beam stopped more than 8
        /// units short of full range, meaning something blocked it.
        /// </summary>
        public override void bid()
        {
            LIGHTBAG.bid(source, outCol, hitGlowAtten);
            if (Vector2.Distance(end, source) < range - 8)
            {
                LIGHTBAG.bid(end, outCol, hitGlowAtten);
            }
        }

        public override void drawAdd(SpriteBatch batch)
        {
            //Apparently there's a spritebatch bug that doesn't draw this thing
            //with different scale values for X and Y Correctly, so we force it
            //through multiple drawings.
            Vector2 pos = source;
            // The beam body and impact sprite are drawn only once charging is complete. The
            // emitter glow at the source is drawn during charging too, at partScale.
            for (int i = 0; i < additerations; i++)
            {
                
                if (chargeTimer >= chargeDuration)
                {
                    batch.Draw(beamInner, pos, artScalerIn, inCol, rotationAngle, artOriginIn, wideScaleIn, SpriteEffects.None, 0);
                    batch.Draw(beamOuter, pos, artScalerOut, outCol, rotationAngle, artOriginOut, wideScaleOut, SpriteEffects.None, 0);
                    if (Vector2.Distance(end, source) < range - 8)
                    {
                        batch.Draw(beamHit, end, null, hitCol, hitRot, hitOrigin, hitScale, SpriteEffects.None, 0);
                    }
                }
                batch.Draw(beamEmit, source, null, inCol, rotationAngle, emitOrigin, partScale, SpriteEffects.None, 0);
                
            }

        }
    }
}
