/*
 * Defines inventory items for crystal genes, log entries and an acceleration aura. Each type sets
 * its item category, icon and tooltip in its constructors. Each type can also be rebuilt from a
 * BinaryReader, and every reader consumes fields in exactly the order the matching writeData
 * writes them. CrystalGene keeps only its type, build progress and active flag in the stream, and
 * setup rebuilds cost and icon from the type. MovementModAura runs through update each frame and
 * hands a fresh acceleration buff to the ship on a fixed period.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class CrystalGene:InventoryItem
    {
        /// <summary>
        /// Chooses the gene's behaviour in value, getTip and setup, so changing it after
        /// construction leaves cost and icon stale until setup runs again.
        /// </summary>
        public CrystalType crystalType;

        /// <summary>
        /// Build progress; facet genes turn it into ore in value by integer division.
        /// </summary>
        public int built;

        /// <summary>
        /// Derived in setup from crystalType and never serialized, so a reloaded gene always gets
        /// the current table value.
        /// </summary>
        public int cost;

        /// <summary>
        /// value returns null unless this is true; it is serialized, and setup forces it true for
        /// battery and shell genes.
        /// </summary>
        public bool active;
        

        public CrystalGene()
        {
            type = InventoryItemType.crystal_gene;
            // RANDOM.Next(9) yields 0 to 8, and that number is cast straight to CrystalType.
            crystalType = (CrystalType)(uint)RANDOM.Next(9);
            setup();
        }

        public CrystalGene(CrystalType t)
        {
            type = InventoryItemType.crystal_gene;
            // Only this constructor swaps branch for collector; a branch read from a stream stays
            // a branch, and makeCopy of a branch gene yields a collector.
            if (t == CrystalType.branch)
            {
                crystalType = CrystalType.collector;
            }
            else
            {
                crystalType = t;
            }
            setup();
        }

        public CrystalGene(BinaryReader r)
        {
            type = InventoryItemType.crystal_gene;
            // Read order must mirror writeData: uint type, int built, bool active, then one more
            // bool.
            crystalType = (CrystalType)r.ReadUInt32();
            built = r.ReadInt32();
            active = r.ReadBoolean();
            // Consumes the trailing bool that writeData always writes as false; the value is
            // discarded.
            r.ReadBoolean();
            // Runs after active is read, so battery and shell genes end up active even if the
            // stream said false.
            setup();
        }
        
        public virtual void writeData(BinaryWriter w)
        {
            // Four fields in fixed order; the CrystalGene(BinaryReader) constructor depends on
            // this exact layout.
            w.Write((uint)crystalType);
            w.Write(built);
            w.Write(active);
            // Padding bool kept so the record length matches what the reader expects.
            w.Write(false);
        }


        public virtual CrystalGene makeCopy()
        {
            // Only the type is carried over, so the copy starts with built at 0 and active false,
            // except battery and shell, which setup makes active.
            return new CrystalGene(crystalType);
        }

        /// <summary>
        /// Returns the ore this gene adds to the crystal's harvest, or null when it adds nothing;
        /// callers must handle null.
        /// </summary>
        public virtual Dictionary<InventoryItemType, int> value()
        {
            // Inactive genes give no ore regardless of type or progress.
            if (!active)
            {
                return null;
            }
            switch (crystalType)
            {
                // Facet genes scale with progress and truncate: iron_facet with built 95 gives 9
                // ore, and gold_facet with built 44 gives 2; bulk genes give a fixed amount.
                case CrystalType.iron_facet:
                        return new Dictionary<InventoryItemType,int>(){{InventoryItemType.iron_ore, built/10}};
                case CrystalType.iron_bulk:
                        return new Dictionary<InventoryItemType, int>() { { InventoryItemType.iron_ore, 30 } };
                case CrystalType.gold_facet:
                        return new Dictionary<InventoryItemType,int>(){{InventoryItemType.gold_ore, built/15}};
                case CrystalType.gold_bulk:
                        return new Dictionary<InventoryItemType, int>() { { InventoryItemType.gold_ore, 25 } };
                case CrystalType.titanium_facet:
                        return new Dictionary<InventoryItemType,int>(){{InventoryItemType.titanium_ore, built/20}};
                case CrystalType.titanium_bulk:
                        return new Dictionary<InventoryItemType, int>() { { InventoryItemType.titanium_ore, 20 } };
                case CrystalType.rhodium_facet:
                        return new Dictionary<InventoryItemType,int>(){{InventoryItemType.rhodium_ore, built/25}};
                case CrystalType.rhodium_bulk:
                        return new Dictionary<InventoryItemType, int>() { { InventoryItemType.rhodium_ore, 15 } };
                case CrystalType.mitraxit_facet:
                        return new Dictionary<InventoryItemType,int>(){{InventoryItemType.mitraxit_ore, built/30}};
                case CrystalType.mitraxit_bulk:
                        return new Dictionary<InventoryItemType, int>() { { InventoryItemType.mitraxit_ore, 10 } };
                // Every non-ore type, such as stem, flower or root, yields null even when active.
                default:
                        return null;
            }
        }

        /// <summary>
        /// Builds a new ToolTip on every call, chosen by crystalType; the description text is the
        /// only in-game explanation of what each gene does.
        /// </summary>
        protected override ToolTip getTip()
        {
            switch (crystalType)
            {
                case CrystalType.stem:
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = "Stem", 
                        description = "Uses energy and minerals to replace depleted batteries and shells in adjacent tiles with a copy of another gene from an adjacent tile." };
                case CrystalType.collector:
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = "Collector", 
                        description = "Collects 1 energy per tick by absorbing cosmic rays." };
                case CrystalType.battery:
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = "Battery", 
                        description = "Stores initial energy needed for the crystal to grow until it can generate its own. Each battery is charged by the parent when a seed is created, contributing to the overall energy cost of creating a seed." };
                case CrystalType.shell:
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = "Shell", 
                        description = "Stores initial minerals needed for the crystal to grow until it can generate its own. Each shell is grown by the parent when a seed is created, contributing to the overall mineral cost of creating a seed." };
                case CrystalType.iron_bulk:
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = "Iron Bulk", 
                        description = "If this gene is fully constructed it will add 30 iron ore to the harvest value of the crystal." };
                case CrystalType.iron_facet:
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = "Iron Facet", 
                        description = "Once this gene is fully constructed, it will begin using 1 energy and 1 mineral each tick until it has consumed 1000 minerals. For each 10 minerals consumed this way 1 iron ore will be added to the harvest value of the crystal" };
                case CrystalType.gold_bulk:
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = "Gold Bulk", 
                        description = "If this gene is fully constructed it will add 25 gold ore to the harvest value of the crystal." };
                case CrystalType.gold_facet:
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = "Gold Facet", 
                        description = "Once this gene is fully constructed, it will begin using 1 energy and 1 mineral each tick until it has consumed 1000 minerals. For each 15 minerals consumed this way 1 gold ore will be added to the harvest value of the crystal" };
                case CrystalType.titanium_bulk:
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = "Titanium Bulk", 
                        description = "If this gene is fully constructed it will add 20 titanium ore to the harvest value of the crystal." };
                case CrystalType.titanium_facet:
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = "Titanium Facet", 
                        description = "Once this gene is fully constructed, it will begin using 1 energy and 1 mineral each tick until it has consumed 1000 minerals. For each 20 minerals consumed this way 1 titanium ore will be added to the harvest value of the crystal" };
                case CrystalType.rhodium_bulk:
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = "Rhodium Bulk", 
                        description = "If this gene is fully constructed it will add 15 rhodium ore to the harvest value of the crystal." };
                case CrystalType.rhodium_facet:
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = "Rhodium Facet", 
                        description = "Once this gene is fully constructed, it will begin using 1 energy and 1 mineral each tick until it has consumed 1000 minerals. For each 25 minerals consumed this way 1 rhodium ore will be added to the harvest value of the crystal" };
                case CrystalType.mitraxit_bulk:
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = "Mitraxit Bulk", 
                        description = "If this gene is fully constructed it will add 10 mitraxit ore to the harvest value of the crystal." };
                case CrystalType.mitraxit_facet:
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = "Mitraxit Facet", 
                        description = "Once this gene is fully constructed, it will begin using 1 energy and 1 mineral each tick until it has consumed 1000 minerals. For each 30 minerals consumed this way 1 mitraxit ore will be added to the harvest value of the crystal" };
                case CrystalType.flower:
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = "Flower", 
                        description = "Starts construction of a seed consuming up to 8 energy and 8 minerals per tick until all batteries and shells inside of the seed are filled. Once constructed, the seed will attempt to create a new crystal nearby." };
                case CrystalType.branch:
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = "Branch", 
                        description = "Instructs a crystal to form a branch and execute a new set of genes. WARNING: a branch will only grow and perform ticks if it is smaller than the parent branch. You may place a 2x2 inside of a 3x3 inside of a 5x5 and all will work normally, but a 3x3 inside of another 3x3 will be inert." };
                case CrystalType.growth:
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = "Growth", 
                        description = "Uses energy to convert up to 4 minerals per tick into the construction of nearby crystal genes at a rate of 4 energy used for every 1 mineral converted. First grows the crystals immediately adjacent, and then randomly grows tiles in the same branch. Can construct inside other branches at half output." };
                case CrystalType.root:
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = "Root",
                        description = "Generates 1 mineral per tick. Only works on the bottom row of the branch." };
                case CrystalType.active_root:
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = "Active Root",
                        description = "Consumes 1 energy per tick to generate 2 minerals per tick. Only works on the bottom row of the branch." };
                case CrystalType.resonator:
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = "Resonator core",
                        description = "If sufficient energy is available, the resonator core will consume 8 energy and convert it into 1 mineral" };
                case CrystalType.lense:
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = "Lense",
                        description = "Generates 1 energy per tick for every adjacent collector." };
                default:
                    // Any type without its own case shows its enum name with placeholder
                    // description text.
                    return new ToolTip() { botLeftText = "Crystal Gene", tip = crystalType.ToString(), description = "Description needed." };
            }
        }

        /// <summary>
        /// Assigns icon and cost from crystalType; every constructor calls it after crystalType is
        /// set, because both values depend on it.
        /// </summary>
        void setup()
        {
            iconArtSource = new Rectangle(448, 0, 64, 64);
            switch (crystalType)
            {
                case CrystalType.collector:
                    iconArtSource = new Rectangle(320, 256, 64, 64);
                    cost = 32;
                    break;
                case CrystalType.battery:
                    iconArtSource = new Rectangle(640, 256, 64, 64);
                    // Battery and shell cost nothing and start active, so they count as built from
                    // creation.
                    cost = 0;
                    active = true;
                    break;
                case CrystalType.shell:
                    iconArtSource = new Rectangle(640, 256, 64, 64);
                    cost = 0;
                    active = true;
                    break;
                case CrystalType.iron_facet:
                    iconArtSource = new Rectangle(512, 256, 64, 64);
                    cost = 8;
                    break;
                case CrystalType.iron_bulk:
                    iconArtSource = new Rectangle(192, 256, 64, 64);
                    cost = 320;
                    break;
                case CrystalType.gold_facet:
                    iconArtSource = new Rectangle(512, 256, 64, 64);
                    cost = 8;
                    break;
                case CrystalType.gold_bulk:
                    iconArtSource = new Rectangle(192, 256, 64, 64);
                    cost = 320;
                    break;
                case CrystalType.titanium_facet:
                    iconArtSource = new Rectangle(512, 256, 64, 64);
                    cost = 8;
                    break;
                case CrystalType.titanium_bulk:
                    iconArtSource = new Rectangle(192, 256, 64, 64);
                    cost = 320;
                    break;
                case CrystalType.rhodium_facet:
                    iconArtSource = new Rectangle(512, 256, 64, 64);
                    cost = 8;
                    break;
                case CrystalType.rhodium_bulk:
                    iconArtSource = new Rectangle(192, 256, 64, 64);
                    cost = 320;
                    break;
                case CrystalType.mitraxit_facet:
                    iconArtSource = new Rectangle(512, 256, 64, 64);
                    cost = 8;
                    break;
                case CrystalType.mitraxit_bulk:
                    iconArtSource = new Rectangle(192, 256, 64, 64);
                    cost = 320;
                    break;
                case CrystalType.flower:
                    iconArtSource = new Rectangle(384, 256, 64, 64);
                    cost = 32;
                    break;
                case CrystalType.branch:
                    iconArtSource = new Rectangle(768, 192, 64, 64);
                    cost = 64;
                    break;
                case CrystalType.growth:
                    iconArtSource = new Rectangle(256, 256, 64, 64);
                    cost = 16;
                    break;
                case CrystalType.root:
                    iconArtSource = new Rectangle(576, 256, 64, 64);
                    cost = 16;
                    break;
                case CrystalType.resonator:
                    iconArtSource = new Rectangle(704, 256, 64, 64);
                    cost = 256;
                    break;
                case CrystalType.lense:
                    iconArtSource = new Rectangle(448, 256, 64, 64);
                    cost = 256;
                    break;
                // Catches stem, active_root and any other unlisted type, giving them cost 32 and a
                // shared icon.
                default:
                    iconArtSource = new Rectangle(448, 192, 64, 64);
                    cost = 32;
                    break;
            }
        }

        /// <summary>
        /// Returns 1 for every gene, whatever its type or progress.
        /// </summary>
        public virtual float getValue()
        {
            return 1;
        }
    }
    /// <summary>
    /// Log item identified only by lootId; its name and description are looked up in LOGBAG tables
    /// on creation and on load.
    /// </summary>
    public class LogEntry : InventoryItem
    {
        public uint lootId;
        public string name;
        public string description;
        public LogEntry(uint id)
        {
            lootId = id;
            // The id must be a valid key in both LOGBAG.names and LOGBAG.descriptions, or this
            // lookup fails.
            name = LOGBAG.names[id];
            description = LOGBAG.descriptions[id];
            type = InventoryItemType.log_entry;
            skillID = 10;
            iconArtSource = new Rectangle(512, 0, 64, 64);
            refineValue = 0;
        }

        /// <summary>
        /// Writes only the id; text is re-fetched from LOGBAG when the entry is read back.
        /// </summary>
        public void writeData(BinaryWriter w)
        {
            w.Write(lootId);
        }
        public LogEntry(BinaryReader r)
        {
            uint id = r.ReadUInt32();
            lootId = id;
            name = LOGBAG.names[id];
            description = LOGBAG.descriptions[id];
            type = InventoryItemType.log_entry;
            skillID = 10;
            iconArtSource = new Rectangle(512, 0, 64, 64);
        }
        protected override ToolTip getTip()
        {
            // Tooltip is built once and cached in _toolTip, so later changes to name or
            // description won't show.
            if (_toolTip == null)
            {
                _toolTip = new ToolTip();
                _toolTip.tip = name;
                _toolTip.description = description;
            }
            return _toolTip;
        }
    }

    
    public class LogEntryRev2:InventoryItem
    {
        public string file;
        public string name;
        public string description;
        /// <summary>
        /// Copies the source file into a Data folder under the working directory and returns an
        /// entry named after the file. For "notes/abc.txt" both file and name become "abc", and the
        /// copy goes to &lt;cwd&gt;/Data/LOGENGabc.tdb.
        /// </summary>
        public static LogEntryRev2 fromTextFile(string fileName, string desc)
        {
            string file = Path.GetFileNameWithoutExtension(fileName);

            string copy = Path.Combine(Directory.GetCurrentDirectory(), "Data", "LOGENG" + file + ".tdb");
            copy = Path.GetFullPath(copy);
            // An existing copy is never overwritten, and no alert is raised in that case.
            if (!File.Exists(copy))
            {
                // A failing copy, for example a missing source or Data folder, is only reported as
                // an alert; the entry is still returned.
                try
                {
                    File.Copy(Path.GetFullPath(fileName), copy);
                    SCREEN_MANAGER.alerts.Enqueue("binary exported to Data folder");
                }
                catch (Exception e)
                {
                    SCREEN_MANAGER.alerts.Enqueue(e.Message);
                }
            }

            return new LogEntryRev2(file, file, desc);
        }
        public LogEntryRev2(string fileName, string title, string desc)
        {
            file = fileName;
            name = title;
            description = desc;
            type = InventoryItemType.log_entry_2;
            skillID = 10;
            iconArtSource = new Rectangle(1728, 0, 64, 64);
            refineValue = 0;
        }

        /// <summary>
        /// Reads three strings, then discards one bool, mirroring writeData.
        /// </summary>
        public LogEntryRev2(BinaryReader r)
        {
            file = r.ReadString();
            name = r.ReadString();
            description = r.ReadString();
            type = InventoryItemType.log_entry_2;
            skillID = 10;
            iconArtSource = new Rectangle(1728, 0, 64, 64);
            r.ReadBoolean();
            refineValue = 0;
        }

        /// <summary>
        /// BinaryWriter writes length-prefixed strings and throws on null, so file, name and
        /// description must all be set before saving.
        /// </summary>
        public void writeData(BinaryWriter w)
        {
            w.Write(file);
            w.Write(name);
            w.Write(description);
            w.Write(false);
        }

        protected override ToolTip getTip()
        {
            if (_toolTip == null)
            {
                _toolTip = new ToolTip();
                _toolTip.tip = name;
                _toolTip.description = description;
            }
            // Same lazy caching as LogEntry: the first call fixes the tooltip text.
            return _toolTip;
        }
    }
    public class MovementModAura:InventoryItem
    {
        /// <summary>
        /// Time accumulated since the last buff was issued; reset to 0 on load and when a buff is
        /// issued.
        /// </summary>
        float timer;
        /// <summary>
        /// Period between new buffs, 10 for newly created items and read from the stream otherwise.
        /// </summary>
        float frequency;
        float mod;
        /// <summary>
        /// Most recent buff handed to the ship; update refreshes it and kills it when it is
        /// replaced.
        /// </summary>
        AccelBuffStatus currentEffect;
        
        public MovementModAura(float quality)
        {
            type = InventoryItemType.accel_enhancer;
            // Sale value has a floor of 900: quality 1.5 gives 900 + 1600 = 2500, and any quality
            // at or below 1 gives 900.
            refineValue = (uint)Math.Max(900,900+3200f*(quality - 1));
            isUtility = true;
            iconArtSource = new Rectangle(1536, 128, 64, 64);

            timer = 0;
            frequency = 10;
            // Quality 2 gives a multiplier of 1.2, shown as 120% in the tooltip.
            mod = 1.1f + 0.05f * quality;
            // Must run after refineValue and mod are set, because the tooltip shows both.
            setTip();
        }

        public MovementModAura(BinaryReader r)
        {
            type = InventoryItemType.accel_enhancer;
            isUtility = true;

            iconArtSource = new Rectangle(1536, 128, 64, 64);
            // Only version 60 is understood; any other tag reads nothing further and leaves
            // frequency, mod and refineValue at 0.
            uint version = r.ReadUInt32();
            if (version == 60)
            {
                readData1(r);
            }
            setTip();
        }
        void readData1(BinaryReader r)
        {
            // The timer is not stored, so a loaded aura starts a full period before its first
            // buff.
            timer = 0;
            frequency = r.ReadSingle();
            mod = r.ReadSingle();
            refineValue = r.ReadUInt32();
        }

        public void writeData(BinaryWriter w)
        {
            // Writes the version tag that the reading constructor checks, then the three values in
            // readData1's order.
            w.Write((uint)60);
            w.Write(frequency);
            w.Write(mod);
            w.Write(refineValue);
        }

        private void setTip()
        {
            toolTip = new ToolTip();
            toolTip.cost = SCREEN_MANAGER.formatCreditString(refineValue);
            toolTip.tip = "Acceleration Enhancer";
            toolTip.description = "Icreases your ships forward acceleration.";
            // The multiplier is shown as a percentage truncated toward zero by the int cast.
            toolTip.addStat("Multiplier", ((int)(mod * 100)).ToString() + "%", true);
        }

        public override void update(float elapsed, Crew source, int slot)
        {
            // Works only from slot 33 and only on a ship whose exact runtime type is not Station;
            // a subclass of Station passes this GetType test.
            if (slot == 33 && source.currentCosm != null && source.currentCosm.ship != null && source.currentCosm.ship.GetType() != typeof(Station))
            {
                if (currentEffect != null)
                {
                    // Sets refresh on the live buff on every qualifying update, before the timer
                    // check.
                    currentEffect.refresh = true;
                }
                timer += elapsed;
                // Once a period elapses, the old buff is marked kill and a new one with the
                // current mod is queued on the ship. With the default 10 and a fresh timer, the
                // first buff appears after 10 units of elapsed time.
                if (timer >= frequency)
                {
                    timer = 0f;
                    if (currentEffect != null)
                    {
                        currentEffect.kill = true;
                    }
                    currentEffect = new AccelBuffStatus(1, mod);
                    source.currentCosm.ship.newEffects.Enqueue(currentEffect);
                }
            }
        }
    }
}
