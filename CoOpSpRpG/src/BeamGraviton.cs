/*
 * Draws a beam's muzzle and impact sprites and feeds its particle systems. Update turns frame time
 * into a count of particles to emit, held in toSpawn, and advances a timed muzzle flash;
 * DrawCharge and DrawHit then spend that count. Update must run before those draw calls each
 * frame, because toSpawn is the only link between them and each draw loop decrements it to zero.
 * The timers and sprite regions here are this class's own private copies, while flashPhase,
 * spawnRate, the colours and the particle systems come from BeamRenderTemplate.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using WaywardExtensions;

namespace CoOpSpRpG {
    public class BeamGraviton : BeamRenderTemplate {
        float flashTimer = 0f;
        Rectangle sourceMuzzle;
        Rectangle sourceFlash;
        Rectangle sourceHit;
        Vector2 origin;
        /// <summary>
        /// Seconds between emissions. Update recomputes it from spawnRate on every call, so the
        /// constructor value only matters before the first call.
        /// </summary>
        float spawnTimerCharge;
        float timer;
        /// <summary>
        /// Particles owed to the draw methods. Update assigns rather than adds, so a count no draw
        /// call has spent is replaced when the next interval elapses.
        /// </summary>
        int toSpawn = 0;
        float muzzleScale;
        bool fireFlash = false;
        float flashDuration;

        public BeamGraviton()
        {
            spawnRate = 0.2f;
            spawnTimerCharge = 1f / spawnRate;
            if (CONFIG.rendering)
            {
                chargeSystem = PARTICLE.systems[25];
                chargeSystem = PARTICLE.systems[26];
                hitSystem = PARTICLE.systems[25];
            }
            sourceMuzzle = new Rectangle(128, 0, 128, 128);
            // The regions are cells of a 128-pixel grid in one texture: the flash is the third
            // cell of the top row and the muzzle the second.
            sourceFlash = new Rectangle(128 * 2, 0, 128, 128);
            sourceHit = new Rectangle(128, 0, 128, 128);
            origin = new Vector2(64f, 64f);
            muzzleScale = 0.095f;
            flashDuration = 0.6f;
            primTexID = 2;
            effect = BeamEffect.graviton;
            beamType = 2;
        }

        public override void Update(float elapsed, float phase, BeamState state, float intensity, bool scheduleFlash)
        {
            // Raw phase is rescaled so that 0.75 maps to 1. Anything above 0.75 becomes 0, which
            // makes the charging factor below 0 and stops emission.
            phase /=  (0.75f);
            if (phase > 1f)
            {
                phase = 0f;
            }
            if (scheduleFlash)
            {
                fireFlash = true;
            }
            // A repeated scheduleFlash while a flash is running does not restart it. flashTimer
            // keeps counting until flashPhase reaches 1, which is after 0.6 s.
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
            // At intensity 1 the rate is 2, so firing owes one particle every 0.5 s.
            spawnRate = 2f*intensity;
            switch (state)
            {
                case BeamState.charging:

                    // At scaled phase 0.5 the factor is 0.5/2*3 = 0.75, so at intensity 1 the
                    // interval is 1/(2*0.75), about 0.67 s. At phase 0 the float division gives
                    // infinity, and timer never passes it.
                    spawnTimerCharge = 1f / (spawnRate * ((phase/ ((1 + phase * 2)))*3));
                    timer += elapsed;
                    if (timer > spawnTimerCharge)
                    {
                        // Whole intervals become toSpawn and the fraction carries over. For
                        // example, a timer of 1.5 s against a 0.67 s interval gives 2 particles
                        // and leaves about 0.17 s.
                        float count = (timer/ spawnTimerCharge);
                        toSpawn = (int)Math.Floor(count);
                        float rem = (timer - (toSpawn * spawnTimerCharge));
                        timer = rem;
                        if(timer < -10f)
                        {
                            chargeSystem = PARTICLE.systems[25];
                        }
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
                    }
                    break;
            }
        }

        public override void DrawCharge(SpriteBatch batch, Vector3 position, float phase, float intensity, float rotationAngle)
        {
            while (toSpawn > 0)
            {
                var circlePoint = RANDOM.getCirclePoint3(intensity * 20f) * intensity;
                chargeSystem.addParticle(position, particleColor, 1, 4, 0f, (50 * intensity * (phase + 0.5f)), 0.25f);
                toSpawn--;
            }
        }
        public override void DrawHit(SpriteBatch batch, Vector3 position, float width, float rotation, float intensity, Vector2 vector)
        {
            batch.Draw(SCREEN_MANAGER.GameArt[138], new Vector2(position.X, position.Y), sourceMuzzle, muzzleColor, 0, origin, (2 * width * 0.014f), SpriteEffects.None, 1);
            // burstCount is taken before the loop below drains toSpawn to zero. With toSpawn 2,
            // intensity 1 and blendingMultiplier 0.5 it comes to 20 hit particles.
            var burstCount = ((int)(toSpawn * 20 * intensity * blendingMultiplier));
            while (toSpawn > 0)
            {
                chargeSystem.addParticle(position, particleColor, 1, 5, 0f, (60 * intensity * 1), 0.175f);
                toSpawn--;
            }
            for (; burstCount > 0; burstCount--)
            {
                var Vel = (RANDOM.getCirclePoint3(intensity * 30f));
                // Each burst particle starts half its vector behind the hit point.
                hitSystem.addParticle(position - (Vel / 2), Vel, particleColor, 0.5f, 5);
            }
        }
        public override void DrawMuzzle(SpriteBatch batch, Vector3 position, float phase, float intensity, float rotation)
        {
            // Muzzle size grows with phase: phase 1 at intensity 1 gives scale 0.19, about 24 of
            // the cell's 128 pixels.
            batch.Draw(SCREEN_MANAGER.GameArt[138], new Vector2(position.X, position.Y), sourceMuzzle, muzzleColor, 0, origin, (phase * 2f * (muzzleScale * intensity)), SpriteEffects.None, 1);
            // flashPhase is 0 whenever no flash is running, so the flash sprite appears only
            // during one, sized by spikeFunction of its progress.
            if (flashPhase > 0)
            {

                batch.Draw(SCREEN_MANAGER.GameArt[138], new Vector2(position.X, position.Y), sourceFlash, muzzleColor, rotation, origin, (flashPhase.spikeFunction() * 2 * (0.195f * intensity)), SpriteEffects.None, 1);

            }
        }

    }
}
