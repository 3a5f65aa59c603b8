/*
 * Tracks a ship design's power network on a grid of flat tile indices: conduits and capacitors are
 * grouped into connected circuits, and reactors, radiators and power users are linked to those
 * circuits through matching attach directions, or to reactors through directly adjacent tiles.
 * Each add or remove of a conduit or capacitor first reshapes Circuits by joining or splitting,
 * then rebuilds all three connection tables from scratch. Reactors, radiators and power users sit
 * in their own sets and build their own links on insertion. While performance mode is on, most
 * connection building is skipped, and switching it off triggers a full rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoOpSpRpG
{
    public class PowerManager
    {
        /// <summary>
        /// Each circuit is a connected group of conduits and capacitors. A conduit or capacitor is
        /// expected to sit in only one of them, which is why add merges the circuits it bridges and
        /// remove splits the owner.
        /// </summary>
        public HashSet<PowerCircuit> Circuits;
        /// <summary>
        /// Maps every tile index covered by a reactor to that reactor; an index shared by two
        /// reactors keeps whichever was added last.
        /// </summary>
        public Dictionary<int, Reactor> ReactorMap;
        public HashSet<Reactor> Reactors;
        /// <summary>
        /// For each reactor, the circuits that one of its connecting tiles meets in a matching
        /// direction; an entry is stored for every reactor handled by connectReactor, even when its
        /// set is empty.
        /// </summary>
        public Dictionary<Reactor, HashSet<PowerCircuit>> ReactorConnections;
        public HashSet<Radiator> Radiators;
        /// <summary>
        /// Reactors that touch a radiator tile to tile, with facing connect flags on both tiles;
        /// the key appears only once at least one such reactor has been found.
        /// </summary>
        public Dictionary<Radiator, HashSet<Reactor>> Radiators_DirectConnections;
        /// <summary>
        /// Circuits a radiator attaches to; a key is added only when the set would be non-empty, so
        /// a missing key means no circuit.
        /// </summary>
        public Dictionary<Radiator, HashSet<PowerCircuit>> Radiators_CircuitConnections;
        public HashSet<PowerUser> PowerUsers;
        /// <summary>
        /// Tile index to power user; unlike ReactorMap it is filled with Dictionary.Add, so each
        /// index must be free when a user is registered.
        /// </summary>
        public Dictionary<int, PowerUser> PowerUserMap;
        public Dictionary<PowerUser, HashSet<Reactor>> PowerUsers_DirectConnections;
        public Dictionary<PowerUser, HashSet<PowerCircuit>> PowerUsers_CircuitConnections;
        /// <summary>
        /// When true, the three rebuild methods and the per-radiator and per-user builders return
        /// at once, leaving the connection tables as they were; connectReactor is not gated and
        /// still runs from add(Reactor).
        /// </summary>
        private bool performanceFocused;

        /// <summary>
        /// Row length of the design grid, used to turn a flat tile index into x = index % width and
        /// y = index / width, and handed to every new PowerCircuit.
        /// </summary>
        private int width;
        private int oldHoveredIndex;

        /// <summary>
        /// Starts with empty tables and performance mode off. designWidth must be the same row
        /// length the tile indices were computed with, or the adjacency arithmetic in the build
        /// methods compares the wrong cells.
        /// </summary>
        public PowerManager(int designWidth)
        {
            Circuits = new HashSet<PowerCircuit>();
            ReactorMap = new Dictionary<int, Reactor>();
            Reactors = new HashSet<Reactor>();
            ReactorConnections = new Dictionary<Reactor, HashSet<PowerCircuit>>();

            Radiators = new HashSet<Radiator>();
            Radiators_DirectConnections = new Dictionary<Radiator, HashSet<Reactor>>();
            Radiators_CircuitConnections = new Dictionary<Radiator, HashSet<PowerCircuit>>();

            PowerUsers = new HashSet<PowerUser>();
            PowerUserMap = new Dictionary<int, PowerUser>();
            PowerUsers_DirectConnections = new Dictionary<PowerUser, HashSet<Reactor>>();
            PowerUsers_CircuitConnections = new Dictionary<PowerUser, HashSet<PowerCircuit>>();

            oldHoveredIndex = -1;
            performanceFocused = false;

            width = designWidth;
        }

        /// <summary>
        /// Turning performance mode on only sets the flag. Turning it off after it was on clears
        /// and rebuilds all three connection tables, because every add and remove made in the
        /// meantime skipped its rebuild; turning it off when it is already off does nothing.
        /// </summary>
        public void setPerformanceSettings(bool performanceFocus)
        {
            if (performanceFocus == true)
            {
                performanceFocused = true;
            }
            else
            {
                if (performanceFocused == true)
                {
                    performanceFocused = false;
                    rebuildReactorConnections();

                    rebuildRadiatorConnections();

                    rebuildPowerUserConnections();
                }
            }
        }
        /// <summary>
        /// Puts a conduit into the circuit structure. Every circuit that can attach it is
        /// collected; the first receives the conduit, and each other one is folded into it when
        /// canMergeWith allows and then dropped from Circuits, so a conduit laid between two
        /// circuits leaves one. With no attaching circuit it starts a new circuit of its own. The
        /// connection tables are rebuilt at the end because any circuit may have grown, merged or
        /// appeared.
        /// </summary>
        public void add(Conduit conduit)
        {
            if (conduit == null)            
                return;

            HashSet<PowerCircuit> attachedCircuits = new HashSet<PowerCircuit>();
            for (int i = 0; i < Circuits.Count; i++)
            {
                PowerCircuit circuit = Circuits.ElementAt(i);
                if (circuit.canAttach(conduit))
                    attachedCircuits.Add(circuit);
            }

            // Example: circuits P and Q both accept the conduit; if First returns P, P takes the
            // conduit and absorbs Q, and Circuits shrinks by one. Which circuit survives depends
            // on HashSet enumeration order.
            if (attachedCircuits.Count >= 1)
            {
                PowerCircuit circuit = attachedCircuits.First();
                circuit.addConduit(conduit, false);
                if (attachedCircuits.Count >= 2)
                {
                    attachedCircuits.Remove(circuit);
                    foreach (PowerCircuit attached in attachedCircuits)
                    {
                        if (circuit.canMergeWith(attached))
                        {
                            circuit.mergeWith(attached, true);
                            // Removing from Circuits here does not disturb the loop, since the
                            // loop enumerates attachedCircuits, a separate set.
                            Circuits.Remove(attached);
                        }
                    }
                    attachedCircuits.Add(circuit);
                }
            }
            else
            {
                // The true flag is passed only when the conduit seeds a brand-new circuit; joining
                // an existing circuit passes false.
                PowerCircuit circuit = new PowerCircuit(width);
                circuit.addConduit(conduit, true);
                Circuits.Add(circuit);
            }

            rebuildReactorConnections();

            rebuildRadiatorConnections();

            rebuildPowerUserConnections();
        }
        /// <summary>
        /// Same join-or-create logic as add(Conduit), applied to a capacitor: the first attaching
        /// circuit takes it, other attaching circuits that can merge are absorbed and removed, and
        /// with none a new circuit is created. All connection tables are then rebuilt.
        /// </summary>
        public void add(Capacitor capacitor)
        {
            if(capacitor == null)
                return;

            HashSet<PowerCircuit> attachedCircuits = new HashSet<PowerCircuit>();
            foreach (ModTile tile in capacitor.tiles)
            {
                foreach (PowerCircuit circuit in Circuits)
                {
                    if (circuit.canAttach(capacitor))
                        attachedCircuits.Add(circuit);
                }
            }

            if (attachedCircuits.Count >= 1)
            {
                PowerCircuit circuit = attachedCircuits.First();
                circuit.addCapacitor(capacitor, false);
                if (attachedCircuits.Count >= 2)
                {
                    attachedCircuits.Remove(circuit);
                    foreach (PowerCircuit attached in attachedCircuits)
                    {
                        if (circuit.canMergeWith(attached))
                        {
                            circuit.mergeWith(attached, true);
                            Circuits.Remove(attached);
                        }
                    }
                }
            }
            else
            {
                PowerCircuit circuit = new PowerCircuit(width);
                circuit.addCapacitor(capacitor, true);
                Circuits.Add(circuit);
            }

            rebuildReactorConnections();

            rebuildRadiatorConnections();

            rebuildPowerUserConnections();
        }
        /// <summary>
        /// Finds the circuit holding the conduit, then lets breakupCircuit remove it and split what
        /// remains into connected pieces. A conduit found in no circuit leaves owner null, which
        /// breakupCircuit ignores, and the tables are still rebuilt.
        /// </summary>
        public void remove(Conduit conduit)
        {
            if (conduit == null)
                return;

            PowerCircuit owner = null;
            foreach (PowerCircuit circuit in Circuits)
            {
                if (circuit.contains(conduit))
                {
                    owner = circuit;
                    // Stops at the first owner, since a conduit is expected to belong to one
                    // circuit only.
                    break;
                }
            }

            breakupCircuit(owner, conduit);

            rebuildReactorConnections();

            rebuildRadiatorConnections();

            rebuildPowerUserConnections();
        }
        /// <summary>
        /// Capacitor counterpart of remove(Conduit): locate the owning circuit, split it around the
        /// removed capacitor, then rebuild every connection table.
        /// </summary>
        public void remove(Capacitor capacitor)
        {
            if(capacitor == null)
                return;

            PowerCircuit owner = null;
            foreach(PowerCircuit circuit in Circuits)
            {
                if (circuit.contains(capacitor))
                {
                    owner = circuit;
                    break;
                }
            }

            breakupCircuit(owner, capacitor);

            rebuildReactorConnections();

            rebuildRadiatorConnections();

            rebuildPowerUserConnections();
        }
        /// <summary>
        /// Registers a reactor once; null and repeats are ignored. Its circuit links are computed
        /// immediately through connectReactor, every tile index is mapped to it, and the radiator
        /// and power-user tables are rebuilt so they can pick up direct adjacency to the new
        /// reactor.
        /// </summary>
        public void add(Reactor reactor)
        {
            if (reactor == null)
                return;

            if (Reactors.Contains(reactor))
                return;            
            Reactors.Add(reactor);

            connectReactor(reactor);

            // Overwrites any index already mapped, so a tile shared with an earlier reactor now
            // reports this one.
            foreach (ModTile tile in reactor.tiles)
            {
                if (ReactorMap.ContainsKey(tile.X))
                    ReactorMap[tile.X] = reactor;
                else
                    ReactorMap.Add(tile.X, reactor);
            }

            rebuildRadiatorConnections();

            rebuildPowerUserConnections();
        }
        /// <summary>
        /// Unregisters a reactor: drops it from Reactors, removes its own circuit entry and strips
        /// it from every radiator and power-user direct set, then deletes each ReactorMap entry
        /// that still points at it. The tables are pruned in place instead of rebuilt.
        /// </summary>
        public void remove(Reactor reactor)
        {
            if (reactor == null)            
                return;

            if (Reactors.Contains(reactor) == true)
            {
                Reactors.Remove(reactor);
                disconnectReactor(reactor);
                // Keys are gathered first and removed afterwards, because removing from a
                // Dictionary while enumerating its Keys throws InvalidOperationException.
                List<int> removables = new List<int>(reactor.tiles.Count());
                foreach (int tileKey in ReactorMap.Keys)
                {
                    if (ReactorMap[tileKey] == reactor)
                    {
                        removables.Add(tileKey);
                    }
                }
                foreach (int removable in removables)
                {
                    ReactorMap.Remove(removable);
                }
            }
        }

        /// <summary>
        /// Returns true for objects that must stay out of the power-user tables: null, any object
        /// whose exact runtime type is Radiator (a subclass would pass this check), and modules of
        /// type warhead_converter or engineering_room. Radiators are tracked separately through
        /// add(Radiator).
        /// </summary>
        private bool checkInvalidPowerUser(PowerUser powerUser)
        {
            if (powerUser == null)
                return true;

            if (powerUser.GetType() == typeof(Radiator))
                return true;

            if (powerUser.type == ModuleType.warhead_converter)
                return true;

            if (powerUser.type == ModuleType.engineering_room)
                return true;

            return false;
        }

        /// <summary>
        /// Registers a power user unless checkInvalidPowerUser rejects it. HashSet.Add returns
        /// false for a user already present, so a repeat call neither remaps tiles nor rebuilds
        /// links. Each tile index goes into PowerUserMap through Dictionary.Add, which throws
        /// ArgumentException when that index is already taken.
        /// </summary>
        public void add(PowerUser powerUser)
        {
            if (powerUser == null)
                return;

            if (checkInvalidPowerUser(powerUser) == true)
                return;

            if (PowerUsers.Add(powerUser))
            {
                foreach (ModTile tile in powerUser.tiles)
                {
                    PowerUserMap.Add(tile.X, powerUser);
                }
                // Only this user's links are built; other users and radiators keep their current
                // entries.
                buildPowerUserConnectionsFor(powerUser);
            }
        }
        /// <summary>
        /// Removes the user, its tile indices and both of its connection entries. Rejected types
        /// return early, matching add, so they never touch the maps. The connection entries are
        /// removed even when the user was not in PowerUsers; Dictionary.Remove just returns false
        /// for a missing key.
        /// </summary>
        public void remove(PowerUser powerUser)
        {
            if (powerUser == null)
                return;

            if (checkInvalidPowerUser(powerUser) == true)
                return;

            if (PowerUsers.Remove(powerUser))
            {
                foreach (ModTile tile in powerUser.tiles)
                {
                    PowerUserMap.Remove(tile.X);
                }
            }

            PowerUsers_CircuitConnections.Remove(powerUser);
            PowerUsers_DirectConnections.Remove(powerUser);
        }
        /// <summary>
        /// Collects the circuits this reactor reaches and stores them in ReactorConnections. A tile
        /// counts only when it has a connect flag and its index appears in a circuit's AttachPoints
        /// with the same direction bit: a tile at index 23 with connectUp links circuit C when
        /// C.AttachPoints[23] includes DirectionFlags.up. Dictionary.Add needs the reactor to have
        /// no entry yet, which callers keep by clearing the table first or through the
        /// Reactors.Contains guard in add.
        /// </summary>
        private void connectReactor(Reactor reactor)
        {
            HashSet<PowerCircuit> connectedCircuits = new HashSet<PowerCircuit>();
            foreach (ModTile tile in reactor.tiles)
            {
                if (tile.connectDown || tile.connectUp || tile.connectRight || tile.connectLeft)
                {
                    foreach (PowerCircuit circuit in Circuits)
                    {
                        if (circuit.AttachPoints.ContainsKey(tile.X))
                        {
                            DirectionFlags attachedDirections = circuit.AttachPoints[tile.X];
                            if (tile.connectUp == true)
                            {
                                if ((attachedDirections & DirectionFlags.up) == DirectionFlags.up)
                                {
                                    connectedCircuits.Add(circuit);
                                    // This break leaves the circuit loop, so each tile links to at
                                    // most the first matching circuit in set order, and later
                                    // circuits sharing that index are not checked for this tile.
                                    break;
                                }
                            }
                            if (tile.connectDown == true)
                            {
                                if ((attachedDirections & DirectionFlags.down) == DirectionFlags.down)
                                {
                                    connectedCircuits.Add(circuit);
                                    break;
                                }
                            }
                            if (tile.connectRight == true)
                            {
                                if ((attachedDirections & DirectionFlags.right) == DirectionFlags.right)
                                {
                                    connectedCircuits.Add(circuit);
                                    break;
                                }
                            }
                            if (tile.connectLeft == true)
                            {
                                if ((attachedDirections & DirectionFlags.left) == DirectionFlags.left)
                                {
                                    connectedCircuits.Add(circuit);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // The entry is stored even when the set is empty, unlike the radiator and power-user
            // circuit tables.
            ReactorConnections.Add(reactor, connectedCircuits);
        }
        /// <summary>
        /// Removes every trace of the reactor from the connection tables. Enumerating Keys while
        /// only editing the value sets is allowed, because the dictionaries themselves are not
        /// modified.
        /// </summary>
        private void disconnectReactor(Reactor reactor)
        {
            ReactorConnections.Remove(reactor);

            foreach (Radiator radiator in Radiators_DirectConnections.Keys)
            {
                Radiators_DirectConnections[radiator].Remove(reactor);
            }
            foreach (PowerUser powerUser in PowerUsers_DirectConnections.Keys)
            {
                PowerUsers_DirectConnections[powerUser].Remove(reactor);
            }
        }

        /// <summary>
        /// Ignores null and any radiator already known to one of the three radiator collections,
        /// then registers it and builds only this radiator's links; nothing else is rebuilt.
        /// </summary>
        public void add(Radiator radiator)
        {
            if (radiator == null)
                return;

            if (Radiators.Contains(radiator) || Radiators_CircuitConnections.ContainsKey(radiator) || Radiators_DirectConnections.ContainsKey(radiator))
                return;

            Radiators.Add(radiator);
            buildRadiatorConnectionsFor(radiator);

            
        }
        /// <summary>
        /// Drops the radiator from its set and both connection tables; each Remove does nothing for
        /// a radiator that was never registered.
        /// </summary>
        public void remove(Radiator radiator)
        {
            Radiators.Remove(radiator);
            Radiators_CircuitConnections.Remove(radiator);
            Radiators_DirectConnections.Remove(radiator);
        }

        /// <summary>
        /// True when any reactor covers flat tile index i.
        /// </summary>
        internal bool isReactorOnTile(int i)
        {
            return ReactorMap.ContainsKey(i);
        }

        /// <summary>
        /// True when any registered power user covers flat tile index i.
        /// </summary>
        internal bool isPowerUserOnTile(int i)
        {
            return PowerUserMap.ContainsKey(i);
        }

        /// <summary>
        /// Builds one radiator's links in two passes. The first mirrors connectReactor against
        /// circuit attach points and stores a circuit entry only when something was found. The
        /// second links it to reactors whose tile sits directly beside one of its own tiles with
        /// both facing flags set. Returns at once in performance mode.
        /// </summary>
        private void buildRadiatorConnectionsFor(Radiator radiator)
        {
            if (performanceFocused == true)
                return;

            HashSet<PowerCircuit> connectedCircuits = new HashSet<PowerCircuit>();
            foreach (ModTile tile in radiator.tiles)
            {
                if (tile.connectDown || tile.connectUp || tile.connectRight || tile.connectLeft)
                {
                    foreach (PowerCircuit circuit in Circuits)
                    {
                        if (circuit.AttachPoints.ContainsKey(tile.X))
                        {
                            DirectionFlags attachedDirections = circuit.AttachPoints[tile.X];
                            if (tile.connectUp == true)
                            {
                                if ((attachedDirections & DirectionFlags.up) == DirectionFlags.up)
                                {
                                    connectedCircuits.Add(circuit);
                                    break;
                                }
                            }
                            if (tile.connectDown == true)
                            {
                                if ((attachedDirections & DirectionFlags.down) == DirectionFlags.down)
                                {
                                    connectedCircuits.Add(circuit);
                                    break;
                                }
                            }
                            if (tile.connectRight == true)
                            {
                                if ((attachedDirections & DirectionFlags.right) == DirectionFlags.right)
                                {
                                    connectedCircuits.Add(circuit);
                                    break;
                                }
                            }
                            if (tile.connectLeft == true)
                            {
                                if ((attachedDirections & DirectionFlags.left) == DirectionFlags.left)
                                {
                                    connectedCircuits.Add(circuit);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (connectedCircuits.Count > 0)
                Radiators_CircuitConnections.Add(radiator, connectedCircuits);

            // Direct adjacency pass: each connecting radiator tile is turned into grid coordinates
            // and compared with every connecting tile of every reactor.
            foreach (ModTile tile in radiator.tiles)
            {
                if (tile.connectDown || tile.connectUp || tile.connectRight || tile.connectLeft)
                {
                    // Example with width 10: index 23 gives rx = 3 and ry = 2.
                    int rx = tile.X % width;
                    int ry = tile.X / width;

                    foreach (Reactor reactor in Reactors)
                    {
                        bool bk = false;
                        foreach (ModTile rTile in reactor.tiles)
                        {
                            if (rTile.connectDown || rTile.connectUp || rTile.connectRight || rTile.connectLeft)
                            {
                                int ix = rTile.X % width;
                                int iy = rTile.X / width;

                                // diffX and diffY are the reactor tile's offset from the radiator
                                // tile; only the four orthogonal unit offsets can match below.
                                int diffX = ix - rx;
                                int diffY = iy - ry;

                                // Reactor tile one column to the right: radiator at 23 and reactor
                                // at 24 give diffX = 1, diffY = 0, so the radiator tile needs
                                // connectRight and the reactor tile connectLeft. Because columns
                                // come from the modulo, indices 29 and 30 at width 10 give diffX =
                                // -9, diffY = 1 and never pair across the row edge.
                                if (diffX == 1 && diffY == 0 && tile.connectRight == true && rTile.connectLeft == true)
                                {
                                    // The direct set is created on the first match, so a radiator
                                    // with no adjacent reactor has no key in
                                    // Radiators_DirectConnections.
                                    if (Radiators_DirectConnections.ContainsKey(radiator) == true)
                                    {
                                        Radiators_DirectConnections[radiator].Add(reactor);
                                    }
                                    else
                                    {
                                        HashSet<Reactor> r = new HashSet<Reactor>();
                                        r.Add(reactor);
                                        Radiators_DirectConnections.Add(radiator, r);
                                    }
                                    bk = true;
                                }
                                if (diffX == -1 && diffY == 0 && tile.connectLeft == true && rTile.connectRight == true)
                                {
                                    if (Radiators_DirectConnections.ContainsKey(radiator) == true)
                                    {
                                        Radiators_DirectConnections[radiator].Add(reactor);
                                    }
                                    else
                                    {
                                        HashSet<Reactor> r = new HashSet<Reactor>();
                                        r.Add(reactor);
                                        Radiators_DirectConnections.Add(radiator, r);
                                    }
                                    bk = true;
                                }
                                // diffY = -1 means the reactor tile is one row lower in index,
                                // that is index minus width (radiator 23, reactor 13 at width 10),
                                // and that side pairs the radiator's connectUp with the reactor's
                                // connectDown.
                                if (diffX == 0 && diffY == -1 && tile.connectUp == true && rTile.connectDown == true)
                                {
                                    if (Radiators_DirectConnections.ContainsKey(radiator) == true)
                                    {
                                        Radiators_DirectConnections[radiator].Add(reactor);
                                    }
                                    else
                                    {
                                        HashSet<Reactor> r = new HashSet<Reactor>();
                                        r.Add(reactor);
                                        Radiators_DirectConnections.Add(radiator, r);
                                    }
                                    bk = true;
                                }
                                // One row higher in index (23 and 33 at width 10) pairs the
                                // radiator's connectDown with the reactor's connectUp.
                                if (diffX == 0 && diffY == 1 && tile.connectDown == true && rTile.connectUp == true)
                                {
                                    if (Radiators_DirectConnections.ContainsKey(radiator) == true)
                                    {
                                        Radiators_DirectConnections[radiator].Add(reactor);
                                    }
                                    else
                                    {
                                        HashSet<Reactor> r = new HashSet<Reactor>();
                                        r.Add(reactor);
                                        Radiators_DirectConnections.Add(radiator, r);
                                    }
                                    bk = true;
                                }

                                // bk ends the reactor-tile loop and then the reactor loop, so each
                                // radiator tile links to at most one reactor, the first found in
                                // Reactors' order; another tile of the same radiator can still
                                // link a different reactor.
                                if (bk == true)
                                {
                                    break;
                                }
                            }
                        }
                        if (bk == true)
                        {
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same two-pass build as buildRadiatorConnectionsFor, writing to the power-user tables:
        /// circuits found through attach points, then reactors found through orthogonal adjacency
        /// with facing flags. Skipped entirely in performance mode.
        /// </summary>
        private void buildPowerUserConnectionsFor(PowerUser powerUser)
        {
            if (performanceFocused == true)
                return;

            HashSet<PowerCircuit> connectedCircuits = new HashSet<PowerCircuit>();
            foreach (ModTile tile in powerUser.tiles)
            {
                if (tile.connectDown || tile.connectUp || tile.connectRight || tile.connectLeft)
                {
                    foreach (PowerCircuit circuit in Circuits)
                    {
                        if (circuit.AttachPoints.ContainsKey(tile.X))
                        {
                            DirectionFlags attachedDirections = circuit.AttachPoints[tile.X];
                            if (tile.connectUp == true)
                            {
                                if ((attachedDirections & DirectionFlags.up) == DirectionFlags.up)
                                {
                                    connectedCircuits.Add(circuit);
                                    break;
                                }
                            }
                            if (tile.connectDown == true)
                            {
                                if ((attachedDirections & DirectionFlags.down) == DirectionFlags.down)
                                {
                                    connectedCircuits.Add(circuit);
                                    break;
                                }
                            }
                            if (tile.connectRight == true)
                            {
                                if ((attachedDirections & DirectionFlags.right) == DirectionFlags.right)
                                {
                                    connectedCircuits.Add(circuit);
                                    break;
                                }
                            }
                            if (tile.connectLeft == true)
                            {
                                if ((attachedDirections & DirectionFlags.left) == DirectionFlags.left)
                                {
                                    connectedCircuits.Add(circuit);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // No entry is stored for a user that reaches no circuit, so readers have to treat a
            // missing key as no circuits.
            if (connectedCircuits.Count > 0)
                PowerUsers_CircuitConnections.Add(powerUser, connectedCircuits);

            foreach (ModTile tile in powerUser.tiles)
            {
                if (tile.connectDown || tile.connectUp || tile.connectRight || tile.connectLeft)
                {
                    // Grid coordinates of the user's tile, as in the radiator pass; width 10 and
                    // index 23 give (3, 2).
                    int rx = tile.X % width;
                    int ry = tile.X / width;

                    foreach (Reactor reactor in Reactors)
                    {
                        bool bk = false;
                        foreach (ModTile rTile in reactor.tiles)
                        {
                            if (rTile.connectDown || rTile.connectUp || rTile.connectRight || rTile.connectLeft)
                            {
                                int ix = rTile.X % width;
                                int iy = rTile.X / width;

                                int diffX = ix - rx;
                                int diffY = iy - ry;

                                if (diffX == 1 && diffY == 0 && tile.connectRight == true && rTile.connectLeft == true)
                                {
                                    if (PowerUsers_DirectConnections.ContainsKey(powerUser) == true)
                                    {
                                        PowerUsers_DirectConnections[powerUser].Add(reactor);
                                    }
                                    else
                                    {
                                        HashSet<Reactor> r = new HashSet<Reactor>();
                                        r.Add(reactor);
                                        PowerUsers_DirectConnections.Add(powerUser, r);
                                    }
                                    bk = true;
                                }
                                if (diffX == -1 && diffY == 0 && tile.connectLeft == true && rTile.connectRight == true)
                                {
                                    if (PowerUsers_DirectConnections.ContainsKey(powerUser) == true)
                                    {
                                        PowerUsers_DirectConnections[powerUser].Add(reactor);
                                    }
                                    else
                                    {
                                        HashSet<Reactor> r = new HashSet<Reactor>();
                                        r.Add(reactor);
                                        PowerUsers_DirectConnections.Add(powerUser, r);
                                    }
                                    bk = true;
                                }
                                if (diffX == 0 && diffY == -1 && tile.connectUp == true && rTile.connectDown == true)
                                {
                                    if (PowerUsers_DirectConnections.ContainsKey(powerUser) == true)
                                    {
                                        PowerUsers_DirectConnections[powerUser].Add(reactor);
                                    }
                                    else
                                    {
                                        HashSet<Reactor> r = new HashSet<Reactor>();
                                        r.Add(reactor);
                                        PowerUsers_DirectConnections.Add(powerUser, r);
                                    }
                                    bk = true;
                                }
                                if (diffX == 0 && diffY == 1 && tile.connectDown == true && rTile.connectUp == true)
                                {
                                    if (PowerUsers_DirectConnections.ContainsKey(powerUser) == true)
                                    {
                                        PowerUsers_DirectConnections[powerUser].Add(reactor);
                                    }
                                    else
                                    {
                                        HashSet<Reactor> r = new HashSet<Reactor>();
                                        r.Add(reactor);
                                        PowerUsers_DirectConnections.Add(powerUser, r);
                                    }
                                    bk = true;
                                }

                                // As with radiators, a user tile stops at its first adjacent
                                // reactor, in Reactors' order.
                                if (bk == true)
                                {
                                    break;
                                }
                            }
                        }
                        if (bk == true)
                        {
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clearing first is required, because buildRadiatorConnectionsFor adds circuit entries
        /// with Dictionary.Add and would throw on a key left over from an earlier build.
        /// </summary>
        private void rebuildRadiatorConnections()
        {
            if (performanceFocused == true)
                return;

            Radiators_DirectConnections.Clear();
            Radiators_CircuitConnections.Clear();

            foreach (Radiator radiator in Radiators)
            {
                buildRadiatorConnectionsFor(radiator);
            }
        }
        /// <summary>
        /// Clears both power-user tables before rebuilding for the same reason: the per-user
        /// builder uses Dictionary.Add and cannot overwrite an existing key.
        /// </summary>
        private void rebuildPowerUserConnections()
        {
            if (performanceFocused == true)
                return;

            PowerUsers_DirectConnections.Clear();
            PowerUsers_CircuitConnections.Clear();

            foreach (PowerUser powerUser in PowerUsers)
            {
                buildPowerUserConnectionsFor(powerUser);
            }
        }
        /// <summary>
        /// Recomputes every reactor's circuit set; the table has to be emptied first since
        /// connectReactor uses Dictionary.Add.
        /// </summary>
        private void rebuildReactorConnections()
        {
            if (performanceFocused == true)
                return;

            ReactorConnections.Clear();

            foreach (Reactor reactor in Reactors)
            {
                connectReactor(reactor);
            }
        }

        /// <summary>
        /// Removes a conduit from its circuit and replaces that circuit with one new circuit per
        /// connected piece left over. The old circuit is taken out of Circuits but is still used
        /// below to test what used to belong to it. visited starts with the removed conduit so no
        /// walk crosses back through the gap.
        /// </summary>
        private void breakupCircuit(PowerCircuit circuit, Conduit removedConduit)
        {
            if (circuit == null || removedConduit == null)
                return;

            if (!circuit.contains(removedConduit))
                return;

            circuit.removeConduit(removedConduit);
            Circuits.Remove(circuit);

            HashSet<Powered> visited = new HashSet<Powered>();
            visited.Add(removedConduit);

            HashSet<Powered> nextDoors = new HashSet<Powered>();
            // Seeds are the removed conduit's direct neighbours that were part of the old circuit;
            // only conduits and capacitors qualify, reached through tiles with any connect flag.
            foreach (ModTile tile in removedConduit.tiles)
            {
                if (tile.connectDown || tile.connectUp || tile.connectLeft || tile.connectRight)
                {
                    for (int i = 0; i < tile.neighbors.Length; i++)
                    {
                        if (tile.neighbors[i] != null)
                        {
                            Powered neighbor = tile.neighbors[i].owner as Powered;
                            if (neighbor != null)
                            {
                                if (neighbor.type == ModuleType.conduit)
                                {
                                    Conduit con = neighbor as Conduit;
                                    if (circuit.contains(con))
                                        nextDoors.Add(neighbor);
                                }
                                else if (neighbor.type == ModuleType.capacitor)
                                {
                                    Capacitor cap = neighbor as Capacitor;
                                    if (circuit.contains(cap))
                                        nextDoors.Add(neighbor);
                                }
                            }
                        }
                    }
                }
            }

            // Each unvisited seed starts a new circuit and a depth-first walk that uses the list
            // as a stack via Last and RemoveAt. For a line A-B-C with B removed, A's walk cannot
            // cross B, so C is still unvisited and starts a second circuit. For a loop A-B-C-D-A
            // with B removed, A's walk reaches C through D, and only one circuit results.
            HashSet<PowerCircuit> newCircuits = new HashSet<PowerCircuit>();
            List<Powered> queue = new List<Powered>();
            foreach (Powered poweredItem in nextDoors.ToArray())
            {
                if (!visited.Contains(poweredItem))
                {
                    PowerCircuit newCircuit = new PowerCircuit(width);
                    // Exactly one of these casts is non-null, depending on whether the seed is a
                    // conduit or a capacitor.
                    newCircuit.addConduit(poweredItem as Conduit, true);
                    newCircuit.addCapacitor(poweredItem as Capacitor, true);
                    queue.Add(poweredItem);
                    visited.Add(poweredItem);
                    while (queue.Count > 0)
                    {
                        Powered currentPowered = queue.Last();
                        queue.RemoveAt(queue.Count - 1);
                        visited.Add(currentPowered);

                        foreach (ModTile tile in currentPowered.tiles)
                        {
                            if (tile.connectDown || tile.connectUp || tile.connectLeft || tile.connectRight)
                            {
                                for (int i = 0; i < tile.neighbors.Length; i++)
                                {
                                    if (tile.neighbors[i] != null)
                                    {
                                        Powered neighbor = tile.neighbors[i].owner as Powered;
                                        if (neighbor != null)
                                        {
                                            if (!visited.Contains(neighbor))
                                            {
                                                if (neighbor.type == ModuleType.conduit)
                                                {
                                                    Conduit con = neighbor as Conduit;
                                                    // Only pieces of the old circuit are gathered, and a
                                                    // neighbour is pushed only when the add call returns
                                                    // true.
                                                    if (circuit.contains(con))
                                                    {
                                                        if (newCircuit.addConduit(con, false))
                                                        {
                                                            queue.Add(neighbor);
                                                        }
                                                    }
                                                }
                                                else if (neighbor.type == ModuleType.capacitor)
                                                {
                                                    Capacitor cap = neighbor as Capacitor;
                                                    if (circuit.contains(cap))
                                                    {
                                                        if (newCircuit.addCapacitor(cap, false))
                                                        {
                                                            queue.Add(neighbor);
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                    newCircuits.Add(newCircuit);
                }
            }
            // New circuits join Circuits after all walks finish; a removed conduit with no
            // qualifying neighbours leaves no replacement circuit at all.
            Circuits.UnionWith(newCircuits);
        }
        /// <summary>
        /// Capacitor counterpart of the conduit overload: the same seeding from neighbours that
        /// were in the old circuit and the same depth-first split into new circuits, starting from
        /// the removed capacitor.
        /// </summary>
        private void breakupCircuit(PowerCircuit circuit, Capacitor removedCapacitor)
        {
            if (circuit == null || removedCapacitor == null)
                return;

            if (!circuit.contains(removedCapacitor))
                return;

            circuit.removeCapacitor(removedCapacitor);
            Circuits.Remove(circuit);

            HashSet<Powered> visited = new HashSet<Powered>();
            visited.Add(removedCapacitor);

            HashSet<Powered> nextDoors = new HashSet<Powered>();
            foreach (ModTile tile in removedCapacitor.tiles)
            {
                if (tile.connectDown || tile.connectUp || tile.connectLeft || tile.connectRight)
                {
                    for (int i = 0; i < tile.neighbors.Length; i++)
                    {
                        if (tile.neighbors[i] != null)
                        {
                            Powered neighbor = tile.neighbors[i].owner as Powered;
                            if (neighbor != null)
                            {
                                if (neighbor.type == ModuleType.conduit)
                                {
                                    Conduit con = neighbor as Conduit;
                                    if (circuit.contains(con))
                                        nextDoors.Add(neighbor);
                                }
                                else if (neighbor.type == ModuleType.capacitor)
                                {
                                    Capacitor cap = neighbor as Capacitor;
                                    if (circuit.contains(cap))
                                        nextDoors.Add(neighbor);
                                }
                            }
                        }
                    }
                }
            }

            HashSet<PowerCircuit> newCircuits = new HashSet<PowerCircuit>();
            List<Powered> queue = new List<Powered>();
            foreach (Powered poweredItem in nextDoors.ToArray())
            {
                if (!visited.Contains(poweredItem))
                {
                    PowerCircuit newCircuit = new PowerCircuit(width);
                    newCircuit.addConduit(poweredItem as Conduit, true);
                    newCircuit.addCapacitor(poweredItem as Capacitor, true);
                    queue.Add(poweredItem);
                    visited.Add(poweredItem);
                    while (queue.Count > 0)
                    {
                        Powered currentPowered = queue.Last();
                        queue.RemoveAt(queue.Count - 1);
                        visited.Add(currentPowered);

                        foreach (ModTile tile in currentPowered.tiles)
                        {
                            if (tile.connectDown || tile.connectUp || tile.connectLeft || tile.connectRight)
                            {
                                for (int i = 0; i < tile.neighbors.Length; i++)
                                {
                                    if (tile.neighbors[i] != null)
                                    {
                                        Powered neighbor = tile.neighbors[i].owner as Powered;
                                        if (neighbor != null)
                                        {
                                            if (!visited.Contains(neighbor))
                                            {
                                                if (neighbor.type == ModuleType.conduit)
                                                {
                                                    Conduit con = neighbor as Conduit;
                                                    if (circuit.contains(con))
                                                    {
                                                        if (newCircuit.addConduit(con, false))
                                                        {
                                                            queue.Add(neighbor);
                                                        }
                                                    }
                                                }
                                                else if (neighbor.type == ModuleType.capacitor)
                                                {
                                                    Capacitor cap = neighbor as Capacitor;
                                                    if (circuit.contains(cap))
                                                    {
                                                        if (newCircuit.addCapacitor(cap, false))
                                                        {
                                                            queue.Add(neighbor);
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                    newCircuits.Add(newCircuit);
                }
            }
            Circuits.UnionWith(newCircuits);
        }

        /// <summary>
        /// Empties every table for a fresh design. width and the performance flag are kept, so
        /// later tile indices are still read with the same row length.
        /// </summary>
        internal void reset()
        {
            Circuits.Clear();
            ReactorMap.Clear();
            Reactors.Clear();
            ReactorConnections.Clear();
            Radiators.Clear();
            Radiators_DirectConnections.Clear();
            Radiators_CircuitConnections.Clear();
            PowerUsers.Clear();
            PowerUserMap.Clear();
            PowerUsers_DirectConnections.Clear();
            PowerUsers_CircuitConnections.Clear();

            oldHoveredIndex = -1;
        }
    }
}
