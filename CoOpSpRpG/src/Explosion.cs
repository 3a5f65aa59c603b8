/*
 * Builds an explosion effect and its delayed area push. The constructor picks blast radius,
 * impulse strength and delay from the explosion type, adds spark animations to the current
 * session's animation list, then adds itself to that list. Each step counts the delay down and,
 * once it runs out, asks the session to apply the impulse and hides the explosion.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class Explosion : Animation
    {
        float radius;
        float impulse;
        Vector2 position;
        /// <summary>
        /// Seconds left before the impulse is applied; only the missile type sets it, so other
        /// types fire on their first step.
        /// </summary>
        float delay;

        public Explosion(ExplosionType t, Vector2 pos, Vector2 vel, Point g)
        {
            position = pos;
            grid = g;
            visible = true;

            switch (t)
            {
                case ExplosionType.standard_reactor:
                    radius = 64;
                    impulse = 12000f;
                    uint num_speckles = 18;
                    // Spacing is a full turn plus a random 0 to 1 radian, split over the sparks,
                    // so starting at -π they cover slightly more than a circle; with a random 0.5,
                    // (6.283 + 0.5) / 18 ≈ 0.377 rad.
                    float arc = (MathHelper.TwoPi + (float)SOUND.random.NextDouble()) / (float)num_speckles;
                    float angle = -MathHelper.Pi;
                    for (uint a = 0; a < num_speckles; a++)
                    {
                        SplodeSpeck ss = new SplodeSpeck(pos, angle, vel, g, 88000);
                        angle += arc;
                        PLAYER.currentSession.animations.Add(ss);
                    }
                    break;
                case ExplosionType.missile:
                    radius = 11;
                    impulse = 3000f;
                    delay = .04f;
                    SplodeSpeck speck = new SplodeSpeck(pos, 0, vel, g, 88001);
                    speck.scaleVal = .2f;
                    PLAYER.currentSession.animations.Add(speck);
                    break;
                case ExplosionType.large_artillary:
                    radius = 38;
                    impulse = 8000f;
                    uint num_speckle = 7;
                    float arc2 = (MathHelper.TwoPi + (float)SOUND.random.NextDouble()) / (float)num_speckle;
                    float angle2 = -MathHelper.Pi;
                    for (uint a = 0; a < num_speckle; a++)
                    {
                        SplodeSpeck ss = new SplodeSpeck(pos, angle2, vel, g, 88002);
                        ss.smokey = false;
                        angle2 += arc2;
                        PLAYER.currentSession.animations.Add(ss);
                    }
                    break;
            }

            PLAYER.currentSession.animations.Add(this);
        }

        public override void step(float elapsed, BattleSession session)
        {
            delay -= elapsed;

            if (delay <= 0)
            {
                PLAYER.currentSession.doImpulse(radius, impulse, position, grid);
                visible = false;
            }
        }
    }
}
