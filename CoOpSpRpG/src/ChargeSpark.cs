/*
 * A ChargeSpark sits on a host ship's sprite and loses charges over time while it emits particles,
 * until zap turns it into a chain of lightning arcs that strip alpha from random hull pixels. The
 * constructor picks a starting pixel with findSpot and keeps it in sprite pixel coordinates. zap
 * converts that pixel to world space and sizes the arc count. After zap, each step fires at most
 * one arc and records every alpha change in a pooled SpriteUpdate, which is published when the
 * arcs run out.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class ChargeSpark : Animation
    {
        public int charges;
        public float ratio;
        public float fireChance;
        public float overloadAmt;
        public Vector2 position;
        public bool zapping;
        int arcs;
        float timer;
        float othertimer;
        const float baseTime = 15.0f;
        Ship host;
        SpriteUpdate spriteUpdate;
        Color zapColor;

        public ChargeSpark(Ship target, float arcsPerCharge)
            : base()
        {
            this.ratio = arcsPerCharge;

            this.host = target;

            this.grid = target.grid;

            this.visible = true;
            this.charges = 1;

            // The first charge gets a random 0 to 59 on top of baseTime, so timer starts between
            // 15 and 74.
            this.timer = baseTime + RANDOM.Next(60);

            findSpot();
        }

        /// <summary>
        /// Call this once, while position still holds sprite pixel coordinates: it rotates position
        /// - artOrigin by the host angle and adds the host position, so a second call would
        /// transform a point already in world space.
        /// </summary>
        public void zap(Color c, float chanceForFire, float overload)
        {
            fireChance = chanceForFire;
            overloadAmt = overload;

            zapColor = c;

            Matrix rotate = Matrix.CreateRotationZ(host.rotationAngle);
            position = Vector2.Transform(position - host.artOrigin, rotate) + host.position;

            this.zapping = true;
            this.spriteUpdate = SpriteUpdate.newPooled();

            // The arc count truncates: 3 charges at ratio 1.5 give 4 arcs. A product under 1 gives
            // 0, so the next step publishes the empty update and hides the spark.
            arcs = (int)(charges * ratio);
        }

        /// <summary>
        /// Picks a random edge and scans one random column or row inward from it in host.botD,
        /// accepting pixels that are neither pure black nor fully transparent.
        /// </summary>
        void findSpot()
        {
            bool go = true;
            int tries = 0;

            while (go)
            {
                int i = RANDOM.Next(4);

                switch (i)
                {
                    case 0:
                        // col lies in 1..Width-2, for example 1..62 for a width of 64, so the
                        // outermost columns are never picked.
                        int col = 1 + RANDOM.Next(host.Width - 2);

                        for (int r = 1; r < host.top.Height - 1; r++)
                        {
                            int index = host.top.Width * r + col;

                            Color msp = host.botD[index];
                            if (msp.R == 0 && msp.G == 0 && msp.B == 0)
                                continue;
                            if (msp.A <= 0)
                                continue;

                            // The scan does not stop here, so each later matching pixel overwrites
                            // position and the last match in scan order is kept.
                            position = new Vector2(col, r);
                            go = false;
                        }

                        break;
                    case 1:
                        col = 1 + RANDOM.Next(host.Width - 2);

                        for (int r = host.top.Height - 2; r > 0; r--)
                        {
                            int index = host.top.Width * r + col;

                            Color msp = host.botD[index];
                            if (msp.R == 0 && msp.G == 0 && msp.B == 0)
                                continue;
                            if (msp.A <= 0)
                                continue;

                            position = new Vector2(col, r);
                            go = false;
                        }

                        break;
                    case 2:
                        int row = 1 + RANDOM.Next(host.Height - 2);

                        for (int c = 1; c < host.top.Width - 1; c++)
                        {
                            int index = host.top.Width * row + c;

                            Color msp = host.botD[index];
                            if (msp.R == 0 && msp.G == 0 && msp.B == 0)
                                continue;
                            if (msp.A <= 0)
                                continue;

                            position = new Vector2(c, row);
                            go = false;
                        }

                        break;
                    case 3:
                        row = 1 + RANDOM.Next(host.Height - 2);

                        for (int c = host.top.Width - 2; c > 0; c--)
                        {
                            int index = host.top.Width * row + c;

                            Color msp = host.botD[index];
                            if (msp.R == 0 && msp.G == 0 && msp.B == 0)
                                continue;
                            if (msp.A <= 0)
                                continue;

                            position = new Vector2(c, row);
                            go = false;
                        }

                        break;
                }

                // tries is checked after every pass; once it exceeds 8, the spark is hidden and
                // the method returns.
                tries++;
                if (tries > 8)
                {
                    visible = false;
                    return;
                }
            }
        }

        public override void step(float elapsed, BattleSession session)
        {
            if (zapping)
            {
                // First, do the zaps
                if (arcs > 0)
                {
                    Matrix rotate = Matrix.CreateRotationZ(host.rotationAngle);

                    // A pixel that is transparent on both layers costs no arc; the step returns
                    // and a new index is drawn next frame.
                    int index = RANDOM.Next(host.botD.Length);
                    if (host.botD[index].A <= 0 && host.topD[index].A <= 0)
                        return;

                    arcs--;

                    // pow is 200..249. Alpha above pow is reduced by it; otherwise the alpha is
                    // zeroed and only the amount actually removed is recorded.
                    byte pow = (byte)(200 + RANDOM.Next(50));

                    if (RANDOM.Next(4) == 0)
                    {
                        if (host.topD[index].A > pow)
                        {
                            host.topD[index].A -= pow;
                            spriteUpdate.add(index, true, true, pow);
                        }
                        else
                        {
                            spriteUpdate.add(index, true, true, host.topD[index].A);
                            host.topD[index].A = 0;
                        }

                        host.dataChangedT = true;
                    }
                    else
                    {
                        if (host.botD[index].A > pow)
                        {
                            host.botD[index].A -= pow;
                            spriteUpdate.add(index, false, true, pow);
                        }
                        else
                        {
                            spriteUpdate.add(index, false, true, host.botD[index].A);
                            host.botD[index].A = 0;
                        }

                        host.dataChangedB = true;
                    }

                    if (fireChance > 0 && RANDOM.chance(fireChance))
                        host.publisher.igniteServer((uint)index);

                    if (overloadAmt != 0)
                        host.cosm.energyChanges.Enqueue(overloadAmt);

                    // index is turned back into a sprite column and row and then into world space,
                    // so the bolt runs from the previous arc end to this pixel and the next arc
                    // chains from here.
                    int col = index % host.top.Width;
                    int row = index / host.top.Width;
                    Vector2 newPos = Vector2.Transform(new Vector2(col, row) - host.artOrigin, rotate) + host.position;
                    PARTICLE.ligSystems[0].CreateBolt(new Vector3(position, 0), new Vector3(newPos, 0), 20, zapColor);
                    position = newPos;
                }
                else
                {
                    // With the arcs used up, the batched sprite damage is sent once, the spark
                    // drops its reference to the pooled update, and it hides.
                    host.publisher.publishClient(spriteUpdate);
                    spriteUpdate = null;
                    visible = false;
                }

                return;
            }
            else
            {
                // While idle, each expiry drops one charge and adds baseTime, so any overshoot
                // carries over. When only one charge is left, expiry hides the spark instead.
                timer -= elapsed;
                if (timer <= 0)
                {
                    if (charges > 1)
                    {
                        charges--;
                        timer += baseTime;
                    }
                    else
                        visible = false;
                }

                // Every 0.1 of elapsed time, one particle is emitted at the spark's world position
                // with the host's velocity.
                othertimer += elapsed;
                if (othertimer >= 0.1f)
                {
                    othertimer = 0;

                    Matrix rotate = Matrix.CreateRotationZ(host.rotationAngle);
                    Vector2 newPos = Vector2.Transform(position - host.artOrigin, rotate) + host.position;
                    // Particle size grows with log10(charges): 1 charge gives 0, 10 give 0.5, 100
                    // give 1.0.
                    float size = 0.5f * (float)Math.Log10(charges);
                    PARTICLE.systems[18].addParticle(new Vector3(newPos.X, newPos.Y, 0), new Vector3(host.velocity, 0), 1.0f, size);
                }
            }
        }
    }
}
