using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace CoOpSpRpG
{
    /// <summary>
    /// Emits particles at a fixed rate from a moving point, carrying leftover time between frames.
    /// </summary>
    class TestEmitter
    {
        ParticleSystem particleSystem;
        // Controls how often the emitter creates particles.
        float timeBetweenParticles;

        // The emitter keeps track of its own position.
        Vector3 previousPosition;

        // Time is accumulated until there is enough for at least one new
        // particle. If there is any time left over at the end of the update,
        // it is carried forward into the next frame instead of discarded.
        float timeLeftOver;
        int odd;
        System.Random random = new System.Random();

        public TestEmitter(ParticleSystem particleSystem, float particlesPerSecond,
                            Vector3 initialPosition)
        {
            // particlesPerSecond must be nonzero, or the interval becomes infinite and nothing is
            // emitted.
            this.timeBetweenParticles = 1.0f / particlesPerSecond;
            this.previousPosition = initialPosition;
            this.particleSystem = particleSystem;
        }


        /// <summary>
        /// Updates the emitter, creating new particles and adding them
        /// to the specified particle system. The elapsed amount is how much
        /// time has passed since the last update, and the position is where
        /// we want the emitter to be right now.
        /// </summary>
        public void Update(float gameTime, Vector3 newPosition)
        {
            float elapsedSeconds = gameTime;
            // If we have some time, figure out what the emitter is
            // doing this frame, and keep track of where it had got to
            // last time.
            if (elapsedSeconds > 0)
            {
                // velocity is computed and damped but never passed to addParticle.
                Vector3 velocity = ((newPosition - previousPosition)
                                    / elapsedSeconds);

                float timeToSpend = timeLeftOver + elapsedSeconds;
                float currentTime = -timeLeftOver;

                // The interval is jittered by up to 0.005 seconds so particles are not evenly
                // spaced.
                while (timeToSpend > timeBetweenParticles)
                {
                    odd++;
                    currentTime += timeBetweenParticles
                        - ((float)random.NextDouble() * .005f);

                    timeToSpend -= (timeBetweenParticles
                        + ((float)random.NextDouble() * .005f));
                    velocity *= -0.05f;

                    // Every particle spawns at a fixed offset from the new position and moves
                    // straight up along Y at 40.
                    particleSystem.addParticle(
                                        newPosition + new Vector3(-10, -25, 0),
                                        new Vector3(0, 40, 0));
                }

                timeLeftOver = timeToSpend;
            }
            previousPosition = newPosition;

        }
    }


}
