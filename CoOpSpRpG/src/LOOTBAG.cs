/*
 * Holds the game's shared research and loot tables as public static fields, plus three loot
 * helpers. Most research tables are dictionaries keyed by the same uint loot key, and each loot
 * pool is a list of delegates that write into a LootContainer. getRewardCost turns an entry of
 * researchCosts into a reward cost on a logarithmic scale, explosionLoot maps reactor explosion
 * types to counts, and getLoot draws random delegates from a pool. getRewardCost reads
 * researchCosts, so that table has to be assigned before it is called.
 */
namespace CoOpSpRpG
{
	using System;
	using System.Collections.Generic;
	using Microsoft.Xna.Framework;

	public static partial class LOOTBAG
	{
		#region researchRewardDelegates
		private const float shipResearchCostMultiplier = 2f;

		public static Dictionary<uint, string> tips;

		public static Dictionary<uint, float> researchTimes;

		public static Dictionary<uint, uint> researchCosts;

		public static Dictionary<uint, bool> exclusive;

		public static Dictionary<uint, int> tier;

		/// <summary>
		/// Outer key is the tier number and inner key a reward index, so each tier has its own set
		/// of reward delegates; tierRewardDescriptions uses the same two-level keys for text.
		/// </summary>
		public static Dictionary<int, Dictionary<int, researchRewardDelegate>> tierRewards;

		public static Dictionary<int, Dictionary<int, string>> tierRewardDescriptions;

		public static Dictionary<uint, ResearchType> researchType;

		public static List<Milestone> tier1MileStones;

		public static List<Milestone> tier2MileStones;

		public static List<Milestone> tier3MileStones;

		public static float tier1ShipCostBase;

		public static float tier3ShipCostBase;

		public static Dictionary<uint, string> previewArt;

		public static Dictionary<uint, string> description;

		public static uint[] crewUnlocks;

		public static Dictionary<uint, Color> modules;

		public static Dictionary<uint, TurretType> turrets;

		public static Dictionary<uint, int> ships;

		public static Dictionary<uint, uint> sizeMods;

		public static Dictionary<uint, Color> crystalTypes;

		public static Dictionary<uint, float> growthPotencyMods;

		public static Dictionary<uint, float> spreadPotencyMods;

		public static Dictionary<uint, float> growthFrequencyMods;

		public static Dictionary<uint, float> spreadFrequencyMods;

		public static Dictionary<uint, uint> growAmtMods;

		public static Dictionary<uint, uint> capMods;

		public static Dictionary<uint, uint> reactMods;

		public static Dictionary<uint, uint> refineMods;

		public static List<uint>[] researchCategories;

		public static int[] categoryIcons;
		#endregion

		#region Allloot
		/// <summary>
		/// Loot pools for getLoot: each entry is one possible drop, and each draw picks one entry
		/// at random.
		/// </summary>
		public static List<lootDelegate> pirateLoot;
		public static List<lootDelegate> pirateLoot2;
		public static List<lootDelegate> pirateLoot3;
		public static List<lootDelegate> civLoot;
		public static List<lootDelegate> sscLoot;
		public static List<lootDelegate> sscLoot2;
		public static List<lootDelegate> stationLoot;
		public static List<lootDelegate> wussStationLoot;
		public static List<lootDelegate> allResearch;
		public static List<lootDelegate> phase1Research;
		public static List<lootDelegate> phase1Ships;
		public static List<lootDelegate> phase2Research;
		public static List<lootDelegate> crewItemShop;
		public static List<lootDelegate> crewItemShop0;
		public static List<lootDelegate> crewItemShop1;
		public static List<lootDelegate> derelictGuards0;
		public static List<lootDelegate> phase2pirateResearch;
		public static List<lootDelegate> phase3pirateResearch;
		public static List<lootDelegate> phase3pirateItems;
		public static List<lootDelegate> phase8pirateResearch;
		public static List<lootDelegate> redStationLoot;
		public static List<lootDelegate> redFortLoot;
		public static List<lootDelegate> greenzoneEscortLoot;
		public static List<lootDelegate> greenzoneShipLoot;
		public static List<lootDelegate> greenzoneCapitalLoot;
		#endregion

		/// <summary>
		/// Keys missing from researchCosts, and a stored cost of 0, both give 0.
		/// </summary>
		public static int getRewardCost(uint lootKey)
		{
			if (!researchCosts.ContainsKey(lootKey))
			{
				return 0;
			}
			var cost = researchCosts[lootKey];
			if (cost < 1)
			{
				return 0;
			}
			// The result is the natural log of a tenth of the cost, times 1000, truncated toward
			// zero: a cost of 100 gives ln(10)·1000 ≈ 2302, a cost of 10 gives 0, and costs from 1
			// to 9 give negative values.
			return (int)(Math.Log(cost / 10.0) * 1000.0);
		}

		/// <summary>
		/// Larger reactor types give more loot: 1, 2 and 4 for tiny, small and standard, and 0 for
		/// every other explosion type.
		/// </summary>
		public static int explosionLoot(ExplosionType type)
		{
			switch (type)
			{
				case ExplosionType.tiny_reactor:
					return 1;
				case ExplosionType.small_reactor:
					return 2;
				case ExplosionType.standard_reactor:
					return 4;

				default:
					return 0;
			}
		}

		/// <summary>
		/// A quantity of zero or less makes no draws.
		/// </summary>
		public static void getLoot(int quantity, LootContainer data, List<lootDelegate> lootList)
		{
			try
			{
				// Each drawn delegate returns how much it added, and that value advances the
				// count, so the loop ends once the total reaches quantity. For example, with
				// quantity 3 and draws returning 2 then 2, two delegates run and the total ends at
				// 4. An exception from any draw ends the loop silently, keeping whatever was
				// already added to data.
				for (int i = 0; i < quantity; i += lootList[RANDOM.Next(lootList.Count)](data))
				{
					continue;
				}
			}
			catch
			{
			}
		}
	}
}
