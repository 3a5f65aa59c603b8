/*
 * Plays the warp singularity at a fixed spot, all timed from one clock in step. Over the first 3 s
 * phase rises 0→1, driving the light, the core glow and the rate of inward and outward particle
 * spawns. Every 0.1 s living ships within 500 units are pulled (except inside 150) and up to six
 * get bolts. From 3.95 s a one-time impulse and shockwave fire and phase2 ramps the flash drawn by
 * drawAdd; past 4.3 s step queues an ExpandingHurtRing at the spot and hides the animation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;

using CoOpSpRpG;
using WaywardExtensions;

using CoOpSpRpG.Static;

namespace CoOpSpRpG
{
    public class WarpSingularityAnim : Animation
    {

        float timer = 0;

        private Vector2 drawSpot;

        /// <summary>
        /// Ships closer than this still get bolts but are no longer pulled.
        /// </summary>
        float deadEdgeRadius = 150;

        private float spawnTimer = 0;
        private float phase = 0;
        private float overallPhase = 0;
        private const float duration = 4.3f;
        private const float phase1Duration = 3f;

        private float centerPhase = 0f;

        private float pulseTimer = 0f;
        private float pulseDuration = 0.1f;
        private bool phase2Impulsefired;
        private bool phase1finished;

        private float spawnTimer2 = 0;

        Rectangle sourceFlash = new Rectangle(128, 0, 128, 128);
        Vector2 oorigin = new Vector2(128 / 2, 128 / 2);

        float phase2Duration = 0.35f;
        /// <summary>
        /// phase2 ramps from 0 at 3.95 s to 1 at 4.3 s, where duration ends.
        /// </summary>
        float phase2Start = 3.95f;
        float phase2 = 2f;

        float boundRadius = 20;


        public WarpSingularityAnim(Vector2 position)
        {
            this.visible = true;
            this.drawSpot = position;
            this.phase2 = 0;
            this.timer = 0;
            this.pulseTimer = 0;
        }

        public override void step(float elapsed, BattleSession session)
        {
            timer += elapsed;

            SCREEN_MANAGER.spriteBasic.Parameters["CurrentTime"].SetValue(this.timer);
            SCREEN_MANAGER.spriteBasic.Parameters["SubSpeed"].SetValue(0.8f);

            // phase rises 0→1 over 3 s, then clamps; phase1finished ends particle spawning.
            phase = timer / phase1Duration;

            if (phase >= 1)
            {
                phase1finished = true;
                phase = 1;
            }

            overallPhase = timer / duration;

            if (timer >= phase2Start)
            {
                // phase is already 1 by 3.95 s, so the flag alone makes the burst and shockwave
                // fire once.
                if (phase2Impulsefired == false && phase > 0.25f)
                {
                    phase2Impulsefired = true;

                    PARTICLE.systems[10].addParticle(new Vector3(drawSpot, 0), 0.45f, 8.65f, 8, 2940, 0.28f,0, 4);

                    PARTICLE.shockSystems[0].AddParticle(new Vector3(this.drawSpot, 0), new Color(205, 40, 30, 0), new Color(150, 85, 25, 25), new Vector4(1f, 0.45f, 0.9f, 1.2f), new Vector4(0.95f, 0.65f, 0.92f, 0.85f), new Color(35, 130, 255), new Color(60, 160, 255), new Color(3, 4, 0, 0), new Vector4(1.6f, 0.015f, 0.30f, 0.012f), new Vector2(2.05f, 0), 0.3f, 0.2f, new Vector2(-0.05f, -0.075f), new Vector2(20.0f, 440));

                }

                phase2 = (timer - phase2Start) / phase2Duration;
            }

            pulseTimer += elapsed;

            if (pulseTimer > pulseDuration)
            {
                // Remainder is kept so pulses hold a 0.1 s cadence.
                pulseTimer -= pulseDuration;

                ushort maxCanHandle = 0;

                foreach (Ship s in session.allShips.Values)
                {
                    // Every ship not of the dead-ship faction counts here, the shooter's own
                    // included.
                    if (s.faction != CONFIG.deadShipFaction)
                    {
                        float distToHole = Vector2.Distance(s.position, drawSpot);

                        if (distToHole < 500)
                        {
                            if (distToHole > deadEdgeRadius)
                            {
                                s.ApplyPull(drawSpot, 12000, FallOffType.linear);
                            }

                            if (RANDOM.chance(0.45))
                            {

                                var dir = s.position - drawSpot;
                                dir.Normalize();

                                PARTICLE.ligSystems[1].CreatePropagatedBolt(new Vector3(drawSpot + dir * 2, 0), new Vector3(s.randomEdgePixelSpot(), 0), 32, new Color(35, 130, 255));

                                maxCanHandle += 1;
                            }
                        }
                    }

                    if (maxCanHandle > 5)
                    {
                        // break ends only the ship scan, so spawning and the light below still run
                        // this step.
                        break;
                    }
                }
            }

            float maxWormSpawnFrequency = 140;
            // Spawn interval is 1 / (140·f) with f = 3·phase / (1 + 2·phase): f is 0.75 at phase
            // 0.5 and 1 at phase 1, shrinking the interval to 1/140 s. At phase 0 the division
            // gives +Infinity, so nothing spawns.
            float minWormSpawnFreqequency = 1f / (maxWormSpawnFrequency * (phase / (1 + phase * 2) * 3));

            float maxStarSpawnFrequency = 200;
            float minStarSpawnFreqequency = 1f / (maxStarSpawnFrequency * (phase / (1 + phase * 2) * 3));

            spawnTimer += elapsed;
            spawnTimer2 += elapsed; 

            int amountToSpawn = 0;

            int amount2toSpawn = 0;


            // Only during the first 3 s; afterwards no particles spawn.
            if (phase1finished == false)
            {
                if (spawnTimer > minWormSpawnFreqequency)
                {
                    // Spawns one per whole interval elapsed and carries the rest: interval 0.01
                    // and spawnTimer 0.035 spawn 3 and keep 0.005.
                    amountToSpawn = (int)Math.Floor(spawnTimer / minWormSpawnFreqequency);

                    float dif = spawnTimer - amountToSpawn * minWormSpawnFreqequency;

                    spawnTimer = dif;
                }

                if (spawnTimer2 > minStarSpawnFreqequency)
                {
                    amount2toSpawn = (int)Math.Floor(spawnTimer2 / minStarSpawnFreqequency);

                    float dif = spawnTimer2 - amount2toSpawn * minStarSpawnFreqequency;

                    spawnTimer2 = dif;
                }
            }

            // Core glow scale uses the same f, reaching 0.75 at phase 1.
            centerPhase = phase / (1 + phase * 2) * 3 * 0.75f;

            while (amountToSpawn > 0)
            {
                amountToSpawn -= 1;

                Vector3 pointfromStart = RANDOM.getCirclePoint3((float)RANDOM.getRandomNumber(200, 270));

                // Worm particles start 200–270 units out and move inward at 1.2× their offset.
                PARTICLE.systems[28].addParticle(new Vector3(drawSpot, 0) + pointfromStart, -pointfromStart * 1.2f, new Vector3(35, 130, 255), 2, (float)RANDOM.getRandomNumber(0.4f, 1.25d));
            }

            while (amount2toSpawn > 0)
            {
                amount2toSpawn -= 1;

                Vector3 pointfromStart = RANDOM.getCirclePoint3((float)RANDOM.getRandomNumber(0, 20));

                // Star particles start within 20 units, scaled by min(timer, 1), and drift
                // outward.
                pointfromStart *= Math.Min(timer, 1f);

                PARTICLE.systems[25].addParticle(new Vector3(drawSpot, 0) + pointfromStart, pointfromStart * 1.1f, new Vector3(35, 130, 255), 2, (float)RANDOM.getRandomNumber(0.4f, 1.25d));
            }

            LIGHTBAG.bid(drawSpot, new Color(35, 140, 255), new Vector2(2, 500 * phase));


            // Past 4.3 s the hurt ring is queued at the spot and the animation hidden.
            if (timer > duration)
            {
                var ring = new ExpandingHurtRing(1000, 400, 78);

                ring.position = drawSpot;
                ring.source = 0;

                session.newAnims.Enqueue(ring);

                visible = false;
            }
        }

        public override void draw(SpriteBatch batch)
        {
        }

        public bool Intersect(Vector2 x, Vector2 y)
        {
            // True when segment x–y crosses the 20-unit circle around the centre.
            if (CoOpSpRpG.Static.UTILITIES.LineAndCircleIntersection(ref drawSpot, boundRadius, ref x, ref y))
            {
                return true;
            }

            return false;
        }

        public override void drawAdd(SpriteBatch batch)
        {
            if (visible == true)
            {
                Vector2 origin = new Vector2(128 / 2, 128 / 2);
                Rectangle source = new Rectangle(128, 0, 128, 128);

                batch.Draw(SCREEN_MANAGER.GameArt[138], drawSpot, source, new Color(35, 130, 255), 0, origin, centerPhase, SpriteEffects.None, 1);
                batch.Draw(SCREEN_MANAGER.GameArt[138], drawSpot, source, Color.White, 0, origin, centerPhase * 0.5f, SpriteEffects.None, 1);

                // The flash cell is reset to (128, 128) on each draw.
                sourceFlash = new Rectangle(128, 128, 128, 128);

                // The spike flash is drawn only once phase2 has started rising.
                if (phase2 > 0)
                {
                    batch.Draw(SCREEN_MANAGER.GameArt[138], drawSpot, sourceFlash, new Color(35, 130, 255), 0, origin, 10.2f * ToolBox.spikeFunction(phase2), SpriteEffects.None, 1);
                    batch.Draw(SCREEN_MANAGER.GameArt[138], drawSpot, sourceFlash, Color.White, 0, origin, 6.5f * ToolBox.spikeFunction(phase2), SpriteEffects.None, 1);
                }
            }
        }
    }
}
