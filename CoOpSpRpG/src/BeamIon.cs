/*
 * Renders a beam style whose charge-up pairs each particle with a lightning bolt. Update converts
 * frame time into a count of owed emissions and runs the timed muzzle flash. DrawCharge spends
 * that count by placing particles at random offsets from getCirclePoint3 and drawing a bolt from
 * each one back to the muzzle. The emission rate here also scales with blendingMultiplier, so it
 * stays zero until that field is set to a nonzero value, as setBlendingMultiplier does. DrawHit
 * emits nothing and leaves toSpawn as it is.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using WaywardExtensions;

namespace CoOpSpRpG {
    public class BeamIon : BeamRenderTemplate {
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

        public BeamIon()
        {
            spawnRate = 0.2f;
            spawnTimerCharge = 1f / spawnRate;
            // The particle systems are assigned only when CONFIG.rendering is set; otherwise the
            // fields keep what the base constructor left.
            if (CONFIG.rendering)
            {
                chargeSystem = PARTICLE.systems[25];
                chargeSystem = PARTICLE.systems[25];
                hitSystem = PARTICLE.systems[25];
            }
            sourceMuzzle = new Rectangle(128, 0, 128, 128);
            // The flash cell is the third column of the second row of the 128-pixel grid.
            sourceFlash = new Rectangle(128 * 2, 128, 128, 128);
            sourceHit = new Rectangle(128, 0, 128, 128);
            origin = new Vector2(64f, 64f);
            muzzleScale = 0.095f;
            flashDuration = 0.6f;
            primTexID = 3;
            effect = BeamEffect.lightning;
            beamType = 0;
        }

        public override void Update(float elapsed, float phase, BeamState state, float intensity, bool scheduleFlash)
        {
            phase /=  (0.75f);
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
            if (flashPhase >= 1)
            {
                flashTimer = 0f;
                flashPhase = 0f;
                fireFlash = false;
            }
            // With intensity 1 and blendingMultiplier 0.5 the rate is 6, so firing owes one
            // particle every 1/6 s.
            spawnRate = 12f * intensity *blendingMultiplier;
            switch (state)
            {
                case BeamState.charging:

                    spawnTimerCharge = 1f / (spawnRate * (float)Math.Pow(phase, 1.5));
                    // At scaled phase 0.25 the factor is 0.25/1.5*3 = 0.5, which gives a 1/3 s
                    // interval at rate 6.
                    spawnTimerCharge = 1f / (spawnRate * ((phase/ ((1 + phase * 2)))*3));
                    timer += elapsed;
                    if (timer > spawnTimerCharge)
                    {
                        float count = (timer/ spawnTimerCharge);
                        // A long frame can owe several emissions at once, and DrawCharge turns
                        // each into a particle plus a bolt.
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
                    spawnTimerCharge = 1f / (spawnRate * (float)Math.Pow(1, 1.5));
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
                // p runs from 0.24 at phase 0 to 1.04 at phase 1, so the spawn offsets widen as
                // charging advances.
                var p = (phase + 0.3f) * 0.8f;
                // At phase 0.5 and intensity 1, p is 0.64, so the value passed to getCirclePoint3
                // is 20 times a random number requested between 0.48 and 0.64.
                var circlePoint = RANDOM.getCirclePoint3(intensity * 20f *  (float)RANDOM.getRandomNumber(0.75f * p, 1f * p ));
                // The particle starts at the offset point and gets 1 percent of the offset as its
                // second argument. The bolt runs from that point back to the muzzle position.
                chargeSystem.addParticle(position + circlePoint, circlePoint * 0.01f, particleColor, 1.5f, 2f);
                PARTICLE.ligSystems[0].CreateBolt(position+circlePoint, position, 20, muzzleColor);
                toSpawn--;
            }
        }
        public override void DrawHit(SpriteBatch batch, Vector3 position, float width, float rotation, float intensity, Vector2 vector)
        {
            // Only the impact sprite is drawn here. A count left by a firing Update stays in
            // toSpawn until the next DrawCharge spends it or Update replaces it.
            batch.Draw(SCREEN_MANAGER.GameArt[138], new Vector2(position.X, position.Y), sourceMuzzle, muzzleColor, 0, origin, (2 * width * 0.014f), SpriteEffects.None, 1);
        }
        public override void DrawMuzzle(SpriteBatch batch, Vector3 position, float phase, float intensity, float rotation)
        {
            batch.Draw(SCREEN_MANAGER.GameArt[138], new Vector2(position.X, position.Y), sourceMuzzle, muzzleColor, 0, origin, (phase * 2f * (muzzleScale * intensity)), SpriteEffects.None, 1);

            // flashPhase is 0 between flashes, so this check skips the flash sprite then.
            if (flashPhase > 0)
            {

                batch.Draw(SCREEN_MANAGER.GameArt[138], new Vector2(position.X, position.Y), sourceFlash, muzzleColor, rotation, origin, (flashPhase.spikeFunction() * 2 *(0.195f * intensity)), SpriteEffects.None, 1);

            }
        }

    }
}
