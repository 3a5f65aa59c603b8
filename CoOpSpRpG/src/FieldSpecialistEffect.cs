/*
 * Energy-field aura whose timing lives on the ship side, the reverse of EngineerAuraEffect. The
 * Ship overload counts the timer down and scales energy shot cost, bullet damage and activation
 * cost. On expiry it enqueues the instance into the static buffer and sets finished. The MicroCosm
 * overload only scales capacitor capacity and returns finished, so it ends on the cosm's next call
 * after the ship side expires. reset clears finished for reuse.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
namespace CoOpSpRpG
{
    public class FieldSpecialistEffect : StatusEffect
    {
        public static Queue<FieldSpecialistEffect> buffer = new Queue<FieldSpecialistEffect>();
        private float capMult;
        private float activationMult;
        private float turretMult;
        private float damageMult;
        private bool finished = false;

        public FieldSpecialistEffect(float duration, float capacitor, float active, float turret, float damage)
        {
            this.timer = duration;
            this.capMult = capacitor;
            this.activationMult = active;
            this.turretMult = turret;
            this.damageMult = damage;
            this.isDebuff = false;
            this.icon = new Rectangle(136, 1, 32, 32);
        }

        public void reset(float duration, float capacitor, float active, float turret, float damage)
        {
            this.timer = duration;
            this.capMult = capacitor;
            this.activationMult = active;
            this.turretMult = turret;
            this.damageMult = damage;
            finished = false;
            this.tip = null;
        }

        public override ToolTip getTip()
        {
            if (this.tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Field specialist";
                string description = "Improves tech which relies on energy fields such as capacitors, energy weapons, and activated modules.";
                if (this.capMult > 1) tip.addStat("Capacitor capacity", (capMult * 100).ToString() + "%", false);
                if (this.activationMult > 1) tip.addStat("Activation cost", (activationMult * 100).ToString() + "%", false);
                if (this.turretMult > 1) tip.addStat("Energy turret shot cost", (turretMult * 100).ToString() + "%", false);
                if (this.damageMult > 0) tip.addStat("Bullet damage", (damageMult * 100).ToString() + "%", false);

                tip.setDescription(description);
            }
            return tip;
        }

        public override bool update(MicroCosm cosm, float elapsed)
        {
            // Untimed here; it depends on the ship-side update to set finished, and until then
            // keeps scaling tempCapacitorCapacity on every call.
            cosm.tempCapacitorCapacity *= capMult;
            return finished;
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            timer -= elapsed;
            if (timer < 0)
            {
                buffer.Enqueue(this);
                finished = true;
                return true;
            }
            // These are multipliers, so turret 0.8 next to another effect at 0.9 scales
            // tempEnergyShotCost by 0.72 in total.
            ship.tempEnergyShotCost *= turretMult;
            ship.tempBulletDamageMod *= damageMult;
            ship.tempactivationMult *= activationMult;
            return false;
        }
    }
}
