/*
 * Keeps static tables for each inventory item type: stack limits, sprite icon rectangles, base
 * values, skill ids, tooltips, tint colors and a set of resource types. It also holds the binary
 * format used to save and load inventory items. prepareItems must run before the tables are read;
 * until it does, every dictionary is empty and getStackSize returns 1 for every type. writeItem
 * emits a marker of 6, the item type, then a payload that depends on the type, and readItem reads
 * them back in the same order. copyItem pairs the two, writing an item to memory and reading it
 * back as a new object. Crafted goods get their value from a shared time-based formula inside
 * prepareItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;
using System.Reflection.Emit;
using static CoOpSpRpG.ArtifactItem;
using ProjectFrankenstein;
using System.Runtime.InteropServices;
namespace CoOpSpRpG
{
    /// <summary>
    /// Static registry with no instances; all state lives in the static collections below and is
    /// shared by every caller in the process.
    /// </summary>
    public static class ITEMBAG
    {
        /// <summary>
        /// Per-type maximum stack count; private, so reads go through getStackSize, which supplies
        /// the default for types that have no entry.
        /// </summary>
        static Dictionary<InventoryItemType, uint> stackSizes = new Dictionary<InventoryItemType, uint>();


        /// <summary>
        /// Source rectangle of each type's icon, in pixels. Every entry in prepareItems is 64 by
        /// 64; the x and y offsets pick the tile.
        /// </summary>
        public static Dictionary<InventoryItemType, Rectangle> defaultIcons = new Dictionary<InventoryItemType, Rectangle>();
        /// <summary>
        /// Base value of each type, filled by prepareItems. Crafted and ore entries come from the
        /// furnace-time formula; others are set directly.
        /// </summary>
        public static Dictionary<InventoryItemType, uint> defaultValues = new Dictionary<InventoryItemType, uint>();
        /// <summary>
        /// Skill id tied to a type. In the shown setup only crystal_spore gets an entry.
        /// </summary>
        public static Dictionary<InventoryItemType, uint> defaultSkills = new Dictionary<InventoryItemType, uint>();

        /// <summary>
        /// Tooltip shown for each type. prepareItems builds one ToolTip per entry and stores the
        /// reference, so later changes to that object still show up.
        /// </summary>
        public static Dictionary<InventoryItemType, ToolTip> defaultTip = new Dictionary<InventoryItemType, ToolTip>();


        /// <summary>
        /// Tint per type, declared alongside the other default tables.
        /// </summary>
        public static Dictionary<InventoryItemType, Color> defaultColor = new Dictionary<InventoryItemType, Color>();
        /// <summary>
        /// Types marked as resources by prepareItems: gold, iron, ithacit, titanium, rhodium and
        /// mitraxit ore. Being a HashSet, adding the same type twice has no effect.
        /// </summary>
        public static HashSet<InventoryItemType> isResource = new HashSet<InventoryItemType>();

        /// <summary>
        /// Returns the configured stack limit for a type, or 1 when the type has no entry.
        /// </summary>
        public static uint getStackSize(InventoryItemType type)
        {
            // ContainsKey is checked first because the dictionary indexer throws for a missing
            // key. Only types named in prepareItems are present.
            if (stackSizes.ContainsKey(type))
            {
                return stackSizes[type];
            }
            else
            {
                // Fallback for any unconfigured type, so such items never stack. For example, a
                // type with no stackSizes entry holds one per slot.
                return 1;
            }
        }


        /// <summary>
        /// Produces a new item by running the item through writeItem and then readItem. The result
        /// holds only what the type's write path records and its reading constructor restores.
        /// </summary>
        public static InventoryItem copyItem(InventoryItem item)
        {
            // The MemoryStream grows as writeItem appends the marker, type and payload.
            var mem = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(mem);
            // Writes the item in the same layout used for saving, so copyItem follows the same
            // per-type rules as that format.
            writeItem(item, writer);
            // Rewinds to the start of the stream. Without this the reader would begin at the end
            // and fail to read the marker.
            mem.Position = 0;

            // Any type-specific conversion in readItem also happens here. For example, copying a
            // log_entry item gives back a LogEntryRev2.
            return readItem(new BinaryReader(mem));

        }
        /// <summary>
        /// Reads one item in the layout written by writeItem: a uint marker, a uint type, then a
        /// payload whose shape depends on the type. Returns null when the marker is not 6.
        /// </summary>
        public static InventoryItem readItem(BinaryReader r)
        {
            // Stays null for types that have no case below. The check after the switch uses that
            // to pick the generic reader.
            InventoryItem item = null;

            // Only marker value 6 is accepted. For any other value the four bytes are still
            // consumed, nothing more is read and null is returned.
            if (r.ReadUInt32() == 6u)
            {
                // The type is stored as a uint and cast back to the enum. The cast accepts any
                // number, so an unknown value falls through to the generic branch below.
                InventoryItemType t = (InventoryItemType)r.ReadUInt32();
                switch (t)
                {
                    // Most cases hand the reader to the item's own constructor, which reads the
                    // payload that the item's writeData wrote.
                    case InventoryItemType.gun:
                        {
                            item = new Gun(r);
                            break;
                        }
                    case InventoryItemType.nano_aura:
                        {
                            item = new NanoAura(r);
                        }
                        break;

                    case InventoryItemType.beam_dist_aura:
                        {
                            item = new BeamEnergyDistributer(r);
                        }
                        break;


                    case InventoryItemType.data_chip:
                        {
                            item = new ResearchLoot(r);
                        }
                        break;
                    // Radio, Digger and WinnerTrophy are built without touching the reader. This
                    // matches writeItem, which writes no payload for these three types.
                    case InventoryItemType.hand_radio:
                        {
                            item = new Radio();
                        }
                        break;
                    case InventoryItemType.mining_laser:
                        {
                            item = new Digger();
                        }
                        break;
                    case InventoryItemType.armor:
                        {
                            item = new CrewArmor(r);
                        }
                        break;

                    case InventoryItemType.dodge_orb:
                        {
                            item = new EmergencyDisplacementOrb(r);
                        }
                        break;
                    case InventoryItemType.doubleshot_capacitor:
                        {
                            item = new DoubleShotCapacitor(r);
                        }
                        break;
                    case InventoryItemType.bullet_enhancer:
                        {
                            item = new BulletEnhancer(r);
                        }
                        break;
                    case InventoryItemType.repair_gun:
                        {
                            item = new RepairGun(r);
                        }
                        break;
                    // This branch always makes an Extinguisher with 1f and throws away the stored
                    // uint. writeItem has no case for this type, so its default writes stackSize,
                    // and that single uint is what gets skipped here.
                    case InventoryItemType.fire_extinguisher:
                        {
                            item = new Extinguisher(1f);
                            // The read value is discarded, but the read must still happen.
                            // Skipping it would leave the next item's marker misaligned in the
                            // stream.
                            r.ReadUInt32();
                        }
                        break;
                    case InventoryItemType.fire_extinguisher_2:
                        {
                            item = new Extinguisher(r);
                        }
                        break;
                    case InventoryItemType.vanity_shirt:
                        {
                            item = new Shirt(r);
                        }
                        break;
                    case InventoryItemType.data_core:
                        {
                            item = new DataCore(r);
                        }
                        break;
                    case InventoryItemType.junk_data:
                        {
                            item = new JunkData(r);
                        }
                        break;
                    case InventoryItemType.crystal_branch:
                        {
                            item = new CrystalBranch(r);
                        }
                        break;
                    case InventoryItemType.crystal_gene:
                        {
                            item = new CrystalGene(r);
                        }
                        break;
                    case InventoryItemType.accel_enhancer:
                        {
                            item = new MovementModAura(r);
                        }
                        break;
                    // The older log format is read with LogEntry and then turned into a
                    // LogEntryRev2. It uses LOGBAG.fnames indexed by the entry's lootId together
                    // with the old name and description, so loaded items always come back in the
                    // newer form.
                    case InventoryItemType.log_entry:
                        {
                            var old = new LogEntry(r);
                            // The lootId must be a valid index into LOGBAG.fnames for this
                            // conversion to succeed.
                            item = new LogEntryRev2(LOGBAG.fnames[old.lootId], old.name, old.description);
                            break;
                        }
                    case InventoryItemType.log_entry_2:
                        {
                            item = new LogEntryRev2(r);
                            break;

                        }
                    case InventoryItemType.ship_unlock:
                        {
                            item = new ShipUnlockDataItem(r);
                            break;
                        }
                    case InventoryItemType.consumable:
                        {
                            item = new Consumable(r);
                            break;
                        }
                    case InventoryItemType.tuning_kit:
                        {
                            item = new TuningKit(r);
                            break;
                        }
                    case InventoryItemType.pvp_tuning_kit:
                        {
                            item = new PVPTuneKit(r);
                            break;
                        }

                    case InventoryItemType.gauntlet_tuning_kit:
                        {
                            item = new GauntletTuningKit(r);
                            break;
                        }
                    // Artifact payloads go through the ArtifactItem constructor. prepareItems
                    // calls ArtifactItem.init before building any tables.
                    case InventoryItemType.artifact:
                        {
                            item = new ArtifactItem(r);
                            break;
                        }
                    case InventoryItemType.absorbspeed_orb:
                        {
                            item = new AbsorbShotSpeed(r);
                            break;
                        }
                    // As with radio and mining laser, no payload is read for a trophy.
                    case InventoryItemType.trophy:
                        {
                            item = new WinnerTrophy();
                            break;
                        }
                    case InventoryItemType.corpse:
                        {
                            item = new Corpse(r);
                            break;
                        }
                    case InventoryItemType.turret_drop:
                        {
                            item = new TurretDrop(r);
                            break;
                        }

                    case InventoryItemType.kali_aura:
                        {
                            item = new StealthAura(r);
                            break;
                        }
                }
                // Any type without a dedicated case becomes a plain InventoryItem. Its payload is
                // just the uint stack count that writeItem's default branch writes.
                if (item == null)
                {
                    item = new InventoryItem(t);
                    // The count is taken as stored and is not checked against getStackSize. For
                    // example, a saved pile of 40 dirt comes back with stackSize 40 even if the
                    // limit has changed.
                    item.stackSize = r.ReadUInt32();
                }
            }
            return item;
        }

        /// <summary>
        /// Writes an item in the layout readItem expects. The marker and type always come first,
        /// then a payload that depends on item.type. The cast in each case assumes the object's
        /// class matches its type field.
        /// </summary>
        public static void writeItem(InventoryItem item, BinaryWriter w)
        {
            // Version marker; readItem returns null for anything other than 6.
            w.Write(6u);
            // The type goes out as a uint so readItem can pick the matching constructor.
            w.Write((UInt32)item.type);

            // Each case must match the readItem case for the same type. If one side writes or
            // reads a different amount, every later item in the stream is misread.
            switch (item.type)
            {
                case InventoryItemType.gun:
                    {
                        ((Gun)(item)).writeData(w);
                        break;
                    }
                case InventoryItemType.data_chip:
                    {
                        ((ResearchLoot)(item)).writeData(w);
                        break;
                    }
                case InventoryItemType.nano_aura:
                    {
                        ((NanoAura)(item)).writeData(w);
                        break;
                    }
                case InventoryItemType.beam_dist_aura:
                    {
                        ((BeamEnergyDistributer)(item)).writeData(w);
                        break;
                    }
                case InventoryItemType.armor:
                    {
                        ((CrewArmor)(item)).writeData(w);
                        break;
                    }
                case InventoryItemType.dodge_orb:
                    {
                        ((EmergencyDisplacementOrb)(item)).writeData(w);
                        break;
                    }
                case InventoryItemType.doubleshot_capacitor:
                    {
                        ((DoubleShotCapacitor)(item)).writeData(w);
                        break;
                    }
                case InventoryItemType.bullet_enhancer:
                    {
                        ((BulletEnhancer)(item)).writeData(w);
                        break;
                    }
                case InventoryItemType.repair_gun:
                    {
                        ((RepairGun)(item)).writeData(w);
                        break;
                    }

                case InventoryItemType.fire_extinguisher_2:
                    {
                        ((Extinguisher)(item)).writeData(w);
                        break;
                    }
                case InventoryItemType.vanity_shirt:
                    {
                        ((Shirt)(item)).writeData(w);
                        break;
                    }
                case InventoryItemType.data_core:
                    {
                        ((DataCore)(item)).writeData(w);
                        break;
                    }
                case InventoryItemType.junk_data:
                    {
                        ((JunkData)(item)).writeData(w);
                        break;
                    }
                case InventoryItemType.crystal_branch:
                    {
                        ((CrystalBranch)(item)).writeData(w);
                        break;
                    }
                case InventoryItemType.crystal_gene:
                    {
                        ((CrystalGene)(item)).writeData(w);
                        break;
                    }
                case InventoryItemType.accel_enhancer:
                    {
                        ((MovementModAura)(item)).writeData(w);
                        break;
                    }
                // The older log type is still writable here, but readItem turns it into a
                // LogEntryRev2 on load.
                case InventoryItemType.log_entry:
                    {
                        ((LogEntry)(item)).writeData(w);
                        break;
                    }
                case InventoryItemType.log_entry_2:
                    {
                        ((LogEntryRev2)(item)).writeData(w);
                        break;
                    }
                case InventoryItemType.ship_unlock:
                    {
                        ((ShipUnlockDataItem)(item)).writeData(w);
                        break;
                    }
                case InventoryItemType.consumable:
                    {
                        ((Consumable)(item)).writeData(w);
                        break;
                    }
                case InventoryItemType.tuning_kit:
                    {
                        ((TuningKit)(item)).writeData(w);
                        break;
                    }
                case InventoryItemType.gauntlet_tuning_kit:
                    {
                        ((GauntletTuningKit)(item)).writeData(w);
                        break;
                    }
                case InventoryItemType.pvp_tuning_kit:
                    {
                        ((PVPTuneKit)(item)).writeData(w);
                        break;
                    }
                case InventoryItemType.artifact:
                    {
                        ((ArtifactItem)item).writeData(w);
                        break;
                    }
                case InventoryItemType.absorbspeed_orb:
                    {

                        ((AbsorbShotSpeed)item).writeData(w);
                        break;
                    }
                case InventoryItemType.corpse:
                    {
                        ((Corpse)item).writeData(w);
                        break;
                    }
                case InventoryItemType.turret_drop:
                    {
                        ((TurretDrop)item).writeData(w);
                        break;
                    }

                case InventoryItemType.kali_aura:
                    {
                        ((StealthAura)item).writeData(w);
                        break;
                    }
                // Types with no dedicated case, including fire_extinguisher and plain resources
                // such as ores and ingots, store only their stack count. readItem reads that uint
                // back in its generic branch or, for fire_extinguisher, reads and discards it.
                default:
                    {
                        w.Write(item.stackSize);
                        break;
                    }



                // These three types write nothing after the type field, and their readItem cases
                // read nothing. The label comes after default in the source, but C# matches these
                // labels first whatever their order.
                case InventoryItemType.mining_laser:
                case InventoryItemType.hand_radio:
                case InventoryItemType.trophy:
                    break;
            }
        }
        /// <summary>
        /// Fills the static tables for every configured type. It should run once at startup, before
        /// any lookup or tooltip display. Calling it again overwrites the dictionary entries and
        /// adds nothing new to isResource.
        /// </summary>
        public static void prepareItems()
        {
            // Artifact setup runs first, ahead of any table writes.
            ArtifactItem.init();

            // Gun and mining laser are set to 1 explicitly, which is the same result getStackSize
            // would give without an entry.
            stackSizes[InventoryItemType.gun] = 1;
            stackSizes[InventoryItemType.mining_laser] = 1;



            // Icons sit on a 64-pixel grid. The gun uses the top-left tile.
            defaultIcons[InventoryItemType.gun] = new Rectangle(0, 0, 64, 64);



            defaultIcons[InventoryItemType.dirt] = new Rectangle(64, 0, 64, 64);
            defaultValues[InventoryItemType.dirt] = 1;
            stackSizes[InventoryItemType.dirt] = 64;
        
            // One ToolTip variable is reused for each item in turn. A fresh object is created
            // before each entry, so stored tooltips never share state.
            var t = new ToolTip();
            t.tip = "Dirt";
            t.description = "This is dirt, also known as stuff you dug up that isn't very valuable. However matter is matter, and matter is also energy, so why not throw it into the furnace and move on with your life?";
            // The stat text is built from defaultValues at this moment, so each value must be set
            // before its addStat call. A later change to the value does not update the text.
            t.addStat("Refined Value", "" + defaultValues[InventoryItemType.dirt], true);
            defaultTip[InventoryItemType.dirt] = t;

            defaultIcons[InventoryItemType.lead_ore] = new Rectangle(320, 0, 64, 64);
            defaultValues[InventoryItemType.lead_ore] = 20;
            stackSizes[InventoryItemType.lead_ore] = 8;
            t = new ToolTip();
            t.tip = "Lead Ore";
            t.description = "Lead ore is boring, but heavy. Heavy matter is good matter. It also converts easily into gold which is useful in ship construction.";
            t.addStat("Refined Value", "" + defaultValues[InventoryItemType.lead_ore], true);
            defaultTip[InventoryItemType.lead_ore] = t;



            // This tooltip gets no stat line, and its value is set after the tooltip is stored.
            t = new ToolTip();
            t.tip = "Neutralino shard";
            t.description = "It was once believed that these rocks were needed in order to grow crystals. However in modern crystal farms crystals are found to easily grow on dirt leading many to believe that we exist in a strange alternate universe where neutralino shards have never had any value at all.";
            defaultTip[InventoryItemType.neutralino_shard] = t;

            defaultValues[InventoryItemType.neutralino_shard] = 5;
            stackSizes[InventoryItemType.neutralino_shard] = 8;



            defaultIcons[InventoryItemType.neutralino_shard] = new Rectangle(384, 0, 64, 64);


            t = new ToolTip();
            t.tip = "Crystal spore";
            t.description = "An inert shard of a once living crystaline life form. With some fancy genetic engineering it could be brought back to life. Use this on some dirt to plant a crystal with your currently configured genome.";
            defaultTip[InventoryItemType.crystal_spore] = t;
            defaultValues[InventoryItemType.crystal_spore] = 100;
            stackSizes[InventoryItemType.crystal_spore] = 8;
            defaultIcons[InventoryItemType.crystal_spore] = new Rectangle(0, 192, 64, 64);
            // Only spores have a skill entry in this setup.
            defaultSkills[InventoryItemType.crystal_spore] = 9; // biologist




            defaultIcons[InventoryItemType.crystal_shard] = new Rectangle(64, 192, 64, 64);
            defaultValues[InventoryItemType.crystal_shard] = 1;
            // At 1000 per slot this is the largest stack limit set here apart from grey goo's 999.
            stackSizes[InventoryItemType.crystal_shard] = 1000;
            t = new ToolTip();
            t.tip = "Crystal Shard";
            t.description = "A shard of crystal matter. This currency may be relevant in the future when the lazy good for nothing developers add that content to the game.";
            t.addStat("Refined Value", "" + defaultValues[InventoryItemType.crystal_shard], true);
            defaultTip[InventoryItemType.crystal_shard] = t;



            // Data chips are held to 1 per slot; readItem and writeItem give them their own
            // ResearchLoot payload.
            stackSizes[InventoryItemType.data_chip] = 1;

            t = new ToolTip();
            t.tip = "Exotic matter";
            t.description = "This energy dense byproduct of reactor field collapse is so valuable that most mainstream manufacturers subsidize insurance payouts with the stuff. On purchasing a reactor, users agree to return the matter apon detonation of their drive. In practice however, both returns and claims are rare on account of fraud and the user-death invalidation clause.";
            // The tooltip is stored before its stat is added. Because the dictionary holds the
            // same object, the Value line still appears when it is shown.
            defaultTip[InventoryItemType.exotic_matter] = t;
            defaultValues[InventoryItemType.exotic_matter] = 300;
            t.addStat("Value", "" + defaultValues[InventoryItemType.exotic_matter], true);
            stackSizes[InventoryItemType.exotic_matter] = 128;
            defaultIcons[InventoryItemType.exotic_matter] = new Rectangle(1344, 0, 64, 64);

            t = new ToolTip();
            t.tip = "Dense Exotic matter";
            t.description = "Press right click to use.";
            defaultTip[InventoryItemType.dense_exotic_matter] = t;
            defaultValues[InventoryItemType.dense_exotic_matter] = 2000;
            t.addStat("Value", "" + defaultValues[InventoryItemType.dense_exotic_matter], true);
            stackSizes[InventoryItemType.dense_exotic_matter] = 128;
            defaultIcons[InventoryItemType.dense_exotic_matter] = new Rectangle(1344, 64, 64, 64);

            t = new ToolTip();
            t.tip = "Core node";
            t.description = "A currency which allows unlocking module research.";
            defaultTip[InventoryItemType.core_node] = t;
            // Core node has a value of 0, and its stat line shows that 0.
            defaultValues[InventoryItemType.core_node] = 0;
            t.addStat("Value", "" + defaultValues[InventoryItemType.core_node], true);
            stackSizes[InventoryItemType.core_node] = 8;
            defaultIcons[InventoryItemType.core_node] = new Rectangle(1984, 0, 64, 64);

            t = new ToolTip();
            t.tip = "Biomass";
            t.description = "This is a big pile of flesh that may or may not contain parts of clothing. For some reason this increases your station's capacity to produce space ships. The hope when writing this was that you would never read it so we wouldn't need to explain further.";
            defaultTip[InventoryItemType.biomass] = t;
            defaultValues[InventoryItemType.biomass] = 1;
            t.addStat("Value", "" + defaultValues[InventoryItemType.biomass], true);
            stackSizes[InventoryItemType.biomass] = 512;
            // Biomass uses the same icon rectangle as exotic matter and grey goo.
            defaultIcons[InventoryItemType.biomass] = new Rectangle(1344, 0, 64, 64);

            // The shared constants below drive every crafted and ore value that follows. The value
            // formula is (uint)((iron time × minRVal + silicon time × reqTime) × reqPtime), plus
            // minRtime.
            float minRtime = 10f; //minimum required seconds for furnace per item
            // Multiplier applied to the whole time-weighted sum before the fixed minRtime is
            // added.
            float reqPtime = 4f;
            float reqTime = 3f; //NOTE: This is seconds per unit
            float minRVal = 2; //minimal resource value per item
            float inEff = 4; //input stacks used to output 1 product stack

            // prodT holds the type currently being set up, so each block writes its dictionary
            // entries under one variable.
            var prodT = InventoryItemType.snacks;
            defaultIcons[prodT] = new Rectangle(1920, 0, 64, 64);
            // Snacks use only the minRVal term. 2 × 4 = 8, cast to uint, and then 10 is added,
            // giving a value of 18.
            defaultValues[prodT] = (uint)(minRVal * reqPtime);
            defaultValues[prodT] += (uint)minRtime;
            // inEff times 4 gives a stack limit of 16. Other goods use inEff times 1, 2, 4 or 8.
            stackSizes[prodT] = (uint)inEff * 4;

            t = new ToolTip();
            t.tip = "Snacks";
            t.description = "Delicious Human Chow. Made for Humans, not from Humans.";
            t.addStat("Market Value", "" + defaultValues[InventoryItemType.snacks], true);
            defaultTip[InventoryItemType.snacks] = t;

            prodT = InventoryItemType.assorted_parts;
            t = new ToolTip();
            t.tip = "Assorted parts";
            t.description = "These are assorted parts and metal things meant to replace failing components in a space station as well as for use constructing new stuff.";
            defaultTip[prodT] = t;

            // Per-item times for the two formula terms. Each block resets them, because their
            // values carry over from the previous item.
            float reqTimeIron = 3.2f; //NOTE: This is seconds per unit
            float reqTimeSilicon = 3f; //NOTE: This is seconds per unit

            // Worked example: (3.2 × 2 + 3 × 3) × 4 = 61.6. The uint cast truncates this to 61,
            // and the next line adds 10 for a value of 71.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal + reqTimeSilicon * reqTime) * reqPtime);
            defaultValues[prodT] += (uint)minRtime;
            
            // Some stat lines prefix the value with "$" while others show the bare number; this
            // affects only the displayed text.
            t.addStat("Value", "$" + defaultValues[prodT], true);

            stackSizes[prodT] = (uint)inEff * 2;
            defaultIcons[prodT] = new Rectangle(1856, 0, 64, 64);

            defaultIcons[InventoryItemType.troilite_ore] = new Rectangle(384, 128, 64, 64);

            // Ore blocks set only reqTimeIron and use the one-term form of the formula, so the
            // leftover reqTimeSilicon does not affect them.
            reqTimeIron = 3f; //NOTE: This is seconds per unit

            // Troilite: 3 × 2 × 4 = 24, plus 10, for a value of 34. Its stack limit is inEff,
            // which is 4.
            defaultValues[InventoryItemType.troilite_ore] = (uint)((reqTimeIron * minRVal) * reqPtime);
            defaultValues[InventoryItemType.troilite_ore] += (uint)minRtime;
            stackSizes[InventoryItemType.troilite_ore] = (uint)inEff;
            t = new ToolTip();
            t.tip = "Troilite ore";
            t.description = "Troilite is a rare iron sulfide mineral which can be smelted to yeild iron ingots.";
            t.addStat("Market Value", "" + defaultValues[InventoryItemType.troilite_ore], true);
            defaultTip[InventoryItemType.troilite_ore] = t;



            // Both times are reset here. Iron ingots use the two-term formula, which would
            // otherwise pick up the 3f silicon time left from assorted parts.
            reqTimeIron = 3f; //NOTE: This is seconds per unit
            reqTimeSilicon = 1f; //NOTE: This is seconds per unit


            prodT = InventoryItemType.iron_ingots;
            defaultIcons[prodT] = new Rectangle(192, 64, 64, 64);
            // Iron ingots: (3 × 2 + 1 × 3) × 4 = 36, plus 10, for a value of 46. The stack limit
            // is 8.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal + reqTimeSilicon * reqTime) * reqPtime);
            defaultValues[prodT] += (uint)minRtime;

            stackSizes[prodT] = (uint)inEff * 2;

            t = new ToolTip();
            t.tip = "Iron Ingot";
            t.description = "Iron in its pure form ready for use in various industrial applications.";
            t.addStat("Market Value", "" + defaultValues[InventoryItemType.iron_ingots], true);
            defaultTip[prodT] = t;

            prodT = InventoryItemType.gold_ore;
            t = new ToolTip();
            t.tip = "Gold ore";
            t.description = "Ore rich in gold deposits, usable for crafting.";
            defaultTip[prodT] = t;

            reqTimeIron = 2f; //NOTE: This is seconds per unit

            // Gold ore: 2 × 2 × 4 = 16, plus 10, for a value of 26.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal) * reqPtime);
            defaultValues[prodT] += (uint)minRtime;
            // Gold ore is one of the types added to isResource. Those resource ores get a fixed
            // stack limit of 100 or 50 rather than a multiple of inEff.
            isResource.Add(prodT);
            // The tier icon is set on the same tooltip object already stored in defaultTip, so the
            // stored entry shows the change.
            t.tierIcontype = TierIcon.resource;

            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)100;
            defaultIcons[prodT] = new Rectangle(64, 320, 64, 64);

            prodT = InventoryItemType.iron_ore;
            t = new ToolTip();
            t.tip = "Iron ore";
            t.description = "Ore rich in iron deposits, usable for crafting.";
            defaultTip[prodT] = t;

            reqTimeIron = 1f; //NOTE: This is seconds per unit

            // Iron ore: 1 × 2 × 4 = 8, plus 10, for a value of 18.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal) * reqPtime);
            defaultValues[prodT] += (uint)minRtime;
            isResource.Add(prodT);
            t.tierIcontype = TierIcon.resource;

            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)100;
            defaultIcons[prodT] = new Rectangle(0, 320, 64, 64);


            prodT = InventoryItemType.ithacit_ore;
            t = new ToolTip();
            t.tip = "Itthacit Ore";
            t.description = "Ore rich in gold deposits.";
            defaultTip[prodT] = t;

            reqTimeIron = 5f; //NOTE: This is seconds per unit

            // Ithacit ore: 5 × 2 × 4 = 40, plus 10, for a value of 50. It is marked as a resource
            // but gets TierIcon.none and a stack limit of 50.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal) * reqPtime);
            defaultValues[prodT] += (uint)minRtime;
            isResource.Add(prodT);
            t.tierIcontype = TierIcon.none;

            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)50;
            defaultIcons[prodT] = new Rectangle(128, 320, 64, 64);

            prodT = InventoryItemType.titanium_ore;
            t = new ToolTip();
            t.tip = "Titanium Ore";
            t.description = "Ore rich in titanium deposits, usable for crafting.";
            defaultTip[prodT] = t;

            reqTimeIron = 3f; //NOTE: This is seconds per unit

            // Titanium ore: 3 × 2 × 4 = 24, plus 10, for a value of 34.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal) * reqPtime);
            defaultValues[prodT] += (uint)minRtime;
            isResource.Add(prodT);
            t.tierIcontype = TierIcon.resource;

            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)100;
            defaultIcons[prodT] = new Rectangle(256, 320, 64, 64);

            prodT = InventoryItemType.gold_wire;
            t = new ToolTip();
            t.tip = "Gold wire";
            t.description = "Strands of gold wire ready for use in various industrial applications.";
            defaultTip[prodT] = t;

            reqTimeIron = 5f; //NOTE: This is seconds per unit
            reqTimeSilicon = 1f; //NOTE: This is seconds per unit


            // Gold wire: (5 × 2 + 1 × 3) × 4 = 52, plus 10, for a value of 62. The stack limit is
            // inEff × 4, which is 16.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal + reqTimeSilicon * reqTime) * reqPtime);

            defaultValues[prodT] += (uint)minRtime;
            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)inEff * 4;
            defaultIcons[prodT] = new Rectangle(128, 128, 64, 64);

            prodT = InventoryItemType.ilmenite_ore;
            t = new ToolTip();
            t.tip = "Ilmenite ore";
            t.description = "Ilmenite is the titanium-iron oxide mineral which can be smelted to yeild titanium Ingots.";
            defaultTip[prodT] = t;

            reqTimeIron = 4f; //NOTE: This is seconds per unit

            // Ilmenite: 4 × 2 × 4 = 32, plus 10, for a value of 42. Like the other non-resource
            // ores, it stacks to inEff, which is 4.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal) * reqPtime);
            defaultValues[prodT] += (uint)minRtime;
            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)inEff;
            defaultIcons[prodT] = new Rectangle(256, 128, 64, 64);


            prodT = InventoryItemType.titanium_ingots;
            t = new ToolTip();
            t.tip = "Titanium ingot";
            t.description = "Titanium in its refined form ready for use in various industrial applications.";
            defaultTip[prodT] = t;

            reqTimeIron = 4f; //NOTE: This is seconds per unit
            reqTimeSilicon = 1f; //NOTE: This is seconds per unit

            // Titanium ingots: (4 × 2 + 1 × 3) × 4 = 44, plus 10, for a value of 54.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal + reqTimeSilicon * reqTime) * reqPtime);

            defaultValues[prodT] += (uint)minRtime;
            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)inEff * 2;
            defaultIcons[prodT] = new Rectangle(128, 64, 64, 64);

            prodT = InventoryItemType.titanium_alloy;
            t = new ToolTip();
            t.tip = "Titanium alloy";
            t.description = "This alloy is lightweight, heat resistant, and has excellent structural properties.";
            defaultTip[prodT] = t;

            reqTimeIron = 5.6f; //NOTE: This is seconds per unit
            reqTimeSilicon = 2f; //NOTE: This is seconds per unit

            // Titanium alloy: (5.6 × 2 + 2 × 3) × 4 = 68.8. The cast truncates this to 68, so the
            // value is 78.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal + reqTimeSilicon * reqTime) * reqPtime);

            defaultValues[prodT] += (uint)minRtime;
            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)inEff * 2;
            defaultIcons[prodT] = new Rectangle(576, 128, 64, 64);

            prodT = InventoryItemType.cliftonite_ore;
            t = new ToolTip();
            t.tip = "Cliftonite ore";
            t.description = "A natural form of graphite that occurs as small octahedral inclusions in iron-containing meteorites.";
            defaultTip[prodT] = t;

            reqTimeIron = 2f; //NOTE: This is seconds per unit

            // Cliftonite: 2 × 2 × 4 = 16, plus 10, for a value of 26.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal) * reqPtime);

            defaultValues[prodT] += (uint)minRtime;
            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)inEff;
            defaultIcons[prodT] = new Rectangle(192, 128, 64, 64);

            prodT = InventoryItemType.silicate_ore;
            t = new ToolTip();
            t.tip = "Silicate ore";
            t.description = "Also know as rocks, these silicon rich materials are still very useful for various forms of space production.";
            defaultTip[prodT] = t;

            reqTimeIron = 1f; //NOTE: This is seconds per unit

            // Silicate: 1 × 2 × 4 = 8, plus 10, for a value of 18.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal) * reqPtime);

            defaultValues[prodT] += (uint)minRtime;
            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)inEff;
            defaultIcons[prodT] = new Rectangle(448, 124, 64, 64);

            prodT = InventoryItemType.silicon;
            t = new ToolTip();
            t.tip = "Silicon";
            t.description = "Refined silicate materials for use in various industrial applications.";
            defaultTip[prodT] = t;

            reqTimeIron = 1f; //NOTE: This is seconds per unit
            reqTimeSilicon = 1f; //NOTE: This is seconds per unit

            // Silicon: (1 × 2 + 1 × 3) × 4 = 20, plus 10, for a value of 30.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal + reqTimeSilicon * reqTime) * reqPtime);

            defaultValues[prodT] += (uint)minRtime;
            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)inEff * 2;
            defaultIcons[prodT] = new Rectangle(640, 128, 64, 64);

            prodT = InventoryItemType.graphite;
            t = new ToolTip();
            t.tip = "Graphite";
            t.description = "A refined, powder form, of pure elemental carbon.";
            defaultTip[prodT] = t;

            reqTimeIron = 2f; //NOTE: This is seconds per unit
            reqTimeSilicon = 1f; //NOTE: This is seconds per unit

            // Graphite: (2 × 2 + 1 × 3) × 4 = 28, plus 10, for a value of 38. The stack limit is
            // 16.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal + reqTimeSilicon * reqTime) * reqPtime);

            defaultValues[prodT] += (uint)minRtime;
            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)inEff * 4;
            defaultIcons[prodT] = new Rectangle(1920, 128, 64, 64);

            prodT = InventoryItemType.carbon_nanotubes;
            t = new ToolTip();
            t.tip = "Carbon nanotubes";
            t.description = "Microscopic carbon tubes, only a few atoms wide, with extreme tensile strength and low weight. Used in the creation of advanced materials and microscopic electronic components.";
            defaultTip[prodT] = t;

            reqTimeIron = 2f; //NOTE: This is seconds per unit
            reqTimeSilicon = 2f; //NOTE: This is seconds per unit

            // Carbon nanotubes and graphene sheets share the same times: (2 × 2 + 2 × 3) × 4 = 40,
            // plus 10, for a value of 50 each. Both stack to inEff × 8, which is 32.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal + reqTimeSilicon * reqTime) * reqPtime);

            defaultValues[prodT] += (uint)minRtime;
            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)inEff * 8;
            defaultIcons[prodT] = new Rectangle(256, 0, 64, 64);

            prodT = InventoryItemType.graphene_sheets;
            t = new ToolTip();
            t.tip = "Graphene sheets";
            t.description = "Carbon membranes. Their single atom thickness gives them special properties useful in the creation of advanced materials and microscopic electronic components.";
            defaultTip[prodT] = t;

            reqTimeIron = 2f; //NOTE: This is seconds per unit
            reqTimeSilicon = 2f; //NOTE: This is seconds per unit

            defaultValues[prodT] = (uint)((reqTimeIron * minRVal + reqTimeSilicon * reqTime) * reqPtime);

            defaultValues[prodT] += (uint)minRtime;
            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)inEff * 8;
            defaultIcons[prodT] = new Rectangle(128, 0, 64, 64);

            prodT = InventoryItemType.steel_ingots;
            t = new ToolTip();
            t.tip = "Steel ingots";
            t.description = "Steel still has some of the best strength characteristics and is very useful for space construction due to cost and availability.";
            defaultTip[prodT] = t;

            reqTimeIron = 4f; //NOTE: This is seconds per unit
            reqTimeSilicon = 2f; //NOTE: This is seconds per unit

            // Steel: (4 × 2 + 2 × 3) × 4 = 56, plus 10, for a value of 66.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal + reqTimeSilicon * reqTime) * reqPtime);

            defaultValues[prodT] += (uint)minRtime;
            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)inEff * 2;
            defaultIcons[prodT] = new Rectangle(64, 64, 64, 64);

            prodT = InventoryItemType.field_coils;
            t = new ToolTip();
            t.tip = "Field coils";
            t.description = "These are assorted field coils. They might be used to bend the fabric of space time allowing for the creation of infinite energy, or to heat up your coffee, depending on the specific application.";
            defaultTip[prodT] = t;

            reqTimeIron = 6.4f; //NOTE: This is seconds per unit
            reqTimeSilicon = 3f; //NOTE: This is seconds per unit 

            // Field coils: (6.4 × 2 + 3 × 3) × 4 = 87.2. This truncates to 87, so the value is 97.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal + reqTimeSilicon * reqTime) * reqPtime);

            defaultValues[prodT] += (uint)minRtime;
            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)inEff * 2;
            defaultIcons[prodT] = new Rectangle(1856, 64, 64, 64);

            prodT = InventoryItemType.electronic_components;
            t = new ToolTip();
            t.tip = "Electronic components";
            t.description = "Computer chips, system boards, connectors, sensors; this is just a big fun bag of those sorts of things.";
            defaultTip[prodT] = t;

            reqTimeIron = 4.8f; //NOTE: This is seconds per unit
            reqTimeSilicon = 3f; //NOTE: This is seconds per unit 

            // Electronic components and armor plating both compute (4.8 × 2 + 3 × 3) × 4 = 74.4.
            // This truncates to 74, giving a value of 84 each.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal + reqTimeSilicon * reqTime) * reqPtime);

            defaultValues[prodT] += (uint)minRtime;
            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)inEff * 4;
            defaultIcons[prodT] = new Rectangle(1856, 128, 64, 64);

            prodT = InventoryItemType.armor_plating;
            t = new ToolTip();
            t.tip = "Armor Plating";
            t.description = "Armor plates designed to protect against extremely high energy kinetic impacts.";
            defaultTip[prodT] = t;

            reqTimeIron = 4.8f; //NOTE: This is seconds per unit
            reqTimeSilicon = 3f; //NOTE: This is seconds per unit

            defaultValues[prodT] = (uint)((reqTimeIron * minRVal + reqTimeSilicon * reqTime) * reqPtime);

            defaultValues[prodT] += (uint)minRtime;
            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)inEff * 4;
            defaultIcons[prodT] = new Rectangle(1792, 0, 64, 64);

            prodT = InventoryItemType.thermal_plating;
            t = new ToolTip();
            t.tip = "Thermal Plating";
            t.description = "Advanced ceramic meta-material plates with excellent insulating properties designed to provide thermal shielding to the interiors of reactors, plasma conduits, and more.";
            defaultTip[prodT] = t;

            reqTimeIron = 2.4f; //NOTE: This is seconds per unit
            reqTimeSilicon = 3f; //NOTE: This is seconds per unit

            // Thermal plating: (2.4 × 2 + 3 × 3) × 4 = 55.2. This truncates to 55, so the value is
            // 65.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal + reqTimeSilicon * reqTime) * reqPtime);

            defaultValues[prodT] += (uint)minRtime;
            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)inEff * 4;
            defaultIcons[prodT] = new Rectangle(1792, 128, 64, 64);

            prodT = InventoryItemType.structural_components;
            t = new ToolTip();
            t.tip = "Structural components";
            t.description = "Various arrangements of steel and titanium designed to maximize structural support, minimize weight, and easily fit together into the various shapes needed for constructing ships or stations.";
            defaultTip[prodT] = t;

            reqTimeIron = 8f; //NOTE: This is seconds per unit
            reqTimeSilicon = 3f; //NOTE: This is seconds per unit

            // Structural components: (8 × 2 + 3 × 3) × 4 = 100, plus 10, for a value of 110. The
            // stack limit is inEff, which is 4.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal + reqTimeSilicon * reqTime) * reqPtime); 

            defaultValues[prodT] += (uint)minRtime;
            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)inEff;
            defaultIcons[prodT] = new Rectangle(1792, 64, 64, 64);

            prodT = InventoryItemType.consumer_goods;
            t = new ToolTip();
            t.tip = "Consumer goods";
            t.description = "Before space-shipping it was common to insure shipping crates against theft and damage. However, when interstellar shipping removed all forms of accountability, theft became an unmanageable problem and a new solution was needed. These days, molecular phase confinement is used to protect consumer goods by hiding their contents until they reach their final destinations, where they can be unpacked and stolen the old fashioned way by shoplifters.";
            defaultTip[prodT] = t;

            reqTimeIron = 8f; //NOTE: This is seconds per unit
            reqTimeSilicon = 5f; //NOTE: This is seconds per unit

            // Consumer goods: (8 × 2 + 5 × 3) × 4 = 124, plus 10, for a value of 134.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal + reqTimeSilicon * reqTime) * reqPtime);

            defaultValues[prodT] += (uint)minRtime;
            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)inEff;
            defaultIcons[prodT] = new Rectangle(1920, 64, 64, 64);

            prodT = InventoryItemType.grey_goo;
            t = new ToolTip();
            t.tip = "Grey goo";
            t.description = "Someone had the great idea that we could combine minerals and nano-particle construction material into a slurry with a batch of nano-construction bots. The result is a universal resource that can be used to construct or repair anything, though at a much higher cost than more traditional methods of construction and repair.";
            defaultTip[prodT] = t;

            reqTimeIron = 4f; //NOTE: This is seconds per unit
            reqTimeSilicon = 5f; //NOTE: This is seconds per unit

            // Grey goo: (4 × 2 + 5 × 3) × 4 = 92, plus 10, for a value of 102.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal + reqTimeSilicon * reqTime) * reqPtime);

            defaultValues[prodT] += (uint)minRtime;
            t.addStat("Value", "" + defaultValues[prodT], true);
            // Grey goo sets its stack limit to 999 directly rather than as a multiple of inEff.
            stackSizes[InventoryItemType.grey_goo] = (uint)999;
            defaultIcons[InventoryItemType.grey_goo] = new Rectangle(1344, 0, 64, 64);

            prodT = InventoryItemType.rhodium_ore;
            t = new ToolTip();
            t.tip = "Rhodium Ore";
            t.description = "Ore rich in rhodium deposits, usable for crafting.";
            defaultTip[prodT] = t;

            reqTimeIron = 4f; //NOTE: This is seconds per unit

            // Rhodium ore: 4 × 2 × 4 = 32, plus 10, for a value of 42. It is a resource with a
            // stack limit of 100.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal) * reqPtime);
            defaultValues[prodT] += (uint)minRtime;
            isResource.Add(prodT);
            t.tierIcontype = TierIcon.resource;

            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)100;
            defaultIcons[prodT] = new Rectangle(192, 320, 64, 64);

            prodT = InventoryItemType.mitraxit_ore;
            t = new ToolTip();
            t.tip = "Mitraxit Ore";
            t.description = "Ore rich in mitraxit deposits.";
            defaultTip[prodT] = t;

            reqTimeIron = 5f; //NOTE: This is seconds per unit
            reqTimeSilicon = 1f; //NOTE: This is seconds per unit

            // Unlike the other resource ores, mitraxit uses the two-term formula: (5 × 2 + 1 × 3)
            // × 4 = 52, plus 10, for a value of 62.
            defaultValues[prodT] = (uint)((reqTimeIron * minRVal + reqTimeSilicon * reqTime) * reqPtime);
            defaultValues[prodT] += (uint)minRtime;
            isResource.Add(prodT);
            t.tierIcontype = TierIcon.resource;

            t.addStat("Value", "$" + defaultValues[prodT], true);
            stackSizes[prodT] = (uint)50;
            // Last table entry. After this, any type not named in prepareItems still has no icon,
            // value or tooltip, and its stack limit defaults to 1.
            defaultIcons[prodT] = new Rectangle(320, 320, 64, 64);

        }
    }
}
