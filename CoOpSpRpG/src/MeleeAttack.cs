/*
 * Gives a monster a dash-and-strike melee attack. activate starts a dash once the 0.55 s cooldown
 * has run out. update advances the cooldown and, while the monster is attacking, moves it along
 * its facing at the dash speed that activate stored. keyframeCallback then deals the hit.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
	public class MeleeAttack : MonsterSkill
	{
		private float shotTimer;
		private float dashSpeed;
		private const float shotDuration = 0.55f;

		public override void activate(Monster source, MicroCosm cosm, Vector2 target)
		{
			if (this.shotTimer >= shotDuration)
			{
				this.shotTimer = 0.0f;
				source.animState = MonsterState.attacking;
                // The speed is chosen so that 0.37 s of dashing covers 80% of the gap; e.g. a
                // target 100 units away gives about 216 units/s.
                this.dashSpeed = Vector2.Distance(source.position, target) * 0.8f / 0.37f;
			}
		}

		public override void keyframeCallback(Monster source, MicroCosm cosm, Vector2 target)
		{
			Rectangle hitbox = new Rectangle(0, 0, 8, 8);
			Vector2 vector = new Vector2((float)Math.Sin(source.rotation), (float)Math.Cos(source.rotation + Math.PI));

			// Number of 8-px probe boxes along the reach; e.g. attackRange 20 gives 1 + 20/8 = 3
			// boxes spaced 20/3 apart, at offsets 0, 6.7 and 13.3.
			int includes = 1 + (int)source.attackRange / 8;
			vector = Vector2.Normalize(vector) * source.attackRange / includes;

			for (int j = 0; j < includes; j++)
			{
				hitbox.X = (int)(source.position.X + vector.X * j) - 4;
				hitbox.Y = (int)(source.position.Y + vector.Y * j) - 4;

				foreach (Crew crew in cosm.crew.Values)
				{
                    if (crew.bbox.Intersects(hitbox))
                    {
						crew.applyDamage(source.attackDamage, new Vector2(hitbox.X, hitbox.Y), vector);
                        if (cosm == PROCESS_REGISTER.currentCosm)
                        {
                            SCREEN_MANAGER.GameSounds[(int)GameSoundType.hit_hurt].play();
                        }
						// Only the first crew member found is hurt per callback, even if several
						// overlap the probes.
						return;
					}
				}
			}
		}

		public override void update(float elapsed, Monster monster)
		{
			if (this.shotTimer < shotDuration)
				this.shotTimer += elapsed;

			if (monster.animState == MonsterState.attacking)
			{
				Vector2 vect = new Vector2((float)Math.Sin(monster.rotation), (float)Math.Cos(monster.rotation + Math.PI));
                vect = Vector2.Normalize(vect) * this.dashSpeed * elapsed;
                monster.position += vect;
			}
		}
	}

}
