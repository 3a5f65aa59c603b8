using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Active during the course of the cluster bomb's travel.
    /// </summary>
    public class ClusterDetonation : BulletPointAnim
    {
        /// <summary>
        /// The flag when to trigger the detonation.
        /// </summary>
        private Bullet detonateNow;
        private float prevDist;

        /// <summary>
        /// Resets the detonator's private varable (should only be called from PooledBullet.reset());
        /// </summary>
        public void reset()
        {
            // Squared 10000 so that any first measured distance counts as closer.
            this.prevDist = 10000f * 10000f;
        }

        public ClusterDetonation()
        {
            showBullet = true;
            visible = true;
            prevDist = 10000f * 10000f;
        }

        /**
         * Detonation schematic:
         * Farther than threshold:
         * -lock onto lock-on point
         * -flag to detonate (next trigger is always < prevDist)
         * Closer than threshold AND cant get any closer:
         * -detonate
        **/
        /// <summary>
        /// Performs the behavior on the bullet's medium (a particle system) during the course of the animation.
        /// </summary>
        /// <param name="bullet">Reference to the bullet itself.</param>
        /// <param name="elapsed">The time elapsed since the last frame.</param>
        public override void fiddleWith(Bullet bullet, float elapsed, BattleSession session)
        {
            // Detonation is flagged once the bullet stops approaching its aim point, or when less
            // than two frames of life remain.
            float distance = Vector2.Distance(bullet.position, bullet.aim);
            if (distance > prevDist || bullet.lifespan <= elapsed* 2)
            {
                this.detonateNow = bullet;
            }
            prevDist = distance;
        }

        public static Queue<ClusterDetonation> storage = new Queue<ClusterDetonation>();

        /// <summary>
        /// Detonation runs in step rather than fiddleWith. The emitter then queues itself in
        /// storage for reuse.
        /// </summary>
        public override void step(float elapsed, BattleSession session)
        {
            if (detonateNow != null)
            {
                // Zero lifespan ends the carrier bullet.
                detonateNow.lifespan = 0;
                visible = false;
                storage.Enqueue(this);
                PARTICLE.systems[12].addParticle(new Vector3(detonateNow.position, 0), Vector3.Zero);
                PARTICLE.systems[12].addParticle(new Vector3(detonateNow.position, 0), Vector3.Zero);
                PARTICLE.systems[12].addParticle(new Vector3(detonateNow.position, 0), Vector3.Zero);

                PARTICLE.systems[10].addParticle(new Vector3(detonateNow.position, 0), 0.4f, 2, 5f, 65, 0.08f, 2, 0);

                if (CONFIG.sound)
                    SCREEN_MANAGER.GameSounds[22].playAt(detonateNow.position);
                // Nine to eleven pellets are scattered at random angles with about 0.05 to 0.15 s
                // of life. They inherit faction, source and grid so they are attributed to the
                // shooter.
                int many = 9 + RANDOM.Next(3);
                for (int i = 0; i < many; i++)
                {
                    Bullet b = BULLETBAG.makeBullet(TurretType.t_b_clusterPellet);

                    b.position = detonateNow.position;
                    b.rotationAngle = (float)(MathHelper.TwoPi * RANDOM.NextDouble());
                    b.velocity = new Vector2();
                    // The rotation angle is turned into a velocity with 0 pointing toward negative
                    // y, matching the other angle conventions here.
                    b.velocity.X = (float)(Math.Sin(b.rotationAngle) * b.speed);
                    b.velocity.Y = (float)(Math.Cos(b.rotationAngle + Math.PI) * b.speed);
                    b.lifespan = 0.05f + (float)(RANDOM.NextDouble() * 0.1);
                    b.sourceFaction = detonateNow.sourceFaction;

                    b.sourceID = detonateNow.sourceID;
                    b.grid = detonateNow.grid;

                    PLAYER.currentSession.localFireShot(b);
                }

                // The flash is shown only on the largest burst of 11 pellets.
                if (many > 11)
                {
                    PointLightFlash.flash(0.1f, new Vector2(0.75f, 90), Color.White, detonateNow.position);
                }

                detonateNow = null;
            }
        }

    }
}
