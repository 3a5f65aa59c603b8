/*
 * Buff that converts energy fed in through addEnergy into stacks, and each stack raises bullet and
 * beam damage by damagePerStack. Conversion happens only inside update. Stacks decay over time,
 * and faster the more stacks there are. Optional reverb refunds energy for each new stack, and
 * crescendo adds a bonus from 100 stacks.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class EnergyTurretStacking : StatusEffect
    {
        public int stacks;
        public int tipStacks;
        public float damagePerStack = 0.02f;
        public float removalRatePerStack = 0.2f;
        public float stackDuration = 20;
        public float costPerStack = 2;
        public float energyPile = 0f;
        public bool reverb = false;
        public float energyReverbAmt = 20f;
        public bool crescendo = false;
        /// <summary>
        /// Energy needed for the next stack. It grows by costPerStack after each stack and is never
        /// reset, so with cost 2 the stacks cost 10, 12, 14 and so on.
        /// </summary>
        float nextStep = 10;
        public EnergyTurretStacking(float stackCost)
            : base()
        {
            costPerStack = stackCost;
            isDebuff = false;
            icon = new Rectangle(136, 1, 32, 32); 
        }
        public void addEnergy(float amount)
        {
            energyPile += amount;
        }
        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Flux resonance";
                tip.setDescription("Energy turret damage intensity increased");
                tip.addStat("Multiplier", (stacks * damagePerStack * 100).ToString() + "%", true);
            }
            return tip;
        }
        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            // With 10 stacks at rate 0.2, the timer runs at 3 times real speed.
            timer += elapsed * (1 + stacks * removalRatePerStack);
            while (energyPile >= nextStep)
            {
                energyPile -= nextStep;
                stacks++;
                nextStep += costPerStack;
                if (reverb)
                {
                    ship.cosm.energyChanges.Enqueue(energyReverbAmt);
                }
                // From 100 stacks on, each new stack pushes the timer back to -40 and enqueues a
                // negative energy change of stacks minus 100. For example, reaching 103 enqueues
                // -3.
                if (stacks >= 100 && crescendo)
                {
                    timer = -40;
                    ship.cosm.energyChanges.Enqueue(-(stacks - 100));
                }
            }
            if (stacks >= 100 && crescendo)
            {
                // Applied again on every update while at 100 stacks or more.
                ship.tempEnergyShotCost *= 0.9f;
            }
            // Each full stackDuration of scaled time removes one stack.
            while (timer > stackDuration)
            {
                stacks--;
                timer -= stackDuration;
            }
            // A fresh instance has zero stacks. Unless enough energy was added to reach nextStep
            // before its first update, this returns true at once.
            if (stacks <= 0)
                return true;
            return false;
        }
        public override bool onBullet(Ship ship, Bullet b)
        {
            // Example: 25 stacks at 0.02 multiply damageMod by 1.5. Returning false applies
            // equally to beams below.
            b.damageMod *= (1 + damagePerStack * stacks);
            return false;
        }
        public override bool onBulletBeam(Ship ship, BulletBeam b)
        {
            b.damageMod *= (1 + damagePerStack * stacks); 


            return false;
        }
    }
}
