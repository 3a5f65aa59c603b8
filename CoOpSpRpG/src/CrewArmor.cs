using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Body armor for slot 34: damage reduction, an optional personal shield, oxygen for time
    /// outside the air and thruster fuel for EVA. Quality runs from 10 to 39.9 like guns.
    /// </summary>
    public class CrewArmor : InventoryItem
    {
        public float Quality;
        public bool heavy;
        public int damageReduction;
        public int healthRegen;
        public float moveSpeedMultiplier = 1f;
        public uint shieldSize;
        public float shieldChargeDelay;
        public int oxygen;
        public int oxygenStorage;
        public float fuel;
        public float fuelStorage;
        public bool hasShirt;
        public bool hasLegs;
        public bool hasHelm;
        public int shirtSheet;
        public int legSheet;
        public int headOffset;

        public CrewArmor(float quality, ArmorSpawnFlags flags = ArmorSpawnFlags.none)
        {
            setup();
            Quality = MathHelper.Clamp(quality, 10f, 39.9f);
            refineValue = (uint)Math.Max(100.0d, 100.0d + 100.0d * Math.Pow(Quality, 1.2f));
            // Heavy armor protects more and regenerates health but slows its wearer.
            heavy = flags.HasFlag(ArmorSpawnFlags.force_heavy) || (!flags.HasFlag(ArmorSpawnFlags.no_heavy) && RANDOM.chance(0.25));
            if (heavy)
            {
                damageReduction = (int)(Quality / 3);
                healthRegen = 1 + (int)(Quality / 20);
                moveSpeedMultiplier = 0.8f;
            }
            else
            {
                damageReduction = (int)(Quality / 5);
                healthRegen = 0;
                moveSpeedMultiplier = 1f;
            }
            if (flags.HasFlag(ArmorSpawnFlags.force_shields) || (Quality >= 20 && RANDOM.chance(0.3)))
            {
                // Quality 20 gives 2 shield points regained one each 7.5 s.
                shieldSize = (uint)(Quality / 10);
                shieldChargeDelay = 10f - Quality / 8f;
            }
            if (!flags.HasFlag(ArmorSpawnFlags.no_oxygen))
            {
                // Outside the air 8 oxygen is used a second: quality 10 lasts 12.5 s.
                oxygenStorage = (int)(60 + 4 * Quality);
            }
            if (!flags.HasFlag(ArmorSpawnFlags.no_EVA))
            {
                fuelStorage = 5f + Quality / 4f;
            }
            oxygen = oxygenStorage;
            fuel = fuelStorage;
            setLook();
            setTip();
        }

        public CrewArmor(BinaryReader r)
        {
            setup();
            // Only the crewarmordata_third_draft layout is read; another tag leaves an empty
            // armor with no stats.
            if (r.ReadUInt32() == (uint)BinarySaveDataType.crewarmordata_third_draft)
            {
                Quality = r.ReadSingle();
                heavy = r.ReadBoolean();
                damageReduction = r.ReadInt32();
                healthRegen = r.ReadInt32();
                moveSpeedMultiplier = r.ReadSingle();
                shieldSize = r.ReadUInt32();
                shieldChargeDelay = r.ReadSingle();
                oxygen = r.ReadInt32();
                oxygenStorage = r.ReadInt32();
                fuel = r.ReadSingle();
                fuelStorage = r.ReadSingle();
                refineValue = r.ReadUInt32();
            }
            setLook();
            setTip();
        }

        public void writeData(BinaryWriter w)
        {
            w.Write((uint)BinarySaveDataType.crewarmordata_third_draft);
            w.Write(Quality);
            w.Write(heavy);
            w.Write(damageReduction);
            w.Write(healthRegen);
            w.Write(moveSpeedMultiplier);
            w.Write(shieldSize);
            w.Write(shieldChargeDelay);
            w.Write(oxygen);
            w.Write(oxygenStorage);
            w.Write(fuel);
            w.Write(fuelStorage);
            w.Write(refineValue);
        }

        void setup()
        {
            type = InventoryItemType.armor;
            isArmor = true;
        }

        /// <summary>
        /// Light and heavy armor each have their own torso and leg sheets; a helmet is drawn when
        /// the armor holds oxygen.
        /// </summary>
        void setLook()
        {
            iconArtSource = new Rectangle(heavy ? 1600 : 1536, 192, 64, 64);
            hasShirt = true;
            hasLegs = true;
            shirtSheet = heavy ? 26 : 25;
            legSheet = heavy ? 12 : 11;
            hasHelm = oxygenStorage > 0;
            headOffset = heavy ? 2 : 1;
        }

        /// <summary>
        /// Called each second the wearer breathes ship air: refills oxygen and fuel.
        /// </summary>
        public void gatherAir()
        {
            oxygen = Math.Min(oxygenStorage, oxygen + 16);
            fuel = Math.Min(fuelStorage, fuel + 1f);
        }

        void setTip()
        {
            toolTip = new ToolTip();
            toolTip.cost = SCREEN_MANAGER.formatCreditString(refineValue);
            toolTip.tip = heavy ? "Heavy armor" : "Light armor";
            toolTip.description = "Wear it in the armor slot. It reduces the damage of every hit; armor with oxygen and fuel lets you survive and move outside the ship.";
            toolTip.addStat("Damage reduction", damageReduction.ToString(), true);
            if (shieldSize > 0)
                toolTip.addStat("Shield", shieldSize.ToString(), false);
            if (healthRegen > 0)
                toolTip.addStat("Health regeneration", healthRegen.ToString(), false);
            if (oxygenStorage > 0)
                toolTip.addStat("Oxygen", oxygenStorage.ToString(), false);
            if (fuelStorage > 0)
                toolTip.addStat("EVA fuel", fuelStorage.ToString("0.#") + " s", false);
            if (moveSpeedMultiplier != 1f)
                toolTip.addStat("Move speed", ((int)(moveSpeedMultiplier * 100)).ToString() + "%", false);
        }
    }
}
