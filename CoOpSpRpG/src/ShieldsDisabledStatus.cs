/*
 * Debuff that passes its duration to the ship's cosm shieldDisable queue on its first update.
 * After that it counts its own timer and returns true once the duration is reached.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class ShieldsDisabledStatus : StatusEffect
    {
        bool trigger = true;
        public ShieldsDisabledStatus(float d)
            : base()
        {
            duration = d;
            isDebuff = true;
            icon = new Rectangle(170, 1, 32, 32);
        }
        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Shields Disabled";
                tip.setDescription("Shield regeneration has completely stopped");
            }
            return tip;
        }
        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            // trigger is cleared even when cosm is null, so the duration is enqueued at most once
            // and never retried.
            if (trigger)
            {
                if (ship.cosm != null)
                    ship.cosm.shieldDisable.Enqueue(duration);
                trigger = false;
            }
            timer += elapsed;
            if (timer >= duration)
                return true;
            return false;
        }
    }
}
