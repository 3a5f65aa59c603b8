/*
 * Implements a utility item. While it sits in the utility slot aboard a ship whose type is not
 * Station, update counts elapsed seconds, and every frequency seconds it queues a
 * DodgeChanceStatus carrying duration and chance onto that ship. Its settings and refineValue come
 * either from quality or from a tagged save record, which writeData produces in the same field
 * order. Both constructors call setup first and setTip last, so the tooltip always reflects the
 * final values.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Utility item for slot 33. Every frequency seconds aboard a ship that isn't a Station it
    /// gives the ship a chance to evade shots (DodgeChanceStatus) for duration seconds.
    /// </summary>
    public class EmergencyDisplacementOrb : InventoryItem
    {
        /// <summary>
        /// Seconds charged toward the next status. It is saved, so a reload resumes a partial
        /// charge. It only advances while the slot and ship checks in update pass, and it is paused
        /// rather than reset when they fail.
        /// </summary>
        float timer;
        float frequency;
        float duration;
        float chance;

        public EmergencyDisplacementOrb(float quality)
        {
            setup();
            // The cast comes after Math.Max, so any quality below 1 floors at 900. Quality 2 gives
            // 900 + 3200 = 4100.
            refineValue = (uint)Math.Max(900, 900 + 3200 * (quality - 1));
            frequency = 30;
            duration = 10;
            // Quality 5 gives a 10% chance.
            chance = 0.05f + 0.01f * quality;
            setTip();
        }

        public EmergencyDisplacementOrb(BinaryReader r)
        {
            setup();
            // Only the dodgeorb_first_draft layout is read; another tag leaves all values at 0.
            if (r.ReadUInt32() == (uint)BinarySaveDataType.dodgeorb_first_draft)
            {
                timer = r.ReadSingle();
                frequency = r.ReadSingle();
                duration = r.ReadSingle();
                chance = r.ReadSingle();
                refineValue = r.ReadUInt32();
            }
            setTip();
        }

        void setup()
        {
            type = InventoryItemType.dodge_orb;
            isUtility = true;
            iconArtSource = new Rectangle(1536, 0, 64, 64);
        }

        public void writeData(BinaryWriter w)
        {
            w.Write((uint)BinarySaveDataType.dodgeorb_first_draft);
            w.Write(timer);
            w.Write(frequency);
            w.Write(duration);
            w.Write(chance);
            w.Write(refineValue);
        }

        void setTip()
        {
            toolTip = new ToolTip();
            toolTip.cost = SCREEN_MANAGER.formatCreditString(refineValue);
            toolTip.tip = "Emergency displacement orb";
            toolTip.description = "Periodically charges a displacement field that gives your ship a chance to slip out of the path of incoming bullets.";
            toolTip.addStat("Evasion chance", ((int)(chance * 100)).ToString() + "%", true);
        }

        public override void update(float elapsed, Crew source, int slot)
        {
            if (slot == (int)EquipMap.utility && source.currentCosm != null && source.currentCosm.ship != null && source.currentCosm.ship.GetType() != typeof(Station))
            {
                // The timer is set back to 0 rather than reduced by frequency, so any overshoot is
                // dropped. A frame that takes it from 29.98 to 30.03 starts the next charge at 0,
                // not at 0.03.
                timer += elapsed;
                if (timer >= frequency)
                {
                    timer = 0;
                    // A status waiting in the shared buffer is reused through reset with this
                    // item's duration and chance. Only when the buffer is empty is a new status
                    // allocated.
                    if (DodgeChanceStatus.buffer.Count > 0)
                    {
                        DodgeChanceStatus status = DodgeChanceStatus.buffer.Dequeue();
                        status.reset(duration, chance);
                        source.currentCosm.ship.newEffects.Enqueue(status);
                    }
                    else
                        source.currentCosm.ship.newEffects.Enqueue(new DodgeChanceStatus(duration, chance));
                }
            }
        }
    }
}
