/*
 * Refills shield emitters at a fixed rate for a limited time, driven by the MicroCosm update. The
 * two OnEffectAdded overloads handle duplicates. On a cosm, an existing copy takes the larger
 * duration and rate; on a ship, the newcomer marks itself finished. Both return false when a copy
 * exists and true otherwise.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class ShieldReserveRegenEffect : StatusEffect
    {
        public float rate;
        public bool finished = false;

        public ShieldReserveRegenEffect(float dur, float regainPerSecond)
        {
            this.duration = dur;
            this.rate = regainPerSecond;
            this.isDebuff = false;
            this.icon = new Rectangle(136, 1, 32, 32);
        }


        public override bool OnEffectAdded(MicroCosm cosm)
        {
            foreach (StatusEffect effect in cosm.status)
            {
                // Exact type match, so an instance of a subclass would not count as a copy.
                if (effect.GetType() == typeof(ShieldReserveRegenEffect))
                {
                    (effect as ShieldReserveRegenEffect).duration = Math.Max((effect as ShieldReserveRegenEffect).duration, duration);
                    (effect as ShieldReserveRegenEffect).rate = Math.Max((effect as ShieldReserveRegenEffect).rate, rate);
                    return false;
                }
            }

            return true;
        }

        public override ToolTip getTip()
        {
            if (this.tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Shield reinforcement";
                string description = "regenerating " + (rate * 100).ToString() + " of maximum shield capacity per second.";
                tip.setDescription(description);
            }
            return tip;
        }

        public override bool OnEffectAdded(Ship ship)
        {
            foreach (StatusEffect effect in ship.status)
            {
                if (effect.GetType() == typeof(ShieldReserveRegenEffect))
                {
                    // Only flags this instance; the existing ship copy is left unchanged.
                    finished = true;
                    return false;
                }
            }

            return true;
        }

        public override bool update(MicroCosm cosm, float elapsed)
        {
            duration -= elapsed;

            // Uses <= 0, so reaching exactly zero already ends the effect and sets finished.
            if (duration <= 0)
            {
                finished = true;
                return true;
            }
            else
            {
                foreach (ShieldEmitter emitter in cosm.emitters)
                {
                    if (emitter.functioning)
                    {
                        // Example: shieldStorage 100 and tempStore 1.2 give a cap of 120; energy
                        // 119 with rate 10 and elapsed 0.5 reaches 124 and is clamped to 120.
                        // Emitters already at or above the cap are left untouched, and emitters
                        // that are not functioning get nothing.
                        float maximum = emitter.shieldStorage * emitter.tempStore;
                        if (emitter.shieldEnergy < maximum)
                        {
                            emitter.shieldEnergy += rate * elapsed;
                            if (emitter.shieldEnergy > maximum)
                            {
                                emitter.shieldEnergy = maximum;
                            }             
                        }
                    }
                }
                return false;
            }
        }
    }
}
