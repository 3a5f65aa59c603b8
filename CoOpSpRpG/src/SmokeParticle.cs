/*
 * Grey smoke puff that drifts, fades and grows, then parks itself in the static storage queue for
 * reuse. The constructor and reset both pick a random grey and a small random velocity, while
 * lifetime and rotation are only chosen at construction. The static art and origin are shared by
 * every puff and have to be set before draw runs.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class SmokeParticle : Animation
    {
        #region Data

        private float lifeDuration;

        public static Texture2D art;
        public static Vector2 origin;

        public float rotation;

        public float s;
        public Vector2 position;
        public Vector2 velocity;
        public float timer;

        public static Queue<SmokeParticle> storage = new Queue<SmokeParticle>();

        public Color drawColor;

        const byte startAlpha = 80;
        const float startScale = 0.1f;

        #endregion

        public SmokeParticle()
        {
            visible = true;
            timer = 0;
            // Between 4.25 and 6.75; reset keeps it, so a reused puff has the same life.
            lifeDuration = (float)(4.25 + (2.5 * RANDOM.NextDouble()));

            byte colorVal = (byte)RANDOM.Next(255);

            rotation = (float)RANDOM.NextDouble() * 2f * MathHelper.Pi;

            drawColor = new Color(colorVal, colorVal, colorVal, startAlpha);

            velocity = new Vector2((float)(RANDOM.NextDouble() - 0.5) / 8f, (float)(RANDOM.NextDouble() - 0.5) / 8f);
        }

        public void reset()
        {
            timer = 0;
            drawColor.A = startAlpha;
            s = startScale;
            visible = true;

            byte colorVal = (byte)RANDOM.Next(255);
            drawColor.R = colorVal;
            drawColor.G = colorVal;
            drawColor.B = colorVal;

            velocity.X = (float)(RANDOM.NextDouble() - 0.5) / 8f;
            velocity.Y = (float)(RANDOM.NextDouble() - 0.5) / 8f;
        }

        public override void step(float elapsed, BattleSession session)
        {
            if (!visible) return;

            position += velocity * elapsed;

            // Random velocities have components within ±1/16 and a speed of at most about 0.09, so
            // this damping only acts on a larger velocity assigned from outside.
            if (velocity.Length() > 0.25f)
            {
                velocity -= velocity * elapsed;
            }

            timer += elapsed;
            if (timer >= lifeDuration)
            {
                visible = false;
                storage.Enqueue(this);
            }
            else
            {
                // Alpha falls linearly from 80 to 0 and scale grows from 0.1 to 1.1; halfway
                // through, alpha is 40 and scale 0.6.
                float alphaProgress = (timer / lifeDuration);
                drawColor.A = (byte)((1f - alphaProgress) * startAlpha);

                s = startScale + alphaProgress;
            }
        }

        public override void draw(SpriteBatch batch)
        {
            batch.Draw(art, position, null, drawColor, rotation, origin, s, SpriteEffects.None, startScale);
        }
    }
}
