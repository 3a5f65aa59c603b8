using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Repair gun used by the RepairLathe skill: each timePerPoint seconds it adds up to repairAmt
    /// alpha to a tile within range, paying repairAmt * gooRate from its goo store, which is refilled
    /// one unit at a time from grey goo.
    /// </summary>
    public class RepairGun : InventoryItem
    {
        public float timer;
        public float timePerPoint;
        public float range;
        public uint repairAmt;
        public double gooRate;
        public double goo;

        public RepairGun() : this(1f)
        {
        }

        public RepairGun(float quality)
        {
            setup();
            // Quality 1 gives 30 alpha a shot and about 8.5 full tiles a unit of goo; better guns
            // repair more a shot, shoot faster, reach further and use less goo.
            quality = Math.Max(1f, quality);
            repairAmt = (uint)(30 + 5 * (quality - 1));
            gooRate = 1.0 / (255.0 * 8.0 + 255.0 * (quality - 1));
            timePerPoint = Math.Max(0.1f, 0.5f - 0.04f * (quality - 1));
            range = 96 + 8 * (quality - 1);
            refineValue = (uint)Math.Max(100, 100 + 400 * (quality - 1));
            setTip();
        }

        public RepairGun(BinaryReader r)
        {
            setup();
            // Only the repairgun_third_draft layout is read; another tag leaves quality 1 stats.
            if (r.ReadUInt32() == (uint)BinarySaveDataType.repairgun_third_draft)
            {
                timePerPoint = r.ReadSingle();
                range = r.ReadSingle();
                repairAmt = r.ReadUInt32();
                gooRate = r.ReadDouble();
                goo = r.ReadDouble();
                refineValue = r.ReadUInt32();
            }
            setTip();
        }

        void setup()
        {
            type = InventoryItemType.repair_gun;
            skillID = 6;
            iconArtSource = new Rectangle(0, 64, 64, 64);
            repairAmt = 30;
            gooRate = 1.0 / (255.0 * 8.0);
            timePerPoint = 0.5f;
            range = 96;
            refineValue = 100;
        }

        public void writeData(BinaryWriter w)
        {
            w.Write((uint)BinarySaveDataType.repairgun_third_draft);
            w.Write(timePerPoint);
            w.Write(range);
            w.Write(repairAmt);
            w.Write(gooRate);
            w.Write(goo);
            w.Write(refineValue);
        }

        void setTip()
        {
            toolTip = new ToolTip();
            toolTip.cost = SCREEN_MANAGER.formatCreditString(refineValue);
            toolTip.tip = "Repair gun";
            toolTip.description = "Repairs hull and module tiles using grey goo. Keep some goo in your inventory or on the ship.";
            toolTip.addStat("Repair per shot", repairAmt.ToString(), false);
            toolTip.addStat("Shots per second", (1f / timePerPoint).ToString("0.#"), false);
            toolTip.addStat("Range", ((int)range).ToString(), false);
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
