/*
 * Utility aura item that, while equipped in slot 33 by crew aboard a non-station ship, queues a
 * stealth effect on that ship each time its timer reaches frequency. The effect carries the
 * signature, cloud movement, cloud damage and ignite values. These values come from a quality and
 * tier roll or from a saved stream, and setTip turns them into tooltip stats. The effect object is
 * taken from StealthAuraEffect's shared buffer and reset when one is available, and is otherwise
 * created new.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class StealthAura : InventoryItem
    {
        float timer;
        float frequency;
        float sigMult;
        float cloudeMoveMult;
        float cloudBulletMult;
        float igniteChance;

        public StealthAura(float quality, int tier)
        {
            type = InventoryItemType.kali_aura;
            // refineValue grows by 3200 per quality point above 1 and never drops below 900:
            // quality 2 gives 900 + 3200 = 4100, and quality 0.5 would give -700, so it is raised
            // to 900.
            refineValue = (uint)Math.Max(900, (900 + (quality - 1)*3200));
            isUtility = true;
            iconArtSource = new Rectangle(1536, 64, 64, 64);
            // timer starts equal to frequency, so the first qualifying update queues an effect at
            // once.
            timer = 30;
            frequency = 30;

            // Higher tiers add bonuses in turn: cloud movement from tier 2, a stronger signature
            // cut from tier 3, cloud damage from tier 4 and ignite at tier 5. Tier 3 at quality 2
            // gives sigMult 0.9 - 0.04 = 0.86 and cloudeMoveMult 1.1 + 0.04 = 1.14. Any other tier
            // leaves all four values at zero.
            switch (tier)
            {
                case 1:
                    sigMult = .95f - 0.01f * quality;
                    cloudeMoveMult = 1f;
                    cloudBulletMult = 1f;
                    igniteChance = 0f;
                    break;
                case 2:
                    sigMult = .95f - 0.01f * quality;
                    cloudeMoveMult = 1.1f + 0.02f * quality;
                    cloudBulletMult = 1f;
                    igniteChance = 0f;
                    break;
                case 3:
                    sigMult = .9f - 0.02f * quality;
                    cloudeMoveMult = 1.1f + 0.02f * quality;
                    cloudBulletMult = 1f;
                    igniteChance = 0f;
                    break;
                case 4:
                    sigMult = .9f - 0.02f * quality;
                    cloudeMoveMult = 1.1f + 0.02f * quality;
                    cloudBulletMult = 1.05f + 0.01f * quality;
                    igniteChance = 0f;
                    break;
                case 5:
                    sigMult = .9f - 0.02f * quality;
                    cloudeMoveMult = 1.1f + 0.02f * quality;
                    cloudBulletMult = 1.05f + 0.01f * quality;
                    igniteChance = 0.01f + 0.002f * quality;
                    break;
            }

            setTip();
        }

        public StealthAura(System.IO.BinaryReader r)
        {
            type = InventoryItemType.kali_aura;
            isUtility = true;
            iconArtSource = new Rectangle(1536, 64, 64, 64);

            // Only version 85 is read; any other tag reads nothing further and leaves these fields
            // at their defaults, yet setTip still runs.
            uint version = r.ReadUInt32();
            if (version == 85)
            {
                readData1(r);
            }

            setTip();
        }

        private void readData1(System.IO.BinaryReader r)
        {
            timer = r.ReadSingle();
            frequency = r.ReadSingle();
            sigMult = r.ReadSingle();
            cloudeMoveMult = r.ReadSingle();
            cloudBulletMult = r.ReadSingle();
            igniteChance = r.ReadSingle();
            refineValue = r.ReadUInt32();
        }

        public void writeData(System.IO.BinaryWriter w)
        {
            // The write order must mirror readData1: tag 85, six floats from timer to
            // igniteChance, then refineValue as a uint.
            w.Write((uint)85);//version
            w.Write(timer);
            w.Write(frequency);
            w.Write(sigMult);
            w.Write(cloudeMoveMult);
            w.Write(cloudBulletMult);
            w.Write(igniteChance);
            w.Write(refineValue);
        }

        private void setTip()
        {
            toolTip = new ToolTip();
            toolTip.tip = "Stealthy";
            string description = "Improves stealth and gives bonuses to hiding in clouds.";
            // Stats are listed only for values better than neutral: sigMult below 1, cloud
            // multipliers above 1 and igniteChance above 0. A sigMult of 0.86 shows as roughly
            // 86%.
            if (sigMult < 1f)
            {
                toolTip.addStat("Signature radius", (sigMult*100f).ToString() + "%", false);
            }
            if (cloudeMoveMult > 1f)
            {
                toolTip.addStat("Cloud acceleration", (cloudeMoveMult * 100f).ToString() + "%", false);
                description += "\nYou move quickly inside of clouds.";
            }
            if (cloudBulletMult > 1f)
            {
                toolTip.addStat("Cloud damage", (cloudBulletMult * 100f).ToString() + "%", false);
                description += "\nYour bullet damage is increased when inside clouds.";
            }
            if(igniteChance > 0f)
            {
                description += "\nFiring from inside a cloud has a chance to arc lightning through the cloud to hit nearby enemies and set them on fire.";
                toolTip.addStat("Ignite chance", (igniteChance * 100f).ToString() + "%", false);
                // Ignite range is fixed text and does not come from any field.
                toolTip.addStat("Ignite range", "650", false);
            }
            toolTip.setDescription(description);
        }

        public override void update(float elapsed, Crew source, int slot)
        {
            if (slot == 33 && source.currentCosm != null &&
                source.currentCosm.ship != null && source.currentCosm.ship.GetType() != typeof(Station))
            {
                timer += elapsed;

                // The timer resets to 0 rather than subtracting frequency, so any elapsed time
                // beyond frequency is dropped.
                if (timer >= frequency)
                {
                    timer = 0;
                    if (StealthAuraEffect.buffer.Count > 0)
                    {
                        StealthAuraEffect ae = StealthAuraEffect.buffer.Dequeue();
                        ae.reset(frequency, sigMult, cloudeMoveMult, cloudBulletMult, igniteChance);
                        source.currentCosm.ship.newEffects.Enqueue(ae);
                    }
                    else
                    {
                        source.currentCosm.ship.newEffects.Enqueue(new StealthAuraEffect(frequency,
                            sigMult, cloudeMoveMult, cloudBulletMult, igniteChance));
                    }
                }
            }
        }

    }
}
