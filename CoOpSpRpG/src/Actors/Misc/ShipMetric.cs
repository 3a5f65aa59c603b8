using System;
using System.Collections.Generic;
using System.Linq;
using QuikGraph;
using QuikGraph.Algorithms.ConnectedComponents;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CoOpSpRpG.Actors.Misc;
using CoOpSpRpG.Actors;

namespace CoOpSpRpG.Actors.Misc
{
    /// <summary>
    /// A record of one beam hit. It stores only the ids of the two ships, not references to them.
    /// </summary>
    public struct BeamHitRecord
    {
        public byte direction;
        public byte emitterIndex;
        public int startIndex;
        public int hitIndex;
        public ulong instigatorID;
        public ulong hitID;

        public BeamHitRecord(byte direction, byte emitterIndex, int startIndex, int hitIndex, Ship origin, Ship hit, BeamParticleRev3 particle)
        {
            // Assigning a fresh default value first zeroes every field before the individual
            // assignments.
            this = new BeamHitRecord();
            this.direction = direction;
            this.emitterIndex = emitterIndex;
            this.startIndex = startIndex;
            this.hitIndex = hitIndex;
            this.instigatorID = origin.id;
            this.hitID = hit.id;
        }
    }

    /// <summary>
    /// Class used for metrics, so that the Ai knows something about the ship it is currently charging after or fighting when the ship is not currently visible to them.
    /// </summary>
    public class ShipMetric
    {
        #region public Fields

        /// <summary>
        /// How many pixels the ship has.
        /// </summary>
        public uint MaxMass;

        /// <summary>
        /// How many times can the ship shield pixels bear a hit.
        /// Assumes all shield pixels accept the same number of hits before becoming regular ship pixels.
        /// </summary>
        public uint MaxShields;

        /// <summary>
        /// how fast can the ship go under normal non-boost circumstances
        /// </summary>
        public float MaxTopSpeed = 0;

        /// <summary>
        /// the fastest I have observed the ship going without using warps
        /// </summary>
        public float MaxReachedSpeed = 0;

        /// <summary>
        /// the fastest I have observed the ship going while using warps 
        /// </summary>
        public float MaxWarpSpeed = 0;

        /// <summary>
        /// how quickly can the ship move sideways
        /// </summary>
        public float MaxStrafingAccel;

        /// <summary>
        /// how quickly can the ship turn
        /// </summary>
        public float MaxTurningAccel;

        /// <summary>
        /// The maximum number of missile launchers the ship can have
        /// </summary>
        public int MaxMissileLauncherCount = 0;
        
        /// <summary>
        /// The current number of missile factories the ship has.
        /// </summary>
        public int CurrentMissileFactoryCount = 0;
        
        /// <summary>
        /// The maximum number of missile factories the ship can have.
        /// </summary>
        public int MaxMissileFactoryCount = 0;

        /// <summary>
        /// Does the ship have any beams at all?
        /// </summary>
        public bool hasBeams = false;

        /// <summary>
        /// what is the longest range beam I have observed this ship using, 0 if not applicable
        /// </summary>
        public float MaxBeamRange = 0;

        /// <summary>
        /// A pointer to the most powerful beam console on the ship.
        /// </summary>
        public Console CurrentStrongestBeamConsole = null;

        /// <summary>
        /// the index of the emitter on the strongest console that is the most potent, -1 if none is found
        /// </summary>
        public int CurrentStrongestBeamArc = -1;

        /// <summary>
        /// What kind of Turrets does the ship have?, null if none, auto allocated in memory to 8 (eight maximum turrets per console) when I see the ship using turrets.
        /// </summary>
        public TurretMetric[] turrets = null;

        /// <summary>
        /// What is the longest potential range turret I have seen this ship using, 0 if none.
        /// </summary>
        public float MaxGunRange = 0;

        /// <summary>
        /// Keyed by console instance. A console that is replaced by a new object gets a new entry,
        /// and the old entry stays.
        /// </summary>
        public Dictionary<Console, ShipConsoleMetric> ConsoleMetrics = new Dictionary<Console, ShipConsoleMetric>();
        #endregion

        #region internal Fields

        /// <summary>
        /// Ticker used for updating the metrics in stages, so that sym doesn't freeze.
        /// </summary>
        internal int updateShipTicker = 0;
        /// <summary>
        /// This ticker is shared by every console of the ship and advances once per UpdateConsole
        /// call. With several consoles, stages rotate per call rather than per console.
        /// </summary>
        internal int updateConsoleTicker = 0;
        #endregion

        #region private Fields
        /// <summary>
        /// Whether the next update should refresh every stage at once.
        /// </summary>
        internal bool doFullInit = true;
        #endregion

        #region Constructors

        /// <summary>
        /// Construct a new metric for a ship.
        /// </summary>
        public ShipMetric()
        {

        }

        #endregion

        #region Updating
        /// <summary>
        /// Update speed stats of the ship, take the maximum of the current record and what the ship is currently exceeding or using
        /// </summary>
        /// <param name="metric"></param>
        /// <param name="s"></param>
        public static void UpdateMovement(ShipMetric metric, Ship s)
        {
            // Every recorded value only ever grows. Slowing down or losing speed never lowers an
            // entry.
            if (s == null)
                return;

            if (metric == null)
                return;

            float currentSpeed = s.velocity.Length();

            // Only boostStage 0 counts as normal speed and only stages above 1 count as warp.
            // Speeds at stage 1 are recorded in neither.
            if (currentSpeed > metric.MaxReachedSpeed && s.boostStage == 0)
                metric.MaxReachedSpeed = currentSpeed;

            if (currentSpeed > metric.MaxWarpSpeed && s.boostStage > 1)
                metric.MaxWarpSpeed = currentSpeed;

            if (s.topSpeed > metric.MaxTopSpeed)
                metric.MaxTopSpeed = s.topSpeed;

            if (s.straffAccel > metric.MaxStrafingAccel)
                metric.MaxStrafingAccel = s.straffAccel;

            if (s.turnRate > metric.MaxTurningAccel)
                metric.MaxTurningAccel = s.turnRate;
        }

        /// <summary>
        /// Update the ship metrics, each stage is only applied once every six passes, and each stage is shifted from another, so that the overhead for sym is kept under control.
        /// </summary>
        /// <param name="metric"></param>
        /// <param name="s"></param>
        public static void UpdateShip(ShipMetric metric, Ship s)
        {
            if (s == null)
                return;

            if (metric == null)
                return;

            //If consoles have not been updated, update them!
            if (metric.doFullInit && s.consoles != null)
            {
                // The first full pass refreshes every console once. Each of those calls also
                // advances updateConsoleTicker.
                foreach (var c in s.consoles.Values)
                    UpdateConsole(metric, s, c);
            }


            // This is a six-way rotation, and only remainders 0 to 2 do any work. For example,
            // ticker 7 gives 7 % 6 = 1, so only turrets refresh on that call.
            if (metric.updateShipTicker % 6 == 0 || metric.doFullInit)
            {
                //Missile Launchers and factories.
                metric.MaxMissileLauncherCount = 0;
                if (s.launchers != null)
                {
                    for (int i = 0; i < s.launchers.Length; i++)
                    {
                        if (s.launchers[i] != null)
                            metric.MaxMissileLauncherCount++;
                    }
                }
                metric.MaxMissileFactoryCount = 0;
                metric.CurrentMissileFactoryCount = 0;
                if (s.cosm != null)
                {
                    for (int i = 0; i < s.cosm.factories.Count; i++)
                    {
                        metric.MaxMissileFactoryCount++;
                        if (s.cosm.factories[i].functioning)
                            metric.CurrentMissileFactoryCount++;
                    }
                }
            }

            if (metric.updateShipTicker % 6 == 1 || metric.doFullInit)
            {
                if (s.turrets != null)
                {
                    if (s.turrets.Length > 0)
                    {
                        // The array is allocated once with 8 entries and then reused. It is never
                        // set back to null if the turrets go away.
                        if (metric.turrets == null)
                            metric.turrets = new TurretMetric[8];

                        metric.MaxGunRange = 0;
                        for (int i = 0; i < 8; i++)
                        {
                            // Indexing an array of structs gives the element itself, so UpdateFrom
                            // changes the stored TurretMetric rather than a copy.
                            metric.turrets[i].UpdateFrom(s.turrets, i);
                            if (metric.turrets[i].MaximumRange > metric.MaxGunRange)
                                metric.MaxGunRange = metric.turrets[i].MaximumRange;
                        }
                    }
                }
            }

            if (metric.updateShipTicker % 6 == 2 || metric.doFullInit)
            {
                // Beam data is only gathered for ships with exactly 8 emitters. Other ships keep
                // their previous beam values.
                if (s.emitters != null && s.emitters.Length == 8)
                {
                    metric.hasBeams = true;
                    metric.MaxBeamRange = 0;
                    metric.CurrentStrongestBeamArc = 3;
                    Console currentConsole = null;
                    // The scan keeps a candidate console and replaces it when another console's
                    // beam at its tracked arc compares stronger. A candidate without beams is
                    // reset to null, so the next console becomes the candidate.
                    foreach (var key in metric.ConsoleMetrics.Keys)
                    {
                        if (currentConsole == null)
                            currentConsole = key;

                        var currentMetric = metric.ConsoleMetrics[currentConsole];
                        if (currentMetric.beams == null)
                        {
                            currentConsole = null;
                            continue;
                        }

                        var possibleMetric = metric.ConsoleMetrics[key];
                        if(possibleMetric.beams != null)
                        { 
                            if( BeamMetric.Compare(possibleMetric, currentMetric, ref possibleMetric.beams[possibleMetric.CurrentStrongestBeamArc], ref currentMetric.beams[metric.CurrentStrongestBeamArc]) == 1)
                            {
                                currentConsole = key;
                                metric.CurrentStrongestBeamArc = possibleMetric.CurrentStrongestBeamArc;
                            }
                            if ( possibleMetric.BeamRange > metric.MaxBeamRange)
                                metric.MaxBeamRange = possibleMetric.BeamRange;
                        }
                    }

                    // If no console with beams was found, the ship is marked as having none.
                    if (currentConsole == null)
                        metric.hasBeams = false;
                    
                    metric.CurrentStrongestBeamConsole = currentConsole;
                }
            }
            // Clearing doFullInit after the first call makes all later calls follow the staggered
            // rotation.
            metric.updateShipTicker++;
            metric.doFullInit = false;
        }

        /// <summary>
        /// Update the max mass and max shields of the ship
        /// </summary>
        /// <param name="metric"></param>
        /// <param name="s"></param>
        public static void UpdateHP(ShipMetric metric, Ship s)
        {
            if (s == null)
                return;

            if (metric == null)
                return;

            // This runs only once per metric. Because the mass starts at 1, MaxMass is nonzero
            // after the first run, even for a ship with no pixels.
            if (metric.MaxMass != 0) //Once the hp is set, it does not need to go through this again.
                return;

            // For example, 300 solid bottom pixels and 200 top pixels give 501, never 0.
            uint massTotal = 1; //so that empty ships will not be considered helpless

            uint shieldHPTotal = 0;
            for (int i = 0; i < s.botD.Length; i++)
            {
                // Transparent white and transparent black pixels are skipped before the shield
                // test, so they can never count as shield.
                if (!(s.botD[i].R == 255 && s.botD[i].G == 255 && s.botD[i].B == 255 && s.botD[i].A == 0))
                    if (!(s.botD[i].R == 0 && s.botD[i].G == 0 && s.botD[i].B == 0 && s.botD[i].A == 0))
                    {
                        if (TILEBAG.isShieldTileColor(ref s.botD[i]))
                            shieldHPTotal++;
                        else if (s.botD[i].A > 0)
                            massTotal++;
                    }

                // The top layer adds only to mass. It is read at the same index as botD, so topD
                // must be at least as long as botD.
                if (!(s.topD[i].R == 255 && s.topD[i].G == 255 && s.topD[i].B == 255 && s.topD[i].A == 0))
                    if (!(s.topD[i].R == 0 && s.topD[i].G == 0 && s.topD[i].B == 0 && s.topD[i].A == 0))
                        if (s.topD[i].A > 0)
                            massTotal++;
            }

            metric.MaxMass = massTotal;
            metric.MaxShields = shieldHPTotal;
        }

        /// <summary>
        /// Update the ship's info on a per console basis.
        /// </summary>
        /// <param name="metric">Metric of the target</param>
        /// <param name="s">Target</param>
        /// <param name="c">Console to update</param>
        public static void UpdateConsole(ShipMetric metric, Ship s, Console c)
        {
            if (s == null || metric == null || c == null)
                return;

            // The console metric is created the first time a console is seen. Its beam and turret
            // arrays are readonly and are sized only in that constructor.
            if ( !metric.ConsoleMetrics.ContainsKey(c) )
                metric.ConsoleMetrics[c] = new ShipConsoleMetric(s, c);

            var consoleMetric = metric.ConsoleMetrics[c];

            //Launchers.
            if (consoleMetric.doFullInit || metric.updateConsoleTicker % 5 == 0)
            {
                consoleMetric.HealthyMissileLaunchers = 0;
                consoleMetric.ReadyMissileLaunchers = 0;
                consoleMetric.MaxMissileLaunchers = 0;
                if (c.launchers != null)
                {
                    for (int j = 0; j < c.launchers.Length; j++)
                    {
                        if (c.launchers[j] != null)
                        {
                            consoleMetric.MaxMissileLaunchers++;
                            // Only healthy launchers can count as ready.
                            if (c.launchers[j].healthy)
                            {
                                consoleMetric.HealthyMissileLaunchers++;
                                if (c.launchers[j].ready)
                                    consoleMetric.ReadyMissileLaunchers++;
                            }
                        }
                    }
                }
            }

            //Turrets
            if (consoleMetric.doFullInit || metric.updateConsoleTicker % 5 == 1)
                consoleMetric.UpdateTurrets(s, c);
            
            //Beams
            if (consoleMetric.doFullInit || metric.updateConsoleTicker % 5 == 2)
                consoleMetric.UpdateBeams(s, c);

            //Systems! These things contain defensive stat variables to determine how the bot should defend against the target.
            if (consoleMetric.doFullInit || metric.updateConsoleTicker % 5 == 3)
            {
                if (c.systems != null)
                {
                    for (int i = 0; i < c.systems.Length; i++)
                    {
                        var system = c.systems[i];
                        if (system == null)
                            continue;

                        // Status is stored by system slot index, and each refresh overwrites that
                        // slot. Entries for slots that later become empty are never removed.
                        switch (system.typeFlag)
                        {
                            case SpellTypeFlag.shield_booster: consoleMetric.shieldBoosters[i] = system.statusOut(); break;
                            case SpellTypeFlag.dodge: consoleMetric.dodgeAuras[i] = system.statusOut(); break;
                            case SpellTypeFlag.teleport: consoleMetric.blinks[i] = system.statusOut(); break;
                            case SpellTypeFlag.sinidal_cascade: consoleMetric.sinidals[i] = system.statusOut(); break;
                            case SpellTypeFlag.attack_drone: consoleMetric.droneBays[i] = system.statusOut(); break;
                            case SpellTypeFlag.repair_drone: consoleMetric.droneBays[i] = system.statusOut(); break;
                            case SpellTypeFlag.hadron: consoleMetric.hadronTeleports[i] = system.statusOut(); break;
                            case SpellTypeFlag.inhibitor_pulse: consoleMetric.inhibitorPulses[i] = system.statusOut(); break;
                            case SpellTypeFlag.torpedoes: consoleMetric.torpedoes[i] = system.statusOut(); break;
                            default: break;
                        }
                    }
                }
            }

            metric.updateConsoleTicker++;
            consoleMetric.doFullInit = false;
        }

        /// <summary>
        /// Find the index of the strongest turret arc on the ship, 0-7
        /// </summary>
        /// <returns>index will be 0-7</returns>
        public int FindStrongestTurretArc()
        {
            // This always returns 3, the arc used as the default front arc throughout these
            // metrics.
            return 3;
        }
        #endregion
    }

    /// <summary>
    /// Per-console estimates of beams, turrets, launchers and special systems, refreshed in stages
    /// by ShipMetric.UpdateConsole.
    /// </summary>
    public class ShipConsoleMetric
    {
        #region public Fields
        /// <summary>
        /// The arrays are only set in the constructor. If a console had no turrets or beams then,
        /// they stay null and the update methods return early.
        /// </summary>
        public readonly TurretMetric[] turrets = null;
        public readonly BeamMetric[] beams = null;
        public float BeamChargeTime = 1000f;
        public float BeamCost = 0;
        public float BeamRange = 0;
        public int StrongestBeamArc = 3;
        public int CurrentStrongestBeamArc = 3;
        #endregion

        #region public Fields
        public int HealthyMissileLaunchers = 0;
        public int ReadyMissileLaunchers = 0;
        public int MaxMissileLaunchers = 0;
        #endregion

        #region public Fields
        /// <summary>
        /// Defensive spell type, not covered as yet.
        /// </summary>
        public readonly Dictionary<int, float> shieldBoosters = new Dictionary<int, float>(5);

        /// <summary>
        /// Defensive spell type, not covered as yet. pixels sometimes completely miss beams.
        /// </summary>
        public readonly Dictionary<int, float> dodgeAuras = new Dictionary<int, float>(5);

        /// <summary>
        /// Defensive spell type, not covered as yet, teleport around target without regards for console... usually allies
        /// </summary>
        public readonly Dictionary<int, float> blinks = new Dictionary<int, float>(5);

        /// <summary>
        /// Defensive spell type, not covered as yet, bot must retreat from targets outside this spell range.
        /// </summary>
        public readonly Dictionary<int, float> sinidals = new Dictionary<int, float>(5);

        /// <summary>
        /// Offensive spell type, not covered as yet, bot can only contend with direct combat if there are more allied drones than drones on target.
        /// </summary>
        public readonly Dictionary<int, float> droneBays = new Dictionary<int, float>(5);

        /// <summary>
        /// Offensive spell type, the bot must be teleporting away from his console casting this to avoid a beam soup. need to attack with range in mind.
        /// </summary>
        public readonly Dictionary<int, float> hadronTeleports = new Dictionary<int, float>(5);

        /// <summary>
        /// Backup weapon system, bot works this in between missiles and turrets and itself the drones extremely range dependent.
        /// </summary>
        public readonly Dictionary<int, float> inhibitorPulses = new Dictionary<int, float>(5);

        /// <summary>
        /// Alternate weapon system, bot works this in between missiles and turrets and itself the drones extremely range dependent.
        /// </summary>
        public readonly Dictionary<int, float> torpedoes = new Dictionary<int, float>(5);

        /// <summary>
        /// Strategic spell type, not covered.
        /// </summary>
        public readonly Dictionary<int, float> heatVents = new Dictionary<int, float>(5);

        /// <summary>
        /// Defensive spell type, not covered.
        /// </summary>
        public readonly Dictionary<int, float> distantAoEs = new Dictionary<int, float>(5);
        #endregion

        #region internal Fields

        /// <summary>
        /// Ticker used for updating the metrics in stages, so that sym doesn't freeze.
        /// </summary>
        internal int updateTicker = 0;

        /// <summary>
        /// Whether the next update should refresh every stage at once.
        /// </summary>
        internal bool doFullInit = true;
        #endregion

        #region constructors
        /// <summary>
        /// Construct a new metric based on a console
        /// </summary>
        /// <param name="s"></param>
        /// <param name="c"></param>
        public ShipConsoleMetric(Ship s, Console c)
        {
            if (s == null || c == null)
                return;
            
            if (s.emitters != null && s.emitters.Length == 8 && c.fireModes != null && c.fireModes.Count>0 )
            {
                beams = new BeamMetric[8];
                BeamChargeTime = BeamParticleRev3.GetChargeTimeEstimate(c.fireModes);
                BeamCost = BeamParticleRev3.GetBeamCostEstimate(c.fireModes);
                BeamRange = BeamParticleRev3.estimateRange(c.fireModes);
                StrongestBeamArc = 3;
                CurrentStrongestBeamArc = 3;
                for (int i = 0; i < 8; i++)
                {
                    beams[i].CurrentCapacity = c.getBeamCapacity(i, false);
                    beams[i].MaxCapacity = c.getBeamCapacity(i, true);
                    beams[i].MaxRange = BeamRange;

                    float capacity = beams[i].CurrentCapacity;
                    // A cost of zero or less with a positive range is treated as an effectively
                    // unlimited firing time of 1000. Otherwise the firing time is the capacity
                    // left after one charge, divided by the cost. For example, capacity 500, cost
                    // 10 and charge time 20 give (500 - 200) / 10 = 30.
                    if (BeamCost <= 0 && BeamRange > 0)
                        beams[i].CurrentFiringTime = 1000f;
                    else if (capacity < BeamCost * BeamChargeTime)
                        beams[i].CurrentFiringTime = 0;
                    else
                        beams[i].CurrentFiringTime = (capacity - BeamCost * BeamChargeTime) / BeamCost;

                    // Both tracked arcs start at 3 and are compared against each arc in turn, so
                    // ties settle toward arc 3.
                    StrongestBeamArc = PickStrongerBeamArc(StrongestBeamArc, i);
                    CurrentStrongestBeamArc = PickStrongerBeamArc(CurrentStrongestBeamArc, i);
                }
            }

            if (c.turrets != null && c.turrets.Length > 0 )
            {
                turrets = new TurretMetric[8];
                for (int i = 0; i < 8; i++)
                    turrets[i] = TurretMetric.FromTurrets(c.turrets, i);
            }
        }
        #endregion

        #region updates
        /// <summary>
        /// The refresh only runs for a console that had turrets when its metric was built. The
        /// array size stays at 8.
        /// </summary>
        public void UpdateTurrets(Ship s, Console c)
        {
            if (s == null || c == null)
                return;

            if (turrets == null || turrets.Length != 8)
                return;

            if (c.turrets == null || c.turrets.Length == 0)
                return;

            for (int i = 0; i < 8; i++)
                turrets[i].UpdateFrom(c.turrets, i);
        }

        /// <summary>
        /// Max capacity and max range keep their constructor values, and only current capacity and
        /// firing time are refreshed.
        /// </summary>
        public void UpdateBeams(Ship s, Console c)
        {
            if (s == null || c == null)
                return;

            if (beams == null || beams.Length != 8)
                return;

            if (s.emitters != null && s.emitters.Length == 8 && c.fireModes != null && c.fireModes.Count > 0)
            {
                BeamChargeTime = BeamParticleRev3.GetChargeTimeEstimate(c.fireModes);
                BeamCost = BeamParticleRev3.GetBeamCostEstimate(c.fireModes);
                BeamRange = BeamParticleRev3.estimateRange(c.fireModes);
                
                for (int i = 0; i < 8; i++)
                {
                    beams[i].CurrentCapacity = c.getBeamCapacity(i, false);
                    float capacity = beams[i].CurrentCapacity;

                    if (BeamCost <= 0 && BeamRange > 0)
                        beams[i].CurrentFiringTime = 1000f;
                    else if (capacity < BeamCost * BeamChargeTime)
                        beams[i].CurrentFiringTime = 0;
                    else
                        beams[i].CurrentFiringTime = (capacity - BeamCost * BeamChargeTime) / BeamCost;
                }

                //Find the best arc
                CurrentStrongestBeamArc = 3;
                for (int i = 8; i >= 0 ;i--)
                { 
                    CurrentStrongestBeamArc = PickStrongerBeamArc(CurrentStrongestBeamArc, i);
                }
            }
        }
        #endregion

        /// <summary>
        /// Compare two beams, pick which one thinks is the most powerful.
        /// </summary>
        /// <param name="arcIndex1">First Arc</param>
        /// <param name="arcIndex2">Second Arc</param>
        /// <returns></returns>
        private int PickStrongerBeamArc(int arcIndex1, int arcIndex2)
        {
            // Returns -1 only when neither index is a valid arc. A single valid index wins by
            // default.
            if (beams == null || beams.Length != 8)
                return -1;

            bool valid1 = arcIndex1 >= 0 && arcIndex1 < 8;
            bool valid2 = arcIndex2 >= 0 && arcIndex2 < 8;

            if ( !valid1 )
            {
                if ( valid2 )
                    return arcIndex2;

                return -1;
            }
            else if (!valid2)
            {
                if (valid1)
                    return arcIndex1;

                return -1;
            }

            if (arcIndex1 == arcIndex2)
                return arcIndex1;

            var metric1 =  beams[arcIndex1];
            var metric2 = beams[arcIndex2];

            // Compare returning 1 means the first beam is stronger and -1 means the second is.
            // Anything else is treated as a tie.
            int result = BeamMetric.Compare(this, this, ref metric1, ref metric2);

            if (result==1)
                return arcIndex1;
            else if (result==-1)
                return arcIndex2;

            //If its a tie default to the front arc
            int index1distance = Math.Abs(3-arcIndex1);
            int index2distance = Math.Abs(3-arcIndex2);
            if ( index2distance >= index1distance)
                return arcIndex1;

            return arcIndex2;
        }
    }
}
