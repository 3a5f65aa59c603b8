/*
 * Builds and serves a fixed table of deposit templates keyed by DepositeType. Init creates the
 * dictionary, then for each of 28 deposit kinds fills a fresh DepositeTemplate with lists of int
 * wave entries, a defenders faction, an average wave interval, ore node and spawner configuration
 * entries each paired with a float, and sometimes a maxWaves value. It registers each one through
 * AddTemplate, which stamps the key onto the template. GetTemplate reads the table afterwards and
 * substitutes the iron_small entry for any type with no entry. Init must run before AddTemplate or
 * GetTemplate, because both dereference the dictionary it creates.
 */
using System;
using System.Collections.Generic;
using WaywardExtensions;
using Lidgren.Network;

namespace CoOpSpRpG
{
    //This is constant across all deposite types
    public static class DEPOSITE_BAG
    {
        /// <summary>
        /// Null until Init runs, and Init replaces it with a new dictionary on every call. Each key
        /// maps to the template whose type field AddTemplate set to that same key. The field is
        /// public and writable, so code elsewhere can add to it or replace it outright.
        /// </summary>
        public static Dictionary<DepositeType, DepositeTemplate> templates;

        /// <summary>
        /// Builds every template in a fixed sequence of sections. Each section starts from a new
        /// DepositeTemplate and ends with exactly one AddTemplate call. All 28 keys used here
        /// differ, so a single run adds 28 entries without hitting a duplicate-key exception.
        /// </summary>
        public static void Init()
        {
            // Creating the dictionary before any AddTemplate call lets Init run more than once. A
            // repeat call rebuilds the table from scratch instead of failing on Dictionary.Add's
            // duplicate-key exception at the first key, iron_small.
            templates = new Dictionary<DepositeType, DepositeTemplate>();
            // Reused by every section. Each section reassigns it with new DepositeTemplate, so a
            // field set for one deposit type never carries into the next.
            DepositeTemplate template;

            //:- TEMPLATE A BEGIN -: Iron_Asteroid_Clump
            template = new DepositeTemplate();

            //waves
            List<int> wavecontent = new List<int>();
            // The int entries of one wave are collected into a list before AddWave receives it. A
            // repeated value such as 35 twice is kept as two entries, since List allows
            // duplicates.
            wavecontent.Add(35);
            wavecontent.Add(35);
            // Two-argument overload: the wave list and a float. This first wave of template A
            // pairs the list {35, 35} with 0.65f.
            template.AddWave(wavecontent, 0.65f);
            // A one-element list pairing iron_ore with 500. It is passed only to the second wave
            // below; 500 is the smallest int paired with an item in any resource list in Init.
            List<Tuple<InventoryItemType, int>> initialResource = new List<Tuple<InventoryItemType, int>>() { Tuple.Create(InventoryItemType.iron_ore, 500) };
            // Making a new list per wave keeps the lists given to separate AddWave calls from
            // being the same object, so adding to this one cannot alter the wave already
            // registered.
            wavecontent = new List<int>();
            wavecontent.Add(36);
            // Four-argument overload. Besides the list {36} and 0.35f, it carries the warp_jump
            // goal and the iron_ore resource list. It is the only call in Init that passes a goal
            // and resources to AddWave rather than to AddInitialWave.
            template.AddWave(wavecontent, ConsoleGoalType.warp_jump, 0.35f, initialResource);
            wavecontent = new List<int>();
            wavecontent.Add(36);
            wavecontent.Add(35);
            // Third wave, {36, 35} with 0.15f; template A ends with three waves.
            template.AddWave(wavecontent, 0.15f);

            // Faction 5 appears only here and in templates Y and Z; every other template uses 3 or
            // 4.
            template.defendersFaction = 5;
            // Evaluates to 240. Most templates use 60 * 5 = 300; the product form keeps the factor
            // of 60 visible across sections.
            template.averageWaveInterval = 60 * 4;

            //resources
            template.oreNodes.Add(OreNodeType.iron_medium_A, 0.3f);
            // Each ore node type is added together with a float. For template A, the two medium
            // nodes get 0.3f and the three small nodes get 0.8f.
            template.oreNodes.Add(OreNodeType.iron_medium_B, 0.3f);
            template.oreNodes.Add(OreNodeType.iron_small_A, 0.8f);
            template.oreNodes.Add(OreNodeType.iron_small_B, 0.8f);
            template.oreNodes.Add(OreNodeType.iron_small_C, 0.8f);
            // Spawner configurations follow the same key-plus-float pattern. Template A uses the
            // three small_ spawners, each at 0.3f.
            template.configurations.Add(OreSpawnerType.small_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.small_crescent, 0.3f);
            template.configurations.Add(OreSpawnerType.small_line, 0.3f);

            // Registered under iron_small. GetTemplate also returns this template for any type
            // that is not registered.
            AddTemplate(DepositeType.iron_small, template);

            //:- TEMPLATE B BEGIN -: Iron_Asteroid_Field
            template = new DepositeTemplate();

            //waves
            template.defendersFaction = 3;
            // Template B registers no waves at all. It sets only faction, interval, ore nodes and
            // configurations; templates F, H, O and P follow the same pattern.
            template.averageWaveInterval = 60 * 5;

            //resources
            template.oreNodes.Add(OreNodeType.iron_large_A, 0.15f);
            // Seven node types, ranging from the large ones at 0.15f through medium at 0.3f to
            // small at 0.8f.
            template.oreNodes.Add(OreNodeType.iron_large_B, 0.15f);
            template.oreNodes.Add(OreNodeType.iron_medium_B, 0.3f);
            template.oreNodes.Add(OreNodeType.iron_medium_A, 0.3f);
            template.oreNodes.Add(OreNodeType.iron_small_A, 0.8f);
            template.oreNodes.Add(OreNodeType.iron_small_B, 0.8f);
            template.oreNodes.Add(OreNodeType.iron_small_C, 0.8f);
            // Field-sized templates switch to the three medium_ spawners: circle, cluster and
            // line.
            template.configurations.Add(OreSpawnerType.medium_circle, 0.3f);
            template.configurations.Add(OreSpawnerType.medium_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.medium_line, 0.3f);

            // After Init, a lookup of iron_medium returns this template rather than the iron_small
            // fallback.
            AddTemplate(DepositeType.iron_medium, template);

            //:- TEMPLATE C BEGIN -: Iron_Asteroid_Truss
            template = new DepositeTemplate();

            //waves
            wavecontent = new List<int>();
            // Template C has three waves of one, two and three entries, all paired with 0.65f.
            wavecontent.Add(68);
            template.AddWave(wavecontent, 0.65f);
            wavecontent = new List<int>();
            wavecontent.Add(70);
            wavecontent.Add(70);
            template.AddWave(wavecontent, 0.65f);
            wavecontent = new List<int>();
            wavecontent.Add(71);
            wavecontent.Add(70);
            wavecontent.Add(70);
            template.AddWave(wavecontent, 0.65f);

            template.defendersFaction = 3;
            template.averageWaveInterval = 60 * 5;

            //resources
            template.oreNodes.Add(OreNodeType.iron_large_A, 0.4f);
            // Compared with template B, the large and medium node floats here are higher (0.4f and
            // 0.6f) and the single small node is lower (0.3f).
            template.oreNodes.Add(OreNodeType.iron_large_B, 0.4f);
            template.oreNodes.Add(OreNodeType.iron_medium_B, 0.6f);
            template.oreNodes.Add(OreNodeType.iron_medium_A, 0.6f);
            template.oreNodes.Add(OreNodeType.iron_small_A, 0.3f);
            // The truss templates C, K, N and U register only the two large_ spawners.
            template.configurations.Add(OreSpawnerType.large_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.large_crescent, 0.3f);

            // Registered under iron_large.
            AddTemplate(DepositeType.iron_large, template);

            //:- TEMPLATE D BEGIN -: Gold_Asteroid_Clump
            template = new DepositeTemplate();

            //waves
            wavecontent = new List<int>();
            // Template D follows A's wave layout with one extra 35 in the first and third lists.
            // None of its waves carries a goal or resources.
            wavecontent.Add(35);
            wavecontent.Add(35);
            wavecontent.Add(35);
            template.AddWave(wavecontent, 0.65f);
            wavecontent = new List<int>();
            wavecontent.Add(36);
            template.AddWave(wavecontent, 0.35f);
            wavecontent = new List<int>();
            wavecontent.Add(36);
            wavecontent.Add(35);
            wavecontent.Add(35);
            template.AddWave(wavecontent, 0.15f);

            // Faction 4 is used here and in templates E, Q, AA and BA.
            template.defendersFaction = 4;
            template.averageWaveInterval = 60 * 5;

            //resources
            template.oreNodes.Add(OreNodeType.gold_medium_A, 0.3f);
            // Same floats as template A's iron nodes: 0.3f for medium and 0.8f for small.
            template.oreNodes.Add(OreNodeType.gold_medium_B, 0.3f);
            template.oreNodes.Add(OreNodeType.gold_small_A, 0.8f);
            template.oreNodes.Add(OreNodeType.gold_small_B, 0.8f);
            template.configurations.Add(OreSpawnerType.small_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.small_crescent, 0.3f);
            template.configurations.Add(OreSpawnerType.small_line, 0.3f);

            AddTemplate(DepositeType.gold_small, template);

            //:- TEMPLATE E BEGIN -: Gold_Asteroid_Field
            template = new DepositeTemplate();

            //waves
            template.defendersFaction = 4;
            template.averageWaveInterval = 60 * 5;
            // Template E has two waves, both with three entries, paired with 0.65f and 0.15f.
            wavecontent = new List<int>();
            wavecontent.Add(35);
            wavecontent.Add(35);
            wavecontent.Add(66);
            template.AddWave(wavecontent, 0.65f);
            wavecontent = new List<int>();
            wavecontent.Add(36);
            wavecontent.Add(63);
            wavecontent.Add(63);
            template.AddWave(wavecontent, 0.15f);

            //resources
            template.oreNodes.Add(OreNodeType.gold_large_A, 0.15f);
            template.oreNodes.Add(OreNodeType.gold_large_B, 0.15f);
            template.oreNodes.Add(OreNodeType.gold_medium_B, 0.3f);
            template.oreNodes.Add(OreNodeType.gold_medium_A, 0.3f);
            template.oreNodes.Add(OreNodeType.gold_small_A, 0.8f);
            template.oreNodes.Add(OreNodeType.gold_small_B, 0.8f);
            template.configurations.Add(OreSpawnerType.medium_circle, 0.3f);
            template.configurations.Add(OreSpawnerType.medium_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.medium_line, 0.3f);

            AddTemplate(DepositeType.gold_medium, template);

            //:- TEMPLATE F BEGIN -: Gold/Iron_Asteroid_Mix_Field
            template = new DepositeTemplate();

            //waves
            template.defendersFaction = 3;
            // Template F has no waves. Its node list mixes iron and gold medium and small nodes,
            // with 0.3f for each medium node and 0.8f for each small node.
            template.averageWaveInterval = 60 * 5;

            //resources
            template.oreNodes.Add(OreNodeType.iron_medium_A, 0.3f);
            template.oreNodes.Add(OreNodeType.iron_medium_B, 0.3f);
            template.oreNodes.Add(OreNodeType.iron_small_A, 0.8f);
            template.oreNodes.Add(OreNodeType.iron_small_B, 0.8f);
            template.oreNodes.Add(OreNodeType.gold_medium_A, 0.3f);
            template.oreNodes.Add(OreNodeType.gold_medium_B, 0.3f);
            template.oreNodes.Add(OreNodeType.gold_small_A, 0.8f);
            template.oreNodes.Add(OreNodeType.gold_small_B, 0.8f);
            template.configurations.Add(OreSpawnerType.small_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.small_crescent, 0.3f);
            template.configurations.Add(OreSpawnerType.small_line, 0.3f);

            AddTemplate(DepositeType.iron_gold_small, template);

            //:- TEMPLATE G BEGIN -: Ithacit_Asteroid_Clump
            template = new DepositeTemplate();

            //waves
            template.defendersFaction = 3;
            // 60 * 4 = 240, the same as template A.
            template.averageWaveInterval = 60 * 4;
            wavecontent = new List<int>();
            wavecontent.Add(36);
            wavecontent.Add(36);
            // Template G's two waves pair {36, 36} with 0.35f and {36, 35, 35} with 0.65f.
            template.AddWave(wavecontent, 0.35f);
            wavecontent = new List<int>();
            wavecontent.Add(36);
            wavecontent.Add(35);
            wavecontent.Add(35);
            template.AddWave(wavecontent, 0.65f);

            //resources
            template.oreNodes.Add(OreNodeType.ithacit_small_A, 0.3f);
            template.oreNodes.Add(OreNodeType.ithacit_small_B, 0.3f);
            template.oreNodes.Add(OreNodeType.ithacit_small_C, 0.8f);
            template.oreNodes.Add(OreNodeType.ithacit_small_D, 0.8f);
            template.oreNodes.Add(OreNodeType.ithacit_small_F, 0.8f);
            template.configurations.Add(OreSpawnerType.small_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.small_crescent, 0.3f);
            template.configurations.Add(OreSpawnerType.small_line, 0.3f);

            AddTemplate(DepositeType.ithacit_small, template);

            //:- TEMPLATE H BEGIN -: Iron_Asteroid_Micro_Field
            template = new DepositeTemplate();

            //waves
            template.defendersFaction = 3;
            // 60 * 0.5f is a float product, 30f, so averageWaveInterval takes a float value.
            // Templates H and O use this shortest interval, and template H also registers no
            // waves.
            template.averageWaveInterval = 60 * 0.5f;

            //resources
            template.oreNodes.Add(OreNodeType.iron_micro_A, 0.3f);
            template.oreNodes.Add(OreNodeType.iron_micro_B, 0.3f);
            template.oreNodes.Add(OreNodeType.iron_micro_C, 0.3f);
            template.oreNodes.Add(OreNodeType.iron_micro_D, 0.3f);
            // iron_small_A is added with 0f, while the four micro nodes get 0.3f.
            template.oreNodes.Add(OreNodeType.iron_small_A, 0f);
            template.configurations.Add(OreSpawnerType.small_cluster, 0.3f);
            // Only two spawners here, small_cluster and small_line, with no crescent entry.
            template.configurations.Add(OreSpawnerType.small_line, 0.3f);

            // Registered under iron_starter.
            AddTemplate(DepositeType.iron_starter, template);

            //:- TEMPLATE I BEGIN -: Titanium_Asteroid_Clump
            template = new DepositeTemplate();

            //waves
            wavecontent = new List<int>();
            // Template I's three waves each hold a single entry: 81, 38 and 39, with 0.35f, 0.35f
            // and 0.15f.
            wavecontent.Add(81);
            template.AddWave(wavecontent, 0.35f);
            wavecontent = new List<int>();
            wavecontent.Add(38);
            template.AddWave(wavecontent, 0.35f);
            wavecontent = new List<int>();
            wavecontent.Add(39);
            template.AddWave(wavecontent, 0.15f);

            template.defendersFaction = 3;
            template.averageWaveInterval = 60 * 5;

            //resources
            template.oreNodes.Add(OreNodeType.titanium_medium_A, 0.3f);
            template.oreNodes.Add(OreNodeType.titanium_medium_B, 0.3f);
            template.oreNodes.Add(OreNodeType.titanium_small_A, 0.8f);
            template.oreNodes.Add(OreNodeType.titanium_small_B, 0.8f);
            template.configurations.Add(OreSpawnerType.small_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.small_crescent, 0.3f);
            template.configurations.Add(OreSpawnerType.small_line, 0.3f);

            AddTemplate(DepositeType.titanium_small, template);

            //:- TEMPLATE J BEGIN -: Titanium_Asteroid_Field
            template = new DepositeTemplate();

            //waves
            template.defendersFaction = 3;
            // Template J adds its waves before assigning averageWaveInterval, which ends up at 60
            // * 5 = 300.
            wavecontent = new List<int>();
            wavecontent.Add(38);
            wavecontent.Add(38);
            template.AddWave(wavecontent, 0.35f);
            wavecontent = new List<int>();
            wavecontent.Add(39);
            wavecontent.Add(39);
            template.AddWave(wavecontent, 0.15f);
            wavecontent = new List<int>();
            wavecontent.Add(44);
            template.AddWave(wavecontent, 0.15f);

            template.averageWaveInterval = 60 * 5;

            //resources
            template.oreNodes.Add(OreNodeType.titanium_large_A, 0.15f);
            template.oreNodes.Add(OreNodeType.titanium_large_B, 0.15f);
            template.oreNodes.Add(OreNodeType.titanium_medium_B, 0.3f);
            template.oreNodes.Add(OreNodeType.titanium_medium_A, 0.3f);
            template.oreNodes.Add(OreNodeType.titanium_small_A, 0.8f);
            template.oreNodes.Add(OreNodeType.titanium_small_B, 0.8f);
            template.configurations.Add(OreSpawnerType.medium_circle, 0.3f);
            template.configurations.Add(OreSpawnerType.medium_cluster, 0.3f);
            // Templates J, R and S share the same six titanium node entries and floats, and the
            // same three medium_ spawners.
            template.configurations.Add(OreSpawnerType.medium_line, 0.3f);

            AddTemplate(DepositeType.titanium_medium, template);

            //:- TEMPLATE K BEGIN -: Titanium_Asteroid_Truss
            template = new DepositeTemplate();

            //waves
            wavecontent = new List<int>();
            // Template K's three waves are paired with 0.5f, 0.1f and 0.5f.
            wavecontent.Add(27);
            wavecontent.Add(27);
            template.AddWave(wavecontent, 0.5f);
            wavecontent = new List<int>();
            wavecontent.Add(119);
            wavecontent.Add(117);
            wavecontent.Add(117);
            template.AddWave(wavecontent, 0.1f);
            wavecontent = new List<int>();
            wavecontent.Add(64);
            template.AddWave(wavecontent, 0.5f);

            template.defendersFaction = 3;
            template.averageWaveInterval = 60 * 5;

            //resources
            template.oreNodes.Add(OreNodeType.titanium_large_A, 0.4f);
            template.oreNodes.Add(OreNodeType.titanium_large_B, 0.4f);
            // Templates K, N and U add a third large node type, large_C, at 0.4f alongside large_A
            // and large_B.
            template.oreNodes.Add(OreNodeType.titanium_large_C, 0.4f);
            template.oreNodes.Add(OreNodeType.titanium_medium_B, 0.6f);
            template.oreNodes.Add(OreNodeType.titanium_medium_A, 0.6f);
            template.oreNodes.Add(OreNodeType.titanium_small_A, 0.3f);
            template.configurations.Add(OreSpawnerType.large_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.large_crescent, 0.3f);

            AddTemplate(DepositeType.titanium_large, template);

            //:- TEMPLATE L BEGIN -: Rhodium_Asteroid_Clump
            template = new DepositeTemplate();

            //waves
            wavecontent = new List<int>();
            // Template L has a single wave with one entry and 0.1f.
            wavecontent.Add(109);
            template.AddWave(wavecontent, 0.1f);

            template.defendersFaction = 3;
            template.averageWaveInterval = 60 * 5;

            //resources
            template.oreNodes.Add(OreNodeType.rhodium_medium_A, 0.3f);
            template.oreNodes.Add(OreNodeType.rhodium_medium_B, 0.3f);
            template.oreNodes.Add(OreNodeType.rhodium_small_A, 0.8f);
            template.oreNodes.Add(OreNodeType.rhodium_small_B, 0.8f);
            template.configurations.Add(OreSpawnerType.small_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.small_crescent, 0.3f);
            template.configurations.Add(OreSpawnerType.small_line, 0.3f);

            AddTemplate(DepositeType.rhodium_small, template);

            //:- TEMPLATE M BEGIN -: Rhodium_Asteroid_Field
            template = new DepositeTemplate();

            //waves
            template.defendersFaction = 3;
            wavecontent = new List<int>();
            wavecontent.Add(108);
            wavecontent.Add(109);
            template.AddWave(wavecontent, 0.1f);

            template.averageWaveInterval = 60 * 5;

            //resources
            template.oreNodes.Add(OreNodeType.rhodium_large_A, 0.15f);
            template.oreNodes.Add(OreNodeType.rhodium_large_B, 0.15f);
            template.oreNodes.Add(OreNodeType.rhodium_medium_B, 0.3f);
            template.oreNodes.Add(OreNodeType.rhodium_medium_A, 0.3f);
            template.oreNodes.Add(OreNodeType.rhodium_small_A, 0.8f);
            template.oreNodes.Add(OreNodeType.rhodium_small_B, 0.8f);
            template.configurations.Add(OreSpawnerType.medium_circle, 0.3f);
            template.configurations.Add(OreSpawnerType.medium_cluster, 0.3f);
            // Template M uses the same field layout as B, E and J: large nodes at 0.15f, medium at
            // 0.3f, small at 0.8f, plus the three medium_ spawners.
            template.configurations.Add(OreSpawnerType.medium_line, 0.3f);

            AddTemplate(DepositeType.rhodium_medium, template);

            //:- TEMPLATE N BEGIN -: Rhodium_Asteroid_Truss
            template = new DepositeTemplate();

            //waves
            template.defendersFaction = 3;
            wavecontent = new List<int>();
            // Template N's two waves are both paired with 0.1f.
            wavecontent.Add(119);
            wavecontent.Add(117);
            wavecontent.Add(117);
            template.AddWave(wavecontent, 0.1f);
            wavecontent = new List<int>();
            wavecontent.Add(118);
            wavecontent.Add(118);
            template.AddWave(wavecontent, 0.1f);

            template.averageWaveInterval = 60 * 5;

            //resources
            template.oreNodes.Add(OreNodeType.rhodium_large_A, 0.4f);
            template.oreNodes.Add(OreNodeType.rhodium_large_B, 0.4f);
            template.oreNodes.Add(OreNodeType.rhodium_large_C, 0.4f);
            template.oreNodes.Add(OreNodeType.rhodium_medium_B, 0.6f);
            template.oreNodes.Add(OreNodeType.rhodium_medium_A, 0.6f);
            template.oreNodes.Add(OreNodeType.rhodium_small_A, 0.3f);
            template.configurations.Add(OreSpawnerType.large_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.large_crescent, 0.3f);

            AddTemplate(DepositeType.rhodium_large, template);

            //:- TEMPLATE O BEGIN -: Mitraxit_Asteroid_Clump
            template = new DepositeTemplate();

            //waves
            template.defendersFaction = 3;
            // Like H, template O has no waves and uses the 30f interval.
            template.averageWaveInterval = 60 * 0.5f;

            //resources
            template.oreNodes.Add(OreNodeType.mitraxit_small_A, 0.8f);
            template.oreNodes.Add(OreNodeType.mitraxit_small_B, 0.8f);
            template.oreNodes.Add(OreNodeType.mitraxit_small_C, 0.8f);
            template.oreNodes.Add(OreNodeType.mitraxit_medium_A, 0.3f);
            template.oreNodes.Add(OreNodeType.mitraxit_medium_B, 0.3f);
            template.configurations.Add(OreSpawnerType.small_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.small_crescent, 0.3f);
            template.configurations.Add(OreSpawnerType.small_line, 0.3f);

            AddTemplate(DepositeType.mitraxit_small, template);

            //:- TEMPLATE P BEGIN -: Mitraxit_Asteroid_Field
            template = new DepositeTemplate();

            //waves
            template.defendersFaction = 3;
            template.averageWaveInterval = 60 * 5;

            //resources
            template.oreNodes.Add(OreNodeType.mitraxit_small_A, 0.3f);
            template.oreNodes.Add(OreNodeType.mitraxit_small_B, 0.3f);
            template.oreNodes.Add(OreNodeType.mitraxit_medium_A, 0.3f);
            template.oreNodes.Add(OreNodeType.mitraxit_medium_B, 0.3f);
            // mitraxit_large_A is added with 0f, as it is again in template V.
            template.oreNodes.Add(OreNodeType.mitraxit_large_A, 0f);
            template.configurations.Add(OreSpawnerType.medium_circle, 0.3f);
            template.configurations.Add(OreSpawnerType.medium_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.medium_line, 0.3f);

            AddTemplate(DepositeType.mitraxit_medium, template);

            //:- TEMPLATE Q BEGIN -: Iron_Deposit
            template = new DepositeTemplate();

            //waves
            wavecontent = new List<int>();
            // From this section on, every template is registered under an mo_ key. Each opens with
            // AddInitialWave rather than AddWave, using the mine_deposit goal, 1f and a
            // one-element resource list.
            wavecontent.Add(25);
            wavecontent.Add(35);
            wavecontent.Add(35);
            wavecontent.Add(35);
            // The int paired with iron_ore here is 3000, compared with 500 in template A.
            initialResource = new List<Tuple<InventoryItemType,int>>() { Tuple.Create( InventoryItemType.iron_ore, 3000) };
            // Template Q registers only this initial wave and makes no AddWave calls.
            template.AddInitialWave(wavecontent, ConsoleGoalType.mine_deposit, 1f, initialResource);

            template.defendersFaction = 4;
            template.averageWaveInterval = 60 * 5;

            //resources
            template.oreNodes.Add(OreNodeType.iron_medium_A, 0.1f);
            template.oreNodes.Add(OreNodeType.iron_small_A, 0.8f);
            template.oreNodes.Add(OreNodeType.iron_small_B, 0.8f);
            template.oreNodes.Add(OreNodeType.iron_small_C, 0.8f);
            template.configurations.Add(OreSpawnerType.small_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.small_crescent, 0.3f);
            template.configurations.Add(OreSpawnerType.small_line, 0.3f);

            // maxWaves is 2 here and in templates V and BA. Templates R, S, T, U, W, X, Y and Z
            // set it to 1.
            template.maxWaves = 2;

            AddTemplate(DepositeType.mo_iron_pirates_small, template);

            //:- TEMPLATE R BEGIN -: Titanium_Deposit
            template = new DepositeTemplate();

            //waves
            template.defendersFaction = 3;
            wavecontent = new List<int>();
            // Template R's initial wave holds three entries. It is followed by three AddWave waves
            // with 0.45f, 0.45f and 0.05f.
            wavecontent.Add(116);
            wavecontent.Add(115);
            wavecontent.Add(115);
            // titanium_ore is paired with 5400 here; template S uses 15400 for the same item.
            initialResource = new List<Tuple<InventoryItemType, int>>() { Tuple.Create(InventoryItemType.titanium_ore, 5400) };
            template.AddInitialWave(wavecontent, ConsoleGoalType.mine_deposit, 1f, initialResource);
            template.averageWaveInterval = 60 * 5;
            wavecontent = new List<int>();
            wavecontent.Add(111);
            template.AddWave(wavecontent, 0.45f);
            wavecontent = new List<int>();
            wavecontent.Add(121);
            template.AddWave(wavecontent, 0.45f);
            wavecontent = new List<int>();
            wavecontent.Add(119);
            template.AddWave(wavecontent, 0.05f);

            //resources
            template.oreNodes.Add(OreNodeType.titanium_large_A, 0.15f);
            template.oreNodes.Add(OreNodeType.titanium_large_B, 0.15f);
            template.oreNodes.Add(OreNodeType.titanium_medium_B, 0.3f);
            template.oreNodes.Add(OreNodeType.titanium_medium_A, 0.3f);
            template.oreNodes.Add(OreNodeType.titanium_small_A, 0.8f);
            template.oreNodes.Add(OreNodeType.titanium_small_B, 0.8f);
            template.configurations.Add(OreSpawnerType.medium_circle, 0.3f);
            template.configurations.Add(OreSpawnerType.medium_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.medium_line, 0.3f);

            template.maxWaves = 1;

            AddTemplate(DepositeType.mo_titanium_goliath_medium, template);

            //:- TEMPLATE S BEGIN -: Titanium_Deposit_ 2
            template = new DepositeTemplate();

            //waves
            template.defendersFaction = 3;
            wavecontent = new List<int>();
            wavecontent.Add(120);
            wavecontent.Add(115);
            wavecontent.Add(115);
            // 15400 is the largest int paired with an item in any resource list in Init.
            initialResource = new List<Tuple<InventoryItemType, int>>() { Tuple.Create(InventoryItemType.titanium_ore, 15400) };
            template.AddInitialWave(wavecontent, ConsoleGoalType.mine_deposit, 1f, initialResource);
            template.averageWaveInterval = 60 * 5;
            wavecontent = new List<int>();
            wavecontent.Add(111);
            // Template S has four AddWave waves, with floats 0.56f, 0.36f, 0.04f and 0.04f.
            template.AddWave(wavecontent, 0.56f);
            wavecontent = new List<int>();
            wavecontent.Add(121);
            template.AddWave(wavecontent, 0.36f);
            wavecontent = new List<int>();
            wavecontent.Add(119);
            wavecontent.Add(117);
            template.AddWave(wavecontent, 0.04f);
            wavecontent = new List<int>();
            wavecontent.Add(118);
            wavecontent.Add(118);
            template.AddWave(wavecontent, 0.04f);

            //resources
            template.oreNodes.Add(OreNodeType.titanium_large_A, 0.15f);
            template.oreNodes.Add(OreNodeType.titanium_large_B, 0.15f);
            template.oreNodes.Add(OreNodeType.titanium_medium_B, 0.3f);
            template.oreNodes.Add(OreNodeType.titanium_medium_A, 0.3f);
            template.oreNodes.Add(OreNodeType.titanium_small_A, 0.8f);
            template.oreNodes.Add(OreNodeType.titanium_small_B, 0.8f);
            template.configurations.Add(OreSpawnerType.medium_circle, 0.3f);
            template.configurations.Add(OreSpawnerType.medium_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.medium_line, 0.3f);

            template.maxWaves = 1;

            AddTemplate(DepositeType.mo_titanium_goliath_large, template);

            //:- TEMPLATE T BEGIN -: Rhodium_Deposit_1
            template = new DepositeTemplate();

            //waves
            template.defendersFaction = 3;
            wavecontent = new List<int>();
            wavecontent.Add(116);
            wavecontent.Add(115);
            wavecontent.Add(115);
            // rhodium_ore is paired with 3200 here; template U pairs it with 7400.
            initialResource = new List<Tuple<InventoryItemType, int>>() { Tuple.Create(InventoryItemType.rhodium_ore, 3200) };
            template.AddInitialWave(wavecontent, ConsoleGoalType.mine_deposit, 1f, initialResource);
            template.averageWaveInterval = 60 * 5;
            wavecontent = new List<int>();
            wavecontent.Add(111);
            // A 0.90f wave followed by two waves at 0.05f each.
            template.AddWave(wavecontent, 0.90f);
            wavecontent = new List<int>();
            wavecontent.Add(117);
            wavecontent.Add(117);
            template.AddWave(wavecontent, 0.05f);
            wavecontent = new List<int>();
            wavecontent.Add(118);
            template.AddWave(wavecontent, 0.05f);

            //resources
            template.oreNodes.Add(OreNodeType.rhodium_medium_A, 0.3f);
            template.oreNodes.Add(OreNodeType.rhodium_medium_B, 0.3f);
            template.oreNodes.Add(OreNodeType.rhodium_small_A, 0.8f);
            template.oreNodes.Add(OreNodeType.rhodium_small_B, 0.8f);
            // Template T reuses template L's rhodium node and spawner entries exactly, floats
            // included.
            template.configurations.Add(OreSpawnerType.small_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.small_crescent, 0.3f);
            template.configurations.Add(OreSpawnerType.small_line, 0.3f);

            template.maxWaves = 1;

            AddTemplate(DepositeType.mo_rhodium_goliath_medium, template);

            //:- TEMPLATE U BEGIN -: Rhodium_Deposit_2
            template = new DepositeTemplate();

            //waves
            template.defendersFaction = 3;
            wavecontent = new List<int>();
            wavecontent.Add(120);
            wavecontent.Add(115);
            wavecontent.Add(115);
            initialResource = new List<Tuple<InventoryItemType, int>>() { Tuple.Create(InventoryItemType.rhodium_ore, 7400) };
            template.AddInitialWave(wavecontent, ConsoleGoalType.mine_deposit, 1f, initialResource);
            // 60 * 4 = 240. Among the mo_ templates, only U and V (150f) differ from 300.
            template.averageWaveInterval = 60 * 4;
            wavecontent = new List<int>();
            wavecontent.Add(111);
            template.AddWave(wavecontent, 0.95f);
            wavecontent = new List<int>();
            wavecontent.Add(119);
            wavecontent.Add(117);
            wavecontent.Add(117);
            template.AddWave(wavecontent, 0.05f);

            //resources
            template.oreNodes.Add(OreNodeType.rhodium_large_A, 0.4f);
            template.oreNodes.Add(OreNodeType.rhodium_large_B, 0.4f);
            template.oreNodes.Add(OreNodeType.rhodium_large_C, 0.4f);
            template.oreNodes.Add(OreNodeType.rhodium_medium_B, 0.6f);
            template.oreNodes.Add(OreNodeType.rhodium_medium_A, 0.6f);
            // Template U reuses template N's six rhodium node entries and its two large_ spawners.
            template.oreNodes.Add(OreNodeType.rhodium_small_A, 0.3f);
            template.configurations.Add(OreSpawnerType.large_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.large_crescent, 0.3f);

            template.maxWaves = 1;
            AddTemplate(DepositeType.mo_rhodium_goliath_large, template);

            //:- TEMPLATE V BEGIN -: Mitraxit_Deposit_
            template = new DepositeTemplate();

            //waves
            template.defendersFaction = 3;
            wavecontent = new List<int>();
            wavecontent.Add(116);
            wavecontent.Add(116);
            wavecontent.Add(115);
            // mitraxit_ore is paired with 1000.
            initialResource = new List<Tuple<InventoryItemType, int>>() { Tuple.Create(InventoryItemType.mitraxit_ore, 1000) };
            template.AddInitialWave(wavecontent, ConsoleGoalType.mine_deposit, 1f, initialResource);
            // 60 * 2.5f evaluates to the float 150f.
            template.averageWaveInterval = 60 * 2.5f;
            wavecontent = new List<int>();
            wavecontent.Add(92);
            wavecontent.Add(92);
            template.AddWave(wavecontent, 0.90f);
            wavecontent = new List<int>();
            wavecontent.Add(117);
            wavecontent.Add(117);
            wavecontent.Add(118);
            template.AddWave(wavecontent, 0.05f);
            wavecontent = new List<int>();
            wavecontent.Add(117);
            wavecontent.Add(117);
            wavecontent.Add(113);
            template.AddWave(wavecontent, 0.05f);

            //resources
            template.oreNodes.Add(OreNodeType.mitraxit_small_A, 0.3f);
            template.oreNodes.Add(OreNodeType.mitraxit_small_B, 0.3f);
            template.oreNodes.Add(OreNodeType.mitraxit_medium_A, 0.3f);
            // Template V's node and spawner entries match template P's, including the 0f
            // mitraxit_large_A.
            template.oreNodes.Add(OreNodeType.mitraxit_medium_B, 0.3f);
            template.oreNodes.Add(OreNodeType.mitraxit_large_A, 0f);
            template.configurations.Add(OreSpawnerType.medium_circle, 0.3f);
            template.configurations.Add(OreSpawnerType.medium_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.medium_line, 0.3f);

            template.maxWaves = 2;

            AddTemplate(DepositeType.mo_mitraxit_goliath_medium, template);

            //:- TEMPLATE W BEGIN -: Iron_Deposit_1
            template = new DepositeTemplate();

            //waves
            template.defendersFaction = 3;
            wavecontent = new List<int>();
            // Template W's initial wave repeats 115 four times, and the list keeps all four.
            wavecontent.Add(115);
            wavecontent.Add(115);
            wavecontent.Add(115);
            wavecontent.Add(115);
            // 8000 is paired with iron_ore, the largest iron value in Init.
            initialResource = new List<Tuple<InventoryItemType, int>>() { Tuple.Create(InventoryItemType.iron_ore, 8000) };
            template.AddInitialWave(wavecontent, ConsoleGoalType.mine_deposit, 1f, initialResource);
            template.averageWaveInterval = 60 * 5;
            wavecontent = new List<int>();
            wavecontent.Add(88);
            wavecontent.Add(88);
            // A single follow-up wave, paired with 1f.
            template.AddWave(wavecontent, 1f);

            //resources
            template.oreNodes.Add(OreNodeType.iron_medium_A, 0.3f);
            template.oreNodes.Add(OreNodeType.iron_medium_B, 0.3f);
            template.oreNodes.Add(OreNodeType.iron_small_A, 0.8f);
            template.oreNodes.Add(OreNodeType.iron_small_B, 0.8f);
            // Templates W and Y reuse template A's five iron node entries and its three small_
            // spawners.
            template.oreNodes.Add(OreNodeType.iron_small_C, 0.8f);
            template.configurations.Add(OreSpawnerType.small_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.small_crescent, 0.3f);
            template.configurations.Add(OreSpawnerType.small_line, 0.3f);

            template.maxWaves = 1;

            AddTemplate(DepositeType.mo_iron_goliath_medium, template);

            //:- TEMPLATE X BEGIN -: Gold_Deposit_1
            template = new DepositeTemplate();

            //waves
            template.defendersFaction = 3;
            wavecontent = new List<int>();
            wavecontent.Add(115);
            wavecontent.Add(115);
            wavecontent.Add(115);
            initialResource = new List<Tuple<InventoryItemType, int>>() { Tuple.Create(InventoryItemType.gold_ore, 3000) };
            template.AddInitialWave(wavecontent, ConsoleGoalType.mine_deposit, 1f, initialResource);
            template.averageWaveInterval = 60 * 5;
            wavecontent = new List<int>();
            wavecontent.Add(88);
            wavecontent.Add(88);
            // Template X pairs its first AddWave with 1f and its second with 0.05f.
            template.AddWave(wavecontent, 1f);
            wavecontent = new List<int>();
            wavecontent.Add(117);
            wavecontent.Add(117);
            template.AddWave(wavecontent, 0.05f);

            //resources
            template.oreNodes.Add(OreNodeType.gold_medium_A, 0.3f);
            template.oreNodes.Add(OreNodeType.gold_medium_B, 0.3f);
            template.oreNodes.Add(OreNodeType.gold_small_A, 0.8f);
            // Templates X, Z and AA match template D's gold node and spawner entries.
            template.oreNodes.Add(OreNodeType.gold_small_B, 0.8f);
            template.configurations.Add(OreSpawnerType.small_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.small_crescent, 0.3f);
            template.configurations.Add(OreSpawnerType.small_line, 0.3f);

            template.maxWaves = 1;

            AddTemplate(DepositeType.mo_gold_goliath_medium, template);

            //:- TEMPLATE Y BEGIN -: Iron_Deposit_2
            template = new DepositeTemplate();

            //waves
            template.defendersFaction = 5;
            wavecontent = new List<int>();
            // Templates Y and Z share faction 5 and the initial list {72, 72, 72}. They differ in
            // ore item, in the int paired with it (2500 against 1000) and in their follow-up
            // waves.
            wavecontent.Add(72);
            wavecontent.Add(72);
            wavecontent.Add(72);
            initialResource = new List<Tuple<InventoryItemType, int>>() { Tuple.Create(InventoryItemType.iron_ore, 2500) };
            template.AddInitialWave(wavecontent, ConsoleGoalType.mine_deposit, 1f, initialResource);
            template.averageWaveInterval = 60 * 5;
            wavecontent = new List<int>();
            wavecontent.Add(66);
            template.AddWave(wavecontent, 1f);

            //resources
            template.oreNodes.Add(OreNodeType.iron_medium_A, 0.3f);
            template.oreNodes.Add(OreNodeType.iron_medium_B, 0.3f);
            template.oreNodes.Add(OreNodeType.iron_small_A, 0.8f);
            template.oreNodes.Add(OreNodeType.iron_small_B, 0.8f);
            template.oreNodes.Add(OreNodeType.iron_small_C, 0.8f);
            template.configurations.Add(OreSpawnerType.small_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.small_crescent, 0.3f);
            template.configurations.Add(OreSpawnerType.small_line, 0.3f);

            template.maxWaves = 1;

            AddTemplate(DepositeType.mo_iron_free_small, template);

            //:- TEMPLATE Z BEGIN -: Gold_Deposit_2
            template = new DepositeTemplate();

            //waves
            template.defendersFaction = 5;
            wavecontent = new List<int>();
            wavecontent.Add(72);
            wavecontent.Add(72);
            wavecontent.Add(72);
            initialResource = new List<Tuple<InventoryItemType, int>>() { Tuple.Create(InventoryItemType.gold_ore, 1000) };
            template.AddInitialWave(wavecontent, ConsoleGoalType.mine_deposit, 1f, initialResource);
            template.averageWaveInterval = 60 * 5;
            wavecontent = new List<int>();
            wavecontent.Add(66);
            // Template Z splits its follow-up between {66} and {73}, each paired with 0.50f.
            template.AddWave(wavecontent, 0.50f);
            wavecontent = new List<int>();
            wavecontent.Add(73);
            template.AddWave(wavecontent, 0.50f);

            //resources
            template.oreNodes.Add(OreNodeType.gold_medium_A, 0.3f);
            template.oreNodes.Add(OreNodeType.gold_medium_B, 0.3f);
            template.oreNodes.Add(OreNodeType.gold_small_A, 0.8f);
            template.oreNodes.Add(OreNodeType.gold_small_B, 0.8f);
            template.configurations.Add(OreSpawnerType.small_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.small_crescent, 0.3f);
            template.configurations.Add(OreSpawnerType.small_line, 0.3f);

            template.maxWaves = 1;

            AddTemplate(DepositeType.mo_gold_free_small, template);

            //:- TEMPLATE AA BEGIN -: Gold_Deposit_3
            template = new DepositeTemplate();

            //waves
            template.defendersFaction = 4;
            wavecontent = new List<int>();
            // Template AA's initial wave has four entries: one 60 and three 61.
            wavecontent.Add(60);
            wavecontent.Add(61);
            wavecontent.Add(61);
            wavecontent.Add(61);
            initialResource = new List<Tuple<InventoryItemType, int>>() { Tuple.Create(InventoryItemType.gold_ore, 1000) };
            template.AddInitialWave(wavecontent, ConsoleGoalType.mine_deposit, 1f, initialResource);
            template.averageWaveInterval = 60 * 5;
            wavecontent = new List<int>();
            wavecontent.Add(53);
            template.AddWave(wavecontent, 0.50f);
            wavecontent = new List<int>();
            wavecontent.Add(53);
            wavecontent.Add(61);
            template.AddWave(wavecontent, 0.50f);

            //resources
            template.oreNodes.Add(OreNodeType.gold_medium_A, 0.3f);
            template.oreNodes.Add(OreNodeType.gold_medium_B, 0.3f);
            template.oreNodes.Add(OreNodeType.gold_small_A, 0.8f);
            template.oreNodes.Add(OreNodeType.gold_small_B, 0.8f);
            template.configurations.Add(OreSpawnerType.small_cluster, 0.3f);
            template.configurations.Add(OreSpawnerType.small_crescent, 0.3f);
            template.configurations.Add(OreSpawnerType.small_line, 0.3f);

            AddTemplate(DepositeType.mo_gold_pirates_small, template);

            //:- TEMPLATE BA BEGIN -: Ithacit_Deposit_1
            template = new DepositeTemplate();

            //waves
            template.defendersFaction = 4;
            wavecontent = new List<int>();
            wavecontent.Add(61);
            wavecontent.Add(61);
            wavecontent.Add(61);
            initialResource = new List<Tuple<InventoryItemType, int>>() { Tuple.Create(InventoryItemType.ithacit_ore, 600) };
            template.AddInitialWave(wavecontent, ConsoleGoalType.mine_deposit, 1f, initialResource);
            template.averageWaveInterval = 60 * 5;
            wavecontent = new List<int>();
            wavecontent.Add(53);
            wavecontent.Add(53);
            template.AddWave(wavecontent, 0.50f);
            wavecontent = new List<int>();
            wavecontent.Add(53);
            wavecontent.Add(61);
            wavecontent.Add(61);
            template.AddWave(wavecontent, 0.50f);

            //resources
            template.oreNodes.Add(OreNodeType.ithacit_small_A, 0.3f);
            template.oreNodes.Add(OreNodeType.ithacit_small_B, 0.3f);
            template.oreNodes.Add(OreNodeType.ithacit_small_C, 0.8f);
            // Template BA's nodes match template G's five ithacit entries and floats.
            template.oreNodes.Add(OreNodeType.ithacit_small_D, 0.8f);
            template.oreNodes.Add(OreNodeType.ithacit_small_F, 0.8f);
            // Template BA pairs both of its spawners with 1f, while every other template uses 0.3f
            // for each spawner.
            template.configurations.Add(OreSpawnerType.small_cluster, 1f);
            template.configurations.Add(OreSpawnerType.small_line, 1f);

            template.maxWaves = 2;

            // This is the last registration; Init adds no template after mo_ithacit_pirates_small.
            AddTemplate(DepositeType.mo_ithacit_pirates_small, template);
        }

        /// <summary>
        /// Stores one template under type. Init calls it for all 28 built-in entries, and other
        /// code can call it after Init to add further types.
        /// </summary>
        public static void AddTemplate(DepositeType type, DepositeTemplate template)
        {
            template.type = type;
            // Dictionary.Add throws ArgumentException if type already has an entry, and
            // NullReferenceException if Init has not yet created templates. In either case the
            // type assignment above has already run.
            templates.Add(type, template);
        }

        /// <summary>
        /// Returns the registered template for type. Example: after Init,
        /// GetTemplate(DepositeType.titanium_large) returns the template built in section K, with
        /// three waves and the two large_ spawners.
        /// </summary>
        public static DepositeTemplate GetTemplate(DepositeType type)
        {
            // An unknown type falls back to the iron clump rather than throwing. The fallback
            // still needs Init to have run: before that, templates is null and the lookup throws,
            // and iron_small must stay registered for the fallback to find anything.
            if (templates.ContainsKey(type))
                return templates[type];
            return templates[DepositeType.iron_small];
        }
    }
}
