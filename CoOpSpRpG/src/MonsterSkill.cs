/*
 * MonsterSkill is a base class whose empty virtual activate, keyframeCallback, update and draw
 * hooks are overridden by a monster's skills. MonsterTurretShotSkill1 is a twin-barrel turret. Its
 * activate fires one shot per 0.45 s cooldown, from alternating barrels, into the cosm's bullet
 * list, and its update advances the cooldown timer.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
	public class MonsterSkill
	{
		public virtual void activate(Monster source, MicroCosm cosm, Vector2 target)
        {
        }

        public virtual void keyframeCallback (Monster source, MicroCosm cosm, Vector2 target)
        {
        }

		public virtual void update(float elapsed, Monster monster)
        {
        }

		public virtual void draw (SpriteBatch batch, Monster source, MicroCosm cosm, Vector2 target)
        {
        }
	}

	public class MonsterTurretShotSkill1 : MonsterSkill
	{
		private float shotTimer = 0.0f;
        private bool barrelSwitcher;
        private Color color = new Color(255, 213, 138);
		private const float shotDuration = 0.45f;
        /// <summary>
        /// Muzzle offsets in the monster's local frame; activate rotates them by the monster's
        /// rotation and adds its position.
        /// </summary>
        private Vector2 leftBarrel = new Vector2(-5.5f, -19);
        private Vector2 rightBarrel = new Vector2(5.5f, -19);

		public override void activate(Monster source, MicroCosm cosm, Vector2 target)
		{
			if (this.shotTimer >= shotDuration)
			{
				this.shotTimer = 0.0f;
				ShipShot shot = this.getShot(source.attackDamage);

                if (this.barrelSwitcher)
                {
                    Matrix rotationMatrix = Matrix.CreateRotationZ(source.rotation);
                    shot.position = Vector2.Transform(this.leftBarrel, rotationMatrix) + source.position;
                }
                else
                {
                    Matrix rotationMatrix = Matrix.CreateRotationZ(source.rotation);
                    shot.position = Vector2.Transform(this.rightBarrel, rotationMatrix) + source.position;
                }

                // barrelSwitcher starts false, so the first shot leaves from the right barrel and
                // later shots alternate.
                this.barrelSwitcher = !this.barrelSwitcher;

				float randomDev = -0.04f + (float)(RANDOM.NextDouble() * 0.08f);// -0.04 to 0.04
                shot.rotationAngle = source.rotation + randomDev;
                shot.velocity = new Vector2();
                // The direction (sin a, -cos a) at 1000 units/s uses the same facing convention as
                // MeleeAttack's dash.
                shot.velocity.X = (float)Math.Sin(shot.rotationAngle) * 1000;
                shot.velocity.Y = (float)Math.Cos(shot.rotationAngle + Math.PI) * 1000;
				cosm.bullets.Add(shot);

                SCREEN_MANAGER.GameSounds[(int)GameSoundType.missile_launch].play();
			}
		}

		public ShipShot getShot(int damage)
		{
			return new ShipShot()
			{
				art = SCREEN_MANAGER.GameArt[(int)ArtID.shot1],
				artOrigin = new Vector2(19.5f, 20),
				duration = 2.5f,
				damageRadius = 0.0f,
				damage = damage,
				color = this.color
			};
		}

		public override void update(float elapsed, Monster monster)
		{
			if (this.shotTimer < shotDuration)
				this.shotTimer += elapsed;
		}
	}
}
