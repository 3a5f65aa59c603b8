/*
 * Pooled point-light flash. flash takes an instance from the static queue or creates one, resets
 * it through init and hands it to the current session's new animations. step scales the light's X
 * intensity by |2p − 1| of its progress p, dimming it to zero at the midpoint and back to full,
 * then hides it and returns it to the queue. bid submits the current light on each call.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class PointLightFlash : Animation
    {
        public static void flash(float duration, Microsoft.Xna.Framework.Vector2 intensity, Microsoft.Xna.Framework.Color color, Microsoft.Xna.Framework.Vector2 position)
        {
            PointLightFlash flash;

            if (!buffer.TryDequeue(out flash))
            {
                flash = new PointLightFlash();
            }

            flash.init(duration, intensity, color, position);

            PLAYER.currentSession.newAnims.Enqueue(flash);
        }

        public void init(float duration, Microsoft.Xna.Framework.Vector2 intensity, Microsoft.Xna.Framework.Color color, Microsoft.Xna.Framework.Vector2 position)
        {
            visible = true;
            timer = 0;
            pos = position;
            glowColor = color;
            dur = duration;
            intense = intensity;
            intenseOut = intensity;
        }

        public override void step(float elapsed, BattleSession session)
        {
            timer += elapsed;

            if (timer < dur)
            {
                // Maps progress 0..1 to −1..1, e.g. dur 1 and timer 0.25 give −0.5, so X is at
                // half strength; Y keeps its value from init.
                float step1 = timer / dur;
                step1 *= 2;
                step1 -= 1;
                
                intenseOut.X = intense.X * Math.Abs(step1);
            }
            else
            {
                visible = false;
                buffer.Enqueue(this);
            }
        }

        public override void bid()
        {
            LIGHTBAG.bid(pos, glowColor, intenseOut);
        }

        private Microsoft.Xna.Framework.Vector2 pos;
        private Microsoft.Xna.Framework.Color glowColor;
        private Microsoft.Xna.Framework.Vector2 intense;
        private Microsoft.Xna.Framework.Vector2 intenseOut;
        private float timer;
        private float dur;

        static ConcurrentQueue<PointLightFlash> buffer = new ConcurrentQueue<PointLightFlash>();
    }
}
