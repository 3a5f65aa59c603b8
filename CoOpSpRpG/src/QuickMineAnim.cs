/*
 * Slows a bullet to a stop and pulses a red flash on it. Each frame fiddleWith lowers speed by 50
 * per second and rescales velocity to match; once speed is 50 or less, velocity is set to zero, so
 * a bullet at 200 glides for 3 seconds before halting.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class QuickMineAnim : BulletPointAnim
    {
        ParticleSystem system;
        float flashScale;
        float timer = 0;
        Rectangle sourceFlash = new Rectangle(384, 128, 128, 128);
        public QuickMineAnim()
        {
            this.showBullet = true;
        }

        public override void fiddleWith(Bullet bullet, float elapsed, BattleSession session)
        {
            if (session != PLAYER.currentSession)
            {
                return;
            }
            if (this.visible)
            {
                timer += elapsed;
                // Pulses every 2π/5 ≈ 1.26 seconds and stays at 0 for half of each cycle, because
                // negative sine values are clamped to 0.
                this.flashScale = (float)(Math.Max(0, Math.Sin(timer * 5)) * .16);
                float speedDropRate = 50;
                if (bullet.speed > speedDropRate)
                {
                    bullet.speed -= speedDropRate * elapsed;
                    bullet.velocity = Vector2.Normalize(bullet.velocity) * bullet.speed;
                }
                else
                {
                    bullet.velocity = Vector2.Zero;
                }
            }
        }
        public override void drawAdd(SpriteBatch batch)
        {
            Vector2 origin = new Vector2(64, 64);
            batch.Draw(
                SCREEN_MANAGER.GameArt[138],
                position,
                sourceFlash,
                new Color(255, 50, 50),
                0,
                origin,
                1f * flashScale,
                SpriteEffects.None,
                1

                );
        }
    }
}
