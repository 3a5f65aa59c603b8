using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Like SmokeEmitter, but is designed for speciality particle systems, such as vortices.
    /// the positional chaos is increased heavily, and the velocities point perpendicular to the bullet's direction of travel.
    /// Produces gravitational distortion on its localized particle system.
    /// </summary>
    public class BulletHeavyRailEmitter : BulletPointAnim
    {
        /// <summary>
        /// The particle system to utilize, see Particle System.
        /// </summary>
        private ParticleSystem system;
        private ParticleSystem systemSecondary;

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

        public BulletHeavyRailEmitter(ParticleSystem particleSystem, ParticleSystem particleSystemSecondary,
            float particlesPerSecond, float freqRandomness, float posRandomness, float velRandomness, bool ignoreBulletVel)
        {
            spawnFreq = 1f / particlesPerSecond;
            system = particleSystem;
            systemSecondary = particleSystemSecondary;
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

                Vector3 gravity;
                gravity = new Vector3();
                Vector3 superGravity;
                superGravity = new Vector3();
                
                // gravity is perpendicular to the bullet velocity at 0.005 scale and superGravity
                // is its opposite. Both then gain 0.03 of the velocity along the direction of
                // travel.
                gravity.X = -bullet.velocity.Y * 0.005f;
                gravity.Y = bullet.velocity.X * 0.005f;
                superGravity = -gravity;

                gravity.X += bullet.velocity.X * 0.03f;
                gravity.Y += bullet.velocity.Y * 0.03f;
                superGravity.X += bullet.velocity.X * 0.03f;
                superGravity.Y += bullet.velocity.Y * 0.03f;
                
                // The frame's travel is split evenly among the particles due this frame, and
                // leftover time carries to the next frame.
                int factor = (int)(timer / spawnFreq);

                Vector2 posAdd = (bullet.position - bullet.lastPos) / factor;
                Vector2 origin = Vector2.Zero;

                while (timer > spawnFreq)
                {
                    timer -= spawnFreq;
                    currentTime += spawnFreq;
                    // Fast oscillation with time gives the sideways direction. Rotating it by the
                    // bullet angle makes particles fly off at alternating angles.
                    Vector3 gravity2 = new Vector3((float)(Math.Sin(currentTime * 100)), 0, (float)(Math.Cos(currentTime * 100)));
                    //angle between which the new particles will fly off of the bullet.
                    Matrix transform = Matrix.CreateRotationZ(bullet.rotationAngle);
                    gravity2 = Vector3.Transform(gravity2, transform);
                    float gravModifierX = (float)Math.Sin(timer / elapsed) * 1000;
                    float gravModifierY = (float)Math.Sin(timer / elapsed) * 1000;
                    gravity.Z = gravModifierX;
                    superGravity.Z = gravModifierY;
                    Vector3 def = new Vector3(bullet.lastPos + origin, 0);//come from position of the bullet last frame

                    // Paired particles with opposite velocities fan out on both sides of the path.
                    // The secondary system gets a still particle at the same point.
                    system.addParticle(def, (gravity2* 25));

                    system.addParticle(def, (gravity2 * 25) * -1);

                    systemSecondary.addParticle(def, new Vector3(0, 0, 0)); 
                    origin += posAdd;
                }
            }
        }
    }
}
