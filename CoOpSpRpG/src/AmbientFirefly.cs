/*
 * Short-lived glowing dots kept in a static pool: flash reuses a pooled instance or makes a new
 * one, resets it with init and queues it into the current session's new animations. step moves it
 * and, once its time is up, hides it and returns it to the pool. drawAdd draws it and bid reports
 * its light.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace CoOpSpRpG
{
    public class AmbientFirefly : Animation
    {
        static Rectangle source = new Rectangle( 0, 0, 2, 2);

        static ConcurrentQueue<AmbientFirefly> buffer = new ConcurrentQueue<AmbientFirefly>();

        public Color color;
        public static void flash(Color color, Vector2 position, Point grid)
        {
            AmbientFirefly a;
            if (!buffer.TryDequeue(out a))
            {
                a = new AmbientFirefly();
            }
            a.init( color, position, grid );

            PLAYER.currentSession.newAnims.Enqueue(a);

        }
        public Vector2 pos;
        Vector2 intense;
        public void init(Color c, Vector2 position, Point g)
        {
            grid = g;
            // The timer runs from -1 up to 1, so each flash lasts 2 units of elapsed time.
            timer = -1f;
            pos = position;
            color = c;
            vel = RANDOM.getCirclePoint2( 20 );
            accel = RANDOM.getCirclePoint2( 15 );
            visible = true;
        }
        float timer;
        Vector2 vel;
        Vector2 accel;
        public override void step( float elapsed, BattleSession session )
        {            
            timer += elapsed;
            if (timer < 1f)
            {
                // distf = 1 - timer², which is 0 at the start and end and 1 at timer 0, where
                // intense peaks at (3, 65); at timer 0.5 distf is 0.75, giving (2.375, 48.75).
                var distf = (float)(1 - Math.Pow( timer, 2 ));
                intense.X = 0.5f + distf * 2.5f;
                intense.Y = distf * 65;
                vel += accel * elapsed;
                pos += vel * elapsed;
            }
            else
            {
                visible = false;
                buffer.Enqueue( this );
            }
        }

        public override void drawAdd( SpriteBatch batch )
        {
            batch.Draw( SCREEN_MANAGER.white, pos, source, color );
        }
        public override void bid()
        {
            LIGHTBAG.bid( pos, color, intense );
        }
    }
}
