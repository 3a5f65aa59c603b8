/*
 * Holds shared research and loot state: milestone records that pair a value and a name with a
 * reward callback, per-tier progress caps, unlock id lists, and loot tables that map each table
 * type to loot callbacks.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public static partial class LOOTBAG
    {

		/// <summary>
		/// The constructor arguments map in order to value, name and reward callback.
		/// </summary>
		public struct Milestone
		{
			public int value;
			public string name;
			public researchRewardDelegate method;
			public Milestone(int p1, string p2, researchRewardDelegate p3)
			{
				value = p1;
				name = p2;
				method = p3;
			}
		}
        public static int tier1MaxProgress = 30;
        public static int tier2MaxProgress = 36;
        public static int tier3MaxProgress = 50;

        public static float tier2ShipCostBase = 4;
        public static float tier2ShipOffMulti = 1.25f;

        public static List<uint> moduleUnlocks = new List<uint>();
        public static List<uint> turretUnlocks = new List<uint>();

        public delegate int lootDelegate(LootContainer data);
        public delegate void researchRewardDelegate();
        /// <summary>
        /// Each table type maps to a list of loot callbacks, and the dictionary starts empty.
        /// </summary>
        public static Dictionary<LootTableType, List<lootDelegate>> lootTables = new Dictionary<LootTableType, List<lootDelegate>>();

    }
}
