using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// A ring of lightning around origin: for a short while the ring's bolts, boltCount arcs
    /// between points on the circle, are struck again every flicker.
    /// </summary>
    public class LightningRingAnim : Animation
    {
        const float duration = 0.6f;
        const float flicker = 0.1f;

        /// <summary>
        /// Damage multiplier of the ring; the mine field's ring sets 0, which makes it visual only,
        /// and no ring deals damage here.
        /// </summary>
        public float damageMult = 1f;

        Vector2 origin;
        float radius;
        int boltCount;
        float timer;
        float flickerTimer;
        Color color = new Color(150, 210, 255);

        public LightningRingAnim(Vector2 origin, BattleSession session, ulong faction, float radius, int boltCount)
        {
            visible = true;
            this.origin = origin;
            this.radius = radius;
            this.boltCount = Math.Max(1, boltCount);
            grid = session.grid;
        }

        public override void step(float elapsed, BattleSession session)
        {
            timer += elapsed;
            flickerTimer -= elapsed;
            if (flickerTimer <= 0 && CONFIG.rendering)
            {
                flickerTimer = flicker;
                float turn = (float)RANDOM.NextDouble() * MathHelper.TwoPi;
                for (int i = 0; i < boltCount; i++)
                {
                    PARTICLE.ligSystems[0].CreateBolt(ringPoint(turn, i), ringPoint(turn, i + 1), 20, color);
                }
            }
            if (timer >= duration)
            {
                visible = false;
            }
        }

        Vector3 ringPoint(float turn, int index)
        {
            float angle = turn + index * MathHelper.TwoPi / boltCount;
            return new Vector3(origin + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * radius, 0);
        }
    }
}
