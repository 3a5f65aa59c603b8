/*
 * Holds the loot and unlock routines of LOOTBAG. Each loot routine takes a LootContainer, builds
 * one or more items, hands them to addLoot and returns an int that in most routines counts what it
 * added. RANDOM picks the item kind, tier, stack size or quality. Some routines first ask the
 * container what it already holds, through countItemByType or hasResearch, so repeated calls on
 * the same container stop adding once a cap is reached. The research routines read the shared
 * researchCategories lists at fixed indices, while the unlock routines queue one alert on
 * SCREEN_MANAGER.alerts and then call CHARACTER_DATA.unlockMod for fixed module ids.
 */
using System;
using System.Linq;

namespace CoOpSpRpG
{
    public static partial class LOOTBAG
    {
        /// <summary>
        /// Unlocks the T1 corridor modules in a fixed list and posts one alert; it returns nothing,
        /// unlike the loot routines.
        /// </summary>
        private static void t1unlockCorridors()
        {
            // The alert is queued before any module is unlocked. The eleven ids that follow run
            // without a gap from 400300 to 400310, each passed once, so adding a corridor to this
            // tier means adding its own unlockMod call here.
            SCREEN_MANAGER.alerts.Enqueue("T1 corridors unlocked");
            
            //level 1 - basic design
            CHARACTER_DATA.unlockMod(400300);
            //level 2 - storage
            CHARACTER_DATA.unlockMod(400301);
            //level 3 - reactor
            CHARACTER_DATA.unlockMod(400302);
            //level 5 - lab
            CHARACTER_DATA.unlockMod(400303);
            //level 5 - armory
            CHARACTER_DATA.unlockMod(400304);
            //level 6 - hybrid engineering bay
            CHARACTER_DATA.unlockMod(400305);
            //hybrid garage
            CHARACTER_DATA.unlockMod(400306);
            //level 9 - regeneration
            CHARACTER_DATA.unlockMod(400307);
            //bioreactor
            CHARACTER_DATA.unlockMod(400308);
            //level 12 - power plant
            CHARACTER_DATA.unlockMod(400309);
            //cargo bay
            CHARACTER_DATA.unlockMod(400310);
        }

        /// <summary>
        /// Each single-module unlock pairs one hard-coded alert text with one hard-coded id.
        /// Nothing ties the text to the id, so changing one does not change the other.
        /// </summary>
        private static void t1unlockOgre()
        {
            SCREEN_MANAGER.alerts.Enqueue("Ogre M-42 unlocked");
            CHARACTER_DATA.unlockMod(401041);
        }

        /// <summary>
        /// Id 401040 sits just below the Ogre's 401041, and both lie outside the 401000 to 401025
        /// range that t1unlockStructures walks, so neither is unlocked by that loop.
        /// </summary>
        private static void t2unlockHiggs2()
        {
            SCREEN_MANAGER.alerts.Enqueue("Higgs accumulator MK. II unlocked");
            CHARACTER_DATA.unlockMod(401040);
        }

        private static void t1unlockStructures()
        {
            SCREEN_MANAGER.alerts.Enqueue("T1 structures unlocked");
            // Unlocks every id from 401000 to 401025 inclusive, 26 modules.
            for (uint i = 401000; i <= 401025; i++)
            {
                CHARACTER_DATA.unlockMod(i);
            }
        }

        /// <summary>
        /// Unlocks 42 modules under one alert: 15 special corridors from 400600 to 400614, then
        /// 400616 on its own, so 400615 is not part of this set. After those come 24 hull corridors
        /// from 400200 to 400223 and the two ids 400480 and 400481.
        /// </summary>
        private static void t2unlockCorridors()
        {
            SCREEN_MANAGER.alerts.Enqueue("T2 corridors unlocked");
            //special corridors.
            for (uint i = 400600; i <= 400614; i++)
            {
                CHARACTER_DATA.unlockMod(i);
            }
            CHARACTER_DATA.unlockMod(400616);
            //hull corridors.
            for (uint i = 400200; i <= 400223; i++)
            {
                CHARACTER_DATA.unlockMod(i);
            }
            //T2 corridors
            CHARACTER_DATA.unlockMod(400480);
            CHARACTER_DATA.unlockMod(400481);
        }

        /// <summary>
        /// The four ids 401026 to 401029 carry on directly after 401025, the last id unlocked by
        /// t1unlockStructures.
        /// </summary>
        private static void t2unlockStructures()
        {
            SCREEN_MANAGER.alerts.Enqueue("T2 structures unlocked");
            //level 5 armory - cycler
            CHARACTER_DATA.unlockMod(401026);
            //engineering bay Mk II
            CHARACTER_DATA.unlockMod(401027);
            //garage Mk II
            CHARACTER_DATA.unlockMod(401028);
            //level 8 - UV_ARMORY
            CHARACTER_DATA.unlockMod(401029);
        }

        /// <summary>
        /// Unlocks one id, 401034, under an alert naming the whole T2 armour group.
        /// </summary>
        private static void t2unlockArmor()
        {
            SCREEN_MANAGER.alerts.Enqueue("T2 armor unlocked");
            //hardened corridor.
            CHARACTER_DATA.unlockMod(401034);
        }

        /// <summary>
        /// The body is empty, so calling it queues no alert and unlocks nothing.
        /// </summary>
        private static void t3unlockCorridors()
        {
        }

        /// <summary>
        /// The body is empty, like t3unlockCorridors, so calling it has no effect.
        /// </summary>
        private static void t3unlockStructures()
        {
        }
        

        /// <summary>
        /// Adds research 100029 on every call, with no hasResearch check, so calling it twice on
        /// one container adds two entries.
        /// </summary>
        private static int cutThroat(LootContainer data)
        {
            ResearchLoot r = new ResearchLoot(100029);
            data.addLoot(r);
            return 1;
        }

        private static int tier1ship(LootContainer data)
        {
            // One tier-4 core limited to category 7, with a 20% junk chance.
            DataCore d = new DataCore(4);
            d.junkChance = 0.2f;
            d.addCategory(7);
            data.addLoot(d);
            return 1;
        }

        /// <summary>
        /// Has the same shape as tier1ship but never sets junkChance, so the core keeps the value
        /// DataCore starts with. The same holds for the three SSC and pirate variants that follow,
        /// which differ only in category (19, 24, 20, 23).
        /// </summary>
        private static int wussPirateMod(LootContainer data)
        {
            DataCore d = new DataCore(4);
            d.addCategory(19);
            data.addLoot(d);
            return 1;
        }
        private static int lesswussPirateMod(LootContainer data)
        {
            DataCore d = new DataCore(4);
            d.addCategory(24);
            data.addLoot(d);
            return 1;
        }
        private static int wussSSCMod(LootContainer data)
        {
            DataCore d = new DataCore(4);
            d.addCategory(20);
            data.addLoot(d);
            return 1;
        }
        private static int lesswussSSCMod(LootContainer data)
        {
            // Only adds a core while the container holds fewer than two data cores, so repeated
            // calls stop at two; returns 0 when nothing was added.
            if(data.countItemByType(InventoryItemType.data_core) < 2){
                DataCore d2 = new DataCore(4);
                d2.addCategory(23);
                data.addLoot(d2);
                return 1;
            }
            return 0;
        }


        /// <summary>
        /// Adds research 400711 on every call, with no check for an entry already in the container.
        /// </summary>
        private static int shieldTech(LootContainer data)
        {
            ResearchLoot r = new ResearchLoot(400711);
            data.addLoot(r);
            return 1;
        }
        
        /// <summary>
        /// The low chance comes from the 40% junk rate spread across eight categories.
        /// </summary>
        private static int lowChanceOfT1Mod(LootContainer data)
        {
            DataCore d = new DataCore(4);
            d.junkChance = 0.4f;
            d.addCategory(0);
            d.addCategory(6);
            d.addCategory(7);
            d.addCategory(10);
            d.addCategory(11);
            d.addCategory(12);
            d.addCategory(17);
            d.addCategory(18);
            data.addLoot(d);
            return 1;
        }
        private static int lowChanceOfT2Mod(LootContainer data)
        {
            // Uses tier 5 with a 50% junk rate across eight categories.
            DataCore d = new DataCore(5);
            d.junkChance = 0.5f;
            d.addCategory(0);
            d.addCategory(2);
            d.addCategory(6);
            d.addCategory(8);
            d.addCategory(9);
            d.addCategory(13);
            d.addCategory(14);
            d.addCategory(18);
            data.addLoot(d);
            return 1;
        }
        /// <summary>
        /// The three tier1 routines build tier 1 cores with a 20% junk chance and one category
        /// each: 10 here, 7 for rooms and 11 for power. Category 7 is also the one tier1ship uses,
        /// but at tier 4.
        /// </summary>
        private static int tier1engine(LootContainer data)
        {
            DataCore d = new DataCore(1);
            d.junkChance = 0.2f;
            d.addCategory(10);
            data.addLoot(d);
            return 1;
        }
        
        private static int tier1rooms(LootContainer data)
        {
            DataCore d = new DataCore(1);
            d.junkChance = 0.2f;
            d.addCategory(7);
            data.addLoot(d);
            return 1;
        }
        private static int tier1power(LootContainer data)
        {
            DataCore d = new DataCore(1);
            d.junkChance = 0.2f;
            d.addCategory(11);
            data.addLoot(d);
            return 1;
        }


        /// <summary>
        /// Both categories, 12 and 18, also appear in the eight-category list of lowChanceOfT1Mod.
        /// Here they are spread over two categories instead of eight, with half the junk chance.
        /// </summary>
        private static int basicUtility(LootContainer data)
        {
            DataCore d = new DataCore(4);
            d.junkChance = 0.2f;
            d.addCategory(12);
            d.addCategory(18);
            data.addLoot(d);
            return 1;
        }
        /// <summary>
        /// This core has tier 1, a 20% junk chance and only category 1. medTechBallisticTur keeps
        /// the same tier and junk chance but draws from categories 4 and 5.
        /// </summary>
        private static int lowTechBallisticTur(LootContainer data)
        {
            DataCore d = new DataCore(1);
            d.junkChance = 0.2f;
            d.addCategory(1);
            data.addLoot(d);
            return 1;
        }
        private static int medTechBallisticTur(LootContainer data)
        {
            DataCore d = new DataCore(1);
            d.junkChance = 0.2f;
            d.addCategory(4);
            d.addCategory(5);
            data.addLoot(d);
            return 1;
        }
        /// <summary>
        /// This is the tier 2 turret core. Category 4 is shared with medTechBallisticTur, while 3
        /// and 15 appear only here.
        /// </summary>
        private static int tier2Turret(LootContainer data)
        {
            DataCore d = new DataCore(2);
            d.junkChance = 0.2f;
            d.addCategory(3);
            d.addCategory(4);
            d.addCategory(15);
            data.addLoot(d);
            return 1;
        }

        /// <summary>
        /// Returns 1 only when an item was actually added.
        /// </summary>
        private static int allResearchLoot(LootContainer data)
        {
            // Picks a category uniformly, so an empty category wastes the roll and returns 0
            // instead of retrying another.
            int i = RANDOM.Next(researchCategories.Length);
            // The index comes from researchCategories.Length, but the fixed-index routines below
            // go up to 32, so the array must hold at least 33 lists for them to work.
            if (researchCategories[i].Count > 0)
            {
                // j is drawn uniformly from the chosen list. An id listed twice in one category is
                // therefore twice as likely as its neighbours.
                int j = RANDOM.Next(researchCategories[i].Count);
                ResearchLoot l = new ResearchLoot(researchCategories[i][j]);
                data.addLoot(l);
                return 1;
            }
            return 0;
        }

        private static int phase1ShipBP(LootContainer data)
        {
            // Unlike allResearchLoot, this returns 1 even when the category list is empty and
            // nothing was added.
            int i = 17;
            if (researchCategories[i].Count > 0)
            {
                int j = RANDOM.Next(researchCategories[i].Count);
                ResearchLoot l = new ResearchLoot(researchCategories[i][j]);
                data.addLoot(l);
            }
            return 1;
        }
        /// <summary>
        /// This routine and the ones below follow phase1ShipBP with a different fixed index: 21
        /// here, then 22, 29, 25, 28 and 31. The index is not in phase order, so each one must be
        /// matched against researchCategories directly.
        /// </summary>
        private static int phase1ResearchLoot(LootContainer data)
        {
            int i = 21;
            if (researchCategories[i].Count > 0)
            {
                int j = RANDOM.Next(researchCategories[i].Count);
                ResearchLoot l = new ResearchLoot(researchCategories[i][j]);
                data.addLoot(l);
            }
            return 1;
        }
        private static int phase2ResearchLoot(LootContainer data)
        {
            int i = 22;
            if (researchCategories[i].Count > 0)
            {
                int j = RANDOM.Next(researchCategories[i].Count);
                ResearchLoot l = new ResearchLoot(researchCategories[i][j]);
                data.addLoot(l);
            }
            return 1;
        }
        /// <summary>
        /// Index 29 for phase 2 pirates, while phase 3 uses 25 and phase 8 uses 28.
        /// </summary>
        private static int phase2PirateResearchLoot(LootContainer data)
        {
            int i = 29;
            if (researchCategories[i].Count > 0)
            {
                int j = RANDOM.Next(researchCategories[i].Count);
                ResearchLoot l = new ResearchLoot(researchCategories[i][j]);
                data.addLoot(l);
            }
            return 1;
        }

        private static int phase3PirateResearchLoot(LootContainer data)
        {
            int i = 25;
            if (researchCategories[i].Count > 0)
            {
                int j = RANDOM.Next(researchCategories[i].Count);
                ResearchLoot l = new ResearchLoot(researchCategories[i][j]);
                data.addLoot(l);
            }
            return 1;
        }
        private static int phase8PirateResearchLoot(LootContainer data)
        {
            int i = 28;
            if (researchCategories[i].Count > 0)
            {
                int j = RANDOM.Next(researchCategories[i].Count);
                ResearchLoot l = new ResearchLoot(researchCategories[i][j]);
                data.addLoot(l);
            }
            // The fixed research is added only once per container, only during a running game, and
            // only if the character has not excluded it; the return value counts both items when
            // it is added.
            if (!data.hasResearch(300103) && PLAYER.currentGame != null && !CHARACTER_DATA.hasResearchExclusion(300103))
            {
                data.addLoot(new ResearchLoot(300103));
                return 2;
            }
            return 1;
        }

        /// <summary>
        /// These tier 2 cores leave junkChance unset and add one category each: 30 here and 32 in
        /// the energy variant. Index 32 is the highest this file reads.
        /// </summary>
        private static int TierTwoDataCoreLoot(LootContainer data)
        {
            int i = 30;
            DataCore d = new DataCore(2);
            d.addCategory(i);
            data.addLoot(d);
            return 1;
        }

        private static int TierTwoEnergyDataCoreLoot(LootContainer data)
        {
            int i = 32;
            DataCore d = new DataCore(2);
            d.addCategory(i);
            data.addLoot(d);
            return 1;
        }

        /// <summary>
        /// Tier 5 core from category 31; the research variant below draws from the same category
        /// index.
        /// </summary>
        private static int TierTwoAndHalfDataCoreLoot(LootContainer data)
        {
            int i = 31;
            DataCore d = new DataCore(5);
            d.addCategory(i);
            data.addLoot(d);
            return 1;
        }

        private static int TierTwoAndHalfResearchLoot(LootContainer data)
        {
            int i = 31;
            if (researchCategories[i].Count > 0)
            {
                int j = RANDOM.Next(researchCategories[i].Count);
                ResearchLoot l = new ResearchLoot(researchCategories[i][j]);
                data.addLoot(l);
            }
            return 1;
        }

        /// <summary>
        /// Overall odds: a spore comes up 10% of the time, the basic table 0.9 × 0.9 = 81%, and the
        /// tier 2 table 0.9 × 0.1 = 9%. A collector gene therefore drops about 81% × 4/16 ≈ 20% of
        /// the time and iron bulk about 40.5%.
        /// </summary>
        private static int lowCrystal(LootContainer data)
        {
            // About 10% of calls drop a spore; the rest fall through to the gene or tier 2 rolls
            // below.
            if (RANDOM.chance(0.1) == true)
            {
                //spores!

                data.addLoot(new InventoryItem(InventoryItemType.crystal_spore));
                return 1;
            }
            
            // Of the non-spore drops, 90% take the basic table and 10% the tier 2 table.
            if (RANDOM.chance(0.9))
            {
                // Of 16 rolls, 0 to 3 give collector (4/16), 4 to 7 one each of flower, root,
                // growth and lense, and 8 to 15 iron bulk (8/16).
                int roll = RANDOM.Next(16);
                switch (roll)
                {
                    case (0):
                        data.addLoot(new CrystalGene(CrystalType.collector));
                        return 1;
                    case (1):
                        data.addLoot(new CrystalGene(CrystalType.collector));
                        return 1;
                    case (2):
                        data.addLoot(new CrystalGene(CrystalType.collector));
                        return 1;
                    case (3):
                        data.addLoot(new CrystalGene(CrystalType.collector));
                        return 1;
                    case (4):
                        InventoryItem flower = new CrystalGene(CrystalType.flower);
                        data.addLoot(flower);
                        return 1;
                    case (5):
                        InventoryItem root = new CrystalGene(CrystalType.root);
                        data.addLoot(root);
                        return 1;
                    case (6):
                        InventoryItem growth = new CrystalGene(CrystalType.growth);

                        data.addLoot(growth);
                        return 1;
                    case (7):
                        data.addLoot(new CrystalGene(CrystalType.lense));
                        return 1;
                    default:
                        data.addLoot(new CrystalGene(CrystalType.iron_bulk));
                        return 1;
                }
                
            }
            else
            {
                //tier 2 crystals/structural crystals/resonator

                int roll = RANDOM.Next(12);
                // Of 12 rolls, 0 and 1 give a tier 2 branch and 2 gives a tier 3 branch. Rolls 3
                // to 5 give resonator, 6 to 8 shell and 9 to 11 battery, so each gene type has
                // 3/12 = 25% of this table and 2.25% of all calls.
                switch (roll)
                {
                    case (0):
                        data.addLoot(new CrystalBranch(2));
                        return 1;
                    case (1):
                        data.addLoot(new CrystalBranch(2));
                        return 1;
                    case (2):
                        data.addLoot(new CrystalBranch(3));
                        return 1;
                    case (3):
                        data.addLoot(new CrystalGene(CrystalType.resonator));
                        return 1;
                    case (4):
                        data.addLoot(new CrystalGene(CrystalType.resonator));
                        return 1;
                    case (5):
                        data.addLoot(new CrystalGene(CrystalType.resonator));
                        return 1;
                    case (6):
                        data.addLoot(new CrystalGene(CrystalType.shell));
                        return 1;
                    case (7):
                        data.addLoot(new CrystalGene(CrystalType.shell));
                        return 1;
                    case (8):
                        data.addLoot(new CrystalGene(CrystalType.shell));
                        return 1;
                    case (9):
                        data.addLoot(new CrystalGene(CrystalType.battery));
                        return 1;
                    case (10):
                        data.addLoot(new CrystalGene(CrystalType.battery));
                        return 1;
                    case (11):
                        data.addLoot(new CrystalGene(CrystalType.battery));
                        return 1;
                    default:
                        data.addLoot(new CrystalGene(CrystalType.resonator));
                        return 1;
                }
            }
        }

        private static int assortedParts(LootContainer data)
        {
            // Adds one to three separate stacks of parts and returns that count, not the total
            // units.
            int amt = 1 + RANDOM.Next(3);
            for (int c = 0; c < amt; c++)
            {
                // Each loop pass builds a new item through the type constructor, so each stack
                // picks up the ITEMBAG defaults for assorted parts on its own.
                InventoryItem item = new InventoryItem(InventoryItemType.assorted_parts);
                // Stack size is drawn from 1 to maxStack - 1, so a full stack is never dropped; a
                // max stack of 20 gives 1 to 19. A max stack of 1 or less makes Next get a zero or
                // negative bound.
                item.stackSize = (uint)(1 + RANDOM.Next((int)ITEMBAG.getStackSize(item.type) - 1));
                data.addLoot(item);

            }
            return amt;
        }

        private static int tradeLoot(LootContainer data)
        {
            // One or two stacks, each independently one of three goods; the returned count is
            // stacks, not units.
            int amt = 1 + RANDOM.Next(2);
            for (int c = 0; c < amt; c++)
            {
                // Each stack rolls its good separately, so two stacks can be the same good. They
                // still go to addLoot as two separate items.
                int roll = RANDOM.Next(3);
                switch(roll){
                    case(0):
                        InventoryItem item = new InventoryItem(InventoryItemType.consumer_goods);
                        // Each good takes its own max stack from ITEMBAG through getStackSize, so
                        // the range of 1 to max minus 1 differs per good.
                        item.stackSize = (uint)(1 + RANDOM.Next((int)ITEMBAG.getStackSize(item.type) - 1));
                        data.addLoot(item);
                        break;
                    case(1):
                        InventoryItem item2 = new InventoryItem(InventoryItemType.assorted_parts);
                        item2.stackSize = (uint)(1 + RANDOM.Next((int)ITEMBAG.getStackSize(item2.type) - 1));
                        data.addLoot(item2);
                        break;
                    case(2):
                        InventoryItem item3 = new InventoryItem(InventoryItemType.snacks);
                        item3.stackSize = (uint)(1 + RANDOM.Next((int)ITEMBAG.getStackSize(item3.type) - 1));
                        data.addLoot(item3);
                        break;
                }
            }
            return amt;
        }
        private static int betterTradeLoot(LootContainer data)
        {
            int amt = 1 + RANDOM.Next(2);
            for (int c = 0; c < amt; c++)
            {
                // Four equally likely goods per stack; the bound must match the number of cases or
                // extra rolls add nothing while still being counted.
                int roll = RANDOM.Next(4);
                switch (roll)
                {
                    case (0):
                        InventoryItem item = new InventoryItem(InventoryItemType.structural_components);
                        // Stack sizes follow the same 1 to max minus 1 rule as tradeLoot. A good
                        // whose ITEMBAG max stack is 2 can therefore only drop a single unit.
                        item.stackSize = (uint)(1 + RANDOM.Next((int)ITEMBAG.getStackSize(item.type) - 1));
                        data.addLoot(item);
                        break;
                    case (1):
                        InventoryItem item2 = new InventoryItem(InventoryItemType.thermal_plating);
                        item2.stackSize = (uint)(1 + RANDOM.Next((int)ITEMBAG.getStackSize(item2.type) - 1));
                        data.addLoot(item2);
                        break;
                    case (2):
                        InventoryItem item3 = new InventoryItem(InventoryItemType.armor_plating);
                        item3.stackSize = (uint)(1 + RANDOM.Next((int)ITEMBAG.getStackSize(item3.type) - 1));
                        data.addLoot(item3);
                        break;
                    case (3):
                        InventoryItem item4 = new InventoryItem(InventoryItemType.electronic_components);
                        item4.stackSize = (uint)(1 + RANDOM.Next((int)ITEMBAG.getStackSize(item4.type) - 1));
                        data.addLoot(item4);
                        break;
                }
            }
            return amt;
        }
        /// <summary>
        /// Adds one to three stacks of 7 to 22 units each, so a container gets between 7 and 66
        /// units. The return value counts stacks only.
        /// </summary>
        private static int exoticMatter(LootContainer data)
        {
            int amt = 1 + RANDOM.Next(3);
            for (int c = 0; c < amt; c++)
            {
                InventoryItem item = new InventoryItem(InventoryItemType.exotic_matter);
                // Each stack holds 7 to 22 units, since Next(16) gives 0 to 15.
                item.stackSize = (uint)(7 + RANDOM.Next(16));
                data.addLoot(item);

            }
            return amt;
        }

        private static int denseExoticMatterFew(LootContainer data)
        {
            InventoryItem item = new InventoryItem(InventoryItemType.dense_exotic_matter);
            // Stack size is 5 to 36 units, since Next(32) gives 0 to 31.
            item.stackSize = (uint)(5 + RANDOM.Next(32));
            data.addLoot(item);
            return 1;
        }

        private static int denseExoticMatterMany(LootContainer data)
        {
            // Each of the one to three stacks holds 5 to 36 units, as in denseExoticMatterFew, so
            // one call adds between 5 and 108 units.
            int amt = 1 +  RANDOM.Next(3);
            for (int c = 0; c < amt; c++)
            {
                InventoryItem item = new InventoryItem(InventoryItemType.dense_exotic_matter);
                item.stackSize = (uint)(5 + RANDOM.Next(32));
                data.addLoot(item);

            }
            return amt;
        }


        private static int repairGun(LootContainer data)
        {
            // Taking System.Random bounds, the test is true for rolls 81 to 99, 19 of 100. Those
            // calls give a gun with quality in [0, 8), and the other 81% get quality in [0, 4).
            if (RANDOM.Next(100) > 80)
            {
                data.addLoot(new RepairGun((float)RANDOM.NextDouble()*8));
            }
            else
            {
                data.addLoot(new RepairGun((float)RANDOM.NextDouble() *4));
            }
            return 1;
        }

        //goal is to have a quality set for each shooter tier. fixed qualities from 10-29? remember, the correct bracket for gun/armor is tier*8, so these ones are out of the bounds
        private static int quality10to16CrewGun(LootContainer data)
        {
            // Quality is in [10, 16.5); the other crew gun routines follow the same base plus
            // width pattern, with the width half a point over the name's upper bound so the top
            // whole value can be reached.
            data.addLoot(new Gun((float)(10 + RANDOM.NextDouble()*6.5), GunSpawnFlags.none));
            return 1;
        }
        /// <summary>
        /// Width 5.5 gives quality in [10, 15.5), and the 10 to 19 gun below uses 9.5 for [10,
        /// 19.5).
        /// </summary>
        private static int quality10to15CrewGun(LootContainer data)
        {
            data.addLoot(new Gun((float)(10 + RANDOM.NextDouble() * 5.5), GunSpawnFlags.none));
            return 1;
        }
        private static int quality10to19CrewGun(LootContainer data)
        {
            data.addLoot(new Gun((float)(10 + RANDOM.NextDouble() * 9.5), GunSpawnFlags.none));
            return 1;
        }
        private static int quality10to20CrewGun(LootContainer data)
        {
            // Width 10.3 gives quality in [10, 20.3).
            data.addLoot(new Gun((float)(10 + RANDOM.NextDouble() * 10.3), GunSpawnFlags.none));
            return 1;
        }
        private static int quality10to13CrewGun(LootContainer data)
        {
            data.addLoot(new Gun((float)(10 + RANDOM.NextDouble() * 3.5), GunSpawnFlags.none));
            return 1;
        }
        /// <summary>
        /// The three-value brackets (14 to 16, 17 to 19, 24 to 26, 27 to 29) all use a width of
        /// 2.5. The four-value ones (10 to 13, 20 to 23) use 3.5, so each top whole value stays
        /// reachable.
        /// </summary>
        private static int quality14to16CrewGun(LootContainer data)
        {
            data.addLoot(new Gun((float)(14 + RANDOM.NextDouble() * 2.5), GunSpawnFlags.none));
            return 1;
        }
        private static int quality17to19CrewGun(LootContainer data)
        {
            data.addLoot(new Gun((float)(17 + RANDOM.NextDouble() * 2.5), GunSpawnFlags.none));
            return 1;
        }
        private static int quality20to23CrewGun(LootContainer data)
        {
            data.addLoot(new Gun((float)(20 + RANDOM.NextDouble() * 3.5), GunSpawnFlags.none));
            return 1;
        }
        private static int quality24to26CrewGun(LootContainer data)
        {
            data.addLoot(new Gun((float)(24 + RANDOM.NextDouble() * 2.5), GunSpawnFlags.none));
            return 1;
        }
        private static int quality27to29CrewGun(LootContainer data)
        {
            data.addLoot(new Gun((float)(27 + RANDOM.NextDouble() * 2.5), GunSpawnFlags.none));
            return 1;
        }
        private static int quality20to25CrewGun(LootContainer data)
        {
            data.addLoot(new Gun((float)(20 + RANDOM.NextDouble() * 5.5), GunSpawnFlags.none));
            return 1;
        }
        private static int quality20to29CrewGun(LootContainer data)
        {
            data.addLoot(new Gun((float)(20 + RANDOM.NextDouble() * 9.5), GunSpawnFlags.none));
            return 1;
        }
        /// <summary>
        /// Width 14.5 gives quality in [15, 29.5), the widest gun range here, overlapping every
        /// other bracket from 15 upward.
        /// </summary>
        private static int quality15to29CrewGun(LootContainer data)
        {
            data.addLoot(new Gun((float)(15 + RANDOM.NextDouble() * 14.5), GunSpawnFlags.none));
            return 1;
        }
        private static int wussBulletAura(LootContainer data)
        {
            // Gives a level of 1 or 2.
            data.addLoot(new BulletEnhancer(1+RANDOM.Next(2)));
            return 1;
        }


        
        private static int quality10to13CrewArmor(LootContainer data)
        {
            // Next's upper bound is exclusive, so (10, 14) yields whole qualities 10 to 13; each
            // armour routine passes one past its top value.
            data.addLoot(new CrewArmor((float)RANDOM.Next(10, 14), ArmorSpawnFlags.none));
            return 1;
        }

        private static int quality14to16CrewArmor(LootContainer data)
        {
            data.addLoot(new CrewArmor((float)RANDOM.Next(14, 17), ArmorSpawnFlags.none));
            return 1;
        }
        private static int quality17to19CrewArmor(LootContainer data)
        {
            data.addLoot(new CrewArmor((float)RANDOM.Next(17, 20), ArmorSpawnFlags.none));
            return 1;
        }
        /// <summary>
        /// Next(10, 21) yields 11 whole values from 10 to 20, each about 1 in 11.
        /// </summary>
        private static int quality10to20CrewArmor(LootContainer data)
        {
            data.addLoot(new CrewArmor((float)RANDOM.Next(10, 21), ArmorSpawnFlags.none));
            return 1;
        }
        private static int quality20to25CrewArmor(LootContainer data)
        {
            data.addLoot(new CrewArmor((float)RANDOM.Next(20, 26), ArmorSpawnFlags.none));
            return 1;
        }
        private static int quality20to23CrewArmor(LootContainer data)
        {
            data.addLoot(new CrewArmor((float)RANDOM.Next(20, 24), ArmorSpawnFlags.none));
            return 1;
        }
        private static int quality24to26CrewArmor(LootContainer data)
        {
            data.addLoot(new CrewArmor((float)RANDOM.Next(24, 27), ArmorSpawnFlags.none));
            return 1;
        }
        private static int quality27to29CrewArmor(LootContainer data)
        {
            data.addLoot(new CrewArmor((float)RANDOM.Next(27, 30), ArmorSpawnFlags.none));
            return 1;
        }
        private static int quality10to19CrewArmor(LootContainer data)
        {
            data.addLoot(new CrewArmor((float)RANDOM.Next(10, 20), ArmorSpawnFlags.none));
            return 1;
        }
        private static int quality20to29CrewArmor(LootContainer data)
        {
            data.addLoot(new CrewArmor((float)RANDOM.Next(20, 30), ArmorSpawnFlags.none));
            return 1;
        }

        /// <summary>
        /// This gives eight whole values from 15 to 22. The 18 to 26 routine below gives nine, from
        /// 18 to 26.
        /// </summary>
        private static int quality15to22CrewArmor(LootContainer data)
        {
            data.addLoot(new CrewArmor((float)RANDOM.Next(15, 23), ArmorSpawnFlags.none));
            return 1;
        }

        private static int quality18to26CrewArmor(LootContainer data)
        {
            data.addLoot(new CrewArmor((float)RANDOM.Next(18, 27), ArmorSpawnFlags.none));
            return 1;
        }

        private static int lowQualityNanoAura(LootContainer data)
        {
            // First value 0 to 4, second 0 to 3.
            data.addLoot(new NanoAura(RANDOM.Next(5), RANDOM.Next(4)));
            return 1;
        }

        private static int medQualityNanoAura(LootContainer data)
        {
            // First value 0 to 5, second 3 to 6.
            data.addLoot(new NanoAura(RANDOM.Next(6), RANDOM.Next(4)+3));
            return 1;
        }
        private static int higherQualityNanoAura(LootContainer data)
        {
            // First value 0 to 5, second 6 to 12.
            data.addLoot(new NanoAura(RANDOM.Next(6), RANDOM.Next(7)+6));
            return 1;
        }
        /// <summary>
        /// Quality is in [0, 6), so the lowest orbs can come out at or near zero.
        /// </summary>
        private static int wussDodgeAura(LootContainer data)
        {
            data.addLoot(new EmergencyDisplacementOrb ((float)(RANDOM.NextDouble()*6)));
            return 1;
        }
        private static int medDodgeAura(LootContainer data)
        {
            // Quality is in [2, 8), shifted two above the weaker orb.
            data.addLoot(new EmergencyDisplacementOrb((float)(2+RANDOM.NextDouble() * 6)));
            return 1;
        }

        /// <summary>
        /// Both this and accelAura draw quality in [0, 4) from NextDouble.
        /// </summary>
        private static int doubleShotAura(LootContainer data)
        {
            data.addLoot(new DoubleShotCapacitor ((float)(RANDOM.NextDouble()*4)));
            return 1;
        }

        private static int accelAura(LootContainer data)
        {
            data.addLoot(new MovementModAura((float)(RANDOM.NextDouble() * 4)));
            return 1;
        }

        private static int artifact(LootContainer data)
        {
            // At most one artifact per container; returns 0 when one is already present.
            if (data.countItemByType(InventoryItemType.artifact) < 1)
            {
                // Artifact quality is in [1, 25).
                data.addLoot(new ArtifactItem((float)(1 + RANDOM.NextDouble() * 24)));
                return 1;
            }
            return 0;
        }

        

        

        private static int specialUtility(LootContainer data)
        {
            // Only rolls 2, 3 and 4 add an item, so about 40% of calls return 0 with nothing
            // added; each item gets a whole level of 0 to 4.
            int i = RANDOM.Next(5);
            if (i == 4)
            {
                // Here the level is a whole number from Next(5). The other routines that build
                // these three items pass a continuous float or a level from 1 to 2 instead.
                data.addLoot(new BulletEnhancer(RANDOM.Next(5)));
                return 1;
            }
            if (i == 3)
            {
                data.addLoot(new DoubleShotCapacitor(RANDOM.Next(5)));
                return 1;
            }
            
            if (i == 2)
            {
                data.addLoot(new EmergencyDisplacementOrb(RANDOM.Next(5)));
                return 1;
            }
            return 0;
        }





        private static int pirateKeepResearch(LootContainer data)
        {
            // The core is added on every call, before the research check. The return value is 2
            // only when research 300102 is added beside it.
            DataCore d = new DataCore(2);
            // Zero junk chance means this core always carries a category item.
            d.junkChance = 0.0f;
            d.addCategory(26);
            data.addLoot(d);
            if (!data.hasResearch(300102) && PLAYER.currentGame != null && !CHARACTER_DATA.hasResearchExclusion(300102))
            {
                data.addLoot(new ResearchLoot(300102));
                return 2;
            }
            return 1;
        }

        private static int greenZoneCrewUpgrade(LootContainer data)
        {
            // Same once-only rule as crewUpgrade, but this returns 1 for the one item added.
            if (!data.hasResearch(300100) && PLAYER.currentGame != null && !CHARACTER_DATA.hasResearchExclusion(300100))
            {
                data.addLoot(new ResearchLoot(300100));
                return 1;
            }
            return 0;
        }


        /// <summary>
        /// Uses the same research id, 300100, as greenZoneCrewUpgrade. Whichever of the two runs
        /// first on a container blocks the other from adding it there, through the hasResearch
        /// check.
        /// </summary>
        private static int crewUpgrade(LootContainer data)
        {
            if (!data.hasResearch(300100) && PLAYER.currentGame != null && !CHARACTER_DATA.hasResearchExclusion(300100))
            {
                data.addLoot(new ResearchLoot(300100));
                // Returns 2 though only one item is added here.
                return 2;
            }
            return 0;
        }
    }
}
