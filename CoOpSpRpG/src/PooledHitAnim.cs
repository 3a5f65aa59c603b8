/*
 * Plays a short, reusable hit flash. set fills in position, velocity, duration and look, either
 * from raw values or from a WeaponHitPreset. step then advances a timer, emits the core and
 * shrapnel particles once, and bids a fading light on each visible step. When the timer passes
 * totalDuration, the object hides itself and puts itself back on the shared static buffer queue,
 * so one instance serves many hits. Fields that set and reset do not touch keep their values from
 * the previous use, so reset is expected before set when an instance is reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Lidgren.Network;

namespace CoOpSpRpG
{
    //this animation object supports being taken from a resource pool.
    public class PooledHitAnim : Animation
    {
        /// <summary>
        /// Shared by every PooledHitAnim and subclass. An instance is enqueued only from step, and
        /// only once per use, because it is hidden in the same step and step does nothing while
        /// hidden.
        /// </summary>
        public static Queue<PooledHitAnim> buffer = new Queue<PooledHitAnim>();

        public Vector2 position;
        public Vector2 velocity;

        public Vector3 position3;
        public float rotationAngle;
        public float rotationVelocity;
        public float size;

        public float totalDuration;
        float totalTimer;

        public Boolean additive;
        public bool initialPulseFired;
        public bool distortWave;
        public Color color;

        public bool light = true;

        public int particleCount;

        Vector3 vecColor;

        float phase;

        public float intensity;

        float coreIntensity, shrapneIntensity;

        /// <summary>
        /// Clears only the timer and the flags; position, color, durations and intensities stay
        /// from the last use until set overwrites them. Only the largeChargedRail preset assigns
        /// distortWave, so skipping reset lets a previous rail hit's distortion wave carry over
        /// into a later hit.
        /// </summary>
        public void reset()
        {
            totalTimer = 0f;
            initialPulseFired = false;
            visible = true;
            distortWave = false;
            light = true;
        }

        public override void step(float elapsed, BattleSession session)
        {
            if (visible)
            {
                totalTimer += elapsed;
                if (totalTimer > totalDuration)
                {
                    visible = false;
                    buffer.Enqueue(this);
                    return;
                }

                // phase runs from 0 toward 1 over the animation's life and drives the light fade
                // below.
                phase = totalTimer / totalDuration;

                if (!initialPulseFired)
                {
                    if (distortWave)
                    {
                        PARTICLE.systems[10].addParticle(position3,
                        0.075f * intensity, 1.65f, 0f, 80*intensity, 0.2f, (byte)0, (byte)4);
                    }
                    PARTICLE.systems[31]
                        .addParticle(position3, Vector3.UnitZ, vecColor, 1.05f, 3.25f*coreIntensity);

                    // Each shrapnel vector is a random spread of ±21 on X and Y (maxRange 42)
                    // minus a random share of the hit velocity, so the spray leans back against
                    // the incoming direction. With intensity 1, velocity (1000, 0) and mult 0.5, X
                    // loses 0.065 × 1000 × 0.5 = 32.5.
                    float maxRange = 42f;

                    float velMult = 0.065f * intensity;

                    //place successive shrapnel particles into the system.
                    for (int i = 0; i < particleCount; i++)
                    {
                        float mult = ((float)RANDOM.NextDouble());
                        PARTICLE.systems[31].addParticle(position3, 
                            (new Vector3((float)((RANDOM.NextDouble() - 0.5) * maxRange), (float)((RANDOM.NextDouble() - 0.5) * maxRange), 0)) 
                            - velocity.X * velMult * mult * new Vector3(1, 0, 0)
                            - velocity.Y * velMult * mult * new Vector3(0, 1, 0),
                            vecColor, 1.25f, shrapneIntensity);
                    }

                    initialPulseFired = true;
                }

                // The light bid shrinks linearly with phase: at intensity 1 and phase 0.5 the size
                // is (1, 25), and it falls to (0, 0) at the end.
                LIGHTBAG.bid(position, color, new Vector2((1-phase)*2,50f*(1-phase) * intensity));
            }
        }

        //set the pooled hit anim.
        public void set(Vector2 position, Vector2 velocity, float totalDuration, float intensity)
        {
            this.position = position;
            this.velocity = velocity;
            this.totalDuration = totalDuration;
            position3 = new Vector3(position, 0f);
            this.intensity = intensity;
            this.particleCount = 18;
            color = new Color(255, 229, 123);
            // vecColor keeps the 0–255 channel values, not 0–1 fractions, and that is the form
            // passed to the particle systems.
            vecColor = new Vector3(color.R, color.G, color.B);
            this.coreIntensity = intensity;
            this.shrapneIntensity = intensity;
        }

        //set the pooled hit animation with a shot type
        public void set(Vector2 position, Vector2 velocity, float intensity, WeaponHitPreset preset)
        {
            this.position = position;
            this.velocity = velocity;
            position3 = new Vector3(position, 0f);
            this.intensity = intensity;
            // A preset not listed here leaves particleCount, color, totalDuration and both
            // intensities from the previous use; vecColor is still recomputed from whatever color
            // holds.
            switch (preset)
            {
                case WeaponHitPreset.largeShell:
                    this.particleCount = 18;
                    color = new Color(255, 229, 123);
                    this.totalDuration = 0.55f;
                    coreIntensity = intensity;
                    shrapneIntensity = intensity;
                    break;
                case WeaponHitPreset.machineShell:
                    this.totalDuration = 0.25f;
                    this.particleCount = 3;
                    color = new Color(255, 229, 123);
                    light = RANDOM.chance(0.15f);
                    // machineShell trades core brightness for shrapnel: intensity 2 gives a core
                    // of 1.5 and shrapnel of 3.6.
                    coreIntensity = intensity * 0.75f;
                    shrapneIntensity = intensity * 1.8f;
                    break;
                case WeaponHitPreset.largeChargedRail:
                    this.totalDuration = 0.45f;
                    this.particleCount = 18;
                    color = new Color(40, 250, 255);
                    light = RANDOM.chance(1.0);
                    coreIntensity = intensity * 1.8f;
                    shrapneIntensity = intensity * 0.75f;
                    distortWave = true;
                    break;
                case WeaponHitPreset.drill:
                    this.totalDuration = 0.25f;
                    this.particleCount = 1;
                    color = new Color(255, 145, 35);
                    light = RANDOM.chance(0.05f);
                    coreIntensity = intensity * 0.75f;
                    shrapneIntensity = intensity * 3.8f;
                    break;
            }
            vecColor = new Vector3(color.R, color.G, color.B);
        }

        public override void draw(SpriteBatch batch)
        {
        }

        public override void drawAdd(SpriteBatch batch)
        {
            //unused.
        }
    }
}
