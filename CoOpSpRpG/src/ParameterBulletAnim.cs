/*
 * Data-driven bullet animation whose public fields are set by the caller to describe sprite art,
 * frame stepping, fading, glow, a trail and optional steering of the bullet it rides. step
 * advances the sprite-sheet frame, fades alpha and glow with elapsed time, and moves or spins the
 * sprite. When its rates are nonzero, fiddleWith turns and accelerates the bullet itself.
 * Rendering is split by the additive flag between draw and drawAdd. Finished instances are queued
 * in a static buffer, and reset restores per-use state before reuse.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class ParameterBulletAnim : BulletPointAnim
    {
        public static Queue<ParameterBulletAnim> buffer = new Queue<ParameterBulletAnim>();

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

        /// <summary>
        /// When set, the sprite's angle follows bulletRot each step instead of spinning by
        /// rotationVelocity.
        /// </summary>
        public bool autoRotate;

        /// <summary>
        /// Negative for dropoff, positive for bright
        /// </summary>
        public int fade;
        public byte initAlpha;
        public byte fadeAlpha;
        public bool glowFade;
        public float glowIntense;
        /// <summary>
        /// Number of times the sprite is drawn in the additive pass; repeated draws stack
        /// brightness.
        /// </summary>
        public int addDrawCount = 1;

        int index;
        float stepTimer;
        float totalTimer;

        public MissileTrailRev2 trail;
        public bool trailGlow;
        bool trailInit;

        public uint glowGroup = 1;


        public float accelRate;
        public float rotateRate;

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

            totalTimer = 0;

            addDrawCount = 1;

            trail = null;
            trailInit = false;

            autoRotate = false;

            accelRate = 0;
        }

        public override void step(float elapsed, BattleSession session)
        {
            //animate
            if (maxStep > -1)
            {
                // A negative maxStep skips frame stepping, so the animation never ends by running
                // out of frames.
                stepTimer += elapsed;

                if (stepTimer >= stepDuration)
                {
                    stepTimer = 0;
                    index += 1;
                    // Once the index passes maxStep, the anim hides itself and goes back to the
                    // buffer; maxStep 3 shows frames 0 through 3.
                    if (index > maxStep)
                    {
                        visible = false;
                        buffer.Enqueue(this);
                        return;
                    }

                    setArt();
                }
            }

            //apply timebased stuff
            totalTimer += elapsed;

            float remain;
            float used;
            // Past totalDuration the ratio is held at 1, so fading stays at its end value.
            if (totalTimer >= totalDuration)
            {
                remain = 1;
                used  = 0;
            }
            else
            {
                // remain rises from 0 to 1 over the duration while used falls from 1 to 0; at 0.25
                // of a 1.0 duration, remain is 0.25 and used is 0.75.
                remain = totalTimer / totalDuration;
                used = 1 - remain;
            }

            if (fade < 0)
            {
                // Fading down subtracts up to fadeAlpha from initAlpha as remain reaches 1; with
                // 255 and 200 at remain 0.5, this gives 155.
                drawColor.A = (byte)(initAlpha - (fadeAlpha * remain));
            }
			else if (fade > 0)
			{
				drawColor.A = (byte)(initAlpha + (fadeAlpha * remain));
			}
            if (glowFade)
            {
                // Glow strength starts at glowIntense and falls toward zero as used drops.
                glow.X = glowIntense * used;
            }

            //move
            position += velocity * elapsed;
            if (autoRotate)
            {
                rotationAngle = bulletRot;
            }
            else
            {
                rotationAngle += rotationVelocity * elapsed;
            }
        }

        public override void fiddleWith(Bullet bullet, float elapsed, BattleSession session)
        {
            if (rotateRate != 0)
            {
                // Steering acts on the bullet itself, turning its heading at rotateRate per unit
                // of time.
                bullet.rotationAngle += rotateRate * elapsed;
            }

            if (accelRate != 0)
            {
                Vector2 add = new Vector2();
                // Thrust along the bullet's heading, using the same sine and negated cosine
                // convention as its velocity; an accelRate of 100 over 0.1 adds 10 to its speed.
                add.X = (float)Math.Sin(bullet.rotationAngle) * accelRate*elapsed;
                add.Y = (float)Math.Cos(bullet.rotationAngle + Math.PI) * accelRate * elapsed;
                bullet.velocity += add;
                trail.create(position, true, bullet.velocity, rotationAngle);
            }
        }

        void setArt()
        {
            // Frames are stacked vertically in the sheet, so the index times the frame height
            // selects the row; index 2 with height 32 gives Y 64.
            artSource.Y = index * artSource.Height;

        }

        public override void bid()
        {
            // Light is bid only while visible and when glowRelevance is positive.
            if (glowRelevance > 0 && visible)
            {
                LIGHTBAG.bid(position, Color.White, glow);
            }
        }

        public override void draw(SpriteBatch batch)
        {
            //not for after-render, draw this bastard alreqdy
            if (!additive && visible && art != null)
            {
                // Non-additive sprites draw in the normal pass; additive ones are drawn by drawAdd
                // instead.
                batch.Draw(art, position, artSource, drawColor, rotationAngle, origin, size, SpriteEffects.None, 0);
            }
        }

        public override void drawAdd(SpriteBatch batch)
        {
            // The additive blaster anims have no trail, so the trail is drawn only when assigned.
            if (additive && visible && art != null)
            {
                for (int i = 0; i < addDrawCount; i++)
                {
                    batch.Draw(art, position, artSource, drawColor, rotationAngle, origin, size, SpriteEffects.None, 0);
                }
            }
            // The trail draws in the additive pass whatever the sprite's additive flag or
            // visibility.
            if (trail != null)
                trail.drawAdd(batch);
        }
    }
}
