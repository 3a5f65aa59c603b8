/*
 * Drives a beam style with the same two-step scheme. Update banks elapsed time into whole particle
 * emissions and times a 0.6 s flash, and DrawCharge or DrawHit then emit exactly that many
 * particles. This style has its own flash cell, a flash scale of 0.255, and a muzzle drawn as two
 * layers. The base constructor runs first, so every value assigned in this constructor replaces
 * the BeamRenderTemplate default.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using WaywardExtensions;

namespace CoOpSpRpG {
    public class BeamHadron : BeamRenderTemplate {
        float flashTimer = 0f;
        Rectangle sourceMuzzle;
        Rectangle sourceFlash;
        Rectangle sourceHit;
        Vector2 origin;
        float spawnTimerCharge;
        float timer;
        int toSpawn = 0;
        float muzzleScale;
        bool fireFlash = false;
        float flashDuration;

        public BeamHadron()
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
            // The flash cell is the fourth column of the second 128-pixel row.
            sourceFlash = new Rectangle(128 * 3, 128, 128, 128);
            sourceHit = new Rectangle(128, 0, 128, 128);
            origin = new Vector2(64f, 64f);
            muzzleScale = 0.095f;
            flashDuration = 0.6f;
            primTexID = 0;
            effect = BeamEffect.shattered;
            // flashScale is inherited from BeamRenderTemplate, where it defaults to 1; DrawMuzzle
            // reads it to size the flash.
            flashScale = 0.255f;
            beamType = 0;
        }

        public override void Update(float elapsed, float phase, BeamState state, float intensity, bool scheduleFlash)
        {
            // Only this local copy is rescaled; the phase handed to the draw methods is unchanged.
            phase /= (0.75f);
            if (phase > 1f)
            {
                phase = 0f;
            }
            if (scheduleFlash)
            {
                fireFlash = true;
            }
            if (fireFlash)
            {
                flashTimer += elapsed;
                flashPhase = flashTimer / flashDuration;
            }
            // The reset happens on the first Update whose accumulated time reaches 0.6 s, roughly
            // 36 frames at 60 per second.
            if (flashPhase >= 1)
            {
                flashTimer = 0f;
                flashPhase = 0f;
                fireFlash = false;
            }
            // At intensity 0.5 the rate is 1, so firing owes one particle per second. At intensity
            // 0 it is 0, the interval becomes infinite and nothing is emitted.
            spawnRate = 2f * intensity;
            switch (state)
            {
                case BeamState.charging:

                    // At full scaled phase the factor is 1/3*3 = 1, so late in the charge the
                    // emission rate matches the firing rate.
                    spawnTimerCharge = 1f / (spawnRate * ((phase / ((1+ phase * 2))) * 3));
                    timer += elapsed;
                    // When this branch is skipped, toSpawn keeps its last value until a draw
                    // method spends it.
                    if (timer > spawnTimerCharge)
                    {
                        float count = (timer / spawnTimerCharge);
                        toSpawn = (int)Math.Floor(count);
                        float rem = (timer - (toSpawn * spawnTimerCharge));
                        timer = rem;
                    }
                    break;
                case BeamState.firing:
                    spawnTimerCharge = 1f / (spawnRate * (float)Math.Pow(1, 1.5));
                    spawnTimerCharge = 1f / (spawnRate * 1);
                    timer += elapsed;
                    if (timer > spawnTimerCharge)
                    {
                        // Firing example at intensity 1: the interval is 0.5 s, so a timer of 1.2
                        // s gives 2 particles and carries 0.2 s.
                        float count2 = (timer / spawnTimerCharge);
                        toSpawn = (int)Math.Floor(count2);
                        float rem2 = (timer - (toSpawn * spawnTimerCharge));
                        timer = rem2;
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
            // This must be computed before the drain loop, which leaves toSpawn at zero.
            var burstCount = ((int)(toSpawn * 20 * intensity * blendingMultiplier));
            while (toSpawn > 0)
            {
                // These particles go to chargeSystem, while the burst below goes to hitSystem.
                chargeSystem.addParticle(position, particleColor, 1, 5, 0f, (60 * intensity * 1), 0.175f);
                toSpawn--;
            }
            for (; burstCount > 0; burstCount--)
            {
                var Vel = (RANDOM.getCirclePoint3(intensity * 30f));
                hitSystem.addParticle(position - (Vel / 2), Vel, particleColor, 0.5f, 5);
            }
        }
        public override void DrawMuzzle(SpriteBatch batch, Vector3 position, float phase, float intensity, float rotation)
        {
            // The coloured layer is scaled to twice the size of the 80 percent white layer on the
            // next line, so the white one forms a smaller core.
            batch.Draw(SCREEN_MANAGER.GameArt[138], new Vector2(position.X, position.Y), sourceMuzzle, muzzleColor, 0, origin, (phase * 2f * (muzzleScale * intensity)), SpriteEffects.None, 1);
            batch.Draw(SCREEN_MANAGER.GameArt[138], new Vector2(position.X, position.Y), sourceMuzzle, Color.White * 0.8f, 0, origin, (phase * (muzzleScale * intensity)), SpriteEffects.None, 1);
            if (flashPhase > 0)
            {

                // At intensity 1 the spikeFunction output is multiplied by 2*0.255 = 0.51.
                batch.Draw(SCREEN_MANAGER.GameArt[138], new Vector2(position.X, position.Y), sourceFlash, muzzleColor, rotation, origin, (flashPhase.spikeFunction() * 2 * (flashScale * intensity)), SpriteEffects.None, 1);

            }
        }

    }
}
