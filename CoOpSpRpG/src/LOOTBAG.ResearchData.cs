/*
 * Builds the whole research catalogue in one static method. It first replaces each per-id table
 * with an empty dictionary. It then fills them block by block through one reused id: ships below
 * 100000, turrets from 100000, crystal genes from 200000, station capacity and crew slots from
 * 300000, and colour-keyed modules from 400000. Every block writes cost, time and exclusivity,
 * non-module blocks also write a tooltip, all but the crystal genes set tier and type, and many
 * blocks append the id to numbered researchCategories lists. Afterwards ships with a cost of 0 are
 * priced from SHIPBAG, the category lists are swept in index order to fill moduleUnlocks and
 * turretUnlocks, and id 401056 is added to moduleUnlocks. Finally each module colour is looked up
 * through TILEBAG, and a missing one aborts with an exception; prepareTables' lists,
 * TURRET_BAG.turNames and the tier 2 cost factors must be ready before the call.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Lidgren.Network;

namespace CoOpSpRpG
{
    public static partial class LOOTBAG
    {
        /// <summary>
        /// Fills every research lookup table with entries keyed by research id, then derives ship
        /// prices, builds the module and turret unlock lists, and checks that every module colour
        /// resolves to a real module. The tables are created fresh here, so a second call discards
        /// all earlier entries.
        /// </summary>
        public static void prepareLoot()
        {
            //prepare tables
            prepareTables();

            //prepare tool tips table
            tips = new Dictionary<uint, string>();
            //prepare the research time table;
            researchTimes = new Dictionary<uint, float>();
            //prepare the science cost table
            researchCosts = new Dictionary<uint, uint>();
            //prepare bool table to determine whether an item is exclusive to a team
            exclusive = new Dictionary<uint, bool>();
            //prepare preview art table
            previewArt = new Dictionary<uint, string>();
            //prepare description table
            description = new Dictionary<uint, string>();
            //tier table
            tier = new Dictionary<uint, int>();
            //research type table
            researchType = new Dictionary<uint, ResearchType>();

            //Module unlocks table: research id
            modules = new Dictionary<uint, Color>();

            //Turret unlocks table: research id
            turrets = new Dictionary<uint, TurretType>();

            //Ship unlocks table: research id
            ships = new Dictionary<uint, int>();

            //Crystal size mods: research id
            sizeMods = new Dictionary<uint, uint>();

            //Crystal Type loot table: research id
            crystalTypes = new Dictionary<uint, Color>();

            //Crystal growth potency mods: research id
            growthPotencyMods = new Dictionary<uint, float>();

            //Crystal Spread potency mods: research id
            spreadPotencyMods = new Dictionary<uint, float>();

            //Growth frequency mods
            growthFrequencyMods = new Dictionary<uint, float>();

            //Spread frequancy mods
            spreadFrequencyMods = new Dictionary<uint, float>();

            //growth amount mods
            growAmtMods = new Dictionary<uint, uint>();

            //capacity mods
            capMods = new Dictionary<uint, uint>();

            // These two tables are created but get no entries anywhere in this method.
            reactMods = new Dictionary<uint, uint>();
            refineMods = new Dictionary<uint, uint>();

            //Crew loot: research id
            crewUnlocks = new uint[5];
            // One variable is reused for every entry. Each block sets it, then writes through the
            // indexers. Dictionary indexer assignment replaces any value already stored, so
            // reusing an id silently overwrites the earlier entry instead of throwing.
            uint id = 0;

            //Test research: id
            tips[id] = "Test Research Item.";
            // Id 0 is a repeatable test item. It is the only non-utility-table entry marked
            // non-exclusive before the crystal genes.
            description[id] = "This wastes energy for a bit to demonstrate how " +
                "research works. You can research it as many times as you like " +
                "because it does nothing. Wastes 1 energy per second for " +
                "60 seconds";
            // 60 is the lowest research cost set anywhere in this method; the next lowest is 800
            // on the first capacity upgrade at id 300000. The energy figures in the description
            // are display text only. Nothing in this method reads them back or acts on them, so
            // changing the text does not change what the entry costs or does.
            researchCosts[id] = 60;
            // Most entries use a research time of 3.0. Only some module blocks near the end,
            // between ids 401030 and 401044, set 5, 10 or 30. Each id holds its own value and
            // there is no shared default, so changing the time here affects id 0 alone.
            researchTimes[id] = 3.0f;
            // False here, matching the description that the item can be researched again and
            // again.
            exclusive[id] = false;
            // Tier 0 is used only by this test item and the 3000xx station entries. Ship and
            // turret blocks start at tier 1, and module blocks run from tier 1 up to tier 4, so a
            // tier 0 filter returns only station-type research.
            tier[id] = 0;
            // Station type groups id 0 with the capacity and crew entries. None of those ids has a
            // key in ships, turrets or modules, so the unlock sweep near the end of the method
            // never collects them, even where a crew id sits in a category.
            researchType[id] = ResearchType.station;

            /****************/

            id = 19;
            // The value is a ship index passed to SHIPBAG.getCost during post-prep. It usually
            // equals the research id, but the two are separate numbers and need not match.
            ships[id] = 19;
            // Every ship block sets a tooltip, so a tips lookup by ship id always finds a key,
            // even where the description is left out. The tooltip is plain text here; only some
            // later turret blocks read theirs from TURRET_BAG.
            tips[id] = "Civilian shuttle";
            description[id] = "A civilian shuttle. Probably the least exciting " +
                "ship you will see for a while.";
            // A fixed, nonzero cost. The post-prep loop over ships replaces a cost only when it is
            // exactly 0, so a value written here is final. Writing 0 instead would make that loop
            // set the cost to twice SHIPBAG.getCost for ship index 19; for example, a SHIPBAG cost
            // of 3000 would give 6000.
            researchCosts[id] = 6000;
            researchTimes[id] = 3.0f;
            // All ship blocks set exclusive to true. The only false entries in the whole method
            // are id 0, the crystal growth genes 200005 to 200028 and the capacity upgrades 300000
            // to 300002; every turret, mutation gene, crew slot and module is true.
            exclusive[id] = true;
            // Tier is set per block and does not follow id order. Id 19 is tier 1, while the ship
            // blocks that follow it, ids 20 to 27, are tier 2. Tier 1 ships appear again from id
            // 45 onward, mixed with tier 2 ones up to id 98.
            tier[id] = 1;
            // researchType holds only the kind of unlock. The ship index itself is in ships, so
            // each ship block writes both tables under the same id. A block that set one without
            // the other would leave the two tables out of step for that id.
            researchType[id] = ResearchType.ship;

            // Ship ids are chosen one by one and are not contiguous: 19, 20 and then 22, with 21
            // never set. A lookup for an unset id finds no key in any of these tables, so indexer
            // reads of such an id throw KeyNotFoundException.
            id = 20;
            ships[id] = 20;
            // Tooltip and description are separate tables keyed by the same id. This block fills
            // both, while several later ship blocks fill only the tooltip, so description is the
            // table with gaps among ship ids.
            tips[id] = "SSC medium transport";
            description[id] = "SSC medium class transport ship sold on the open market";
            // Fixed costs are taken exactly as written. Only the blocks that multiply by
            // tier2ShipCostBase scale with those factors, so changing the factors leaves this
            // 30000 and every other literal cost unchanged.
            researchCosts[id] = 30000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            // The research id and the ship index stored here differ: id 22 unlocks ship 23, and id
            // 23 also maps to ship 23.
            id = 22;
            ships[id] = 23;
            tips[id] = "SSC Runner";
            description[id] = "A light weight and fast T2 shuttle.";
            // Ids 22 and 23 unlock the same ship index but carry their own costs, 18000 here and
            // 32000 on id 23. The price found in researchCosts therefore depends on the research
            // id, not on the ship, and the post-prep loop checks each of the two ids separately.
            researchCosts[id] = 18000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            // Reusing ship index 23 is allowed because ships is keyed by research id; the values
            // may repeat freely. Only a repeated research id would overwrite an earlier block, and
            // the indexer would do so without any error.
            id = 23;
            ships[id] = 23;
            tips[id] = "SSC Messenger";
            description[id] = "A light transport ship designed by SSC. It offers minimal defense " +
                "but has excellent cargo capacity for its small size.";
            researchCosts[id] = 32000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            // The transports at ids 23, 24 and 25 rise in cost by 8000 each: 32000, then 40000,
            // then 48000. The 48000 on id 25 is the highest fixed cost among all ship blocks.
            id = 24;
            ships[id] = 24;
            tips[id] = "SSC Courier";
            description[id] = "A medium transport ship designed by SSC. It offers a significant upgrade in " +
                "cargo capacity compared to the Messenger, but without much more in the way of defense or speed.";
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            id = 25;
            ships[id] = 25;
            tips[id] = "SSC Hauler";
            // Literals joined with + form one constant string, so splitting the text across lines
            // changes nothing at run time. Long descriptions in the rest of the method are written
            // the same way.
            description[id] = "A large, slow transport ship designed by SSC. It's design is so popular " +
                "that SSC has left it untouched for longer than anyone can remember, periodically updating " +
                "the interior to fit modern aesthetic tastes.";
            researchCosts[id] = 48000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            // Entries with no description set have no key in the description table. Readers of
            // that table must handle a missing id.
            id = 26;
            ships[id] = 26;
            tips[id] = "SSC small frigate";
            // Ship blocks with no description are ids 26, 27, 33, 34, 37, 40, 47, 48 and 69. Each
            // of them still has keys in ships, tips, researchCosts, researchTimes, exclusive, tier
            // and researchType, so description is the only table a reader must probe first.
            researchCosts[id] = 28000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            id = 27;
            ships[id] = 27;
            tips[id] = "SSC Broadsword";
            // The cost scales a base figure by the tier 2 ship cost factor and the offensive
            // multiplier, then the uint cast truncates toward zero. For example, with factors of 2
            // and 1.5 this gives 20000 * 2 * 1.5 = 60000. The factors are read at the moment this
            // line runs, so they must already hold their final values.
            researchCosts[id] = (uint)((float)20000 * tier2ShipCostBase * tier2ShipOffMulti);
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            // 6400 is the lowest fixed cost among tier 2 ships; id 60 at 7000 and id 34 at 7200
            // come next. Formula-priced tier 2 ships can fall below it only if the tier 2 factors
            // are small, since their bases start at 3500.
            id = 33;
            ships[id] = 33;
            tips[id] = "SSC interceptor";
            researchCosts[id] = 6400;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            id = 34;
            ships[id] = 34;
            tips[id] = "SSC fighter bomber";
            researchCosts[id] = 7200;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            id = 35;
            ships[id] = 35;
            tips[id] = "Pirate mule";
            description[id] = "Another modified shuttle. This one has a generally higher refinement of technology and a decently sized weapon.";
            researchCosts[id] = 10000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // Category lists are indexed directly. An index beyond researchCategories.Length
            // throws IndexOutOfRangeException. The lists must already be created by prepareTables.
            researchCategories[25].Add(id);
            // The highest category index used anywhere in this method is 36, so prepareTables must
            // create at least 37 lists for every Add here to succeed. Adding an entry with a
            // larger index means growing that array as well.
            researchCategories[28].Add(id);
            researchCategories[29].Add(id);
            // Tier and type are written after the category Adds in this block. None of these lines
            // reads another table, so their order inside the block makes no difference to the
            // result.
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            id = 36;
            ships[id] = 36;
            tips[id] = "Relation-Ship";
            description[id] = "A modern industrial transport modified to have lots of guns. More importantly it has been painted red.";
            researchCosts[id] = 32000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // Ids 35, 36, 60, 61, 62 and 63 each join categories 25, 28 and 29; id 39 joins only
            // 25 and 28. Ship ids placed in categories have no key in modules or turrets, so the
            // unlock sweep at the end reads past them.
            researchCategories[25].Add(id);
            researchCategories[28].Add(id);
            researchCategories[29].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            id = 37;
            ships[id] = 37;
            tips[id] = "Pirate modified medium transport";
            // Id 37 sets no description and joins no category. Apart from the post-prep cost
            // check, which leaves its nonzero 24000 alone, the later passes do not touch it.
            researchCosts[id] = 24000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            id = 38;
            ships[id] = 38;
            tips[id] = "SSC Dagger";
            description[id] = "SSC military spec Dagger class light cruiser which probably should not be for sale, but do whatever you like, I'm a tool tip, what am I going to do?";                
            // Same formula as the other tier 2 warships: 3500 scaled by both tier 2 factors.
            researchCosts[id] = (uint)((float)3500 * tier2ShipCostBase * tier2ShipOffMulti);
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            id = 39;
            ships[id] = 39;
            tips[id] = "SSC Dagger gen1";
            description[id] = "A first generation SSC light cruiser design featuring tier 2 technology.";
            // Ids 38, 39 and 41 share the base of 3500, so they cost the same as one another
            // whatever the two tier 2 factors hold. If the product of the factors were 0, the cast
            // would give 0 and the post-prep loop would price these ships from SHIPBAG instead.
            researchCosts[id] = (uint)((float)3500 * tier2ShipCostBase * tier2ShipOffMulti);
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // Among the three 3500-based ships only id 39 joins categories. It takes 25 and 28
            // without the 29 that ids 35 and 36 add, so it appears in two of the three lists those
            // ships share.
            researchCategories[25].Add(id);
            researchCategories[28].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            id = 40;
            ships[id] = 40;
            tips[id] = "Heavily modified SSC light transport";
            // Only the base tier 2 factor applies here, not the offensive multiplier. This
            // transport is priced like a non-combat ship.
            researchCosts[id] = (uint)((float)4000 * tier2ShipCostBase);
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            id = 41;
            ships[id] = 41;
            tips[id] = "SSC civilian Dagger";
            description[id] = "SSC military spec Dagger class light cruiser which has been configured for sale on the open market";
            researchCosts[id] = (uint)((float)3500 * tier2ShipCostBase * tier2ShipOffMulti);
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            id = 44;
            ships[id] = 44;
            tips[id] = "SSC Rapier";
            description[id] = "SSC military spec battlecruiser which should not be for sale here at all. It would almost certainly break some sort of regulation if you were to buy it.";
            // With example factors of 2 and 1.5, the base 10000 gives 10000 * 2 * 1.5 = 30000. The
            // smaller base of 3500 on id 38 gives 10500 under the same factors, so the ratio
            // between warships is fixed by their bases alone.
            researchCosts[id] = (uint)((float)10000 * tier2ShipCostBase * tier2ShipOffMulti);
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            id = 45;
            ships[id] = 45;
            tips[id] = "Civilian Vulture";
            description[id] = "A civilian multi-purpose transport ship with excellent top speed and optional weaponry attachments.";
            // 8000 for a tier 1 ship. Fixed costs for tier 1 ships in this list run from 4000 on
            // id 61 up to 40000 on id 83, so tier does not bound the price.
            researchCosts[id] = 8000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // Categories 17, 21 and 22 appear on the civilian tier 1 ships. Membership here is
            // what later feeds the unlock collection pass.
            researchCategories[17].Add(id);
            researchCategories[21].Add(id);
            researchCategories[22].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.ship;

            // Id 46 joins 17 and 21 but not 22, unlike id 45 just above. Each block lists its own
            // categories, and nothing copies them from a neighbouring block, so a new ship that
            // should share a set must repeat each Add.
            id = 46;
            ships[id] = 46;
            tips[id] = "Civilian Welder";
            description[id] = "A civilian industrial ship with above average cargo capacity and decent forewards facing armor.";
            researchCosts[id] = 12000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[17].Add(id);
            researchCategories[21].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.ship;

            id = 47;
            ships[id] = 47;
            tips[id] = "Civilian Pilgrim";
            researchCosts[id] = 6000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.ship;

            id = 48;
            ships[id] = 48;
            tips[id] = "Civilian Dragonfly";
            researchCosts[id] = 16000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.ship;

            id = 49;
            ships[id] = 49;
            tips[id] = "Civilian defense platform";
            description[id] = "This station can manufacture a number of civilian industrial type ships good for terraforming operations. " +
                "The existing designs are good for moving personnel, transporting cargo, and asteroid mining operations. However, the station " +
                "data banks also held designs for a light defense ship with some better weaponry. Those files have been corrupted and partially " +
                "lost, but with some research they could be recovered.";
            // Id 49 is tier 1 at 10000, the same fixed cost as id 98 at the end of the ship list.
            // Its long description is one string built from joined literals.
            researchCosts[id] = 10000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.ship;

            id = 52;
            ships[id] = 52;
            tips[id] = "SSC Glaive";
            description[id] = "This SSC destroyer is a variant designed with many small turrets.";
            // Warship bases run from 3500 (ids 38, 39 and 41) to 40000 (id 64). Both factors scale
            // each of them by the same product, so apart from truncation the ratios between these
            // ships stay fixed whatever the factors are.
            researchCosts[id] = (uint)((float)6000 * tier2ShipCostBase * tier2ShipOffMulti);
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            id = 53;
            ships[id] = 53;
            tips[id] = "Pirate Cut throat";
            description[id] = "This is a heavily modified transport ship that has been converted into a powerful battlecruiser by pirates. It features menacing red paint and lots of guns.";
            // 11000 is one of the larger warship bases. With factors of 2 and 1.5 it comes to
            // 33000, just above the 30000 that id 44 gets under the same factors.
            researchCosts[id] = (uint)((float)11000 * tier2ShipCostBase * tier2ShipOffMulti);
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            id = 60;
            ships[id] = 60;
            tips[id] = "Pirate Pilgrim";
            description[id] = "They have taken a standard light transport shuttle and attached guns to it. They also painted it red.";
            // Id 60 has a flat 7000 while sharing its categories with ids whose costs range from
            // 4000 to 32000, so category membership says nothing about price.
            researchCosts[id] = 7000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[25].Add(id);
            researchCategories[28].Add(id);
            researchCategories[29].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            id = 61;
            ships[id] = 61;
            tips[id] = "Red start ship";
            description[id] = "Honestly this is just a red version of one of the most common ships in the sector. These ships were available in quantities dwarfed only by the availability of red paint. It features a single additional gun over the base variant.";
            // 4000 is the lowest cost among tier 1 ships, below the 6000 on ids 19 and 47.
            researchCosts[id] = 4000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[25].Add(id);
            researchCategories[28].Add(id);
            researchCategories[29].Add(id);
            // Id 61 is tier 1 while id 60, in the same three categories, is tier 2. Category
            // membership does not imply a tier either; each block sets its tier on its own.
            tier[id] = 1;
            researchType[id] = ResearchType.ship;

            id = 62;
            ships[id] = 62;
            tips[id] = "Pirate Welder";
            description[id] = "A very nice industrial transport ship has had it's functional end torn out and replaced by a big turret and a lot of red paint. Nobody would suggest buying this.";
            researchCosts[id] = 16000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[25].Add(id);
            researchCategories[28].Add(id);
            researchCategories[29].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.ship;

            id = 63;
            ships[id] = 63;
            tips[id] = "Pirate Vulture";
            description[id] = "A modified version of the Vulture, this one has sacrificed a cargo bay to add a makeshift thrust over boost injector.";
            researchCosts[id] = 18000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[25].Add(id);
            researchCategories[28].Add(id);
            researchCategories[29].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.ship;

            id = 64;
            ships[id] = 64;
            tips[id] = "SSC Claymore";
            description[id] = "This is an SSC battleship. It is a terrifying and enormous battleship which should not be sold on the open market at all. Please stop buying it.";
            // 40000 is the largest warship base, so id 64 is the most expensive formula-priced
            // ship: 120000 with factors of 2 and 1.5.
            researchCosts[id] = (uint)((float)40000 * tier2ShipCostBase * tier2ShipOffMulti);
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            id = 66;
            ships[id] = 66;
            tips[id] = "Boulder";
            description[id] = "An old outdated weapons platform which can still hold its own in a fight. It's design centers around a primative spinal weapon for launching unguided rockets. Due to its solid construction and reasonable price it's a favorite among violence loving civilians across the galaxy.";
            researchCosts[id] = 30000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // Ids 46, 66, 72 and 73 each join exactly categories 17 and 21, and id 45 adds 22 as
            // well. Category 17 holds only these five ship ids, so no module or turret is
            // collected from it.
            researchCategories[17].Add(id);
            researchCategories[21].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.ship;

            id = 68;
            ships[id] = 68;
            // This tooltip repeats one used by id 27. Each id keeps its own cost and description.
            tips[id] = "SSC Broadsword";
            description[id] = "Backbone of the Seven Stars Coalition core fleet. These ships are relatively large, heavily shielded, and covered with guns.";
            // Compared with id 27, the base is 500 higher. With factors of 2 and 1.5, this id
            // costs 61500 against 60000 for id 27, although both show the same tooltip.
            researchCosts[id] = (uint)((float)20500 * tier2ShipCostBase * tier2ShipOffMulti);
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            id = 69;
            ships[id] = 69;
            tips[id] = "Shielded SSC med transport";
            // Priced with the base tier 2 factor only. For example, with a factor of 2 this is
            // 11000.
            researchCosts[id] = (uint)((float)5500 * tier2ShipCostBase);
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            id = 72;
            ships[id] = 72;
            tips[id] = "Civilian Hammer";
            description[id] = "A heavy and slow yet well armed civilian ship which comes standard with 4 tiny turret mounts and enough power generation to keep them firing.";
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[17].Add(id);
            researchCategories[21].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.ship;

            id = 73;
            ships[id] = 73;
            tips[id] = "Civilian Eagle";
            description[id] = "A general purpose civilian transport based on the dragonfly but considerably larger. This one comes standard with a repair drone bay and larger weapon mounts.";
            researchCosts[id] = 21000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[17].Add(id);
            researchCategories[21].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.ship;

            id = 83;
            ships[id] = 83;
            tips[id] = "Friend-ship";
            description[id] = "This civilian T2 medium industrial transport has had almost all of its cargo space replaced with weaponry and shield equipment. The exterior has been painted in a pattern of tiny interlocking red hearts giving the ship a reddish pink color when seen from a distance. While the original design calls for smooth jazz to play on a constant loop through the PA systems, the provided audio tracks were automatically removed by an algorithm that detects pirated content.";
            // 40000 is the highest cost among the tier 1 ships, ten times the 4000 of id 61.
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.ship;

            id = 91;
            ships[id] = 91;
            tips[id] = "SSC arbalest";
            description[id] = "This SSC arbalest class standoff support ship is simply filled with missile launchers. It has so many missile launchers that they had to make it the size of a battleship! It is a formidable warship indeed.";
            // 37000 is the second largest warship base after 40000 on id 64. It gives 111000 with
            // factors of 2 and 1.5.
            researchCosts[id] = (uint)((float)37000 * tier2ShipCostBase * tier2ShipOffMulti);
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            id = 95;
            ships[id] = 95;
            tips[id] = "Budd's arbalest";
            description[id] = "This SSC arbalest was clearly blown up at some point in the past because half of it is missing. However what remains is still a formidable warship. After being salvaged, what remained of the ship was painted red and covered with spooky skull markings by the famous ship artist formerly known as Greg.";
            // Ids 95 and 96 differ only by 1000 in their bases, so with factors of 2 and 1.5 they
            // cost 90000 and 93000.
            researchCosts[id] = (uint)((float)30000 * tier2ShipCostBase * tier2ShipOffMulti);
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            id = 96;
            ships[id] = 96;
            tips[id] = "Budd's improved arbalest";
            description[id] = "This SSC arbalest was clearly blown up at some point in the past because half of it is missing. However what remains is still a formidable warship. After being salvaged, what remained of the ship was painted red and covered with spooky skull markings by some idiot formerly known as Greg. It was then upgraded by your best pal Gary and now it sports some fine-ass heart shaped decor.";
            researchCosts[id] = (uint)((float)31000 * tier2ShipCostBase * tier2ShipOffMulti);
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.ship;

            id = 98;
            ships[id] = 98;
            tips[id] = "Vulture";
            description[id] = "This civilian Vulture class light transport may be old technology, but the protected position of its bridge, interior layout which places non-essential modules near the front, low profile, good speed, and above average armament makes it a favorite among those looking for an entry level combat ship.";
            // 10000 for a tier 1 ship, matching id 49. This last ship block, like most ship
            // blocks, joins no category.
            researchCosts[id] = 10000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            // Each ship block above sets researchType to ship and no other block does, so the ids
            // typed as ship are exactly the keys of ships.
            researchType[id] = ResearchType.ship;

            /***********Turret Loot************/

            id = 100000;
            // Turret ids start at 100000 so they stay clear of ship ids. The turrets table maps
            // each id to the turret type it unlocks.
            turrets[id] = TurretType.t_b_150mmautocannon;
            // Turret blocks fill the same per-id tables as ship blocks, so code that reads costs,
            // times, tooltips or tier by id works the same whatever the id unlocks. Here
            // description is written before tips; the order makes no difference.
            description[id] = "150mm autocannon turret for tiny ballistic mounts";
            tips[id] = "150mm autocannon";
            // Costs for ids 100000 to 100002 climb 32000, 42000, 52000, a step of 10000 per mount
            // size. The machine guns at 100004 to 100006 follow the same step from 30000.
            researchCosts[id] = 32000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            // Ids 100000 to 100006 join no category, so the sweep at the end of the method never
            // puts them into turretUnlocks. Their entries still exist in every other table.
            researchType[id] = ResearchType.turret;

            id = 100001;
            turrets[id] = TurretType.s_b_220mmautocannon;
            description[id] = "220mm autocannon turret for small ballistic mounts";
            tips[id] = "220mm autocannon";
            researchCosts[id] = 42000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            id = 100002;
            turrets[id] = TurretType.m_b_380mmautocannon;
            description[id] = "380mm autocannon turret for medium ballistic mounts";
            tips[id] = "380mm autocannon";
            researchCosts[id] = 52000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            id = 100003;
            turrets[id] = TurretType.f_b_machinegun1;
            description[id] = "a machine gun turret for fixed ballistic mounts";
            tips[id] = "Fixed machine gun";
            // 16000 makes the fixed machine gun the cheapest of the first seven turrets.
            researchCosts[id] = 16000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            id = 100004;
            turrets[id] = TurretType.t_b_machinegun1;
            description[id] = "a machine gun turret for tiny ballistic mounts";
            tips[id] = "Tiny machine gun";
            researchCosts[id] = 30000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            id = 100005;
            turrets[id] = TurretType.s_b_machinegun1;
            description[id] = "a machine gun turret for small ballistic mounts";
            tips[id] = "Small machine gun";
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            id = 100006;
            turrets[id] = TurretType.m_b_machinegun1;
            description[id] = "a machine gun turret for medium ballistic mounts";
            tips[id] = "Medium machine gun";
            researchCosts[id] = 50000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            id = 100007;
            turrets[id] = TurretType.s_b_150mmrepeater1;
            description[id] = "a light repeater turret for medium ballistic mounts that fires 150mm shells at a high rate of fire";
            tips[id] = "Light repeater";
            researchCosts[id] = 42000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.turret;
            // Adding a turret id to categories is what places it in turretUnlocks after the
            // post-prep pass. Turrets with no category, such as the nuke cannon, are never
            // collected there.
            researchCategories[1].Add(id);
            researchCategories[22].Add(id);
            researchCategories[23].Add(id);

            // The id jumps from 100007 to 100016. Ids 100008 to 100015 and 100017 are never set,
            // so lookups for those ids find no key in any table.
            id = 100016;
            turrets[id] = TurretType.t_b_shotgun1;
            description[id] = "Design schematics for a hail turret which fires short, intense bursts of inaccurate bullets";
            tips[id] = "Tiny Hail turret";
            researchCosts[id] = 24000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // Categories 1, 22 and 23 form the set shared by 100007, 100016, 100018 and 100030 to
            // 100033. The rockets at 100020 and 100021 add 21 as well. Category 1 holds only
            // turrets, so it decides the first entries of an empty turretUnlocks.
            researchCategories[1].Add(id);
            researchCategories[22].Add(id);
            researchCategories[23].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            id = 100018;
            turrets[id] = TurretType.s_b_vulcan1;
            description[id] = "Design schematics for a small vulcan turret, an extremely fast firing and accurate machine gun. This one is for small ballistic mounts";
            tips[id] = "Small vulcan";
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[1].Add(id);
            researchCategories[22].Add(id);
            researchCategories[23].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            id = 100019;
            turrets[id] = TurretType.s_b_sillynuke;
            description[id] = "They said they wanted a more powerful weapon, why this one was made we may never know. This weapon is a sin against nature and clearly should not exist at all, use with extreme caution";
            tips[id] = "Silly nuke cannon";
            // 100000 is the highest cost among tier 1 turrets. Later tier 2 turrets reach 200000
            // and 250000.
            researchCosts[id] = 100000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            id = 100020;
            turrets[id] = TurretType.s_b_rocket;
            description[id] = "Design schematics for a small rocket turret.";
            tips[id] = "Small rocket turret";
            // 12500 for the small rocket and 22000 for the medium one at 100021. Both are below
            // the autocannons of the same sizes, at 42000 and 52000.
            researchCosts[id] = 12500;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[1].Add(id);
            researchCategories[21].Add(id);
            researchCategories[22].Add(id);
            researchCategories[23].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            id = 100021;
            turrets[id] = TurretType.m_b_rocket;
            description[id] = "Design schematics for a medium rocket turret.";
            tips[id] = "Medium rocket turret";
            researchCosts[id] = 22000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[1].Add(id);
            researchCategories[21].Add(id);
            researchCategories[22].Add(id);
            researchCategories[23].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            id = 100022;
            turrets[id] = TurretType.t_b_railrepeater;
            description[id] = "Design schematics for a tiny railgun repeater.";
            tips[id] = "Tiny Railgun turret";
            researchCosts[id] = 15000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // The railgun turrets share categories 3, 26, 28 and 30, except 100028 below, which
            // leaves out 30. Category 3 holds only these railguns.
            researchCategories[3].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            // The railguns are the first turrets at tier 2; each turret before 100022 is tier 1.
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100023;
            turrets[id] = TurretType.s_b_railrepeater;
            description[id] = "Design schematics for a small railgun repeater.";
            tips[id] = "Small Railrepeater turret";
            researchCosts[id] = 25000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[3].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100024;
            turrets[id] = TurretType.s_b_railarray;
            description[id] = "Design schematics for a small railgun array.";
            tips[id] = "Small Railarray turret";
            researchCosts[id] = 24000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[3].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100025;
            turrets[id] = TurretType.m_b_railarray;
            description[id] = "Design schematics for a medium railgun array.";
            tips[id] = "Medium Railarray turret";
            researchCosts[id] = 35000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[3].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100026;
            turrets[id] = TurretType.s_b_railgun;
            description[id] = "Design schematics for a small rail gun.";
            tips[id] = "Small Railgun turret";
            researchCosts[id] = 25500;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[3].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100027;
            turrets[id] = TurretType.m_b_railgun;
            description[id] = "Design schematics for a medium rail gun.";
            tips[id] = "Medium Railgun turret";
            // 80000 for the medium railgun is above the 55000 on the large one at 100028. Prices
            // are set per id and follow no size rule.
            researchCosts[id] = 80000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[3].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100028;
            turrets[id] = TurretType.l_b_railgun;
            description[id] = "Design schematics for a large rail gun.";
            tips[id] = "Large Railgun turret";
            researchCosts[id] = 55000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[3].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            // Without category 30, 100028 is still collected into turretUnlocks, first when the
            // sweep reaches category 3.
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100029;
            turrets[id] = TurretType.l_b_vulcancutthroat;
            description[id] = "Design schematics for a deadly large vulcan turret.";
            tips[id] = "Cutthroat cannon";
            researchCosts[id] = 25000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // The Cutthroat cannon joins no category, so like the nuke cannon it never reaches
            // turretUnlocks. It is tier 1 although it follows tier 2 railguns in id order.
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            id = 100030;
            turrets[id] = TurretType.s_b_shotgun1;
            description[id] = "Design schematics for a hail turret which fires short, intense bursts of inaccurate bullets";
            tips[id] = "Small Hail turret";
            // The small hail turret costs 10000, while the tiny one at 100016 and the large one at
            // 100031 cost 24000 each. Size does not set the price here.
            researchCosts[id] = 10000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[1].Add(id);
            researchCategories[22].Add(id);
            researchCategories[23].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            id = 100031;
            turrets[id] = TurretType.l_b_shotgun1;
            description[id] = "Design schematics for a hail turret which fires short, intense bursts of inaccurate bullets";
            tips[id] = "Large Hail turret";
            researchCosts[id] = 24000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[1].Add(id);
            researchCategories[22].Add(id);
            researchCategories[23].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            id = 100032;
            turrets[id] = TurretType.s_b_flak;
            description[id] = "Design schematics for a small flak turret.";
            tips[id] = "Small Flak turret";
            researchCosts[id] = 12000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[1].Add(id);
            researchCategories[22].Add(id);
            researchCategories[23].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            id = 100033;
            turrets[id] = TurretType.m_b_flak;
            description[id] = "Design schematics for a medium flak turret.";
            tips[id] = "Medium Flak turret";
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[1].Add(id);
            researchCategories[22].Add(id);
            researchCategories[23].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            id = 100034;
            turrets[id] = TurretType.s_b_cluster;
            description[id] = "Design schematics for a small cluster turret. An upgraded version of the flak turret.";
            tips[id] = "Small cluster turret";
            researchCosts[id] = 26000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // Categories 4, 26, 28 and 30 are shared by the cluster turrets and the antimatter
            // rockets at 100037 to 100039. Category 4 holds only these six ids.
            researchCategories[4].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100035;
            turrets[id] = TurretType.m_b_cluster;
            description[id] = "Design schematics for a medium cluster turret.";
            tips[id] = "Medium cluster turret";
            researchCosts[id] = 35000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[4].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100036;
            turrets[id] = TurretType.l_b_cluster;
            description[id] = "Design schematics for a large cluster turret.";
            tips[id] = "Large cluster turret";
            researchCosts[id] = 48000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[4].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100037;
            turrets[id] = TurretType.s_b_antimatter;
            description[id] = "Design schematics for a small antimatter rocket turret.";
            tips[id] = "Small antimatter rocket";
            researchCosts[id] = 24000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[4].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100038;
            turrets[id] = TurretType.m_b_antimatter;
            description[id] = "Design schematics for a medium antimatter rocket turret.";
            tips[id] = "Medium antimatter rocket";
            researchCosts[id] = 38000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[4].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100039;
            turrets[id] = TurretType.h_b_antimatter;
            description[id] = "Design schematics for a heavy antimatter rocket turret.";
            tips[id] = "Heavy antimatter rocket";
            researchCosts[id] = 80000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[4].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100040;
            turrets[id] = TurretType.s_b_65mmmassdriver;
            description[id] = "Design schematics for a 65mm mass driver turret.";
            tips[id] = "Small mass driver";
            researchCosts[id] = 13500;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // The three mass drivers each join six distinct categories, 5, 24, 25, 28, 29 and 30,
            // the most of any turret. They are also the only turrets in category 29, whose other
            // members are ships.
            researchCategories[5].Add(id);
            researchCategories[24].Add(id);
            researchCategories[25].Add(id);
            researchCategories[28].Add(id);
            researchCategories[29].Add(id);
            researchCategories[30].Add(id);
            // Mass drivers are tier 1 even though they sit among tier 2 turrets in id order.
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            id = 100041;
            turrets[id] = TurretType.m_b_95mmmassdriver;
            description[id] = "Design schematics for a 95mm mass driver turret.";
            tips[id] = "Medium mass driver";
            researchCosts[id] = 27500;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[5].Add(id);
            researchCategories[24].Add(id);
            researchCategories[25].Add(id);
            researchCategories[28].Add(id);
            researchCategories[29].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            id = 100042;
            turrets[id] = TurretType.l_b_130mmmassdriver;
            description[id] = "Design schematics for a 130mm mass driver turret.";
            tips[id] = "Large mass driver";
            researchCosts[id] = 39000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[5].Add(id);
            researchCategories[24].Add(id);
            researchCategories[25].Add(id);
            researchCategories[28].Add(id);
            researchCategories[29].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            id = 100043;
            turrets[id] = TurretType.m_b_graviton;
            description[id] = "Design schematics for a medium graviton turret.";
            tips[id] = "Medium graviton turret";
            researchCosts[id] = 30000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // Graviton turrets use categories 15, 26, 28 and 30. Category 15 also holds the
            // charged railguns at 100109 to 100111.
            researchCategories[15].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100044;
            turrets[id] = TurretType.l_b_graviton;
            description[id] = "Design schematics for a large graviton turret.";
            tips[id] = "Large graviton turret";
            researchCosts[id] = 49000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[15].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100045;
            turrets[id] = TurretType.h_b_graviton;
            description[id] = "Design schematics for a heavy graviton turret.";
            tips[id] = "Heavy graviton turret";
            // 85000 makes the heavy graviton the costliest graviton turret; the three steps are
            // 30000, 49000 and 85000.
            researchCosts[id] = 85000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[15].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100046;
            turrets[id] = TurretType.h_b_620mmautocannonx2;
            description[id] = "Design schematics for a dual 620mm gun turret designed for heavy mounts.";
            tips[id] = "620mm Auto Cannon 2x";
            researchCosts[id] = 80000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // The 620mm turrets at 100046, 100053 and 100054 each join only category 28 and are
            // tier 1.
            researchCategories[28].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            id = 100047;
            turrets[id] = TurretType.l_b_hellbore;
            description[id] = "Design schematics for a hellbore cannon to be attached on a large turret mount.";
            tips[id] = "Large Hellbore";
            researchCosts[id] = 55000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // The hellbore and HellHammer turrets at 100047 to 100049 join only category 33. Its
            // other members are modules from 400475 onward, so the sweep collects both kinds from
            // that list.
            researchCategories[33].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100048;
            turrets[id] = TurretType.h_b_hellbore;
            description[id] = "Design schematics for a hellbore cannon to be attached on a heavy turret mount.";
            tips[id] = "Heavy Hellbore";
            researchCosts[id] = 77500;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[33].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100049;
            turrets[id] = TurretType.h_b_hellhammer;
            description[id] = "Design schematics for a HellHammer cannon to be attached on a heavy turret mount.";
            tips[id] = "HellHammer";
            researchCosts[id] = 79000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[33].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100050;
            turrets[id] = TurretType.h_b_railgun;
            description[id] = "Design schematics for a heavy railgun to be attached on a heavy turret mount.";
            tips[id] = "Heavy Railgun";
            researchCosts[id] = 84000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // The heavy railguns at 100050 to 100052 join categories 28 and 30 only.
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100051;
            turrets[id] = TurretType.h_b_railgunx2;
            description[id] = "Design schematics for a double large railgun to be attached on a heavy turret mount.";
            tips[id] = "Double Large Railgun";
            researchCosts[id] = 82000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100052;
            turrets[id] = TurretType.h_b_railgunsuper;
            description[id] = "Design schematics for a super heavy railgun to be attached on a heavy turret mount.";
            tips[id] = "Super Heavy Railgun";
            // Among turrets, 200000 is matched only by the vortex coil at 100100 and exceeded only
            // by 250000 on 100101 and 100102.
            researchCosts[id] = 200000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100053;
            turrets[id] = TurretType.l_b_620mmautocannon;
            description[id] = "Design schematics for a 620mm gun turret designed for large mounts.";
            tips[id] = "620mm Auto Cannon";
            researchCosts[id] = 65000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[28].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            id = 100054;
            turrets[id] = TurretType.h_b_620mmautocannonx3;
            description[id] = "Design schematics for a triple 620mm gun turret designed for heavy mounts.";
            tips[id] = "620mm Triple Auto Cannon";
            researchCosts[id] = 90000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[28].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.turret;

            // The id jumps from 100054 to 100100, and nothing between them is set.
            id = 100100;
            turrets[id] = TurretType.l_b_vortex;
            description[id] = "Design schematics for a vortex coil gun to be attached on a large turret mount.";
            tips[id] = "Vortex Coil";
            researchCosts[id] = 200000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // The vortex coils at 100100 and 100101 join 30 and 31; the dual coil at 100102 joins
            // only 31.
            researchCategories[30].Add(id);
            researchCategories[31].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100101;
            turrets[id] = TurretType.h_b_vortex;
            description[id] = "Design schematics for a heavy vortex coil gun to be attached on a heavy turret mount.";
            tips[id] = "Heavy Vortex Coil";
            researchCosts[id] = 250000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[30].Add(id);
            researchCategories[31].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100102;
            turrets[id] = TurretType.h_b_vortex2;
            description[id] = "Design schematics for a dual vortex coil gun to be attached on a heavy turret mount.";
            tips[id] = "Dual Vortex Coil";
            researchCosts[id] = 250000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[31].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100103;
            // The pulse turrets at 100103 to 100108 each join categories 30 and 32 and cost 30000,
            // 40000 and 50000 by size.
            turrets[id] = TurretType.s_e_t2pulsebeam;
            description[id] = "Design schematics for a pulse beam to be attached on a small energy turret mount.";
            tips[id] = "Small pulse beam";
            researchCosts[id] = 30000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100104;
            turrets[id] = TurretType.m_e_t2pulsebeam;
            description[id] = "Design schematics for a pulse beam to be attached on a medium energy turret mount.";
            tips[id] = "Medium pulse beam";
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100105;
            turrets[id] = TurretType.l_e_t2pulsebeam;
            description[id] = "Design schematics for a pulse beam to be attached on a large energy turret mount.";
            tips[id] = "Large pulse beam";
            researchCosts[id] = 50000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100106;
            turrets[id] = TurretType.s_e_t2pulse;
            description[id] = "Design schematics for a pulse weapon to be attached on a small energy turret mount.";
            tips[id] = "Small pulse beam";
            researchCosts[id] = 30000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100107;
            turrets[id] = TurretType.m_e_t2pulse;
            description[id] = "Design schematics for a pulse weapon to be attached on a medium energy turret mount.";
            tips[id] = "Medium pulse beam";
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100108;
            turrets[id] = TurretType.l_e_t2pulse;
            description[id] = "Design schematics for a pulse weapon to be attached on a large energy turret mount.";
            tips[id] = "Large pulse beam";
            researchCosts[id] = 50000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100109;
            turrets[id] = TurretType.l_b_railgun_charged;
            description[id] = "Design schematics for a ballistic weapon to be attached on a large ballistic turret mount.";
            tips[id] = "Large charged railgun";
            researchCosts[id] = 32000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // The charged railguns at 100109 to 100111 join 15, 26, 28, 30 and 32, and the sweep
            // first meets them in category 15.
            researchCategories[15].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            // The second Add to the same category puts the id in that list twice. The unlock pass
            // skips ids already collected, so turretUnlocks still holds it once.
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100110;
            turrets[id] = TurretType.h_b_railgun_charged;
            description[id] = "Design schematics for a ballistic weapon to be attached on a heavy ballistic turret mount.";
            tips[id] = "Heavy charged railgun";
            researchCosts[id] = 42000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[15].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100111;
            turrets[id] = TurretType.sh_b_railgun_charged;
            description[id] = "Design schematics for a ballistic weapon to be attached on a super heavy ballistic turret mount.";
            tips[id] = "Super heavy charged railgun";
            researchCosts[id] = 55000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[15].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100112;
            turrets[id] = TurretType.l_b_seismic;
            description[id] = "Design schematics for a ballistic weapon";
            // The tooltip comes from TURRET_BAG.turNames, so that table must be filled before this
            // method runs. A missing type throws KeyNotFoundException here.
            tips[id] = TURRET_BAG.turNames[TurretType.l_b_seismic];
            // Ids 100112 to 100129 each cost 5000 and take 3.0, a flat price regardless of mount
            // size.
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // Category 34 collects the turrets from 100112 to 100120, and some of them also join
            // 22.
            researchCategories[34].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100113;
            turrets[id] = TurretType.l_b_stripminer;
            description[id] = "Design schematics for a ballistic weapon";
            tips[id] = TURRET_BAG.turNames[TurretType.l_b_stripminer];
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[34].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100114;
            turrets[id] = TurretType.l_b_bola;
            description[id] = "Design schematics for a ballistic weapon";
            tips[id] = TURRET_BAG.turNames[TurretType.l_b_bola];
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[34].Add(id);
            researchCategories[22].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100115;
            turrets[id] = TurretType.m_b_seismic;
            description[id] = "Design schematics for a ballistic weapon";
            tips[id] = TURRET_BAG.turNames[TurretType.m_b_seismic];
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[34].Add(id);
            researchCategories[22].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100116;
            turrets[id] = TurretType.m_b_am_canon;
            description[id] = "Design schematics for a ballistic weapon";
            tips[id] = TURRET_BAG.turNames[TurretType.m_b_am_canon];
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[34].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100117;
            turrets[id] = TurretType.m_b_am_machinegun;
            description[id] = "Design schematics for a ballistic weapon";
            tips[id] = TURRET_BAG.turNames[TurretType.m_b_am_machinegun];
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[34].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100118;
            turrets[id] = TurretType.t_b_am_machinegun;
            description[id] = "Design schematics for a ballistic weapon";
            tips[id] = TURRET_BAG.turNames[TurretType.t_b_am_machinegun];
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[34].Add(id);
            researchCategories[22].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100119;
            turrets[id] = TurretType.s_b_am_machinegun;
            description[id] = "Design schematics for a ballistic weapon";
            tips[id] = TURRET_BAG.turNames[TurretType.s_b_am_machinegun];
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[34].Add(id);
            researchCategories[22].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100120;
            turrets[id] = TurretType.s_b_seismic;
            description[id] = "Design schematics for a ballistic weapon";
            tips[id] = TURRET_BAG.turNames[TurretType.s_b_seismic];
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[34].Add(id);
            researchCategories[22].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100121;
            turrets[id] = TurretType.l_b_am_canon;
            description[id] = "Design schematics for a ballistic weapon";
            // Reads the turret type stored one line above, so this line must stay after the
            // turrets assignment.
            tips[id] = TURRET_BAG.turNames[turrets[id]];
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[22].Add(id);
            // Category 35 holds turrets 100121 to 100123 and 100125 to 100127, and later the
            // modules 401063 to 401066.
            researchCategories[35].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100122;
            turrets[id] = TurretType.l_b_am_rifle;
            description[id] = "Design schematics for a ballistic weapon";
            tips[id] = TURRET_BAG.turNames[turrets[id]];
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[22].Add(id);
            researchCategories[35].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100123;
            turrets[id] = TurretType.l_b_2x_am_canon;
            description[id] = "Design schematics for a ballistic weapon";
            tips[id] = TURRET_BAG.turNames[turrets[id]];
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[22].Add(id);
            researchCategories[35].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100124;
            turrets[id] = TurretType.h_b_am_artillery;
            description[id] = "Design schematics for a ballistic weapon";
            tips[id] = TURRET_BAG.turNames[turrets[id]];
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // Category 36 holds 100124, 100128 and 100129 and nothing else.
            researchCategories[36].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100125;
            turrets[id] = TurretType.h_b_metalstorm;
            description[id] = "Design schematics for a ballistic weapon";
            tips[id] = TURRET_BAG.turNames[turrets[id]];
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[22].Add(id);
            researchCategories[35].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100126;
            turrets[id] = TurretType.h_b_3x_am_canon;
            description[id] = "Design schematics for a ballistic weapon";
            tips[id] = TURRET_BAG.turNames[turrets[id]];
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[22].Add(id);
            researchCategories[35].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100127;
            turrets[id] = TurretType.sh_b_graviton;
            description[id] = "Design schematics for a ballistic weapon";
            tips[id] = TURRET_BAG.turNames[turrets[id]];
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[22].Add(id);
            researchCategories[35].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            // The u suffix makes the literal uint explicitly. It has the same effect as the
            // implicit conversions used by earlier ids.
            id = 100128u;
            turrets[id] = TurretType.sh_b_wrath;
            description[id] = "Design schematics for a ballistic weapon";
            tips[id] = TURRET_BAG.turNames[turrets[id]];
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[36].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.turret;

            id = 100129u;
            turrets[id] = TurretType.h_e_chaoswave;
            description[id] = "Design schematics for a ballistic weapon";
            tips[id] = TURRET_BAG.turNames[turrets[id]];
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[36].Add(id);
            // This is the only turret entry at tier 3.
            tier[id] = 3;
            researchType[id] = ResearchType.turret;

            /*********end turret loot********/

            /***** Crystal mutation loot ******/
            id = 200000;
            // Crystal gene entries set no tier or researchType. Lookups in those two tables for
            // 2000xx ids need TryGetValue or ContainsKey.
            crystalTypes[id] = Color.Purple;
            // The description only names the colour; what the code stores is the Color in
            // crystalTypes on the line above.
            description[id] = "A gene for crystal farm plots: gives the organism a chance for " +
                "spontaneous mutation. The mutation affects the crystal's chemical composition " +
                "causing a purple coloration and increased crystal yeild from harvesting.";
            tips[id] = "Crystal gene";
            researchCosts[id] = 100000;
            researchTimes[id] = 3.0f;
            // The mutation genes are exclusive, while the growth genes below are not. Cost steps
            // 100000 per colour, from 100000 up to 500000.
            exclusive[id] = true;

            id = 200001;
            // crystalTypes is a separate table from modules, so these colours are never looked up
            // in TILEBAG by the check at the end of the method.
            crystalTypes[id] = Color.Orange;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: gives the organism a chance for " +
                "spontaneous mutation. The mutation affects the crystal's chemical composition " +
                "causing a orange coloration and increased crystal yeild from harvesting.";
            researchCosts[id] = 200000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;

            id = 200002;
            crystalTypes[id] = Color.Blue;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: gives the organism a chance for " +
                "spontaneous mutation. The mutation affects the crystal's chemical composition " +
                "causing a blue coloration and increased crystal yeild from harvesting.";
            researchCosts[id] = 300000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;

            id = 200003;
            crystalTypes[id] = Color.Green;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: gives the organism a chance for " +
                "spontaneous mutation. The mutation affects the crystal's chemical composition " +
                "causing a green coloration and increased crystal yeild from harvesting.";
            researchCosts[id] = 400000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;

            id = 200004;
            crystalTypes[id] = Color.Red;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: gives the organism a chance for " +
                "spontaneous mutation. The mutation affects the crystal's chemical composition " +
                "causing a red coloration and increased crystal yeild from harvesting.";
            researchCosts[id] = 500000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;

            /********end mutation loot*******/

            /***growth mods***/
            id = 200005;
            // The additive size bonus matches the number in the description: +5, +10, +15 or +20.
            // Costs step by 16000 per level.
            sizeMods[id] = 5;
            // Each gene id has a key in exactly one effect table: crystalTypes, sizeMods, the four
            // potency and frequency tables, or growAmtMods. Checking which table contains the id
            // therefore identifies the gene's effect.
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases their maximum size by 5.";
            researchCosts[id] = 16000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            id = 200006;
            sizeMods[id] = 10;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases their maximum size by 10.";
            researchCosts[id] = 32000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            id = 200007;
            sizeMods[id] = 15;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases their maximum size by 15.";
            researchCosts[id] = 48000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            id = 200008;
            sizeMods[id] = 20;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases their maximum size by 20.";
            researchCosts[id] = 64000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            /******end growth mods *********/
            /*** Farm crystal growth potency mods ***/
            id = 200009;
            // Stored as a multiplier: 1.025 means a 2.5% higher chance. For example, a base chance
            // of 0.4 becomes 0.41.
            growthPotencyMods[id] = 1.025f;
            // All 29 gene entries, 200000 to 200028, share this tooltip; only the description and
            // the effect table tell them apart.
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases the chance " +
                "your crystals will increase their mass each growth cycle. 2.5% increased " +
                "chance";
            // Each growth gene family uses the same four costs, 16000, 32000, 48000 and 64000, so
            // cost tracks the level within a family and not the family.
            researchCosts[id] = 16000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            id = 200010;
            // Multipliers rise by 0.025 per level: 1.025, 1.05, 1.075, 1.1. With a base chance of
            // 0.5, level four gives 0.55.
            growthPotencyMods[id] = 1.05f;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases the chance " +
                "your crystals will increase their mass each growth cycle. 5% increased " +
                "chance";
            researchCosts[id] = 32000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            id = 200011;
            growthPotencyMods[id] = 1.075f;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases the chance " +
                "your crystals will increase their mass each growth cycle. 7.5% increased " +
                "chance";
            researchCosts[id] = 48000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            id = 200012;
            growthPotencyMods[id] = 1.1f;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases the chance " +
                "your crystals will increase their mass each growth cycle. 10% increased " +
                "chance";
            researchCosts[id] = 64000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            /******end growth potency mods *****/

            /*** Farm crystal spread potency mods ***/
            id = 200013;
            // Same multiplier scheme as growth potency: 1.025, 1.05, 1.075 and 1.1 stand for
            // +2.5%, +5%, +7.5% and +10%.
            spreadPotencyMods[id] = 1.025f;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases the chance " +
                "your crystals will successfully spread to nearby tiles. 2.5% increased " +
                "chance";
            researchCosts[id] = 16000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            id = 200014;
            spreadPotencyMods[id] = 1.05f;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases the chance " +
                "your crystals will successfully spread to nearby tiles. 5% increased " +
                "chance";
            researchCosts[id] = 32000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            id = 200015;
            spreadPotencyMods[id] = 1.075f;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases the chance " +
                "your crystals will successfully spread to nearby tiles. 7.5% increased " +
                "chance";
            researchCosts[id] = 48000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            id = 200016;
            spreadPotencyMods[id] = 1.1f;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases the chance " +
                "your crystals will successfully spread to nearby tiles. 10% increased " +
                "chance";
            researchCosts[id] = 64000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            /******end spread potency mods *****/

            /*** Farm growth amount mods ***/
            id = 200017;
            // Growth amount is an additive whole number of mass per cycle, not a multiplier.
            growAmtMods[id] = 1;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases the amount of mass " +
                "added each successful growth cycle. mass per cycle increased by 1";
            researchCosts[id] = 16000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            id = 200018;
            // Amounts 1 to 4 are added directly. For example, a plot that gains 3 mass per cycle
            // gains 5 with this gene.
            growAmtMods[id] = 2;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases the amount of mass " +
                "added each successful growth cycle. mass per cycle increased by 2";
            researchCosts[id] = 32000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            id = 200019;
            growAmtMods[id] = 3;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases the amount of mass " +
                "added each successful growth cycle. mass per cycle increased by 3";
            researchCosts[id] = 48000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            id = 200020;
            growAmtMods[id] = 4;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases the amount of mass " +
                "added each successful growth cycle. mass per cycle increased by 4";
            researchCosts[id] = 64000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            /******end growth amount mods *****/

            /*** Farm growth frequency mods ***/
            id = 200021;
            // A frequency multiplier: 1.1 makes growth cycles occur 10% more often.
            growthFrequencyMods[id] = 1.025f;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases the the speed of your " +
                "crystal's growth cycle. 2.5% increased growth frequency";
            researchCosts[id] = 16000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            id = 200022;
            growthFrequencyMods[id] = 1.05f;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases the the speed of your " +
                "crystal's growth cycle. 5% increased growth frequency";
            researchCosts[id] = 32000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            id = 200023;
            growthFrequencyMods[id] = 1.075f;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases the the speed of your " +
                "crystal's growth cycle. 7.5% increased growth frequency";
            researchCosts[id] = 48000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            id = 200024;
            growthFrequencyMods[id] = 1.1f;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases the the speed of your " +
                "crystal's growth cycle. 10% increased growth frequency";
            researchCosts[id] = 64000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            /***** end growth frequency mods ********/

            /*** Farm spread frequency mods ***/
            id = 200025;
            // Spread frequency uses the same four multipliers, 1.025 through 1.1, as the growth
            // frequency and potency families.
            spreadFrequencyMods[id] = 1.025f;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases the rate at which your " +
                "crystals release spores into nearby tiles. 2.5% increased rate of spread " +
                "attempts";
            researchCosts[id] = 16000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            id = 200026;
            // The stored multiplier is 1.05, a 5% increase, and it is what gets applied regardless
            // of the text.
            spreadFrequencyMods[id] = 1.05f;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases the rate at which your " +
                "crystals release spores into nearby tiles. 2.5% increased rate of spread " +
                "attempts";
            researchCosts[id] = 32000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            id = 200027;
            spreadFrequencyMods[id] = 1.075f;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases the rate at which your " +
                "crystals release spores into nearby tiles. 7.5% increased rate of spread " +
                "attempts";
            researchCosts[id] = 48000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            id = 200028;
            spreadFrequencyMods[id] = 1.1f;
            tips[id] = "Crystal gene";
            description[id] = "A gene for crystal farm plots: increases the rate at which your " +
                "crystals release spores into nearby tiles. 10% increased rate of spread " +
                "attempts";
            researchCosts[id] = 64000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;

            /***** end spread frequency mods ********/

            /*** Station energy mods ***/
            id = 300000;
            // Capacity values grow tenfold per entry, and so do costs: 1000 for 800, 10000 for
            // 8000, 100000 for 80000. Non-exclusive, so they can be taken repeatedly.
            capMods[id] = 1000;
            // The tooltip names the multiple (x10, x100), while capMods holds the actual amount
            // added.
            tips[id] = "Station Capacity Upgrade";
            description[id] = "Repair some of the disabled or broken capacitors that once " +
                "powered this old station in order to increase its energy capacity by 1000. " +
                "This will allow you to spawn larger and more powerful ship types.";
            // At every level the cost is 0.8 of the capacity gained: 800 for 1000, 8000 for 10000,
            // 80000 for 100000.
            researchCosts[id] = 800;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;
            tier[id] = 0;
            researchType[id] = ResearchType.station;

            id = 300001;
            capMods[id] = 10000;
            tips[id] = "Station Capacity Upgrade x10";
            description[id] = "Repair some of the disabled or broken capacitors that once " +
                "powered this old station in order to increase its energy capacity by 10000. " +
                "This will allow you to spawn larger and more powerful ship types.";
            researchCosts[id] = 8000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;
            tier[id] = 0;
            researchType[id] = ResearchType.station;

            id = 300002;
            capMods[id] = 100000;
            tips[id] = "Station Capacity Upgrade x100";
            description[id] = "Repair some of the disabled or broken capacitors that once " +
                "powered this old station in order to increase its energy capacity by 100000. " +
                "This will allow you to spawn larger and more powerful ship types.";
            researchCosts[id] = 80000;
            researchTimes[id] = 3.0f;
            exclusive[id] = false;
            tier[id] = 0;
            researchType[id] = ResearchType.station;

            /****** end stationstation energy mods ****/

            /******crew upgrades ***********/
            id = 300100;
            // Slot order is fixed by these array indexes, not by the research ids. Each unlock
            // stands for one extra team member.
            crewUnlocks[0] = id;
            tips[id] = "Subspace tube";
            description[id] = "Plans for a subspace tube. One of your cloning vats could be fully " +
                "repaired if you had a replacement subspace tube. Adds +1 to maximum team size.";
            // The five crew slots cost 8000, 2000, 16000, 32000 and 64000 in array order.
            researchCosts[id] = 8000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 0;
            researchType[id] = ResearchType.station;

            id = 300101;
            crewUnlocks[1] = id;
            tips[id] = "Remote brain transmitter";
            description[id] = "This station is equipped with cloning vats but only yours is fully " +
                "fuctioning. A bit of research time might allow integration of a second remote brain " +
                "transmitter, allowing a conciousness transfer on death, to a new victim of your " +
                "mistakes. With a second working vat we can recreate a friend for you. Adds +1 to " +
                "maximum team size.";
            // This second slot costs less than the first, so the cost does not rise with the slot
            // index.
            researchCosts[id] = 2000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 0;
            researchType[id] = ResearchType.station;

            id = 300102;
            crewUnlocks[2] = id;
            tips[id] = "Fluid filtration system";
            description[id] = "Plans for a fluid filtration system. The moral implications of growing a " +
                "clone in a soup of its own waste has overwhelmed the station's cloning vat safety checks. " +
                "With this device you can finally replace that filter and activate another working cloning " +
                "vat. Adds +1 to maximum team size.";
            // From the third slot on, the cost doubles each time: 16000, 32000, 64000.
            researchCosts[id] = 16000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 0;
            researchType[id] = ResearchType.station;

            id = 300103;
            crewUnlocks[3] = id;
            tips[id] = "Serenity unit";
            description[id] = "Helitech cloning alliance associates would like it's customers to feel " +
                "morally secure knowing that cloning is a painless process. As a result, any cloning vat " +
                "bearing the HCAA seal of approval has software ensuring it will not operate without a " +
                "working scream silencer and melancholy simulation holo screen in place. With this research " +
                "one of your cloning vats can be brought back up to code and reactivated. Adds +1 to " +
                "maximum team size.";
            researchCosts[id] = 32000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // Only the last two crew unlocks belong to a category.
            researchCategories[16].Add(id);
            tier[id] = 0;
            researchType[id] = ResearchType.station;

            id = 300104;
            // Index 4 is the last slot of the five-element crewUnlocks array. A sixth crew unlock
            // would need the array size changed too, or the write throws IndexOutOfRangeException.
            crewUnlocks[4] = id;
            tips[id] = "HCAA spec glass canopy";
            description[id] = "One of your cloning vats has a hole it its glass canopy. While the vat's software " +
                "is perfectly willing to operate, it won't produce viable clones until you research this canopy " +
                "replacement. Adds +1 to maximum team size.";
            researchCosts[id] = 64000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // Categories hold these crew ids, but the ids have no key in modules or turrets, so
            // the unlock sweep skips them.
            researchCategories[16].Add(id);
            tier[id] = 0;
            researchType[id] = ResearchType.station;

            /*******module unlocks*******/
            id = 400000;
            // Modules are identified by a colour key, not a name. Every colour stored in this
            // table must match a module known to TILEBAG, or the check at the end throws. Module
            // entries carry no tooltip or description.
            Color modulCol = new Color(144, 231, 22);
            // modules stores the Color value, so giving modulCol a new colour in the next block
            // leaves this entry as it is.
            modules[id] = modulCol;
            // Ids 400000 to 400004 cost 6000 to 10000 in steps of 1000.
            researchCosts[id] = 6000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // Category 10 holds exactly ids 400000 to 400004.
            researchCategories[10].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400001;
            modulCol = new Color(144, 235, 22);
            modules[id] = modulCol;
            researchCosts[id] = 7000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[10].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400002;
            modulCol = new Color(144, 239, 22);
            modules[id] = modulCol;
            researchCosts[id] = 8000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[10].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400003;
            modulCol = new Color(144, 240, 22);
            modules[id] = modulCol;
            researchCosts[id] = 9000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[10].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400004;
            modulCol = new Color(144, 241, 22);
            modules[id] = modulCol;
            researchCosts[id] = 10000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[10].Add(id);
            // 400004 is the only one of its group to join more than category 10, adding 19, 22 and
            // 27.
            researchCategories[19].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            // Module ids are grouped in hundreds; the group number is part of the id, not stored
            // separately.
            id = 400050;
            // 400050 and 400051 join no category, so the sweep never adds them to moduleUnlocks.
            modulCol = new Color(144, 4, 22);
            modules[id] = modulCol;
            researchCosts[id] = 10000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400051;
            modulCol = new Color(51, 51, 51);
            modules[id] = modulCol;
            researchCosts[id] = 10000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400100;
            modulCol = new Color(144, 242, 22);
            modules[id] = modulCol;
            researchCosts[id] = 12000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // Category 11 holds exactly ids 400100 to 400104.
            researchCategories[11].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400101;
            modulCol = new Color(144, 243, 22);
            modules[id] = modulCol;
            researchCosts[id] = 16000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[11].Add(id);
            researchCategories[19].Add(id);
            researchCategories[20].Add(id);
            researchCategories[21].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400102;
            modulCol = new Color(144, 244, 22);
            modules[id] = modulCol;
            // Costs in this group are not ordered by id: 12000, 16000, 4000, 3500 and 2000.
            researchCosts[id] = 4000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[11].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400103;
            modulCol = new Color(145, 63, 22);
            modules[id] = modulCol;
            researchCosts[id] = 3500;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[11].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400104;
            modulCol = new Color(145, 254, 22);
            modules[id] = modulCol;
            researchCosts[id] = 2000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[11].Add(id);
            researchCategories[19].Add(id);
            researchCategories[20].Add(id);
            researchCategories[21].Add(id);
            researchCategories[27].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            // Ids 400200 to 400223 are tier 2, cost 40000 each and join no category, so none of
            // them reaches moduleUnlocks through the sweep.
            id = 400200;
            modulCol = new Color(144, 250, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400201;
            modulCol = new Color(145, 0, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400202;
            modulCol = new Color(145, 4, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400203;
            modulCol = new Color(145, 8, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400204;
            modulCol = new Color(145, 10, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400205;
            modulCol = new Color(145, 12, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400206;
            modulCol = new Color(145, 14, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400207;
            modulCol = new Color(145, 16, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400208;
            modulCol = new Color(145, 18, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400209;
            modulCol = new Color(145, 19, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400210;
            modulCol = new Color(145, 23, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400211;
            modulCol = new Color(145, 27, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400212;
            modulCol = new Color(145, 31, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400213;
            modulCol = new Color(145, 35, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400214;
            modulCol = new Color(145, 41, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400215;
            modulCol = new Color(145, 75, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400216;
            modulCol = new Color(145, 79, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400217;
            modulCol = new Color(145, 83, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400218;
            modulCol = new Color(145, 87, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400219;
            modulCol = new Color(145, 91, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400220;
            modulCol = new Color(145, 95, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400221;
            modulCol = new Color(145, 97, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400222;
            modulCol = new Color(145, 107, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400223;
            modulCol = new Color(145, 196, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400300;
            // Ids 400300 to 400310 are tier 1 and join no category. Most cost 6000, with 9000 on
            // 400303 and 5000 on 400309 and 400310.
            modulCol = new Color(145, 112, 22);
            modules[id] = modulCol;
            researchCosts[id] = 6000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400301;
            modulCol = new Color(145, 114, 22);
            modules[id] = modulCol;
            researchCosts[id] = 6000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400302;
            modulCol = new Color(145, 116, 22);
            modules[id] = modulCol;
            researchCosts[id] = 6000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400303;
            modulCol = new Color(145, 120, 22);
            modules[id] = modulCol;
            researchCosts[id] = 9000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400304;
            modulCol = new Color(145, 122, 22);
            modules[id] = modulCol;
            researchCosts[id] = 6000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400305;
            modulCol = new Color(145, 124, 22);
            modules[id] = modulCol;
            researchCosts[id] = 6000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400306;
            modulCol = new Color(145, 128, 22);
            modules[id] = modulCol;
            researchCosts[id] = 6000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400307;
            modulCol = new Color(145, 132, 22);
            modules[id] = modulCol;
            researchCosts[id] = 6000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400308;
            modulCol = new Color(145, 133, 22);
            modules[id] = modulCol;
            researchCosts[id] = 6000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400309;
            modulCol = new Color(145, 168, 22);
            modules[id] = modulCol;
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400310;
            // Modules with no category are never collected into moduleUnlocks by the pass below,
            // except the one forced in afterward.
            modulCol = new Color(145, 176, 22);
            modules[id] = modulCol;
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400400;
            modulCol = new Color(144, 218, 22);
            modules[id] = modulCol;
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // 400400 joins eight categories: 0, 19, 20, 21, 23, 24, 27 and 30. Category 0 is swept
            // first, so this is the first module the sweep adds to an empty moduleUnlocks.
            researchCategories[0].Add(id);
            researchCategories[19].Add(id);
            researchCategories[20].Add(id);
            researchCategories[21].Add(id);
            researchCategories[23].Add(id);
            researchCategories[24].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400401;
            modulCol = new Color(144, 92, 22);
            modules[id] = modulCol;
            researchCosts[id] = 8000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[0].Add(id);
            researchCategories[19].Add(id);
            researchCategories[20].Add(id);
            researchCategories[21].Add(id);
            researchCategories[23].Add(id);
            researchCategories[24].Add(id);
            researchCategories[27].Add(id);
            // 400401 to 400403 are tier 2 although 400400 is tier 1. Costs rise 5000, 8000, 12000,
            // 15000 across the four.
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400402;
            modulCol = new Color(144, 93, 22);
            modules[id] = modulCol;
            researchCosts[id] = 12000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[0].Add(id);
            researchCategories[19].Add(id);
            researchCategories[20].Add(id);
            researchCategories[22].Add(id);
            researchCategories[23].Add(id);
            researchCategories[24].Add(id);
            researchCategories[27].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400403;
            modulCol = new Color(144, 94, 22);
            modules[id] = modulCol;
            researchCosts[id] = 15000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[0].Add(id);
            researchCategories[23].Add(id);
            researchCategories[24].Add(id);
            researchCategories[25].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400404;
            modulCol = new Color(145, 74, 22);
            modules[id] = modulCol;
            researchCosts[id] = 25000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // Category 2 holds 400404, 400405, 401043 and 401044.
            researchCategories[2].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400405;
            modulCol = new Color(145, 181, 22);
            modules[id] = modulCol;
            researchCosts[id] = 50000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[2].Add(id);
            researchCategories[30].Add(id);
            researchCategories[31].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400450;
            modulCol = new Color(144, 182, 22);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // The module ids 400450 to 400457 each join category 31, and some add 25 or 26
            // together with 28.
            researchCategories[25].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            researchCategories[31].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400451;
            modulCol = new Color(144, 194, 22);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[25].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            researchCategories[31].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400452;
            modulCol = new Color(144, 186, 22);
            modules[id] = modulCol;
            researchCosts[id] = 30000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[31].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400453;
            modulCol = new Color(144, 198, 22);
            modules[id] = modulCol;
            researchCosts[id] = 30000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[31].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400454;
            modulCol = new Color(144, 190, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // 400454 and 400455 join only 31, while 400478 and 400479 reuse their colours and join
            // only 33.
            researchCategories[31].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400455;
            modulCol = new Color(144, 202, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[31].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400456;
            modulCol = new Color(145, 194, 22);
            modules[id] = modulCol;
            researchCosts[id] = 55000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[25].Add(id);
            researchCategories[28].Add(id);
            researchCategories[31].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400457;
            modulCol = new Color(145, 192, 22);
            modules[id] = modulCol;
            researchCosts[id] = 45000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[31].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400470;
            modulCol = new Color(8, 127, 69);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400471;
            modulCol = new Color(144, 211, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[25].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400472;
            modulCol = new Color(144, 210, 22);
            modules[id] = modulCol;
            researchCosts[id] = 90000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400473;
            modulCol = new Color(145, 103, 22);
            modules[id] = modulCol;
            researchCosts[id] = 10000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400474;
            modulCol = new Color(144, 223, 22);
            modules[id] = modulCol;
            // 200000 is the highest module cost up to this point; only the tier 3 and tier 4
            // modules near the end cost more.
            researchCosts[id] = 200000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400475;
            // Colours are compared on all components, so (145, 163, 24) and (145, 163, 22) would
            // be different keys. Each value must match a TILEBAG module exactly.
            modulCol = new Color(145, 163, 24);
            modules[id] = modulCol;
            researchCosts[id] = 25000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            // The category Add may come before or after the tier and type lines; order within a
            // block does not matter.
            researchCategories[33].Add(id);

            id = 400476;
            modulCol = new Color(145, 220, 24);
            modules[id] = modulCol;
            researchCosts[id] = 25000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[33].Add(id);

            id = 400477;
            modulCol = new Color(145, 167, 24);
            modules[id] = modulCol;
            researchCosts[id] = 80000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[33].Add(id);

            id = 400478;
            // This colour repeats the one for 400454, and 400479 repeats 400455. Two research ids
            // can unlock the same module.
            modulCol = new Color(144, 190, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[33].Add(id);

            id = 400479;
            modulCol = new Color(144, 202, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[33].Add(id);

            id = 400480;
            modulCol = new Color(144, 246, 22);
            modules[id] = modulCol;
            researchCosts[id] = 8000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            // 400480 and 400481 cost 8000 each and share 22, 27 and 30, with 13 on the first and 8
            // on the second.
            researchCategories[13].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);

            id = 400481;
            modulCol = new Color(145, 155, 24);
            modules[id] = modulCol;
            researchCosts[id] = 8000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[8].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);

            id = 400482;
            modulCol = new Color(145, 169, 24);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[33].Add(id);

            // Ids 400500 to 400502 and 400505 join no category, so only the other ids in this
            // group can reach moduleUnlocks through the sweep.
            id = 400500;
            modulCol = new Color(144, 100, 22);
            modules[id] = modulCol;
            researchCosts[id] = 8000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400501;
            modulCol = new Color(145, 110, 22);
            modules[id] = modulCol;
            researchCosts[id] = 7000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400502;
            modulCol = new Color(145, 156, 22);
            modules[id] = modulCol;
            researchCosts[id] = 10000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400503;
            modulCol = new Color(145, 164, 22);
            modules[id] = modulCol;
            researchCosts[id] = 11000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[21].Add(id);
            researchCategories[27].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400504;
            modulCol = new Color(145, 226, 22);
            modules[id] = modulCol;
            researchCosts[id] = 12000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // Category 18 holds 400504, 400506, 400507 and 400508.
            researchCategories[18].Add(id);
            researchCategories[20].Add(id);
            researchCategories[21].Add(id);
            researchCategories[27].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400505;
            modulCol = new Color(145, 135, 22);
            modules[id] = modulCol;
            researchCosts[id] = 12000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400506;
            modulCol = new Color(145, 152, 22);
            modules[id] = modulCol;
            researchCosts[id] = 12000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[18].Add(id);
            researchCategories[19].Add(id);
            researchCategories[20].Add(id);
            researchCategories[21].Add(id);
            researchCategories[27].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400507;
            modulCol = new Color(145, 144, 22);
            modules[id] = modulCol;
            researchCosts[id] = 12000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[18].Add(id);
            researchCategories[19].Add(id);
            researchCategories[20].Add(id);
            researchCategories[21].Add(id);
            researchCategories[27].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            id = 400508;
            modulCol = new Color(145, 140, 22);
            modules[id] = modulCol;
            researchCosts[id] = 12000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[18].Add(id);
            tier[id] = 1;
            researchType[id] = ResearchType.module;

            // Ids 400600 to 400614 and 400616 join no category; 400615 is the only one in this
            // group that does.
            id = 400600;
            modulCol = new Color(144, 29, 22);
            modules[id] = modulCol;
            researchCosts[id] = 12000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400601;
            modulCol = new Color(144, 31, 22);
            modules[id] = modulCol;
            researchCosts[id] = 12000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400602;
            modulCol = new Color(144, 33, 22);
            modules[id] = modulCol;
            researchCosts[id] = 12000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400603;
            modulCol = new Color(144, 35, 22);
            modules[id] = modulCol;
            researchCosts[id] = 12000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400604;
            modulCol = new Color(144, 39, 22);
            modules[id] = modulCol;
            researchCosts[id] = 12000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400605;
            modulCol = new Color(144, 43, 22);
            modules[id] = modulCol;
            researchCosts[id] = 12000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400606;
            modulCol = new Color(144, 44, 22);
            modules[id] = modulCol;
            researchCosts[id] = 12000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400607;
            modulCol = new Color(144, 98, 22);
            modules[id] = modulCol;
            researchCosts[id] = 12000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            // 400616 is written before 400608. The tables are keyed by id and this id joins no
            // category, so its position among the blocks changes nothing.
            id = 400616;
            modulCol = new Color(144, 55, 22);
            modules[id] = modulCol;
            researchCosts[id] = 12000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400608;
            modulCol = new Color(144, 59, 22);
            modules[id] = modulCol;
            researchCosts[id] = 12000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400609;
            modulCol = new Color(144, 79, 22);
            modules[id] = modulCol;
            researchCosts[id] = 12000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400610;
            modulCol = new Color(144, 110, 22);
            modules[id] = modulCol;
            researchCosts[id] = 14000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400611;
            modulCol = new Color(144, 46, 22);
            modules[id] = modulCol;
            // 1000 is the lowest module cost, shared by 400611, 400612 and 400613.
            researchCosts[id] = 1000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400612;
            modulCol = new Color(145, 234, 22);
            modules[id] = modulCol;
            researchCosts[id] = 1000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400613;
            modulCol = new Color(145, 242, 22);
            modules[id] = modulCol;
            researchCosts[id] = 1000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400614;
            modulCol = new Color(144, 48, 22);
            modules[id] = modulCol;
            researchCosts[id] = 10000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400615;
            modulCol = new Color(145, 70, 22);
            modules[id] = modulCol;
            researchCosts[id] = 10000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // These Adds are not in index order. The sweep goes by category index, so 400615 is
            // collected when category 8 is reached, the lowest index it belongs to, not at 30.
            researchCategories[30].Add(id);
            researchCategories[8].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400700;
            modulCol = new Color(144, 51, 22);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // Category 13 holds 400480, 400700 to 400708 and 400717 to 400719. It is swept just
            // before category 14.
            researchCategories[13].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400701;
            modulCol = new Color(144, 67, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[13].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400702;
            modulCol = new Color(144, 71, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[13].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400703;
            modulCol = new Color(144, 83, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[13].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400704;
            modulCol = new Color(144, 120, 22);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[13].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400705;
            modulCol = new Color(144, 124, 22);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[13].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400706;
            modulCol = new Color(144, 128, 22);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[13].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400707;
            modulCol = new Color(144, 132, 22);
            modules[id] = modulCol;
            researchCosts[id] = 25000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[13].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400708;
            modulCol = new Color(144, 136, 22);
            modules[id] = modulCol;
            researchCosts[id] = 30000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[13].Add(id);
            // 400708 drops 22 and 27 in favour of 25 and 28, a pair also used by several ship and
            // turret ids.
            researchCategories[25].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400709;
            modulCol = new Color(145, 136, 22);
            modules[id] = modulCol;
            researchCosts[id] = 15000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400710;
            modulCol = new Color(145, 138, 22);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400711;
            modulCol = new Color(145, 72, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[23].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400712;
            modulCol = new Color(145, 135, 24);
            modules[id] = modulCol;
            researchCosts[id] = 5000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // 5000 is the lowest cost in the 4007xx group, and 400712 joins only category 31.
            researchCategories[31].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400713;
            modulCol = new Color(145, 137, 24);
            modules[id] = modulCol;
            researchCosts[id] = 60000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // 400713 joins no category, so at 60000 it never appears in moduleUnlocks.
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400714;
            modulCol = new Color(145, 143, 24);
            modules[id] = modulCol;
            researchCosts[id] = 35000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[25].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400715;
            modulCol = new Color(145, 147, 24);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[25].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400716;
            modulCol = new Color(145, 149, 24);
            modules[id] = modulCol;
            researchCosts[id] = 50000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[25].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400717;
            modulCol = new Color(145, 55, 22);
            modules[id] = modulCol;
            researchCosts[id] = 17000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[13].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400718;
            modulCol = new Color(145, 59, 22);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[13].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400719;
            modulCol = new Color(146, 4, 22);
            modules[id] = modulCol;
            researchCosts[id] = 30000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[13].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            researchCategories[31].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400800;
            modulCol = new Color(144, 87, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // Category 14 holds 400800 to 400808 and is swept right after category 13.
            researchCategories[14].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400801;
            modulCol = new Color(144, 88, 22);
            modules[id] = modulCol;
            researchCosts[id] = 15000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[14].Add(id);
            researchCategories[23].Add(id);
            researchCategories[24].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400802;
            modulCol = new Color(144, 90, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[14].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400803;
            modulCol = new Color(144, 95, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[14].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400804;
            modulCol = new Color(144, 96, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[14].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400805;
            modulCol = new Color(144, 112, 22);
            modules[id] = modulCol;
            researchCosts[id] = 10000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[14].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400806;
            modulCol = new Color(144, 116, 22);
            modules[id] = modulCol;
            researchCosts[id] = 14000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[14].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400807;
            modulCol = new Color(144, 140, 22);
            modules[id] = modulCol;
            researchCosts[id] = 15000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[14].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400808;
            modulCol = new Color(144, 142, 22);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[14].Add(id);
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            // 400899 sits between the 4008xx and 4009xx groups and shares the 22, 27, 30 set with
            // ids 400900 to 400904.
            id = 400899;
            modulCol = new Color(144, 24, 22);
            modules[id] = modulCol;
            researchCosts[id] = 30000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400900;
            modulCol = new Color(144, 0, 22);
            modules[id] = modulCol;
            researchCosts[id] = 15000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400901;
            modulCol = new Color(144, 20, 22);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400902;
            modulCol = new Color(144, 17, 22);
            modules[id] = modulCol;
            researchCosts[id] = 30000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400903;
            modulCol = new Color(144, 18, 22);
            modules[id] = modulCol;
            researchCosts[id] = 38000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400904;
            modulCol = new Color(144, 19, 22);
            modules[id] = modulCol;
            researchCosts[id] = 35000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[22].Add(id);
            researchCategories[27].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400905;
            modulCol = new Color(144, 28, 22);
            modules[id] = modulCol;
            researchCosts[id] = 50000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // 400905 takes 25, 28 and 30 instead of the 22, 27, 30 set of its neighbours.
            researchCategories[25].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 400906;
            modulCol = new Color(145, 182, 22);
            modules[id] = modulCol;
            researchCosts[id] = 80000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[30].Add(id);
            researchCategories[31].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401000;
            // Ids 401000 to 401011 cost 18000 each, and 401012 to 401029 cost 20000 each. None of
            // them joins a category, so the sweep collects none.
            modulCol = new Color(144, 146, 22);
            modules[id] = modulCol;
            researchCosts[id] = 18000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401001;
            modulCol = new Color(144, 150, 22);
            modules[id] = modulCol;
            researchCosts[id] = 18000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401002;
            modulCol = new Color(144, 154, 22);
            modules[id] = modulCol;
            researchCosts[id] = 18000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401003;
            modulCol = new Color(144, 158, 22);
            modules[id] = modulCol;
            researchCosts[id] = 18000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401004;
            modulCol = new Color(144, 162, 22);
            modules[id] = modulCol;
            researchCosts[id] = 18000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401005;
            modulCol = new Color(144, 166, 22);
            modules[id] = modulCol;
            researchCosts[id] = 18000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401006;
            modulCol = new Color(144, 170, 22);
            modules[id] = modulCol;
            researchCosts[id] = 18000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401007;
            modulCol = new Color(144, 172, 22);
            modules[id] = modulCol;
            researchCosts[id] = 18000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401008;
            modulCol = new Color(144, 174, 22);
            modules[id] = modulCol;
            researchCosts[id] = 18000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401009;
            modulCol = new Color(144, 176, 22);
            modules[id] = modulCol;
            researchCosts[id] = 18000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401010;
            modulCol = new Color(144, 178, 22);
            modules[id] = modulCol;
            researchCosts[id] = 18000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401011;
            modulCol = new Color(144, 180, 22);
            modules[id] = modulCol;
            researchCosts[id] = 18000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401012;
            modulCol = new Color(145, 0, 24);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401013;
            modulCol = new Color(145, 2, 24);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401014;
            modulCol = new Color(145, 4, 24);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401015;
            modulCol = new Color(145, 6, 24);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401016;
            modulCol = new Color(145, 10, 24);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401017;
            modulCol = new Color(145, 14, 24);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401018;
            modulCol = new Color(145, 18, 24);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401019;
            modulCol = new Color(145, 22, 24);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401020;
            modulCol = new Color(145, 26, 24);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401021;
            modulCol = new Color(145, 30, 24);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401022;
            modulCol = new Color(145, 34, 24);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401023;
            modulCol = new Color(145, 38, 24);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401024;
            modulCol = new Color(145, 46, 24);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401025;
            modulCol = new Color(145, 54, 24);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401026;
            modulCol = new Color(145, 62, 24);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401027;
            modulCol = new Color(145, 70, 24);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401028;
            modulCol = new Color(145, 74, 24);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401029;
            modulCol = new Color(145, 78, 24);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401030u;
            modulCol = new Color(145, 109, 24);
            modules[id] = modulCol;
            // 401030 and 401031 each join only category 31 and take 30.0, the longest time in the
            // method.
            researchCosts[id] = 120000;
            // The research time is 30 here, against 3 for most entries, so this module takes ten
            // times longer.
            researchTimes[id] = 30.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[31].Add(id);

            id = 401031u;
            modulCol = new Color(146, 44, 22);
            modules[id] = modulCol;
            researchCosts[id] = 90000;
            researchTimes[id] = 30.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[31].Add(id);

            id = 401032u;
            modulCol = new Color(145, 221, 22);
            modules[id] = modulCol;
            researchCosts[id] = 30000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[31].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401033u;
            modulCol = new Color(145, 230, 22);
            modules[id] = modulCol;
            researchCosts[id] = 40000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            researchCategories[31].Add(id);
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401034u;
            modulCol = new Color(52, 52, 52);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            // Research times in this part of the module list vary (3, 5, 10, 30), unlike the
            // constant 3 used elsewhere.
            researchTimes[id] = 10.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401035u;
            modulCol = new Color(145, 100, 24);
            modules[id] = modulCol;
            researchCosts[id] = 60000;
            researchTimes[id] = 10.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            // 401035 joins five categories (22, 24, 25, 28 and 30) and is first collected when the
            // sweep reaches 22.
            researchCategories[22].Add(id);
            researchCategories[24].Add(id);
            researchCategories[25].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);

            id = 401036u;
            modulCol = new Color(145, 218, 24);
            modules[id] = modulCol;
            researchCosts[id] = 70000;
            researchTimes[id] = 10.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[30].Add(id);

            id = 401037u;
            modulCol = new Color(145, 222, 25);
            modules[id] = modulCol;
            researchCosts[id] = 25000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);

            id = 401038u;
            modulCol = new Color(145, 223, 25);
            modules[id] = modulCol;
            researchCosts[id] = 35000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);

            id = 401039u;
            modulCol = new Color(145, 224, 25);
            modules[id] = modulCol;
            researchCosts[id] = 50000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);

            id = 401040u;
            modulCol = new Color(146, 6, 24);
            modules[id] = modulCol;
            researchCosts[id] = 10000;
            // Ids 401040 to 401044 each take 5.0; 401040 and 401041 join no category.
            researchTimes[id] = 5.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401041u;
            modulCol = new Color(145, 180, 22);
            modules[id] = modulCol;
            researchCosts[id] = 10000;
            researchTimes[id] = 5.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;

            id = 401042u;
            modulCol = new Color(145, 231, 25);
            modules[id] = modulCol;
            researchCosts[id] = 110000;
            researchTimes[id] = 5.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[31].Add(id);

            id = 401043u;
            modulCol = new Color(145, 229, 25);
            modules[id] = modulCol;
            researchCosts[id] = 25000;
            researchTimes[id] = 5.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            // 401043 and 401044 join category 2, so the sweep collects them there, before any of
            // their higher categories.
            researchCategories[2].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);

            id = 401044u;
            modulCol = new Color(145, 225, 25);
            modules[id] = modulCol;
            researchCosts[id] = 20000;
            researchTimes[id] = 5.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[2].Add(id);
            researchCategories[26].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);

            id = 401045u;
            modulCol = new Color(145, 180, 24);
            modules[id] = modulCol;
            researchCosts[id] = 45000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            // Ids 401045 to 401055, except 401051, share categories 28, 30 and 32; 401051 leaves
            // out 32.
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);

            id = 401046u;
            modulCol = new Color(145, 184, 24);
            modules[id] = modulCol;
            researchCosts[id] = 45000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);

            id = 401047u;
            modulCol = new Color(146, 0, 24);
            modules[id] = modulCol;
            researchCosts[id] = 45000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);

            id = 401048u;
            modulCol = new Color(145, 233, 25);
            modules[id] = modulCol;
            researchCosts[id] = 95000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);

            id = 401049u;
            modulCol = new Color(145, 237, 25);
            modules[id] = modulCol;
            researchCosts[id] = 120000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);

            id = 401050u;
            modulCol = new Color(145, 241, 25);
            modules[id] = modulCol;
            researchCosts[id] = 130000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);

            id = 401051u;
            modulCol = new Color(145, 242, 25);
            modules[id] = modulCol;
            researchCosts[id] = 120000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);

            id = 401052u;
            modulCol = new Color(145, 244, 25);
            modules[id] = modulCol;
            researchCosts[id] = 80000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);

            id = 401053u;
            modulCol = new Color(146, 17, 24);
            modules[id] = modulCol;
            researchCosts[id] = 50000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);

            id = 401054u;
            modulCol = new Color(146, 13, 24);
            modules[id] = modulCol;
            researchCosts[id] = 50000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);

            id = 401055u;
            modulCol = new Color(146, 15, 24);
            modules[id] = modulCol;
            researchCosts[id] = 30000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);

            id = 401056u;
            modulCol = new Color(146, 9, 24);
            modules[id] = modulCol;
            researchCosts[id] = 30000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            // No category is set for this id, which is why the post-prep step adds it to
            // moduleUnlocks directly.
            researchType[id] = ResearchType.module;

            id = 401057u;
            modulCol = new Color(145, 245, 25);
            modules[id] = modulCol;
            researchCosts[id] = 300000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            // This module is the only one at tier 3. The four that follow are at tier 4, with
            // costs from 250000 up to 1200000.
            tier[id] = 3;
            researchType[id] = ResearchType.module;
            researchCategories[31].Add(id);

            id = 401058u;
            modulCol = new Color(145, 233, 24);
            modules[id] = modulCol;
            // The five tier 4 modules cost 250000, 400000, 600000, 800000 and 1200000, and each
            // joins only category 33.
            researchCosts[id] = 250000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 4;
            researchType[id] = ResearchType.module;
            researchCategories[33].Add(id);

            id = 401059u;
            modulCol = new Color(145, 235, 24);
            modules[id] = modulCol;
            researchCosts[id] = 400000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 4;
            researchType[id] = ResearchType.module;
            researchCategories[33].Add(id);

            id = 401060u;
            modulCol = new Color(145, 236, 24);
            modules[id] = modulCol;
            researchCosts[id] = 600000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 4;
            researchType[id] = ResearchType.module;
            researchCategories[33].Add(id);

            id = 401061u;
            modulCol = new Color(145, 237, 24);
            modules[id] = modulCol;
            researchCosts[id] = 800000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 4;
            researchType[id] = ResearchType.module;
            researchCategories[33].Add(id);

            id = 401062u;
            modulCol = new Color(145, 238, 24);
            modules[id] = modulCol;
            // 1200000 is the largest cost in the method and well inside the uint range, whose
            // maximum is 4294967295.
            researchCosts[id] = 1200000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 4;
            researchType[id] = ResearchType.module;
            researchCategories[33].Add(id);

            id = 401063u;
            modulCol = new Color(145, 0, 26);
            modules[id] = modulCol;
            researchCosts[id] = 10000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            // 401063 to 401065 join 22 and 35, while 401066 joins 35 with 28, 30 and 32.
            researchCategories[22].Add(id);
            researchCategories[35].Add(id);

            id = 401064u;
            modulCol = new Color(145, 8, 26);
            modules[id] = modulCol;
            researchCosts[id] = 8000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[22].Add(id);
            researchCategories[35].Add(id);

            id = 401065u;
            modulCol = new Color(145, 14, 26);
            modules[id] = modulCol;
            researchCosts[id] = 6000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[22].Add(id);
            researchCategories[35].Add(id);

            id = 401066u;
            modulCol = new Color(145, 1, 26);
            modules[id] = modulCol;
            researchCosts[id] = 12000;
            researchTimes[id] = 3.0f;
            exclusive[id] = true;
            tier[id] = 2;
            researchType[id] = ResearchType.module;
            researchCategories[35].Add(id);
            researchCategories[28].Add(id);
            researchCategories[30].Add(id);
            researchCategories[32].Add(id);

            /**********End module loot*********/

            /***************post loot prep*********************/
            //assign ship research costs based on standard math
            foreach (uint Id in ships.Keys)
            {
                // Every key in ships must also be a key in researchCosts, or the read below throws
                // KeyNotFoundException.
                int ship = ships[Id];
                // researchCosts is uint, so this is true only for a cost of exactly 0. Such a ship
                // gets twice its SHIPBAG cost: a ship costing 5000 becomes 10000. A cast of a
                // negative or oversized float is not range checked.
                if (researchCosts[Id] <= 0)
                    researchCosts[Id] = (uint)((float)(SHIPBAG.getCost(ship)) * 2f);
            }

            //swipe appropriate research categories for modules or turrets unlocks
            for(int i = 0; i < researchCategories.Length; i++)
            {
                // Categories are walked in index order, so the unlock lists keep first-seen order
                // across categories. The Contains checks make repeat memberships harmless.
                // Contains on a List is a linear scan.
                foreach (uint rID in researchCategories[i])
                {
                    // Modules are tested first, so an id present in both tables would count only
                    // as a module unlock. Ids in neither table, such as ships and crew entries
                    // placed in categories, are skipped.
                    if(modules.ContainsKey(rID))
                    {
                        // moduleUnlocks and turretUnlocks are not created in this method, so they
                        // must already exist. Anything already in them stays and is skipped by
                        // these Contains checks.
                        if(!moduleUnlocks.Contains(rID))
                        {
                            // With an empty list, the first four modules added are 400400 to
                            // 400403, the only members of category 0, followed by the category 2
                            // modules.
                            moduleUnlocks.Add(rID);
                        }
                    }
                    else if(turrets.ContainsKey(rID))
                    {
                        // Category 0 holds no turrets, so on an empty list the first turret added
                        // is 100007, the first id placed in category 1.
                        if(!turretUnlocks.Contains(rID))
                        {
                            // 100109 is listed twice in category 30 and also in 15, 26, 28 and 32,
                            // yet it is added once, when category 15 is reached.
                            turretUnlocks.Add(rID);
                        }
                    }
                }
            }

            //always add this module unlock

            if(!moduleUnlocks.Contains(401056u))
            {
                // 401056 is in no category, so without this line it would never appear in
                // moduleUnlocks. The Contains guard keeps a repeat call from adding it twice.
                moduleUnlocks.Add(401056u);
            }

            /********end post loot prep******************/

            /*********loot table sanity check ****************/
            
            TILEBAG.allMods();
            // The check runs over colours, so an id that shares a colour with another is checked
            // again at no harm.
            foreach (Color color in modules.Values)
            {
                // A null result means no module has this colour key, which would leave a research
                // entry that unlocks nothing.
                if(TILEBAG.getModule(color) == null)
                {
                    // Throwing here aborts loot preparation after all tables have been filled.
                    // Callers see a failed startup rather than a partly usable catalogue.
                    throw new Exception("You done made a broken research loot!");
                }
            }
            /**************sanity check loot table prep****************/
        }
    }
}
