using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Like BulletParticulateEmitter, except it simulates small bursts of gravity. I have NO IDEA how to make
    /// vortices and actual gravity fields, so I'm faking it.
    /// </summary>
    public class BulletGravitonEmitter : BulletPointAnim
    {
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
        public BulletGravitonEmitter(float particlesPerSecond, float freqRandomness, float posRandomness, float velRandomness, bool ignoreBulletVel)
        {
            spawnFreq = 1f / particlesPerSecond;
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
                timer += elapsed; //flags to spawn a new particle? Do the physics yourself?
                // factor is how many particles are due this frame. Dividing the frame's travel by
                // it spreads them evenly from the last position. With spawnFreq 0.01 and timer
                // 0.035, three particles are spaced a third of the path apart.
                int factor = (int)(timer / spawnFreq);

                Vector2 posAdd = (bullet.position - bullet.lastPos) / factor;
                Vector2 origin = Vector2.Zero;

                // The leftover time carries over, so the spawn rate holds across uneven frame
                // times.
                while (timer > spawnFreq)
                {
                    timer -= spawnFreq;
                    currentTime += spawnFreq;
                    Vector3 def = new Vector3(bullet.lastPos + origin, 0);//come from position of the bullet last frame

                    // Each particle starts on a 15-unit circle around the path. Its velocity
                    // points inward at four times the offset plus the bullet velocity, which fakes
                    // a pull toward the bullet.
                    Vector3 addon = getCirclePoint(15f);

                    PARTICLE.systems[11].addParticle(def + addon, (addon * -4f) + new Vector3(bullet.velocity, 0f), 1f, 1f);
                    origin += posAdd;
                }
            }

        }

        /// <summary>
        /// Returns a random point on a circle of radius r, with angle 0 pointing toward negative y.
        /// </summary>
        private static Vector3 getCirclePoint(float r)
        {
            double fullRandom = MathHelper.TwoPi * RANDOM.NextDouble();
            float x = (float)(r * Math.Sin(fullRandom));
            float y = (float)(r * -1 * Math.Cos(fullRandom));

            return new Vector3(x, y, 0);
        }
    }
}
