/*
 * Utility item that, while held in slot 33 aboard a non-Station ship, keeps one
 * BulletDamageModStatus carrying its damage multiplier on that ship. Every call flags the current
 * effect as refreshed. Every frequency seconds it flags the old effect to be killed and queues a
 * new one, so it replaces its own effect rather than stacking it. Saving writes frequency, mod and
 * refineValue after a 47 tag; the timer is not saved and restarts at zero on load.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;

namespace CoOpSpRpG
{
    public class BulletEnhancer : InventoryItem
    {
        float timer;
        float frequency;
        float mod;
        BulletDamageModStatus currentEffect;
        public BulletEnhancer(int quality)
        {
            type = InventoryItemType.bullet_enhancer;
            // quality is an int here, so quality 1 gives 900, quality 2 gives 4100, and 0 or less
            // is floored at 900.
            refineValue = (uint)Math.Max(900, 900 + 3200 * (quality - 1));
            isUtility = true;
            iconArtSource = new Rectangle(32 * 48, 128, 64, 64);
            timer = 0;
            frequency = 10;
            // Quality 2 gives 1.05 + 0.10 = 1.15, a 15% boost; the tooltip shows mod times 100
            // truncated to an int.
            mod = 1.05f + 0.05f * quality;
            setTip();
        }
        public BulletEnhancer(BinaryReader r)
        {
            type = InventoryItemType.bullet_enhancer;
            isUtility = true;
            iconArtSource = new Rectangle(32 * 48, 128, 64, 64);
            uint i = r.ReadUInt32();
            if (i == 47)
                readData1(r);
            setTip();
        }
        void readData1(BinaryReader r)
        {
            timer = 0;
            frequency = r.ReadSingle();
            mod = r.ReadSingle();
            refineValue = r.ReadUInt32();
        }
        public void writeData(BinaryWriter w)
        {
            w.Write((uint)47);
            w.Write(frequency);
            w.Write(mod);
            w.Write(refineValue);
        }
        void setTip()
        {
            toolTip = new ToolTip();
            toolTip.cost = SCREEN_MANAGER.formatCreditString((ulong)refineValue);
            toolTip.tip = "Bullet enhancer";
            toolTip.description = "Produces a ship-wide aura that increases the damage intensity of all bullets fired from turrets. Similar bonuses are multiplied together.";
            toolTip.addStat("Damage multiplier", ((int)(mod * 100)).ToString() + "%", true);
        }
        public override void update(float elapsed, Crew source, int slot)
        {
            if(slot == 33)
            {
                if(source.currentCosm != null && source.currentCosm.ship != null && source.currentCosm.ship.GetType() != typeof(Station))
                {
                    if (currentEffect != null)
                        currentEffect.refresh = true;
                    timer += elapsed;
                    if(timer >= frequency)
                    {
                        timer = 0;
                        //UNIQUE
                        if(currentEffect != null)
                        {
                            currentEffect.kill = true;
                        }
                        // The new effect replaces the killed one in currentEffect, so from now on
                        // only the new effect receives refresh flags.
                        currentEffect = new BulletDamageModStatus(1f, mod);
                        source.currentCosm.ship.newEffects.Enqueue(currentEffect);
                    }
                }
            }
        }
    }
}
