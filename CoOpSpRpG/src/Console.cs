using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// A ship's weapons console: the turrets, launchers, beam fire modes and tactical systems
    /// wired to one console-connect group (see MicroCosm.connectMods), run by the crew seated at
    /// it. Arcs are the eight 45 degree sectors around the ship, 0 at -3/4 pi through 7 at pi,
    /// measured from the ship's heading.
    /// </summary>
    public class Console
    {
        public Ship ship;
        public byte group;
        public Crew crew;
        public int viewRange;

        public Turret[] turrets;
        public LaunchPoint[] launchers;
        public LaunchPoint[] drills;
        public SystemSpell[] systems;
        public int systemSlotCount;
        public List<FireType> fireModes = new List<FireType>();

        public Actor target, tempTarget;
        public bool targetLocked;
        public float lockProgress;
        public float lockDuration = 1f;
        public bool salvoMode;
        public bool ammoConservation;
        public Vector2 aim;

        public BeamParticleRev3 activeBeam;
        public int beamActiveArc;
        public bool beamInRange;
        public float[] emitterStorage = new float[8];
        public float[] emitterEnergy = new float[8];
        public Vector2[] emitterNeighbor = new Vector2[8];
        public float shipMaxEmitterStorage;

        public static int getArcIndex(float angle)
        {
            return ((int)Math.Round(MathHelper.WrapAngle(angle) / MathHelper.PiOver4) + 11) % 8;
        }

        public static float getAngleFromArcIndex(int index)
        {
            return MathHelper.WrapAngle((index - 3) * MathHelper.PiOver4);
        }

        /// <summary>
        /// World angle of an arc's centre, following the ship's heading.
        /// </summary>
        public float getArcFromIndex(int index)
        {
            return getAngleFromArcIndex(index) + (ship != null ? ship.rotationAngle : 0f);
        }

        int arcOf(Vector2 spot)
        {
            return getArcIndex(SCREEN_MANAGER.VectorToAngle(spot - ship.position) - ship.rotationAngle);
        }

        public bool isFree()
        {
            return crew == null;
        }

        /// <summary>
        /// Seats c when the console is free. The player's avatar takes the console as its own and
        /// switches to the console view; other crew think for themselves.
        /// </summary>
        public void tryUse(Crew c)
        {
            if (crew != null && crew != c)
            {
                return;
            }
            crew = c;
            c.goal = this;
            c.state = CrewState.operating;
            if (c == PLAYER.avatar)
            {
                PLAYER.currentConsole = this;
                if (SCREEN_MANAGER.ActiveScreen == null || SCREEN_MANAGER.ActiveScreen.Name != "view")
                {
                    SCREEN_MANAGER.goto_screen("view");
                }
            }
            else if (c.conThoughts == null)
            {
                c.conThoughts = new ConsoleThought(c);
            }
        }

        public void addMode(FireType mode)
        {
            fireModes.Add(mode);
        }

        public void setAim(Vector2 spot)
        {
            aim = spot;
            if (turrets != null)
            {
                foreach (Turret t in turrets)
                {
                    if (t != null)
                    {
                        t.setAim(spot);
                    }
                }
            }
        }

        /// <summary>
        /// Lock time grows from 1 s for a target beside the ship to 3 s at the edge of view range.
        /// </summary>
        public void setLockDuration()
        {
            lockDuration = 1f;
            if (target != null && ship != null)
            {
                float distance = Vector2.Distance(ship.position, target.position);
                lockDuration += 2f * Math.Min(1f, distance / Math.Max(1f, viewRange));
            }
        }

        public void update(float elapsed, BattleSession session)
        {
            if (target != null && !targetLocked)
            {
                lockProgress += elapsed;
                if (lockProgress >= lockDuration)
                {
                    lockProgress = lockDuration;
                    targetLocked = true;
                }
            }
            if (turrets != null)
            {
                foreach (Turret t in turrets)
                {
                    if (t != null)
                    {
                        t.updatePosition(elapsed, session);
                    }
                }
            }
            if (systems != null)
            {
                byte context = (byte)(session is BattleSessionSC ? 1 : 0);
                foreach (SystemSpell s in systems)
                {
                    if (s != null)
                    {
                        s.exteriorUpdate(elapsed, session, ship, this, context);
                    }
                }
            }
            updateEmitterStorage();
            if (activeBeam != null && !activeBeam.visible)
            {
                activeBeam = null;
            }
        }

        void updateEmitterStorage()
        {
            shipMaxEmitterStorage = 0;
            for (int i = 0; i < 8; i++)
            {
                emitterStorage[i] = getBeamAvailableEnergy(i);
                emitterEnergy[i] = getBeamCapacity(i, false);
                shipMaxEmitterStorage = Math.Max(shipMaxEmitterStorage, getBeamCapacity(i, true));
            }
            for (int i = 0; i < 8; i++)
            {
                float max = Math.Max(shipMaxEmitterStorage, 1f);
                emitterNeighbor[i] = new Vector2(emitterStorage[(i + 7) % 8] / max, emitterStorage[(i + 1) % 8] / max);
            }
        }

        List<EmitPoint> emittersIn(int arc)
        {
            if (ship == null || ship.emitters == null || arc < 0 || arc >= ship.emitters.Length)
            {
                return null;
            }
            return ship.emitters[arc];
        }

        bool intact(EmitPoint e)
        {
            return e.criticalPixel >= 0 && e.criticalPixel < ship.botD.Length && ship.botD[e.criticalPixel].A > 0;
        }

        /// <summary>
        /// Capacity of an arc's emitters: with max all of them, otherwise the intact ones.
        /// </summary>
        public float getBeamCapacity(int arc, bool max)
        {
            float sum = 0;
            List<EmitPoint> points = emittersIn(arc);
            if (points != null)
            {
                foreach (EmitPoint e in points)
                {
                    if (max || intact(e))
                    {
                        sum += e.capacity;
                    }
                }
            }
            return sum;
        }

        public float getBeamCapacity(Vector2 spot, bool max)
        {
            return getBeamCapacity(arcOf(spot), max);
        }

        float getBeamAvailableEnergy(int arc)
        {
            float sum = 0;
            List<EmitPoint> points = emittersIn(arc);
            if (points != null)
            {
                foreach (EmitPoint e in points)
                {
                    sum += e.energy;
                }
            }
            return sum;
        }

        public float getBeamAvailableEnergy(Vector2 spot)
        {
            return getBeamAvailableEnergy(arcOf(spot));
        }

        /// <summary>
        /// Picks the arc facing spot for the beam and tells whether spot is within beam range.
        /// </summary>
        public void CheckReadyArc(Vector2 spot)
        {
            if (ship == null)
            {
                return;
            }
            beamActiveArc = arcOf(spot);
            beamInRange = fireModes.Count > 0 && Vector2.Distance(ship.position, spot) <= BeamParticleRev3.estimateRange(fireModes);
        }

        public void fireBeam(BattleSession session)
        {
            fireBeam(aim, session);
        }

        /// <summary>
        /// Keeps the console's beam running toward spot for this frame, from the best charged
        /// emitter of the arc facing it, paying what the beam asks from that arc's emitters.
        /// </summary>
        public void fireBeam(Vector2 spot, BattleSession session)
        {
            if (ship == null || fireModes.Count == 0)
            {
                return;
            }
            int arc = arcOf(spot);
            List<EmitPoint> points = emittersIn(arc);
            if (points == null || points.Count == 0)
            {
                return;
            }
            int dex = 0;
            for (int i = 1; i < points.Count; i++)
            {
                if (points[i].energy > points[dex].energy)
                {
                    dex = i;
                }
            }
            if (activeBeam == null || !activeBeam.visible)
            {
                activeBeam = new BeamParticleRev3(fireModes);
                activeBeam.origin = ship;
                activeBeam.grid = ship.grid;
                activeBeam.visible = true;
                session.newAnims.Enqueue(activeBeam);
            }
            EmitPoint emitter = points[dex];
            emitter.findTranslation(ship);
            activeBeam.emitter = emitter;
            float owed = Math.Max(0f, activeBeam.energyNeeded);
            float paid = 0;
            foreach (EmitPoint e in points)
            {
                float take = Math.Min(e.energy, owed - paid);
                if (take > 0)
                {
                    e.energy -= take;
                    e.energyUsed.Enqueue(take);
                    paid += take;
                }
            }
            activeBeam.maintain(emitter.position, spot, paid, arc, dex);
        }

        /// <summary>
        /// Fires every turret that has swung onto the aim within margin. With ammoConservation a
        /// turret holds fire while the aim is beyond its range; with salvoMode none fires until
        /// all turrets that can reach the aim's arc are lined up and ready, so they fire as one.
        /// </summary>
        public void fireIfGood(float margin, BattleSession session)
        {
            if (turrets == null || ship == null)
            {
                return;
            }
            int arc = arcOf(aim);
            float distance = Vector2.Distance(ship.position, aim);
            if (salvoMode)
            {
                foreach (Turret t in turrets)
                {
                    if (t != null && t.couldFireInArc(arc) && (t.minTimer < t.maxRate || Math.Abs(MathHelper.WrapAngle(t.rotationAngle - t.desiredAngle)) > margin))
                    {
                        return;
                    }
                }
            }
            for (int i = 0; i < turrets.Length; i++)
            {
                Turret t = turrets[i];
                if (t == null || (ammoConservation && distance > t.range))
                {
                    continue;
                }
                t.fireIfGood(group, (byte)i, margin, session);
            }
        }

        public void fireMissile(BattleSession session)
        {
            if (launchers != null)
            {
                foreach (LaunchPoint point in launchers)
                {
                    if (launch(point, session))
                    {
                        return;
                    }
                }
            }
        }

        public void fireMissiles(BattleSession session)
        {
            if (launchers != null)
            {
                foreach (LaunchPoint point in launchers)
                {
                    launch(point, session);
                }
            }
        }

        bool launch(LaunchPoint point, BattleSession session)
        {
            Missile m;
            if (point == null || !point.ready || !point.tube.TryDequeue(out m))
            {
                return false;
            }
            point.findTranslation();
            m.position = point.position;
            m.grid = ship.grid;
            m.initVelocity(point.rotationAngle);
            m.desiredHeading = point.rotationAngle;
            m.target = tempTarget;
            m.sourceFaction = ship.faction;
            m.sourceID = ship.id;
            session.localFireShot(m);
            session.reportMissile(ship, m);
            return true;
        }

        /// <summary>
        /// Empties the magazines of ammo turrets that are not full so they reload. With hot swap
        /// the unspent energy goes back to the ship and the reload timer is skipped.
        /// </summary>
        public void manualReloadTurrets(bool hotSwap)
        {
            if (turrets == null)
            {
                return;
            }
            foreach (Turret t in turrets)
            {
                if (t != null && t.useAmmo && t.energy < t.maxEnergy)
                {
                    if (hotSwap)
                    {
                        if (t.energy > 0 && ship.cosm != null)
                        {
                            ship.cosm.energyChanges.Enqueue(t.energy);
                        }
                        t.reloadTimer = float.MaxValue;
                    }
                    else
                    {
                        t.reloadTimer = 0;
                    }
                    t.energy = 0;
                }
            }
        }

        public void aiActivateSystem(int slot)
        {
            if (systems != null && slot >= 0 && slot < systems.Length && systems[slot] != null)
            {
                systems[slot].setKeyState(true);
            }
        }

        public void aiReleaseActiveSystem(int slot)
        {
            if (systems != null && slot >= 0 && slot < systems.Length && systems[slot] != null)
            {
                systems[slot].setKeyState(false);
            }
        }
    }
}
