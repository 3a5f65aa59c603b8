/*
 * Builds, in one static pass, the lookup tables that LOOTBAG's loot and research code reads:
 * per-category research lists, a per-category icon value, tier milestone rewards, and lists of
 * loot delegates grouped by source. prepareTables only fills static fields of the partial LOOTBAG
 * class; it rolls nothing and grants nothing, and it stores method references for later calls.
 * Milestones are first collected into per-tier lists and then copied into tierRewards keyed by
 * progress value, so the lists and the dictionary describe the same rewards. The loot lists are
 * filled with repeated delegates, and several of them are then stored under LootTableType keys in
 * lootTables, which must already exist when this runs.
 */
using System.Collections.Generic;

namespace CoOpSpRpG
{
    public static partial class LOOTBAG
    {
        // Methods
        private static void prepareTables()
        {
            // Each field set here is replaced by a fresh object, so calling the method again
            // discards earlier contents rather than appending to them; lootTables is the
            // exception, being written into rather than created. researchCategories gets 37 slots,
            // valid indices 0 to 36, and the lines below give each slot its own empty list, so no
            // slot is null when ids are later added or Count is read.
            researchCategories = new List<uint>[37];
            // Each slot is a separate List instance; reusing one list for several slots would make
            // an id added to one category appear in all of them.
            researchCategories[0] = new List<uint>();
            researchCategories[1] = new List<uint>();
            researchCategories[2] = new List<uint>();
            researchCategories[3] = new List<uint>();
            researchCategories[4] = new List<uint>();
            researchCategories[5] = new List<uint>();
            researchCategories[6] = new List<uint>();
            researchCategories[7] = new List<uint>();
            researchCategories[8] = new List<uint>();
            researchCategories[9] = new List<uint>();
            researchCategories[10] = new List<uint>();
            researchCategories[11] = new List<uint>();
            researchCategories[12] = new List<uint>();
            researchCategories[13] = new List<uint>();
            researchCategories[14] = new List<uint>();
            researchCategories[15] = new List<uint>();
            researchCategories[16] = new List<uint>();
            researchCategories[17] = new List<uint>();
            researchCategories[18] = new List<uint>();
            researchCategories[19] = new List<uint>();
            researchCategories[20] = new List<uint>();
            researchCategories[21] = new List<uint>();
            researchCategories[22] = new List<uint>();
            researchCategories[23] = new List<uint>();
            researchCategories[24] = new List<uint>();
            researchCategories[25] = new List<uint>();
            researchCategories[26] = new List<uint>();
            researchCategories[27] = new List<uint>();
            researchCategories[28] = new List<uint>();
            researchCategories[29] = new List<uint>();
            researchCategories[30] = new List<uint>();
            researchCategories[31] = new List<uint>();
            researchCategories[32] = new List<uint>();
            researchCategories[33] = new List<uint>();
            researchCategories[34] = new List<uint>();
            researchCategories[35] = new List<uint>();
            researchCategories[36] = new List<uint>();
            // categoryIcons holds 0x1b = 27 entries, so its indices run 0 to 26, fewer than the 37
            // research category slots, and each entry is 0 or 1. A new int array already starts at
            // zero, so the explicit zero assignments below change no value but do spell out every
            // index in order.
            categoryIcons = new int[0x1b];
            categoryIcons[0] = 0;
            categoryIcons[1] = 0;
            // Fifteen indices hold 1 (2 to 5, 8, 9, 13 to 16 and 22 to 26) and the other twelve
            // hold 0; for example index 1 reads 0 while index 2 reads 1.
            categoryIcons[2] = 1;
            categoryIcons[3] = 1;
            categoryIcons[4] = 1;
            categoryIcons[5] = 1;
            categoryIcons[6] = 0;
            categoryIcons[7] = 0;
            categoryIcons[8] = 1;
            categoryIcons[9] = 1;
            categoryIcons[10] = 0;
            categoryIcons[11] = 0;
            categoryIcons[12] = 0;
            categoryIcons[13] = 1;
            categoryIcons[14] = 1;
            categoryIcons[15] = 1;
            // Hex and decimal indices are mixed from here on: 0x10 is 16, 0x13 is 19, and 0x1a is
            // 26, the last valid index.
            categoryIcons[0x10] = 1;
            categoryIcons[0x11] = 0;
            categoryIcons[0x12] = 0;
            categoryIcons[0x13] = 0;
            categoryIcons[20] = 0;
            categoryIcons[0x15] = 0;
            categoryIcons[0x16] = 1;
            categoryIcons[0x17] = 1;
            categoryIcons[0x18] = 1;
            categoryIcons[0x19] = 1;
            categoryIcons[0x1a] = 1;
            // tierRewards maps a tier number to a second dictionary from progress value to the
            // reward delegate for that value. tierRewardDescriptions has the same outer shape with
            // strings, but this method creates it empty and puts nothing into it.
            tierRewards = new Dictionary<int, Dictionary<int, researchRewardDelegate>>();
            tierRewardDescriptions = new Dictionary<int, Dictionary<int, string>>();
            // Each Milestone takes a progress value, a label and a delegate. Tier 1 has thresholds
            // at 5, 12 and tier1MaxProgress, and the last depends on that field's value, which is
            // set outside this method.
            tier1MileStones = new List<Milestone>();
            // The delegates are not invoked here; they are only stored, first in the milestone
            // list and then in tierRewards.
            tier1MileStones.Add(new Milestone(5, "Corridors", new researchRewardDelegate(LOOTBAG.t1unlockCorridors)));
            tier1MileStones.Add(new Milestone(12, "Structures", new researchRewardDelegate(LOOTBAG.t1unlockStructures)));
            tier1MileStones.Add(new Milestone(tier1MaxProgress, "Spinal weapon", new researchRewardDelegate(LOOTBAG.t1unlockOgre)));
            // Tier 2 uses four thresholds, 6, 10, 18 and tier2MaxProgress, each with its own
            // unlock method.
            tier2MileStones = new List<Milestone>();
            tier2MileStones.Add(new Milestone(6, "Corridors", new researchRewardDelegate(LOOTBAG.t2unlockCorridors)));
            tier2MileStones.Add(new Milestone(10, "Armor", new researchRewardDelegate(LOOTBAG.t2unlockArmor)));
            tier2MileStones.Add(new Milestone(18, "Structures", new researchRewardDelegate(LOOTBAG.t2unlockStructures)));
            tier2MileStones.Add(new Milestone(tier2MaxProgress, "Travel tech", new researchRewardDelegate(LOOTBAG.t2unlockHiggs2)));
            // Tier 3 has only two milestones, at 8 and 0x19 (25), and no max-progress entry,
            // unlike tiers 1 and 2.
            tier3MileStones = new List<Milestone>();
            tier3MileStones.Add(new Milestone(8, "Corridors", new researchRewardDelegate(LOOTBAG.t3unlockCorridors)));
            tier3MileStones.Add(new Milestone(0x19, "Structures", new researchRewardDelegate(LOOTBAG.t3unlockStructures)));
            // The inner dictionaries must exist before the loops below, because
            // tierRewards[1][...] first reads tierRewards[1], and reading a missing key would
            // throw KeyNotFoundException.
            tierRewards[1] = new Dictionary<int, researchRewardDelegate>();
            tierRewards[2] = new Dictionary<int, researchRewardDelegate>();
            tierRewards[3] = new Dictionary<int, researchRewardDelegate>();
            // Copies each milestone into its tier's dictionary, keyed by the milestone value.
            // Assignment through the indexer overwrites instead of throwing, so if two milestones
            // in one tier shared a value, only the one later in the list would be kept; for
            // example, if tier1MaxProgress equalled 12, the spinal weapon delegate would replace
            // the structures one.
            foreach (Milestone milestone in tier1MileStones)
            {
                // Only value and method are copied; the milestone's label stays in tier1MileStones
                // and never reaches tierRewards.
                tierRewards[1][milestone.value] = milestone.method;
            }
            foreach (Milestone milestone2 in tier2MileStones)
            {
                tierRewards[2][milestone2.value] = milestone2.method;
            }
            foreach (Milestone milestone3 in tier3MileStones)
            {
                tierRewards[3][milestone3.value] = milestone3.method;
            }
            // Every loot list starts empty. Each entry is a lootDelegate pointing at a LOOTBAG
            // method, so nothing is produced until a caller invokes one.
            pirateLoot = new List<lootDelegate>();
            pirateLoot2 = new List<lootDelegate>();
            pirateLoot3 = new List<lootDelegate>();
            civLoot = new List<lootDelegate>();
            stationLoot = new List<lootDelegate>();
            wussStationLoot = new List<lootDelegate>();
            sscLoot = new List<lootDelegate>();
            sscLoot2 = new List<lootDelegate>();
            // allResearch, phase1Research and phase1Ships each receive exactly one delegate below.
            allResearch = new List<lootDelegate>();
            phase1Research = new List<lootDelegate>();
            phase1Ships = new List<lootDelegate>();
            phase2Research = new List<lootDelegate>();
            crewItemShop = new List<lootDelegate>();
            crewItemShop0 = new List<lootDelegate>();
            crewItemShop1 = new List<lootDelegate>();
            derelictGuards0 = new List<lootDelegate>();
            phase2pirateResearch = new List<lootDelegate>();
            phase3pirateResearch = new List<lootDelegate>();
            phase8pirateResearch = new List<lootDelegate>();
            phase3pirateItems = new List<lootDelegate>();
            redStationLoot = new List<lootDelegate>();
            redFortLoot = new List<lootDelegate>();
            greenzoneEscortLoot = new List<lootDelegate>();
            greenzoneShipLoot = new List<lootDelegate>();
            greenzoneCapitalLoot = new List<lootDelegate>();
            // tier is a uint-to-int dictionary that this method creates empty and neither fills
            // nor reads.
            tier = new Dictionary<uint, int>();
            // A delegate added n times takes n indices and adds n to the list's Count, so repeated
            // Add lines give one outcome more room in a list than another.
            allResearch.Add(new lootDelegate(LOOTBAG.allResearchLoot));
            phase1Research.Add(new lootDelegate(LOOTBAG.phase1ResearchLoot));
            phase1Ships.Add(new lootDelegate(LOOTBAG.phase1ShipBP));
            // phase2Research holds three entries, one phase1ResearchLoot and two
            // phase2ResearchLoot, so two of its three indices point at the phase 2 method.
            phase2Research.Add(new lootDelegate(LOOTBAG.phase1ResearchLoot));
            phase2Research.Add(new lootDelegate(LOOTBAG.phase2ResearchLoot));
            phase2Research.Add(new lootDelegate(LOOTBAG.phase2ResearchLoot));
            // crewItemShop0 has four entries, two of which are the same 10 to 19 armor method;
            // crewItemShop1 below also has four but reaches up to quality 25.
            crewItemShop0.Add(new lootDelegate(LOOTBAG.quality10to20CrewGun));
            crewItemShop0.Add(new lootDelegate(LOOTBAG.quality10to13CrewGun));
            crewItemShop0.Add(new lootDelegate(LOOTBAG.quality10to19CrewArmor));
            crewItemShop0.Add(new lootDelegate(LOOTBAG.quality10to19CrewArmor));
            crewItemShop1.Add(new lootDelegate(LOOTBAG.quality10to20CrewGun));
            crewItemShop1.Add(new lootDelegate(LOOTBAG.quality20to25CrewGun));
            crewItemShop1.Add(new lootDelegate(LOOTBAG.quality10to20CrewArmor));
            crewItemShop1.Add(new lootDelegate(LOOTBAG.quality20to25CrewArmor));
            // phase3pirateItems mixes four crew gun and armor ranges with four aura methods, one
            // entry each, for eight in total.
            phase3pirateItems.Add(new lootDelegate(LOOTBAG.quality20to25CrewGun));
            phase3pirateItems.Add(new lootDelegate(LOOTBAG.quality15to29CrewGun));
            phase3pirateItems.Add(new lootDelegate(LOOTBAG.quality15to22CrewArmor));
            phase3pirateItems.Add(new lootDelegate(LOOTBAG.quality20to29CrewArmor));
            phase3pirateItems.Add(new lootDelegate(LOOTBAG.medQualityNanoAura));
            phase3pirateItems.Add(new lootDelegate(LOOTBAG.higherQualityNanoAura));
            phase3pirateItems.Add(new lootDelegate(LOOTBAG.wussBulletAura));
            phase3pirateItems.Add(new lootDelegate(LOOTBAG.wussDodgeAura));
            // Each of the three pirate research lists holds a single delegate, so a pick from any
            // of them always yields the same method.
            phase2pirateResearch.Add(new lootDelegate(LOOTBAG.phase2PirateResearchLoot));
            phase3pirateResearch.Add(new lootDelegate(LOOTBAG.phase3PirateResearchLoot));
            phase8pirateResearch.Add(new lootDelegate(LOOTBAG.phase8PirateResearchLoot));
            // redStationLoot gets 21 entries. tradeLoot is added 13 times here at indices 0 to 12,
            // so an index drawn evenly from 0 to 20 would land on tradeLoot 13 times in 21.
            redStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            redStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            redStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            redStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            redStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            redStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            redStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            redStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            redStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            redStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            redStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            redStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            redStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            // The eight different item methods after the tradeLoot run take indices 13 to 20, each
            // once, in the order listed.
            redStationLoot.Add(new lootDelegate(LOOTBAG.lowCrystal));
            redStationLoot.Add(new lootDelegate(LOOTBAG.wussDodgeAura));
            redStationLoot.Add(new lootDelegate(LOOTBAG.quality20to25CrewGun));
            redStationLoot.Add(new lootDelegate(LOOTBAG.quality15to29CrewGun));
            redStationLoot.Add(new lootDelegate(LOOTBAG.quality15to22CrewArmor));
            redStationLoot.Add(new lootDelegate(LOOTBAG.quality18to26CrewArmor));
            redStationLoot.Add(new lootDelegate(LOOTBAG.higherQualityNanoAura));
            redStationLoot.Add(new lootDelegate(LOOTBAG.wussBulletAura));
            // redFortLoot has 17 entries: one pirateKeepResearch, two lowCrystal, seven tradeLoot,
            // two quality15to29CrewGun and five other item methods with one entry each.
            redFortLoot.Add(new lootDelegate(LOOTBAG.pirateKeepResearch));
            redFortLoot.Add(new lootDelegate(LOOTBAG.lowCrystal));
            redFortLoot.Add(new lootDelegate(LOOTBAG.lowCrystal));
            redFortLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            redFortLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            redFortLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            redFortLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            redFortLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            redFortLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            redFortLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            redFortLoot.Add(new lootDelegate(LOOTBAG.medDodgeAura));
            redFortLoot.Add(new lootDelegate(LOOTBAG.quality15to29CrewGun));
            redFortLoot.Add(new lootDelegate(LOOTBAG.quality15to29CrewGun));
            redFortLoot.Add(new lootDelegate(LOOTBAG.quality18to26CrewArmor));
            redFortLoot.Add(new lootDelegate(LOOTBAG.quality20to29CrewArmor));
            redFortLoot.Add(new lootDelegate(LOOTBAG.doubleShotAura));
            redFortLoot.Add(new lootDelegate(LOOTBAG.accelAura));
            // derelictGuards0 holds only one gun delegate and one armor delegate, so it offers
            // exactly two outcomes.
            derelictGuards0.Add(new lootDelegate(LOOTBAG.quality10to20CrewGun));
            derelictGuards0.Add(new lootDelegate(LOOTBAG.quality10to19CrewArmor));
            // stationLoot totals 25 entries: six crew gun and armor delegates at indices 0 to 5,
            // two crewUpgrade, two lowCrystal, and fifteen tradeLoot from index 10 to 24.
            stationLoot.Add(new lootDelegate(LOOTBAG.quality10to13CrewGun));
            stationLoot.Add(new lootDelegate(LOOTBAG.quality10to13CrewGun));
            stationLoot.Add(new lootDelegate(LOOTBAG.quality10to13CrewGun));
            stationLoot.Add(new lootDelegate(LOOTBAG.quality10to13CrewArmor));
            stationLoot.Add(new lootDelegate(LOOTBAG.quality14to16CrewArmor));
            stationLoot.Add(new lootDelegate(LOOTBAG.quality14to16CrewArmor));
            stationLoot.Add(new lootDelegate(LOOTBAG.crewUpgrade));
            stationLoot.Add(new lootDelegate(LOOTBAG.crewUpgrade));
            stationLoot.Add(new lootDelegate(LOOTBAG.lowCrystal));
            stationLoot.Add(new lootDelegate(LOOTBAG.lowCrystal));
            stationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            stationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            stationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            stationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            stationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            stationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            stationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            stationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            stationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            stationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            stationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            stationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            stationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            stationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            stationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            // wussStationLoot has 22 entries; after one armor, one gun and one lowCrystal at
            // indices 0 to 2, the remaining 19 are all tradeLoot.
            wussStationLoot.Add(new lootDelegate(LOOTBAG.quality10to19CrewArmor));
            wussStationLoot.Add(new lootDelegate(LOOTBAG.quality10to19CrewGun));
            wussStationLoot.Add(new lootDelegate(LOOTBAG.lowCrystal));
            wussStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            wussStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            wussStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            wussStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            wussStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            wussStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            wussStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            wussStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            wussStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            wussStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            wussStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            wussStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            wussStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            wussStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            wussStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            wussStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            wussStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            wussStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            wussStationLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            // sscLoot has 11 entries, four of them tradeLoot, and contains wussSSCMod where
            // sscLoot2 uses lesswussSSCMod.
            sscLoot.Add(new lootDelegate(LOOTBAG.quality20to23CrewGun));
            sscLoot.Add(new lootDelegate(LOOTBAG.quality20to25CrewGun));
            sscLoot.Add(new lootDelegate(LOOTBAG.quality20to23CrewArmor));
            sscLoot.Add(new lootDelegate(LOOTBAG.quality20to25CrewArmor));
            // TierTwoDataCoreLoot appears once each in sscLoot, sscLoot2 and greenzoneEscortLoot,
            // three times in greenzoneShipLoot and four times in greenzoneCapitalLoot.
            sscLoot.Add(new lootDelegate(LOOTBAG.TierTwoDataCoreLoot));
            sscLoot.Add(new lootDelegate(LOOTBAG.wussSSCMod));
            sscLoot.Add(new lootDelegate(LOOTBAG.lowQualityNanoAura));
            sscLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            sscLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            sscLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            sscLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            // sscLoot2 has 15 entries. lesswussSSCMod fills four of them, and
            // TierTwoEnergyDataCoreLoot, which sscLoot lacks, fills the last two at indices 13 and
            // 14.
            sscLoot2.Add(new lootDelegate(LOOTBAG.quality20to25CrewGun));
            sscLoot2.Add(new lootDelegate(LOOTBAG.quality24to26CrewGun));
            sscLoot2.Add(new lootDelegate(LOOTBAG.quality24to26CrewArmor));
            sscLoot2.Add(new lootDelegate(LOOTBAG.quality20to29CrewArmor));
            sscLoot2.Add(new lootDelegate(LOOTBAG.TierTwoDataCoreLoot));
            sscLoot2.Add(new lootDelegate(LOOTBAG.lesswussSSCMod));
            sscLoot2.Add(new lootDelegate(LOOTBAG.lesswussSSCMod));
            sscLoot2.Add(new lootDelegate(LOOTBAG.lesswussSSCMod));
            sscLoot2.Add(new lootDelegate(LOOTBAG.lesswussSSCMod));
            sscLoot2.Add(new lootDelegate(LOOTBAG.medQualityNanoAura));
            sscLoot2.Add(new lootDelegate(LOOTBAG.tradeLoot));
            sscLoot2.Add(new lootDelegate(LOOTBAG.tradeLoot));
            sscLoot2.Add(new lootDelegate(LOOTBAG.tradeLoot));
            sscLoot2.Add(new lootDelegate(LOOTBAG.TierTwoEnergyDataCoreLoot));
            sscLoot2.Add(new lootDelegate(LOOTBAG.TierTwoEnergyDataCoreLoot));
            // pirateLoot has 12 entries, six of them tradeLoot, with wussPirateMod last at index
            // 11.
            pirateLoot.Add(new lootDelegate(LOOTBAG.quality10to19CrewGun));
            pirateLoot.Add(new lootDelegate(LOOTBAG.quality10to20CrewGun));
            pirateLoot.Add(new lootDelegate(LOOTBAG.quality10to19CrewArmor));
            pirateLoot.Add(new lootDelegate(LOOTBAG.quality10to20CrewArmor));
            pirateLoot.Add(new lootDelegate(LOOTBAG.lowQualityNanoAura));
            pirateLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            pirateLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            pirateLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            pirateLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            pirateLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            pirateLoot.Add(new lootDelegate(LOOTBAG.tradeLoot));
            pirateLoot.Add(new lootDelegate(LOOTBAG.wussPirateMod));
            // pirateLoot2 has 15 entries and uses lesswussPirateMod, wussBulletAura and quality 20
            // to 25 crew items that pirateLoot lacks; six of its entries are tradeLoot.
            pirateLoot2.Add(new lootDelegate(LOOTBAG.quality10to19CrewGun));
            pirateLoot2.Add(new lootDelegate(LOOTBAG.quality20to25CrewGun));
            pirateLoot2.Add(new lootDelegate(LOOTBAG.quality20to25CrewGun));
            pirateLoot2.Add(new lootDelegate(LOOTBAG.quality10to19CrewArmor));
            pirateLoot2.Add(new lootDelegate(LOOTBAG.quality10to19CrewArmor));
            pirateLoot2.Add(new lootDelegate(LOOTBAG.quality20to25CrewArmor));
            pirateLoot2.Add(new lootDelegate(LOOTBAG.lowQualityNanoAura));
            pirateLoot2.Add(new lootDelegate(LOOTBAG.lesswussPirateMod));
            pirateLoot2.Add(new lootDelegate(LOOTBAG.wussBulletAura));
            pirateLoot2.Add(new lootDelegate(LOOTBAG.tradeLoot));
            pirateLoot2.Add(new lootDelegate(LOOTBAG.tradeLoot));
            pirateLoot2.Add(new lootDelegate(LOOTBAG.tradeLoot));
            pirateLoot2.Add(new lootDelegate(LOOTBAG.tradeLoot));
            pirateLoot2.Add(new lootDelegate(LOOTBAG.tradeLoot));
            pirateLoot2.Add(new lootDelegate(LOOTBAG.tradeLoot));
            // pirateLoot3 holds only cutThroat, so any pick from it returns that one method.
            pirateLoot3.Add(new lootDelegate(LOOTBAG.cutThroat));
            // civLoot has 15 entries and no tradeLoot. assortedParts and exoticMatter take four
            // each, and lowChanceOfT1Mod takes three.
            civLoot.Add(new lootDelegate(LOOTBAG.quality10to15CrewGun));
            civLoot.Add(new lootDelegate(LOOTBAG.quality10to13CrewArmor));
            civLoot.Add(new lootDelegate(LOOTBAG.lowQualityNanoAura));
            civLoot.Add(new lootDelegate(LOOTBAG.lowTechBallisticTur));
            civLoot.Add(new lootDelegate(LOOTBAG.assortedParts));
            civLoot.Add(new lootDelegate(LOOTBAG.assortedParts));
            civLoot.Add(new lootDelegate(LOOTBAG.assortedParts));
            civLoot.Add(new lootDelegate(LOOTBAG.assortedParts));
            // lowChanceOfT1Mod occupies indices 8 to 10 of civLoot, between the assortedParts run
            // at 4 to 7 and the exoticMatter run at 11 to 14.
            civLoot.Add(new lootDelegate(LOOTBAG.lowChanceOfT1Mod));
            civLoot.Add(new lootDelegate(LOOTBAG.lowChanceOfT1Mod));
            civLoot.Add(new lootDelegate(LOOTBAG.lowChanceOfT1Mod));
            civLoot.Add(new lootDelegate(LOOTBAG.exoticMatter));
            civLoot.Add(new lootDelegate(LOOTBAG.exoticMatter));
            civLoot.Add(new lootDelegate(LOOTBAG.exoticMatter));
            civLoot.Add(new lootDelegate(LOOTBAG.exoticMatter));
            // greenzoneShipLoot gets its first two entries here and the rest after the escort
            // block. Each list keeps its own insertion order, so these two stay at indices 0 and
            // 1, and the list ends with 27 entries.
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.quality24to26CrewGun));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.quality24to26CrewArmor));
            // greenzoneEscortLoot has ten entries, and half of them are exoticMatter, at indices 2
            // to 6.
            greenzoneEscortLoot.Add(new lootDelegate(LOOTBAG.TierTwoDataCoreLoot));
            greenzoneEscortLoot.Add(new lootDelegate(LOOTBAG.denseExoticMatterFew));
            greenzoneEscortLoot.Add(new lootDelegate(LOOTBAG.exoticMatter));
            greenzoneEscortLoot.Add(new lootDelegate(LOOTBAG.exoticMatter));
            greenzoneEscortLoot.Add(new lootDelegate(LOOTBAG.exoticMatter));
            greenzoneEscortLoot.Add(new lootDelegate(LOOTBAG.exoticMatter));
            greenzoneEscortLoot.Add(new lootDelegate(LOOTBAG.exoticMatter));
            greenzoneEscortLoot.Add(new lootDelegate(LOOTBAG.betterTradeLoot));
            greenzoneEscortLoot.Add(new lootDelegate(LOOTBAG.betterTradeLoot));
            greenzoneEscortLoot.Add(new lootDelegate(LOOTBAG.artifact));
            // From here greenzoneShipLoot gains 25 more entries: five artifact, six
            // betterTradeLoot in two runs of three, three TierTwoDataCoreLoot, and
            // greenZoneCrewUpgrade as the last entry at index 26.
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.specialUtility));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.higherQualityNanoAura));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.quality27to29CrewGun));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.quality27to29CrewArmor));
            // TierTwoAndHalfResearchLoot appears only in greenzoneShipLoot among the lists built
            // here, and only once.
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.TierTwoAndHalfResearchLoot));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.TierTwoDataCoreLoot));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.TierTwoDataCoreLoot));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.TierTwoDataCoreLoot));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.denseExoticMatterMany));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.denseExoticMatterFew));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.denseExoticMatterFew));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.exoticMatter));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.exoticMatter));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.betterTradeLoot));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.betterTradeLoot));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.betterTradeLoot));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.artifact));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.artifact));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.artifact));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.artifact));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.artifact));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.betterTradeLoot));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.betterTradeLoot));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.betterTradeLoot));
            greenzoneShipLoot.Add(new lootDelegate(LOOTBAG.greenZoneCrewUpgrade));
            // greenzoneCapitalLoot has 34 entries. artifact is its largest share with nine,
            // followed by five TierTwoAndHalfDataCoreLoot, four each of TierTwoDataCoreLoot and
            // denseExoticMatterMany, and three greenZoneCrewUpgrade.
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.accelAura));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.specialUtility));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.higherQualityNanoAura));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.quality27to29CrewGun));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.quality27to29CrewGun));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.quality27to29CrewArmor));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.quality27to29CrewArmor));
            // TierTwoAndHalfDataCoreLoot appears in no other list in this method.
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.TierTwoAndHalfDataCoreLoot));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.TierTwoAndHalfDataCoreLoot));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.TierTwoAndHalfDataCoreLoot));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.TierTwoAndHalfDataCoreLoot));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.TierTwoAndHalfDataCoreLoot));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.TierTwoDataCoreLoot));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.TierTwoDataCoreLoot));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.TierTwoDataCoreLoot));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.TierTwoDataCoreLoot));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.denseExoticMatterMany));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.denseExoticMatterMany));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.denseExoticMatterMany));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.denseExoticMatterMany));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.exoticMatter));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.exoticMatter));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.artifact));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.artifact));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.artifact));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.artifact));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.artifact));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.artifact));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.artifact));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.artifact));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.artifact));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.greenZoneCrewUpgrade));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.greenZoneCrewUpgrade));
            greenzoneCapitalLoot.Add(new lootDelegate(LOOTBAG.greenZoneCrewUpgrade));
            // lootTables is not created in this method, so it has to be non-null before
            // prepareTables runs. Each line stores a reference to the list built above, not a
            // copy, so a later Add to civLoot is also seen through
            // lootTables[LootTableType.civilian_a], and assigning through the indexer replaces any
            // list already stored under that key.
            lootTables[LootTableType.civilian_a] = civLoot;
            lootTables[LootTableType.pirate_a] = pirateLoot;
            lootTables[LootTableType.pirate_b] = pirateLoot2;
            lootTables[LootTableType.pirate_c] = pirateLoot3;
            lootTables[LootTableType.ssc_a] = sscLoot;
            lootTables[LootTableType.ssc_b] = sscLoot2;
            lootTables[LootTableType.station_a] = stationLoot;
            // research_store maps to allResearch, whose single entry is allResearchLoot.
            lootTables[LootTableType.research_store] = allResearch;
            lootTables[LootTableType.item_store] = crewItemShop;
            lootTables[LootTableType.derelict_guard_a] = derelictGuards0;
            lootTables[LootTableType.greenzone_escort] = greenzoneEscortLoot;
            lootTables[LootTableType.greenzone_ship] = greenzoneShipLoot;
            lootTables[LootTableType.greenzone_capital] = greenzoneCapitalLoot;
        }
    }
}
