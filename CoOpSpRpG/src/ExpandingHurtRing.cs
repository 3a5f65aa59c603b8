/*
 * Applies damage from a procedural damage map as a ring expanding from position, until the front
 * has crossed the map's width.
 */
using Microsoft.Xna.Framework;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public class ExpandingHurtRing : Animation
    {
        float radius = 100.0f;
        public Vector2 position;

        float radStepper;

        float waveMaxSize = 500.0f;
        float waveSpeed = 100.0f;
        float applicationRate = 5.0f;
        float applicationDensity = 8.0f;

        float timer;
        float duration = 2.0f;

        public ulong source;

        ProceduralDamageMap damageMap;

        float prevEnd;

        public ExpandingHurtRing(float size, float speed, int map)
            : base()
        {
            visible = true;
            this.waveMaxSize = size;
            this.waveSpeed = speed;
            this.radius = size;
            this.damageMap = BULLETBAG.damageMaps[map];

            // Duration is the time the front takes to cross the map: a width of 400 at speed 200
            // lasts 2.
            this.duration = damageMap.width / speed;
        }

        public override void step(float elapsed, BattleSession session)
        {
            if (visible)
            {
                timer += elapsed;

                // Each step covers only the band from the previous front to the new one; for
                // example, speed 100 over 0.5 moves it from 0 to 50.
                float start = prevEnd;
                float end = start + (elapsed * waveSpeed);
                prevEnd = end;

                // Ships are tested against a circle of the full size, not the current front.
                foreach (Ship s in session.allShips.Values)
                    if (ToolBox.IntersectBoxCircle(this.position, radius, s.bBox) == true)
                        s.applyWaveDamage(damageMap, position, session, (int)start, (int)end);

                if (timer >= duration)
                    visible = false;
            }
        }
    }
}
