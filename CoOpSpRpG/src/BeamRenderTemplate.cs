/*
 * Supplies the default beam rendering and the shared state the beam styles build on: colours,
 * particle systems, spawn rate, blending multiplier and the public flashPhase. Update turns
 * elapsed time into toSpawn and advances a 0.6 s muzzle flash, playing a sound once when a flash
 * starts. DrawCharge and DrawHit then spend toSpawn as particles, and DrawMuzzle draws sprites
 * scaled by phase and flash progress. setBlendingMultiplier has to come before setColor, because
 * setColor bakes the multiplier into muzzleColor. Private fields here are invisible to subclasses,
 * which keep their own copies.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace CoOpSpRpG {
    public class BeamRenderTemplate {
        /// <summary>
        /// This is the colour exactly as given to setColor, kept alongside the two forms derived
        /// from it below.
        /// </summary>
        protected Vector3 color;
        protected Color muzzleColor;
        public ParticleSystem chargeSystem;
        public ParticleSystem hitSystem;
        public float width;
        public int primTexID;
        public int secTexID;
        public float realignment;
        public float range;
        public float damage;
        public float intensity;
        public float energy;
        protected float flashScale = 1f;
        /// <summary>
        /// This and the other private timers and regions are used only by this class's own Update
        /// and draw methods. The overriding classes declare separate fields with the same names.
        /// </summary>
        float flashTimer = 0f;
        Rectangle sourceMuzzle;
        Rectangle sourceFlash;
        Rectangle sourceHit;
        Vector2 origin;
        public float spawnRate;
        public float spawnRateInit;
        float spawnTimerCharge;
        float spawnTimerHit;
        float timer;
        int toSpawn = 0;
        /// <summary>
        /// Scales spawn rates and muzzle colour. It is zero until setBlendingMultiplier runs, which
        /// makes the default spawn rate zero.
        /// </summary>
        protected float blendingMultiplier;
        protected Vector3 particleColor;
        float muzzleScale;
        public BeamEffect effect;
        bool fireFlash = false;
        /// <summary>
        /// Public, so derived classes and outside code share one flash progress value: 0 when idle,
        /// rising toward 1 over flashDuration.
        /// </summary>
        public float flashPhase = 0f;
        float flashDuration;
        public int beamType;
        public EffectTechnique renderingTechnique;

        public BeamRenderTemplate()
        {
            // This starting rate only seeds spawnTimerCharge; Update recomputes both on every
            // call.
            spawnRate = 10;
            spawnTimerCharge = 1f / spawnRate;
            if (CONFIG.rendering)
            {
                chargeSystem = PARTICLE.systems[25];
            }
            sourceMuzzle = new Rectangle(128,0,128,128);
            sourceFlash = new Rectangle(128 * 1, 128, 128, 128);
            sourceHit = new Rectangle(128, 0, 128, 128);
            origin = new Vector2(64f, 64f);
            muzzleScale = 0.095f;
            flashDuration = 0.6f;
            if (CONFIG.rendering)
            {
                chargeSystem = PARTICLE.systems[25];
            }
            primTexID = 0;
            beamType = 1;
        }

        public virtual void Update(float elapsed, float phase, BeamState state, float intensity, bool scheduleFlash)
        {
            phase /=  (0.75f);
            if (phase > 1f)
            {
                phase = 0f;
            }
            // The !fireFlash check plays the sound only when a flash starts, not on every request
            // made while one is running.
            if (scheduleFlash && !fireFlash)
            {
                SCREEN_MANAGER.GameSounds[92].play();
                
                fireFlash = true;
            }
            if (fireFlash)
            {
                flashTimer += elapsed;
                flashPhase = flashTimer / flashDuration;
            }
            if (flashPhase >= 1)
            {
                flashTimer = 0f;
                flashPhase = 0f;
                fireFlash = false;
            }
            // With intensity 1 and blendingMultiplier 1 the rate is 100, a firing interval of 0.01
            // s. At 1/60 s frames the carried remainder makes the count alternate between one and
            // two particles.
            spawnRate = 100 * intensity *blendingMultiplier;
            switch (state)
            {
                case BeamState.charging:

                    // A scaled phase near 0 makes the factor near 0, so the interval grows without
                    // bound and early charging emits nothing.
                    spawnTimerCharge = 1f / (spawnRate * ((phase/ ((1 + phase * 2)))*3));
                    timer += elapsed;
                    if (timer > spawnTimerCharge)
                    {
                        float count = (timer/ spawnTimerCharge);
                        toSpawn = (int)Math.Floor(count);
                        float rem = (timer - (toSpawn * spawnTimerCharge));
                        timer = rem;
                    }
                    break;
                case BeamState.firing:
                    spawnTimerCharge = 1f / (spawnRate * 1);
                    timer += elapsed;
                    if (timer > spawnTimerCharge)
                    {
                        float count = (timer / spawnTimerCharge);
                        toSpawn = (int)Math.Floor(count);
                        float rem = (timer - (toSpawn * spawnTimerCharge));
                        timer = rem;
                        if(timer < -10f)
                        {
                            chargeSystem = PARTICLE.systems[25];
                        }
                    }
                    break;
            }
        }
        public virtual void setBlendingMultiplier(float multi)
        {
            // Call this before setColor, because muzzleColor is fixed from this value at that
            // point.
            blendingMultiplier = multi;
        }
        public virtual void DrawCharge(SpriteBatch batch, Vector3 position, float phase, float intensity, float rotationAngle)
        {
            while (toSpawn > 0)
            {
                // At intensity 1 the value passed to getCirclePoint3 runs from 16 at phase 0 to 40
                // at phase 1, through the Lerp.
                var circlePoint =  RANDOM.getCirclePoint3(intensity * 40f * MathHelper.Lerp(0.4f, 1f, phase));
                chargeSystem.addParticle(position, circlePoint, particleColor, 1, 1);
                toSpawn--;
            }
        }

        public void setColor(Vector3 color)
        {
            this.color = color;
            // particleColor holds the components times 255 (0.5 becomes 127.5) for the particle
            // calls. muzzleColor uses them as 0-1 floats scaled by blendingMultiplier, and that
            // multiplication scales alpha as well.
            particleColor = color * 255;
            muzzleColor = new Color(color.X, color.Y,color.Z)* blendingMultiplier;
        }

        public virtual void DrawHit(SpriteBatch batch, Vector3 position, float width, float rotation, float intensity, Vector2 vector)
        {
            // The impact sprite is 2*width*0.014 of the 128-pixel cell: a width of 10 gives 0.28,
            // about 36 pixels.
            batch.Draw(SCREEN_MANAGER.GameArt[138], new Vector2(position.X, position.Y), sourceMuzzle, muzzleColor, 0, origin, (2 * width * 0.014f), SpriteEffects.None, 1);
            while (toSpawn > 0)
            {
                Vector3 circlePoint = RANDOM.getCirclePoint3(intensity * 20f) * intensity;
                // Each particle starts half its vector behind position.
                chargeSystem.addParticle(position - (circlePoint / 2), circlePoint, particleColor, 1, 1);
                toSpawn--;
            }
        }
        public virtual void DrawMuzzle(SpriteBatch batch, Vector3 position, float phase, float intensity, float rotation)
        {
            batch.Draw(SCREEN_MANAGER.GameArt[138], new Vector2(position.X, position.Y), sourceMuzzle, muzzleColor, 0, origin, (phase * 2f * (muzzleScale * intensity)), SpriteEffects.None, 1);
            // Unlike the overrides, this version draws the flash sprite on every call, sized by
            // flashPhase.spikeFunction().
            batch.Draw(SCREEN_MANAGER.GameArt[138], new Vector2(position.X, position.Y), sourceFlash, muzzleColor, rotation, origin, (flashPhase.spikeFunction() * 2 * (0.195f * intensity)), SpriteEffects.None, 1);
        }

        /// <summary>
        /// Does nothing here; the method is virtual so that subclasses can supply their own effect.
        /// </summary>
        public virtual void DrawEffect() {
        }

    }
}
