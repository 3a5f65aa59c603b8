/*
 * Spawns particles along a bullet's flight into a shared particle system at a fixed rate, as a
 * per-bullet animation driven through fiddleWith. The constructor turns a rate per second into a
 * spawn period, and each call adds elapsed time to a timer and drains it one period at a time,
 * emitting one particle per period. When frequency randomness is set, particles are placed at the
 * bullet's current position. Otherwise a backlog of more than one period is spread along the
 * segment from the bullet's last position to its current one. Position and velocity jitter are
 * uniform within plus or minus their configured amounts.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class BulletPointEmitter : BulletPointAnim
    {
        /// <summary>
        /// Destination for every particle this emitter spawns; it is handed in by the caller rather
        /// than created here.
        /// </summary>
        ParticleSystem system;
        /// <summary>
        /// Time accumulated since the last spawn, in the same units as elapsed; it carries across
        /// frames so that fractional periods are not lost.
        /// </summary>
        float timer;
        float spawnFreq;
        float timerChaos;
        float posChaos;
        float velChaos;
        bool ignoreVel;

        public BulletPointEmitter(ParticleSystem particleSystem,
            float particlesPerSecond, float freqRandomness,
            float posRandomness, float velRandomness,
            bool ignoreBulletVel)
        {
            // Period between spawns; for example, 40 particles per second gives 0.025.
            spawnFreq = 1 / particlesPerSecond;
            system = particleSystem;
            // Frequency randomness is stored as a fraction of the period, so 0.5 with a 0.025
            // period gives 0.0125; any value above zero selects the randomized path.
            timerChaos = spawnFreq * freqRandomness;
            posChaos = posRandomness;
            velChaos = velRandomness;
            ignoreVel = ignoreBulletVel;
            showBullet = true;
        }

        public override void fiddleWith(Bullet bullet, float elapsed, BattleSession session)
        {
            // Particles are produced only for the session the local player is viewing, so bullets
            // in other sessions spawn nothing here.
            if (session != PLAYER.currentSession)
            {
                return;
            }

            if (visible)
            {
                timer += elapsed;

                if (timerChaos > 0)
                {
                    randomizedSpawn(bullet,elapsed);
                }
                else
                {
                    interpolatedSpawn(bullet, elapsed);
                }
            }

        }

        void randomizedSpawn(Bullet bullet, float elapsed)
        {
            bool chaosTime = false;

            // Each pass consumes one period, so a long frame emits several particles, all placed
            // at the bullet's current position apart from jitter.
            while (timer > spawnFreq)
            {
                timer -= spawnFreq;
                Vector3 posAdd;
                posAdd = new Vector3();
                posAdd.X = +bullet.position.X;
                posAdd.Y = +bullet.position.Y;
                if (posChaos > 0)
                {
                    // NextDouble in [0,1) times twice the range, minus the range, gives an offset
                    // in [-posChaos, posChaos); with posChaos 4 and a draw of 0.25, the offset is
                    // 2 - 4 = -2.
                    posAdd.X += (float)(RANDOM.NextDouble() * posChaos * 2);
                    posAdd.X -= posChaos;
                    posAdd.Y += (float)(RANDOM.NextDouble() * posChaos * 2);
                    posAdd.Y -= posChaos;
                }
                Vector3 velAdd;
                velAdd = new Vector3();
                // When bullet velocity is ignored, particles start at rest apart from any velocity
                // jitter.
                if (!ignoreVel)
                {
                    velAdd.X = bullet.velocity.X;
                    velAdd.Y = bullet.velocity.Y;
                }
                if (velChaos > 0)
                {
                    velAdd.X += (float)(RANDOM.NextDouble() * velChaos * 2);
                    velAdd.X -= velChaos;
                    velAdd.Y += (float)(RANDOM.NextDouble() * velChaos * 2);
                    velAdd.Y -= velChaos;
                }


                system.addParticle(posAdd, velAdd);
            }

            if (chaosTime)
            {
                timer += (float)(timerChaos * RANDOM.NextDouble() * 2);
                timer -= timerChaos;
            }
        }

        void interpolatedSpawn(Bullet bullet, float elapsed)
        {
            // Whole periods pending this frame; a timer of 0.06 with a 0.025 period gives 2.
            int steps = (int)(timer / spawnFreq);

            if (steps > 1)//do linear interpolation to simulate lost bullets (stutters in networking) (also low FPS)
            {
                // Splits the bullet's movement this frame into one sub-step per pending period, so
                // particles are laid out evenly along the path rather than piled on one point.
                Vector2 dif = bullet.position - bullet.lastPos;
                dif /= steps;
                // Starts at the last position and advances by one sub-step after each particle.
                Vector3 newPos = new Vector3(bullet.lastPos.X, bullet.lastPos.Y, 0);
                while (timer > spawnFreq)
                {
                    timer -= spawnFreq;

                    // Jitter is added to newPos itself, so each particle's offset carries over
                    // into the positions of the particles after it on this line.
                    if (posChaos > 0)
                    {
                        newPos.X += (float)(RANDOM.NextDouble() * posChaos * 2);
                        newPos.X -= posChaos;
                        newPos.Y += (float)(RANDOM.NextDouble() * posChaos * 2);
                        newPos.Y -= posChaos;
                    }
                    Vector3 velAdd;
                    velAdd = new Vector3();
                    if (!ignoreVel)
                    {
                        velAdd.X = bullet.velocity.X;
                        velAdd.Y = bullet.velocity.Y;
                    }
                    if (velChaos > 0)
                    {
                        velAdd.X += (float)(RANDOM.NextDouble() * velChaos * 2);
                        velAdd.X -= velChaos;
                        velAdd.Y += (float)(RANDOM.NextDouble() * velChaos * 2);
                        velAdd.Y -= velChaos;
                    }

                    system.addParticle(newPos, velAdd);
                    newPos.X += dif.X;
                    newPos.Y += dif.Y;
                }
            }
            else if (timer > spawnFreq)
            {
                // With at most one period pending, a single particle is emitted at the current
                // position, built the same way as on the randomized path.
                timer -= spawnFreq;
                Vector3 posAdd;
                posAdd = new Vector3();
                posAdd.X = + bullet.position.X;
                posAdd.Y = + bullet.position.Y;
                if (posChaos > 0)
                {
                    posAdd.X += (float)(RANDOM.NextDouble() * posChaos * 2);
                    posAdd.X -= posChaos;
                    posAdd.Y += (float)(RANDOM.NextDouble() * posChaos * 2);
                    posAdd.Y -= posChaos;
                }
                Vector3 velAdd;
                velAdd = new Vector3();
                if (!ignoreVel)
                {
                    velAdd.X = bullet.velocity.X;
                    velAdd.Y = bullet.velocity.Y;
                }
                if (velChaos > 0)
                {
                    velAdd.X += (float)(RANDOM.NextDouble() * velChaos * 2);
                    velAdd.X -= velChaos;
                    velAdd.Y += (float)(RANDOM.NextDouble() * velChaos * 2);
                    velAdd.Y -= velChaos;
                }

                system.addParticle(posAdd, velAdd);
            }
        }

    }
}
