/*
 * Implements the fire extinguisher item. Quality sets the spray interval, range and refine value,
 * and a tagged save record stores those three. While the item is in the held slot, update advances
 * timer, up to timePerPoint.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Fire extinguisher used by the Extinguish skill: one spray each timePerPoint seconds, reaching
    /// at most range pixels.
    /// </summary>
    public class Extinguisher : InventoryItem
    {
        /// <summary>
        /// This field is public, so other code can read it. update stops adding once the value
        /// reaches timePerPoint, so it stays at or just past that ceiling while held.
        /// </summary>
        public float timer;
        public float timePerPoint;
        public float range;

        public Extinguisher() : this(1f)
        {
        }

        public Extinguisher(float quality)
        {
            setup();
            // Quality 1 gives 0.2 s and 96 px; each point above it sprays faster and further.
            timePerPoint = Math.Max(0.05f, 0.2f - 0.01f * (quality - 1));
            range = 96 + 8 * Math.Max(0, quality - 1);
            refineValue = (uint)Math.Max(50, 50 + 100 * (quality - 1));
            setTip();
        }

        public Extinguisher(BinaryReader r)
        {
            setup();
            // Only the extinguisher_first_draft layout is read; another tag leaves quality 1 stats.
            if (r.ReadUInt32() == (uint)BinarySaveDataType.extinguisher_first_draft)
            {
                timePerPoint = r.ReadSingle();
                range = r.ReadSingle();
                refineValue = r.ReadUInt32();
            }
            setTip();
        }

        void setup()
        {
            type = InventoryItemType.fire_extinguisher_2;
            skillID = 7;
            iconArtSource = new Rectangle(384, 64, 64, 64);
            timePerPoint = 0.2f;
            range = 96;
            refineValue = 50;
        }

        public void writeData(BinaryWriter w)
        {
            // The field order here is the order the reading constructor expects after the tag.
            w.Write((uint)BinarySaveDataType.extinguisher_first_draft);
            w.Write(timePerPoint);
            w.Write(range);
            w.Write(refineValue);
        }

        void setTip()
        {
            toolTip = new ToolTip();
            toolTip.cost = SCREEN_MANAGER.formatCreditString(refineValue);
            toolTip.tip = "Fire extinguisher";
            toolTip.description = "Puts out fires. Point it at the flames and hold the button.";
            toolTip.addStat("Range", ((int)range).ToString(), false);
            // At 0.2 s per spray this shows 5, and at the 0.05 s floor it shows 20.
            toolTip.addStat("Sprays per second", (1f / timePerPoint).ToString("0.#"), false);
        }

        public override void update(float elapsed, Crew source, int slot)
        {
            if (slot == (int)EquipMap.held && timer < timePerPoint)
            {
                timer += elapsed;
            }
        }
    }
}
