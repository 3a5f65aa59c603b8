/*
 * Utility aura item that, while equipped in slot 33 by crew aboard a non-station ship, queues a
 * damage-mitigation effect each time accumulated elapsed time reaches frequency. The effect
 * carries armor, hull and integrity multipliers. The values come from a quality and tier roll or a
 * version-86 save, and setTip lists each one that differs from 1. The effect is taken from
 * SturdyAuraEffect's shared buffer when it holds one, and is otherwise created new.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class SturdyAura : InventoryItem
    {
        float timer;
        float frequency;
        float armorMult;
        float hullMult;
        float integrityMult;

        public SturdyAura(float quality, int tier)
        {
            type = InventoryItemType.kali_aura;
            // The price follows the same formula as the stealth aura: quality 3 gives 900 + 2 *
            // 3200 = 7300, and any quality of 1 or less yields 900.
            refineValue = (uint)Math.Max(900, (900 + (quality - 1) * 3200));
            isUtility = true;
            iconArtSource = new Rectangle(1536, 64, 64, 64);
            // Unlike the stealth aura, the timer starts at 0, so the first effect waits for a full
            // frequency of elapsed time.
            timer = 0;
            frequency = 30;

            // Hull reduction appears at tier 2 and changes formula at tier 4, armor reduction
            // strengthens at tier 3, and integrity gains a bonus only at tier 5. Tier 2 at quality
            // 3 gives armorMult 0.95 - 0.03 = 0.92 and hullMult 0.975 - 0.015 = 0.96. At tier 4,
            // hullMult rises with quality instead: 0.95 + 0.003 = 0.953. Other tiers leave all
            // three at zero.
            switch (tier)
            {
                case 1:
                    armorMult = .95f - 0.01f * quality;
                    hullMult = 1f;
                    integrityMult = 1f;
                    break;
                case 2:
                    armorMult = .95f - 0.01f * quality;
                    hullMult = .975f - 0.005f * quality;
                    integrityMult = 1f;
                    break;
                case 3:
                    armorMult = .9f - 0.02f * quality;
                    hullMult = .975f - 0.005f * quality;
                    integrityMult = 1f;
                    break;
                case 4:
                    armorMult = .9f - 0.02f * quality;
                    hullMult = .95f + 0.001f * quality;
                    integrityMult = 1f;
                    break;
                case 5:
                    armorMult = .9f - 0.02f * quality;
                    hullMult = .95f + 0.001f * quality;
                    integrityMult = 1.05f + 0.001f * quality;
                    break;
            }

            setTip();
        }

        public SturdyAura(System.IO.BinaryReader r)
        {
            // A loaded aura keeps the item type of one built by the quality constructor.
            type = InventoryItemType.kali_aura;
            isUtility = true;
            iconArtSource = new Rectangle(1536, 64, 64, 64);

            // Only tag 86 reads the saved fields; any other tag leaves them at their defaults, and
            // setTip still runs.
            uint version = r.ReadUInt32();
            if (version == 86)
            {
                readData1(r);
            }

            setTip();
        }

        private void readData1(System.IO.BinaryReader r)
        {
            timer = r.ReadSingle();
            frequency = r.ReadSingle();
            armorMult = r.ReadSingle();
            hullMult = r.ReadSingle();
            integrityMult = r.ReadSingle();
            refineValue = r.ReadUInt32();
        }

        public void writeData(System.IO.BinaryWriter w)
        {
            // Order must mirror readData1: tag 86, timer, frequency, the three multipliers, then
            // refineValue.
            w.Write((uint)86);//version
            w.Write(timer);
            w.Write(frequency);
            w.Write(armorMult);
            w.Write(hullMult);
            w.Write(integrityMult);
            w.Write(refineValue);
        }

        private void setTip()
        {
            toolTip = new ToolTip();
            toolTip.tip = "Sturdy";
            string description = "A good mechanic can keep your ship in one piece, even when it is being hit by bullets and missiles. This aura provides improved damage mitigation for hits taken to armor and hull.";
            // Any value other than exactly 1.0 gets a stat line, shown as a percentage, so 0.92
            // appears as about 92%.
            if (armorMult != 1.0f)
            {
                toolTip.addStat("Armor damage taken", (armorMult * 100f).ToString() + "%", false);
            }
            if (hullMult != 1.0f)
            {
                toolTip.addStat("Hull damage taken", (hullMult * 100f).ToString() + "%", false);
            }
            if (integrityMult != 1.0f)
            {
                toolTip.addStat("Hull integrity", (integrityMult * 100f).ToString() + "%", false);
            }
            toolTip.setDescription(description);
        }

        public override void update(float elapsed, Crew source, int slot)
        {
            if (slot == 33 && source.currentCosm != null &&
                source.currentCosm.ship != null && source.currentCosm.ship.GetType() != typeof(Station))
            {
                timer += elapsed;

                if (timer >= frequency)
                {
                    timer = 0;
                    if (SturdyAuraEffect.buffer.Count > 0)
                    {
                        SturdyAuraEffect ae = SturdyAuraEffect.buffer.Dequeue();
                        ae.reset(frequency, armorMult, hullMult, integrityMult);
                        source.currentCosm.ship.newEffects.Enqueue(ae);
                    }
                    else
                    {
                        SturdyAuraEffect se = new SturdyAuraEffect(frequency, armorMult, hullMult, integrityMult);
                        source.currentCosm.ship.newEffects.Enqueue(se);
                        source.currentCosm.newEffects.Enqueue(se);
                    }
                }
            }
        }

    }
}
