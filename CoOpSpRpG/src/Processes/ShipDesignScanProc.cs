/*
 * Scans a ship design one pixel tile at a time and builds its functional modules along with
 * summary statistics. The design is two parallel colour arrays of width × height, stored row by
 * row: a top layer and a bottom layer. Each tile adds to surface area, mass and armor score. The
 * bottom colour is then looked up as a module template, and a fresh per-tile copy is appended to
 * the public typed lists. Callers must assign every list field before scanning, because the
 * constructor creates none of them. They can then drive the scan in slices with threadProcVerbose
 * and poll isFinished.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;

namespace CoOpSpRpG.Processes
{
    /// <summary>
    /// A resumable scan: currentIndex is the only progress marker. Each call to threadProcVerbose
    /// continues from where the previous call stopped, so the results in the lists and counters
    /// accumulate across calls.
    /// </summary>
    public class ShipDesignScanProc : Process
    {
        /// <summary>
        /// Top-layer colours, indexed like bot. Only the alpha channel is read, to count surface
        /// area and to double the mass of covered tiles.
        /// </summary>
        private Color[] top;
        /// <summary>
        /// Bottom-layer colours. A zero alpha means no tile; any other colour is tested for armor
        /// tiers and passed to TILEBAG.getModule to find a module template.
        /// </summary>
        private Color[] bot;
        private int width;
        private int height;
        /// <summary>
        /// Half the width and half the height, each rounded down by integer division. For example,
        /// an 11 × 8 design gives (5, 4). Turret mount offsets are measured from this point instead
        /// of the top-left corner.
        /// </summary>
        private Vector2 shipCenterOffset;
        /// <summary>
        /// Total tile count (width × height). The scan stops when currentIndex reaches it, so both
        /// colour arrays need at least this many entries.
        /// </summary>
        public int length;
        /// <summary>
        /// Index of the next tile to scan, from 0 up to length. Tile i sits at column i % width and
        /// row i / width.
        /// </summary>
        public int currentIndex;

        //lists
        public List<Powered> power;
        /// <summary>
        /// Modules that draw power. This list gets beam emitters, turret mounts, drone launchers,
        /// missile factories, gun chargers, thrusters, engines, warp coils, shield emitters, life
        /// support, scanners and several tactical systems. The power list beside it gets the
        /// suppliers: conduits, generic powered tiles, capacitors and reactors.
        /// </summary>
        public List<PowerUser> powerUsers;
        /// <summary>
        /// Collects the per-tile copy of most recognised modules. Tiles of the non-functional
        /// types, shield tiles and diggable tiles are not added.
        /// </summary>
        public List<Module> modules;
        public List<Injector> injectors;
        public List<Reactor> reactors;
        public List<Thruster> thrusters;
        public List<ShieldEmitter> emitters;
        public List<PoweredTurretMount> mounts;
        public List<Module> lifeSupport;
        public List<ConsoleAccess> consoles;
        public List<Engine> engines;
        public List<InterdictorModule> interdictors;
        public List<Radiator> radiators;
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
        public List<PixelParticleEmission> particleEmitters;


        //storage
        public int shieldCount;
        /// <summary>
        /// Sum of armor tiers over solid tiles: a tier-one colour adds 1 and a tier-two colour adds
        /// 2. A colour that passes both tests adds 3.
        /// </summary>
        public float armorScore;
        /// <summary>
        /// One unit per solid bottom tile, plus one more when the top layer is also present at that
        /// index. A bottom-only tile weighs 1 and a covered tile weighs 2.
        /// </summary>
        public int mass;
        /// <summary>
        /// Counts tiles with a visible top layer, whether or not a bottom tile lies beneath them.
        /// </summary>
        public int surfaceArea;
        /// <summary>
        /// Sum of outputCapacity over every engine tile scanned. thrustersThrust below sums the
        /// same field over thruster tiles.
        /// </summary>
        public float engineThrust;
        public float thrustersThrust;

        /// <summary>
        /// Stores the two layers by reference and derives length and the centre offset from w and
        /// h. The counters start at zero, so one instance describes a single scan. The list fields
        /// are left for the caller to assign.
        /// </summary>
        public ShipDesignScanProc (Color[] topArt, Color[] botArt, int w, int h)
        {
            top = topArt;
            bot = botArt;
            currentIndex = 0;
            width = w;
            height = h;
            length = width * height;
            // Integer halves are taken before converting to Vector2. For an odd width such as 11,
            // the centre column is 5, not 5.5.
            shipCenterOffset = new Vector2(width / 2, height / 2);

            //start storage
            shieldCount = 0;
            armorScore = 0;
            mass = 0;
            surfaceArea = 0;
            engineThrust = 0;
            thrustersThrust = 0;
        }

        /// <summary>
        /// The scan counts as complete only when currentIndex equals length exactly.
        /// threadProcVerbose never moves it past length.
        /// </summary>
        public bool isFinished()
        {
            return currentIndex == length;
        }

		/// <summary>
		/// Marks the process alive and then hands off to threadProc.
		/// </summary>
		public override void init()
		{
			alive = true;
			threadProc();
		}

		/// <summary>
		/// Scans up to tilesToProcess tiles starting at currentIndex. A count of zero or less means
		/// no limit, and the whole remaining design is scanned in one call. For example, with
		/// length 100 and currentIndex 95, a request for 10 tiles scans only 5 and leaves
		/// currentIndex at 100.
		/// </summary>
		public void threadProcVerbose (int tilesToProcess)
        {
            // Records the unlimited mode once, before the loop. tilesToProcess keeps falling below
            // zero during an unlimited run, so the loop needs this flag to keep going.
            bool none = tilesToProcess <= 0;
            while (tilesToProcess > 0 || none)
            {
                // Checked before each tile, so a call on an already finished scan does nothing. A
                // limited call also stops early when the design runs out.
                if (currentIndex == length)
                {
                    break;
                }
                // The budget is spent before the tile is scanned, and currentIndex only advances
                // after scanTile returns. If scanTile throws, the same tile is retried on the next
                // call.
                tilesToProcess--;
                scanTile(currentIndex);
                currentIndex++;
            }
        }

        /// <summary>
        /// Handles one tile index. It adds the tile's share of surface area, mass and armor, then
        /// looks the bottom colour up as a module template. If one is found, it builds a new
        /// instance with location i, copies the relevant template fields, and adds the instance to
        /// the lists its type belongs to. Most template fields are copied as they stand; the
        /// positional ones are converted from tile-relative to design coordinates.
        /// </summary>
        private void scanTile(int i)
        {
            //first the tops
            if (top[i].A != 0)
            {
                // Counted before the bottom check, so top-only pixels still add surface area even
                // though they add no mass or modules.
                surfaceArea++;
            }
            //then the bottoms
            if (bot[i].A == 0)
            {
                // An empty bottom tile adds nothing else: no mass, no armor and no module.
                return; //go no further
            }

            //calculate mass
            mass++;

            //doublemass for armor
            if (top[i].A != 0)
            {
                // The top layer is only counted toward mass when a bottom tile exists under it.
                mass++;
            }

            //armor
            if (TILEBAG.isAnyArmorTileColor(ref bot[i]))
            {
                // The two tiers are tested independently and are not mutually exclusive, so a
                // colour matching both adds to the score twice.
                if (TILEBAG.isT1ArmorTileColor(ref bot[i]))
                {
                    armorScore += 1;
                }
                if (TILEBAG.isT2ArmorTileColor(ref bot[i]))
                {
                    armorScore += 2;
                }
            }

            //astract module from the vast
            Module toAdd;

            // Returns a shared template for the colour. Every case below builds its own new
            // instance from that template, so tiles never share per-tile state such as location or
            // stored power.
            toAdd = TILEBAG.getModule(bot[i]);

            if (toAdd == null)
            {
                // Colours with no module template, such as plain armor, stop here after
                // contributing mass and armor.
                return;
            }

            //particle emissions
            if (toAdd.particleEmitters != null)
            {
                // Every emitter listed by the template produces a separate emission record for
                // this tile, in the template's order.
                float x;
                float y;
                PixelParticleEmission pe;
                for (int h = 0; h < toAdd.particleEmitters.Length; h ++)
                {
                    pe = new PixelParticleEmission();
                    pe.type = toAdd.particleEmitters[h].type;
                    x = i % width;
                    y = i / width;
                    x += toAdd.particleEmitters[h].offset.X;
                    y += toAdd.particleEmitters[h].offset.Y;

                    // Gives the pixel index the emitter lands on, shifted by whole rows and
                    // columns. Each offset part is truncated on its own. For example, with width
                    // 10, tile 23 and offset (1, -1), the result is 23 - 10 + 1 = 14.
                    pe.hullMaskPixelIndex = i + ((int)(width * toAdd.particleEmitters[h].offset.Y) + (int)(toAdd.particleEmitters[h].offset.X));

                    // Re-centres the position on the design's middle using integer halves. In the
                    // same example, with width 10 and height 8, the position (4, 1) becomes (-1,
                    // -3).
                    x -= width / 2;
                    y -= height / 2;

                    pe.offset = new Vector2(x, y);

                    pe.hullMasked = toAdd.particleEmitters[h].hullMasked;
                    particleEmitters.Add(pe);
                }
            }
            //determine i.x and i.y
            Vector2 pos = new Vector2();
            // Column and row of the tile. Only the turret mount case uses this value, to build a
            // centre-relative offset.
            pos.X = i % width;
            pos.Y = i / width;
            ModuleType type = toAdd.type;
            switch (type)
            {
                //not functional
                case ModuleType.power_user:
                // Recognised types with no behaviour to model. The switch breaks without creating
                // an instance, so they appear in no list.
                case ModuleType.loot:
                case ModuleType.farm_plot:
                case ModuleType.walls:
                case ModuleType.tavern:
                    break;

                case ModuleType.conduit:
                {
                    Conduit cTemp = toAdd as Conduit;
                    Conduit cCon = new Conduit();
                    cCon.tip = cTemp.tip;
                    // currentPower is taken from the new conduit's own capacity field, because the
                    // capacity value is not copied from the template here.
                    cCon.currentPower = cCon.capacity;
                    cCon.location = i;
                    cCon.rate = cTemp.rate;
                    power.Add(cCon);
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.bedroom:
                {
                    Bedroom bedTemp = toAdd as Bedroom;
                    Bedroom bedCon = new Bedroom();
                    bedCon.location = i;
                    bedCon.beds = bedTemp.beds;
                    bedCon.quality = bedTemp.quality;
                    modules.Add(bedCon);
                    break;
                }

                case ModuleType.monster_spawner:
                {
                    MonsterSpawner cTemp = toAdd as MonsterSpawner;
                    MonsterSpawner cCon = new MonsterSpawner();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    cCon.spawnPoint = cTemp.spawnPoint;
                    cCon.spawnType = cTemp.spawnType;
                    cCon.spawnFreq = cTemp.spawnFreq;
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.engineering_room:
                {
                    EngineeringRoom eTemp = toAdd as EngineeringRoom;
                    EngineeringRoom eCon = new EngineeringRoom();
                    eCon.tip = eTemp.tip;
                    eCon.location = i;
                    eCon.bonusRate = eTemp.bonusRate;
                    eCon.routeCount = eTemp.routeCount;
                    eCon.rate = eTemp.rate;
                    // The new room's capacity is set from the template's rate, not from a capacity
                    // field.
                    eCon.capacity = eTemp.rate;
                    modules.Add(eCon);
                    engineeringRooms.Add(eCon);
                    break;
                }

                case ModuleType.cargo_bay:
                {
                    CargoBay cTemp = toAdd as CargoBay;
                    CargoBay cCon = new CargoBay();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    // A new Storage with the template's slot count and dimensions, so each cargo
                    // bay gets its own inventory instead of sharing the template's.
                    cCon.storage = new Storage(cTemp.storage.slotCount, cTemp.storage.width, cTemp.storage.height);
                        modules.Add(cCon);
                        cargoBays.Add(cCon);
                        break;
                }

                case ModuleType.matter_furnace:
                {
                    MatterFurnace cTemp = toAdd as MatterFurnace;
                    MatterFurnace cCon = new MatterFurnace();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    // As with cargo bays, each furnace receives a separate Storage built from the
                    // template's size.
                    cCon.storage = new Storage(cTemp.storage.slotCount, cTemp.storage.width, cTemp.storage.height);
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.trade_depot:
                {
                    TradeDepot cTemp = toAdd as TradeDepot;
                    TradeDepot cCon = new TradeDepot();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.specialty_shop:
                {
                    SpecialtyShop cTemp = toAdd as SpecialtyShop;
                    SpecialtyShop cCon = new SpecialtyShop();
                    cCon.lootType = cTemp.lootType;
                    cCon.quantity = cTemp.quantity;
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.item_spawner:
                {
                    ItemSpawner cTemp = toAdd as ItemSpawner;
                    ItemSpawner cCon = new ItemSpawner();
                    cCon.itemSpawnFunction = cTemp.itemSpawnFunction;
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.cloning_vat:
                {
                    CloningVat cTemp = toAdd as CloningVat;
                    CloningVat cCon = new CloningVat();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.powered:
                {
                    Powered cTemp = toAdd as Powered;
                    Powered cCon = new Powered();
                    cCon.tip = cTemp.tip;
                    cCon.capacity = cTemp.capacity;
                    // Powered tiles start full: currentPower equals the capacity copied on the
                    // line above.
                    cCon.currentPower = cCon.capacity;
                    cCon.location = i;
                    cCon.rate = cTemp.rate;
                    power.Add(cCon);
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.lift:
                {
                    TurboLift cTemp = toAdd as TurboLift;
                    TurboLift cCon = new TurboLift();
                    cCon.tip = cTemp.tip;
                    cCon.destinationText = cTemp.destinationText;
                    cCon.location = i;
                    cCon.source = cTemp.source;
                    cCon.destIndex = cTemp.destIndex;
                    cCon.offset = cTemp.offset;
                    modules.Add(cCon);
                    break;
                }
                    case ModuleType.capacitor:
                {
                    Capacitor cTemp = toAdd as Capacitor;
                    Capacitor cCon = new Capacitor();
                    cCon.tip = cTemp.tip;
                    cCon.capacity = cTemp.capacity;
                    // Capacitors also start fully charged, and they are registered as power
                    // suppliers as well as modules.
                    cCon.currentPower = cCon.capacity;
                    cCon.location = i;
                    cCon.rotation = cTemp.rotation;
                    cCon.animIndex = cTemp.animIndex;
                    cCon.rate = cTemp.rate;
                    power.Add(cCon);
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.beam_controller:
                {
                    BeamController cTemp = toAdd as BeamController;
                    BeamController cCon = new BeamController();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    cCon.fireType = cTemp.fireType;
                    cCon.animIndex = cTemp.animIndex;
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.beam_emitter:
                {
                    BeamEmitter cTemp = toAdd as BeamEmitter;
                    BeamEmitter cCon = new BeamEmitter();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    cCon.offset = cTemp.offset;
                    cCon.capacity = cTemp.capacity;
                    cCon.rate = cTemp.rate;
                    cCon.animIndex = cTemp.animIndex;
                    cCon.rotation = cTemp.rotation;
                    cCon.arcType = cTemp.arcType;
                    // Beam emitters are added to three lists: power users, all modules, and the
                    // beamEmitters list.
                    powerUsers.Add(cCon);
                    modules.Add(cCon);
                    beamEmitters.Add(cCon);
                    break;
                }

                case ModuleType.powered_mount:
                {
                    PoweredTurretMount cTemp = toAdd as PoweredTurretMount;
                    PoweredTurretMount cCon = new PoweredTurretMount();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    cCon.track = cTemp.track;
                    cCon.pivotX = cTemp.pivotX;
                    cCon.pivotY = cTemp.pivotY;
                    //convert the offset TO the center, NOT the top
                    cCon.offset = cTemp.offset;
                    // The template offset is relative to the tile. Adding the tile position and
                    // subtracting the centre makes it relative to the design's middle. For
                    // example, in a 10 × 8 design the centre is (5, 4); tile 23 is at (3, 2), so a
                    // template offset of (0.5, 0.5) becomes (-1.5, -1.5).
                    cCon.offset += pos - shipCenterOffset;
                    cCon.mountType = cTemp.mountType;
                    cCon.usesAmmo = cTemp.usesAmmo;
                    powerUsers.Add(cCon);
                    modules.Add(cCon);
                    mounts.Add(cCon);
                    break;
                }

                case ModuleType.drill_bore:
                {
                    DrillBore cTemp = toAdd as DrillBore;
                    DrillBore cCon = new DrillBore();
                    cCon.tip = cTemp.tip;
                    cCon.loadedAnim = cTemp.loadedAnim;
                    cCon.location = i;
                    cCon.direction = cTemp.direction;
                    cCon.offset = cTemp.offset;
                    modules.Add(cCon);
                    systems.Add(cCon);
                    // configure is given the design dimensions only after the location, direction
                    // and offset have been copied, and after the instance is in both lists.
                    cCon.configure(width, height);
                    break;
                }

                case ModuleType.drone_launcher:
                {
                    DroneLauncher cTemp = toAdd as DroneLauncher;
                    DroneLauncher cCon = new DroneLauncher();
                    cCon.tip = cTemp.tip;
                    cCon.loadedAnim = cTemp.loadedAnim;
                    cCon.location = i;
                    cCon.batterySize = cTemp.batterySize;
                    cCon.buildCost = cTemp.buildCost;
                    cCon.buildRate = cTemp.buildRate;
                    cCon.chargeRate = cTemp.chargeRate;
                    cCon.capacity = cTemp.capacity;
                    cCon.rate = cTemp.rate;
                    cCon.lifeDuration = cTemp.lifeDuration;
                    modules.Add(cCon);
                    // Drone launchers count as tactical systems and as power users, but they are
                    // not configured with the design size.
                    systems.Add(cCon);
                    powerUsers.Add(cCon);
                    break;
                }

                case ModuleType.OgreM42:
                {
                    OgreSystem cTemp = toAdd as OgreSystem;
                    OgreSystem cCon = new OgreSystem();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    cCon.rate = cTemp.rate;
                    cCon.capacity = cTemp.capacity;
                    modules.Add(cCon);
                    systems.Add(cCon);
                    powerUsers.Add(cCon);
                    // As with the drill bore, configure runs last, once the copied rate, capacity
                    // and location are in place.
                    cCon.configure(width, height);
                    break;
                }

                case ModuleType.sinidal_cascade:
                {
                    SinidalCascade cTemp = toAdd as SinidalCascade;
                    SinidalCascade cCon = new SinidalCascade();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    cCon.rate = cTemp.rate;
                    cCon.capacity = cTemp.capacity;
                    modules.Add(cCon);
                    systems.Add(cCon);
                    powerUsers.Add(cCon);
                    // Same order as the other configured systems: copy the fields, add to modules,
                    // systems and powerUsers, then configure with width and height.
                    cCon.configure(width, height);
                    break;
                }

                case ModuleType.energy_use_activated:
                {
                    EnergyUseActivate cTemp = toAdd as EnergyUseActivate;
                    EnergyUseActivate cCon = new EnergyUseActivate();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    cCon.rate = cTemp.rate;
                    cCon.capacity = cTemp.capacity;
                    cCon.useCost = cTemp.useCost;
                    // spellID and globalCooldown are copied straight from the template. This type
                    // goes into the systems list and the powerUsers list.
                    cCon.spellID = cTemp.spellID;
                    cCon.globalCooldown = cTemp.globalCooldown;
                    cCon.animIndex = cTemp.animIndex;
                    modules.Add(cCon);
                    systems.Add(cCon);
                    powerUsers.Add(cCon);
                    break;
                }

                case ModuleType.diggable:
                {
                    Diggable cTemp = toAdd as Diggable;
                    Diggable cCon = new Diggable();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    cCon.resultTile = cTemp.resultTile;
                    cCon.lootType = cTemp.lootType;
                    break;
                }

                case ModuleType.launcher:
                {
                    Launcher cTemp = toAdd as Launcher;
                    Launcher cCon = new Launcher();
                    cCon.tip = cTemp.tip;
                    cCon.animIndex = cTemp.animIndex;
                    cCon.selfReload = cTemp.selfReload;
                    cCon.rotation = cTemp.rotation;
                    cCon.location = i;
                    cCon.sizeCategory = cTemp.sizeCategory;
                    cCon.direction = cTemp.direction;
                    cCon.offset = cTemp.offset;
                    modules.Add(cCon);
                    launchers.Add(cCon);
                    // Launchers are configured with the design size after their direction, offset
                    // and location are set. They are not power users.
                    cCon.configure(width, height);
                    break;
                }

                case ModuleType.missile_magazine:
                {
                    MissileMagazine cTemp = toAdd as MissileMagazine;
                    MissileMagazine cCon = new MissileMagazine();
                    cCon.tip = cTemp.tip;
                    cCon.animIndex = cTemp.animIndex;
                    cCon.sizeCategory = cTemp.sizeCategory;
                    cCon.location = i;
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.missile_factory:
                {
                    MissileFactory cTemp = toAdd as MissileFactory;
                    MissileFactory cCon = new MissileFactory();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    cCon.capacity = cTemp.capacity;
                    cCon.sizeCategory = cTemp.sizeCategory;
                    cCon.missileType = cTemp.missileType;
                    // A missile factory's rate is set equal to its own capacity, which was copied
                    // from the template two lines earlier.
                    cCon.rate = cCon.capacity;
                    modules.Add(cCon);
                    powerUsers.Add(cCon);
                    factories.Add(cCon);
                    break;
                }

                case ModuleType.loader:
                {
                    Loader cTemp = toAdd as Loader;
                    Loader cCon = new Loader();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    cCon.direction = cTemp.direction;
                    modules.Add(cCon);
                    loaders.Add(cCon);
                    break;
                }

                case ModuleType.gun_charger:
                {
                    GunCharger cTemp = toAdd as GunCharger;
                    GunCharger cCon = new GunCharger();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    cCon.rate = cTemp.rate;
                    cCon.capacity = cTemp.capacity;
                    powerUsers.Add(cCon);
                    modules.Add(cCon);
                    chargers.Add(cCon);
                    break;
                }

                case ModuleType.injector:
                {
                    Injector cTemp = toAdd as Injector;
                    Injector cCon = new Injector();
                    cCon.tip = cTemp.tip;
                    cCon.output = cTemp.output;
                    cCon.location = i;
                    injectors.Add(cCon);
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.reactor:
                {
                    Reactor cTemp = toAdd as Reactor;
                    Reactor cCon = new Reactor();
                    cCon.tip = cTemp.tip;
                    cCon.thermEfficiency = cTemp.thermEfficiency;
                    cCon.suggestedMaxOutput = cTemp.suggestedMaxOutput;
                    cCon.heatCapacity = cTemp.heatCapacity;
                    cCon.explosionOffset = cTemp.explosionOffset;
                    cCon.cycleCapacity = cTemp.cycleCapacity;
                    // A reactor's capacity and rate both come from cycleCapacity. Reactors go into
                    // the power list as suppliers, unlike engines and thrusters, which go into
                    // powerUsers.
                    cCon.capacity = cTemp.cycleCapacity;
                    cCon.rate = cTemp.cycleCapacity;
                    cCon.maxTemp = cTemp.maxTemp;
                    cCon.explosionCreated = cTemp.explosionCreated;
                    cCon.location = i;
                    reactors.Add(cCon);
                    power.Add(cCon);
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.thruster:
                {
                    Thruster cTemp = toAdd as Thruster;
                    Thruster cCon = new Thruster();
                    cCon.tip = cTemp.tip;
                    cCon.artIndex = cTemp.artIndex;
                    cCon.outputCapacity = cTemp.outputCapacity;
                    cCon.useCost = cTemp.useCost;
                    cCon.location = i;
                    cCon.capacity = cTemp.capacity;
                    cCon.rate = cTemp.rate;

                    //get the old vector2 of location
                    Vector2 pos2 = new Vector2(i % width, i / width);
                    // Unlike turret mounts, thruster offsets and jet points stay measured from the
                    // design's top-left corner. The tile's column and row are added, but the
                    // centre is not subtracted.
                    cCon.offset = cTemp.offset + pos2;
                    cCon.leftJet = cTemp.leftJet + pos2;
                    cCon.rightJet = cTemp.rightJet + pos2;
                    cCon.upJet = cTemp.upJet + pos2;
                    cCon.downJet = cTemp.downJet + pos2;
                    cCon.up = cTemp.up;
                    cCon.down = cTemp.down;
                    cCon.left = cTemp.left;
                    cCon.right = cTemp.right;
                    thrusters.Add(cCon);
                    powerUsers.Add(cCon);
                    modules.Add(cCon);
                    // Each thruster's outputCapacity is added to the running total, so the total
                    // reflects every thruster scanned so far.
                    thrustersThrust += cCon.outputCapacity;
                    break;
                }

                case ModuleType.door:
                {
                    Door cTemp = toAdd as Door;
                    Door cCon = new Door();
                    cCon.tip = cTemp.tip;
                    cCon.rotation = cTemp.rotation;
                    cCon.location = i;
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.med_bay:
                {
                    MedBay cTemp = toAdd as MedBay;
                    MedBay cCon = new MedBay();
                    cCon.tip = cTemp.tip;
                    cCon.healAmount = cTemp.healAmount;
                    cCon.centerPoint = cTemp.centerPoint;
                    cCon.radius = cTemp.radius;
                    cCon.rotation = cTemp.rotation;
                    cCon.location = i;
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.airlock:
                {
                    Airlock cTemp = toAdd as Airlock;
                    Airlock cCon = new Airlock();
                    cCon.tip = cTemp.tip;
                    cCon.upSpot = cTemp.upSpot;
                    cCon.downSpot = cTemp.downSpot;
                    cCon.leftSpot = cTemp.leftSpot;
                    cCon.rightSpot = cTemp.rightSpot;
                    cCon.pivotX = cTemp.pivotX;
                    cCon.pivotY = cTemp.pivotY;
                    cCon.rotation = cTemp.rotation;
                    cCon.location = i;
                    cCon.animIndex = cTemp.animIndex;
                    cCon.active = cTemp.active;
                    airlocks.Add(cCon);
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.warp_coil:
                {
                    WarpCoil cTemp = toAdd as WarpCoil;
                    WarpCoil cCon = new WarpCoil();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    cCon.output = cTemp.output;
                    cCon.maintainCost = cTemp.maintainCost;
                    // Both values are derived from maintainCost instead of being copied. For
                    // example, a maintainCost of 3 gives a capacity of 30 and a rate of 6.
                    cCon.capacity = cCon.maintainCost * 10;
                    cCon.rate = cCon.maintainCost * 2;
                    powerUsers.Add(cCon);
                    modules.Add(cCon);
                    warpCoils.Add(cCon);
                    break;
                }

                case ModuleType.Engine:
                {
                    Vector2 pos2;
                    Engine cTemp = toAdd as Engine;
                    Engine cCon = new Engine();
                    cCon.tip = cTemp.tip;
                    cCon.outputCapacity = cTemp.outputCapacity;
                    cCon.useCost = cTemp.useCost;
                    cCon.location = i;
                    cCon.capacity = cTemp.capacity;
                    cCon.rate = cTemp.rate;
                    engines.Add(cCon);
                    powerUsers.Add(cCon);
                    modules.Add(cCon);
                    pos2 = new Vector2(i % width, i / width);
                    // Engine offsets are shifted by the tile position in the same
                    // top-left-relative way as thruster offsets.
                    cCon.offset = cTemp.offset + pos2;
                    // Adds this engine's outputCapacity to engineThrust.
                    engineThrust += cCon.outputCapacity;
                    break;
                }

                case ModuleType.Interdictor:
                {
                    InterdictorModule cTemp = toAdd as InterdictorModule;
                    InterdictorModule cCon = new InterdictorModule();
                    cCon.tip = cTemp.tip;
                    cCon.outputCapacity = cTemp.outputCapacity;
                    cCon.useCost = cTemp.useCost;
                    cCon.location = i;
                    cCon.capacity = cTemp.capacity;
                    cCon.rate = cTemp.rate;
                    interdictors.Add(cCon);
                    powerUsers.Add(cCon);
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.shield:
                {
                    // Shield tiles only raise the count. No instance is built and nothing is added
                    // to any list.
                    shieldCount++;
                    break;
                }

                case ModuleType.shield_emitter:
                {
                    ShieldEmitter cTemp = toAdd as ShieldEmitter;
                    ShieldEmitter cCon = new ShieldEmitter();
                    cCon.tip = cTemp.tip;
                    cCon.capacity = cTemp.capacity;
                    // A shield emitter's rate is set equal to its copied capacity.
                    cCon.rate = cCon.capacity;
                    cCon.conversionRate = cTemp.conversionRate;
                    cCon.shieldStorage = cTemp.shieldStorage;
                    cCon.costPerAlpha = cTemp.costPerAlpha;
                    cCon.homeOffset = cTemp.homeOffset;
                    // The design width is assigned to the emitter before setHome is called with
                    // this tile's column and row.
                    cCon.width = width;
                    cCon.setHome(new Vector2(i % width, i / width));
                    cCon.location = i;
                    powerUsers.Add(cCon);
                    emitters.Add(cCon);
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.Console_Connect:
                {
                    ConsoleConnect cTemp = toAdd as ConsoleConnect;
                    ConsoleConnect cCon = new ConsoleConnect();
                    cCon.tip = cTemp.tip;
                    cCon.group = cTemp.group;
                    cCon.location = i;
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.Console_Access:
                {
                    ConsoleAccess cTemp = toAdd as ConsoleAccess;
                    ConsoleAccess cCon = new ConsoleAccess();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    cCon.systemSlots = cTemp.systemSlots;
                    cCon.viewRange = cTemp.viewRange;
                    modules.Add(cCon);
                    consoles.Add(cCon);
                    break;
                }

                case ModuleType.Turret_Track:
                {
                    // Turret track tiles become a plain Module with only the type and location
                    // set. No template fields are copied.
                    Module cCon = new Module();
                    cCon.type = ModuleType.Turret_Track;
                    cCon.location = i;
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.Life_Support:
                {
                    LifeSupport cTemp = toAdd as LifeSupport;
                    LifeSupport cCon = new LifeSupport();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    cCon.airPerPower = cTemp.airPerPower;
                    cCon.capacity = cTemp.capacity;
                    // Like shield emitters, life support sets its rate equal to its copied
                    // capacity.
                    cCon.rate = cCon.capacity;
                    cCon.shieldCost = cTemp.shieldCost;
                    cCon.conversionRate = cTemp.conversionRate;
                    cCon.storageSpace = cTemp.storageSpace;
                    cCon.rotation = cTemp.rotation;
                    cCon.animIndex = cTemp.animIndex;
                    modules.Add(cCon);
                    lifeSupport.Add(cCon);
                    powerUsers.Add(cCon);
                    break;
                }

                case ModuleType.radiator:
                {
                    Radiator cTemp = toAdd as Radiator;
                    Radiator cCon = new Radiator();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    cCon.capacity = cTemp.capacity;
                    cCon.dissopationRate = cTemp.dissopationRate;
                    modules.Add(cCon);
                    radiators.Add(cCon);
                    break;
                }

                case ModuleType.structure:
                {
                    Structure cTemp = toAdd as Structure;
                    Structure cCon = new Structure();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    cCon.integrityAdded = cTemp.integrityAdded;
                    modules.Add(cCon);
                    // Structures are added to the general module list and to the structures list.
                    structures.Add(cCon);
                    break;
                }

                case ModuleType.screen_access:
                {
                    ScreenAccess cTemp = toAdd as ScreenAccess;
                    ScreenAccess cCon = new ScreenAccess();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    cCon.screen = cTemp.screen;
                    cCon.announcement = cTemp.announcement;
                    cCon.modString = cTemp.modString;
                    cCon.animIndex = cTemp.animIndex;
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.quest_trigger:
                {
                    QuestTriggerRoom cTemp = toAdd as QuestTriggerRoom;
                    QuestTriggerRoom cCon = new QuestTriggerRoom();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    cCon.roomName = cTemp.roomName;
                    modules.Add(cCon);
                    break;
                }

                case ModuleType.scanner:
                {
                    Scanner cTemp = toAdd as Scanner;
                    Scanner cCon = new Scanner();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    cCon.energyCost = cTemp.energyCost;
                    cCon.rate = cTemp.rate;
                    cCon.capacity = cTemp.capacity;
                    cCon.sizeCategory = cTemp.sizeCategory;
                    cCon.radius = cTemp.radius;
                    modules.Add(cCon);
                    scanners.Add(cCon);
                    // Scanners draw power and are tracked in their own list, but they are not
                    // placed in the systems list.
                    powerUsers.Add(cCon);
                    break;
                }

                case ModuleType.warhead_converter:
                {
                    WarheadConverter cTemp = toAdd as WarheadConverter;
                    WarheadConverter cCon = new WarheadConverter();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    cCon.rate = cTemp.rate;
                    cCon.capacity = cTemp.capacity;
                    cCon.sizeCategory = cTemp.sizeCategory;
                    cCon.missileType = cTemp.missileType;
                    modules.Add(cCon);
                    // Warhead converters join the systems list but not powerUsers, even though
                    // rate and capacity are copied.
                    systems.Add(cCon);
                    break;
                }

                case ModuleType.inhibitor_pulse:
                {
                    InhibitorPulse cTemp = toAdd as InhibitorPulse;
                    InhibitorPulse cCon = new InhibitorPulse();
                    cCon.tip = cTemp.tip;
                    cCon.location = i;
                    cCon.rate = cTemp.rate;
                    cCon.capacity = cTemp.capacity;
                    modules.Add(cCon);
                    systems.Add(cCon);
                    powerUsers.Add(cCon);
                    // Configured with the design dimensions after its rate, capacity and location
                    // are set and after it is registered in all three lists.
                    cCon.configure(width, height);
                    break;
                }
            }
        }
    }
}
