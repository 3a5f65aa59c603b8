/*
 * Wires up a ship's module grid and snapshots its live state. connectMods runs in four stages over
 * the flat tile array, where neighbours are i±1 and i±width. First it records distinct scanner
 * size categories. Next, for each tile with an owner, it buckets modules beside console-connect
 * tiles by the connect's group byte and attaches each pair of facing tiles. It then builds or
 * reuses one Console per group in ship.consoles, and last configures thrusters, airlocks, portals
 * and special modules. The eight lock methods wrap topLock and botLock, and getData counts modules
 * by type to size and fill a CosmMetaData in module-list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Collections.Concurrent;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public partial class MicroCosm : Process, UpdateRoot
    {
        /// <summary>
        /// Connects all the relevant modules together when you first spawn in.
        /// Called at start of game.
        /// </summary>
        private void connectMods()
        {
            // Each dictionary maps a console-connect's group byte to the modules found beside
            // connects of that group. A list is created on the first hit, so later a ContainsKey
            // true means the group has at least one module of that kind.
            Dictionary<byte, List<Turret>> weaponGroups = new Dictionary<byte, List<Turret>>(); 
            Dictionary<byte, List<ConsoleAccess>> accessGroups = new Dictionary<byte, List<ConsoleAccess>>();
            Dictionary<byte, List<LaunchPoint>> launchGroups = new Dictionary<byte, List<LaunchPoint>>();
            Dictionary<byte, List<TacticalSystem>> systemGroups = new Dictionary<byte, List<TacticalSystem>>();
            Dictionary<byte, List<BeamController>> beamControllers = new Dictionary<byte, List<BeamController>>(); 
            //Per-group groups of the above. Lol generics.
            List<byte> groups = new List<byte>(); //List of valid group IDs.
            // Scratch list, cleared and refilled for each group in the console pass below; it
            // holds that group's turrets that no earlier group has claimed.
            List<Turret> ungrouped = new List<Turret>(); //non-sorted turrets.
            // Holds every turret that touches some connect and has not yet been handed to a
            // console. The console pass removes turrets from it, so a turret wired into two groups
            // goes only to the first group processed that also has an access module.
            List<Turret> mounts = new List<Turret>(); //sorted turrets.
            // Distinct scanner size categories, in first-seen order: scanners of sizes 2, 1, 2
            // give [2, 1].
            List<int> scanDistinctCats = new List<int>(); //distinct categories

            // Filled by the airlocks' configure calls further down, then copied into the portals
            // array.
            List<InsideDockSpot> portalers;
            
            foreach (Scanner s in scanners)
            {
                if (!scanDistinctCats.Contains(s.sizeCategory))
                {
                    scanDistinctCats.Add(s.sizeCategory);
                }
            }
            // scannerCategories is replaced on every call; with no scanners it becomes a
            // zero-length array.
            scannerCategories = scanDistinctCats.ToArray();

            // tiles is a flat grid of row stride width: i+1 and i-1 are the horizontal neighbours,
            // i+width and i-width the vertical ones. Each neighbour is checked against 0 and
            // length before indexing.
            for(int i=0;i<length;i++)
            {
                // Only owned tiles are examined for console connects here; the attach pass at the
                // bottom of the loop runs for every tile.
                if (tiles[i].owner != null)
                {
                    // For a connect tile, each of its four neighbours is tested against five
                    // kinds: powered mount, beam controller, launcher, tactical system and console
                    // access. Every hit adds the module to the connect's group and records the
                    // group in groups. That first-seen order of groups is the order in which
                    // consoles are built below.
                    if (tiles[i].owner.type == ModuleType.Console_Connect) //A centralized console connect...
                    {
                        // Right-hand neighbour. The null checks on the neighbour tile and its
                        // owner guard the type test.
                        if (i + 1 < length && tiles[i + 1] != null && tiles[i + 1].owner != null && tiles[i + 1].owner.type == ModuleType.powered_mount) //If there's a powered mount...
                        {
                            // The mount module itself is not stored; only the turret it carries
                            // (weap.mounted) joins the weapon group.
                            PoweredTurretMount weap = tiles[i + 1].owner as PoweredTurretMount; //The weapon
                            ConsoleConnect aConnect = tiles[i].owner as ConsoleConnect; //The connect
                            if (!weaponGroups.ContainsKey(aConnect.group)) //If this weapongroup has yet to be initialized...
                            {
                                weaponGroups[aConnect.group] = new List<Turret>(); //do so.
                            }
                            // A module spanning several tiles, or several connect tiles of one
                            // group, can meet the same turret more than once, so it is added only
                            // once per group.
                            if (!weaponGroups[aConnect.group].Contains(weap.mounted)) //If this group doesn't have that weapon...
                            {
                                weaponGroups[aConnect.group].Add(weap.mounted); //associate it with the group.
                                // mounts is shared by all groups, so a turret listed in two groups
                                // still appears there only once.
                                if (!mounts.Contains(weap.mounted)) //If it hasn't been marked as already sorted...
                                {
                                    mounts.Add(weap.mounted); //Mark it as already sorted.
                                }
                            }
                            // groups stays free of duplicates and keeps the order in which each
                            // group byte was first seen.
                            if (!groups.Contains(aConnect.group)) //If you haven't yet included this group...
                            {
                                groups.Add(aConnect.group); //Include it.
                            }
                        }
                        // Left-hand neighbour, with the same steps as the right-hand one.
                        if (i - 1 >= 0 && tiles[i - 1] != null && tiles[i - 1].owner != null && tiles[i - 1].owner.type == ModuleType.powered_mount) //Do the same... down here...
                        {
                            PoweredTurretMount weap = tiles[i - 1].owner as PoweredTurretMount;
                            ConsoleConnect aConnect = tiles[i].owner as ConsoleConnect;
                            if (!weaponGroups.ContainsKey(aConnect.group))
                            {
                                weaponGroups[aConnect.group] = new List<Turret>();
                            }
                            if (!weaponGroups[aConnect.group].Contains(weap.mounted))
                            {
                                weaponGroups[aConnect.group].Add(weap.mounted);
                                if (!mounts.Contains(weap.mounted))
                                {
                                    mounts.Add(weap.mounted);
                                }
                            }
                            if (!groups.Contains(aConnect.group))
                            {
                                groups.Add(aConnect.group);
                            }
                        }
                        // i + width is the tile one row down.
                        if (i + width < length && tiles[i + width] != null && tiles[i + width].owner != null && tiles[i + width].owner.type == ModuleType.powered_mount) //and over here...
                        {
                            PoweredTurretMount weap = tiles[i + width].owner as PoweredTurretMount;
                            ConsoleConnect aConnect = tiles[i].owner as ConsoleConnect;
                            if (!weaponGroups.ContainsKey(aConnect.group))
                            {
                                weaponGroups[aConnect.group] = new List<Turret>();
                            }
                            if (!weaponGroups[aConnect.group].Contains(weap.mounted))
                            {
                                weaponGroups[aConnect.group].Add(weap.mounted);
                                if (!mounts.Contains(weap.mounted))
                                {
                                    mounts.Add(weap.mounted);
                                }
                            }
                            if (!groups.Contains(aConnect.group))
                            {
                                groups.Add(aConnect.group);
                            }
                        }
                        // i - width is the tile one row up.
                        if (i - width >= 0 && tiles[i - width] != null && tiles[i - width].owner != null && tiles[i - width].owner.type == ModuleType.powered_mount) //and here.
                        {
                            PoweredTurretMount weap = tiles[i - width].owner as PoweredTurretMount;
                            ConsoleConnect aConnect = tiles[i].owner as ConsoleConnect;
                            if (!weaponGroups.ContainsKey(aConnect.group))
                            {
                                weaponGroups[aConnect.group] = new List<Turret>();
                            }
                            if (!weaponGroups[aConnect.group].Contains(weap.mounted))
                            {
                                weaponGroups[aConnect.group].Add(weap.mounted);
                                if (!mounts.Contains(weap.mounted))
                                {
                                    mounts.Add(weap.mounted);
                                }
                            }
                            if (!groups.Contains(aConnect.group))
                            {
                                groups.Add(aConnect.group);
                            }
                        }
                        // Beam controllers are kept as module instances, deduplicated per group;
                        // their fireType values become console fire modes later.
                        if (i + 1 < length && tiles[i + 1] != null && tiles[i + 1].owner != null && tiles[i + 1].owner.type == ModuleType.beam_controller)
                        {
                            BeamController beamer = tiles[i + 1].owner as BeamController;
                            ConsoleConnect aConnect = tiles[i].owner as ConsoleConnect;
                            if (!beamControllers.ContainsKey(aConnect.group))
                            {
                                beamControllers[aConnect.group] = new List<BeamController>();
                            }
                            if (!beamControllers[aConnect.group].Contains(beamer))
                            {
                                beamControllers[aConnect.group].Add(beamer);
                            }
                            if (!groups.Contains(aConnect.group))
                            {
                                groups.Add(aConnect.group);
                            }
                        }
                        if (i - 1 >= 0 && tiles[i - 1] != null && tiles[i - 1].owner != null && tiles[i - 1].owner.type == ModuleType.beam_controller)
                        {
                            BeamController beamer = tiles[i - 1].owner as BeamController;
                            ConsoleConnect aConnect = tiles[i].owner as ConsoleConnect;
                            if (!beamControllers.ContainsKey(aConnect.group))
                            {
                                beamControllers[aConnect.group] = new List<BeamController>();
                            }
                            if (!beamControllers[aConnect.group].Contains(beamer))
                            {
                                beamControllers[aConnect.group].Add(beamer);
                            }
                            if (!groups.Contains(aConnect.group))
                            {
                                groups.Add(aConnect.group);
                            }
                        }
                        if (i + width < length && tiles[i + width] != null && tiles[i + width].owner != null && tiles[i + width].owner.type == ModuleType.beam_controller)
                        {
                            BeamController beamer = tiles[i + width].owner as BeamController;
                            ConsoleConnect aConnect = tiles[i].owner as ConsoleConnect;
                            if (!beamControllers.ContainsKey(aConnect.group))
                            {
                                beamControllers[aConnect.group] = new List<BeamController>();
                            }
                            if (!beamControllers[aConnect.group].Contains(beamer))
                            {
                                beamControllers[aConnect.group].Add(beamer);
                            }
                            if (!groups.Contains(aConnect.group))
                            {
                                groups.Add(aConnect.group);
                            }
                        }
                        if (i - width >= 0 && tiles[i - width] != null && tiles[i - width].owner != null && tiles[i - width].owner.type == ModuleType.beam_controller)
                        {
                            BeamController beamer = tiles[i - width].owner as BeamController;
                            ConsoleConnect aConnect = tiles[i].owner as ConsoleConnect;
                            if (!beamControllers.ContainsKey(aConnect.group))
                            {
                                beamControllers[aConnect.group] = new List<BeamController>();
                            }
                            if (!beamControllers[aConnect.group].Contains(beamer))
                            {
                                beamControllers[aConnect.group].Add(beamer);
                            }
                            if (!groups.Contains(aConnect.group))
                            {
                                groups.Add(aConnect.group);
                            }
                        }
                        // Launchers are stored by their launch point rather than the module, and
                        // deduplicated by that point.
                        if (i + 1 < length && tiles[i + 1] != null && tiles[i + 1].owner != null && tiles[i + 1].owner.type == ModuleType.launcher)
                        {
                            Launcher launcher = tiles[i + 1].owner as Launcher;
                            ConsoleConnect aConnect = tiles[i].owner as ConsoleConnect;
                            if (!launchGroups.ContainsKey(aConnect.group))
                            {
                                launchGroups[aConnect.group] = new List<LaunchPoint>();
                            }
                            if (!launchGroups[aConnect.group].Contains(launcher.point))
                            {
                                launchGroups[aConnect.group].Add(launcher.point);
                            }
                            if (!groups.Contains(aConnect.group))
                            {
                                groups.Add(aConnect.group);
                            }
                        }
                        if (i - 1 >= 0 && tiles[i - 1] != null && tiles[i - 1].owner != null && tiles[i - 1].owner.type == ModuleType.launcher)
                        {
                            Launcher launcher = tiles[i - 1].owner as Launcher;
                            ConsoleConnect aConnect = tiles[i].owner as ConsoleConnect;
                            if (!launchGroups.ContainsKey(aConnect.group))
                            {
                                launchGroups[aConnect.group] = new List<LaunchPoint>();
                            }
                            if (!launchGroups[aConnect.group].Contains(launcher.point))
                            {
                                launchGroups[aConnect.group].Add(launcher.point);
                            }
                            if (!groups.Contains(aConnect.group))
                            {
                                groups.Add(aConnect.group);
                            }
                        }
                        if (i + width < length && tiles[i + width] != null && tiles[i + width].owner != null && tiles[i + width].owner.type == ModuleType.launcher)
                        {
                            Launcher launcher = tiles[i + width].owner as Launcher;
                            ConsoleConnect aConnect = tiles[i].owner as ConsoleConnect;
                            if (!launchGroups.ContainsKey(aConnect.group))
                            {
                                launchGroups[aConnect.group] = new List<LaunchPoint>();
                            }
                            if (!launchGroups[aConnect.group].Contains(launcher.point))
                            {
                                launchGroups[aConnect.group].Add(launcher.point);
                            }
                            if (!groups.Contains(aConnect.group))
                            {
                                groups.Add(aConnect.group);
                            }
                        }
                        if (i - width >= 0 && tiles[i - width] != null && tiles[i - width].owner != null && tiles[i - width].owner.type == ModuleType.launcher)
                        {
                            Launcher launcher = tiles[i - width].owner as Launcher;
                            ConsoleConnect aConnect = tiles[i].owner as ConsoleConnect;
                            if (!launchGroups.ContainsKey(aConnect.group))
                            {
                                launchGroups[aConnect.group] = new List<LaunchPoint>();
                            }
                            if (!launchGroups[aConnect.group].Contains(launcher.point))
                            {
                                launchGroups[aConnect.group].Add(launcher.point);
                            }
                            if (!groups.Contains(aConnect.group))
                            {
                                groups.Add(aConnect.group);
                            }
                        }
                        // Tactical systems are matched by runtime type instead of ModuleType.
                        // IsSubclassOf is false for the type itself, so only derived system
                        // classes are picked up. Their order of first contact becomes their slot
                        // index on the console.
                        if (i + 1 < length && tiles[i + 1] != null && tiles[i + 1].owner != null && tiles[i + 1].owner.GetType().IsSubclassOf(typeof(TacticalSystem)))
                        {
                            TacticalSystem system = tiles[i + 1].owner as TacticalSystem;
                            ConsoleConnect aConnect = tiles[i].owner as ConsoleConnect;
                            if (!systemGroups.ContainsKey(aConnect.group))
                            {
                                systemGroups[aConnect.group] = new List<TacticalSystem>();
                            }
                            // Deduplicated per group, so a multi-tile system beside several
                            // connect tiles takes only one slot.
                            if (!systemGroups[aConnect.group].Contains(system))
                            {
                                systemGroups[aConnect.group].Add(system);
                            }
                            if (!groups.Contains(aConnect.group))
                            {
                                groups.Add(aConnect.group);
                            }
                        }
                        if (i - 1 >= 0 && tiles[i - 1] != null && tiles[i - 1].owner != null && tiles[i - 1].owner.GetType().IsSubclassOf(typeof(TacticalSystem)))
                        {
                            TacticalSystem system = tiles[i - 1].owner as TacticalSystem;
                            ConsoleConnect aConnect = tiles[i].owner as ConsoleConnect;
                            if (!systemGroups.ContainsKey(aConnect.group))
                            {
                                systemGroups[aConnect.group] = new List<TacticalSystem>();
                            }
                            if (!systemGroups[aConnect.group].Contains(system))
                            {
                                systemGroups[aConnect.group].Add(system);
                            }
                            if (!groups.Contains(aConnect.group))
                            {
                                groups.Add(aConnect.group);
                            }
                        }
                        if (i + width < length && tiles[i + width] != null && tiles[i + width].owner != null && tiles[i + width].owner.GetType().IsSubclassOf(typeof(TacticalSystem)))
                        {
                            TacticalSystem system = tiles[i + width].owner as TacticalSystem;
                            ConsoleConnect aConnect = tiles[i].owner as ConsoleConnect;
                            if (!systemGroups.ContainsKey(aConnect.group))
                            {
                                systemGroups[aConnect.group] = new List<TacticalSystem>();
                            }
                            if (!systemGroups[aConnect.group].Contains(system))
                            {
                                systemGroups[aConnect.group].Add(system);
                            }
                            if (!groups.Contains(aConnect.group))
                            {
                                groups.Add(aConnect.group);
                            }
                        }
                        if (i - width >= 0 && tiles[i - width] != null && tiles[i - width].owner != null && tiles[i - width].owner.GetType().IsSubclassOf(typeof(TacticalSystem)))
                        {
                            TacticalSystem system = tiles[i - width].owner as TacticalSystem;
                            ConsoleConnect aConnect = tiles[i].owner as ConsoleConnect;
                            if (!systemGroups.ContainsKey(aConnect.group))
                            {
                                systemGroups[aConnect.group] = new List<TacticalSystem>();
                            }
                            if (!systemGroups[aConnect.group].Contains(system))
                            {
                                systemGroups[aConnect.group].Add(system);
                            }
                            if (!groups.Contains(aConnect.group))
                            {
                                groups.Add(aConnect.group);
                            }
                        }
                        if (i + 1 < length && tiles[i + 1] != null && tiles[i + 1].owner != null && tiles[i + 1].owner.type == ModuleType.Console_Access) //Also... we have some consoles...
                        {
                            ConsoleAccess cAccess = tiles[i + 1].owner as ConsoleAccess; //... that are accessable...
                            ConsoleConnect aConnect = tiles[i].owner as ConsoleConnect; //From the connect. //and can be connected to. (to form a console)
                            if (!accessGroups.ContainsKey(aConnect.group)) //Add appropriate lists as needed.
                            {
                                accessGroups[aConnect.group] = new List<ConsoleAccess>();
                            }
                            // Unlike the other kinds there is no Contains check, so an access
                            // module touching a connect on two sides appears twice. The console
                            // pass only assigns its console and takes a maximum of its slots, so
                            // repeats do not change the result.
                            accessGroups[aConnect.group].Add(cAccess); //AND... IMPORTANT!!!
                            if (!groups.Contains(aConnect.group)) // ASSOCIATE! WITH! A! NEW! "GROP!"! NOW! "GROP!"
                            {
                                groups.Add(aConnect.group);
                            }
                        }
                        if (i - 1 >= 0 && tiles[i - 1] != null && tiles[i - 1].owner != null && tiles[i - 1].owner.type == ModuleType.Console_Access)
                        {
                            ConsoleAccess cAccess = tiles[i - 1].owner as ConsoleAccess;
                            ConsoleConnect aConnect = tiles[i].owner as ConsoleConnect;
                            if (!accessGroups.ContainsKey(aConnect.group))
                            {
                                accessGroups[aConnect.group] = new List<ConsoleAccess>();
                            }
                            accessGroups[aConnect.group].Add(cAccess);
                            if (!groups.Contains(aConnect.group))
                            {
                                groups.Add(aConnect.group);
                            }
                        }
                        if (i + width < length && tiles[i + width] != null && tiles[i + width].owner != null && tiles[i + width].owner.type == ModuleType.Console_Access)
                        {
                            ConsoleAccess cAccess = tiles[i + width].owner as ConsoleAccess;
                            ConsoleConnect aConnect = tiles[i].owner as ConsoleConnect;
                            if (!accessGroups.ContainsKey(aConnect.group))
                            {
                                accessGroups[aConnect.group] = new List<ConsoleAccess>();
                            }
                            accessGroups[aConnect.group].Add(cAccess);
                            if (!groups.Contains(aConnect.group))
                            {
                                groups.Add(aConnect.group);
                            }
                        }
                        if (i - width >= 0 && tiles[i - width] != null && tiles[i - width].owner != null && tiles[i - width].owner.type == ModuleType.Console_Access)
                        {
                            ConsoleAccess cAccess = tiles[i - width].owner as ConsoleAccess;
                            ConsoleConnect aConnect = tiles[i].owner as ConsoleConnect;
                            if (!accessGroups.ContainsKey(aConnect.group))
                            {
                                accessGroups[aConnect.group] = new List<ConsoleAccess>();
                            }
                            accessGroups[aConnect.group].Add(cAccess);
                            if (!groups.Contains(aConnect.group))
                            {
                                groups.Add(aConnect.group);
                            }
                        }
                    }
                }

                // Attach pass: a link forms only where a tile's edge flag and the neighbour's
                // opposite flag are both set. Each matching pair is visited from both tiles, so
                // tryAttach is called once in each direction.
                if (tiles[i].connectRight && i + 1 < length && tiles[i + 1].connectLeft) //Left to right connect.
                {
                    tiles[i].owner.tryAttach(tiles[i + 1].owner);
                }
                if (tiles[i].connectLeft && i - 1 >= 0 && tiles[i - 1].connectRight)//Right to left connect.
                {
                    tiles[i].owner.tryAttach(tiles[i - 1].owner);
                }
                if (tiles[i].connectDown && i + width < length && tiles[i + width].connectUp)//Top to bottom connect.
                {
                    tiles[i].owner.tryAttach(tiles[i + width].owner);
                }
                if (tiles[i].connectUp && i - width >= 0 && tiles[i - width].connectDown)//Bottom to top connect.
                {
                    tiles[i].owner.tryAttach(tiles[i - width].owner);
                }
            }
            // Consoles already on the ship are reused per group, and the dictionary is created
            // only when it is missing.
            if (ship.consoles == null)
            {
                ship.consoles = new Dictionary<byte, Console>();
            }
            // Collects drill launch points across every group processed so far; it is never
            // cleared inside the loop.
            List<LaunchPoint> drillPoints = new List<LaunchPoint>(); //drills of all groups so far.
            // Groups are handled in first-seen order, and that order decides which console claims
            // a turret shared by two groups.
            foreach (byte group in groups)//Per-LinkConsole group, set up in the MicroCosm.
            {
                Console link; //Get the console.
                if (ship.consoles.ContainsKey(group)) //If, by some chance, this ship has a console, then use this one instead.
                {
                    // A reused console keeps its turrets, launchers and systems unless the blocks
                    // below overwrite them. Its fire modes are cleared because the beam-controller
                    // step adds them again.
                    link = ship.consoles[group];
                    link.fireModes.Clear(); 
                }
                else
                {
                    link = new Console(); //Else, make a new one.
                }
                // Turrets are assigned only when the group has both mounted turrets and an access
                // module; otherwise link.turrets is left as it was.
                if (weaponGroups.ContainsKey(group) && accessGroups.ContainsKey(group))//If we have turrets that is connected to this group of consoles, and we have a console access module (a place to access the console outside of the modtiles)
                {
                    // The array is sized to every turret in the group but filled only with
                    // unclaimed ones, leaving trailing nulls. With group 1 = [A, B] and group 2 =
                    // [B, C] handled in that order, group 1 gets [A, B] and group 2 gets [C,
                    // null].
                    link.turrets = new Turret[weaponGroups[group].Count];//Set the turrets to a list of all turrets to use as a "mobile gamepad" so to speak.
                    ungrouped.Clear();//only used as a "test" list for use below.
                    foreach (Turret t in weaponGroups[group])//for all the turrets that output to the console...
                    {
                        if (mounts.Contains(t)) //If it's got a mount...
                        {
                            ungrouped.Add(t); //add it to the ungrouped list.
                            // Removing the turret here is what makes the first group processed win
                            // it.
                            mounts.Remove(t); //and remove it from the mount list, so no other console claims it.
                        }
                    }
                    int k = 0;//Let's add them to the console's list of keyboard-"mappable" turrets...
                    foreach (Turret t in ungrouped)
                    {
                        link.turrets[k] = t; //set the console's turret list
                        k++;
                    }
                }
                // Each connected beam controller contributes its fireType as a mode, in discovery
                // order.
                if (beamControllers.ContainsKey(group))//If it has beam controllers connected to it...
                {
                    foreach (BeamController con in beamControllers[group])//take them all.
                    {
                        link.addMode(con.fireType);//and add them to firemodes available from the console.
                    }
                }
                if (launchGroups.ContainsKey(group))//If there exists a list of launchpoints that is associated with this group...
                {
                    // The launch points are copied in discovery order, and the array is replaced
                    // rather than extended. A launch point wired into two groups appears on both
                    // consoles.
                    link.launchers = new LaunchPoint[launchGroups[group].Count];//Set the console's launchers list to be that.
                    int l = 0;
                    foreach (LaunchPoint point in launchGroups[group])
                    {
                        link.launchers[l] = point;
                        l++;
                    }
                }
                // The console's slot count is the largest systemSlots among its access modules:
                // modules with 2 and 4 slots give 4. Each access module is also pointed back at
                // this console. Without an access module, systemSlotCount keeps the console's
                // existing value.
                if (accessGroups.ContainsKey(group))//check if this thing even has a console.
                {
                    int mSlots = 0;//slots
                    foreach (ConsoleAccess c in accessGroups[group])
                    {
                        c.console = link; //make it so the console-access module maps back to this console.
                        if (c.systemSlots > mSlots)
                        {
                            mSlots = c.systemSlots;//so it has all the slots required.
                        }
                    }
                    link.systemSlotCount = mSlots;//And utilize them.
                }
                if (systemGroups.ContainsKey(group))
                {
                    List<TacticalSystem> mCache = systemGroups[group];
                    // Systems beyond the slot count are dropped: 3 systems with 2 slots give a
                    // 2-element array and the third system gets no spell. With 0 slots the array
                    // is empty.
                    int smallest = Math.Min(mCache.Count, link.systemSlotCount);//slots first
                    link.systems = new SystemSpell[smallest];//But they have to be copied, so figure out how many there will actually be.
                    for (int i = 0; i < smallest;i++)
                    {
                        TacticalSystem mSystem = mCache[i];
                        // A system whose spellID has no factory leaves its slot null, and its own
                        // spell field is not touched.
                        if (SKILLBAG.spellLambdas.ContainsKey(mSystem.spellID))//Also, some "mappings"...
                        {
                            // The factory is invoked to create a spell, and the same instance is
                            // stored on both the system and the console slot.
                            mSystem.spell = SKILLBAG.spellLambdas[mSystem.spellID].Invoke(); //make them lol.
                            link.systems[i] = mSystem.spell; //and map those *two* from the console.
                        }
                    }
                }
                link.ship = ship;//And the ship... again.
                link.group = group;//and group.
                // ship.launchers is rebuilt on every group pass, with the drills of every group
                // seen so far appended after the ship's own launch points.
                ship.consoles[group] = link; //Everyone done? Ok: Now we add it to the ship.
                // drills is read from the console as it stands; nothing in this method assigns it.
                if (link.drills != null) //If there are launchpoint drills...
                {
                    drillPoints.AddRange(link.drills);
                }
                // If groups is empty this block never runs, and ship.launchers keeps its previous
                // value.
                if (drillPoints.Count > 0)
                {
                    // The cosm's own launchers come first, then the drills: 2 launchers and 3
                    // drills give indices 0–1 for launcher points and 2–4 for drills.
                    ship.launchers = new LaunchPoint[launchers.Count + drillPoints.Count];//Connect the drills too!
                    for (int i = 0; i < launchers.Count; i++)
                    {
                        ship.launchers[i] = launchers[i].point;
                    }
                    for (int i = 0; i < drillPoints.Count; i++)
                    {
                        ship.launchers[i + launchers.Count] = drillPoints[i];
                    }
                }
                else //Otherwise, this doesn't happen.
                {
                    ship.launchers = new LaunchPoint[launchers.Count];
                    for (int i = 0; i < launchers.Count; i++)
                    {
                        ship.launchers[i] = launchers[i].point;
                    }
                }
            }
            checkHealthCommit();//Healths stuff.
            foreach (Thruster thruster in thrusters)
            {
                // Each thruster is given the whole tile grid, its stride, the ship and the centre
                // of mass to configure itself from.
                thruster.configure(tiles, width, ship, centerOfMass);//Thrusters.
            }
            // A fresh list on every call; each airlock appends the inside dock spots it finds.
            portalers = new List<InsideDockSpot>();
            foreach (Airlock lock_ in airlocks)//and airlocks.
            {
                lock_.configure(tiles, width, ship, portalers);
            }
            // After this step portals is never null; with no spots it is a zero-length array.
            if (portalers.Count > 0)//and inside portals.
            {
                portals = new InsideDockSpot[portalers.Count];
                for (int l = 0; l < portalers.Count; l++)
                {
                    portals[l] = portalers[l];
                }
            }
            else
            {
                portals = new InsideDockSpot[0];
            }
            // Every module gets its cosm back-reference here, before any of its type-specific
            // configure or connect calls below.
            foreach (Module m in modules)//fainally, other modules get special time.
            {
                m.cosm = this; //Also, dat refrence.
                // Monster spawners are configured and then spawn at once, during connection.
                if (m.type == ModuleType.monster_spawner)
                {
                    MonsterSpawner sm = m as MonsterSpawner;
                    sm.configure();
                    sm.spawn();
                }
                // The warhead check stands alone while the rest form an else-if chain; a module
                // has one type, so at most one branch runs.
                if (m.type == ModuleType.warhead_converter)
                {
                    (m as WarheadConverter).configure();
                }
                if (m.type == ModuleType.missile_magazine)
                {
                    (m as MissileMagazine).configure();
                }
                else if (m.type == ModuleType.lift)
                {
                    (m as TurboLift).configure();
                }
                else if (m.type == ModuleType.loader)
                {
                    (m as Loader).configure();
                }
                else if (m.type == ModuleType.launcher)
                {
                    (m as Launcher).connect(width, height);
                }
                else if (m.type == ModuleType.missile_factory)
                {
                    (m as MissileFactory).configure();
                }
                else if (m.type == ModuleType.magrail)
                {
                    (m as MagrailModule).configure();
                }
                // The as-cast yields null for a module that is not Activateable, so active must
                // only be true on modules of that kind.
                if (m.active)
                {
                    (m as Activateable).setActiveTiles(this);
                }
            }
        }

        /// <summary>
        /// These 8 functions are all barrier utilities.
        /// </summary>
        public void readTop()
        {
            // Blocks until read access to topLock is granted. Each call must be matched by
            // releaseReadTop on the same thread.
            topLock.EnterReadLock();
        }
        public void releaseReadTop()
        {
            // Must follow a readTop call on the same thread.
            topLock.ExitReadLock();
        }
        public void writeTop()
        {
            // Write access is exclusive, so this waits until no reader or writer holds topLock.
            // Pair it with releaseWriteTop.
            topLock.EnterWriteLock();
        }
        public void releaseWriteTop()
        {
            // Must follow a writeTop call on the same thread.
            topLock.ExitWriteLock();
        }
        public void readBot()
        {
            // Read access to botLock, separate from topLock; pair it with releaseReadBot on the
            // same thread.
            botLock.EnterReadLock();
        }
        public void releaseReadBot()
        {
            // Must follow a readBot call on the same thread.
            botLock.ExitReadLock();
        }
        public void writeBot()
        {
            // Exclusive access to botLock; pair it with releaseWriteBot on the same thread.
            botLock.EnterWriteLock();
        }
        public void releaseWriteBot()
        {
            // Must follow a writeBot call on the same thread.
            botLock.ExitWriteLock();
        }
        /// <summary>
        /// Copies this cosm's living data to a simple snapshot object that could be thrown over the network.
        /// Somewhat intensive.
        /// </summary>
        public CosmMetaData getData()
        {
            // Any section below whose condition fails leaves its meta field at the default value.
            CosmMetaData meta = new CosmMetaData();
            int missileCount = 0;
            // Crew are copied from the dictionary's values in enumeration order; with no crew,
            // meta.crew is not set.
            if (crew.Count > 0)
            {
                meta.crew = new Crew[crew.Count];
                int i = 0;
                foreach (Crew c in crew.Values)
                {
                    meta.crew[i] = c;
                    i++;
                }
            }
            // monsters and crystals are assigned as they are, not rebuilt element by element.
            if (monsters != null)
            {
                meta.monsters = monsters;
            }
            if (crystals != null)
            {
                meta.crystals = crystals;
            }

            // Sums each tile's shortfall from 255. Ten tiles at 135 give 10 × 120 = 1200, which is
            // not over the threshold; eleven give 1320, which is.
            int airSum = 0;
            foreach (ModTile tile in tiles)
            {
                if (tile.air < 255)
                {
                    airSum += 255 - tile.air;
                }
            }
            // The full per-tile air map is included only when the total shortfall passes 1200;
            // otherwise meta.air is left unset.
            if (airSum > 1200 || airSum < 0)
            {
                meta.air = new byte[tiles.Length];
                for (int i = 0; i < tiles.Length; i++)
                {
                    meta.air[i] = tiles[i].air;
                }
            }
            int storageCount = 0;
            int artifacts = 0;
            int bores = 0;
            int reactors = 0;
            // Counting pass used to size the arrays. Launchers and missile magazines share
            // missileCount, so meta.missiles has one slot per launcher or magazine.
            foreach (Module modu in modules)
            {
                if (modu.type == ModuleType.launcher)
                {
                    missileCount++;
                }
                else if (modu.type == ModuleType.missile_magazine)
                {
                    missileCount++;
                }else if (modu.type == ModuleType.cargo_bay)
                {
                    storageCount++;
                }else if (modu.type == ModuleType.drill_bore)
                {
                    bores++;
                }else if (modu.type == ModuleType.reactor)
                {
                    reactors++;
                }else if (modu.type == ModuleType.artifact_activator)
                {
                    artifacts++;
                }
            }
            // Heat values are written in the order reactors appear in modules.
            if (reactors > 0)
            {
                meta.reactorHeat = new float[reactors];
                int i = 0;
                foreach (Module item in modules)
                {
                    if (item.type == ModuleType.reactor)
                    {
                        Reactor mp = item as Reactor;
                        meta.reactorHeat[i] = mp.heat;
                        i++;
                    }
                }
            }
            //This is all pretty obvious; if the module responds to a request for extra data, collect it.
            if (missileCount > 0)
            {
                meta.missiles = new Missile[missileCount];
                // The counter is reset and reused as the write index, so slots follow the module
                // order of launchers and magazines.
                missileCount = 0;
                foreach (Module modu in modules)
                {
                    if (modu.type == ModuleType.launcher)
                    {
                        Launcher launcher = modu as Launcher;
                        Missile m = null;
                        // The launcher's tube is read by taking the head and putting it back,
                        // which moves it to the tail: a tube of [A, B] records A and becomes [B,
                        // A]. An empty tube leaves the slot null.
                        if (launcher.tube.TryDequeue(out m))
                        {
                            meta.missiles[missileCount] = m;
                            launcher.tube.Enqueue(m);
                        }
                        missileCount++;
                    }else if (modu.type == ModuleType.missile_magazine)
                    {
                        MissileMagazine mag = modu as MissileMagazine;
                        if (mag.missile == null)
                        {
                            meta.missiles[missileCount] = null;
                        }else {
                            meta.missiles[missileCount] = mag.missile;
                        }
                        missileCount++;
                    }
                }
            }//etc.
            // One slot per cargo bay in module order, null where a bay has no storage.
            if (storageCount > 0)
            {
                meta.storage = new Storage[storageCount];
                storageCount = 0;
                // Tracks whether any bay had storage. If none did, meta.storage becomes null, so
                // no bays and all-empty bays look the same to a reader.
                bool some = false;
                foreach (Module modu in modules)
                {
                    if (modu.type == ModuleType.cargo_bay)
                    {
                        CargoBay bay = modu as CargoBay;
                        if (bay.storage != null)
                        {
                            meta.storage[storageCount] = bay.storage;
                            some = true;
                        }else {
                            meta.storage[storageCount] = null;
                        }
                        storageCount++;
                    }
                }
                if (!some)
                {
                    meta.storage = null;
                }
            }
            if (artifacts > 0)
            {
                // Same layout as storage, with one slot per artifact activator in module order.
                meta.artifacts = new Storage[artifacts];
                artifacts = 0;
                // If no activator holds storage, meta.artifacts becomes null.
                bool some = false;
                foreach (Module modu in modules)
                {
                    if (modu.type == ModuleType.artifact_activator)
                    {
                        ArtifactActivator bay = modu as ArtifactActivator;
                        if (bay.storage != null)
                        {
                            meta.artifacts[artifacts] = bay.storage;
                            some = true;
                        }
                        else {
                            meta.artifacts[artifacts] = null;
                        }
                        artifacts++;
                    }
                }
                if (!some)
                {
                    meta.artifacts = null;
                }
            }
            if (systems != null)
            {
                // One entry per tactical system, in the collection's enumeration order, each
                // produced by that system's own getData.
                meta.systemsData = new SystemData[systems.Count];
                int d = 0;
                foreach(TacticalSystem tactic in systems)
                {
                    meta.systemsData[d] = tactic.getData();
                    d++;
                }
            }
            meta.missileType = missileType;
            meta.reload = rearm;
            meta.flickering = flickerOverride;
            meta.randomDamage = randDamage;

            // goo is indexed like modules, so entry i belongs to modules[i].
            meta.goo = new double[modules.Count];
            for (int i = 0; i < modules.Count; i++)
            {
                meta.goo[i] = modules[i].goo;
            }

            if (engineeringRooms.Count > 0)
            {
                // One flat list for all engineering rooms, in room order. A room whose pointLists
                // is null adds routeCount nulls, so a room with routeCount 3 still takes three
                // entries.
                meta.routeLists = new List<List<Point>[]>();
                foreach(EngineeringRoom room in engineeringRooms)
                {
                    if (room.pointLists == null)
                    {
                        int x = room.routeCount;
                        while(x > 0)
                        {
                            x--;
                            meta.routeLists.Add(null);
                        }
                    }
                    else
                    {
                        // A room with lists adds every one of its List<Point>[] entries, however
                        // many it holds.
                        foreach (List<Point>[] pathings in room.pointLists)
                        {
                            meta.routeLists.Add(pathings);
                        }
                    }
                }
            }
            return meta;
        }
    }
}
