/*
 * Detonates a flak shell once it stops closing on its aim point or is about to expire, replacing
 * it with a scatter of pellets, particles, a sound and a light flash. fiddleWith runs for the
 * bullet and only marks it. step then carries out the detonation and queues this instance in a
 * static store, from which reset readies it for reuse.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
	public class FlakDetonation : BulletPointAnim
	{
		public static Queue<FlakDetonation> storage = new Queue<FlakDetonation>();

		Bullet detonateNow;
		float prevDist;

		public void reset(){
			// A very large start distance, so the first frame's comparison cannot trigger
			// detonation.
			prevDist = 100000000f;
			detonateNow = null;
			visible = true;
		}

		public FlakDetonation() : base()
		{
			showBullet = true;
			visible = true;
			prevDist = 100000000f;
		}

		public override void fiddleWith(Bullet bullet, float elapsed, BattleSession session)
		{
			float tempDist = Vector2.Distance (bullet.position, bullet.aim);
			// A growing distance means the shell has passed its closest approach to the aim; a
			// lifespan under two frames also detonates it before it expires on its own.
			if (tempDist > prevDist || bullet.lifespan <= (elapsed * 2))
            {//close enough or past aim
				detonateNow = bullet;
			}

			prevDist = tempDist;
		}

		public override void step(float elapsed, BattleSession session){
			if (detonateNow != null) {
                detonateNow.lifespan = 0;
				visible = false;
                storage.Enqueue(this);

				PARTICLE.systems [3].addParticle (new Vector3 (detonateNow.position, 0), Vector3.Zero);
				PARTICLE.systems [3].addParticle (new Vector3 (detonateNow.position, 0), Vector3.Zero);
				PARTICLE.systems [3].addParticle (new Vector3 (detonateNow.position, 0), Vector3.Zero);
				
                if (CONFIG.sound)
                {
                    SCREEN_MANAGER.GameSounds[22].playAt(detonateNow.position);
                }

				// Six to nine pellets, since Next(4) yields 0 to 3.
				int pellets = 6 + RANDOM.Next(4);


				for (int i = 0; i < pellets; i++) {

					Bullet pellet = BULLETBAG.makeBullet (TurretType.t_b_flakPellet);

					pellet.position = detonateNow.position;
					pellet.rotationAngle = (float)(RANDOM.NextDouble () * MathHelper.TwoPi);
					pellet.velocity = new Vector2 ();
                    // Sine for X and the negated cosine (cosine of angle plus pi) for Y give a
                    // velocity of (0, -speed) at angle zero, matching the rotation convention used
                    // for bullets.
                    pellet.velocity.X = (float)Math.Sin(pellet.rotationAngle) * pellet.speed;
                    pellet.velocity.Y = (float)Math.Cos(pellet.rotationAngle + Math.PI) * pellet.speed;//inverse rot

					// A random life of 0.05 to 0.15 limits how far each pellet travels.
					pellet.lifespan = .05f + (float)(RANDOM.NextDouble () * .1);

					pellet.sourceFaction = detonateNow.sourceFaction;
					pellet.sourceID = detonateNow.sourceID;
					pellet.grid = detonateNow.grid;

					PLAYER.currentSession.localFireShot (pellet);
				}

				if (pellets > 5) {
					PointLightFlash.flash (.1f, new Vector2 (.75f, 90), Color.White, detonateNow.position);
				}
			}
		}
	}
}
