/*
 * Debuff that blocks travel drive for a set time by ending any boost on every update. Its tooltip
 * shows the time left.
 */
using Microsoft.Xna.Framework;
using System;

namespace CoOpSpRpG
{
    public class InterdictEffect : StatusEffect
    {
        TipStatLarge timeStat;
        public InterdictEffect(float dur)
            : base()
        {
            duration = dur;
            isDebuff = true;
            icon = new Rectangle(136, 1, 32, 32);
        }
        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Interdicted";
                tip.setDescription("Your engines have been temporarily disrupted. Travel drive is impossible.");
                timeStat = tip.addStat("Duration", Math.Round(duration,1).ToString(), true) as TipStatLarge;
            }
            // Refreshed on each request. For example, duration 5 and timer 1.23 show "3.8".
            timeStat.updateStat(Math.Round(duration-timer,1).ToString());
            return tip;
        }
        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            ship.endBoost();
            return maintain(elapsed, ship);
        }
    }
}
