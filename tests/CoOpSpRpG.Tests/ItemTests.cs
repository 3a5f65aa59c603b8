/*
 * These tests save items with ITEMBAG.writeItem into a memory buffer and read them back with
 * readItem, and they check how Storage stacks, splits, removes and refines items. A static item
 * catalogue is filled once, under a lock, before any test runs, with rendering switched off while
 * it fills. Each test instance also turns rendering off and puts back the earlier value in
 * Dispose. The round-trip theory builds one item of each kind from a table of factories and
 * compares the types and the re-saved bytes. Other facts write raw streams to check how much
 * readItem consumes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CoOpSpRpG;
using Xunit;

namespace CoOpSpRpG.Tests
{
    /// <summary>
    /// Items through the program's own save code (ITEMBAG.writeItem/readItem) and the inventory
    /// rules of Storage.
    /// </summary>
    [Collection("Catalogue")]
    public class ItemTests : IDisposable
    {
        /// <summary>
        /// Set only after prepareItems returns, so if it throws, the next caller tries the whole
        /// fill again.
        /// </summary>
        static bool prepared;
        static readonly object preparing = new object();
        /// <summary>
        /// The value CONFIG.rendering had when this instance was built, put back by Dispose.
        /// </summary>
        readonly bool rendering;

        /// <summary>
        /// Fills the item catalogue as the loader does at the start, with rendering off since
        /// there are no fonts for the tooltips; of the research tables a chip needs only the costs
        /// its value comes from.
        /// </summary>
        internal static void prepareCatalogue()
        {
            // The lock makes the check and the fill happen once, even when callers run on
            // different threads.
            lock (preparing)
            {
                if (prepared)
                    return;
                // The old value is restored in finally, so an exception from prepareItems still
                // leaves rendering as it was.
                bool was = CONFIG.rendering;
                CONFIG.rendering = false;
                try
                {
                    ITEMBAG.prepareItems();
                    // Costs already loaded are kept; otherwise a single entry is added, for the
                    // chip id that the research chip factory below uses.
                    if (LOOTBAG.researchCosts == null)
                        LOOTBAG.researchCosts = new Dictionary<uint, uint> { { 100029, 2000 } };
                    prepared = true;
                }
                finally
                {
                    CONFIG.rendering = was;
                }
            }
        }

        // Items build their tooltips as a dedicated server does, with rendering off.
        public ItemTests()
        {
            // prepareCatalogue restores rendering itself, so the constructor switches it off again
            // for the test's own run.
            prepareCatalogue();
            rendering = CONFIG.rendering;
            CONFIG.rendering = false;
        }

        public void Dispose()
        {
            CONFIG.rendering = rendering;
        }

        static byte[] save(InventoryItem item)
        {
            MemoryStream mem = new MemoryStream();
            BinaryWriter w = new BinaryWriter(mem);
            // The writer is flushed before ToArray so that every written byte is in the buffer.
            ITEMBAG.writeItem(item, w);
            w.Flush();
            return mem.ToArray();
        }

        static InventoryItem load(byte[] data)
        {
            // Each load reads from the start of a fresh stream over the given bytes.
            return ITEMBAG.readItem(new BinaryReader(new MemoryStream(data)));
        }

        /// <summary>
        /// One item of each kind that ITEMBAG.writeItem saves in its own way.
        /// </summary>
        static readonly Dictionary<string, Func<InventoryItem>> kinds = new Dictionary<string, Func<InventoryItem>>
        {
            { "gun", () => new Gun(20f, GunSpawnFlags.none) },
            { "research chip", () => new ResearchLoot(100029) },
            { "nano aura", () => new NanoAura(6, 12) },
            { "armor", () => new CrewArmor(25, ArmorSpawnFlags.force_heavy | ArmorSpawnFlags.force_shields) },
            { "dodge orb", () => new EmergencyDisplacementOrb(4f) },
            { "double shot capacitor", () => new DoubleShotCapacitor(3f) },
            { "bullet enhancer", () => new BulletEnhancer(2) },
            { "repair gun", () => new RepairGun(5f) },
            { "extinguisher", () => new Extinguisher(3f) },
            { "shirt", () => new Shirt(vanityItemType.red_shirt) },
            { "data core", () => { DataCore core = new DataCore(4); core.junkChance = 0.2f; core.addCategory(7); core.addCategory(12); return core; } },
            { "crystal gene", () => new CrystalGene(CrystalType.iron_facet) },
            { "acceleration aura", () => new MovementModAura(2f) },
            { "consumable", () => new Consumable(ConsumableType.extinguish) },
            { "tuning kit", () => new TuningKit(5f, new Random(3)) },
            { "absorb orb", () => new AbsorbShotSpeed(2f) },
            { "corpse", () => { Corpse c = new Corpse("Vaal", "guid-1"); c.killers = new List<string> { "a", "b" }; return c; } },
            { "stealth aura", () => new StealthAura(5f, 3) },
            { "ore stack", () => { InventoryItem i = new InventoryItem(InventoryItemType.lead_ore); i.stackSize = 7; return i; } },
            { "mining laser", () => new Digger() },
            { "radio", () => new Radio() },
            { "trophy", () => new WinnerTrophy() },
            { "junk data", () => new JunkData(4) },
            { "crystal branch", () => new CrystalBranch(3) },
            { "log entry", () => new LogEntryRev2("log_7", "Captain's log", "All quiet.") },
            { "ship unlock", () => new ShipUnlockDataItem { top = "t", bot = "b", emit = "e", spec = "s", bump = "u", width = 3, height = 4 } },
            { "gauntlet kit", () => new GauntletTuningKit(5f, new Random(1)) },
            { "pvp kit", () => new PVPTuneKit(2, new Random(1)) },
            { "artifact", () => new ArtifactItem(12f) },
            { "beam distributer", () => {
                // No code makes one; it only comes from saved data.
                MemoryStream mem = new MemoryStream();
                // The record is laid out by hand in the order readItem expects: a leading tag, the
                // item type, the save revision, three floats and a uint. The object that readItem
                // builds from it becomes the sample.
                BinaryWriter w = new BinaryWriter(mem);
                w.Write(6u);
                w.Write((uint)InventoryItemType.beam_dist_aura);
                w.Write((uint)BinarySaveDataType.bdauradata_first_draft);
                w.Write(2f);
                w.Write(20f);
                w.Write(0.9f);
                w.Write(4100u);
                return load(mem.ToArray());
            } },
        };

        /// <summary>
        /// Yields one case per dictionary key, so each kind passes or fails under its own name.
        /// </summary>
        public static IEnumerable<object[]> SavedKinds()
        {
            foreach (string kind in kinds.Keys)
                yield return new object[] { kind };
        }

        [Theory]
        [MemberData(nameof(SavedKinds))]
        public void ItemComesBackFromSaveWithItsKindAndValues(string kind)
        {
            // The factory is called for each case, so no item instance is shared between cases.
            InventoryItem item = kinds[kind]();
            byte[] saved = save(item);
            InventoryItem back = load(saved);

            Assert.Equal(item.GetType(), back.GetType());
            Assert.Equal(item.type, back.type);
            // Saving the loaded item again gives the same bytes: every value written came back.
            Assert.Equal(saved, save(back));
        }

        [Fact]
        public void ATurretDropComesBackAsTheTurretItWasWithItsAffixes()
        {
            TurretDrop drop = new TurretDrop(TURRET_BAG.makeTurret(TurretType.sh_b_wrath));
            drop.turret.affixes = new List<TurretAffix> { TurretAffix.accurate, TurretAffix.loaded };

            // readItem returns the base type; the cast throws if the drop came back as anything
            // other than a TurretDrop.
            TurretDrop back = (TurretDrop)load(save(drop));

            Assert.Equal(TurretType.sh_b_wrath, back.turret.type);
            Assert.Equal(drop.turret.affixes, back.turret.affixes);
        }

        // An older fire extinguisher is saved with a stack size; reading must consume it,
        // or the item saved after it in the same stream is misread.
        [Fact]
        public void ItemAfterAnOlderExtinguisherInTheSameStreamComesBackAsWritten()
        {
            MemoryStream mem = new MemoryStream();
            BinaryWriter w = new BinaryWriter(mem);
            // A plain extinguisher of the older type is written first; the assertion below shows
            // that reading turns it into fire_extinguisher_2.
            ITEMBAG.writeItem(new InventoryItem(InventoryItemType.fire_extinguisher), w);
            ITEMBAG.writeItem(ore(7), w);
            w.Flush();
            mem.Position = 0;
            BinaryReader r = new BinaryReader(mem);

            Assert.Equal(InventoryItemType.fire_extinguisher_2, ITEMBAG.readItem(r).type);
            InventoryItem second = ITEMBAG.readItem(r);
            Assert.NotNull(second);
            Assert.Equal(InventoryItemType.lead_ore, second.type);
            Assert.Equal(7u, second.stackSize);
            // The position ending at the stream's length shows that both records were read in
            // full, with no bytes left over or overrun.
            Assert.Equal(mem.Length, mem.Position);
        }

        [Fact]
        public void ReadingSomethingThatIsNotAnItemGivesNullAndReadsOnlyItsTag()
        {
            MemoryStream mem = new MemoryStream();
            BinaryWriter w = new BinaryWriter(mem);
            // The leading uint is not an item tag, so readItem should stop after it and leave the
            // 123 unread.
            w.Write(5u);
            w.Write(123u);
            mem.Position = 0;
            BinaryReader r = new BinaryReader(mem);

            Assert.Null(ITEMBAG.readItem(r));
            // 4 is the size of the one uint tag that was consumed.
            Assert.Equal(4, mem.Position);
        }

        static InventoryItem ore(uint count)
        {
            InventoryItem i = new InventoryItem(InventoryItemType.lead_ore);
            i.stackSize = count;
            return i;
        }

        [Fact]
        public void AnAurasTooltipDescribesTheMultipliersItChanges()
        {
            // Each temp field is set to 1, a multiplier that changes nothing, so only tempSpeed at
            // 1.5 should appear in the tooltip.
            StatAura aura = new StatAura(0, 0);
            foreach (System.Reflection.FieldInfo f in typeof(StatAura).GetFields())
                if (f.Name.StartsWith("temp"))
                    f.SetValue(aura, 1f);
            aura.tempSpeed = 1.5f;

            Assert.Equal("Forward acceleration multiplier " + 1.5f + "\n", aura.toolTip.description);
        }

        [Fact]
        public void StacksFillUpBeforeANewSlotIsUsed()
        {
            // Lead ore stacks to 8.
            Storage s = new Storage(3, 3, 1);
            // Trace: the first 5 go into slot 0; the second 5 fill slot 0 up to 8, and the 2 left
            // over start slot 1.
            Assert.True(s.placeInFirstSlot(ore(5)));
            Assert.True(s.placeInFirstSlot(ore(5)));

            Assert.Equal(8u, s.seeItem(0).stackSize);
            Assert.Equal(2u, s.seeItem(1).stackSize);
            // Three stacks of 8 hold 24; with 10 already placed, 14 more fit.
            Assert.Equal(3 * 8 - 10, s.countSpaceForItem(InventoryItemType.lead_ore));
        }

        [Fact]
        public void PlacingOnAFullerStackKeepsTheRemainderWithTheCaller()
        {
            Storage s = new Storage(2, 2, 1);
            s.placeInSlot(ore(6), 0);
            InventoryItem more = ore(5);

            // 6 + 5 is 11, over the stack limit of 8, so the slot takes 2 and the call reports
            // false because not everything fit.
            Assert.False(s.placeInSlot(more, 0));
            Assert.Equal(8u, s.seeItem(0).stackSize);
            Assert.Equal(3u, more.stackSize);
        }

        [Fact]
        public void MovingTakesHalfOrOneAndLeavesTheRest()
        {
            Storage s = new Storage(2, 2, 1);
            s.placeInSlot(ore(7), 0);

            // Half of 7 rounds down to 3, leaving 4 in the slot; taking one more leaves 3.
            InventoryItem half = s.getHalfStack(0);
            InventoryItem one = s.getOneOf(0);

            Assert.Equal(3u, half.stackSize);
            Assert.Equal(1u, one.stackSize);
            Assert.Equal(InventoryItemType.lead_ore, one.type);
            Assert.Equal(3u, s.seeItem(0).stackSize);
        }

        [Fact]
        public void RemovingByTypeEmptiesStacksInOrderAndCountsWhatWentAway()
        {
            Storage s = new Storage(3, 3, 1);
            s.placeInSlot(ore(8), 0);
            s.placeInSlot(new Digger(), 1);
            s.placeInSlot(ore(4), 2);

            // 10 comes from slot 0's 8 and then 2 of slot 2's 4; the Digger in slot 1 is skipped
            // because it is another type.
            Assert.Equal(10, s.deleteByType(InventoryItemType.lead_ore, 10));
            Assert.Null(s.seeItem(0));
            Assert.Equal(2u, s.seeItem(2).stackSize);
            // Only 2 remain, so asking for 5 removes 2, and the return value is the count actually
            // removed.
            Assert.Equal(2, s.deleteByType(InventoryItemType.lead_ore, 5));
        }

        [Fact]
        public void RemovingLessThanTheFirstStackLeavesLaterStacksAlone()
        {
            Storage s = new Storage(2, 2, 1);
            s.placeInSlot(ore(8), 0);
            s.placeInSlot(ore(4), 1);

            // 3 fits inside the first stack's 8, so slot 1 keeps all 4.
            Assert.Equal(3, s.deleteByType(InventoryItemType.lead_ore, 3));
            Assert.Equal(5u, s.seeItem(0).stackSize);
            Assert.Equal(4u, s.seeItem(1).stackSize);
        }

        [Fact]
        public void ConsumingMoreThanIsHeldChangesNothing()
        {
            Storage s = new Storage(2, 2, 1);
            s.placeInSlot(ore(3), 0);

            // Asking for 4 when only 3 are held is refused as a whole; nothing is taken.
            Assert.False(s.consumeItemByType(InventoryItemType.lead_ore, 4));
            Assert.Equal(3u, s.seeItem(0).stackSize);
            Assert.True(s.consumeItemByType(InventoryItemType.lead_ore, 3));
            Assert.Null(s.seeItem(0));
        }

        [Fact]
        public void RefiningTakesOneUnitAtATimeForItsRefineValue()
        {
            Storage s = new Storage(2, 2, 1);
            // The ore goes in slot 1, not slot 0, so the test shows that destroyFirstItem looks
            // past an empty first slot.
            s.placeInSlot(ore(2), 1);
            // The expected value per unit comes from the catalogue's default for lead ore.
            uint value = ITEMBAG.defaultValues[InventoryItemType.lead_ore];

            Assert.Equal(value, s.destroyFirstItem());
            Assert.Equal(1u, s.seeItem(1).stackSize);
            Assert.Equal(value, s.destroyFirstItem());
            Assert.Null(s.seeItem(1));
            // Nothing left to refine is worth nothing.
            Assert.Equal(0u, s.destroyFirstItem());
        }

        [Fact]
        public void RemovingTheHeldItemTakesItOutOfTheBag()
        {
            SKILLBAG.prepareSkills();
            Crew crew = new Crew();
            crew.heldItem = new Digger();
            // The slot is read before removal so that it can be checked for emptiness afterwards.
            int slot = crew.heldSlot;

            // The item is removed through slot 32; the assertions check that this clears both
            // heldItem and the slot recorded in heldSlot.
            crew.removeItemAtSlot(32);

            Assert.Null(crew.heldItem);
            Assert.Null(crew.seeItem(slot));
        }
    }
}
