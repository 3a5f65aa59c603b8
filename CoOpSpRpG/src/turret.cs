/*
 * Models one weapon mount on a ship and drives its aiming, cooldowns, reloads and shots each
 * frame. updatePosition advances the cooldown, burst, charge, spread and fire-rate timers, refills
 * ammo or energy from energyReports, and turns localRotation toward desiredAngle within the
 * mount's arc. findTranslation then turns that local angle and the ship's transform into the world
 * rotationAngle and position used by setAim and by every shot. tryFire is called from outside,
 * through fireIfGood, or again from updatePosition for burst shots and finished charges; it pays
 * through useResource and spawns bullets or beams into the BattleSession. netFire rebuilds a shot
 * from a received angle and velocity, and the BinaryReader constructor and writeData share one
 * wire layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace CoOpSpRpG
{
    /// <summary>
    /// this class handles the constant base operation of a turret on a ship, designating its position defending
    /// the position of the ship, its timers for firing and what kind of turret it is as well as the owns art
    /// materials.
    /// </summary>
    public class Turret
    {
        /// <summary>
        /// Owning ship; most per-frame code reads its temp* modifiers, rotation and status list
        /// through it, so it must be set before updatePosition, findTranslation, checkHealth or
        /// tryFire run.
        /// </summary>
        public Ship ship;
        public Texture2D art, bump, spec, emit;
        public TurretType type;
        public Vector2 position, offset, origin;
        public Vector2 aimSpot;

        /// <summary>
        /// Angles are in radians. localRotation is measured from the mount's centre angle
        /// direction, and rotationAngle = localRotation + ship.rotationAngle + direction is the
        /// world facing. In limited-arc mode localRotation is kept in [-arc, arc].
        /// </summary>
        public float desiredAngle, rotationAngle, localRotation, rotationSpeed, direction, arc, barrelLength, inaccuracy;
        public bool fullCircle, isBeam;
        /// <summary>
        /// energy is the current magazine or energy store, spent by useResource. minTimer counts up
        /// to maxRate, and a shot is allowed once minTimer &gt;= maxRate.
        /// </summary>
        public float energy, _maxEnergy, _shotCost, minTimer;
        public ulong source;
        /// <summary>
        /// Indices into SCREEN_MANAGER.GameSounds; outSoundIndex is the one playSound uses.
        /// </summary>
        public int outSoundIndex, inSoundIndex;
        /// <summary>
        /// Index into ship.botD; checkHealth reads this entry and the one after it.
        /// </summary>
        public uint pivotTile;
        /// <summary>
        /// Thread-safe queues. In energy mode every dequeued report overwrites energy; in ammo mode
        /// one report is consumed per completed reload and its value is ignored. Energy shots
        /// enqueue the amount they spent into energyUsed.
        /// </summary>
        public System.Collections.Concurrent.ConcurrentQueue<float> energyReports, energyUsed;

        /// <summary>
        /// Zero means no effect; any other value is passed to ANIMBAG.getSimpleAnim when a shot
        /// spawns.
        /// </summary>
        public uint muzzleFlash = 0, shellCasing = 0;
        public float range, bulletSpeed;
        public bool visible = true, useAmmo;
        /// <summary>
        /// reloadDuration of 0 means not yet derived; updatePosition fills it from the type name
        /// the first time the magazine runs short.
        /// </summary>
        public float reloadTimer, reloadDuration;
        /// <summary>
        /// Refreshed from ship.tempMagazineSize at each completed reload and applied through the
        /// maxEnergy getter.
        /// </summary>
        public float magSizeMult = 1;
        public bool isSiege = false;

        public float oreYieldRate, oreHandling;

        /// <summary>
        /// Charged turrets build up for chargeDuration seconds before each shot; the charge is
        /// driven in updatePosition.
        /// </summary>
        public bool charged = false;
        float chargeTimer;
        /// <summary>
        /// Minimum seconds between shots, compared against minTimer; the fire-rate ramp in
        /// updatePosition moves it between fireRateMin and fireRateMax.
        /// </summary>
        public float maxRate = .1f;
        /// <summary>
        /// bulletCount is the number of projectiles or beams spawned per trigger. reloadSound is
        /// the sound index played on reload and can be replaced by the name lookup in
        /// updatePosition.
        /// </summary>
        public int bulletCount = 1, reloadSound = 67;
        public float chargeDuration = .5f;
        /// <summary>
        /// charging is set by tryFire and cleared when chargeTimer reaches chargeDuration.
        /// chargeFinished then lets the next tryFire pass the charge gate, and the shot branch
        /// clears it again.
        /// </summary>
        bool chargeFinished = false, charging = false;
        public Vector3 chargeVec3Col = Vector3.Zero;
        /// <summary>
        /// Muzzle point recomputed each charging frame; both the charge particles and the
        /// completion burst spawn there.
        /// </summary>
        Vector3 chargePos = Vector3.Zero;
        public bool teleCharge = false;
        /// <summary>
        /// Short-side size of the telegraph rectangle; its long side is range.
        /// </summary>
        float teleChargeWidth;

        public bool fired;
        /// <summary>
        /// fireRateMin and fireRateMax are maxRate values in seconds per shot. fireRateGain is
        /// shots per second added per second of sustained fire.
        /// </summary>
        public float fireRateMin, fireRateMax, fireRateGain;
        /// <summary>
        /// Optional muzzle offsets in turret space. They are used round-robin through barrelIndex,
        /// and a null list means shots start barrelLength ahead of position.
        /// </summary>
        List<Vector2> barrels;
        int barrelIndex;
        /// <summary>
        /// inaccuracy moves between minSpread and maxSpread, both scaled by ship.tempGunAccuracy.
        /// spawnFreq is the base seconds between charge particles, 1/70 by default.
        /// </summary>
        public float minSpread = 0, maxSpread = 0, spreadGain = 0, spreadLose = 0, spawnFreq=1f/(7f*10f);
        float chargeParticleTimer = 0;

        public int burstCount = 0;
        public float burstPeriod = 0;
        /// <summary>
        /// burstToGo counts the shots still owed in the running burst, and burstTimer accumulates
        /// time toward the next one.
        /// </summary>
        float burstTimer = 0, burstToGo = 0;
        /// <summary>
        /// burstOverride is raised only around the burst's own tryFire call, so those shots bypass
        /// the minTimer gate.
        /// </summary>
        bool burstInProgress=false, burstOverride = false;

        /// <summary>
        /// the magazine size or energy capacity, scaled by the magazine size multiplier
        /// </summary>
        public float maxEnergy
        {
            get
            {
                // Example: _maxEnergy 30 with magSizeMult 1.5 returns 45. The setter stores the
                // unscaled base.
                return _maxEnergy * magSizeMult;
            }
            set
            {
                _maxEnergy = value;
            }
        }

        /// <summary>
        /// the cost of a single shot, scaled by the owning ship's shot cost modifier when there is a ship
        /// </summary>
        public float shotCost
        {
            get
            {
                // Example: _shotCost 10 with ship.tempShotCost 0.8 returns 8. With no ship, the
                // base cost is returned.
                if (ship != null)
                    return _shotCost * ship.tempShotCost;
                return _shotCost;
            }
            set
            {
                _shotCost = value;
            }
        }

        /// <summary>
        /// Creates the report and usage queues so updatePosition and useResource never see them
        /// null; stats are left for the caller to fill.
        /// </summary>
        public Turret()
        {
            position = new Vector2();
            energyReports = new System.Collections.Concurrent.ConcurrentQueue<float>();
            energyUsed = new System.Collections.Concurrent.ConcurrentQueue<float>();
            
            spreadGain = 0;
            spreadLose = 0;
            charged = false;
            isSiege = false;

            burstTimer = 0; burstToGo = 0; burstCount = 0; burstPeriod = 0;

            fireRateGain = 0;

            burstOverride = false;
        }

        /// <summary>
        /// this method instantiates the telegraphic charge textures, pass the 
        /// intended laser size to this so it knows how big the charge jitter textures
        /// should be
        /// </summary>
        /// <param name="width">float width,
        /// intended laser size</param>
        public void InitTelegraphicCharg(float width)
        {
            // chargingPrimitive is created only here, so updatePosition's telegraph block depends
            // on this call having been made.
            teleCharge = true;
            teleChargeWidth = width;
            chargingPrimitive = Primitive.CreateSquare(1);
            chargingPrimitive.technique = chargingPrimitive.effect.Techniques["ChargeRectangleTechnique"];
        }

        /// <summary>
        /// This methods takes the art number indicated by int artIn, loads the corresponding art files,
        /// is used so that the animation class can reference the same art as the starship for the same art
        /// of turret, the art number must match the library index for samples in the turret library screen
        /// </summary>
        /// <param name="artIn">int artIn,
        /// the index of the art for the turret</param>
        public void setArt(int artIn)
        {
            // An index of -1, or rendering turned off, leaves all four textures and origin
            // untouched. origin is the diffuse texture's centre using integer halves, so a 65x32
            // texture gives (32, 16).
            if (artIn != -1 && CONFIG.rendering)
            { 
                art = SCREEN_MANAGER.TurretDifs[artIn];
                emit = SCREEN_MANAGER.TurretEmits[artIn];
                spec = SCREEN_MANAGER.TurretSpecs[artIn];
                bump = SCREEN_MANAGER.TurretBumps[artIn];
                origin = new Vector2(art.Width / 2, art.Height / 2);
            }
        }

        /// <summary>
        /// Stays null when a turret is read with an affix count of zero; writeData writes a null
        /// list as count 0.
        /// </summary>
        public List<TurretAffix> affixes;

        /// <summary>
        /// constructor that reads a turret from a binary stream coming in from the network.
        /// it expects the turret type, the affix count followed by each affix, and a closing flag
        /// </summary>
        /// <param name="r">BinaryReader r,
        /// the reader unpacking data to build the turret from</param>
        public Turret(BinaryReader r)
        {
            // Reads in the same order writeData writes: ushort type, int count, one ushort per
            // affix, then a bool. configTurret fills the stats from the type before the affixes
            // are read.
            type = (TurretType)r.ReadUInt16();
            TURRET_BAG.configTurret(type, this);

            int count = r.ReadInt32();
            // A count of zero or less reads no affixes and leaves the list null.
            if (count > 0)
            {
                affixes = new List<TurretAffix>(count);
                for (int i = 0; i < count; i++)
                    affixes.Add((TurretAffix)r.ReadUInt16());
            }
                    
            // The closing bool is read only to stay aligned with the stream and is otherwise
            // ignored.
            r.ReadBoolean();
            // The queues and the spread, charge, siege, burst and fire-rate-gain fields are set
            // after configTurret runs, so these values replace anything it assigned to them.
            energyReports = new System.Collections.Concurrent.ConcurrentQueue<float>();
            energyUsed = new System.Collections.Concurrent.ConcurrentQueue<float>();

            spreadGain = 0;
            spreadLose = 0;
            charged = false;
            isSiege = false;

            burstPeriod = 0; burstTimer = 0; burstToGo = 0; burstCount = 0; burstPeriod = 0;

            fireRateGain = 0;

            burstOverride = false;
        }

        /// <summary>
        /// this writes the turret type, the affix count and each affix, and then ends in a false flag
        /// to leave room for growth.
        /// </summary>
        /// <param name="w">BinaryWriter w,
        /// the writer to write this turret into for transmission</param>
        public void writeData(BinaryWriter w)
        {
            // The layout must match the BinaryReader constructor field for field. The closing
            // false is always written and always discarded on read.
            w.Write((ushort)type);
            if (affixes == null)
                w.Write((int)0);
            else
            {
                w.Write(affixes.Count);
                foreach (TurretAffix a in affixes)
                    w.Write((ushort)a);
            }
            w.Write(false);
        }

        /// <summary>
        /// this primitive object is used to create an effect to denote locations on the grid the ship will charge up
        /// energy or ammo for its next shot
        /// </summary>
        Primitive chargingPrimitive;
        /// <summary>
        /// this moves the turret's offset by the ship's rotation to find out where the turret should be,
        /// does not set where it should be in the arc, just that the turret is alinged to the ship properly.
        /// additionally it charges its ammo or energy
        /// </summary>
        public void updatePosition(float elapsed, BattleSession session)
        {
            // The cooldown advances scaled by ship.tempFireRate and stops once it reaches maxRate.
            // Example: maxRate 0.1, tempFireRate 2, frames of 1/60 s take 3 frames. fired is
            // cleared only after a full cooldown passes with no new shot, so it stays true during
            // sustained fire.
            if (minTimer < maxRate)
                minTimer += elapsed * ship.tempFireRate;
            else
                fired = false;

            #region burstFire

            // A running burst, armed by tryFire, fires at most one shot per frame each time
            // burstTimer passes burstPeriod. Subtracting the period keeps leftover time. Example:
            // period 0.1 gives shots at just over 0.1, 0.2 and 0.3 s.
            if (burstToGo > 0)
            {
                burstTimer += elapsed;
                if (burstTimer > burstPeriod)
                {
                    burstTimer -= burstPeriod;
                    burstToGo -= 1;
                    // The override lets tryFire's bullet branch skip the cooldown check, and it is
                    // lowered right after so ordinary calls stay gated.
                    burstOverride = true;
                    tryFire(session);
                    burstOverride = false;
                    if (burstToGo <= 0)
                        burstInProgress = false;
                }

            }

            #endregion

            #region chargedfire

            /// if is has a capacitor for its shot it need to charge it
            if (charging)
            {
                chargeParticleTimer += elapsed;
                chargeTimer += elapsed;

                // Fraction of the charge completed, from 0 toward 1.
                float chargeProgress = (chargeTimer / chargeDuration);
                #region addparticle(s)
                Vector2 muzzle = Vector2.Zero;
                // Direction for angle θ is (sin θ, cos(θ+π)) = (sin θ, -cos θ), so angle 0 points
                // toward negative Y. The same convention is used for bullets and beams.
                muzzle.X = (float)Math.Sin(rotationAngle);
                muzzle.Y = (float)Math.Cos(rotationAngle + Math.PI);
                muzzle = Vector2.Normalize(muzzle);
                muzzle = position + muzzle * this.barrelLength;
                chargePos = new Vector3(muzzle, 0);

                // Particles spawn only during the first 90% of the charge, with intervals
                // shrinking as it fills. With spawnFreq 1/70, the gap is about 0.0168 s at the
                // start and about 0.0096 s at halfway. The while loop emits several per frame when
                // elapsed spans several gaps.
                if (chargeProgress < 0.90f)
                {
                    float freq = spawnFreq * (1 - chargeProgress) + .0025f;
                    while (chargeParticleTimer > freq)
                    {
                        chargeParticleTimer -= freq;
                        // The second particle vector comes from RANDOM.getCirclePoint3 with a
                        // random argument from 0 to 45, divided by 70*spawnFreq. That divisor is 1
                        // at the default spawnFreq.
                        Vector3 pos = (RANDOM.getCirclePoint3((float)RANDOM.getRandomNumber(0, 45))) / (70 * spawnFreq);
                        PARTICLE.systems[25].addParticle(chargePos,
                                                    pos,
                                                    chargeVec3Col, 1.5f, 1.2f);
                    }
                }
                #endregion
                // On completion the state flips to finished before tryFire is called. This lets
                // tryFire pass the charge gate into the beam or bullet branch, which clears
                // chargeFinished and chargeTimer for the next cycle.
                if (chargeTimer >= chargeDuration)
                {
                    charging = false;
                    chargeFinished = true;
                    PARTICLE.systems[26].addParticle(chargePos,
                                                    chargeVec3Col,
                                                    50, 150, 10, 50, .25f);
                    tryFire(session);
                }
            }
            #endregion

            #region turret spread control
            // Spread recovers at spreadLose per second down to the floor
            // minSpread*tempGunAccuracy. It applies only to turrets whose shots grow spread, as
            // set in tryFire.
            if (spreadGain > 0)
            {
                float spread = minSpread * ship.tempGunAccuracy;
                inaccuracy -= spreadLose * elapsed;
                if (inaccuracy < spread)
                    inaccuracy = spread;
            }
            #endregion

            #region turret firerate gaim
            // The ramp works in shots per second. Example: maxRate 0.2 (5/s), fireRateGain 2 and
            // elapsed 0.5 give 6/s, so maxRate becomes about 0.167. fireRateMax is the floor. When
            // fired is false, maxRate snaps back to fireRateMin.
            if (fireRateGain > 0)
            {
                if (fired)
                {
                    float rate = 1.0f / maxRate;
                    rate += fireRateGain * elapsed;
                    maxRate = 1.0f / rate;
                    if (maxRate < fireRateMax)
                        maxRate = fireRateMax;
                }
                else
                    this.maxRate = fireRateMin;
            }
            #endregion

            /// before it charges it may need to relaod
            #region determine your reload duraion
            if (useAmmo)
            {
                // A reload starts only once the magazine holds less than one shot's cost.
                if (energy < shotCost)
                {
                    // The duration is looked up once from substrings of the type name. The checks
                    // run in order, so a later match overwrites an earlier one. With no match, the
                    // value stays 0, the lookup repeats each frame, and the reload completes on
                    // the first frame with a queued report.
                    if (reloadDuration == 0)
                    {
                        /// because turret names are standardized we can pull reload values straight out of the name
                        string turretNameA = type.ToString();
                        if (turretNameA.Contains("f_"))
                        {
                            reloadSound = 62;
                            reloadDuration = 2f;
                        }
                        if (turretNameA.Contains("t_"))
                        {
                            reloadSound = 63;
                            reloadDuration = 4f;
                        }
                        if (turretNameA.Contains("s_"))
                        {
                            reloadSound = 64;
                            reloadDuration = 6f;
                        }
                        if (turretNameA.Contains("m_"))
                        {
                            reloadSound = 65;
                            reloadDuration = 8f;
                        }
                        if (turretNameA.Contains("l_"))
                        {
                            reloadSound = 66;
                            reloadDuration = 10f;
                        }
                        if (turretNameA.Contains("h_"))
                        {
                            reloadSound = 67;
                            reloadDuration = 12f;
                        }
                    }
                    /// if the timer has run out and a refill has been reported,
                    /// reload, the turret regaining all of its ammo
                    if (energyReports.Count > 0)
                    {
                        reloadTimer += elapsed * ship.tempTurReload;
                        float f;
                        if (reloadTimer >= reloadDuration)
                        { 
                            if (energyReports.TryDequeue(out f))
                            {
                                magSizeMult = ship.tempMagazineSize;
                                energy = maxEnergy;
                                reloadTimer = 0;
                                if (CONFIG.sound)
                                    SCREEN_MANAGER.GameSounds[reloadSound].playAt(position);
                            }
                        }
                    }
                }
            }
            else
            {
                // In energy mode the queue is drained each frame, so only the most recent report
                // remains as energy.
                float f;
                while (energyReports.TryDequeue(out f))
                {
                    energy = f;
                }
            }
            #endregion

            // Traverse speed in radians per second. On the player's own ship it also gets the
            // tracking talent when the matching ammo or energy talent is held.
            float mod = rotationSpeed * ship.tempTurTraverse;
            if (ship == PLAYER.currentShip)
            {
                /// if in use ammo mode, and you have the talent, or not in use amm mode and you have the talent, then it will use the tracking multiplier
                if (useAmmo && PLAYER.talents.ammoTracking || !useAmmo && PLAYER.talents.energyTracking)
                    mod *= PLAYER.talents.turTracking;
            }
            ///MATH TIME
            if (fullCircle)
            {
                // Both the ship-relative target and localRotation are wrapped into [-π, π].
                // isBigger marks a gap over π, where the shorter turn crosses the ±π seam.
                // Example: local 3.0, target -3.0 turns upward toward -3.0+2π ≈ 3.28, wraps past
                // π, and then snaps to -3.0.
                float temprotate = desiredAngle - ship.rotationAngle;
                while (localRotation > MathHelper.Pi)
                    localRotation -= MathHelper.TwoPi;
                while (localRotation < -MathHelper.Pi)
                    localRotation += MathHelper.TwoPi;

                while (temprotate > MathHelper.Pi)
                    temprotate -= MathHelper.TwoPi;
                while (temprotate < -MathHelper.Pi)
                    temprotate += MathHelper.TwoPi;

                bool isBigger = Math.Abs((temprotate - localRotation)) > MathHelper.Pi;

                // Target above the current angle: the long gap turns downward against the target
                // shifted by -2π, and the short gap steps up. Either way it snaps to the target
                // instead of overshooting.
                if (temprotate > localRotation)
                {
                    if (isBigger)
                    {
                        float bigger = temprotate - MathHelper.TwoPi;
                        float newR = localRotation - mod * elapsed;
                        if (newR > bigger)
                        {
                            localRotation = newR;
                            if (localRotation < -MathHelper.Pi)
                                localRotation += MathHelper.TwoPi;
                        }
                        else
                        {
                            localRotation = temprotate;
                        }
                    }
                    else
                    {
                        if (localRotation + mod * elapsed <= temprotate)
                            localRotation += mod * elapsed;
                        else
                            localRotation = temprotate;
                    }
                }
                else if (temprotate < localRotation)
                {
                    if (isBigger)
                    {
                        float bigger = temprotate + MathHelper.TwoPi;
                        float newR = localRotation + mod * elapsed;
                        if (newR < bigger)
                        {
                            localRotation = newR;
                            if (localRotation > MathHelper.Pi)
                                localRotation -= MathHelper.TwoPi;
                        }
                        else
                        {
                            localRotation = temprotate;
                        }
                    }
                    else
                    {
                        if (localRotation - mod * elapsed >= temprotate)
                            localRotation -= mod * elapsed;
                        else
                            localRotation = temprotate;
                    }
                }
            }
            else
            {
                // In limited-arc mode the target is measured from the mount's centre. Each branch
                // steps while inside both the arc and the target, snaps to the target if the step
                // would pass it, or clamps to ±arc if the step would leave the arc. If both would
                // be passed, nothing moves this frame. Example: arc 0.5, local 0.45, target 1.0,
                // step 0.1 gives 0.5.
                float temprotate = desiredAngle - ship.rotationAngle - direction;
                while (localRotation > MathHelper.Pi)
                    localRotation -= MathHelper.TwoPi;
                while (localRotation < -MathHelper.Pi)
                    localRotation += MathHelper.TwoPi;

                while (temprotate > MathHelper.Pi)
                    temprotate -= MathHelper.TwoPi;
                while (temprotate < -MathHelper.Pi)
                    temprotate += MathHelper.TwoPi;

                #region firstfull

                if (temprotate > localRotation)
                {
                    if (localRotation + mod * elapsed <= arc && localRotation + mod * elapsed <= temprotate)
                        localRotation += mod * elapsed;
                    else if (localRotation + mod * elapsed <= arc)
                        localRotation = temprotate;
                    else if (localRotation + mod * elapsed <= temprotate)
                        localRotation = arc;
                }
                else if (temprotate < localRotation)
                {
                    if (localRotation - mod * elapsed >= -arc && localRotation - mod * elapsed >= temprotate)
                        localRotation -= mod * elapsed;
                    else if (localRotation - mod * elapsed >= -arc)
                        localRotation = temprotate;
                    else if (localRotation - mod * elapsed >= temprotate)
                        localRotation = -arc;
                }

                #endregion
            }

            #region charge mod for lasers
            // The telegraph rectangle is placed only for a visible turret in the player's session
            // while VNavigationRev3 is the active screen. It is sized range by teleChargeWidth,
            // and ParameteraA gets the charge fraction. The Contains check adds it to
            // complexWorldGui only once across frames.
            if (visible && teleCharge && session == PLAYER.currentSession && SCREEN_MANAGER.ActiveScreen is VNavigationRev3)
            {

                chargingPrimitive.SetPosition(new Vector3(position, 0), new Vector3(0, 0, 0), new Vector3(range, teleChargeWidth, 1), rotationAngle);
                chargingPrimitive.color = new Vector4(.75f, .95f, 1, .15f);
                chargingPrimitive.ParameteraA = chargeTimer / chargeDuration;
                if (!VNavigationRev3.complexWorldGui.Contains(chargingPrimitive))
                    VNavigationRev3.complexWorldGui.Add(chargingPrimitive);
            }
            #endregion
        }



        /// <summary>
        /// identifies from what angle this turret should be able to hit a given circle (vector2)
        /// </summary>
        /// <param name="aim"></param>
        public void setAim(Vector2 aim)
        {
            // Uses the current position, so findTranslation should already have run this frame.
            // aimSpot is copied into each bullet's aim field by tryFire.
            desiredAngle = SCREEN_MANAGER.VectorToAngle(aim - position);
            aimSpot = aim;
        }

        /// <summary>
        /// this method updates the turrets visibility by checking the alpha of the tiles it sits on
        /// </summary>
        public void checkHealth()
        {
            // The bounds check runs first, so the pivot index and the one after it both exist.
            // Both entries need alpha above 200, and tryFire will not shoot while visible is
            // false.
            visible = (pivotTile + 1) < ship.botD.Length && ship.botD[pivotTile].A > 200 && ship.botD[pivotTile + 1].A > 200;
        }

        /// <summary>
        /// this method updates the position of this turret by using its offset and position as a point that
        /// rotates around the ship's anchor, the origin of its art. it also calculates the rotation angle this
        /// turret should face, its position relative to the ship's art and its rotation relative to the ship's, for 
        /// creating grids for shooting offsetting etc.
        /// </summary>
        public void findTranslation()
        {
            // World facing is wrapped by at most one 2π step each way, and localRotation gets the
            // same single-step wrap.
            rotationAngle = localRotation + ship.rotationAngle + direction;

            if (rotationAngle > MathHelper.Pi)
                rotationAngle -= MathHelper.TwoPi;
            if (rotationAngle < -MathHelper.Pi)
                rotationAngle += MathHelper.TwoPi;

            if (localRotation > MathHelper.Pi)
                localRotation -= MathHelper.TwoPi;
            if (localRotation < -MathHelper.Pi)
                localRotation += MathHelper.TwoPi;

            // The mount offset, shifted by the ship's artCenter minus artOrigin, is rotated by the
            // ship's angle and added to its position. Example: offset (10, 0) with centre equal to
            // origin at angle π/2 becomes (0, 10) from ship.position.
            Matrix rotateMatrix = Matrix.CreateRotationZ(ship.rotationAngle);
            position = Vector2.Transform((this.offset + ship.artCenter - ship.artOrigin), rotateMatrix) + ship.position;
        }

        /// <summary>
        /// this returns whether or not this turret over the course of a turn could fire at all of the indicated arcs.  
        /// it exists for the AI to determine if it should pay attention to homing movements that dont quite line it up on its own
        /// </summary>
        /// <param name="arcIndex"></param>
        /// <returns></returns>
        public bool couldFireInArc(int arcIndex)
        {
            // Indices 0 to 7 map to angles in π/4 steps: 0 is -3π/4, 3 is 0, and 7 is ±π.
            // Out-of-range indices are rejected before any other test.
            if (arcIndex < 0 || arcIndex > 7)
            {
                return false;
            }
            if (fullCircle)
            {
                return true;
            }
            // A narrow mount (arc ≤ π/16) counts for the index that Console.getArcIndex gives for
            // its centre direction, even if the exact test angle lies outside its arc.
            if (Console.getArcIndex(MathHelper.WrapAngle(direction)) == arcIndex && arc <= MathHelper.Pi / 16)
            {
                return true;
            }
            switch (arcIndex)
            {
                case 0:
                    if (this.canFireAtAngle(-MathHelper.Pi * (3f / 4)))
                    {
                        return true;
                    }
                    break;
                case 1:
                    if (this.canFireAtAngle(-MathHelper.PiOver2))
                    {
                        return true;
                    }
                    break;
                case 2:
                    if (this.canFireAtAngle(-MathHelper.PiOver4))
                    {
                        return true;
                    }
                    break;

                case 3:
                    if (this.canFireAtAngle(0.0f))
                    {
                        return true;
                    }
                    break;
                case 4:
                    if (this.canFireAtAngle(MathHelper.PiOver4))
                    {
                        return true;
                    }
                    break;
                case 5:
                    if (this.canFireAtAngle(MathHelper.PiOver2))
                    {
                        return true;
                    }
                    break;
                case 6:
                    if (this.canFireAtAngle(MathHelper.Pi * (3f / 4)))
                    {
                        return true;
                    }
                    break;
                case 7:
                    // Index 7 tests both π and -π, so either representation of straight back is
                    // accepted.
                    if (this.canFireAtAngle(MathHelper.Pi) || canFireAtAngle(-MathHelper.Pi))
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// this determines whether this turret could fire if it were at a given angle in its arc.
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        bool canFireAtAngle(float angle)
        {
            // An arc of π or more, or fullCircle, covers every angle. A zero arc requires the
            // angle to equal direction exactly. Otherwise the wrapped angle minus the wrapped
            // direction must lie within [-arc, arc]. Example: direction π/2, arc π/4, angle π/4
            // gives -π/4, which passes.
            if (arc >= Math.PI)
                return true;
            if (fullCircle)
                return true;
            if (arc == 0)
            {
                if (angle != direction)
                    return false;
                else
                    return true;
            }
            float arcIn = MathHelper.WrapAngle(-arc);
            float arcOut = MathHelper.WrapAngle(arc);
            float centerArc = MathHelper.WrapAngle(direction);
            float targetAngle = MathHelper.WrapAngle(angle);
            targetAngle -= centerArc;
            centerArc = 0;
            if (targetAngle >= arcIn && targetAngle <= centerArc)
                return true;
            if (targetAngle <= arcOut && targetAngle >= centerArc)
                return true;
            return false;

        }

        /// <summary>
        /// this plays the turret's sound effect of firing at its position when sound is on and the
        /// turret's ship is on the player's current grid
        /// </summary>
        public void playSound()
        {
            // Plays only with sound enabled and when the ship's grid matches the player's current
            // session grid; it reads PLAYER.currentSession.grid directly.
            if (CONFIG.sound && ship.grid == PLAYER.currentSession.grid)
            {
                SCREEN_MANAGER.GameSounds[outSoundIndex].playAt(position);
            }
        }

        public void addBarrel(Vector2 offset)
        {
            // The list is created on the first barrel added.
            if (barrels == null)
                barrels = new List<Vector2>();

            barrels.Add(offset);
        }

        /// <summary>
        /// when the turret fires it needs to spend energy has to work well, this way it determines 
        /// whether or not to spend energy and if it will do so whether or not it allows something else 
        /// to play into performing those actions so there are multiple tries to use the turret and only 
        /// downstream does it use the energy
        /// </summary>
        void useResource()
        {
            // A double-shot roll on an ammo turret never resets minTimer, so the cooldown gate
            // stays open for the next call. The player's own ship pays nothing with freeDoubles,
            // and gains a FlurryStatus when it has that talent. On energy turrets it resets the
            // cooldown and pays and reports half the cost.
            if (ship.tempDoubleShot > 0 && RANDOM.chance(ship.tempDoubleShot))
            {
                if (useAmmo)
                {
                    if (ship == PLAYER.currentShip)
                    {
                        if (!PLAYER.talents.freeDoubles)
                            energy -= shotCost;
                        if (PLAYER.talents.flurry)
                        {
                            // Example: maxRate 0.2 on a ship with 4 turrets passes 0.2*30/4 = 1.5.
                            ship.status.Add(new FlurryStatus(maxRate * 30 / ship.turrets.Length, PLAYER.talents.hotSwap));
                        }
                    }
                    else
                        energy -= shotCost;
                }
                else
                {
                    if (ship == PLAYER.currentShip)
                    {
                        if (PLAYER.talents.fluxResonance)
                        {
                            // Uses an exact type match, and the loop does not break, so the last
                            // matching status wins. If none exists, one is created with a starting
                            // pace of 2, or 1 with efficientEnergyStacks, and the shot cost is fed
                            // to it.
                            EnergyTurretStacking etc = null;
                            foreach (StatusEffect ste in ship.status)
                            {
                                if (ste.GetType() == typeof(EnergyTurretStacking))
                                {
                                    etc = (EnergyTurretStacking)ste;
                                }
                            }

                            if(etc == null)
                            {
                                float startPace = 2;
                                if (PLAYER.talents.efficientEnergyStacks)
                                    startPace = 1;
                                etc = new EnergyTurretStacking(startPace);
                                etc.reverb = PLAYER.talents.energyReverb;
                                etc.crescendo = PLAYER.talents.fluxCrescendo;
                                ship.status.Add(etc);
                            }
                            etc.addEnergy(shotCost);
                        }
                    }
                    minTimer = 0;
                    energy -= shotCost / 2;
                    energyUsed.Enqueue(shotCost / 2);
                }
            }
            else
            {
                // The ammo-saving talent resets the cooldown but spends nothing, so the shot is
                // free.
                if (useAmmo && ship == PLAYER.currentShip && PLAYER.talents.ammoEfficient && RANDOM.chance(PLAYER.talents.saveAmmoChance))
                {
                    minTimer = 0;
                    return;
                }
                if (!useAmmo)
                {
                    if (ship == PLAYER.currentShip)
                    {
                        if (PLAYER.talents.fluxResonance)
                        {
                            EnergyTurretStacking etc = null;
                            foreach (StatusEffect ste in ship.status)
                            {
                                if (ste.GetType() == typeof(EnergyTurretStacking))
                                {
                                    etc = (EnergyTurretStacking)ste;
                                }
                            }
                            if (etc == null)
                            {
                                float startPace = 2;
                                if (PLAYER.talents.efficientEnergyStacks)
                                    startPace = 1;
                                etc = new EnergyTurretStacking(startPace);
                                etc.reverb = PLAYER.talents.energyReverb;
                                etc.crescendo = PLAYER.talents.fluxCrescendo;
                                ship.status.Add(etc);
                            }
                            etc.addEnergy(shotCost);
                        }
                    }
                }
                // Normal path: reset the cooldown and pay the full cost, which energy turrets also
                // report. Example: energy 30 and shotCost 8 leave 22 with 8 enqueued.
                minTimer = 0;
                energy -= shotCost;
                if (!useAmmo)
                    energyUsed.Enqueue(shotCost);
            }
        }

        /// <summary>
        /// Summary of tryfire - lemme tell you about tryfire.
        /// 
        /// the intial if makes sure that the turret is allowed to fire based on whether it requires 
        /// the ship to be anchored and whether it is anchored.
        /// the next if checks whether a shot is charged and whether it has charged it - passing through
        /// any checks to see if it can actually fire but in this part everything allows it to go to charge state,
        /// if so it goes ahead and charges the shot, noteet that it charges shots based on weapon type, so the instance
        /// above is so charged fired beam and above that so charged ordinary shot.
        /// the else if handles a beam, and passing through falls to the else for standard shot, this is inefficiently 
        /// ordered as being charged is an uncommon characteristic so it would check it very often beams are more common
        /// so there is no reason for that to be a more inner loop But from there things are stsraightforward, fire it based
        /// on fire rate or other measures according to the solution recorded above, most of the behavior is deciding what kind
        /// of shot type should be fired and then firing it via a packet, with a few management options for things that happen in 
        /// both local and network games, for example animation particle effects
        /// </summary>
        /// <param name="session"></param>
        public void tryFire(BattleSession session)
        {
            // Siege turrets do nothing while the ship is not anchored.
            if (isSiege && !ship.tempAnchored)
                return;

            // For a charged weapon, this call only starts the charge when cooldown, visibility and
            // energy all allow it. The shot comes later from updatePosition, where these
            // conditions are checked again in the shot branch.
            if (charged && !chargeFinished)
            {
                if (minTimer >= maxRate && visible && energy >= shotCost)
                {
                    charging = true;
                }
            }
            else if (isBeam)
            {
                if (charged)
                {
                    chargeFinished = false;
                    chargeTimer = 0;
                }
                // All bulletCount beams must be affordable, but useResource is called only once
                // for the whole volley.
                if (minTimer >= maxRate && visible && energy >= shotCost * bulletCount)
                {
                    playSound();
                    useResource();
                    for (int i = 0; i < bulletCount; i++)
                    {
                        BulletBeam b = BULLETBAG.makeBulletBeam(type);
                        b.damageMod = ship.tempBulletDamageMod;
                        // The offset is uniform in [-0.5, 0.5) times inaccuracy, so an inaccuracy
                        // of 0.2 gives up to ±0.1 rad. The energy accuracy talent scales it on the
                        // player's ship.
                        float inaccRand = (float)(RANDOM.NextDouble()) -.5f;
                        float inacc = inaccuracy * inaccRand;
                        if (!useAmmo)
                        {
                            if (ship == PLAYER.currentShip)
                            {
                                if (PLAYER.talents.energyIncreasedAccuracy)
                                    inacc *= PLAYER.talents.energyInccuracyRatio;
                            }
                        }
                        b.rotationAngle = rotationAngle + inacc;
                        b.direction = new Vector2();
                        b.direction.X = (float)Math.Sin(b.rotationAngle);
                        b.direction.Y = (float)Math.Cos(b.rotationAngle + Math.PI);
                        b.direction = Vector2.Normalize(b.direction);
                        // The barrel offset is rotated by the turret's facing and added to
                        // position. With two barrels, successive beams alternate between them.
                        if (barrels != null)
                        {
                            Matrix rotateMatrix = Matrix.CreateRotationZ(rotationAngle);
                            b.position = Vector2.Transform(barrels[barrelIndex], rotateMatrix) + position;
                            barrelIndex++;
                            if (barrelIndex == barrels.Count)
                                barrelIndex = 0;
                        }
                        else
                            b.position = position + b.direction * barrelLength;
                        if (ship == PLAYER.currentShip)
                        {
                            if (useAmmo)
                            {
                                if (PLAYER.talents.ammoRange)
                                    b.range *= PLAYER.talents.ammoBulletDuration;
                                if (PLAYER.talents.ammoSpeed)
                                    b.range *= PLAYER.talents.ammoBulletSpeed;
                            }
                            else
                            {
                                if (PLAYER.talents.energyRange)
                                    b.range *= PLAYER.talents.ammoBulletDuration;
                            }
                        }
                        // A beam has a range instead of a lifespan, so both the duration and the
                        // speed modifiers scale it.
                        b.range *= ship.tempBulletDuration * ship.tempBulletSpeed;
                        b.source = ship;
                        b.grid = ship.grid;
                        b.visible = true;
                        session.animations.Add(b);
                        b.yeildBonus = this.oreYieldRate + ship.tempOreYield;

                        // Status hooks run in list order, and the first one returning true stops
                        // the rest.
                        foreach(StatusEffect s in ship.status)
                        {
                            if (s.onBulletBeam(ship, b))
                                break;
                        }

                        b.activate(session);
                        if (muzzleFlash != 0 && session == PLAYER.currentSession)
                        {
                            SimplePointAnim muzzleA = ANIMBAG.getSimpleAnim(muzzleFlash);
                            muzzleA.position = b.position;
                            muzzleA.velocity = ship.velocity;
                            muzzleA.rotationAngle = b.rotationAngle;
                            muzzleA.rotationVelocity = 0;
                            muzzleA.glowGroup = ship.id;
                            session.animations.Add(muzzleA);
                        }
                        if (shellCasing != 0 && session == PLAYER.currentSession)
                        {
                            SimplePointAnim cas = ANIMBAG.getSimpleAnim(shellCasing);
                            cas.position = position;
                            // The casing flies backward along the beam at a speed equal to the
                            // template's rotationVelocity magnitude.
                            cas.velocity = -(b.direction * Math.Abs(cas.rotationVelocity));
                            session.newAnims.Enqueue(cas);
                        }
                        // For beams, the onShot hooks and firedRecently run once per beam in the
                        // volley.
                        foreach (StatusEffect s in ship.status)
                        {
                            if (s.onShot(ship, this, session))
                                break;
                        }
                        ship.firedRecently = 20f;
                    }
                }
            }
            else
            {
                if (charged)
                {
                    chargeFinished = false;
                    chargeTimer = 0;
                }
                // With bursts configured, the first call only arms the burst and restarts the
                // cooldown without shooting. updatePosition then fires burstCount shots through
                // the override.
                if (this.burstCount > 0 && !burstInProgress)
                {
                    if (minTimer >= maxRate && energy >= shotCost)
                    {
                        burstToGo = burstCount;
                        burstInProgress = true;
                        minTimer = 0;
                    }
                }
                else
                {
                    // Burst shots skip the cooldown but still need visibility and one shot's
                    // energy.
                    if (minTimer >= maxRate || burstOverride)
                    {
                        if (visible && energy >= shotCost)
                        {
                            playSound();
                            useResource();
                            for (int i = 0; i < bulletCount; i++)
                            {
                                Bullet b = BULLETBAG.makeBullet(type);
                                b.damageMod = ship.tempBulletDamageMod;
                                b.yieldBonus = oreYieldRate + ship.tempOreYield;
                                b.handling = oreHandling * ship.tempOreHandling;
                                b.aim = aimSpot;
                                float inaccRand = (float)(RANDOM.NextDouble()) - .5f;
                                float inacc = inaccuracy * inaccRand;
                                if (!useAmmo)
                                {
                                    if (ship == PLAYER.currentShip)
                                    {
                                        if (PLAYER.talents.energyIncreasedAccuracy)
                                            inacc *= PLAYER.talents.energyInccuracyRatio;
                                    }
                                }
                                b.rotationAngle = rotationAngle + inacc;
                                b.velocity = new Vector2();
                                // Velocity follows the same (sin, -cos) convention as the muzzle,
                                // with magnitude b.speed times ship.tempBulletSpeed.
                                b.velocity.X = (float)Math.Sin(b.rotationAngle) * b.speed * ship.tempBulletSpeed;
                                b.velocity.Y = (float)Math.Cos(b.rotationAngle + Math.PI) * b.speed * ship.tempBulletSpeed;

                                // Spreads multi-projectile volleys: more than one projectile
                                // jitters speed by ±2.5%, and more than six add another ±7.5%.
                                if (bulletCount > 1)
                                    b.velocity *= (1f + (float)(RANDOM.NextDouble() - .5) * .05f);
                                if (bulletCount > 6)
                                    b.velocity *= (1f + (float)(RANDOM.NextDouble() - .5) * .15f);
                                if (ship == PLAYER.currentShip)
                                {
                                    // The player's talents apply only on the player's own ship;
                                    // heightenedReflexes doubles b.speed and halves lifespan.
                                    if (PLAYER.talents.heightenedReflexes)
                                    {
                                        b.speed *= 2;
                                        b.lifespan *= .5f;
                                    }
                                    if (useAmmo)
                                    {
                                        if (PLAYER.talents.ammoRange)
                                            b.lifespan *= PLAYER.talents.ammoBulletDuration;
                                    }
                                    else
                                    {
                                        if (PLAYER.talents.energyRange)
                                            b.lifespan *= PLAYER.talents.ammoBulletDuration;
                                        if (PLAYER.talents.energyDamageCost)
                                            b.damageMod *= PLAYER.talents.energyDamageCostRatio;
                                    }
                                }
                                b.lifespan *= ship.tempBulletDuration;
                                // Spawn point selection: cycle through barrels, else offset along
                                // the velocity by barrelLength. Zero velocity uses position
                                // itself, which avoids normalizing a zero vector.
                                if (barrels != null)
                                {
                                    Matrix rotateMatrix = Matrix.CreateRotationZ(rotationAngle);
                                    b.position = Vector2.Transform(barrels[barrelIndex], rotateMatrix) + position;
                                    barrelIndex++;
                                    if (barrelIndex == barrels.Count)
                                        barrelIndex = 0;
                                }
                                else if (b.velocity != Vector2.Zero)
                                    b.position = position + Vector2.Normalize(b.velocity) * barrelLength;
                                else
                                    b.position = position;

                                // sourceID stays 0 unless some status has an on-hit handler, in
                                // which case the ship's id is attached.
                                if (ship == null)
                                    b.sourceFaction = CONFIG.deadShipFaction;
                                else
                                {
                                    b.sourceFaction = ship.faction;
                                    b.sourceID = 0;
                                    bool checkForIDNeeded = false;
                                    foreach (StatusEffect s in ship.status)
                                    {
                                        if (s.hasOnHit)
                                        {
                                            checkForIDNeeded = true;
                                            break;
                                        }
                                    }
                                    if(checkForIDNeeded)
                                        b.sourceID = ship.id;
                                }
                                b.grid = ship.grid;

                                //For delta LMS calcs, this is that
                                b.velocity += ship.velocity;

                                // The bullet is handed to the session locally, then reported
                                // together with the aim spot.
                                session.localFireShot(b);
                                session.reportTurretFired(ship, this, b, aimSpot, false);

                                // The bullet's own animation is added to the session and started
                                // at its spawn point.
                                if (b.anim != null)
                                {
                                    session.animations.Add(b.anim);
                                    b.anim.position = b.position;
                                }
                                if (muzzleFlash != 0 && session == PLAYER.currentSession)
                                {
                                    SimplePointAnim muzzleA = ANIMBAG.getSimpleAnim(muzzleFlash);
                                    muzzleA.position = b.position;
                                    muzzleA.velocity = ship.velocity;
                                    muzzleA.rotationAngle = b.rotationAngle;
                                    muzzleA.rotationVelocity = 0;
                                    muzzleA.glowGroup = ship.id;
                                    PLAYER.currentSession.animations.Add(muzzleA);
                                }
                                if (shellCasing != 0 && session == PLAYER.currentSession)
                                {
                                    SimplePointAnim cas = ANIMBAG.getSimpleAnim(shellCasing);
                                    cas.position = position;
                                    cas.velocity = -(Vector2.Normalize(b.velocity) * Math.Abs(cas.rotationVelocity));
                                    PLAYER.currentSession.newAnims.Enqueue(cas);
                                }
                                // Each projectile adds spreadGain*tempGunAccuracy to inaccuracy,
                                // up to maxSpread*tempGunAccuracy. A six-projectile volley with
                                // gain 0.01 and accuracy 1 adds up to 0.06.
                                if (spreadGain > 0)
                                {
                                    float spread = maxSpread * ship.tempGunAccuracy;
                                    inaccuracy += spreadGain * ship.tempGunAccuracy;
                                    if (inaccuracy > spread)
                                        inaccuracy = spread;
                                }

                                foreach (StatusEffect s in ship.status)
                                {
                                    if (s.onBullet(ship, b))
                                        break;
                                }
                            }

                            // fired drives the fire-rate ramp in updatePosition. Here the onShot
                            // hooks run once per trigger, not once per projectile.
                            fired = true;
                            foreach (StatusEffect i in ship.status)
                            {
                                if (i.onShot(ship, this, session))
                                    break;
                            }
                            ship.firedRecently = 20f;
                        }
                    }
                }
            }
        }

        public void fireIfGood(byte g, byte i, float margin, BattleSession session)
        {
            // Fires only when rotationAngle is within margin of desiredAngle. Raw values are
            // compared, so 3.1 and -3.1 count as 6.2 apart.
            if ((rotationAngle <= desiredAngle && rotationAngle + margin >= desiredAngle) || (rotationAngle >= desiredAngle && rotationAngle - margin <= desiredAngle))
            {
                this.tryFire(session);
            }
        }

        /// <summary>
        /// this is a flat version of tryFire, with a few features excluded because they would be used for handling
        /// networked input for off ship streams that dont operate with the data availability to implement anyway.
        /// </summary>
        /// <param name="rot"></param>
        /// <param name="vel"></param>
        /// <returns></returns>
        public Bullet netFire(float rot, Vector2 vel)
        {
            // Rebuilds a received shot without cooldown, energy, talent or accuracy handling; the
            // sound always plays.
            playSound();
            if (isBeam)
            {

                // Beams are drawn only when a player session exists. The facing is recomputed from
                // position minus vel, and damageMod is 0. Beams always return null.
                if (PLAYER.currentSession != null)
                {
                    rotationAngle = SCREEN_MANAGER.VectorToAngle(position - vel);
                    BulletBeam b = BULLETBAG.makeBulletBeam(type);
                    b.damageMod = 0;
                    b.rotationAngle = rotationAngle;
                    b.direction = new Vector2();
                    b.direction.X = (float)Math.Sin(b.rotationAngle);
                    b.direction.Y = (float)Math.Cos(b.rotationAngle + Math.PI);
                    b.direction = Vector2.Normalize(b.direction);
                    if (barrels != null)
                    {
                        Matrix rotateMatrix = Matrix.CreateRotationZ(rotationAngle);
                        b.position = Vector2.Transform(barrels[barrelIndex], rotateMatrix) + position;
                        barrelIndex++;
                        if (barrelIndex == barrels.Count)
                            barrelIndex = 0;
                    }
                    else
                        b.position = position + b.direction * barrelLength;
                    b.source = ship;
                    b.grid = ship.grid;
                    b.visible = true;
                    PLAYER.currentSession.animations.Add(b);
                    b.activate(PLAYER.currentSession);
                    if (muzzleFlash != 0)
                    {
                        SimplePointAnim muzzleA = ANIMBAG.getSimpleAnim(muzzleFlash);
                        muzzleA.position = b.position;
                        muzzleA.velocity = ship.velocity;
                        muzzleA.rotationAngle = b.rotationAngle;
                        muzzleA.rotationVelocity = 0;
                        muzzleA.glowGroup = ship.id;
                        PLAYER.currentSession.animations.Add(muzzleA);
                    }
                    if (shellCasing != 0)
                    {
                        SimplePointAnim cas = ANIMBAG.getSimpleAnim(shellCasing);
                        cas.position = position;
                        cas.velocity = -(b.direction * Math.Abs(cas.rotationVelocity));
                        PLAYER.currentSession.newAnims.Enqueue(cas);
                    }
                }
                return null;
            }
            else
            {

                // For bullets, the given angle and velocity are used as-is. localRotation is
                // back-derived so the local traversal continues from the received facing, and the
                // bullet starts at the turret position without barrel offsets.
                rotationAngle = rot;
                localRotation = rotationAngle - ship.rotationAngle - direction;
                Bullet b = BULLETBAG.makeBullet(type);
                b.position = position;
                b.grid = ship.grid;
                b.damageMod = ship.tempBulletDamageMod;
                b.yieldBonus = this.oreYieldRate + ship.tempOreYield;
                b.handling = oreHandling * ship.tempOreHandling;

                b.rotationAngle = rot;
                b.velocity = vel;
                if (ship == null)
                    b.sourceFaction = CONFIG.deadShipFaction;
                else
                {
                    b.sourceFaction = ship.faction;
                    bool checkForIDNeeded = false;
                    foreach (StatusEffect i in ship.status)
                    {
                        if (i.hasOnHit)
                        {
                            checkForIDNeeded = true;
                            break;
                        }
                    }
                    if (checkForIDNeeded)
                        b.sourceID = ship.id;
                }

                // Visual effects are attached only when a player session exists. The returned
                // bullet is not added to any session here.
                if (PLAYER.currentSession != null)
                {

                    if (b.anim != null)
                    {
                        PLAYER.currentSession.animations.Add(b.anim);
                        b.anim.position = b.position;
                    }
                    if (muzzleFlash != 0)
                    {
                        SimplePointAnim muzzleA = ANIMBAG.getSimpleAnim(muzzleFlash);
                        muzzleA.position = position;
                        muzzleA.velocity = ship.velocity;
                        muzzleA.rotationAngle = rotationAngle;
                        muzzleA.rotationVelocity = 0;
                        muzzleA.glowGroup = ship.id;
                        PLAYER.currentSession.animations.Add(muzzleA);
                    }
                    if (shellCasing != 0)
                    {
                        SimplePointAnim cas = ANIMBAG.getSimpleAnim(shellCasing);
                        cas.position = position;
                        cas.velocity = -(Vector2.Normalize(b.velocity) * Math.Abs(cas.rotationVelocity));
                        PLAYER.currentSession.newAnims.Enqueue(cas);
                    }
                }

                return b;
            }
        }
    }
}
