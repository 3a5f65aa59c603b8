/*
 * Shows fading text, pooled through a static queue: present reuses a finished instance or builds a
 * new one, then enqueues it into the current player session's new animations. Each step advances
 * timer and fades alpha linearly over duration. When the time runs out, the text hides and returns
 * itself to the queue.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace CoOpSpRpG
{
    public class FloatyText : Animation
    {
        public static Queue<FloatyText> buffer = new Queue<FloatyText>();

        public static FloatyText present(string t, Vector2 where)
        {
            if (buffer.Count == 0)
            {
                FloatyText ft = new FloatyText(t, where);
                PLAYER.currentSession.newAnims.Enqueue(ft);
                return ft;
            }
            else
            {
                FloatyText ft = buffer.Dequeue();
                ft.reset(t, where);
                PLAYER.currentSession.newAnims.Enqueue(ft);
                return ft;
            }
        }

        /// <summary>
        /// Unlike the constructor, reset also restores scale, because scale is public and may have
        /// been changed on a pooled instance.
        /// </summary>
        public void reset(string t, Vector2 where)
        {
            text = t;
            color = textColor;
            timer = 0;
            position = where;
            scale = 0.8f;
            visible = true;
        }

        Color textColor = new Color(1.0f, 0.3f, 0.3f, 1.0f);
        public float scale = 0.8f;
        Vector2 position;
        string text;
        Color color;
        float timer;
        const float duration = 5.0f;

        public FloatyText(string t, Vector2 where)
        {
            text = t;
            color = textColor;
            timer = 0;
            position = where;
            visible = true;
        }

        public override void step(float elapsed, BattleSession session)
        {
            // Only the player's current session advances the fade; steps from other sessions leave
            // it untouched.
            if (visible && session == PLAYER.currentSession)
            {
                timer += elapsed;

                // i maps elapsed time onto 0..255: at timer 2.5 of 5, i is 127 and alpha is 128.
                // Once past the duration, i exceeds 255.
                int i = (int)(timer / duration * 255);

                if (i > 255)
                {
                    visible = false;
                    buffer.Enqueue(this);
                    return;
                }

                color.A = (byte)(255 - i);
            }
        }

        /// <summary>
        /// Applies the same fade for interior updates, without the session check.
        /// </summary>
        public override void stepInterior(float elapsed, MicroCosm cosm)
        {
            if (visible)
            {
                timer += elapsed;

                int i = (int)(timer / duration * 255);

                if (i > 255)
                {
                    visible = false;
                    buffer.Enqueue(this);
                    return;
                }

                color.A = (byte)(255 - i);
            }
        }

        public override void draw(SpriteBatch batch)
        {
            batch.DrawString(SCREEN_MANAGER.FFMed, text, position, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }
    }
}
