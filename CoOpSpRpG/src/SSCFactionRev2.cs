/*
 * Runs one AI faction of the game world. It builds stations and fixed defences from map markers,
 * spawns and outfits patrolling fleets from weighted tables of ship type ids, and keeps them
 * roaming between point lists loaded from data files. Every spawned ship is tracked by id in role
 * lists. Each update walks those lists to retarget ships that have arrived, and refills any group
 * below its count preference once spawnTime (120) of elapsed time has built up. Phase changes swap
 * the type tables and launch extra waves, and enrage and calm toggle the sentinel threat across
 * the fleet. Lost ships are pruned from the lists through onLostShip, and the lists, tables and
 * preferences are written and read back in one fixed binary order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Windows;
using System.Collections.Concurrent;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// Members such as ships, flotillas, specialFlotillas, threats, phase, initialized, world,
    /// faction, spawnShip and despawnShip are used here without being declared in this class. This
    /// class decides what to spawn and where, and keeps its own per-role id lists in step with the
    /// ships dictionary.
    /// </summary>
    public class SSCFactionRev2:FactionControllerRev2
    {
        /// <summary>
        /// Ids of the shipyard defenders spawned in init. factionUpdate sends each live one that
        /// has arrived to another yard patrol point. onLostShip does not remove ids from this list,
        /// so every lookup through it is guarded with ContainsKey.
        /// </summary>
        List<ulong> stationDefenders = new List<ulong>();
        /// <summary>
        /// Ids of ships sent by attackPlayerWithFighters and attackPiratesWithFighters. Once
        /// outside the player's grid they head back to shipyard1 and are despawned there one per
        /// update. despawnAttackers removes them all at once.
        /// </summary>
        List<ulong> playerAttackers = new List<ulong>();
        /// <summary>
        /// Ids of roaming fighters that patrol asteroidSpots. Its Count is compared with
        /// fighterCountPreference on each refill tick, so every id that onLostShip removes opens a
        /// slot for a new fighter.
        /// </summary>
        List<ulong> asteroidFighters = new List<ulong>();
        /// <summary>
        /// Ids of cruisers that patrol cruiserSpots, and from phase 2 also cruiserRaidSpots.
        /// Refills compare its Count with cruiserCountPreference, but only on ticks when no fighter
        /// is owed.
        /// </summary>
        List<ulong> homeCruisers = new List<ulong>();
        /// <summary>
        /// Tracked, saved and pruned like the other role lists. refreshThreats re-applies threats
        /// to whatever ids it holds.
        /// </summary>
        List<ulong> capitals = new List<ulong>();
        /// <summary>
        /// Ids of every escort spawned for fighters, cruisers, defenders and flotillas. Escorts are
        /// never retargeted here, because escort() binds each one to a leader id.
        /// </summary>
        List<ulong> escorts = new List<ulong>();
        /// <summary>
        /// Ids of stationary turrets from small and large turret markers and from blockades. They
        /// are saved and restored, but refreshThreats and the refill logic leave them alone.
        /// </summary>
        List<ulong> turrets = new List<ulong>();
        /// <summary>
        /// The three science lists are refilled separately in factionUpdate. Vessels are checked
        /// against scienceVesselCountPreference and capitals against scienceCapitalCountPreference.
        /// Science escorts are spawned only alongside a capital and have no refill target of their
        /// own.
        /// </summary>
        List<ulong> scienceVessels = new List<ulong>();
        List<ulong> scienceCapitals = new List<ulong>();
        List<ulong> scienceEscorts = new List<ulong>();
        public int deadRelays = 0;
        /// <summary>
        /// Ids of returning miners waiting to be despawned or sent back out. updateMiningReturn
        /// takes one id per update and may put it back at the tail.
        /// </summary>
        Queue<ulong> despawningMiners = new Queue<ulong>();

        /// <summary>
        /// Ids of relay ships from ssc_relay markers. onLostShip reports a relay's loss to EVENTS,
        /// and scanClosestRelay searches this list for the one nearest home.
        /// </summary>
        List<ulong> relayActors = new List<ulong>();
        /// <summary>
        /// These two fields are written only by scanClosestRelay. They hold the grid and in-grid
        /// position of the live relay nearest CONFIG.spHomeGrid, and they are not saved.
        /// </summary>
        public Point closestRelayGrid = new Point();
        public Vector2 closestRelaySpot = new Vector2();

        /// <summary>
        /// Every grid holding at least one ssc_blockade marker. generateGridShips checks Contains
        /// before adding, so there are no duplicates. onLostShip picks replacement spawn grids from
        /// it, and factionUpdate moves blockade patrols between its grids.
        /// </summary>
        List<Point> blockadeSectors = new List<Point>();
        /// <summary>
        /// Everything spawned for a blockade: the type-77 ship, the turrets, the special first
        /// defense and the replacement patrols. Losing any of them calls EVENTS.bustBlockade.
        /// </summary>
        List<ulong> blockadeActors = new List<ulong>();
        /// <summary>
        /// Counts the replacement patrols spawned by onLostShip. Below 20, every blockade loss
        /// spawns one. From 20 on, only one loss in three does. It is saved, so the threshold
        /// survives a reload.
        /// </summary>
        private int blockadeDefenseSpawned = 0;
        /// <summary>
        /// Replacement patrols only. They are also in blockadeActors, and factionUpdate alone moves
        /// them between blockade sectors.
        /// </summary>
        List<ulong> blockadePatrols = new List<ulong>();

        /// <summary>
        /// Set from the ssc_gate station marker in generateGridStations and saved. The gate actor's
        /// own id is not kept.
        /// </summary>
        public Vector2 systemGateSpot = new Vector2();
        public Point gateSystem;

        /// <summary>
        /// dataCenterId stays 0 until an ssc_data_center marker builds the station. After that
        /// these three fields record its id, in-grid position and grid, and all three are saved.
        /// </summary>
        public ulong dataCenterId = 0;
        public Vector2 dataSpot = new Vector2();
        public Point dataSystem;

        /// <summary>
        /// The boss spot and system fields are only recorded from ssc_missileboss and ssc_droneboss
        /// markers and saved. This class spawns nothing at them.
        /// </summary>
        public Vector2 missileBossSpot = new Vector2();
        public Point missileBossSystem;

        public Vector2 droneBossSpot = new Vector2();
        public Point droneBossSystem;

        /// <summary>
        /// shipyardID, shipyard1 and shipyard1pos are the home yard that defenders patrol around
        /// and attackers return to. Both the shipyard marker and every filler marker overwrite
        /// them.
        /// </summary>
        public ulong shipyardID = 0;
        public Point shipyard1 = new Point();
        public Vector2 shipyard1pos = new Vector2();
        /// <summary>
        /// In-grid patrol points collected from ssc_shipyard_patrol markers. Defenders spawn on
        /// these points in init and keep choosing among them in factionUpdate, so the list must be
        /// non-empty whenever a defender is live.
        /// </summary>
        List<Vector2> yard1Patrols = new List<Vector2>();

        /// <summary>
        /// Pools of ship type ids handed to spawnShip. Every pick is uniform over entries, so
        /// adding an id twice doubles its weight. init appends the phase-one entries, the phase
        /// methods rebuild or trim them, and the save stores them verbatim.
        /// </summary>
        List<int> orangeZoneShips = new List<int>();//asteroid
        List<int> homeMediumShips = new List<int>();//cruiser
        List<int> bigShips = new List<int>();//capital
        List<int> scienceShips = new List<int>();//sci
        List<int> scienceCapitalShips = new List<int>();//sci
        List<int> scienceEscortShips = new List<int>();//sci

        /// <summary>
        /// Grid point lists loaded by makePaths. asteroidSpots and cruiserSpots drive most spawns
        /// and patrols. cruiserRaidSpots is used only from phase 2. spawnSpots feeds roaming
        /// flotillas, and scienceDivisionSpots feeds the science ships.
        /// </summary>
        List<Point> asteroidSpots = new List<Point>();
        List<Point> cruiserSpots = new List<Point>();
        List<Point> cruiserRaidSpots = new List<Point>();
        List<Point> spawnSpots = new List<Point>();
        List<Point> scienceDivisionSpots = new List<Point>();

        /// <summary>
        /// Refill targets. factionUpdate spawns one more ship of a group whenever that group's list
        /// is shorter than its preference. init, init2 and init3 raise the matching preference by
        /// one for each ship they spawn, so losses are refilled toward the total those waves
        /// created.
        /// </summary>
        int fighterCountPreference = 0;
        int cruiserCountPreference = 0;
        int capitalCountPreference = 0;
        int scienceVesselCountPreference = 0;
        int scienceCapitalCountPreference = 0;
        int largeCruiserCountPreference = 0;

        /// <summary>
        /// Values passed as the last argument of spawnShip for cruiser refills. All of them are 1,
        /// the same value most other spawns pass.
        /// </summary>
        const float cruiser1CapChance = 1f;
        const float cruiser2CapChance = 1f;
        const float fighterCapChance = 1f;
        const float scienceVesselCapChance = 1f;

        /// <summary>
        /// Builds up elapsed time in factionUpdate and returns to 0 once it passes spawnTime. It is
        /// not saved, so after a reload the wait for the first refill starts over.
        /// </summary>
        float spawnTimer = 0;
        const float spawnTime = 120;//controls how fast the dreaded stack comes after the player appears dead

        public List<ulong> orangeZoneActors = new List<ulong>();

        /// <summary>
        /// Constructor for a new faction with no save data. The base constructor runs first. The
        /// threat list then gets three rival factions without sentinel, which phase1Enrage adds
        /// later, and makePaths loads the zone point lists that init and every spawn method index
        /// into.
        /// </summary>
        public SSCFactionRev2(WorldRev3 w, ulong f)
            : base(w, f)
        {
            threats = new ulong[] { (ulong)FactionAIType.selene_aleph, (ulong)FactionAIType.gojira_faction, (ulong)FactionAIType.nex_sequor };
            makePaths();
        }

        /// <summary>
        /// makePaths runs before the save body is read, so the zone point lists exist before any
        /// fixup or cleanup needs them. An unknown save type matches no case, and every field then
        /// keeps its default.
        /// </summary>
        public SSCFactionRev2(List<Puppet> p, WorldRev3 w, BinaryReader r, ulong f)
            : base(p, w, r, f)
        {
            makePaths();
            // Only the two draft layouts are recognized here. Each one has its own reader followed
            // by fixupSaveData, and fixupSaveData acts only on the first draft.
            switch ((BinarySaveDataType)r.ReadUInt32())
            {
                case BinarySaveDataType.ssc_faction_first_draft:
                    // readData1 has no largeCruiserCountPreference field, which is why this case
                    // is the one that needs a fixup after reading.
                    readData1(r);
                    fixupSaveData(BinarySaveDataType.ssc_faction_first_draft);
                    break;
                case BinarySaveDataType.ssc_faction_second_draft:
                    // For the second draft, fixupSaveData matches no case, so the loaded tables
                    // and preferences are used as they are and refreshThreats does not run during
                    // loading.
                    readData2(r);
                    fixupSaveData(BinarySaveDataType.ssc_faction_second_draft);
                    break;
            }
        }

        /// <summary>
        /// Adds nothing to the base postLoad.
        /// </summary>
        protected override void postLoad()
        {
            base.postLoad();
        }

        /// <summary>
        /// NextDouble returns a value in [0, 1), so aggressivity falls in [0.4, 0.7) and cleverness
        /// in [0.7, 0.9). Example: draws of 0.5 and 0.5 give 0.55 and 0.8.
        /// </summary>
        public static void getDefaultAIStats(out float aggressivity, out float cleverness)
        {
            aggressivity = 0.4f + (float)RANDOM.NextDouble() * 0.3f;
            cleverness = 0.7f + (float)RANDOM.NextDouble() * 0.2f;
        }

        /// <summary>
        /// Only phase 2 and phase 8 trigger work. Other phase values are stored and nothing else
        /// changes. Repeating the current phase is a no-op, so a phase's spawn wave runs at most
        /// once per change.
        /// </summary>
        public override void changePhase(int newPhase)
        {
            if (phase != newPhase)
            {
                phase = newPhase;
                switch (phase)
                {
                    case 2:
                        // The tables must be swapped before init2 runs, because its roaming picks
                        // and the cruiser refills in factionUpdate draw from homeMediumShips.
                        setPhaseTwoShips();
                        // The preference is scaled after the ship tables change and before init2
                        // adds its own increments. The cast truncates: 10 becomes 12, and 7
                        // becomes 8 (8.4 truncated).
                        cruiserCountPreference = (int)(cruiserCountPreference * 1.2);
                        // Any exception inside init2 is swallowed. Ships spawned before the
                        // failure stay in their lists, and the phase stays changed.
                        try
                        {
                            init2();
                        }
                        catch
                        {
                        }
                        break;
                    // Jumping straight from phase 1 to 8 skips setPhaseTwoShips. The three
                    // removals then find none of their ids in the phase-one home pool, so the pool
                    // stays 39 and 52 and init3 spawns only those two types.
                    case 8:
                        setPhaseThreeShips();
                        // As with phase 2, a failure in init3 is swallowed, and the phase-three
                        // ship tables are already applied.
                        try
                        {
                            init3();
                        }
                        catch
                        {
                        }
                        break;
                }

            }
        }

        /// <summary>
        /// The lists are cleared and rebuilt, so calling this twice gives the same tables rather
        /// than duplicates. Repeated ids weight the random pick: 71 and 88 each appear twice among
        /// 13 entries, giving each 2/13 odds.
        /// </summary>
        private void setPhaseTwoShips()
        {
            // Clearing first drops the phase-one home ids 39 and 52 entirely. 33 and 34 come back
            // in the asteroid pool below, now mixed with the mid-tier types.
            orangeZoneShips.Clear();
            homeMediumShips.Clear();

            orangeZoneShips.Add(33);//fighter
            orangeZoneShips.Add(34);//fighter gun

            orangeZoneShips.Add(38);//fighter missile

            orangeZoneShips.Add(70);//missile fighter mid tier
            orangeZoneShips.Add(71);//missile fighter gun mid tier
            orangeZoneShips.Add(71);//missile fighter gun mid tier

            orangeZoneShips.Add(88);//drone fighter mid tier
            orangeZoneShips.Add(88);//drone fighter mid tier
            orangeZoneShips.Add(109);//drone fighter mid tier

            orangeZoneShips.Add(27);//drone cruiser
            orangeZoneShips.Add(94);//missile cruiser

            orangeZoneShips.Add(108);//82
            orangeZoneShips.Add(114);//83

            // The home pool ends with 10 distinct entries, so each type has 1/10 odds in init2's
            // roaming picks and in cruiser refills during phase 2.
            homeMediumShips.Add(38);//fighter missile

            homeMediumShips.Add(70);//missile fighter mid tier
            homeMediumShips.Add(71);//missile fighter gun mid tier

            homeMediumShips.Add(88);//drone fighter mid tier
            homeMediumShips.Add(110);//drone fighter mid tier
            homeMediumShips.Add(109);//drone fighter mid tier

            homeMediumShips.Add(27);//drone cruiser
            homeMediumShips.Add(94);//missile cruiser

            homeMediumShips.Add(108);//82
            homeMediumShips.Add(114);//83
        }

        /// <summary>
        /// List.Remove drops only the first matching entry. An id added twice would keep one copy,
        /// so the home pool shrinks by exactly these three entries.
        /// </summary>
        private void setPhaseThreeShips()
        {
            // Applied to the phase-two table, these removals leave 88, 110, 109, 27, 94, 108 and
            // 114, giving each 1/7 odds in init3 and in later cruiser refills.
            homeMediumShips.Remove(38);//fighter missile

            homeMediumShips.Remove(70);//missile fighter mid tier
            homeMediumShips.Remove(71);//missile fighter gun mid tier
        }

        /// <summary>
        /// This covers only the first-draft layout. It rolls largeCruiserCountPreference to 16..22
        /// (two Next(4) rolls each add 0..3), re-applies the phase-two ship tables when the saved
        /// phase is past 1, and re-asserts threats on every tracked ship.
        /// </summary>
        private void fixupSaveData(BinarySaveDataType saveDataType)
        {
            switch (saveDataType)
            {
                // The second draft already stores largeCruiserCountPreference, so only the first
                // draft gets a case in this switch.
                case BinarySaveDataType.ssc_faction_first_draft:
                    // Example: rolls of 3 and 1 give 16 + 3 + 1 = 20. The top value is 22.
                    largeCruiserCountPreference = (16 + RANDOM.Next(4)) + RANDOM.Next(4);
                    if (phase > 1)
                    {
                        // The phase-two tables are rebuilt in code, and the Clear calls in
                        // setPhaseTwoShips discard the two pools that readData1 just loaded.
                        setPhaseTwoShips();
                    }
                    // refreshThreats indexes ships directly by every id in its lists. If an id has
                    // no live ship, the lookup throws, so the lists must hold only live ids when
                    // this runs.
                    refreshThreats();
                    break;

            }
        }

        /// <summary>
        /// Sentinel is removed first and then re-added only from phase 2 on. Calling this
        /// repeatedly therefore never stacks duplicate sentinel threats, and it drops sentinel from
        /// ships that still carry it in phase 1.
        /// </summary>
        private void setThreatsToShip(NonPlayerShip s)
        {
            s.removeThreat((ulong)FactionAIType.sentinel);
            if (phase >= 2)
            {
                s.addThreat((ulong)FactionAIType.sentinel);
            }
            // The three rival factions are added on every call, whatever the phase, matching the
            // faction-wide threats array that the constructor sets.
            s.addThreat((ulong)FactionAIType.selene_aleph);
            s.addThreat((ulong)FactionAIType.gojira_faction);
            s.addThreat((ulong)FactionAIType.nex_sequor);
        }


        /// <summary>
        /// The flotilla roams within one zone list: asteroid spots or spawn spots, with even odds.
        /// Both endpoints come from the same list and may be the same point. The call returns 0 and
        /// spawns nothing when the start grid is the player's current grid.
        /// </summary>
        public override ulong spawnRoamingFlotilla(FlotillaCache cache)
        {
            // Next(2) yields only 0 or 1, so one of the two cases always sets both endpoints.
            // Whichever list is picked must be non-empty, because indexing an empty list throws.
            int type = RANDOM.Next(2);
            Point start = new Point();
            Point end = new Point();
            switch (type)
            {
                case 0:
                    start = asteroidSpots[RANDOM.Next(asteroidSpots.Count)];
                    end = asteroidSpots[RANDOM.Next(asteroidSpots.Count)];
                    break;
                case 1:
                    start = spawnSpots[RANDOM.Next(spawnSpots.Count)];
                    end = spawnSpots[RANDOM.Next(spawnSpots.Count)];
                    break;
            }

            // Only the start grid is compared with the player's grid. The end grid may still be
            // the player's grid, so a flotilla can travel there.
            if (start == PLAYER.currentSession.grid)
            {
                return 0;
            }

            // flagID stays 0 when no cached actor has id 0. Nothing is then spawned, and 0 is
            // returned.
            ulong flagID = 0;
            // The first cached actor whose id is 0 becomes the flagship. Only one flagship is
            // made, because the loop breaks after it.
            foreach (WorldActor a in cache.actors)
            {
                if (a.id == 0)
                {
                    // The flagship spawns at the start grid with an offset from
                    // squareVector(10000). It joins flotillas, which updateFlotillas retargets
                    // every time it arrives.
                    flagID = spawnShip(a, start, RANDOM.squareVector(10000), 1);
                    flotillas.Add(flagID);
                    ships[flagID].patrolToGridRandom(end);
                    break;
                }
            }
            // Escorts are spawned only when a flagship exists. Actors with id 0, and the new
            // flagship id, are skipped, so every other cached actor escorts the flagship.
            if (flagID != 0)
            {
                foreach (WorldActor a0 in cache.actors)
                {
                    if (a0.id != 0 && a0.id != flagID)
                    {
                        // Escorts use the same start grid with their own random offsets. They go
                        // into escorts rather than flotillas, so updateFlotillas never sends them
                        // anywhere.
                        ulong escortID = spawnShip(a0, start, RANDOM.squareVector(10000), 1);
                        escorts.Add(escortID);
                        ships[escortID].escort(flagID);
                    }
                }
            }
            return flagID;
        }
        /// <summary>
        /// Unlike roaming flotillas, this spawns even on the player's grid. The node list is stored
        /// by reference under the flagship id, and updateFlotillas keeps choosing destinations from
        /// it. type is rolled but not used in this method.
        /// </summary>
        public override void spawnFixedFlotilla(FlotillaCache cache, List<Point> nodes)
        {
            int type = RANDOM.Next(3);
            Point start = new Point();
            Point end = new Point();
            // nodes must hold at least one point. start and end are independent picks and may be
            // the same node.
            start = nodes[RANDOM.Next(nodes.Count)];
            end = nodes[RANDOM.Next(nodes.Count)];
            ulong flagID = 0;
            foreach (WorldActor a in cache.actors)
            {
                if (a.id == 0)
                {
                    flagID = spawnShip(a, start, RANDOM.squareVector(10000), 1);
                    // The node list is keyed by the flagship's id. updateFlotillas removes the
                    // entry once that id is gone from ships, and onLostShip removes it too.
                    specialFlotillas[flagID] = nodes;
                    ships[flagID].patrolToGridRandom(end);
                    break;
                }
            }
            if (flagID != 0)
            {
                foreach (WorldActor a0 in cache.actors)
                {
                    if (a0.id != 0 && a0.id != flagID)
                    {
                        ulong escortID = spawnShip(a0, start, RANDOM.squareVector(10000), 1);
                        escorts.Add(escortID);
                        ships[escortID].escort(flagID);
                    }
                }
            }
        }
        /// <summary>
        /// Keys are copied to a list first because dead flagships are removed from the dictionary
        /// during the loop.
        /// </summary>
        private void updateFlotillas()
        {
            foreach (ulong id in specialFlotillas.Keys.ToList())
            {
                if (!ships.ContainsKey(id))
                {
                    specialFlotillas.Remove(id);
                }
                else
                {
                    // An arrived special flotilla picks any node from its own list, so it never
                    // leaves the nodes it was spawned with.
                    if (ships[id].isAtDestination)
                    {
                        List<Point> nodes = specialFlotillas[id];
                        Point where = nodes[RANDOM.Next(nodes.Count)];
                        ships[id].patrolToGridRandom(where);
                    }
                }
            }

            // The list is copied because dead ids are removed from flotillas while iterating.
            foreach (ulong id in flotillas.ToList())
            {
                if (ships.ContainsKey(id))
                {
                    if (ships[id].isAtDestination)
                    {
                        Point current = ships[id].grid;
                        Point target = current;
                        // One arrival in five jumps to a random spot in either zone list.
                        // Otherwise the flotilla stays in the zone it is in.
                        if (RANDOM.Next(5) == 0)
                        {
                            switch (RANDOM.Next(2))
                            {
                                case 0:
                                    target = spawnSpots[RANDOM.Next(spawnSpots.Count)];
                                    break;
                                case 1:
                                    target = asteroidSpots[RANDOM.Next(asteroidSpots.Count)];
                                    break;
                            }
                        }
                        else
                        {
                            // A grid found in both lists ends with an asteroid spot, because the
                            // asteroid check runs second and overwrites the spawn-spot choice.
                            if (spawnSpots.Contains(current))
                            {
                                target = spawnSpots[RANDOM.Next(spawnSpots.Count)];
                            }
                            if (asteroidSpots.Contains(current))
                            {
                                target = asteroidSpots[RANDOM.Next(asteroidSpots.Count)];
                            }
                            // The jitter is -8 + Next(17), so each axis moves by -8..+8 grid
                            // cells. If the current grid is in neither list, the target is the
                            // current grid jittered.
                            target.X -= 8;
                            // Example: Next(17) returning 3 moves X by -8 + 3 = -5, and returning
                            // 16 moves it by +8. Y gets its own independent roll below.
                            target.X += RANDOM.Next(17);
                            target.Y -= 8;
                            target.Y += RANDOM.Next(17);
                        }
                        ships[id].patrolToGridRandom(target);
                    }
                }
                else
                {
                    flotillas.Remove(id);
                }
            }
        }

        /// <summary>
        /// Phase-two wave. It draws from homeMediumShips, so setPhaseTwoShips must run first or the
        /// pool is the phase-one one. Every spawn raises the matching count preference, which lifts
        /// the refill target in factionUpdate.
        /// </summary>
        public void init2()//phase 2 column flows in form most of the way on map spaw sesssion
        {
            // These local lists collect only this wave's new ids, so the outfitting loops below
            // configure just these ships and leave ships from earlier waves as they were.
            List<ulong> orangeFighters = new List<ulong>();
            List<ulong> cruisers = new List<ulong>();

            //SPAWN ROAMING FIGHTERS
            for (int i = 0; i < asteroidSpots.Count; i++)
            {
                // Each asteroid spot has a 1-in-6 chance of one extra ship. Over 30 spots that
                // averages 5.
                if (RANDOM.Next(6) == 1)
                {
                    int shipType = homeMediumShips[RANDOM.Next(homeMediumShips.Count)];
                    Point pos = asteroidSpots[i];
                    // The in-grid position is uniform in [-80000, 80000) on each axis. The same
                    // range is used for every zone spawn in this class.
                    ulong id = spawnShip(shipType, pos, new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)), 1);
                    // Roaming ships drawn from the home pool still join asteroidFighters, so they
                    // patrol asteroid spots and count toward the fighter refill target.
                    asteroidFighters.Add(id);
                    orangeFighters.Add(id);
                    fighterCountPreference++;
                }
            }
            //SPAWN ROAMING CRUISERS
            for (int i = 0; i < cruiserSpots.Count; i++)
            {
                // Each cruiser spot has a 1-in-4 chance here, compared with 1 in 6 in init3.
                if (RANDOM.Next(4) == 1)
                {
                    // Cruiser spots draw from the same home pool as the roaming fighters above.
                    // Only the list the ship joins differs.
                    int shipType = homeMediumShips[RANDOM.Next(homeMediumShips.Count)];
                    Point pos = cruiserSpots[i];
                    ulong id = spawnShip(shipType, pos, new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)), 1);
                    cruisers.Add(id);
                    homeCruisers.Add(id);
                    cruiserCountPreference++;
                }
            }

            //ASTEROID HAULER SCREEN
            for (int i = 0; i < 12; i++)
            {
                int type;
                // Each screen ship picks its own random asteroid spot, so several can land on the
                // same grid.
                Point spot = asteroidSpots[RANDOM.Next(asteroidSpots.Count)];

                type = 88;
                // i % 3 == 0 picks 109 for i = 0, 3, 6 and 9, so the screen is 4 of type 109 and 8
                // of type 88.
                if (i % 3 == 0)
                {
                    type = 109;
                }

                ulong id = spawnShip(type, spot, new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)), 1);
                orangeFighters.Add(id);
                asteroidFighters.Add(id);
                fighterCountPreference++;
            }

            //CRUISER PATROL SCREEN
            for (int i = 0; i < 10; i++)
            {
                int type;
                Point spot = cruiserSpots[RANDOM.Next(cruiserSpots.Count)];

                type = 88;
                // i % 2 == 0 gives 5 of type 109 and 5 of type 88 across the 10 spawns.
                if (i % 2 == 0)
                {
                    type = 109;
                }

                ulong id = spawnShip(type, spot, new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)), 1);
                cruisers.Add(id);
                homeCruisers.Add(id);
                // The 10 patrol-screen ships and the 9 cruiser raiders always spawn, so every
                // init2 adds at least 19 to cruiserCountPreference. The 12 haulers and 6 asteroid
                // raiders add at least 18 to fighterCountPreference.
                cruiserCountPreference++;
            }

            //ASTEROID RAIDER SCREEN
            for (int i = 0; i < 6; i++)
            {
                int type;
                Point spot = asteroidSpots[RANDOM.Next(asteroidSpots.Count)];

                // The pattern repeats every three: 94, then 27, then 108 (70%) or 114 (30%). Six
                // spawns give two of each slot.
                type = 94;
                if (i % 3 == 1)
                {
                    type = 27;
                }
                if (i % 3 == 2)
                {
                    if (RANDOM.chance(0.7))
                    {
                        type = 108;
                    }
                    else
                    {
                        type = 114;
                    }

                }

                ulong id = spawnShip(type, spot, new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)), 1);
                orangeFighters.Add(id);
                asteroidFighters.Add(id);
                fighterCountPreference++;
            }

            //CRUISER RAIDER SCREEN
            for (int i = 0; i < 9; i++)
            {
                int type;
                Point spot = cruiserSpots[RANDOM.Next(cruiserSpots.Count)];

                type = 94;
                if (i % 3 == 1)
                {
                    type = 27;
                }
                if (i % 3 == 2)
                {
                    if (RANDOM.chance(0.7))
                    {
                        type = 108;
                    }
                    else
                    {
                        type = 114;
                    }
                }

                ulong id = spawnShip(type, spot, new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)), 1);
                cruisers.Add(id);
                homeCruisers.Add(id);
                cruiserCountPreference++;
            }

            // Each ship is outfitted, threatened, routed and given loot only after all spawns,
            // because these lists are filled above and walked here.
            for (int i = 0; i < orangeFighters.Count; i++)
            {
                // ships is indexed without a ContainsKey check. Every id in orangeFighters came
                // from spawnShip during this call and is expected to be registered.
                NonPlayerShip ai = ships[orangeFighters[i]];
                setThreatsToShip(ai);

                // Next(20, 22) has an exclusive upper bound, so the outfit level is 20 or 21.
                ai.outfit(RANDOM.Next(20, 22));
                // Each ship's first patrol target is a random asteroid spot, unrelated to the spot
                // it spawned at.
                ai.patrolToGridRandom(asteroidSpots[RANDOM.Next(asteroidSpots.Count)]);
                // The high-value loot count is 8..12. The grey goo stack is 50..74.
                int lootTypeHiVal = 8 + RANDOM.Next(5);
                ai.addLoot(lootTypeHiVal, LootTableType.ssc_b);

                InventoryItem greyGoo = new InventoryItem(InventoryItemType.grey_goo);
                greyGoo.stackSize = (uint)(50 + RANDOM.Next(25));
                ai.addLoot(greyGoo);

                // 0..3 escorts. After the first, ai points at the newest escort, so each later
                // escort spawns where the previous one is. They still escort the original ship,
                // because the target comes from orangeFighters[i].
                int escortCount = RANDOM.Next(4);
                for (int q = 0; q < escortCount; q++)
                {
                    // 33 + Next(2) yields type 33 or 34 at even odds, the same two types as the
                    // phase-one asteroid pool.
                    int escortType = 33 + RANDOM.Next(2);
                    // Escorts get their threats set but are not outfitted in this loop, unlike the
                    // cruiser escorts below.
                    ulong newAi = spawnShip(escortType, ai.grid, ai.position, 1);
                    escorts.Add(newAi);
                    // The new escort is configured only when spawnShip registered it in ships.
                    // Otherwise ai keeps pointing at the previous ship, and the next escort spawns
                    // there.
                    if (ships.ContainsKey(newAi))
                    {
                        ai = ships[newAi];
                        setThreatsToShip(ai);
                        ai.escort(orangeFighters[i]);
                    }
                }
            }
            for (int i = 0; i < cruisers.Count; i++)
            {
                // Same steps as the fighter loop above, except that the first patrol target comes
                // from the cruiser point lists and escorts are outfitted too.
                NonPlayerShip ai = ships[cruisers[i]];
                setThreatsToShip(ai);

                ai.outfit(RANDOM.Next(20, 22));
                // phase is already past 1 whenever changePhase calls this, so cruisers split
                // evenly between patrol spots and raid spots.
                if (phase > 1)
                {
                    if (RANDOM.Next(2) == 1)
                    {
                        ai.patrolToGridRandom(cruiserSpots[RANDOM.Next(cruiserSpots.Count)]);
                    }
                    else
                    {
                        ai.patrolToGridRandom(cruiserRaidSpots[RANDOM.Next(cruiserRaidSpots.Count)]);
                    }
                }
                else
                {
                    ai.patrolToGridRandom(cruiserSpots[RANDOM.Next(cruiserSpots.Count)]);
                }
                int lootTypeHiVal = 8 + RANDOM.Next(5);
                ai.addLoot(lootTypeHiVal, LootTableType.ssc_b);

                InventoryItem greyGoo = new InventoryItem(InventoryItemType.grey_goo);
                greyGoo.stackSize = (uint)(50 + RANDOM.Next(25));
                ai.addLoot(greyGoo);

                int escortCount = RANDOM.Next(4);
                for (int q = 0; q < escortCount; q++)
                {
                    int escortType = 33 + RANDOM.Next(2);
                    ulong newAi = spawnShip(escortType, ai.grid, ai.position, 1);
                    escorts.Add(newAi);
                    if (ships.ContainsKey(newAi))
                    {
                        ai = ships[newAi];
                        ai.outfit(RANDOM.Next(20, 22));
                        setThreatsToShip(ai);
                        ai.escort(cruisers[i]);
                    }
                }
            }
            // refreshThreats also reaches ships from earlier waves. With phase now at least 2,
            // sentinel is added to every tracked ship that lacked it.
            refreshThreats();
        }

        /// <summary>
        /// Phase-eight wave. It only adds roaming ships from the home pool, which
        /// setPhaseThreeShips has just trimmed. Both per-spot chances are 1 in 6, and there are no
        /// fixed screens.
        /// </summary>
        public void init3()
        {
            // As in init2, only this wave's ids are collected, so older ships are not outfitted
            // again.
            List<ulong> orangeFighters = new List<ulong>();
            List<ulong> cruisers = new List<ulong>();

            //SPAWN ROAMING FIGHTERS

            for (int i = 0; i < asteroidSpots.Count; i++)
            {
                if (RANDOM.Next(6) == 1)
                {
                    // homeMediumShips here is the pool that setPhaseThreeShips has just trimmed,
                    // so the removed types no longer appear in this wave.
                    int shipType = homeMediumShips[RANDOM.Next(homeMediumShips.Count)];
                    Point pos = asteroidSpots[i];
                    ulong id = spawnShip(shipType, pos, new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)), 1);
                    asteroidFighters.Add(id);
                    orangeFighters.Add(id);
                    fighterCountPreference++;
                }


            }
            //SPAWN ROAMING CRUISERS


            for (int i = 0; i < cruiserSpots.Count; i++)
            {
                // With, for example, 24 cruiser spots, 1-in-6 odds average 4 new cruisers, where
                // init2's 1-in-4 would average 6.
                if (RANDOM.Next(6) == 1)
                {
                    int shipType = homeMediumShips[RANDOM.Next(homeMediumShips.Count)];
                    Point pos = cruiserSpots[i];
                    ulong id = spawnShip(shipType, pos, new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)), 1);
                    cruisers.Add(id);
                    homeCruisers.Add(id);
                    cruiserCountPreference++;
                }


            }



            // Unlike init2, outfitting comes before setting threats here. Neither order is read by
            // the other call in this method.
            for (int i = 0; i < orangeFighters.Count; i++)
            {
                NonPlayerShip ai = ships[orangeFighters[i]];
                ai.outfit(RANDOM.Next(20, 22));
                setThreatsToShip(ai);
                ai.patrolToGridRandom(asteroidSpots[RANDOM.Next(asteroidSpots.Count)]);

                int lootTypeHiVal = 8 + RANDOM.Next(5);
                ai.addLoot(lootTypeHiVal, LootTableType.ssc_b);
                InventoryItem greyGoo = new InventoryItem(InventoryItemType.grey_goo);
                greyGoo.stackSize = (uint)(50 + RANDOM.Next(25));
                ai.addLoot(greyGoo);

                int escortCount = RANDOM.Next(4);
                for (int q = 0; q < escortCount; q++)
                {
                    int escortType = 33 + RANDOM.Next(2);
                    ulong newAi = spawnShip(escortType, ai.grid, ai.position, 1);
                    escorts.Add(newAi);
                    if (ships.ContainsKey(newAi))
                    {
                        ai = ships[newAi];
                        // Unlike init2's fighter escorts, these are outfitted at 20 or 21.
                        ai.outfit(RANDOM.Next(20, 22));
                        setThreatsToShip(ai);
                        ai.escort(orangeFighters[i]);
                    }
                }
            }
            for (int i = 0; i < cruisers.Count; i++)
            {
                NonPlayerShip ai = ships[cruisers[i]];
                setThreatsToShip(ai);
                ai.outfit(RANDOM.Next(20, 22));
                // phase is 8 whenever changePhase calls this, so the even split between patrol
                // spots and raid spots always applies.
                if (phase > 1)
                {
                    if (RANDOM.Next(2) == 1)
                    {
                        ai.patrolToGridRandom(cruiserSpots[RANDOM.Next(cruiserSpots.Count)]);
                    }
                    else
                    {
                        ai.patrolToGridRandom(cruiserRaidSpots[RANDOM.Next(cruiserRaidSpots.Count)]);
                    }
                }
                else
                {
                    ai.patrolToGridRandom(cruiserSpots[RANDOM.Next(cruiserSpots.Count)]);
                }

                int lootTypeHiVal = 8 + RANDOM.Next(5);
                ai.addLoot(lootTypeHiVal, LootTableType.ssc_b);

                InventoryItem greyGoo = new InventoryItem(InventoryItemType.grey_goo);
                greyGoo.stackSize = (uint)(50 + RANDOM.Next(25));
                ai.addLoot(greyGoo);

                int escortCount = RANDOM.Next(4);
                for (int q = 0; q < escortCount; q++)
                {
                    int escortType = 33 + RANDOM.Next(2);
                    ulong newAi = spawnShip(escortType, ai.grid, ai.position, 1);
                    escorts.Add(newAi);
                    if (ships.ContainsKey(newAi))
                    {
                        ai = ships[newAi];
                        ai.outfit(RANDOM.Next(20, 22));
                        setThreatsToShip(ai);
                        ai.escort(cruisers[i]);
                    }
                }
            }
            // As in init2, this touches every tracked ship, so it needs all the tracked lists to
            // hold only live ids.
            refreshThreats();
        }

        /// <summary>
        /// Every id in these lists is looked up without a ContainsKey check, so each list must hold
        /// only live ships. postLoadCleanUp and onLostShip keep them pruned. Turrets, relays,
        /// blockade actors and attackers are not touched here.
        /// </summary>
        private void refreshThreats()
        {
            for (int i = 0; i < asteroidFighters.Count; i++)
            {
                NonPlayerShip ai = ships[asteroidFighters[i]];
                setThreatsToShip(ai);
            }

            for (int i = 0; i < homeCruisers.Count; i++)
            {
                NonPlayerShip ai = ships[homeCruisers[i]];
                setThreatsToShip(ai);
            }

            for (int i = 0; i < capitals.Count; i++)
            {
                NonPlayerShip ai = ships[capitals[i]];
                setThreatsToShip(ai);
            }

            for (int i = 0; i < escorts.Count; i++)
            {
                NonPlayerShip ai = ships[escorts[i]];
                setThreatsToShip(ai);
            }

            for (int i = 0; i < scienceVessels.Count; i++)
            {
                NonPlayerShip ai = ships[scienceVessels[i]];
                setThreatsToShip(ai);
            }
            for (int i = 0; i < scienceCapitals.Count; i++)
            {
                NonPlayerShip ai = ships[scienceCapitals[i]];
                setThreatsToShip(ai);
            }
            for (int i = 0; i < scienceEscorts.Count; i++)
            {
                NonPlayerShip ai = ships[scienceEscorts[i]];
                setThreatsToShip(ai);
            }
        }

        /// <summary>
        /// This runs once per faction: the initialized flag is set even when the guard skips the
        /// body, and it is saved. The ship tables are appended, not cleared, so they are empty
        /// before this on a fresh faction.
        /// </summary>
        public override void init(ConcurrentQueue<string> messages = null)
        {
            if (!initialized)
            {
                if (messages != null)
                {
                    messages.Enqueue("Initializing SSC");
                }
                // capitalCountPreference and largeCruiserCountPreference are not reset here and
                // keep their field values.
                fighterCountPreference = 0;
                cruiserCountPreference = 0;
                scienceVesselCountPreference = 0;
                scienceCapitalCountPreference = 0;

                // Phase one's asteroid pool is the two basic fighter types. Home ships are 39 and
                // 52 until setPhaseTwoShips replaces them.
                orangeZoneShips.Add(33);//fighter
                orangeZoneShips.Add(34);//fighter gun
                homeMediumShips.Add(39);//fighter
                homeMediumShips.Add(52);//fighter

                scienceShips.Add(92);//hybrid
                scienceShips.Add(97);//hybrid
                // 93 is listed twice, which gives it 2 of the 4 picks in the science pool.
                scienceShips.Add(93);//hybrid
                scienceShips.Add(93);//hybrid
                scienceEscortShips.Add(93);//hybrid
                scienceCapitalShips.Add(105);//hybrid
                scienceEscortShips.Add(113);//hybrid

                bigShips.Add(27);//drone cruiser
                bigShips.Add(64);//for drone fighters
                bigShips.Add(94);//missile cruiser
                bigShips.Add(108);//82
                bigShips.Add(121);//83

                //BUILD AROUND STN 1 - YARD 1
                for (int i = 0; i < yard1Patrols.Count; i++)
                {
                    // Next(3) > 0 gives a 2-in-3 chance of a defender at each patrol point.
                    // yard1Patrols is filled by generateGridShips, so it must run before this for
                    // any defenders to appear.
                    if (RANDOM.Next(3) > 0)
                    {
                        int shipType = homeMediumShips[RANDOM.Next(homeMediumShips.Count)];
                        // Defenders spawn on the shipyard1 grid, on the patrol point itself, using
                        // the phase-one home pool, so each is type 39 or 52.
                        stationDefenders.Add(spawnShip(shipType, shipyard1, yard1Patrols[i], 1));
                    }
                }

                //SPAWN ROAMING FIGHTERS
                for (int j = 0; j < asteroidSpots.Count; j++)
                {

                    //fighter
                    if (RANDOM.Next(2) == 1)
                    {
                        // orangeZoneShips holds only 33 and 34 at this point, so roaming fighters
                        // are split evenly between those two types.
                        int shipType = orangeZoneShips[RANDOM.Next(orangeZoneShips.Count)];
                        asteroidFighters.Add(spawnShip(shipType, asteroidSpots[j], new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)), 1));
                        fighterCountPreference++;
                    }
                    //fighter
                    if (RANDOM.Next(2) == 1)
                    {
                        int shipType = orangeZoneShips[RANDOM.Next(orangeZoneShips.Count)];
                        asteroidFighters.Add(spawnShip(shipType, asteroidSpots[j], new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)), 1));
                        fighterCountPreference++;
                    }
                }
                //SPAWN ROAMING CRUISERS
                for (int j = 0; j < cruiserSpots.Count; j++)
                {
                    // Two independent 1-in-5 rolls per cruiser spot.
                    if (RANDOM.Next(5) == 1)
                    {
                        // Each roll picks 39 or 52 at even odds, and two 1-in-5 rolls average 0.4
                        // cruisers per spot.
                        int shipType = homeMediumShips[RANDOM.Next(homeMediumShips.Count)];
                        homeCruisers.Add(spawnShip(shipType, cruiserSpots[j], new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)), 1));
                        cruiserCountPreference++;
                    }
                    if (RANDOM.Next(5) == 1)
                    {
                        int shipType = homeMediumShips[RANDOM.Next(homeMediumShips.Count)];
                        homeCruisers.Add(spawnShip(shipType, cruiserSpots[j], new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)), 1));
                        cruiserCountPreference++;
                    }
                }

                //ASTEROID HAULER SCREEN
                for (int i = 0; i < 6; i++)
                {
                    // i % 3 == 0 gives 2 of type 109 and 4 of type 88 among these six.
                    int type;
                    Point spot = asteroidSpots[RANDOM.Next(asteroidSpots.Count)];

                    type = 88;
                    if (i % 3 == 0)
                    {
                        type = 109;
                    }

                    // The six screen ships are added to asteroidFighters right away, which is how
                    // the later outfitting loop reaches them.
                    ulong id = spawnShip(type, spot, new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)), 1);
                    asteroidFighters.Add(id);
                    fighterCountPreference++;
                }

                // Defenders spread over the yard patrol points. Their 0..2 escorts get only two
                // threats here, without the sentinel handling that setThreatsToShip does.
                for (int i = 0; i < stationDefenders.Count; i++)
                {
                    // ships is indexed directly here because every defender id was just returned
                    // by spawnShip.
                    NonPlayerShip ai = ships[stationDefenders[i]];
                    setThreatsToShip(ai);
                    // The upper bound is exclusive, so the outfit level is 20..22. Cruisers below
                    // use 20..23.
                    ai.outfit(RANDOM.Next(20, 23));
                    // The defender's first target is a random patrol point on shipyard1, which may
                    // be the point it spawned on.
                    ai.moveToLocation(yard1Patrols[RANDOM.Next(yard1Patrols.Count)], shipyard1);
                    int escortCount = RANDOM.Next(3);
                    for (int q = 0; q < escortCount; q++)
                    {
                        int escortType = 33 + RANDOM.Next(2);
                        ulong newAi = spawnShip(escortType, ai.grid, ai.position, 1);
                        escorts.Add(newAi);
                        if (ships.ContainsKey(newAi))
                        {
                            // Unlike the asteroid and cruiser escorts, these defender escorts are
                            // not outfitted in this loop.
                            ai = ships[newAi];
                            ai.addThreat((ulong)FactionAIType.selene_aleph);
                            ai.addThreat((ulong)FactionAIType.gojira_faction);
                            ai.escort(stationDefenders[i]);
                        }
                    }
                }

                // This loop also covers the hauler screen, because those ids were added to
                // asteroidFighters above.
                for (int i = 0; i < asteroidFighters.Count; i++)
                {
                    NonPlayerShip ai = ships[asteroidFighters[i]];
                    setThreatsToShip(ai);
                    // Asteroid fighters are outfitted at 20 or 21. Their escorts below get threats
                    // but no outfit.
                    ai.outfit(RANDOM.Next(20, 22));
                    ai.patrolToGridRandom(asteroidSpots[RANDOM.Next(asteroidSpots.Count)]);

                    int escortCount = RANDOM.Next(4);
                    for (int q = 0; q < escortCount; q++)
                    {
                        int escortType = 33 + RANDOM.Next(2);
                        ulong newAi = spawnShip(escortType, ai.grid, ai.position, 1);
                        escorts.Add(newAi);
                        if (ships.ContainsKey(newAi))
                        {
                            ai = ships[newAi];
                            setThreatsToShip(ai);
                            ai.escort(asteroidFighters[i]);
                        }
                    }
                }
                for (int i = 0; i < homeCruisers.Count; i++)
                {
                    NonPlayerShip ai = ships[homeCruisers[i]];
                    setThreatsToShip(ai);

                    ai.outfit(RANDOM.Next(20, 24));
                    // On a fresh faction phase is still 1 here, so cruisers start on cruiserSpots.
                    // The raid split applies only if phase was raised before init ran.
                    if (phase > 1)
                    {
                        if (RANDOM.Next(2) == 1)
                        {
                            ai.patrolToGridRandom(cruiserSpots[RANDOM.Next(cruiserSpots.Count)]);
                        }
                        else
                        {
                            ai.patrolToGridRandom(cruiserRaidSpots[RANDOM.Next(cruiserRaidSpots.Count)]);
                        }
                    }
                    else
                    {
                        ai.patrolToGridRandom(cruiserSpots[RANDOM.Next(cruiserSpots.Count)]);
                    }
                    int lootTypeHiVal = 8 + RANDOM.Next(5);
                    // Phase-one cruisers draw from the ssc_a table. The later waves use ssc_b.
                    ai.addLoot(lootTypeHiVal, LootTableType.ssc_a);
                    InventoryItem greyGoo = new InventoryItem(InventoryItemType.grey_goo);
                    greyGoo.stackSize = (uint)(50 + RANDOM.Next(25));
                    ai.addLoot(greyGoo);

                    int escortCount = RANDOM.Next(4);
                    for (int q = 0; q < escortCount; q++)
                    {
                        int escortType = 33 + RANDOM.Next(2);
                        ulong newAi = spawnShip(escortType, ai.grid, ai.position, 1);
                        escorts.Add(newAi);
                        if (ships.ContainsKey(newAi))
                        {
                            ai = ships[newAi];
                            ai.outfit(RANDOM.Next(20, 22));
                            setThreatsToShip(ai);
                            ai.escort(homeCruisers[i]);
                        }
                    }
                }

                // Three tries per science spot, each with Next(5) > 1, a 3-in-5 chance. Every
                // success raises the science refill target.
                for (int i = 0; i < scienceDivisionSpots.Count; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        if (RANDOM.Next(5) > 1)
                        {
                            scienceVesselCountPreference++;
                            // Of the pool 92, 97, 93 and 93, only 93 is also in
                            // scienceEscortShips, so half the picks take the escort-loot branch
                            // below.
                            int type = scienceShips[RANDOM.Next(scienceShips.Count)];
                            scienceVessels.Add(spawnShip(type, scienceDivisionSpots[i], new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)), 1));
                            // scienceVessels.Last() is the id just added, so this is the same as
                            // indexing by spawnShip's return value.
                            NonPlayerShip ai = ships[scienceVessels.Last()];
                            setThreatsToShip(ai);
                            ai.outfit(RANDOM.Next(22, 25));
                            // Escort-type hulls found in the science pool get smaller escort loot
                            // (8..15). Others get ship loot of 16..39. Both get 100..124 grey goo.
                            if (scienceEscortShips.Contains(type))
                            { 
                                int lootTypeHiVal = 8 + RANDOM.Next(8);
                                ai.addLoot(lootTypeHiVal, LootTableType.greenzone_escort);
                                InventoryItem greyGoo = new InventoryItem(InventoryItemType.grey_goo);
                                greyGoo.stackSize = (uint)(100 + RANDOM.Next(25));
                                ai.addLoot(greyGoo);
                            }
                            else
                            {
                                int lootTypeHiVal = 16 + RANDOM.Next(24);
                                ai.addLoot(lootTypeHiVal, LootTableType.greenzone_ship);
                                InventoryItem greyGoo = new InventoryItem(InventoryItemType.grey_goo);
                                greyGoo.stackSize = (uint)(100 + RANDOM.Next(25));
                                ai.addLoot(greyGoo);
                            }
                            // The patrol position is a new random in-grid point, separate from the
                            // spawn position.
                            Vector2 pos = new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000));

                            // The patrol grid can be any science spot, not necessarily the one the
                            // ship spawned at.
                            Point where = scienceDivisionSpots[RANDOM.Next(scienceDivisionSpots.Count)];
                            ai.patrolTo(where, pos);
                        }
                    }
                }

                // Exactly three science capitals are placed, and the same number becomes the
                // refill target in factionUpdate.
                scienceCapitalCountPreference = 3;
                for (int j = 0; j < scienceCapitalCountPreference; j++)
                {
                    // scienceCapitalShips holds only 105 here, so all three capitals are type 105.
                    int type = scienceCapitalShips[RANDOM.Next(scienceCapitalShips.Count)];
                    Point gridSpawn = scienceDivisionSpots[RANDOM.Next(scienceDivisionSpots.Count)];
                    ulong id = spawnShip(type, gridSpawn, new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)), 1);
                    scienceCapitals.Add(id);
                    NonPlayerShip ai = ships[scienceCapitals.Last()];
                    setThreatsToShip(ai);
                    ai.outfit(RANDOM.Next(22, 25));
                    int lootTypeHiVal = 20 + RANDOM.Next(20);
                    ai.addLoot(lootTypeHiVal, LootTableType.greenzone_capital);
                    InventoryItem greyGoo = new InventoryItem(InventoryItemType.grey_goo);
                    greyGoo.stackSize = (uint)(50 + RANDOM.Next(25));
                    ai.addLoot(greyGoo);

                    Vector2 pos = new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000));
                    Point where = scienceDivisionSpots[RANDOM.Next(scienceDivisionSpots.Count)];
                    ai.patrolTo(where, pos);

                    // Each capital gets 1 or 2 escorts. They follow by the capital's id, so
                    // reassigning ai inside the loop does not change the target.
                    int escortCount = 1 + RANDOM.Next(2);
                    for (int q = 0; q < escortCount; q++)
                    {
                        // scienceEscortShips holds 93 and 113, so each escort is one of those two
                        // at even odds.
                        int escortType = scienceEscortShips[RANDOM.Next(scienceEscortShips.Count)];
                        ulong newAi = spawnShip(escortType, ai.grid, ai.position, 1);
                        scienceEscorts.Add(newAi);
                        if (ships.ContainsKey(newAi))
                        {
                            ai = ships[newAi];
                            setThreatsToShip(ai);
                            ai.outfit(RANDOM.Next(22, 25));
                            // Capital escorts get 6..11 greenzone_escort loot, less than a science
                            // vessel's 8..15, plus 50..74 grey goo.
                            lootTypeHiVal = 6 + RANDOM.Next(6);
                            ai.addLoot(lootTypeHiVal, LootTableType.greenzone_escort);
                            greyGoo = new InventoryItem(InventoryItemType.grey_goo);
                            greyGoo.stackSize = (uint)(50 + RANDOM.Next(25));
                            ai.addLoot(greyGoo);
                            ai.escort(id);
                        }
                    }
                }
            }
            initialized = true;
        }

        /// <summary>
        /// A returning miner is registered, or wrapped if unknown, and queued. updateMiningReturn
        /// then decides whether to remove it or send it back out.
        /// </summary>
        public override void receiveMiningReturnShip(Ship s)
        {
            // A known id reuses its NonPlayerShip and takes the returning ship's data, and an
            // unknown id is wrapped first. Either way the id is queued, so receiving the same ship
            // twice queues it twice.
            if(ships.ContainsKey(s.id))
            {
                ships[s.id].receiveShip(s);
            }
            else
            {
                ships[s.id] = new NonPlayerShip(s);
                ships[s.id].receiveShip(s);
            }
            despawningMiners.Enqueue(s.id);
        }

        /// <summary>
        /// One queued ship is handled per update. Ships that are not yet removable are re-queued at
        /// the back, so the queue drains gradually.
        /// </summary>
        private void updateMiningReturn(float elapsed)
        {
            if (despawningMiners.Count() > 0)
            {
                ulong id = despawningMiners.Dequeue();
                // An id that is no longer in ships is dropped from the queue with no other work.
                if (ships.ContainsKey(id))
                {
                    NonPlayerShip n = ships[id];
                    // A docked miner is removed only when it is off the player's grid, so it never
                    // vanishes in view.
                    if (n.isDocked && n.grid != PLAYER.currentSession.grid)
                    {
                        //delete the ship
                        despawnShip(id);
                    }
                    else
                    {
                        // A miner already heading to dock just waits in the queue. Otherwise it is
                        // sent to the nearest node whose type name contains "mine". If there is no
                        // such node, it is dropped from the queue and left in place.
                        if (n.goal != ConsoleGoalType.dock_with_target)
                        {
                            //go back to mines
                            EconomyNode bestMine = null;
                            float bestDist = -1;
                            foreach (EconomyNode en in world.economy.nodes)
                            {
                                //closest mine in same grid
                                if (en.type.ToString().Contains("mine"))
                                {
                                    // EconomyNode.distance is given the miner's position and grid,
                                    // so mines in other grids are compared as well.
                                    float thisDist = EconomyNode.distance(en, n.position, n.grid);
                                    // -1 marks "nothing found yet", so the first mine always wins
                                    // and later ones must be strictly closer.
                                    if (bestDist == -1 || thisDist < bestDist)
                                    {
                                        bestMine = en;
                                        bestDist = thisDist;
                                    }
                                }
                            }
                            if (bestMine != null)
                            {
                                n.dockAt(bestMine.position, bestMine.id, bestMine.grid);
                                // The miner is queued again so that a later update can despawn it
                                // once it is docked and out of the player's grid.
                                despawningMiners.Enqueue(id);
                            }
                        }
                        else
                        {
                            despawningMiners.Enqueue(id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Map markers are matched case-insensitively. The type ids and lists chosen here are what
        /// onLostShip and the update loops later act on.
        /// </summary>
        protected override void generateGridShips(SectorTerrainList terrain)
        {
            // A null terrain or null marker array adds nothing. interestPoints is indexed with the
            // same i, so it must be at least as long as interestValues.
            if (terrain != null)
            {
                if (terrain.interestValues != null)
                {
                    for (int i = 0; i < terrain.interestValues.Length; i++)
                    {
                        // The value is lowercased once here. The further ToLower calls below give
                        // the same string.
                        string val = terrain.interestValues[i].ToLower();
                        if (val.ToLower() == "turret_s_ssc")
                        {
                            Vector2 position = terrain.interestPoints[i];

                            // Next(9) > 4 is true for 5..8, so the small-turret marker gives type
                            // 56 with 4/9 odds and type 57 with 5/9.
                            if (RANDOM.Next(9) > 4)
                            {
                                // Turrets pass 0 as spawnShip's last argument, as do relays,
                                // blockade pieces and type-77 ships. Guards and wave ships pass 1.
                                ulong id = spawnShip(56, terrain.grid, position, 0);
                                turrets.Add(id);

                                if (ships.ContainsKey(id))
                                {
                                    NonPlayerShip ai = ships[id];
                                    // Turrets get only selene_aleph and nex_sequor.
                                    // setThreatsToShip is never applied to them, so only
                                    // phase1Enrage and phase1Calm, which touch every ship, change
                                    // their threats later.
                                    ai.addThreat((ulong)FactionAIType.selene_aleph);
                                    ai.addThreat((ulong)FactionAIType.nex_sequor);
                                }
                            }
                            else
                            {
                                ulong id = spawnShip(57, terrain.grid, position, 0);
                                turrets.Add(id);

                                if (ships.ContainsKey(id))
                                {
                                    NonPlayerShip ai = ships[id];
                                    ai.addThreat((ulong)FactionAIType.selene_aleph);
                                    ai.addThreat((ulong)FactionAIType.nex_sequor);
                                }
                            }
                        }
                        else if (val.ToLower() == "turret_l_ssc")
                        {
                            Vector2 position = terrain.interestPoints[i];
                            // The large-turret marker always gives type 58, with no roll.
                            ulong id = spawnShip(58, terrain.grid, position, 0);
                            turrets.Add(id);
                            if (ships.ContainsKey(id))
                            {
                                NonPlayerShip ai = ships[id];
                                ai.addThreat((ulong)FactionAIType.selene_aleph);
                                ai.addThreat((ulong)FactionAIType.nex_sequor);
                            }
                        }
                        else if (val.ToLower() == "ssc_guard_missile")
                        {
                            Vector2 position = terrain.interestPoints[i];
                            // The 0/1 roll is overwritten with the ship type, so these guards pick
                            // 94 or 110 at even odds. Guards are not added to any tracked list, so
                            // they are never refilled.
                            int type = RANDOM.Next(2);
                            switch (type)
                            {
                                case 0:
                                    type = 94;
                                    break;
                                case 1:
                                    type = 110;
                                    break;
                            }
                            ulong id = spawnShip(type, terrain.grid, position, 1);
                            if (ships.ContainsKey(id))
                            {
                                NonPlayerShip ai = ships[id];
                                ai.addThreat((ulong)FactionAIType.selene_aleph);
                                ai.addThreat((ulong)FactionAIType.nex_sequor);
                            }
                        }
                        else if (val.ToLower() == "ssc_guard_drone")
                        {
                            Vector2 position = terrain.interestPoints[i];
                            // Next(5) covers cases 0 to 4, so each of 27, 109, 94, 108 and 114 has
                            // 1/5 odds. The ssc_guard marker below uses the identical table.
                            int type = RANDOM.Next(5);
                            switch (type)
                            {
                                case 0:
                                    type = 27;
                                    break;
                                case 1:
                                    type = 109;
                                    break;
                                case 2:
                                    type = 94;
                                    break;
                                case 3:
                                    type = 108;
                                    break;
                                case 4:
                                    type = 114;
                                    break;
                            }
                            ulong id = spawnShip(type, terrain.grid, position, 1);
                            if (ships.ContainsKey(id))
                            {
                                NonPlayerShip ai = ships[id];
                                ai.addThreat((ulong)FactionAIType.selene_aleph);
                                ai.addThreat((ulong)FactionAIType.nex_sequor);
                            }
                        }
                        else if (val.ToLower() == "ssc_guard")
                        {
                            Vector2 position = terrain.interestPoints[i];
                            int type = RANDOM.Next(5);
                            switch (type)
                            {
                                case 0:
                                    type = 27;
                                    break;
                                case 1:
                                    type = 109;
                                    break;
                                case 2:
                                    type = 94;
                                    break;
                                case 3:
                                    type = 108;
                                    break;
                                case 4:
                                    type = 114;
                                    break;
                            }
                            ulong id = spawnShip(type, terrain.grid, position, 1);
                            if (ships.ContainsKey(id))
                            {
                                NonPlayerShip ai = ships[id];
                                ai.addThreat((ulong)FactionAIType.selene_aleph);
                                ai.addThreat((ulong)FactionAIType.nex_sequor);
                            }
                        }
                        else if (val.ToLower() == "ssc_droneboss")
                        {
                            // Only the marker position is stored. If several droneboss markers
                            // exist, the last one processed wins, and the same holds for the
                            // missile boss.
                            droneBossSpot = terrain.interestPoints[i];
                            droneBossSystem = terrain.grid;
                        }
                        else if (val.ToLower() == "ssc_missileboss")
                        {
                            missileBossSpot = terrain.interestPoints[i];
                            missileBossSystem = terrain.grid;
                        }
                        else if (val.ToLower() == "ssc_shipyard_patrol")
                        {
                            // Patrol points are collected here and used by init and factionUpdate
                            // for shipyard defenders. With none collected, init spawns no
                            // defenders.
                            Vector2 pos = terrain.interestPoints[i];
                            yard1Patrols.Add(pos);
                        }
                        else if (val.ToLower() == "ssc_interdict")
                        {
                            Vector2 position = terrain.interestPoints[i];
                            // This type-77 ship is not added to any list, so its loss triggers
                            // nothing in onLostShip.
                            spawnShip(77, terrain.grid, position, 0);//official cave monster with no faction
                        }
                        else if (val.ToLower() == "ssc_relay")
                        {
                            Vector2 position = terrain.interestPoints[i];
                            // Relays are tracked so onLostShip can report their loss and
                            // scanClosestRelay can find them. They carry sentinel from spawn,
                            // whatever the phase.
                            ulong id = spawnShip(100, terrain.grid, position, 0);
                            relayActors.Add(id);
                            if (ships.ContainsKey(id))
                            {
                                NonPlayerShip ai = ships[id];
                                ai.addThreat((ulong)FactionAIType.sentinel);
                                ai.addThreat((ulong)FactionAIType.selene_aleph);
                                ai.addThreat((ulong)FactionAIType.nex_sequor);
                            }
                        }
                        else if (val.ToLower() == "ssc_blockade")
                        {
                            // firstTime is read before the sector is recorded. Only the first
                            // blockade marker in a sector gets the special first defense, and
                            // later markers in the same sector get turrets only.
                            bool firstTime = !blockadeSectors.Contains(terrain.grid);
                            if (firstTime)
                            {
                                blockadeSectors.Add(terrain.grid);
                            }
                            Vector2 position = terrain.interestPoints[i];
                            // Every blockade marker spawns a type-77 ship at the marker and a
                            // type-78 turret within a squareVector(1000) offset. Both join
                            // blockadeActors, so losing either one busts the blockade.
                            ulong id = spawnShip(77, terrain.grid, position, 0);//official cave monster with no faction
                            blockadeActors.Add(id);

                            Vector2 offset = RANDOM.squareVector(1000);
                            id = spawnShip(78, terrain.grid, position + offset, 0);//do not give bunker drones, it's spectacular
                            turrets.Add(id);
                            blockadeActors.Add(id);
                            if (ships.ContainsKey(id))
                            {
                                NonPlayerShip ai = ships[id];
                                ai.addThreat((ulong)FactionAIType.sentinel);
                                ai.addThreat((ulong)FactionAIType.selene_aleph);
                                ai.addThreat((ulong)FactionAIType.nex_sequor);
                            }

                            // Next(4) + 2 gives 2..5 defenses per marker, scattered up to 20000 in
                            // each axis.
                            int blockDefenses = RANDOM.Next(4);
                            blockDefenses += 2;

                            for (int j = 0; j < blockDefenses; j++)
                            {
                                offset = RANDOM.squareVector(20000);
                                // Example: a sector's first marker rolling 3 defenses gives one
                                // type 79 or 122 plus two type-80 turrets. A second marker in that
                                // sector rolling 3 gives three type-80 turrets.
                                if (j == 0 && firstTime)
                                { 
                                    int type = 79;
                                    // The first defense is type 79, or 122 with a 1-in-3 chance.
                                    if (RANDOM.Next(3) == 0)
                                    {
                                        type = 122;
                                    }
                                    // The special first defense goes into blockadeActors but not
                                    // into turrets.
                                    id = spawnShip(type, terrain.grid, position + offset, 0);
                                    blockadeActors.Add(id);
                                    if (ships.ContainsKey(id))
                                    {
                                        NonPlayerShip ai = ships[id];
                                        ai.addThreat((ulong)FactionAIType.sentinel);
                                        ai.addThreat((ulong)FactionAIType.selene_aleph);
                                        ai.addThreat((ulong)FactionAIType.nex_sequor);
                                    }
                                }
                                else
                                {
                                    id = spawnShip(80, terrain.grid, position + offset, 0);//do not give bunker drones, it's spectacular
                                    turrets.Add(id);
                                    blockadeActors.Add(id);
                                    if (ships.ContainsKey(id))
                                    {
                                        NonPlayerShip ai = ships[id];
                                        ai.addThreat((ulong)FactionAIType.sentinel);
                                        ai.addThreat((ulong)FactionAIType.selene_aleph);
                                        ai.addThreat((ulong)FactionAIType.nex_sequor);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Station markers are compared after lowercasing, so a marker written with capitals still
        /// matches the lowercase names.
        /// </summary>
        protected override void generateGridStations(SectorTerrainList terrain)
        {
            if (terrain != null)
            {
                if (terrain.interestValues != null)
                {
                    for (int i = 0; i < terrain.interestValues.Length; i++)
                    {
                        string val = terrain.interestValues[i];
                        Vector2 pos = terrain.interestPoints[i];
                        // Each marker name has its own if, but a value can equal only one name, so
                        // at most one station is built per marker.
                        if (val.ToLower() == "ssc_shipyard_0")
                        {//first_shipyard
                            // The yard fields are set before the actor is built. shipyardID takes
                            // the new actor's UID a few lines below.
                            shipyard1 = terrain.grid;
                            shipyard1pos = pos;
                            WorldActor actor = new WorldActor();
                            actor.type = ActorType.station;
                            actor.position = pos;
                            actor.rotation = RANDOM.randomRotation();
                            // This UID becomes both shipyardID and the economy node's id, which
                            // links the station actor to its economy entry.
                            actor.id = world.getUID();
                            shipyardID = actor.id;
                            actor.faction = faction;
                            actor.grid = terrain.grid;

                            Texture2D top = null;
                            Texture2D bot = null;
                            Texture2D emit = null;
                            Texture2D spec = null;
                            Texture2D bump = null;

                            // The shipyard always uses art index 14 with bot 69, the same art as
                            // filler case 0.
                            top = SCREEN_MANAGER.BackdropArt[0][14];
                            bot = SCREEN_MANAGER.ShipBots[69];
                            bump = SCREEN_MANAGER.BackdropBump[0][14];
                            emit = SCREEN_MANAGER.BackdropEmit[0][14];
                            spec = SCREEN_MANAGER.BackdropSpec[0][14];

                            // Every layer array is sized from the top texture's width and height,
                            // so the bot, bump, emit and spec textures are read into arrays of
                            // that size.
                            actor.width = top.Width;
                            actor.height = top.Height;
                            int size = actor.width * actor.height;
                            actor.top = COLOR_ARRAY.getArray(size);
                            top.GetData<Color>(actor.top);
                            actor.bot = COLOR_ARRAY.getArray(size);
                            bot.GetData<Color>(actor.bot);
                            actor.bump = COLOR_ARRAY.getArray(size);
                            bump.GetData<Color>(actor.bump);
                            actor.emit = COLOR_ARRAY.getArray(size);
                            emit.GetData<Color>(actor.emit);
                            actor.spec = COLOR_ARRAY.getArray(size);
                            spec.GetData<Color>(actor.spec);
                            // collision starts as all false, with one entry per pixel of the top
                            // texture.
                            actor.collision = new bool[size];

                            CosmMetaData station = new CosmMetaData();
                            // getLoot is passed Next(5) + 1, that is 1..5, with the stationLoot
                            // table, and the result is stored as the actor's data.
                            LOOTBAG.getLoot(RANDOM.Next(5) + 1, station, LOOTBAG.stationLoot);
                            actor.data = station;

                            world.spawnActor(actor);
                            EconomyNode shipyard = new EconomyNode(EconomicStationType.shipyard);

                            shipyard.position = pos;
                            shipyard.grid = terrain.grid;
                            shipyard.id = actor.id;
                            // Only the shipyard marker reports an economy node here. Filler, gate,
                            // data center, hive, tower and mining stations are spawned as actors
                            // only.
                            world.economy.report(shipyard);
                        }
                        // Filler stations also overwrite shipyard1, shipyard1pos and shipyardID,
                        // so the last yard-like marker processed decides where defenders and
                        // attackers return to.
                        if (val.ToLower() == "ssc_filler")
                        {
                            shipyard1 = terrain.grid;
                            shipyard1pos = pos;
                            WorldActor actor = new WorldActor();
                            actor.type = ActorType.station;
                            actor.position = pos;
                            actor.rotation = RANDOM.randomRotation();
                            actor.id = world.getUID();
                            shipyardID = actor.id;
                            actor.faction = faction;
                            actor.grid = terrain.grid;

                            Texture2D top = null;
                            Texture2D bot = null;
                            Texture2D emit = null;
                            Texture2D spec = null;
                            Texture2D bump = null;

                            // Cases 3 and 4 load the same art, so that look comes up with 2/5 odds
                            // and the others with 1/5 each.
                            int t = RANDOM.Next(5);

                            switch (t)
                            {
                                case 0:
                                    top = SCREEN_MANAGER.BackdropArt[0][14];
                                    bot = SCREEN_MANAGER.ShipBots[69];
                                    bump = SCREEN_MANAGER.BackdropBump[0][14];
                                    emit = SCREEN_MANAGER.BackdropEmit[0][14];
                                    spec = SCREEN_MANAGER.BackdropSpec[0][14];
                                    break;
                                case 1:
                                    top = SCREEN_MANAGER.BackdropArt[0][12];
                                    bot = SCREEN_MANAGER.ShipBots[67];
                                    bump = SCREEN_MANAGER.BackdropBump[0][12];
                                    emit = SCREEN_MANAGER.BackdropEmit[0][12];
                                    spec = SCREEN_MANAGER.BackdropSpec[0][12];
                                    break;
                                case 2:
                                    top = SCREEN_MANAGER.BackdropArt[0][11];
                                    bot = SCREEN_MANAGER.ShipBots[66];
                                    bump = SCREEN_MANAGER.BackdropBump[0][11];
                                    emit = SCREEN_MANAGER.BackdropEmit[0][11];
                                    spec = SCREEN_MANAGER.BackdropSpec[0][11];
                                    break;
                                case 3:
                                    top = SCREEN_MANAGER.BackdropArt[0][13];
                                    bot = SCREEN_MANAGER.ShipBots[68];
                                    bump = SCREEN_MANAGER.BackdropBump[0][13];
                                    emit = SCREEN_MANAGER.BackdropEmit[0][13];
                                    spec = SCREEN_MANAGER.BackdropSpec[0][13];
                                    break;
                                case 4:
                                    top = SCREEN_MANAGER.BackdropArt[0][13];
                                    bot = SCREEN_MANAGER.ShipBots[68];
                                    bump = SCREEN_MANAGER.BackdropBump[0][13];
                                    emit = SCREEN_MANAGER.BackdropEmit[0][13];
                                    spec = SCREEN_MANAGER.BackdropSpec[0][13];
                                    break;
                            }


                            actor.width = top.Width;
                            actor.height = top.Height;
                            int size = actor.width * actor.height;
                            actor.top = COLOR_ARRAY.getArray(size);
                            top.GetData<Color>(actor.top);
                            actor.bot = COLOR_ARRAY.getArray(size);
                            bot.GetData<Color>(actor.bot);
                            actor.bump = COLOR_ARRAY.getArray(size);
                            bump.GetData<Color>(actor.bump);
                            actor.emit = COLOR_ARRAY.getArray(size);
                            emit.GetData<Color>(actor.emit);
                            actor.spec = COLOR_ARRAY.getArray(size);
                            spec.GetData<Color>(actor.spec);
                            actor.collision = new bool[size];

                            CosmMetaData station = new CosmMetaData();
                            // Filler stations get a larger draw: Next(8) + 10 gives 10..17 from
                            // the sscLoot2 table.
                            LOOTBAG.getLoot(RANDOM.Next(8) + 10, station, LOOTBAG.sscLoot2);
                            actor.data = station;
                            world.spawnActor(actor);
                        }
                        if (val.ToLower() == "ssc_gate")
                        {
                            WorldActor actor = new WorldActor();
                            actor.type = ActorType.station;
                            actor.position = pos;
                            actor.rotation = RANDOM.randomRotation();
                            actor.id = world.getUID();
                            // The gate's position and grid are saved, but its actor id is not
                            // stored.
                            systemGateSpot = pos;
                            gateSystem = terrain.grid;
                            actor.faction = faction;
                            actor.grid = terrain.grid;

                            Texture2D top = null;
                            Texture2D bot = null;
                            Texture2D spec = null;
                            Texture2D bump = null;

                            // Only four textures are loaded for the gate. The emit layer is
                            // handled separately below.
                            top = SCREEN_MANAGER.BackdropArt[0][15];
                            bot = SCREEN_MANAGER.ShipBots[70];
                            bump = SCREEN_MANAGER.BackdropBump[0][15];
                            spec = SCREEN_MANAGER.BackdropSpec[0][15];

                            actor.width = top.Width;
                            actor.height = top.Height;
                            int size = actor.width * actor.height;
                            actor.top = COLOR_ARRAY.getArray(size);
                            top.GetData<Color>(actor.top);
                            actor.bot = COLOR_ARRAY.getArray(size);
                            bot.GetData<Color>(actor.bot);
                            actor.bump = COLOR_ARRAY.getArray(size);
                            bump.GetData<Color>(actor.bump);
                            // The gate has no emit texture, so the emit layer is filled with
                            // black.
                            actor.emit = COLOR_ARRAY.getArray(size);
                            for (int q = 0; q < actor.emit.Length; q++)
                            {
                                actor.emit[q] = new Color(0, 0, 0);
                            }
                            actor.spec = COLOR_ARRAY.getArray(size);
                            spec.GetData<Color>(actor.spec);
                            actor.collision = new bool[size];

                            CosmMetaData station = new CosmMetaData();
                            LOOTBAG.getLoot(RANDOM.Next(5) + 1, station, LOOTBAG.stationLoot);
                            actor.data = station;

                            world.spawnActor(actor);
                        }
                        if (val.ToLower() == "ssc_data_center")
                        {//data_center
                            WorldActor actor = new WorldActor();
                            actor.type = ActorType.station;
                            actor.position = pos;
                            actor.rotation = RANDOM.randomRotation();
                            actor.id = world.getUID();
                            // dataCenterId, dataSpot and dataSystem record this station and are
                            // written by writeFactionData.
                            dataCenterId = actor.id;
                            dataSpot = actor.position;
                            dataSystem = terrain.grid;
                            actor.faction = faction;
                            actor.grid = terrain.grid;

                            Texture2D top = null;
                            Texture2D bot = null;
                            Texture2D emit = null;
                            Texture2D spec = null;
                            Texture2D bump = null;

                            top = SCREEN_MANAGER.BackdropArt[0][11];
                            bot = SCREEN_MANAGER.ShipBots[107];
                            bump = SCREEN_MANAGER.BackdropBump[0][11];
                            emit = SCREEN_MANAGER.BackdropEmit[0][11];
                            spec = SCREEN_MANAGER.BackdropSpec[0][11];

                            actor.width = top.Width;
                            actor.height = top.Height;
                            int size = actor.width * actor.height;
                            actor.top = COLOR_ARRAY.getArray(size);
                            top.GetData<Color>(actor.top);
                            actor.bot = COLOR_ARRAY.getArray(size);
                            bot.GetData<Color>(actor.bot);
                            actor.bump = COLOR_ARRAY.getArray(size);
                            bump.GetData<Color>(actor.bump);
                            actor.emit = COLOR_ARRAY.getArray(size);
                            emit.GetData<Color>(actor.emit);
                            actor.spec = COLOR_ARRAY.getArray(size);
                            spec.GetData<Color>(actor.spec);
                            actor.collision = new bool[size];

                            CosmMetaData station = new CosmMetaData();
                            LOOTBAG.getLoot(RANDOM.Next(5) + 1, station, LOOTBAG.stationLoot);
                            actor.data = station;

                            world.spawnActor(actor);
                        }
                        if (val.ToLower() == "ssc_drone_hive")
                        {
                            WorldActor actor = new WorldActor();
                            actor.type = ActorType.station;
                            actor.position = pos;
                            actor.rotation = RANDOM.randomRotation();
                            actor.id = world.getUID();
                            actor.faction = faction;
                            actor.grid = terrain.grid;

                            Texture2D top = null;
                            Texture2D bot = null;
                            Texture2D emit = null;
                            Texture2D spec = null;
                            Texture2D bump = null;

                            // The drone hive and the missile tower use the same ship art and loot,
                            // and neither one stores its position or id in this class.
                            top = SCREEN_MANAGER.ShipTops[10];
                            bot = SCREEN_MANAGER.ShipBots[99];
                            bump = SCREEN_MANAGER.ShipNorms[34];
                            spec = SCREEN_MANAGER.ShipSpecs[34];
                            emit = SCREEN_MANAGER.ShipEmits[34];

                            actor.width = top.Width;
                            actor.height = top.Height;
                            int size = actor.width * actor.height;
                            actor.top = COLOR_ARRAY.getArray(size);
                            top.GetData<Color>(actor.top);
                            actor.bot = COLOR_ARRAY.getArray(size);
                            bot.GetData<Color>(actor.bot);
                            actor.bump = COLOR_ARRAY.getArray(size);
                            bump.GetData<Color>(actor.bump);
                            actor.emit = COLOR_ARRAY.getArray(size);
                            emit.GetData<Color>(actor.emit);
                            actor.spec = COLOR_ARRAY.getArray(size);
                            spec.GetData<Color>(actor.spec);
                            actor.collision = new bool[size];

                            CosmMetaData station = new CosmMetaData();
                            LOOTBAG.getLoot(RANDOM.Next(5) + 1, station, LOOTBAG.stationLoot);
                            actor.data = station;

                            world.spawnActor(actor);
                        }
                        if (val.ToLower() == "ssc_missile_tower")
                        {
                            WorldActor actor = new WorldActor();
                            actor.type = ActorType.station;
                            actor.position = pos;
                            actor.rotation = RANDOM.randomRotation();
                            actor.id = world.getUID();
                            actor.faction = faction;
                            actor.grid = terrain.grid;

                            Texture2D top = null;
                            Texture2D bot = null;
                            Texture2D emit = null;
                            Texture2D spec = null;
                            Texture2D bump = null;

                            top = SCREEN_MANAGER.ShipTops[10];
                            bot = SCREEN_MANAGER.ShipBots[99];
                            bump = SCREEN_MANAGER.ShipNorms[34];
                            spec = SCREEN_MANAGER.ShipSpecs[34];
                            emit = SCREEN_MANAGER.ShipEmits[34];

                            actor.width = top.Width;
                            actor.height = top.Height;
                            int size = actor.width * actor.height;
                            actor.top = COLOR_ARRAY.getArray(size);
                            top.GetData<Color>(actor.top);
                            actor.bot = COLOR_ARRAY.getArray(size);
                            bot.GetData<Color>(actor.bot);
                            actor.bump = COLOR_ARRAY.getArray(size);
                            bump.GetData<Color>(actor.bump);
                            actor.emit = COLOR_ARRAY.getArray(size);
                            emit.GetData<Color>(actor.emit);
                            actor.spec = COLOR_ARRAY.getArray(size);
                            spec.GetData<Color>(actor.spec);
                            actor.collision = new bool[size];

                            CosmMetaData station = new CosmMetaData();
                            LOOTBAG.getLoot(RANDOM.Next(5) + 1, station, LOOTBAG.stationLoot);
                            actor.data = station;

                            world.spawnActor(actor);
                        }
                        if (val.ToLower() == "ssc_shipyard_mining")
                        {
                            WorldActor actor = new WorldActor();
                            actor.type = ActorType.station;
                            actor.position = terrain.interestPoints[i];
                            actor.rotation = RANDOM.randomRotation();
                            actor.id = world.getUID();
                            actor.faction = faction;
                            actor.grid = terrain.grid;
                            Texture2D top = null;
                            Texture2D bot = null;
                            Texture2D emit = null;
                            Texture2D spec = null;
                            Texture2D bump = null;

                            // Next(3) picks one of three art sets at even odds, each pairing
                            // backdrop index 2, 3 or 4 with bot 51, 52 or 53.
                            int type = RANDOM.Next(3);
                            switch (type)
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

                            actor.width = top.Width;
                            actor.height = top.Height;
                            int size = actor.width * actor.height;
                            actor.top = COLOR_ARRAY.getArray(size);
                            top.GetData<Color>(actor.top);
                            actor.bot = COLOR_ARRAY.getArray(size);
                            bot.GetData<Color>(actor.bot);
                            actor.bump = COLOR_ARRAY.getArray(size);
                            bump.GetData<Color>(actor.bump);
                            actor.emit = COLOR_ARRAY.getArray(size);
                            emit.GetData<Color>(actor.emit);
                            actor.spec = COLOR_ARRAY.getArray(size);
                            spec.GetData<Color>(actor.spec);
                            actor.collision = new bool[size];

                            // Mining shipyards get no CosmMetaData loot and no economy node. Only
                            // the actor is spawned.
                            world.spawnActor(actor);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sentinel is added to the faction-wide threat list and to every current ship. New spawns
        /// get it through setThreatsToShip only from phase 2 on, or directly in
        /// attackPlayerWithFighters.
        /// </summary>
        public void phase1Enrage()
        {
            // The threat array is replaced, not appended to, and sentinel goes first, followed by
            // the three rivals.
            threats = new ulong[] { (ulong)FactionAIType.sentinel,
                (ulong)FactionAIType.selene_aleph, (ulong)FactionAIType.gojira_faction, (ulong)FactionAIType.nex_sequor};
            foreach (NonPlayerShip ship in ships.Values)
            {
                // Ships spawned later in phase 1 go through setThreatsToShip, which removes
                // sentinel again. So enrage covers only ships that are alive at this call.
                ship.addThreat((ulong)FactionAIType.sentinel);
            }
        }

        /// <summary>
        /// This reverses phase1Enrage and also despawns every player attacker.
        /// </summary>
        public void phase1Calm()
        {
            // Sentinel is stripped from every ship, including relays and blockade pieces that
            // carried it from spawn.
            foreach (NonPlayerShip ship in ships.Values)
            {
                ship.removeThreat((ulong)FactionAIType.sentinel);
            }
            threats = new ulong[] { (ulong)FactionAIType.selene_aleph, (ulong)FactionAIType.gojira_faction, (ulong)FactionAIType.nex_sequor};

            // Attackers are despawned at once, wherever they are, instead of being sent back to
            // the yard.
            despawnAttackers();
        }

        /// <summary>
        /// Each update does the following, in order: one mining-return step, then flotilla
        /// retargeting, then patrol retargeting for each group on arrival, then at most one refill
        /// per group pair every spawnTime seconds.
        /// </summary>
        protected override void factionUpdate(float elapsed)
        {
            updateMiningReturn(elapsed);
            updateFlotillas();

            foreach (ulong id in stationDefenders)
            {
                // yard1Patrols must be non-empty whenever a live defender arrives, because a new
                // point is drawn from it.
                if (ships.ContainsKey(id))
                {
                    NonPlayerShip ai = ships[id];
                    if (ai.isAtDestination)
                    {
                        // Of two random patrol points, the nearer one wins. A point at zero
                        // distance counts as the ship's current spot and is avoided. Example:
                        // distances 0 and 500 keep the 500 point, while 300 and 500 keep the 300
                        // point.
                        Vector2 hence1 = yard1Patrols[RANDOM.Next(yard1Patrols.Count)];
                        Vector2 hence2 = yard1Patrols[RANDOM.Next(yard1Patrols.Count)];
                        float dist1 = Vector2.Distance(hence1, ai.position);
                        float dist2 = Vector2.Distance(hence2, ai.position);
                        // Equal distances keep hence1. This also covers the case where both draws
                        // are the same point.
                        if (dist1 != dist2)
                        {
                            if (dist1 == 0 || (dist2 < dist1 && dist2 != 0))
                            {
                                hence1 = hence2;
                            }
                        }
                        // Defenders always stay on the shipyard1 grid and only move between its
                        // patrol points.
                        ai.patrolTo(shipyard1, hence1);
                    }
                }
            }

            foreach (ulong id in playerAttackers)
            {
                if (ships.ContainsKey(id))
                {
                    NonPlayerShip ai = ships[id];
                    // Attackers in the player's grid keep fighting. Only attackers elsewhere start
                    // the trip back.
                    if (ai.grid != PLAYER.currentSession.grid)
                    {
                        if (ai.grid == shipyard1 && ai.isAtDestination)
                        {
                            // Attackers that are out of the player's grid and have reached the
                            // yard are removed. The loop breaks because despawning changes the
                            // list being enumerated, so at most one attacker leaves per update.
                            despawnShip(id);
                            break;
                        }
                        else if (ai.goal == ConsoleGoalType.none || ai.isAtDestination)
                        {
                            // An idle attacker, or one that arrived somewhere else, is sent to the
                            // yard's station position on shipyard1, where the check above can
                            // later despawn it.
                            ai.patrolTo(shipyard1, shipyard1pos);
                        }
                    }
                    else
                    {
                        // Inside the player's grid, attackers are held at speed 4000.
                        ai.speed = 4000;
                    }
                }
            }

            // Asteroid fighters roll a new asteroid spot on each arrival, and nothing else sends
            // them elsewhere.
            foreach (ulong id in asteroidFighters)
            {
                if (ships.ContainsKey(id))
                {
                    NonPlayerShip ai = ships[id];
                    if (ai.isAtDestination)
                    {
                        ai.patrolToGridRandom(asteroidSpots[RANDOM.Next(asteroidSpots.Count)]);
                    }
                }
            }

            foreach (ulong id in homeCruisers)
            {
                if (ships.ContainsKey(id))
                {
                    NonPlayerShip ai = ships[id];
                    if (ai.isAtDestination)
                    {
                        // From phase 2, cruisers alternate between raid spots and patrol spots.
                        // Before that, they split between asteroid spots and patrol spots.
                        if (phase > 1)
                        {
                            if (RANDOM.Next(2) == 1)
                            {
                                ships[id].patrolToGridRandom(cruiserRaidSpots[RANDOM.Next(cruiserRaidSpots.Count)]);
                            }
                            else
                            {
                                ships[id].patrolToGridRandom(cruiserSpots[RANDOM.Next(cruiserSpots.Count)]);
                            }
                        }
                        else
                        {
                            if (RANDOM.Next(2) == 1)
                            {
                                ships[id].patrolToGridRandom(asteroidSpots[RANDOM.Next(asteroidSpots.Count)]);
                            }
                            else
                            {
                                ships[id].patrolToGridRandom(cruiserSpots[RANDOM.Next(cruiserSpots.Count)]);
                            }
                        }
                    }
                }
            }

            // blockadePatrols holds only replacement patrols from onLostShip. Each of them was
            // spawned in a blockade sector, so blockadeSectors is non-empty whenever this loop
            // finds one.
            foreach (ulong id in blockadePatrols)
            {
                if (ships.ContainsKey(id))
                {
                    NonPlayerShip ai = ships[id];
                    if (ai.isAtDestination)
                    {
                        ai.patrolToGridRandom(blockadeSectors[RANDOM.Next(blockadeSectors.Count)]);
                    }
                }
            }

            // Science vessels and capitals roam only among scienceDivisionSpots and never join the
            // raid routes.
            foreach (ulong id in scienceVessels)
            {
                if (ships.ContainsKey(id))
                {
                    NonPlayerShip ai = ships[id];
                    if (ai.isAtDestination)
                    {
                        ai.patrolToGridRandom(scienceDivisionSpots[RANDOM.Next(scienceDivisionSpots.Count)]);
                    }
                }
            }

            foreach (ulong id in scienceCapitals)
            {
                if (ships.ContainsKey(id))
                {
                    NonPlayerShip ai = ships[id];
                    if (ai.isAtDestination)
                    {
                        ai.patrolToGridRandom(scienceDivisionSpots[RANDOM.Next(scienceDivisionSpots.Count)]);
                    }
                }
            }

            // spawnTime is 120 s. Each tick, fighters are refilled before cruisers, and science
            // vessels before science capitals, with at most one ship per pair. The timer resets
            // even when a spawn is skipped.
            spawnTimer += elapsed;
            if (spawnTimer > spawnTime)
            {
                spawnTimer = 0;
                // Example: with 40 fighters wanted and 38 alive, and cruisers short as well, this
                // tick adds one fighter and no cruiser.
                if (asteroidFighters.Count < fighterCountPreference)
                {
                    // Fighter refills appear at a cruiser spot and then patrol asteroid spots.
                    Point press = cruiserSpots[RANDOM.Next(cruiserSpots.Count)];
                    // A spawn happens only when both X and Y differ from the player's grid. A spot
                    // sharing one coordinate with the player is skipped for that tick.
                    if (press.X != PLAYER.currentSession.grid.X && press.Y != PLAYER.currentSession.grid.Y)
                    {
                        // Refills draw from orangeZoneShips, so from phase 2 the weighted 13-entry
                        // table applies.
                        int shipType = orangeZoneShips[RANDOM.Next(orangeZoneShips.Count)];

                        ulong id = spawnShip(shipType, press, new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)), 1);
                        asteroidFighters.Add(id);
                        if (ships.ContainsKey(id))
                        {
                            NonPlayerShip ai = ships[id];
                            // Refilled fighters get an outfit and threats but no loot or escorts,
                            // unlike the init2 and init3 fighters.
                            ai.outfit(RANDOM.Next(20, 22));
                            setThreatsToShip(ai);
                            ai.patrolToGridRandom(asteroidSpots);
                        }
                    }
                }
                else if (homeCruisers.Count < cruiserCountPreference)
                {
                    Point press = cruiserSpots[RANDOM.Next(cruiserSpots.Count)];
                    if (press.X != PLAYER.currentSession.grid.X && press.Y != PLAYER.currentSession.grid.Y)
                    {

                        int shipType = homeMediumShips[RANDOM.Next(homeMediumShips.Count)];
                        float capChance = cruiser1CapChance;
                        // Both cap chances are 1, so every phase passes 1 to spawnShip here.
                        if (phase == 2)
                            capChance = cruiser2CapChance;
                        if (phase == 1)
                            capChance = cruiser1CapChance;
                        // capChance is always 1 here, whatever the phase.
                        ulong id = spawnShip(shipType, press, new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)), capChance);
                        homeCruisers.Add(id);
                        if (ships.ContainsKey(id))
                        {
                            NonPlayerShip ai = ships[id];
                            setThreatsToShip(ai);
                            ai.outfit(RANDOM.Next(20, 22));
                            // Refilled cruisers start with a patrol on the whole cruiserSpots
                            // list, whatever the phase.
                            ai.patrolToGridRandom(cruiserSpots);
                            int lootTypeHiVal = 8 + RANDOM.Next(5);
                            // Loot switches from the ssc_a table to ssc_b from phase 2.
                            if (phase < 2)
                            {
                                ai.addLoot(lootTypeHiVal, LootTableType.ssc_a);
                                InventoryItem greyGoo = new InventoryItem(InventoryItemType.grey_goo);
                                greyGoo.stackSize = (uint)(50 + RANDOM.Next(25));
                                ai.addLoot(greyGoo);
                            }
                            else
                            {
                                ai.addLoot(lootTypeHiVal, LootTableType.ssc_b);
                                InventoryItem greyGoo = new InventoryItem(InventoryItemType.grey_goo);
                                greyGoo.stackSize = (uint)(50 + RANDOM.Next(25));
                                ai.addLoot(greyGoo);
                            }
                        }
                    }
                }
                // The science pair is checked separately from the fighter pair, so one tick can
                // add a fighter or cruiser and also a science vessel or capital.
                if (scienceVessels.Count < scienceVesselCountPreference)
                {
                    Point press = scienceDivisionSpots[RANDOM.Next(scienceDivisionSpots.Count)];
                    if (press.X != PLAYER.currentSession.grid.X && press.Y != PLAYER.currentSession.grid.Y)
                    {
                        int type = scienceShips[RANDOM.Next(scienceShips.Count)];
                        ulong id = spawnShip(type, press, new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)), 1);
                        scienceVessels.Add(id);
                        if (ships.ContainsKey(id))
                        {
                            NonPlayerShip ai = ships[id];
                            ai.outfit(RANDOM.Next(22, 25));
                            setThreatsToShip(ai);
                            ai.patrolToGridRandom(scienceDivisionSpots);
                            if (scienceEscortShips.Contains(type))
                            {
                                int lootTypeHiVal = 8 + RANDOM.Next(8);
                                ai.addLoot(lootTypeHiVal, LootTableType.greenzone_escort);
                                InventoryItem greyGoo = new InventoryItem(InventoryItemType.grey_goo);
                                // Refilled science vessels get 50..74 grey goo, less than the
                                // 100..124 that init gives.
                                greyGoo.stackSize = (uint)(50 + RANDOM.Next(25));
                                ai.addLoot(greyGoo);
                            }
                            else
                            {
                                int lootTypeHiVal = 16 + RANDOM.Next(24);
                                ai.addLoot(lootTypeHiVal, LootTableType.greenzone_ship);
                                InventoryItem greyGoo = new InventoryItem(InventoryItemType.grey_goo);
                                greyGoo.stackSize = (uint)(50 + RANDOM.Next(25));
                                ai.addLoot(greyGoo);
                            }
                        }
                    }
                }
                else if (scienceCapitals.Count < scienceCapitalCountPreference)
                {
                    Point press = scienceDivisionSpots[RANDOM.Next(scienceDivisionSpots.Count)];
                    if (press.X != PLAYER.currentSession.grid.X && press.Y != PLAYER.currentSession.grid.Y)
                    {
                        int type = scienceCapitalShips[RANDOM.Next(scienceCapitalShips.Count)];
                        ulong id = spawnShip(type, press, new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)), 1);
                        scienceCapitals.Add(id);
                        if (ships.ContainsKey(id))
                        {
                            NonPlayerShip ai = ships[id];
                            setThreatsToShip(ai);
                            ai.outfit(RANDOM.Next(22, 25));
                            int lootTypeHiVal = 20 + RANDOM.Next(20);
                            ai.addLoot(lootTypeHiVal, LootTableType.greenzone_capital);
                            InventoryItem greyGoo = new InventoryItem(InventoryItemType.grey_goo);
                            greyGoo.stackSize = (uint)(50 + RANDOM.Next(25));
                            ai.addLoot(greyGoo);
                            ai.patrolToGridRandom(scienceDivisionSpots);

                            // A refilled capital brings 1 or 2 escorts, the same as in init, and
                            // each one follows the capital by id.
                            int escortCount = 1 + RANDOM.Next(2);
                            for (int q = 0; q < escortCount; q++)
                            {
                                int escortType = scienceEscortShips[RANDOM.Next(scienceEscortShips.Count)];
                                ulong newAi = spawnShip(escortType, ai.grid, ai.position, 1);
                                scienceEscorts.Add(newAi);
                                if (ships.ContainsKey(newAi))
                                {
                                    ai = ships[newAi];
                                    setThreatsToShip(ai);
                                    ai.outfit(RANDOM.Next(22, 25));
                                    lootTypeHiVal = 6 + RANDOM.Next(6);
                                    ai.addLoot(lootTypeHiVal, LootTableType.greenzone_escort);
                                    greyGoo = new InventoryItem(InventoryItemType.grey_goo);
                                    greyGoo.stackSize = (uint)(50 + RANDOM.Next(25));
                                    ai.addLoot(greyGoo);
                                    ai.escort(id);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every tracked attacker is removed at once, with no check of its grid or goal.
        /// </summary>
        public void despawnAttackers()
        {
            // Runs Count times, taking the head of the list on each pass.
            int max = playerAttackers.Count;
            for (int i = 0; i < max; i++)
            {
                // First() throws on an empty list. The count is taken before the loop, and each
                // pass expects despawnShip to have removed the previous head from playerAttackers.
                despawnShip(playerAttackers.First());
            }
        }

        /// <summary>
        /// Spawns count fighters on the player's grid within ±200 of the spawn point, each with a
        /// 1-in-4 chance of type 34 instead of 33. All get sentinel added and attack the player's
        /// ship. Errors are swallowed, and nothing spawns without a current ship.
        /// </summary>
        public void attackPlayerWithFighters(int count, Vector2 whereSpawn, bool includeMissile)
        {
            try
            {
                if (PLAYER.currentShip != null)
                {
                    // The interdict missile is created, given the player's ship as its target,
                    // placed at whereSpawn and fired in the current session for this faction.
                    if (includeMissile)
                    {
                        Missile m = MISSILEBAG.createMissile(MissileType.interdict);
                        m.target = PLAYER.currentShip;
                        m.rotationAngle = SCREEN_MANAGER.VectorToAngle(m.position - PLAYER.currentShip.position);
                        m.position = whereSpawn;
                        m.sourceFaction = faction;
                        m.grid = PLAYER.currentSession.grid;
                        PLAYER.currentSession.localFireShot(m);
                    }
                    for (int i = 0; i < count; i++)
                    {
                        Vector2 vecSpawn = whereSpawn;
                        // Each fighter is offset by up to ±200 on each axis from whereSpawn.
                        vecSpawn.X += (float)(RANDOM.NextDouble() * 400) - 200;
                        vecSpawn.Y += (float)(RANDOM.NextDouble() * 400) - 200;
                        int type = 33;
                        if (RANDOM.Next(4) == 0)
                        {
                            type++;
                        }
                        ulong id = spawnShip(type, PLAYER.currentSession.grid, vecSpawn, 1);
                        playerAttackers.Add(id);
                        NonPlayerShip ai = ships[id];
                        setThreatsToShip(ai);
                        // sentinel is added directly, so these fighters carry it even in phase 1,
                        // where setThreatsToShip leaves it out.
                        ai.addThreat((ulong)FactionAIType.sentinel);
                        // These fighters attack the player's current ship by id rather than
                        // patrolling.
                        ai.attack(PLAYER.currentShip.id);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The spread is ±200 up to three ships, then ±(count/3)*50 with integer division. For
        /// example, 4 ships give ±50, 9 give ±150, and 12 give ±200. These ships join
        /// playerAttackers, so they follow the same return-and-despawn rule.
        /// </summary>
        public void attackPiratesWithFighters(int count, Vector2 whereSpawn, Vector2 whereGo)
        {
            try
            {
                int range = 200;
                if (count > 3)
                {
                    range =  (count / 3) * 50;
                }
                int spawnSpan = range * 2;
                for (int i = 0; i < count; i++)
                {
                    Vector2 vecSpawn = whereSpawn;
                    vecSpawn.X += (float)(RANDOM.NextDouble() * spawnSpan) - range;
                    vecSpawn.Y += (float)(RANDOM.NextDouble() * spawnSpan) - range;
                    // Types come from orangeZoneShips, so the current phase's asteroid table
                    // applies. Example: in phase 1 every ship is type 33 or 34.
                    ulong id = spawnShip(orangeZoneShips[RANDOM.Next(orangeZoneShips.Count)], PLAYER.currentSession.grid, vecSpawn, 1);

                    playerAttackers.Add(id);
                    NonPlayerShip ai = ships[id];
                    // No sentinel is added, so these ships carry only the three rival threats.
                    ai.addThreat((ulong)FactionAIType.selene_aleph);
                    ai.addThreat((ulong)FactionAIType.gojira_faction);
                    ai.addThreat((ulong)FactionAIType.nex_sequor);
                    // They move to whereGo in the player's grid instead of attacking a set target.
                    ai.patrolTo(PLAYER.currentSession.grid, whereGo);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Distance is measured in grid cells from the configured home grid. The result is true
        /// whenever any relay id is tracked. If none of them is live, the closest-relay fields keep
        /// their previous values.
        /// </summary>
        public bool scanClosestRelay()
        {
            Vector2 home = new Vector2(CONFIG.spHomeGrid.X, CONFIG.spHomeGrid.Y);
            // bestDist's starting value never matters, because firstTime makes the first live
            // relay win before any comparison.
            float bestDist = 1;
            bool firstTime = true;
            foreach (ulong id in relayActors)
            {
                if (ships.ContainsKey(id))
                {
                    NonPlayerShip ai = ships[id];
                    // Example: home (0, 0) with relays at grids (3, 4) and (6, 0) gives distances
                    // 5 and 6, so (3, 4) is chosen.
                    float thisDist = Vector2.Distance(new Vector2(ai.grid.X, ai.grid.Y), home);
                    if (firstTime || thisDist < bestDist)
                    {
                        bestDist = thisDist;
                        firstTime = false;
                        closestRelayGrid = ai.grid;
                        closestRelaySpot = ai.position;
                    }
                }
            }
            return relayActors.Count > 0;
        }

        /// <summary>
        /// The lost id is removed from every tracking list, so an id tracked in several lists is
        /// cleared everywhere. Removing an id that is absent does nothing.
        /// </summary>
        protected override void onLostShip(ulong s)
        {
            // stationDefenders and turrets are not among the lists cleared here.
            playerAttackers.Remove(s);
            asteroidFighters.Remove(s);
            homeCruisers.Remove(s);
            capitals.Remove(s);
            escorts.Remove(s);
            scienceVessels.Remove(s);
            scienceCapitals.Remove(s);
            scienceEscorts.Remove(s);

            if (relayActors.Contains(s))
            {
                // The relay's death is reported before its id leaves relayActors, and only while
                // the id is still tracked, so a second call for the same id reports nothing.
                EVENTS.reportRelayDeath(s);
                relayActors.Remove(s);
            }

            // Every blockade actor loss reports a blockade bust. A replacement patrol spawns on
            // each of the first 20 losses, then with 1-in-3 odds.
            if (blockadeActors.Contains(s))
            {
                EVENTS.bustBlockade();
                if (blockadeDefenseSpawned < 20 || RANDOM.Next(3) == 0)
                {
                    // The replacement is type 88 or type 81 at even odds.
                    int type = 88;
                    if (RANDOM.Next(2) == 0)
                    {
                        type = 81;
                    }
                    // blockadeSectors must be non-empty here, because indexing an empty list
                    // throws.
                    Point where = blockadeSectors[RANDOM.Next(blockadeSectors.Count)];
                    // The replacement avoids the player's grid unless there is only one blockade
                    // sector.
                    while (where == PLAYER.currentSession.grid && blockadeSectors.Count > 1)
                    {
                        where = blockadeSectors[RANDOM.Next(blockadeSectors.Count)];
                    }
                    ulong id = spawnShip(type, where, new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)), 1);
                    blockadeActors.Add(id);
                    blockadePatrols.Add(id);
                    // Example: the 21st loss finds blockadeDefenseSpawned at 20 and spawns a
                    // replacement only on a 1-in-3 roll.
                    blockadeDefenseSpawned++;
                }
            }
            // The lost id is removed after the replacement is added, so the new id is never the
            // one removed.
            blockadeActors.Remove(s);
            blockadePatrols.Remove(s);
            flotillas.Remove(s);
            specialFlotillas.Remove(s);
        }

        /// <summary>
        /// Each list is copied because onLostShip removes entries from these same lists. This
        /// prunes ids whose ships did not survive loading, before any code indexes ships by them.
        /// </summary>
        protected override void postLoadCleanUp()
        {
            // stationDefenders is not part of this sweep. factionUpdate guards its lookups with
            // ContainsKey instead.
            foreach (ulong a in escorts.ToList())
            {
                if (!ships.ContainsKey(a))
                {
                    onLostShip(a);
                }
            }
            foreach (ulong a in turrets.ToList())
            {
                if (!ships.ContainsKey(a))
                {
                    onLostShip(a);
                }
            }
            foreach (ulong a in playerAttackers.ToList())
            {
                if (!ships.ContainsKey(a))
                {
                    onLostShip(a);
                }
            }
            foreach (ulong a in asteroidFighters.ToList())
            {
                if (!ships.ContainsKey(a))
                {
                    onLostShip(a);
                }
            }
            foreach (ulong a in homeCruisers.ToList())
            {
                if (!ships.ContainsKey(a))
                {
                    onLostShip(a);
                }
            }
            foreach (ulong a in capitals.ToList())
            {
                if (!ships.ContainsKey(a))
                {
                    onLostShip(a);
                }
            }
            foreach (ulong a in scienceVessels.ToList())
            {
                if (!ships.ContainsKey(a))
                {
                    onLostShip(a);
                }
            }
            foreach (ulong a in scienceCapitals.ToList())
            {
                if (!ships.ContainsKey(a))
                {
                    onLostShip(a);
                }
            }
            foreach (ulong a in scienceEscorts.ToList())
            {
                if (!ships.ContainsKey(a))
                {
                    onLostShip(a);
                }
            }

            foreach (ulong a in relayActors.ToList())
            {
                if (!ships.ContainsKey(a))
                {
                    onLostShip(a);
                }
            }
            foreach (ulong a in blockadeActors.ToList())
            {
                if (!ships.ContainsKey(a))
                {
                    onLostShip(a);
                }
            }
            foreach (ulong a in blockadePatrols.ToList())
            {
                if (!ships.ContainsKey(a))
                {
                    onLostShip(a);
                }
            }

            // Only flotillas is swept here. updateFlotillas drops dead flagships from
            // specialFlotillas by itself.
            foreach (ulong a in flotillas.ToList())
            {
                if (!ships.ContainsKey(a))
                {
                    onLostShip(a);
                }
            }
        }

        /// <summary>
        /// Every zone list is loaded from a data file with the same (280, -200) point passed in.
        /// The paths are relative to the working directory, so the game must run from its install
        /// folder.
        /// </summary>
        private void makePaths()
        {
            string filename = Path.Combine(Directory.GetCurrentDirectory(), "Data", "yellowzone2.dat");
            // Each call replaces the list object, not its contents, so a reload starts from the
            // file data rather than appending to it.
            asteroidSpots = BACKDROP.getPointList(new Point(280, -200), filename);

            filename = Path.Combine(Directory.GetCurrentDirectory(), "Data", "greyzone2.dat");
            cruiserSpots = BACKDROP.getPointList(new Point(280, -200), filename);

            filename = Path.Combine(Directory.GetCurrentDirectory(), "Data", "redzone2.dat");
            cruiserRaidSpots = BACKDROP.getPointList(new Point(280, -200), filename);

            filename = Path.Combine(Directory.GetCurrentDirectory(), "Data", "greyspawns.dat");
            spawnSpots = BACKDROP.getPointList(new Point(280, -200), filename);

            filename = Path.Combine(Directory.GetCurrentDirectory(), "Data", "greenzone.dat");
            scienceDivisionSpots = BACKDROP.getPointList(new Point(280, -200), filename);

        }

        /// <summary>
        /// spawnTimer, despawningMiners, the zone point lists and the closest-relay fields are not
        /// written. After loading they restart, are reloaded by makePaths or are recomputed.
        /// </summary>
        public override void writeFactionData(BinaryWriter w)
        {
            // The three leading values and every field after them must stay in the exact order
            // readData2 reads them. The constructor's switch picks a reader from one UInt32, so
            // adding or moving a field here without changing the reader shifts every later read.
            w.Write(14u);
            w.Write(20u);
            w.Write(52u);
            // initialized is saved, so a loaded faction skips the body of init.
            w.Write(initialized);
            w.Write(phase);

            // The six preferences are written as Int32 in this order. readData2 reads all six,
            // while readData1 expects only the first five.
            w.Write(fighterCountPreference);
            w.Write(cruiserCountPreference);
            w.Write(capitalCountPreference);
            w.Write(scienceVesselCountPreference);
            w.Write(scienceCapitalCountPreference);
            w.Write(largeCruiserCountPreference);

            // Each in-grid spot is written as two floats and each grid as two Int32 values, and
            // every reader rebuilds them in that pairing.
            w.Write(systemGateSpot.X);
            w.Write(systemGateSpot.Y);
            w.Write(gateSystem.X);
            w.Write(gateSystem.Y);

            w.Write(dataCenterId);
            w.Write(dataSpot.X);
            w.Write(dataSpot.Y);
            w.Write(dataSystem.X);
            w.Write(dataSystem.Y);

            w.Write(missileBossSpot.X);
            w.Write(missileBossSpot.Y);
            w.Write(missileBossSystem.X);
            w.Write(missileBossSystem.Y);

            w.Write(droneBossSpot.X);
            w.Write(droneBossSpot.Y);
            w.Write(droneBossSystem.X);
            w.Write(droneBossSystem.Y);

            w.Write(shipyardID);
            w.Write(shipyard1.X);
            w.Write(shipyard1.Y);
            w.Write(shipyard1pos.X);
            w.Write(shipyard1pos.Y);

            // Each list is written as an Int32 count followed by its items, the shape every reader
            // loop expects.
            w.Write(yard1Patrols.Count);
            foreach (Vector2 v in yard1Patrols)
            {
                w.Write(v.X);
                w.Write(v.Y);
            }

            // The type tables are saved as they stand, so a phase-two or phase-three pool survives
            // a second-draft reload without being rebuilt.
            w.Write(orangeZoneShips.Count);
            foreach (int t in orangeZoneShips)
            {
                w.Write(t);
            }

            w.Write(homeMediumShips.Count);
            foreach (int t in homeMediumShips)
            {
                w.Write(t);
            }

            w.Write(bigShips.Count);
            foreach (int t in bigShips)
            {
                w.Write(t);
            }

            w.Write(scienceShips.Count);
            foreach (int t in scienceShips)
            {
                w.Write(t);
            }

            w.Write(scienceCapitalShips.Count);
            foreach (int t in scienceCapitalShips)
            {
                w.Write(t);
            }

            w.Write(scienceEscortShips.Count);
            foreach (int t in scienceEscortShips)
            {
                w.Write(t);
            }

            // Ship id lists are written as UInt64 values in list order.
            w.Write(asteroidFighters.Count);
            foreach (ulong id in asteroidFighters)
            {
                w.Write(id);
            }

            w.Write(homeCruisers.Count);
            foreach (ulong id in homeCruisers)
            {
                w.Write(id);
            }

            w.Write(capitals.Count);
            foreach (ulong id in capitals)
            {
                w.Write(id);
            }

            w.Write(escorts.Count);
            foreach (ulong id in escorts)
            {
                w.Write(id);
            }

            w.Write(playerAttackers.Count);
            foreach (ulong id in playerAttackers)
            {
                w.Write(id);
            }

            w.Write(stationDefenders.Count);
            foreach (ulong id in stationDefenders)
            {
                w.Write(id);
            }

            w.Write(turrets.Count);
            foreach (ulong id in turrets)
            {
                w.Write(id);
            }

            w.Write(scienceVessels.Count);
            foreach (ulong id in scienceVessels)
            {
                w.Write(id);
            }

            w.Write(scienceCapitals.Count);
            foreach (ulong id in scienceCapitals)
            {
                w.Write(id);
            }

            w.Write(scienceEscorts.Count);
            foreach (ulong id in scienceEscorts)
            {
                w.Write(id);
            }

            // The threat array is saved, so a faction saved while enraged loads with sentinel
            // still in its threats.
            w.Write(threats.Length);
            foreach (ulong threat in threats)
            {
                w.Write(threat);
            }

            // Each true written before a section is the flag the readers test before reading that
            // section. Blockades, flotillas and relays are nested in that order, so a reader stops
            // cleanly at the first false.
            w.Write(true);
            w.Write(blockadeSectors.Count);
            foreach (Point p in blockadeSectors)
            {
                w.Write(p.X);
                w.Write(p.Y);
            }

            w.Write(blockadeActors.Count);
            foreach (ulong id in blockadeActors)
            {
                w.Write(id);
            }

            w.Write(blockadePatrols.Count);
            foreach (ulong id in blockadePatrols)
            {
                w.Write(id);
            }

            // blockadeDefenseSpawned closes the blockade section, right before the flotilla flag.
            w.Write(blockadeDefenseSpawned);

            w.Write(true);
            // Flotilla data is written by writeFlotillaData and read back by readFlotillaData
            // inside the matching nested section.
            writeFlotillaData(w);

            w.Write(true);
            w.Write(relayActors.Count);
            foreach (ulong id in relayActors)
            {
                w.Write(id);
            }

            // This closing false is the value readData1 and readData2 consume with a bare
            // ReadBoolean after the relay list, so it must stay even though nothing is gated on
            // it.
            w.Write(false);
        }
        /// <summary>
        /// This reads the older layout, which has no largeCruiserCountPreference. fixupSaveData
        /// rolls that value afterwards, so it must run after this method and not before.
        /// </summary>
        private void readData1(BinaryReader r)
        {
            // Fields are read in the same order the writer uses, minus
            // largeCruiserCountPreference.
            initialized = r.ReadBoolean();
            phase = r.ReadInt32();

            fighterCountPreference = r.ReadInt32();
            cruiserCountPreference = r.ReadInt32();
            capitalCountPreference = r.ReadInt32();
            scienceVesselCountPreference = r.ReadInt32();
            scienceCapitalCountPreference = r.ReadInt32();

            systemGateSpot = new Vector2(r.ReadSingle(), r.ReadSingle());
            gateSystem = new Point(r.ReadInt32(), r.ReadInt32());

            dataCenterId = r.ReadUInt64();
            dataSpot = new Vector2(r.ReadSingle(), r.ReadSingle());
            dataSystem = new Point(r.ReadInt32(), r.ReadInt32());

            missileBossSpot = new Vector2(r.ReadSingle(), r.ReadSingle());
            missileBossSystem = new Point(r.ReadInt32(), r.ReadInt32());

            droneBossSpot = new Vector2(r.ReadSingle(), r.ReadSingle());
            droneBossSystem = new Point(r.ReadInt32(), r.ReadInt32());

            shipyardID = r.ReadUInt64();
            shipyard1 = new Point(r.ReadInt32(), r.ReadInt32());
            shipyard1pos = new Vector2(r.ReadSingle(), r.ReadSingle());

            // The lists are appended to, not cleared, so they must be empty when reading starts.
            int count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                yard1Patrols.Add(new Vector2(r.ReadSingle(), r.ReadSingle()));
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                orangeZoneShips.Add(r.ReadInt32());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                homeMediumShips.Add(r.ReadInt32());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                bigShips.Add(r.ReadInt32());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                scienceShips.Add(r.ReadInt32());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                scienceCapitalShips.Add(r.ReadInt32());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                scienceEscortShips.Add(r.ReadInt32());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                // Ids are read back without checking ships. postLoadCleanUp later prunes any whose
                // ships did not load.
                asteroidFighters.Add(r.ReadUInt64());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                homeCruisers.Add(r.ReadUInt64());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                capitals.Add(r.ReadUInt64());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                escorts.Add(r.ReadUInt64());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                playerAttackers.Add(r.ReadUInt64());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                stationDefenders.Add(r.ReadUInt64());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                turrets.Add(r.ReadUInt64());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                scienceVessels.Add(r.ReadUInt64());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                scienceCapitals.Add(r.ReadUInt64());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                scienceEscorts.Add(r.ReadUInt64());
            }

            count = r.ReadInt32();
            // The threat array is replaced outright, so threats set by the constructor chain are
            // overwritten by the saved list.
            threats = new ulong[count];
            for (int i = 0; i < count; i++)
            {
                threats[i] = r.ReadUInt64();
            }

            // The optional sections nest: blockade data gates the flotilla flag, and the flotilla
            // flag gates the relay flag. A save that ends early simply leaves the later lists
            // empty.
            if (r.ReadBoolean())
            {
                count = r.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    blockadeSectors.Add(new Point(r.ReadInt32(), r.ReadInt32()));
                }

                count = r.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    blockadeActors.Add(r.ReadUInt64());
                }

                count = r.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    blockadePatrols.Add(r.ReadUInt64());
                }

                // The defense counter is restored, so replacement odds carry on from where they
                // were saved.
                blockadeDefenseSpawned = r.ReadInt32();

                if (r.ReadBoolean())
                {
                    // The flotilla section sits inside the blockade section, so a save without
                    // blockade data also has no flotilla or relay data.
                    readFlotillaData(r);
                    if (r.ReadBoolean())
                    {
                        count = r.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            relayActors.Add(r.ReadUInt64());
                        }

                        // This consumes the trailing flag the writer emits after the relay list,
                        // which keeps the stream aligned.
                        r.ReadBoolean();
                    }
                }

            }
        }

        /// <summary>
        /// This reader matches writeFactionData field for field, including
        /// largeCruiserCountPreference after the five other preferences.
        /// </summary>
        private void readData2(BinaryReader r)
        {
            initialized = r.ReadBoolean();
            phase = r.ReadInt32();

            fighterCountPreference = r.ReadInt32();
            cruiserCountPreference = r.ReadInt32();
            capitalCountPreference = r.ReadInt32();
            scienceVesselCountPreference = r.ReadInt32();
            scienceCapitalCountPreference = r.ReadInt32();
            // This is the one field that the first-draft layout lacks.
            largeCruiserCountPreference = r.ReadInt32();

            systemGateSpot = new Vector2(r.ReadSingle(), r.ReadSingle());
            gateSystem = new Point(r.ReadInt32(), r.ReadInt32());

            dataCenterId = r.ReadUInt64();
            dataSpot = new Vector2(r.ReadSingle(), r.ReadSingle());
            dataSystem = new Point(r.ReadInt32(), r.ReadInt32());

            missileBossSpot = new Vector2(r.ReadSingle(), r.ReadSingle());
            missileBossSystem = new Point(r.ReadInt32(), r.ReadInt32());

            droneBossSpot = new Vector2(r.ReadSingle(), r.ReadSingle());
            droneBossSystem = new Point(r.ReadInt32(), r.ReadInt32());

            shipyardID = r.ReadUInt64();
            shipyard1 = new Point(r.ReadInt32(), r.ReadInt32());
            shipyard1pos = new Vector2(r.ReadSingle(), r.ReadSingle());

            // The lists are appended to here as well, so they must be empty when reading starts.
            int count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                yard1Patrols.Add(new Vector2(r.ReadSingle(), r.ReadSingle()));
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                orangeZoneShips.Add(r.ReadInt32());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                homeMediumShips.Add(r.ReadInt32());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                bigShips.Add(r.ReadInt32());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                scienceShips.Add(r.ReadInt32());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                scienceCapitalShips.Add(r.ReadInt32());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                scienceEscortShips.Add(r.ReadInt32());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                asteroidFighters.Add(r.ReadUInt64());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                homeCruisers.Add(r.ReadUInt64());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                capitals.Add(r.ReadUInt64());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                escorts.Add(r.ReadUInt64());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                playerAttackers.Add(r.ReadUInt64());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                stationDefenders.Add(r.ReadUInt64());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                turrets.Add(r.ReadUInt64());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                scienceVessels.Add(r.ReadUInt64());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                scienceCapitals.Add(r.ReadUInt64());
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                scienceEscorts.Add(r.ReadUInt64());
            }

            count = r.ReadInt32();
            // As in readData1, the saved threat array replaces the one set before loading.
            threats = new ulong[count];
            for (int i = 0; i < count; i++)
            {
                threats[i] = r.ReadUInt64();
            }

            // Same nested optional sections as readData1: blockades, then flotillas, then relays.
            if (r.ReadBoolean())
            {
                count = r.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    blockadeSectors.Add(new Point(r.ReadInt32(), r.ReadInt32()));
                }

                count = r.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    blockadeActors.Add(r.ReadUInt64());
                }

                count = r.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    blockadePatrols.Add(r.ReadUInt64());
                }

                blockadeDefenseSpawned = r.ReadInt32();

                if (r.ReadBoolean())
                {
                    readFlotillaData(r);
                    if (r.ReadBoolean())
                    {
                        count = r.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            relayActors.Add(r.ReadUInt64());
                        }

                        // This consumes the writer's final false, so the stream ends exactly after
                        // this faction's data.
                        r.ReadBoolean();
                    }
                }

            }
        }
    }
}
