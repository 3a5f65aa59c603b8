/*
 * Timed handling aura that scales turning, forward speed and lateral movement and adds dodge on
 * each update. On expiry it enqueues itself into its own static buffer and returns true. Its body
 * and tooltip match PilotAuraEffect, but the two keep separate buffer queues.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class LogisticsAuraEffect : StatusEffect
    {
        public static Queue<LogisticsAuraEffect> buffer = new Queue<LogisticsAuraEffect>();
        private float turnMult;
        private float accelMult;
        private float lateralMult;
        private float dodgeChance;

        public LogisticsAuraEffect(float duration, float turn, float accel, float latteral, float dodge)
        {
            this.timer = duration;
            this.turnMult = turn;
            this.accelMult = accel;
            this.lateralMult = latteral;
            this.dodgeChance = dodge;
            this.isDebuff = false;
            this.icon = new Rectangle(136, 1, 32, 32);
        }

        public void reset(float duration, float turn, float accel, float latteral, float dodge)
        {
            this.timer = duration;
            this.turnMult = turn;
            this.accelMult = accel;
            this.lateralMult = latteral;
            this.dodgeChance = dodge;
            this.tip = null;
        }

        public override ToolTip getTip()
        {
            if (this.tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Keen pilot";
                tip.setDescription("Improved ship handling");
                // Multipliers are listed with * only above 1, and dodge with + only above 0, so
                // turn 1.2 shows *120% and dodge 0.05 shows +5%.
                if (this.turnMult > 1) tip.addStat("Turning", "*" + (turnMult * 100).ToString() + "%", false);
                if (this.accelMult > 1) tip.addStat("Acceleration", "*" + (accelMult * 100).ToString() + "%", false);
                if (this.lateralMult > 1) tip.addStat("Lateral accel", "*" + (lateralMult * 100).ToString() + "%", false);
                if (this.dodgeChance > 0) tip.addStat("Dodge", "+" + (dodgeChance * 100).ToString() + "%", false);
            }
            return tip;
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            timer -= elapsed;
            // Expiry is checked before any bonus is applied, so the expiring frame contributes
            // nothing.
            if (timer < 0)
            {
                buffer.Enqueue(this);
                return true;
            }
            ship.tempTurn *= turnMult;
            ship.tempSpeed *= accelMult;
            ship.tempStraff *= lateralMult;
            // Dodge is summed while the movement stats are multiplied: an aura at 0.05 next to a
            // DodgeChanceStatus at 0.1 adds 0.15 dodge.
            ship.tempDodge += dodgeChance;
            return false;
        }
    }
}
