/*
 * Builds and holds the interior simulation of one ship or station: two colour layers (top, bot)
 * laid out row-major on a width × height grid, a matching ModTile grid, per-kind module lists,
 * crew, and many queues and thread-safe values that other threads fill and drain. The two
 * Ship-based constructors copy the ship's art, then run a fixed setup chain: initializeShip,
 * populateMods, positionTurrets, populateNodes, connectMods, preparePathsCommit. After that they
 * create crew, fill power and apply any saved metadata. The copy constructor rebuilds only the
 * art, the tile grid and portal placeholders from another MicroCosm. addHandle keeps one
 * replication handle per nonzero identifier, and addOneCrew and populateWithCrew place crew on
 * walkable floor near chosen module kinds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Reflection;
using System.Collections.Concurrent;
using System.Threading;
using QuikGraph;
using QuikGraph.Algorithms.ShortestPath;

namespace CoOpSpRpG
{
    public partial class MicroCosm : Process, UpdateRoot
    {
        /// <summary>
        /// Static, so one flag is shared by every MicroCosm in the process.
        /// </summary>
        public static bool allEnd = false;
        /// <summary>
        /// Reads through the current ship on every access, so it needs ship to be set; the copy
        /// constructor never sets it.
        /// </summary>
        public ShipSemaphore publisher { get { return ship.publisher; } }
        public ThreadUint crewCounter = new ThreadUint(0);

        public Ship ship;
        public WorldActor actor;
        public bool watched;
        public bool isStation;
        float shutdownTimer;
        /// <summary>
        /// Shared numeric state wrapped in ThreadFloat so other threads can read and write it. Both
        /// Ship-based constructors start forwardAccel at 50 and signitureRadius at 250, and the
        /// rest at the ThreadFloat default.
        /// </summary>
        public ThreadFloat forwardAccel, clockWiseAccel, warpRate, offCenterAccel, boostElapsed, rotateElapsed, strafeElapsed, topSpeed, straffAccel, scanRange;
        public ThreadFloat shieldReserve, integrityReserve, engineEnergy, thrusterEnergy, signitureRadius;
        public float tempHeatCap, tempRadCool, tempReactMax, tempHeatDelet, tempReactEff, tempShieldStore, tempShieldCost, tempIntegrity, tempCapacitorCapacity;
        public bool warpCapable;
        /// <summary>
        /// length = width * height. A cell index i sits at column i % width and row i / width,
        /// which is how the footprint code below finds neighbouring cells.
        /// </summary>
        public int width, height, length;
        public int route;
        public int routes;
        /// <summary>
        /// Set to (width - 1) * (height - 1) in every constructor; for a 10 × 8 ship that is 9 × 7
        /// = 63.
        /// </summary>
        public int travelLength;
        public bool triggerSecurityLocks = true;
        public bool playerIsHere;
        public bool check;
        public bool pause;
        public bool pathsCheck;
        public bool breakCheckActive;
        public bool breakCheckRequested;
        /// <summary>
        /// Starts at 1 for every newly built cosm.
        /// </summary>
        public int numShards = 1;
        public bool highVelocitySplosion;
        /// <summary>
        /// top and bot hold one colour per cell in the same row-major order. bot is the layer
        /// matched against modules through TILEBAG.getModule and tested for non-black cells.
        /// </summary>
        public Color[] top;
        public Color[] bot;

        /// <summary>
        /// Parallel to bot, one entry per cell. In the copy constructor, every empty cell points at
        /// the single shared blank tile.
        /// </summary>
        public ModTile[] tiles;
        public SmartNode[] smartNodes;

        /// <summary>
        /// Reader-writer locks for the top and bot layers; only the two Ship-based constructors
        /// create them.
        /// </summary>
        ReaderWriterLockSlim topLock, botLock;
        public ConcurrentQueue<int> leftClicks;
        public ConcurrentQueue<int> rightClicks;
        /// <summary>
        /// Keyed by a byte, like crew below, so at most 256 distinct keys can exist at once.
        /// </summary>
        public ConcurrentDictionary<byte, uint> orders;
        /// <summary>
        /// Crew by id. populateWithCrew and the copy constructor replace this dictionary with a new
        /// instance rather than clearing it.
        /// </summary>
        public ConcurrentDictionary<byte, Crew> crew;
        public ConcurrentQueue<Crew> crewToAdd;
        public ConcurrentQueue<byte> crewFailures;
        public ConcurrentQueue<Monster> newMonsters = new ConcurrentQueue<Monster>();
        ConcurrentQueue<InventoryItem> threadCargo = new ConcurrentQueue<InventoryItem>();
        public ConcurrentQueue<float> shieldDisable = new ConcurrentQueue<float>();
        public ConcurrentQueue<int> structureDamage = new ConcurrentQueue<int>();
        float powerTimer;
        public ConcurrentQueue<float> energyChanges;

        public List<Powered> power;
        public List<PowerUser> powerUsers;
        public List<Module> modules;
        public List<Capacitor> capacitors;
        public List<Injector> injectors;
        public List<Reactor> reactors;
        public List<Thruster> thrusters;
        public List<ShieldEmitter> emitters;
        public List<PoweredTurretMount> mounts;
        public List<Module> lifeSupport;
        public List<ConsoleAccess> consoles;
        public List<Engine> engines;
        public List<InterdictorModule> interdictors;
        public List<HeatRemover> radiators;
        public List<Structure> structures;
        public List<GunCharger> chargers;
        public List<Airlock> airlocks;
        public List<Launcher> launchers;
        public List<Loader> loaders;
        public List<MissileFactory> factories;
        public List<BeamEmitter> beamEmitters;
        public List<CargoBay> cargoBays;
        public List<TacticalSystem> systems;
        public List<Scanner> scanners;
        public List<WarpCoil> warpCoils;
        public List<EngineeringRoom> engineeringRooms;
        public List<ArtifactActivator> artifactActivators;

        public List<StatusEffect> status = new List<StatusEffect>();
        public List<StatusEffect> droppedStatus = new List<StatusEffect>();
        public ConcurrentQueue<StatusEffect> newEffects = new ConcurrentQueue<StatusEffect>();
        public List<Animation> animations = new List<Animation>();
        public List<Animation> animationTrash = new List<Animation>();
        public Queue<Animation> newAnims = new Queue<Animation>();


        public ulong mass;
        public double moment;
        public ulong integrity;
        public Vector2 centerOfMass;
        public CrewManager manager;
        public float globalGoal;
        public int decompressCounter;
        public int randDamage;
        public byte phase;
        Vector2 lever;
        public int healthCheckUrgency;
        public bool shardBreakHealthCheck;
        /// <summary>
        /// Each new crew member takes the current value as its id, then the counter is incremented.
        /// Being a byte, it wraps from 255 back to 0.
        /// </summary>
        public byte nextCrewId;
        int pointer;
        public InsideDockSpot[] portals;
        public bool rearm;
        public bool ammoSyncNeeded;

        public List<ShipShot> bullets, bulletTrash;

        int[] scannerCategories;
        public int cargoTileCount { get; private set; }
        public int turretTileCount { get; private set; }
        public int beamModulesTileCount { get; private set; }
        public int reactorTileCount { get; private set; }
        public int capacitorTileCount { get; private set; }
        public int radiatorTileCount { get; private set; }
        public int missileModulesTileCount { get; private set; }
        public int missileFactoryTileCount { get; private set; }
        public int droneBaysTileCount { get; private set; }
        public int thrustersTileCount { get; private set; }
        public int enginesTileCount { get; private set; }

        #region bullets
        Rectangle bulletCollide = new Rectangle(0, 0, 1, 1);
        #endregion

        public ModTile blank;

        public List<Monster> monsters;

        public List<CrystalMonster> crystals;
        float crystalTimer;
        float interdictTimer;
        int crystalRotation;

        public MissileType missileType;



        SpriteUpdate fireSpriteUpdate;
        int fireTickCounter;
        float shieldDisableTimer;

        #region replication
        /// <summary>
        /// Created lazily by the first addHandle call; null until then.
        /// </summary>
        ConcurrentBag<CosmHandle> handles;
        #endregion
        public ulong detonateOnDeath;
        public bool klaxonOverride;
        public bool flickerOverride;
        public InteriorLightType interiorLightType;
        public UpdateRoot rootRef;
        /// <summary>
        /// Starts at -10 on every new cosm.
        /// </summary>
        public float selfDestructTimer = -10f;
        float[] sigHist = new float[10];
        int sigRot;
        int nodeResetPassCounter;
        int floatyCount;
        string floatyTextOut;
        /// <summary>
        /// Starts at -1, while manyFloaty starts at 1.
        /// </summary>
        int floatyPriority = -1;
        int manyFloaty = 1;
        int aggregateCounter;
        bool[] airRelevance;
        bool activeBreaking;

        /// <summary>
        /// Precondition: world must be a Ship. A non-Ship makes the as-cast yield null, and the
        /// GetType call then throws NullReferenceException.
        /// </summary>
        public MicroCosm(Actor world)
        {
            Ship w = world as Ship;
            // Exact type comparison: only an object whose runtime type is Station itself sets
            // isStation, not a subclass of Station.
            if (w.GetType() == typeof(Station))
            {
                isStation = true;
            }

            // Takes the ship's pending metadata and clears it on the ship, so it is consumed once.
            // It is applied only after modules, nodes and crew exist.
            var data = w.data;
            w.data = null;

            #region threadable variables

            forwardAccel = new ThreadFloat(50);
            clockWiseAccel = new ThreadFloat();
            signitureRadius = new ThreadFloat(250f);
            warpRate = new ThreadFloat();
            offCenterAccel = new ThreadFloat();
            boostElapsed = new ThreadFloat();
            rotateElapsed = new ThreadFloat();
            strafeElapsed = new ThreadFloat();
            topSpeed = new ThreadFloat();
            straffAccel = new ThreadFloat();
            shieldReserve = new ThreadFloat();
            integrityReserve = new ThreadFloat();
            engineEnergy = new ThreadFloat();
            thrusterEnergy = new ThreadFloat();
            scanRange = new ThreadFloat();
            centerOfMass = new Vector2(width / 2, height / 2);
            energyChanges = new ConcurrentQueue<float>();
            #endregion


            ship = w;
            route = 0;
            leftClicks = new ConcurrentQueue<int>();
            rightClicks = new ConcurrentQueue<int>();
            orders = new ConcurrentDictionary<byte, uint>();

            topLock = new ReaderWriterLockSlim();
            botLock = new ReaderWriterLockSlim();

            // Dimensions come from the ship and must be set before the arrays below, whose size is
            // width * height.
            width = w.Width;
            height = w.Height;
            length = width * height;
            travelLength = (width - 1) * (height - 1);
            // The arrays come from COLOR_ARRAY and receive copies of the ship's art, so later
            // edits to top and bot do not write into topD and botD. CopyTo throws if the ship's
            // art is longer than length.
            top = COLOR_ARRAY.getArray(length);
            bot = COLOR_ARRAY.getArray(length);
            w.topD.CopyTo(top, 0);
            w.botD.CopyTo(bot, 0);
            power = new List<Powered>();
            powerUsers = new List<PowerUser>();
            modules = new List<Module>();
            capacitors = new List<Capacitor>();
            injectors = new List<Injector>();
            reactors = new List<Reactor>();
            thrusters = new List<Thruster>();
            emitters = new List<ShieldEmitter>();
            mounts = new List<PoweredTurretMount>();
            lifeSupport = new List<Module>();
            consoles = new List<ConsoleAccess>();
            engines = new List<Engine>();
            interdictors = new List<InterdictorModule>();
            radiators = new List<HeatRemover>();
            structures = new List<Structure>();
            chargers = new List<GunCharger>();
            crewToAdd = new ConcurrentQueue<Crew>();
            crewFailures = new ConcurrentQueue<byte>();
            airlocks = new List<Airlock>();
            launchers = new List<Launcher>();
            loaders = new List<Loader>();
            factories = new List<MissileFactory>();
            bullets = new List<ShipShot>();
            bulletTrash = new List<ShipShot>();
            beamEmitters = new List<BeamEmitter>();
            cargoBays = new List<CargoBay>();
            systems = new List<TacticalSystem>();
            scanners = new List<Scanner>();
            warpCoils = new List<WarpCoil>();
            engineeringRooms = new List<EngineeringRoom>();
            artifactActivators = new List<ArtifactActivator>();

            monsters = new List<Monster>();
            crystals = new List<CrystalMonster>();

            // The setup chain runs in this fixed order, and the crew, power and metadata steps
            // below depend on all of it having run first.
            initializeShip(ship);
            populateMods();
            positionTurrets(ref (w as Ship).turrets);  // Turrets keep references that they need to keep updated- put them in a public list in the ship      THIS NEEDS TO HAPPEN FOR TURRETS WHETHER OR NOT THEY HAVE A CONTROLLER. Or many things.
            populateNodes();
            connectMods();
            preparePathsCommit();

            // Crew are generated only when there is no saved crew to restore. Otherwise applyData
            // is expected to supply them.
            if (data == null || data.crew == null)
            {
                populateWithCrew();
            }

            // A fresh ship, or metadata flagged reload, starts with every powered module full.
            // Otherwise the stored levels come from applyData.
            if (data == null || data.reload)
            {
                powerAllModules();  //We power them here now and not in populateMods because connectMods might change what module claims what from where.  We don't want to power anything that isn't functional.
            }
            if (data != null)
            {
                applyData(data);
            }

            // The ContainsKey check guards the indexer, which would throw for a station that has
            // no economy node. Ships and a null current world skip this step entirely.
            if (isStation && PLAYER.currentWorld != null)
            {
                if (PLAYER.currentWorld.economy.allNodes.ContainsKey(w.id))
                {
                    PLAYER.currentWorld.economy.allNodes[w.id].configure(this);
                }
            }

            // breakCheckRequested only raises a flag here; the check itself runs later, when the
            // flag is consumed.
            updateEnginesLite();
            breakCheckRequested = true;
        }

        /// <summary>
        /// Same setup chain as the Actor-based constructor, with two differences: the art arrays
        /// are supplied by the caller, and missing crew are placed with placeCrewByBeds using
        /// numcrew instead of populateWithCrew.
        /// </summary>
        public MicroCosm(Ship source, Color[] topArt, Color[] botArt, byte numcrew)
        {
            // The metadata is read and cleared on the source before anything else, with the same
            // consume-once rule as the other constructor.
            CosmMetaData data = source.data;
            source.data = null;

            if (source.GetType() == typeof(Station))
            {
                isStation = true;
            }

            forwardAccel = new ThreadFloat(50);
            clockWiseAccel = new ThreadFloat();
            signitureRadius = new ThreadFloat(250f);
            warpRate = new ThreadFloat();
            offCenterAccel = new ThreadFloat();
            boostElapsed = new ThreadFloat();
            rotateElapsed = new ThreadFloat();
            strafeElapsed = new ThreadFloat();
            topSpeed = new ThreadFloat();
            straffAccel = new ThreadFloat();
            engineEnergy = new ThreadFloat();
            thrusterEnergy = new ThreadFloat();
            shieldReserve = new ThreadFloat();
            integrityReserve = new ThreadFloat();
            scanRange = new ThreadFloat();
            centerOfMass = new Vector2(width / 2, height / 2);

            ship = source;

            energyChanges = new ConcurrentQueue<float>();

            //------------------Player Stuff
            leftClicks = new ConcurrentQueue<int>();
            rightClicks = new ConcurrentQueue<int>();
            orders = new ConcurrentDictionary<byte, uint>();

            width = source.Width;
            height = source.Height;
            length = width * height;
            travelLength = (width - 1) * (height - 1);
            // Unlike the other constructor, these arrays are sized by the art's own lengths rather
            // than by width * height. The caller must pass arrays that match the grid for index
            // arithmetic elsewhere to line up.
            top = COLOR_ARRAY.getArray(topArt.Length);
            bot = COLOR_ARRAY.getArray(botArt.Length);
            topArt.CopyTo(top, 0);
            botArt.CopyTo(bot, 0);
            power = new List<Powered>();
            powerUsers = new List<PowerUser>();
            modules = new List<Module>();
            injectors = new List<Injector>();
            reactors = new List<Reactor>();
            thrusters = new List<Thruster>();
            emitters = new List<ShieldEmitter>();
            mounts = new List<PoweredTurretMount>();
            capacitors = new List<Capacitor>();
            lifeSupport = new List<Module>();
            consoles = new List<ConsoleAccess>();
            engines = new List<Engine>();
            interdictors = new List<InterdictorModule>();
            radiators = new List<HeatRemover>();
            structures = new List<Structure>();
            chargers = new List<GunCharger>();
            crewToAdd = new ConcurrentQueue<Crew>();
            crewFailures = new ConcurrentQueue<byte>();
            airlocks = new List<Airlock>();
            launchers = new List<Launcher>();
            loaders = new List<Loader>();
            factories = new List<MissileFactory>();
            bullets = new List<ShipShot>();
            bulletTrash = new List<ShipShot>();
            beamEmitters = new List<BeamEmitter>();
            cargoBays = new List<CargoBay>();
            systems = new List<TacticalSystem>();
            scanners = new List<Scanner>();
            warpCoils = new List<WarpCoil>();
            engineeringRooms = new List<EngineeringRoom>();
            artifactActivators = new List<ArtifactActivator>();

            route = 0;

            monsters = new List<Monster>();
            crystals = new List<CrystalMonster>();

            initializeShip(ship);
            populateMods();
            positionTurrets(ref source.turrets);  // Turrets keep references that they need to keep updated- put them in a public list in the ship      THIS NEEDS TO HAPPEN FOR TURRETS WHETHER OR NOT THEY HAVE A CONTROLLER. Or many things.
            populateNodes();
            connectMods();
            preparePathsCommit();

            if (data == null || data.crew == null)
            {
                placeCrewByBeds(numcrew);
            }

            if (data == null || data.reload)
            {
                powerAllModules();  //We power them here now and not in populateMods because connectMods might change what module claims what from where.  We don't want to power anything that isn't functional.
            }

            if (data != null)
            {
                applyData(data);
            }

            if (isStation && PLAYER.currentWorld != null)
            {
                if (PLAYER.currentWorld.economy.allNodes.ContainsKey(source.id))
                {
                    PLAYER.currentWorld.economy.allNodes[source.id].configure(this);
                }
            }

            updateEnginesLite();
            breakCheckRequested = true;
        }

        /// <summary>
        /// Builds only a visual copy: top and bot copies, an empty crew dictionary, a tile grid
        /// derived from bot, and blank portals. ship, the module lists, the queues, the locks and
        /// manager are left null.
        /// </summary>
        public MicroCosm(MicroCosm sourceToCopy)
        {
            width = sourceToCopy.width;
            height = sourceToCopy.height;
            length = width * height;
            travelLength = (width - 1) * (height - 1);
            top = COLOR_ARRAY.getArray(length);
            bot = COLOR_ARRAY.getArray(length);
            sourceToCopy.top.CopyTo(top, 0);
            sourceToCopy.bot.CopyTo(bot, 0);


            crew = new ConcurrentDictionary<byte, Crew>();

            tiles = new ModTile[length];
            // A single shared sentinel for empty cells. The identity test tiles[look] == blank
            // below depends on every empty cell pointing at this one instance.
            blank = new ModTile();
            blank.blocking = false;
            blank.repairable = false;
            blank.A = 0;

            for (int i = 0; i < length; i++)
            {
                // Any cell with a nonzero red, green or blue value in bot gets its own
                // non-blocking floor tile, whatever its alpha. A cell with RGB (0,0,0) shares
                // blank.
                if (bot[i].R != 0 || bot[i].G != 0 || bot[i].B != 0)
                {
                    tiles[i] = new ModTile();
                    tiles[i].A = bot[i].A;
                    tiles[i].X = i;
                    tiles[i].blocking = false;
                    tiles[i].repairable = false;
                    tiles[i].artSource = new Rectangle(0, 32, 16, 16);
                    tiles[i].tileSheet = TileSheetType.tile;
                }
                else
                {
                    tiles[i] = blank;
                }
            }
            // Second pass: each cell whose colour names a module stamps that module's footprint
            // onto the grid. This overwrites the floor tiles from the first pass and creates tiles
            // on empty cells where needed.
            for (int i = 0; i < length; i++)
            {
                Module m = TILEBAG.getModule(bot[i]);

                if (m != null)
                {
                    for (int j = 0; j < m.tiles.Count(); j++)
                    {
                        // Footprint offsets are stored in pixels, and 16 pixels make one cell. For
                        // a footprint tile at (32,16) on a grid 20 wide, ixLook = 2, iyLook = 20,
                        // so look = i + 22, which is two columns right and one row down.
                        int ixLook = (m.tiles[j].X / 16);
                        int iyLook = (m.tiles[j].Y / 16) * width;

                        int look = ixLook + iyLook + i;

                        // The column test stops a footprint from wrapping into the next row. With
                        // width 20, a module at column 19 with ixLook 2 gives 21, which is
                        // rejected. The test look > 0 also excludes cell 0.
                        if (look > 0 && look < length && i % width + ixLook < width && i % width + ixLook >= 0)
                        {
                            // The footprint landed on an empty cell, so it gets a private tile
                            // first; stamping the shared blank would change every empty cell at
                            // once.
                            if (tiles[look] == blank)
                            {
                                tiles[look] = new ModTile();
                                tiles[look].A = bot[look].A;
                                tiles[look].X = look;
                                tiles[look].blocking = false;
                                tiles[look].repairable = false;
                                tiles[look].artSource = new Rectangle(0, 32, 16, 16);
                                tiles[look].tileSheet = TileSheetType.tile;

                            }

                            tiles[look].artSource = new Rectangle(m.tiles[j].U, m.tiles[j].V, 16, 16);
                            // Y records which footprint entry this cell took, its index j in the
                            // module's tile list.
                            tiles[look].Y = j;
                            tiles[look].inside = m.tiles[j].inside;
                            tiles[look].blocking = m.tiles[j].blocking;
                            tiles[look].airBlocking = m.tiles[j].airBlocking;
                            tiles[look].connectUp = m.tiles[j].connectUp;
                            tiles[look].connectDown = m.tiles[j].connectDown;
                            tiles[look].connectLeft = m.tiles[j].connectLeft;
                            tiles[look].connectRight = m.tiles[j].connectRight;
                            tiles[look].repairable = m.tiles[j].repairable;
                            tiles[look].preferOutside = m.tiles[j].preferOutside;
                            tiles[look].rotation = m.rotation;
                            tiles[look].tileSheet = m.tileSheet;

                            // Alpha is taken again from bot at the target cell, not from the
                            // module's anchor cell.
                            tiles[look].A = bot[look].A;
                        }
                    }
                }
            }
            // Only the number of dock spots is copied. Each copy is a new right-facing
            // InsideDockSpot and carries none of the source spot's state.
            if (sourceToCopy.portals != null)
            {
                portals = new InsideDockSpot[sourceToCopy.portals.Length];
                for (int i = 0; i < portals.Length; i++)
                {
                    portals[i] = new InsideDockSpot(ConnectDirection.right);
                }
            }
        }

        #region replication
        /// <summary>
        /// Returns an already registered handle with the same uniqueIdent, so callers should use
        /// the return value rather than their argument. A handle whose uniqueIdent is 0 never
        /// matches and is always added.
        /// </summary>
        public CosmHandle addHandle(CosmHandle handle)
        {
            if (handles == null)
            {
                handles = new ConcurrentBag<CosmHandle>();
            }
            foreach (var h in handles)
            {
                if (h.uniqueIdent != 0 && h.uniqueIdent == handle.uniqueIdent)
                {
                    return h;
                }
            }
            handles.Add(handle);
            return handle;
        }
        #endregion

        /// <summary>
        /// Spawns one crew member and registers it in both crew and manager.rotation, so crew and
        /// manager must already exist. It searches bedrooms, then airlocks, then console-access
        /// modules. Each search scans cells in index order and stops at the first module cell with
        /// an open node within distance 2, and the crew member stands at the first node returned.
        /// </summary>
        public Crew addOneCrew()
        {
            #region look for an empty bedroom
            for (int i = 0; i < length; i++)
            {
                Module bed = TILEBAG.getModule(bot[i]);
                if (bed != null && bed.type == ModuleType.bedroom)
                {
                    List<int> openFloors = findNearbyNodes(i, 2);

                    if (openFloors != null && openFloors.Count > 0)
                    {
                        // Only the first of the nearby nodes is used, so repeated calls for the
                        // same module place crew on the same spot.
                        int itemPos = openFloors.First();

                        Vector2 crewPos = walkingLocation(itemPos);

                        Crew crewman = new Crew();

                        crewman.position = crewPos;
                        crewman.currentCosm = this;
                        crewman.id = nextCrewId;
                        crewman.faction = ship.faction;
                        nextCrewId++;

                        crew[crewman.id] = crewman;
                        manager.rotation.Enqueue(crewman);

                        return crewman;
                    }
                }
            }
            #endregion
            #region look for an empty airlock
            for (int i = 0; i < length; i++)
            {
                Module bed = TILEBAG.getModule(bot[i]);
                if (bed != null && bed.type == ModuleType.airlock)
                {
                    List<int> openFloors = findNearbyNodes(i, 2);

                    if (openFloors != null && openFloors.Count > 0)
                    {
                        int itemPos = openFloors.First();

                        Vector2 crewPos = walkingLocation(itemPos);

                        Crew crewman = new Crew();

                        crewman.position = crewPos;
                        crewman.currentCosm = this;
                        crewman.id = nextCrewId;
                        crewman.faction = ship.faction;
                        nextCrewId++;

                        crew[crewman.id] = crewman;
                        manager.rotation.Enqueue(crewman);

                        return crewman;
                    }
                }
            }
            #endregion
            #region look for an empty computer room
            for (int i = 0; i < length; i++)
            {
                Module bed = TILEBAG.getModule(bot[i]);
                if (bed != null && bed.type == ModuleType.Console_Access)
                {
                    List<int> openFloors = findNearbyNodes(i, 2);

                    if (openFloors != null && openFloors.Count > 0)
                    {
                        int itemPos = openFloors.First();

                        Vector2 crewPos = walkingLocation(itemPos);

                        Crew crewman = new Crew();

                        crewman.position = crewPos;
                        crewman.currentCosm = this;
                        crewman.id = nextCrewId;
                        crewman.faction = ship.faction;
                        nextCrewId++;

                        crew[crewman.id] = crewman;
                        manager.rotation.Enqueue(crewman);

                        return crewman;
                    }
                }
            }
            #endregion

            // Fallback when none of the three module kinds has room: a random walkable tile. The
            // crew member is placed at that tile's botRight node.
            int crewNode = randomWalkableTile();

            // randomWalkableTile signals "nothing found" with -1. In that case no crew member is
            // created, nextCrewId is unchanged, and the caller gets null.
            if (crewNode == -1)
            {
                return null;
            }

            Vector2 position = walkingLocation(tiles[crewNode].botRight.index);
            Crew newCrew = new Crew();

            newCrew.position = position;
            newCrew.currentCosm = this;
            newCrew.id = nextCrewId;
            newCrew.faction = ship.faction;
            nextCrewId++;

            crew[newCrew.id] = newCrew;
            manager.rotation.Enqueue(newCrew);

            return newCrew;
        }

        private void powerAllModules()
        {
            // Fills each Powered entry to its capacity. The constructors call this only for fresh
            // ships or reload metadata, after connectMods has settled what each module claims.
            foreach (Powered p in power)
            {
                p.currentPower = p.capacity;    //this isn't done for injectors, because injectors should power the modules after injectors are loaded, and do not store power when not powered
            }
        }

        /// <summary>
        /// Collects spawn positions, then creates crew round-robin over them. Sources are cells
        /// with either of two marker colours, one spot per bedroom, and one spot per console group.
        /// It replaces crew and builds manager at the end, which addOneCrew relies on.
        /// </summary>
        void populateWithCrew()
        {
            int validCrewSpots = 0;
            int validConsoleSpots = 0;

            List<byte> usedConsoles = new List<byte>();

            List<Vector2> goalLocations = new List<Vector2>();

            Queue<Crew> tempcrews = new Queue<Crew>();
            for (int i = 0; i < length; i++)
            {
                // The two colour checks differ only in the blue value, and each matching cell adds
                // one crew spot near it.
                if (bot[i].R == 255 && bot[i].G == 176 && bot[i].B == 107)
                {
                    List<int> openFloors = findNearbyNodes(i, 2);   //this is to find a convenient spot, since the dock spot itself is likely to be blocking for crew
                    if (openFloors != null && openFloors.Count > 0)
                    {
                        int itemPos = openFloors.First();

                        Vector2 crewPos = walkingLocation(itemPos);

                        Crew crew = new Crew();

                        crew.position = crewPos;
                        crew.currentCosm = this;
                        tempcrews.Enqueue(crew);
                        goalLocations.Add(crewPos);
                        validCrewSpots++;
                    }
                }
                if (bot[i].R == 255 && bot[i].G == 176 && bot[i].B == 108)
                {
                    List<int> openFloors = findNearbyNodes(i, 2);   //this is to find a convenient spot, since the dock spot itself is likely to be blocking for crew
                    if (openFloors != null && openFloors.Count > 0)
                    {
                        int itemPos = openFloors.First();

                        Vector2 crewPos = walkingLocation(itemPos);

                        Crew crew = new Crew();

                        crew.position = crewPos;
                        crew.currentCosm = this;
                        tempcrews.Enqueue(crew);
                        goalLocations.Add(crewPos);
                        validCrewSpots++;
                    }
                }
                Module b = TILEBAG.getModule(bot[i]);
                if (b != null && b.type == ModuleType.bedroom)
                {
                    // Walks the bedroom's footprint with the same offset and column-wrap rules as
                    // the copy constructor. It skips blocking tiles and takes only the first
                    // footprint tile that has a nearby open node, because of the break, so each
                    // bedroom anchor adds at most one spot.
                    for (int j = 0; j < b.tiles.Length; j++)
                    {
                        int xLook = (b.tiles[j].X / 16);
                        int yLook = (b.tiles[j].Y / 16) * width;

                        int look = xLook + yLook + i;
                        if (look > 0 && look < length && i % width + xLook < width && i % width + xLook >= 0 && !tiles[look].blocking)
                        {
                            List<int> openFloors = findNearbyNodes(look, 2);
                            if (openFloors != null && openFloors.Count > 0)
                            {
                                int itemPos = openFloors.First();

                                Vector2 crewPos = walkingLocation(itemPos);

                                Crew crew = new Crew();

                                crew.position = crewPos;
                                crew.currentCosm = this;

                                tempcrews.Enqueue(crew);
                                goalLocations.Add(crewPos);
                                validCrewSpots++;
                                break;
                            }
                        }
                    }
                }
                if (b != null && b.type == ModuleType.Console_Access)
                {
                    ConsoleAccess c = b as ConsoleAccess;
                    // usedConsoles limits a console group to one goal location even when several
                    // console-access modules belong to it. Console spots add goal locations but
                    // count separately from crew spots.
                    if (c != null && c.console != null && !usedConsoles.Contains(c.console.group))
                    {
                        usedConsoles.Add(c.console.group);
                        for (int j = 0; j < b.tiles.Length; j++)
                        {
                            int xLook = (b.tiles[j].X / 16);
                            int yLook = (b.tiles[j].Y / 16) * width;

                            int look = xLook + yLook + i;
                            if (look > 0 && look < length && i % width + xLook < width && i % width + xLook >= 0 && !tiles[look].blocking)
                            {
                                List<int> openFloors = findNearbyNodes(look, 2);
                                if (openFloors != null && openFloors.Count > 0)
                                {
                                    int itemPos = openFloors.First();

                                    Vector2 crewPos = walkingLocation(itemPos);

                                    Crew crew = new Crew();

                                    crew.position = crewPos;
                                    crew.currentCosm = this;

                                    goalLocations.Add(crewPos);
                                    validConsoleSpots++;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // The crew count is the largest of the mass-based count, the crew spots and the
            // console spots. For example, 3 from mass, 5 crew spots and 2 console spots give 5
            // crew.
            int validCrew = Math.Max(getCrewCountForMass(mass), validCrewSpots);
            validCrew = Math.Max(validCrew, validConsoleSpots);

            // A new dictionary replaces any existing crew, so only the members created below
            // remain.
            crew = new ConcurrentDictionary<byte, Crew>();
            int placed = 0;
            // With no goal locations at all, no crew are created even when validCrew is positive,
            // and manager is still built over the empty dictionary.
            if (goalLocations.Count > 0)
            {
                // This local pointer shadows the field of the same name, so the field is not
                // changed. Positions are reused in a cycle: 5 crew over 3 locations stand at
                // locations 0, 1, 2, 0, 1, so several crew can share one position.
                int pointer = 0;
                while (validCrew > 0)
                {
                    Crew crewman = new Crew();

                    crewman.position = goalLocations[pointer];
                    crewman.currentCosm = this;
                    crewman.id = nextCrewId;
                    nextCrewId++;

                    crew[crewman.id] = crewman;
                    placed++;
                    validCrew--;
                    pointer++;
                    pointer %= goalLocations.Count;
                }
            }
            // The manager is built after crew is filled, so it receives the finished dictionary.
            manager = new CrewManager(this, crew);
        }
    }
}
