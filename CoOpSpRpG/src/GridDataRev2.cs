/*
 * Holds one world grid cell and moves it between memory and disk: stations, ships and shards,
 * terrain, map icons, economy nodes, cargo pods and a biome. A cell with no .pop file is built
 * fresh: the generator chosen by gridValue makes the terrain, and the terrain's interest points
 * become icons, station actors and economy nodes. A saved cell is read back from the X_Y.pop,
 * X_Y.grid and X_Y.bio files under savePath. preload reads the mobile population early, prepare
 * brings terrain and art into memory, and store or tryStore write terrain and stations before
 * dropping them, with the loaded flag gating each step.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using WaywardExtensions;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// One grid cell of the world map; every file it reads or writes is named after location, so
    /// two instances with the same location and savePath work on the same files.
    /// </summary>
    public class GridDataRev2
    {
        /// <summary>
        /// Key passed to BACKDROP.getGenerator to pick the terrain generator; its alpha byte goes
        /// to the generator, and all four bytes are written near the start of the .pop file and
        /// read back from it.
        /// </summary>
        public Color gridValue;
        public Texture2D icon;
        public Vector2 iconOrigin;
        /// <summary>
        /// Passed unchanged to the terrain generator together with gridValue.A and the cell
        /// coordinates.
        /// </summary>
        public float noiseSample;
        /// <summary>
        /// Generator last looked up for gridValue; when the lookup gives null, no terrain is built
        /// and the cell gets no icons or stations from generation.
        /// </summary>
        public TerrainGenerator generater;
        /// <summary>
        /// Ships and shards, filled by Add, generate and loadActors. It survives
        /// clearTerrainMemory, so prepare treats a null here as a cell whose population was never
        /// read.
        /// </summary>
        public List<WorldActor> mobilePopulation;
        /// <summary>
        /// Stations of this cell; saved in the .grid file and set to null by clearTerrainMemory.
        /// </summary>
        public List<WorldActor> population;
        /// <summary>
        /// Generated or loaded terrain; null when there is no generator, when generation failed, or
        /// after clearTerrainMemory. Its uniqueSources decide which sector art is loaded and
        /// released.
        /// </summary>
        public SectorTerrainList terrain;
        /// <summary>
        /// Grid coordinates that form the file names, so location (3, -2) reads and writes
        /// 3_-2.pop, 3_-2.grid and 3_-2.bio.
        /// </summary>
        public Point location;
        /// <summary>
        /// Map icons for interest points, built by makeIcons and makeEconomyStations or read from
        /// the .pop file; stays null until the first icon is added.
        /// </summary>
        public List<POEIcon> icons;
        /// <summary>
        /// Economy nodes keyed by the id of the station actor each belongs to, and reported to
        /// world.economy after generation or loading.
        /// </summary>
        public Dictionary<ulong, EconomyNode> economy;
        public World world;
        public BattleSession session;
        public BiomeData biome;
        /// <summary>
        /// Cargo pods written after the terrain in the .grid file; null when none were read or
        /// added.
        /// </summary>
        public List<CargoPod> cargoPods;

        /// <summary>
        /// True while terrain and art are held in memory; prepare sets it, store, tryStore and
        /// clearTerrainMemory clear it, so a second prepare on a loaded cell does no work.
        /// </summary>
        public bool loaded;

        //can be null
        private string savePath;

        #region population

        /// <summary>
        /// Only records coordinates, save folder and world; nothing is read or generated until
        /// preload or prepare runs.
        /// </summary>
        public GridDataRev2(Point p, string saveFolder, World w)
        {
            world = w;
            location = p;
            savePath = saveFolder;
        }

        //creates all missing resources
        public void preload()
        {
            // Early setup step that reads or builds only as much as this cell needs before it is
            // shown.
            string popFileName = location.X.ToString() + "_" + location.Y.ToString() + ".pop";

            // An existing .pop file marks a cell saved before, so only its mobile population,
            // economy nodes and icons are read here.
            if (File.Exists(Path.Combine(savePath, popFileName)))
            {
                loadActors();
                // loaded stays false because terrain was not read; a later prepare reads the .grid
                // file and the art.
                loaded = false;
            }
            else
            {
                // No save exists, so the whole cell is generated and its art loaded at once,
                // leaving nothing for prepare to do.
                generate();
                loadTextures();
                loaded = true;
            }
        }

        //cleans destructable memory
        //true if clean up is needed
        public bool prepare()
        {
            // Terrain is already in memory, so there is nothing to load and no clean-up is
            // reported.
            if (loaded)
                return false;
            // Set before any loading so that the regenerate call in the catch below, which calls
            // prepare again, sees loaded as true and goes on to rebuild instead of looping back.
            loaded = true;

            // A null mobile population means preload never read this cell: with a .pop file
            // everything is read now, otherwise the cell is generated and true is returned.
            if (mobilePopulation == null)
            {
                string popFileName = location.X.ToString() + "_" + location.Y.ToString() + ".pop";

                if (File.Exists(Path.Combine(savePath, popFileName)))
                {
                    // Alerts that the population was not read before prepare, then reads terrain,
                    // actors and art in that order.
                    SCREEN_MANAGER.alerts.Enqueue("\ngrid population init failed: " + location.ToString());
                    loadTerrain();
                    loadActors();
                    loadTextures();
                }
                else
                {
                    generate();
                    loadTextures();
                    // True tells the caller that new content was created rather than read back.
                    return true;
                }
            }
            else if (CONFIG.debugMap)
            {
                // With debugMap set, a failure while reading the .grid file is not caught and the
                // exception reaches the caller.
                loadTerrain();
                loadTextures();
            }
            else
            {
                // Outside debugMap a missing or unreadable .grid file is reported as two alerts
                // and the cell is rebuilt through regenerate, which proceeds because loaded is
                // already true; true is then returned.
                try
                {
                    loadTerrain();
                    loadTextures();
                }
                catch (Exception e)
                {
                    SCREEN_MANAGER.alerts.Enqueue("\ngrid terrain load fail: " + location.ToString());
                    SCREEN_MANAGER.alerts.Enqueue(e.Message);
                    regenerate(PLAYER.currentGame);
                    loadTextures();
                    return true;
                }
            }

            // False means saved content was read back and nothing new was made.
            return false;
        }

        /// <summary>
        /// Throws away this cell's stations, icons, economy nodes and terrain and builds them again
        /// from the generator. It first calls prepare: if prepare returns true the cell was just
        /// generated, so nothing more is rebuilt and false is returned; otherwise the rebuild runs
        /// and true is returned. mobilePopulation and biome are left untouched.
        /// </summary>
        public bool regenerate(GameFile game)
        {
            if (prepare() == false)
            {
                // Each old station's id and position are reported to the game's agent tracker
                // before the list is replaced; skipped when there is no game or no station list.
                if (game != null && population != null)
                {
                    foreach (WorldActor a in population)
                        game.agentTracker.stationReplacementStarted(a.id, a.position);
                }

                population = new List<WorldActor>();
                icons = null;
                // Removing the location first lets makeEconomyStations register it again without
                // taking its double-generation branch.
                world.economy.generated.Remove(location);
                if(economy != null)
                {
                    // Each old node is purged from the world economy before the local dictionary
                    // is emptied, so the world stops tracking stations that no longer exist.
                    foreach (EconomyNode node in economy.Values)
                        world.economy.purge(node);
                    economy.Clear();
                }
                economy = new Dictionary<ulong, EconomyNode>();

                //release the textures
                if(terrain != null)
                {
                    // Releases the art loaded for the old terrain's sources; loadTextures at the
                    // end loads the art for the new terrain, so loads and releases stay paired.
                    foreach (string s in terrain.uniqueSources)
                    {
                        if (s != null && BACKDROP.sectorArt.ContainsKey(s))
                            BACKDROP.sectorArt[s].release();
                    }
                }
                terrain = null;

                generater = BACKDROP.getGenerator(gridValue);
                if (generater != null)
                {
                    // With debugExtensions set, generator exceptions propagate; otherwise a
                    // failure leaves terrain null and the cell is rebuilt with no terrain,
                    // interest icons or stations.
                    if (CONFIG.debugExtensions)
                    {
                        terrain = generater.generate(gridValue.A, noiseSample, location.X, location.Y);
                    }
                    else
                    {
                        try
                        {
                            terrain = generater.generate(gridValue.A, noiseSample, location.X, location.Y);
                        }
                        catch
                        {
                            terrain = null;
                        }
                    }
                }
                // Icons and stations both read terrain's interest lists, so they must run after
                // terrain is set.
                makeIcons();
                makeEconomyStations();
                loaded = true;
                loadTextures();

                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Adds one icon for each interest value that names an entry in BACKDROP.interestIcons,
        /// keyed by the lower-cased value and placed at the interestPoints entry with the same
        /// index. An icon with the same position and flag already in the list is skipped, so
        /// running this after icons were read from a .pop file does not duplicate them.
        /// </summary>
        private void makeIcons()
        {
            //terrain icons
            if (terrain != null && terrain.interestValues != null)
            {
                // interestValues and interestPoints are read with the same index, so they are
                // expected to have equal length.
                for (int i = 0; i < terrain.interestValues.Length; i++)
                {
                    string s = terrain.interestValues[i].ToLower();
                    if (s != null)
                    {
                        if (BACKDROP.interestIcons.ContainsKey(s))
                        {
                            if (icons == null)
                                icons = new List<POEIcon>();
                            POEIcon icon = BACKDROP.interestIcons[s];
                            icon.flag = s;
                            //grid offset
                            icon.position = terrain.interestPoints[i];
                            // Linear scan over the current icons; with n icons each new candidate
                            // costs up to n comparisons.
                            bool shouldAdd = true;
                            foreach (POEIcon poe in icons)
                            {
                                if (poe.position == icon.position && poe.flag == icon.flag)
                                {
                                    shouldAdd = false;
                                    break;
                                }
                            }
                            if (shouldAdd)
                                icons.Add(icon);
                        }
                    }
                }
            }
        }
        //this shit assumes that stations are being genned by grid and that the stations are all grid based
        private void makeEconomyStations()
        {
            // The location is recorded in world.economy.generated the first time; finding it
            // already there only sets a debug message, and stations are still built.
            if (world.economy.generated.Contains(location))
            {
                SCREEN_MANAGER.debug1 = "double economy generation error detected.";
            }
            else
                world.economy.generated.Add(location);//register that this grid has been economy gened

            //terrain icons
            if (terrain != null && terrain.interestValues != null)
            {
                // Every interest value is passed to addInterestPoint, whether or not it has an
                // icon. Icons here are appended without the position-and-flag check that makeIcons
                // makes.
                for (int i = 0; i < terrain.interestValues.Length; i++)
                {
                    string s = terrain.interestValues[i].ToLower();

                    #region low probability econ stations
                    // econ_random is swapped for a random tier-1 node name before both the icon
                    // lookup and addInterestPoint, so the chosen type decides both the icon and
                    // the station.
                    if (s == "econ_random" && world.economy != null)
                        s = Economy.getRandomT1Node();
                    #endregion
                    if (BACKDROP.interestIcons.ContainsKey(s))
                    {
                        if (icons == null)
                            icons = new List<POEIcon>();
                        POEIcon icon = BACKDROP.interestIcons[s];
                        icon.flag = s;
                        //grid offset
                        icon.position = terrain.interestPoints[i];
                        icons.Add(icon);
                    }
                    addInterestPoint(terrain.interestPoints[i], s);
                }
            }

            // Nodes are reported to the world economy once all stations of the cell have been
            // created.
            if (economy != null)
                foreach (EconomyNode node in economy.Values)
                    world.economy.report(node);
        }

        /// <summary>
        /// Maps an interest value to a station builder: tier-1 trade and processing stations,
        /// farms, three kinds of mine, and tier-2 goods factories, shipyard, trade hub and mall.
        /// The strings are distinct, so at most one builder runs; any other value adds nothing.
        /// Each builder appends to population and economy, so both must be non-null before this is
        /// called.
        /// </summary>
        private void addInterestPoint(Vector2 spot, string s)
        {
            //tier 1 stations
            if (s == "econ_trade_1")
                makeT1EconStation(spot, EconomicStationType.independent_trade);
            if (s == "econ_farm_1")
                makeFarmStation(spot);
            if (s == "econ_iron_mine_1")
                makeT1Mine(spot, EconomicStationType.iron_mine);
            if (s == "econ_gold_mine_1")
                makeT1Mine(spot, EconomicStationType.gold_mine);
            if (s == "econ_titanium_mine_1")
                makeT1Mine(spot, EconomicStationType.titanium_mine);
            if (s == "econ_smelter_1")
                makeT1EconStation(spot, EconomicStationType.smelter);
            if (s == "econ_alloy_smelter_1")
                makeT1EconStation(spot, EconomicStationType.alloy_smelter);
            if (s == "econ_refinery_1")
                makeT1EconStation(spot, EconomicStationType.refinery);
            if (s == "econ_parts_factory_1")
                makeT1EconStation(spot, EconomicStationType.parts_factory);
            if (s == "econ_materials_factory_1")
                makeT1EconStation(spot, EconomicStationType.materials_factory);
            if (s == "econ_materials_lab_1")
                makeT1EconStation(spot, EconomicStationType.materials_lab);
            if (s == "econ_electronics_lab_1")
                makeT1EconStation(spot, EconomicStationType.electronics_lab);

            //tier 2 stations
            if (s == "econ_goods_factory_a")
                makeT2Processing(spot, EconomicStationType.goods_factory_a);
            if (s == "econ_goods_factory_b")
                makeT2Processing(spot, EconomicStationType.goods_factory_b);
            if (s == "econ_goods_factory_c")
                makeT2Processing(spot, EconomicStationType.goods_factory_c);

            if (s == "econ_shipyard_2")
                makeT2Shipyard(spot, EconomicStationType.shipyard);
            if (s == "econ_trade_2")
                makeT2SmallHub(spot, EconomicStationType.independent_trade);
            if (s == "econ_mall_2")
                makeT2BigHub(spot, EconomicStationType.mega_mall);
        }
        /// <summary>
        /// Builds a station actor for a tier-1 economic type with one of three art sets picked at
        /// random, then registers an economy node of the given type under the actor's id. The steps
        /// are shared by the other station builders: identity and placement, art choice, copying
        /// each texture layer into a pooled colour array, an empty collision map, random loot, and
        /// the economy node.
        /// </summary>
        private void makeT1EconStation(Vector2 position, EconomicStationType type)
        {
            WorldActor a = new WorldActor();
            a.type = ActorType.station;
            a.position = position;
            a.rotation = RANDOM.randomRotation();
            // The station takes a new id from the world and uses the same value as its faction.
            a.id = world.getUID();
            a.faction = a.id;
            a.grid = location;

            //base station options
            Texture2D top = null; 
            Texture2D bot = null;
            Texture2D emit = null;
            Texture2D spec = null;
            Texture2D bump = null;

            // The switch covers results 0, 1 and 2; each picks the art, bump, emission and
            // specular entries of one BackdropArt slot plus a paired ShipBots texture.
            int r = RANDOM.Next(3);
            switch (r)
            {
                case 0:
                    top = SCREEN_MANAGER.BackdropArt[0][5];
                    bot = SCREEN_MANAGER.ShipBots[58];
                    bump = SCREEN_MANAGER.BackdropBump[0][5];
                    emit = SCREEN_MANAGER.BackdropEmit[0][5];
                    spec = SCREEN_MANAGER.BackdropSpec[0][5];
                    break;
                case 1:
                    top = SCREEN_MANAGER.BackdropArt[0][7];
                    bot = SCREEN_MANAGER.ShipBots[60];
                    bump = SCREEN_MANAGER.BackdropBump[0][7];
                    emit = SCREEN_MANAGER.BackdropEmit[0][7];
                    spec = SCREEN_MANAGER.BackdropSpec[0][7];
                    break;
                case 2:
                    top = SCREEN_MANAGER.BackdropArt[0][8];
                    bot = SCREEN_MANAGER.ShipBots[61];
                    bump = SCREEN_MANAGER.BackdropBump[0][8];
                    emit = SCREEN_MANAGER.BackdropEmit[0][8];
                    spec = SCREEN_MANAGER.BackdropSpec[0][8];
                    break;
            }

            // Size comes from the top texture and every other layer is read into an array of width
            // × height colours, so all five textures are expected to share that size; a 40 × 30
            // top gives 1200 slots per layer.
            a.width = top.Width;
            a.height = top.Height;
            int slots = a.width * a.height;

            a.top = COLOR_ARRAY.getArray(slots);
            top.GetData<Color>(a.top);

            a.bot = COLOR_ARRAY.getArray(slots);
            bot.GetData<Color>(a.bot);

            a.bump = COLOR_ARRAY.getArray(slots);
            bump.GetData<Color>(a.bump);

            a.emit = COLOR_ARRAY.getArray(slots);
            emit.GetData<Color>(a.emit);

            a.spec = COLOR_ARRAY.getArray(slots);
            spec.GetData<Color>(a.spec);

            // One collision flag per pixel slot, all starting false.
            a.collision = new bool[slots];

            CosmMetaData data = new CosmMetaData();
            // The count passed to LOOTBAG is RANDOM.Next(5) plus one, drawn from the station loot
            // table into the station's data.
            LOOTBAG.getLoot(RANDOM.Next(5) + 1, data, LOOTBAG.stationLoot);
            a.data = data;

            // population must already exist; generate and regenerate create it before stations are
            // built.
            population.Add(a);

            EconomyNode node = new EconomyNode(type);
            node.position = position; node.grid = location; node.id = a.id;
            // The node shares the actor's id, so writeActorData saves it under that id and the
            // readers rebuild the dictionary with the same keys.
            economy[node.id] = node;
        }
        /// <summary>
        /// Same build as makeT1EconStation, but with one fixed art set from slot 14 and ShipBots
        /// entry 69 instead of a random choice.
        /// </summary>
        private void makeT2Shipyard(Vector2 position, EconomicStationType type)
        {
            WorldActor a = new WorldActor();
            a.type = ActorType.station;
            a.position = position;
            a.rotation = RANDOM.randomRotation();
            a.id = world.getUID();
            a.faction = a.id;
            a.grid = location;

            //base station options
            Texture2D top = null;
            Texture2D bot = null;
            Texture2D emit = null;
            Texture2D spec = null;
            Texture2D bump = null;

            top = SCREEN_MANAGER.BackdropArt[0][14];
            bot = SCREEN_MANAGER.ShipBots[69];
            bump = SCREEN_MANAGER.BackdropBump[0][14];
            emit = SCREEN_MANAGER.BackdropEmit[0][14];
            spec = SCREEN_MANAGER.BackdropSpec[0][14];

            a.width = top.Width;
            a.height = top.Height;
            int slots = a.width * a.height;

            a.top = COLOR_ARRAY.getArray(slots);
            top.GetData<Color>(a.top);

            a.bot = COLOR_ARRAY.getArray(slots);
            bot.GetData<Color>(a.bot);

            a.bump = COLOR_ARRAY.getArray(slots);
            bump.GetData<Color>(a.bump);

            a.emit = COLOR_ARRAY.getArray(slots);
            emit.GetData<Color>(a.emit);

            a.spec = COLOR_ARRAY.getArray(slots);
            spec.GetData<Color>(a.spec);

            a.collision = new bool[slots];

            CosmMetaData data = new CosmMetaData();
            LOOTBAG.getLoot(RANDOM.Next(5) + 1, data, LOOTBAG.stationLoot);
            a.data = data;

            population.Add(a);

            EconomyNode node = new EconomyNode(type);
            node.position = position; node.grid = location; node.id = a.id;
            economy[node.id] = node;
        }
        /// <summary>
        /// Same build as makeT1EconStation with one fixed art set from slot 12 and ShipBots entry
        /// 67.
        /// </summary>
        private void makeT2SmallHub(Vector2 position, EconomicStationType type)
        {
            WorldActor a = new WorldActor();
            a.type = ActorType.station;
            a.position = position;
            a.rotation = RANDOM.randomRotation();
            a.id = world.getUID();
            a.faction = a.id;
            a.grid = location;

            //base station options
            Texture2D top = null;
            Texture2D bot = null;
            Texture2D emit = null;
            Texture2D spec = null;
            Texture2D bump = null;

            top = SCREEN_MANAGER.BackdropArt[0][12];
            bot = SCREEN_MANAGER.ShipBots[67];
            bump = SCREEN_MANAGER.BackdropBump[0][12];
            emit = SCREEN_MANAGER.BackdropEmit[0][12];
            spec = SCREEN_MANAGER.BackdropSpec[0][12];

            a.width = top.Width;
            a.height = top.Height;
            int slots = a.width * a.height;

            a.top = COLOR_ARRAY.getArray(slots);
            top.GetData<Color>(a.top);

            a.bot = COLOR_ARRAY.getArray(slots);
            bot.GetData<Color>(a.bot);

            a.bump = COLOR_ARRAY.getArray(slots);
            bump.GetData<Color>(a.bump);

            a.emit = COLOR_ARRAY.getArray(slots);
            emit.GetData<Color>(a.emit);

            a.spec = COLOR_ARRAY.getArray(slots);
            spec.GetData<Color>(a.spec);

            a.collision = new bool[slots];

            CosmMetaData data = new CosmMetaData();
            LOOTBAG.getLoot(RANDOM.Next(5) + 1, data, LOOTBAG.stationLoot);
            a.data = data;

            population.Add(a);

            EconomyNode node = new EconomyNode(type);
            node.position = position; node.grid = location; node.id = a.id;
            economy[node.id] = node;
        }
        /// <summary>
        /// Same build as makeT1EconStation with one fixed art set from slot 11 and ShipBots entry
        /// 66.
        /// </summary>
        private void makeT2BigHub(Vector2 position, EconomicStationType type)
        {
            WorldActor a = new WorldActor();
            a.type = ActorType.station;
            a.position = position;
            a.rotation = RANDOM.randomRotation();
            a.id = world.getUID();
            a.faction = a.id;
            a.grid = location;

            //base station options
            Texture2D top = null;
            Texture2D bot = null;
            Texture2D emit = null;
            Texture2D spec = null;
            Texture2D bump = null;

            top = SCREEN_MANAGER.BackdropArt[0][11];
            bot = SCREEN_MANAGER.ShipBots[66];
            bump = SCREEN_MANAGER.BackdropBump[0][11];
            emit = SCREEN_MANAGER.BackdropEmit[0][11];
            spec = SCREEN_MANAGER.BackdropSpec[0][11];

            a.width = top.Width;
            a.height = top.Height;
            int slots = a.width * a.height;

            a.top = COLOR_ARRAY.getArray(slots);
            top.GetData<Color>(a.top);

            a.bot = COLOR_ARRAY.getArray(slots);
            bot.GetData<Color>(a.bot);

            a.bump = COLOR_ARRAY.getArray(slots);
            bump.GetData<Color>(a.bump);

            a.emit = COLOR_ARRAY.getArray(slots);
            emit.GetData<Color>(a.emit);

            a.spec = COLOR_ARRAY.getArray(slots);
            spec.GetData<Color>(a.spec);

            a.collision = new bool[slots];

            CosmMetaData data = new CosmMetaData();
            LOOTBAG.getLoot(RANDOM.Next(5) + 1, data, LOOTBAG.stationLoot);
            a.data = data;

            population.Add(a);

            EconomyNode node = new EconomyNode(type);
            node.position = position; node.grid = location; node.id = a.id;
            economy[node.id] = node;
        }
        /// <summary>
        /// Same build as makeT1EconStation with one fixed art set from slot 13 and ShipBots entry
        /// 68; the three goods factory types share this art.
        /// </summary>
        private void makeT2Processing(Vector2 position, EconomicStationType type)
        {
            WorldActor a = new WorldActor();
            a.type = ActorType.station;
            a.position = position;
            a.rotation = RANDOM.randomRotation();
            a.id = world.getUID();
            a.faction = a.id;
            a.grid = location;

            //base station options
            Texture2D top = null;
            Texture2D bot = null;
            Texture2D emit = null;
            Texture2D spec = null;
            Texture2D bump = null;

            top = SCREEN_MANAGER.BackdropArt[0][13];
            bot = SCREEN_MANAGER.ShipBots[68];
            bump = SCREEN_MANAGER.BackdropBump[0][13];
            emit = SCREEN_MANAGER.BackdropEmit[0][13];
            spec = SCREEN_MANAGER.BackdropSpec[0][13];

            a.width = top.Width;
            a.height = top.Height;
            int slots = a.width * a.height;

            a.top = COLOR_ARRAY.getArray(slots);
            top.GetData<Color>(a.top);

            a.bot = COLOR_ARRAY.getArray(slots);
            bot.GetData<Color>(a.bot);

            a.bump = COLOR_ARRAY.getArray(slots);
            bump.GetData<Color>(a.bump);

            a.emit = COLOR_ARRAY.getArray(slots);
            emit.GetData<Color>(a.emit);

            a.spec = COLOR_ARRAY.getArray(slots);
            spec.GetData<Color>(a.spec);

            a.collision = new bool[slots];

            CosmMetaData data = new CosmMetaData();
            LOOTBAG.getLoot(RANDOM.Next(5) + 1, data, LOOTBAG.stationLoot);
            a.data = data;

            population.Add(a);

            EconomyNode node = new EconomyNode(type);
            node.position = position; node.grid = location; node.id = a.id;
            economy[node.id] = node;
        }

        /// <summary>
        /// Same three random art sets as makeT1EconStation, with the economy type fixed to refinery
        /// instead of passed in.
        /// </summary>
        private void makeRefineryStation(Vector2 position)
        {
            WorldActor a = new WorldActor();
            a.type = ActorType.station;
            a.position = position;
            a.rotation = RANDOM.randomRotation();
            a.id = world.getUID();
            a.faction = a.id;
            a.grid = location;

            //base station options
            Texture2D top = null; 
            Texture2D bot = null;
            Texture2D emit = null;
            Texture2D spec = null;
            Texture2D bump = null;

            int r = RANDOM.Next(3);
            switch (r)
            {
                case 0:
                    top = SCREEN_MANAGER.BackdropArt[0][5];
                    bot = SCREEN_MANAGER.ShipBots[58];
                    bump = SCREEN_MANAGER.BackdropBump[0][5];
                    emit = SCREEN_MANAGER.BackdropEmit[0][5];
                    spec = SCREEN_MANAGER.BackdropSpec[0][5];
                    break;
                case 1:
                    top = SCREEN_MANAGER.BackdropArt[0][7];
                    bot = SCREEN_MANAGER.ShipBots[60];
                    bump = SCREEN_MANAGER.BackdropBump[0][7];
                    emit = SCREEN_MANAGER.BackdropEmit[0][7];
                    spec = SCREEN_MANAGER.BackdropSpec[0][7];
                    break;
                case 2:
                    top = SCREEN_MANAGER.BackdropArt[0][8];
                    bot = SCREEN_MANAGER.ShipBots[61];
                    bump = SCREEN_MANAGER.BackdropBump[0][8];
                    emit = SCREEN_MANAGER.BackdropEmit[0][8];
                    spec = SCREEN_MANAGER.BackdropSpec[0][8];
                    break;
            }

            a.width = top.Width;
            a.height = top.Height;
            int slots = a.width * a.height;

            a.top = COLOR_ARRAY.getArray(slots);
            top.GetData<Color>(a.top);

            a.bot = COLOR_ARRAY.getArray(slots);
            bot.GetData<Color>(a.bot);

            a.bump = COLOR_ARRAY.getArray(slots);
            bump.GetData<Color>(a.bump);

            a.emit = COLOR_ARRAY.getArray(slots);
            emit.GetData<Color>(a.emit);

            a.spec = COLOR_ARRAY.getArray(slots);
            spec.GetData<Color>(a.spec);

            a.collision = new bool[slots];

            CosmMetaData data = new CosmMetaData();
            LOOTBAG.getLoot(RANDOM.Next(5) + 1, data, LOOTBAG.stationLoot);
            a.data = data;

            population.Add(a);

            EconomyNode node = new EconomyNode(EconomicStationType.refinery);
            node.position = position; node.grid = location; node.id = a.id;
            economy[node.id] = node;
        }

        /// <summary>
        /// Same three random art sets as makeT1EconStation, with the economy type fixed to smelter.
        /// </summary>
        private void makeSmelterStation(Vector2 position)
        {
            WorldActor a = new WorldActor();
            a.type = ActorType.station;
            a.position = position;
            a.rotation = RANDOM.randomRotation();
            a.id = world.getUID();
            a.faction = a.id;
            a.grid = location;

            //base station options
            Texture2D top = null;
            Texture2D bot = null;
            Texture2D emit = null;
            Texture2D spec = null;
            Texture2D bump = null;

            int r = RANDOM.Next(3);
            switch (r)
            {
                case 0:
                    top = SCREEN_MANAGER.BackdropArt[0][5];
                    bot = SCREEN_MANAGER.ShipBots[58];
                    bump = SCREEN_MANAGER.BackdropBump[0][5];
                    emit = SCREEN_MANAGER.BackdropEmit[0][5];
                    spec = SCREEN_MANAGER.BackdropSpec[0][5];
                    break;
                case 1:
                    top = SCREEN_MANAGER.BackdropArt[0][7];
                    bot = SCREEN_MANAGER.ShipBots[60];
                    bump = SCREEN_MANAGER.BackdropBump[0][7];
                    emit = SCREEN_MANAGER.BackdropEmit[0][7];
                    spec = SCREEN_MANAGER.BackdropSpec[0][7];
                    break;
                case 2:
                    top = SCREEN_MANAGER.BackdropArt[0][8];
                    bot = SCREEN_MANAGER.ShipBots[61];
                    bump = SCREEN_MANAGER.BackdropBump[0][8];
                    emit = SCREEN_MANAGER.BackdropEmit[0][8];
                    spec = SCREEN_MANAGER.BackdropSpec[0][8];
                    break;
            }

            a.width = top.Width;
            a.height = top.Height;
            int slots = a.width * a.height;

            a.top = COLOR_ARRAY.getArray(slots);
            top.GetData<Color>(a.top);

            a.bot = COLOR_ARRAY.getArray(slots);
            bot.GetData<Color>(a.bot);

            a.bump = COLOR_ARRAY.getArray(slots);
            bump.GetData<Color>(a.bump);

            a.emit = COLOR_ARRAY.getArray(slots);
            emit.GetData<Color>(a.emit);

            a.spec = COLOR_ARRAY.getArray(slots);
            spec.GetData<Color>(a.spec);

            a.collision = new bool[slots];

            CosmMetaData data = new CosmMetaData();
            LOOTBAG.getLoot(RANDOM.Next(5) + 1, data, LOOTBAG.stationLoot);
            a.data = data;

            population.Add(a);

            EconomyNode node = new EconomyNode(EconomicStationType.smelter);
            node.position = position; node.grid = location; node.id = a.id;
            economy[node.id] = node;
        }

        /// <summary>
        /// Same three random art sets as makeT1EconStation, with the economy type fixed to
        /// alloy_smelter.
        /// </summary>
        private void makeAlloySmelterStation(Vector2 position)
        {
            WorldActor a = new WorldActor();
            a.type = ActorType.station;
            a.position = position;
            a.rotation = RANDOM.randomRotation();
            a.id = world.getUID();
            a.faction = a.id;
            a.grid = location;

            //base station options
            Texture2D top = null;
            Texture2D bot = null;
            Texture2D emit = null;
            Texture2D spec = null;
            Texture2D bump = null;

            int r = RANDOM.Next(3);
            switch (r)
            {
                case 0:
                    top = SCREEN_MANAGER.BackdropArt[0][5];
                    bot = SCREEN_MANAGER.ShipBots[58];
                    bump = SCREEN_MANAGER.BackdropBump[0][5];
                    emit = SCREEN_MANAGER.BackdropEmit[0][5];
                    spec = SCREEN_MANAGER.BackdropSpec[0][5];
                    break;
                case 1:
                    top = SCREEN_MANAGER.BackdropArt[0][7];
                    bot = SCREEN_MANAGER.ShipBots[60];
                    bump = SCREEN_MANAGER.BackdropBump[0][7];
                    emit = SCREEN_MANAGER.BackdropEmit[0][7];
                    spec = SCREEN_MANAGER.BackdropSpec[0][7];
                    break;
                case 2:
                    top = SCREEN_MANAGER.BackdropArt[0][8];
                    bot = SCREEN_MANAGER.ShipBots[61];
                    bump = SCREEN_MANAGER.BackdropBump[0][8];
                    emit = SCREEN_MANAGER.BackdropEmit[0][8];
                    spec = SCREEN_MANAGER.BackdropSpec[0][8];
                    break;
            }

            a.width = top.Width;
            a.height = top.Height;
            int slots = a.width * a.height;

            a.top = COLOR_ARRAY.getArray(slots);
            top.GetData<Color>(a.top);

            a.bot = COLOR_ARRAY.getArray(slots);
            bot.GetData<Color>(a.bot);

            a.bump = COLOR_ARRAY.getArray(slots);
            bump.GetData<Color>(a.bump);

            a.emit = COLOR_ARRAY.getArray(slots);
            emit.GetData<Color>(a.emit);

            a.spec = COLOR_ARRAY.getArray(slots);
            spec.GetData<Color>(a.spec);

            a.collision = new bool[slots];

            CosmMetaData data = new CosmMetaData();
            LOOTBAG.getLoot(RANDOM.Next(5) + 1, data, LOOTBAG.stationLoot);
            a.data = data;

            population.Add(a);

            EconomyNode node = new EconomyNode(EconomicStationType.alloy_smelter);
            node.position = position; node.grid = location; node.id = a.id;
            economy[node.id] = node;
        }

        /// <summary>
        /// Same three random art sets as makeT1EconStation, with the economy type fixed to
        /// independent_trade.
        /// </summary>
        private void makeTradeStation(Vector2 position)
        {
            WorldActor a = new WorldActor();
            a.type = ActorType.station;
            a.position = position;
            a.rotation = RANDOM.randomRotation();
            a.id = world.getUID();
            a.faction = a.id;
            a.grid = location;

            //base station options
            Texture2D top = null;
            Texture2D bot = null;
            Texture2D emit = null;
            Texture2D spec = null;
            Texture2D bump = null;

            int r = RANDOM.Next(3);
            switch (r)
            {
                case 0:
                    top = SCREEN_MANAGER.BackdropArt[0][5];
                    bot = SCREEN_MANAGER.ShipBots[58];
                    bump = SCREEN_MANAGER.BackdropBump[0][5];
                    emit = SCREEN_MANAGER.BackdropEmit[0][5];
                    spec = SCREEN_MANAGER.BackdropSpec[0][5];
                    break;
                case 1:
                    top = SCREEN_MANAGER.BackdropArt[0][7];
                    bot = SCREEN_MANAGER.ShipBots[60];
                    bump = SCREEN_MANAGER.BackdropBump[0][7];
                    emit = SCREEN_MANAGER.BackdropEmit[0][7];
                    spec = SCREEN_MANAGER.BackdropSpec[0][7];
                    break;
                case 2:
                    top = SCREEN_MANAGER.BackdropArt[0][8];
                    bot = SCREEN_MANAGER.ShipBots[61];
                    bump = SCREEN_MANAGER.BackdropBump[0][8];
                    emit = SCREEN_MANAGER.BackdropEmit[0][8];
                    spec = SCREEN_MANAGER.BackdropSpec[0][8];
                    break;
            }

            a.width = top.Width;
            a.height = top.Height;
            int slots = a.width * a.height;

            a.top = COLOR_ARRAY.getArray(slots);
            top.GetData<Color>(a.top);

            a.bot = COLOR_ARRAY.getArray(slots);
            bot.GetData<Color>(a.bot);

            a.bump = COLOR_ARRAY.getArray(slots);
            bump.GetData<Color>(a.bump);

            a.emit = COLOR_ARRAY.getArray(slots);
            emit.GetData<Color>(a.emit);

            a.spec = COLOR_ARRAY.getArray(slots);
            spec.GetData<Color>(a.spec);

            a.collision = new bool[slots];

            CosmMetaData data = new CosmMetaData();
            LOOTBAG.getLoot(RANDOM.Next(5) + 1, data, LOOTBAG.stationLoot);
            a.data = data;

            population.Add(a);

            EconomyNode node = new EconomyNode(EconomicStationType.independent_trade);
            node.position = position; node.grid = location; node.id = a.id;
            economy[node.id] = node;
        }

        /// <summary>
        /// Mine stations choose among art slots 2, 3 and 4 with ShipBots 51 to 53; the economy type
        /// is passed in, so iron, gold and titanium mines share this art.
        /// </summary>
        private void makeT1Mine(Vector2 position, EconomicStationType type)
        {
            WorldActor a = new WorldActor();
            a.type = ActorType.station;
            a.position = position;
            a.rotation = RANDOM.randomRotation();
            a.id = world.getUID();
            a.faction = a.id;
            a.grid = location;

            //base station options
            Texture2D top = null;
            Texture2D bot = null;
            Texture2D emit = null;
            Texture2D spec = null;
            Texture2D bump = null;

            int r = RANDOM.Next(3);
            switch (r)
            {
                case 0:
                    top = SCREEN_MANAGER.BackdropArt[0][2];
                    bot = SCREEN_MANAGER.ShipBots[51];
                    bump = SCREEN_MANAGER.BackdropBump[0][2];
                    emit = SCREEN_MANAGER.BackdropEmit[0][2];
                    spec = SCREEN_MANAGER.BackdropSpec[0][2];
                    break;
                case 1:
                    top = SCREEN_MANAGER.BackdropArt[0][3];
                    bot = SCREEN_MANAGER.ShipBots[52];
                    bump = SCREEN_MANAGER.BackdropBump[0][3];
                    emit = SCREEN_MANAGER.BackdropEmit[0][3];
                    spec = SCREEN_MANAGER.BackdropSpec[0][3];
                    break;
                case 2:
                    top = SCREEN_MANAGER.BackdropArt[0][4];
                    bot = SCREEN_MANAGER.ShipBots[53];
                    bump = SCREEN_MANAGER.BackdropBump[0][4];
                    emit = SCREEN_MANAGER.BackdropEmit[0][4];
                    spec = SCREEN_MANAGER.BackdropSpec[0][4];
                    break;
            }

            a.width = top.Width;
            a.height = top.Height;
            int slots = a.width * a.height;

            a.top = COLOR_ARRAY.getArray(slots);
            top.GetData<Color>(a.top);

            a.bot = COLOR_ARRAY.getArray(slots);
            bot.GetData<Color>(a.bot);

            a.bump = COLOR_ARRAY.getArray(slots);
            bump.GetData<Color>(a.bump);

            a.emit = COLOR_ARRAY.getArray(slots);
            emit.GetData<Color>(a.emit);

            a.spec = COLOR_ARRAY.getArray(slots);
            spec.GetData<Color>(a.spec);

            a.collision = new bool[slots];

            CosmMetaData data = new CosmMetaData();
            LOOTBAG.getLoot(RANDOM.Next(5) + 1, data, LOOTBAG.stationLoot);
            a.data = data;

            population.Add(a);

            EconomyNode node = new EconomyNode(type);
            node.position = position; node.grid = location; node.id = a.id;
            economy[node.id] = node;
        }

        private void makeFarmStation(Vector2 position)
        {
            WorldActor a = new WorldActor();
            a.type = ActorType.station;
            a.position = position;
            a.rotation = RANDOM.randomRotation();
            a.id = world.getUID();
            a.faction = a.id;
            a.grid = location;

            //base station options
            Texture2D top = null;
            Texture2D bot = null;
            Texture2D emit = null;
            Texture2D spec = null;
            Texture2D bump = null;

            // Farms have only two art variants, so Next(2) is used and the switch covers 0 and 1
            // (slots 9 and 10, ShipBots 64 and 65).
            int r = RANDOM.Next(2);
            switch (r)
            {
                case 0:
                    top = SCREEN_MANAGER.BackdropArt[0][9];
                    bot = SCREEN_MANAGER.ShipBots[64];
                    bump = SCREEN_MANAGER.BackdropBump[0][9];
                    emit = SCREEN_MANAGER.BackdropEmit[0][9];
                    spec = SCREEN_MANAGER.BackdropSpec[0][9];
                    break;
                case 1:
                    top = SCREEN_MANAGER.BackdropArt[0][10];
                    bot = SCREEN_MANAGER.ShipBots[65];
                    bump = SCREEN_MANAGER.BackdropBump[0][10];
                    emit = SCREEN_MANAGER.BackdropEmit[0][10];
                    spec = SCREEN_MANAGER.BackdropSpec[0][10];
                    break;
            }

            a.width = top.Width;
            a.height = top.Height;
            int slots = a.width * a.height;

            a.top = COLOR_ARRAY.getArray(slots);
            top.GetData<Color>(a.top);

            a.bot = COLOR_ARRAY.getArray(slots);
            bot.GetData<Color>(a.bot);

            a.bump = COLOR_ARRAY.getArray(slots);
            bump.GetData<Color>(a.bump);

            a.emit = COLOR_ARRAY.getArray(slots);
            emit.GetData<Color>(a.emit);

            a.spec = COLOR_ARRAY.getArray(slots);
            spec.GetData<Color>(a.spec);

            a.collision = new bool[slots];

            CosmMetaData data = new CosmMetaData();
            LOOTBAG.getLoot(RANDOM.Next(5) + 1, data, LOOTBAG.stationLoot);
            a.data = data;

            population.Add(a);

            EconomyNode node = new EconomyNode(EconomicStationType.farm);
            node.position = position; node.grid = location; node.id = a.id;
            economy[node.id] = node;
        }

        /// <summary>
        /// Writes the .grid and .bio data and frees terrain, stations and cargo pods, but only
        /// while the cell is loaded; the .pop file is not written here, which writeAll does.
        /// </summary>
        public void store()
        {
            if (loaded)
            {
                loaded = false;
                writeTerrainData(session);
                clearTerrainMemory();
            }
        }

        /// <summary>
        /// Like store, but first checks each station's writeFinished flag and returns false without
        /// writing if any is unset, so the caller can try again later. True means the cell was
        /// stored or was not loaded.
        /// </summary>
        public bool tryStore()
        {
            if (loaded)
            {
                foreach (WorldActor a in population)
                {
                    if (!a.writeFinished)
                        return false;
                }

                writeTerrainData(session);
                clearTerrainMemory();
                loaded = false;
            }
            return true;
        }

        /// <summary>
        /// Writes the .pop file in every case and the .grid file only while loaded, because
        /// writeTerrainData writes population and terrain, which clearTerrainMemory sets to null.
        /// </summary>
        public void writeAll()
        {
            if (loaded)
                writeTerrainData(session);
            writeActorData(session);
        }

        /// <summary>
        /// Empties the station list in place, keeping the same list object; nothing happens when it
        /// is null.
        /// </summary>
        public void prepareForData()
        {
            if(population != null)
                population.Clear();//memory
        }
        /// <summary>
        /// Releases art for each terrain source, then drops terrain, stations and cargo pods.
        /// mobilePopulation, economy, icons and biome stay in memory, which lets prepare tell a
        /// stored cell from one never read.
        /// </summary>
        private void clearTerrainMemory()
        {
            loaded = false;
            if (terrain != null)
            {
                foreach (string s in terrain.uniqueSources)
                {
                    if (s != null && BACKDROP.sectorArt.ContainsKey(s))
                        BACKDROP.sectorArt[s].release();
                }
            }
            terrain = null;
            population = null;
            cargoPods = null;//cargo crates
        }

        #region read/write
        /// <summary>
        /// Rewrites X_Y.pop in this order: UInt32 tag pop_data_second_draft, four gridValue bytes,
        /// an actor count with the actors, an economy count with id, type and node data per entry,
        /// an icon count with flag, X, Y and seen per icon, and a closing false. readActorData2
        /// reads the same order, so a change here needs the same change there.
        /// </summary>
        private void writeActorData(BattleSession session)
        {
            string popFileName = location.X.ToString() + "_" + location.Y.ToString() + ".pop";
            string popSavePath = Path.Combine(savePath, popFileName);

            // Actors whose writeData returns false are kept here and retried below.
            List<WorldActor> saveLater = new List<WorldActor>();

            // The old file is deleted first because FileMode.CreateNew throws when the file
            // already exists.
            if (File.Exists(popSavePath))
                File.Delete(popSavePath);
            using (FileStream fs = new FileStream(popSavePath, FileMode.CreateNew))
            {
                using (BinaryWriter w = new BinaryWriter(fs))
                {
                    w.Write((UInt32)BinarySaveDataType.pop_data_second_draft);
                    w.Write(gridValue.R); w.Write(gridValue.G); w.Write(gridValue.B); w.Write(gridValue.A);

                    // Without a session the in-memory mobile population is written; with a session
                    // the live ships and shards are written instead.
                    if (session == null)
                    {
                        // The count goes out before any actor, so the number of actor entries that
                        // follow must end up equal to it.
                        w.Write((mobilePopulation.Count));
                        foreach (WorldActor a in mobilePopulation)
                        {
                            if (!a.writeData(w))
                                saveLater.Add(a);
                        }

                        // This retry loop sleeps a full second per pass and writes at most one
                        // pending actor each time, breaking after Remove so the foreach is not left
                        // enumerating a changed list. After enough failed passes the pending
                        // actors are forced out, as in writeTerrainData.
                        int failedAttempts = 0;
                        while (saveLater.Count > 0)
                        {
                            System.Threading.Thread.Sleep(1000);
                            bool failed = true;
                            foreach (WorldActor a in saveLater)
                            {
                                if (a.writeData(w))
                                {
                                    saveLater.Remove(a);
                                    failed = false;
                                    break;
                                }
                            }
                            // The post-increment compares the old value, so the forced pass runs
                            // on the 22nd failed pass overall, after at least 22 seconds of
                            // sleeping.
                            if (failed && failedAttempts++ > 20)
                            {
                                foreach (WorldActor a in saveLater)
                                {
                                    // writeFinished is set before one last writeData call whose
                                    // result is ignored; the pending list is then cleared, ending
                                    // the loop.
                                    a.writeFinished = true;
                                    a.writeData(w);
                                }
                                saveLater.Clear();
                            }
                        }
                    }
                    else
                    {
                        // Count of ships plus shards not marked insignificant, matching exactly
                        // what the two loops below write: 4 ships and 3 shards with one
                        // insignificant give 6.
                        int count = 0;
                        count += session.allShips.Values.Count;
                        foreach (Shard s in session.shards)
                        {
                            if (!s.insignificant)
                                count += 1;
                        }
                        w.Write(count);
                        foreach (Ship s in session.allShips.Values)
                        {
                            WorldActor.nondestructWriteShip(s, w);
                        }
                        foreach (Shard s in session.shards)
                        {
                            if (!s.insignificant)
                                WorldActor.nondestructWriteShard(s, w);
                        }
                    }

                    // A null economy is written as count zero, which readActorData2 reads as no
                    // nodes and leaves economy as it was.
                    if (economy != null)
                    {
                        w.Write(economy.Count);
                        foreach (ulong id in economy.Keys)
                        {
                            w.Write(id);
                            EconomyNode node = economy[id];
                            w.Write((UInt32)node.type);
                            node.writeData(w);
                        }
                    }
                    else
                        w.Write(0);

                    if (icons != null)
                    {
                        w.Write(icons.Count);
                        foreach (POEIcon q in icons)
                        {
                            POEIcon icon = q;
                            // A null flag is stored as the text "null"; readActorData2 drops icons
                            // with that flag when reading.
                            if (icon.flag == null)
                                w.Write("null");
                            else
                                w.Write(icon.flag);
                            w.Write(icon.position.X);
                            w.Write(icon.position.Y);
                            w.Write(icon.seen);
                        }
                    }
                    else
                        w.Write(0);

                    // Closing boolean that readActorData2 reads and discards.
                    w.Write(false);//check flag
                }
            }
        }
        /// <summary>
        /// Writes X_Y.bio through biome.writeData when a biome exists, then rewrites X_Y.grid:
        /// UInt32 tag sector_data_second_draft, a station count with the stations, a flag for
        /// whether terrain follows with the terrain data, and a cargo pod count with the pods.
        /// loadTerrain and readData1 read the same order.
        /// </summary>
        public void writeTerrainData(BattleSession session)
        {
            string gridFileName = location.X.ToString() + "_" + location.Y.ToString() + ".grid";
            string bioFileName = location.X.ToString() + "_" + location.Y.ToString() + ".bio";
            string savePath1 = Path.Combine(savePath, gridFileName);
            string biopath = Path.Combine(savePath, bioFileName);

            if (biome != null)
            {
                biome.writeData(biopath);
            }

            List<WorldActor> saveLater = new List<WorldActor>();

            if (File.Exists(savePath1))
                File.Delete(savePath1);
            using (FileStream fs = new FileStream(savePath1, FileMode.CreateNew))
            {
                using (BinaryWriter w = new BinaryWriter(fs))
                {
                    w.Write((UInt32)BinarySaveDataType.sector_data_second_draft);

                    // Without a session the stored stations are written, retrying any whose write
                    // is not yet possible; with a session the live stations are written through
                    // nondestructWriteStation.
                    if (session == null)
                    {
                        w.Write(population.Count);
                        foreach (WorldActor a in population)
                        {
                            if (!a.writeData(w))
                                saveLater.Add(a);
                        }
                        // The retry sleeps 200 ms once before starting and after each failed pass.
                        // A pass counts as failed if any actor checked refused, even when a later
                        // one succeeded; after 21 failed passes the next one forces the rest out,
                        // so sleeping stops at about 4.4 seconds.
                        int failedAttempts = 0;
                        if (saveLater.Count > 0)
                            System.Threading.Thread.Sleep(200);
                        while (saveLater.Count > 0)
                        {
                            bool failed = false;
                            foreach (WorldActor a in saveLater)
                            {
                                if (a.writeData(w))
                                {
                                    // Breaks right after Remove because changing the list ends the
                                    // foreach enumeration.
                                    saveLater.Remove(a);
                                    break;
                                }
                                else
                                    failed = true;
                            }
                            //something went wrong: an actor never finished its write, force it out after enough retries
                            if (failed)
                            {
                                if (failedAttempts > 20)
                                {
                                    foreach(WorldActor a in saveLater)
                                    {
                                        a.writeFinished = true;
                                        a.writeData(w);
                                    }
                                    saveLater.Clear();
                                }
                                else
                                {
                                    failedAttempts++;
                                    System.Threading.Thread.Sleep(200);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Live stations are counted and written in one pass, so count and entries
                        // always match.
                        w.Write(session.stations.Count);
                        foreach (Station a in session.stations)
                            WorldActor.nondestructWriteStation(a, w);
                    }

                    //save terrain
                    if (terrain != null)
                    {
                        // The flag lets readData1 skip building a SectorTerrainList for a cell
                        // that had none.
                        w.Write(true);
                        terrain.writeData(w);
                    }
                    else
                        w.Write(false);

                    //save cargo pods
                    if (cargoPods != null)
                    {
                        // A null list is written as count zero, and readData1 does not create a
                        // list for a zero count.
                        w.Write(cargoPods.Count);
                        foreach (CargoPod p in cargoPods)
                            p.writeData(w);
                    }
                    else
                        w.Write(0);
                }
            }
        }
        #endregion
        /// <summary>
        /// Deletes this cell's .pop and .grid files when present; the .bio file is left in place.
        /// </summary>
        private void deleteLocalFiles()
        {
            string popFileName = location.X.ToString() + "_" + location.Y.ToString() + ".pop";
            string popSavePath = Path.Combine(savePath, popFileName);
            if (File.Exists(popSavePath))
                File.Delete(popSavePath);
            string gridFileName = location.X.ToString() + "_" + location.Y.ToString() + ".grid";
            string gridSavePath = Path.Combine(savePath, gridFileName);
            if (File.Exists(gridSavePath))
                File.Delete(gridSavePath);
        }
        /// <summary>
        /// Ticks the biome for this cell. A biome in memory is ticked directly; otherwise one is
        /// read from X_Y.bio on first use and kept in the field, and a cell with neither does
        /// nothing.
        /// </summary>
        public void biomeTick(ConcurrentQueue<Missile> spores, List<BiomeSpore> landingSpores, Point playerGrid)
        {
            //you could be in here for a while
            if (biome != null)
                biome.tick(spores, landingSpores, location, playerGrid);
            else
            {
                string biofileName = location.X.ToString() + "_" + location.Y.ToString() + ".bio";
                string biopath = Path.Combine(savePath, biofileName);
                if (File.Exists(biopath))
                {
                    biome = new BiomeData(biopath);
                    biome.tick(spores, landingSpores, location, playerGrid);
                }
            }
        }
        #region load content

        #region local generation
        /// <summary>
        /// Builds a cell from scratch: empty station, ship and economy containers, terrain from the
        /// generator for gridValue, then icons, stations and economy nodes from the terrain's
        /// interest points, and a biome seeded from the terrain. Textures are not loaded here;
        /// preload and prepare call loadTextures right after.
        /// </summary>
        private void generate()
        {
            population = new List<WorldActor>();
            mobilePopulation = new List<WorldActor>();
            economy = new Dictionary<ulong, EconomyNode>();
            generater = BACKDROP.getGenerator(gridValue);
            if (generater != null)
            {
                // debugExtensions lets generator exceptions through; otherwise a failure leaves
                // terrain null, which yields no icons, stations or biome.
                if (CONFIG.debugExtensions)
                {
                    terrain = generater.generate(gridValue.A, noiseSample, location.X, location.Y);
                }
                else
                {
                    try
                    {
                        terrain = generater.generate(gridValue.A, noiseSample, location.X, location.Y);
                    }
                    catch
                    {
                        terrain = null;
                    }
                }
            }
            makeIcons();
            makeEconomyStations();
            if (terrain != null)
            {
                biome = new BiomeData(terrain);
            }
            // Marked loaded because terrain and stations are now in memory, though nothing has
            // been saved yet.
            loaded = true;
        }
        #endregion
        //reading both can be outsourced to load methods in other classes 
        private void loadTerrain()
        {
            // Opens X_Y.grid for reading; a missing file throws, which prepare catches outside
            // debugMap and answers by regenerating the cell.
            string gridFileName = location.X.ToString() + "_" + location.Y.ToString() + ".grid";
            string gridSavePath = Path.Combine(savePath, gridFileName);

            using (FileStream fs = new FileStream(gridSavePath, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader r = new BinaryReader(fs))
                {
                    uint id = r.ReadUInt32();
                    // A file with any other tag is left unread, and the fields keep their current
                    // values.
                    if (id != (uint)BinarySaveDataType.sector_data_second_draft)
                        return;
                    readData1(r);
                }
            }
        }
        /// <summary>
        /// Removes the terrain item found at the given item's position and rotation; does nothing
        /// when no terrain is in memory.
        /// </summary>
        public void removeTerrain(SpaceTerrain t)
        {
            if (terrain != null)
                terrain.removeItemAt(t.position, t.rotationAngle);
        }
        /// <summary>
        /// Reads the .grid body in the order writeTerrainData wrote it: stations, optional terrain,
        /// cargo pods. It then rebuilds terrain icons with makeIcons, which skips icons already
        /// read from the .pop file.
        /// </summary>
        private void readData1(BinaryReader r)
        {
            population = new List<WorldActor>();
            int count = r.ReadInt32();
            for (int i = 0; i < count; i++)
                population.Add(new WorldActor(r));

            if (r.ReadBoolean())
                terrain = new SectorTerrainList(r);

            //load cargoPods
            try
            {
                // A read failure here, such as a file that ends before the cargo section, is
                // caught and sets cargoPods to null instead of failing the whole load; a zero
                // count leaves the field unchanged.
                count = r.ReadInt32();
                if (count > 0)
                {
                    cargoPods = new List<CargoPod>();
                    for (int i = 0; i < count; i++)
                        cargoPods.Add(new CargoPod(r));
                }
            }
            catch
            {
                cargoPods = null;
            }

            //load icons
            makeIcons();
        }
        /// <summary>
        /// Reads the older pop_data_first_draft body: gridValue bytes, mobile actors, then economy
        /// nodes, with no icon list and no closing flag. Actors are appended to mobilePopulation,
        /// which loadActors creates beforehand.
        /// </summary>
        private void readActorData1(BinaryReader r)
        {
            // Restores gridValue from the file, so a regenerate later picks the generator from the
            // saved colour.
            gridValue = new Color(r.ReadByte(), r.ReadByte(), r.ReadByte(), r.ReadByte());

            int count = r.ReadInt32();
            for (int i = 0; i < count; i++)
                mobilePopulation.Add(new WorldActor(r));

            // With a zero count economy stays as it was; otherwise it is replaced by a new
            // dictionary keyed by the stored ids.
            count = r.ReadInt32();
            if (count > 0)
            {
                economy = new Dictionary<ulong, EconomyNode>();
                for (int i = 0; i < count; i++)
                {
                    ulong id = r.ReadUInt64();
                    EconomyNode node = new EconomyNode((EconomicStationType)r.ReadUInt32());
                    node.id = id;
                    node.readData(r);
                    economy[id] = node;
                }
            }
            // Each node read is reported to the world economy, as makeEconomyStations does for
            // generated cells.
            if (economy != null)
                foreach (EconomyNode node in economy.Values)
                    world.economy.report(node);
        }
        /// <summary>
        /// Reads the body that writeActorData writes, after the tag, field by field in the same
        /// order.
        /// </summary>
        private void readActorData2(BinaryReader r)
        {
            gridValue = new Color(r.ReadByte(), r.ReadByte(), r.ReadByte(), r.ReadByte());

            int count = r.ReadInt32();
            for (int i = 0; i < count; i++)
                mobilePopulation.Add(new WorldActor(r));

            count = r.ReadInt32();
            if (count > 0)
            {
                economy = new Dictionary<ulong, EconomyNode>();
                for (int i = 0; i < count; i++)
                {
                    ulong id = r.ReadUInt64();
                    EconomyNode node = new EconomyNode((EconomicStationType)r.ReadUInt32());
                    node.id = id;
                    node.readData(r);
                    economy[id] = node;
                }
            }
            //load icons
            count = r.ReadInt32();
            if (count > 0)
            {
                icons = new List<POEIcon>();
                for (int i = 0; i < count; i++)
                {
                    string flag = r.ReadString();
                    Vector2 p = new Vector2(r.ReadSingle(), r.ReadSingle());
                    bool seen = r.ReadBoolean();
                    // Icons saved with the "null" flag are read and dropped. Known flags take
                    // their template from BACKDROP.interestIcons; unknown ones get a blank POEIcon
                    // but keep flag, position and seen.
                    if (flag != "null")
                    {
                        POEIcon icon;
                        if (BACKDROP.interestIcons.ContainsKey(flag))
                            icon = BACKDROP.interestIcons[flag];
                        else
                            icon = new POEIcon();
                        icon.flag = flag;
                        icon.position = p;
                        icon.seen = seen;
                        icons.Add(icon);
                    }
                }
            }

            bool isEnd = r.ReadBoolean();//needed for legacy saves from this weird intermediary version

            if (economy != null)
                foreach (EconomyNode node in economy.Values)
                    world.economy.report(node);
        }
        /// <summary>
        /// Reads X_Y.pop and passes it to the reader for its UInt32 tag; an unrecognised tag reads
        /// nothing more. mobilePopulation is created first because both readers append to it, so
        /// reading into a list that already holds actors adds them again.
        /// </summary>
        private void loadActors()
        {
            if (mobilePopulation == null)
                mobilePopulation = new List<WorldActor>();
            string popFileName = location.X.ToString() + "_" + location.Y.ToString() + ".pop";
            string popSavePath = Path.Combine(savePath, popFileName);

            using (FileStream fs = new FileStream(popSavePath, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader r = new BinaryReader(fs))
                {
                    uint id = r.ReadUInt32();
                    switch ((BinarySaveDataType)id)
                    {
                        case BinarySaveDataType.pop_data_first_draft:
                            readActorData1(r);
                            break;
                        case BinarySaveDataType.pop_data_second_draft:
                            readActorData2(r);
                            break;
                    }
                }
            }
        }
        #endregion
        //loading textures
        private void loadTextures()
        {
            // Loads sector art for each source named by the terrain, skipping null names and names
            // not in BACKDROP.sectorArt; clearTerrainMemory and regenerate make the matching
            // release calls.
            if (terrain != null)
            {
                foreach (string s in terrain.uniqueSources)
                {
                    if (s != null && BACKDROP.sectorArt.ContainsKey(s))
                        BACKDROP.sectorArt[s].load();
                }
            }
        }

        /// <summary>
        /// Attaches an actor to this cell: its grid is set to location, stations go to population
        /// and ships or shards to mobilePopulation, each list created on demand. Contains keeps an
        /// actor from being listed twice; other actor types only get their grid set.
        /// </summary>
        public void Add(WorldActor actor)
        {
            actor.grid = location;
            if (actor.type == ActorType.station)
            {
                if (population == null)
                    population = new List<WorldActor>();
                if (!population.Contains(actor))
                    population.Add(actor);
            }
            else if (actor.type == ActorType.ship || actor.type == ActorType.shard)
            {
                if (mobilePopulation == null)
                    mobilePopulation = new List<WorldActor>();
                if (!mobilePopulation.Contains(actor))
                    mobilePopulation.Add(actor);
            }
        }

        #region draw
        public void draw(SpriteBatch batch)
        {
        }
        #endregion
        #endregion
    }
}
