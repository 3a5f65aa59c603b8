/*
 * Power-drawing module behind a ship's beam mount. configure creates an EmitPoint at the emitter's
 * offset, files it under arcType in the ship's emitter lists and adopts the mount's energyUsed and
 * energyReports queues, so configure must run before update. Each update then drains the energy
 * the mount has spent from currentPower and reports the remaining charge back; a non-functioning
 * emitter reports zero. On the player's current cosm, a capacity talent is applied once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class BeamEmitter : PowerUser
    {
        public EmitPoint mounted;
        public int arcType;

        //when loaded determines the offset point for projectiles
        public Vector2 offset;
        public ConcurrentQueue<float> energyUsed, energyReports;
        bool talentsSet = false;
        int talentChecker = 10000;
        public BeamEmitter(ModTile[] list)
            : base(list)
        {
            type = ModuleType.beam_emitter;
        }
        public BeamEmitter()
        {
            type = ModuleType.beam_emitter;
        }
        public override void whenBroken(bool shardRemoval)
        {
            if (!shardRemoval && cosm != null)
            {
                cosm.announce("-beam emitter");
            }
        }
        /// <summary>
        /// Attaches plain Powered modules and Powered subclasses that are not PowerUser subclasses,
        /// so other power consumers are never linked; repeats are skipped.
        /// </summary>
        public override void tryAttach(Module mod)
        {
            if ((mod.GetType() == typeof(Powered))
                ||
                ((mod.GetType().IsSubclassOf(typeof(Powered)))
                &&
                !(mod.GetType().IsSubclassOf(typeof(PowerUser)))))
            {
                Powered init = mod as Powered;
                if (!attached.Contains(init))
                {
                    attached.Add(init);
                }
            }
        }

        public override void update(float elapsed)
        {
            // talentChecker starts at 10000, above the 6000 threshold, so the first update checks
            // at once; after that, a check happens every 6001 updates until a talent applies. The
            // additive talent takes priority over the multiplicative one, and with neither talent
            // present, checking goes on.
            if (!talentsSet)
            {
                talentChecker++;
                if (talentChecker > 6000)
                {
                    talentChecker = 0;
                    if (cosm == PROCESS_REGISTER.currentCosm)
                    {


                        if (PLAYER.talents.beamCapAdd)
                        {
                            this.capacity += PLAYER.talents.emitterAddCap;
                            talentsSet = true;
                        }

                        else if (PLAYER.talents.beamCapMult)
                        {
                            this.capacity *= PLAYER.talents.emitterMultCap;
                            talentsSet = true;
                        }
                    }
                }
            }

            float val;
            // Subtracts every amount the mount has queued since the last update.
            while (energyUsed.TryDequeue(out val))
            {
                currentPower -= val;
            }

            if (!functioning)
            {
                currentPower = 0;
            }
            // One report is queued per update.
            energyReports.Enqueue(currentPower);
        }

        /// <summary>
        /// Mounts the emitter on the ship. ship.emitters is created lazily as eight lists indexed
        /// by arcType, so arcType must be 0 to 7.
        /// </summary>
        public void configure(Ship ship, int width, int height)
        {
            mounted = new EmitPoint();
            mounted.capacity = this.capacity;
            if (ship.emitters == null)
            {
                ship.emitters = new List<EmitPoint>[8];
            }
            if (ship.emitters[arcType] == null)
            {
                ship.emitters[arcType] = new List<EmitPoint>();
            }
            int t = tiles[0].X;
            // criticalPixel is the first tile index moved by offset: tile 23, offset (2, 1) and
            // width 10 give 35. An index outside ship.botD falls back to the tile itself.
            mounted.criticalPixel = t + (int)offset.X + (int)(offset.Y * width);
            if (mounted.criticalPixel < 0 || mounted.criticalPixel >= ship.botD.Length)
            {
                mounted.criticalPixel = t;
            }
            float x, y;
            x = t % width;
            y = t / width;
            x += offset.X;
            y += offset.Y;
            // The offset becomes relative to the ship centre: with width 10 and height 8, tile 23
            // plus (2, 1) gives (3+2-5, 2+1-4) = (0, -1).
            x -= width / 2;
            y -= height / 2;
            mounted.offset = new Vector2(x, y);

            this.energyReports = mounted.energyReports;
            this.energyUsed = mounted.energyUsed;
            ship.emitters[arcType].Add(mounted);
        }
    }
}
