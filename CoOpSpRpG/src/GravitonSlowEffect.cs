/*
 * Debuff that drags a ship's velocity down and damps its turning. The drag strength comes from the
 * added mass and the global drag settings in CONFIG. Unlike most effects here, it counts timer
 * down from duration and handles expiry itself instead of calling maintain.
 */
using Microsoft.Xna.Framework;
using System;

namespace CoOpSpRpG
{
    public class GravitonSlowEffect : StatusEffect
    {
        /// <summary>
        /// Always 20 plus 100 raised to globalDragSpeedPower; it does not depend on the ship's
        /// actual speed.
        /// </summary>
        float speedFactor;
        float massFactor;
        public GravitonSlowEffect(float addedMass)
            : base()
        {
            duration = 2;
            // The timer starts full and counts down to zero.
            timer = 2;
            isDebuff = true;
            icon = new Rectangle(136, 1, 32, 32);
            massFactor = (float)Math.Pow(addedMass,CONFIG.globalDragMassPower)*CONFIG.globalDrag;
            speedFactor = 20f + (float)Math.Pow(100.0, CONFIG.globalDragSpeedPower);
        }
        public GravitonSlowEffect(float addedMass, float duration)
            : base()
        {
            this.duration = duration;
            timer = duration;
            isDebuff = true;
            icon = new Rectangle(136, 1, 32, 32);
            massFactor = (float)Math.Pow(addedMass, CONFIG.globalDragMassPower) * CONFIG.globalDrag;
            speedFactor = 20f + (float)Math.Pow(100.0, CONFIG.globalDragSpeedPower);
        }
        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Gravity wake";
                tip.setDescription("This ship is being slowed.");
            }
            return tip;
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            timer -= elapsed;
            // Returns before any slowdown is applied once the time is used up.
            if (timer <= 0)
                return true;
            ship.tempTurn *= 0.9f;
            float len = ship.velocity.Length();
            // A zero velocity is skipped, because normalizing a zero vector gives no direction.
            if (len > 0)
            {
                Vector2 rem = Vector2.Normalize(ship.velocity) * speedFactor * massFactor * elapsed;
                // When the drag step is longer than the velocity, the velocity is clamped to zero
                // instead, so the ship stops rather than reversing. For example, a step of length
                // 5 against a speed of 3 gives zero.
                if (rem.Length() > len)
                    ship.velocity = Vector2.Zero;
                else ship.velocity -= rem;
            }            
            return false;
        }
    }
}
