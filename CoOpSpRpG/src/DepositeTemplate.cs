/*
 * Holds the setup for one deposit. This covers the enemy ship waves, the weighted ore node and
 * spawner tables, the defending faction, the average time between waves and a wave cap.
 * AddInitialWave stores the single opening wave and replaces any earlier one on each call, while
 * both AddWave overloads append to shipWaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;


namespace CoOpSpRpG
{
    public class DepositeTemplate
    {
        public List<Wave> shipWaves;
        public Wave initialWave;

        public Dictionary<OreNodeType, float> oreNodes;
        
        public uint defendersFaction;
        public float averageWaveInterval;
        /// <summary>
        /// Defaults to three waves unless the caller overrides it.
        /// </summary>
        public Int32 maxWaves = 3;

        public Dictionary<OreSpawnerType, float> configurations;

        public WaywardExtensions.DepositeType type;

        public DepositeTemplate()
        {
            shipWaves = new List<Wave>();
            configurations = new Dictionary<OreSpawnerType, float>();
            oreNodes = new Dictionary<OreNodeType, float>();
        }

        public void AddInitialWave(List<int> ships, ConsoleGoalType goal, float waveWeight, List<Tuple<InventoryItemType, Int32>> loot)
        {
            initialWave = new Wave();
            initialWave.shipIds = ships;
            initialWave.goal = goal;
            initialWave.waveWeight = waveWeight;
            initialWave.loot = loot;
        }

        public void AddWave(List<int> ships, ConsoleGoalType goal, float waveWeight, List<Tuple<InventoryItemType, Int32>> loot)
        {
            // The wave is appended first and then fetched back with Last() so its fields can be
            // filled in place.
            shipWaves.Add(new Wave());
            Wave w = shipWaves.Last();
            w.shipIds = ships;
            w.goal = goal;
            w.waveWeight = waveWeight;
            w.loot = loot;
        }

        /// <summary>
        /// Shorter overload for plain waves: the goal is fixed to warp_jump and loot is left unset.
        /// </summary>
        public void AddWave(List<int> ships, float waveWeight)
        {
            shipWaves.Add(new Wave());
            Wave w = shipWaves.Last();
            w.shipIds = ships;
            w.goal = ConsoleGoalType.warp_jump;
            w.waveWeight = waveWeight;
        }
    }
}
