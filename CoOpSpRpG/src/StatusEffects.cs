/*
 * Defines timed status effects attached to ships: a base class whose virtual hooks do nothing by
 * default, a tuning summary effect, three pooled timed effects and a turret enrage effect. On each
 * update an effect multiplies or adds its factors into the ship's temporary stat fields and
 * returns true once it has ended; effects that also touch the MicroCosm report their end there
 * through a finished flag. Durations run either through the base class's maintain, which counts
 * timer up to duration, or by counting timer down in the pooled classes, which then enqueue
 * themselves on a static buffer for reuse through reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Lidgren.Network;

namespace CoOpSpRpG
{
    /// <summary>
    /// Summarizes tuning: one set of factors pushed into the ship on every update, plus reactive
    /// features configured by the set methods and driven by the combat hooks. Its lifetime comes
    /// from maintain, and finished carries the end over to the MicroCosm-side update.
    /// </summary>
    public class StatStatus : StatusEffect
    {
        /// <summary>
        /// Any value other than 1 also sets hasOnHit, and setting it back to 1 leaves hasOnHit
        /// true.
        /// </summary>
        public float turnSlow
        {
            get
            {
                return _turnSlow;
            }

            set
            {
                _turnSlow = value;
                if (_turnSlow != 1)
                {
                    hasOnHit = true;
                }
            }
        }
        /// <summary>
        /// A value of 1 leaves each fired bullet's shield damage multiplier untouched in onBullet.
        /// </summary>
        public float tempBulletShieldMult = 1f;
        private float _turnSlow = 1f;

        /// <summary>
        /// Fire rate and damage factors handed to TurretEnrageStatus; setEnrage raises both above 1
        /// for positive stacks.
        /// </summary>
        public float enrageRate = 1f;
        public float enrageDMG = 1f;
        public float hardenRate = 1f;

        /// <summary>
        /// Applied to the target's velocity on every landed bullet, missile or pulse, so 0.9
        /// removes a tenth of its velocity per hit.
        /// </summary>
        public float shotSlowRate = 1f;
        
        /// <summary>
        /// The changes to ore yield due from a drill
        /// </summary>
        public float tempOreYield;

        /// <summary>
        /// The changes to forward acceleration
        /// </summary>
        public float tempSpeed;
        /// <summary>
        /// The change to fire multiplier that this has
        /// </summary>
        public float tempFireRate;
        /// <summary>
        /// The changes to turret traverse rate
        /// </summary>
        public float tempTurTraverse;
        /// <summary>
        /// the changes to turret reloading
        /// </summary>
        public float tempTurReload;
        /// <summary>
        /// the changes to bullet lifespan
        /// </summary>
        public float tempBulletDuration;

        /// <summary>
        /// the changes to boost charge
        /// </summary>
        public float tempBoostCharge;
        /// <summary>
        /// the changes to ship rotation rate
        /// </summary>
        public float tempTurn;
        /// <summary>
        /// the changes to ship lateral acceleration
        /// </summary>
        public float tempStraff;
        /// <summary>
        /// the changes to ship drag multiplier
        /// </summary>
        public float tempDragMult;
        /// <summary>
        /// the changes to beam charge and duration
        /// </summary>
        public float tempBeamZap;
        /// <summary>
        /// the changes to beam tick frequency
        /// </summary>
        public float tempBeamRate;
        /// <summary>
        /// the changes to energy turret shot cost
        /// </summary>
        public float tempEnergyShotCost = 1f;

        /// <summary>
        /// Multiplicative factors with a neutral value of 1, which leaves the ship unchanged in
        /// update.
        /// </summary>
        public float tempBulletDamageMod = 1f;
        public float tempArmorHardness = 1f;
        public float tempShieldHardness = 1f;
        public float tempScan = 1f;
        public float tempMissileHard;
        public float tempBeamHard;
        public float tempMagazineSize;
        public float tempShotCost;
        public float tempHardness;
        public float tempShieldStore;
        public float tempShieldGen;
        public float tempMissileTrack;
        public float tempMissileDur;
        public float tempBulletArmorMult;
        /// <summary>
        /// These two are added rather than multiplied in update, so their neutral value is 0, and
        /// the tooltip checks them against 0.
        /// </summary>
        public float tempDoubleShot;
        public float tempDodge;

        /// <summary>
        /// Charges gained one at a time in update up to amsChargesMax, then spent on missiles that
        /// target this ship.
        /// </summary>
        private int amsCharges = 0;
        public int amsChargesMax = 0;
        public float amsRecharge = 0;
        public float amsRange = 0;
        private float amsTimer = 0;

        /// <summary>
        /// Charges gained one at a time up to absChargesMax; each bullet or pulse hit spends one.
        /// </summary>
        private int absCharges = 0;
        public int absChargesMax = 0;
        public float absRecharge = 0;
        private float absTimer = 0;

        /// <summary>
        /// The cool down on turret enrage from taking a shot
        /// </summary>
        public float enrageCD = 0;
        /// <summary>
        /// the duration of the turrent enrage
        /// </summary>
        public float enrageDuration = 0;
        /// <summary>
        /// Restarted at enrageCD by every bullet or beam shot and counted down in update; reaching
        /// zero arms canEnrage.
        /// </summary>
        public float enrageTimer = 0;
        /// <summary>
        /// Starts false, so the very first shot never enrages; it turns true only after enrageTimer
        /// has run out.
        /// </summary>
        private bool canEnrage = false;

        /// <summary>
        /// The cool downof hardening when damaged
        /// </summary>
        public float hardenCD = 0;
        /// <summary>
        /// the duration of hardening
        /// </summary>
        public float hardenDuration = 0;
        /// <summary>
        /// Restarted at hardenCD by every damage event and counted down in update; reaching zero
        /// arms canHarden.
        /// </summary>
        public float hardenTimer = 0;
        private bool canHarden = false;

        public float zapChance = 0;

        /// <summary>
        /// Set when the ship side ends the effect, then returned by the MicroCosm update so both
        /// sides drop it.
        /// </summary>
        private bool finished = false;
        /// <summary>
        /// timer keeps its default of 0, and maintain counts it up toward dur. tempOreYield starts
        /// at 0 instead of 1 because update adds it.
        /// </summary>
        public StatStatus(float dur)
        {

            duration = dur;
            isDebuff = false;
            visibleTimer = false;
            icon = new Microsoft.Xna.Framework.Rectangle(68, 1, 32, 32);
            tempSpeed = 1f;
            tempFireRate = 1f;
            tempTurTraverse = 1f;
            tempTurReload = 1f;
            tempBulletDuration = 1f;
            tempBoostCharge = 1f;
            tempTurn = 1f;
            tempStraff = 1f;
            tempDragMult = 1f;
            tempBeamZap = 1f;
            tempBeamRate = 1f;
            tempEnergyShotCost = 1f;
            tempBulletDamageMod = 1f;
            tempArmorHardness = 1f;
            tempShieldHardness = 1f;
            tempScan = 1f;
            tempHardness = 1f;
            tempMissileHard = 1f;
            tempBeamHard = 1f;
            tempMagazineSize = 1f;
            tempShotCost = 1f;
            tempShieldStore = 1f;
            tempShieldGen = 1f;
            tempOreYield = 0f;
        }

        /// <summary>
        /// Zero stacks returns early and leaves the maximum at 0, so no charges ever accrue.
        /// Example with 40 stacks: 1 + 40 / 20 = 3 charges by integer division, a recharge of 5 +
        /// 55 * 100 / 140 ≈ 44.3, and a range of 280.
        /// </summary>
        public void setAMS(int stacks)
        {
            if (stacks == 0)
            {
                return;
            }
            float s = (float)stacks;
            amsChargesMax = 1 + stacks / 20;
            amsRecharge = 5f + 55f * (100 / (100 + s));
            amsRange = 200 + stacks + stacks;
        }

        /// <summary>
        /// Example with 20 stacks: 1 + 20 / 10 = 3 charges and a recharge of 3 + 30 * 100 / 120 =
        /// 28. The recharge approaches 3 as stacks grow.
        /// </summary>
        public void setABS(int stacks)
        {
            if (stacks == 0)
            {
                return;
            }
            float s = (float)stacks;
            absChargesMax = 1 + stacks / 10;
            absRecharge = 3 + 30 * (100 / (100 + s));
        }

        /// <summary>
        /// Example with 20 stacks: rate 1.3 and damage 1.2, with a fixed cooldown of 45 and
        /// duration of 10. Without a call enrageCD stays 0, which keeps canEnrage false forever.
        /// </summary>
        public void setEnrage(int stacks)
        {
            if (stacks == 0)
            {
                return;
            }
            enrageCD = 45f;
            enrageDuration = 10f;
            enrageRate = 1f + 0.015f * stacks;
            enrageDMG = 1f + 0.01f * stacks;
        }

        /// <summary>
        /// Example with 20 stacks: hardenRate 0.8, passed to HardenEffect when the ship takes
        /// damage after the cooldown.
        /// </summary>
        public void setHarden(int stacks)
        {
            if (stacks == 0)
            {
                return;
            }
            hardenCD = 45f;
            hardenDuration = 10f;
            hardenRate = 1f - 0.01f * stacks;
        }

        /// <summary>
        /// Returns true only for a hit that consumed an ABS charge; with no charges left it defers
        /// to the base, which returns false.
        /// </summary>
        public override bool onHitByBullet(Ship ship, Bullet bullet, BattleSession session)
        {
            if (absCharges > 0)
            {
                absCharges--;
                return true;
            }
            return base.onHitByBullet(ship, bullet, session);
        }
        public override bool onHitByPulse(Ship ship, BulletBeam pulse, BattleSession session)
        {
            if (absCharges > 0)
            {
                absCharges--;
                return true;
            }
            return base.onHitByPulse(ship, pulse, session);
        }
        /// <summary>
        /// Landed bullets, missiles and pulses all route to applyOnHits, with a pulse using its end
        /// point as the impact spot.
        /// </summary>
        public override void onBulletLanded(Ship origin, Ship target, Bullet b, BattleSession session)
        {
            applyOnHits(b.position, target, session);
        }
        public override void onMissileLanded(Ship origin, Ship target, Missile b, BattleSession session)
        {
            applyOnHits(b.position, target, session);
        }
        public override void onPulseLanded(Ship origin, Ship target, BulletBeam b, BattleSession session)
        {
            applyOnHits(b.end, target, session);
        }
        /// <summary>
        /// The first shot after a full enrageCD with no bullet or beam shot in between queues one
        /// TurretEnrageStatus. Each shot then restarts enrageTimer, so steady fire never re-arms
        /// it.
        /// </summary>
        public override bool onBullet(Ship ship, Bullet b)
        {
            if (canEnrage)
            {
                canEnrage = false;
                ship.newEffects.Enqueue(new TurretEnrageStatus(enrageDuration, enrageRate, enrageDMG));
            }
            if (tempBulletArmorMult != 1)
            {
                b.armorDamageMulti *= tempBulletArmorMult;
            }
            if (tempBulletShieldMult != 1)
            {
                b.shieldDamageMulti *= tempBulletShieldMult;
            }
            enrageTimer = enrageCD;
            return base.onBullet(ship, b);
        }
        public override bool onBulletBeam(Ship ship, BulletBeam b)
        {
            if (canEnrage)
            {
                canEnrage = false;
                ship.newEffects.Enqueue(new TurretEnrageStatus(enrageDuration, enrageRate, enrageDMG));
            }
            enrageTimer = enrageCD;
            return base.onBulletBeam(ship, b);
        }
        public override bool onLaunch(Ship ship, Launcher launch, Missile missile)
        {
            if (tempMissileTrack != 1f)
            {
                missile.rotationSpeed *= tempMissileTrack;
            }
            if (tempMissileDur != 1f)
            {
                missile.fuel *= tempMissileDur;
            }
            return base.onLaunch(ship, launch, missile);
        }

        /// <summary>
        /// Follows the same arming scheme as enrage: damage taken after a quiet hardenCD queues one
        /// HardenEffect, and every hit restarts hardenTimer.
        /// </summary>
        public override void onDamageTaken(Ship ship)
        {
            if (canHarden)
            {
                canHarden = false;
                ship.newEffects.Enqueue(new HardenEffect(hardenDuration, 1, 1, hardenRate));
            }
            hardenTimer = hardenCD;
            base.onDamageTaken(ship);
        }

        /// <summary>
        /// Runs every on-hit feature for one impact: the rotation slow, the velocity change and the
        /// electrocution roll.
        /// </summary>
        private void applyOnHits(Vector2 impactSpot, Ship target, BattleSession session)
        {
            if (turnSlow != 1)
            {
                bool adder = true;
                // Matches only the exact RotationSlowBulletProcEffect type, so subclasses are
                // ignored, and stops at the first match.
                foreach (StatusEffect s in target.status)
                {
                    if (s.GetType() == typeof(RotationSlowBulletProcEffect))
                    {
                        RotationSlowBulletProcEffect r = s as RotationSlowBulletProcEffect;
                        // Keeps the stronger slow, which is the smaller multiplier: an existing
                        // 0.7 stays when _turnSlow is 0.8, but 0.9 drops to 0.8. The duration is
                        // set to 5 either way.
                        if (r.multiplier > _turnSlow)
                        {
                            r.multiplier = _turnSlow;
                        }
                        r.duration = 5f;
                        adder = false;
                        break;
                    }

                }
                if (adder)
                {
                    target.newEffects.Enqueue(new RotationSlowBulletProcEffect(_turnSlow));
                }
            }
            if (shotSlowRate != 1)
            {
                target.velocity *= shotSlowRate;
            }
            if (zapChance > 0 && RANDOM.chance(zapChance))
            {
                // The final flag tells electrocute whether this battle is the local player's
                // current session.
                target.electrocute(impactSpot, (byte)(200 + RANDOM.Next(50)), session == PLAYER.currentSession, Color.LightBlue);
            }
        }

        /// <summary>
        /// Pushes every factor into the ship, then advances the enrage and harden countdowns and
        /// the charge recharges. It then spends AMS charges and finally runs maintain to decide
        /// whether the effect has ended.
        /// </summary>
        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            ship.tempFireRate *= tempFireRate;
            ship.tempTurTraverse *= tempTurTraverse;
            ship.tempTurReload *= tempTurReload;
            ship.tempBulletDuration *= tempBulletDuration;
            ship.tempBoostCharge *= tempBoostCharge;
            ship.tempTurn *= tempTurn;
            ship.tempStraff *= tempStraff;
            ship.tempSpeed *= tempSpeed;
            ship.tempDragMult *= tempDragMult;
            ship.tempBulletDamageMod *= tempBulletDamageMod;
            ship.tempEnergyShotCost *= tempEnergyShotCost;

            ship.tempArmorHardness *= tempArmorHardness;
            ship.tempShieldHardness *= tempShieldHardness;
            ship.tempHardness *= tempHardness;
            ship.scanRange *= tempScan;
            ship.tempMissileHard *= tempMissileHard;
            ship.tempBeamHard *= tempBeamHard;
            ship.tempMagazineSize *= tempMagazineSize;
            ship.tempShotCost *= tempShotCost;
            ship.tempDoubleShot += tempDoubleShot;
            ship.tempDodge += tempDodge;

            ship.tempOreYield += tempOreYield;
            // Counts only while positive; with enrageCD at 0 the flag stays false even when the
            // timer reaches zero.
            if (enrageTimer > 0)
            {
                enrageTimer -= elapsed;
                if (enrageTimer <= 0)
                {
                    canEnrage = enrageCD != 0;
                }
            }
            if (hardenTimer > 0)
            {
                hardenTimer -= elapsed;
                if (hardenTimer <= 0)
                {
                    canHarden = hardenCD != 0;
                }
            }
            // Adds one charge per absRecharge of accumulated elapsed time. The timer resets to 0
            // and drops any overshoot, and it runs only while charges are below the maximum.
            if (absCharges < absChargesMax)
            {
                absTimer += elapsed;
                if (absTimer >= absRecharge)
                {
                    absTimer = 0;
                    absCharges++;
                }
            }
            if (amsCharges < amsChargesMax)
            {
                amsTimer += elapsed;
                if (amsTimer >= amsRecharge)
                {
                    amsTimer = 0;
                    amsCharges++;
                }
            }

            // Spends charges on missiles aimed at this ship within amsRange, in list order.
            // Example: 3 charges against a missile with hp 2 detonate it and leave 1; a following
            // missile with hp 4 drops to hp 3, and the loop stops with 0 charges.
            int missIndex = 0;
            while (amsCharges > 0 && missIndex < session.allMissiles.Count)
            {
                Missile m = session.allMissiles[missIndex];
                if (m.target == ship && Vector2.Distance(m.position, ship.position) < amsRange)
                {
                    // The lightning bolt is drawn only for the local player's session, while the
                    // hp change and detonation happen in every session.
                    if (session == PLAYER.currentSession)
                    {
                        Vector2 spot = ship.randomValidPixelSpot();
                        PARTICLE.ligSystems[0].CreateBolt(new Vector3(spot, 0), new Vector3(m.position, 0), 20, Color.White);
                    }
                    if (m.hp > amsCharges)
                    {
                        m.hp -= (byte)amsCharges;
                        amsCharges = 0;
                        break;
                    }
                    else
                    {
                        amsCharges -= m.hp;
                        m.detonate();
                    }
                }
                missIndex++;
            }

            // finished mirrors the result so the MicroCosm update ends in step with the ship side.
            bool returner = maintain(elapsed, ship);
            if (returner)
            {
                finished = true;
            }
            return returner;
        }
        /// <summary>
        /// maintain calls this when the duration runs out. Its kill path skips this call, which is
        /// why update also sets finished itself.
        /// </summary>
        public override void OnEffectEnd(Ship ship)
        {
            finished = true;
            base.OnEffectEnd(ship);
        }
        /// <summary>
        /// Applies the shield storage and shield generation factors to the MicroCosm and keeps the
        /// effect until the ship side has ended it.
        /// </summary>
        public override bool update(MicroCosm cosm, float elapsed)
        {
            cosm.tempShieldStore *= tempShieldStore;
            cosm.tempShieldCost *= tempShieldGen;
            return finished;
        }
        /// <summary>
        /// Built once and cached in tip, listing only factors that differ from their neutral value.
        /// Nothing here clears tip, so later field changes do not show.
        /// </summary>
        public override ToolTip getTip()
        {
            if (tip == null)
            {
                ToolTip t = new ToolTip();
                t.tip = "Tuning";
                String desc = "Summary of all tuning kits applied";



                if (tempFireRate != 1)
                {
                    t.addStat("Turret fire rate multiplier", tempFireRate.ToString(), false);
                }
                if (tempTurTraverse != 1)
                {
                    t.addStat("Turret traverse rate multiplier", tempTurTraverse.ToString(), false);
                }
                if (tempTurReload != 1)
                {
                    t.addStat("Turret reload rate multiplier ", tempTurReload.ToString(), false);
                }
                if (tempBulletDuration != 1)
                {
                    t.addStat("Bullet range multiplier ", tempBulletDuration.ToString(), false);
                }
                if (tempBoostCharge != 1)
                {
                    t.addStat("Travel drive charge rate multiplier ", tempBoostCharge.ToString(), false);
                }
                if (tempTurn != 1)
                {
                    t.addStat("Rotational acceleration multiplier", tempTurn.ToString(), false);
                }
                if (tempStraff != 1)
                {
                    t.addStat("Lateral acceleration multiplier", tempStraff.ToString(), false);
                }
                if (tempSpeed != 1)
                {
                    t.addStat("Forward acceleration multiplier", tempSpeed.ToString(), false);
                }
                if (tempScan != 1)
                {
                    t.addStat("Scan range multiplier", tempScan.ToString(), false);
                }
                if (tempDragMult != 1)
                {
                    t.addStat("Ship drag multiplier", tempDragMult.ToString(), false);
                }
                if (tempBulletDamageMod != 1)
                {
                    t.addStat("Bullet damage multiplier", tempBulletDamageMod.ToString(), false);
                }
                if (tempEnergyShotCost != 1)
                {
                    t.addStat("Energy turret cost multiplier", tempEnergyShotCost.ToString(), false);
                }
                if (tempArmorHardness != 1)
                {
                    t.addStat("Armor damage taken multiplier", tempArmorHardness.ToString(), false);
                }
                if (tempShieldHardness != 1)
                {
                    t.addStat("Shield damage taken multiplier", tempShieldHardness.ToString(), false);
                }
                if (tempShieldStore != 1)
                {
                    t.addStat("Shield energy storage", tempShieldStore.ToString(), false);
                }
                if (tempShieldGen != 1)
                {
                    t.addStat("Shield energy per pixel", tempShieldGen.ToString(), false);
                }

                if (tempHardness != 1)
                {
                    t.addStat("General damage taken multiplier", tempHardness.ToString(), false);
                }
                if (tempDoubleShot != 0)
                {
                    t.addStat("Double shot chance added", tempDoubleShot.ToString(), false);
                }
                if (tempDodge != 0)
                {
                    t.addStat("Dodge chance added", tempDodge.ToString(), false);
                }
                if (tempBeamRate != 1)
                {
                    t.addStat("Increased beam tick rate", tempBeamRate.ToString(), false);
                }
                if (tempMissileHard != 1)
                {
                    t.addStat("Missile damage taken multiplier", tempMissileHard.ToString(), false);
                }
                if (tempBeamHard != 1)
                {
                    t.addStat("Beam damage taken multiplier", tempBeamHard.ToString(), false);
                }
                if (tempMagazineSize != 1)
                {
                    t.addStat("Turret magazine size", tempMagazineSize.ToString(), false);
                }
                if (tempShotCost != 1)
                {
                    t.addStat("Turret shot cost", tempShotCost.ToString(), false);
                }
                // The test uses the property and the printed value uses its backing field; both
                // hold the same number.
                if (turnSlow != 1)
                {
                    t.addStat("Attacks modify target turn rate", _turnSlow.ToString(), false);
                }
                if (enrageCD != 0)
                {
                    t.addStat("Enrage on turret attack", enrageRate.ToString(), false);
                }
                if (shotSlowRate != 1)
                {
                    t.addStat("Bullets change velocity", shotSlowRate.ToString(), false);
                }
                if (tempMissileTrack != 1)
                {
                    t.addStat("Missile tracking", tempMissileTrack.ToString(), false);
                }
                if (tempMissileDur != 1)
                {
                    t.addStat("Missile range", tempMissileDur.ToString(), false);
                }
                if (tempBulletArmorMult != 1)
                {
                    t.addStat("Bullet damage against armor", tempBulletArmorMult.ToString(), false);
                }
                if (tempBulletShieldMult != 1)
                {
                    t.addStat("Bullet damage against shields", tempBulletShieldMult.ToString(), false);
                }
                if (zapChance != 0)
                {
                    t.addStat("Ionic discharge rate", zapChance.ToString(), false);
                }
                if (amsChargesMax != 0)
                {
                    t.addStat("Intercept up to x missiles", amsChargesMax.ToString(), false);
                }
                if (absChargesMax != 0)
                {
                    t.addStat("Absorb up to x bullets", absChargesMax.ToString(), false);
                }
                if (hardenRate != 1)
                {
                    t.addStat("Harden when damaged", hardenRate.ToString(), false);
                }
                if (tempOreYield != 0)
                {
                    t.addStat("Ore yield increased", tempOreYield.ToString(), false);
                }

                t.setDescription(desc);
                tip = t;
            }
            return tip;
        }
    }

    /// <summary>
    /// Base class for every effect: hooks do nothing and the bool hooks return false unless
    /// overridden. duration and timer feed maintain, while the pooled subclasses count timer down
    /// themselves.
    /// </summary>
    public class StatusEffect
    {
        public Rectangle icon;
        public ToolTip tip;
        public bool visibleTimer = true;
        public bool isDebuff;
        /// <summary>
        /// Consumed by maintain, which restarts timer and clears the flag.
        /// </summary>
        public bool refresh;
        /// <summary>
        /// Makes maintain report the end at once, without calling OnEffectEnd.
        /// </summary>
        public bool kill;
        public float duration;
        public float timer;
        public bool hasOnHit;

        /// <summary>
        /// Returns true, the value the subclasses here give once an effect has ended, so an effect
        /// that does not override this reports its end on the first call.
        /// </summary>
        public virtual bool update(Ship ship, BattleSession session, float elapsed)
        {
            return true;
        }

        public virtual bool update(MicroCosm cosm, float elapsed)
        {
            return true;
        }

        public virtual ToolTip getTip()
        {
            return tip;
        }

        /// <summary>
        /// Counts timer up by elapsed. Example: with duration 10 and 0.5 per call, the 20th call
        /// calls OnEffectEnd and returns true. A refresh zeroes timer before the current elapsed is
        /// added, so that call leaves timer at 0.5.
        /// </summary>
        protected bool maintain(float elapsed, Ship ship)
        {
            if (kill)
            {
                return true;
            }
            if (refresh)
            {
                timer = 0;
            }
            refresh = false;
            timer += elapsed;
            if (timer >= duration)
            {
                OnEffectEnd(ship);
                return true;
            }
            return false;
        }

        public virtual void OnEffectEnd(Ship ship)
        {

        }
        public virtual bool OnEffectAdded(Ship ship)
        {
            return true;
        }
        public virtual bool OnEffectAdded(MicroCosm cosm)
        {
            return true;
        }

        public virtual bool onShot(Ship ship,Turret turret, BattleSession session)
        {
            return false;
        }
        public virtual bool onHitByBullet(Ship ship, Bullet bullet, BattleSession session)
        {
            return false;
        }
        public virtual bool onHitByPulse(Ship ship, BulletBeam pulse, BattleSession session)
        {
            return false;
        }
        public virtual bool onHitByMissile(Ship ship,Missile missile, BattleSession session)
        {
            return false;
        }
        public virtual bool onBeam(Ship ship, BeamParticle beam)
        {
            return false;
        }
        public virtual bool onBullet(Ship ship, Bullet b)
        {
            return false;
        }
        public virtual void onBulletLanded(Ship origin, Ship target, Bullet b, BattleSession session)
        {
            
        }
        public virtual void onPulseLanded(Ship origin, Ship target, BulletBeam b, BattleSession session)
        {
        }
        public virtual void onMissileLanded(Ship origin, Ship target, Missile b, BattleSession session)
        {
        }
        public virtual bool onBulletBeam(Ship ship, BulletBeam b)
        {
            return false;
        }
        public virtual void onDamageTaken(Ship ship)
        {

        }
        public virtual bool onLaunch(Ship ship, Launcher launch, Missile missile)
        {
            return false;
        }

    }

    /// <summary>
    /// Timed aura that lowers the ship's signature. While the ship carries a cloud status, it also
    /// scales movement and may arc lightning to ignite a nearby ship when a turret fires. timer
    /// counts down from the given duration, and on expiry the instance enqueues itself in buffer.
    /// </summary>
    public class StealthAuraEffect : StatusEffect
    {
        float sigMult;
        float cloudeMoveMult;
        float cloudBulletMult;
        float igniteChance;
        /// <summary>
        /// Set by update and read by onShot, so a shot sees the cloud state from the most recent
        /// update.
        /// </summary>
        bool inACloud;

        /// <summary>
        /// Shared by every instance; expired auras are queued here so reset can reinitialize them.
        /// </summary>
        public static Queue<StealthAuraEffect> buffer = new Queue<StealthAuraEffect>(); 

        public StealthAuraEffect(float duration, float sig, float cloudeMove,float cloudBullet, float ignite)
        {
            timer = duration;
            sigMult = sig;
            cloudeMoveMult = cloudeMove;
            cloudBulletMult = cloudBullet;
            igniteChance = ignite;
            isDebuff = false;
            icon = new Microsoft.Xna.Framework.Rectangle(136, 1, 32, 32);
        }
        /// <summary>
        /// Clears tip so the next getTip rebuilds the tooltip with the new values.
        /// </summary>
        public void reset(float duration, float sig, float cloudeMove, float cloudBullet, float ignite)
        {
            timer = duration;
            sigMult = sig;
            cloudeMoveMult = cloudeMove;
            cloudBulletMult = cloudBullet;
            igniteChance = ignite;
            tip = null;
        }

        /// <summary>
        /// Lists only values that are improvements: a signature factor below 1, cloud factors above
        /// 1 and a positive ignite chance. Example: sigMult 0.8 shows as 80%.
        /// </summary>
        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Stealthy";
                String desc = "Improves stealth and gives bonuses to hiding in clouds.";
                if (sigMult < 1)
                {
                    tip.addStat("Signature radius", (sigMult * 100).ToString() + "%", false);
                }
                if (cloudeMoveMult > 1)
                {                    
                    tip.addStat("Cloud acceleration",  (cloudeMoveMult * 100).ToString() + "%", false);
                    desc += "\nYou move quickly inside of clouds.";
                }
                if (cloudBulletMult > 1)
                {
                    tip.addStat("Cloud damage",(cloudBulletMult * 100).ToString() + "%", false);
                    desc += "\nYour bullet damage is increased when inside clouds.";
                }
                if (igniteChance > 0)
                {
                    desc += "\nFiring from inside a cloud has a chance to arc lightning through the cloud to hit nearby enemies and set them on fire.";
                    tip.addStat("Ignite chance", (igniteChance * 100).ToString() + "%", false);
                    tip.addStat("Ignite range", "650", false);
                }
                tip.setDescription(desc);
            }
            return tip;
        }

        public override bool onShot(Ship ship, Turret turret, BattleSession session)
        {
            if (inACloud && igniteChance > 0)
            {
                if (RANDOM.chance(igniteChance))
                {
                    // Starting at 650 limits this nearest-ship search to that range, and every
                    // other ship in allShips is a candidate.
                    float distance = 650;
                    Ship hitOne = null;
                    foreach (Ship s in session.allShips.Values)
                    {
                        if (s != ship)
                        {
                            float d = Vector2.Distance(s.position, ship.position);
                            if (d < distance)
                            {
                                distance = d;
                                hitOne = s;
                            }
                        }
                    }
                    // Both the bolt and igniteServer sit inside the current-session check, so
                    // outside the local player's session a successful roll ignites nothing.
                    if (hitOne != null && session == PLAYER.currentSession)
                    {
                        int p = hitOne.randomValidPixel();
                        Matrix rot = Matrix.CreateRotationZ(hitOne.rotationAngle);
                        // Converts the flat pixel index to art coordinates, subtracts artOrigin,
                        // rotates by the ship's angle and adds its position. Example: with a width
                        // of 50, pixel 123 is column 23, row 2.
                        Vector2 pos = Vector2.Transform(new Vector2(p % hitOne.top.Width, p / hitOne.top.Width) - hitOne.artOrigin, rot) + hitOne.position;
                        PARTICLE.ligSystems[0].CreateBolt(new Vector3(ship.position, 0), new Vector3(pos, 0), 20, Color.LightBlue);
                        hitOne.publisher.igniteServer((uint)p);
                    }
                }
            }
            return false;
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            // Ends only once timer drops strictly below zero, so a timer of exactly zero still
            // applies the aura for that call.
            timer -= elapsed;
            if (timer < 0)
            {
                buffer.Enqueue(this);
                return true;
            }

            ship.tempVis *= sigMult;

            inACloud = false;
            foreach (StatusEffect s in ship.status)
            {
                // IsSubclassOf excludes CloudEffect itself, so only effects derived from it count
                // as being in a cloud.
                if (s.GetType().IsSubclassOf(typeof(CloudEffect)))
                {
                    inACloud = true;
                    break;
                }
            }
            if(inACloud)
            {
                ship.tempSpeed *= cloudeMoveMult;
                ship.tempTurn *= cloudeMoveMult;
                ship.tempStraff *= cloudeMoveMult;
            }
            return false;
        }
    }

    /// <summary>
    /// Timed aura that scales armor and hull damage taken on the ship and hull integrity on the
    /// MicroCosm. Expiry sets finished so the MicroCosm side ends as well, and queues the instance
    /// in buffer.
    /// </summary>
    public class SturdyAuraEffect : StatusEffect
    {
        private float armorMult;
        private float hullMult;
        private float integrityMult;

        private bool finished;

        public static Queue<SturdyAuraEffect> buffer = new Queue<SturdyAuraEffect>();
        
        public SturdyAuraEffect(float duration, float armor, float hull, float integrity)
        {
            timer = duration;
            armorMult = armor;
            hullMult = hull;
            integrityMult = integrity;
            isDebuff = false;
            icon = new Microsoft.Xna.Framework.Rectangle(136, 1, 32, 32);
        }
        /// <summary>
        /// Also clears finished and tip, so a reused instance applies to the MicroCosm again and
        /// rebuilds its tooltip.
        /// </summary>
        public void reset(float duration, float armor, float hull, float integrity)
        {
            timer = duration;
            armorMult = armor;
            hullMult = hull;
            integrityMult = integrity;
            tip = null;
            finished = false;
        }

        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Sturdy";
                String desc = "A good mechanic can keep your ship in one piece, even when it is being hit by bullets and missiles. This aura provides improved damage mitigation for hits taken to armor and hull.";
                if (armorMult != 1)
                {
                    tip.addStat("Armor damage taken", (armorMult * 100).ToString() + "%", false);
                }
                if (hullMult != 1)
                {
                    tip.addStat("Hull damage taken", (hullMult * 100).ToString() + "%", false);
                }
                if (integrityMult != 1)
                {
                    tip.addStat("Hull integrity", (integrityMult * 100).ToString() + "%", false);
                }
                tip.setDescription(desc);
            }
            return tip;
        }

        /// <summary>
        /// Keeps applying integrityMult until the ship-side update has expired the aura.
        /// </summary>
        public override bool update(MicroCosm cosm, float elapsed)
        {
            cosm.tempIntegrity *= integrityMult;
            return finished;
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            timer -= elapsed;
            if (timer < 0)
            {
                buffer.Enqueue(this);
                finished = true;
                return true;
            }
            ship.tempArmorHardness *= armorMult;
            ship.tempHardness *= hullMult;
            return false;
        }
    }

    /// <summary>
    /// Pooled lateral acceleration boost with a fixed timer of 3. Unlike the other pooled effects,
    /// it ends when timer reaches zero, not only below it.
    /// </summary>
    public class ThrusterBoostStatus : StatusEffect
    {
        float mult;


        public static Queue<ThrusterBoostStatus> buffer = new Queue<ThrusterBoostStatus>();
        public ThrusterBoostStatus(float multiplier)
        {
            timer = 3f;
            isDebuff = false;
            icon = new Microsoft.Xna.Framework.Rectangle(136, 1, 32, 32);
            mult = multiplier;
        }
        public void reset(float multiplier)
        {
            timer = 3f;
            mult = multiplier;
        }
        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Thrusters overburning";
                tip.setDescription("Drive plasma is being directly routed into your maneuvering thrusters, this seems unsafe.");
                tip.addStat("Lateral acceleration", (mult * 100).ToString() + "%", true);
            }
            return tip;
        }
        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            timer -= elapsed;
            if (timer <= 0)
            {
                buffer.Enqueue(this);
                return true;
            }
            ship.tempStraff *= mult;
            return false;
        }
    }

    /// <summary>
    /// Scales turret fire rate and bullet damage for a fixed duration and ends through maintain.
    /// isDebuff is true whenever either factor exceeds 1, as the values from setEnrage do for
    /// positive stacks.
    /// </summary>
    public class TurretEnrageStatus : StatusEffect
    {
        float rte;
        float dmg;

        public TurretEnrageStatus(float dur, float rate, float damage)
        {
            duration = dur;
            rte = rate;
            dmg = damage;
            isDebuff = rate > 1 || damage > 1;
            icon = new Microsoft.Xna.Framework.Rectangle(102, 1, 32, 32);

        }

        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Fire rate";
                tip.setDescription("Fire rate and damage of all turrets is modified.");
                // The tooltip shows reciprocals, so rte 1.3 displays as about 76.9%.
                tip.addStat("Fire rate", (1f/rte * 100).ToString() + "%", true);
                tip.addStat("Damage", (1f/dmg * 100).ToString() + "%", true);
            }
            return tip;
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            ship.tempFireRate *= rte;
            ship.tempBulletDamageMod *= dmg;
            return maintain(elapsed, ship);
        }
    }
}
