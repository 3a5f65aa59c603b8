/*
 * Buff that cloaks a ship for a set time. Each update ends any boost, fades optical cloaking in,
 * and lets the ship's interrupt flag cut the effect short. When the effect ends, it queues a
 * 20-second EngineRecalibrationEffect on the ship.
 */
using Microsoft.Xna.Framework;
using System;

namespace CoOpSpRpG
{
    public class CloackEffect : StatusEffect
    {
        TipStatLarge timeStat;
        public CloackEffect(float dur)
            : base()
        {
            duration = dur;
            isDebuff = false;
            icon = new Rectangle(136, 1, 32, 32);
        }
        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Cloacked";
                tip.setDescription("Signature and optical cloacking active, you are unable to use engines");
                timeStat = tip.addStat("Duration", Math.Round(duration,1).ToString(), true) as TipStatLarge;
            }
            // The remaining time is recomputed on every request. For example, duration 10 and
            // timer 3.46 show "6.5".
            timeStat.updateStat(Math.Round(duration - timer, 1).ToString());
            return tip;
        }
        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            ship.endBoost();
            // Zeroing duration leaves no time remaining once the ship's interrupt flag is set.
            if (ship.interruptCloak)
                duration = 0;
            // opticalCloak grows by the elapsed seconds until it reaches 1, so a full fade-in
            // takes about one second of updates.
            if (ship.opticalCloak < 1)
                ship.opticalCloak += elapsed;
            return maintain(elapsed, ship);
        }
        public override void OnEffectEnd(Ship ship)
        {
            ship.newEffects.Enqueue(new EngineRecalibrationEffect(20));
            base.OnEffectEnd(ship);
        }
    }
}
