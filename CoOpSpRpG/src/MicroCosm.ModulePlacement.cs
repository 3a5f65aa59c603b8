/*
 * Turns the colour map bot into the runtime interior of a MicroCosm. A first pass gives every
 * coloured cell its own placeholder tile and points every empty cell at one shared blank tile. A
 * second pass looks up each cell's colour as a module template, stamps the template's footprint
 * onto the tile grid and copies the template into a new module. That module is filed into modules
 * and the type-specific lists while capacities and tile counters are summed. A final pass turns
 * uncovered placeholders into repairable hull; then shield fields, turret mounts, particle
 * emitters, blank's air blocking and the ship's caps and mass are set. width, height, length, bot,
 * ship and publisher must already describe this map, and the module lists and tile counters are
 * only added to here, never cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public partial class MicroCosm : Process, UpdateRoot
    {
        /// <summary>
        /// Builds tiles and modules from the colour map in bot: one ModTile per cell, one module
        /// instance per cell whose colour names a module, then ship-wide capacities. Cells with all
        /// of R, G and B at zero share a single blank ModTile instance.
        /// </summary>
        private void populateMods()
        {
            // Counts powered turret mounts in scan order, so the Nth mount met in the map gets
            // ship.turrets[N]. Reordering the map or the loop changes which turret goes on which
            // mount.
            int mountIndex = 0;
            // The grid is rebuilt on every call, with one slot per cell, indexed like bot: cell
            // index = row * width + column.
            tiles = new ModTile[length];
            // Cell indices of shield tiles, handed to every shield emitter once all modules exist.
            List<int> shieldIndices = new List<int>();
            // Every empty cell references this one object, so a change to blank shows on all of
            // them. The code tests for emptiness by reference, as in tiles[check] == blank.
            blank = new ModTile();
            // blank never takes X, art or alpha from the map. Its A is forced to 0 whatever the
            // map holds, and its air blocking is set only after placement.
            blank.blocking = false;
            blank.repairable = false;
            blank.A = 0;
            // First pass. A cell with any non-zero colour channel gets its own tile. Alpha is
            // copied from the map and the tile starts as placeholder art at (0,32) on sheet -2.
            // That art later marks tiles no module covered.
            for (int index = 0; index < length; index++)
            {
                if (bot[index].R != 0 || bot[index].G != 0 || bot[index].B != 0)
                {
                    tiles[index] = new ModTile();
                    tiles[index].A = bot[index].A;
                    // X holds the flat cell index, not a column. On a map 10 wide, row 3 column 4
                    // gives X = 34.
                    tiles[index].X = index;
                    tiles[index].blocking = false;
                    tiles[index].repairable = false;
                    tiles[index].artSource = new Rectangle(0, 32, 16, 16);
                    tiles[index].tileSheet = -2;
                }
                else
                {
                    tiles[index] = blank;
                }
            }

            // Collects emitters from every module in scan order. They reach the ship only after
            // the scan, and only if at least one exists.
            List<PixelParticleEmission> particleEmissions = new List<PixelParticleEmission>();
            // Running totals kept across the scan: shields from emitter storage, engines and
            // thrusters from capacity, hull from structures. They are written to the ship only
            // once all modules are placed.
            float shieldPower = 0;
            float enginePower = 0;
            float thrusterPower = 0;
            float hullIntegrity = 0;
            // Second pass. Each module anchored at a cell stamps its footprint over neighbouring
            // cells and builds a runtime module from the template that TILEBAG returns.
            for (int index = 0; index < length; index++)
            {
                // Every cell is looked up, blank ones included. A non-null result makes this cell
                // the module's anchor. The result is used only as a template: this method reads
                // its fields and never writes to them.
                Module module = TILEBAG.getModule(bot[index]);
                if (module != null)
                {
                    // One entry per template tile, in template order. Cells off the map still get
                    // an entry, so index i always lines up with module.tiles[i].
                    ModTile[] newTiles = new ModTile[module.tiles.Count()];
                    // i follows the template's tile order, and the same i is stored as each tile's
                    // Y below.
                    for (int i = 0; i < module.tiles.Count(); i++)
                    {
                        // Template offsets are in pixels, 16 per tile. For example, a template
                        // tile at (32,16) on a map 10 wide lands at index + 2 + 10.
                        int x = module.tiles[i].X / 16;
                        int y = (module.tiles[i].Y / 16) * width;
                        // check is the flat index of the covered cell. Negative template offsets
                        // make it smaller than index.
                        int check = x + y + index;
                        // Stops footprints that fall off the map or wrap past the right edge into
                        // the next row. check == 0 also fails this test, so cell 0 never takes a
                        // footprint tile.
                        if (check > 0 && check < length && index % width + x < width && index % width + x >= 0)
                        {
                            // A footprint may cover a cell that was empty in the map. That cell is
                            // given its own tile first, so the writes below never change the
                            // shared blank.
                            if (tiles[check] == blank)
                            {
                                tiles[check] = new ModTile();
                                tiles[check].A = bot[check].A;
                                tiles[check].X = check;
                                tiles[check].blocking = false;
                                tiles[check].repairable = false;
                                tiles[check].artSource = new Rectangle(0, 32, 16, 16);
                                tiles[check].tileSheet = -2;
                            }
                            // Replacing the placeholder art is what marks the cell as covered. The
                            // final pass converts only tiles whose art is still exactly
                            // (0,32,16,16).
                            tiles[check].artSource = new Rectangle(module.tiles[i].U, module.tiles[i].V, 16, 16);
                            // Y keeps the tile's position in the module template, not a map row.
                            tiles[check].Y = i;
                            // Flag fields come straight from the template tile and override the
                            // placeholder defaults of non-blocking and non-repairable set in the
                            // first pass.
                            tiles[check].inside = module.tiles[i].inside;
                            tiles[check].blocking = module.tiles[i].blocking;
                            tiles[check].airBlocking = module.tiles[i].airBlocking;
                            tiles[check].connectUp = module.tiles[i].connectUp;
                            tiles[check].connectDown = module.tiles[i].connectDown;
                            tiles[check].connectLeft = module.tiles[i].connectLeft;
                            tiles[check].connectRight = module.tiles[i].connectRight;
                            tiles[check].repairable = module.tiles[i].repairable;
                            tiles[check].preferOutside = module.tiles[i].preferOutside;
                            // If two modules' footprints overlap, the module found later in the
                            // scan overwrites these fields.
                            tiles[check].rotation = module.rotation;
                            tiles[check].tileSheet = module.tileSheet;
                            // Alpha comes from the map cell under this footprint tile, not from
                            // the anchor, so each covered cell keeps its own map alpha.
                            tiles[check].A = bot[check].A;
                            // The module stores the same object as the grid, so a change made
                            // through either one is seen by the other.
                            newTiles[i] = tiles[check];
                        }
                        else
                        {
                            // Off-map or wrapped footprint tile. It is kept only inside the
                            // module, with zero alpha and no blocking, inside or air flags.
                            newTiles[i] = new ModTile();
                            // Off-map tiles still carry the template art and their template
                            // position in Y, so the module's tile list stays complete and in
                            // order.
                            newTiles[i].artSource = new Rectangle(module.tiles[i].U, module.tiles[i].V, 16, 16);
                            newTiles[i].Y = i;
                            newTiles[i].repairable = false;
                            newTiles[i].A = 0;
                            newTiles[i].inside = false;
                            newTiles[i].blocking = false;
                            newTiles[i].airBlocking = false;
                        }
                    }
                    // Templates with no emitters leave this null. Each emitter found adds one
                    // entry to particleEmissions.
                    if(module.particleEmitters != null)
                    {
                        for(int i = 0; i < module.particleEmitters.Length; i++)
                        {
                            PixelParticleEmission emission =  new PixelParticleEmission();
                            emission.type = module.particleEmitters[i].type;
                            // Emitter position is first worked out in tile units from the map's
                            // top-left, then shifted so it is relative to the map centre.
                            float x = index % width;
                            // Column and row of the anchor. index / width is integer division,
                            // which makes y the row.
                            float y = index / width;
                            x += module.particleEmitters[i].offset.X;
                            y += module.particleEmitters[i].offset.Y;
                            // Index of the hull-mask cell under the emitter. Each offset part is
                            // truncated on its own, so fractional offsets round toward zero.
                            emission.hullMaskPixelIndex = index + (int)(width * module.particleEmitters[i].offset.Y) + (int)module.particleEmitters[i].offset.X;
                            // width / 2 and height / 2 are integer division. With width 11 the
                            // centre is 5, not 5.5.
                            x -= width / 2;
                            y -= height / 2;
                            // Example: anchor 23 on a map 10 wide and 8 high, with offset (0.5,
                            // 1). x and y start at (3, 2), become (3.5, 3), then become (-1.5, -1)
                            // after subtracting (5, 4). hullMaskPixelIndex is 23 + 10 + 0 = 33.
                            emission.offset = new Vector2(x, y);
                            emission.hullMasked = module.particleEmitters[i].hullMasked;
                            particleEmissions.Add(emission);
                        }
                    }

                    // Each case copies the template's fields onto a new instance, so modules of
                    // the same type never share state. setTiles gets this cell's footprint, and
                    // location is the anchor cell.
                    switch (module.type)
                    {
                        case ModuleType.conduit:
                            // Each case casts the template with as and reads from the result
                            // directly, so the template's class must match its type field.
                            Conduit con = module as Conduit;
                            Conduit c = new Conduit();
                            // tip is copied from the template in nearly every case below. Bedrooms
                            // and turret tracks are the ones built without it.
                            c.tip = con.tip;
                            // setTiles receives this anchor's footprint array by reference.
                            // newTiles is built fresh for each anchor, so no two modules share the
                            // array.
                            c.setTiles(ref newTiles);
                            // Conduit capacity is never set from the template here, so its
                            // starting power is whatever Conduit's own default capacity is.
                            c.currentPower = c.capacity;
                            // location is the anchor's flat index in every case: the cell that the
                            // template's pixel offsets are measured from.
                            c.location = index;
                            c.rate = con.rate;
                            // Only conduits, powered modules, capacitors and reactors go into
                            // power. The list named powerUsers gets a separate set of types.
                            power.Add(c);
                            modules.Add(c);
                            break;
                        case ModuleType.bedroom:
                            Bedroom bedroom = module as Bedroom;
                            Bedroom bed = new Bedroom();
                            bed.setTiles(ref newTiles);
                            bed.location = index;
                            bed.beds = bedroom.beds;
                            bed.quality = bedroom.quality;
                            // Bedrooms go only into modules. Several passive types below, such as
                            // trade depots, doors and magazines, likewise stay in modules or in
                            // one extra list.
                            modules.Add(bed);
                            break;
                        case ModuleType.monster_spawner:
                            MonsterSpawner spawnerModule = module as MonsterSpawner;
                            MonsterSpawner spawner = new MonsterSpawner();
                            spawner.tip = spawnerModule.tip;
                            spawner.setTiles(ref newTiles);
                            spawner.location = index;
                            // spawnPoint is copied unchanged, unlike the cloning vat's
                            // spawnOffset, which is shifted by the anchor's location.
                            spawner.spawnPoint = spawnerModule.spawnPoint;
                            spawner.spawnType = spawnerModule.spawnType;
                            spawner.spawnFreq = spawnerModule.spawnFreq;
                            modules.Add(spawner);
                            break;
                        case ModuleType.engineering_room:
                            EngineeringRoom roomModule = module as EngineeringRoom;
                            EngineeringRoom room = new EngineeringRoom();
                            room.tip = roomModule.tip;
                            room.setTiles(ref newTiles);
                            room.location = index;
                            room.bonusRate = roomModule.bonusRate;
                            room.routeCount = roomModule.routeCount;
                            room.rate = roomModule.rate;
                            // Capacity is taken from the template's rate, not from a capacity
                            // field.
                            room.capacity = roomModule.rate;
                            // Routes add up across every engineering room on the ship.
                            routes += room.routeCount;
                            modules.Add(room);
                            // The same instance sits in both modules and engineeringRooms, so
                            // either list reaches it.
                            engineeringRooms.Add(room);
                            break;
                        case ModuleType.cargo_bay:
                            CargoBay cargo = module as CargoBay;
                            CargoBay cargoBay = new CargoBay();
                            cargoBay.tip = cargo.tip;
                            cargoBay.setTiles(ref newTiles);
                            cargoBay.location = index;
                            // A fresh Storage with the template's dimensions, so the bay starts
                            // empty and is not shared with the template.
                            cargoBay.storage = new Storage(cargo.storage.slotCount, cargo.storage.width, cargo.storage.height);
                            modules.Add(cargoBay);
                            cargoBays.Add(cargoBay);
                            // cargoTileCount and the other tile counters below only count
                            // footprint entries, including off-map ones, since tiles.Length
                            // follows the template.
                            cargoTileCount += cargoBay.tiles.Length;
                            break;
                        case ModuleType.matter_furnace:
                            MatterFurnace furnaceModule = module as MatterFurnace;
                            MatterFurnace furnace = new MatterFurnace();
                            furnace.tip = furnaceModule.tip;
                            furnace.setTiles(ref newTiles);
                            furnace.location = index;
                            // Like the cargo bay, the furnace gets a new Storage of the template's
                            // size rather than the template's own Storage.
                            furnace.storage = new Storage(furnaceModule.storage.slotCount, furnaceModule.storage.width, furnaceModule.storage.height);
                            modules.Add(furnace);
                            break;
                        case ModuleType.trade_depot:
                            TradeDepot depotModule = module as TradeDepot;
                            TradeDepot depot = new TradeDepot();
                            depot.tip = depotModule.tip;
                            depot.setTiles(ref newTiles);
                            depot.location = index;
                            modules.Add(depot);
                            break;
                        case ModuleType.specialty_shop:
                            SpecialtyShop shopModule = module as SpecialtyShop;
                            SpecialtyShop shop = new SpecialtyShop();
                            shop.lootType = shopModule.lootType;
                            shop.quantity = shopModule.quantity;
                            shop.tip = shopModule.tip;
                            shop.setTiles(ref newTiles);
                            shop.location = index;
                            modules.Add(shop);
                            break;
                        case ModuleType.item_spawner:
                            ItemSpawner spawnerModule1 = module as ItemSpawner;
                            ItemSpawner spawner1 = new ItemSpawner();
                            spawner1.itemSpawnFunction = spawnerModule1.itemSpawnFunction;
                            spawner1.tip = spawnerModule1.tip;
                            spawner1.setTiles(ref newTiles);
                            spawner1.location = index;
                            modules.Add(spawner1);
                            break;
                        case ModuleType.cloning_vat:
                            CloningVat vatModule = module as CloningVat;
                            CloningVat vat = new CloningVat();
                            // The spawn point turns from module-relative to ship coordinates by
                            // adding the anchor cell's location.
                            vat.spawnOffset = vatModule.spawnOffset + tileLocation(index);
                            vat.tip = vatModule.tip;
                            vat.setTiles(ref newTiles);
                            vat.animIndex = vatModule.animIndex;
                            vat.location = index;
                            modules.Add(vat);
                            break;
                        case ModuleType.powered:
                            Powered pow = module as Powered;
                            Powered p = new Powered();
                            p.tip = pow.tip;
                            p.setTiles(ref newTiles);
                            p.capacity = pow.capacity;
                            // Starts full. Capacitors, energy-use systems, thrusters, engines and
                            // shield emitters also start with currentPower equal to capacity, and
                            // stations do the same for drone launchers. Other power users keep
                            // their type's default.
                            p.currentPower = p.capacity;
                            p.location = index;
                            p.rate = pow.rate;
                            power.Add(p);
                            modules.Add(p);
                            break;
                        case ModuleType.lift:
                            TurboLift lift = module as TurboLift;
                            TurboLift life = new TurboLift();
                            life.tip = lift.tip;
                            life.setTiles(ref newTiles);
                            life.destinationText = lift.destinationText;
                            life.location = index;
                            life.source = lift.source;
                            life.destIndex = lift.destIndex;
                            life.offset = lift.offset;
                            modules.Add(life);
                            break;
                        case ModuleType.capacitor:
                            Capacitor cap = module as Capacitor;
                            Capacitor capa = new Capacitor();
                            capa.tip = cap.tip;
                            capa.setTiles(ref newTiles);
                            capa.capacity = cap.capacity;
                            capa.currentPower = capa.capacity;
                            capa.location = index;
                            capa.rotation = cap.rotation;
                            capa.animIndex = cap.animIndex;
                            // A capacitor's rate equals its capacity.
                            capa.rate = cap.capacity;
                            power.Add(capa);
                            modules.Add(capa);
                            capacitors.Add(capa);
                            // The counter grows by footprint length, so a capacitor template with
                            // 4 tiles adds 4 whether or not all four cells are on the map.
                            capacitorTileCount += capa.tiles.Length;
                            break;
                        case ModuleType.beam_controller:
                            BeamController control = module as BeamController;
                            BeamController control2 = new BeamController();
                            control2.tip = control.tip;
                            control2.rotation = control.rotation;
                            control2.setTiles(ref newTiles);
                            control2.location = index;
                            control2.fireType = control.fireType;
                            control2.animIndex = control.animIndex;
                            modules.Add(control2);
                            // Beam controllers and beam emitters share beamModulesTileCount.
                            beamModulesTileCount += control2.tiles.Length;
                            break;
                        case ModuleType.beam_emitter:
                            BeamEmitter emit = module as BeamEmitter;
                            BeamEmitter emit2 = new BeamEmitter();
                            emit2.tip = emit.tip;
                            emit2.setTiles(ref newTiles);
                            emit2.location = index;
                            emit2.offset = emit.offset;
                            emit2.capacity = emit.capacity;
                            emit2.rate = emit.rate;
                            emit2.animIndex = emit.animIndex;
                            emit2.rotation = emit.rotation;
                            emit2.arcType = emit.arcType;
                            powerUsers.Add(emit2);
                            modules.Add(emit2);
                            // configure runs after the emitter is in both lists and gets the ship
                            // and the map size.
                            emit2.configure(ship, width, height);
                            // beamEmitters is filled only after configure, while powerUsers and
                            // modules were filled before it.
                            beamEmitters.Add(emit2);
                            beamModulesTileCount += emit2.tiles.Length;
                            break;
                        case ModuleType.powered_mount:
                            PoweredTurretMount mount = module as PoweredTurretMount;
                            PoweredTurretMount m = new PoweredTurretMount();
                            m.tip = mount.tip;
                            m.setTiles(ref newTiles);
                            m.location = index;
                            m.track = mount.track;
                            m.pivotX = mount.pivotX;
                            m.pivotY = mount.pivotY;
                            m.offset = mount.offset;
                            m.mountType = mount.mountType;
                            m.usesAmmo = mount.usesAmmo;
                            m.gooUse = mount.gooUse;
                            // A mount with no matching turret still takes a mountIndex slot, so
                            // later mounts stay lined up with ship.turrets. Such a mount has no
                            // mounted turret, rate or cosm.
                            if (ship.turrets != null && mountIndex < ship.turrets.Count() && ship.turrets[mountIndex] != null)
                            {
                                m.mounted = ship.turrets[mountIndex];
                                m.rate = mount.rate;
                                m.cosm = this;
                                // Only turrets paired with a mount are made visible here. A turret
                                // past the last mount keeps whatever visibility it had.
                                ship.turrets[mountIndex].visible = true;
                            }
                            // Example: three mounts and two turrets. Mounts 0 and 1 get turrets 0
                            // and 1, mount 2 gets none, and mountIndex ends at 3.
                            mountIndex++;
                            powerUsers.Add(m);
                            modules.Add(m);
                            // mounts holds every mount, with or without a turret, so each one is
                            // configured against the final tile grid after the scan.
                            mounts.Add(m);
                            turretTileCount += m.tiles.Length;
                            break;
                        case ModuleType.drill_bore:
                            DrillBore drilbModule = module as DrillBore;
                            DrillBore bore = new DrillBore();
                            bore.tip = drilbModule.tip;
                            bore.setTiles(ref newTiles);
                            bore.loadedAnim = drilbModule.loadedAnim;
                            bore.location = index;
                            bore.direction = drilbModule.direction;
                            bore.offset = drilbModule.offset;
                            modules.Add(bore);
                            // Drill bores join modules and systems and are configured with the map
                            // size once their direction and offset are set.
                            systems.Add(bore);
                            bore.configure(width, height);
                            break;
                        case ModuleType.drone_launcher:
                            DroneLauncher dlModule = module as DroneLauncher;
                            DroneLauncher dl = new DroneLauncher();
                            dl.tip = dlModule.tip;
                            dl.setTiles(ref newTiles);
                            dl.loadedAnim = dlModule.loadedAnim;
                            dl.location = index;
                            dl.spellID = dlModule.spellID;
                            dl.batterySize = dlModule.batterySize;
                            dl.buildCost = dlModule.buildCost;
                            dl.buildRate = dlModule.buildRate;
                            dl.chargeRate = dlModule.chargeRate;
                            dl.capacity = dlModule.capacity;
                            dl.animIndex = dlModule.animIndex;
                            // Only stations start drone launchers charged. Ships start them with
                            // the type's default power.
                            if(isStation)
                            {
                                dl.currentPower = dl.capacity;
                            }
                            // configure only runs when the template defines launch points.
                            if (dlModule.launchPoints != null)
                                dl.configure(width, height, dlModule.launchPoints);
                            // rate and lifeDuration are assigned after configure has run, so
                            // configure sees the new instance's defaults for them.
                            dl.rate = dlModule.rate;
                            dl.lifeDuration = dlModule.lifeDuration;
                            modules.Add(dl);
                            systems.Add(dl);
                            powerUsers.Add(dl);
                            droneBaysTileCount += dl.tiles.Length;
                            break;
                        case ModuleType.OgreM42:
                            OgreSystem ogreModule = module as OgreSystem;
                            OgreSystem ogre = new OgreSystem();
                            ogre.tip = ogreModule.tip;
                            ogre.setTiles(ref newTiles);
                            ogre.location = index;
                            ogre.rate = ogreModule.rate;
                            ogre.capacity = ogreModule.capacity;
                            modules.Add(ogre);
                            systems.Add(ogre);
                            powerUsers.Add(ogre);
                            // Ogre systems are configured only after being added to all three
                            // lists. The cascade, inhibitor, vent, AoE, torpedo, LRD, debuff and
                            // anchor cases keep the same add-then-configure order.
                            ogre.configure(width, height);
                            break;
                        case ModuleType.sinidal_cascade:
                            SinidalCascade sinciModule = module as SinidalCascade;
                            SinidalCascade sinc = new SinidalCascade();
                            sinc.tip = sinciModule.tip;
                            sinc.setTiles(ref newTiles);
                            sinc.location = index;
                            sinc.spellID = sinciModule.spellID;
                            sinc.useCost = sinciModule.useCost;
                            sinc.rate = sinciModule.rate;
                            sinc.capacity = sinciModule.capacity;
                            modules.Add(sinc);
                            systems.Add(sinc);
                            powerUsers.Add(sinc);
                            sinc.configure(width, height);
                            break;
                        // Energy-use modules start full and, like warhead converters, get no
                        // configure call.
                        case ModuleType.energy_use_activated:
                            EnergyUseActivate eaModule = module as EnergyUseActivate;
                            EnergyUseActivate ea = new EnergyUseActivate();
                            ea.tip = eaModule.tip;
                            ea.setTiles(ref newTiles);
                            ea.location = index;
                            ea.rate = eaModule.rate;
                            ea.capacity = eaModule.capacity;
                            ea.currentPower = ea.capacity;
                            ea.useCost = eaModule.useCost;
                            ea.spellID = eaModule.spellID;
                            ea.globalCooldown = eaModule.globalCooldown;
                            ea.animIndex = eaModule.animIndex;
                            ea.rotation = eaModule.rotation;
                            modules.Add(ea);
                            systems.Add(ea);
                            powerUsers.Add(ea);
                            break;
                        // A diggable is built but not added to any list, so nothing else holds it
                        // once this case ends.
                        case ModuleType.diggable:
                            Diggable digModule = module as Diggable;
                            Diggable dig = new Diggable { tip = digModule.tip };
                            dig.setTiles(ref newTiles);
                            dig.location = index;
                            dig.resultTile = digModule.resultTile;
                            dig.lootType = digModule.lootType;
                            break;
                        case ModuleType.launcher:
                            Launcher launch = module as Launcher;
                            Launcher launcher = new Launcher();
                            launcher.tip = launch.tip;
                            launcher.setTiles(ref newTiles);
                            launcher.animIndex = launch.animIndex;
                            launcher.selfReload = launch.selfReload;
                            launcher.rotation = launch.rotation;
                            launcher.location = index;
                            launcher.sizeCategory = launch.sizeCategory;
                            launcher.direction = launch.direction;
                            launcher.offset = launch.offset;
                            modules.Add(launcher);
                            launchers.Add(launcher);
                            launcher.configure(width, height);
                            // configure runs before point.ship is assigned, so point has to exist
                            // after configure.
                            launcher.point.ship = ship;
                            // Launchers, magazines, factories, loaders and warhead converters all
                            // add to missileModulesTileCount.
                            missileModulesTileCount += launcher.tiles.Length;
                            break;
                        case ModuleType.missile_magazine:
                            MissileMagazine magazine = module as MissileMagazine;
                            MissileMagazine loader = new MissileMagazine();
                            loader.tip = magazine.tip;
                            loader.setTiles(ref newTiles);
                            loader.animIndex = magazine.animIndex;
                            loader.sizeCategory = magazine.sizeCategory;
                            loader.location = index;
                            modules.Add(loader);
                            missileModulesTileCount += loader.tiles.Length;
                            break;
                        case ModuleType.missile_factory:
                            MissileFactory factoryModule = module as MissileFactory;
                            MissileFactory factory = new MissileFactory();
                            factory.tip = factoryModule.tip;
                            factory.setTiles(ref newTiles);
                            factory.location = index;
                            factory.capacity = factoryModule.capacity;
                            factory.sizeCategory = factoryModule.sizeCategory;
                            factory.missileType = factoryModule.missileType;
                            // The factory's rate equals its capacity.
                            factory.rate = factory.capacity;
                            modules.Add(factory);
                            powerUsers.Add(factory);
                            factories.Add(factory);
                            missileModulesTileCount += factory.tiles.Length;
                            // Factories count twice: once toward all missile modules and once
                            // toward factories alone.
                            missileFactoryTileCount += factory.tiles.Length;
                            break;
                        case ModuleType.loader:
                            Loader loadModule = module as Loader;
                            Loader load = new Loader();
                            load.tip = loadModule.tip;
                            load.setTiles(ref newTiles);
                            load.location = index;
                            load.direction = loadModule.direction;
                            // Loaders, reactors, doors, med bays, airlocks and turret-bearing
                            // mounts get this MicroCosm as cosm. No other type here receives it.
                            load.cosm = this;
                            modules.Add(load);
                            loaders.Add(load);
                            missileModulesTileCount += load.tiles.Length;
                            break;
                        case ModuleType.gun_charger:
                            GunCharger chargeModule = module as GunCharger;
                            GunCharger charge = new GunCharger();
                            charge.tip = chargeModule.tip;
                            charge.setTiles(ref newTiles);
                            charge.location = index;
                            charge.rate = chargeModule.rate;
                            charge.capacity = chargeModule.capacity;
                            powerUsers.Add(charge);
                            modules.Add(charge);
                            // Gun chargers keep the type's default currentPower. Only their rate
                            // and capacity come from the template.
                            chargers.Add(charge);
                            break;
                        case ModuleType.injector:
                            Injector injectModule = module as Injector;
                            Injector inject = new Injector();
                            inject.tip = injectModule.tip;
                            inject.setTiles(ref newTiles);
                            inject.output = injectModule.output;
                            inject.location = index;
                            injectors.Add(inject);
                            modules.Add(inject);
                            break;
                        case ModuleType.reactor:
                            Reactor coreModule = module as Reactor;
                            Reactor core = new Reactor();
                            core.tip = coreModule.tip;
                            core.setTiles(ref newTiles);
                            core.thermEfficiency = coreModule.thermEfficiency;
                            core.suggestedMaxOutput = coreModule.suggestedMaxOutput;
                            core.heatCapacity = coreModule.heatCapacity;
                            core.explosionOffset = coreModule.explosionOffset;
                            core.cycleCapacity = coreModule.cycleCapacity;
                            // A reactor's capacity and rate both come from cycleCapacity.
                            core.capacity = coreModule.cycleCapacity;
                            core.rate = coreModule.cycleCapacity;
                            core.maxTemp = coreModule.maxTemp;
                            core.explosionCreated = coreModule.explosionCreated;
                            core.location = index;
                            core.cosm = this;
                            reactors.Add(core);
                            power.Add(core);
                            modules.Add(core);
                            reactorTileCount += core.tiles.Length;
                            break;
                        case ModuleType.thruster:
                            Thruster thruster = module as Thruster;
                            Thruster thrust = new Thruster();
                            thrust.tip = thruster.tip;
                            thrust.setTiles(ref newTiles);
                            thrust.artIndex = thruster.artIndex;
                            thrust.outputCapacity = thruster.outputCapacity;
                            thrust.useCost = thruster.useCost;
                            thrust.location = index;
                            thrust.capacity = thruster.capacity;
                            // thrusterCap ends as the sum of thruster capacities: two thrusters of
                            // 40 give 80.
                            thrusterPower += thrust.capacity;
                            thrust.currentPower = thrust.capacity;
                            thrust.rate = thruster.rate;
                            // Thruster offset and jet points are template offsets plus the anchor
                            // cell in tile units.
                            Vector2 pos = new Vector2(index % width, index / width);
                            thrust.offset = thruster.offset + pos;
                            thrust.leftJet = thruster.leftJet + pos;
                            thrust.rightJet = thruster.rightJet + pos;
                            thrust.upJet = thruster.upJet + pos;
                            thrust.downJet = thruster.downJet + pos;
                            thrust.up = thruster.up;
                            thrust.down = thruster.down;
                            thrust.left = thruster.left;
                            thrust.right = thruster.right;
                            thrusters.Add(thrust);
                            powerUsers.Add(thrust);
                            modules.Add(thrust);
                            // Flags this cell as animated for the publisher.
                            publisher.animStates[index] = true;
                            thrustersTileCount += thrust.tiles.Length;
                            break;
                        case ModuleType.door:
                            Door doorModule = module as Door;
                            Door door = new Door();
                            door.tip = doorModule.tip;
                            door.setTiles(ref newTiles);
                            door.rotation = doorModule.rotation;
                            door.location = index;
                            door.cosm = this;
                            modules.Add(door);
                            break;
                        case ModuleType.med_bay:
                            MedBay medModule = module as MedBay;
                            MedBay med = new MedBay();
                            med.tip = medModule.tip;
                            med.setTiles(ref newTiles);
                            med.healAmount = medModule.healAmount;
                            // centerPoint is copied without adding the anchor, unlike the thruster
                            // and engine offsets, which are shifted by the anchor cell.
                            med.centerPoint = medModule.centerPoint;
                            med.radius = medModule.radius;
                            med.rotation = medModule.rotation;
                            med.location = index;
                            med.cosm = this;
                            modules.Add(med);
                            break;
                        case ModuleType.airlock:
                            Airlock airlockModule = module as Airlock;
                            Airlock airlock = new Airlock();
                            airlock.tip = airlockModule.tip;
                            airlock.setTiles(ref newTiles);
                            airlock.upSpot = airlockModule.upSpot;
                            airlock.downSpot = airlockModule.downSpot;
                            airlock.leftSpot = airlockModule.leftSpot;
                            airlock.rightSpot = airlockModule.rightSpot;
                            airlock.pivotX = airlockModule.pivotX;
                            airlock.pivotY = airlockModule.pivotY;
                            airlock.rotation = airlockModule.rotation;
                            airlock.location = index;
                            airlock.animIndex = airlockModule.animIndex;
                            airlock.active = airlockModule.active;
                            airlock.cosm = this;
                            airlocks.Add(airlock);
                            modules.Add(airlock);
                            break;
                        case ModuleType.warp_coil:
                            WarpCoil coilModule = module as WarpCoil;
                            WarpCoil coil = new WarpCoil();
                            coil.tip = coilModule.tip;
                            coil.setTiles(ref newTiles);
                            coil.location = index;
                            coil.output = coilModule.output;
                            coil.maintainCost = coilModule.maintainCost;
                            // Derived from upkeep: a coil with maintainCost 3 gets capacity 30 and
                            // rate 6.
                            coil.capacity = coil.maintainCost * 10;
                            coil.rate = coil.maintainCost * 2;
                            coil.animIndex = coilModule.animIndex;
                            powerUsers.Add(coil);
                            modules.Add(coil);
                            warpCoils.Add(coil);
                            break;
                        case ModuleType.Engine:
                            Engine engineModule = module as Engine;
                            Engine engine = new Engine();
                            engine.tip = engineModule.tip;
                            engine.setTiles(ref newTiles);
                            engine.outputCapacity = engineModule.outputCapacity;
                            engine.useCost = engineModule.useCost;
                            engine.location = index;
                            engine.capacity = engineModule.capacity;
                            // enginePower is summed the same way: engines of 50 and 70 give an
                            // engineCap of 120.
                            enginePower += engine.capacity;
                            engine.currentPower = engine.capacity;
                            engine.rate = engineModule.rate;
                            engines.Add(engine);
                            powerUsers.Add(engine);
                            modules.Add(engine);
                            // Worked out before EngineBurn is built, which takes the cell-based
                            // offset.
                            engine.offset = engineModule.offset + new Vector2(index % width, index / width);
                            ship.engineAnims.Add(new EngineBurn(index, engineModule.size, ship, engine.offset));
                            // Engines mark their anchor cell as animated, as thrusters do. No
                            // other type sets animStates here.
                            publisher.animStates[index] = true;
                            enginesTileCount += engine.tiles.Length;
                            break;
                        case ModuleType.Interdictor:
                            InterdictorModule interdictorModule = module as InterdictorModule;
                            InterdictorModule interdictor = new InterdictorModule();
                            interdictor.tip = interdictorModule.tip;
                            interdictor.setTiles(ref newTiles);
                            interdictor.outputCapacity = interdictorModule.outputCapacity;
                            interdictor.useCost = interdictorModule.useCost;
                            interdictor.location = index;
                            interdictor.capacity = interdictorModule.capacity;
                            interdictor.rate = interdictorModule.rate;
                            interdictors.Add(interdictor);
                            powerUsers.Add(interdictor);
                            // Interdictors keep the type's default currentPower and get no
                            // configure call.
                            modules.Add(interdictor);
                            break;
                        case ModuleType.shield:
                            // Shield tiles make no module. They are only recorded and marked with
                            // U = 5, and this relies on the anchor cell's own tile.
                            shieldIndices.Add(index);
                            tiles[index].U = 5;
                            break;
                        case ModuleType.shield_emitter:
                            ShieldEmitter emitterModule = module as ShieldEmitter;
                            ShieldEmitter emitt = new ShieldEmitter();
                            emitt.tip = emitterModule.tip;
                            emitt.setTiles(ref newTiles);
                            // The emitter keeps the live tiles array, not a copy, so later changes
                            // to tiles show through it.
                            emitt.allTiles = tiles;
                            emitt.capacity = emitterModule.capacity;
                            emitt.currentPower = emitt.capacity;
                            // Rate equals capacity, as it does for life support, capacitors and
                            // missile factories.
                            emitt.rate = emitt.capacity;
                            emitt.conversionRate = emitterModule.conversionRate;
                            emitt.shieldStorage = emitterModule.shieldStorage;
                            emitt.costPerAlpha = emitterModule.costPerAlpha;
                            emitt.homeOffset = emitterModule.homeOffset;
                            emitt.width = width;
                            // setHome gets the anchor cell as (column, row). width must be set
                            // before this call.
                            emitt.setHome(new Vector2(index % width, index / width));
                            emitt.location = index;
                            // The ship's shield cap adds up shieldStorage, not emitter capacity.
                            shieldPower += emitt.shieldStorage;
                            powerUsers.Add(emitt);
                            emitters.Add(emitt);
                            modules.Add(emitt);
                            break;
                        case ModuleType.Console_Connect:
                            ConsoleConnect pod = module as ConsoleConnect;
                            ConsoleConnect pod2 = new ConsoleConnect();
                            pod2.tip = pod.tip;
                            pod2.setTiles(ref newTiles);
                            pod2.group = pod.group;
                            pod2.location = index;
                            modules.Add(pod2);
                            break;
                        case ModuleType.Console_Access:
                            ConsoleAccess console = module as ConsoleAccess;
                            ConsoleAccess console2 = new ConsoleAccess();
                            console2.tip = console.tip;
                            console2.setTiles(ref newTiles);
                            console2.location = index;
                            console2.systemSlots = console.systemSlots;
                            console2.viewRange = console.viewRange;
                            modules.Add(console2);
                            consoles.Add(console2);
                            break;
                        case ModuleType.Turret_Track:
                            // Built as a plain Module with its type set by hand, since no template
                            // fields are copied.
                            Module track = new Module();
                            track.type = ModuleType.Turret_Track;
                            track.setTiles(ref newTiles);
                            track.location = index;
                            // Turret tracks go only into modules and carry no tip.
                            modules.Add(track);
                            break;
                        case ModuleType.Life_Support:
                            LifeSupport supportModule = module as LifeSupport;
                            LifeSupport support = new LifeSupport();
                            support.tip = supportModule.tip;
                            support.setTiles(ref newTiles);
                            support.location = index;
                            support.airPerPower = supportModule.airPerPower;
                            support.capacity = supportModule.capacity;
                            support.rate = support.capacity;
                            support.shieldCost = supportModule.shieldCost;
                            support.conversionRate = supportModule.conversionRate;
                            support.storageSpace = supportModule.storageSpace;
                            support.rotation = supportModule.rotation;
                            support.animIndex = supportModule.animIndex;
                            modules.Add(support);
                            lifeSupport.Add(support);
                            powerUsers.Add(support);
                            break;
                        case ModuleType.radiator:
                            Radiator radiatorModule = module as Radiator;
                            Radiator radiator = new Radiator();
                            radiator.tip = radiatorModule.tip;
                            radiator.setTiles(ref newTiles);
                            radiator.location = index;
                            radiator.capacity = radiatorModule.capacity;
                            radiator.dissopationRate = radiatorModule.dissopationRate;
                            modules.Add(radiator);
                            // radiators also receives heat vents below, so code that walks this
                            // list meets both types.
                            radiators.Add(radiator);
                            radiatorTileCount += radiator.tiles.Length;
                            break;
                        case ModuleType.structure:
                            Structure structureModule = module as Structure;
                            Structure structure = new Structure();
                            structure.tip = structureModule.tip;
                            structure.setTiles(ref newTiles);
                            structure.location = index;
                            structure.integrityAdded = structureModule.integrityAdded;
                            // Each structure adds its template's integrityAdded to hullIntegrity,
                            // the total that the end of the method turns into integrityCap.
                            hullIntegrity += structureModule.integrityAdded;
                            modules.Add(structure);
                            structures.Add(structure);
                            break;
                        case ModuleType.screen_access:
                            ScreenAccess accessModule = module as ScreenAccess;
                            ScreenAccess access = new ScreenAccess();
                            access.tip = accessModule.tip;
                            access.setTiles(ref newTiles);
                            access.location = index;
                            access.screen = accessModule.screen;
                            access.announcement = accessModule.announcement;
                            access.modString = accessModule.modString;
                            access.animIndex = accessModule.animIndex;
                            modules.Add(access);
                            break;
                        case ModuleType.quest_trigger:
                            QuestTriggerRoom questModule = module as QuestTriggerRoom;
                            QuestTriggerRoom quest = new QuestTriggerRoom();
                            quest.tip = questModule.tip;
                            quest.setTiles(ref newTiles);
                            quest.location = index;
                            quest.roomName = questModule.roomName;
                            modules.Add(quest);
                            break;
                        case ModuleType.scanner:
                            Scanner scannerModule = module as Scanner;
                            Scanner scanner = new Scanner();
                            scanner.tip = scannerModule.tip;
                            scanner.setTiles(ref newTiles);
                            scanner.location = index;
                            scanner.energyCost = scannerModule.energyCost;
                            scanner.rate = scannerModule.rate;
                            scanner.capacity = scannerModule.capacity;
                            scanner.sizeCategory = scannerModule.sizeCategory;
                            scanner.radius = scannerModule.radius;
                            modules.Add(scanner);
                            scanners.Add(scanner);
                            // Scanners are in modules, scanners and powerUsers, but not in
                            // systems.
                            powerUsers.Add(scanner);
                            break;
                        case ModuleType.warhead_converter:
                            WarheadConverter warheadModule = module as WarheadConverter;
                            WarheadConverter warhead = new WarheadConverter();
                            warhead.tip = warheadModule.tip;
                            warhead.setTiles(ref newTiles);
                            warhead.location = index;
                            warhead.rate = warheadModule.rate;
                            warhead.capacity = warheadModule.capacity;
                            warhead.sizeCategory = warheadModule.sizeCategory;
                            warhead.missileType = warheadModule.missileType;
                            modules.Add(warhead);
                            // Warhead converters join systems and add to missile tile counts, but
                            // they are not in powerUsers.
                            systems.Add(warhead);
                            missileModulesTileCount += warhead.tiles.Length;
                            break;
                        case ModuleType.inhibitor_pulse:
                            InhibitorPulse inhibitorModule = module as InhibitorPulse;
                            InhibitorPulse inhibitor = new InhibitorPulse();
                            inhibitor.tip = inhibitorModule.tip;
                            inhibitor.setTiles(ref newTiles);
                            inhibitor.location = index;
                            inhibitor.rate = inhibitorModule.rate;
                            inhibitor.spellID = inhibitorModule.spellID;
                            inhibitor.capacity = inhibitorModule.capacity;
                            modules.Add(inhibitor);
                            systems.Add(inhibitor);
                            powerUsers.Add(inhibitor);
                            inhibitor.configure(width, height);
                            break;
                        case ModuleType.artifact_activator:
                            ArtifactActivator artifactModule = module as ArtifactActivator;
                            ArtifactActivator artifact = new ArtifactActivator();
                            artifact.tip = artifactModule.tip;
                            artifact.setTiles(ref newTiles);
                            artifact.location = index;
                            artifact.rate = artifactModule.rate;
                            artifact.capacity = artifactModule.capacity;
                            artifact.animIndex = artifactModule.animIndex;
                            artifact.rotation = artifactModule.rotation;
                            // Artifact activators have their own list plus powerUsers, and get no
                            // configure call.
                            artifactActivators.Add(artifact);
                            powerUsers.Add(artifact);
                            modules.Add(artifact);
                            break;
                        case ModuleType.heat_vent:
                            HeatVent vent = module as HeatVent;
                            HeatVent vent2 = new HeatVent();
                            vent2.tip = vent.tip;
                            vent2.setTiles(ref newTiles);
                            vent2.location = index;
                            vent2.rate = vent.rate;
                            vent2.capacity = vent.capacity;
                            vent2.spellID = vent.spellID;
                            vent2.heatCapacity = vent.heatCapacity;
                            vent2.dissopationRate = vent.dissopationRate;
                            modules.Add(vent2);
                            systems.Add(vent2);
                            // A heat vent is in radiators as well as in systems and powerUsers,
                            // and it is configured after all four adds.
                            radiators.Add(vent2);
                            powerUsers.Add(vent2);
                            vent2.configure(width, height);
                            break;
                        case ModuleType.distant_AoE:
                            DistantAoE aoem = module as DistantAoE;
                            DistantAoE aoem2 = new DistantAoE();
                            aoem2.tip = aoem.tip;
                            aoem2.setTiles(ref newTiles);
                            aoem2.location = index;
                            aoem2.rate = aoem.rate;
                            aoem2.useCost = aoem.useCost;
                            aoem2.capacity = aoem.capacity;
                            aoem2.spellID = aoem.spellID;
                            modules.Add(aoem2);
                            systems.Add(aoem2);
                            powerUsers.Add(aoem2);
                            aoem2.configure(width, height);
                            break;
                        case ModuleType.fission_torpedoes:
                            FissionTorpedos fissionModule = module as FissionTorpedos;
                            FissionTorpedos fission = new FissionTorpedos();
                            fission.tip = fissionModule.tip;
                            fission.setTiles(ref newTiles);
                            fission.location = index;
                            fission.rate = fissionModule.rate;
                            fission.capacity = fissionModule.capacity;
                            fission.useCost = fissionModule.useCost;
                            fission.spellID = fissionModule.spellID;
                            fission.rotation = fissionModule.rotation;
                            modules.Add(fission);
                            systems.Add(fission);
                            powerUsers.Add(fission);
                            fission.configure(width, height);
                            break;
                        case ModuleType.LRD_system:
                            LRDSystem lrd = module as LRDSystem;
                            LRDSystem lrd2 = new LRDSystem();
                            lrd2.tip = lrd.tip;
                            lrd2.setTiles(ref newTiles);
                            lrd2.location = index;
                            lrd2.rate = lrd.rate;
                            lrd2.capacity = lrd.capacity;
                            lrd2.useCost = lrd.useCost;
                            lrd2.spellID = lrd.spellID;
                            modules.Add(lrd2);
                            systems.Add(lrd2);
                            powerUsers.Add(lrd2);
                            lrd2.configure(width, height);
                            break;
                        case ModuleType.channeled_debuff:
                            ChanneledDebuff debuff = module as ChanneledDebuff;
                            ChanneledDebuff debuff2 = new ChanneledDebuff();
                            debuff2.tip = debuff.tip;
                            debuff2.setTiles(ref newTiles);
                            debuff2.location = index;
                            debuff2.rate = debuff.rate;
                            debuff2.capacity = debuff.capacity;
                            debuff2.spellID = debuff.spellID;
                            debuff2.useCost = debuff.useCost;
                            modules.Add(debuff2);
                            systems.Add(debuff2);
                            powerUsers.Add(debuff2);
                            debuff2.configure(width, height);
                            break;
                        case ModuleType.anchor:
                            Anchor anc = module as Anchor;
                            Anchor anc2 = new Anchor();
                            anc2.tip = anc.tip;
                            anc2.setTiles(ref newTiles);
                            anc2.location = index;
                            anc2.rate = anc.rate;
                            anc2.capacity = anc.capacity;
                            anc2.useCost = anc.useCost;
                            anc2.spellID = anc.spellID;
                            anc2.rotation = anc.rotation;
                            anc2.animIndex = anc.animIndex;
                            // Anchors always start active, whatever the template says. Magrails
                            // below do the same.
                            anc2.active = true;
                            modules.Add(anc2);
                            systems.Add(anc2);
                            powerUsers.Add(anc2);
                            anc2.configure(width, height);
                            break;
                        case ModuleType.magrail:
                            MagrailModule rail = module as MagrailModule;
                            MagrailModule rail2 = new MagrailModule();
                            rail2.tip = rail.tip;
                            rail2.setTiles(ref newTiles);
                            rail2.location = index;
                            // Magrails copy type from the template and go only into modules.
                            rail2.type = rail.type;
                            rail2.rotation = rail.rotation;
                            rail2.animIndex = rail.animIndex;
                            rail2.active = true;
                            rail2.announcement = rail.announcement;
                            rail2.exitSpot = rail.exitSpot;
                            modules.Add(rail2);
                            break;
                    }

                }
            }

            // Tiles still showing the placeholder art were not covered by any module. They become
            // repairable plain hull at (0,0). The shared blank has other art, so it is never
            // touched here.
            for (int index = 0; index < length; index++)
            {
                if (tiles[index] != null && tiles[index].artSource.X == 0 && tiles[index].artSource.Y == 32 && tiles[index].artSource.Width == 16 && tiles[index].artSource.Height == 16)
                {
                    // A module tile whose template art sits exactly at (0,32) looks the same as
                    // the placeholder, so it is converted here too.
                    tiles[index].artSource = new Rectangle(0, 0, 16, 16);
                    tiles[index].repairable = true;
                    tiles[index].blocking = false;
                }
            }


            // Emitter arrays are only replaced when this map has emitters, so an emitter-free map
            // leaves ship.particleEmitters as it was.
            if(particleEmissions.Count > 0)
            {
                ship.particleEmitters = particleEmissions.ToArray();
                // One timer per emitter, each starting at 0.
                ship.particleEmitterTimers = new float[ship.particleEmitters.Length];
            }
            // Fields go on only after every module is placed, so emitters see the full
            // shieldIndices list and the final tiles.
            foreach (ShieldEmitter emitter in emitters)
            {
                emitter.applyField(shieldIndices);
            }
            // Mounts get configured against the final tile grid, after footprints and placeholders
            // are settled.
            foreach (PoweredTurretMount m in mounts)
            {
                m.configure(tiles, width);
            }
            // Set only now, after all placement, so empty cells block air from here on. While
            // placing they had airBlocking at its default.
            blank.blocking = false;
            blank.airBlocking = true;
            blank.repairable = false;
            // Example: emitters with shieldStorage 100 and 150 give a shieldCap of 250.
            ship.shieldCap = shieldPower;
            ship.engineCap = enginePower;
            ship.thrusterCap = thrusterPower;
            // setMoment must run before integrityCap, since moment is taken off the summed
            // structure integrity. For example, structures adding 500 with moment 120 give a cap
            // of 380.
            checkHealthCommit();
            this.setMoment();
            ship.integrityCap = (float)(hullIntegrity - this.moment);
            // The engines' thrust is divided by the interior's mass: the ship's pixel count.
            mass = ship.checkMass();
        }
    }
}
