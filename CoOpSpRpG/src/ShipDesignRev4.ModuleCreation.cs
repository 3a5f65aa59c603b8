/*
 * Turns a module archetype from the design screen's palette into a new placed module, and also
 * handles the inspection panels, the recent-module previews and screen teardown. createModule
 * switches on the archetype's type tag, builds a fresh instance of the matching class and copies
 * its settings field by field. It points the instance at the caller's tile array by reference and
 * stores the flat grid index as its location. Position-based values come from designWidth and
 * designHeight. inspectionChangeGUI and UpdateHistory are event handlers that rebuild GUI state
 * from statManager, moduleTypeMap and recentlyPlacedModules. Shutdown removes those same handlers
 * before the screen is disposed.
 */
using Lidgren.Network;
using WaywardExtensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Linq;

namespace CoOpSpRpG
{
    // screen where a ship is designed
    public partial class ShipDesignRev4 : Screen
    {
        #region Methods

        // method to take a module from the archetype list and genrate a new module with saved information, adjusting position based on provided offset vector
        private Module createModule(Module moduleArchetype, ref ModTile[] moduleTiles, int location)
        {
            // Returns null when the archetype is null or its type has no case below. Every case
            // builds a fresh instance and copies fields one by one, so a field added to a module
            // class is not carried over until a line is added to its case.
            Module rModule = null;
            // When this test fails, neither the switch nor the cost copy after it runs, and the
            // method returns null.
            if (moduleArchetype != null)
            {
                // Each case casts the archetype with "as" to the class its type implies. If the
                // type tag and the runtime class disagree, the cast yields null and the first
                // field read throws.
                switch (moduleArchetype.type)
                {
                    // Besides the tiles and starting power, the conduit takes only its tip from
                    // the archetype.
                    case ModuleType.conduit:
                        Conduit tempConduit = moduleArchetype as Conduit;
                        Conduit conduit = new Conduit();
                        conduit.tip = tempConduit.tip;
                        // setTiles takes the tile array by reference, so the new module works on
                        // the caller's tile array rather than on the archetype's tiles.
                        conduit.setTiles(ref moduleTiles);
                        // A placed conduit starts full: its current power is set to its own
                        // capacity.
                        conduit.currentPower = conduit.capacity;
                        // The capacity used for currentPower is the fresh conduit's own value,
                        // because no line in this case copies capacity from the archetype.
                        rModule = conduit;
                        break;
                    // A bedroom takes only its bed count and quality from the archetype, plus the
                    // location from the parameter.
                    case ModuleType.bedroom:
                        Bedroom tempBedroom = moduleArchetype as Bedroom;
                        Bedroom bedroom = new Bedroom();
                        bedroom.setTiles(ref moduleTiles);
                        bedroom.location = location;
                        bedroom.beds = tempBedroom.beds;
                        bedroom.quality = tempBedroom.quality;
                        rModule = bedroom;
                        break;
                    // The spawn point, type and frequency are copied as the archetype stores them,
                    // with no grid offset added to the spawn point.
                    case ModuleType.monster_spawner:
                        MonsterSpawner tempMSpawner = moduleArchetype as MonsterSpawner;
                        MonsterSpawner mSpawner = new MonsterSpawner();
                        mSpawner.tip = tempMSpawner.tip;
                        mSpawner.setTiles(ref moduleTiles);
                        mSpawner.location = location;
                        mSpawner.spawnPoint = tempMSpawner.spawnPoint;
                        mSpawner.spawnType = tempMSpawner.spawnType;
                        mSpawner.spawnFreq = tempMSpawner.spawnFreq;
                        rModule = mSpawner;
                        break;
                    // The engineering room copies bonusRate, routeCount and rate, then reuses rate
                    // for capacity as well.
                    case ModuleType.engineering_room:
                        EngineeringRoom tempFab = moduleArchetype as EngineeringRoom;
                        EngineeringRoom fabricator = new EngineeringRoom();
                        fabricator.tip = tempFab.tip;
                        fabricator.setTiles(ref moduleTiles);
                        fabricator.location = location;
                        fabricator.bonusRate = tempFab.bonusRate;
                        fabricator.routeCount = tempFab.routeCount;
                        fabricator.rate = tempFab.rate;
                        // Capacity is taken from the archetype's rate, not from its capacity, so
                        // capacity and rate start equal.
                        fabricator.capacity = tempFab.rate;
                        rModule = fabricator;
                        break;
                    // The cast variable is named tempArmory, but it holds the archetype as a
                    // CargoBay.
                    case ModuleType.cargo_bay:
                        CargoBay tempArmory = moduleArchetype as CargoBay;
                        CargoBay cargoBay = new CargoBay();
                        cargoBay.tip = tempArmory.tip;
                        cargoBay.setTiles(ref moduleTiles);
                        cargoBay.location = location;
                        // A new Storage is built with the archetype's slot count and size, so the
                        // placed bay gets its own storage instead of sharing the archetype's.
                        cargoBay.storage = new Storage(tempArmory.storage.slotCount, tempArmory.storage.width, tempArmory.storage.height);
                        rModule = cargoBay;
                        break;
                    // The furnace copies only its tip and storage dimensions from the archetype,
                    // plus the location.
                    case ModuleType.matter_furnace:
                        MatterFurnace tempFurnace = moduleArchetype as MatterFurnace;
                        MatterFurnace furnace = new MatterFurnace();
                        furnace.tip = tempFurnace.tip;
                        furnace.setTiles(ref moduleTiles);
                        furnace.location = location;
                        // Same as the cargo bay: the furnace gets its own Storage of the
                        // archetype's dimensions.
                        furnace.storage = new Storage(tempFurnace.storage.slotCount, tempFurnace.storage.width, tempFurnace.storage.height);
                        rModule = furnace;
                        break;
                    // A trade depot needs nothing from the archetype beyond its tip, the tiles and
                    // the location.
                    case ModuleType.trade_depot:
                        TradeDepot tempDepot = moduleArchetype as TradeDepot;
                        TradeDepot tradeDepot = new TradeDepot();
                        tradeDepot.tip = tempDepot.tip;
                        tradeDepot.setTiles(ref moduleTiles);
                        tradeDepot.location = location;
                        rModule = tradeDepot;
                        break;
                    // The loot type and quantity are copied directly, so a placed shop stocks what
                    // its archetype was set up with.
                    case ModuleType.specialty_shop:
                        SpecialtyShop tempShop = moduleArchetype as SpecialtyShop;
                        SpecialtyShop shop = new SpecialtyShop();
                        shop.lootType = tempShop.lootType;
                        shop.quantity = tempShop.quantity;
                        shop.tip = tempShop.tip;
                        shop.setTiles(ref moduleTiles);
                        shop.location = location;
                        rModule = shop;
                        break;
                    // The item spawn function is assigned from the archetype as it stands, not
                    // rebuilt the way the storage of cargo bays and furnaces is.
                    case ModuleType.item_spawner:
                        ItemSpawner tempSpawner = moduleArchetype as ItemSpawner;
                        ItemSpawner spawner = new ItemSpawner();
                        spawner.itemSpawnFunction = tempSpawner.itemSpawnFunction;
                        spawner.tip = tempSpawner.tip;
                        spawner.setTiles(ref moduleTiles);
                        spawner.location = location;
                        rModule = spawner;
                        break;
                    case ModuleType.cloning_vat:
                        CloningVat tempCloner = moduleArchetype as CloningVat;
                        CloningVat cloner = new CloningVat();
                        cloner.tip = tempCloner.tip;
                        cloner.setTiles(ref moduleTiles);
                        cloner.location = location;
                        rModule = cloner;
                        break;
                    // A generic powered module copies both its capacity and its rate from the
                    // archetype, so the two can differ, unlike the cases that set one from the
                    // other.
                    case ModuleType.powered:
                        Powered tempQ = moduleArchetype as Powered;
                        Powered powered = new Powered();
                        powered.tip = tempQ.tip;
                        powered.setTiles(ref moduleTiles);
                        powered.capacity = tempQ.capacity;
                        powered.location = location;
                        powered.rate = tempQ.rate;
                        rModule = powered;
                        break;
                    // The lift's destination text, source, destination index and offset are copied
                    // unchanged. The offset is not shifted by the grid position the way the
                    // thruster's and engine's offsets are.
                    case ModuleType.lift:
                        TurboLift tempLift = moduleArchetype as TurboLift;
                        TurboLift lift = new TurboLift();
                        lift.tip = tempLift.tip;
                        lift.setTiles(ref moduleTiles);
                        lift.destinationText = tempLift.destinationText;
                        lift.location = location;
                        lift.source = tempLift.source;
                        lift.destIndex = tempLift.destIndex;
                        lift.offset = tempLift.offset;
                        rModule = lift;
                        break;
                    // The capacitor copies capacity, rate, rotation and animIndex, so its art and
                    // orientation match the archetype.
                    case ModuleType.capacitor:
                        Capacitor tempCap = moduleArchetype as Capacitor;
                        Capacitor cap = new Capacitor();
                        cap.tip = tempCap.tip;
                        cap.setTiles(ref moduleTiles);
                        cap.capacity = tempCap.capacity;
                        cap.location = location;
                        cap.rotation = tempCap.rotation;
                        cap.animIndex = tempCap.animIndex;
                        cap.rate = tempCap.rate;
                        rModule = cap;
                        break;
                    // The beam controller copies its fire type and animation index but no capacity
                    // or rate.
                    case ModuleType.beam_controller:
                        BeamController tempControl = moduleArchetype as BeamController;
                        BeamController beamControl = new BeamController();
                        beamControl.tip = tempControl.tip;
                        beamControl.setTiles(ref moduleTiles);
                        beamControl.location = location;
                        beamControl.fireType = tempControl.fireType;
                        beamControl.animIndex = tempControl.animIndex;
                        rModule = beamControl;
                        break;
                    // Like the lift, the emitter's offset is copied without adding the grid
                    // position. Its capacity, rate, rotation and arcType are copied as stored.
                    case ModuleType.beam_emitter:
                        BeamEmitter tempEmitter = moduleArchetype as BeamEmitter;
                        BeamEmitter beamEmitter = new BeamEmitter();
                        beamEmitter.tip = tempEmitter.tip;
                        beamEmitter.setTiles(ref moduleTiles);
                        beamEmitter.location = location;
                        beamEmitter.offset = tempEmitter.offset;
                        beamEmitter.capacity = tempEmitter.capacity;
                        beamEmitter.rate = tempEmitter.rate;
                        beamEmitter.animIndex = tempEmitter.animIndex;
                        beamEmitter.rotation = tempEmitter.rotation;
                        beamEmitter.arcType = tempEmitter.arcType;
                        rModule = beamEmitter;
                        break;
                    // The turret mount copies its track, both pivot coordinates, offset, mount
                    // type and usesAmmo flag. The pivots and offset are not shifted by location.
                    case ModuleType.powered_mount:
                        PoweredTurretMount tempMount = moduleArchetype as PoweredTurretMount;
                        PoweredTurretMount mount = new PoweredTurretMount();
                        mount.tip = tempMount.tip;
                        mount.setTiles(ref moduleTiles);
                        mount.location = location;
                        mount.track = tempMount.track;
                        mount.pivotX = tempMount.pivotX;
                        mount.pivotY = tempMount.pivotY;
                        mount.offset = tempMount.offset;
                        mount.mountType = tempMount.mountType;
                        mount.usesAmmo = tempMount.usesAmmo;
                        rModule = mount;
                        break;
                    // The drill bore copies loadedAnim, direction and offset before configure
                    // runs. These assignments therefore have to stay above the configure call for
                    // configure to see them.
                    case ModuleType.drill_bore:
                        DrillBore tempBore = moduleArchetype as DrillBore;
                        DrillBore drillbore = new DrillBore();
                        drillbore.tip = tempBore.tip;
                        drillbore.setTiles(ref moduleTiles);
                        drillbore.loadedAnim = tempBore.loadedAnim;
                        drillbore.location = location;
                        drillbore.direction = tempBore.direction;
                        drillbore.offset = tempBore.offset;
                        // rModule refers to the same object as drillbore, so changes made by the
                        // configure call below still show in the returned module.
                        rModule = drillbore;
                        // configure runs after location is set and is given the design size, so it
                        // can work from the module's place in the grid.
                        drillbore.configure(designWidth, designHeight);
                        break;
                    // The drone launcher copies its battery, build and charge settings along with
                    // capacity, rate and lifeDuration. None of them is derived from another value.
                    case ModuleType.drone_launcher:
                        DroneLauncher tempDrone = moduleArchetype as DroneLauncher;
                        DroneLauncher drone = new DroneLauncher();
                        drone.tip = tempDrone.tip;
                        drone.setTiles(ref moduleTiles);
                        drone.loadedAnim = tempDrone.loadedAnim;
                        drone.location = location;
                        drone.batterySize = tempDrone.batterySize;
                        drone.buildCost = tempDrone.buildCost;
                        drone.buildRate = tempDrone.buildRate;
                        drone.chargeRate = tempDrone.chargeRate;
                        drone.capacity = tempDrone.capacity;
                        drone.rate = tempDrone.rate;
                        drone.lifeDuration = tempDrone.lifeDuration;
                        rModule = drone;
                        break;
                    // OgreM42 builds an OgreSystem, copying tip, rate and capacity before
                    // configure gets the design size.
                    case ModuleType.OgreM42:
                        OgreSystem tempOgre = moduleArchetype as OgreSystem;
                        OgreSystem systemOgre = new OgreSystem();
                        systemOgre.tip = tempOgre.tip;
                        systemOgre.setTiles(ref moduleTiles);
                        systemOgre.location = location;
                        systemOgre.rate = tempOgre.rate;
                        systemOgre.capacity = tempOgre.capacity;
                        rModule = systemOgre;
                        // configure is called last, after rate and capacity are copied.
                        systemOgre.configure(designWidth, designHeight);
                        break;
                    // The cascade follows the same pattern as the OgreSystem case: copy tip, rate
                    // and capacity, set the location, then call configure with the design size.
                    case ModuleType.sinidal_cascade:
                        SinidalCascade tempCascade = moduleArchetype as SinidalCascade;
                        SinidalCascade systemCascade = new SinidalCascade();
                        systemCascade.tip = tempCascade.tip;
                        systemCascade.setTiles(ref moduleTiles);
                        systemCascade.location = location;
                        systemCascade.rate = tempCascade.rate;
                        systemCascade.capacity = tempCascade.capacity;
                        rModule = systemCascade;
                        systemCascade.configure(designWidth, designHeight);
                        break;
                    // The torpedo case adds useCost, spellID and rotation to the rate and
                    // capacity, and calls configure last so those values are in place first.
                    case ModuleType.fission_torpedoes:
                        FissionTorpedos tempFission = moduleArchetype as FissionTorpedos;
                        FissionTorpedos torpedoFission = new FissionTorpedos();
                        torpedoFission.tip = tempFission.tip;
                        torpedoFission.setTiles(ref moduleTiles);
                        torpedoFission.location = location;
                        torpedoFission.rate = tempFission.rate;
                        torpedoFission.capacity = tempFission.capacity;
                        torpedoFission.useCost = tempFission.useCost;
                        torpedoFission.spellID = tempFission.spellID;
                        torpedoFission.rotation = tempFission.rotation;
                        torpedoFission.capacity = tempFission.capacity;
                        rModule = torpedoFission;
                        torpedoFission.configure(designWidth, designHeight);
                        break;
                    // The heat vent copies rate, capacity, spellID and rotation, but not useCost,
                    // and calls configure after them.
                    case ModuleType.heat_vent:
                        HeatVent tempVent = moduleArchetype as HeatVent;
                        HeatVent heatVent = new HeatVent();
                        heatVent.tip = tempVent.tip;
                        heatVent.setTiles(ref moduleTiles);
                        heatVent.location = location;
                        heatVent.rate = tempVent.rate;
                        heatVent.capacity = tempVent.capacity;
                        heatVent.spellID = tempVent.spellID;
                        heatVent.rotation = tempVent.rotation;
                        heatVent.capacity = tempVent.capacity;
                        rModule = heatVent;
                        heatVent.configure(designWidth, designHeight);
                        break;
                    // The area effect system uses the same copy set as the torpedo case, including
                    // useCost and spellID, and configures last.
                    case ModuleType.distant_AoE:
                        DistantAoE tempAoE = moduleArchetype as DistantAoE;
                        DistantAoE AoESystem = new DistantAoE();
                        AoESystem.tip = tempAoE.tip;
                        AoESystem.setTiles(ref moduleTiles);
                        AoESystem.location = location;
                        AoESystem.rate = tempAoE.rate;
                        AoESystem.capacity = tempAoE.capacity;
                        AoESystem.useCost = tempAoE.useCost;
                        AoESystem.spellID = tempAoE.spellID;
                        AoESystem.rotation = tempAoE.rotation;
                        AoESystem.capacity = tempAoE.capacity;
                        rModule = AoESystem;
                        AoESystem.configure(designWidth, designHeight);
                        break;
                    // The channeled debuff copies rate, capacity, useCost, spellID and rotation,
                    // then calls configure with the design size.
                    case ModuleType.channeled_debuff:
                        ChanneledDebuff tempDebuff = moduleArchetype as ChanneledDebuff;
                        ChanneledDebuff debuff = new ChanneledDebuff();
                        debuff.tip = tempDebuff.tip;
                        debuff.setTiles(ref moduleTiles);
                        debuff.location = location;
                        debuff.rate = tempDebuff.rate;
                        debuff.capacity = tempDebuff.capacity;
                        debuff.useCost = tempDebuff.useCost;
                        debuff.spellID = tempDebuff.spellID;
                        debuff.rotation = tempDebuff.rotation;
                        debuff.capacity = tempDebuff.capacity;
                        rModule = debuff;
                        debuff.configure(designWidth, designHeight);
                        break;
                    // The LRD system follows the same spell-style copy and configure sequence as
                    // the cases just above it.
                    case ModuleType.LRD_system:
                        LRDSystem temLRDSystem = moduleArchetype as LRDSystem;
                        LRDSystem lRDSystem = new LRDSystem();
                        lRDSystem.tip = temLRDSystem.tip;
                        lRDSystem.setTiles(ref moduleTiles);
                        lRDSystem.location = location;
                        lRDSystem.rate = temLRDSystem.rate;
                        lRDSystem.capacity = temLRDSystem.capacity;
                        lRDSystem.useCost = temLRDSystem.useCost;
                        lRDSystem.spellID = temLRDSystem.spellID;
                        lRDSystem.rotation = temLRDSystem.rotation;
                        lRDSystem.capacity = temLRDSystem.capacity;
                        rModule = lRDSystem;
                        lRDSystem.configure(designWidth, designHeight);
                        break;
                    // The activator copies rate, capacity and rotation and makes no configure
                    // call.
                    case ModuleType.artifact_activator:
                        ArtifactActivator tempActivator = moduleArchetype as ArtifactActivator;
                        ArtifactActivator activator = new ArtifactActivator();
                        activator.tip = tempActivator.tip;
                        activator.setTiles(ref moduleTiles);
                        activator.location = location;
                        activator.rate = tempActivator.rate;
                        activator.capacity = tempActivator.capacity;
                        activator.rotation = tempActivator.rotation;
                        activator.capacity = tempActivator.capacity;
                        rModule = activator;
                        break;
                    // The inhibitor pulse copies rate, capacity and cost. Because the cost copy
                    // after the switch reads the same archetype, both assignments give cost the
                    // same value.
                    case ModuleType.inhibitor_pulse:
                        InhibitorPulse tempPulse = moduleArchetype as InhibitorPulse;
                        InhibitorPulse pulse = new InhibitorPulse();
                        pulse.tip = tempPulse.tip;
                        pulse.setTiles(ref moduleTiles);
                        pulse.location = location;
                        pulse.rate = tempPulse.rate;
                        pulse.capacity = tempPulse.capacity;
                        pulse.cost = tempPulse.cost;
                        // Of all the cases, only this one also adds the module to the modules list
                        // inside this method.
                        modules.Add(pulse);
                        rModule = pulse;
                        break;
                    // This module copies a global cooldown and animation index along with rate,
                    // capacity, useCost and spellID, and calls no configure.
                    case ModuleType.energy_use_activated:
                        EnergyUseActivate tempActivate = moduleArchetype as EnergyUseActivate;
                        EnergyUseActivate activate = new EnergyUseActivate();
                        activate.tip = tempActivate.tip;
                        activate.setTiles(ref moduleTiles);
                        activate.location = location;
                        activate.rate = tempActivate.rate;
                        activate.capacity = tempActivate.capacity;
                        activate.useCost = tempActivate.useCost;
                        activate.spellID = tempActivate.spellID;
                        activate.globalCooldown = tempActivate.globalCooldown;
                        activate.animIndex = tempActivate.animIndex;
                        rModule = activate;
                        break;
                    // The diggable module keeps the archetype's result tile and loot type, so
                    // digging a placed copy uses the same settings.
                    case ModuleType.diggable:
                        Diggable tempDig = moduleArchetype as Diggable;
                        Diggable dig = new Diggable();
                        dig.tip = tempDig.tip;
                        dig.setTiles(ref moduleTiles);
                        dig.location = location;
                        dig.resultTile = tempDig.resultTile;
                        dig.lootType = tempDig.lootType;
                        rModule = dig;
                        break;
                    // The launcher copies animIndex, selfReload, rotation, sizeCategory, direction
                    // and offset before configure, so configure can use all of them together with
                    // the location.
                    case ModuleType.launcher:
                        Launcher tempLauncher = moduleArchetype as Launcher;
                        Launcher launcher = new Launcher();
                        launcher.tip = tempLauncher.tip;
                        launcher.setTiles(ref moduleTiles);
                        launcher.animIndex = tempLauncher.animIndex;
                        launcher.selfReload = tempLauncher.selfReload;
                        launcher.rotation = tempLauncher.rotation;
                        launcher.location = location;
                        launcher.sizeCategory = tempLauncher.sizeCategory;
                        launcher.direction = tempLauncher.direction;
                        launcher.offset = tempLauncher.offset;
                        rModule = launcher;
                        launcher.configure(designWidth, designHeight);
                        break;
                    // The magazine takes only its animation index and size category from the
                    // archetype, plus the location.
                    case ModuleType.missile_magazine:
                        MissileMagazine tempMag = moduleArchetype as MissileMagazine;
                        MissileMagazine mag = new MissileMagazine();
                        mag.tip = tempMag.tip;
                        mag.setTiles(ref moduleTiles);
                        mag.animIndex = tempMag.animIndex;
                        mag.sizeCategory = tempMag.sizeCategory;
                        mag.location = location;
                        rModule = mag;
                        break;
                    // The missile factory copies capacity, size category and missile type. Its
                    // rate is derived from capacity rather than copied.
                    case ModuleType.missile_factory:
                        MissileFactory tempFac = moduleArchetype as MissileFactory;
                        MissileFactory mFac = new MissileFactory();
                        mFac.tip = tempFac.tip;
                        mFac.setTiles(ref moduleTiles);
                        mFac.location = location;
                        mFac.capacity = tempFac.capacity;
                        mFac.sizeCategory = tempFac.sizeCategory;
                        mFac.missileType = tempFac.missileType;
                        // Rate is set from the copied capacity. For example, a capacity of 4 gives
                        // a rate of 4.
                        mFac.rate = mFac.capacity;
                        rModule = mFac;
                        break;
                    // A loader needs only its direction from the archetype, plus its tip and
                    // location.
                    case ModuleType.loader:
                        Loader tempLoad = moduleArchetype as Loader;
                        Loader loader = new Loader();
                        loader.tip = tempLoad.tip;
                        loader.setTiles(ref moduleTiles);
                        loader.location = location;
                        loader.direction = tempLoad.direction;
                        rModule = loader;
                        break;
                    // The gun charger copies rate and capacity independently from the archetype.
                    case ModuleType.gun_charger:
                        GunCharger tempCharger = moduleArchetype as GunCharger;
                        GunCharger charger = new GunCharger();
                        charger.tip = tempCharger.tip;
                        charger.setTiles(ref moduleTiles);
                        charger.location = location;
                        charger.rate = tempCharger.rate;
                        charger.capacity = tempCharger.capacity;
                        rModule = charger;
                        break;
                    // The injector copies its output value from the archetype unchanged.
                    case ModuleType.injector:
                        Injector tempInjector = moduleArchetype as Injector;
                        Injector injector = new Injector();
                        injector.tip = tempInjector.tip;
                        injector.setTiles(ref moduleTiles);
                        injector.output = tempInjector.output;
                        injector.location = location;
                        rModule = injector;
                        break;
                    // The reactor copies its thermal efficiency, suggested maximum output, heat
                    // capacity, explosion offset and cycle capacity. The explosion offset is not
                    // shifted by location.
                    case ModuleType.reactor:
                        Reactor tempR = moduleArchetype as Reactor;
                        Reactor reactor = new Reactor();
                        reactor.tip = tempR.tip;
                        reactor.setTiles(ref moduleTiles);
                        reactor.thermEfficiency = tempR.thermEfficiency;
                        reactor.suggestedMaxOutput = tempR.suggestedMaxOutput;
                        reactor.heatCapacity = tempR.heatCapacity;
                        reactor.explosionOffset = tempR.explosionOffset;
                        reactor.cycleCapacity = tempR.cycleCapacity;
                        // Capacity and rate both come from the archetype's cycle capacity, not
                        // from its own capacity or rate.
                        reactor.capacity = tempR.cycleCapacity;
                        reactor.rate = tempR.cycleCapacity;
                        // The maximum temperature and the explosionCreated flag are copied
                        // unchanged, so a placed reactor starts with whatever explosion state the
                        // archetype holds.
                        reactor.maxTemp = tempR.maxTemp;
                        reactor.explosionCreated = tempR.explosionCreated;
                        reactor.location = location;
                        rModule = reactor;
                        break;
                    // The thruster copies artIndex, outputCapacity, useCost, capacity and rate
                    // before its position-dependent points are worked out.
                    case ModuleType.thruster:
                        Thruster tempRocket = moduleArchetype as Thruster;
                        Thruster rocket = new Thruster();
                        rocket.tip = tempRocket.tip;
                        rocket.setTiles(ref moduleTiles);
                        rocket.artIndex = tempRocket.artIndex;
                        rocket.outputCapacity = tempRocket.outputCapacity;
                        rocket.useCost = tempRocket.useCost;
                        rocket.location = location;
                        rocket.capacity = tempRocket.capacity;
                        rocket.rate = tempRocket.rate;
                        // This turns the flat tile index into grid coordinates, column first. For
                        // example, with designWidth 20, location 47 gives (7, 2). Integer division
                        // drops the fraction before the Vector2 is built.
                        Vector2 loc = new Vector2(location % designWidth, location / designWidth);
                        // The archetype's offset and jet points are relative to the module. Adding
                        // the grid position stores them in design coordinates.
                        rocket.offset = tempRocket.offset + loc;
                        rocket.leftJet = tempRocket.leftJet + loc;
                        rocket.rightJet = tempRocket.rightJet + loc;
                        rocket.upJet = tempRocket.upJet + loc;
                        rocket.downJet = tempRocket.downJet + loc;
                        // The four direction values are copied as they are. Unlike the jet points
                        // above, no grid position is added to them.
                        rocket.up = tempRocket.up;
                        rocket.down = tempRocket.down;
                        rocket.left = tempRocket.left;
                        rocket.right = tempRocket.right;
                        rModule = rocket;
                        break;
                    // A door copies only its tip and rotation, plus the location.
                    case ModuleType.door:
                        Door tempDoor = moduleArchetype as Door;
                        Door door = new Door();
                        door.tip = tempDoor.tip;
                        door.setTiles(ref moduleTiles);
                        door.rotation = tempDoor.rotation;
                        door.location = location;
                        rModule = door;
                        break;
                    // The med bay copies healAmount, radius and rotation. Its centerPoint is
                    // copied without adding the grid position.
                    case ModuleType.med_bay:
                        MedBay tempBay = moduleArchetype as MedBay;
                        MedBay bay = new MedBay();
                        bay.tip = tempBay.tip;
                        bay.setTiles(ref moduleTiles);
                        bay.healAmount = tempBay.healAmount;
                        bay.centerPoint = tempBay.centerPoint;
                        bay.radius = tempBay.radius;
                        bay.rotation = tempBay.rotation;
                        bay.location = location;
                        rModule = bay;
                        break;
                    // The airlock copies its four side spots, pivots, rotation, animation index
                    // and active flag, so a placed airlock starts in the archetype's active state.
                    case ModuleType.airlock:
                        Airlock tempLock = moduleArchetype as Airlock;
                        Airlock door1 = new Airlock();
                        door1.tip = tempLock.tip;
                        door1.setTiles(ref moduleTiles);
                        door1.upSpot = tempLock.upSpot;
                        door1.downSpot = tempLock.downSpot;
                        door1.leftSpot = tempLock.leftSpot;
                        door1.rightSpot = tempLock.rightSpot;
                        door1.pivotX = tempLock.pivotX;
                        door1.pivotY = tempLock.pivotY;
                        door1.rotation = tempLock.rotation;
                        door1.location = location;
                        door1.animIndex = tempLock.animIndex;
                        door1.active = tempLock.active;
                        rModule = door1;
                        break;
                    case ModuleType.warp_coil:
                        WarpCoil tempWarp = moduleArchetype as WarpCoil;
                        WarpCoil warper = new WarpCoil();
                        warper.tip = tempWarp.tip;
                        warper.setTiles(ref moduleTiles);
                        warper.location = location;
                        // Only output and maintainCost come from the archetype. Capacity and rate
                        // are then derived from maintainCost instead of being copied.
                        warper.output = tempWarp.output;
                        warper.maintainCost = tempWarp.maintainCost;
                        // Capacity and rate come only from the maintain cost. For example, a
                        // maintain cost of 3 gives capacity 30 and rate 6.
                        warper.capacity = warper.maintainCost * 10f;
                        warper.rate = warper.maintainCost * 2f;
                        rModule = warper;
                        break;
                    // The engine copies outputCapacity, useCost, capacity and rate before its
                    // offset is moved into design coordinates.
                    case ModuleType.Engine:
                        Engine tempEngine = moduleArchetype as Engine;
                        Engine en = new Engine();
                        en.tip = tempEngine.tip;
                        en.setTiles(ref moduleTiles);
                        en.outputCapacity = tempEngine.outputCapacity;
                        en.useCost = tempEngine.useCost;
                        en.location = location;
                        en.capacity = tempEngine.capacity;
                        en.rate = tempEngine.rate;
                        rModule = en;
                        // This uses the same index-to-grid conversion as the thruster, so the
                        // engine's offset ends up in design coordinates.
                        Vector2 otherloc = new Vector2(location % designWidth, location / designWidth);
                        en.offset = tempEngine.offset + otherloc;
                        break;
                    // The interdictor copies the same power fields as the engine but stores no
                    // offset.
                    case ModuleType.Interdictor:
                        InterdictorModule tempIModule = moduleArchetype as InterdictorModule;
                        InterdictorModule intMod = new InterdictorModule();
                        intMod.tip = tempIModule.tip;
                        intMod.setTiles(ref moduleTiles);
                        intMod.outputCapacity = tempIModule.outputCapacity;
                        intMod.useCost = tempIModule.useCost;
                        intMod.location = location;
                        intMod.capacity = tempIModule.capacity;
                        intMod.rate = tempIModule.rate;
                        rModule = intMod;
                        break;
                    case ModuleType.shield:
                        // The archetype is already typed as Module and was checked for null above,
                        // so this cast returns the same object and cannot be null here.
                        Module tempShield = moduleArchetype as Module;
                        // Shields are built as a plain Module, and the type is copied across
                        // instead of being fixed by a subclass.
                        Module shield = new Module();
                        shield.tip = tempShield.tip;
                        // Only this case copies toolTip and tileSheet from the archetype.
                        shield.toolTip = tempShield.toolTip;
                        shield.setTiles(ref moduleTiles);
                        // The shield copies its type tag from the archetype, because a plain
                        // Module has no subclass that fixes it.
                        shield.type = tempShield.type;
                        shield.tileSheet = tempShield.tileSheet;
                        shield.cost = tempShield.cost;
                        // As in the other cases, location comes from the location parameter.
                        shield.location = location;
                        // Every non-null tile of the shield gets U set to 5. Null entries in the
                        // tile array are skipped.
                        foreach (ModTile mtile in shield.tiles)
                        {
                            if (mtile != null)
                            {
                                mtile.U = 5;
                            }
                        }
                        rModule = shield;
                        break;
                    case ModuleType.shield_emitter:
                        // The shield emitter needs both its own tiles and the screen's full tile
                        // array, set just below.
                        ShieldEmitter tempShieldEmitter = moduleArchetype as ShieldEmitter;
                        ShieldEmitter emitter = new ShieldEmitter();
                        emitter.tip = tempShieldEmitter.tip;
                        emitter.setTiles(ref moduleTiles);
                        // The emitter holds this screen's whole tile array, not only its own
                        // tiles.
                        emitter.allTiles = tiles;
                        emitter.capacity = tempShieldEmitter.capacity;
                        // Rate starts equal to the copied capacity.
                        emitter.rate = emitter.capacity;
                        // The conversion rate, shield storage and costPerAlpha are copied
                        // unchanged from the archetype.
                        emitter.conversionRate = tempShieldEmitter.conversionRate;
                        emitter.shieldStorage = tempShieldEmitter.shieldStorage;
                        emitter.costPerAlpha = tempShieldEmitter.costPerAlpha;
                        // homeOffset is set before setHome is called, so it is already in place
                        // when setHome receives the grid position.
                        emitter.homeOffset = tempShieldEmitter.homeOffset;
                        // The width has to be set before setHome, which receives the grid position
                        // worked out from the location.
                        emitter.width = designWidth;
                        // The grid position uses the usual index split. For example, with
                        // designWidth 16, location 35 gives column 3 and row 2.
                        emitter.setHome(new Vector2(location % designWidth, location / designWidth));
                        // location is assigned after setHome, so setHome receives the position
                        // only through its argument.
                        emitter.location = location;
                        rModule = emitter;
                        break;
                    // The console connector copies its group from the archetype, so placed
                    // connectors share that grouping value.
                    case ModuleType.Console_Connect:
                        ConsoleConnect tempConnect = moduleArchetype as ConsoleConnect;
                        ConsoleConnect connector = new ConsoleConnect();
                        connector.tip = tempConnect.tip;
                        connector.setTiles(ref moduleTiles);
                        connector.group = tempConnect.group;
                        connector.location = location;
                        rModule = connector;
                        break;
                    // The access console copies its system slot setup and view range from the
                    // archetype.
                    case ModuleType.Console_Access:
                        ConsoleAccess tempBridge = moduleArchetype as ConsoleAccess;
                        ConsoleAccess pilotstation = new ConsoleAccess();
                        pilotstation.tip = tempBridge.tip;
                        pilotstation.setTiles(ref moduleTiles);
                        pilotstation.location = location;
                        pilotstation.systemSlots = tempBridge.systemSlots;
                        pilotstation.viewRange = tempBridge.viewRange;
                        rModule = pilotstation;
                        break;
                    case ModuleType.Turret_Track:
                        // Turret track reads nothing from the archetype: a bare Module is built
                        // with its type set directly.
                        Module tempTrack = new Module { type = ModuleType.Turret_Track };
                        // The track still receives the caller's tiles and the location, and it
                        // receives a cost after the switch because rModule is non-null.
                        tempTrack.setTiles(ref moduleTiles);
                        tempTrack.location = location;
                        rModule = tempTrack;
                        break;
                    case ModuleType.Life_Support:
                        // Life support copies airPerPower, capacity, shieldCost, conversionRate,
                        // storageSpace, rotation and animIndex. Rate is then set from capacity.
                        LifeSupport tempLifeSupport = moduleArchetype as LifeSupport;
                        LifeSupport lifeSupport = new LifeSupport();
                        lifeSupport.tip = tempLifeSupport.tip;
                        lifeSupport.setTiles(ref moduleTiles);
                        lifeSupport.location = location;
                        lifeSupport.airPerPower = tempLifeSupport.airPerPower;
                        lifeSupport.capacity = tempLifeSupport.capacity;
                        // Rate starts equal to the copied capacity.
                        lifeSupport.rate = lifeSupport.capacity;
                        lifeSupport.shieldCost = tempLifeSupport.shieldCost;
                        lifeSupport.conversionRate = tempLifeSupport.conversionRate;
                        lifeSupport.storageSpace = tempLifeSupport.storageSpace;
                        lifeSupport.rotation = tempLifeSupport.rotation;
                        lifeSupport.animIndex = tempLifeSupport.animIndex;
                        rModule = lifeSupport;
                        break;
                    // The radiator copies capacity and the field named dissopationRate as the
                    // archetype stores them.
                    case ModuleType.radiator:
                        Radiator tempRadiator = moduleArchetype as Radiator;
                        Radiator radiator = new Radiator();
                        radiator.tip = tempRadiator.tip;
                        radiator.setTiles(ref moduleTiles);
                        radiator.location = location;
                        radiator.capacity = tempRadiator.capacity;
                        radiator.dissopationRate = tempRadiator.dissopationRate;
                        rModule = radiator;
                        break;
                    // A structure module copies only integrityAdded beside its tip and location.
                    case ModuleType.structure:
                        Structure tempStructure = moduleArchetype as Structure;
                        Structure structure = new Structure();
                        structure.tip = tempStructure.tip;
                        structure.setTiles(ref moduleTiles);
                        structure.location = location;
                        structure.integrityAdded = tempStructure.integrityAdded;
                        rModule = structure;
                        break;
                    // The screen access module copies its screen, announcement, modString and
                    // animation index.
                    case ModuleType.screen_access:
                        ScreenAccess tempScreen = moduleArchetype as ScreenAccess;
                        ScreenAccess screen = new ScreenAccess();
                        screen.tip = tempScreen.tip;
                        screen.setTiles(ref moduleTiles);
                        screen.location = location;
                        screen.screen = tempScreen.screen;
                        screen.announcement = tempScreen.announcement;
                        screen.modString = tempScreen.modString;
                        screen.animIndex = tempScreen.animIndex;
                        rModule = screen;
                        break;
                    // The quest trigger copies only its room name beside its tip and location.
                    case ModuleType.quest_trigger:
                        QuestTriggerRoom tempRoom = moduleArchetype as QuestTriggerRoom;
                        QuestTriggerRoom questRoom = new QuestTriggerRoom();
                        questRoom.tip = tempRoom.tip;
                        questRoom.setTiles(ref moduleTiles);
                        questRoom.location = location;
                        questRoom.roomName = tempRoom.roomName;
                        rModule = questRoom;
                        break;
                    case ModuleType.scanner:
                        Scanner tempScanner = moduleArchetype as Scanner;
                        Scanner scanner = new Scanner();
                        scanner.tip = tempScanner.tip;
                        scanner.setTiles(ref moduleTiles);
                        scanner.location = location;
                        // The scanner copies energyCost, rate, capacity and sizeCategory
                        // independently, so none of them is derived from another.
                        scanner.energyCost = tempScanner.energyCost;
                        scanner.rate = tempScanner.rate;
                        scanner.capacity = tempScanner.capacity;
                        scanner.sizeCategory = tempScanner.sizeCategory;
                        scanner.radius = tempScanner.radius;    // radius should not be configured by conditions until creation
                        rModule = scanner;
                        break;
                    // The warhead converter copies rate, capacity, size category and missile type
                    // with no derived values.
                    case ModuleType.warhead_converter:
                        WarheadConverter tempConverter = moduleArchetype as WarheadConverter;
                        WarheadConverter converter = new WarheadConverter();
                        converter.tip = tempConverter.tip;
                        converter.setTiles(ref moduleTiles);
                        converter.location = location;
                        converter.rate = tempConverter.rate;
                        converter.capacity = tempConverter.capacity;
                        converter.sizeCategory = tempConverter.sizeCategory;
                        converter.missileType = tempConverter.missileType;
                        rModule = converter;
                        break;
                }
                // Cost is copied here for every case, so the individual cases don't set it. The
                // shield case reaches this line too and sets cost a second time.
                if (rModule != null)
                {
                    // For the turret track case, this cost is the only value taken from the
                    // archetype, because that case never reads it before this point.
                    rModule.cost = moduleArchetype.cost;
                }
            }
            // The result is null when the archetype was null or when its type matched no case.
            // Otherwise it is the new module with the archetype's cost.
            return rModule;
        }
        // method that is subscribed to the event to alert the GUI when a new module is beign inspected
        private void inspectionChangeGUI()
        {
            // With nothing inspected, both stat panels are hidden.
            if (statManager.InspectedModule != null)
            {
                // Both panels are hidden first, so at most one ends up visible after the type
                // checks below.
                reactorCanvas.isVisible = false;
                beamCanvas.isVisible = false;
                // The console test is a type check on the runtime class, so subclasses of
                // ConsoleAccess also pass it. If the design has no beam controllers, both panels
                // stay hidden.
                if (statManager.InspectedModule is ConsoleAccess)
                {
                    // The beam panel opens beside a console only if the design holds at least one
                    // BeamController. The key check comes first so the indexer cannot throw on a
                    // missing key.
                    if (moduleTypeMap.ContainsKey(typeof(BeamController)))
                    {
                        // A key with an empty list still counts as no beam controllers, so the
                        // panel stays hidden in that case too.
                        if (moduleTypeMap[typeof(BeamController)].Count > 0)
                        {
                            // This line repeats the hidden state set above, so exactly one panel
                            // is visible when this branch runs.
                            reactorCanvas.isVisible = false;
                            beamCanvas.isVisible = true;
                            // The bounding box is worked out with the design width, so a flat tile
                            // location can be placed on screen.
                            Rectangle tempRectan = statManager.InspectedModule.getBoundingBox(designWidth);
                            // The panel is placed just right of the module's bounding box, lined
                            // up with its top edge.
                            beamCanvas.reposition(tempRectan.X + tempRectan.Width, tempRectan.Y, true);
                        }
                    }
                }
                // This check is a separate if rather than an else. When it matches, the reactor
                // panel is shown and the beam panel is hidden, whatever the console check did.
                if (statManager.InspectedModule is Reactor)
                {
                    beamCanvas.isVisible = false;
                    reactorCanvas.isVisible = true;
                    Rectangle tempRectan = statManager.InspectedModule.getBoundingBox(designWidth);
                    // The reactor panel uses the same placement as the beam panel: just right of
                    // the bounding box, at its top.
                    reactorCanvas.reposition(tempRectan.X + tempRectan.Width, tempRectan.Y, true);
                }
            }
            else
            {
                // Clearing the inspected module hides both panels in one step.
                beamCanvas.isVisible = false;
                reactorCanvas.isVisible = false;
            }
        }
        // method to update which priview buttons are alive, using events to avoid frequent checks
        public void UpdateHistory()
        {
            // Clearing first drops every old preview, so the list afterwards holds exactly one
            // preview per stored color.
            historyPreviews.Clear();
            // index counts the previews and spaces them evenly along one horizontal row.
            int index = 0;
            // The previews are rebuilt from scratch on each call. Because index is incremented
            // before use, the first preview sits one full step right of historyOffest. For
            // example, with size 32 the previews start at offsets 40, 80, 120 and so on.
            foreach (Color color in recentlyPlacedModules)
            {
                index++;
                // Each preview shows the stored color and uses menu art 286 and 287.
                historyPreviews.Add(new ModSelector(color, SCREEN_MANAGER.MenuArt[286], SCREEN_MANAGER.MenuArt[287]));
                // load runs before visibility and position are set, so the size read on the next
                // lines is the loaded preview's size.
                historyPreviews.Last().load();
                historyPreviews.Last().visible = true;
                // Each Last() here is the preview added in this pass. The spacing is its size plus
                // 8 pixels times its index, and all previews share historyOffest.Y.
                historyPreviews.Last().position = new Vector2(historyOffest.X + (historyPreviews.Last().size + 8) * index, historyOffest.Y);
            }
        }
        // methods
        public override void Shutdown()
        {
            // The ship simulation is stopped first, before the state it may use is cleared.
            ShipSim_End();
            // alive is cleared right after the simulation stops, before the screen's collections
            // are emptied.
            alive = false;
            contextControlsFirst.Clear();
            contextControlsSecond.Clear();
            inputStateBuffer.Clear();
            recentlyPlacedModules.Clear();
            // The pending conduit pathing request is reset rather than replaced, so the same
            // request object stays in place.
            conduitPathingRequest.reset();
            tileBrushes.Clear();
            // Dropping undoSteps removes the whole undo history of this design session.
            undoSteps = null;
            // The drag selection is reset with true before the cached selection and brushes are
            // cleared below.
            resetDragSelection(true);
            cachedSelection = null;
            currentModuleBrush = null;
            mirrorModuleBrush = null;
            // Dispose is called until the texture reports IsDisposed. The reference is cleared
            // only after that.
            while (!designTexture.IsDisposed)
            {
                designTexture.Dispose();
            }
            // The texture field is set to null only after the loop, so no disposed texture stays
            // referenced by the screen.
            designTexture = null;
            // remove instance subscriptions to events
            statManager.StatsUpdatedEvent -= this.updateTextField;
            statManager.StatsUpdatedEvent -= this.setBeamStats;
            statManager.StatsUpdatedEvent -= this.setReactorStats;
            // Removing inspectionChangeGUI and UpdateHistory here means later event raises no
            // longer call into this screen's GUI code.
            InspectedModuleChangedEvent -= this.inspectionChangeGUI;
            RecentlyPlacedModulesChangedEvent -= this.UpdateHistory;
            // Dispose runs after every event handler has been removed and every list has been
            // cleared.
            Dispose();
            // The mouse cursor is made visible again before base shutdown runs.
            SCREEN_MANAGER.game.IsMouseVisible = true;
            // Base shutdown runs last, after this screen's own state has been released.
            base.Shutdown();
        }
        #endregion Methods
    }
}
