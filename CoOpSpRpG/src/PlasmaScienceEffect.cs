/*
 * Shield aura with the same ship-timed split as FieldSpecialistEffect. The Ship overload counts
 * the timer down and scales shield hardness; on expiry it enqueues the instance into the static
 * buffer and sets finished. The MicroCosm overload scales shield storage and regeneration cost and
 * returns finished. onDamageTaken adds a random proc that queues a ShieldReserveRegenEffect. reset
 * clears finished and tip so a buffered instance can run again.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
namespace CoOpSpRpG
{
    public class PlasmaScienceEffect : StatusEffect
    {
        public static Queue<PlasmaScienceEffect> buffer = new Queue<PlasmaScienceEffect>();
        private float storeMult;
        private float hardMult;
        private float costPP;
        private float rChance;
        private float rAmt;
        private float rDur;
        private bool finished = false;

        public PlasmaScienceEffect(float duration, float shieldStorage, float shieldHardness, float costPerPixel, float reinforcementChance, float reinforcementAmount, float reinforcementDuration)
        {
            this.timer = duration;
            this.storeMult = shieldStorage;
            this.hardMult = shieldHardness;
            this.costPP = costPerPixel;
            this.rChance = reinforcementChance;
            this.rAmt = reinforcementAmount;
            this.rDur = reinforcementDuration;
            this.isDebuff = false;
            this.icon = new Rectangle(136, 1, 32, 32);
        }

        public void reset(float duration, float shieldStorage, float shieldHardness, float costPerPixel, float reinforcementChance, float reinforcementAmount, float reinforcementDuration)
        {
            this.timer = duration;
            this.storeMult = shieldStorage;
            this.hardMult = shieldHardness;
            this.costPP = costPerPixel;
            this.rChance = reinforcementChance;
            this.rAmt = reinforcementAmount;
            this.rDur = reinforcementDuration;
            this.tip = null;
            this.finished = false;
        }

        public override ToolTip getTip()
        {
            if (this.tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Shield specialist";
                string description = "Depending on individual quality, this nano aura will improve various shield attributes such as reserve capacity, hardness, and the energy cost of regenerating each pixel (which also increasses maximum regeneration rate).";
                if (this.storeMult > 1) tip.addStat("Shield reserve", (storeMult * 100).ToString() + "%", false);
                if (this.hardMult > 1) tip.addStat("Shield hardness", (hardMult * 100).ToString() + "%", false);
                if (this.costPP > 1) tip.addStat("Shield regen cost", (costPP * 100).ToString() + "%", false);
                if (this.rChance > 0)
                {
                    // The total shown is rate times duration: rAmt 0.02 over rDur 5 prints as 10%
                    // over 5 seconds.
                    description+= "\nAlso provides a " + (rChance * 100).ToString() + "% chance when taking damage that you will " +
                    "regenerate " + ((rAmt * rDur) * 100).ToString() + "% of your total shield reserve energy over " + (rDur).ToString() + " seconds.";
                }
                tip.setDescription(description);
            }
            return tip;
        }

        public override void onDamageTaken(Ship ship)
        {
            // Rolled once per onDamageTaken call, so many small hits roll more often than one
            // large hit.
            if (RANDOM.chance(rChance))
            {
                // One instance is queued for both the ship and, when present, the cosm, so both
                // sides share its duration and finished flag. Its OnEffectAdded overloads handle
                // the case where a copy already exists.
                ShieldReserveRegenEffect effect = new ShieldReserveRegenEffect(rDur, rAmt);
                ship.newEffects.Enqueue(effect);
                // Guarded because a ship may have no cosm; the ship-side entry is queued either
                // way.
                if(ship.cosm != null)ship.cosm.newEffects.Enqueue(effect);
                ship.newEffects.Enqueue(effect);
            }
        }

        public override bool update(MicroCosm cosm, float elapsed)
        {
            // Untimed here; it relies on the ship-side update to set finished.
            cosm.tempShieldStore *= storeMult;
            cosm.tempShieldCost *= costPP;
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
            // Only hardness is applied per ship; storage and cost go through the cosm overload.
            ship.tempShieldHardness *= hardMult;
            return false;
        }
    }
}
