/*
 * Emits mirrored pairs of particles along a bullet's path, with velocities that swing around on a
 * sine and cosine of accumulated time, producing a twisting trail. Like the point emitter, it
 * accumulates elapsed time and drains it one spawn period at a time. Unlike that emitter, it
 * always lays the particles along the segment from the bullet's last position toward its current
 * one. Spawning happens only for the session the local player is viewing and only while visible.
 */
using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class BulletRailEmitter : BulletPointAnim
    {
        ParticleSystem system;
        float timer;
        float spawnFreq;
        float timerChaos;
        float posChaos;
        float velChaos;
        bool ignoreVel;
        Vector2 prevPosition;

        /// <summary>
        /// Running total of spawn periods consumed; it sets the phase of the particle velocities
        /// and is kept across frames so the twist continues smoothly.
        /// </summary>
        float currentTime;

        public BulletRailEmitter(ParticleSystem particleSystem,
            float particlesPerSecond, float freqRandomness,
            float posRandomness, float velRandomness,
            bool ignoreBulletVel)
        {
            spawnFreq = 1 / particlesPerSecond;
            system = particleSystem;
            timerChaos = spawnFreq * freqRandomness;
            posChaos = posRandomness;
            velChaos = velRandomness;
            ignoreVel = ignoreBulletVel;
            showBullet = true;
        }

        public override void fiddleWith(Bullet bullet, float elapsed, BattleSession session)
        {
            if (session != PLAYER.currentSession)
            {
                return;
            }

            if (visible)
            {
                timer += elapsed;

                Vector3 velRail;
                velRail = new Vector3();
                Vector3 velRail2;
                velRail2 = new Vector3();
                velRail.X = -bullet.velocity.Y * .005f;
                velRail.Y = bullet.velocity.X * .005f;
                velRail2 = -velRail;
                Vector3 FW;
                FW = new Vector3();
                FW.X = bullet.velocity.X;
                FW.Y = bullet.velocity.Y;
                velRail.X += FW.X * .03f;
                velRail.Y += FW.Y * .03f;
                velRail2.X += FW.X * .03f;
                velRail2.Y += FW.Y * .03f;
                int steps = (int)(timer / spawnFreq);
                // Per-particle step along this frame's movement, where steps is the count of whole
                // pending periods; three periods split a 30-unit move into 10-unit steps.
                Vector2 dif = bullet.position - bullet.lastPos;
                dif /= steps;
                Vector2 step = Vector2.Zero;
                while (timer > spawnFreq)
                {
                    timer -= spawnFreq;
                    currentTime += spawnFreq;

                    Vector3 addVel;
                    // A unit vector in the X/Z plane whose phase advances 100 radians per time
                    // unit; after rotating about Z by the bullet's angle, its in-plane part turns
                    // with the bullet while Z stays as it was.
                    addVel = new Vector3((float)Math.Sin(currentTime * 100), 0, (float)Math.Cos(currentTime * 100));

                    Matrix myRotMatrix = Matrix.CreateRotationZ(bullet.rotationAngle);
                    addVel = Vector3.Transform(addVel, myRotMatrix);

                    velRail.Z = (float)Math.Sin(timer / elapsed) * 1000;
                    velRail2.Z = (float)Math.Sin(timer / elapsed) * 1000;

                    Vector3 bulletStep = new Vector3(bullet.lastPos + step, 0);

                    // The two particles leave in opposite directions at 12 times the unit vector,
                    // giving a mirrored pair at each point along the path.
                    system.addParticle(bulletStep, addVel * 12);
                    system.addParticle(bulletStep, addVel * 12 * -1);

                    step += dif;
                }


            }

        }
    }
}
