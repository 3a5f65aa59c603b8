/*
 * Animates one smoke puff in two phases, then queues it in the static buffer so callers can reuse
 * it through reset. In the first phase the puff fades from the grey level it was given to black
 * while its alpha drops from 255 to 35. In the second phase it stays black and its alpha fades
 * from 35 to 0. The puff grows the whole time. The red channel picks both the phase in step and
 * the draw pass: bright puffs go to drawAdd and dark ones to drawUnder.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class FlameSmoke : Animation
    {
        /// <summary>
        /// Shared pivot for every puff, so each one rotates and grows around the same point of the
        /// texture.
        /// </summary>
        private static Vector2 origin = new Vector2(226, 226);
        private Color color;
        private float timer;
        private float rotation;
        private float size;
        private float duration1;
        private float duration2;
        /// <summary>
        /// Starting grey level, kept so phase one can interpolate from it down to black on every
        /// step.
        /// </summary>
        private byte initC;
        private float scaleEverything;
        public Vector2 position;

        /// <summary>
        /// buffer of finished smoke puffs for reuse
        /// </summary>
        public static Queue<FlameSmoke> buffer = new Queue<FlameSmoke>();


        /// <summary>
        /// Starts at full alpha with grey level init and a random rotation in [0, 2π). Phase one
        /// lasts 0.3 s and phase two lasts 1.1 s.
        /// </summary>
        public FlameSmoke(byte init)
        {
            initC = init;
            color = new Color(init, init, init, (byte)255); 
            timer = 0; 
            rotation = (float)(RANDOM.NextDouble() * Math.PI * 2); 
            visible = true; 
            size = 0.01f;
            scaleEverything = 1;

            duration1 = 0.3f;
            duration2 = 1.1f;


        }

        /// <summary>
        /// Restores exactly the state the matching constructor builds, so a puff taken from buffer
        /// replays the full animation.
        /// </summary>
        public void reset(byte init)
        {
            initC = init;
            color = new Color(init, init, init, (byte)255);
            timer = 0;
            rotation = (float)(RANDOM.NextDouble() * Math.PI * 2);
            visible = true;
            size = 0.01f;
            scaleEverything = 1;

            duration1 = 0.3f;
            duration2 = 1.1f;


        }

        /// <summary>
        /// scaleit multiplies the starting size and both phase durations. For example, 2 gives size
        /// 0.02 and phases of 0.6 s and 2.2 s, but the growth rate in step stays the same.
        /// </summary>
        public FlameSmoke(byte init, float scaleit)
        {
            initC = init;
            color = new Color(init, init, init, (byte)255);
            timer = 0;
            rotation = (float)(RANDOM.NextDouble() * Math.PI * 2);
            visible = true;
            size = 0.01f * scaleit;
            scaleEverything = scaleit;
            duration1 = 0.3f * scaleit;
            duration2 = 1.1f * scaleit;


        }

        public void reset(byte init, float scaleit)
        {
            initC = init;
            color = new Color(init, init, init, (byte)255);
            timer = 0;
            rotation = (float)(RANDOM.NextDouble() * Math.PI * 2);
            visible = true;
            size = 0.01f * scaleit;
            scaleEverything = scaleit;
            duration1 = 0.3f * scaleit;
            duration2 = 1.1f * scaleit;


        }


        public override void step(float elapsed, BattleSession session)
        {
            // Growth is 0.15 per second in both phases, so a default puff reaches about 0.22 by
            // the end of its 1.4 s.
            size += .15f * elapsed;
            // A non-zero red channel means phase one; a puff created with init 0 goes straight to
            // the alpha-only phase two.
            if (color.R != 0)
            {
                timer += elapsed;
                float multiplyC;
                if (timer > duration1)
                    multiplyC = 1f;
                else multiplyC = timer / duration1;
                // With init 200 and timer 0.15 of 0.3, multiplyC is 0.5, so grey becomes 100 and
                // alpha becomes 255 − 110 = 145.
                byte newC = (byte)(initC - (initC * multiplyC));
                color.R = newC;
                color.G = newC;
                color.B = newC;
                color.A = (byte)(255f - 220f * multiplyC);
                // At the end of phase one, alpha is already 35, which matches the value phase two
                // starts from. The timer is zeroed so phase two is measured from its own start.
                if (timer >= duration1)
                {
                    color.R = 0;
                    color.G = 0;
                    color.B = 0;
                    timer = 0;
                    // A puff hidden here is not added to buffer; only puffs that finish phase two
                    // are queued.
                    if (RANDOM.Next(3) > 1)
                        visible = false;//one in three smoke puffs is dropped
                }
            }

            else
            {
                timer += elapsed;
                float multiplyA;
                if (timer > duration2)
                    multiplyA = 1f;
                else multiplyA = timer / duration2;
                // With timer 0.55 of 1.1, alpha is 35 − 17.5, which the cast truncates to 17.
                color.A = (byte)(35f - (35f * multiplyA));
                if (timer >= duration2)
                {
                    // The puff queues itself for reuse and then hides; callers re-arm it through
                    // reset.
                    buffer.Enqueue(this);
                    visible = false;
                }
            }


        }


        public override void drawUnder(SpriteBatch batch)
        {
            // Only puffs darker than 35 in red are drawn here, so phase-two puffs (red 0) always
            // use this pass and bright phase-one puffs use drawAdd.
            if (color.R < 35)
                batch.Draw(SCREEN_MANAGER.GameArt[74], position, null, color, rotation, origin, size, SpriteEffects.None, 0f);
        }

        public override void drawAdd(SpriteBatch batch)
        {
            if (color.R >= 35)
                batch.Draw(SCREEN_MANAGER.GameArt[74], position, null, color, rotation, origin, size, SpriteEffects.None, 0f);
        }
    }
}
