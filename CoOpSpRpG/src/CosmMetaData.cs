/*
 * Holds the saved state of one vessel and converts it to and from a versioned binary format. The
 * state covers air, missile slots, crew and their teams, monsters, crystals, cargo storage, loose
 * loot, system data, routes, artifacts and goo. writeData emits a type tag followed by the
 * fifth-draft layout. The BinaryReader constructor reads that tag and hands the stream to one of
 * five readers, each of which must consume fields in exactly the order its draft wrote them. Cargo
 * helpers all work on the storage array, which buildStorage rebuilds from the cargo bay modules
 * found in a ship's colour map. significant() decides whether any of this state is worth keeping.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using WaywardExtensions;


namespace CoOpSpRpG
{
	/// <summary>
	/// Almost every field uses null to mean "absent". For most serialized fields, that
	/// null/non-null state is exactly what the presence flags in writeData record.
	/// </summary>
	public class CosmMetaData : LootContainer
	{

		/// <summary>
		/// Serialized as a presence flag, an Int32 length and then one byte per entry.
		/// </summary>
		public byte[] air;//(byte)AIRLEVEL.NORMAL

		/// <summary>
		/// Slots may be null. Only each missile's type is saved, so on load every slot is rebuilt
		/// fresh through MISSILEBAG.createMissile.
		/// </summary>
		public Missile[] missiles;

		public bool generateCrew;//generate starfaring crew?

		public Crew[] crew;//prethrown crew, like with a distress signal or combat

		/// <summary>
		/// addCrew appends here. This array is written before crew in the binary layout, and the
		/// team-assignment pass in the readers also covers it.
		/// </summary>
		public Crew[] unplacedCrew;

		/// <summary>
		/// addLoot only adds here when storage is null. Only the fifth draft saves this list.
		/// </summary>
		public List<InventoryItem> loot;//dropped loot not placed in containers

		public Storage[] storage;//cargo stored around the vessel

		/// <summary>
		/// Saved from the fourth draft onward, with a presence flag per slot just like storage.
		/// </summary>
		public Storage[] artifacts;//specialized item storage

		public float[] reactorHeat;//null if reactor isnt heat

		public bool reload;//have all crew members generate their own starfaring equipment versus using the passed items

		public MissileType missileType;//(MissileType)(int)(MissileType.FUEL_AB)

		public List<Monster> monsters;//if not null, then load these monsters onto the top of the whatever they're loading.

		public List<CrystalMonster> crystals;//if not null, then load these crystals onto the top of the whatever they're loading.

		public SystemData[] systemsData;//stat and heat data for approximating times spent cosming, null if never saved or not applicable

		public bool flickering;

		/// <summary>
		/// Present in every draft except the first.
		/// </summary>
		public float ticks;

		/// <summary>
		/// In the second and third drafts this sits behind a presence flag. From the fourth draft
		/// on it is always written.
		/// </summary>
		public int randomDamage;

		/// <summary>
		/// Each entry is either null or an array of exactly three Point lists. A null inner list is
		/// written with count 0, so it reads back as an empty list rather than null.
		/// </summary>
		public List<List<Point>[]> routeLists;

		/// <summary>
		/// Only drafts three to five carry this value. Older saves leave it at 0.
		/// </summary>
		public int addCrystals;

		/// <summary>
		/// Only the fifth draft stores this. significant() counts it only when some component is
		/// above zero.
		/// </summary>
		public double[] goo;

		/// <summary>
		/// Checks fields in a fixed order and returns true at the first one that holds data. Only
		/// null is tested for most fields, so an empty array such as a zero-length storage still
		/// counts. unplacedCrew, artifacts, routeLists, ticks and flickering are not looked at.
		/// </summary>
		public bool significant()
		{
			if (air != null)
			{
				return true;
			}
			if (missiles != null)
			{
				return true;
			}
			if (crew != null)
			{
				foreach (Crew c in crew)
				{
					// A crew member keeps the data significant if they are not dead, or if they
					// are dead but still have a corpse. A dead member with corpseID -1 adds
					// nothing.
					if (c.state != CrewState.dead || c.corpseID != -1)
					{
						return true;
					}
				}
			}
			if (storage != null)
			{
				return true;
			}
			if (missileType != MissileType.NONE)
			{
				return true;
			}
			if (loot != null)
			{
				return true;
			}
			if (monsters != null)
			{
				return true;
			}
			if (crystals != null)
			{
				return true;
			}
			if (systemsData != null)
			{
				return true;
			}
			if (goo != null)
			{
				foreach (double gooC in goo)
				{
					if (gooC > 0)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Creates the list on first use, so monsters stays null until a monster is actually added.
		/// </summary>
		public void addMonster(Monster m)
		{
			if (monsters == null)
			{
				monsters = new List<Monster>();
			}
			monsters.Add(m);
		}

		/// <summary>
		/// Does nothing without storage. Every storage entry is dereferenced, so all entries must
		/// be non-null here.
		/// </summary>
		public void deleteCargoByType(InventoryItemType type)
		{
			if (storage != null)
			{
				for (int s = 0; s < storage.Length; s++)
				{
					storage[s].deleteAllByType(type);
				}
			}
		}

		/// <summary>
		/// Offers the item to each container in array order, and the first one that accepts it
		/// wins. If no container takes it, or storage is null, the item is not recorded anywhere.
		/// </summary>
		public void addItem(InventoryItem i)
		{
			if (storage != null)
			{
				for (int s = 0; s < storage.Length; s++)
				{
					if (storage[s].placeInFirstSlot(i))
					{
						return;
					}
				}
			}
		}

		/// <summary>
		/// Returns number of items of a specific type in this data.
		/// </summary>
		public int countItemByType(InventoryItemType type)
		{
			// Sums the per-container counts. Returns 0 when there is no storage.
			int counter = 0;
			if (storage != null)
			{
				foreach (Storage c in storage)
				{
					counter += c.countItemByType(type);
				}
				return counter;
			}
			return counter;
		}

		/// <summary>
		/// Returns whether this metadata contains a specific type of research
		/// </summary>
		public bool hasResearch(uint id)
		{
			// Stops at the first container that reports the research id.
			if (storage == null)
			{
				return false;
			}
			foreach (Storage s in storage)
			{
				if (s.hasResearch(id))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Grows the array by exactly one on every call by copying into a new array. For example,
		/// with two unplaced crew, a three-slot array is built: the old members go to slots 0 and
		/// 1, and c goes to slot 2.
		/// </summary>
		public void addCrew(Crew c)
		{
			if (unplacedCrew == null)
			{
				unplacedCrew = new Crew[1];
				unplacedCrew[0] = c;
				return;
			}
			Crew[] newC = new Crew[unplacedCrew.Length + 1];
			int counter = 0;
			for (; counter < unplacedCrew.Length; counter++)
			{
				newC[counter] = unplacedCrew[counter];
			}
			newC[counter] = c;
			unplacedCrew = newC;
		}

		/// <summary>
		/// Spreads dropped items over random containers, or falls back to the loose loot list when
		/// there is no storage at all.
		/// </summary>
		public void addLoot(InventoryItem i)
		{
			if (storage != null)
			{
				// counter is a shared attempt budget of storage.Length + 6 iterations, used both
				// for rerolling the random container and for placement attempts.
				int counter = 0;
				int randLoc = RANDOM.Next(storage.Length);
				while (counter < storage.Length + 6)
				{
					// During the first storage.Length iterations, any container with fewer than 5
					// free slots is skipped by rolling a new random index. For example, with 3
					// containers that each have 2 free slots, iterations 0 to 2 only reroll.
					// Iterations 3 to 8 then ignore free space and try placeInFirstSlot on
					// containers in turn, wrapping at the end of the array.
					if (storage[randLoc].freeSlots < 5 && counter < storage.Length)
					{
						randLoc = RANDOM.Next(storage.Length);
						++counter;
						continue;
					}
					if (storage[randLoc].placeInFirstSlot(i))
					{
						return;
					}
					// After a failed placement, the next container in sequence is tried. The index
					// wraps to 0 past the last one.
					++randLoc;
					if (randLoc >= storage.Length)
					{
						randLoc = 0;
					}
					++counter;
				}
				// Once the budget runs out the method returns, and the item goes neither into a
				// container nor into loot.
				return;
			}
			if (loot == null)
			{
				loot = new List<InventoryItem>();
			}
			loot.Add(i);
		}

		/// <summary>
		/// First-fit over the containers in array order. The caller must ensure storage is
		/// non-null; provision checks this before calling.
		/// </summary>
		private bool placeCargoItem(InventoryItem item)
		{
			foreach (Storage s in storage)
			{
				if (s.placeInFirstSlot(item))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Loads a manifest of (item type, total count) pairs into cargo, one stack at a time.
		/// Entries that are fully placed are removed from the caller's list. Whatever could not be
		/// placed stays in it.
		/// </summary>
		public void provision(ref List<Tuple<InventoryItemType, int>> manifest)
		{
			if (storage == null)
			{
				return;
			}
			bool workPlace = true;
			while (workPlace && manifest.Count > 0)
			{
				// Always works on the head of the list. Partial remainders are re-appended at the
				// tail, so several item types get placed in round-robin order.
				Tuple<InventoryItemType, int> nowCum = manifest.First();
				InventoryItem item = new InventoryItem(nowCum.Item1);
				uint stackSize = ITEMBAG.getStackSize(nowCum.Item1);
				// A stack is capped at the type's stack size. For example, with (ore, 250) and a
				// stack size of 100, the first item holds 100 and (ore, 150) goes to the back of
				// the list. Later rounds place 100, then 50. The last round's count is smaller
				// than the cap, so the item holds exactly 50 and no remainder is added.
				if (stackSize > nowCum.Item2)
				{
					item.stackSize = (uint)nowCum.Item2;
				}
				else
				{
					item.stackSize = stackSize;
				}
				if (placeCargoItem(item))
				{
					manifest.Remove(nowCum);
					if (nowCum.Item2 != item.stackSize)
					{
						Tuple<InventoryItemType, int> replace = new Tuple<InventoryItemType, int>(nowCum.Item1, nowCum.Item2 - (int)item.stackSize);
						manifest.Add(replace);
					}
				}
				else
				{
					// The first stack that no container accepts stops the whole run, even if later
					// manifest entries might still fit.
					workPlace = false;
				}
			}
		}

		/// <summary>
		/// Prefers the actor's own colour map. Otherwise it uses the AI bot texture indexed by
		/// intval. If intval is out of range and there is no bot, storage is left as it was.
		/// </summary>
		public void buildStorage(WorldActor w)
		{
			if (w.bot != null)
			{
				makeStorage(w.bot);
				return;
			}
			if (w.intval >= 0 && w.intval < SHIPBAG.aiBots.Count)
			{
				Texture2D texItem = SHIPBAG.aiBots[w.intval];
				// GetData fills the array with Height*Width pixels, which is the colour-map form
				// that makeStorage expects.
				Color[] bot = new Color[texItem.Height * texItem.Width];
				texItem.GetData<Color>(bot);
				makeStorage(bot);
			}
		}

		public void buildStorage(Ship w)
		{
			makeStorage(w.botD);
		}

		/// <summary>
		/// Each pixel is mapped to a module through TILEBAG.getModule. Every pixel that maps to a
		/// cargo bay yields one new, empty Storage with that bay's slot count and dimensions.
		/// </summary>
		private void makeStorage(Color[] bot)
		{
			List<Storage> s = new List<Storage>();
			foreach (Color c in bot)
			{
				Module a = TILEBAG.getModule(c);
				if (a != null && a.type == ModuleType.cargo_bay)
				{
					CargoBay cB = a as CargoBay;
					s.Add(new Storage(cB.storage.slotCount, cB.storage.width, cB.storage.height));
				}
			}
			// Any previous storage is replaced. If no cargo bay is found, storage becomes null,
			// which also routes later addLoot calls into the loose loot list.
			if (s.Count > 0)
			{
				storage = s.ToArray();
				return;
			}
			storage = null;
		}

		/// <summary>
		/// Returns and removes one InventoryItem
		/// </summary>
		public InventoryItem takeOneItem()
		{
			// Containers are asked in array order, skipping null ones. The first item any
			// container yields is returned, so earlier containers are drained before later ones.
			if (storage != null)
			{
				foreach (Storage s in storage)
				{
					if (s != null)
					{
						InventoryItem i = s.getSemiRandomItem();
						if (i != null)
						{
							return i;
						}
					}
				}
			}
			return null;
		}

		public CosmMetaData() { }

		public CosmMetaData(BinaryReader r)
		{
			// The leading UInt32 tag selects the layout. An unrecognised tag consumes only those
			// four bytes and leaves every field at its default.
			switch((BinarySaveDataType)r.ReadUInt32())
			{
				case BinarySaveDataType.cosm_metadata_first_draft:
					readData1(r);
					break;
				case BinarySaveDataType.cosm_metadata_second_draft:
					readData2(r);
					break;
				case BinarySaveDataType.cosm_metadata_third_draft:
					readData3(r);
					break;
				case BinarySaveDataType.cosm_metadata_fourth_draft:
					readData4(r);
					break;
				case BinarySaveDataType.cosm_metadata_fifth_draft:
					readData5(r);
					break;
			}
		}

		/// <summary>
		/// Reads the layout that writeData produces. Every read here must stay in the same order,
		/// and have the same width, as the matching write, or all later fields are misread.
		/// </summary>
		public void readData5(BinaryReader r)
		{
			missileType = (MissileType)r.ReadUInt16();
			reload = r.ReadBoolean();
			addCrystals = r.ReadInt32();

			if (r.ReadBoolean())
			{
				int t = r.ReadInt32();
				air = new byte[t];
				for (int e = 0; e < t; e++)
				{
					air[e] = r.ReadByte();
				}
			}

			if (r.ReadBoolean())
			{
				int m = r.ReadInt32();
				missiles = new Missile[m];
				for (int e = 0; e < m; e++)
				{
					// Each missile slot has its own presence flag, so empty slots come back as
					// null at the same index.
					if (r.ReadBoolean())
					{
						missiles[e] = MISSILEBAG.createMissile((MissileType)r.ReadUInt16());
					}
				}
			}

			if (r.ReadBoolean())
			{
				int uC = r.ReadInt32();
				unplacedCrew = new Crew[uC];
				for (int k = 0; k < uC; k++)
				{
					unplacedCrew[k] = new Crew(r);
				}
			}

			if (r.ReadBoolean())
			{
				int c = r.ReadInt32();
				crew = new Crew[c];

				for (int k = 0; k < c; k++)
				{
					crew[k] = new Crew(r);
				}

				// After the crew come pairs of (faction id, CrewTeam). Each pair is applied to
				// every crew member and unplaced crew member whose faction matches the id, so all
				// of them share the one team object. Members with faction 2 are instead attached
				// to PLAYER.currentTeam on every pass. When the count is 0, each member keeps
				// whatever team the Crew reader gave it.
				int teams = r.ReadInt32();
				if (teams > 0)
				{
					for (int k = 0; k < teams; k++)
					{
						ulong fac = r.ReadUInt64();
						CrewTeam t = new CrewTeam(r);
						foreach (Crew d in crew)
						{
							if (d.faction == 2)
							{
								d.team = PLAYER.currentTeam;
							}
							else if (d.faction == fac)
							{
								d.team = t;
							}
						}
						if (unplacedCrew != null)
						{
							foreach (Crew d in unplacedCrew)
							{
								if (d.faction == 2)
								{
									d.team = PLAYER.currentTeam;
								}
								else if (d.faction == fac)
								{
									d.team = t;
								}
							}
						}
					}
				}
			}

			if (r.ReadBoolean())
			{
				int mL = r.ReadInt32();
				monsters = new List<Monster>(mL);

				for (int k = 0; k < mL; k++)
				{
					// Each monster record starts with its own type tag. Only
					// monsterdata_first_draft leads to a Monster being constructed and added.
					BinarySaveDataType t = (BinarySaveDataType)r.ReadUInt32();
					if (t == BinarySaveDataType.monsterdata_first_draft)
					{
						monsters.Add(new Monster(r, 1));
					}
				}
			}

			if (r.ReadBoolean())
			{
				int mL = r.ReadInt32();
				crystals = new List<CrystalMonster>(mL);

				for (int k = 0; k < mL; k++)
				{
					BinarySaveDataType t = (BinarySaveDataType)r.ReadUInt32();
					// The crystal tag's draft number, from 1 to 3, is passed on as the version
					// argument to the CrystalMonster reader. Records with other tags are not
					// added.
					switch (t)
					{
						case BinarySaveDataType.crystaldata_first_draft:
							crystals.Add(new CrystalMonster(r, 1));
							break;
						case BinarySaveDataType.crystaldata_second_draft:
							crystals.Add(new CrystalMonster(r, 2));
							break;
						case BinarySaveDataType.crystaldata_third_draft:
							crystals.Add(new CrystalMonster(r, 3));
							break;
					}
				}
			}

			ticks = r.ReadSingle();

			if (r.ReadBoolean())
			{
				int s = r.ReadInt32();
				storage = new Storage[s];

				for (int k = 0; k < s; k++)
				{
					// Per-slot presence flags let null containers keep their positions in the
					// array.
					if (r.ReadBoolean())
					{
						storage[k] = new Storage(r);
					}
				}
			}

			if (r.ReadBoolean())
			{
				int s = r.ReadInt32();
				loot = new List<InventoryItem>(s);
				for (int k = 0; k < s; k++)
				{
					loot.Add(ITEMBAG.readItem(r));
				}
			}

			// No presence flag is used here. A count of 0 stands for null, so an empty systemsData
			// array saved by writeData reads back as null.
			int sysL = r.ReadInt32();
			if (sysL > 0)
			{
				systemsData = new SystemData[sysL];

				for (int k = 0; k < sysL; k++)
				{
					systemsData[k] = SystemData.readSystem(r);
				}
			}

			flickering = r.ReadBoolean();

			randomDamage = r.ReadInt32();

			// The route count is also flagless, and 0 leaves routeLists null. An empty non-null
			// list is written as 0 too, so it reads back as null.
			sysL = r.ReadInt32();
			if (sysL > 0)
			{
				routeLists = new List<List<Point>[]>(sysL);
				for (int k = 0; k < sysL; k++)
				{
					if (r.ReadBoolean())
					{
						// Exactly three lists follow, each as an Int32 count and then that many
						// (X, Y) Int32 pairs.
						List<Point>[] g = new List<Point>[3];

						int pl = r.ReadInt32();
						g[0] = new List<Point>(pl);
						for (int m = 0; m < pl; m++)
						{
							g[0].Add(new Point(r.ReadInt32(), r.ReadInt32()));
						}
						pl = r.ReadInt32();
						g[1] = new List<Point>(pl);
						for (int m = 0; m < pl; m++)
						{
							g[1].Add(new Point(r.ReadInt32(), r.ReadInt32()));
						}
						pl = r.ReadInt32();
						g[2] = new List<Point>(pl);
						for (int m = 0; m < pl; m++)
						{
							g[2].Add(new Point(r.ReadInt32(), r.ReadInt32()));
						}
						routeLists.Add(g);
					}
					else
					{
						routeLists.Add(null);
					}
				}
			}

			if (r.ReadBoolean())
			{
				int s = r.ReadInt32();
				artifacts = new Storage[s];

				for (int k = 0; k < s; k++)
				{
					if (r.ReadBoolean())
					{
						artifacts[k] = new Storage(r);
					}
				}
			}

			if (r.ReadBoolean())
			{
				int sLs = r.ReadInt32();
				goo = new double[sLs];
				for (int i = 0; i < sLs; i++)
				{
					goo[i] = r.ReadDouble();
				}
			}

			// The writer stores false here, and when the flag is true nothing further is read.
			if (r.ReadBoolean())
			{
				//reactor data!
			}
		}

		/// <summary>
		/// Same layout as the fifth draft, except that it has no loose loot block after storage and
		/// no goo block before the final reactor flag.
		/// </summary>
		public void readData4(BinaryReader r)
		{
			missileType = (MissileType)r.ReadUInt16();
			reload = r.ReadBoolean();
			addCrystals = r.ReadInt32();

			if (r.ReadBoolean())
			{
				int t = r.ReadInt32();
				air = new byte[t];
				for (int e = 0; e < t; e++)
				{
					air[e] = r.ReadByte();
				}
			}

			if (r.ReadBoolean())
			{
				int m = r.ReadInt32();
				missiles = new Missile[m];
				for (int e = 0; e < m; e++)
				{
					if (r.ReadBoolean())
					{
						missiles[e] = MISSILEBAG.createMissile((MissileType)r.ReadUInt16());
					}
				}
			}

			if (r.ReadBoolean())
			{
				int uC = r.ReadInt32();
				unplacedCrew = new Crew[uC];
				for (int k = 0; k < uC; k++)
				{
					unplacedCrew[k] = new Crew(r);
				}
			}

			if (r.ReadBoolean())
			{
				int c = r.ReadInt32();
				crew = new Crew[c];

				for (int k = 0; k < c; k++)
				{
					crew[k] = new Crew(r);
				}

				int teams = r.ReadInt32();
				if (teams > 0)
				{
					for (int k = 0; k < teams; k++)
					{
						ulong fac = r.ReadUInt64();
						CrewTeam t = new CrewTeam(r);
						foreach (Crew d in crew)
						{
							if (d.faction == 2)
							{
								d.team = PLAYER.currentTeam;
							}
							else if (d.faction == fac)
							{
								d.team = t;
							}
						}
						if (unplacedCrew != null)
						{
							foreach (Crew d in unplacedCrew)
							{
								if (d.faction == 2)
								{
									d.team = PLAYER.currentTeam;
								}
								else if (d.faction == fac)
								{
									d.team = t;
								}
							}
						}
					}
				}
			}

			if (r.ReadBoolean())
			{
				int mL = r.ReadInt32();
				monsters = new List<Monster>(mL);

				for (int k = 0; k < mL; k++)
				{
					BinarySaveDataType t = (BinarySaveDataType)r.ReadUInt32();
					if (t == BinarySaveDataType.monsterdata_first_draft)
					{
						monsters.Add(new Monster(r, 1));
					}
				}
			}

			if (r.ReadBoolean())
			{
				int mL = r.ReadInt32();
				crystals = new List<CrystalMonster>(mL);

				for (int k = 0; k < mL; k++)
				{
					BinarySaveDataType t = (BinarySaveDataType)r.ReadUInt32();
					switch (t)
					{
						case BinarySaveDataType.crystaldata_first_draft:
							crystals.Add(new CrystalMonster(r, 1));
							break;
						case BinarySaveDataType.crystaldata_second_draft:
							crystals.Add(new CrystalMonster(r, 2));
							break;
						case BinarySaveDataType.crystaldata_third_draft:
							crystals.Add(new CrystalMonster(r, 3));
							break;
					}
				}
			}

			ticks = r.ReadSingle();

			if (r.ReadBoolean())
			{
				int s = r.ReadInt32();
				storage = new Storage[s];

				for (int k = 0; k < s; k++)
				{
					if (r.ReadBoolean())
					{
						storage[k] = new Storage(r);
					}
				}
			}

			int sysL = r.ReadInt32();
			if (sysL > 0)
			{
				systemsData = new SystemData[sysL];

				for (int k = 0; k < sysL; k++)
				{
					systemsData[k] = SystemData.readSystem(r);
				}
			}

			flickering = r.ReadBoolean();

			randomDamage = r.ReadInt32();

			sysL = r.ReadInt32();
			if (sysL > 0)
			{
				routeLists = new List<List<Point>[]>(sysL);
				for (int k = 0; k < sysL; k++)
				{
					if (r.ReadBoolean())
					{
						List<Point>[] g = new List<Point>[3];

						int pl = r.ReadInt32();
						g[0] = new List<Point>(pl);
						for (int m = 0; m < pl; m++)
						{
							g[0].Add(new Point(r.ReadInt32(), r.ReadInt32()));
						}
						pl = r.ReadInt32();
						g[1] = new List<Point>(pl);
						for (int m = 0; m < pl; m++)
						{
							g[1].Add(new Point(r.ReadInt32(), r.ReadInt32()));
						}
						pl = r.ReadInt32();
						g[2] = new List<Point>(pl);
						for (int m = 0; m < pl; m++)
						{
							g[2].Add(new Point(r.ReadInt32(), r.ReadInt32()));
						}
						routeLists.Add(g);
					}
					else
					{
						routeLists.Add(null);
					}
				}
			}

			if (r.ReadBoolean())
			{
				int s = r.ReadInt32();
				artifacts = new Storage[s];

				for (int k = 0; k < s; k++)
				{
					if (r.ReadBoolean())
					{
						artifacts[k] = new Storage(r);
					}
				}
			}

			if (r.ReadBoolean())
			{
				//reactor data!
			}
		}

		/// <summary>
		/// Like the fourth draft, but it has no loot, artifacts or goo. randomDamage sits behind
		/// its own flag. The route block and the reactor flag sit behind a second flag inside that
		/// one.
		/// </summary>
		public void readData3(BinaryReader r)
		{
			missileType = (MissileType)r.ReadUInt16();
			reload = r.ReadBoolean();
			addCrystals = r.ReadInt32();

			if (r.ReadBoolean())
			{
				int t = r.ReadInt32();
				air = new byte[t];
				for (int e = 0; e < t; e++)
				{
					air[e] = r.ReadByte();
				}
			}

			if (r.ReadBoolean())
			{
				int m = r.ReadInt32();
				missiles = new Missile[m];
				for (int e = 0; e < m; e++)
				{
					if (r.ReadBoolean())
					{
						missiles[e] = MISSILEBAG.createMissile((MissileType)r.ReadUInt16());
					}
				}
			}

			if (r.ReadBoolean())
			{
				int uC = r.ReadInt32();
				unplacedCrew = new Crew[uC];
				for (int k = 0; k < uC; k++)
				{
					unplacedCrew[k] = new Crew(r);
				}
			}

			if (r.ReadBoolean())
			{
				int c = r.ReadInt32();
				crew = new Crew[c];

				for (int k = 0; k < c; k++)
				{
					crew[k] = new Crew(r);
				}

				int teams = r.ReadInt32();
				if (teams > 0)
				{
					for (int k = 0; k < teams; k++)
					{
						ulong fac = r.ReadUInt64();
						CrewTeam t = new CrewTeam(r);
						foreach (Crew d in crew)
						{
							if (d.faction == 2)
							{
								d.team = PLAYER.currentTeam;
							}
							else if (d.faction == fac)
							{
								d.team = t;
							}
						}
						if (unplacedCrew != null)
						{
							foreach (Crew d in unplacedCrew)
							{
								if (d.faction == 2)
								{
									d.team = PLAYER.currentTeam;
								}
								else if (d.faction == fac)
								{
									d.team = t;
								}
							}
						}
					}
				}
			}

			if (r.ReadBoolean())
			{
				int mL = r.ReadInt32();
				monsters = new List<Monster>(mL);

				for (int k = 0; k < mL; k++)
				{
					BinarySaveDataType t = (BinarySaveDataType)r.ReadUInt32();
					if (t == BinarySaveDataType.monsterdata_first_draft)
					{
						monsters.Add(new Monster(r, 1));
					}
				}
			}

			if (r.ReadBoolean())
			{
				int mL = r.ReadInt32();
				crystals = new List<CrystalMonster>(mL);

				for (int k = 0; k < mL; k++)
				{
					BinarySaveDataType t = (BinarySaveDataType)r.ReadUInt32();
					switch (t)
					{
						case BinarySaveDataType.crystaldata_first_draft:
							crystals.Add(new CrystalMonster(r, 1));
							break;
						case BinarySaveDataType.crystaldata_second_draft:
							crystals.Add(new CrystalMonster(r, 2));
							break;
						case BinarySaveDataType.crystaldata_third_draft:
							crystals.Add(new CrystalMonster(r, 3));
							break;
					}
				}
			}

			ticks = r.ReadSingle();

			if (r.ReadBoolean())
			{
				int s = r.ReadInt32();
				storage = new Storage[s];

				for (int k = 0; k < s; k++)
				{
					if (r.ReadBoolean())
					{
						storage[k] = new Storage(r);
					}
				}
			}

			int sysL = r.ReadInt32();
			if (sysL > 0)
			{
				systemsData = new SystemData[sysL];

				for (int k = 0; k < sysL; k++)
				{
					systemsData[k] = SystemData.readSystem(r);
				}
			}

			flickering = r.ReadBoolean();

			// When this flag is false, randomDamage, routes and the reactor flag are all absent
			// from the stream.
			if (r.ReadBoolean())
			{
				randomDamage = r.ReadInt32();

				if (r.ReadBoolean())
				{
					sysL = r.ReadInt32();
					if (sysL > 0)
					{
						routeLists = new List<List<Point>[]>(sysL);
						for (int k = 0; k < sysL; k++)
						{
							if (r.ReadBoolean())
							{
								List<Point>[] g = new List<Point>[3];

								int pl = r.ReadInt32();
								g[0] = new List<Point>(pl);
								for (int m = 0; m < pl; m++)
								{
									g[0].Add(new Point(r.ReadInt32(), r.ReadInt32()));
								}
								pl = r.ReadInt32();
								g[1] = new List<Point>(pl);
								for (int m = 0; m < pl; m++)
								{
									g[1].Add(new Point(r.ReadInt32(), r.ReadInt32()));
								}
								pl = r.ReadInt32();
								g[2] = new List<Point>(pl);
								for (int m = 0; m < pl; m++)
								{
									g[2].Add(new Point(r.ReadInt32(), r.ReadInt32()));
								}
								routeLists.Add(g);
							}
							else
							{
								routeLists.Add(null);
							}
						}
					}
					if (r.ReadBoolean())
					{
						//reactor data!
					}
				}
			}
		}

		/// <summary>
		/// Like the third draft, but addCrystals is missing, so that field stays 0.
		/// </summary>
		public void readData2(BinaryReader r)
		{
			missileType = (MissileType)r.ReadUInt16();
			reload = r.ReadBoolean();

			if (r.ReadBoolean())
			{
				int t = r.ReadInt32();
				air = new byte[t];
				for (int e = 0; e < t; e++)
				{
					air[e] = r.ReadByte();
				}
			}

			if (r.ReadBoolean())
			{
				int m = r.ReadInt32();
				missiles = new Missile[m];
				for (int e = 0; e < m; e++)
				{
					if (r.ReadBoolean())
					{
						missiles[e] = MISSILEBAG.createMissile((MissileType)r.ReadUInt16());
					}
				}
			}

			if (r.ReadBoolean())
			{
				int uC = r.ReadInt32();
				unplacedCrew = new Crew[uC];
				for (int k = 0; k < uC; k++)
				{
					unplacedCrew[k] = new Crew(r);
				}
			}

			if (r.ReadBoolean())
			{
				int c = r.ReadInt32();
				crew = new Crew[c];

				for (int k = 0; k < c; k++)
				{
					crew[k] = new Crew(r);
				}

				int teams = r.ReadInt32();
				if (teams > 0)
				{
					for (int k = 0; k < teams; k++)
					{
						ulong fac = r.ReadUInt64();
						CrewTeam t = new CrewTeam(r);
						foreach (Crew d in crew)
						{
							if (d.faction == 2)
							{
								d.team = PLAYER.currentTeam;
							}
							else if (d.faction == fac)
							{
								d.team = t;
							}
						}
						if (unplacedCrew != null)
						{
							foreach (Crew d in unplacedCrew)
							{
								if (d.faction == 2)
								{
									d.team = PLAYER.currentTeam;
								}
								else if (d.faction == fac)
								{
									d.team = t;
								}
							}
						}
					}
				}
			}

			if (r.ReadBoolean())
			{
				int mL = r.ReadInt32();
				monsters = new List<Monster>(mL);

				for (int k = 0; k < mL; k++)
				{
					BinarySaveDataType t = (BinarySaveDataType)r.ReadUInt32();
					if (t == BinarySaveDataType.monsterdata_first_draft)
					{
						monsters.Add(new Monster(r, 1));
					}
				}
			}

			if (r.ReadBoolean())
			{
				int mL = r.ReadInt32();
				crystals = new List<CrystalMonster>(mL);

				for (int k = 0; k < mL; k++)
				{
					BinarySaveDataType t = (BinarySaveDataType)r.ReadUInt32();
					switch (t)
					{
						case BinarySaveDataType.crystaldata_first_draft:
							crystals.Add(new CrystalMonster(r, 1));
							break;
						case BinarySaveDataType.crystaldata_second_draft:
							crystals.Add(new CrystalMonster(r, 2));
							break;
						case BinarySaveDataType.crystaldata_third_draft:
							crystals.Add(new CrystalMonster(r, 3));
							break;
					}
				}
			}

			ticks = r.ReadSingle();

			if (r.ReadBoolean())
			{
				int s = r.ReadInt32();
				storage = new Storage[s];

				for (int k = 0; k < s; k++)
				{
					if (r.ReadBoolean())
					{
						storage[k] = new Storage(r);
					}
				}
			}

			int sysL = r.ReadInt32();
			if (sysL > 0)
			{
				systemsData = new SystemData[sysL];

				for (int k = 0; k < sysL; k++)
				{
					systemsData[k] = SystemData.readSystem(r);
				}
			}

			flickering = r.ReadBoolean();

			if (r.ReadBoolean())
			{
				randomDamage = r.ReadInt32();

				if (r.ReadBoolean())
				{
					sysL = r.ReadInt32();
					if (sysL > 0)
					{
						routeLists = new List<List<Point>[]>(sysL);
						for (int k = 0; k < sysL; k++)
						{
							if (r.ReadBoolean())
							{
								List<Point>[] g = new List<Point>[3];

								int pl = r.ReadInt32();
								g[0] = new List<Point>(pl);
								for (int m = 0; m < pl; m++)
								{
									g[0].Add(new Point(r.ReadInt32(), r.ReadInt32()));
								}
								pl = r.ReadInt32();
								g[1] = new List<Point>(pl);
								for (int m = 0; m < pl; m++)
								{
									g[1].Add(new Point(r.ReadInt32(), r.ReadInt32()));
								}
								pl = r.ReadInt32();
								g[2] = new List<Point>(pl);
								for (int m = 0; m < pl; m++)
								{
									g[2].Add(new Point(r.ReadInt32(), r.ReadInt32()));
								}
								routeLists.Add(g);
							}
							else
							{
								routeLists.Add(null);
							}
						}
					}
					// In this draft the flagged reactor block carries an Int32 length, that many
					// bytes and a trailing bool. These are read only to advance the stream and are
					// then discarded.
					if (r.ReadBoolean())
					{
						int ssssss = r.ReadInt32();
						for (int s = 0; s < ssssss; s++) { r.ReadByte(); }
						r.ReadBoolean();
					}
				}
			}
		}

		/// <summary>
		/// The oldest layout: no addCrystals, crystals, ticks, flickering, randomDamage, routes or
		/// artifacts. Reading stops after systemsData.
		/// </summary>
		public void readData1(BinaryReader r)
		{
			missileType = (MissileType)r.ReadUInt16();
			reload = r.ReadBoolean();

			if (r.ReadBoolean())
			{
				int t = r.ReadInt32();
				air = new byte[t];
				for (int e = 0; e < t; e++)
				{
					air[e] = r.ReadByte();
				}
			}

			if (r.ReadBoolean())
			{
				int m = r.ReadInt32();
				missiles = new Missile[m];
				for (int e = 0; e < m; e++)
				{
					if (r.ReadBoolean())
					{
						missiles[e] = MISSILEBAG.createMissile((MissileType)r.ReadUInt16());
					}
				}
			}
			if (r.ReadBoolean())
			{
				int uC = r.ReadInt32();
				unplacedCrew = new Crew[uC];
				for (int k = 0; k < uC; k++)
				{
					unplacedCrew[k] = new Crew(r);
				}
			}

			if (r.ReadBoolean())
			{
				int c = r.ReadInt32();
				crew = new Crew[c];

				for (int k = 0; k < c; k++)
				{
					crew[k] = new Crew(r);
				}

				int teams = r.ReadInt32();
				if (teams > 0)
				{
					for (int k = 0; k < teams; k++)
					{
						ulong fac = r.ReadUInt64();
						CrewTeam t = new CrewTeam(r);
						foreach (Crew d in crew)
						{
							if (d.faction == 2)
							{
								d.team = PLAYER.currentTeam;
							}
							else if (d.faction == fac)
							{
								d.team = t;
							}
						}
						if (unplacedCrew != null)
						{
							foreach (Crew d in unplacedCrew)
							{
								if (d.faction == 2)
								{
									d.team = PLAYER.currentTeam;
								}
								else if (d.faction == fac)
								{
									d.team = t;
								}
							}
						}
					}
				}
			}

			if (r.ReadBoolean())
			{
				int mL = r.ReadInt32();
				monsters = new List<Monster>(mL);

				for (int k = 0; k < mL; k++)
				{
					BinarySaveDataType t = (BinarySaveDataType)r.ReadUInt32();
					if (t == BinarySaveDataType.monsterdata_first_draft)
					{
						monsters.Add(new Monster(r, 1));
					}
				}
			}

			if (r.ReadBoolean())
			{
				int s = r.ReadInt32();
				storage = new Storage[s];

				for (int k = 0; k < s; k++)
				{
					if (r.ReadBoolean())
					{
						storage[k] = new Storage(r);
					}
				}
			}

			int sysL = r.ReadInt32();
			if (sysL > 0)
			{
				systemsData = new SystemData[sysL];

				for (int k = 0; k < sysL; k++)
				{
					systemsData[k] = SystemData.readSystem(r);
				}
			}
		}

		/// <summary>
		/// Always writes the fifth-draft tag and layout. Any field added here needs a new draft tag
		/// plus a matching reader, or older readers will misread it.
		/// </summary>
		public void writeData(BinaryWriter w)
		{
			w.Write((UInt32)BinarySaveDataType.cosm_metadata_fifth_draft);

			w.Write((UInt16)missileType);

			w.Write(reload);

			w.Write(addCrystals);

			if (air != null)
			{
				w.Write(true);//has air
				w.Write(air.Length);
				for (int s = 0; s < air.Length; s++)
				{
					w.Write(air[s]);
				}
			}
			else
			{
				w.Write(false);
			}

			if (missiles != null)
			{
				w.Write(true);//has missiles
				w.Write(missiles.Length);
				for (int s = 0; s < missiles.Length; s++)
				{
					if (missiles[s] != null)
					{
						w.Write(true);
						w.Write((UInt16)missiles[s].type);
					}
					else
					{
						w.Write(false);
					}
				}
			}
			else
			{
				w.Write(false);
			}

			// Unplaced crew must come before crew, because the readers build unplacedCrew first
			// and then assign teams to both arrays.
			if (unplacedCrew != null)
			{
				w.Write(true);//has crew
				w.Write(unplacedCrew.Length);
				for (int s = 0; s < unplacedCrew.Length; s++)
				{
					unplacedCrew[s].writeData(w);
				}
			}
			else
			{
				w.Write(false);
			}

			if (crew != null)
			{
				w.Write(true);//has crew
				// Keyed by faction, so each team is written once. If crew of the same faction hold
				// different teams, the last one seen wins, and after loading all of that faction
				// share it. Faction 2's team is written as well, but the readers replace it with
				// PLAYER.currentTeam.
				Dictionary<ulong, CrewTeam> teams = new Dictionary<ulong, CrewTeam> { };
				w.Write(crew.Length);
				for (int s = 0; s < crew.Length; s++)
				{
					crew[s].writeData(w);
					if (crew[s].team != null)
					{
						teams[crew[s].faction] = crew[s].team;
					}
				}
				w.Write(teams.Count);
				foreach (ulong key in teams.Keys)
				{
					w.Write(key);
					teams[key].writeData(w);
				}
			}
			else
			{
				w.Write(false);
			}

			if (monsters != null)
			{
				w.Write(true);//has monsters
				w.Write(monsters.Count);
				for (int s = 0; s < monsters.Count; s++)
				{
					monsters[s].writeData(w);
				}
			}
			else
			{
				w.Write(false);
			}

			if (crystals != null)
			{
				w.Write(true);//has crystals
				w.Write(crystals.Count);
				for (int s = 0; s < crystals.Count; s++)
				{
					crystals[s].writeData(w);
				}
			}
			else
			{
				w.Write(false);
			}

			w.Write(ticks);

			if (storage != null)
			{
				w.Write(true);//has storage
				w.Write(storage.Length);
				for (int s = 0; s < storage.Length; s++)
				{
					if (storage[s] != null)
					{
						w.Write(true);
						storage[s].writeData(w);
					}
					else
					{
						w.Write(false);
					}
				}
			}
			else
			{
				w.Write(false);
			}

			if (loot != null)
			{
				w.Write(true);
				w.Write(loot.Count);

				foreach (InventoryItem l in loot)
				{
					ITEMBAG.writeItem(l, w);
				}
			}
			else
			{
				w.Write(false);
			}

			// Written as a bare count with no presence flag, matching the reader, where 0 means
			// null.
			if (systemsData != null)
			{
				w.Write(systemsData.Length);
				for (int s = 0; s < systemsData.Length; s++)
				{
					SystemData.writeSystem(w, systemsData[s]);
				}
			}
			else
			{
				w.Write(0);
			}

			w.Write(flickering);

			w.Write(randomDamage);

			if (routeLists != null)
			{
				w.Write(routeLists.Count);
				foreach (List<Point>[] e in routeLists)
				{
					if (e != null)
					{
						w.Write(true);
						// A null inner route list is written as count 0, so it reloads as an empty
						// list, keeping the three-list shape the reader expects.
						if (e[0] != null)
						{
							w.Write(e[0].Count);
							foreach (Point p in e[0])
							{
								w.Write(p.X);
								w.Write(p.Y);
							}
						}
						else
						{
							w.Write(0);
						}
						if (e[1] != null)
						{
							w.Write(e[1].Count);
							foreach (Point p in e[1])
							{
								w.Write(p.X);
								w.Write(p.Y);
							}
						}
						else
						{
							w.Write(0);
						}
						if (e[2] != null)
						{
							w.Write(e[2].Count);
							foreach (Point p in e[2])
							{
								w.Write(p.X);
								w.Write(p.Y);
							}
						}
						else
						{
							w.Write(0);
						}
					}
					else
					{
						w.Write(false);
					}
				}
			}
			else
			{
				w.Write(0);
			}

			if (artifacts != null)
			{
				w.Write(true);
				w.Write(artifacts.Length);

				for (int s = 0; s < artifacts.Length; s++)
				{
					if (artifacts[s] != null)
					{
						w.Write(true);
						artifacts[s].writeData(w);
					}
					else
					{
						w.Write(false);
					}
				}
			}
			else
			{
				w.Write(false);
			}

			if (goo != null)
			{
				w.Write(true);
				w.Write(goo.Length);
				for (int i = 0; i < goo.Length; i++)
				{
					w.Write(goo[i]);
				}
			}
			else
			{
				w.Write(false);
			}

			// The reactor flag is always false, so readers never enter their reactor branch for
			// data written here.
			w.Write(false);//reactor data!
		}
	}
}
