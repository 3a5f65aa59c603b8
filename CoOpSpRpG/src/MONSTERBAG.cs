/*
 * Keeps per-type monster stats in parallel dictionaries keyed by type id, fills them in load, and
 * builds monster groups for map data. Each getMonsters overload and addMonsters draws random
 * types, adds a Monster to a CosmMetaData, and subtracts that type's monsterValue from a budget
 * until the budget is zero or below. Four of the five then request loot through LOOTBAG.getLoot.
 * load must run before any spawning, because the budget step reads monsterValue by indexer, which
 * throws KeyNotFoundException for a type that has no entry.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public static class MONSTERBAG
    {


        /// <summary>
        /// All dictionaries use the type id as key, but load fills some only for certain types:
        /// origin only for 6 and 7, thickness only for 1, 2 and 5, ignoring line of sight only for
        /// 5, and value, challenge and fight range for every type except 1.
        /// </summary>
        public static Dictionary<int, int> monsterWidth = new Dictionary<int, int>();
        public static Dictionary<int, Vector2> monsterOrigin = new Dictionary<int, Vector2>();
        public static Dictionary<int, string> monsterArt = new Dictionary<int, string>();
        public static Dictionary<int, int> monsterHealth = new Dictionary<int, int>();
        public static Dictionary<int, float> monsterSpeed = new Dictionary<int, float>();
        public static Dictionary<int, float> monsterDetectRange = new Dictionary<int, float>();
        public static Dictionary<int, float> monsterInterestRange = new Dictionary<int, float>();
        public static Dictionary<int, float> monsterScale = new Dictionary<int, float>();
        public static Dictionary<int, int> monsterThickness = new Dictionary<int, int>();
        public static Dictionary<int, Type> monsterSkills = new Dictionary<int, Type>();
        public static Dictionary<int, float> monsterAttackRange = new Dictionary<int, float>();
        public static Dictionary<int, float> monsterFightRange = new Dictionary<int, float>();
        public static Dictionary<int, int> monsterValue = new Dictionary<int, int>();
        public static Dictionary<int, int> monsterDamage = new Dictionary<int, int>();
        public static Dictionary<int, bool> monsterRotates = new Dictionary<int, bool>();
        public static Dictionary<int, bool> monsterIgnoresLOS = new Dictionary<int, bool>();
        public static Dictionary<int, uint> monsterChallenge = new Dictionary<int, uint>();

        /// <summary>
        /// Builds a new group from types 2 and 3 when RANDOM.Next(2) yields 0 or 1, where type 2
        /// costs 3 and type 3 costs 1. The loop stops only once the budget reaches zero or below,
        /// so it can overshoot: a value of 2 that draws type 2 ends at -1 after one monster. A
        /// value of zero or less gives an empty group, and this overload adds no loot.
        /// </summary>
        public static CosmMetaData getMonsters(int value)
        {
            CosmMetaData data = new CosmMetaData();

            int remainingvalue = value;
            while (remainingvalue > 0)
            {

                int type = RANDOM.Next(2) + 2;
                data.addMonster(new Monster(type));

                remainingvalue -= monsterValue[type];


            }


            return data;
        }

        /// <summary>
        /// Adds to the caller's data and returns that same instance. A base type of 5 or 6 becomes
        /// 6 or 7 when RANDOM.chance(0.9) is true, so a draw costs 5 only for an unbumped 5 and 1
        /// otherwise; for example, a value of 6 can draw a spawner (6 to 1) and then a type 7 (1 to
        /// 0).
        /// </summary>
        public static CosmMetaData getMonsters(int value, CosmMetaData data)
        {

            int remainingvalue = value;
            while (remainingvalue > 0)
            {
                int type = RANDOM.Next(2) + 5;

                if(RANDOM.chance(0.9))
                    type ++;

                data.addMonster(new Monster(type));

                remainingvalue -= monsterValue[type];

            }

            // The loot count is 24 to 32 when RANDOM.Next(9) yields 0 to 8, and the items come
            // from the station loot list.
            LOOTBAG.getLoot(RANDOM.Next(9) + 24, data, LOOTBAG.stationLoot);


            return data;
        }

        /// <summary>
        /// Spawns the same way as the overload above, but the caller chooses both the loot count
        /// and the list of loot callbacks.
        /// </summary>
        public static CosmMetaData getMonsters(int value, CosmMetaData data, int lootCount, List<LOOTBAG.lootDelegate> loot)
        {

            int remainingvalue = value;
            while (remainingvalue > 0)
            {
                int type = RANDOM.Next(2) + 5;

                if (RANDOM.chance(0.9))
                    type++;

                data.addMonster(new Monster(type));

                remainingvalue -= monsterValue[type];

            }

            LOOTBAG.getLoot(lootCount, data, loot);


            return data;
        }

        /// <summary>
        /// Spawns the same way, using a caller-given loot count with the station loot list.
        /// </summary>
        public static CosmMetaData getMonsters(int value, CosmMetaData data, int lootCount)
        {

            int remainingvalue = value;
            while (remainingvalue > 0)
            {
                int type = RANDOM.Next(2) + 5;

                if (RANDOM.chance(0.9))
                    type++;

                data.addMonster(new Monster(type));

                remainingvalue -= monsterValue[type];

            }

            LOOTBAG.getLoot(lootCount, data, LOOTBAG.stationLoot);


            return data;
        }

        /// <summary>
        /// Creates the station's data when it is null, then draws type 5 or 6 with no chance-based
        /// bump, so each draw costs 5 or 1. Afterwards it passes a loot count of 12 to 17 with the
        /// station list.
        /// </summary>
        public static void addMonsters(Station s, int value)
        {
            if (s.data == null)
                s.data = new CosmMetaData();
            int remainingvalue = value;
            while (remainingvalue > 0)
            {
                int type = RANDOM.Next(2) + 5;
                s.data.addMonster(new Monster(type));

                remainingvalue -= monsterValue[type];

            }

            LOOTBAG.getLoot(RANDOM.Next(6) + 12, s.data, LOOTBAG.stationLoot);
        }

        /// <summary>
        /// Fills the tables for types 1 to 7 by reusing index for each block; indexer assignment
        /// overwrites existing entries, so calling load again resets the values instead of
        /// throwing.
        /// </summary>
        public static void load()
        {

            
            int index = 1;

            // Type 1 has speed 0, a turret shot skill and no monsterValue entry, so drawing it in
            // a budget loop would throw.
            monsterArt[index] = "turretmonster";
            monsterWidth[index] = 32;
            monsterHealth[index] = 230;

           monsterSpeed[index] = 0;            
            monsterDetectRange[index] = 500;
            monsterInterestRange[index] = 600;
            monsterAttackRange[index] = 600;
            monsterScale[index] = 0.5f;
            monsterDamage[index] = 18;
            
            monsterThickness[index] = 60;
            monsterSkills[index] = typeof(MonsterTurretShotSkill1);
            monsterRotates[index] = true;
            index = 2;
            // At value 3 with 260 health, type 2 is the costly melee type, compared with a value
            // of 1 for types 3 and 4.
            monsterArt[index] = "Creat01";
            monsterWidth[index] = 32;
            monsterHealth[index] = 260;

                monsterSpeed[index] = 90;
                monsterChallenge[index] = 45;
            monsterDetectRange[index] = 450;
            monsterInterestRange[index] = 600;
            monsterAttackRange[index] = 48;
            monsterFightRange[index] = 38;
            monsterScale[index] = 1f;
            monsterValue[index] = 3;
            monsterDamage[index] = 52;

            monsterThickness[index] = 3;
            monsterSkills[index] = typeof(MeleeAttack);
            monsterRotates[index] = true;

            index = 3;
            monsterArt[index] = "Creat02";
            monsterWidth[index] = 20;
            monsterHealth[index] = 30;

                monsterSpeed[index] = 142;
                monsterChallenge[index] = 45;
            monsterDetectRange[index] = 450;
            monsterInterestRange[index] = 600;
            monsterAttackRange[index] = 38;
            monsterFightRange[index] = 32;
            monsterScale[index] = 1;
            monsterValue[index] = 1;
            monsterDamage[index] = 34;
            monsterSkills[index] = typeof(MeleeAttack);
            monsterRotates[index] = true;

            // Type 4 matches type 3 except for 20 health and a speed of 158.
            index = 4;
            monsterArt[index] = "Creat02";
            monsterWidth[index] = 20;
            monsterHealth[index] = 20;

                monsterSpeed[index] = 158;
                monsterChallenge[index] = 45;
            monsterDetectRange[index] = 450;
            monsterInterestRange[index] = 600;
            monsterAttackRange[index] = 38;
            monsterFightRange[index] = 32;
            monsterScale[index] = 1;
            monsterValue[index] = 1;
            monsterDamage[index] = 34;
            monsterSkills[index] = typeof(MeleeAttack);
            monsterRotates[index] = true;

            index = 5;

            // Type 5 does not move, deals 0 damage, uses the SpawnSmallMonster skill, ignores line
            // of sight and has 6000 for all four ranges; at value 5 it is the most expensive draw.
            monsterArt[index] = "CreatSpawn01";
            monsterWidth[index] = 40;
            monsterHealth[index] = 3500;

                monsterSpeed[index] = 0;
                monsterChallenge[index] = 216;
            monsterDetectRange[index] = 6000;
            monsterInterestRange[index] = 6000;
            monsterAttackRange[index] = 6000;
            monsterFightRange[index] = 6000;
            monsterScale[index] = 1f;
            monsterValue[index] = 5;
            monsterDamage[index] = 0;

            monsterThickness[index] = 4;
            monsterSkills[index] = typeof(SpawnSmallMonster);
            monsterRotates[index] = false;
            monsterIgnoresLOS[index] = true;
            

            index = 6;
            
            // Types 6 and 7 differ only in speed (85 against 100) and detect range (450 against
            // 440); the bump in the spawning loops turns a base 6 into a 7.
            monsterArt[index] = "Creat03";
            monsterOrigin[index] = new Vector2(60, 60);
            monsterWidth[index] = 22;
            monsterHealth[index] = 500;

                monsterSpeed[index] = 85;
                monsterChallenge[index] = 45;
            monsterDetectRange[index] = 450;
            monsterInterestRange[index] = 600;
            monsterAttackRange[index] = 44;
            monsterFightRange[index] = 32;
            monsterScale[index] = 0.35f;
            monsterValue[index] = 1;
            monsterDamage[index] = 50;
            monsterSkills[index] = typeof(MeleeAttack);
            monsterRotates[index] = true;

            
            index = 7;

            monsterArt[index] = "Creat03";
            monsterOrigin[index] = new Vector2(60, 60);
            monsterWidth[index] = 22;
            monsterHealth[index] = 500;

                monsterSpeed[index] = 100;
                monsterChallenge[index] = 45;
            monsterDetectRange[index] = 440;
            monsterInterestRange[index] = 600;
            monsterAttackRange[index] = 44;
            monsterFightRange[index] = 32;
            monsterScale[index] = 0.35f;
            monsterValue[index] = 1;
            monsterDamage[index] = 50;
            monsterSkills[index] = typeof(MeleeAttack);
            monsterRotates[index] = true;

        }
    
    }
}
