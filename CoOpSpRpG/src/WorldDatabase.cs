/*
 * Keeps a SQLite file of everything in the world outside the players' local area: actor records
 * and their backups, per-grid terrain, icons, cargo and population, the puppet list, factions,
 * players and whole-game blobs. Other threads post work on the public ConcurrentQueue fields, and
 * each call to update opens the file if needed, runs the load pass once, then drains the request
 * queues in a fixed order and answers on the output queues. Looking up a grid that has no stored
 * terrain generates it along with its economy stations. That path blocks until the main thread
 * renders the region and, for deposits, until cosm teardowns are reported, so the main thread has
 * to keep servicing those queues through idleSpinSync. DataSyncTokens come back only after update
 * has been idle for three calls in a row, and shutdown is a flag that update carries out over its
 * next two calls.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Microsoft.Xna.Framework;
using System.Threading;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;

namespace CoOpSpRpG
{
	//A database that keeps track of unit positions and terrain data in the broader world that is not directly in the players' local AOI
	//NOTHING USED BY THIS CLASS SHOULD EVER EXIST IN THE GAME SPACE!!!
	public class WorldDatabase
	{
		/// <summary>
		/// Opened by the first update call and closed in the shutdown pass; every query in this
		/// class runs on it, so no private method may run before init is cleared or after finalized
		/// is set.
		/// </summary>
		private SQLiteConnection dBCon;

		/// <summary>
		/// Copied from the constructor's loadStuff. When true, the first update reads the save
		/// name, id cache, puppets, icons, gauntlet, ore, factions, economy and game blob, then
		/// clears the flag so the load happens only once.
		/// </summary>
		bool puppetInit = true;
		/// <summary>
		/// True until the first update has created the folder and file if missing, opened the
		/// connection and made the tables.
		/// </summary>
		public bool init = true;

		/// <summary>
		/// Whole seconds of update time counted since this object was made; every ships row is
		/// stamped with it so pullRecord can add the time an actor spent stored to its ticks.
		/// </summary>
		private long age;

		/// <summary>
		/// Fraction of a second carried between updates; for example, three calls with elapsed 0.4
		/// reach 1.2, so age rises by 1 and 0.2 is kept for the next call.
		/// </summary>
		private float secondCounter;

		/// <summary>
		/// Database file path; update creates its folder and the file itself when they are missing.
		/// </summary>
		private string path;

		/// <summary>
		/// Save name, first the file name without extension, then replaced by getName with the name
		/// stored in the game table; it keys the game, gauntlet, ore, economy and idcache rows.
		/// </summary>
		private string name;

		/// <summary>
		/// Grids handed out by getTerrain and not yet fully returned. A grid stays here until both
		/// its terrain and its icons come back, and queries for it in the meantime are only noted,
		/// never answered from stale rows.
		/// </summary>
		private Dictionary<Point, GridCheckOutStatus> checkedOut = new Dictionary<Point, GridCheckOutStatus>();
		/// <summary>
		/// Checkout state for one grid; because it is a struct, every change is made on a copy and
		/// written back into checkedOut.
		/// </summary>
		private struct GridCheckOutStatus
		{
			public Point grid;
			/// <summary>
			/// Set by deleteBackups when the grid's terrain comes back through terrainStorage.
			/// </summary>
			public bool terrainReturned;
			/// <summary>
			/// Set in update when the grid's POIResults come back through iconStorage.
			/// </summary>
			public bool iconsReturned;
			/// <summary>
			/// Set when a terrainQueries entry for the grid arrives while it is checked out; once
			/// both halves are back, the grid is queued again so that request is answered from the
			/// freshly stored data.
			/// </summary>
			public bool requested;
		}

		/// <summary>
		/// Request queues filled by the game and drained by update. Each queue keeps its own order,
		/// but queues are handled one after another in update's fixed sequence, not in the order
		/// entries were posted across queues.
		/// </summary>
		public ConcurrentQueue<Point> terrainQueries = new ConcurrentQueue<Point>();
		/// <summary>
		/// Each list is resolved by getActors, each single puppet by getActor; both pull the
		/// record, build the object and queue the record for deletion.
		/// </summary>
		public ConcurrentQueue<List<Puppet>> actorQueries = new ConcurrentQueue<List<Puppet>>();
		public ConcurrentQueue<Puppet> singleActorQueries = new ConcurrentQueue<Puppet>();
		/// <summary>
		/// Ships leaving the local area. Those that still own a cosm are held until
		/// PROCESS_REGISTER reports the cosm torn down, then saved by processDeposit.
		/// </summary>
		public ConcurrentQueue<Ship> actordeposits = new ConcurrentQueue<Ship>();
		/// <summary>
		/// Actors posted by spawnActor and handled by processSpawn, which getActor and getActors
		/// also drain first.
		/// </summary>
		public ConcurrentQueue<WorldActor> spawns = new ConcurrentQueue<WorldActor>();
		/// <summary>
		/// Written straight into backups with no further handling.
		/// </summary>
		public ConcurrentQueue<WorldActor> manualBackups = new ConcurrentQueue<WorldActor>();
		/// <summary>
		/// Ids whose ships row and population row are deleted. getActor, getActors and getTerrain
		/// post here themselves, and since this queue is drained before theirs, those deletions
		/// happen on the next update.
		/// </summary>
		public ConcurrentQueue<ulong> recordDeletions = new ConcurrentQueue<ulong>();
		/// <summary>
		/// Ids whose record is reloaded, has its data cleared and is written back.
		/// </summary>
		public ConcurrentQueue<ulong> stationDataPurge = new ConcurrentQueue<ulong>();
		/// <summary>
		/// Grid results whose cargo and icons are written; each also completes the icon half of a
		/// checkout.
		/// </summary>
		public ConcurrentQueue<POIResults> iconStorage = new ConcurrentQueue<POIResults>();
		/// <summary>
		/// Terrain handed back by the game; each entry is stored, then the grid's backups are
		/// dropped and its checkout updated.
		/// </summary>
		public ConcurrentQueue<SectorTerrainList> terrainStorage = new ConcurrentQueue<SectorTerrainList>();
		/// <summary>
		/// Whole puppet lists; each one replaces the single stored list.
		/// </summary>
		public ConcurrentQueue<List<Puppet>> puppetStorage = new ConcurrentQueue<List<Puppet>>();
		/// <summary>
		/// Factions, written one row per faction id.
		/// </summary>
		public ConcurrentQueue<FactionControllerRev2> factionSaves = new ConcurrentQueue<FactionControllerRev2>();
		/// <summary>
		/// This and the next three blob queues each overwrite one row keyed by the save name and
		/// post 1 on savesCompleted per write.
		/// </summary>
		public ConcurrentQueue<byte[]> gameSaved = new ConcurrentQueue<byte[]>();
		public ConcurrentQueue<byte[]> gauntletSaved = new ConcurrentQueue<byte[]>();
		public ConcurrentQueue<byte[]> oreSaved = new ConcurrentQueue<byte[]>();
		public ConcurrentQueue<byte[]> economySaved = new ConcurrentQueue<byte[]>();
		/// <summary>
		/// Replaces the stored id cache row for the save name.
		/// </summary>
		public ConcurrentQueue<ulong[]> idsSaved = new ConcurrentQueue<ulong[]>();
		/// <summary>
		/// Player rows written, or deleted when found is false.
		/// </summary>
		public ConcurrentQueue<PlayerSaveInfo> playerSaves = new ConcurrentQueue<PlayerSaveInfo>();
		/// <summary>
		/// Player names whose saved spawn is read and answered on playerSpawns.
		/// </summary>
		public ConcurrentQueue<string> spawnRequests = new ConcurrentQueue<string>();
		/// <summary>
		/// Ships whose cosm teardown was requested, keyed by that cosm; update does not return
		/// until this is empty again.
		/// </summary>
		Dictionary<MicroCosm, Ship> awaitingMurder = new Dictionary<MicroCosm, Ship>();

		/// <summary>
		/// Tokens the game posts to learn when everything queued before them has been handled.
		/// </summary>
		public ConcurrentQueue<DataSyncToken> requestedSync = new ConcurrentQueue<DataSyncToken>();
		/// <summary>
		/// Tokens taken off requestedSync and counting idle passes; only the thread running update
		/// touches this list.
		/// </summary>
		List<DataSyncToken> processingSync = new List<DataSyncToken>();
		/// <summary>
		/// Tokens handed back; idleSpinSync waits for one to appear here.
		/// </summary>
		public ConcurrentQueue<DataSyncToken> finishedSync = new ConcurrentQueue<DataSyncToken>();
		/*
		 * A synchronization token is queued to the database, and whatever has been queued up prior to it will be processed and stored in its original arrival order.
		 * Multiple synchronization tokens may be in the pipeline at once.
		 * NOTE: Also, no further thread logic runs after the database receives a synchronization token until it is cycled back to the main thread.
		 */

		//WRITTEN TO BY THE GAME
		public float seed = 0.5f;

		//WRITTEN TO BY THE DATABASE
		//terrain prereqs
		public ConcurrentQueue<SectorTerrainList> terrainGeneration = new ConcurrentQueue<SectorTerrainList>();
		/// <summary>
		/// Terrain built by a generator because no row existed; terrainGeneration instead carries
		/// terrain read from the table.
		/// </summary>
		public ConcurrentQueue<SectorTerrainList> firstTimeTerrainGeneration = new ConcurrentQueue<SectorTerrainList>();
		/// <summary>
		/// Ships, stations and ore rocks built from records, for the game to place.
		/// </summary>
		public ConcurrentQueue<Ship> shipGeneration = new ConcurrentQueue<Ship>();
		/// <summary>
		/// Puppets restored at load or made from deposited ships outside shutdown.
		/// </summary>
		public ConcurrentQueue<Puppet> puppetGeneration = new ConcurrentQueue<Puppet>();
		/// <summary>
		/// One POIResults per grid lookup, carrying its icons and cargo.
		/// </summary>
		public ConcurrentQueue<POIResults> poiGeneration = new ConcurrentQueue<POIResults>();
		/// <summary>
		/// One economy node per station built from an interest point.
		/// </summary>
		public ConcurrentQueue<EconomyNode> econGeneration = new ConcurrentQueue<EconomyNode>();
		/// <summary>
		/// Completion signals: 1 per blob or faction write and the puppet count per puppet-list
		/// write, except that faction and puppet writes post nothing once beginShutdown has set
		/// finalSavePuppets.
		/// </summary>
		public ConcurrentQueue<int> savesCompleted = new ConcurrentQueue<int>();
		/// <summary>
		/// Regions waiting for GPU work on the main thread; queryRegion blocks until a region comes
		/// back on renderCompleted.
		/// </summary>
		public ConcurrentQueue<GridRegion> needsRendering = new ConcurrentQueue<GridRegion>();
		public ConcurrentQueue<GridRegion> renderCompleted = new ConcurrentQueue<GridRegion>();
		/// <summary>
		/// One blob per stored faction row, queued at load.
		/// </summary>
		public ConcurrentQueue<byte[]> factionsLoaded = new ConcurrentQueue<byte[]>();
		/// <summary>
		/// The game blob read at load; getGameData throws instead of queuing when none exists.
		/// </summary>
		public ConcurrentQueue<byte[]> gameLoaded = new ConcurrentQueue<byte[]>();
		//regions
		public ConcurrentQueue<GridRegion> regionsGenerated = new ConcurrentQueue<GridRegion>();
		//restore data
		public ConcurrentQueue<byte[]> gauntletLoaded = new ConcurrentQueue<byte[]>();
		/// <summary>
		/// The ore and economy blobs are queued only when a row exists, whereas gauntletLoaded
		/// receives null when its row is missing.
		/// </summary>
		public ConcurrentQueue<byte[]> oreLoaded = new ConcurrentQueue<byte[]>();
		public ConcurrentQueue<byte[]> economyLoaded = new ConcurrentQueue<byte[]>();
		/// <summary>
		/// The id cache as read at load; nothing is queued when no row was ever written.
		/// </summary>
		public ConcurrentQueue<ulong[]> idsLoaded = new ConcurrentQueue<ulong[]>();
		/// <summary>
		/// Every stored icon list by grid, queued once at load.
		/// </summary>
		public ConcurrentQueue<Dictionary<Point, List<POEIcon>>> iconPop = new ConcurrentQueue<Dictionary<Point, List<POEIcon>>>();
		/// <summary>
		/// Exactly one answer per spawn request; found is false when no row matched the name.
		/// </summary>
		public ConcurrentQueue<PlayerSaveInfo> playerSpawns = new ConcurrentQueue<PlayerSaveInfo>();

		//put any world tiles that have been generated here
		Dictionary<Point, GridRegion> regions = new Dictionary<Point, GridRegion>();

		/// <summary>
		/// Only records settings; the file is neither created nor opened until the first update
		/// call.
		/// </summary>
		public WorldDatabase(string p, bool loadStuff)
		{
			path = p;
			puppetInit = loadStuff;
			// The file name becomes the save name until getName replaces it during the load pass.
			name = Path.GetFileNameWithoutExtension(p);
		}

		/// <summary>
		/// Creates each table only if it is absent, so reopening an existing save keeps its rows.
		/// ships holds full actor records stamped with the age they were saved at, backups holds
		/// actor copies filed by grid, population maps immobile actor ids to grid cells, and the
		/// name-keyed tables hold one blob per save name.
		/// </summary>
		private void createAllTables()
		{
			//ORDER: id, age, ship
			string ships = "create table IF NOT EXISTS ships (" +
				"id UNSIGNED BIGINT PRIMARY KEY, " +
				"age BIGINT, " +
				"ship BLOB)";

			//ORDER: version, items
			string puppets = "create table IF NOT EXISTS puppets (" +
				"version INT PRIMARY KEY, " +
				"items BLOB)";

			//ORDER: gridx, gridy, items
			string terrain = "create table IF NOT EXISTS terrain (" +
				"gridx INT, " +
				"gridy INT, " +
				"items BLOB, " +
				"PRIMARY KEY (gridx, gridy))";

			//ORDER: gridx, gridy, items
			string cargo = "create table IF NOT EXISTS cargo (" +
				"gridx INT, " +
				"gridy INT, " +
				"items BLOB, " +
				"PRIMARY KEY (gridx, gridy))";

			//ORDER: gridx, gridy, id
			string population = "create table IF NOT EXISTS population (" +
				"gridx INT, " +
				"gridy INT, " +
				"id UNSIGNED BIGINT PRIMARY KEY)";

			//ORDER: gridx, gridy, items
			string icons = "create table IF NOT EXISTS icons (" +
				"gridx INT, " +
				"gridy INT, " +
				"items BLOB, " +
				"PRIMARY KEY (gridx, gridy))";

			//ORDER: id, data
			string factions = "create table IF NOT EXISTS factions (" +
				"id UNSIGNED BIGINT PRIMARY KEY, " +
				"data BLOB)";

			//ORDER: name, data
			string game = "create table IF NOT EXISTS game (" +
				"name TEXT PRIMARY KEY, " +
				"data BLOB)";

			//ORDER: ids (BLOB) - stores all the used cache IDS to conserve memory
			string idcache = "create table IF NOT EXISTS idcache (" +
				"name TEXT PRIMARY KEY, " +
				"ids BLOB)";

			//ORDER: name, data
			string gauntlet = "create table IF NOT EXISTS gauntlet (" +
				"name TEXT PRIMARY KEY, " +
				"data BLOB)";

			//ORDER: name, data
			string ore = "create table IF NOT EXISTS ore (" +
				"name TEXT PRIMARY KEY, " +
				"data BLOB)";

			//ORDER: name, data
			string economy = "create table IF NOT EXISTS economy (" +
				"name TEXT PRIMARY KEY, " +
				"data BLOB)";

			//ORDER: id, gridx, gridy, data
			string backups = "create table IF NOT EXISTS backups (" +
				"id UNSIGNED BIGINT PRIMARY KEY, " +
				"gridx INT, " +
				"gridy INT, " +
				"data BLOB)";

			//ORDER: name, data
			string players = "create table IF NOT EXISTS players (" +
				"name TEXT PRIMARY KEY, " +
				"data BLOB)";

			// population uses id alone as its key, so placing an id again moves it to the new cell
			// instead of adding a second row.
			new SQLiteCommand(ships, dBCon).ExecuteNonQuery();
			new SQLiteCommand(puppets, dBCon).ExecuteNonQuery();
			new SQLiteCommand(terrain, dBCon).ExecuteNonQuery();
			new SQLiteCommand(cargo, dBCon).ExecuteNonQuery();
			new SQLiteCommand(icons, dBCon).ExecuteNonQuery();
			new SQLiteCommand(population, dBCon).ExecuteNonQuery();
			new SQLiteCommand(factions, dBCon).ExecuteNonQuery();
			new SQLiteCommand(game, dBCon).ExecuteNonQuery();
			new SQLiteCommand(idcache, dBCon).ExecuteNonQuery();
			new SQLiteCommand(gauntlet, dBCon).ExecuteNonQuery();
			new SQLiteCommand(ore, dBCon).ExecuteNonQuery();
			new SQLiteCommand(economy, dBCon).ExecuteNonQuery();
			new SQLiteCommand(backups, dBCon).ExecuteNonQuery();
			new SQLiteCommand(players, dBCon).ExecuteNonQuery();
		}

		/// <summary>
		/// Writes the player save info to the database
		/// </summary>
		/// <param name="data">Data.</param>
		private void writePlayer(PlayerSaveInfo data)
		{
			// found false means the player has no saved state, so the row is removed instead of
			// written.
			if (data.found)
			{
				byte[] bytes = null;

				using (var stream = new MemoryStream())
				using (var writer = new BinaryWriter(stream))
				{
					// Layout is a has-ship flag, the ship length and bytes, grid x and y, id, crew
					// id, position, crew position and eva; readPlayerSpawn reads the same fields
					// in the same order, so the two must change together.
					writer.Write(data.ship != null);
					if (data.ship != null)
					{
						writer.Write(data.ship.Length);
						writer.Write(data.ship);
					}
					writer.Write(data.grid.X);
					writer.Write(data.grid.Y);
					writer.Write(data.id);
					writer.Write(data.crewId);
					writer.Write(data.position.X);
					writer.Write(data.position.Y);
					writer.Write(data.crewPosition.X);
					writer.Write(data.crewPosition.Y);
					writer.Write(data.eva);
					bytes = stream.ToArray();
					// insert or replace keeps one row per player name, so each save overwrites the
					// previous one.
					var cmd = new SQLiteCommand("insert or replace into players (name, data) values (@name, @data)", dBCon);
					cmd.Parameters.Add("@name", DbType.String).Value = data.name;
					cmd.Parameters.Add("@data", DbType.Binary, bytes.Length).Value = bytes;
					cmd.ExecuteNonQuery();
				}
			}
			else
			{
				// Deleting a name that has no row changes nothing.
				var cmd = new SQLiteCommand("delete from players where name = @name", dBCon);
				cmd.Parameters.Add("@name", DbType.String).Value = data.name;
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Reads the player save info from the database, according to the player name
		/// </summary>
		/// <param name="name">Name.</param>
		private void readPlayerSpawn(string name)
		{
			// Starts as not found, so a name with no row still produces an answer on playerSpawns.
			PlayerSaveInfo data = new PlayerSaveInfo();

			data.found = false;

			var cmd = new SQLiteCommand("select * from players where name = @name", dBCon);
			cmd.Parameters.Add("@name", DbType.String).Value = name;
			var dbReader = cmd.ExecuteReader();
			if (dbReader.Read())
			{
				// A row whose blob is empty still counts as found, with every other field left at
				// its default.
				var bytes = (byte[])dbReader["data"];

				if (bytes != null && bytes.Length > 0)
					using (var stream = new MemoryStream(bytes))
					using (var reader = new BinaryReader(stream))
					{
						// The ship length and bytes are only present when the leading flag was
						// written true.
						if (reader.ReadBoolean())
						{
							var length = reader.ReadInt32();

							byte[] shipBytes = reader.ReadBytes(length);

							data.ship = shipBytes;
						}
						data.grid = new Point(reader.ReadInt32(), reader.ReadInt32());
						data.id = reader.ReadUInt64();
						// The crew id is read as a single byte, so writePlayer must keep writing
						// it one byte wide.
						data.crewId = reader.ReadByte();
						data.position = new Vector2(reader.ReadSingle(), reader.ReadSingle());
						data.crewPosition = new Vector2(reader.ReadSingle(), reader.ReadSingle());
						data.eva = reader.ReadBoolean();
					}
				data.found = true;
			}

			// Queued whether or not a row existed, so every spawn request gets exactly one answer.
			playerSpawns.Enqueue(data);
		}

		/// <summary>
		/// Writes the game data to the database, according to the name column.
		/// </summary>
		void writeGameState(byte[] gameData)
		{
			// This writer and the three below key on the save name, so a save file holds one row
			// per table and each call replaces it.
			var cmd = new SQLiteCommand("insert or replace into game (name, data) values (@name, @data)", dBCon);
			cmd.Parameters.Add("@name", DbType.String).Value = name;
			cmd.Parameters.Add("@data", DbType.Binary, gameData.Length).Value = gameData;
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Writes the gauntlet data to the database, according to the name column.
		/// </summary>
		void writeGauntletState(byte[] gameData)
		{
			var cmd = new SQLiteCommand("insert or replace into gauntlet (name, data) values (@name, @data)", dBCon);
			cmd.Parameters.Add("@name", DbType.String).Value = name;
			cmd.Parameters.Add("@data", DbType.Binary, gameData.Length).Value = gameData;
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Writes the ore data to the database, according to the name column.
		/// </summary>
		void writeOreState(byte[] gameData)
		{
			var cmd = new SQLiteCommand("insert or replace into ore (name, data) values (@name, @data)", dBCon);
			cmd.Parameters.Add("@name", DbType.String).Value = name;
			cmd.Parameters.Add("@data", DbType.Binary, gameData.Length).Value = gameData;
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Writes the economy data to the database, according to the name column.
		/// </summary>
		void writeEconomyState(byte[] gameData)
		{
			var cmd = new SQLiteCommand("insert or replace into economy (name, data) values (@name, @data)", dBCon);
			cmd.Parameters.Add("@name", DbType.String).Value = name;
			cmd.Parameters.Add("@data", DbType.Binary, gameData.Length).Value = gameData;
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Loads the save name from the database.
		/// </summary>
		void getName()
		{

			// Takes the name from the first game row. It runs first in the load pass because
			// extractGauntlet, extractOre, extractEconomy and writeIDs all key on this name.
			var cmd = new SQLiteCommand("select name from game", dBCon);
			var dbReader = cmd.ExecuteReader();
			dbReader.Read();
			// Overwrites the name taken from the file path, so a renamed file still finds its
			// rows.
			name = dbReader["name"].ToString();
		}

		/// <summary>
		/// Passes the game state and player save data to the main thread.
		/// </summary>
		void getGameData()
		{
			byte[] gameData = null;

			// Reads the first game row's data without filtering by name.
			var gameCmd = new SQLiteCommand("select data from game", dBCon);
			var gameReader = gameCmd.ExecuteReader();
			if (gameReader.Read())
			{
				gameData = (byte[])gameReader["data"];
			}
			if (gameData != null)
			{
				gameLoaded.Enqueue(gameData);
			}
			else
			{
				// Loading cannot go on without a game blob, so the exception is raised out of
				// update to its caller.
				throw new Exception("The database does not contain game progress data.");
			}
		}

		public void update(float elapsed)
		{
			// Once shutdown has closed the connection, every later call returns here without
			// touching the database.
			if (finalized)
				return;

			if (init)
			{
				// Creates the folder and an empty SQLite file on the first call if either is
				// missing.
				if (!Directory.Exists(Path.GetDirectoryName(path)))
					Directory.CreateDirectory(Path.GetDirectoryName(path));
				if (!File.Exists(path))
				{
					SQLiteConnection.CreateFile(path);
				}
				// Opens the connection that every later query in this class uses.
				dBCon = new SQLiteConnection("Data Source=" + path + ";" + "Version=3;");
				dBCon.Open();
				// Safe to repeat on an existing file, since each table is created only if missing.
				createAllTables();
				init = false;
			}

			DataSyncToken sync;
			// Tokens are collected before any work is done, so this cycle's work counts against
			// all tokens posted so far.
			while (requestedSync.TryDequeue(out sync))
			{
				processingSync.Add(sync);
			}

			//prepare the time counter
			bool isAlive = true;
			// Adds whole seconds to age and keeps the remainder, as in the secondCounter example.
			secondCounter += elapsed;
			while (secondCounter >= 1)
			{
				secondCounter -= 1;
				age++;
			}

			// Runs the load pass once. getName must stay first because the loaders after it look
			// rows up by name, and a missing game blob throws from getGameData.
			if (puppetInit)
			{
				puppetInit = false;
				getName();
				extractIDS();
				extractPuppets();
				extractIcons();
				extractGauntlet();
				extractOre();
				extractFactions();
				extractEconomy();
				getGameData();
				isAlive = false;
			}

			ulong delrec;
			// Deletions are applied before new lookups, so records queued for deletion on the last
			// cycle are gone before this cycle reads.
			while (recordDeletions.TryDequeue(out delrec))
			{
				processDeleteRecord(delrec);
				isAlive = false;
			}

			Ship r;
			// Ships that still own a cosm are not saved yet; teardown is requested from
			// PROCESS_REGISTER and the ship waits in awaitingMurder under that cosm.
			while (actordeposits.TryDequeue(out r))
			{
				if (r.cosm != null)
				{
					PROCESS_REGISTER.murderRequested.Enqueue(r.cosm);
					awaitingMurder[r.cosm] = r;
				}
				else
				{
					processDeposit(r);
				}
				isAlive = false;
			}

			// Blocks this thread until every requested teardown is reported, polling every 10 ms.
			// The main thread has to keep running PROCESS_REGISTER.update, as idleSpinSync does,
			// or this loop never ends.
			while (awaitingMurder.Count > 0)
			{
				MicroCosm killed;
				// Completions are matched to their ships by cosm, in whatever order they arrive.
				if (PROCESS_REGISTER.murderCompleted.TryDequeue(out killed))
				{
					Ship tosave = awaitingMurder[killed];
					awaitingMurder.Remove(killed);
					processDeposit(tosave);
				}
				else
				{
					Thread.Sleep(10);
				}
				isAlive = false;
			}

			WorldActor spawn;
			// Spawns are handled before lookups so a ship spawned this cycle already has its
			// record when queried.
			while (spawns.TryDequeue(out spawn))
			{
				processSpawn(spawn);
				isAlive = false;
			}

			Point t;
			// A grid not checked out is read or generated now, and getTerrain checks it out.
			while (terrainQueries.TryDequeue(out t))
			{
				// A grid still out is not read again; the request is flagged and the grid
				// re-queued once both halves return.
				if (checkedOut.ContainsKey(t))
				{
					var check = checkedOut[t];
					check.requested = true;
					checkedOut[t] = check;
				}
				else
				{
					getTerrain(t);
				}

				isAlive = false;
			}

			SectorTerrainList terrain;
			// Terrain handed back from the game is written before its backups are dropped.
			while (terrainStorage.TryDequeue(out terrain))
			{
				storeTerrain(terrain);
				// Also marks the terrain half of the grid's checkout as returned.
				deleteBackups(terrain.grid);
				isAlive = false;
			}

			List<Puppet> pup;
			// Each list overwrites the single stored puppet list.
			while (puppetStorage.TryDequeue(out pup))
			{
				savePuppetList(pup);
				isAlive = false;
			}

			POIResults tUpdate;
			while (iconStorage.TryDequeue(out tUpdate))
			{
				// Marks the icon half as returned; if the terrain half is back too, the grid is
				// released and, if it was asked for meanwhile, queried again.
				if (checkedOut.ContainsKey(tUpdate.grid))
				{
					var check = checkedOut[tUpdate.grid];
					check.iconsReturned = true;
					if (check.terrainReturned)
					{
						checkedOut.Remove(tUpdate.grid);
						if (check.requested)
						{
							terrainQueries.Enqueue(tUpdate.grid);
						}
					}
					else
					{
						checkedOut[tUpdate.grid] = check;
					}
				}
				// An empty or null list leaves the stored row for that grid as it was.
				if (tUpdate.cargoPods != null && tUpdate.cargoPods.Count > 0)
				{
					writeCargo(tUpdate.grid, tUpdate.cargoPods);
				}
				if (tUpdate.icons != null && tUpdate.icons.Count > 0)
					writeIcons(tUpdate.grid, tUpdate.icons);
				isAlive = false;
			}

			WorldActor man;
			// Manual backups and the player loops below leave isAlive unchanged, so they do not
			// reset the idle count of pending tokens.
			while (manualBackups.TryDequeue(out man))
			{
				backupRecord(man);
			}

			ulong purge;
			while (stationDataPurge.TryDequeue(out purge))
			{
				removeDataFromRecord(purge);
				isAlive = false;
			}

			FactionControllerRev2 save;
			while (factionSaves.TryDequeue(out save))
			{
				writeFactionData(save);
				isAlive = false;
			}

			byte[] newData;
			while (gauntletSaved.TryDequeue(out newData))
			{
				writeGauntletState(newData);
				// Each blob write posts 1 on savesCompleted so the game can count finished saves.
				savesCompleted.Enqueue(1);
				isAlive = false;
			}

			while (oreSaved.TryDequeue(out newData))
			{
				writeOreState(newData);
				savesCompleted.Enqueue(1);
				isAlive = false;
			}

			while (economySaved.TryDequeue(out newData))
			{
				writeEconomyState(newData);
				savesCompleted.Enqueue(1);
				isAlive = false;
			}

			while (gameSaved.TryDequeue(out newData))
			{
				writeGameState(newData);
				savesCompleted.Enqueue(1);
				isAlive = false;
			}

			// Overwrites the id cache row for the save name.
			ulong[] cacheUpdate;
			while (idsSaved.TryDequeue(out cacheUpdate))
			{
				writeIDs(cacheUpdate);
				isAlive = false;
			}

			List<Puppet> plist;
			// Lists are answered before single queries; both drain pending spawns first.
			while (actorQueries.TryDequeue(out plist))
			{
				getActors(plist);
				isAlive = false;
			}

			Puppet single;
			while (singleActorQueries.TryDequeue(out single))
			{
				getActor(single);
				isAlive = false;
			}

			PlayerSaveInfo saveData;
			while (playerSaves.TryDequeue(out saveData))
			{
				writePlayer(saveData);
			}

			// This local hides the name field within update, so reading spawn requests never
			// changes the save name.
			string name;
			while (spawnRequests.TryDequeue(out name))
			{
				readPlayerSpawn(name);
			}

			// Reached on the call after shutDownRequested was seen, so that call's queues have
			// already been drained. The final puppets are written, the connection is closed and
			// every pending token is released at once.
			if (shuttingDown)
			{
				//save all the player poppets to prevent the dreaded phantom actors what stole MY CREDITS
				if (finalSavePuppets != null)
				{
					// Written as the last puppet list, after deposits gathered during shutdown
					// were added to it.
					savePuppetList(finalSavePuppets);
				}
				dBCon.Close();

				foreach (DataSyncToken syncToken in processingSync)
				{
					finishedSync.Enqueue(syncToken);
				}

				// Makes every later update return at once.
				finalized = true;

			}
			else
			{
				//if there is nothing to process, process the database synchronization tokens
				if (isAlive)
				{
					// Each idle call adds a pass to every pending token. A token is released after
					// three idle calls in a row, at most one per call, and any busy call sets all
					// counts back to zero; for example idle, idle, busy, idle, idle, idle releases
					// the oldest token on the sixth call.
					foreach (DataSyncToken syncToken in processingSync)
					{
						syncToken.passes++;
					}
					foreach (DataSyncToken syncToken in processingSync)
					{
						// The first match is the oldest pending token, since earlier tokens have
						// at least as many passes; the break is needed because removing from the
						// list ends the enumeration.
						if (syncToken.passes >= 3)
						{
							finishedSync.Enqueue(syncToken);
							processingSync.Remove(syncToken);
							break;
						}
					}
					// Idle calls sleep 10 ms so the loop calling update does not spin.
					Thread.Sleep(10);
				}
				else
				{
					foreach (DataSyncToken syncToken in processingSync)
					{
						syncToken.passes = 0;
					}
				}
			}

			// Promoted last, so the shutdown branch runs on the next call, after one more full
			// pass over the queues.
			if (shutDownRequested)
			{
				shuttingDown = true;
			}
		}

		/// <summary>
		/// Blocks the calling (main) thread until the database has gone idle. While waiting, it
		/// services the three things the database thread may itself be blocked on: cosm teardown
		/// through PROCESS_REGISTER, GPU region rendering and MonoGame's queue of GPU work.
		/// Without this, queryRegion, the awaitingMurder loop and new Ships would wait forever.
		/// </summary>
		public void idleSpinSync()
		{
			// Posts a fresh token and waits for any token on finishedSync; the one taken is
			// whichever arrives first, not necessarily the one just posted.
			requestedSync.Enqueue(new DataSyncToken());
			bool cycle = true;
			while (cycle)
			{
				//wait until the database has completed processing
				DataSyncToken sync;
				// Returns as soon as any token comes back, meaning update has gone three calls
				// without work.
				if (finishedSync.TryDequeue(out sync))
				{
					cycle = false;
				}
				else
				{
					Thread.Sleep(1);
					PROCESS_REGISTER.update(0);//clear out any system calls from the database
					Game1.runQueued.Invoke(null, null);//the textures of a Ship the database builds
					GridRegion region;
					if (needsRendering.TryDequeue(out region))
					{
						// The region is rendered here and handed back; queryRegion on the database
						// thread is waiting on renderCompleted for it.
						region.doGPUMagic();
						renderCompleted.Enqueue(region);
					}
				}
			}
		}

		/// <summary>
		/// Set by update once shutDownRequested has been seen; the following update performs the
		/// final save and close.
		/// </summary>
		public bool shuttingDown;
		/// <summary>
		/// Set by shutdown and read at the end of each update call.
		/// </summary>
		public bool shutDownRequested;
		/// <summary>
		/// Set after the connection closes; update returns at once from then on.
		/// </summary>
		public bool finalized;
		/// <summary>
		/// When true, generated stations and spawned non-ship actors are filed into population and
		/// ships instead of being built for the game straight away.
		/// </summary>
		public bool pregenerationMode;
		/// <summary>
		/// Non-null after beginShutdown. While set, deposited and loaded puppets are added here
		/// instead of queued, faction and puppet saves stop posting on savesCompleted, and the list
		/// is written as the last puppet save.
		/// </summary>
		List<Puppet> finalSavePuppets;

		/// <summary>
		/// Finishes all saving ops. Users should idleSpinSync() afterwards and then call shutdown() to complete everything.
		/// </summary>
		/// <param name="puppets">Puppets.</param>
		public void beginShutdown(List<Puppet> puppets)
		{
			// The caller's own list object is kept, so puppets added to it by processDeposit or
			// extractPuppets are visible to the caller too.
			finalSavePuppets = puppets;
		}

		/// <summary>
		/// Begins the database shutdown process. Users should idleSpinSync() afterwards to wait for everything to complete.
		/// </summary>
		public void shutdown()
		{
			// Only sets a flag; the work happens over the next two update calls.
			shutDownRequested = true;
		}

		/// <summary>
		/// Stores the faction data.
		/// </summary>
		/// <param name="faction">Faction.</param>
		public void storeFaction(FactionControllerRev2 faction)
		{
			// Written on the database thread by writeFactionData.
			factionSaves.Enqueue(faction);
		}

		/// <summary>
		/// Writes the faction data to the database.
		/// </summary>
		private void writeFactionData(FactionControllerRev2 faction)
		{
			// The faction serializes itself, and any failure in serializing or writing is
			// swallowed, so that faction simply goes unsaved.
			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream))
				try
				{
					faction.writeFactionData(writer);
					var data = stream.ToArray();
					var cmd = new SQLiteCommand("insert or replace into factions (id, data) values (@id, @data)", dBCon);
					cmd.Parameters.Add("@id", DbType.UInt64).Value = faction.faction;
					cmd.Parameters.Add("@data", DbType.Binary, data.Length).Value = data;
					cmd.ExecuteNonQuery();
				}
				catch
				{

				}
			// Posted even when the write failed, so the completion count still matches the number
			// of requests.
			if (finalSavePuppets == null)
				savesCompleted.Enqueue(1);
		}

		public void deleteRecord(ulong id)
		{
			
			// Deletion waits for the recordDeletions loop in the next update call.
			recordDeletions.Enqueue(id);
		}

		public void purgeStationData(ulong id)
		{
			stationDataPurge.Enqueue(id);
		}

		private void removeDataFromRecord(ulong id)
		{
			// Loads the record, clears its data and writes it back stamped with the current age,
			// so later pulls return the actor without its metadata.
			WorldActor actor = pullRecord(id);
			if (actor != null)
			{
				actor.data = null;
			}
			storeRecord(actor);
		}

		/// <summary>
		/// Extract all the ids used from the cache, and inform the gameserver
		/// </summary>
		private void extractIDS()
		{
			byte[] idbytes = null;

			// Reads the first idcache row without filtering by name.
			var cmd = new SQLiteCommand("select ids from idcache", dBCon);
			var dbReader = cmd.ExecuteReader();
			if (dbReader.Read())
			{
				idbytes = (byte[])dbReader["ids"];
			}
			if (idbytes != null)
				using (var stream = new MemoryStream(idbytes))
				using (var reader = new BinaryReader(stream))
				{
					// Layout is an int count followed by that many 8-byte ids, exactly as writeIDs
					// writes it.
					var idc = reader.ReadInt32();

					ulong[] ids = new ulong[idc];

					for (int i = 0; i < idc; i++)
					{
						ids[i] = reader.ReadUInt64();
					}

					idsLoaded.Enqueue(ids);
				}
		}

		public void storeIDs(ulong[] ids)
		{
			// Written on the database thread by writeIDs, replacing the stored cache.
			idsSaved.Enqueue(ids);
		}

		/// <summary>
		/// Writes all used ids to the database to save frame time.
		/// </summary>
		/// <param name="ids">Identifiers.</param>
		private void writeIDs(ulong[] ids)
		{
			byte[] bytes = null;
			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream))
			{ 

					// The count goes first so extractIDS knows how many ids to read back.
					writer.Write(ids.Length);

					for (int i = 0; i < ids.Length; i++)
					{
						writer.Write(ids[i]);
					}
				bytes = stream.ToArray();
			}

			var cmd = new SQLiteCommand("insert or replace into idcache (name, ids) values (@name, @ids)", dBCon);
			cmd.Parameters.Add("@name", DbType.String).Value = name;
			cmd.Parameters.Add("@ids", DbType.Binary, bytes.Length).Value = bytes;
			cmd.ExecuteNonQuery();
		}

		public void storePuppets(List<Puppet> puppets)
		{
			// The list posted here must be complete, since savePuppetList replaces the whole
			// stored list with it.
			puppetStorage.Enqueue(puppets);
		}

		public void storePOIData(Point p, List<CargoPod> c, List<POEIcon> icons)
		{
			// Builds the same POIResults the other overload takes; either one completes the icon
			// half of a checkout.
			POIResults result = new POIResults();
			result.grid = p;
			result.cargoPods = c;
			result.icons = icons;

			iconStorage.Enqueue(result);
		}

		public void storePOIData(POIResults iconResults)
		{
			iconStorage.Enqueue(iconResults);
		}

		public void storeTerrainChanges(SectorTerrainList terrain)
		{
			// Null terrain is dropped here, since storing it needs its grid.
			if (terrain != null)
				terrainStorage.Enqueue(terrain);
		}

		public void queryTerrain(Point p)
		{
			// A grid already checked out is not read again until both of its halves come back.
			terrainQueries.Enqueue(p);
		}

		/// <summary>
		/// Renders the region, and stores it in a queue for the client to retrieve.
		/// It blocks the calling thread, so should only be used in database thread.
		/// </summary>
		/// <returns>The region.</returns>
		/// <param name="p">P.</param>
		Point queryRegion(Point p)
		{
			// Maps a grid point to its region point and builds that region once; the result stays
			// cached in regions for the life of this object, so later calls return at once.
			Point gpoint = GridRegion.getRegionPoint(p);
			if (!regions.ContainsKey(gpoint))
			{
				//get the world for this world tile

				GridRegion mainRegion = new GridRegion(gpoint, seed);

				// The region goes to the main thread for GPU work. This thread waits on
				// renderCompleted in 10 ms steps and takes whatever region comes back as this one,
				// which holds while it has only one render outstanding.
				needsRendering.Enqueue(mainRegion);

				bool cycle = true;
				while (cycle)
				{
					if (renderCompleted.TryDequeue(out mainRegion))
					{
						cycle = false;
					}
					else
					{
						Thread.Sleep(10);
					}
				}

				// Runs after the GPU pass, on the rendered region.
				mainRegion.prepare();

				regions[gpoint] = mainRegion;

				// Announced to the game once, when the region is first built.
				regionsGenerated.Enqueue(mainRegion);
			}
			return gpoint;
		}

		private void getTerrain(Point p)
		{
			// Checks the grid out before anything else, so a second query for it waits for the
			// return path instead of reading or generating it twice.
			GridCheckOutStatus status = new GridCheckOutStatus();
			status.grid = p;
			status.terrainReturned = false;
			status.iconsReturned = false;
			status.requested = false;
			checkedOut[p] = status;

			//if the terrain is not in the database, make it
			SectorTerrainList terrain = null;

			byte[] terrainData = null;

			// A stored terrain row means no generation is needed; otherwise terrain stays null.
			var cmd = new SQLiteCommand("select items from terrain where gridx = @gridx and gridy = @gridy", dBCon);
			cmd.Parameters.Add("@gridx", DbType.Int32).Value = p.X;
			cmd.Parameters.Add("@gridy", DbType.Int32).Value = p.Y;
			var dbReader = cmd.ExecuteReader();
			if (dbReader.Read())
			{
				terrainData = (byte[])dbReader["items"];
			}
			if (terrainData != null)
				using (var stream = new MemoryStream(terrainData))
				using (var reader = new BinaryReader(stream))
				{
					terrain = new SectorTerrainList(reader);
				}
				
			List<POEIcon> circles = null;

			// Icons and cargo are read even when the terrain must be generated, and both come back
			// as lists, never null.
			circles = readIcons(p);

			List<CargoPod> cargo = null;

			cargo = readCargo(p);
			
			//queue a render call to be made if the region isn't already made.
			//just make it for both terrain and icons
			Point tGridLocation = queryRegion(p);
			// The region is made to exist on every lookup, blocking on its render if new;
			// generation below reads its key colour.
			if (terrain == null)
			{
				GridRegion mainRegion = regions[tGridLocation];
				mainRegion.poke();

				// The region's key colour for this grid picks the generator; a colour with no
				// generator leaves terrain null and no terrain row is written.
				Color key = mainRegion.getKey(p);

				TerrainGenerator generator = BACKDROP.getGenerator(key);

				if (generator != null)
				{
					//generate the noise
					double noise = NOISE.GetNoise(p.X * 0.1, p.Y * 0.1, seed);
					// Noise is sampled at a tenth of grid scale with the shared seed, so grid (20,
					// -5) samples at (2.0, -0.5); the key's alpha is passed in too.
					terrain = generator.generate(key.A, (float)noise, p.X, p.Y);
					terrain.grid = p;

					// Written straight away so the next lookup of this grid reads the row instead
					// of generating again.
					storeTerrain(terrain);

					// Generated terrain goes out on this queue rather than on terrainGeneration.
					firstTimeTerrainGeneration.Enqueue(terrain);
				}

				// Stored icons are kept and station icons appended after them.
				if (circles == null)
					circles = new List<POEIcon>();
				
				// Runs even when no generator matched; with terrain null it adds nothing.
				makeEconomyStations(terrain, circles);

				writeIcons(p, circles);

				// Cleared so generated terrain is not also sent on terrainGeneration below; only
				// terrain read from the table goes there.
				terrain = null;
			}

			POIResults tResult = new POIResults();
			tResult.grid = p;
			tResult.icons = circles;
			tResult.cargoPods = cargo;
			
			// Sent for every lookup, generated or not, with the icons and cargo gathered above.
			poiGeneration.Enqueue(tResult);

			int economyStationCount = 0;
			//produce any ships or actors that match this position
			foreach (WorldActor ship in backedUpItems(p))
			{
				// Backed-up copies filed under this grid are rebuilt as ships, stations or ore
				// rocks and sent to the game.
				if (ship != null)
				{
					if (ship.type == ActorType.ship)
					{
						Ship next = ship.getShip((byte)0);
						shipGeneration.Enqueue(next);
					}

					if (ship.type == ActorType.station)
					{
						Station next = ship.getStation();
						shipGeneration.Enqueue(next);
						economyStationCount++;
					}

					if (ship.type == ActorType.ore)
					{
						OreRock rock = ship.getOre();
						shipGeneration.Enqueue(rock);
					}
				}
			}
			//produce any ships or actors that match this point and have not been backed up
			economyStationCount = 0;

			foreach (ulong id in sectorItems(p))
			{
				// Immobile actors filed under this grid in population are pulled from ships, moved
				// into backups under this grid and built if they are stations or ore rocks.
				WorldActor actor = pullRecord(id);

				if (actor != null)
				{
					actor.grid = p;
					// Backed up before the rows are deleted, so the actor survives as a backup
					// while its ships record is removed.
					backupRecord(actor);
					if (actor.type == ActorType.station)
					{
						Station next = actor.getStation();
						shipGeneration.Enqueue(next);
						economyStationCount++;
					}

					if (actor.type == ActorType.ore)
					{
						OreRock rock = actor.getOre();
						shipGeneration.Enqueue(rock);
					}
				}

				// Queued even when the record could not be read, so population ids without a
				// record are dropped too.
				deleteRecord(id);
			}

			// Only terrain that came from the table reaches this point non-null.
			if (terrain != null)
				terrainGeneration.Enqueue(terrain);
		}

		/// <summary>
		/// Writes the terrain data to the database.
		/// </summary>
		/// <param name="terrain">Terrain.</param>
		private void storeTerrain(SectorTerrainList terrain)
		{
			// The terrain serializes itself and is keyed by its own grid, replacing any earlier
			// row.
			byte[] terrainData = null;

			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream))
			{
				terrain.writeData(writer);
				terrainData = stream.ToArray();
			}

			var cmd = new SQLiteCommand("insert or replace into terrain (gridx, gridy, items) values (@gridx, @gridy, @items)", dBCon);
			cmd.Parameters.Add("@gridx", DbType.Int32).Value = terrain.grid.X;
			cmd.Parameters.Add("@gridy", DbType.Int32).Value = terrain.grid.Y;
			cmd.Parameters.Add("@items", DbType.Binary, terrainData.Length).Value = terrainData;
			cmd.ExecuteNonQuery();
		}

		private void writeCargo(Point grid, List<CargoPod> cargo)
		{
			// Layout is a count followed by each pod's own data; any failure is swallowed and
			// leaves the old row.
			byte[] cargoData = null;
			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream))
				try
				{
					writer.Write(cargo.Count);

					foreach (CargoPod pod in cargo)
					{
						pod.writeData(writer);
					}
					cargoData = stream.ToArray();
					var cmd = new SQLiteCommand("insert or replace into cargo (gridx, gridy, items) values (@gridx, @gridy, @items)", dBCon);
					cmd.Parameters.Add("@gridx", DbType.Int32).Value = grid.X;
					cmd.Parameters.Add("@gridy", DbType.Int32).Value = grid.Y;
					cmd.Parameters.Add("@items", DbType.Binary, cargoData.Length).Value = cargoData;
					cmd.ExecuteNonQuery();
				}
				catch
				{
				}
		}

		private List<CargoPod> readCargo(Point grid)
		{
			// Returns an empty list, never null, when the grid has no row.
			List<CargoPod> pods = new List<CargoPod>();

			byte[] cargoData = null;

			var cmd = new SQLiteCommand("select items from cargo where gridx = @gridx and gridy = @gridy", dBCon);
			cmd.Parameters.Add("@gridx", DbType.Int32).Value = grid.X;
			cmd.Parameters.Add("@gridy", DbType.Int32).Value = grid.Y;
			var dbReader = cmd.ExecuteReader();
			if (dbReader.Read())
			{
				cargoData = (byte[])dbReader["items"];
			}
			if (cargoData != null)
				using (var stream = new MemoryStream(cargoData))
				using (var reader = new BinaryReader(stream))
				{
					// The count written by writeCargo says how many pods to read.
					int count = reader.ReadInt32();

					for (int i = 0; i < count; i++)
						pods.Add(new CargoPod(reader));
				}
			return pods;
		}

		private void writeIcons(Point grid, List<POEIcon> icons)
		{
			// Each icon is written as its flag string, x, y and seen flag; readIcons and
			// extractIcons decode this layout.
			byte[] cargoData = null;
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream))
				try
				{
					// Any failure, including a null list, is swallowed and leaves the old row.
					writer.Write(icons.Count);

					foreach (POEIcon icon in icons)
					{
						POEIcon poiI = icon;
						writer.Write(poiI.flag);
						writer.Write(poiI.position.X);
						writer.Write(poiI.position.Y);
						writer.Write(poiI.seen);
					}
					cargoData = stream.ToArray();
					SQLiteCommand cmd = new SQLiteCommand("insert or replace into icons (gridx, gridy, items) values (@gridx, @gridy, @items)", dBCon);
					cmd.Parameters.Add("@gridx", DbType.Int32).Value = grid.X;
					cmd.Parameters.Add("@gridy", DbType.Int32).Value = grid.Y;
					cmd.Parameters.Add("@items", DbType.Binary, cargoData.Length).Value = cargoData;
					cmd.ExecuteNonQuery();
				}
				catch
				{

				}
		}

		private List<POEIcon> readIcons(Point grid)
		{
			// Returns an empty list, never null, when the grid has no row.
			List<POEIcon> circles = new List<POEIcon>();

			//query the main database
			//and try to pull up the specific sector grid

			byte[] cargoData = null;

			var cmd = new SQLiteCommand("select items from icons where gridx = @gridx and gridy = @gridy", dBCon);
			cmd.Parameters.Add("@gridx", DbType.Int32).Value = grid.X;
			cmd.Parameters.Add("@gridy", DbType.Int32).Value = grid.Y;
			var dbReader = cmd.ExecuteReader();
			if (dbReader.Read())
			{
				cargoData = (byte[])dbReader["items"];
			}

			if (cargoData != null)
				using (var stream = new MemoryStream(cargoData))
				using (var reader = new BinaryReader(stream))
				{
					int count = reader.ReadInt32();

					for (int i = 0; i < count; i++)
					{
						string pois = reader.ReadString();
						Vector2 poip = new Vector2(reader.ReadSingle(), reader.ReadSingle());
						bool seen = reader.ReadBoolean();
						// An icon whose flag is the text null is read past but not kept.
						if (pois != "null")
						{
							POEIcon p;

							// Known flags start from their template in BACKDROP.interestIcons,
							// then get this icon's flag, position and seen flag; unknown flags
							// start from a blank icon.
							if (BACKDROP.interestIcons.ContainsKey(pois))
								p = BACKDROP.interestIcons[pois];
							else
								p = new POEIcon();

							p.flag = pois;
							p.position = poip;
							p.seen = seen;
							circles.Add(p);
						}
					}
				}
			return circles;
		}

		private void extractIcons()
		{
			// Reads every grid's icons at load into one dictionary, decoded the same way as
			// readIcons.
			Dictionary<Point, List<POEIcon>> icons = new Dictionary<Point, List<POEIcon>>();

			byte[] cargoData = null;

			var cmd = new SQLiteCommand("select * from icons", dBCon);
			var dbReader = cmd.ExecuteReader();
			while (dbReader.Read())
			{
				// The INT columns are read back as int.
				int gridx = (int)dbReader["gridx"];
				int gridy = (int)dbReader["gridy"];

				Point p = new Point(gridx, gridy);

				cargoData = (byte[])dbReader["items"];


				if (cargoData != null)
				{
					List<POEIcon> circles = new List<POEIcon>();
					using (var stream = new MemoryStream(cargoData))
					using (var reader = new BinaryReader(stream))
					{
						int count = reader.ReadInt32();

						for (int i = 0; i < count; i++)
						{
							string pois = reader.ReadString();
							Vector2 poip = new Vector2(reader.ReadSingle(), reader.ReadSingle());
							bool seen = reader.ReadBoolean();
							if (pois != "null")
							{
								POEIcon poi;

								if (BACKDROP.interestIcons.ContainsKey(pois))
									poi = BACKDROP.interestIcons[pois];
								else
									poi = new POEIcon();

								poi.flag = pois;
								poi.position = poip;
								poi.seen = seen;
								circles.Add(poi);
							}
						}
					}
					icons[p] = circles;
				}
			}

			iconPop.Enqueue(icons);
		}


		/// <summary>
		/// interestPoints is indexed alongside interestValues, so it must have at least as many
		/// entries.
		/// </summary>
		private void makeEconomyStations(SectorTerrainList terrain, List<POEIcon> icons)
		{
			if (terrain != null && terrain.interestValues != null)
				for (int i = 0; i < terrain.interestValues.Length; i++)
				{
					// Lowercased so flag matching below is case-insensitive.
					string used = terrain.interestValues[i].ToLower();

					//select a random tier one node
					if (used == "econ_random")
					{
						// A random tier-one node stands in for this flag before the icon and
						// station are chosen.
						used = Economy.getRandomT1Node();
					}

					// Only flags with a template get an icon, but every value is still passed on,
					// so a station can exist without an icon.
					if (BACKDROP.interestIcons.ContainsKey(used))
					{
						POEIcon p = BACKDROP.interestIcons[used];
						p.flag = used;
						p.position = terrain.interestPoints[i];
						icons.Add(p);
					}

					// The station is filed under the terrain's own grid.
					addInterestPoint(terrain.interestPoints[i], used, terrain.grid);
				}
		}

		private void addInterestPoint(Vector2 spot, string s, Point grid)
		{
			// Each recognised flag builds one station of the given kind at the spot, and any other
			// string builds nothing; the checks are separate ifs, but at most one can match a
			// given string.
			if (s == "econ_trade_1")
			{
				makeT1EconStation(spot, EconomicStationType.independent_trade, grid);
			}
			if (s == "econ_farm_1")
			{
				makeFarmStation(spot, grid);
			}
			if (s == "econ_iron_mine_1")
			{
				makeT1Mine(spot, EconomicStationType.iron_mine, grid);
			}
			if (s == "econ_gold_mine_1")
			{
				makeT1Mine(spot, EconomicStationType.gold_mine, grid);
			}
			if (s == "econ_titanium_mine_1")
			{
				makeT1Mine(spot, EconomicStationType.titanium_mine, grid);
			}
			if (s == "econ_smelter_1")
			{
				makeT1EconStation(spot, EconomicStationType.smelter, grid);
			}
			if (s == "econ_alloy_smelter_1")
			{
				makeT1EconStation(spot, EconomicStationType.alloy_smelter, grid);
			}
			if (s == "econ_refinery_1")
			{
				makeT1EconStation(spot, EconomicStationType.refinery, grid);
			}
			if (s == "econ_parts_factory_1")
			{
				makeT1EconStation(spot, EconomicStationType.parts_factory, grid);
			}
			if (s == "econ_goo_factory_1")
			{
				makeT1EconStation(spot, EconomicStationType.goo_factory, grid);
			}
			if (s == "econ_materials_factory_1")
			{
				makeT1EconStation(spot, EconomicStationType.materials_factory, grid);
			}
			if (s == "econ_materials_lab_1")
			{
				makeT1EconStation(spot, EconomicStationType.materials_lab, grid);
			}
			if (s == "econ_electronics_lab_1")
			{
				makeT1EconStation(spot, EconomicStationType.electronics_lab, grid);
			}
			if (s == "econ_goods_factory_a")
			{
				makeT2Processing(spot, EconomicStationType.goods_factory_a, grid);
			}
			if (s == "econ_goods_factory_b")
			{
				makeT2Processing(spot, EconomicStationType.goods_factory_b, grid);
			}
			if (s == "econ_goods_factory_c")
			{
				makeT2Processing(spot, EconomicStationType.goods_factory_c, grid);
			}
			if (s == "econ_shipyard_2")
			{
				makeT2Shipyard(spot, EconomicStationType.shipyard, grid);
			}
			// econ_trade_1 and econ_trade_2 share the independent_trade type but use different
			// builders and art.
			if (s == "econ_trade_2")
			{
				makeT2SmallHub(spot, EconomicStationType.independent_trade, grid);
			}
			if (s == "econ_mall_2")
			{
				makeT2BigHub(spot, EconomicStationType.mega_mall, grid);
			}
		}

		//tier 1 = raw materials
		void makeT1EconStation(Vector2 position, EconomicStationType type, Point location)
		{
			// Builds a station actor, fills its pixel layers from one of three art sets, rolls its
			// loot, files or spawns it depending on pregenerationMode, and always posts an economy
			// node with the same id.
			WorldActor actor = new WorldActor();
			actor.type = ActorType.station;

			actor.position = position;
			actor.rotation = RANDOM.randomRotation();
			actor.id = IDBAG.getUID();

			// Each station is its own faction, keyed by its own id.
			actor.faction = actor.id;

			actor.grid = location;

			Texture2D sprite = null;
			Texture2D spriteB = null;

			Texture2D bump = null;
			Texture2D emit = null;
			Texture2D spec = null;

			// Picks one of three art sets; each set pairs a backdrop image with a bottom sprite
			// and its bump, emit and spec maps.
			int r = RANDOM.Next(3);

			switch (r)
			{
				case 0:
					sprite = SCREEN_MANAGER.BackdropArt[1][5];
					spriteB = SCREEN_MANAGER.ShipBots[58];

					bump = SCREEN_MANAGER.BackdropBump[1][5];
					emit = SCREEN_MANAGER.BackdropEmit[1][5];
					spec = SCREEN_MANAGER.BackdropSpec[1][5];
					break;
				case 1:
					sprite = SCREEN_MANAGER.BackdropArt[1][7];
					spriteB = SCREEN_MANAGER.ShipBots[60];

					bump = SCREEN_MANAGER.BackdropBump[1][7];
					emit = SCREEN_MANAGER.BackdropEmit[1][7];
					spec = SCREEN_MANAGER.BackdropSpec[1][7];
					break;
				case 2:
					sprite = SCREEN_MANAGER.BackdropArt[1][8];
					spriteB = SCREEN_MANAGER.ShipBots[61];

					bump = SCREEN_MANAGER.BackdropBump[1][8];
					emit = SCREEN_MANAGER.BackdropEmit[1][8];
					spec = SCREEN_MANAGER.BackdropSpec[1][8];
					break;
			}

			// Every layer is sized from the top sprite, so a 256 by 128 sprite gives 32768 entries
			// for each of the five colour layers and the collision grid; the other four textures
			// must share those dimensions to be read into arrays of that size.
			actor.width = sprite.Width;
			actor.height = sprite.Height;
			int size = actor.width * actor.height;
			actor.top = COLOR_ARRAY.getArray(size);
			sprite.GetData(actor.top);
			actor.bot = COLOR_ARRAY.getArray(size);
			spriteB.GetData(actor.bot);
			actor.bump = COLOR_ARRAY.getArray(size);
			bump.GetData(actor.bump);
			actor.emit = COLOR_ARRAY.getArray(size);
			emit.GetData(actor.emit);
			actor.spec = COLOR_ARRAY.getArray(size);
			spec.GetData(actor.spec);
			// The collision grid starts all false.
			actor.collision = new bool[size];

			CosmMetaData md = new CosmMetaData();

			// RANDOM.Next(5) + 1 rolls are made against the station loot table into the station's
			// metadata.
			LOOTBAG.getLoot(RANDOM.Next(5) + 1, md, LOOTBAG.stationLoot);
			actor.data = md;
			
			// In pregeneration the station is only filed in population and ships, to be built when
			// its grid is looked up; otherwise it is backed up under its grid and built at once.
			if (pregenerationMode)
			{
				placeImmobileItem(actor.grid, actor.id);
				storeRecord(actor);
			}
			else
			{
				backupRecord(actor);

				Station station = actor.getStation();
				shipGeneration.Enqueue(station);
			}

			//process economic entries
			EconomyNode state = new EconomyNode(type);
			// The economy node carries the actor's id and position so it can be matched to the
			// station.
			state.position = position;
			state.grid = location;
			state.id = actor.id;
			econGeneration.Enqueue(state);
		}
		//tier 2 = goods & services
		void makeT2Shipyard(Vector2 position, EconomicStationType type, Point location)
		{
			// Same steps as makeT1EconStation with a single fixed art set.
			WorldActor actor = new WorldActor();
			actor.type = ActorType.station;

			actor.position = position;
			actor.rotation = RANDOM.randomRotation();
			actor.id = IDBAG.getUID();

			actor.faction = actor.id;

			actor.grid = location;

			Texture2D sprite = null;
			Texture2D spriteB = null;


			Texture2D bump = null;
			Texture2D emit = null;
			Texture2D spec = null;

			sprite = SCREEN_MANAGER.BackdropArt[1][14];
			spriteB = SCREEN_MANAGER.ShipBots[69];

			bump = SCREEN_MANAGER.BackdropBump[1][14];
			emit = SCREEN_MANAGER.BackdropEmit[1][14];
			spec = SCREEN_MANAGER.BackdropSpec[1][14];

			actor.width = sprite.Width;
			actor.height = sprite.Height;
			int size = actor.width * actor.height;
			actor.top = COLOR_ARRAY.getArray(size);
			sprite.GetData(actor.top);
			actor.bot = COLOR_ARRAY.getArray(size);
			spriteB.GetData(actor.bot);
			actor.bump = COLOR_ARRAY.getArray(size);
			bump.GetData(actor.bump);
			actor.emit = COLOR_ARRAY.getArray(size);
			emit.GetData(actor.emit);
			actor.spec = COLOR_ARRAY.getArray(size);
			spec.GetData(actor.spec);
			actor.collision = new bool[size];

			CosmMetaData md = new CosmMetaData();

			LOOTBAG.getLoot(RANDOM.Next(5) + 1, md, LOOTBAG.stationLoot);
			actor.data = md;

			if (pregenerationMode)
			{
				placeImmobileItem(actor.grid, actor.id);
				storeRecord(actor);
			}
			else
			{
				backupRecord(actor);

				Station station = actor.getStation();
				shipGeneration.Enqueue(station);
			}

			//process economic entries
			EconomyNode state = new EconomyNode(type);
			state.position = position;
			state.grid = location;
			state.id = actor.id;
			econGeneration.Enqueue(state);
		}
		/// <summary>
		/// Same steps as makeT1EconStation with the small-hub art set.
		/// </summary>
		void makeT2SmallHub(Vector2 position, EconomicStationType type, Point location)
		{
			WorldActor actor = new WorldActor();
			actor.type = ActorType.station;

			actor.position = position;
			actor.rotation = RANDOM.randomRotation();
			actor.id = IDBAG.getUID();

			actor.faction = actor.id;

			actor.grid = location;

			Texture2D sprite = null;
			Texture2D spriteB = null;

			Texture2D bump = null;
			Texture2D emit = null;
			Texture2D spec = null;

			sprite = SCREEN_MANAGER.BackdropArt[1][12];
			spriteB = SCREEN_MANAGER.ShipBots[67];

			bump = SCREEN_MANAGER.BackdropBump[1][12];
			emit = SCREEN_MANAGER.BackdropEmit[1][12];
			spec = SCREEN_MANAGER.BackdropSpec[1][12];

			actor.width = sprite.Width;
			actor.height = sprite.Height;
			int size = actor.width * actor.height;
			actor.top = COLOR_ARRAY.getArray(size);
			sprite.GetData(actor.top);
			actor.bot = COLOR_ARRAY.getArray(size);
			spriteB.GetData(actor.bot);
			actor.bump = COLOR_ARRAY.getArray(size);
			bump.GetData(actor.bump);
			actor.emit = COLOR_ARRAY.getArray(size);
			emit.GetData(actor.emit);
			actor.spec = COLOR_ARRAY.getArray(size);
			spec.GetData(actor.spec);
			actor.collision = new bool[size];

			CosmMetaData md = new CosmMetaData();

			LOOTBAG.getLoot(RANDOM.Next(5) + 1, md, LOOTBAG.stationLoot);
			actor.data = md;

			if (pregenerationMode)
			{
				placeImmobileItem(actor.grid, actor.id);
				storeRecord(actor);
			}
			else
			{
				backupRecord(actor);

				Station station = actor.getStation();
				shipGeneration.Enqueue(station);
			}

			//process economic entries
			EconomyNode state = new EconomyNode(type);
			state.position = position;
			state.grid = location;
			state.id = actor.id;
			econGeneration.Enqueue(state);
		}
		/// <summary>
		/// Same steps as makeT1EconStation with the big-hub art set.
		/// </summary>
		void makeT2BigHub(Vector2 position, EconomicStationType type, Point location)
		{
			WorldActor actor = new WorldActor();
			actor.type = ActorType.station;

			actor.position = position;
			actor.rotation = RANDOM.randomRotation();
			actor.id = IDBAG.getUID();

			actor.faction = actor.id;

			actor.grid = location;

			Texture2D sprite = null;
			Texture2D spriteB = null;


			Texture2D bump = null;
			Texture2D emit = null;
			Texture2D spec = null;

			sprite = SCREEN_MANAGER.BackdropArt[1][11];
			spriteB = SCREEN_MANAGER.ShipBots[66];

			bump = SCREEN_MANAGER.BackdropBump[1][11];
			emit = SCREEN_MANAGER.BackdropEmit[1][11];
			spec = SCREEN_MANAGER.BackdropSpec[1][11];

			actor.width = sprite.Width;
			actor.height = sprite.Height;
			int size = actor.width * actor.height;
			actor.top = COLOR_ARRAY.getArray(size);
			sprite.GetData(actor.top);
			actor.bot = COLOR_ARRAY.getArray(size);
			spriteB.GetData(actor.bot);
			actor.bump = COLOR_ARRAY.getArray(size);
			bump.GetData(actor.bump);
			actor.emit = COLOR_ARRAY.getArray(size);
			emit.GetData(actor.emit);
			actor.spec = COLOR_ARRAY.getArray(size);
			spec.GetData(actor.spec);
			actor.collision = new bool[size];

			CosmMetaData md = new CosmMetaData();

			LOOTBAG.getLoot(RANDOM.Next(5) + 1, md, LOOTBAG.stationLoot);
			actor.data = md;

			if (pregenerationMode)
			{
				placeImmobileItem(actor.grid, actor.id);
				storeRecord(actor);
			}
			else
			{
				backupRecord(actor);

				Station station = actor.getStation();
				shipGeneration.Enqueue(station);
			}

			//process economic entries
			EconomyNode state = new EconomyNode(type);
			state.position = position;
			state.grid = location;
			state.id = actor.id;
			econGeneration.Enqueue(state);
		}
		/// <summary>
		/// Same steps as makeT1EconStation with the processing art set.
		/// </summary>
		void makeT2Processing(Vector2 position, EconomicStationType type, Point location)
		{
			WorldActor actor = new WorldActor();
			actor.type = ActorType.station;

			actor.position = position;
			actor.rotation = RANDOM.randomRotation();
			actor.id = IDBAG.getUID();

			actor.faction = actor.id;

			actor.grid = location;

			Texture2D sprite = null;
			Texture2D spriteB = null;

			Texture2D bump = null;
			Texture2D emit = null;
			Texture2D spec = null;

			sprite = SCREEN_MANAGER.BackdropArt[1][13];
			spriteB = SCREEN_MANAGER.ShipBots[68];

			bump = SCREEN_MANAGER.BackdropBump[1][13];
			emit = SCREEN_MANAGER.BackdropEmit[1][13];
			spec = SCREEN_MANAGER.BackdropSpec[1][13];

			actor.width = sprite.Width;
			actor.height = sprite.Height;
			int size = actor.width * actor.height;
			actor.top = COLOR_ARRAY.getArray(size);
			sprite.GetData(actor.top);
			actor.bot = COLOR_ARRAY.getArray(size);
			spriteB.GetData(actor.bot);
			actor.bump = COLOR_ARRAY.getArray(size);
			bump.GetData(actor.bump);
			actor.emit = COLOR_ARRAY.getArray(size);
			emit.GetData(actor.emit);
			actor.spec = COLOR_ARRAY.getArray(size);
			spec.GetData(actor.spec);
			actor.collision = new bool[size];

			CosmMetaData md = new CosmMetaData();

			LOOTBAG.getLoot(RANDOM.Next(5) + 1, md, LOOTBAG.stationLoot);
			actor.data = md;

			if (pregenerationMode)
			{
				placeImmobileItem(actor.grid, actor.id);
				storeRecord(actor);
			}
			else
			{
				backupRecord(actor);

				Station station = actor.getStation();
				shipGeneration.Enqueue(station);
			}

			//process economic entries
			EconomyNode state = new EconomyNode(type);
			state.position = position;
			state.grid = location;
			state.id = actor.id;
			econGeneration.Enqueue(state);
		}

		// +UNUSED

		void makeRefineryStation(Vector2 position, Point location)
		{
			// Same steps as makeT1EconStation, with the economy type fixed to refinery.
			WorldActor actor = new WorldActor();
			actor.type = ActorType.station;

			actor.position = position;
			actor.rotation = RANDOM.randomRotation();
			actor.id = IDBAG.getUID();

			actor.faction = actor.id;

			actor.grid = location;

			Texture2D sprite = null;
			Texture2D spriteB = null;

			Texture2D bump = null;
			Texture2D emit = null;
			Texture2D spec = null;

			int r = RANDOM.Next(3);

			switch (r)
			{
				case 0:
					sprite = SCREEN_MANAGER.BackdropArt[1][5];
					spriteB = SCREEN_MANAGER.ShipBots[58];

					bump = SCREEN_MANAGER.BackdropBump[1][5];
					emit = SCREEN_MANAGER.BackdropEmit[1][5];
					spec = SCREEN_MANAGER.BackdropSpec[1][5];
					break;
				case 1:
					sprite = SCREEN_MANAGER.BackdropArt[1][7];
					spriteB = SCREEN_MANAGER.ShipBots[60];

					bump = SCREEN_MANAGER.BackdropBump[1][7];
					emit = SCREEN_MANAGER.BackdropEmit[1][7];
					spec = SCREEN_MANAGER.BackdropSpec[1][7];
					break;
				case 2:
					sprite = SCREEN_MANAGER.BackdropArt[1][8];
					spriteB = SCREEN_MANAGER.ShipBots[61];

					bump = SCREEN_MANAGER.BackdropBump[1][8];
					emit = SCREEN_MANAGER.BackdropEmit[1][8];
					spec = SCREEN_MANAGER.BackdropSpec[1][8];
					break;
			}

			actor.width = sprite.Width;
			actor.height = sprite.Height;
			int size = actor.width * actor.height;
			actor.top = COLOR_ARRAY.getArray(size);
			sprite.GetData(actor.top);
			actor.bot = COLOR_ARRAY.getArray(size);
			spriteB.GetData(actor.bot);
			actor.bump = COLOR_ARRAY.getArray(size);
			bump.GetData(actor.bump);
			actor.emit = COLOR_ARRAY.getArray(size);
			emit.GetData(actor.emit);
			actor.spec = COLOR_ARRAY.getArray(size);
			spec.GetData(actor.spec);
			actor.collision = new bool[size];

			CosmMetaData md = new CosmMetaData();

			LOOTBAG.getLoot(RANDOM.Next(5) + 1, md, LOOTBAG.stationLoot);
			actor.data = md;

			if (pregenerationMode)
			{
				placeImmobileItem(actor.grid, actor.id);
				storeRecord(actor);
			}
			else
			{
				backupRecord(actor);

				Station station = actor.getStation();
				shipGeneration.Enqueue(station);
			}

			//process economic entries
			EconomyNode state = new EconomyNode(EconomicStationType.refinery);
			state.position = position;
			state.grid = location;
			state.id = actor.id;
			econGeneration.Enqueue(state);
		}
		/// <summary>
		/// Same steps as makeT1EconStation, with the economy type fixed to smelter.
		/// </summary>
		void makeSmelterStation(Vector2 position, Point location)
		{
			WorldActor actor = new WorldActor();
			actor.type = ActorType.station;

			actor.position = position;
			actor.rotation = RANDOM.randomRotation();
			actor.id = IDBAG.getUID();

			actor.faction = actor.id;

			actor.grid = location;

			Texture2D sprite = null;
			Texture2D spriteB = null;

			Texture2D bump = null;
			Texture2D emit = null;
			Texture2D spec = null;

			int r = RANDOM.Next(3);

			switch (r)
			{
				case 0:
					sprite = SCREEN_MANAGER.BackdropArt[1][5];
					spriteB = SCREEN_MANAGER.ShipBots[58];

					bump = SCREEN_MANAGER.BackdropBump[1][5];
					emit = SCREEN_MANAGER.BackdropEmit[1][5];
					spec = SCREEN_MANAGER.BackdropSpec[1][5];
					break;
				case 1:
					sprite = SCREEN_MANAGER.BackdropArt[1][7];
					spriteB = SCREEN_MANAGER.ShipBots[60];

					bump = SCREEN_MANAGER.BackdropBump[1][7];
					emit = SCREEN_MANAGER.BackdropEmit[1][7];
					spec = SCREEN_MANAGER.BackdropSpec[1][7];
					break;
				case 2:
					sprite = SCREEN_MANAGER.BackdropArt[1][8];
					spriteB = SCREEN_MANAGER.ShipBots[61];

					bump = SCREEN_MANAGER.BackdropBump[1][8];
					emit = SCREEN_MANAGER.BackdropEmit[1][8];
					spec = SCREEN_MANAGER.BackdropSpec[1][8];
					break;
			}

			actor.width = sprite.Width;
			actor.height = sprite.Height;
			int size = actor.width * actor.height;
			actor.top = COLOR_ARRAY.getArray(size);
			sprite.GetData(actor.top);
			actor.bot = COLOR_ARRAY.getArray(size);
			spriteB.GetData(actor.bot);
			actor.bump = COLOR_ARRAY.getArray(size);
			bump.GetData(actor.bump);
			actor.emit = COLOR_ARRAY.getArray(size);
			emit.GetData(actor.emit);
			actor.spec = COLOR_ARRAY.getArray(size);
			spec.GetData(actor.spec);
			actor.collision = new bool[size];

			CosmMetaData md = new CosmMetaData();

			LOOTBAG.getLoot(RANDOM.Next(5) + 1, md, LOOTBAG.stationLoot);
			actor.data = md;

			if (pregenerationMode)
			{
				placeImmobileItem(actor.grid, actor.id);
				storeRecord(actor);
			}
			else
			{
				backupRecord(actor);

				Station station = actor.getStation();
				shipGeneration.Enqueue(station);
			}

			//process economic entries
			EconomyNode state = new EconomyNode(EconomicStationType.smelter);
			state.position = position;
			state.grid = location;
			state.id = actor.id;
			econGeneration.Enqueue(state);
		}
		/// <summary>
		/// Same steps as makeT1EconStation, with the economy type fixed to alloy_smelter.
		/// </summary>
		void makeAlloySmelterStation(Vector2 position, Point location)
		{
			WorldActor actor = new WorldActor();
			actor.type = ActorType.station;

			actor.position = position;
			actor.rotation = RANDOM.randomRotation();
			actor.id = IDBAG.getUID();

			actor.faction = actor.id;

			actor.grid = location;

			Texture2D sprite = null;
			Texture2D spriteB = null;

			Texture2D bump = null;
			Texture2D emit = null;
			Texture2D spec = null;

			int r = RANDOM.Next(3);

			switch (r)
			{
				case 0:
					sprite = SCREEN_MANAGER.BackdropArt[1][5];
					spriteB = SCREEN_MANAGER.ShipBots[58];

					bump = SCREEN_MANAGER.BackdropBump[1][5];
					emit = SCREEN_MANAGER.BackdropEmit[1][5];
					spec = SCREEN_MANAGER.BackdropSpec[1][5];
					break;
				case 1:
					sprite = SCREEN_MANAGER.BackdropArt[1][7];
					spriteB = SCREEN_MANAGER.ShipBots[60];

					bump = SCREEN_MANAGER.BackdropBump[1][7];
					emit = SCREEN_MANAGER.BackdropEmit[1][7];
					spec = SCREEN_MANAGER.BackdropSpec[1][7];
					break;
				case 2:
					sprite = SCREEN_MANAGER.BackdropArt[1][8];
					spriteB = SCREEN_MANAGER.ShipBots[61];

					bump = SCREEN_MANAGER.BackdropBump[1][8];
					emit = SCREEN_MANAGER.BackdropEmit[1][8];
					spec = SCREEN_MANAGER.BackdropSpec[1][8];
					break;
			}

			actor.width = sprite.Width;
			actor.height = sprite.Height;
			int size = actor.width * actor.height;
			actor.top = COLOR_ARRAY.getArray(size);
			sprite.GetData(actor.top);
			actor.bot = COLOR_ARRAY.getArray(size);
			spriteB.GetData(actor.bot);
			actor.bump = COLOR_ARRAY.getArray(size);
			bump.GetData(actor.bump);
			actor.emit = COLOR_ARRAY.getArray(size);
			emit.GetData(actor.emit);
			actor.spec = COLOR_ARRAY.getArray(size);
			spec.GetData(actor.spec);
			actor.collision = new bool[size];

			CosmMetaData md = new CosmMetaData();

			LOOTBAG.getLoot(RANDOM.Next(5) + 1, md, LOOTBAG.stationLoot);
			actor.data = md;

			if (pregenerationMode)
			{
				placeImmobileItem(actor.grid, actor.id);
				storeRecord(actor);
			}
			else
			{
				backupRecord(actor);

				Station station = actor.getStation();
				shipGeneration.Enqueue(station);
			}

			//process economic entries
			EconomyNode state = new EconomyNode(EconomicStationType.alloy_smelter);
			state.position = position;
			state.grid = location;
			state.id = actor.id;
			econGeneration.Enqueue(state);
		}
		/// <summary>
		/// Same steps as makeT1EconStation, with the economy type fixed to independent_trade.
		/// </summary>
		void makeTradeStation(Vector2 position, Point location)
		{
			WorldActor actor = new WorldActor();
			actor.type = ActorType.station;

			actor.position = position;
			actor.rotation = RANDOM.randomRotation();
			actor.id = IDBAG.getUID();

			actor.faction = actor.id;

			actor.grid = location;

			Texture2D sprite = null;
			Texture2D spriteB = null;

			Texture2D bump = null;
			Texture2D emit = null;
			Texture2D spec = null;

			int r = RANDOM.Next(3);

			switch (r)
			{
				case 0:
					sprite = SCREEN_MANAGER.BackdropArt[1][5];
					spriteB = SCREEN_MANAGER.ShipBots[58];

					bump = SCREEN_MANAGER.BackdropBump[1][5];
					emit = SCREEN_MANAGER.BackdropEmit[1][5];
					spec = SCREEN_MANAGER.BackdropSpec[1][5];
					break;
				case 1:
					sprite = SCREEN_MANAGER.BackdropArt[1][7];
					spriteB = SCREEN_MANAGER.ShipBots[60];

					bump = SCREEN_MANAGER.BackdropBump[1][7];
					emit = SCREEN_MANAGER.BackdropEmit[1][7];
					spec = SCREEN_MANAGER.BackdropSpec[1][7];
					break;
				case 2:
					sprite = SCREEN_MANAGER.BackdropArt[1][8];
					spriteB = SCREEN_MANAGER.ShipBots[61];

					bump = SCREEN_MANAGER.BackdropBump[1][8];
					emit = SCREEN_MANAGER.BackdropEmit[1][8];
					spec = SCREEN_MANAGER.BackdropSpec[1][8];
					break;
			}

			actor.width = sprite.Width;
			actor.height = sprite.Height;
			int size = actor.width * actor.height;
			actor.top = COLOR_ARRAY.getArray(size);
			sprite.GetData(actor.top);
			actor.bot = COLOR_ARRAY.getArray(size);
			spriteB.GetData(actor.bot);
			actor.bump = COLOR_ARRAY.getArray(size);
			bump.GetData(actor.bump);
			actor.emit = COLOR_ARRAY.getArray(size);
			emit.GetData(actor.emit);
			actor.spec = COLOR_ARRAY.getArray(size);
			spec.GetData(actor.spec);
			actor.collision = new bool[size];

			CosmMetaData md = new CosmMetaData();

			LOOTBAG.getLoot(RANDOM.Next(5) + 1, md, LOOTBAG.stationLoot);
			actor.data = md;

			if (pregenerationMode)
			{
				placeImmobileItem(actor.grid, actor.id);
				storeRecord(actor);
			}
			else
			{
				backupRecord(actor);

				Station station = actor.getStation();
				shipGeneration.Enqueue(station);
			}

			//process economic entries
			EconomyNode state = new EconomyNode(EconomicStationType.independent_trade);
			state.position = position;
			state.grid = location;
			state.id = actor.id;
			econGeneration.Enqueue(state);
		}

		/// <summary>
		/// Tier 1 material material processor
		/// </summary>
		/// <param name="position"></param>
		/// <param name="location"></param>
		void makeT1Mine(Vector2 position, EconomicStationType type, Point location)
		{
			// Same steps as makeT1EconStation, choosing among three mine art sets.
			WorldActor actor = new WorldActor();
			actor.type = ActorType.station;

			actor.position = position;
			actor.rotation = RANDOM.randomRotation();
			actor.id = IDBAG.getUID();

			actor.faction = actor.id;

			actor.grid = location;
			
			Texture2D sprite = null;
			Texture2D spriteB = null;

			Texture2D bump = null;
			Texture2D emit = null;
			Texture2D spec = null;

			int r = RANDOM.Next(3);

			switch (r)
			{
				case 0:
					sprite = SCREEN_MANAGER.BackdropArt[1][2];
					spriteB = SCREEN_MANAGER.ShipBots[51];

					bump = SCREEN_MANAGER.BackdropBump[1][2];
					emit = SCREEN_MANAGER.BackdropEmit[1][2];
					spec = SCREEN_MANAGER.BackdropSpec[1][2];
					break;
				case 1:
					sprite = SCREEN_MANAGER.BackdropArt[1][3];
					spriteB = SCREEN_MANAGER.ShipBots[52];

					bump = SCREEN_MANAGER.BackdropBump[1][3];
					emit = SCREEN_MANAGER.BackdropEmit[1][3];
					spec = SCREEN_MANAGER.BackdropSpec[1][3];
					break;
				case 2:
					sprite = SCREEN_MANAGER.BackdropArt[1][4];
					spriteB = SCREEN_MANAGER.ShipBots[53];

					bump = SCREEN_MANAGER.BackdropBump[1][4];
					emit = SCREEN_MANAGER.BackdropEmit[1][4];
					spec = SCREEN_MANAGER.BackdropSpec[1][4];
					break;
			}

			actor.width = sprite.Width;
			actor.height = sprite.Height;
			int size = actor.width * actor.height;
			actor.top = COLOR_ARRAY.getArray(size);
			sprite.GetData(actor.top);
			actor.bot = COLOR_ARRAY.getArray(size);
			spriteB.GetData(actor.bot);
			actor.bump = COLOR_ARRAY.getArray(size);
			bump.GetData(actor.bump);
			actor.emit = COLOR_ARRAY.getArray(size);
			emit.GetData(actor.emit);
			actor.spec = COLOR_ARRAY.getArray(size);
			spec.GetData(actor.spec);
			actor.collision = new bool[size];

			CosmMetaData md = new CosmMetaData();

			LOOTBAG.getLoot(RANDOM.Next(5) + 1, md, LOOTBAG.stationLoot);
			actor.data = md;

			if (pregenerationMode)
			{
				placeImmobileItem(actor.grid, actor.id);
				storeRecord(actor);
			}
			else
			{
				backupRecord(actor);

				Station station = actor.getStation();
				shipGeneration.Enqueue(station);
			}

			//process economic entries
			EconomyNode state = new EconomyNode(type);
			state.position = position;
			state.grid = location;
			state.id = actor.id;
			econGeneration.Enqueue(state);
		}
		/// <summary>
		/// Same steps as makeT1EconStation, choosing between two farm art sets, with the type fixed
		/// to farm.
		/// </summary>
		void makeFarmStation(Vector2 position, Point location)
		{
			WorldActor actor = new WorldActor();
			actor.type = ActorType.station;

			actor.position = position;
			actor.rotation = RANDOM.randomRotation();
			actor.id = IDBAG.getUID();

			actor.faction = actor.id;

			actor.grid = location;

			Texture2D sprite = null;
			Texture2D spriteB = null;

			Texture2D bump = null;
			Texture2D emit = null;
			Texture2D spec = null;

			int r = RANDOM.Next(2);

			switch (r)
			{
				case 0:
					sprite = SCREEN_MANAGER.BackdropArt[1][9];
					spriteB = SCREEN_MANAGER.ShipBots[64];

					bump = SCREEN_MANAGER.BackdropBump[1][9];
					emit = SCREEN_MANAGER.BackdropEmit[1][9];
					spec = SCREEN_MANAGER.BackdropSpec[1][9];
					break;
				case 1:
					sprite = SCREEN_MANAGER.BackdropArt[1][10];
					spriteB = SCREEN_MANAGER.ShipBots[65];

					bump = SCREEN_MANAGER.BackdropBump[1][10];
					emit = SCREEN_MANAGER.BackdropEmit[1][10];
					spec = SCREEN_MANAGER.BackdropSpec[1][10];
					break;
			}

			actor.width = sprite.Width;
			actor.height = sprite.Height;
			int size = actor.width * actor.height;
			actor.top = COLOR_ARRAY.getArray(size);
			sprite.GetData(actor.top);
			actor.bot = COLOR_ARRAY.getArray(size);
			spriteB.GetData(actor.bot);
			actor.bump = COLOR_ARRAY.getArray(size);
			bump.GetData(actor.bump);
			actor.emit = COLOR_ARRAY.getArray(size);
			emit.GetData(actor.emit);
			actor.spec = COLOR_ARRAY.getArray(size);
			spec.GetData(actor.spec);
			actor.collision = new bool[size];

			CosmMetaData md = new CosmMetaData();

			LOOTBAG.getLoot(RANDOM.Next(5) + 1, md, LOOTBAG.stationLoot);
			actor.data = md;

			if (pregenerationMode)
			{
				placeImmobileItem(actor.grid, actor.id);
				storeRecord(actor);
			}
			else
			{
				backupRecord(actor);

				Station station = actor.getStation();
				shipGeneration.Enqueue(station);
			}

			//process economic entries
			EconomyNode state = new EconomyNode(EconomicStationType.farm);
			state.position = position;
			state.grid = location;
			state.id = actor.id;
			econGeneration.Enqueue(state);
		}

		/// <summary>
		/// Captures the targeted ship and queues it for storage.
		/// </summary>
		/// <param name="ship">Ship.</param>
		public void getPuppet(Ship ship)
		{
			// Saved on the database thread; a ship that still owns a cosm waits for its teardown
			// first.
			actordeposits.Enqueue(ship);
		}

		/// <summary>
		/// Returns a Puppet only for ships and null for stations and ore, but the actor itself is
		/// queued for processSpawn either way.
		/// </summary>
		public Puppet spawnActor(WorldActor ship)
		{
			Puppet p = null;
			if (ship.type == ActorType.ship)
			{
				p = new Puppet(ship.grid);
				p.id = ship.id;
				p.position = ship.position;
				p.faction = ship.faction;
				p.dominantTeam = ship.dominantTeam;
				p.fadeOutTimer = ship.fadeOutTimer;
				p.velocity = ship.velocity;
				p.speed = ship.speed;
				p.rotation = ship.rotation;
				p.data = ship.data;
				p.dockingActive = ship.dockingActive;
				p.crewOutfitQuality = ship.crewOutfitQuality;

				// Missing data or storage is built here, so a returned puppet always carries
				// storage.
				if (p.data == null)
				{
					p.data = new CosmMetaData();
				}

				if (p.data.storage == null)
				{
					p.data.buildStorage(ship);
				}
			}
			spawns.Enqueue(ship);
			return p;
		}

		private void processSpawn(WorldActor ship)
		{
			if (pregenerationMode)
			{
				// In pregeneration every actor is stored, and non-ships are also filed in
				// population for later grid lookups.
				if (ship.type != ActorType.ship)
				{
					placeImmobileItem(ship.grid, ship.id);
				}
				storeRecord(ship);
			}
			else
			{
				// Outside pregeneration, stations and ore rocks are built at once and not stored,
				// while ships are stored for getActor or getActors to pull later.
				if (ship.type != ActorType.ship)
				{
					if (ship.type == ActorType.station)
					{
						Station station = ship.getStation();
						station.position = ship.position;
						station.grid = ship.grid;
						shipGeneration.Enqueue(station);
					}

					if (ship.type == ActorType.ore)
					{
						OreRock rock = ship.getOre();
						rock.position = ship.position;
						rock.grid = ship.grid;
						shipGeneration.Enqueue(rock);
					}
				}
				else
				{
					storeRecord(ship);
				}
			}
		}

		/// <summary>
		/// Queries a ship in the database for synchronization purposes. A ship cannot be synchronized unless it already exists in the database.
		/// </summary>
		/// <param name="puppet">Puppet.</param>
		public void queryActor(Puppet puppet)
		{
			// Answered by getActor, which pulls the stored record, builds it and queues its rows
			// for deletion.
			singleActorQueries.Enqueue(puppet);
		}

		/// <summary>
		/// Queries a batch of ships in the database for synchronization purposes. All ships must occupy the same grid square.
		/// </summary>
		/// <param name="puppets">Puppets.</param>
		public void queryActors(List<Puppet> puppets)
		{
			// Answered by getActors, which handles the list in one pass.
			actorQueries.Enqueue(puppets);
		}

		/// <summary>
		/// Writes or updates all Puppets in the list.
		/// </summary>
		/// <param name="puppets">Puppets.</param>
		private void savePuppetList(List<Puppet> puppets)
		{
			//write the puppets to a stream
			byte[] puppetData = null;

			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream))
			{
				// All puppets go into one row with version 1 that replaces the previous list, so
				// each call must carry the full list.
				writer.Write(puppets.Count);
				foreach (Puppet p in puppets)
				{
					p.writeData(writer);
				}
				puppetData = stream.ToArray();
			}

			//print out a number just in case an idiot comes along with a bad save file
			if (finalSavePuppets == null)
				savesCompleted.Enqueue(puppets.Count);

			// The fixed version key keeps exactly one puppet row.
			var cmd = new SQLiteCommand("insert or replace into puppets (version, items) values (1, @items)", dBCon);
			cmd.Parameters.Add("@items", DbType.Binary, puppetData.Length).Value = puppetData;
			cmd.ExecuteNonQuery();
		}

		private void extractPuppets()
		{
			//helps conserve all cosm chances...

			List<Puppet> inp = new List<Puppet>();

			var cmd = new SQLiteCommand("select * from puppets where version = 1", dBCon);
			var dbReader = cmd.ExecuteReader();
			// Only the version 1 row is read; with none, no puppets are restored.
			if (dbReader.Read())
			{
				using (var stream = new MemoryStream((byte[])dbReader["items"]))
				using (var reader = new BinaryReader(stream))
				{
					var count = reader.ReadInt32();

					for (int i = 0; i < count; i++)
						inp.Add(new Puppet(reader));
				}
			}

			foreach (Puppet p in inp)
			{
				// Each puppet's region is ensured before the puppet is sent. queryRegion returns
				// at once for a region that already exists.
				Point grid = p.grid;
				queryRegion(grid);

				// Outside shutdown, puppets go to the game; during shutdown they are added to the
				// final save list.
				if (finalSavePuppets != null)
				{
					finalSavePuppets.Add(p);
				}
				else
				{
					puppetGeneration.Enqueue(p);
				}
			}
		}

		/// <summary>
		/// Extracts any serialized Factions in the database.
		/// </summary>
		private void extractFactions()
		{
			//query the main database
			var cmd = new SQLiteCommand("select * from factions", dBCon);
			// Every faction row is queued, in the order the reader returns them.
			var dbReader = cmd.ExecuteReader();
			while (dbReader.Read())
			{
				byte[] data = (byte[])dbReader["data"];
				factionsLoaded.Enqueue(data);
			}
		}

		private void extractGauntlet()
		{
			//query the main database
			var cmd = new SQLiteCommand("select data from gauntlet where name = @name", dBCon);
			cmd.Parameters.Add("@name", DbType.String).Value = name;
			var dbReader = cmd.ExecuteReader();
			if (dbReader.Read())
			{
				byte[] data = (byte[])dbReader["data"];
				gauntletLoaded.Enqueue(data);
			}
			else
			{
				// Null is queued when no row exists, so the game always receives exactly one
				// gauntlet answer.
				gauntletLoaded.Enqueue(null);
			}
		}

		private void extractOre()
		{
			//query the main database
			var cmd = new SQLiteCommand("select data from ore where name = @name", dBCon);
			cmd.Parameters.Add("@name", DbType.String).Value = name;
			var dbReader = cmd.ExecuteReader();
			// Nothing is queued when no ore row exists.
			if (dbReader.Read())
			{
				byte[] data = (byte[])dbReader["data"];
				oreLoaded.Enqueue(data);
			}
		}

		private void extractEconomy()
		{
			//query the main database
			var cmd = new SQLiteCommand("select data from economy where name = @name", dBCon);
			cmd.Parameters.Add("@name", DbType.String).Value = name;
			var dbReader = cmd.ExecuteReader();
			// Nothing is queued when no economy row exists.
			if (dbReader.Read())
			{
				byte[] data = (byte[])dbReader["data"];
				economyLoaded.Enqueue(data);
			}
		}

		private void getActor(Puppet p)
		{
			//first process any other queued up spawns so we can access any new entries
			WorldActor nactor;
			// Draining spawns first makes sure a ship spawned this cycle already has a ships
			// record to pull.
			while (spawns.TryDequeue(out nactor))
			{
				processSpawn(nactor);
			}

			//acquire the actor from the table and enqueue a load request
			WorldActor actor = pullRecord(p.id);
			if (actor != null)
			{
				actor.grid = p.grid;
				actor.position = p.position;
				// Backed up with the record's stored state but the puppet's grid and position,
				// before the puppet's remaining fields overwrite it.
				backupRecord(actor);
				actor.faction = p.faction;
				actor.dominantTeam = p.dominantTeam;
				actor.fadeOutTimer = p.fadeOutTimer;
				actor.velocity = p.velocity;
				actor.speed = p.speed;
				actor.rotation = p.rotation;
				actor.data = p.data;
				actor.dockingActive = p.dockingActive;
				actor.crewOutfitQuality = p.crewOutfitQuality;

				if (actor.type == ActorType.ship)
				{
					Ship ship = actor.getShip((byte)0);
					shipGeneration.Enqueue(ship);
				}

				if (actor.type == ActorType.station)
				{
					Station ship = actor.getStation();
					shipGeneration.Enqueue(ship);
				}

				if (actor.type == ActorType.ore)
				{
					OreRock rock = actor.getOre();
					shipGeneration.Enqueue(rock);
				}
			}

			//flag it for removal
			deleteRecord(p.id);
		}

		private void getActors(List<Puppet> puppets)
		{
			//first process any other queued up spawns so we can access any new entries
			WorldActor nactor;
			while (spawns.TryDequeue(out nactor))
			{
				processSpawn(nactor);
			}

			//save all ships that are in the population
			foreach (Puppet p in puppets)
			{
				//acquire the actor from the table and enqueue a load request
				WorldActor actor = pullRecord(p.id);
				// Unlike getActor, no backup is written here, and position and grid go onto the
				// built object rather than the record.
				if (actor != null)
				{
					actor.faction = p.faction;
					actor.dominantTeam = p.dominantTeam;
					actor.fadeOutTimer = p.fadeOutTimer;
					actor.velocity = p.velocity;
					actor.speed = p.speed;
					actor.rotation = p.rotation;
					actor.data = p.data;
					actor.dockingActive = p.dockingActive;
					actor.crewOutfitQuality = p.crewOutfitQuality;

					if (actor.type == ActorType.ship)
					{
						Ship ship = actor.getShip((byte)0);
						ship.position = p.position;
						ship.grid = p.grid;
						shipGeneration.Enqueue(ship);
					}

					if (actor.type == ActorType.station)
					{
						Station station = actor.getStation();
						station.position = p.position;
						station.grid = p.grid;
						shipGeneration.Enqueue(station);
					}

					if (actor.type == ActorType.ore)
					{
						OreRock rock = actor.getOre();
						rock.position = p.position;
						rock.grid = p.grid;
						shipGeneration.Enqueue(rock);
					}
				}

				//flag it for removal
				deleteRecord(p.id);
			}
		}

		private void processDeleteRecord(ulong id)
		{
			// Removes both the actor record and its population row.
			deleteActorRecord(id);
			deleteTerrainRecord(id);
		}

		private void deleteActorRecord(ulong id)
		{
			//deletes the unit
			var cmd = new SQLiteCommand("delete from ships where id = @id", dBCon);
			cmd.Parameters.Add("@id", DbType.UInt64).Value = id;
			cmd.ExecuteNonQuery();
		}

		private void deleteTerrainRecord(ulong id)
		{
			//updates the sector
			var cmd = new SQLiteCommand("delete from population where id = @id", dBCon);
			cmd.Parameters.Add("@id", DbType.UInt64).Value = id;
			cmd.ExecuteNonQuery();
		}

		private List<ulong> sectorItems(Point p)
		{
			List<ulong> actors = new List<ulong>();

			var cmd = new SQLiteCommand("select id from population where gridx = @gridx and gridy = @gridy", dBCon);
			cmd.Parameters.Add("@gridx", DbType.Int32).Value = p.X;
			cmd.Parameters.Add("@gridy", DbType.Int32).Value = p.Y;
			var dbReader = cmd.ExecuteReader();
			while (dbReader.Read())
			{
				// SQLite hands back the integer as a long, so it is unboxed as long and then
				// reinterpreted as ulong.
				actors.Add((ulong)(long)dbReader["id"]);
			}

			return actors;
		}

		private void placeImmobileItem(Point p, ulong id)
		{
			// An id already present is moved to this grid cell rather than duplicated.
			var cmd = new SQLiteCommand("insert or replace into population (gridx, gridy, id) values (@gridx, @gridy, @id)", dBCon);
			cmd.Parameters.Add("@gridx", DbType.Int32).Value = p.X;
			cmd.Parameters.Add("@gridy", DbType.Int32).Value = p.Y;
			cmd.Parameters.Add("@id", DbType.UInt64).Value = id;
			cmd.ExecuteNonQuery();
		}

		private void processDeposit(Ship s)
		{
			WorldActor act;

			//cast the ship into a worldactor
			if (s.GetType() == typeof(Station))
			{
				// The conversion is chosen by exact runtime type; anything that is neither Station
				// nor OreRock is converted as a plain Ship.
				act = new WorldActor(s as Station);
			}
			else if (s.GetType() == typeof(OreRock))
			{
				act = new WorldActor(s as OreRock);
			}
			else
			{
				act = new WorldActor(s);
			}

			//mark the ship as eligible for memory disposal
			s.spaceJunk = true;

			// Ships become puppets again, while stations and ore rocks are filed in population for
			// their grid.
			if (act.type == ActorType.ship)
			{
				//if the ship is not in the poppet pipeline, save it to the database

				Puppet p = new Puppet(act.grid);
				p.id = act.id;
				p.position = act.position;
				p.faction = act.faction;
				p.dominantTeam = act.dominantTeam;
				p.fadeOutTimer = act.fadeOutTimer;
				p.velocity = act.velocity;
				p.speed = act.speed;
				p.rotation = act.rotation;
				p.data = act.data;
				p.dockingActive = act.dockingActive;
				p.crewOutfitQuality = act.crewOutfitQuality;

				// The puppet's data was copied before this null check, so it picks up a newly made
				// object only through the reassignment below.
				if (act.data == null)
				{
					act.data = new CosmMetaData();
				}

				if (act.data.storage == null)
					act.data.buildStorage(act);
				p.data = act.data;

				// During shutdown the puppet joins the final save list instead of going back to
				// the game.
				if (finalSavePuppets != null)
				{
					finalSavePuppets.Add(p);
				}
				else
				{
					puppetGeneration.Enqueue(p);
				}
			}
			else
			{
				// Immobile actors are found again through population when their grid is next
				// looked up.
				placeImmobileItem(act.grid, act.id);
			}

			//store the record
			storeRecord(act);
		}

		private List<WorldActor> backedUpItems(Point grid)
		{
			// Every backup filed under the grid, skipping rows with empty blobs.
			List<WorldActor> uwu = new List<WorldActor>();

			byte[] recordData = null;

			var cmd = new SQLiteCommand("select * from backups where gridx = @gridx and gridy = @gridy", dBCon);
			cmd.Parameters.Add("@gridx", DbType.Int32).Value = grid.X;
			cmd.Parameters.Add("@gridy", DbType.Int32).Value = grid.Y;
			var dbReader = cmd.ExecuteReader();
			while (dbReader.Read())
			{
				recordData = (byte[])dbReader["data"];
				if (recordData != null && recordData.Length > 0)
					using (var stream = new MemoryStream(recordData))
					using (var reader = new BinaryReader(stream))
					{
						WorldActor act = new WorldActor(reader);
						uwu.Add(act);
					}
			}

			return uwu;
		}

		private void deleteBackups(Point grid)
		{
			// Completes the terrain half of the checkout; if the icons are already back, the grid
			// is released and re-queued if it was asked for meanwhile.
			if (checkedOut.ContainsKey(grid))
			{
				var check = checkedOut[grid];
				check.terrainReturned = true;
				if (check.iconsReturned)
				{
					checkedOut.Remove(grid);
					if (check.requested)
					{
						terrainQueries.Enqueue(grid);
					}
				}
				else
				{
					checkedOut[grid] = check;
				}
			}

			// Backups for the grid are cleared once its terrain comes back, whether or not it was
			// checked out.
			var cmd = new SQLiteCommand("delete from backups where gridx = @gridx and gridy = @gridy", dBCon);
			cmd.Parameters.Add("@gridx", DbType.Int32).Value = grid.X;
			cmd.Parameters.Add("@gridy", DbType.Int32).Value = grid.Y;
			cmd.ExecuteNonQuery();
		}

		private void backupRecord(WorldActor ship)
		{
			//gather up byte data in serial
			byte[] recordData = null;

			// Keyed by id, so a later backup of the same actor replaces the earlier one and moves
			// it to its new grid; any failure is swallowed.
			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream))
				try
				{
					ship.writeData(writer);
					recordData = stream.ToArray();
					var cmd = new SQLiteCommand("insert or replace into backups (id, gridx, gridy, data) values (@id, @gridx, @gridy, @data)", dBCon);
					cmd.Parameters.Add("@id", DbType.UInt64).Value = ship.id;
					cmd.Parameters.Add("@gridx", DbType.Int32).Value = ship.grid.X;
					cmd.Parameters.Add("@gridy", DbType.Int32).Value = ship.grid.Y;
					cmd.Parameters.Add("@data", DbType.Binary, recordData.Length).Value = recordData;
					cmd.ExecuteNonQuery();
				}
				catch
				{
				}
		}

		/// <summary>
		/// Stores a record of a WorldActor in the database for later retrieval.
		/// </summary>
		/// <param name="ship">Ship.</param>
		private void storeRecord(WorldActor ship)
		{
			//gather up byte data in serial
			byte[] recordData = null;

			// Stamped with the current age, which pullRecord compares against; any failure is
			// swallowed.
			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream))
				try
				{
					ship.writeData(writer);
					recordData = stream.ToArray();
					var cmd = new SQLiteCommand("insert or replace into ships (id, age, ship) values (@id, @age, @ship)", dBCon);
					cmd.Parameters.Add("@id", DbType.UInt64).Value = ship.id;
					cmd.Parameters.Add("@age", DbType.Int64).Value = age;
					cmd.Parameters.Add("@ship", DbType.Binary, recordData.Length).Value = recordData;
					cmd.ExecuteNonQuery();
				}
				catch
				{

				}

		}

		/// <summary>
		/// Gets a record of a worldactor via its id.
		/// </summary>
		/// <returns>The record.</returns>
		/// <param name="id">Identifier.</param>
		private WorldActor pullRecord(ulong id)
		{
			byte[] ships = null;

			var cmd = new SQLiteCommand("select * from ships where id = @id", dBCon);
			cmd.Parameters.Add("@id", DbType.UInt64).Value = id;
			var dbReader = cmd.ExecuteReader();
			// Defaults to the current age, so a missing row leads to no tick change.
			long savedAge = age;
			if (dbReader.Read())
			{
				ships = (byte[])dbReader["ship"];
				savedAge = (long)dbReader["age"];
			}

			if (ships != null && ships.Length > 0)
				using (var stream = new MemoryStream(ships))
				using (var reader = new BinaryReader(stream))
				{
					WorldActor m = new WorldActor(reader);

					// A record stored at age 100 and pulled at 130 gains 30 ticks; records without
					// data are left alone.
					long diff = age - savedAge;
					if (diff > 0 && m.data != null)
					{
						m.data.ticks += diff;
					}

					// The stored row is not removed here; callers queue deleteRecord when they
					// need that.
					return m;
				}
			else
				return null;
		}
	}
}
