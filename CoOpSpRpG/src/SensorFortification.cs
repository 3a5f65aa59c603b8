/*
 * Buff that adds its strength to the ship's tempScanMinimum on every update until maintain ends
 * it. SensorJamming queues one with strength 30000 when it ends.
 */
using Microsoft.Xna.Framework;
using System;

namespace CoOpSpRpG
{
    public class SensorFortification : StatusEffect
    {
        TipStatLarge timeStat;
        float strength;
        public SensorFortification(float strength, float dur)
            : base()
        {
            duration = dur;
            this.strength = strength;
            isDebuff = false;
            icon = new Rectangle(136, 1, 32, 32);
        }
        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Sensor Fortification";
                tip.setDescription("Sensors are recalibrated after successful jamming");
                tip.addStat("Minium Strength ", "+" + strength.ToString(), true);
                timeStat = tip.addStat("Duration", Math.Round(duration, 1).ToString(), true) as TipStatLarge;
            }
            // The remaining time is recomputed on each request, while the strength text stays as
            // it was when the tip was built.
            timeStat.updateStat(Math.Round(duration - timer, 1).ToString());
            return tip;
        }
        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            // The strength is added, so overlapping fortifications sum.
            ship.tempScanMinimum += strength;
            return maintain(elapsed, ship);
        }
    }
}
