/*
 * Fires a held Gun from a crew member that is pointing its body, once the shot timer has reached
 * the fire rate and energy covers the cost. Each pellet goes into cosm.bullets with a random
 * spread and a slightly randomised speed. The spread angle widens with each pellet, up to
 * maxAngle. The timer reset and the energy cost apply once per trigger, whatever the pellet count.
 */
using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class Shoot : Skill
    {
        public override void activate(Crew source, MicroCosm cosm, Vector2 target)
        {
            if (source.heldItem.GetType() == typeof(Gun) && source.bodyPointing)
            {
                Gun g = source.heldItem as Gun;
                if (g.shotTimer >= g.fireRate && g.energy >= g.cost )
                {
                    // The sound plays only when the firing cosm is the one currently registered in
                    // PROCESS_REGISTER.
                    if (cosm == PROCESS_REGISTER.currentCosm)
                    {
                        SCREEN_MANAGER.GameSounds[g.shotSound].play();
                    }
                    for (int n = 0; n < g.pellets; n++)
                    {
                        ShipShot s = g.getShot();
                        s.source = source;
                        // The spread is uniform in ±currentAngle/2. For example, a currentAngle of
                        // 0.2 gives offsets between -0.1 and 0.1 radians.
                        float spread = -(g.currentAngle / 2f) + ((float)(RANDOM.NextDouble() * g.currentAngle));
                        s.rotationAngle = source.rotation + spread;
                        s.velocity = new Vector2();
                        s.velocity.X = (float)Math.Sin(s.rotationAngle) * g.velocity;
                        // cos(a + π) equals -cos(a), so an angle of 0 moves along negative Y.
                        s.velocity.Y = (float)Math.Cos(s.rotationAngle + Math.PI) * g.velocity;
                        s.velocity *= (float)(1 + (RANDOM.NextDouble() - 0.5) * 0.1); // perturb velocity by 5%
                        // The shot starts 30% of its art height ahead of the shooter along its
                        // direction of travel.
                        s.position = source.position + Vector2.Normalize(s.velocity) * (float)s.art.Height * 0.3f;
                        cosm.bullets.Add(s);
                        // Each pellet widens the cone for the next pellet and for later shots.
                        g.currentAngle += g.anglePerShot;
                        if (g.currentAngle > g.maxAngle)
                            g.currentAngle = g.maxAngle;
                    }
                    g.shotTimer = 0;
                    g.energy -= g.cost;
                }
            }
        }
    }
}
