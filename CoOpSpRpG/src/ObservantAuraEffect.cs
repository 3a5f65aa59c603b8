/*
 * Timed sensor aura that scales view and bullet lifetime and adds scan strength and dodge on each
 * update. When the timer drops below zero it enqueues itself into the static buffer and returns
 * true, and reset restores its values for reuse.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class ObservantAuraEffect : StatusEffect
    {
        public static Queue<ObservantAuraEffect> buffer = new Queue<ObservantAuraEffect>();
        private float senseMult;
        private float viewAdd;
        private float bulletDurMult;
        private float dodgeChance;

        public ObservantAuraEffect(float duration, float sensors, float minView, float bulletDuration, float dodge)
        {
            this.timer = duration;
            this.senseMult = sensors;
            this.viewAdd = minView;
            this.bulletDurMult = bulletDuration;
            this.dodgeChance = dodge;
            this.isDebuff = false;
            this.icon = new Rectangle(136, 1, 32, 32);
        }

        public void reset(float duration, float sensors, float minView, float bulletDuration, float dodge)
        {
            this.timer = duration;
            this.senseMult = sensors;
            this.viewAdd = minView;
            this.bulletDurMult = bulletDuration;
            this.dodgeChance = dodge;
            this.tip = null;
        }

        public override ToolTip getTip()
        {
            if (this.tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Observer";
                tip.setDescription("Improved ship sensor strength and targeting speed");
                // Multipliers are listed only above 1; sensors 1.3 shows as 130%.
                if (this.senseMult > 1) tip.addStat("Sensor strength", (senseMult * 100).ToString() + "%", false);
                // viewAdd is a flat amount, so it prints as-is with +: 50 shows as +50, not as a
                // percentage.
                if (this.viewAdd > 0) tip.addStat("Scan range", "+" + viewAdd.ToString(), false);
                if (this.bulletDurMult > 1) tip.addStat("Bullet duration", (bulletDurMult * 100).ToString() + "%", false);
                if (this.dodgeChance > 0) tip.addStat("Dodge", "+" + (dodgeChance * 100).ToString() + "%", false);
            }
            return tip;
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            // Counted down before any bonus, so the expiring frame applies nothing.
            timer -= elapsed;
            if (timer < 0)
            {
                buffer.Enqueue(this);
                return true;
            }
            // senseMult scales tempView, the value the tooltip calls sensor strength.
            ship.tempView *= senseMult;
            // viewAdd is added to tempScanStrength as a flat "Scan range" value.
            ship.tempScanStrength += viewAdd;
            ship.tempBulletDuration *= bulletDurMult;
            // Summed with other dodge sources, unlike the multiplied fields above.
            ship.tempDodge += dodgeChance;
            return false;
        }
    }
}
