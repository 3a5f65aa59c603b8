/*
 * Pooled sprite animation configured through public fields. step advances through frames stacked
 * vertically in a sheet every stepDuration, fades alpha and glow over totalDuration, and
 * integrates position and rotation; after the last frame it hides and joins the static buffer.
 * additive decides whether draw or drawAdd renders it, and bid submits a light when glowRelevance
 * is positive.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class SimplePointAnim : Animation
    {
        public Vector2 position;
        public Vector2 velocity;

        public Vector2 origin;

        public float rotationAngle;
        public float rotationVelocity;

        public float size;

        public Texture2D art;
        public Rectangle artSource;

        public int maxStep;

        public float stepDuration;

        public bool additive;

        public Color drawColor;

        public Vector2 glow;
        public float glowRelevance;
        public float totalDuration;

        public int fade;
        public byte initAlpha;
        public byte fadeAlpha;

        public bool glowFade;
        public float glowIntense;

        private int index;

        private float stepTimer;
        private float totalTimer;

        /// <summary>
        /// Clears per-use state only; art, artSource, position, velocity, size, timings, colour and
        /// alpha values keep what the previous use left, so a reused instance needs those assigned.
        /// index returns to 0 without calling setArt, so the caller sets artSource for the first
        /// frame.
        /// </summary>
        public void reset()
        {
            visible = true;
            index = 0;
            stepTimer = 0;
            rotationVelocity = 0;
            fade = 0;

            glow = Vector2.Zero;
            glowRelevance = 0;
            glowIntense = 0;

            glowFade = false;

            glowGroup = 0;

            totalTimer = 0f;

            glowColor = Color.White;
        }

        public override void step(float elapsed, BattleSession session)
        {
            // A maxStep below 0 disables frame stepping, so the instance never hides or returns to
            // the buffer through this path.
            if (maxStep > -1)
            {
                stepTimer += elapsed;

                if (stepTimer >= stepDuration)
                {
                    stepTimer = 0;

                    index++;

                    // With maxStep 3, frames 0 to 3 are shown, and the step that makes index 4
                    // ends the animation.
                    if (index > maxStep)
                    {
                        visible = false;
                        buffer.Enqueue(this);
                        return;
                    }
                    else
                    {
                        setArt();

                    }

                }

            }

            totalTimer += elapsed;

            float fractional;
            float fractionalinv;

            if (totalTimer >= totalDuration)
            {
                fractional = 1;
                fractionalinv = 0;
            }
            else
            {
                fractional = totalTimer / totalDuration;
                fractionalinv = 1 - fractional;
            }

            if (fade < 0)
            {
                // Example: initAlpha 200 and fadeAlpha 150 at half of totalDuration give 125;
                // results outside 0 to 255 are not clamped.
                drawColor.A = (byte)(initAlpha - (fadeAlpha * fractional));
            }
            else if (fade > 0)
            {
                drawColor.A = (byte)(initAlpha + (fadeAlpha * fractional));
            }

            if (glowFade)
            {
                glow.X = glowIntense * fractionalinv;
            }

            position += velocity * elapsed;

            rotationAngle += rotationVelocity * elapsed;
        }

        private void setArt()
        {
            // The frame index selects a row of equal height, e.g. height 64 and index 2 give Y =
            // 128.
            artSource.Y = index * artSource.Height;
        }

        public override void bid()
        {
            if (glowRelevance > 0f && visible)
            {
                LIGHTBAG.bid(position, glowColor, glow);
            }
        }

        public override void draw(SpriteBatch batch)
        {
            if (!additive && visible)
            {
                batch.Draw(art, position, artSource, drawColor, rotationAngle, origin, size, SpriteEffects.None, 0);
            }
        }

        public override void drawAdd(SpriteBatch batch)
        {
            if (additive && visible)
            {
                batch.Draw(art, position, artSource, drawColor, rotationAngle, origin, size, SpriteEffects.None, 0);
            }
        }

        public ulong glowGroup = 1;
        public Color glowColor = Color.White;

        public static Queue<SimplePointAnim> buffer = new Queue<SimplePointAnim>();
    }
}
