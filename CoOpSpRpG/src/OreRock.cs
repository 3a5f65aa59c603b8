/*
 * Models a minable asteroid as a Ship whose two pixel layers, topD and botD, are changed by weapon
 * hits and damage maps. Each hit path stamps a ProceduralDamageMap onto the pixel grid through
 * DAMAGE.miningCompute, collects any ore items it returns, and passes them to threadDumpCargo,
 * which only enqueues them. On each mandatoryUpdate, updateCargo drains that queue into a spatial
 * hash. At most once per half second while new ore keeps arriving, it turns each non-empty bucket
 * into a CargoPod placed at the bucket's average pixel, rotated into world space. mandatoryUpdate
 * also runs status effects, keeps rotation in range and despawns the rock once its cosm has been
 * missing for a timed delay.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public class OreRock : Ship
    {
        /// <summary>
        /// cargoTimer counts up every update, but it is reset only when a batch is actually
        /// grouped, so after a quiet spell the first ore to arrive is grouped in the same update it
        /// is dequeued.
        /// </summary>
        private float cargoPeriod=.5f, cargoTimer = 0f;
        /// <summary>
        /// Set when at least one non-null item went into the spatial hash since the last grouping,
        /// so an empty hash is not walked every half second.
        /// </summary>
        private bool pushCargo = false;

        /// <summary>
        /// Captured once in each constructor after the base constructor has filled the pixel data,
        /// so it reflects the rock's mass as built, not after any mining.
        /// </summary>
        public ulong maxMass;

        /// <summary>
        /// Keyed by bottom-layer pixel colour, each value being how many pixels of that colour the
        /// rock has; filled only by countOre.
        /// </summary>
        public Dictionary<Color, int> oreVeins = new Dictionary<Color, int>();

        private List<InventoryItem> dumpList = new List<InventoryItem>();

        /// <summary>
        /// Items from threadCargo are inserted here by their spacePos; each list in idx becomes one
        /// cargo pod when updateCargo groups them.
        /// </summary>
        private SpatialHash spatialHash = new SpatialHash(60);

        public OreRock(Texture2D topArt, Texture2D botArt, Texture2D bumpMap, Texture2D specMap, Texture2D emitMap)
            : base(topArt, botArt, bumpMap, specMap, emitMap)
        {
            // The base constructor runs first in C#, so the art arrays are loaded by the time mass
            // and signature are derived from them.
            maxMass = checkMass();
            makeSig();
        }

        public OreRock(Color[] topArt, Color[] botArt, Texture2D bumpMap, Texture2D specMap, Texture2D emitMap, int nwidth, int nheight)
            : base(topArt, botArt, bumpMap, specMap, emitMap, nwidth, nheight)
        {
            maxMass = checkMass();
            makeSig();
        }

        public OreRock(Color[] topArt, Color[] botArt, Color[] emitArt, Color[] specArt, Color[] bumpArt, int nwidth, int nheight)
            : base(topArt, botArt, emitArt, specArt, bumpArt, nwidth, nheight)
        {
            maxMass = checkMass();
            makeSig();
        }

        public OreRock(Color[] topArt, Color[] botArt, Color[] emitArt, Color[] specArt, Color[] bumpArt, int nwidth, int nheight, bool noArt)
            : base(topArt, botArt, emitArt, specArt, bumpArt, nwidth, nheight, noArt)
        {
            maxMass = checkMass();
            makeSig();
        }

        /// <summary>
        /// Finalizer path: passes false so Dispose knows it is being called from the finalizer
        /// rather than explicitly.
        /// </summary>
        ~OreRock()
        {            
            Dispose(false);
        }

        private void makeSig()
        {
            // Scales linearly with texture width: a 180-pixel-wide rock gets 1000, a
            // 360-pixel-wide one gets 2000.
            signitureRadius = 1000 * ((float)Width / 180.0f);
        }

        /// <summary>
        /// For every distinct bottom-layer colour whose TILEBAG module is diggable, counts how many
        /// pixels carry it. Colours with no module or a non-diggable one are left out. If botD
        /// holds three pixels of a diggable colour, that colour maps to 3.
        /// </summary>
        public void countOre()
        {
            // A new dictionary is built on each call, so counts from before any mining are dropped
            // rather than updated.
            oreVeins = new Dictionary<Color, int>();

            foreach (Color c in botD)
            {
                Module m = TILEBAG.getModule(c);
                if (m != null)
                {
                    if (m.type == ModuleType.diggable)
                    {
                        //we found a mining module
                        if (!oreVeins.ContainsKey(c))
                        {//we didnt already count this ore
                            int count = 0;
                            //count it all
                            foreach (Color c2 in botD)
                            {
                                if (c2 == c)
                                {
                                    count++;
                                }
                            }
                            //put the color and count in the dict
                            oreVeins[c] = count;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-frame update for the rock. It queues in new status effects, decays the optical
        /// cloak, ticks status effects, integrates movement and then cargo, handles any pending
        /// cleanup, wraps the angle and finally runs the no-cosm timers that can despawn it. It
        /// also decays maxTurnAccelSeen by about one percent per unit of elapsed: at elapsed 0.5 it
        /// is multiplied by 0.995.
        /// </summary>
        public override void mandatoryUpdate(float elapsed, BattleSession session)
        {
            updateFloatyText();
            resetTempValues();

            StatusEffect newEffect = null;
            // Effects queued by other code are moved into status here, before the status loop
            // below, so an effect added this frame is ticked this same frame.
            while (newEffects.TryDequeue(out newEffect))
            {
                status.Add(newEffect);
            }

            animateVisibility(elapsed);

            // Cloak drops by half of elapsed per update and is clamped at zero; a value of 1.0 is
            // gone after an elapsed total of 2.0.
            if (this.opticalCloak > 0)
            {
                this.opticalCloak -= elapsed*.5f;
                if (this.opticalCloak < 0)
                {
                    this.opticalCloak = 0;
                }
            }

            // An exact type comparison, so only a session whose runtime type is BattleSessionSC
            // skips status ticking; any other session type, including a subclass, runs it.
            if (session.GetType() != typeof(BattleSessionSC))
            {
                foreach (StatusEffect stat in status)
                {
                    if (stat.update(this, session, elapsed))
                    {
                        //stat is expired
                        droppedStatus.Add(stat);
                    }
                }
            }


            //remove the expired
            foreach (StatusEffect stat in droppedStatus)
            {
                // Expired effects are collected during the loop above and removed in this separate
                // pass, so status is not changed while it is being enumerated.
                status.Remove(stat);
            }
            droppedStatus.Clear();

            //decay probe record
            maxTurnAccelSeen *= (1f - (0.01f * elapsed));

            checkCosm();

            parseUpdates(session);

            if (visualEffectActive)
            {
                visualEffectTimer += elapsed;
            }

            // Order matters: movement updates position and angle first, the hitbox is rebuilt from
            // them, and updateCargo then uses that same angle to place new pods in world space.
            updateMovement(elapsed, session);

            findHitbox();

            updateCargo(elapsed, session);

            audioEmitter.Position = new Vector3(position, 0);

            // Emitter timers only advance while this rock is in the player's current session, so
            // particles are produced only where the player can see them.
            if (particleEmitters != null && session == PLAYER.currentSession)
            {
                for (int e = 0; e < particleEmitters.Length; e++)
                {
                    particleEmitterTimers[e] += elapsed;
                }

                ANIMBAG.emitParticles(this);
            }

            // This flag is set by the deathTimer branch further down, so the cleanup runs at the
            // top of the following update, not in the frame the timer expires. After it, faction
            // equals deadShipFaction and cosm is null, which steers later updates into the
            // fade-out branch.
            if (cleanThisUp)
            {
                cleanThisUp = false;

                //undock
                _toggleDocking(true);
                //clear anims
                clearAnims();
                //set faction to the dead ship, just in case
                faction = CONFIG.deadShipFaction;
                //disconnect any consoles
                disconnectConsoles();
                //clean docks
                sanitizeDocks();
                //drop status effects
                status.Clear();

                if (cosm != null)
                {
                    cosm.alive = false;
                    cosm = null;
                }
            }

            // One correction per update keeps the angle within about [-PI, PI]: an angle of 3.3
            // becomes 3.3 - 6.283 = -2.983.
            if (rotationAngle > Math.PI)
            {
                rotationAngle -= (float)(2.0f * Math.PI);
            }
            if (rotationAngle < -Math.PI)
            {
                rotationAngle += (float)(2.0f * Math.PI);
            }

            stepAnims(elapsed, session);

            // With no cosm there is nothing to consume the publisher's queues, so they are emptied
            // here; pooled sprite updates are recycled so they are not lost to the pool.
            if (cosm == null)
            {
                if (publisher != null)
                {
                    SpriteUpdate s;
                    while (publisher.toMicroCosm.TryDequeue(out s))
                    {
                        s.recycle();
                    }
                    ExplosionMessage e;
                    while (publisher.explosionToMicroCosm.TryDequeue(out e)) ;

                    uint f;
                    while (publisher.fireRemovedToMicroCosm.TryDequeue(out f)) ;
                    while (publisher.fireToMicroCosm.TryDequeue(out f)) ;
                }

                // A live-faction rock without a cosm gets one unit of elapsed time to recover one;
                // after that it is flagged for cleanup, which turns it into a dead-faction rock
                // that then follows the fade-out path.
                if (faction != CONFIG.deadShipFaction)
                {
                    //we dont have a middle layer
                    deathTimer += elapsed;
                    if (deathTimer >= 1.0f)
                    {
                        cleanThisUp = true;
                    }
                }
                else
                {
                    // -10 is the "not started" marker; the timer is set once here and then only
                    // counts down until a cosm comes back.
                    if (fadeOutTimer == -10)
                    {//start it timing
                        // The server uses a flat 60 regardless of size or contents.
                        if (session.isServer())
                        {
                            fadeOutTimer = 60;
                        }
                        else
                        {
                            // On a client a tiny rock with checkMassFast of at most 32 gets 5 * 60
                            // = 300.
                            if (checkMassFast() <= 32)//this ship is basically a flake of rock
                            {//fadein/fadeout delay for client session
                                fadeOutTimer = 5 * 60;
                            }
                            else
                            {//larger ship, we need more time to load
                                //count visible docks
                                int count = 0;
                                // Only visible dock spots count toward treating the rock as
                                // occupied.
                                foreach (DockSpot ds in docking)
                                {
                                    if (ds.visible)
                                    {
                                        count++;
                                    }
                                }

                                // No visible docks: 40 * 60 = 2400 when cosm metadata is present,
                                // otherwise 20 * 60 = 1200.
                                if (count == 0)
                                {//empty cosm, stays longer
                                    if (data != null)
                                    {//special cosm gets even more
                                        fadeOutTimer = 40 * 60;
                                    }
                                    else
                                    {//an empty rock
                                        fadeOutTimer = 20 * 60;
                                    }
                                }
                                else
                                {//full cosm actually needs more time to load
                                    //full asteroid no station, big delay
                                    if (data == null && dockedAt == null && docked.Count == 0)
                                    {
                                        // Bare rock with visible docks: time grows with log2 of
                                        // mass. For mass 1024, log2 is 10, so 1200 + 10 * 180 =
                                        // 3000.
                                        fadeOutTimer = (float)(20 * 60 + Math.Log((double)mass, 2)*3*60);
                                    }
                                    else
                                    {//full asteroid with stuff, biggest delay
                                        // Rock with metadata, a dock parent or docked ships: both
                                        // terms are doubled. For mass 1024 this gives 2400 + 10 *
                                        // 360 = 6000.
                                        fadeOutTimer = (float)(40 * 60 + Math.Log((double)mass, 2)*6*60);
                                    }
                                }
                            }                            
                        }
                    }
                }
            }
            else
            {
                // Having a cosm resets both timers, so any countdown restarts from scratch if the
                // cosm is lost again.
                deathTimer = 0;
                fadeOutTimer = -10;
            }

            // The -10 marker is below -5, so the countdown runs only after one of the branches
            // above has started it; once it reaches zero or below, despawn is called.
            if (fadeOutTimer > -5)
            {
                fadeOutTimer -= elapsed;
                if (fadeOutTimer <= 0)
                {//no cosm for a sec, and we havent gotten one this long
                    despawn(session);
                }
            }
        }
        /// <summary>
        /// Integrates rotation directly and leaves linear motion to doDrag. Angle wrapping happens
        /// afterwards in mandatoryUpdate.
        /// </summary>
        public override void updateMovement(float elapsed, BattleSession session)
        {
            //correct rotation issues
            if (float.IsNaN(rotationVelocity))
            {
                rotationVelocity = 0;
                // A NaN rotation velocity is zeroed and the rock is shifted one unit on X before
                // integration, so NaN is not added into rotationAngle.
                position.X += 1;
            }

            //update rotation
            rotationAngle += rotationVelocity * elapsed;

            //correct position issues
            if (float.IsNaN(velocity.X))
            {
                velocity = Vector2.Zero;
                // Same recovery for a NaN velocity: zero it and shift one unit on X before doDrag
                // uses it. Only the X component is tested.
                position.X += 1;
            }

            //update position
            doDrag(elapsed);
        }

        /// <summary>
        /// Only enqueues the item; grouping into cargo pods happens later in updateCargo during
        /// mandatoryUpdate. Every hit path here sends mined items through this method.
        /// </summary>
        public override void threadDumpCargo(InventoryItem cargo)
        {
            threadCargo.Enqueue(cargo);
        }
        /// <summary>
        /// Turns queued ore into cargo pods in the session. Items are first placed in the spatial
        /// hash by their texture-centred spacePos. Then, when the timer has reached cargoPeriod and
        /// new items arrived, every non-empty bucket becomes one CargoPod whose class depends on
        /// item type and count. Its world position is the bucket's mean offset rotated by the
        /// current angle and added to the rock's position.
        /// </summary>
        protected override void updateCargo(float elapsed, BattleSession session)
        {
            //convert matrix to floats
            Matrix transf = Matrix.CreateRotationZ(rotationAngle);

            InventoryItem cargo;
            cargoTimer += elapsed;
            // Drains every queued item this update; null entries are skipped but still count as
            // activity for the scoopMode reset below.
            while (threadCargo.TryDequeue(out cargo))
            {//there is cargo in the queue, handle it!
                if (cargo != null)
                {
                    spatialHash.Insert(cargo.spacePos, cargo);

                    pushCargo = true;
                }
                // Any dequeued entry, null or not, clears scoopMode.
                scoopMode = false;
            }

            // Grouping happens only when both the half-second timer has elapsed and new items
            // arrived; the timer is reset only on the grouping path.
            if (cargoTimer >= cargoPeriod)
            {//every .5 sec we get new points in the spatial hash
                if (pushCargo)
                {
                    cargoTimer = 0;
                    pushCargo = false;

                    //get ore types
                    InventoryItemType itemType = InventoryItemType.lead_ore;
                    // Each list in idx is one bucket of nearby items; buckets emptied in earlier
                    // passes remain in idx but are skipped by the count check.
                    foreach (ArrayList cargoList in spatialHash.idx.Values)
                    {//one arraylist for each spatial point in the spatial hash
                        if (cargoList.Count > 0)
                        {//there is at least 1 cargo in this arraylist

                            //find the sum position of the cargo
                            Vector2 sumPos = Vector2.Zero;

                            //find the amount of lead ore
                            int count = 0;
                            InventoryItem cargoI;

                            // One pod per non-empty bucket; every item of the bucket is moved into
                            // it, and the divisor count below is at least 1.
                            CargoPod c = new CargoPod();

                            for (int j = 0; j < cargoList.Count; j++)
                            {
                                cargoI = (InventoryItem)cargoList[j];
                                count++;
                                sumPos += cargoI.spacePos;
                                c.items.Add((InventoryItem)cargoList[j]);
                                // itemType ends as the type of the last item in the bucket, and
                                // that single type decides the pod class and crystal roll for the
                                // whole bucket.
                                itemType = cargoI.type;
                            }

                            // Pod class comes from the item count with thresholds 40 and 100: lead
                            // and any unlisted type give 4, 5 or 6, and ithacit gives 7, 8 or 9. A
                            // bucket of 45 lead items gets 5; one of 120 ithacit items gets 9.
                            switch (itemType)
                            {
                                case InventoryItemType.lead_ore:
                                    if (count < 40)
                                    {
                                        c.type = 4;
                                    }
                                    else if (count < 100)
                                    {
                                        c.type = 5;
                                    }
                                    else
                                    {
                                        c.type = 6;
                                    }
                                    break;
                                case InventoryItemType.ithacit_ore:
                                    if (count < 40)
                                    {
                                        c.type = 7;
                                    }
                                    else if (count < 100)
                                    {
                                        c.type = 8;
                                    }
                                    else
                                    {
                                        c.type = 9;
                                    }
                                    break;
                                default:
                                    //default lead class three
                                    if (count < 40)
                                    {
                                        c.type = 4;
                                    }
                                    else if (count < 100)
                                    {
                                        c.type = 5;
                                    }
                                    else
                                    {
                                        c.type = 6;
                                    }
                                    break;
                            }

                            // A rare extra crystal gene for iron, gold, titanium, rhodium and
                            // mitraxit ore buckets; other types never get one.
                            switch (itemType)
                            {
                                case InventoryItemType.iron_ore:
                                    if (RANDOM.chance(0.01))
                                    {
                                        // Only values 0 through 3 add a gene, three of them a bulk
                                        // type and one a facet type; any other value adds nothing
                                        // even after the chance roll passed.
                                        switch (RANDOM.Next(100))
                                        {
                                            case 0:
                                                c.items.Add(new CrystalGene(CrystalType.iron_bulk));
                                                break;
                                            case 1:
                                                c.items.Add(new CrystalGene(CrystalType.iron_bulk));
                                                break;
                                            case 2:
                                                c.items.Add(new CrystalGene(CrystalType.iron_bulk));
                                                break;
                                            case 3:
                                                c.items.Add(new CrystalGene(CrystalType.iron_facet));
                                                break;
                                        }
                                    }
                                    break;
                                case InventoryItemType.gold_ore:
                                    if (RANDOM.chance(0.01))
                                    {
                                        switch (RANDOM.Next(100))
                                        {
                                            case 0:
                                                c.items.Add(new CrystalGene(CrystalType.gold_bulk));
                                                break;
                                            case 1:
                                                c.items.Add(new CrystalGene(CrystalType.gold_bulk));
                                                break;
                                            case 2:
                                                c.items.Add(new CrystalGene(CrystalType.gold_bulk));
                                                break;
                                            case 3:
                                                c.items.Add(new CrystalGene(CrystalType.gold_facet));
                                                break;
                                        }
                                    }
                                    break;
                                case InventoryItemType.titanium_ore:
                                    if (RANDOM.chance(0.01))
                                    {
                                        switch (RANDOM.Next(100))
                                        {
                                            case 0:
                                                c.items.Add(new CrystalGene(CrystalType.titanium_bulk));
                                                break;
                                            case 1:
                                                c.items.Add(new CrystalGene(CrystalType.titanium_bulk));
                                                break;
                                            case 2:
                                                c.items.Add(new CrystalGene(CrystalType.titanium_bulk));
                                                break;
                                            case 3:
                                                c.items.Add(new CrystalGene(CrystalType.titanium_facet));
                                                break;
                                        }
                                    }
                                    break;
                                case InventoryItemType.rhodium_ore:
                                    if (RANDOM.chance(0.01))
                                    {
                                        switch (RANDOM.Next(100))
                                        {
                                            case 0:
                                                c.items.Add(new CrystalGene(CrystalType.rhodium_bulk));
                                                break;
                                            case 1:
                                                c.items.Add(new CrystalGene(CrystalType.rhodium_bulk));
                                                break;
                                            case 2:
                                                c.items.Add(new CrystalGene(CrystalType.rhodium_bulk));
                                                break;
                                            case 3:
                                                c.items.Add(new CrystalGene(CrystalType.rhodium_facet));
                                                break;
                                        }
                                    }
                                    break;
                                case InventoryItemType.mitraxit_ore:
                                    if (RANDOM.chance(0.01))
                                    {
                                        switch (RANDOM.Next(100))
                                        {
                                            case 0:
                                                c.items.Add(new CrystalGene(CrystalType.mitraxit_bulk));
                                                break;
                                            case 1:
                                                c.items.Add(new CrystalGene(CrystalType.mitraxit_bulk));
                                                break;
                                            case 2:
                                                c.items.Add(new CrystalGene(CrystalType.mitraxit_bulk));
                                                break;
                                            case 3:
                                                c.items.Add(new CrystalGene(CrystalType.mitraxit_facet));
                                                break;
                                        }
                                    }
                                    break;

                            }

                            // The mean spacePos is a texture-centred offset; rotating it by the
                            // rock's angle and adding position puts the pod over the mined area.
                            // Items at (10,0) and (20,0) average to (15,0), and at an angle of
                            // PI/2 that becomes (0,15) from the rock's centre.
                            c.position = position + Vector2.Transform(sumPos / count, transf);

                            session.cargo.Add(c);

                            session.cargoDetection(c.position, true);

                            // Clearing the bucket keeps its items from being turned into a second
                            // pod on the next grouping pass.
                            cargoList.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles a live bullet hit. The bullet's path since its last position is marched one unit
        /// at a time until a solid pixel in either layer is found. Status effects may then stop
        /// processing, the bullet's damage map is stamped around the impact to mine pixels and
        /// queue ore, and a sprite update is published. Aggro, weapon effect, sound and screen
        /// shake follow. Returns whether anything was hit.
        /// </summary>
        protected override bool explosiveCollision(Bullet bullet, out Vector2 collideSpot, BattleSession session)
        {
            bool collided = false;
            bool hitBG = false;
            bool hitUnderLayer = false;

            //default unless it becomes an actual damage point
            collideSpot = bullet.lastPos;

            //covert matricies to floats
            Matrix transf;

            // Holds the texture index of the impact pixel; the damage-map loop below uses its own
            // damageID, so this value still names the impact pixel when passed to WEAPON_EFFECT.
            int arrayID = 0;

            // Stays 0 when no damage map is applied, so the screen shake added at the end is then
            // 0.
            int mapsize = 0;

            //check collision for each position
            Vector2 travelVec = bullet.position - bullet.lastPos;
            Vector2 travelN = Vector2.Normalize(travelVec);
            // Truncated path length gives the number of unit steps. A travel of 3.7 gives steps 3:
            // samples at lastPos plus 1, 2 and 3 units, then a final sample at the exact bullet
            // position.
            int steps = (int)travelVec.Length();

            //set initial spot
            Vector2 trueSpace = bullet.lastPos;

            while (steps >= 0 && !collided)
            {
                // With zero-length travel steps is 0, so only this branch runs and the normalised
                // direction, which has no defined value for a zero vector, is never added.
                if (steps == 0)
                {//just do the position, because it doesnt have a valid delta tacked on
                    trueSpace = bullet.position;
                }
                else
                {//get out our delta
                    trueSpace += travelN;
                }

                steps--;

                //get the position in the collision map
                transf = bullet.getTransform(trueSpace) * inverseTransform;
                // Combining the bullet's transform at the sample point with the ship's inverse
                // transform maps the bullet's art origin into this rock's texture pixel
                // coordinates.
                Vector2 curPix = Vector2.Transform(bullet.artOrigin, transf);//all projectiles have their origin at 0,0 because matrix stuff is sort of dumb sometiems

                //get ints
                int curX = (int)Math.Round(curPix.X), curY = (int)Math.Round(curPix.Y);

                // Samples outside the texture are ignored and the march continues.
                if (0 <= curX && curX < this.Width && 0 <= curY && curY < this.Height)
                {//inside texture

                    //get array value
                    arrayID = curX + curY * Width;

                    Color topColor = topD[arrayID];
                    Color botColor = botD[arrayID];

                    //check for collision
                    if (topColor.A + botColor.A > 0)
                    {//COLLISION!!!
                        //set new position
                        bullet.position = trueSpace;
                        // The bullet is moved back to the first solid sample, so later code and
                        // its display use the point of entry rather than the far end of its
                        // travel.
                        collideSpot = trueSpace;

                        //FUNCTIONAL CHANGE!: someone could stand between 2 ships, and use a piercing bullet to one shot both
                        //NOT ANYMORE! - Any status effects on my ship stop the bullet! AOE's slow down and eventually stop the shot.

                        if (session.GetType() != typeof(BattleSessionSC))
                        {
                            //STATUS EFFECTS!!! //ashes of shame - tilt
                            foreach (StatusEffect stat in this.status)
                            {
                                // Any effect returning true ends processing at once and reports a
                                // hit, so no damage map, aggro, weapon effect or sound is applied.
                                if (stat.onHitByBullet(this, bullet, session))
                                {//dunno, the effect said something was wrong. Just return.
                                    return true;
                                }
                            }

                            // Source id 0 means there is no owning ship to notify; a source that
                            // is no longer in allShips is also skipped.
                            if (bullet.sourceID != 0)
                            {//dont process non-source bullets
                                Ship source;
                                if (session.allShips.TryGetValue(bullet.sourceID, out source))
                                {//source ship still exists
                                    foreach (StatusEffect stat in source.status)
                                    {//fire all events            
                                        stat.onBulletLanded(source, this, bullet, session);
                                    }
                                }
                            }
                        }

                        collided = true;
                        // A specific bottom-layer colour marks an under-layer pixel and selects
                        // the shield-hit sounds; any other solid pixel selects the bullet's own
                        // hit sounds.
                        if (botColor.B == 255 && botColor.G == 116 && botColor.R == 10)
                        {
                            hitUnderLayer = true;
                        }
                        else
                        {
                            hitBG = true;
                        }
                    }
                }
            }

            if (collided)
            {//do damage!
                // collisionMap -1 means this bullet has no damage map, so the hit still counts for
                // aggro and effects but no pixels are mined.
                if (bullet.collisionMap != -1)//dont even do damageMap if its -1.
                {//only create a map if need be
                    //copy the data to a new 2D array for consistency

                    List<InventoryItem> conversion = null;

                    //We need to compute bonuses ahead of time
                    float yieldBonus = bullet.yieldBonus;
                    float handling = bullet.handling;

                    ProceduralDamageMap map = BULLETBAG.damageMaps[bullet.collisionMap];

                    mapsize = map.width;

                    // Centres the map on the impact point: shift by half its size (integer
                    // division, so 16 gives -8 and 15 gives -7), rotate to the bullet angle, move
                    // to the bullet position, then into texture space.
                    transf = Matrix.CreateTranslation(new Vector3(-mapsize / 2, -mapsize / 2, 0)) *
                                                    Matrix.CreateRotationZ(bullet.rotationAngle) *
                                                    Matrix.CreateTranslation(new Vector3(bullet.position, 0)) *
                                                    inverseTransform;

                    // Texture-space steps for one map cell along x and y; walking the grid by
                    // adding these avoids a matrix transform per cell.
                    Vector2 xAdvance = Vector2.TransformNormal(Vector2.UnitX, transf);
                    Vector2 yAdvance = Vector2.TransformNormal(Vector2.UnitY, transf);

                    // Texture position of map cell (0,0); each row starts here, and the row start
                    // advances by yAdvance.
                    Vector2 mapCur = Vector2.Transform(Vector2.Zero, transf);

                    Color ctop, cbot;

                    // Collects the pixel changes made by miningCompute so they can be published
                    // once after the whole stamp.
                    SpriteUpdate s = SpriteUpdate.newPooled();

                    //then read it back int an int map for the 2d array
                    for (int y = 0; y < mapsize; y++)
                    {
                        Vector2 mapCur2 = mapCur;
                        for (int x = 0; x < mapsize; x++)
                        {
                            Vector2 temPix = mapCur2;
                            // Cell damage is scaled by the bullet's damageMod and truncated; cells
                            // that truncate to 0 are skipped without touching the texture.
                            int amount = (int)(bullet.damageMod * (float)(map.getDamage(x, y)));
                            if (amount > 0)
                            {
                                //then check if its inside the range
                                int curX = (int)Math.Round(temPix.X);
                                int curY = (int)Math.Round(temPix.Y);

                                if (0 <= curX && curX < this.Width && 0 <= curY && curY < this.Height)
                                {//inside texture

                                    //get array value
                                    int damageID = curX + curY * Width;

                                    // damageID is kept separate from arrayID so the impact pixel
                                    // index survives this loop.
                                    ctop = topD[damageID];
                                    cbot = botD[damageID];

                                    //check for collision
                                    if (ctop.A + cbot.A > 0)
                                    {//COLLISION!!!
                                        InventoryItem cargo = DAMAGE.miningCompute(ref topD, ref botD, damageID, amount, tempArmorHardness, tempHardness, yieldBonus, handling, s);
                                        // spacePos is stored relative to the texture centre: with
                                        // Width 200, pixel x 150 becomes 50. updateCargo later
                                        // rotates these offsets into world space.
                                        if (cargo != null)
                                        {
                                            //convert it to space pos
                                            cargo.spacePos = new Vector2(curX - Width / 2, curY - Height / 2);

                                            if (conversion == null)
                                            {
                                                conversion = new List<InventoryItem>();
                                            }

                                            conversion.Add(cargo);
                                        }
                                    }
                                }
                            }

                            mapCur2 += xAdvance;
                        }
                        mapCur += yAdvance;
                    }

                    //dump ore
                    if (conversion != null)
                    {
                        // Items are queued only after the whole stamp is done, so the spatial hash
                        // sees the full set on its next grouping.
                        foreach (InventoryItem cargo in conversion)
                        {
                            threadDumpCargo(cargo);
                        }
                    }

                    // Both layers are flagged as changed even if no pixel in the stamp was solid.
                    dataChangedT = true;
                    dataChangedB = true;

                    publisher.publishClient(s);//public a blackhole we took a bite out of it ourselves
                }
            }

            if (collided)
            {
                if (session.GetType() != typeof(BattleSessionSC))
                {
                    foreach (StatusEffect stat in this.status)
                    {//notify all status effect we hit
                        stat.onDamageTaken(this);
                    }
                }

                // Runs for every hit, including bullets with no damage map.
                aggro(bullet.sourceFaction, session);

                //visual weapon effects
                if (bullet.effect != WeaponEffectType.none)
                {
                    WEAPON_EFFECT.apply(bullet.effect, bullet, this, arrayID, session);
                }

                //invalidate last spawnSpot to keep people from spawning right on top of enemies
                spawnIndex = -1;

                //sound!
                if (CONFIG.sound)
                {
                    // If the player is piloting this rock with no console open, sounds play
                    // non-positionally; otherwise they play at the bullet's position.
                    if (hitUnderLayer)
                    {
                        if (PLAYER.currentConsole == null && PLAYER.currentShip == this)
                        {
                            SCREEN_MANAGER.GameSounds[(int)GAME_SOUND.shieldHitIn].play();
                        }
                        else
                        {
                            SCREEN_MANAGER.GameSounds[(int)GAME_SOUND.shieldHitMA].playAt(bullet.position);
                        }
                    }
                    if (hitBG)
                    {
                        if (PLAYER.currentConsole == null && PLAYER.currentShip == this)
                        {
                            SCREEN_MANAGER.GameSounds[bullet.hitInSound].play();
                        }
                        else
                        {
                            SCREEN_MANAGER.GameSounds[bullet.hitSound].playAt(bullet.position);
                        }
                    }
                }

                //visual
                if (PLAYER.currentShip == this)
                {
                    // Bigger damage maps shake the player's view more, and only when the player is
                    // on this rock.
                    PLAYER.shake += mapsize;
                }
            }

            return collided;//so the bullet kows to display it
        }
        /// <summary>
        /// Server-side replay of a hit received as a type, damage scale, texture location and
        /// angles. A dodge roll may cancel it. Only the pixel at loc is tested, then the same
        /// status checks and damage stamp as a live hit are applied, and the sprite update carries
        /// the replay parameters. Aggro, weapon effect and spawn reset follow, but no sound or
        /// shake.
        /// </summary>
        public override void explosiveCollisionNetReplay(TurretType type, float damageMod, Vector2 loc, float rotation, BattleSession session, float shipRot)
        {
            // Dodge is rolled before anything else, so a dodged replay has no effects at all.
            if (tempDodge > 0 && RANDOM.chance(tempDodge))
            {
                return;
            }

            bool collided = false;

            int arrayID = 0;

            //create the fake bullet
            Bullet bullet = BULLETBAG.makeBullet(type);
            bullet.damageMod = damageMod;

            //check for collision
            Vector2 curPix = loc;

            //get ints
            int curX = (int)Math.Round(curPix.X), curY = (int)Math.Round(curPix.Y);

            // loc is tested directly against Width and Height, so it is already in this rock's
            // texture coordinates, not world space.
            if (0 <= curX && curX < this.Width && 0 <= curY && curY < this.Height)
            {//inside texture

                //get array value
                arrayID = curX + curY * Width;

                // The test below uses either alpha above zero, which for byte alphas selects the
                // same pixels as the sum test used elsewhere.
                Color topColor = topD[arrayID];
                Color botColor = botD[arrayID];

                //check for collision
                if (topColor.A > 0 || botColor.A > 0)
                {//COLLISION!!!

                    //FUNCTIONAL CHANGE!: someone could stand between 2 ships, and use a piercing bullet to one shot both
                    //NOT ANYMORE! - Any status effects on the ship stop the bullet! AOE's slow down and eventually stop the shot.

                    if (session.GetType() != typeof(BattleSessionSC))
                    {
                        //STATUS EFFECTS!!! //ashes of shame - tilt
                        foreach (StatusEffect stat in this.status)
                        {
                            if (stat.onHitByBullet(this, bullet, session))
                            {//dunno, the effect said something was wrong. Just return.
                                return;
                            }
                        }

                        if (bullet.sourceID != 0)
                        {//dont process non-source bullets
                            Ship source;
                            if (session.allShips.TryGetValue(bullet.sourceID, out source))
                            {//source ship still exists
                                foreach (StatusEffect stat in source.status)
                                {//fire all events            
                                    stat.onBulletLanded(source, this, bullet, session);
                                }
                            }
                        }
                    }

                    collided = true;

                    if (bullet.collisionMap != -1)//dont even do damageMap if its -1.
                    {//only create a map if need be
                        //copy the data to a new 2D array for consistency

                        //We need to compute bonuses ahead of time
                        float yieldBonus = bullet.yieldBonus;
                        float handling = bullet.handling;

                        List<InventoryItem> conversion = null;

                        ProceduralDamageMap map = BULLETBAG.damageMaps[bullet.collisionMap];

                        int mapsize = map.width;

                        // No world translation is involved: the map is rotated by the shot angle
                        // and then by the inverse of shipRot, and its origin is offset by loc
                        // below, so the stamp is placed relative to the recorded ship angle rather
                        // than the current one.
                        Matrix transf = Matrix.CreateTranslation(new Vector3(-mapsize / 2, -mapsize / 2, 0)) *
                                                        Matrix.CreateRotationZ(rotation) *
                                                        Matrix.Invert(Matrix.CreateRotationZ(shipRot));

                        Vector2 xAdvance = Vector2.TransformNormal(Vector2.UnitX, transf);
                        Vector2 yAdvance = Vector2.TransformNormal(Vector2.UnitY, transf);

                        Vector2 mapCur = Vector2.Transform(Vector2.Zero, transf) + loc;

                        Color ctop, cbot;

                        // The replay inputs and hardness values are stored on the update alongside
                        // the pixel changes, marked by isFastUpdate.
                        SpriteUpdate s = SpriteUpdate.newPooled();
                        s.isFastUpdate = true;
                        s.fastType = type;
                        s.fastDamageMod = damageMod;
                        s.fastLoc = loc;
                        s.fastRotation = rotation;
                        s.tempArmorHardness = tempArmorHardness;
                        s.tempShieldHardness = tempShieldHardness;
                        s.tempHardness = tempHardness;
                        s.shipRot = shipRot;

                        //then read it back int an int map for the 2d array
                        for (int y = 0; y < mapsize; y++)
                        {
                            Vector2 mapCur2 = mapCur;
                            for (int x = 0; x < mapsize; x++)
                            {
                                Vector2 temPix = mapCur2;
                                int amount = (int)(bullet.damageMod * (float)(map.getDamage(x, y)));
                                if (amount > 0)
                                {
                                    //then check if its inside the range
                                    curX = (int)Math.Round(temPix.X);
                                    curY = (int)Math.Round(temPix.Y);

                                    if (0 <= curX && curX < this.Width && 0 <= curY && curY < this.Height)
                                    {//inside texture

                                        //get array value
                                        arrayID = curX + curY * Width;

                                        // Unlike the live-hit path, arrayID is reused here, so
                                        // after the loop it names the last stamped solid pixel, or
                                        // the impact pixel if none was stamped; that value goes to
                                        // WEAPON_EFFECT below.
                                        ctop = topD[arrayID];
                                        cbot = botD[arrayID];

                                        //check for collision
                                        if (ctop.A + cbot.A > 0)
                                        {//COLLISION!!!
                                            InventoryItem cargo = DAMAGE.miningCompute(ref topD, ref botD, arrayID, amount, tempArmorHardness, tempHardness, yieldBonus, handling, s);
                                            if (cargo != null)
                                            {
                                                //convert it to space pos
                                                cargo.spacePos = new Vector2(curX - Width / 2, curY - Height / 2);

                                                if (conversion == null)
                                                {
                                                    conversion = new List<InventoryItem>();
                                                }

                                                conversion.Add(cargo);
                                            }
                                        }
                                    }
                                }

                                mapCur2 += xAdvance;
                            }
                            mapCur += yAdvance;
                        }

                        //dump ore
                        if (conversion != null)
                        {
                            foreach (InventoryItem cargo in conversion)
                            {
                                threadDumpCargo(cargo);
                            }
                        }

                        dataChangedT = true;
                        dataChangedB = true;

                        publisher.publishClient(s);//public a blackhole we took a bite out of it ourselves
                    }
                }
            }

            // collided is true whenever the impact pixel was solid, even when the bullet has no
            // damage map.
            if (collided)
            {
                if (session.GetType() != typeof(BattleSessionSC))
                {
                    foreach (StatusEffect stat in this.status)
                    {//notify all status effect we hit
                        stat.onDamageTaken(this);
                    }
                }

                aggro(bullet.sourceFaction, session);

                //visual weapon effects
                if (bullet.effect != WeaponEffectType.none)
                {
                    WEAPON_EFFECT.apply(bullet.effect, bullet, this, arrayID, session);
                }

                //invalidate last spawnSpot to keep people from spawning right on top of enemies
                spawnIndex = -1;
            }
        }
        /// <summary>
        /// Client replay of a hit: the same texture-space stamp as the server replay changes the
        /// local pixels, but there is no dodge roll, no status effect event, no ore collection, no
        /// publish, no aggro and no weapon effect.
        /// </summary>
        public override void explosiveCollisionNetReplayClient(TurretType type, float damageMod, Vector2 loc, float rotation, BattleSession session, float shipRot)
        {
            int arrayID = 0;

            //create the fake bullet
            Bullet bullet = BULLETBAG.makeBullet(type);
            bullet.damageMod = damageMod;

            //check for collision
            Vector2 curPix = loc;

            //get ints
            int curX = (int)Math.Round(curPix.X), curY = (int)Math.Round(curPix.Y);

            if (0 <= curX && curX < this.Width && 0 <= curY && curY < this.Height)
            {//inside texture

                //get array value
                arrayID = curX + curY * Width;

                Color topColor = topD[arrayID];
                Color botColor = botD[arrayID];

                //check for collision
                if (topColor.A > 0 || botColor.A > 0)
                {//COLLISION!!!

                    if (bullet.collisionMap != -1)//dont even do damageMap if its -1.
                    {//only create a map if need be
                        //copy the data to a new 2D array for consistency

                        ProceduralDamageMap map = BULLETBAG.damageMaps[bullet.collisionMap];

                        int mapsize = map.width;

                        Matrix transf = Matrix.CreateTranslation(new Vector3(-mapsize / 2, -mapsize / 2, 0)) *
                                                        Matrix.CreateRotationZ(rotation) *
                                                        Matrix.Invert(Matrix.CreateRotationZ(shipRot));

                        Vector2 xAdvance = Vector2.TransformNormal(Vector2.UnitX, transf);
                        Vector2 yAdvance = Vector2.TransformNormal(Vector2.UnitY, transf);

                        Vector2 mapCur = Vector2.Transform(Vector2.Zero, transf) + loc;

                        Color ctop, cbot;

                        //then read it back int an int map for the 2d array
                        for (int y = 0; y < mapsize; y++)
                        {
                            Vector2 mapCur2 = mapCur;
                            for (int x = 0; x < mapsize; x++)
                            {
                                Vector2 temPix = mapCur2;
                                int amount = (int)(bullet.damageMod * (float)(map.getDamage(x, y)));
                                if (amount > 0)
                                {
                                    //then check if its inside the range
                                    curX = (int)Math.Round(temPix.X);
                                    curY = (int)Math.Round(temPix.Y);

                                    if (0 <= curX && curX < this.Width && 0 <= curY && curY < this.Height)
                                    {//inside texture

                                        //get array value
                                        arrayID = curX + curY * Width;

                                        ctop = topD[arrayID];
                                        cbot = botD[arrayID];

                                        //check for collision
                                        if (ctop.A + cbot.A > 0)
                                        {//COLLISION!!!
                                            // This overload takes no yield, handling or sprite
                                            // update, and any result is discarded, so the client
                                            // only changes its local pixels.
                                            DAMAGE.miningCompute(ref topD, ref botD, arrayID, amount, tempArmorHardness, tempHardness);
                                        }
                                    }
                                }

                                mapCur2 += xAdvance;
                            }
                            mapCur += yAdvance;
                        }

                        dataChangedT = true;
                        dataChangedB = true;
                    }
                }
            }
        }

        /// <summary>
        /// Stamps a damage map at a world spot with a given rotation, using the same placement as a
        /// live bullet hit but without a damage multiplier. Returns true only if at least one cell
        /// landed on a solid pixel.
        /// </summary>
        public override bool applyDamageMap(ProceduralDamageMap map, Vector2 spot, float mapRotation, float yeildBonus, float handling, BattleSession session)
        {
            int mapsize = map.width;

            Matrix transf = Matrix.CreateTranslation(new Vector3(-mapsize / 2, -mapsize / 2, 0)) *
                                            Matrix.CreateRotationZ(mapRotation) *
                                            Matrix.CreateTranslation(new Vector3(spot, 0)) *
                                            inverseTransform;

            Vector2 xAdvance = Vector2.TransformNormal(Vector2.UnitX, transf);
            Vector2 yAdvance = Vector2.TransformNormal(Vector2.UnitY, transf);

            Vector2 mapCur = Vector2.Transform(Vector2.Zero, transf);

            Color ctop, cbot;

            // Created on the first solid pixel only, so a miss allocates nothing and publishes
            // nothing; its null state also drives the return value.
            SpriteUpdate s = null;

            bool applyHardness;
            if(this == PLAYER.currentShip)
            {
                applyHardness = PLAYER.talents.unibody;
            }
            else
            {
                applyHardness = false;
            }

            bool applyShields;
            if(this == PLAYER.currentShip)
            {
                applyShields = PLAYER.talents.fortified;
            }
            else
            {
                applyShields = false;
            }

            int curX, curY, arrayID;

            List<InventoryItem> conversion = null;
            //then read it back int an int map for the 2d array
            for (int y = 0; y < mapsize; y++)
            {
                Vector2 mapCur2 = mapCur;
                for (int x = 0; x < mapsize; x++)
                {
                    Vector2 temPix = mapCur2;
                    // Raw map damage, truncated to an int; cells with 0 are skipped.
                    int amount = (int)(map.getDamage(x, y));
                    if (amount > 0)
                    {
                        //then check if its inside the range
                        curX = (int)Math.Round(temPix.X);
                        curY = (int)Math.Round(temPix.Y);

                        if (0 <= curX && curX < this.Width && 0 <= curY && curY < this.Height)
                        {//inside texture

                            //get array value
                            arrayID = curX + curY * Width;

                            ctop = topD[arrayID];
                            cbot = botD[arrayID];

                            //check for collision
                            if (ctop.A + cbot.A > 0)
                            {//COLLISION!!!
                                if (s == null)
                                {
                                    s = SpriteUpdate.newPooled();
                                }
                                InventoryItem cargo = DAMAGE.miningCompute(ref topD, ref botD, arrayID, amount, tempArmorHardness, tempHardness, yeildBonus, handling, s);
                                if (cargo != null)
                                {
                                    //convert it to space pos
                                    cargo.spacePos = new Vector2(curX - Width / 2, curY - Height / 2);

                                    if (conversion == null)
                                    {
                                        conversion = new List<InventoryItem>();
                                    }

                                    conversion.Add(cargo);
                                }
                            }
                        }
                    }
                    mapCur2 += xAdvance;
                }
                mapCur += yAdvance;
            }

            // Set before the hit check, so both layers are flagged even when the map missed.
            dataChangedT = true;
            dataChangedB = true;

            //dump ore
            if (conversion != null)
            {
                foreach (InventoryItem cargo in conversion)
                {
                    threadDumpCargo(cargo);
                }
            }

            // Publishing and onDamageTaken happen only when some solid pixel was stamped.
            if (s != null)
            {
                publisher.publishClient(s);//public a blackhole we took a bite out of it ourselves
                
                if (session.GetType() != typeof(BattleSessionSC))
                {
                    foreach (StatusEffect stat in this.status)
                    {//notify all status effect we hit
                        stat.onDamageTaken(this);
                    }
                }
            }

            return s != null;
        }
    }
}
