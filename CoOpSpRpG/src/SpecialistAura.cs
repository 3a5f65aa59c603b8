/*
 * Defines three equippable utility auras. Each turns a quality and a tier into fixed multipliers
 * and periodically pushes an effect carrying them onto the crew's ship. Tiers build on each other:
 * each higher tier keeps the lower tiers' values and switches on one more multiplier. Each class
 * writes a leading marker value and then its fields, and the stream constructor loads the fields
 * only if that marker matches. In update, time spent in the utility slot accumulates until it
 * reaches frequency. A pooled effect is then reset, or a new one is created, and queued.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class DeadeyeAura : InventoryItem
    {
        /// <summary>
        /// Seconds since the last effect was queued. writeData saves it, so a partial interval
        /// carries over a save and load.
        /// </summary>
        float timer;
        float frequency;
        float accuracyMult;
        float durationMult;
        float damageMult;
        float velocityMult;
        float aimedMult;

        public DeadeyeAura(float quality, int tier)
        {
            type = InventoryItemType.kali_aura;
            // Clamped at 900 for quality 1 or below. Quality 3 gives 900 + 6400 = 7300.
            refineValue = (uint)Math.Max(900, 900 + 3200 * (quality - 1));
            isUtility = true;
            iconArtSource = new Rectangle(24 * SCREEN_MANAGER.gridSize, 1 * SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize);
            timer = 0;
            frequency = 30f;
            // A tier outside 1 to 5 matches no case and leaves every multiplier at its default 0.
            // At quality 5, tier 5 gives accuracy 0.8, duration, damage and velocity 1.1, and
            // aimed 1.25.
            switch (tier)
            {
                case 1:
                    accuracyMult = 0.9f - 0.02f * quality;
                    durationMult = 1;
                    damageMult = 1;
                    velocityMult = 1;
                    aimedMult = 1;
                    break;
                case 2:
                    accuracyMult = 0.9f - 0.02f * quality;
                    durationMult = 1.05f + 0.01f * quality;
                    damageMult = 1;
                    velocityMult = 1;
                    aimedMult = 1;
                    break;
                case 3:
                    accuracyMult = 0.9f - 0.02f * quality;
                    durationMult = 1.05f + 0.01f * quality;
                    damageMult = 1.05f + 0.01f * quality;
                    velocityMult = 1;
                    aimedMult = 1;
                    break;
                case 4:
                    accuracyMult = 0.9f - 0.02f * quality;
                    durationMult = 1.05f + 0.01f * quality;
                    damageMult = 1.05f + 0.01f * quality;
                    velocityMult = 1.05f + 0.01f * quality;
                    aimedMult = 1;
                    break;
                case 5:
                    accuracyMult = 0.9f - 0.02f * quality;
                    durationMult = 1.05f + 0.01f * quality;
                    damageMult = 1.05f + 0.01f * quality;
                    velocityMult = 1.05f + 0.01f * quality;
                    aimedMult = 1.2f + 0.01f * quality;
                    break;
            }

            setTip();
        }

        /// <summary>
        /// Loads the fields only when the leading uint equals the value writeData writes first.
        /// Otherwise every field, including refineValue, keeps its default, and the rest of the
        /// record is not consumed.
        /// </summary>
        public DeadeyeAura(BinaryReader r)
        {
            type = InventoryItemType.kali_aura;
            isUtility = true;
            iconArtSource = new Rectangle(24 * SCREEN_MANAGER.gridSize, 1 * SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize);
            if (r.ReadUInt32() == 87u)
                readData1(r);
            setTip();
        }

        /// <summary>
        /// The field order must match writeData exactly, because the values are read back by
        /// position.
        /// </summary>
        private void readData1(BinaryReader r)
        {
            timer = r.ReadSingle();
            frequency = r.ReadSingle();
            accuracyMult = r.ReadSingle();
            durationMult = r.ReadSingle();
            damageMult = r.ReadSingle();
            velocityMult = r.ReadSingle();
            aimedMult = r.ReadSingle();
            refineValue = r.ReadUInt32();
        }

        public void writeData(BinaryWriter w)
        {
            w.Write(87u);
            w.Write(timer);
            w.Write(frequency);
            w.Write(accuracyMult);
            w.Write(durationMult);
            w.Write(damageMult);
            w.Write(velocityMult);
            w.Write(aimedMult);
            w.Write(refineValue);
        }

        /// <summary>
        /// Only multipliers that move in the useful direction get a stat line, so a tier 1 aura
        /// shows accuracy alone. Each value prints as the multiplier times 100 with a percent sign,
        /// so 0.8 becomes 80%.
        /// </summary>
        private void setTip()
        {
            toolTip = new ToolTip();

            toolTip.tip = "Stealthy";
            string temp = "Improves stealth and gives bonuses to hiding in clouds.";

            if(accuracyMult < 1)
                toolTip.addStat("Gun accuracy", (accuracyMult * 100).ToString() + "%",false);
            if(durationMult > 1)
                toolTip.addStat("Bullet duration", (durationMult * 100).ToString() + "%", false);
            if (damageMult > 1)
                toolTip.addStat("Bullet damage", (damageMult * 100).ToString() + "%", false);
            if (velocityMult > 1)
                toolTip.addStat("Bullet velocity", (velocityMult * 100).ToString() + "%", false);
            // The Aimed Volley line and its extra description paragraph appear only at tier 5, the
            // only tier with aimedMult above 1.
            if (aimedMult > 1)
            {
                temp += "\nAimed Volley: Your first volley after you spend 10 seconds without firing will have extra bullet velocity and damage.";
                toolTip.addStat("Aimed Volley", (aimedMult * 100).ToString() + "%", false);
            }

            toolTip.setDescription(temp);
        }

        /// <summary>
        /// Acts only in the utility slot, and only while the crew's current cosm holds a ship whose
        /// exact type is not Station. When the timer reaches frequency it resets to 0, so any
        /// overshoot is dropped: 29.99 followed by a 0.02 step starts the next interval at 0. A
        /// pooled DeadeyeAuraEffect is reused if the static buffer has one, and it is queued on the
        /// ship only.
        /// </summary>
        public override void update(float elapsed, Crew source, int slot)
        {
            if (slot == (int)EquipMap.utility)
            {
                // GetType is compared with typeof(Station) exactly, so a type derived from Station
                // passes this check.
                if (source.currentCosm != null && source.currentCosm.ship != null && source.currentCosm.ship.GetType() != typeof(Station))
                {
                    timer += elapsed;
                    if (timer >= frequency)
                    {
                        timer = 0;
                        if (DeadeyeAuraEffect.buffer.Count > 0)
                        {
                            DeadeyeAuraEffect eff = DeadeyeAuraEffect.buffer.Dequeue();
                            eff.reset(frequency, accuracyMult, durationMult, damageMult, velocityMult, aimedMult);
                            source.currentCosm.ship.newEffects.Enqueue(eff);
                        }
                        else
                            source.currentCosm.ship.newEffects.Enqueue(new DeadeyeAuraEffect(frequency, accuracyMult, durationMult, damageMult, velocityMult, aimedMult));
                    }
                }
            }
        }
    }

    public class EngineerAura : InventoryItem
    {
        float timer;
        float frequency;
        float heatCapMult;
        float coolMult;
        float reactMult;
        float heatDelete;
        float efficiencyMult;

        /// <summary>
        /// Follows the same tier ladder over heat and power values. At quality 5, every active
        /// multiplier is 1.1, and tier 4 adds heatDelete of 0.01 + 0.01 = 0.02, shown as +2%
        /// passive cooling.
        /// </summary>
        public EngineerAura(float quality, int tier)
        {
            type = InventoryItemType.zoey_aura;
            refineValue = (uint)Math.Max(900, 900 + 3200 * (quality - 1));
            isUtility = true;
            iconArtSource = new Rectangle(24 * SCREEN_MANAGER.gridSize, 1 * SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize);
            timer = 0;
            frequency = 30f;
            switch (tier)
            {
                case 1:
                    heatCapMult = 1.05f + 0.01f * quality;
                    coolMult = 1;
                    reactMult = 1;
                    heatDelete = 0;
                    efficiencyMult = 1;
                    break;
                case 2:
                    heatCapMult = 1.05f + 0.01f * quality;
                    coolMult = 1.05f + 0.01f * quality;
                    reactMult = 1;
                    heatDelete = 0;
                    efficiencyMult = 1;
                    break;
                case 3:
                    heatCapMult = 1.05f + 0.01f * quality;
                    coolMult = 1.05f + 0.01f * quality;
                    reactMult = 1.05f + 0.01f * quality;
                    heatDelete = 0;
                    efficiencyMult = 1;
                    break;

                case 4:
                    heatCapMult = 1.05f + 0.01f * quality;
                    coolMult = 1.05f + 0.01f * quality;
                    reactMult = 1.05f + 0.01f * quality;
                    heatDelete = .01f + .002f * quality;
                    efficiencyMult = 1;
                    break;
                case 5:
                    heatCapMult = 1.05f + 0.01f * quality;
                    coolMult = 1.05f + 0.01f * quality;
                    reactMult = 1.05f + 0.01f * quality;
                    heatDelete = .01f + .002f * quality;
                    efficiencyMult = 1.05f + 0.01f * quality;
                    break;
            }

            setTip();
        }

        public EngineerAura(BinaryReader r)
        {
            type = InventoryItemType.zoey_aura;
            isUtility = true;
            iconArtSource = new Rectangle(24 * SCREEN_MANAGER.gridSize, 1 * SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize);
            // Each aura checks for its own marker value, the one its own writeData writes. A
            // mismatch leaves the multipliers and refineValue at their defaults.
            if (r.ReadUInt32() == 83u)
                readData1(r);
            setTip();
        }

        private void readData1(BinaryReader r)
        {
            timer = r.ReadSingle();
            frequency = r.ReadSingle();
            heatCapMult = r.ReadSingle();
            coolMult = r.ReadSingle();
            reactMult = r.ReadSingle();
            heatDelete = r.ReadSingle();
            efficiencyMult = r.ReadSingle();
            refineValue = r.ReadUInt32();
        }

        public void writeData(BinaryWriter w)
        {
            w.Write(83u);
            w.Write(timer);
            w.Write(frequency);
            w.Write(heatCapMult);
            w.Write(coolMult);
            w.Write(reactMult);
            w.Write(heatDelete);
            w.Write(efficiencyMult);
            w.Write(refineValue);
        }

        /// <summary>
        /// Multipliers print with a leading * and heatDelete with a leading +. heatDelete starts
        /// from 0 as an added amount, while the others are factors around 1.
        /// </summary>
        private void setTip()
        {
            toolTip = new ToolTip();

            toolTip.tip = "Smart Engineering";
            toolTip.setDescription("Improved ship power and heat management attributes");

            if (heatCapMult > 1)
                toolTip.addStat("Reactor heat capacity", "*" + (heatCapMult * 100).ToString() + "%", false);
            if (coolMult > 1)
                toolTip.addStat("Radiator cooling", "*" + (coolMult * 100).ToString() + "%", false);
            if (reactMult > 1)
                toolTip.addStat("Reactor output", "*" + (reactMult * 100).ToString() + "%", false);
            if (heatDelete > 0)
                toolTip.addStat("Passive cooling", "+" + (heatDelete * 100).ToString() + "%", false);
            if (efficiencyMult > 1)
                toolTip.addStat("Reactor efficiency", "*" + (efficiencyMult * 100).ToString() + "%", false);
        }

        /// <summary>
        /// Uses the same slot, ship and timer rules as DeadeyeAura.update. The one effect instance
        /// is queued on both the ship and the cosm, so the two queues hold the same object.
        /// </summary>
        public override void update(float elapsed, Crew source, int slot)
        {
            if (slot == (int)EquipMap.utility)
            {
                if (source.currentCosm != null && source.currentCosm.ship != null && source.currentCosm.ship.GetType() != typeof(Station))
                {
                    timer += elapsed;
                    if (timer >= frequency)
                    {
                        timer = 0;
                        EngineerAuraEffect eff;
                        if (EngineerAuraEffect.buffer.Count > 0)
                        {
                            eff = EngineerAuraEffect.buffer.Dequeue();
                            eff.reset(frequency, heatCapMult, coolMult, reactMult, heatDelete, efficiencyMult);
                            
                        }
                        else
                        {
                            eff = new EngineerAuraEffect(frequency, heatCapMult, coolMult, reactMult, heatDelete, efficiencyMult);
                        }
                        source.currentCosm.ship.newEffects.Enqueue(eff);
                        source.currentCosm.newEffects.Enqueue(eff);
                    }
                }
            }
        }
    }

    public class FieldSpecialistAura : InventoryItem
    {
        float timer;
        float frequency;
        float capMult;
        float activationMult;
        float turretMult;
        float damageMult;

        /// <summary>
        /// capMult is 1.1 + 0.02 * quality at every tier, so 1.2 at quality 5. Tier 2 gets a milder
        /// activation discount than tiers 3 to 5: at quality 5, activationMult is 0.9 at tier 2 and
        /// 0.8 from tier 3 on.
        /// </summary>
        public FieldSpecialistAura(float quality, int tier)
        {
            type = InventoryItemType.wade_aura;
            refineValue = (uint)Math.Max(900, 900 + 3200 * (quality - 1));
            isUtility = true;
            iconArtSource = new Rectangle(24 * SCREEN_MANAGER.gridSize, 1 * SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize);
            timer = 0;
            frequency = 30f;
            switch (tier)
            {
                case 1:
                    capMult = 1.1f + 0.02f * quality;
                    activationMult = 1;
                    turretMult = 1;
                    damageMult = 1;
                    break;
                case 2:
                    capMult = 1.1f + 0.02f * quality;
                    activationMult = 0.95f - 0.01f * quality;
                    turretMult = 1;
                    damageMult = 1;
                    break;
                case 3:
                    capMult = 1.1f + 0.02f * quality;
                    activationMult = 0.9f - 0.02f * quality;
                    turretMult = 1;
                    damageMult = 1;
                    break;
                case 4:
                    capMult = 1.1f + 0.02f * quality;
                    activationMult = 0.9f - 0.02f * quality;
                    turretMult = 0.95f - 0.01f * quality;
                    damageMult = 1;
                    break;
                case 5:
                    capMult = 1.1f + 0.02f * quality;
                    activationMult = 0.9f - 0.02f * quality;
                    turretMult = 0.95f - 0.01f * quality;
                    damageMult = 1.05f + 0.01f * quality;
                    break;
            }

            setTip();
        }

        /// <summary>
        /// Loads the fields only if the leading marker matches what this class's writeData writes
        /// first; otherwise the fields and refineValue stay at their defaults.
        /// </summary>
        public FieldSpecialistAura(BinaryReader r)
        {
            type = InventoryItemType.wade_aura;
            isUtility = true;
            iconArtSource = new Rectangle(24 * SCREEN_MANAGER.gridSize, 1 * SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize);
            if (r.ReadUInt32() == 88u)
                readData1(r);
            setTip();
        }

        private void readData1(BinaryReader r)
        {
            timer = r.ReadSingle();
            frequency = r.ReadSingle();
            capMult = r.ReadSingle();
            activationMult = r.ReadSingle();
            turretMult = r.ReadSingle();
            damageMult = r.ReadSingle();
            refineValue = r.ReadUInt32();
        }

        public void writeData(BinaryWriter w)
        {
            w.Write(88u);
            w.Write(timer);
            w.Write(frequency);
            w.Write(capMult);
            w.Write(activationMult);
            w.Write(turretMult);
            w.Write(damageMult);
            w.Write(refineValue);
        }

        /// <summary>
        /// Cost multipliers get a line when below 1 and gain multipliers when above 1. At tier 1
        /// only capacitor capacity is listed, for example 120% at quality 5.
        /// </summary>
        private void setTip()
        {
            toolTip = new ToolTip();

            toolTip.tip = "Field specialist";
            string temp = "Improves tech which relies on energy fields such as capacitors, energy weapons, and activated modules.";

            if (capMult > 1)
                toolTip.addStat("Capacitor capacity", (capMult * 100).ToString() + "%", false);
            if (activationMult < 1)
                toolTip.addStat("Activation cost", (activationMult * 100).ToString() + "%", false);
            if (turretMult < 1)
                toolTip.addStat("Energy turret shot cost", (turretMult * 100).ToString() + "%", false);
            if (damageMult > 1)
                toolTip.addStat("Bullet damage", (damageMult * 100).ToString() + "%", false);

            toolTip.setDescription(temp);
        }

        /// <summary>
        /// Uses the same timing and pooling as the other auras. Each interval's single
        /// FieldSpecialistEffect is queued on both the ship and the cosm.
        /// </summary>
        public override void update(float elapsed, Crew source, int slot)
        {
            if (slot == (int)EquipMap.utility)
            {
                if (source.currentCosm != null && source.currentCosm.ship != null && source.currentCosm.ship.GetType() != typeof(Station))
                {
                    timer += elapsed;
                    if (timer >= frequency)
                    {
                        timer = 0;
                        FieldSpecialistEffect eff;
                        if (FieldSpecialistEffect.buffer.Count > 0)
                        {
                            eff = FieldSpecialistEffect.buffer.Dequeue();
                            eff.reset(frequency, capMult, activationMult, turretMult, damageMult);
                        }
                        else
                        {
                            eff = new FieldSpecialistEffect(frequency, capMult, activationMult, turretMult, damageMult);
                        }
                        source.currentCosm.ship.newEffects.Enqueue(eff);
                        source.currentCosm.newEffects.Enqueue(eff);
                    }
                }
            }
        }
    }
}
