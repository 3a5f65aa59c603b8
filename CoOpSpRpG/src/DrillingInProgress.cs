/*
 * Shows a drill at work by emitting smoke puffs at a fixed spot until it is marked dead, then
 * applies the pending terrain change held in its proc and hides itself. Smoke is produced only
 * while the player's session is on the same grid as this animation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    public class DrillingInProgress : Animation
    {
        public Vector2 position;
        public bool alive;

        TerrainConversionProc proc;

        float timer;
        /// <summary>
        /// Seconds between smoke puffs; at 60 frames a second this is one puff about every 3.6
        /// frames.
        /// </summary>
        const float duration = 0.06f;

        public DrillingInProgress(TerrainConversionProc p, Vector2 location, Point g)
        {
            grid = g;
            proc = p;
            position = location;
            visible = true;
            alive = true;
        }

        public override void step(float elapsed, BattleSession session)
        {
            if (alive)
            {
                if (grid == PLAYER.currentSession.grid)
                {
                    timer += elapsed;
                    // A while loop rather than an if, so a long frame emits every puff it owes;
                    // leftover time carries over in timer.
                    while (timer >= duration)
                    {
                        timer -= duration;
                        // Recycles a pooled particle when one is queued, resetting it first, and
                        // builds a new one only when the pool is empty.
                        if (SmokeParticle.storage.Count > 0)
                        {
                            SmokeParticle p = SmokeParticle.storage.Dequeue();
                            p.reset();
                            p.position = position;
                            p.grid = grid;
                            PLAYER.currentSession.newAnims.Enqueue(p);
                        }
                        else
                        {
                            SmokeParticle p = new SmokeParticle();
                            p.position = position;
                            p.grid = grid;
                            PLAYER.currentSession.newAnims.Enqueue(p);
                        }
                    }
                }
            }
            else
            {
                // Reached once alive is false; the commit applies the terrain change and the
                // animation stops drawing.
                proc.commit();
                visible = false;
            }
        }
    }
}
