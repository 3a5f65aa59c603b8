/*
 * Timed turret aura that scales accuracy, bullet lifetime, damage and velocity on each update,
 * with an extra multiplier for an aimed volley. update grows timeSinceShot and onShot zeroes it.
 * The aimed multiplier therefore applies only after more than 10 seconds without firing, and stops
 * at the next shot. When the timer drops below zero, the instance enqueues itself into the static
 * buffer and returns true. reset reinitializes every field, timeSinceShot included, so a buffered
 * instance can be reused.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class DeadeyeAuraEffect : StatusEffect
    {
        public static Queue<DeadeyeAuraEffect> buffer = new Queue<DeadeyeAuraEffect>();
        private float accuracyMult;
        private float durationMult;
        private float damageMult;
        private float velocityMult;
        private float aimedMult;
        private float timeSinceShot = 0;

        public DeadeyeAuraEffect(float duration, float accuracy, float bulletDuration, float damage, float bulletVelocity, float aimBonus)
        {
            this.timer = duration;
            this.accuracyMult = accuracy;
            this.durationMult = bulletDuration;
            this.damageMult = damage;
            this.velocityMult = bulletVelocity;
            this.aimedMult = aimBonus;
            this.isDebuff = false;
            this.icon = new Rectangle(136, 1, 32, 32);
        }

        public void reset(float duration, float accuracy, float bulletDuration, float damage, float bulletVelocity, float aimBonus)
        {
            this.timer = duration;
            this.accuracyMult = accuracy;
            this.durationMult = bulletDuration;
            this.damageMult = damage;
            this.velocityMult = bulletVelocity;
            this.aimedMult = aimBonus;
            this.timeSinceShot = 0;
            this.tip = null;
        }

        public override ToolTip getTip()
        {
            if (this.tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Deadeye";
                string description = "Improves range, accuracy, and damage of turrets.";
                // Each stat line appears only when its multiplier is above 1, so a value of 1 or
                // below leaves that line out.
                if (this.accuracyMult > 1) tip.addStat("Gun inaccuracy", (accuracyMult * 100).ToString() + "%", false);
                if (this.durationMult > 1) tip.addStat("Bullet duration", (durationMult * 100).ToString() + "%", false);
                if (this.damageMult > 1) tip.addStat("Bullet damage", (damageMult * 100).ToString() + "%", false);
                if (this.velocityMult > 1) tip.addStat("Bullet velocity", (velocityMult * 100).ToString() + "%", false);
                if (this.aimedMult > 1) 
                {
                    description += "\nAimed Volley: Your first volley after you spend 10 seconds without firing will have extra bullet velocity, accuracy, and damage.";
                    tip.addStat("Aimed Volley", (aimedMult * 100).ToString() + "%", false); 
                }

                tip.setDescription(description);
            }
            return tip;
        }

        public override bool onShot(Ship ship, Turret turret, BattleSession session)
        {
            // Any shot restarts the aimed-volley countdown, including one fired while the bonus
            // was active.
            this.timeSinceShot = 0;
            return false;
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            timer -= elapsed;
            if (timer < 0)
            {
                buffer.Enqueue(this);
                return true;
            }
            // Added only after the expiry check, so the expiring frame does not advance it.
            timeSinceShot += elapsed;
            ship.tempGunAccuracy *= accuracyMult;
            ship.tempBulletDuration *= durationMult;
            ship.tempBulletDamageMod *= damageMult;
            ship.tempBulletSpeed *= velocityMult;
            // The aimed bonus multiplies on top of the base multipliers: accuracy 1.2 and aimBonus
            // 1.5 give tempGunAccuracy a factor of 1.8 until a shot resets timeSinceShot.
            if (timeSinceShot > 10)
            {
                ship.tempBulletSpeed *= aimedMult;
                ship.tempBulletDamageMod *= aimedMult;
                ship.tempGunAccuracy *= aimedMult;
            }
            return false;
        }
    }
}
