/*
 * Runs a pirate faction that builds stations and defenders from a sector's tagged interest points,
 * spawns temporary ambush groups on request, and steers its returning mining ships. Station
 * generation records the home grid, home spot and home station id, which later patrols and saves
 * reuse. Each factionUpdate steps one returning miner, lowers threat when the player enters or
 * leaves the home grid, and despawns ambushers that have reached their destination.
 * writeFactionData saves the faction's fields, and the loading constructor reads them back in the
 * same order once it finds the 58 marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using WaywardExtensions;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Concurrent;
using System.IO.Compression;
namespace CoOpSpRpG
{
	public class FriendlyPirateFaction : FactionControllerRev2
	{
		/// <summary>
		/// Point list loaded by makePaths from the redzone data file, using (280, -200) as the
		/// origin passed to BACKDROP.getPointList.
		/// </summary>
		private List<Point> redZone;
		/// <summary>
		/// Set by generateGridStations: a triggerspot point sets the grid and spot, and a port
		/// later in the same list overwrites both with its own position. repurposeAmbushers sends
		/// ships here.
		/// </summary>
		public Point homeGrid;
		public Vector2 homeSpot;
		/// <summary>
		/// Id of the port station; it stays 0 until a port is generated or a save is read.
		/// </summary>
		public ulong homeID;
		/// <summary>
		/// Ship type ids that spawnSomeFriends picks from uniformly. init fills it once, or the
		/// save restores it.
		/// </summary>
		List<int> smallShips = new List<int>();
		/// <summary>
		/// Ids from spawnSomeFriends. They are saved with the faction, and factionUpdate despawns
		/// any that arrive at their destination.
		/// </summary>
		List<ulong> ambushers = new List<ulong>();
		/// <summary>
		/// Gate patrols and turrets. The list is never cleared, so each generateGridShips call also
		/// revisits defenders from earlier grids.
		/// </summary>
		List<ulong> stationDefenders = new List<ulong>();
		/// <summary>
		/// Returning miners. updateMiningReturn takes one id per update and puts it back while the
		/// ship still needs to travel.
		/// </summary>
		Queue<ulong> despawningMiners = new Queue<ulong>();
		public List<Vector2> siegePoints = new List<Vector2>();
		/// <summary>
		/// Whether the player was on the home grid at the last update, so calm runs once per entry
		/// or exit instead of every frame.
		/// </summary>
		bool playerVisiting = false;
		public FriendlyPirateFaction(WorldRev3 w, ulong f)
			: base(w, f)
		{
			// Base threat ids for this faction; spawnSomeFriends gives ambushers the same three.
			threats = new ulong[] { 3, 5, 7 };
			makePaths();
		}
		/// <summary>
		/// Loading constructor. The base constructor reads its own part of the stream first. The
		/// next uint must be 58 for the block written by writeFactionData to follow; any other
		/// value leaves every field here at its default.
		/// </summary>
		public FriendlyPirateFaction(List<Puppet> p, WorldRev3 w, BinaryReader r, ulong f)
			: base(p, w, r, f)
		{
			this.makePaths();
			if (r.ReadUInt32() == 58)//rev2
				readData1(r);
		}
		/// <summary>
		/// Assuming NextDouble is in [0,1), aggressivity falls in [0.8, 0.99) and cleverness in
		/// [0.05, 0.25). For example, a draw of 0.5 gives 0.895 and 0.15.
		/// </summary>
		public static void getDefaultAIStats(out float aggressivity, out float cleverness)
		{
			aggressivity = 0.8f + ((float)RANDOM.NextDouble() * 0.19f);
			cleverness = 0.05f + ((float)RANDOM.NextDouble() * 0.2f);
		}
		/// <summary>
		/// Phase only moves forward, so an equal or lower value is ignored. Reaching phase 3 sets
		/// ignoreAggression on ships that exist at that moment; ships spawned later do not get the
		/// flag from here.
		/// </summary>
		public override void changePhase(int newPhase)
		{
			if (phase < newPhase)
			{
				phase = newPhase;
				if (newPhase == 3)
					foreach (NonPlayerShip n in ships.Values)
						n.ignoreAggression = true;
			}
		}
		/// <summary>
		/// A gatepatrol point spawns type 36 and sends it patrolling to its own point, and a turret
		/// point spawns type 78. Afterwards every tracked defender still present in ships gets
		/// threats 4 and 3.
		/// </summary>
		protected override void generateGridShips(SectorTerrainList terrain)
		{
			if (terrain != null && terrain.interestValues != null)
			{
				for (int i = 0; i < terrain.interestValues.Length; i++)
				{
					string typ = terrain.interestValues[i];
					if (typ.ToLower() == "gatepatrol_pc")
					{
						ulong gp = spawnShip(36, terrain.grid, terrain.interestPoints[i], 1f);
						stationDefenders.Add(gp);
						// The ContainsKey guard skips the patrol order when the returned id was
						// not registered in ships.
						if (this.ships.ContainsKey(gp))
							this.ships[gp].patrolTo(terrain.grid, terrain.interestPoints[i]);
					}
					if (typ.ToLower() == "turret_pc")
						stationDefenders.Add(this.spawnShip(78, terrain.grid, terrain.interestPoints[i], 1f));
				}
				foreach (ulong id in stationDefenders)
					if (ships.ContainsKey(id))
					{
						NonPlayerShip n = ships[id];
						n.addThreat(4);
						n.addThreat(3);
					}
			}
		}
		/// <summary>
		/// Each point's tag is lowercased once. Siege points are only collected; triggerspot and
		/// port set the home fields; port, the two shops and roidhab each build a station actor
		/// with its own art and crew.
		/// </summary>
		protected override void generateGridStations(SectorTerrainList terrain)
		{
			if (terrain != null && terrain.interestValues != null)
			{
				for (int i = 0; i < terrain.interestValues.Length; i++)
				{
					string typ = terrain.interestValues[i].ToLower();
					if (typ == "triggerspot_pc")
					{
						this.homeGrid = terrain.grid;
						homeSpot = terrain.interestPoints[i];
					}
					if (typ == "siege_pc")
						siegePoints.Add(terrain.interestPoints[i]);
					if (typ == "port_pc")
					{
						WorldActor station = new WorldActor();
						station.type = ActorType.station;
						station.position = terrain.interestPoints[i];
						station.rotation = RANDOM.randomRotation();
						station.id = this.world.getUID();
						station.faction = faction;
						station.grid = terrain.grid;
						Texture2D top = null;
						Texture2D bot = null;
						Texture2D emit = null;
						Texture2D spec = null;
						Texture2D bump = null;
						top = SCREEN_MANAGER.BackdropArt[0][19];
						bot = SCREEN_MANAGER.ShipBots[75];
						bump = SCREEN_MANAGER.BackdropBump[0][19];
						emit = SCREEN_MANAGER.BackdropEmit[0][19];
						spec = SCREEN_MANAGER.BackdropSpec[0][19];
						station.width = top.Width;
						station.height = top.Height;
						// The sizes come from the top texture, and every other layer is read into
						// an array of this same length, so all the layers are expected to have the
						// top texture's dimensions.
						int arrayDim = station.width * station.height;
						station.top = COLOR_ARRAY.getArray(arrayDim);
						top.GetData<Color>(station.top);
						station.bot = COLOR_ARRAY.getArray(arrayDim);
						bot.GetData<Color>(station.bot);
						station.bump = COLOR_ARRAY.getArray(arrayDim);
						bump.GetData<Color>(station.bump);
						station.emit = COLOR_ARRAY.getArray(arrayDim);
						emit.GetData<Color>(station.emit);
						station.spec = COLOR_ARRAY.getArray(arrayDim);
						spec.GetData<Color>(station.spec);
						// Collision starts all false, with one entry per pixel.
						station.collision = new bool[arrayDim];
						CosmMetaData csd = new CosmMetaData();
						CrewTeam ct = new CrewTeam();
						// With Next(3) returning 0 to 2, a port gets 4 to 6 crew. They share one
						// CrewTeam, and their ids run from 0 to crewCount - 1 as bytes.
						int crewCount = 4 + RANDOM.Next(3);
						csd.unplacedCrew = new Crew[crewCount];
						for (int c = 0; c < crewCount; c++)
						{
							csd.unplacedCrew[c] = new Crew();
							csd.unplacedCrew[c].faction = faction;
							csd.unplacedCrew[c].id = (byte)c;
							csd.unplacedCrew[c].factionless = false;
							csd.unplacedCrew[c].heldItem = null;
							csd.unplacedCrew[c].team = ct;
						}
						station.data = csd;
						this.world.spawnActor(station);
						// Port and shop stations are reported to the economy as pirates_cove nodes
						// with the station's id and position. Roidhab stations are not reported.
						EconomyNode node = new EconomyNode(EconomicStationType.pirates_cove);
						node.position = station.position;
						node.grid = station.grid;
						node.id = station.id;
						this.world.economy.report(node);
						// The port sets the home grid and spot here, which overrides an earlier
						// triggerspot on the same grid.
						homeGrid = terrain.grid;
						this.homeSpot = station.position;
						homeID = station.id;
					}
					if (typ == "shop_a_pc")
					{
						WorldActor station = new WorldActor();
						station.type = ActorType.station;
						station.position = terrain.interestPoints[i];
						station.rotation = RANDOM.randomRotation();
						station.id = this.world.getUID();
						station.faction = faction;
						station.grid = terrain.grid;
						Texture2D top = null;
						Texture2D bot = null;
						Texture2D emit = null;
						Texture2D spec = null;
						Texture2D bump = null;
						top = SCREEN_MANAGER.BackdropArt[0][20];
						bot = SCREEN_MANAGER.ShipBots[76];
						bump = SCREEN_MANAGER.BackdropBump[0][20];
						emit = SCREEN_MANAGER.BackdropEmit[0][20];
						spec = SCREEN_MANAGER.BackdropSpec[0][20];
						station.width = top.Width;
						station.height = top.Height;
						int arrayDim = station.width * station.height;
						station.top = COLOR_ARRAY.getArray(arrayDim);
						top.GetData<Color>(station.top);
						station.bot = COLOR_ARRAY.getArray(arrayDim);
						bot.GetData<Color>(station.bot);
						station.bump = COLOR_ARRAY.getArray(arrayDim);
						bump.GetData<Color>(station.bump);
						station.emit = COLOR_ARRAY.getArray(arrayDim);
						emit.GetData<Color>(station.emit);
						station.spec = COLOR_ARRAY.getArray(arrayDim);
						spec.GetData<Color>(station.spec);
						station.collision = new bool[arrayDim];
						CosmMetaData csd = new CosmMetaData();
						CrewTeam ct = new CrewTeam();
						// Shops and roid habitats get 2 to 4 crew.
						int crewCount = 2 + RANDOM.Next(3);
						csd.unplacedCrew = new Crew[crewCount];
						for (int c = 0; c < crewCount; c++)
						{
							csd.unplacedCrew[c] = new Crew();
							csd.unplacedCrew[c].faction = faction;
							csd.unplacedCrew[c].id = (byte)c;
							csd.unplacedCrew[c].factionless = false;
							csd.unplacedCrew[c].heldItem = null;
							csd.unplacedCrew[c].team = ct;
						}
						station.data = csd;
						this.world.spawnActor(station);
						EconomyNode node = new EconomyNode(EconomicStationType.pirates_cove);
						node.position = station.position;
						node.grid = station.grid;
						node.id = station.id;
						this.world.economy.report(node);
					}
					if (typ == "shop_b_pc")
					{
						WorldActor station = new WorldActor();
						station.type = ActorType.station;
						station.position = terrain.interestPoints[i];
						station.rotation = RANDOM.randomRotation();
						station.id = this.world.getUID();
						station.faction = faction;
						station.grid = terrain.grid;
						Texture2D top = null;
						Texture2D bot = null;
						Texture2D emit = null;
						Texture2D spec = null;
						Texture2D bump = null;
						top = SCREEN_MANAGER.BackdropArt[0][20];
						bot = SCREEN_MANAGER.ShipBots[77];
						bump = SCREEN_MANAGER.BackdropBump[0][20];
						emit = SCREEN_MANAGER.BackdropEmit[0][20];
						spec = SCREEN_MANAGER.BackdropSpec[0][20];
						station.width = top.Width;
						station.height = top.Height;
						int arrayDim = station.width * station.height;
						station.top = COLOR_ARRAY.getArray(arrayDim);
						top.GetData<Color>(station.top);
						station.bot = COLOR_ARRAY.getArray(arrayDim);
						bot.GetData<Color>(station.bot);
						station.bump = COLOR_ARRAY.getArray(arrayDim);
						bump.GetData<Color>(station.bump);
						station.emit = COLOR_ARRAY.getArray(arrayDim);
						emit.GetData<Color>(station.emit);
						station.spec = COLOR_ARRAY.getArray(arrayDim);
						spec.GetData<Color>(station.spec);
						station.collision = new bool[arrayDim];
						CosmMetaData csd = new CosmMetaData();
						CrewTeam ct = new CrewTeam();
						int crewCount = 2 + RANDOM.Next(3);
						csd.unplacedCrew = new Crew[crewCount];
						for (int c = 0; c < crewCount; c++)
						{
							csd.unplacedCrew[c] = new Crew();
							csd.unplacedCrew[c].faction = faction;
							csd.unplacedCrew[c].id = (byte)c;
							csd.unplacedCrew[c].factionless = false;
							csd.unplacedCrew[c].heldItem = null;
							csd.unplacedCrew[c].team = ct;
						}
						station.data = csd;
						this.world.spawnActor(station);
						EconomyNode node = new EconomyNode(EconomicStationType.pirates_cove);
						node.position = station.position;
						node.grid = station.grid;
						node.id = station.id;
						this.world.economy.report(node);
					}
					if (typ == "roidhab_pc")
					{
						WorldActor station = new WorldActor();
						station.type = ActorType.station;
						station.position = terrain.interestPoints[i];
						station.rotation = RANDOM.randomRotation();
						station.id = this.world.getUID();
						station.faction = faction;
						station.grid = terrain.grid;
						Texture2D top = null;
						Texture2D bot = null;
						Texture2D emit = null;
						Texture2D spec = null;
						Texture2D bump = null;
						// Chooses one of three art sets. The backdrop index and bot texture index
						// differ in each case.
						int type = RANDOM.Next(3);
						switch (type)
						{
							case 0:
								{
									top = SCREEN_MANAGER.BackdropArt[0][2];
									bot = SCREEN_MANAGER.ShipBots[51];
									bump = SCREEN_MANAGER.BackdropBump[0][2];
									emit = SCREEN_MANAGER.BackdropEmit[0][2];
									spec = SCREEN_MANAGER.BackdropSpec[0][2];
									break;
								}
							case 1:
								{
									top = SCREEN_MANAGER.BackdropArt[0][3];
									bot = SCREEN_MANAGER.ShipBots[52];
									bump = SCREEN_MANAGER.BackdropBump[0][3];
									emit = SCREEN_MANAGER.BackdropEmit[0][3];
									spec = SCREEN_MANAGER.BackdropSpec[0][3];
									break;
								}
							case 2:
								{
									top = SCREEN_MANAGER.BackdropArt[0][4];
									bot = SCREEN_MANAGER.ShipBots[78];
									bump = SCREEN_MANAGER.BackdropBump[0][4];
									emit = SCREEN_MANAGER.BackdropEmit[0][4];
									spec = SCREEN_MANAGER.BackdropSpec[0][4];
									break;
								}
						}
						station.width = top.Width;
						station.height = top.Height;
						int arrayDim = station.width * station.height;
						station.top = COLOR_ARRAY.getArray(arrayDim);
						top.GetData<Color>(station.top);
						station.bot = COLOR_ARRAY.getArray(arrayDim);
						bot.GetData<Color>(station.bot);
						station.bump = COLOR_ARRAY.getArray(arrayDim);
						bump.GetData<Color>(station.bump);
						station.emit = COLOR_ARRAY.getArray(arrayDim);
						emit.GetData<Color>(station.emit);
						station.spec = COLOR_ARRAY.getArray(arrayDim);
						spec.GetData<Color>(station.spec);
						station.collision = new bool[arrayDim];
						CosmMetaData csd = new CosmMetaData();
						CrewTeam ct = new CrewTeam();
						int crewCount = 2 + RANDOM.Next(3);
						csd.unplacedCrew = new Crew[crewCount];
						for (int c = 0; c < crewCount; c++)
						{
							csd.unplacedCrew[c] = new Crew();
							csd.unplacedCrew[c].faction = faction;
							csd.unplacedCrew[c].id = (byte)c;
							csd.unplacedCrew[c].factionless = false;
							csd.unplacedCrew[c].heldItem = null;
							csd.unplacedCrew[c].team = ct;
						}
						station.data = csd;
						this.world.spawnActor(station);
					}
				}
			}
		}
		/// <summary>
		/// Adds threat 2 only to ships on the player's current grid; ships on other grids are left
		/// alone.
		/// </summary>
		public void enrage()
		{
			foreach (NonPlayerShip n in ships.Values)
				if (n.grid == PLAYER.currentSession.grid)
					n.addThreat(2);
		}
		/// <summary>
		/// Removes threat 2 from every ship, whatever grid it is on.
		/// </summary>
		public void calm()
		{
			foreach (NonPlayerShip n in ships.Values)
				n.removeThreat(2);
			foreach (NonPlayerShip n in ships.Values)
				n.removeThreat(2);
		}
		/// <summary>
		/// The ship list is filled only the first time. A faction loaded with initialized true
		/// keeps its saved list and gets no duplicate entries.
		/// </summary>
		public override void init(ConcurrentQueue<string> messages = null)
		{
			if (!initialized)
			{
				if (messages != null)
					messages.Enqueue("Initializing other pirates");
				smallShips.Add(65);
				smallShips.Add(60);
				smallShips.Add(63);
				smallShips.Add(62);
				smallShips.Add(61);
			}
			initialized = true;
		}
		/// <summary>
		/// Spawns count ships at location plus a random offset from squareVector(radius). Each ship
		/// is outfitted, given threats 3, 5 and 7, set to kill enemies and flagged to ignore
		/// aggression. An aggro radius of 2 × radius, such as 1000 for radius 500, reaches beyond
		/// the spawn area. Any exception, including an empty smallShips list, ends the loop
		/// silently, and ships already spawned stay.
		/// </summary>
		public void spawnSomeFriends(int count, Point grid, Vector2 location, float radius)
		{
			try
			{
				for (int i = 0; i < count; i++)
				{
					int s = smallShips[RANDOM.Next(smallShips.Count)];
					Vector2 pos = RANDOM.squareVector(radius);
					ulong a = spawnShip(s, new Point(grid.X, grid.Y), location + pos, 0);
					ambushers.Add(a);
					NonPlayerShip n = ships[a];
					n.outfit(10f, 0f);
					n.addThreat(3);
					n.addThreat(5);
					n.addThreat(7);
					n.goal = ConsoleGoalType.kill_enemies;
					n.aggroRadius = radius * 2;
					n.ignoreAggression = true;
				}
			}
			catch { }
		}
		/// <summary>
		/// Miner handling runs first. Then calm runs on each transition onto or off the home grid,
		/// and last, ambushers that have arrived (for example after repurposeAmbushers) are
		/// despawned.
		/// </summary>
		protected override void factionUpdate(float elapsed)
		{
			updateMiningReturn(elapsed);
			if (PLAYER.currentSession.grid == this.homeGrid)
			{
				if (!playerVisiting)
				{
					playerVisiting = true;
					this.calm();
				}
			}
			else
				if (playerVisiting)
				{
					playerVisiting = false;
					this.calm();
				}
			foreach (ulong u in ambushers)
			{
				if (ships.ContainsKey(u) && ships[u].isAtDestination)
				{
					despawnShip(u);
				}
			}
		}
		/// <summary>
		/// An unknown id is wrapped in a new NonPlayerShip before it receives the ship. Either way
		/// the id is queued for updateMiningReturn.
		/// </summary>
		public override void receiveMiningReturnShip(Ship s)
		{
			if (ships.ContainsKey(s.id))
			{
				ships[s.id].receiveShip(s);
			}
			else
			{
				ships[s.id] = new NonPlayerShip(s);
				ships[s.id].receiveShip(s);
			}
			this.despawningMiners.Enqueue(s.id);
		}
		/// <summary>
		/// Handles one queued id per call. A docked ship off the player's grid is despawned. A ship
		/// that is not docking is sent to the nearest economy node whose type name contains "mine"
		/// and is queued again. A ship already docking is queued again. An id missing from ships,
		/// or one with no mine node found, leaves the queue.
		/// </summary>
		private void updateMiningReturn(float elapsed)
		{
			if (despawningMiners.Count() > 0)
			{
				ulong id = despawningMiners.Dequeue();
				if (ships.ContainsKey(id))
				{
					NonPlayerShip n = ships[id];
					if (n.isDocked)
					{
						if (n.grid != PLAYER.currentSession.grid)
						{
							despawnShip(id);
							return;
						}
					}
					if (n.goal != ConsoleGoalType.dock_with_target)
					{
						EconomyNode target = null;
						float d = -1f;
						foreach (EconomyNode t in world.economy.nodes)
							if (t.type.ToString().Contains("mine"))
							{
								float a = EconomyNode.distance(t, n.position, n.grid);
								// -1 marks the first candidate; after that, only a strictly closer
								// node replaces the current target.
								if (d == -1 || a < d)
								{
									target = t;
									d = a;
								}
							}
						if (target != null)
						{
							n.dockAt(target.position, target.id, target.grid);
							despawningMiners.Enqueue(id);
							return;
						}
					}
					else
						despawningMiners.Enqueue(id);
				}
			}
		}
		/// <summary>
		/// Sends each live ambusher to the home spot. Arrival there lets factionUpdate despawn it.
		/// </summary>
		public void repurposeAmbushers()
		{
			foreach (ulong a in ambushers)
				if (ships.ContainsKey(a))
					ships[a].patrolTo(homeGrid, homeSpot);
		}
		/// <summary>
		/// The count is taken before the loop, so exactly that many despawnShip calls run, each on
		/// whichever id is first in ambushers at that moment.
		/// </summary>
		public void despawnAmbushers()
		{
			int count = ambushers.Count;
			for (int i = 0; i < count; i++)
				despawnShip(ambushers.First());
		}
		/// <summary>
		/// The field order must match readData1 exactly. The 58 marker is the value the loading
		/// constructor checks before it calls readData1.
		/// </summary>
		public override void writeFactionData(BinaryWriter w)
		{
			w.Write((uint)14);
			w.Write((uint)59);
			w.Write(58u);//rev2
			w.Write(initialized);
			w.Write(phase);
			w.Write(smallShips.Count);
			foreach (int c in smallShips)
				w.Write(c);
			w.Write(siegePoints.Count);
			foreach (Vector2 v in siegePoints)
			{
				w.Write(v.X);
				w.Write(v.Y);
			}
			w.Write(ambushers.Count);
			foreach (ulong a in this.ambushers)
				w.Write(a);
			w.Write(homeGrid.X);
			w.Write(homeGrid.Y);
			w.Write(homeSpot.X);
			w.Write(homeSpot.Y);
			w.Write(homeID);
			// A trailing flag that readData1 reads and discards.
			w.Write(false);
		}
		/// <summary>
		/// Mirrors writeFactionData. It appends to lists that are still empty in a newly
		/// constructed faction.
		/// </summary>
		private void readData1(BinaryReader r)
		{
			initialized = r.ReadBoolean();
			phase = r.ReadInt32();
			int count = r.ReadInt32();
			for (int i = 0; i < count; i++)
				smallShips.Add(r.ReadInt32());
			count = r.ReadInt32();
			for (int i = 0; i < count; i++)
				siegePoints.Add(new Vector2(r.ReadSingle(), r.ReadSingle()));
			count = r.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				ulong a = r.ReadUInt64();
				ambushers.Add(a);
				if (ships.ContainsKey(a))
					ships[a].ignoreAggression = true;
			}
			this.homeGrid = new Point(r.ReadInt32(), r.ReadInt32());
			this.homeSpot = new Vector2(r.ReadSingle(), r.ReadSingle());
			this.homeID = r.ReadUInt64();
			// Consumes the trailing flag so the stream position matches what was written.
			r.ReadBoolean();
		}
		/// <summary>
		/// The data file is located relative to the process's current directory, not the
		/// executable's.
		/// </summary>
		private void makePaths()
		{
			//redzone
			string redZonePath = Path.Combine(Directory.GetCurrentDirectory(), "Data", "redzone2.dat");
			redZone = BACKDROP.getPointList(new Point(280, -200), redZonePath);
		}
	}
}
