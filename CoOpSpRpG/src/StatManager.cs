/*
 * Gathers whole-ship figures for the ship design screen (mass, centre of mass and turning moment,
 * reactor and radiator totals, shield regeneration, thrust and speeds, cargo slots, sensor and
 * visual range) plus detail on one inspected reactor or console. Callers fill the public module
 * sets and then call the recalculateStats_ method for a category, which recomputes its figures
 * from those sets and raises StatsUpdatedEvent with that category. recalculateStats_Engines reads
 * mass and centerOfMass, so recalculateStats_Mass must run first for thrust, speed and turning to
 * match the current layout. dataValidityMap holds one flag per stats category, and reset restores
 * the flags and fires an update for every category. Inspection builds a ReactorStats or
 * ConsoleStats snapshot from the power manager and the console links.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using QuikGraph;

namespace CoOpSpRpG
{
    /// <summary>
    /// Snapshot of one reactor for the inspect view, computed entirely in the constructor; it keeps
    /// its values until a new one is built.
    /// </summary>
    public struct ReactorStats
    {
        public Reactor module;
        public HashSet<Radiator> ConnectedRadiators;
        public HashSet<ModTile> ConnectedOutputs;
        public HashSet<ModTile> DisconnectedOutputs;
        public float ConnectedPotentialCapacity;
        public float ConnectedHeatDissipationPotential;
        public float HeatOutputAtOptimalOutput;
        public float HeatOutputAtMaximumOutput;

        /// <summary>
        /// Network figures are gathered only when the reactor is registered with the power manager;
        /// otherwise radiators stay empty and capacity and dissipation stay 0, while output tiles
        /// and heat figures are always filled in.
        /// </summary>
        public ReactorStats(Reactor reactor, PowerManager powerManager)
        {
            module = reactor;
            ConnectedRadiators = new HashSet<Radiator>();
            ConnectedOutputs = new HashSet<ModTile>();
            DisconnectedOutputs = new HashSet<ModTile>();
            ConnectedPotentialCapacity = 0f;
            ConnectedHeatDissipationPotential = 0f;
            if (powerManager != null)
            {
                if (powerManager.Reactors.Contains(reactor))
                {
                    // ReactorConnections is read with the indexer, so every reactor listed in
                    // Reactors needs an entry there or this throws KeyNotFoundException.
                    HashSet<PowerCircuit> circuits = powerManager.ReactorConnections[reactor];
                    // A radiator counts if it is wired straight to this reactor (this loop) or
                    // shares any circuit with it (next loop); the HashSet keeps a radiator found
                    // both ways only once, so its dissipation is summed once below.
                    foreach (Radiator r in powerManager.Radiators_DirectConnections.Keys)
                        if (powerManager.Radiators_DirectConnections[r].Contains(reactor))
                            ConnectedRadiators.Add(r);

                    foreach (Radiator r in powerManager.Radiators_CircuitConnections.Keys)
                        if (powerManager.Radiators_CircuitConnections[r].Overlaps(circuits))
                            ConnectedRadiators.Add(r);

                    // Capacity sums every capacitor reported by every circuit this reactor is
                    // connected to.
                    foreach (PowerCircuit c in circuits)
                        foreach (Capacitor cap in c.getAllCapacitors())
                        {
                            ConnectedPotentialCapacity += cap.capacity;
                        }
                }
                foreach (Radiator r in ConnectedRadiators)
                    ConnectedHeatDissipationPotential += r.getStat_HeatDissipation();
            }

            // A tile with any connect flag is an output port. It goes into ConnectedOutputs if a
            // neighbour on a flagged side has the opposite flag and points back at it, otherwise
            // into DisconnectedOutputs; tiles with no flags are ignored.
            foreach (ModTile t in reactor.tiles)
            {
                if ((t.connectDown || t.connectUp || t.connectLeft || t.connectRight))
                {
                    //this is the logic for conecting tiles only through reactor outputs:
                    if (t.connectDown)
                    {
                        // The back-reference checks pair slot 1 with the tile above, 3 with left,
                        // 4 with right and 6 with below. Each continue stops at the first matching
                        // side, so a tile lands in exactly one of the two sets.
                        ModTile below = t.neighbors[6];
                        if (below != null && below.connectUp && below.neighbors[1] == t)
                        { ConnectedOutputs.Add(t); continue; }
                    }
                    if (t.connectUp)
                    {
                        ModTile above = t.neighbors[1];
                        if (above != null && above.connectDown && above.neighbors[6] == t)
                        { ConnectedOutputs.Add(t); continue; }
                    }
                    if (t.connectLeft)
                    {
                        ModTile left = t.neighbors[3];
                        if (left != null && left.connectRight && left.neighbors[4] == t)
                        { ConnectedOutputs.Add(t); continue; }
                    }
                    if (t.connectRight)
                    {
                        ModTile right = t.neighbors[4];
                        if (right != null && right.connectLeft && right.neighbors[3] == t)
                        { ConnectedOutputs.Add(t); continue; }
                    }
                    DisconnectedOutputs.Add(t);
                }
            }

            // Heat figures come from the reactor itself, whether or not a power manager was given.
            HeatOutputAtOptimalOutput = module.getStat_OptimalHeatProduction();
            HeatOutputAtMaximumOutput = module.getStat_MaxHeatProduction();
        }
    }

    /// <summary>
    /// Snapshot of one console's weapon output: it collects the beam controllers linked to the
    /// console and feeds their fire types into a BeamParticleRev3 to read back the combined damage,
    /// width, charge, range, energy, realignment and the two render templates.
    /// </summary>
    public struct ConsoleStats
    {
        public ConsoleAccess module;
        public HashSet<BeamController> beamControllers;
        public List<FireType> fireTypes;
        public float damageOut;
        public float widthOut;
        public float chargeOut;
        public float rangeOut;
        public float energyOut;
        public float realignmentOut;
        public BeamRenderTemplate domContAid;
        public BeamRenderTemplate domContBid;

        public ConsoleStats(ConsoleAccess con, ShipDesignRev4 designScreen)
        {
            module = con;
            beamControllers = new HashSet<BeamController>();
            fireTypes = new List<FireType>();
            damageOut = 0f; widthOut = 0f;
            chargeOut = 0f; rangeOut = 0f; energyOut = 0f; realignmentOut = 0f;
            domContAid = null; domContBid = null;

            // A console with no entry in ConsoleLinkedModules keeps every figure at 0 and both
            // templates null.
            ConsoleConnectionsManager cManager = designScreen.consoleConnectionsManager;
            if (cManager.ConsoleLinkedModules.ContainsKey(con))
            {
                foreach (Module m in cManager.ConsoleLinkedModules[con])
                    if (m.type == ModuleType.beam_controller)
                        beamControllers.Add(m as BeamController);
                // At most five fire types are taken; with more controllers linked, which five
                // follows the HashSet's enumeration order, not link order.
                foreach (BeamController bc in beamControllers)
                    if (fireTypes.Count < 5)
                        fireTypes.Add(bc.fireType);
                BeamParticleRev3 baseTemplate = new BeamParticleRev3(fireTypes);
                damageOut = baseTemplate.damageOut; widthOut = baseTemplate.widthOut;
                chargeOut = baseTemplate.chargeOut; rangeOut = baseTemplate.rangeOut;
                energyOut = baseTemplate.energyOut; realignmentOut = baseTemplate.realignmentOut;
                domContAid = baseTemplate.domContAid; domContBid = baseTemplate.domContBid;
            }
        }
    }

    public class StatManager
    {
        /// <summary>
        /// Loops run the byte counter from 0 with != against this, touching StatsType values 0
        /// through 8.
        /// </summary>
        private const byte STATS_TYPE_COUNT = 9;
        /// <summary>
        /// Validity key for the inspected module's data: resetValidity and deinspectModule set it
        /// false, and it turns true only once a reactor or console snapshot is built.
        /// </summary>
        private const StatsType SELECTED_MODULE_KEY = (StatsType)2;

        PowerManager powerManager;
        ShipDesignRev4 designScreen;
        /// <summary>
        /// Keys are added once in the constructor; resetValidity later marks every category true
        /// except the selected-module key.
        /// </summary>
        public Dictionary<StatsType, bool> dataValidityMap;

        public Module InspectedModule;
        #region BASIC & USED                                                                                                BASIC AND USED
        // Grouped basic and used attributes
        private ulong integrity;
        private Dictionary<InventoryItemType, float> currentCost;
        public ulong inertia;
        public float mass;
        public float moment;
        public Vector2 centerOfMass; // measured in component-less tile units
        /// <summary>
        /// CurrentCost and Integrity raise a Basic update on every assignment, even when the value
        /// is unchanged.
        /// </summary>
        public Dictionary<InventoryItemType, float> CurrentCost
        {
            get { return currentCost; }
            set { currentCost = value; StatsUpdatedEvent?.Invoke(StatsType.Basic); }
        }
        public event StatsUpdatedDelegate StatsUpdatedEvent;
        public ulong Integrity
        {
            get { return integrity; }
            set { integrity = value; StatsUpdatedEvent?.Invoke(StatsType.Basic); }
        }
        #endregion
        #region REACTORS
        /// <summary>
        /// Each reactor figure's setter raises a Reactors update, except HeatDissipationPotential,
        /// which reports under Radiators.
        /// </summary>
        public int ReactorCount
        {
            get { return reactorCount; }
            set { reactorCount = value; StatsUpdatedEvent?.Invoke(StatsType.Reactors); }
        }
        public float OptimalPowerOutputPotential
        {
            get { return optimalPowerOutputPotential; }
            set { optimalPowerOutputPotential = value; StatsUpdatedEvent?.Invoke(StatsType.Reactors); }
        }
        public float MaximumPowerOutputPotential
        {
            get { return maximumPowerOutputPotential; }
            set { maximumPowerOutputPotential = value; StatsUpdatedEvent?.Invoke(StatsType.Reactors); }
        }
        public float OptimalReactorHeatOutputPotential
        {
            get { return optimalReactorHeatOutputPotential; }
            set { optimalReactorHeatOutputPotential = value; StatsUpdatedEvent?.Invoke(StatsType.Reactors); }
        }
        public float HeatDissipationPotential
        {
            get { return heatDissipationPotential; }
            set { heatDissipationPotential = value; StatsUpdatedEvent?.Invoke(StatsType.Radiators); }
        }

        private int reactorCount;
        private float optimalPowerOutputPotential;
        private float maximumPowerOutputPotential;
        private float optimalReactorHeatOutputPotential;
        private float heatDissipationPotential;
        #endregion
        #region SHIELDS
        public HashSet<ShieldEmitter> shieldEmitters;
        public int shieldsCount;
        public float shieldTileRegenRate; // in shield points per second
        #endregion
        #region DRIVES
        public HashSet<Engine> engines;
        public HashSet<Thruster> thrusters;
        public HashSet<WarpCoil> warpCoils;
        public float maxThrust;
        public float maxSpeed;
        public float acceleration;
        public float turningRate;
        public float travelDriveSpeed;
        public float travelDriveChargeTime;
        public bool hasWarpDrive;
        public float warpDriveSpeed;
        #endregion
        #region CARGO
        public HashSet<CargoBay> cargoBays;
        public int cargoSpaceSlots;
        #endregion
        #region SENSORS
        public HashSet<Scanner> scanners;
        public float sensorRange;
        public HashSet<ConsoleAccess> consoles;
        public float visualRange;
        #endregion

        #region SELECTED MODULE (INSPECT)
        public ReactorStats reactorStats;
        public ConsoleStats consoleStats;
        #endregion

        public event StatFieldUpdatedDelegate StatFieldUpdatedEvent;

        /// <summary>
        /// Keys for all nine categories are added before reset runs. No handler can be subscribed
        /// yet, so the events fired by resetSelectedModule and reset here reach nobody.
        /// </summary>
        public StatManager(ShipDesignRev4 screen)
        {
            dataValidityMap = new Dictionary<StatsType, bool>();
            for (byte i = 0; i != STATS_TYPE_COUNT; i++)
                dataValidityMap.Add((StatsType)i, true);
            designScreen = screen;
            powerManager = screen.powerManager;
            resetSelectedModule();
            reset();
        }

        private void resetValidity()
        {
            for (byte i = 0; i != STATS_TYPE_COUNT; i++)
                dataValidityMap[(StatsType)i] = true;
            dataValidityMap[SELECTED_MODULE_KEY] = false;
        }

        /// <summary>
        /// Sets every figure back to 0 and every module set to a new empty one, then fires one
        /// update per category. Assignments made through properties fire their own events on the
        /// way as well. InspectedModule and the inspect snapshots are left untouched.
        /// </summary>
        internal void reset()
        {
            #region BASIC AND USED
            Integrity = 0;
            CurrentCost = new Dictionary<InventoryItemType, float>();
            inertia = 0;
            mass = 0;
            moment = 0;
            #endregion
            #region REACTORS
            ReactorCount = 0;
            OptimalPowerOutputPotential = 0;
            MaximumPowerOutputPotential = 0;
            OptimalReactorHeatOutputPotential = 0;
            HeatDissipationPotential = 0;
            #endregion
            #region SHIELDS
            shieldEmitters = new HashSet<ShieldEmitter>();
            shieldsCount = 0;
            shieldTileRegenRate = 0;
            #endregion
            #region DRIVES
            engines = new HashSet<Engine>();
            thrusters = new HashSet<Thruster>();
            warpCoils = new HashSet<WarpCoil>();
            maxThrust = 0;
            maxSpeed = 0;
            acceleration = 0;
            turningRate = 0;
            travelDriveSpeed = 0;
            travelDriveChargeTime = 0;
            hasWarpDrive = false;
            warpDriveSpeed = 0;
            #endregion
            #region CARGO
            cargoBays = new HashSet<CargoBay>();
            cargoSpaceSlots = 0;
            #endregion
            #region SENSORS
            scanners = new HashSet<Scanner>();
            sensorRange = 0;
            consoles = new HashSet<ConsoleAccess>();
            visualRange = 0;
            #endregion
            resetValidity();
            for (byte i = 0; i != STATS_TYPE_COUNT; i++)
                StatsUpdatedEvent?.Invoke((StatsType)i);
        }

        internal void resetSelectedModule()
        {
            InspectedModule = null;
            StatsUpdatedEvent?.Invoke(StatsType.InspectedModule);
        }

        /// <summary>
        /// Treats the design as a row-major grid of length cells with width per row. A bottom tile
        /// with A &gt; 0 and U other than 5 adds one unit of mass if it blocks air or is
        /// repairable, and a top tile with A &gt; 0 adds another. Mass starts at 1, so the averages
        /// never divide by zero and an empty grid gives centerOfMass (0, 0).
        /// </summary>
        public void recalculateStats_Mass(ref Color[] topTiles, ref ModTile[] botTiles, int length, int width)
        {
            mass = 1;
            float comX = 0, comY = 0;
            uint x = 0, y = 0;
            for (int i = 0; i < length; i++)
            {
                if (botTiles[i].A > 0 && botTiles[i].U != 5)
                    if (botTiles[i].airBlocking || botTiles[i].repairable)
                    {
                        mass++;
                        comX += x;
                        comY += y;
                    }
                if (topTiles[i].A > 0)
                {
                    mass++;
                    comX += x;
                    comY += y;
                }
                // x and y walk the grid alongside i; with width 4, i = 6 is reached at x = 2, y =
                // 1.
                x++;
                if (x == width)
                {
                    x = 0;
                    y++;
                }
            }
            centerOfMass.X = comX / mass;
            centerOfMass.Y = comY / mass;

            // Moment sums each counted cell's plain distance from the centre of mass, using
            // air-blocking bottom tiles and visible top tiles, then divides by 16. Coordinates
            // come from i % w as a float and the integer i / width, so i = 6 with width 4 gives
            // (2, 1).
            moment = 0;
            Vector2 vec;
            float w = width;
            for (int i = 0; i < length; i++)
            {
                ModTile t = botTiles[i];
                if (t.A > 0 && t.U != 5)
                    if (t.airBlocking)
                    {
                        vec.X = i % w;
                        vec.Y = i / width;
                        moment += Vector2.Distance(centerOfMass, vec);
                    }
                if (topTiles[i].A > 0)
                {
                    vec.X = i % w;
                    vec.Y = i / width;
                    moment += Vector2.Distance(centerOfMass, vec);
                }
            }
            moment /= 16f;

            StatsUpdatedEvent?.Invoke(StatsType.Mass);
        }

        public void recalculateStats_Shields()
        {
            // Each emitter adds conversionRate * 5 / costPerAlpha / 255; conversionRate 51 with
            // costPerAlpha 1 adds 1.
            shieldTileRegenRate = 0f;
            foreach (ShieldEmitter em in shieldEmitters)
                shieldTileRegenRate += em.conversionRate * 5f / em.costPerAlpha / 255f;

            StatsUpdatedEvent?.Invoke(StatsType.Shields);
        }

        /// <summary>
        /// Reads mass and centerOfMass from recalculateStats_Mass and the engines, thrusters and
        /// warpCoils sets.
        /// </summary>
        public void recalculateStats_Engines()
        {
            maxThrust = 0;
            acceleration = 0;
            maxSpeed = 0;
            if (engines.Count > 0)
            {
                foreach (Engine e in engines)
                    maxThrust += e.outputCapacity;
                // Mass is divided by 16 first: 100 thrust on mass 32 gives 100 / 2 = 50.
                acceleration = maxThrust / (mass / 16f);

                #region determine maxspeed via physics simulation
                // Steps speed forward in 0.01 time steps from 1, adding acceleration and
                // subtracting drag times the mass factor; it stops once a step gains no more than
                // 0.001 and takes that speed as the top speed.
                float resultV = 0f;
                float testV = 1f;
                float factor = Ship.calcDragMassFactor((uint)mass);
                float drag = 0f;
                float deltaT = 0.01f;
                while (testV - resultV > 0.001)
                {
                    resultV = testV;
                    testV += acceleration * deltaT;
                    drag = Ship.calcDragSpeedFactor(testV);
                    testV -= drag * factor * deltaT;
                }
                maxSpeed = testV;
                #endregion
            }

            float turnFactor = 1.38f;
            float forApprox = 0f;
            float torApprox = 0f;
            float armApprox = 0f;
            // With the nimble talent, each thruster's lever arm from the centre of mass is
            // lengthened by 10 before its torque is summed.
            if (PLAYER.talents != null && PLAYER.talents.nimble)
            {
                foreach (Thruster t in thrusters)
                {
                    Vector2 v = (t.offset - centerOfMass);
                    torApprox += t.outputCapacity * (v.Length() + 10f);
                    forApprox += t.outputCapacity / 2f;
                    armApprox += t.outputCapacity;
                }
            }
            else
            {
                foreach (Thruster t in thrusters)
                {
                    Vector2 v = (t.offset - centerOfMass);
                    torApprox += t.outputCapacity * v.Length();
                    armApprox += t.outputCapacity;
                }
            }
            // Turning rate is torque times 5 over moment raised to 1.38; the seatOfPants talent
            // adds its multiplier and exponent. Torque 200 and moment 1 give 1000.
            torApprox *= 5;
            if (PLAYER.talents != null && PLAYER.talents.seatOfPants)
                turningRate = torApprox * PLAYER.talents.turnRateMult / (float)Math.Pow(moment, turnFactor + PLAYER.talents.turnInertiaExpAdd);
            else
                turningRate = torApprox / (float)Math.Pow(moment, turnFactor);

            // Travel-drive speed is fixed. Charge time is 350 / (2 * acceleration), so
            // acceleration 50 gives 3.5; with no engines, acceleration is 0 and the float division
            // yields infinity.
            travelDriveSpeed = 8000;
            travelDriveChargeTime = 350f / (acceleration * 2);

            // Warp speed is the fastest single coil at this mass, capped at 20000; coils do not
            // add together.
            hasWarpDrive = warpCoils.Count > 0;
            if (hasWarpDrive)
            {
                float spd = 0;
                foreach (WarpCoil wc in warpCoils)
                    spd = Math.Max(spd, wc.getWarpSpeed((uint)mass));
                warpDriveSpeed = spd;
            }
            else
                warpDriveSpeed = 0;
            warpDriveSpeed = Math.Min(20000f, warpDriveSpeed);
            StatsUpdatedEvent?.Invoke(StatsType.Engines);
        }

        public void recalculateStats_Cargo()
        {
            cargoSpaceSlots = 0;
            foreach (CargoBay bay in cargoBays)
                cargoSpaceSlots += bay.storage.slotCount;
            StatsUpdatedEvent?.Invoke(StatsType.Cargo);
        }

        /// <summary>
        /// Scanners are grouped by sizeCategory. For a group of n, the radius of the last scanner
        /// seen is scaled by log2(n + 1) and added once per scanner, so three of radius 1000 give 2
        /// * 1000 * 3 = 6000. Any scanner range earns a 30000 bonus and every ship a 10000 base:
        /// that example yields 46000, and no scanners yields 10000.
        /// </summary>
        public void recalculateStats_Sensors()
        {
            sensorRange = 0;
            List<int> sizeCat = new List<int>();
            foreach (Scanner s in scanners)
                if (!sizeCat.Contains(s.sizeCategory))
                    sizeCat.Add(s.sizeCategory);
            int[] sizes = sizeCat.ToArray();
            double range = 0.0;
            for (int i = 0; i < sizes.Length; i++)
            {
                int count = 0;
                double thisRange = 0;
                foreach (Scanner s in scanners)
                    if (s.sizeCategory == sizes[i])
                    {
                        count++;
                        thisRange = s.radius;
                    }
                thisRange = (Math.Log(count + 1, 2) * thisRange);
                foreach (Scanner s in scanners)
                    if (s.sizeCategory == sizes[i])
                        range += thisRange;
            }
            if (range > 0)
                range += 30000;
            sensorRange = (float)(range + 10000);

            visualRange = 0;
            // Visual range is the longest view range among the consoles, not a sum.
            foreach (ConsoleAccess c in consoles)
                    visualRange = Math.Max(visualRange, (float)c.viewRange);
            StatsUpdatedEvent?.Invoke(StatsType.Scanners);
        }

        /// <summary>
        /// inspectAndGenerateStats holds the module in its own parameter, so it clearing
        /// InspectedModule does not lose the module being rebuilt.
        /// </summary>
        public void recalculateStats_SelectedModule()
        {
            if (InspectedModule != null)
                inspectAndGenerateStats(InspectedModule);
        }

        /// <summary>
        /// Adds through the Integrity setter, so it raises a Basic update; calling it twice adds
        /// the bonus twice.
        /// </summary>
        internal void addTalentedIntegrity()
        {
            if (PLAYER.talents != null && PLAYER.talents.unibody)
                Integrity += PLAYER.talents.integrityAdded;
        }

        public void deinspectModule()
        {
            dataValidityMap[SELECTED_MODULE_KEY] = false;
            resetSelectedModule();
        }

        /// <summary>
        /// The validity flag turns true only when the cast produced a Reactor; otherwise it stays
        /// false from deinspectModule.
        /// </summary>
        private void selectReactor(Reactor r)
        {
            if (r != null)
            {
                reactorStats = new ReactorStats(r, powerManager);
                dataValidityMap[SELECTED_MODULE_KEY] = true;
            }
        }

        private void selectConsole(ConsoleAccess con)
        {
            if (con != null)
            {
                consoleStats = new ConsoleStats(con, designScreen);
                dataValidityMap[SELECTED_MODULE_KEY] = true;
            }
        }

        /// <summary>
        /// First clears the current inspection, which fires an InspectedModule update. Reactors and
        /// consoles become inspected, get a snapshot and fire a second update, then return true.
        /// Null or any other module type returns false and leaves nothing inspected.
        /// </summary>
        public bool inspectAndGenerateStats(Module selectedMod)
        {
            if (selectedMod == null) { return false; }

            deinspectModule();

            if (selectedMod.type == ModuleType.reactor)
            {
                InspectedModule = selectedMod;
                selectReactor(selectedMod as Reactor);
                StatsUpdatedEvent?.Invoke(StatsType.InspectedModule);
                return true;
            }
            else if (selectedMod.type == ModuleType.Console_Access)
            {
                InspectedModule = selectedMod;
                selectConsole(selectedMod as ConsoleAccess);
                StatsUpdatedEvent?.Invoke(StatsType.InspectedModule);
                return true;
            }
            return false;
        }
    }

}
