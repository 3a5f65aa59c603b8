/*
 * Heat and reactor aura split across two update overloads. The MicroCosm overload owns the timer:
 * it applies the multipliers to the cosm's temp fields on each call. On expiry it enqueues the
 * instance into the static buffer and sets finished. The Ship overload applies nothing and returns
 * true once finished is set or the ship has no living cosm, so the ship-side entry ends with the
 * cosm-side one. reset clears finished so a buffered instance can run again.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
namespace CoOpSpRpG
{
    public class EngineerAuraEffect : StatusEffect
    {
        public static Queue<EngineerAuraEffect> buffer = new Queue<EngineerAuraEffect>();

        private float heatCap;
        private float radCool;
        private float reactMax;
        private float heatDelete;
        private float reactEff;
        private bool finished = false;

        public EngineerAuraEffect(float duration, float heatCapacityMod, float radiatorCoolingMod, float reactorMacOutputMod, float heatDeletionRate, float reactorEfficiencyMod)
        {
            this.timer = duration;
            this.heatCap = heatCapacityMod;
            this.radCool = radiatorCoolingMod;
            this.reactMax = reactorMacOutputMod;
            this.heatDelete = heatDeletionRate;
            this.reactEff = reactorEfficiencyMod;
            this.isDebuff = false;
            this.icon = new Rectangle(136, 1, 32, 32);
        }

        public void reset(float duration, float heatCapacityMod, float radiatorCoolingMod, float reactorMacOutputMod, float heatDeletionRate, float reactorEfficiencyMod)
        {
            this.timer = duration;
            this.heatCap = heatCapacityMod;
            this.radCool = radiatorCoolingMod;
            this.reactMax = reactorMacOutputMod;
            this.heatDelete = heatDeletionRate;
            this.reactEff = reactorEfficiencyMod;
            this.tip = null;
            this.finished = false;
        }

        public override ToolTip getTip()
        {
            if (this.tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Smart Engineering";
                tip.setDescription("Improved ship power and heat management attributes");
                if (this.heatCap > 1) tip.addStat("Reactor heat capacity", "*" + (heatCap * 100).ToString() + "%", false);
                if (this.radCool > 1) tip.addStat("Radiator cooling", "*" + (radCool * 100).ToString() + "%", false);
                if (this.reactMax > 1) tip.addStat("Reactor output", "*" + (reactMax * 100).ToString() + "%", false);
                // Passive cooling is additive, so it is shown with + and listed when above 0. The
                // others are multipliers listed only above 1; for example, heatCap 1.1 shows as
                // *110%.
                if (this.heatDelete > 0) tip.addStat("Passive cooling", "+" + (heatDelete * 100).ToString() + "%", false);
                if (this.reactEff > 1) tip.addStat("Reactor efficiency", "*" + (reactEff * 100).ToString() + "%", false);
            }
            return tip;
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            // Checks cosm for null before reading alive, so a ship without a cosm ends the effect
            // rather than throwing.
            return finished ||  ship.cosm == null || !ship.cosm.alive;
        }

        public override bool update(MicroCosm cosm, float elapsed)
        {
            timer -= elapsed;
            if (timer < 0)
            {
                buffer.Enqueue(this);
                finished = true;
                return true;
            }
            cosm.tempHeatCap *= heatCap;
            cosm.tempRadCool *= radCool;
            cosm.tempReactMax *= reactMax;

            // Added, not multiplied: two auras at 0.05 give 0.1 on tempHeatDelet.
            cosm.tempHeatDelet += heatDelete;
            cosm.tempReactEff *= reactEff;
            return false;
        }
    }
}
