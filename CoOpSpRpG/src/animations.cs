/*
 * Holds two hit effects built on the Animation step loop. BallisticHitAnim reuses the pooled hit
 * flash and draws nothing itself. ProceduralHit is a one-off spark burst. Its constructor scatters
 * shards around the impact point, with random velocities skewed against the projectile's velocity.
 * step fires one flash and sound, then repeatedly drops particles along each shard's path,
 * optionally linking shards back to the impact point with lightning, until half a second has
 * passed.
 */
using System;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class BallisticHitAnim : PooledHitAnim
    {
        public override void step(float elapsed, BattleSession session)
        {
            // Pooling, timing, the particle bursts and the light all come from PooledHitAnim.step.
            base.step(elapsed, session);

            if (!initialPulseFired)
            {
                PARTICLE.systems[10].addParticle(position3,
                    0.3f, 1.65f, 55f, 95f, 0.24f, (byte)1, (byte)4);

                initialPulseFired = true;
            }
        }

        public override void draw(SpriteBatch batch)
        {
        }

        public override void drawAdd(SpriteBatch batch)
        {
        }
    }

    public class ProceduralHit : Animation
    {
        private Vector2 position;
        private Vector2 velocity;

        private Color color;

        private float duration = 0.5f;

        private float spawntimer;

        private Vector3[] shards;
        private Vector3[] shardVels;

        private float timer;

        private float shardStepDuration = 0.01f;

        private Vector3 colorVec;
        private Vector3 position3;
        private float shardSize;
        private float shardStepTimer = 0f;

        float intensity = 1f;

        bool lightning;

        public ProceduralHit(Vector2 startSpot, Vector2 startVel, float intensity, Vector3 colorVec)
        {
            this.position = startSpot;
            this.velocity = startVel;
            this.visible = true;
            this.spawntimer = 0.2f + (float)((RANDOM.NextDouble() * 0.5));
            this.shardSize = 1.35f * intensity;
            this.colorVec = colorVec;
            this.intensity = intensity;
            this.lightning = true;
            this.position3 = new Vector3(position.X, position.Y, 0f);
            // colorVec is expected in 0–255 channels; it is scaled down here for Color but passed
            // unchanged to the particle systems.
            this.color = new Color(colorVec.X / 255f, colorVec.Y / 255f, colorVec.Z / 255f, 1f);

            // The shard count is 4 × intensity, truncated: intensity 1.6 gives 6 shards, and any
            // intensity below 0.25 gives none, which leaves step's shard loop empty.
            shards = new Vector3[(int)(4 * intensity)];
            shardVels = new Vector3[shards.Length];
            float velMult = 0.035f;
            float range = intensity * 5;
            float center = range / 2f;
            float veloMag = 800;
            for (int i = 0; i < shards.Length; i++)
            {
                // Shards start inside a square of side intensity × 5 centred on the hit, so at
                // intensity 1 each axis is offset by up to ±2.5.
                shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * range - center), position.Y + (float)(RANDOM.NextDouble() * range - center), 0f);
                // Each axis starts within ±400. Then 0.035 of the projectile velocity is
                // subtracted so shards fly back from the impact, and the result is scaled by half
                // the intensity.
                shardVels[i] = new Vector3((float)((RANDOM.NextDouble() - 0.5f) * veloMag), (float)((RANDOM.NextDouble() - 0.5f) * veloMag), 0f);
                shardVels[i] = shardVels[i] - velMult * startVel.X * new Vector3(1, 0, 0) - velMult * startVel.Y * new Vector3(0, 1, 0);
                shardVels[i] = shardVels[i] * intensity * 0.5f;
            }
        }

        /// <summary>
        /// Same layout as the other constructor, but with a narrower random spread (±200), a
        /// tenfold stronger pull against the projectile velocity (0.35), a 0.85 scale, a
        /// caller-chosen shard size multiplier and optional lightning.
        /// </summary>
        public ProceduralHit(Vector2 startSpot, Vector2 startVel, float intensity,
            Vector3 colorVec, float shardScale, bool lightning)
        {
            this.position = startSpot;
            this.velocity = startVel;
            this.visible = true;
            this.spawntimer = 0.2f + (float)((RANDOM.NextDouble() * 0.5));
            this.shardSize = 1.35f * intensity * shardScale;
            this.colorVec = colorVec;
            this.intensity = intensity;
            this.position3 = new Vector3(position.X, position.Y, 0f);
            this.color = new Color(colorVec.X / 255f, colorVec.Y / 255f, colorVec.Z / 255f, 1f);
            this.lightning = lightning;

            shards = new Vector3[(int)(4 * intensity)];
            shardVels = new Vector3[shards.Length];
            float velMult = 0.35f;
            float range = intensity * 5;
            float center = range / 2f;
            float veloMag = 400;
            for (int i = 0; i < shards.Length; i++)
            {
                shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * range - center), position.Y + (float)(RANDOM.NextDouble() * range - center), 0f);
                shardVels[i] = new Vector3((float)((RANDOM.NextDouble() - 0.5f) * veloMag), (float)((RANDOM.NextDouble() - 0.5f) * veloMag), 0f);
                shardVels[i] = shardVels[i] - velMult * startVel.X * new Vector3(1, 0, 0) - velMult * startVel.Y * new Vector3(0, 1, 0);
                shardVels[i] = shardVels[i] * intensity * 0.85f;
            }
        }

        Boolean initialPulse = false;

        int damageMapID;


        public override void step(float elapsed, BattleSession session)
        {
            timer += elapsed;


            // The flash, the sound and the random rotation happen on the first step only.
            if (!initialPulse)
            {
                initialPulse = true;
                PARTICLE.systems[26].addParticle(position3,
                    colorVec * 0.5f * intensity, 50, 150f, 10, 150f * intensity, 0.25f);

                if (CONFIG.sound)
                {
                    SCREEN_MANAGER.GameSounds[84].playAt(
                        this.position);
                }

                RANDOM.randomRotation();
            }

            if (shards != null)
            {
                shardStepTimer += elapsed;
                float mult = (timer / duration);

                // Over the half-second life, the primary size factor falls from 1.08 to 0.08 while
                // the shrapnel factor rises from 0.5 to about 1.17. At timer 0.25, mult 0.5 gives
                // 0.58 and 0.83.
                float opacityMultPrimary = 1f - mult + 0.08f;
                float opacityMultShrapnel = (mult + 0.75f) / 1.5f;
                // Particles are emitted at most once per 0.01 s of accumulated time. On a long
                // frame, shardStepTimer holds the whole gap, so the shards still travel the full
                // distance.
                if (shardStepTimer >= shardStepDuration)
                {
                    for (int i = 0; i < shards.Length; i++)
                    {
                        // Each particle is placed where the shard is before it moves, so the
                        // particles mark the path it has travelled.
                        PARTICLE.systems[29].addParticle(shards[i],
                            (new Vector3((float)((RANDOM.NextDouble() - 1.0f) * 2.0f), (float)((RANDOM.NextDouble() - 1.0f) * 2.0f),
                            (float)((RANDOM.NextDouble() - 1.0f) * 2.0f))), colorVec, 1.25f * opacityMultShrapnel, shardSize * opacityMultPrimary);
                        // Moving by the accumulated time rather than by the fixed 0.01 keeps shard
                        // travel tied to real elapsed time.
                        shards[i] = shards[i] + (shardVels[i] * shardStepTimer);

                        // When lightning is on, each shard has a 30% chance per emission of a bolt
                        // back to the impact point.
                        if (RANDOM.chance(0.3f) && lightning)
                        {
                            PARTICLE.ligSystems[1].CreatePropagatedBolt(shards[i],
                            position3, 20, color);
                        }
                    }
                    shardStepTimer = 0f;
                }
            }

            // The effect ends once timer passes the 0.5 s duration; the step that crosses it still
            // emits and moves the shards.
            if (duration < timer) this.visible = false;
        }
    }
}
