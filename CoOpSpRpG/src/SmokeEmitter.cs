using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Adds a smoke trail to a bullet during the course of its travel.
    /// </summary>
    public class SmokeEmitter : BulletPointAnim
    {
        /// <summary>
        /// The particle system to utilize, see Particle System.
        /// </summary>
        private ParticleSystem system;

        /// <summary>
        /// Progress tracker for devising new particles.
        /// </summary>
        private float timer;

        private float spawnFreq, timerChaos;
        /// <summary>
        /// This is added to the velocity vector of a particle that is spawned.
        /// </summary>
        private float posChaos, velChaos;
        /// <summary>
        /// If true, the bullet's velocity vector no longer adds to the velocity vector
        /// of a particle that is spawned.
        /// Example: smoke trails.
        /// </summary>
        private bool ignoreVel;

        private Vector2 prevPosition;

        /// <summary>
        /// How much time has passed since the emitter was spawned.
        /// </summary>
        private float currentTime;

        /// <summary>
        /// Constructs an emitter with the defined number of spawns per second.
        /// Note that the freq values must be a float between 1 and 0, where 0 is no chaos (perfectly regular arrangement)
        /// and 1 is complete chaos (unpredictable vector addition).
        /// </summary>
        /// <param name="particlesPerSecond">Obvious.</param>
        /// <param name="freqRandomness">How chaotic the spacing between each particle is.</param>
        /// <param name="posRandomness">How chaotic the positions of the trails are relative to the bullets themselves.</param>
        /// <param name="velRandomness">How chaotic the additions to each particles velocity vector.</param>
        /// <param name="ignoreBulletVel">If true, bullet's velocity vector is no longer added to the particle vel, just the position.</param>
        public SmokeEmitter(ParticleSystem particleSystem, float particlesPerSecond, float freqRandomness, float posRandomness, float velRandomness, bool ignoreBulletVel)
        {
            spawnFreq = 1f / particlesPerSecond;
            system = particleSystem;
            timerChaos = spawnFreq * freqRandomness;
            posChaos = posRandomness;
            velChaos = velRandomness;
            ignoreVel = ignoreBulletVel;
            showBullet = true;
        }

        /// <summary>
        /// Performs the behavior on the bullet's medium (a particle system) during the course of the animation.
        /// </summary>
        /// <param name="bullet">Reference to the bullet itself.</param>
        /// <param name="elapsed">The time elapsed since the last frame.</param>
        public override void fiddleWith(Bullet bullet, float elapsed, BattleSession session)
        {
            // Particles are spawned only for the locally viewed session.
            if (session != PLAYER.currentSession)
                return;
            if (visible)
            {
                // With rendering off, the emitter hides itself for good instead of tracking time.
                if (CONFIG.rendering)//performance
                {
                    timer += elapsed; //flags to spawn a new particle? Do the physics yourself?
                    // Particles due this frame are spaced evenly along the bullet's travel since
                    // its last position. The leftover time carries to the next frame.
                    int factor = (int)(timer / spawnFreq);

                    Vector2 posAdd = (bullet.position - bullet.lastPos) / factor;
                    Vector2 origin = Vector2.Zero;

                    while (timer > spawnFreq)
                    {
                        timer -= spawnFreq;
                        currentTime += spawnFreq;
                        Vector3 def = new Vector3(bullet.lastPos + origin, 0);//come from position of the bullet last frame
                        // Smoke drifts at 1% of the bullet velocity, so it mostly stays where it
                        // was laid.
                        system.addParticle(def, new Vector3(bullet.velocity * 0.01f, 0), 14000f, 3f);
                        origin += posAdd;
                    }
                }
                else
                    visible = false;
            }
        }

    }
}
