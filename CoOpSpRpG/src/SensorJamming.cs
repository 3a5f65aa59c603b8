/*
 * Debuff that adds its strength to the ship's tempScanStrength on every update until maintain ends
 * it. When it ends, it queues a 30-second SensorFortification of strength 30000.
 */
using Microsoft.Xna.Framework;
using System;

namespace CoOpSpRpG
{
    public class SensorJamming : StatusEffect
    {
        TipStatLarge timeStat;
        float strength;
        public SensorJamming(float strength, float dur)
            : base()
        {
            duration = dur;
            this.strength = strength;
            isDebuff = true;
            icon = new Rectangle(136, 1, 32, 32);
        }
        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Sensor Jamming";
                tip.setDescription("Sensors jammed by Tachyon burst");
                tip.addStat("Strength", strength.ToString(), true);
                timeStat = tip.addStat("Duration", Math.Round(duration, 1).ToString(), true) as TipStatLarge;
            }
            // Refreshed on each request. For example, duration 8 and timer 2.51 show "5.5".
            timeStat.updateStat(Math.Round(duration - timer, 1).ToString());
            return tip;
        }
        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            // Additive, so two jams of 10 and 20 give 30.
            ship.tempScanStrength += strength;
            return maintain(elapsed, ship);
        }
        public override void OnEffectEnd(Ship ship)
        {
            // The follow-up goes through the ship's newEffects queue, the same way CloackEffect
            // queues its recalibration.
            ship.newEffects.Enqueue(new SensorFortification(30000,30f));
        }
    }
}
