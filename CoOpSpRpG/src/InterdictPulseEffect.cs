/*
 * Three-second buff that pulses interdiction around the ship. On each pulse it draws a ring
 * particle and ends the boost of every ship within range r. The lifetime check is left to
 * maintain.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace CoOpSpRpG
{
    public class InterdictPulseEffect : StatusEffect
    {
        private float r;
        public InterdictPulseEffect(float range)
        {
            r = range;
            duration = 3f;
            isDebuff = false;
            icon = new Rectangle(136, 1, 32, 32);
        }
        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Interdiction";
                tip.setDescription("This ship is preventing nearby ships from warping.");
                tip.addStat("Range", r.ToString(), true);
            }
            return tip;
        }
        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            // Pulses on the first update, while timer is still 0, and again on the update that
            // takes timer to 3 or more, which matches the fixed duration.
            if (timer == 0 || timer + elapsed >= 3)
            {
                // Runs only when the ship is on the local player's grid. The ships checked come
                // from the player's current session, not from the session argument.
                if (ship.grid == PLAYER.currentSession.grid)
                {
                    PARTICLE.systems[10]
                    .addParticle(new Vector3(ship.position, 0), 0.28f, 0.21f, 0, r * 4, 1f, 4, 4);
                    foreach (var s in PLAYER.currentSession.allShips.Values)
                    {
                        // The pulsing ship is at distance 0 from itself, so it ends its own boost
                        // too.
                        if (Vector2.Distance(ship.position, s.position) <= r)
                        {
                            s.endBoost();
                        }
                    }
                }
            }
            return maintain(elapsed, ship);
        }

    }
}
