/*
 * Runs the single-player world on top of a background WorldDatabase. Sectors near the player are
 * live BattleSessionSP instances, and everything farther away is kept as lightweight Puppet
 * records that are stepped a few at a time across grid cells 200000 units wide. Data moves through
 * the database's concurrent queues: each update first drains loaded or generated results in
 * processIncomingData, then advances factions, puppets, economy and flotillas, and saves are
 * pushed back as queue entries. Puppets that enter a loaded grid are handed to the database to
 * become ships, and sessions the player leaves are stored with their ships turned back into
 * puppets. The savingItems counter holds puppet and faction stepping while queued saves are still
 * pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Collections.Concurrent;
using System.Data.SQLite;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;
using Lidgren.Network;
using System.IO.Compression;

namespace CoOpSpRpG
{
    public class WorldRev3 : World
    {
        /// <summary>
        /// Background store that loads and saves go through; members of this class mostly talk to
        /// it by enqueuing requests and draining its result queues.
        /// </summary>
        public WorldDatabase database;
        /// <summary>
        /// Off-screen puppets by id. It is kept in step with puppetUpdateList by addPuppet,
        /// removePuppet, returnShip and the session loaders, which change both together.
        /// </summary>
        public Dictionary<ulong, Puppet> puppets = new Dictionary<ulong, Puppet>(); //puppet index
        /// <summary>
        /// Puppets grouped by grid cell. Empty lists are removed, so a key is present only while at
        /// least one puppet is recorded in that cell.
        /// </summary>
        public Dictionary<Point, List<Puppet>> puppetGrids = new Dictionary<Point, List<Puppet>>(); //puppet site list
        /// <summary>
        /// Ordered list that stepOneActor walks round-robin through actorIndex, handling a few
        /// entries per frame.
        /// </summary>
        public List<Puppet> puppetUpdateList = new List<Puppet>(); //puppet process list
        /// <summary>
        /// Live sectors: the player's own and any neighbours opened by loadAroundPlayer. update
        /// stores and drops those more than one cell away from the player.
        /// </summary>
        public List<BattleSessionSP> openSessions = new List<BattleSessionSP>();
        /// <summary>
        /// Map icons per grid cell. Database results are appended to existing lists, and gauntlet
        /// dungeon cells get the gauntlet's world icon.
        /// </summary>
        public Dictionary<Point, List<POEIcon>> icons = new Dictionary<Point, List<POEIcon>>();
        /// <summary>
        /// Backdrop regions keyed by the point GridRegion.getRegionPoint returns, filled from
        /// database.regionsGenerated by pullRegionsGeneratedAsync.
        /// </summary>
        public Dictionary<Point, GridRegion> regions = new Dictionary<Point, GridRegion>();
        /// <summary>
        /// Number of queued saves not yet confirmed. Every save helper adds to it, and
        /// processIncomingData subtracts the counts from database.savesCompleted; while it is
        /// nonzero, update skips faction updates and puppet stepping.
        /// </summary>
        private int savingItems = 0;
        public OreTracker oreTracker;

        /// <summary>
        /// Ids of roaming flotillas that a faction controller reported spawning. update compares
        /// the count with flotillaCountPreference, and ids are removed when their ship is returned
        /// or lost.
        /// </summary>
        private List<ulong> flotillas = new List<ulong>();
        /// <summary>
        /// Per-file counts that the flotilla pickers read to prefer files with no entry or with the
        /// lowest count.
        /// </summary>
        private Dictionary<string, int> flotillaSpawns = new Dictionary<string, int>();
        /// <summary>
        /// Target number of roaming flotillas. checkFlotillas sets it to twice the number of free
        /// flotilla files, capped at 24, or to 0 when no files are found.
        /// </summary>
        public int flotillaCountPreference = 24;
        /// <summary>
        /// Paths of fixed-location flotilla files already spawned, so checkFlotillas spawns each of
        /// them at most once.
        /// </summary>
        private List<string> spawnedSpecialFlotillas = new List<string>();
        /// <summary>
        /// Stays null until checkFlotillas runs; update uses null as the signal to run that scan.
        /// </summary>
        private List<string> freeFlotillaFiles;
        /// <summary>
        /// Index in puppetUpdateList of the next puppet stepOneActor examines; it wraps to 0 once
        /// it reaches the end.
        /// </summary>
        private int actorIndex = 0;
        /// <summary>
        /// Time gathered since the round-robin last restarted. At each restart it becomes
        /// passTimer, so every puppet in a pass is moved by about the time a full pass took rather
        /// than by one frame.
        /// </summary>
        private float timerCollector = 0;
        private float passTimer = 0;
        /// <summary>
        /// Seconds of unpaused play since the last puppet or faction save; saveAllPuppets and
        /// saveAllFactions reset it to 0.
        /// </summary>
        private float saveTimer = 0;
        /// <summary>
        /// True while an existing world is loading. update then only drains data and waits until
        /// every piece needed to start has arrived.
        /// </summary>
        public bool startingUp = false;
        /// <summary>
        /// Set once the first spawn has been requested; startup ends when PLAYER.currentSession
        /// becomes non-null.
        /// </summary>
        public bool waitingOnFirstSpawn = false;

        /// <summary>
        /// Shots queued for the player's sector; update takes at most one per frame.
        /// </summary>
        private ConcurrentQueue<Missile> spores = new ConcurrentQueue<Missile>();

        //WEATHER SYSTEMS
        private List<BiomeSpore> landingSpores = new List<BiomeSpore>();
        private float biomeTickTimer = 25f;

        //basic initialize
        public WorldRev3(string path, bool loadStuff)
        {
            // When loadStuff is true, gauntlet and oreTracker are created later from database data
            // in processIncomingData. A new world gets fresh ones here, which generate needs
            // because it reads the gauntlet's map colours.
            database = new WorldDatabase(path, loadStuff);
            startingUp = loadStuff;
            if (!loadStuff)
            {
                gauntlet = new PlanetGauntlet();
                oreTracker = new OreTracker();
            }
        }

        //First time generation
        public void generate(Point startSpot, ConcurrentQueue<GridRegion> drawnOut, ConcurrentQueue<GridRegion> drawnIn, ConcurrentQueue<String> messages)
        {
            // Produces a seed uniformly in [-1000, 1000) and hands it to the overload below.
            float myseed = -1000 + (float)(RANDOM.NextDouble() * 2000.0);
            generate(startSpot, myseed, drawnOut, drawnIn, messages);
        }

        /// <summary>
        /// Pre-generates a new world in two blocking phases. First it reads map images, queues
        /// terrain for each preloaded cell, and loops until every queued cell has come back and
        /// been given faction objects. Then it sends a sync token and keeps draining results until
        /// the database returns it.
        /// </summary>
        public void generate(Point startSpot, float generationSeed, ConcurrentQueue<GridRegion> drawnOut, ConcurrentQueue<GridRegion> drawnIn, ConcurrentQueue<String> messages)
        {
            seed = generationSeed;
            // The flag stays set for the whole method and is cleared only after the final sync has
            // completed.
            database.pregenerationMode = true;
            int currentSectors = 0;
            if (BACKDROP.mapDataFiles != null && BACKDROP.mapDataFiles.Count > 0)
            {
                // Each map image is named by its grid offset. The name without extension is split
                // on '_', and the first two parts are parsed as the X and Y of the image's
                // top-left pixel.
                String[] files = BACKDROP.mapDataFiles.ToArray();
                for (int i = 0; i < files.Length; i++)
                {
                    if (File.Exists(files[i]))
                    {
                        String[] parts = Path.GetFileNameWithoutExtension(files[i]).Split('_');
                        Point fileLocation = new Point(int.Parse(parts[0]), int.Parse(parts[1]));
                        using (FileStream str = new FileStream(files[i], FileMode.Open, FileAccess.Read))
                        {
                            System.Windows.Media.Imaging.PngBitmapDecoder decoder = new System.Windows.Media.Imaging.PngBitmapDecoder(str, System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat, System.Windows.Media.Imaging.BitmapCacheOption.Default);
                            System.Windows.Media.Imaging.BitmapSource bitmapSource = decoder.Frames[0];
                            int Width = bitmapSource.PixelWidth;
                            int Height = bitmapSource.PixelHeight;
                            int Area = Width * Height;
                            // Bytes per row, taken from the pixel format. The loop below still
                            // reads four bytes per pixel, in B, G, R, A order.
                            int Stride = Width * (bitmapSource.Format.BitsPerPixel / 8);
                            //convert the bitmap image to an indexed array
                            Byte[] pixels = new Byte[Height * Stride];
                            bitmapSource.CopyPixels(pixels, Stride, 0);
                            //Parse out the data
                            for (int q = 0; q < Area; q++)
                            {
                                Byte B = pixels[q * 4 + 0];
                                Byte G = pixels[q * 4 + 1];
                                Byte R = pixels[q * 4 + 2];
                                Byte A = pixels[q * 4 + 3];
                                // Pixels with zero red, green and blue carry no data and are
                                // skipped whatever their alpha is.
                                if (R != 0 || G != 0 || B != 0)
                                {
                                    // Pixel index q becomes a grid cell. With an image width of 64
                                    // and a file offset of (10, 20), q = 130 gives (130 % 64 + 10,
                                    // 130 / 64 + 20) = (12, 22).
                                    Point thisPoint = new Point((q % Width) + fileLocation.X, (q / Width) + fileLocation.Y);
                                    Microsoft.Xna.Framework.Color thisColor = new Microsoft.Xna.Framework.Color(R, G, B, A);
                                    // Cells painted in either gauntlet colour are recorded as
                                    // dungeon grids; the same cell may also be a preload cell.
                                    if (thisColor == gauntlet.mapColor1 || thisColor == gauntlet.mapColor2)
                                        gauntlet.dungeonGrids.Add(thisPoint);
                                    // Preload colours queue terrain for the cell and add to
                                    // currentSectors, which the first loop counts down.
                                    if (BACKDROP.preloadRequired.Contains(thisColor))
                                    {
                                        database.queryTerrain(thisPoint);
                                        currentSectors++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Phase one has no sleep and ends only after one firstTimeTerrainGeneration result has
            // been taken for each counted cell. In each pass, ids are drained before terrain,
            // economy nodes, ships and puppets.
            while (currentSectors > 0)
            {
                ulong[] ids;
                while (database.idsLoaded.TryDequeue(out ids))
                    readIDs(ids);
                SectorTerrainList newTerrain;
                // One terrain result per pass: every faction controller populates it, then the
                // changes are sent back for storage.
                if (database.firstTimeTerrainGeneration.TryDequeue(out newTerrain))
                {
                    currentSectors--;
                    messages.Enqueue("Terrain generated for grid - " + newTerrain.grid.ToString());
                    foreach (FactionControllerRev2 controller in factions)
                        controller.generateGrid(newTerrain);
                    messages.Enqueue("Faction objects generated");
                    database.storeTerrainChanges(newTerrain);
                }
                int econNodeCount = 0;
                EconomyNode newNode;
                while (database.econGeneration.TryDequeue(out newNode))
                {
                    economy.report(newNode);
                    econNodeCount++;
                }
                if (econNodeCount > 0)
                    messages.Enqueue(econNodeCount.ToString() + " Economy nodes created");
                int shipRequests = 0;
                Ship queueShip;
                while (database.shipGeneration.TryDequeue(out queueShip))
                {
                    // Generated ships are turned into puppets by the database and come back
                    // through puppetGeneration. They are registered directly, without addPuppet,
                    // so puppetGrids and the factions' receiveStoredActor are not involved here.
                    database.getPuppet(queueShip);
                    shipRequests++;
                }
                if (shipRequests > 0)
                    messages.Enqueue(shipRequests.ToString() + " Actors created");
                int puppetRequests = 0;
                Puppet puppetQueue;
                while (database.puppetGeneration.TryDequeue(out puppetQueue))
                {
                    puppets[puppetQueue.id] = puppetQueue;
                    puppetUpdateList.Add(puppetQueue);
                    puppetRequests++;
                }
                if (puppetRequests > 0)
                    messages.Enqueue(puppetRequests.ToString() + " Puppets created");
            }

            // Phase two sends a sync token. The loop ends once a token appears in finishedSync,
            // which the closing message treats as the database having gone idle.
            database.requestedSync.Enqueue(new DataSyncToken());
            bool syncFinished = false;
            SectorTerrainList waste;
            // This drain runs once, before the wait. Terrain queued while the loop below is
            // running stays in the queue for processIncomingData.
            while (database.terrainGeneration.TryDequeue(out waste))
            { } //eat up optional extras generated by the background process
            int lastActor = 0;
            int lastSpawn = 0;
            int lastTerrain = 0;
            while (!syncFinished) //main loop for this method
            {
                ulong[] ids;
                while (database.idsLoaded.TryDequeue(out ids))
                    readIDs(ids);
                int econNodeCount = 0;
                EconomyNode newNode;
                while (database.econGeneration.TryDequeue(out newNode))
                {
                    economy.report(newNode);
                    econNodeCount++;
                }
                if (econNodeCount > 0)
                    messages.Enqueue(econNodeCount.ToString() + " Economy nodes created");
                Ship queueShip;
                while (database.shipGeneration.TryDequeue(out queueShip))
                {
                    database.getPuppet(queueShip);
                }
                Puppet puppetQueue;
                while (database.puppetGeneration.TryDequeue(out puppetQueue))
                {
                    puppets[puppetQueue.id] = puppetQueue;
                    puppetUpdateList.Add(puppetQueue);
                }
                // Progress messages are sent only when a queue count differs from the last
                // reported value, so an unchanged count produces no repeat message.
                if (database.actordeposits.Count != lastActor)
                {
                    lastActor = database.actordeposits.Count;
                    messages.Enqueue(lastActor.ToString() + " entities writing to disk");
                }
                if (database.spawns.Count != lastSpawn)
                {
                    lastSpawn = database.spawns.Count;
                    messages.Enqueue(lastSpawn.ToString() + " items spawning");
                }
                if (database.terrainStorage.Count != lastTerrain)
                {
                    lastTerrain = database.terrainStorage.Count;
                    messages.Enqueue(lastTerrain.ToString() + " sectors writing terrain to disk");
                }
                // Yields the thread for a millisecond between polls so the loop does not spin at
                // full speed while the database works.
                Thread.Sleep(1);
                DataSyncToken temp;
                if (database.finishedSync.TryDequeue(out temp))
                {
                    syncFinished = true;
                }
            }
            messages.Enqueue("Database idle detected, pre-generation completed");
            database.pregenerationMode = false;
        }

        public override void update(float elapsed)
        {
            // Incoming data is drained every frame, including during startup, because that is how
            // factions, puppets, regions and the game file arrive.
            processIncomingData();
            if (startingUp)
            {
                if (waitingOnFirstSpawn)
                {
                    if (PLAYER.currentSession != null)
                        startingUp = false;
                }
                else if (factions.Count != 0 && puppets.Count != 0 && gauntlet != null && oreTracker != null && PLAYER.currentGame != null && regions.Count != 0)
                {
                    PLAYER.currentGame.init(null);
                    if (gauntlet.stage != null)
                    {
                        // With a gauntlet stage active, the gauntlet sets up the first session
                        // itself instead of requesting a normal spawn.
                        gauntlet.setupSession();
                        waitingOnFirstSpawn = true;
                    }
                    else
                    {
                        // Asks the database to spawn the selected character; the result comes back
                        // through playerSpawns and is handled by spawnPlayer.
                        database.spawnRequests.Enqueue(CHARACTER_DATA.selected);
                        waitingOnFirstSpawn = true;
                    }
                }
                // During startup nothing below runs, so factions, puppets, economy and saving stay
                // idle until play begins.
                return;
            }
            // The flotilla scan runs once, after more than one faction has loaded, because
            // spawning looks up a controller by the flotilla's faction.
            if (freeFlotillaFiles == null && factions.Count > 1)
                checkFlotillas();
            if (PLAYER.currentSession != null && PLAYER.currentShip != null)
            {
                // Unloads a session more than one cell from the player on either axis. With the
                // player at (5, 5), a session at (7, 5) differs by 2 in X and is stored. The break
                // is needed because removing from openSessions inside its foreach would throw, so
                // at most one session goes per frame.
                foreach (BattleSessionSP session in openSessions)
                {
                    if (Math.Abs(session.grid.X - PLAYER.currentSession.grid.X) > 1 || Math.Abs(session.grid.Y - PLAYER.currentSession.grid.Y) > 1)
                    {
                        storeSession(session);
                        openSessions.Remove(session);
                        break;
                    }
                }
                // While a gauntlet stage runs, open sessions are stored one per frame and no
                // neighbours are loaded around the player.
                if (gauntlet != null && gauntlet.stage != null)
                {
                    if (openSessions.Count > 0)
                    {
                        BattleSessionSP stored = openSessions.First();
                        storeSession(stored);
                        openSessions.Remove(stored);
                    }
                }
                else
                    loadAroundPlayer(PLAYER.currentShip);
            }
            if (PLAYER.currentSession != null)
            {
                if (!PLAYER.currentSession.paused)
                {
                    // Faction updates and puppet stepping wait until every queued save has been
                    // confirmed; economy updates still run.
                    if (this.savingItems == 0)
                    {
                        foreach (FactionControllerRev2 faction in factions)
                            faction.update(elapsed);
                        try { stepOneActor(elapsed); }
                        catch { }
                    }
                    try { economy.update(elapsed); }
                    catch { }
                    // After 240 seconds of unpaused play a full save is queued, and the puppet and
                    // faction saves inside it reset saveTimer to 0.
                    saveTimer += elapsed;
                    if (saveTimer > 240)
                        periodicSaveAllAsync();
                }
                else
                {
                    // saveTimer does not grow while paused. If more than 2 seconds had built up,
                    // the first paused frame queues a save and resets the timer, and later paused
                    // frames do not save again. For example, pausing after 2.5 seconds of play
                    // saves once.
                    if (saveTimer > 2f)
                        periodicSaveAllAsync();
                }
                // At most one flotilla spawn is attempted per frame until the count reaches the
                // preference.
                if (flotillas.Count < flotillaCountPreference)
                    spawnFlotilla();
                Missile spore;
                // The shot is removed from the queue either way and is fired only if it belongs to
                // the player's current grid, so shots for other grids are dropped.
                if (spores.TryDequeue(out spore) && spore.grid == PLAYER.currentSession.grid)
                    PLAYER.currentSession.localFireShot(spore);
                if (PLAYER.currentGame != null)
                    PLAYER.currentGame.update(elapsed);
                if (gauntlet != null)
                    gauntlet.update(elapsed);
            }
        }

        /// <summary>
        /// Drains each database result queue and applies it. The order matters in places:
        /// first-time terrain is handled before ordinary terrain, and puppets are drained just
        /// before each faction loads so loadFaction sees them in puppetUpdateList.
        /// </summary>
        private void processIncomingData()
        {
            pullRegionsGeneratedAsync();
            ulong[] ids;
            while (database.idsLoaded.TryDequeue(out ids))
                readIDs(ids);
            SectorTerrainList generationData;
            while (database.firstTimeTerrainGeneration.TryDequeue(out generationData))
                firstTimeFactionGenerate(generationData);
            POIResults generatedResults;
            while (database.poiGeneration.TryDequeue(out generatedResults))
                applySessionData(generatedResults);
            Dictionary<Point, List<POEIcon>> popedIcons;
            // Icon batches from the database are appended to any icons already held for the same
            // cell rather than replacing them.
            while (database.iconPop.TryDequeue(out popedIcons))
            {
                foreach (Point p in popedIcons.Keys)
                {
                    List<POEIcon> grabbedIcons = popedIcons[p];
                    if (!icons.ContainsKey(p))
                        icons[p] = new List<POEIcon>();
                    List<POEIcon> realIconList = icons[p];
                    foreach (POEIcon icon in grabbedIcons)
                        realIconList.Add(icon);
                    icons[p] = realIconList;
                }
            }
            Ship newGlobalShip;
            while (database.shipGeneration.TryDequeue(out newGlobalShip))
                globalPlaceShip(newGlobalShip);
            SectorTerrainList incomingTerrain;
            while (database.terrainGeneration.TryDequeue(out incomingTerrain))
                placeSessionTerrain(incomingTerrain);
            byte[] incomingFactionData;
            // Before each faction payload is read, queued puppets are registered so the faction is
            // built against a current puppetUpdateList.
            while (database.factionsLoaded.TryDequeue(out incomingFactionData))
            {
                Puppet tempPup;
                while (database.puppetGeneration.TryDequeue(out tempPup))
                    addPuppet(tempPup);
                FactionControllerRev2 newFaction = FactionControllerRev2.loadFaction(puppetUpdateList, this, incomingFactionData);
                factions.Add(newFaction);
            }
            byte[] gauntletData;
            while (database.gauntletLoaded.TryDequeue(out gauntletData))
            {
                // A null payload keeps any existing gauntlet, or creates a new one if none exists.
                // With general debugging on, a bad payload's exception propagates; otherwise a
                // fresh gauntlet replaces it.
                if (gauntletData != null)
                {
                    if (CONFIG.generalDebugging)
                        gauntlet = new PlanetGauntlet(gauntletData);
                    else
                    {
                        try { gauntlet = new PlanetGauntlet(gauntletData); }
                        catch { gauntlet = new PlanetGauntlet(); }
                    }
                }
                else if (gauntlet == null)
                    gauntlet = new PlanetGauntlet();
                // Adds the gauntlet's world icon to every dungeon cell each time a gauntlet
                // payload is processed.
                foreach (Point player in gauntlet.dungeonGrids)
                {
                    if (!icons.ContainsKey(player))
                        icons[player] = new List<POEIcon>();
                    icons[player].Add(gauntlet.worldIcon);
                }
            }
            byte[] incomingOreData;
            while (database.oreLoaded.TryDequeue(out incomingOreData))
            {
                // Ore and economy payloads replace the whole tracker or economy object rather than
                // merging into it.
                oreTracker = new OreTracker();
                oreTracker.loadData(incomingOreData);
            }
            byte[] incomingEcon;
            while (database.economyLoaded.TryDequeue(out incomingEcon))
            {
                economy = new Economy();
                economy.loadData(incomingEcon);
            }
            byte[] incomingGame;
            while (database.gameLoaded.TryDequeue(out incomingGame))
            {
                PLAYER.currentGame = new GameFile(incomingGame);
            }
            Puppet qup;
            while (database.puppetGeneration.TryDequeue(out qup))
                addPuppet(qup);
            EconomyNode econ;
            while (database.econGeneration.TryDequeue(out econ))
                economy.report(econ);
            int hits;
            // Each completion entry carries a count that is subtracted from savingItems, which
            // releases the hold update keeps on faction and puppet stepping.
            while (database.savesCompleted.TryDequeue(out hits))
                savingItems -= hits;
            PlayerSaveInfo info;
            // Only one player spawn is handled per call, unlike the other queues, which are
            // drained fully.
            if (database.playerSpawns.TryDequeue(out info))
                spawnPlayer(info);
        }

        //async update function
        public override void asyncUpdate(float elapsed)
        {
            // Database work is driven from the async update path; in this class update never calls
            // database.update.
            database.update(elapsed);
        }

        //load area detection methods
        private bool sessionIsLoaded(Point p)
        {
            // Linear scan over open sessions by grid; used by loadAroundPlayer to avoid opening a
            // cell twice.
            foreach (BattleSessionSP session in openSessions)
            {
                if (session.grid == p)
                    return true;
            }
            return false;
        }

        public override void triggerPlayerSpawn()
        {
            // Queues a found = false record for the selected character, the same record savePlayer
            // sends when there is nothing to save, and then spawns a fresh character at the home
            // station.
            PlayerSaveInfo info = new PlayerSaveInfo();
            info.name = CHARACTER_DATA.selected;
            info.found = false; //makes it spawn the new player instead of loading the character from the database
            database.playerSaves.Enqueue(info);
            spawnPlayer(info);
        }

        /// <summary>
        /// Builds a save record for the selected character from the live avatar, ship and session,
        /// and queues it to the database.
        /// </summary>
        public void savePlayer()
        {
            PlayerSaveInfo info = new PlayerSaveInfo();
            info.name = CHARACTER_DATA.selected;
            if (PLAYER.avatar == null || PLAYER.currentSession == null)
                info.found = false; //nothing to save, so just delete any existing info
            else
            {
                CHARACTER_DATA.writeCrew(PLAYER.avatar);
                info.found = true;
                info.grid = PLAYER.currentSession.grid;
                if (PLAYER.currentShip != null)
                {
                    info.eva = false;
                    info.id = PLAYER.currentShip.id;
                    info.position = PLAYER.currentShip.position;
                    // Only an exact Station type skips serialization. A station is found again by
                    // id in its session when loading, while any other ship is written out in full
                    // with the non-destructive writer.
                    if (PLAYER.currentShip.GetType() != typeof(Station))
                        info.ship = WorldActor.nondestructWriteShip(PLAYER.currentShip);
                    else
                        info.ship = null;
                }
                else
                    info.eva = true;
                info.crewId = PLAYER.avatar.id;
                info.crewPosition = PLAYER.avatar.position;
            }
            database.playerSaves.Enqueue(info);
        }

        /// <summary>
        /// Puts the player into the world from a save record. found = false sends the player to the
        /// home station on the configured home grid; otherwise the record restores an EVA avatar, a
        /// serialized ship, or a station looked up by id.
        /// </summary>
        public void spawnPlayer(PlayerSaveInfo spawn)
        {
            // Clears the player's team and removes the avatar from whatever cosm is current. With
            // currentCosm set, PLAYER.avatar must be non-null here, because its id is read.
            if (PLAYER.currentGame != null && PLAYER.currentGame.team != null)
                PLAYER.currentGame.team.killAll();
            if (PROCESS_REGISTER.currentCosm != null)
            {
                Crew removedAvatar;
                PROCESS_REGISTER.currentCosm.crew.TryRemove(PLAYER.avatar.id, out removedAvatar);
            }
            if (!spawn.found)
            {
                if (PLAYER.avatar != null)
                {
                    PLAYER.avatar.currentCosm = null;
                    PLAYER.avatar.state = CrewState.idle;
                    PLAYER.avatar.health = 255;
                    PLAYER.avatar.faction = CONFIG.playerFaction;
                }
                else
                    PLAYER.avatar = CHARACTER_DATA.getCrew();
                // getSession is the blocking loader, so the home grid's stations are already
                // present when the loop below looks for the home base.
                PLAYER.currentSession = getSession(CONFIG.spHomeGrid);
                Station spawnStation = null;
                foreach (Station station in PLAYER.currentSession.stations)
                {
                    if (station.id == PLAYER.currentGame.homeBaseId)
                    {
                        spawnStation = station;
                        break;
                    }
                }
                if (spawnStation != null)
                {
                    // A station's interior cosm is built lazily the first time someone spawns into
                    // it.
                    if (spawnStation.cosm == null)
                    {
                        MicroCosm cosm = new MicroCosm(spawnStation, spawnStation.topD, spawnStation.botD, 0);
                        spawnStation.cosm = cosm;
                    }
                    PLAYER.avatar.position = spawnStation.cosm.validClonePosition();
                    PLAYER.avatar.pendingPosition = PLAYER.avatar.position;
                    spawnStation.cosm.addCrew(PLAYER.avatar);
                    PLAYER.currentShip = spawnStation;
                    PROCESS_REGISTER.currentCosm = spawnStation.cosm;
                    PLAYER.avatar.currentCosm = spawnStation.cosm;
                    PLAYER.avatar.team = PLAYER.currentTeam;
                    spawnStation.cosm.init();
                    PLAYER.animateRespawn = true;
                    setEarPos();
                    SCREEN_MANAGER.goto_screen("Ship Navigation");
                }
                else
                {
                    // Without the home station, the avatar is placed at the sector origin in the
                    // session's corpses list, the same list the EVA branch uses for a loose
                    // avatar.
                    SCREEN_MANAGER.widgetChat.AddMessage("A bug seems to have caused your home station to stop existing so you are being dumped into empty space. Sorry for the inconvenience.", MessageTarget.nearby);
                    PLAYER.avatar.position = new Vector2();
                    PLAYER.currentSession.corpses.Add(PLAYER.avatar);
                }
            }
            else
            {
                // The saved grid is loaded with the blocking loader before the branches below read
                // ships or stations from it.
                PLAYER.currentSession = getSession(spawn.grid);
                if (spawn.eva)
                {
                    PLAYER.avatar = CHARACTER_DATA.getCrew();
                    PLAYER.avatar.position = spawn.position;
                    PLAYER.currentSession.corpses.Add(PLAYER.avatar);
                    setEarPos();
                }
                else if (spawn.ship != null)
                {
                    // Rebuilds the saved ship from its bytes and takes its first ship, then adds
                    // it to the session with a fly-in entry.
                    PLAYER.currentShip = new WorldActor(spawn.ship).getShip(0);
                    PLAYER.currentSession.addLocalShip(PLAYER.currentShip, SessionEntry.flyin);
                    if (PLAYER.currentShip.cosm == null)
                    {
                        MicroCosm cosm = new MicroCosm(PLAYER.currentShip, PLAYER.currentShip.topD, PLAYER.currentShip.botD, 0);
                        PLAYER.currentShip.cosm = cosm;
                        PLAYER.currentShip.artOrigin = cosm.centerOfMass;
                    }
                    PROCESS_REGISTER.currentCosm = PLAYER.currentShip.cosm;
                    // If the saved crew id is already in the cosm, that slot is replaced by a
                    // fresh avatar that copies its position, rotation, id, health and shields, so
                    // the cosm has one crew entry for the player rather than two.
                    if (PLAYER.currentShip.cosm.crew.ContainsKey(spawn.crewId))
                    {
                        //re-use the same crew for simplicity
                        Crew overwrite = PLAYER.currentShip.cosm.crew[spawn.crewId];
                        PLAYER.avatar = CHARACTER_DATA.getCrew();
                        PLAYER.avatar.position = overwrite.position;
                        PLAYER.avatar.rotation = overwrite.rotation;
                        PLAYER.avatar.id = overwrite.id;
                        PLAYER.avatar.team = PLAYER.currentTeam;
                        PLAYER.avatar.health = overwrite.health;
                        PLAYER.avatar.shieldPoints = overwrite.shieldPoints;
                        PLAYER.currentShip.cosm.crew[spawn.crewId] = PLAYER.avatar;
                        PLAYER.avatar.currentCosm = PLAYER.currentShip.cosm;
                    }
                    else
                    {
                        //build a new crewman
                        PLAYER.avatar = CHARACTER_DATA.getCrew();
                        // No matching crew exists, so the new avatar takes the saved crew position
                        // and id and is placed in the cosm under that id.
                        PLAYER.avatar.position = spawn.crewPosition;
                        PLAYER.avatar.id = spawn.crewId;
                        PLAYER.avatar.team = PLAYER.currentTeam;
                        PLAYER.currentShip.cosm.crew[spawn.crewId] = PLAYER.avatar;
                        PLAYER.avatar.currentCosm = PLAYER.currentShip.cosm;
                    }
                    //first time dumping into a ship you may have built recently, which would confuse updates, so we make sure to call this
                    setEarPos();
                    PLAYER.currentShip.cosm.init();
                    SCREEN_MANAGER.goto_screen("Ship Navigation");
                }
                else
                {
                    #region find existing station in database
                    // Looks for the saved station id among the session's stations; if no ship is
                    // set afterwards, the code falls back to a fresh home spawn.
                    foreach (Station station in PLAYER.currentSession.stations)
                    {//just find the station with matching id and assign it
                        if (station.id == spawn.id)
                        {
                            PLAYER.currentShip = station;
                            break;
                        }
                    }
                    //if we found the matching station, use it
                    if (PLAYER.currentShip != null)
                    {
                        if (PLAYER.currentShip.cosm == null)
                        {
                            MicroCosm cosm = new MicroCosm(PLAYER.currentShip, PLAYER.currentShip.topD, PLAYER.currentShip.botD, 0);
                            PLAYER.currentShip.cosm = cosm;
                            PLAYER.currentShip.artOrigin = cosm.centerOfMass;
                        }
                        PROCESS_REGISTER.currentCosm = PLAYER.currentShip.cosm;
                        if (PLAYER.currentShip.cosm.crew.ContainsKey(spawn.crewId))
                        {
                            //re-use the same crew for simplicity
                            Crew overwrite = PLAYER.currentShip.cosm.crew[spawn.crewId];
                            PLAYER.avatar = CHARACTER_DATA.getCrew();
                            PLAYER.avatar.position = overwrite.position;
                            PLAYER.avatar.rotation = overwrite.rotation;
                            PLAYER.avatar.id = overwrite.id;
                            PLAYER.avatar.team = PLAYER.currentTeam;
                            PLAYER.avatar.health = overwrite.health;
                            PLAYER.avatar.shieldPoints = overwrite.shieldPoints;
                            PLAYER.currentShip.cosm.crew[spawn.crewId] = PLAYER.avatar;
                            PLAYER.avatar.currentCosm = PLAYER.currentShip.cosm;
                        }
                        else
                        {
                            //build a new crewman
                            PLAYER.avatar = CHARACTER_DATA.getCrew();
                            PLAYER.avatar.position = spawn.crewPosition;
                            PLAYER.avatar.id = spawn.crewId;
                            PLAYER.avatar.team = PLAYER.currentTeam;
                            PLAYER.currentShip.cosm.crew[spawn.crewId] = PLAYER.avatar;
                            PLAYER.avatar.currentCosm = PLAYER.currentShip.cosm;
                        }
                        //first time dumping into a ship you may have built recently, which would confuse updates, so we make sure to call this
                        setEarPos();
                        PLAYER.currentShip.cosm.init();
                        SCREEN_MANAGER.goto_screen("Ship Navigation");
                    }
                    else
                        triggerPlayerSpawn();
                    #endregion
                }
            }
        }

        private void setEarPos()
        {
            Vector3 v;
            if (PLAYER.currentShip != null)
                v = new Vector3(PLAYER.currentShip.position.X, PLAYER.currentShip.position.Y, 256f);
            else
                v = new Vector3(PLAYER.avatar.position.X, PLAYER.avatar.position.Y, 256f);
            // The sound listener is placed above the player's ship, or above the avatar when there
            // is no ship, at a fixed height of 256.
            SOUND.placeEar(v);
        }

        //session detection methods - only load a one square radius around the player (left/right, up/down, and diagonally)
        private void loadAroundPlayer(Ship ship)
        {
            // Opens the neighbouring cells the ship is near. A cell spans -100000 to 100000 on
            // each axis, and a neighbour is opened once the ship is more than 20000 from centre
            // toward it. For example, at grid (3, 5) with position (25000, -30000), cells (4, 5),
            // (4, 4) and (3, 4) are requested.
            Vector2 offset = ship.position;
            Point current = ship.grid;
            if (offset.X > 20000)
            {
                current.X++;
                if (!sessionIsLoaded(current)) //first check right
                {
                    // The async loader returns the session at once; its terrain and actors arrive
                    // through processIncomingData on later frames.
                    BattleSession gen = getSessionAsync(current);
                    connectGeneratedSession(gen);
                }
                if (offset.Y > 20000)
                {
                    current.Y++;
                    if (!sessionIsLoaded(current)) //then check up and right
                    {
                        BattleSession gen = getSessionAsync(current);
                        connectGeneratedSession(gen);
                    }
                }
                else if (offset.Y < -20000)
                {
                    current.Y--;
                    if (!sessionIsLoaded(current)) //then check down and right
                    {
                        BattleSession gen = getSessionAsync(current);
                        connectGeneratedSession(gen);
                    }
                }
            }
            if (offset.Y > 20000)
            {
                // current is reset to the ship's own cell before each straight-edge check, because
                // the right-hand block above may have moved it.
                current = ship.grid;
                current.Y++;
                if (!sessionIsLoaded(current)) //then check up
                {
                    BattleSession gen = getSessionAsync(current);
                    connectGeneratedSession(gen);
                }
            }
            if (offset.Y < -20000)
            {
                current = ship.grid;
                current.Y--;
                if (!sessionIsLoaded(current)) //then check down
                {
                    BattleSession gen = getSessionAsync(current);
                    connectGeneratedSession(gen);
                }
            }
            if (offset.X < -20000)
            {
                current = ship.grid;
                current.X--;
                if (!sessionIsLoaded(current)) //then check left
                {
                    BattleSession gen = getSessionAsync(current);
                    connectGeneratedSession(gen);
                }
                if (offset.Y > 20000)
                {
                    current.Y++;
                    if (!sessionIsLoaded(current)) //then check up and left
                    {
                        BattleSession gen = getSessionAsync(current);
                        connectGeneratedSession(gen);
                    }
                }
                else if (offset.Y < -20000)
                {
                    current.Y--;
                    if (!sessionIsLoaded(current)) //then check down and left
                    {
                        BattleSession gen = getSessionAsync(current);
                        connectGeneratedSession(gen);
                    }
                }
            }
        }

        /// <summary>
        /// Stores a session in the player's neighbour slots in row order around the centre. Slots
        /// 0, 1 and 2 are the cells above, at X offsets -1, 0 and +1; slots 3 and 4 are left and
        /// right; slots 5, 6 and 7 are the cells below. Here "above" means Y - 1. Cells that are
        /// not adjacent are ignored.
        /// </summary>
        private void connectGeneratedSession(BattleSession session)
        {
            Point current = session.grid;
            if (current.X == PLAYER.currentSession.grid.X)
            {
                if (current.Y == PLAYER.currentSession.grid.Y - 1)
                    PLAYER.currentSession.neighbors[1] = session;
                if (current.Y == PLAYER.currentSession.grid.Y + 1)
                    PLAYER.currentSession.neighbors[6] = session;
            }
            if (PLAYER.currentSession.grid.X - 1 == current.X)
            {
                if (PLAYER.currentSession.grid.Y - 1 == current.Y)
                    PLAYER.currentSession.neighbors[0] = session;
                if (PLAYER.currentSession.grid.Y == current.Y)
                    PLAYER.currentSession.neighbors[3] = session;
                if (PLAYER.currentSession.grid.Y + 1 == current.Y)
                    PLAYER.currentSession.neighbors[5] = session;
            }
            if (PLAYER.currentSession.grid.X + 1 == current.X)
            {
                if (PLAYER.currentSession.grid.Y - 1 == current.Y)
                    PLAYER.currentSession.neighbors[2] = session;
                if (PLAYER.currentSession.grid.Y == current.Y)
                    PLAYER.currentSession.neighbors[4] = session;
                if (PLAYER.currentSession.grid.Y + 1 == current.Y)
                    PLAYER.currentSession.neighbors[7] = session;
            }
        }

        /// <summary>
        /// Advances a slice of the global puppet list each frame. Each puppet either fades out or
        /// follows its dominant team's goal, and any puppet that ends up in a loaded cell is handed
        /// to the database.
        /// </summary>
        private void stepOneActor(float elapsed)
        {
            // Bounds are checked against puppets.Count; an empty set leaves actorIndex at 0, and
            // the loop below breaks at once.
            if (this.actorIndex >= puppets.Count)
                this.actorIndex = 0;
            if (this.actorIndex == 0)
            {
                passTimer = timerCollector + elapsed;
                timerCollector = 0;
            }
            else
                timerCollector += elapsed;
            // Handles about one thirtieth of the puppets per frame, with a minimum of one. With 90
            // puppets, 1 + 90 / 30 = 4 are handled per frame, so a full pass takes about 23
            // frames, and passTimer holds that pass's total time.
            int checks = 1 + (this.puppets.Count / 30);
            for (int q = 0; q < checks; q++)
            {
                if (actorIndex >= puppets.Count)
                    break;
                Puppet thisShip = puppetUpdateList[actorIndex];
                // A fadeOutTimer above -5 means the puppet is fading; once it reaches 0 the puppet
                // is returned. The loop continues without advancing actorIndex, because returnShip
                // removes the entry and the next puppet takes its index.
                if (thisShip.fadeOutTimer > -5f)
                {
                    thisShip.fadeOutTimer -= passTimer;
                    if (thisShip.fadeOutTimer <= 0)
                    {
                        returnShip(thisShip);
                        continue;
                    }
                }
                else if (thisShip.dominantTeam != null)
                {
                    switch (thisShip.dominantTeam.goalType)
                    {
                        case ConsoleGoalType.reach_destination:
                            // Positions are compared in absolute units: grid times 200000 plus the
                            // local position. A puppet at grid (1, 0), position (50000, 0), sits
                            // at (250000, 0). A destination of grid (2, 0), position (0, 0), is
                            // (400000, 0), and the puppet moves toward it at its speed for
                            // passTimer seconds.
                            Vector2 target = new Vector2(thisShip.dominantTeam.destinationGrid.X * 200000, thisShip.dominantTeam.destinationGrid.Y * 200000) + thisShip.dominantTeam.destination;
                            Vector2 loc = thisShip.position;
                            loc.X += (thisShip.grid.X * 200000);
                            loc.Y += (thisShip.grid.Y * 200000);
                            Vector2 diff = target - loc;
                            if (diff != Vector2.Zero)
                            {
                                thisShip.velocity = Vector2.Normalize(diff) * thisShip.speed;
                                Vector2 add = thisShip.velocity * passTimer;
                                // If this step would reach or pass the target, the puppet snaps to
                                // the team destination and cell instead of overshooting. With
                                // speed 300 and a 2-second pass the step is 600 units, far less
                                // than the 150000 remaining in the example above, so moveActor is
                                // used.
                                if (Vector2.Distance(target, loc) < add.Length())
                                {
                                    thisShip.position = thisShip.dominantTeam.destination;
                                    thisShip.grid = thisShip.dominantTeam.destinationGrid;
                                    insertMovedActor(thisShip);
                                }
                                else
                                    moveActor(thisShip, add);
                            }
                            break;
                        case ConsoleGoalType.dock_with_target:
                            Vector2 dockTarget = new Vector2(thisShip.dominantTeam.destinationGrid.X * 200000, thisShip.dominantTeam.destinationGrid.Y * 200000) + thisShip.dominantTeam.destination;
                            Vector2 dockLoc = thisShip.position;
                            dockLoc.X += (thisShip.grid.X * 200000);
                            dockLoc.Y += (thisShip.grid.Y * 200000);
                            Vector2 dockDiff = dockTarget - dockLoc;
                            if (dockDiff != Vector2.Zero)
                            {
                                thisShip.velocity = Vector2.Normalize(dockDiff) * thisShip.speed;
                                Vector2 add = thisShip.velocity * passTimer;
                                if (Vector2.Distance(dockTarget, dockLoc) < add.Length())
                                {
                                    thisShip.position = thisShip.dominantTeam.destination;
                                    thisShip.grid = thisShip.dominantTeam.destinationGrid;
                                    insertMovedActor(thisShip);
                                }
                                else
                                    moveActor(thisShip, add);
                            }
                            break;
                        case ConsoleGoalType.patrol:
                            Vector2 patTarget = new Vector2(thisShip.dominantTeam.destinationGrid.X * 200000, thisShip.dominantTeam.destinationGrid.Y * 200000) + thisShip.dominantTeam.destination;
                            Vector2 patLoc = thisShip.position;
                            patLoc.X += (thisShip.grid.X * 200000);
                            patLoc.Y += (thisShip.grid.Y * 200000);
                            Vector2 patDiff = patTarget - patLoc;
                            if (patDiff != Vector2.Zero)
                            {
                                thisShip.velocity = Vector2.Normalize(patDiff) * thisShip.speed;
                                Vector2 add = thisShip.velocity * passTimer;
                                if (Vector2.Distance(patTarget, patLoc) < add.Length())
                                {
                                    thisShip.position = thisShip.dominantTeam.destination;
                                    thisShip.grid = thisShip.dominantTeam.destinationGrid;
                                    insertMovedActor(thisShip);
                                }
                                else
                                    moveActor(thisShip, add);
                            }
                            break;
                        case ConsoleGoalType.escort:
                            Puppet escorted;
                            // An escort copies the escorted puppet's position, cell and rotation.
                            // If that id is not a puppet, the code checks ships in open sessions
                            // instead.
                            if (puppets.TryGetValue(thisShip.dominantTeam.focus, out escorted))
                            {
                                thisShip.position = escorted.position;
                                thisShip.grid = escorted.grid;
                                thisShip.rotation = escorted.rotation;
                                insertMovedActor(thisShip);
                            }
                            else
                            {
                                foreach (BattleSessionSP session in openSessions)
                                {
                                    if (session.allShips.ContainsKey(thisShip.dominantTeam.focus))
                                    {
                                        Ship ecShip = session.allShips[thisShip.dominantTeam.focus];
                                        thisShip.position = ecShip.position;
                                        thisShip.grid = ecShip.grid;
                                        thisShip.rotation = ecShip.rotationAngle;
                                        insertMovedActor(thisShip);
                                    }
                                }
                            }
                            break;
                        case ConsoleGoalType.kill_target:
                            Vector2 location = new Vector2();
                            Point grid = new Point();
                            bool destFound = false;
                            Ship local = null;
                            // A kill target is looked for first among ships reachable from the
                            // player's session and then among puppets. Targets of the dead-ship
                            // faction do not count as found.
                            foreach (Ship ns in PLAYER.currentSession.recurseIterateAllShips())
                            {
                                if (ns.id == thisShip.dominantTeam.focus)
                                {
                                    local = ns;
                                    break;
                                }
                            }
                            if (local != null)
                            {
                                if (local.faction != CONFIG.deadShipFaction)
                                {
                                    grid = local.grid;
                                    location = local.position;
                                    destFound = true;
                                }
                            }
                            else
                            {
                                Puppet killTarget;
                                if (puppets.TryGetValue(thisShip.dominantTeam.focus, out killTarget))
                                    if (killTarget.faction != CONFIG.deadShipFaction)
                                    {
                                        location = killTarget.position;
                                        grid = killTarget.grid;
                                        destFound = true;
                                    }
                            }
                            if (destFound)
                            {
                                Vector2 deadTarget = new Vector2(grid.X * 200000, grid.Y * 200000) + location;
                                Vector2 deadLoc = thisShip.position;
                                deadLoc.X += (thisShip.grid.X * 200000);
                                deadLoc.Y += (thisShip.grid.Y * 200000);
                                Vector2 deadDiff = deadTarget - deadLoc;
                                if (deadDiff != Vector2.Zero)
                                {
                                    thisShip.velocity = Vector2.Normalize(deadDiff) * thisShip.speed;
                                    Vector2 add = thisShip.velocity * passTimer;
                                    if (Vector2.Distance(deadTarget, deadLoc) < add.Length())
                                    {
                                        thisShip.position = thisShip.dominantTeam.destination;
                                        thisShip.grid = thisShip.dominantTeam.destinationGrid;
                                        insertMovedActor(thisShip);
                                    }
                                    else
                                        moveActor(thisShip, add);
                                }
                            }
                            else
                                thisShip.dominantTeam.goalType = ConsoleGoalType.none;
                            break;
                    }
                    // Each faction controller matching the puppet's faction that has a threat
                    // record applies it to the puppet's team after movement.
                    foreach (FactionControllerRev2 fac in factions)
                    {
                        if (fac.faction == thisShip.faction && fac.threats != null)
                            thisShip.dominantTeam.applyFactionThreat(fac.threats);
                    }
                    EVENTS.track(thisShip);
                }

                //final evaluation of ship - move to session if in one, otherwise continue on
                foreach (BattleSessionSP session in openSessions)
                {
                    // A puppet now in a loaded cell is queued for the database to load as a ship
                    // and dropped from the global tables. The return ends this frame's batch
                    // early.
                    if (session.grid == thisShip.grid)
                    {
                        database.queryActor(thisShip);
                        removePuppet(thisShip);
                        return;
                    }
                }
                actorIndex++;
            }
        }

        /// <summary>
        /// Moves a puppet by the given step and faces it along that step. Crossing a cell edge at
        /// ±100000 moves it into the next cell at the opposite edge, ∓99900, with up to ±100 of
        /// random jitter on the other axis. For example, X = 100050 in grid (2, 0) becomes X =
        /// -99900 in grid (3, 0). At most one edge crossing is handled per call.
        /// </summary>
        private void moveActor(Puppet s, Vector2 move)
        {
            s.position += move;
            s.rotation = SCREEN_MANAGER.VectorToAngle(move);
            if (s.position.X > 100000)
            {
                s.grid = new Point(s.grid.X + 1, s.grid.Y);
                s.position.X = -99900;
                s.position.Y += (float)(RANDOM.NextDouble() * 200.0 - 100.0);
                insertMovedActor(s);
                return;
            }
            if (s.position.Y > 100000)
            {
                s.grid = new Point(s.grid.X, s.grid.Y + 1);
                s.position.Y = -99900;
                s.position.X += (float)(RANDOM.NextDouble() * 200.0 - 100.0);
                insertMovedActor(s);
                return;
            }
            if (s.position.X < -100000)
            {
                s.grid = new Point(s.grid.X - 1, s.grid.Y);
                s.position.X = 99900;
                s.position.Y += (float)(RANDOM.NextDouble() * 200.0 - 100.0);
                insertMovedActor(s);
                return;
            }
            if (s.position.Y < -100000)
            {
                s.grid = new Point(s.grid.X, s.grid.Y - 1);
                s.position.Y = 99900;
                s.position.X += (float)(RANDOM.NextDouble() * 200.0 - 100.0);
                insertMovedActor(s);
            }
        }

        //these are called both locally and on ships independently to insert actors into the update lists so this is mostly a non-specific solution
        public void insertMovedActor(Puppet s)
        {
            // Used for puppets whose cell may have changed. If the new cell is loaded, the puppet
            // becomes a database query and leaves the global tables; otherwise it is moved between
            // puppetGrids lists.
            foreach (BattleSessionSP session in openSessions)
            {
                if (session.grid == s.grid) //check to see if we moved out of the global simulation and into a sector that we have loaded
                {
                    database.queryActor(s);
                    removePuppet(s);
                    return;
                }
            }
            //move in local puppet grid
            if (s.grid != s.oldGrid)
            {
                // The old cell's list loses the puppet, and the cell key is dropped once its list
                // is empty.
                if (puppetGrids.ContainsKey(s.oldGrid))
                {
                    List<Puppet> queue = puppetGrids[s.oldGrid];
                    queue.Remove(s);
                    if (queue.Count == 0)
                        puppetGrids.Remove(s.oldGrid);
                }
                //move in grid - be careful of reference identity equality in next line!
                if (!puppetGrids.ContainsKey(s.grid))
                    puppetGrids[s.grid] = new List<Puppet>();
                // Point is a value type, so the cell key matches by X and Y rather than by object
                // identity.
                puppetGrids[s.grid].Add(s);
            }
        }

        //store new local data in local register if loaded
        public override void globalPlaceShip(Ship s)
        {
            // Places a ship directly into a loaded session, using an exact type match to choose
            // stations, ore rocks or plain ships. Plain ships also init their cosm and are
            // announced to their faction's controller. When no session holds the ship's cell, the
            // database turns it into a puppet instead.
            foreach (BattleSession session in openSessions)
            {
                if (session.grid == s.grid)
                {
                    if (s.GetType() == typeof(Station))
                    {
                        session.stations.Add(s as Station);
                    }
                    else if (s.GetType() == typeof(OreRock))
                    {
                        session.allShips[s.id] = s;
                        session.ore.Add(s as OreRock);
                    }
                    else if (s.GetType() == typeof(Ship))
                    {
                        session.addLocalShip(s, SessionEntry.flyin);
                        if (s.cosm != null)
                            s.cosm.init();
                        foreach (FactionControllerRev2 contr in factions)
                        {
                            if (contr.faction == s.faction)
                                contr.receiveActivatedShip(s);
                        }
                    }
                    return;
                }
            }
            database.getPuppet(s); //puppet wants to be a ship
        }

        private void removePuppet(Puppet p)
        {
            // The cell list is looked up by the puppet's current grid, and the cell key is dropped
            // once its list is empty.
            puppets.Remove(p.id);
            puppetUpdateList.Remove(p);
            if (puppetGrids.ContainsKey(p.grid))
            {
                List<Puppet> recursionList = puppetGrids[p.grid];
                recursionList.Remove(p);
                if (recursionList.Count == 0)
                    puppetGrids.Remove(p.grid);
            }
        }

        /// <summary>
        /// Registers a puppet in all three puppet tables and notifies each controller of its
        /// faction. The dictionary write replaces any entry with the same id.
        /// </summary>
        private void addPuppet(Puppet p)
        {
            //do not allow duplicates
            puppets[p.id] = p;
            puppetUpdateList.Add(p);
            if (!puppetGrids.ContainsKey(p.grid))
                puppetGrids[p.grid] = new List<Puppet>();
            puppetGrids[p.grid].Add(p);
            foreach (FactionControllerRev2 contr in factions)
            {
                if (contr.faction == p.faction)
                    contr.receiveStoredActor(p);
            }
        }

        //this should reconstruct the ship based on WorldActor data and re-inject those crew into a new puppet game instance.
        public override Puppet spawnActor(WorldActor s)
        {
            // The database rebuilds the puppet from the actor. A null result registers nothing;
            // otherwise the puppet goes into the id table and update list, but not into
            // puppetGrids.
            Puppet result = database.spawnActor(s);
            if (result != null)
            {
                puppets[result.id] = result;
                puppetUpdateList.Add(result);
            }
            return result;
        }

        public override void requestBackup(WorldActor w)
        {
            database.manualBackups.Enqueue(w);
        }
        //be careful!! this has to call WorldActor nondestruct writer to make sure crew are not in the ship variable
        public override void requestBackup(Ship s)
        {
            // The ship is written out and read back as a WorldActor, so the backup is built from
            // serialized data rather than from the live ship object.
            using (MemoryStream str = new MemoryStream(WorldActor.nondestructWriteShip(s)))
            {
                using (BinaryReader read = new BinaryReader(str))
                {
                    WorldActor temp = new WorldActor(read);
                    database.manualBackups.Enqueue(temp);
                }
            }
        }

        /// <summary>
        /// Returns the open session for a cell, or opens one and blocks until the database has gone
        /// idle. Puppets in that cell leave the global tables and are queried as actors, and
        /// processIncomingData then applies their results and the terrain before the session is
        /// returned.
        /// </summary>
        public override BattleSession getSession(Point p)
        {
            foreach (BattleSession session in openSessions)
            {
                if (session.grid == p)
                    return session;
            }
            BattleSessionSP temp = new BattleSessionSP();
            temp.oreTracker = oreTracker;
            temp.grid = p;
            temp.gateName = null;
            openSessions.Add(temp);
            applySessionLight(temp);
            database.queryTerrain(p);
            List<Puppet> loaded = new List<Puppet>();
            foreach (Puppet s in puppetUpdateList)
            {
                if (s.grid == p)
                    loaded.Add(s);
            }
            foreach (Puppet ld in loaded)
            {
                puppets.Remove(ld.id);
                puppetUpdateList.Remove(ld);
            }
            // Only puppets whose cell is exactly p are taken out of the global simulation here;
            // neighbouring cells are untouched.
            database.queryActors(loaded);
            database.idleSpinSync();
            processIncomingData(); //grabs the new session
            return temp;
        }

        public BattleSession getSessionAsync(Point p)
        {
            foreach (BattleSession session in openSessions)
            {
                if (session.grid == p)
                    return session;
            }
            // Same setup as getSession but without waiting, so the session starts empty and fills
            // in over the following frames.
            BattleSessionSP temp = new BattleSessionSP();
            temp.oreTracker = oreTracker;
            temp.grid = p;
            temp.gateName = null;
            openSessions.Add(temp);
            applySessionLight(temp);
            database.queryTerrain(p);
            List<Puppet> loaded = new List<Puppet>();
            foreach (Puppet s in puppetUpdateList)
            {
                if (s.grid == p)
                    loaded.Add(s);
            }
            foreach (Puppet ld in loaded)
            {
                puppets.Remove(ld.id);
                puppetUpdateList.Remove(ld);
            }
            database.queryActors(loaded);
            return temp; //will be back next frame unless the player is lagging
        }

        private void pullRegionsGeneratedAsync()
        {
            GridRegion temp;
            // Later results for the same region location replace earlier ones.
            while (database.regionsGenerated.TryDequeue(out temp))
                regions[temp.location] = temp;
        }

        public override Color getBackdropKey(Point p)
        {
            // If no region covering the cell has arrived yet, the base class's backdrop key is
            // used.
            GridRegion s = getRegion(p);
            if (s != null)
                return s.getKey(p);
            return base.getBackdropKey(p);
        }

        private GridRegion getRegion(Point p)
        {
            // Pending regions are pulled first so a region that has just finished generating is
            // found on this call.
            Point regionKey = GridRegion.getRegionPoint(p);
            pullRegionsGeneratedAsync();
            GridRegion result;
            if (regions.TryGetValue(regionKey, out result))
                return result;
            return null;
        }

        /// <summary>
        /// Lets every faction populate newly generated terrain, then either places it into the open
        /// session for that cell or sends it back for storage.
        /// </summary>
        private void firstTimeFactionGenerate(SectorTerrainList terrain)
        {
            foreach (FactionControllerRev2 faction in factions)
                faction.generateGrid(terrain);
            foreach (BattleSessionSP session in openSessions)
            {
                if (session.grid == terrain.grid)
                {
                    placeSessionTerrain(terrain);
                    return;
                }
            }
            database.storeTerrainChanges(terrain);
        }

        /// <summary>
        /// Builds a loaded session's terrain from a terrain list. It loads the art sources, creates
        /// SpaceTerrain items batch by batch, and reads the points of interest into gate and
        /// interdictor data before building the cloud geometry and ore.
        /// </summary>
        private void placeSessionTerrain(SectorTerrainList terrain)
        {
            foreach (BattleSessionSP session in openSessions)
            {
                if (session.grid == terrain.grid)
                {
                    session.terrainInfo = terrain;
                    foreach (string s in terrain.uniqueSources)
                    {
                        if (s != null && BACKDROP.sectorArt.ContainsKey(s))
                            BACKDROP.sectorArt[s].load();
                    }
                    // Batch q uses the TextureBatch named textureSources[q], the asset at
                    // textureIndex[q] within it, and every placement listed in items[q]. Bump,
                    // specular and emissive maps are optional per batch and stay null when absent.
                    session.terrainBatches = terrain.textureIndex.Length;
                    for (int q = 0; q < terrain.textureIndex.Length; q++)
                    {
                        TextureBatch batch = BACKDROP.sectorArt[terrain.textureSources[q]];
                        Texture2D dif = null;
                        Texture2D bump = null;
                        Texture2D spec = null;
                        Texture2D emit = null;
                        dif = batch.assetDifs[terrain.textureIndex[q]];
                        if (batch.assetBumps != null)
                            bump = batch.assetBumps[terrain.textureIndex[q]];
                        if (batch.assetSpecs != null)
                            spec = batch.assetSpecs[terrain.textureIndex[q]];
                        if (batch.assetEmits != null)
                            emit = batch.assetEmits[terrain.textureIndex[q]];
                        bool[] collides = batch.assetCollides[terrain.textureIndex[q]];
                        float radius = batch.assetRadius[terrain.textureIndex[q]];
                        bool dig = batch.assetDiggable[terrain.textureIndex[q]];
                        TerrainChunk[] chunks = batch.assetChunks[terrain.textureIndex[q]];
                        foreach (TerrainItemTeplate it in terrain.items[q])
                        {
                            session.terrain.Add(new SpaceTerrain(terrain.textureSources[q], dif, bump, spec, emit, collides, it.position, it.rotation, radius, dig, chunks, q));
                        }
                    }
                    session.pointsOfInterest = terrain.interestPoints;
                    session.valuesOfInterest = terrain.interestValues;
                    session.gateName = null;
                    if (session.valuesOfInterest != null)
                    {
                        // Interest values are matched lowercased. A value that starts with "gate",
                        // contains "active" and does not contain "destonly" sets the gate name and
                        // spot, and a later match overwrites an earlier one.
                        for (int q = 0; q < session.valuesOfInterest.Length; q++)
                        {
                            string value = session.valuesOfInterest[q].ToLower();
                            if (value.StartsWith("gate") && value.Contains("active") && !value.Contains("destonly"))
                            {
                                session.gateName = value;
                                session.gateSpot = session.pointsOfInterest[q];
                            }
                            else if (value.StartsWith("interdict_"))
                            {
                                // For interdictors, the text after the last underscore is the
                                // range. "interdict_5000" gives 5000, and a value that does not
                                // parse gives 10000. The position and range are packed into one
                                // Vector3 as (x, y, range).
                                value = value.Split('_').Last();
                                float range;
                                if (!float.TryParse(value, out range))
                                    range = 10000f;
                                Vector3 pass = new Vector3(session.pointsOfInterest[q], range);
                                session.interdictors.Add(pass);
                            }
                        }
                    }
                    session.buildCloudGeometry();
                    session.initializeOre();
                }
            }
        }

        //pull actors to world database, generate terrain, store in 'terrainStore' of database
        private void storeSession(BattleSession session)
        {
            // Moves visitors out first, releases the sector's art, and turns stations and ships
            // back into puppets before storing terrain and point-of-interest data.
            if (session.GetType() == typeof(BattleSessionSP))
                (session as BattleSessionSP).deportVisitors();
            SectorTerrainList terrain = session.terrainInfo;
            if (terrain != null)
            {
                foreach (string s in terrain.uniqueSources)
                {
                    if (s != null && BACKDROP.sectorArt.ContainsKey(s))
                        BACKDROP.sectorArt[s].release();
                }
            }
            foreach (Station station in session.stations)
            {
                database.getPuppet(station);
            }
            foreach (Ship ship in session.allShips.Values)
            {
                // Ships with fadeOutTimer strictly between -5 and 30 are treated as lost rather
                // than stored: their faction is told, their id is returned and they leave the
                // flotilla list. All other ships become puppets.
                if (ship.fadeOutTimer > -5f && ship.fadeOutTimer < 30f)
                {
                    foreach (FactionControllerRev2 contr in factions)
                    {
                        if (contr.faction == ship.faction)
                            contr.receiveLostShip(ship);
                    }
                    returnedIDs.Enqueue(ship.id);
                    flotillas.Remove(ship.id);
                }
                else
                    database.getPuppet(ship);
            }
            // Shards are not kept; only their ids go back into the returned-id queue.
            foreach (Shard shard in session.shards)
                returnedIDs.Enqueue(shard.id);
            database.storeTerrainChanges(terrain);
            database.storePOIData(session.grid, session.cargo, session.icons);
        }

        public override void purgeStationData(ulong id)
        {
            database.purgeStationData(id);
        }

        /// <summary>
        /// Queues ids, puppets, factions, ore, economy and the player for saving; each step adds to
        /// savingItems except the id and player saves.
        /// </summary>
        private void periodicSaveAllAsync()
        {
            saveIDs();
            saveAllPuppets();
            saveAllFactions();
            saveOre();
            saveEconomy();
            savePlayer();
        }

        /// <summary>
        /// Queues the given game bytes together with ids, puppets, factions, ore and economy; the
        /// game save adds one to savingItems.
        /// </summary>
        public void saveGamedata(byte[] data)
        {
            saveIDs();
            savingItems++;
            database.gameSaved.Enqueue(data);
            saveAllPuppets();
            saveAllFactions();
            saveOre();
            saveEconomy();
        }

        public void saveGauntlet()
        {
            // savingItems is raised before the data is queued, so the pending count already covers
            // this save when the database reports it.
            savingItems++;
            using (MemoryStream str = new MemoryStream())
            {
                using (BinaryWriter write = new BinaryWriter(str))
                {
                    gauntlet.writeData(write);
                    byte[] data = str.ToArray();
                    database.gauntletSaved.Enqueue(data);
                }
            }
        }

        private void saveAllPuppets()
        {
            // The pending count grows by the puppet table's size, while the database gets a
            // separate copy of the update list, which is its own list object.
            savingItems += puppets.Count;
            List<Puppet> queue = new List<Puppet>();
            foreach (Puppet p in puppetUpdateList)
                queue.Add(p);
            database.storePuppets(queue);
            saveTimer = 0;
        }

        private void saveIDs()
        {
            // lastID is raised by one and appended as the last entry, and readIDs reverses this.
            // With lastID 500 the stored array ends in 501, and reading it back sets lastID to 501
            // - 1 = 500. The append is skipped when the increment produces 0.
            lastID++;
            if (lastID != 0)
                availableIDs.Enqueue(lastID);
            ulong[] ids = availableIDs.ToArray();
            database.storeIDs(ids);
        }

        private void readIDs(ulong[] ids)
        {
            // Replaces the whole id pool under a lock. The array must hold at least one element,
            // since its last element is the counter and all earlier elements are free ids.
            lock (this)
            {
                availableIDs = new ConcurrentQueue<ulong>();
                int q = ids.Length - 1;
                for (int a = 0; a < q; a++)
                    availableIDs.Enqueue(ids[a]);
                lastID = ids[q];
                lastID--;
            }
        }

        private void saveAllFactions()
        {
            // One pending save is counted per faction controller queued.
            savingItems += factions.Count;
            foreach (FactionControllerRev2 faction in factions)
                database.factionSaves.Enqueue(faction);
            saveTimer = 0;
        }

        private void saveOre()
        {
            // The ore tracker is written to bytes in memory and queued, adding one pending save.
            savingItems++;
            using (MemoryStream str = new MemoryStream())
            {
                using (BinaryWriter write = new BinaryWriter(str))
                {
                    oreTracker.writeData(write);
                    byte[] data = str.ToArray();
                    database.oreSaved.Enqueue(data);
                }
            }
        }

        private void saveEconomy()
        {
            // The economy is serialized the same way as ore and queued, adding one pending save.
            savingItems++;
            using (MemoryStream str = new MemoryStream())
            {
                using (BinaryWriter write = new BinaryWriter(str))
                {
                    economy.writeData(write);
                    byte[] data = str.ToArray();
                    database.economySaved.Enqueue(data);
                }
            }
        }

        /// <summary>
        /// Waits for the database to go idle and drains its results before starting shutdown with
        /// the current puppet list. It then queues the player, gauntlet, factions, ore, economy and
        /// game, stores every open session and saves ids, and only after that shuts down the
        /// database and the base world.
        /// </summary>
        public override void shutdown()
        {
            database.idleSpinSync();
            processIncomingData(); //basically, wait for anything to finish back up before killing the lists
            database.beginShutdown(puppetUpdateList);
            savePlayer(); //make sure to save the player first in case they are in one of the actor lists
            if (gauntlet != null)
            {
                saveGauntlet();
                gauntlet.shutDown();
            }
            saveAllFactions();
            saveOre();
            saveEconomy();
            if (PLAYER.currentGame != null)
            {
                database.gameSaved.Enqueue(PLAYER.currentGame.writeData());
                PLAYER.currentGame = null;
            }
            // The player's ship is taken out of its session before sessions are stored, so
            // storeSession does not turn it into a puppet. PLAYER.currentSession must be set
            // whenever a current ship exists here.
            if (PLAYER.currentShip != null && PLAYER.currentSession.allShips.ContainsValue(PLAYER.currentShip))
                PLAYER.currentSession.allShips.Remove(PLAYER.currentShip.id); //don't allow player ship to save to puppet database!!
            // Sessions are removed one at a time with First and Remove, which avoids changing
            // openSessions inside a foreach.
            while (openSessions.Count > 0)
            {
                BattleSessionSP store = openSessions.First();
                openSessions.Remove(store);
                storeSession(store);
            }
            saveIDs();
            database.shutdown();
            base.shutdown();
        }

        /// <summary>
        /// Frees the ship's id, deletes its database record, tells the matching faction controllers
        /// and drops it from the flotilla list.
        /// </summary>
        public override void returnShip(Ship s)
        {
            returnedIDs.Enqueue(s.id);
            database.deleteRecord(s.id);
            foreach (FactionControllerRev2 contr in factions)
            {
                if (contr.faction == s.faction)
                    contr.receiveLostShip(s.id);
            }
            flotillas.Remove(s.id);
        }

        /// <summary>
        /// Same as the ship overload, but also removes the puppet from the id table and update
        /// list; puppetGrids is not touched.
        /// </summary>
        public override void returnShip(Puppet s)
        {
            returnedIDs.Enqueue(s.id);
            database.deleteRecord(s.id);
            foreach (FactionControllerRev2 contr in factions)
            {
                if (contr.faction == s.faction)
                    contr.receiveLostShip(s.id);
            }
            flotillas.Remove(s.id);
            puppets.Remove(s.id);
            puppetUpdateList.Remove(s);
        }

        public override List<POEIcon> getIcons(Point grid)
        {
            List<POEIcon> result;
            // Returns null when no icons are recorded for the cell.
            icons.TryGetValue(grid, out result);
            return result;
        }

        public override void setIcons(Point grid, List<POEIcon> c)
        {
            // Replaces the cell's icon list outright instead of merging into it.
            icons[grid] = c;
        }

        private void applySessionData(POIResults result)
        {
            if (result.icons != null)
                icons[result.grid] = result.icons;
            // found stays true when no open session matches the result's cell; only then is the
            // data sent to the database for storage.
            bool found = true;
            foreach (BattleSession session in openSessions)
            {
                if (session.grid == result.grid)
                {
                    session.icons = result.icons;
                    session.cargo = result.cargoPods;
                    found = false;
                    break;
                }
            }
            if (found)
                database.storePOIData(result);
        }

        private void spawnFlotilla()
        {
            // Picks a flotilla file at random. If that file already has a spawn count, it walks
            // the list cyclically from the next index, taking the first file with no count or else
            // the lowest count seen. With files A, B, C, counts A:2 and B:1, and A picked first, B
            // wins with 1, then C, having no count, is taken.
            if (freeFlotillaFiles == null || freeFlotillaFiles.Count == 0)
                return;
            int x = RANDOM.Next(freeFlotillaFiles.Count);
            string pick = freeFlotillaFiles[x];
            if (flotillaSpawns.ContainsKey(pick))
            {
                int crown = flotillaSpawns[pick];
                for (int w = 0; w < freeFlotillaFiles.Count; w++)
                {
                    x++;
                    if (x >= freeFlotillaFiles.Count)
                        x = 0;
                    if (!flotillaSpawns.ContainsKey(freeFlotillaFiles[x]))
                    {
                        pick = freeFlotillaFiles[x];
                        break;
                    }
                    else if (flotillaSpawns[freeFlotillaFiles[x]] < crown)
                    {
                        crown = flotillaSpawns[freeFlotillaFiles[x]];
                        pick = freeFlotillaFiles[x];
                    }
                }
            }
            FlotillaCache loaded = new FlotillaCache(pick);
            if (loaded.load())
            {
                // The flotilla's faction comes from its first actor, and each controller with that
                // faction is asked to spawn it. A nonzero result id is tracked.
                ulong faction = loaded.actors.First().faction;
                foreach (FactionControllerRev2 controller in factions)
                {
                    if (controller.faction == faction)
                    {
                        ulong result = controller.spawnRoamingFlotilla(loaded);
                        if (result != 0)
                            flotillas.Add(result);
                    }
                }
            }
        }

        private void checkFlotillas()
        {
            // Sorts flotilla files into free roaming ones and fixed ones tied to map locations. It
            // runs once per world because freeFlotillaFiles is non-null afterwards, even when
            // empty.
            freeFlotillaFiles = new List<string>();
            string[] loaded = DATA_FOLDER.getFiles("*.flt");
            if (loaded == null || loaded.Length == 0)
            {//if we couldn't find flotillas, don't spawn them
                flotillaCountPreference = 0;
                return;
            }
            foreach (string flt in loaded)
            {
                // Files in a directory ending in "Data" are always free. Elsewhere, .bdm maps in
                // the same directory supply fixed locations.
                if (!Path.GetDirectoryName(flt).EndsWith("Data"))
                {//only deal with flotillas outside the data folder
                    string[] forceMaps = Directory.GetFiles(Path.GetDirectoryName(flt), "*.bdm");
                    if (forceMaps != null && forceMaps.Length > 0)
                    {
                        //get a list of fixed locations from all terrain maps
                        List<Point> locations = new List<Point>();
                        foreach (string s in forceMaps)
                        {
                            string[] splits = Path.GetFileNameWithoutExtension(s).Split('_');
                            // Map names must split on '_' into exactly two integers, which give
                            // the grid offset passed to BACKDROP.getPointList.
                            if (splits.Length == 2)
                            {
                                int x, y;
                                if (int.TryParse(splits[0], out x) && int.TryParse(splits[1], out y))
                                {
                                    List<Point> query = BACKDROP.getPointList(new Point(x, y), s);
                                    if (query != null)
                                    {
                                        foreach (Point q in query)
                                            locations.Add(q);
                                    }
                                }
                            }
                        }
                        if (locations.Count > 0)
                        {
                            // A flotilla with fixed locations is spawned at most once, at those
                            // locations, and is never added to the free list.
                            if (!spawnedSpecialFlotillas.Contains(flt))
                            {
                                spawnedSpecialFlotillas.Add(flt);
                                FlotillaCache loadedFlotilla = new FlotillaCache(flt);
                                if (loadedFlotilla.load())
                                {
                                    ulong faction = loadedFlotilla.actors.First().faction;
                                    foreach (FactionControllerRev2 controller in factions)
                                    {
                                        if (controller.faction == faction)
                                            controller.spawnFixedFlotilla(loadedFlotilla, locations);
                                    }
                                }
                            }
                        }
                        else
                            freeFlotillaFiles.Add(flt);
                    }
                    else
                        freeFlotillaFiles.Add(flt);
                }
                else
                    freeFlotillaFiles.Add(flt);
            }
            // Allows two roaming flotillas per free file, capped at 24. For example, 5 free files
            // give 10, and 20 give 24.
            flotillaCountPreference = Math.Min(24, freeFlotillaFiles.Count * 2);
        }

        //for shits and giggles, players have the potential to assasinate one another by purchasing a flotilla, giving it a fake name, and launching it at someone.
        public ulong spawnFlotillaForAssasin(string name)
        {
            // Picks a flotilla file the same way as spawnFlotilla, adds a crew member with the
            // given name to its first actor, and spawns it roaming. It returns the spawned
            // flotilla's id, or 0 when nothing is spawned or any step throws.
            if (freeFlotillaFiles == null || freeFlotillaFiles.Count == 0)
                return 0;
            int x = RANDOM.Next(freeFlotillaFiles.Count);
            string pick = freeFlotillaFiles[x];
            if (flotillaSpawns.ContainsKey(pick))
            {
                int crown = flotillaSpawns[pick];
                for (int w = 0; w < freeFlotillaFiles.Count; w++)
                {
                    x++;
                    if (x >= freeFlotillaFiles.Count)
                        x = 0;
                    if (!flotillaSpawns.ContainsKey(freeFlotillaFiles[x]))
                    {
                        pick = freeFlotillaFiles[x];
                        break;
                    }
                    else if (flotillaSpawns[freeFlotillaFiles[x]] < crown)
                    {
                        crown = flotillaSpawns[freeFlotillaFiles[x]];
                        pick = freeFlotillaFiles[x];
                    }
                }
            }
            FlotillaCache loaded = new FlotillaCache(pick);
            ulong result = 0;
            if (loaded.load())
            {
                try
                {
                    // Crew ids are bytes, so a crew array of length 255 is treated as full and
                    // nothing is spawned.
                    if (loaded.actors[0].data.crew.Length == 255)
                        return 0;
                    if (loaded.actors[0].data.unplacedCrew == null)
                    {
                        byte avail = 0;
                        bool check = true;
                        // Finds the smallest id not used by the placed crew by repeating passes
                        // until one finds no match. With ids 0, 1, 3, the first pass moves avail
                        // from 0 to 2, and the second pass finds no match, so 2 is used.
                        while (check)
                        {
                            check = false;
                            if (loaded.actors[0].data.crew != null)
                            {
                                foreach (Crew occupied in loaded.actors[0].data.crew)
                                {
                                    if (avail == occupied.id)
                                    {
                                        avail++;
                                        check = true;
                                    }
                                }
                            }
                        }
                        Crew[] awaiting = new Crew[1];
                        awaiting[0] = new Crew();
                        awaiting[0].name = name;
                        awaiting[0].faction = loaded.actors[0].faction;
                        awaiting[0].team = loaded.actors[0].dominantTeam;
                        awaiting[0].id = avail;
                        loaded.actors[0].data.unplacedCrew = awaiting;
                    }
                    else
                    {
                        // With unplaced crew present, the new member goes first in a grown array,
                        // and its id starts one above the highest unplaced id. For example, ids 2
                        // and 5 give 6.
                        Crew[] unplaced = loaded.actors[0].data.unplacedCrew;
                        if (unplaced.Length == 255)
                            return 0;
                        Crew[] newCrew = new Crew[unplaced.Length + 1];
                        newCrew[0] = new Crew();
                        newCrew[0].name = name;
                        newCrew[0].faction = loaded.actors[0].faction;
                        newCrew[0].team = loaded.actors[0].dominantTeam;
                        byte newID = 0;
                        for (int q = 0; q < unplaced.Length; q++)
                        {
                            newCrew[q + 1] = unplaced[q];
                            if (unplaced[q].id >= newID)
                                newID = (byte)(unplaced[q].id + 1);
                        }
                        for (int q = 0; q < unplaced.Length; q++)
                        {
                            if (unplaced[q].id == newID)
                            {
                                newID++;
                                q = 0;
                            }
                        }
                        newCrew[0].id = newID;
                        loaded.actors[0].data.unplacedCrew = newCrew;
                    }
                }
                catch(Exception)
                {
                    return 0;
                }
                // Spawning works as in spawnFlotilla: every controller of the first actor's
                // faction is asked, and a nonzero result is tracked as a flotilla.
                ulong faction = loaded.actors.First().faction;
                foreach (FactionControllerRev2 controller in factions)
                {
                    if (controller.faction == faction)
                    {
                        result = controller.spawnRoamingFlotilla(loaded);
                        if (result != 0)
                            flotillas.Add(result);
                    }
                }
            }
            return result;
        }

        //client-required drawing method for new backdrops
        public override void draw(SpriteBatch batch)
        {
            // Renders at most one queued region per draw call with the sprite batch, then hands it
            // back to the database through renderCompleted.
            GridRegion r;
            if (database.needsRendering.TryDequeue(out r))
            {
                r.doGPUMagic(batch);
                database.renderCompleted.Enqueue(r);
            }
        }
    }
}
