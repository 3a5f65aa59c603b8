/*
 * Utility item that, while held in slot 33 aboard a ship that is not a Station, queues an
 * AbsorbShotStatus effect on that ship once every frequency seconds. Each effect carries the
 * item's duration and absorption chance. Effect objects come from the shared static
 * AbsorbShotStatus.buffer pool and are reset when the pool has any; otherwise a new one is
 * created. State is saved by writeData and restored by the BinaryReader constructor, and the two
 * must agree on field order.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;

namespace CoOpSpRpG
{
    public class AbsorbShotSpeed : InventoryItem
    {
        float timer;
        float frequency;
        float chance;
        float duration;
        public AbsorbShotSpeed(float quality)
        {
            type = InventoryItemType.absorbspeed_orb;
            // Quality 1 gives 900 and quality 1.5 gives 900 + 1600 = 2500; any quality below 1 is
            // floored at 900.
            refineValue = (uint)Math.Max(900, 900 + 3200 * (quality - 1));
            isUtility = true;
            iconArtSource = new Rectangle(32 * 48, 64, 64, 64);
            timer = 0;
            frequency = 30;
            duration = 30;
            // Quality 2 gives 0.06 + 0.04 = 0.10, which the tooltip shows as a truncated whole
            // percentage.
            chance = 0.06f + 0.02f * quality;
            setTip();
        }
        public AbsorbShotSpeed(BinaryReader r)
        {
            type = InventoryItemType.absorbspeed_orb;
            isUtility = true;
            iconArtSource = new Rectangle(32 * 48, 64, 64, 64);
            uint i = r.ReadUInt32();
            // Only a tag of 57 is followed by readData1's layout; any other tag reads nothing more
            // and leaves every stat field at its default.
            if (i == 57)
                readData1(r);
            setTip();
        }
        void readData1(BinaryReader r)
        {
            timer = r.ReadSingle();
            frequency = r.ReadSingle();
            chance = r.ReadSingle();
            duration = r.ReadSingle();
            refineValue = r.ReadUInt32();
        }
        public void writeData(BinaryWriter w)
        {
            // The field order after the 57 tag must match readData1 exactly.
            w.Write((uint)57);
            w.Write(timer);
            w.Write(frequency);
            w.Write(chance);
            w.Write(duration);
            w.Write(refineValue);
        }
        void setTip()
        {
            toolTip = new ToolTip();
            toolTip.tip = "Damage Absorption";
            toolTip.description = "Periodically absorbs the damage from a single incoming shot and applies the energy to your engines increasing your ship's acceleration and turn rate, as well as providing a small bonus to evasion for the duration."; 
            toolTip.addStat("Absorption chance", ((int)(chance * 100)).ToString() + "%", true);
        }
        public override void update(float elapsed, Crew source, int slot)
        {
            if(slot == 33)
            {
                // The exact type check skips only Station itself, not a subclass of it.
                if(source.currentCosm != null && source.currentCosm.ship != null && source.currentCosm.ship.GetType() != typeof(Station))
                {
                    // timer is written out and read back, so a reloaded item resumes its countdown
                    // rather than restarting it.
                    timer += elapsed;
                    if(timer >= frequency)
                    {
                        timer = 0;
                        if(AbsorbShotStatus.buffer.Count > 0)
                        {
                            AbsorbShotStatus absorb = AbsorbShotStatus.buffer.Dequeue() as AbsorbShotStatus;
                            absorb.reset(duration, chance);
                            source.currentCosm.ship.newEffects.Enqueue(absorb);
                        }
                        else
                            source.currentCosm.ship.newEffects.Enqueue(new AbsorbShotStatus(duration, chance));
                    }
                }
            }
        }
    }
}
