/*
 * Debuff that ends any boost on every update for its duration, with a tooltip showing the time
 * left. CloackEffect queues a 20-second instance of it when cloaking ends.
 */
using Microsoft.Xna.Framework;
using System;

namespace CoOpSpRpG
{
    public class EngineRecalibrationEffect : StatusEffect
    {
        TipStatLarge timeStat;
        public EngineRecalibrationEffect(float duration)
            : base()
        {
            this.duration = duration;
            isDebuff = true;
            icon = new Rectangle(136, 1, 32, 32);
        }
        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Engine recalibration";
                tip.setDescription("You are unable to enter travel drive before decloaking recalibration is finished");
                timeStat = tip.addStat("Duration", Math.Round(duration,1).ToString(), true) as TipStatLarge;
            }
            // Recomputed on each request and rounded to one decimal. For example, duration 20 and
            // timer 7.04 show "13".
            timeStat.updateStat(Math.Round(duration - timer,1).ToString());
            return tip;
        }
        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            ship.endBoost();
            return maintain(elapsed, ship);
        }
    }
}
