/*
 * Explosion speck that flies out from a start point and runs through five timed stages. The
 * constructor draws one random value, pass1, that sets the speck's heading, speed and stage
 * lengths, and advances the shared lastRotation so successive specks fan out. step moves the
 * speck, counts down lifeDuration and interpolates size, alpha and glow for the current stage.
 * From stage 2 onward it spawns a smoke puff every 19th call, and it hides once lifeDuration
 * reaches 0. Stages 0 to 3 render through drawAdd and stage 4 through draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class SplodeSpeck : Animation
    {
        #region Data

        /// <summary>
        /// Shared by all specks; each new speck adds its pass1 to it, e.g. values of 0.3 then 0.7
        /// give headings of 0.3 and 1.0.
        /// </summary>
        public static float lastRotation = 0;

        public static float step1 = 0.08f;
        public static float step2 = 0.06f;
        public static float step3 = 0.17f;
        public static float step4 = 0.26f;
        public static float step5 = 0.43f;

        public Vector2 position;
        public Vector2 velocity;

        public Vector2 glow;

        private float lifeDuration;
        private float animDuration;
        private float[] animSteps;

        private float rotation;
        private float size;
        public float scaleVal = 0.5f;

        private float timer;

        private int animIndex;

        public static Texture2D art;
        public static Rectangle[] frames;
        public static Vector2 origin;

        public bool smokey = true;

        private Color drawColor;

        private Color lightColor;

        private uint lightGroup;

        private uint counter;

        #endregion

        public SplodeSpeck(Vector2 startPos, float rotatonOffset, Vector2 startVel, Microsoft.Xna.Framework.Point g, uint group)
        {
            lightGroup = group;

            grid = g;

            animSteps = new float[5];
            drawColor = Color.White;
            lightColor = new Color(255, 190, 0);

            visible = true;

            timer = 0;

            float pass1 = (float)SOUND.random.NextDouble();

            glow = new Vector2(0.4f, 400);

            rotation = lastRotation + pass1;

            lastRotation = rotation;

            size = 1f;

            lifeDuration = 3.8f;

            // The first two stage lengths scale with 1.9 + 1.9 × pass1 and the last three with
            // 0.95 + 2.85 × pass1. With pass1 0.5 the stages last about 0.23, 0.17, 0.40, 0.62 and
            // 1.02, 2.44 in total. With the default step fractions the total is 1.083 + 2.717 ×
            // pass1, never above the 3.8 lifetime, and the remaining time is spent in stage 4.
            animDuration = (lifeDuration / 2) + (lifeDuration / 2) * pass1;
            animSteps[0] = step1 * animDuration;
            animSteps[1] = step2 * animDuration;

            animDuration = (lifeDuration / 4) + ((lifeDuration / 4) * 3) * pass1;
            animSteps[2] = step3 * animDuration;
            animSteps[3] = step4 * animDuration;
            animSteps[4] = step5 * animDuration;

            position = startPos;

            velocity = new Vector2();

            velocity.X = (float)(System.Math.Sin(rotation));
            velocity.Y = (float)(-System.Math.Cos(rotation));

            // sin and −cos already give a unit vector, with rotation 0 pointing toward negative Y;
            // the speed is 50 − 45 × pass1, from 50 down to just over 5, plus the caller's
            // startVel.
            velocity = Vector2.Normalize(velocity) * (50 - 45 * pass1) + startVel;
        }

        public override void step(float elapsed, BattleSession session)
        {

            switch (animIndex)
            {
                case 0:

                    position += velocity * elapsed;
                    lifeDuration -= elapsed;

                    timer += elapsed;

                    // Stage 0 grows size from 1 to 13 and fades alpha from 200 to 0, while glow
                    // strengthens in proportion to the stage length.
                    size = 1f + (12f * (timer / animSteps[animIndex]));
                    drawColor.A = (byte)(200f - 200f * (timer / animSteps[animIndex]));

                    glow.X += elapsed * animSteps[animIndex] * 0.4f;
                    glow.Y += elapsed * animSteps[animIndex] * 300;

                    // On the switching step the ratio can exceed 1, which would push the alpha
                    // below 0; the values set here replace it and hold for that one frame before
                    // stage 1 recomputes alpha from 40.
                    if (timer >= animSteps[animIndex])
                    {
                        timer = 0;
                        animIndex++;
                        drawColor.A = 160;
                        size = 3f;
                    }

                    break;

                case 1:

                    position += velocity * elapsed;
                    lifeDuration -= elapsed;

                    timer += elapsed;

                    size = 3f + (8f * (timer / animSteps[animIndex]));
                    drawColor.A = (byte)(40f - 40f * (timer / animSteps[animIndex]));

                    glow.X -= elapsed * animSteps[animIndex] * 0.8f;

                    if (timer >= animSteps[animIndex])
                    {
                        timer = 0;
                        animIndex++;
                        drawColor.A = 128;
                        size = 2.5f;
                    }

                    break;

                case 2:

                    position += velocity * elapsed;
                    lifeDuration -= elapsed;

                    timer += elapsed;

                    size = 2.5f + (0.5f * (timer / animSteps[animIndex]));
                    drawColor.A = (byte)(128f - 128f * (timer / animSteps[animIndex]));

                    glow.Y -= elapsed * animSteps[animIndex] * 400;

                    if (timer >= animSteps[animIndex])
                    {
                        timer = 0;
                        animIndex++;
                        drawColor.A = 191;
                        size = 1.5f;
                    }

                    break;

                case 3:

                    position += velocity * elapsed;
                    lifeDuration -= elapsed;

                    timer += elapsed;

                    drawColor.A = (byte)(191f - 64 * (timer / animSteps[animIndex]));

                    size = 1.5f + (0.5f * (timer / animSteps[animIndex]));

                    // glow.Y shrinks while above 10; after that glow.X is zeroed, which stops bid
                    // from submitting the light.
                    if (glow.Y > 10)
                    {
                        glow.Y -= elapsed * animSteps[animIndex] * 300;
                    }
                    else
                    {
                        glow.X = 0;
                    }

                    if (timer >= animSteps[animIndex])
                    {
                        timer = 0;
                        animIndex++;
                        glow.X = 0;
                        drawColor.A = 127;
                        size = 2f;
                    }


                    break;

                case 4:

                    position += velocity * elapsed;
                    lifeDuration -= elapsed;

                    timer += elapsed;

                    // Without this guard the ratio would pass 1 and the alpha would go negative;
                    // afterwards the speck stays invisible at size 2.5 until lifeDuration ends.
                    if (timer <= animSteps[animIndex])
                    {
                        drawColor.A = (byte)(127f - 127f * (timer / animSteps[animIndex]));

                        size = 2f + (0.5f * (timer / animSteps[animIndex]));
                    }
                    else
                    {
                        size = 2.5f;
                        drawColor.A = 0;
                    }


                    break;

            }

            //Every now and then, we want to have a smoke particle, but not every frame
            if (smokey && animIndex > 1 && scaleVal > 0.4f)
            {
                // Counts calls, not time: the counter resets once it reaches 19, so a puff appears
                // on every 19th step from stage 2 on, and only while scaleVal exceeds 0.4 (default
                // 0.5).
                counter++;

                if (counter > 18)
                {
                    counter = 0;

                    spawnSmoke();
                }
            }


            if (lifeDuration <= 0)
            {
                visible = false;
            }
        }

        private void spawnSmoke()
        {
            // Reuses a stored puff when one exists; either way, the puff is only added to the
            // session when the speck's grid is the player's current grid.
            if (SmokeParticle.storage.Count > 0)
            {
                SmokeParticle work = SmokeParticle.storage.Dequeue();

                work.position = this.position;
                work.visible = true;
                work.grid = this.grid;

                if (work.grid == PLAYER.currentSession.grid)
                {
                    PLAYER.currentSession.newAnims.Enqueue(work);
                }
            }
            else
            {
                SmokeParticle work = new SmokeParticle();

                work.position = this.position;
                work.visible = true;
                work.grid = this.grid;

                if (work.grid == PLAYER.currentSession.grid)
                {
                    PLAYER.currentSession.newAnims.Enqueue(work);
                }
            }
        }

        public override void bid()
        {
            // glow.X starts at exactly 0.4, so nothing is submitted until stage 0 raises it.
            if (glow.X > 0.4f)
            {
                LIGHTBAG.bid(position, lightColor, glow);
            }
        }

        public override void draw(SpriteBatch batch)
        {
            if (animIndex > 3)
            {
                // frames needs at least five entries, one per stage; the drawn scale is the stage
                // size times scaleVal, e.g. 2 × 0.5 = 1 at the start of stage 4.
                batch.Draw(art, position, frames[animIndex], drawColor, rotation, origin, size * scaleVal, SpriteEffects.None, 0);
            }
        }

        public override void drawAdd(SpriteBatch batch)
        {
            if (animIndex < 4)
            {
                batch.Draw(art, position, frames[animIndex], drawColor, rotation, origin, size * scaleVal, SpriteEffects.None, 0);
            }
        }
    }
}
