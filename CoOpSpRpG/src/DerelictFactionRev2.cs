/*
 * Runs a derelict faction that turns a sector's interest values into turrets, gate defenders,
 * standalone stations and "#"-tagged dungeons, and then drives those dungeons, gates, returning
 * miners and flotillas on every update. The generation overrides build world actors directly and
 * push finished dungeons onto a concurrent queue. factionUpdate drains that queue into a per-grid
 * dictionary and a rotating queue, spawns a dungeon's contents when the player ship's scan reaches
 * it, springs ambush rooms on later contacts, and clears completed dungeons that have gone unseen
 * elsewhere. A room-entered event turns nearby gates active when the player enters a data center.
 * Gate lists, defenders with their anchors, dungeons, the spawn counter and flotilla data go to a
 * binary save and come back in the same fixed order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// Builds on FactionControllerRev2, whose ships, flotillas, specialFlotillas, faction, world
    /// and initialized members, and whose spawnShip, spawnUnmanagedShip and despawnShip helpers,
    /// are used throughout. This class adds dungeon, gate and miner bookkeeping on top of them.
    /// </summary>
    public class DerelictFactionRev2 : FactionControllerRev2
    {
        /// <summary>
        /// Outer key is the grid a dungeon sits in, inner key is the id taken from a "#" part of an
        /// interest value. triggerSessionDungeons finds dungeons only through this map, so a
        /// dungeon acts only after registerGeneratedDungeons or readData2 has stored it here.
        /// </summary>
        Dictionary<Point, Dictionary<string, Dungeon>> dungeons = new Dictionary<Point, Dictionary<string, Dungeon>>();
        /// <summary>
        /// Flat list that registerGeneratedDungeons appends to alongside the grid map. A dungeon
        /// whose grid and id repeat an earlier one replaces it in the map but stays here too.
        /// </summary>
        List<Dungeon> allDungeons = new List<Dungeon>();
        /// <summary>
        /// Passed unchanged as the last argument of every spawnUnmanagedShip call in
        /// generateGridShips.
        /// </summary>
        const float capChance = 0.4f;

        /// <summary>
        /// Filled at the end of generateGridStations and drained by registerGeneratedDungeons.
        /// Dungeons waiting here are not yet in the map, the rotating queue or the save.
        /// </summary>
        ConcurrentQueue<Dungeon> generatedDungeons = new ConcurrentQueue<Dungeon>();
        /// <summary>
        /// Ids added by playerRoomEntered, which stores the player's current ship id here. The list
        /// is saved and reloaded, and nothing in this class removes from it.
        /// </summary>
        List<ulong> activeGates = new List<ulong>();
        /// <summary>
        /// Ids of gate stations created for "gate_a_inactive" values in generateGridStations.
        /// playerRoomEntered removes the player's current ship id from it when a gate activates.
        /// </summary>
        List<ulong> inactiveGates = new List<ulong>();

        /// <summary>
        /// Miner ids waiting to dock and despawn. updateMiningReturn handles only the head each
        /// tick and puts unfinished miners back at the tail, so the queue acts as a round robin.
        /// </summary>
        Queue<ulong> despawningMiners = new Queue<ulong>();

        /// <summary>
        /// Leaders spawned for "gatepatrol" values. updateGatePatrols reads
        /// gateDefenseLocations[id] for each of them, so every id here needs an anchor in the
        /// dictionary below. generateGridShips adds both together, and onLostShip removes both
        /// together.
        /// </summary>
        List<ulong> gateDefenders = new List<ulong>();
        /// <summary>
        /// Anchor point for each gate defender: the unmodified interest point, not the randomised
        /// spot where the leader actually spawned.
        /// </summary>
        Dictionary<ulong, Vector2> gateDefenseLocations = new Dictionary<ulong, Vector2>();

        /// <summary>
        /// Set after the phase-3 event spawns and possibly cleared by later orange spawns in
        /// spawnStuff. writeFactionData does not save it, so after a load it starts false again.
        /// </summary>
        bool spawnedPhase3 = false;
        /// <summary>
        /// Counts calls to spawnStuff. spawnGenericMonsterDungeon reads it before the increment, so
        /// the first dungeon sees 0. Values below 2 force patrol type 65 and values above 3 make
        /// every turret set spawn.
        /// </summary>
        int dungeonsSpawned = 0;

        /// <summary>
        /// Rotating queue of every registered or loaded dungeon. updateDungeons dequeues and
        /// re-enqueues each entry, so entries are only dropped by the Clear in readData2.
        /// </summary>
        Queue<Dungeon> dungeonQueue = new Queue<Dungeon>();

        /// <summary>
        /// Null until makePaths runs. spawnRoamingFlotilla and updateFlotillas index it with
        /// RANDOM.Next(spawnSpots.Count), so it must also hold at least one point by then.
        /// </summary>
        List<Point> spawnSpots;

        /// <summary>
        /// Hooks the room trigger so that entering a data center can activate a nearby gate.
        /// </summary>
        public DerelictFactionRev2(WorldRev3 w, ulong f)
            : base(w, f)
        {
            // The new-game constructor subscribes before makePaths, the loading one after it.
            // playerRoomEntered does not read spawnSpots, so either order works.
            EVENTS.triggerRoomEntered += playerRoomEntered;
            makePaths();
        }

        /// <summary>
        /// The base constructor reads its own part of the stream first. This constructor then reads
        /// one uint tag and the derelict-specific data, and that order must match what
        /// writeFactionData emits after the base's part.
        /// </summary>
        public DerelictFactionRev2(List<Puppet> p, WorldRev3 w, BinaryReader r, ulong f)
            : base(p, w, r, f)
        {
            // spawnSpots must be filled before any flotilla is spawned or updated, because both
            // pick random entries from it.
            makePaths();
            EVENTS.triggerRoomEntered += playerRoomEntered;
            // The save-type tag selects the reader. An unknown tag reads nothing further, and the
            // faction keeps its defaults.
            switch ((BinarySaveDataType)(r.ReadUInt32()))
            {
                // The first-draft layout carries only the initialized flag.
                case BinarySaveDataType.derelict_faction_first_draft:
                    readData1(r);
                    break;
                // The second-draft layout is the one writeFactionData currently writes.
                case BinarySaveDataType.derelict_faction_second_draft:
                    readData2(r);
                    break;
            }
        }

        /// <summary>
        /// When the player enters a "data_center" room within 500 units of a "gate_" point of
        /// interest, this stores the gate and switches its lights, terrain values, map icons and
        /// state to active.
        /// </summary>
        void playerRoomEntered(Object sender)
        {
            // The room is recognised only by its name. The gate itself is located below, by
            // distance between the player ship and each interest point in the session.
            if ((sender as QuestTriggerRoom).roomName == "data_center" && PLAYER.currentShip != null && PLAYER.currentSession != null &&
                PLAYER.currentSession.pointsOfInterest != null)
            {
                // Every interest point within 500 units whose value contains "gate_" runs the
                // whole activation body again. Two such points near the ship therefore store the
                // gate twice and repeat the icon and terrain swaps.
                for (int i = 0; i < PLAYER.currentSession.pointsOfInterest.Length; i++)
                {
                    // valuesOfInterest is indexed in parallel with pointsOfInterest, so both
                    // arrays must keep the same length.
                    if (Vector2.Distance(PLAYER.currentSession.pointsOfInterest[i], PLAYER.currentShip.position) < 500 &&
                        PLAYER.currentSession.valuesOfInterest[i].Contains("gate_"))
                    {
                        // Records the gate by the session grid and the player ship's current
                        // position, not by the interest point's position.
                        CHARACTER_DATA.storeGate(PLAYER.currentSession.grid, PLAYER.currentShip.position, 1);
                        // The quest is added on every activation while gateFoundDialogue stays
                        // false. This method never sets that flag, so repeated entries before it
                        // flips each add another GateFoundQuest.
                        if (PLAYER.currentGame != null && !PLAYER.currentGame.gateFoundDialogue)
                        {
                            PLAYER.currentGame.activeQuests.Add(new GateFoundQuest());
                        }
                        // Turns the current cosm's flicker override off as part of the activation.
                        PROCESS_REGISTER.currentCosm.flickerOverride = false;
                        // Slot [0][15] matches the art, bump and spec slots that
                        // generateGridStations gives to gate_a_inactive stations. This emit map is
                        // the one those stations start without.
                        Texture2D emit = SCREEN_MANAGER.BackdropEmit[0][15];
                        // The player ship's emit buffer is overwritten only when its length
                        // matches the texture. A size mismatch would make GetData throw.
                        if (emit != null && PLAYER.currentShip.emitD.Length == emit.Width * emit.Height)
                        {
                            // GetData fills the ship's CPU-side colour array first. SetData then
                            // uploads that same array to the ship's emit texture, so swapping the
                            // two calls would upload the old colours.
                            emit.GetData<Color>(PLAYER.currentShip.emitD);
                            PLAYER.currentShip.emit.SetData<Color>(PLAYER.currentShip.emitD);
                        }

                        if (PLAYER.currentSession.terrainInfo != null)
                        {
                            // The terrain data is rewritten before valuesOfInterest is re-read
                            // from it. Reversing these steps would leave the session holding the
                            // old "gate_a_inactive" strings.
                            PLAYER.currentSession.terrainInfo.replacePointValues("gate_a_inactive", "gate_a_active");
                            // Re-reads the interest values after the replacement, so the session
                            // sees "gate_a_active" in place of "gate_a_inactive".
                            PLAYER.currentSession.valuesOfInterest = PLAYER.currentSession.terrainInfo.interestValues;
                            // The session's gate name now reads "gate_a_active", matching the
                            // replaced interest values.
                            PLAYER.currentSession.gateName = "gate_a_active";
                        }

                        // Map icons for the whole grid. Every "gate_a_inactive" icon in it is
                        // swapped, not only the one near the player.
                        List<POEIcon> icons = PLAYER.currentWorld.getIcons(PLAYER.currentSession.grid);

                        // The swap needs the "gate_a_active" template from BACKDROP.interestIcons.
                        // Without it the icons keep their inactive look while the terrain values
                        // still change.
                        if (icons != null && BACKDROP.interestIcons.ContainsKey("gate_a_active"))
                        {
                            for (int j = 0; j < icons.Count; j++)
                            {
                                if (icons[j].flag == "gate_a_inactive")
                                {
                                    // This is assumed to be a struct that is copied on read (the
                                    // copy-on-read behaviour is not shown). The copy's flag and
                                    // position are set before it is stored back into the list.
                                    POEIcon fold = BACKDROP.interestIcons["gate_a_active"];
                                    // Only the flag and the position come from the old icon. Every
                                    // other field comes from the template.
                                    fold.flag = "gate_a_active";
                                    fold.position = icons[j].position;
                                    icons[j] = fold;
                                }
                            }
                        }
                        // The current ship id moves from the inactive list to the active list. The
                        // Contains check keeps the id from being added twice and limits the alert
                        // to the first activation.
                        inactiveGates.Remove(PLAYER.currentShip.id);
                        if (!activeGates.Contains(PLAYER.currentShip.id))
                        {
                            activeGates.Add(PLAYER.currentShip.id);
                            SCREEN_MANAGER.alerts.Enqueue("Gate activated");
                        }
                       
                    }
                }
            }
        }

        /// <summary>
        /// Returns the dungeon whose id appears in the interest value as a "#"-marked part
        /// separated by "_". For example, "room_#7_a" with grid p returns dungeons[p]["7"]. It
        /// returns null when nothing matches.
        /// </summary>
        Dungeon getDungeon(Point p, string s)
        {
            // A grid with no dungeons, or a value with no '#', returns null at once without
            // splitting the string.
            if (dungeons.ContainsKey(p) && s.Contains('#'))
            {
                string[] subs = s.Split('_');

                for (int i = 0; i < subs.Length; i++)
                {
                    if (subs[i].Contains('#'))
                    {
                        // Trim('#') removes only leading and trailing '#' characters. For example,
                        // "#12#" gives "12", while "1#2" keeps its inner '#' and will not match an
                        // id built the same way from "#12".
                        string sub = subs[i].Trim('#');
                        if (dungeons[p].ContainsKey(sub))
                        {
                            // The first "#"-marked part that names a known dungeon wins. Later '#'
                            // parts of the same value are not looked at.
                            return dungeons[p][sub];
                        }
                    }
                }
            }
            // Also reached when every '#' part names an id that is unknown in this grid.
            return null;
        }

        /// <summary>
        /// Chooses what to spawn in a dungeon that has not been occupied yet. Every call increments
        /// dungeonsSpawned, and later spawns read that counter to make later dungeons harder.
        /// </summary>
        void spawnStuff(Dungeon d)
        {
            // A biome with no case here spawns nothing and leaves occupied false.
            // triggerSessionDungeons then calls spawnStuff again on every later tick in range, and
            // each of those calls still raises dungeonsSpawned.
            switch (d.biome)
            {
                // The orange case reads PLAYER.currentGame.phase directly, so it runs with a game
                // loaded.
                case DungeonBiome.orange:
                    // The phase-3 start event fires at most once while spawnedPhase3 is true. It
                    // needs the game to be in phase 2, more than 20 exclusions, event locations
                    // and at least one room spot.
                    if (PLAYER.currentGame.phase == 2 && CHARACTER_DATA.exclusionsCount() > 20&&
                        !spawnedPhase3 && d.eventLocations != null && d.eventLocations.Count > 0 && d.roomSpots != null && d.roomSpots.Count > 0)
                    {
                        // spawnPhase3StartStuff picks from eventLocations. The eventLocations
                        // count check in the condition above is what keeps that pick in range.
                        spawnPhase3StartStuff(d);
                        spawnedPhase3 = true;
                    }
                    else
                    {
                        if (spawnedPhase3)
                        {
                            // After the phase-3 event, each later orange spawn keeps the flag with
                            // only a 20% chance. Once the flag clears, the event can fire again.
                            spawnedPhase3 = RANDOM.chance(0.2);
                        }
                        // Roughly 1 in 5 orange dungeons that have event locations become a
                        // cornered-hauler scene. The rest become generic monster dungeons.
                        if (RANDOM.Next(5) == 0 && d.eventLocations != null && d.eventLocations.Count>0)
                        {
                            // Reached only when eventLocations is non-empty, which
                            // spawnCorneredHaulerDungeon needs for its random pick.
                            spawnCorneredHaulerDungeon(d);
                        }
                        else
                        {
                            // Also the fallback when the 1-in-5 roll hits but the dungeon has no
                            // event locations.
                            spawnGenericMonsterDungeon(d);
                        }
                    }
                    break;
                // Red is the biome that generateGridStations sets for "#" station values with a
                // "p" part.
                case DungeonBiome.red:
                    
                    // Unlike the orange branch, a red dungeon becomes a fort every time, with no
                    // roll.
                    spawnPirateFort(d);
                    break;
            }
            // The increment comes after the spawn, so each spawn method sees the number of earlier
            // spawns. The first dungeon sees 0 and the fifth sees 4.
            dungeonsSpawned++;
        }

        /// <summary>
        /// Places four escorts of type 33 or 34 within 500 units of a random event location, plus a
        /// damaged boss at that exact spot carrying 144 gold wire. The boss is then shown through
        /// the phase-3 quest.
        /// </summary>
        void spawnPhase3StartStuff(Dungeon d)
        {
            // Marking the dungeon occupied first means later contacts go to the eventType switch
            // in triggerSessionDungeons instead of spawning again. phase_3_start_discovery has no
            // case there, so later contacts do nothing more.
            d.occupied = true;
            d.age = 0;
            d.timeSinceSeen = 0;
            d.eventType = DungeonEventType.phase_3_start_discovery;

            // A single event location is chosen, and all five ships gather around it.
            Vector2 spot = d.eventLocations[RANDOM.Next(d.eventLocations.Count)];
            Vector2 modifier = RANDOM.squareVector(500);

            // 33 + RANDOM.Next(2) gives type 33 or 34, picked again for each escort. Each escort
            // also gets its own fresh offset around the same spot.
            ulong id = spawnShip(33 + RANDOM.Next(2), d.location, spot + modifier);
            NonPlayerShip np = ships[id];
            // Each escort is outfitted at 20 and given threats 2 and 4. The boss below uses 10 and
            // threats 2, 3 and 5.
            np.outfit(20f);
            np.addThreat(2);
            np.addThreat(4);

            modifier = RANDOM.squareVector(500);
            id = spawnShip(33 + RANDOM.Next(2), d.location, spot + modifier);
            np = ships[id];
            np.outfit(20f);
            np.addThreat(2);
            np.addThreat(4);

            modifier = RANDOM.squareVector(500);
            id = spawnShip(33 + RANDOM.Next(2), d.location, spot + modifier);
            np = ships[id];
            np.outfit(20f);
            np.addThreat(2);
            np.addThreat(4);

            modifier = RANDOM.squareVector(500);
            id = spawnShip(33 + RANDOM.Next(2), d.location, spot + modifier);
            np = ships[id];
            np.outfit(20f);
            np.addThreat(2);
            np.addThreat(4);

            // The boss is placed exactly on the event spot with no offset. The extra 0f argument
            // is one the escorts do not pass.
            id = spawnShip(62, d.location, spot, 0f);
            NonPlayerShip boss = ships[id];
            boss.outfit(10f);
            boss.addThreat(2);
            boss.addThreat(3);
            boss.addThreat(5);

            // The boss is pre-damaged by 500 before its 144 gold wire are added.
            boss.damage(500);

            boss.addCargoByType(InventoryItemType.gold_wire, 144);

            // Reuses an existing phase-3 quest when there is one, so the player never has two
            // copies of it.
            bool add = true;
            // Quests are matched by their name string and then cast to Phase3StartQuest. The loop
            // breaks after the first match, so only that quest is shown the new boss.
            foreach(var quest in PLAYER.currentGame.activeQuests)
            {
                if (quest.name == "phase_3_start")
                {
                    add = false;
                    (quest as Phase3StartQuest).showShip(id);
                    break;
                }
            }
            if (add)
            {
                // The quest is added to activeQuests before showShip is called on it.
                var q = new Phase3StartQuest();
                PLAYER.currentGame.activeQuests.Add(q);
                q.showShip(id);
            }
        }

        /// <summary>
        /// Places a damaged hauler full of goods, plus two turrets on patrol route "0". The dungeon
        /// is marked completed at once, so it can be cleared after an hour unseen.
        /// </summary>
        void spawnCorneredHaulerDungeon(Dungeon d)
        {
            // completed is set at spawn time, so this dungeon never waits for the player to finish
            // anything. Once the player is in another grid and the dungeon has been unseen for
            // more than 3600, updateDungeons clears it. static_prespawn has no case in
            // triggerSessionDungeons, so later contacts do nothing.
            d.occupied = true;
            d.age = 0;
            d.timeSinceSeen = 0;
            d.eventType = DungeonEventType.static_prespawn;
            d.completed = true;
            
            Vector2 spot = d.eventLocations[RANDOM.Next(d.eventLocations.Count)];
            // The hauler type is fixed at 24, with no roll.
            int h = 24;

            ulong id = spawnShip(h, d.location, spot);
            NonPlayerShip np = ships[id];
            np.outfit(20f);
            np.addThreat(4);
            // Cargo is filled before the 3000 damage is applied. The hauler is tracked on the
            // dungeon, so clearing the dungeon can remove it with the turrets.
            np.fillWithCargo(InventoryItemType.consumer_goods);
            np.damage(3000);
            d.trackShip(id);

            // Without a patrol route "0", the hauler spawns alone and the station fill below still
            // runs.
            if (d.patrolPoints != null && d.patrolPoints.ContainsKey("0"))
            {
                List<Vector2> br = d.patrolPoints["0"];
                int index = RANDOM.Next(br.Count);
                spot = br[index];

                // Each of RANDOM.Next(3)'s results maps to one type: 0 gives 63, 1 gives 62 and 2
                // gives 61.
                int k = RANDOM.Next(3);
                switch (k)
                {
                    case 0:
                        k = 63;
                        break;
                    case 1:
                        k = 62;
                        break;
                    case 2:
                        k = 61;
                        break;
                }

                ulong turret = spawnShip(k, d.location, spot);
                np = ships[turret];
                np.addThreat(2);
                np.addThreat(3);
                // Besides threats 2, 3 and 5, the turret also lists this faction's own id as a
                // threat.
                np.addThreat(faction);
                np.addThreat(5);
                np.damage(100);
                // Each turret is given its own id as an attack target.
                np.attack(turret);
                // When no room is tagged "0", the loop finds nothing and aggroRadius keeps
                // whatever spawnShip gave it.
                if (d.roomSizes != null)
                {
                    // The aggro radius is half the size of the first room tagged "0". roomTags is
                    // indexed in parallel with roomSizes.
                    for(int i = 0; i<d.roomSizes.Count; i++)
                    {
                        if (d.roomTags[i] == "0")
                        {
                            np.aggroRadius = d.roomSizes[i] / 2;
                            break;
                        }
                    }
                }
                d.trackShip(turret);

                // The second turret picks its spot independently, so it can land on the same point
                // as the first.
                index = RANDOM.Next(br.Count);
                spot = br[index];

                // The second turret's type is fixed at 60. Unlike the first, it is not
                // pre-damaged.
                k = 60;

                turret = spawnShip(k, d.location, spot);
                np = ships[turret];
                np.addThreat(2);
                np.addThreat(3);
                np.addThreat(faction);
                np.addThreat(5);
                np.attack(turret);
                if (d.roomSizes != null)
                {
                    for (int i = 0; i < d.roomSizes.Count; i++)
                    {
                        if (d.roomTags[i] == "0")
                        {
                            np.aggroRadius = d.roomSizes[i] / 2;
                            break;
                        }
                    }
                }
                d.trackShip(turret);
            }

            // Station contents can be filled only while the player is in the dungeon's grid,
            // because the stations come from the current session.
            if (d.stationIDs != null && d.stationIDs.Count > 0 && PLAYER.currentSession.grid == d.location)
            {
                // Every session station whose id is in stationIDs gets storage and monsters.
                // Stations outside the current session are skipped, so they stay empty.
                foreach(var station in PLAYER.currentSession.stations)
                {
                    if (d.stationIDs.Contains(station.id))
                    {
                        if (station.data == null)
                        {
                            station.data = new CosmMetaData();
                        }
                        // Storage is built before monsters are requested into the same metadata.
                        // getMonsters here receives 15 and 6, while the generic dungeon passes
                        // only 35.
                        station.data.buildStorage(station);
                        MONSTERBAG.getMonsters(15, station.data, 6);
                        station.data.flickering = true;
                        // Reported once per matching station, after its contents and flicker flag
                        // are set.
                        EVENTS.reportGeneratedDungeon(station);
                    }
                }
            }
        }

        /// <summary>
        /// Turrets appear at each turret point set with a 50% chance. From the fourth spawn onward
        /// they always appear. One patrol monster spawns on route "0".
        /// </summary>
        void spawnGenericMonsterDungeon(Dungeon d)
        {
            // The marker fields are set before any spawn, so a failure part-way through still
            // leaves the dungeon marked occupied.
            d.occupied = true;
            d.age = 0;
            d.timeSinceSeen = 0;
            d.eventType = DungeonEventType.phase1_monster_station;
            // Each value in turretsPoints is one set of candidate points, and a set gets at most
            // one turret at a randomly chosen point in it.
            if (d.turretsPoints != null)
            {
                foreach (var iid in d.turretsPoints.Values)
                {
                    // dungeonsSpawned > 3 means that from the fifth spawned dungeon on, every
                    // turret point set gets a turret.
                    if (dungeonsSpawned > 3 || RANDOM.Next(2) == 0)
                    {
                        int index = RANDOM.Next(iid.Count);
                        Vector2 spot = iid[index];
                        ulong turret;
                        // RANDOM.Next(9) > 4 is true for 4 of 9 values, so type 56 appears about
                        // 44% of the time and type 57 about 56%.
                        if (RANDOM.Next(9) > 4)
                        {
                            turret = spawnShip(56, d.location, spot, 0f);
                        }
                        else
                        {
                            turret = spawnShip(57, d.location, spot, 0f);
                        }
                        // Every turret here lists threats 2 through 5 and is handed to the dungeon
                        // through offerTurret. That is what lets updateDungeons despawn it when
                        // the dungeon is cleared.
                        NonPlayerShip np = ships[turret];

                        np.addThreat(2);
                        np.addThreat(3);
                        np.addThreat(4);
                        np.addThreat(5);

                        
                        d.offerTurret(turret);
                    }
                }
            }

            // Only route "0" is used. Any other routes in patrolPoints get no monster in this kind
            // of dungeon.
            if (d.patrolPoints != null)
            {
                if (d.patrolPoints.ContainsKey("0"))
                {
                    List<Vector2> br = d.patrolPoints["0"];
                    int index = RANDOM.Next(br.Count);
                    Vector2 spot = br[index];

                    // Each of RANDOM.Next(5)'s results maps to one type: 0 to 45, 1 to 46, 2 to
                    // 48, 3 to 72 and 4 to 73.
                    int k = RANDOM.Next(5);
                    switch (k)
                    {
                        case 0:
                            k = 45;
                            break;
                        case 1:
                            k = 46;
                            break;
                        case 2:
                            k = 48;
                            break;
                        case 3:
                            k = 72;
                            break;
                        case 4:
                            k = 73;
                            break;
                    }

                    // The first two dungeons spawned always use type 65, whatever k was rolled
                    // above.
                    if (dungeonsSpawned < 2)
                    {
                        k = 65;
                    }

                    // Spawned on one random point of route "0". The patrol destination set further
                    // down is picked separately.
                    ulong monster = spawnShip(k, d.location, spot);
                    NonPlayerShip np = ships[monster];

                    np.addThreat(2);
                    np.addThreat(3);
                    np.addThreat(4);
                    np.addThreat(5);

                    // The aggro radius comes from the first room tagged "0", the same tag as the
                    // route the monster walks.
                    if (d.roomSizes != null)
                    {
                        for (int i = 0; i < d.roomSizes.Count; i++)
                        {
                            if (d.roomTags[i] == "0")
                            {
                                np.aggroRadius = d.roomSizes[i] / 2;
                                break;
                            }
                        }
                    }

                    // 3 to 5 rolls from the derelict guard loot table, plus a stack of 50 to 74
                    // grey goo.
                    int x = 3 + RANDOM.Next(3);
                    np.addLoot(x, LootTableType.derelict_guard_a);

                    InventoryItem goo = new InventoryItem(InventoryItemType.grey_goo);
                    // RANDOM.Next(25) gives 0 to 24, so the stack holds 50 to 74.
                    goo.stackSize = (uint)(50 + RANDOM.Next(25));
                    np.addLoot(goo);


                    // The first destination is another random point on the same route, and it can
                    // be the spawn point itself. In that case the monster is at its destination at
                    // once and updateDungeons re-routes it.
                    index = RANDOM.Next(br.Count);
                    spot = br[index];
                    np.patrolTo(d.location, spot);
                    // Registers the monster under route "0". updateDungeons later takes that
                    // route's points for each new destination.
                    d.offerPatrol(monster, "0");
                }

            }


            // Station contents need the player in this grid, because the stations are taken from
            // the current session.
            if (d.stationIDs != null && d.stationIDs.Count > 0 && PLAYER.currentSession.grid == d.location)
            {
                foreach (var station in PLAYER.currentSession.stations)
                {
                    if (d.stationIDs.Contains(station.id))
                    {
                        if (station.data == null)
                        {
                            station.data = new CosmMetaData();
                        }
                        station.data.buildStorage(station);
                        // Storage is built before the monsters are added, as in the other dungeon
                        // kinds.
                        MONSTERBAG.getMonsters(35, station.data);
                        
                        station.data.flickering = true;
                        EVENTS.reportGeneratedDungeon(station);
                    }
                }
            }
        }

        /// <summary>
        /// The red-biome fort places a patrol monster on each patrol route, crews its stations, and
        /// then adds turrets. The turret count depends on how many stations were crewed.
        /// </summary>
        void spawnPirateFort(Dungeon d)
        {
            // The marker fields are set first, so later contacts run testPirateKeep.
            d.occupied = true;
            d.age = 0;
            d.timeSinceSeen = 0;
            d.eventType = DungeonEventType.pirate_keep;
            if (d.patrolPoints != null)
            {
                // Each route key in patrolPoints gets exactly one monster, so a fort with three
                // routes starts with three patrollers.
                foreach (var iid in d.patrolPoints.Keys)
                {
                    List<Vector2> br = d.patrolPoints[iid];
                    int index = RANDOM.Next(br.Count);
                    Vector2 spot = br[index];

                    // The same mapping as the hauler's turrets: 0 to 63, 1 to 62 and 2 to 61.
                    int k = RANDOM.Next(3);
                    switch (k)
                    {
                        case 0:
                            k = 63;
                            break;
                        case 1:
                            k = 62;
                            break;
                        case 2:
                            k = 61;
                            break;
                    }

                    ulong monster = spawnShip(k, d.location, spot);
                    NonPlayerShip np = ships[monster];

                    np.addThreat(2);
                    np.addThreat(3);
                    // Fort patrollers list threats 2, 3 and 5, without the 4 that generic dungeon
                    // monsters get.
                    np.addThreat(5);

                    if (d.roomSizes != null)
                    {
                        for (int i = 0; i < d.roomSizes.Count; i++)
                        {
                            // Here the aggro radius comes from the room whose tag equals this
                            // route's key, not from room "0".
                            if (d.roomTags[i] == iid)
                            {
                                np.aggroRadius = d.roomSizes[i] / 2;
                                break;
                            }
                        }
                    }
                    // 3 + RANDOM.Next(3) gives 3 to 5 loot-table rolls.
                    int x = 3 + RANDOM.Next(3);
                    np.addLoot(x, LootTableType.derelict_guard_a);

                    InventoryItem goo = new InventoryItem(InventoryItemType.grey_goo);
                    goo.stackSize = (uint)(50 + RANDOM.Next(25));
                    np.addLoot(goo);

                    index = RANDOM.Next(br.Count);
                    spot = br[index];
                    np.patrolTo(d.location, spot);
                    // Every fort patroller is registered under route "0", whatever route it
                    // spawned on. updateDungeons then picks its next destinations from route "0".
                    d.offerPatrol(monster, "0");

                }

            }
            // Counts the stations crewed below. It stays 0 when the player is not in this grid,
            // and the turret count below does not vary with it.
            int piratesSpawned = 0;
            if (d.stationIDs != null && d.stationIDs.Count > 0 && PLAYER.currentSession.grid == d.location)
            {
                foreach (var station in PLAYER.currentSession.stations)
                {
                    if (d.stationIDs.Contains(station.id))
                    {
                        piratesSpawned++;
                        if (station.data == null)
                        {
                            station.data = new CosmMetaData();
                        }
                        // 4 + RANDOM.Next(3) gives 4 to 6 crew for this station.
                        int x = 4+RANDOM.Next(3);
                        station.data.unplacedCrew = new Crew[x];
                        for (int i = 0; i < x; i++)
                        {
                            station.data.unplacedCrew[i] = new Crew();
                            // Each station gets a crew of 4 to 6 members of faction 4, with ids
                            // starting at 0.
                            station.data.unplacedCrew[i].faction = 4;
                            // Crew ids restart at 0 for each station, so they are unique only
                            // within one station.
                            station.data.unplacedCrew[i].id = (byte)i;
                            station.data.unplacedCrew[i].factionless = false;
                            station.data.unplacedCrew[i].outfit(4f);
                        }
                        // Storage is built after the crew array is set, and before the loot that
                        // goes into it.
                        station.data.buildStorage(station);

                        // RANDOM.Next(6) + 8 gives 8 to 13 rolls from the red fort loot table.
                        LOOTBAG.getLoot(RANDOM.Next(6) + 8, station.data, LOOTBAG.redFortLoot);

                        station.data.flickering = true;
                        EVENTS.reportGeneratedDungeon(station);
                    }
                }
            }
            // Every turret point set is filled here. In the generic dungeon a set gets at most one
            // turret, and only on a 50% roll.
            if (d.turretsPoints != null)
            {
                foreach (var iid in d.turretsPoints.Values)
                {
                    // The Max means that every point in the set is always used. The used-index
                    // probe stops only because numberOfTurrets never exceeds iid.Count. For
                    // example, 3 points and 2 crewed stations give Max(0..2, 3) = 3 turrets.
                    int numberOfTurrets = Math.Min(Math.Max(RANDOM.Next(piratesSpawned+1), iid.Count), iid.Count);
                    // Tracks the indices already used in this set, so no two turrets in a set
                    // share a point.
                    List<int> used = new List<int>();
                    for (int i = 0; i < numberOfTurrets; i++)
                    {
                        int index = RANDOM.Next(iid.Count);
                        // A collision moves to the next free index and wraps around at the end of
                        // the list.
                        while (used.Contains(index))
                        {
                            index++;
                            if (index >= iid.Count)
                                index = 0;
                        }
                        used.Add(index);
                        // The spot comes from the index after probing, so it is always a free
                        // point.
                        Vector2 spot = iid[index];
                        ulong turret;
                        if (RANDOM.Next(9) > 4)
                        {
                            turret = spawnShip(56, d.location, spot, 0f);
                        }
                        else
                        {
                            turret = spawnShip(57, d.location, spot, 0f);
                        }
                        NonPlayerShip np = ships[turret];

                        // Fort turrets list threats 2, 3 and 5 and are handed to the dungeon for
                        // despawning on clear.
                        np.addThreat(2);
                        np.addThreat(3);
                        np.addThreat(5);

                        d.offerTurret(turret);
                    }
                }

            }

            

        }

        /// <summary>
        /// Springs each ambush room once, when the player is within that room's size of its spot.
        /// It also marks the station completed once none of its cargo bays holds a data chip.
        /// </summary>
        void testMonsterStation(Dungeon doop)
        {
            // Checks run only against the dungeon's room list. roomSizes and roomTags must line up
            // with roomSpots index for index.
            if (doop.roomSpots != null)
            {

                for (int i = 0; i < doop.roomSpots.Count; i++)
                {
                    // The full room size serves as the trigger radius here, while the aggro setup
                    // elsewhere uses half a room size.
                    if (Vector2.Distance(PLAYER.currentShip.position, doop.roomSpots[i]) < doop.roomSizes[i])
                    {
                        string tag = doop.roomTags[i];
                        // Only rooms whose tag has ambush points can spring. Other rooms are
                        // entered without effect.
                        if (doop.ambushPoints.ContainsKey(tag))
                        {

                            // The sprung check runs on every tick, so each tag fires at most once
                            // per dungeon.
                            if (doop.sprung == null || !doop.sprung.Contains(doop.roomTags[i]))
                            {
                                // The room is marked sprung before anything spawns. The next tick
                                // therefore skips it even while the player is still inside.
                                doop.spring(tag);
                                // A tag that does not parse, and the tag "0", both leave t at 0,
                                // so the room is marked sprung but nothing spawns. Only numeric,
                                // non-zero tags get the two-monster ambush.
                                int t = 1;
                                int.TryParse(tag, out t);
                                if (t != 0)
                                {
                                    List<Vector2> spots = doop.ambushPoints[doop.roomTags[i]];
                                    int index = RANDOM.Next(spots.Count);
                                    Vector2 spot = spots[index];
                                    // The ambusher spawns in the session grid. This method is
                                    // reached only for dungeons in that grid, so the grid matches
                                    // the dungeon's location.
                                    ulong monster = spawnShip(65, PLAYER.currentSession.grid, spot);
                                    doop.trackShip(monster);
                                    NonPlayerShip np = ships[monster];
                                    np.addThreat(2);
                                    np.addThreat(3);
                                    np.addThreat(4);
                                    np.addThreat(5);
                                    // Ambushers are ordered straight at the player ship, with no
                                    // patrol.
                                    np.attack(PLAYER.currentShip.id);
                                    // The second ambusher takes the next spot in the list,
                                    // wrapping to the start. A room with a single spot therefore
                                    // spawns both ambushers at the same place.
                                    index++;
                                    if (index >= spots.Count)
                                    {
                                        index = 0;
                                    }
                                    spot = spots[index];
                                    monster = spawnShip(65, PLAYER.currentSession.grid, spot);
                                    doop.trackShip(monster);
                                    np = ships[monster];
                                    np.addThreat(2);
                                    np.addThreat(3);
                                    np.addThreat(4);
                                    np.addThreat(5);
                                    np.attack(PLAYER.currentShip.id);

                                }
                            }
                        }
                    }
                }
            }
            
            // The completion check runs only when the player's current ship id is one of this
            // dungeon's station ids and the current cosm has cargo bays.
            if (doop.stationIDs != null && PLAYER.currentShip != null && doop.stationIDs.Contains(PLAYER.currentShip.id) &&
                PROCESS_REGISTER.currentCosm != null && PROCESS_REGISTER.currentCosm.cargoBays.Count > 0)
            {
                // completed starts true, and any bay with at least one data chip flips it to false
                // and stops the scan.
                bool completed = true;
                foreach (var c in PROCESS_REGISTER.currentCosm.cargoBays)
                {
                    if (c.storage != null && c.storage.countItemByType(InventoryItemType.data_chip) > 0)
                    {
                        completed = false;
                        break;
                    }
                }
                // Assigned on every passing check, so a data chip put back into a bay sets
                // completed to false again.
                doop.completed = completed;
            }

        }

        /// <summary>
        /// The same ambush logic as the monster station, except the ambushers do not add threat 4
        /// and there is no completion check.
        /// </summary>
        void testPirateKeep(Dungeon doop)
        {
            // Follows the same room loop as testMonsterStation, including the same parallel-list
            // rules and the once-per-tag spring.
            if (doop.roomSpots != null)
            {

                for (int i = 0; i < doop.roomSpots.Count; i++)
                {
                    if (Vector2.Distance(PLAYER.currentShip.position, doop.roomSpots[i]) < doop.roomSizes[i])
                    {
                        string tag = doop.roomTags[i];
                        if (doop.ambushPoints.ContainsKey(tag))
                        {

                            if (doop.sprung == null || !doop.sprung.Contains(doop.roomTags[i]))
                            {
                                doop.spring(tag);
                                // The tag handling is the same as in testMonsterStation: only
                                // numeric, non-zero tags spawn the two type-65 ambushers.
                                int t = 1;
                                int.TryParse(tag, out t);
                                if (t != 0)
                                {
                                    List<Vector2> spots = doop.ambushPoints[doop.roomTags[i]];
                                    int index = RANDOM.Next(spots.Count);
                                    Vector2 spot = spots[index];
                                    ulong monster = spawnShip(65, PLAYER.currentSession.grid, spot);
                                    doop.trackShip(monster);
                                    NonPlayerShip np = ships[monster];
                                    // These ambushers get threats 2, 3 and 5, the same set as the
                                    // fort's patrollers and turrets.
                                    np.addThreat(2);
                                    np.addThreat(3);
                                    np.addThreat(5);
                                    np.attack(PLAYER.currentShip.id);

                                    index++;
                                    if (index >= spots.Count)
                                    {
                                        index = 0;
                                    }
                                    spot = spots[index];
                                    monster = spawnShip(65, PLAYER.currentSession.grid, spot);
                                    doop.trackShip(monster);
                                    np = ships[monster];
                                    np.addThreat(2);
                                    np.addThreat(3);
                                    np.addThreat(5);
                                    np.attack(PLAYER.currentShip.id);

                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spawns the command ship (actor id 0) at a random spawn spot, sends it toward another
        /// spot, and has the other actors escort it. Returns 0 without spawning when the chosen
        /// spot is the player's current grid.
        /// </summary>
        public override ulong spawnRoamingFlotilla(FlotillaCache cache)
        {
            // Both grid spots are drawn independently from spawnSpots, so the flotilla can be sent
            // to the spot it started on.
            Point randomPoint = default(Point);
            Point randomPoint2 = default(Point);
            randomPoint = spawnSpots[RANDOM.Next(spawnSpots.Count)];
            randomPoint2 = spawnSpots[RANDOM.Next(spawnSpots.Count)];

            // A return of 0 means nothing was spawned. The destination spot alone never blocks
            // spawning.
            if (randomPoint == PLAYER.currentSession.grid)
                return 0;

            ulong commandShipid = 0;
            // Only the actor whose id is 0 becomes the command ship. The loop stops at the first
            // such actor.
            foreach (WorldActor a in cache.actors)
            {
                if (a.id == 0)
                {
                    // Members are scattered randomly within 10000 units
                    // (RANDOM.squareVector(10000)) of the grid spot.
                    commandShipid = spawnShip(a, randomPoint, RANDOM.squareVector(10000));
                    // Adding the command ship to flotillas is what makes updateFlotillas re-route
                    // it once it arrives.
                    flotillas.Add(commandShipid);
                    NonPlayerShip commandShip = ships[commandShipid];
                    commandShip.patrolToGridRandom(randomPoint2);
                    break;
                }
            }


            // With no actor of id 0 in the cache, nothing spawns and 0 is returned.
            if (commandShipid != 0)
            {
                foreach (WorldActor a in cache.actors)
                {
                    // Actor ids are compared with the spawned command ship id as well as with 0.
                    // Every other actor becomes an escort.
                    if (a.id != 0 && a.id != commandShipid)
                    {
                        // Each escort gets its own offset around the same grid spot, so escorts
                        // start scattered around the command ship.
                        ulong id = spawnShip(a, randomPoint, RANDOM.squareVector(10000));
                        NonPlayerShip np = ships[id];
                        np.escort(commandShipid);
                    }
                }
            }
            return commandShipid;
        }

        /// <summary>
        /// Like the roaming flotilla, but the grid nodes are remembered for the command ship, so
        /// its later patrol targets come from the same list. This spawns even in the player's grid.
        /// </summary>
        public override void spawnFixedFlotilla(FlotillaCache cache, List<Point> nodes)
        {
            // Both node picks below need nodes to be non-empty.
            int index = RANDOM.Next(3);
            Point randomPoint = default(Point);
            Point randomPoint2 = default(Point);
            randomPoint = nodes[RANDOM.Next(nodes.Count)];
            randomPoint2 = nodes[RANDOM.Next(nodes.Count)];

            ulong commandShipid = 0;
            foreach (WorldActor a in cache.actors)
            {
                if (a.id == 0)
                {
                    commandShipid = spawnShip(a, randomPoint, RANDOM.squareVector(10000));
                    // The node list object itself is stored. updateFlotillas later picks patrol
                    // targets from it, so changes to it by the caller affect those picks.
                    specialFlotillas[commandShipid] = nodes;
                    
                    NonPlayerShip commandShip = ships[commandShipid];
                    // The first target comes from the same nodes list. The command ship is not
                    // added to flotillas, so the spawnSpots logic in updateFlotillas never moves
                    // it.
                    commandShip.patrolToGridRandom(randomPoint2);
                    break;
                }
            }


            if (commandShipid != 0)
            {
                foreach (WorldActor a in cache.actors)
                {
                    if (a.id != 0 && a.id != commandShipid)
                    {
                        ulong id = spawnShip(a, randomPoint, RANDOM.squareVector(10000));
                        NonPlayerShip np = ships[id];
                        np.escort(commandShipid);
                    }
                }
            }
        }

        /// <summary>
        /// Sends idle command ships to a new target and drops the ones that no longer exist.
        /// </summary>
        void updateFlotillas()
        {
            // Special flotillas only move between their stored nodes and never jump to spawnSpots.
            foreach (var commandShipid in specialFlotillas.Keys)
            {
                if (!ships.ContainsKey(commandShipid))
                {
                    specialFlotillas.Remove(commandShipid);
                }
                else
                {
                    // A new node is chosen only once the ship reports isAtDestination. The node
                    // can be the one it already stands on.
                    if (ships[commandShipid].isAtDestination)
                    {
                        List<Point> points = specialFlotillas[commandShipid];
                        Point randomPoint2 = points[RANDOM.Next(points.Count)];
                        ships[commandShipid].patrolToGridRandom(randomPoint2);
                    }
                }
            }
            // ToList takes a snapshot, so the Remove in the else branch does not disturb this
            // loop.
            foreach (var commandShipid in flotillas.ToList())
            {
                if (ships.ContainsKey(commandShipid))
                {
                    if (ships[commandShipid].isAtDestination)
                    {
                        Point grid = ships[commandShipid].grid;
                        Point targ = grid;
                        // A roaming command ship jumps to a random spawn spot 1 time in 5.
                        // Otherwise it moves up to 8 grids on each axis. From a spawn spot it
                        // moves up to 8 grids around another spot, so a move is never exactly on a
                        // spawn spot.
                        if (RANDOM.Next(5) == 0)
                        {
                            targ = spawnSpots[RANDOM.Next(spawnSpots.Count)];
                        }
                        else
                        {
                            if (spawnSpots.Contains(grid))
                            {
                                targ = spawnSpots[RANDOM.Next(spawnSpots.Count)];
                            }
                            // Worked example: a command ship at grid (10, 4) that is not on a
                            // spawn spot gets X = 10 - 8 + RANDOM.Next(17), which is 2 to 18, and
                            // Y = 4 - 8 + RANDOM.Next(17), which is -4 to 12.
                            targ.X -= 8;
                            targ.X += RANDOM.Next(17);
                            targ.Y -= 8;
                            targ.Y += RANDOM.Next(17);
                        }
                        ships[commandShipid].patrolToGridRandom(targ);
                        
                    }
                }
                else
                {
                    // Command ships that no longer exist drop out here. onLostShip also removes
                    // them when a loss is reported.
                    flotillas.Remove(commandShipid);
                }
            }
        }

        /// <summary>
        /// Order matters here. Dungeons queued by generation are registered before patrols,
        /// triggers and ageing run, so a sector's new dungeons take effect in the same tick.
        /// </summary>
        protected override void factionUpdate(float elapsed)
        {
            // Miner handling and flotilla routing do not read dungeon state, so they can run
            // before the dungeon steps.
            updateMiningReturn(elapsed);
            updateFlotillas();
            registerGeneratedDungeons();
            updateGatePatrols();
            
            // Spawning runs before updateDungeons. A dungeon that spawns this tick then gets its
            // first age and timeSinceSeen increments in the same tick.
            triggerSessionDungeons();
            updateDungeons(elapsed);
        }

        /// <summary>
        /// generatedDungeons is concurrent, so stations can be generated off the update thread.
        /// Each dungeon is moved into the single-threaded structures only here, from the update
        /// and, for a sector generated while the session is paused, from the save.
        /// </summary>
        void registerGeneratedDungeons()
        {
            Dungeon d;
            // Drains every dungeon available at call time, not one per tick.
            while(generatedDungeons.TryDequeue(out d))
            {
                // The field initializer already fills dungeons. This guard rebuilds both
                // containers only if dungeons has become null.
                if (dungeons == null)
                {
                    dungeons = new Dictionary<Point, Dictionary<string, Dungeon>>();
                    allDungeons = new List<Dungeon>();
                }
                if (!dungeons.ContainsKey(d.location))
                {
                    dungeons[d.location] = new Dictionary<string, Dungeon>();
                }
                // calculateStats runs once per dungeon, before triggerSessionDungeons can see it
                // through the map.
                d.calculateStats();
                // A second dungeon with the same grid and id overwrites the first in the map.
                // allDungeons and dungeonQueue still keep both, so updateDungeons ages and may
                // clear both.
                dungeons[d.location][d.id] = d;
                allDungeons.Add(d);
                // Entering the rotating queue is what makes updateDungeons age, re-patrol and
                // eventually clear this dungeon.
                dungeonQueue.Enqueue(d);
            }
        }

        /// <summary>
        /// Takes over a returning miner, creating its NPC wrapper if needed, and queues it so it
        /// docks and then despawns.
        /// </summary>
        public override void receiveMiningReturnShip(Ship s)
        {
            // An existing NPC wrapper is reused, so its state stays. Otherwise a new wrapper is
            // built around the ship before receiveShip is called on it.
            if (ships.ContainsKey(s.id))
            {
                ships[s.id].receiveShip(s);
            }
            else
            {
                ships[s.id] = new NonPlayerShip(s);
                ships[s.id].receiveShip(s);
            }

            // Enqueued even if the id is already waiting, so a miner received twice is processed
            // twice.
            despawningMiners.Enqueue(s.id);
        }

        /// <summary>
        /// Processes one queued miner per tick. A miner that is docked outside the player's grid is
        /// despawned. Otherwise it heads for the nearest node whose type name contains "mine" and
        /// is re-queued until it docks.
        /// </summary>
        void updateMiningReturn(float elapsed)
        {
            // At most one miner is handled per call. A long queue therefore takes one tick per
            // entry to cycle.
            if(despawningMiners.Count()>0)
            {
                ulong id = despawningMiners.Dequeue();
                // An id that has left ships is dropped here and not re-queued.
                if(ships.ContainsKey(id))
                {
                    NonPlayerShip miner = ships[id];

                    // A docked miner in the player's grid is not despawned. It goes on to the
                    // branches below and stays in the queue.
                    if (miner.isDocked && miner.grid != PLAYER.currentSession.grid)
                    {
                        despawnShip(id);
                    }
                    else if (miner.goal != ConsoleGoalType.dock_with_target)
                    {
                        EconomyNode newRecepticle = null;
                        float closestDistance = -1;
                        foreach (EconomyNode n in world.economy.nodes)
                        {
                            // Nodes are matched by the text of their type name. Any type whose
                            // name contains "mine" counts as a destination.
                            if (n.type.ToString().Contains("mine"))
                            {
                                float d = EconomyNode.distance(n, miner.position, miner.grid);
                                
                                // -1 marks "no candidate yet". Real distances are never negative,
                                // so the first mine node found always wins the first comparison.
                                if (closestDistance == -1 || d < closestDistance)
                                {
                                    newRecepticle = n;
                                    closestDistance = d;
                                }
                            }
                        }

                        // If there is no mine node, the miner is not re-queued and stays in the
                        // world.
                        if(newRecepticle!=null)
                        {
                            // The docking order goes to the nearest matching node by
                            // EconomyNode.distance across grids. The miner is then re-queued so a
                            // later tick can see it docked.
                            miner.dockAt(newRecepticle.position, newRecepticle.id, newRecepticle.grid);
                            despawningMiners.Enqueue(id);
                        }
                    }
                    else
                    {
                        // A miner already heading to dock is only put back at the tail of the
                        // queue.
                        despawningMiners.Enqueue(id);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Gives at most one idle gate defender in the player's grid a new spot within 500 units of
        /// its anchor each tick. The early return spreads the re-patrolling across ticks.
        /// </summary>
        void updateGatePatrols()
        {
            // Defenders outside the player's grid, or no longer in ships, are skipped and keep
            // their last orders.
            foreach(var did in gateDefenders)
            {
                if(ships.ContainsKey(did))
                {
                    NonPlayerShip np = ships[did];
                    if(np.grid == PLAYER.currentSession.grid)
                    {
                        if (np.isAtDestination)
                        {
                            // Reads the anchor directly by key. A defender id without an anchor
                            // would throw here.
                            Vector2 goal = gateDefenseLocations[did];
                            
                            // The new goal is offset from the fixed anchor, not from the current
                            // position, so defenders never drift away from the gate.
                            goal += RANDOM.squareVector(500);
                            np.patrolTo(PLAYER.currentSession.grid, goal);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dungeons in the player's grid wake up when the ship's scan range plus the dungeon radius
        /// reaches the dungeon's average location. A first contact spawns the contents, and later
        /// contacts test the ambush rooms.
        /// </summary>
        void triggerSessionDungeons()
        {
            // Only dungeons in the player's current grid are tested. The player ship and the
            // session's interest points must both exist.
            if (PLAYER.currentShip != null && PLAYER.currentSession.pointsOfInterest != null &&
                dungeons.ContainsKey(PLAYER.currentSession.grid))
            {
                foreach (Dungeon d in dungeons[PLAYER.currentSession.grid].Values)
                {
                    // Worked example: a scan range of 3000 and a dungeon radius of 1500 trigger
                    // when the ship is within 4500 of the dungeon's average location.
                    float test = PLAYER.currentShip.scanRange + d.radius;
                    
                    if (Vector2.Distance(PLAYER.currentShip.position, d.averageLocation) < test)
                    {
                        // Resetting timeSinceSeen on each tick in range keeps updateDungeons from
                        // clearing a dungeon the player is near.
                        d.timeSinceSeen = 0;
                        if (!d.occupied)
                        {
                            spawnStuff(d);
                        }
                        else
                        {
                            // Only monster stations and pirate keeps react to later contacts. The
                            // phase-3 and cornered-hauler dungeons do nothing once spawned.
                            switch(d.eventType)
                            {
                                case DungeonEventType.phase1_monster_station:
                                    testMonsterStation(d);
                                    break;
                                case DungeonEventType.pirate_keep:
                                    testPirateKeep(d);
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rotates once through the queue. In the player's grid this re-routes at most one patrol
        /// per tick. A dungeon elsewhere that is completed and unseen for more than 3600 is
        /// cleared, which despawns its ships and purges its stations.
        /// </summary>
        void updateDungeons(float elapsed)
        {
            Dungeon d;
            // The count is taken once, so each dungeon is handled at most once per call even
            // though every one is re-enqueued.
            int count = dungeonQueue.Count();
            if (count > 0)
            {
                while (count > 0)
                {
                    count--;
                    d = dungeonQueue.Dequeue();
                    // Re-enqueueing before processing keeps every dungeon in the queue, cleared
                    // ones included.
                    dungeonQueue.Enqueue(d);
                    // Unoccupied dungeons are rotated without ageing, so their timers start only
                    // when something spawns.
                    if (d.occupied)
                    {
                        d.age += elapsed;
                        d.timeSinceSeen += elapsed;
                        // In the player's grid, patrols are kept moving and clearing never
                        // happens.
                        if (PLAYER.currentSession.grid == d.location)
                        {
                            if (d.patrolIDs != null && d.patrolIDs.Count > 0)
                            {
                                foreach (ulong patrolShip in d.patrolIDs)
                                {
                                    if (!ships.ContainsKey(patrolShip))
                                    {
                                        // A patroller that no longer exists is removed from the
                                        // dungeon's patrol list before the method returns.
                                        d.removePatrol(patrolShip);
                                        // The return ends the whole pass after one change, and
                                        // also avoids continuing a foreach over a list that has
                                        // just been modified.
                                        return;
                                    }
                                    NonPlayerShip p = ships[patrolShip];
                                    if (p.isAtDestination)
                                    {
                                        // A patroller with no recorded route, or a route tag
                                        // missing from patrolPoints, throws here. The catch ends
                                        // the pass without re-routing that ship.
                                        try
                                        {
                                            // The route comes from patrolRoutes, which offerPatrol
                                            // fills. Fort patrollers all carry "0" here, whatever
                                            // route they started on.
                                            String routeTag = d.patrolRoutes[patrolShip];


                                            List<Vector2> route = d.patrolPoints[routeTag];
                                            int index = RANDOM.Next(route.Count);
                                            Vector2 spot = route[index];
                                            // One re-route uses up the whole call. Other idle
                                            // patrollers wait for later ticks, whichever dungeon
                                            // they belong to.
                                            p.patrolTo(d.location, spot);
                                            return;
                                        }
                                        catch
                                        {
                                            return;
                                        }
                                    }


                                }
                            }
                        }
                        else
                        {
                            // timeSinceSeen adds up elapsed on each pass, so 3600 is in the same
                            // units as elapsed. A cleared dungeon stays in dungeonQueue and in the
                            // grid map.
                            if (d.completed && d.timeSinceSeen > 3600)
                            {
                                if (d.turretIDs != null)
                                {
                                    foreach (ulong turret in d.turretIDs)
                                    {
                                        despawnShip(turret);
                                    }
                                }
                                if (d.patrolIDs != null)
                                {
                                    foreach (ulong patrollers in d.patrolIDs)
                                    {
                                        despawnShip(patrollers);
                                    }
                                }
                                if (d.spawnedIDs != null)
                                {
                                    foreach (ulong spawned in d.spawnedIDs)
                                    {
                                        despawnShip(spawned);
                                    }
                                }
                                if (d.stationIDs != null)
                                {
                                    foreach (ulong station in d.stationIDs)
                                    {
                                        // Station data is purged through the current world rather
                                        // than despawned like the ships.
                                        PLAYER.currentWorld.purgeStationData(station);
                                    }
                                }
                                // clear() runs after the despawns and purges, while the id lists
                                // are still readable.
                                d.clear();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places turrets, gate patrols and special ships from a sector's interest values.
        /// Unmanaged ships take the capture chance capChance (0.4).
        /// </summary>
        protected override void generateGridShips(SectorTerrainList terrain)
        {
            if (terrain!= null && terrain.interestValues != null)
            {
                // A single threat list is built per call and passed to every spawnUnmanagedShip
                // call for this grid.
                List<ulong> hates = new List<ulong>();
                hates.Add(2);
                hates.Add(3);
                hates.Add(4);
                hates.Add(5);
                
                // interestValues and interestPoints are read at the same index, so both arrays
                // must have the same length.
                for (int i = 0; i < terrain.interestValues.Length; i++)
                {

                    string s = terrain.interestValues[i];
                    // Values are lower-cased before comparing, so the match ignores case. The
                    // dungeon generator compares some values without lower-casing.
                    if (s.ToLower() == "turret_s_a")
                    {
                        Vector2 spot = terrain.interestPoints[i];
                        if (RANDOM.Next(9) > 4)
                        {
                            spawnUnmanagedShip(56, terrain.grid, spot, hates, capChance);
                        }
                        else
                        {
                            spawnUnmanagedShip(57, terrain.grid, spot, hates, capChance);
                        }
                    }
                    else if (s.ToLower() == "turret_l_a")
                    {
                        Vector2 spot = terrain.interestPoints[i];
                        // Large turrets always use type 58. Small turrets pick 56 or 57 with
                        // RANDOM.Next(9) > 4.
                        spawnUnmanagedShip(58, terrain.grid, spot, hates, capChance);



                    }
                    else if (s.ToLower() == "maybeturret_s_a")
                    {
                        // The "maybe" variants spawn only 12% of the time.
                        if (RANDOM.chance(.12))
                        {
                            Vector2 spot = terrain.interestPoints[i];
                            if (RANDOM.Next(9) > 4)
                            {
                                spawnUnmanagedShip(56, terrain.grid, spot, hates, capChance);
                            }
                            else
                            {
                                spawnUnmanagedShip(57, terrain.grid, spot, hates, capChance);
                            }
                        }
                    }
                    else if (s.ToLower() == "maybeturret_l_a")
                    {
                        if (RANDOM.chance(.12))
                        { 
                            Vector2 spot = terrain.interestPoints[i];
                            spawnUnmanagedShip(58, terrain.grid, spot, hates, capChance);
                        }
                    }
                    else if (s.ToLower().Contains("gatepatrol"))
                    {
                        
                        // The number after "gatepatrol_" both selects the leader type and sets how
                        // many helpers follow. For 0 to 3 the leader gets n small turrets or
                        // type-65 escorts. For 4 to 6 it gets larger turrets or type-65 escorts.
                        // For 7 and up it gets type-33 escorts. Numbers outside 0 to 10 keep type
                        // 48.
                        string[] split = s.Split('_');
                        if (split.Length > 1)
                        {
                            int n = -1;
                            if (int.TryParse(split[1],out n))
                            {
                                Vector2 spot = terrain.interestPoints[i];
                                // A negative number keeps type 48 and spawns no helpers, because
                                // it enters the n < 4 branch and its while loop never runs.
                                int t = 48;
                                switch(n)
                                {
                                    case 0:
                                        t = 48;
                                        break;
                                    case 1:
                                        t = 45;
                                        break;
                                    case 2: case 3:
                                        t = 72;
                                        break;
                                    case 4: case 5: case 6:
                                        t = 36;
                                        break;
                                    case 7:
                                        t = 39;
                                        break;
                                    case 8:
                                        t = 52;
                                        break;
                                    case 9:
                                        t = 38;
                                        break;
                                    case 10:
                                        t = 71;
                                        break;
                                }
                                
                                Vector2 modSpot = RANDOM.squareVector(700,300) + spot;
                                // The leader spawns at the randomised spot. Its anchor is set
                                // separately to the raw interest point.
                                ulong d = spawnShip(t, terrain.grid, modSpot);
                                NonPlayerShip np = ships[d];
                                np.addThreat(2);
                                // Leaders and helpers all use a 4000 aggro radius.
                                np.aggroRadius = 4000;
                                gateDefenders.Add(d);
                                // The defender's anchor is the unmodified interest point.
                                // updateGatePatrols patrols around that anchor.
                                gateDefenseLocations[d] = spot;
                                
                                // The first patrol target is picked around the raw interest point,
                                // the same centre that updateGatePatrols uses later.
                                modSpot = RANDOM.squareVector(500) + spot;
                                np.patrolTo(terrain.grid, modSpot);
                                // Worked example: "gatepatrol_3" gives a type-72 leader and three
                                // helpers. Each helper has a 1 in 3 chance of being a 56 or 57
                                // turret, and otherwise is a type-65 escort.
                                if (n < 4)
                                {
                                    while (n > 0)
                                    {
                                        n--;
                                        modSpot = RANDOM.squareVector(700, 300) + spot;
                                        if (RANDOM.Next(3) == 0)
                                        {
                                            t = RANDOM.Next(9);
                                            if (t > 4)
                                            {
                                                spawnUnmanagedShip(56, terrain.grid, modSpot, hates, capChance);
                                            }
                                            else
                                            {
                                                spawnUnmanagedShip(57, terrain.grid, modSpot, hates, capChance);
                                            }
                                        }
                                        else
                                        {
                                            ulong v = spawnShip(65, terrain.grid, modSpot);
                                            NonPlayerShip halp = ships[v];
                                            halp.addThreat(2);
                                            halp.addThreat(3);
                                            halp.addThreat(4);
                                            // Helpers escort the leader by its id. Turret helpers
                                            // are unmanaged, so they are never added to
                                            // gateDefenders.
                                            halp.escort(d);
                                            halp.aggroRadius = 4000;
                                        }
                                    }
                                }
                                else if(n < 7)
                                {
                                    while (n > 0)
                                    {
                                        n--;
                                        modSpot = RANDOM.squareVector(700, 300) + spot;
                                        
                                        if (RANDOM.Next(4) == 0)
                                        {
                                            t = RANDOM.Next(9);
                                            if (t > 4)
                                            {
                                                spawnUnmanagedShip(58, terrain.grid, modSpot, hates, capChance);
                                            }
                                            else
                                            {
                                                spawnUnmanagedShip(59, terrain.grid, modSpot, hates, capChance);
                                            }
                                        }
                                        else
                                        {
                                            ulong v = spawnShip(65, terrain.grid, modSpot);
                                            NonPlayerShip halp = ships[v];
                                            halp.addThreat(2);
                                            halp.addThreat(3);
                                            halp.addThreat(5);
                                            halp.escort(d);
                                            halp.aggroRadius = 4000;
                                        }
                                    }
                                }
                                else
                                {
                                    while (n > 0)
                                    {
                                        n--;
                                        modSpot = RANDOM.squareVector(700, 300) + spot;

                                        if (RANDOM.Next(6) == 0)
                                        {
                                            t = RANDOM.Next(9);
                                            if (t > 4)
                                            {
                                                spawnUnmanagedShip(58, terrain.grid, modSpot, hates, capChance);
                                            }
                                            else
                                            {
                                                spawnUnmanagedShip(59, terrain.grid, modSpot, hates, capChance);
                                            }
                                        }
                                        else
                                        {
                                            // Type-33 escorts list threats 2 and 4 only.
                                            ulong v = spawnShip(33, terrain.grid, modSpot);
                                            NonPlayerShip halp = ships[v];
                                            halp.addThreat(2);
                                            halp.addThreat(4);
                                            halp.escort(d);
                                            halp.aggroRadius = 4000;
                                        }
                                    }
                                }
                            }
                        }


                    }
                    else if (s.ToLower() == "higgs_ship_1")
                    {
                        Vector2 spot = terrain.interestPoints[i];
                        // An even split between types 75 and 76, both unmanaged with the shared
                        // threat list and capChance.
                        if (RANDOM.Next(2) == 1)
                        {
                            spawnUnmanagedShip(75, terrain.grid, spot, hates, capChance);
                        }
                        else
                        {
                            spawnUnmanagedShip(76, terrain.grid, spot, hates, capChance);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds stations from interest values, and groups "#"-tagged values into dungeons by
        /// their id. The dungeons are queued for the update thread at the end of the method.
        /// </summary>
        protected override void generateGridStations(SectorTerrainList terrain)
        {
            if (terrain != null && terrain.interestValues != null)
            {
                // Dungeons are grouped only within this call. The same "#" id in two grids makes
                // two separate dungeons, and the grid keeps them apart in the map.
                Dictionary<string, Dungeon> temp = new Dictionary<string, Dungeon>();

                for (int i = 0; i < terrain.interestValues.Length; i++)
                {
                    string s = terrain.interestValues[i];
                    // The length check makes sure the name after "stn_" is not empty before it is
                    // looked up.
                    if (s.StartsWith("stn_") && s.Length > 4)
                    {
                        WorldActor flat;
                        // The flotilla lookup hands back an actor to position and spawn. A name
                        // with no entry is skipped.
                        if(DATA_FOLDER.findStationFlotilla(s.Substring(4), out flat))
                        {
                            flat.position = terrain.interestPoints[i];
                            flat.grid = terrain.grid;
                            world.spawnActor(flat);
                        }
                    }
                    else if (s.Contains('#'))
                    {
                        string[] subs = s.Split('_');
                        
                        // Worked example: "station_r1_#2_a" splits into "station", "r1", "#2" and
                        // "a". Dungeon "2" gets an orange-look station, because "a" is an exact
                        // part.
                        foreach(string tag in subs)
                        {
                            if (tag.Contains('#'))
                            {
                                string sub = tag.Trim('#');
                                // A value with two '#' parts is offered to both dungeons. A
                                // station value then builds one station for each part.
                                if (!temp.ContainsKey(sub))
                                {
                                    Dungeon d = new Dungeon();
                                    d.id = sub;
                                    d.location = terrain.grid;
                                    temp[sub] = d;
                                }
                                // A dungeon station needs an "a" or "0" part for the orange look,
                                // or a "p" part for the red fort. A station_r1 value with neither
                                // part creates the dungeon and no station.
                                if (s.ToLower().Contains("station_r1"))
                                {
                                    // Parts are compared whole, so "a" must stand alone between
                                    // underscores. "ab" does not count.
                                    if (subs.Contains("a") || subs.Contains("0"))
                                    {
                                        WorldActor r = new WorldActor();
                                        r.type = ActorType.station;
                                        r.position = terrain.interestPoints[i];
                                        r.rotation = RANDOM.randomRotation();
                                        r.id = world.getUID();

                                        // The id is offered to the dungeon before the actor
                                        // spawns. The dungeon's spawn methods later find the
                                        // station by this id in the session.
                                        temp[sub].offerStation(r.id);
                                        // A station's faction is set to its own id.
                                        r.faction = r.id;
                                        r.grid = terrain.grid;

                                        Texture2D texture = null;
                                        Texture2D bot = null;
                                        Texture2D bumpMap = null;
                                        Texture2D emitMap = null;
                                        Texture2D specMap = null;

                                        // RANDOM.Next(5) picks one of five looks. Each look pairs
                                        // a backdrop slot with a bot texture.
                                        int test = RANDOM.Next(5);
                                        switch (test)
                                        {

                                            case 0:
                                                texture = SCREEN_MANAGER.BackdropArt[0][2];
                                                bot = SCREEN_MANAGER.ShipBots[51];
                                                bumpMap = SCREEN_MANAGER.BackdropBump[0][2];
                                                emitMap = SCREEN_MANAGER.BackdropEmit[0][2];
                                                specMap = SCREEN_MANAGER.BackdropSpec[0][2];
                                                break;
                                            case 1:
                                                texture = SCREEN_MANAGER.BackdropArt[0][3];
                                                bot = SCREEN_MANAGER.ShipBots[52];
                                                bumpMap = SCREEN_MANAGER.BackdropBump[0][3];
                                                emitMap = SCREEN_MANAGER.BackdropEmit[0][3];
                                                specMap = SCREEN_MANAGER.BackdropSpec[0][3];
                                                break;
                                            case 2:
                                                texture = SCREEN_MANAGER.BackdropArt[0][4];
                                                bot = SCREEN_MANAGER.ShipBots[53];
                                                bumpMap = SCREEN_MANAGER.BackdropBump[0][4];
                                                emitMap = SCREEN_MANAGER.BackdropEmit[0][4];
                                                specMap = SCREEN_MANAGER.BackdropSpec[0][4];
                                                break;
                                            case 3:
                                                texture = SCREEN_MANAGER.BackdropArt[0][16];
                                                bot = SCREEN_MANAGER.ShipBots[71];
                                                bumpMap = SCREEN_MANAGER.BackdropBump[0][16];
                                                emitMap = SCREEN_MANAGER.BackdropEmit[0][16];
                                                specMap = SCREEN_MANAGER.BackdropSpec[0][16];
                                                break;
                                            case 4:
                                                texture = SCREEN_MANAGER.BackdropArt[0][17];
                                                bot = SCREEN_MANAGER.ShipBots[72];
                                                bumpMap = SCREEN_MANAGER.BackdropBump[0][17];
                                                emitMap = SCREEN_MANAGER.BackdropEmit[0][17];
                                                specMap = SCREEN_MANAGER.BackdropSpec[0][17];
                                                break;
                                        }

                                        // All five maps are read into arrays sized from the top
                                        // texture, so the bot, bump, emit and spec textures must
                                        // share its dimensions.
                                        r.width = texture.Width;
                                        r.height = texture.Height;
                                        int size = r.width * r.height;
                                        r.top = COLOR_ARRAY.getArray(size);
                                        texture.GetData<Color>(r.top);
                                        r.bot = COLOR_ARRAY.getArray(size);
                                        bot.GetData<Color>(r.bot);
                                        r.bump = COLOR_ARRAY.getArray(size);
                                        bumpMap.GetData<Color>(r.bump);
                                        r.emit = COLOR_ARRAY.getArray(size);
                                        emitMap.GetData<Color>(r.emit);
                                        r.spec = COLOR_ARRAY.getArray(size);
                                        specMap.GetData<Color>(r.spec);
                                        // The collision map starts all false, at the same size as
                                        // the colour arrays.
                                        r.collision = new bool[size];

                                        world.spawnActor(r);
                                    }
                                    else if (subs.Contains("p"))
                                    {
                                        // The only place a dungeon becomes red, which sends it to
                                        // spawnPirateFort. A single "p" station value is enough.
                                        temp[sub].biome = DungeonBiome.red;

                                        WorldActor r = new WorldActor();
                                        r.type = ActorType.station;
                                        r.position = terrain.interestPoints[i];
                                        r.rotation = RANDOM.randomRotation();
                                        r.id = world.getUID();

                                        temp[sub].offerStation(r.id);

                                        r.faction = r.id;
                                        r.grid = terrain.grid;

                                        Texture2D texture = null;
                                        Texture2D bot = null;
                                        Texture2D bumpMap = null;
                                        Texture2D emitMap = null;
                                        Texture2D specMap = null;

                                        // Both fort looks share backdrop slot [0][20] and differ
                                        // only in the bot texture.
                                        int test = RANDOM.Next(2);
                                        switch (test)
                                        {
                                            case 0:
                                                texture = SCREEN_MANAGER.BackdropArt[0][20];
                                                bot = SCREEN_MANAGER.ShipBots[82];
                                                bumpMap = SCREEN_MANAGER.BackdropBump[0][20];
                                                emitMap = SCREEN_MANAGER.BackdropEmit[0][20];
                                                specMap = SCREEN_MANAGER.BackdropSpec[0][20];
                                                break;
                                            case 1:
                                                texture = SCREEN_MANAGER.BackdropArt[0][20];
                                                bot = SCREEN_MANAGER.ShipBots[83];
                                                bumpMap = SCREEN_MANAGER.BackdropBump[0][20];
                                                emitMap = SCREEN_MANAGER.BackdropEmit[0][20];
                                                specMap = SCREEN_MANAGER.BackdropSpec[0][20];
                                                break;
                                        }

                                        r.width = texture.Width;
                                        r.height = texture.Height;
                                        int size = r.width * r.height;
                                        r.top = COLOR_ARRAY.getArray(size);
                                        texture.GetData<Color>(r.top);
                                        r.bot = COLOR_ARRAY.getArray(size);
                                        bot.GetData<Color>(r.bot);
                                        r.bump = COLOR_ARRAY.getArray(size);
                                        bumpMap.GetData<Color>(r.bump);
                                        r.emit = COLOR_ARRAY.getArray(size);
                                        emitMap.GetData<Color>(r.emit);
                                        r.spec = COLOR_ARRAY.getArray(size);
                                        specMap.GetData<Color>(r.spec);
                                        r.collision = new bool[size];


                                        world.spawnActor(r);
                                    }
                                }
                                else
                                {
                                    // Any other "#" value becomes a named point in the dungeon,
                                    // stored under the full original string. The dungeon's room,
                                    // patrol, turret and event data presumably build from these
                                    // points.
                                    temp[sub].offerPoint(s, terrain.interestPoints[i]);

                                }
                            }
                        }
                    }
                    // These standalone checks also run for values already handled above. Any value
                    // that also contains "#" builds the dungeon station as well as this standalone
                    // one.
                    if (s.ToLower() == "higgs_station")
                    {
                        // The higgs station gets flickering metadata but no storage or monsters.
                        WorldActor r = new WorldActor();
                        r.type = ActorType.station;
                        r.position = terrain.interestPoints[i];
                        r.rotation = RANDOM.randomRotation();
                        r.id = world.getUID();

                        r.faction = r.id;
                        r.grid = terrain.grid;

                        Texture2D texture = null;
                        Texture2D bot = null;
                        Texture2D bumpMap = null;
                        Texture2D emitMap = null;
                        Texture2D specMap = null;

                        texture = SCREEN_MANAGER.BackdropArt[0][18];
                        bot = SCREEN_MANAGER.ShipBots[73];
                        bumpMap = SCREEN_MANAGER.BackdropBump[0][18];
                        emitMap = SCREEN_MANAGER.BackdropEmit[0][18];
                        specMap = SCREEN_MANAGER.BackdropSpec[0][18];


                        r.width = texture.Width;
                        r.height = texture.Height;
                        int size = r.width * r.height;
                        r.top = COLOR_ARRAY.getArray(size);
                        texture.GetData<Color>(r.top);
                        r.bot = COLOR_ARRAY.getArray(size);
                        bot.GetData<Color>(r.bot);
                        r.bump = COLOR_ARRAY.getArray(size);
                        bumpMap.GetData<Color>(r.bump);
                        r.emit = COLOR_ARRAY.getArray(size);
                        emitMap.GetData<Color>(r.emit);
                        r.spec = COLOR_ARRAY.getArray(size);
                        specMap.GetData<Color>(r.spec);
                        r.collision = new bool[size];


                        CosmMetaData data = new CosmMetaData();
                        data.flickering = true;

                        r.data = data;


                        world.spawnActor(r);
                    }
                    // Standalone r1 stations pick from the first three of the five orange looks
                    // only.
                    if (s.ToLower() == "station_r1_a")
                    {
                        WorldActor r = new WorldActor();
                        r.type = ActorType.station;
                        r.position = terrain.interestPoints[i];
                        r.rotation = RANDOM.randomRotation();
                        r.id = world.getUID();

                        r.faction = r.id;
                        r.grid = terrain.grid;

                        Texture2D texture = null;
                        Texture2D bot = null;
                        Texture2D bumpMap = null;
                        Texture2D emitMap = null;
                        Texture2D specMap = null;

                        int test = RANDOM.Next(3);
                        switch (test)
                        {

                            case 0:
                                texture = SCREEN_MANAGER.BackdropArt[0][2];
                                bot = SCREEN_MANAGER.ShipBots[51];
                                bumpMap = SCREEN_MANAGER.BackdropBump[0][2];
                                emitMap = SCREEN_MANAGER.BackdropEmit[0][2];
                                specMap = SCREEN_MANAGER.BackdropSpec[0][2];

                                break;
                            case 1:
                                texture = SCREEN_MANAGER.BackdropArt[0][3];
                                bot = SCREEN_MANAGER.ShipBots[52];
                                bumpMap = SCREEN_MANAGER.BackdropBump[0][3];
                                emitMap = SCREEN_MANAGER.BackdropEmit[0][3];
                                specMap = SCREEN_MANAGER.BackdropSpec[0][3];
                                break;
                            case 2:
                                texture = SCREEN_MANAGER.BackdropArt[0][4];
                                bot = SCREEN_MANAGER.ShipBots[53];
                                bumpMap = SCREEN_MANAGER.BackdropBump[0][4];
                                emitMap = SCREEN_MANAGER.BackdropEmit[0][4];
                                specMap = SCREEN_MANAGER.BackdropSpec[0][4];
                                break;
                        }

                        r.width = texture.Width;
                        r.height = texture.Height;
                        int size = r.width * r.height;
                        r.top = COLOR_ARRAY.getArray(size);
                        texture.GetData<Color>(r.top);
                        r.bot = COLOR_ARRAY.getArray(size);
                        bot.GetData<Color>(r.bot);
                        r.bump = COLOR_ARRAY.getArray(size);
                        bumpMap.GetData<Color>(r.bump);
                        r.emit = COLOR_ARRAY.getArray(size);
                        emitMap.GetData<Color>(r.emit);
                        r.spec = COLOR_ARRAY.getArray(size);
                        specMap.GetData<Color>(r.spec);
                        r.collision = new bool[size];

                        CosmMetaData data = new CosmMetaData();
                        // Storage is built before the monsters are added to the same metadata.
                        data.buildStorage(r);

                        // 12 to 23 monsters at level 12 to 17.
                        int mons = 12 + RANDOM.Next(12);
                        int level = RANDOM.Next(6);
                        level += 12;

                        MONSTERBAG.getMonsters(mons, data, level, LOOTBAG.wussStationLoot);

                        data.flickering = true;
                        // 6 + RANDOM.Next(5) gives 6 to 10 crystals.
                        data.addCrystals = 6 + RANDOM.Next(5);

                        r.data = data;

                        world.spawnActor(r);
                    }
                    if (s.ToLower() == "station_r1_p")
                    {
                        WorldActor r = new WorldActor();
                        r.type = ActorType.station;
                        r.position = terrain.interestPoints[i];
                        r.rotation = RANDOM.randomRotation();
                        r.id = world.getUID();

                        r.faction = r.id;
                        r.grid = terrain.grid;

                        Texture2D texture = null;
                        Texture2D bot = null;
                        Texture2D bumpMap = null;
                        Texture2D emitMap = null;
                        Texture2D specMap = null;

                        int test = RANDOM.Next(2);
                        switch (test)
                        {
                            case 0:
                                texture = SCREEN_MANAGER.BackdropArt[0][20];
                                bot = SCREEN_MANAGER.ShipBots[82];
                                bumpMap = SCREEN_MANAGER.BackdropBump[0][20];
                                emitMap = SCREEN_MANAGER.BackdropEmit[0][20];
                                specMap = SCREEN_MANAGER.BackdropSpec[0][20];
                                break;
                            case 1:
                                texture = SCREEN_MANAGER.BackdropArt[0][20];
                                bot = SCREEN_MANAGER.ShipBots[83];
                                bumpMap = SCREEN_MANAGER.BackdropBump[0][20];
                                emitMap = SCREEN_MANAGER.BackdropEmit[0][20];
                                specMap = SCREEN_MANAGER.BackdropSpec[0][20];
                                break;
                        }

                        r.width = texture.Width;
                        r.height = texture.Height;
                        int size = r.width * r.height;
                        r.top = COLOR_ARRAY.getArray(size);
                        texture.GetData<Color>(r.top);
                        r.bot = COLOR_ARRAY.getArray(size);
                        bot.GetData<Color>(r.bot);
                        r.bump = COLOR_ARRAY.getArray(size);
                        bumpMap.GetData<Color>(r.bump);
                        r.emit = COLOR_ARRAY.getArray(size);
                        emitMap.GetData<Color>(r.emit);
                        r.spec = COLOR_ARRAY.getArray(size);
                        specMap.GetData<Color>(r.spec);
                        r.collision = new bool[size];

                        CosmMetaData data = new CosmMetaData();
                        // As with the other stations, storage is built first.
                        data.buildStorage(r);
                        // 42 to 57 monsters at level 4 to 9.
                        int mons = 42 + RANDOM.Next(16);
                        int level = RANDOM.Next(6);
                        level += 4;

                        MONSTERBAG.getMonsters(mons, data, level, LOOTBAG.redStationLoot);

                        data.flickering = true;
                        r.data = data;


                        world.spawnActor(r);
                    }
                    // The start asteroid always uses the third orange look, with no roll.
                    if (s.ToLower() == "start_asteroid")
                    {
                        WorldActor r = new WorldActor();
                        r.type = ActorType.station;
                        r.position = terrain.interestPoints[i];
                        r.rotation = RANDOM.randomRotation();
                        r.id = world.getUID();

                        r.faction = r.id;
                        r.grid = terrain.grid;

                        Texture2D texture = null;
                        Texture2D bot = null;
                        Texture2D bumpMap = null;
                        Texture2D emitMap = null;
                        Texture2D specMap = null;

                        texture = SCREEN_MANAGER.BackdropArt[0][4];
                        bot = SCREEN_MANAGER.ShipBots[53];
                        bumpMap = SCREEN_MANAGER.BackdropBump[0][4];
                        emitMap = SCREEN_MANAGER.BackdropEmit[0][4];
                        specMap = SCREEN_MANAGER.BackdropSpec[0][4];


                        r.width = texture.Width;
                        r.height = texture.Height;
                        int size = r.width * r.height;
                        r.top = COLOR_ARRAY.getArray(size);
                        texture.GetData<Color>(r.top);
                        r.bot = COLOR_ARRAY.getArray(size);
                        bot.GetData<Color>(r.bot);
                        r.bump = COLOR_ARRAY.getArray(size);
                        bumpMap.GetData<Color>(r.bump);
                        r.emit = COLOR_ARRAY.getArray(size);
                        emitMap.GetData<Color>(r.emit);
                        r.spec = COLOR_ARRAY.getArray(size);
                        specMap.GetData<Color>(r.spec);
                        r.collision = new bool[size];

                        CosmMetaData data = new CosmMetaData();
                        data.buildStorage(r);



                        // Eight monsters, each level 6 or 7 from RANDOM.Next(2) + 6.
                        for (int k = 8; k > 0; k--)
                        {
                            int level = RANDOM.Next(2) + 6;
                            data.addMonster(new Monster(level));
                        }

                        // At least two storages are needed. The last storage gets the weapons,
                        // armor and four gold stacks, and the one before it gets six gold stacks.
                        if (data.storage != null && data.storage.Count() > 1)
                        {
                            Storage down = data.storage.Last();
                            // Reading Length - 2 is in range only because the guard above requires
                            // more than one storage.
                            Storage over = data.storage[data.storage.Length - 2];

                            if (down != null)
                            {
                                // RANDOM.Next(10, 17) gives a level from 10 to 16.
                                down.addLoot(new Gun(RANDOM.Next(10, 17), GunSpawnFlags.none));
                                down.addLoot(new Gun(RANDOM.Next(10, 17), GunSpawnFlags.none));
                                down.addLoot(new CrewArmor(RANDOM.Next(10, 17)));
                                down.addLoot(new CrewArmor(RANDOM.Next(10, 17)));
                                InventoryItem ii = new InventoryItem(InventoryItemType.gold_ore);
                                // Every gold stack takes its size from ITEMBAG.getStackSize, so
                                // each stack is a full stack.
                                ii.stackSize = ITEMBAG.getStackSize(InventoryItemType.gold_ore);
                                down.addLoot(ii);

                                ii = new InventoryItem(InventoryItemType.gold_ore);
                                ii.stackSize = ITEMBAG.getStackSize(InventoryItemType.gold_ore);
                                down.addLoot(ii);

                                ii = new InventoryItem(InventoryItemType.gold_ore);
                                ii.stackSize = ITEMBAG.getStackSize(InventoryItemType.gold_ore);
                                down.addLoot(ii);

                                ii = new InventoryItem(InventoryItemType.gold_ore);
                                ii.stackSize = ITEMBAG.getStackSize(InventoryItemType.gold_ore);
                                down.addLoot(ii);
                            }

                            if (over != null)
                            {
                                InventoryItem ii = new InventoryItem(InventoryItemType.gold_ore);
                                ii.stackSize = ITEMBAG.getStackSize(InventoryItemType.gold_ore);
                                over.addLoot(ii);

                                ii = new InventoryItem(InventoryItemType.gold_ore);
                                ii.stackSize = ITEMBAG.getStackSize(InventoryItemType.gold_ore);
                                over.addLoot(ii);

                                ii = new InventoryItem(InventoryItemType.gold_ore);
                                ii.stackSize = ITEMBAG.getStackSize(InventoryItemType.gold_ore);
                                over.addLoot(ii);

                                ii = new InventoryItem(InventoryItemType.gold_ore);
                                ii.stackSize = ITEMBAG.getStackSize(InventoryItemType.gold_ore);
                                over.addLoot(ii);

                                ii = new InventoryItem(InventoryItemType.gold_ore);
                                ii.stackSize = ITEMBAG.getStackSize(InventoryItemType.gold_ore);
                                over.addLoot(ii);

                                ii = new InventoryItem(InventoryItemType.gold_ore);
                                ii.stackSize = ITEMBAG.getStackSize(InventoryItemType.gold_ore);
                                over.addLoot(ii);
                            }
                        }

                        r.data = data;

                        world.spawnActor(r);
                    }
                    if (s.ToLower() == "gate_a_inactive")
                    {
                        WorldActor r = new WorldActor();
                        r.type = ActorType.station;
                        r.position = terrain.interestPoints[i];
                        r.rotation = RANDOM.randomRotation();
                        r.id = world.getUID();

                        // The station's own id is stored as an inactive gate, and writeFactionData
                        // saves it with the other gate ids.
                        inactiveGates.Add(r.id);

                        r.faction = r.id;
                        r.grid = terrain.grid;

                        // No emit texture is loaded for the gate. Its emit array is filled in code
                        // below.
                        Texture2D texture = null;
                        Texture2D bumpMap = null;
                        Texture2D specMap = null;

                        texture = SCREEN_MANAGER.BackdropArt[0][15];
                        Texture2D bot = SCREEN_MANAGER.ShipBots[70];
                        bumpMap = SCREEN_MANAGER.BackdropBump[0][15];
                        specMap = SCREEN_MANAGER.BackdropSpec[0][15];


                        r.width = texture.Width;
                        r.height = texture.Height;
                        int size = r.width * r.height;
                        r.top = COLOR_ARRAY.getArray(size);
                        texture.GetData<Color>(r.top);
                        r.bot = COLOR_ARRAY.getArray(size);
                        bot.GetData<Color>(r.bot);
                        r.bump = COLOR_ARRAY.getArray(size);
                        bumpMap.GetData<Color>(r.bump);
                        r.emit = COLOR_ARRAY.getArray(size);
                        // The inactive gate starts with a black emit map. Activation later copies
                        // in the lit emit texture.
                        for (int k = 0; k < r.emit.Length; k++)
                        {
                            r.emit[k] = new Color(0, 0, 0);
                        }

                        r.spec = COLOR_ARRAY.getArray(size);
                        specMap.GetData<Color>(r.spec);
                        r.collision = new bool[size];

                        // Three turrets, all of the same autocannon type.
                        r.turrets = TURRET_BAG.makeTurrets(TurretType.h_b_620mmautocannonx3, TurretType.h_b_620mmautocannonx3, TurretType.h_b_620mmautocannonx3);

                        // No storage is built for the gate, only monsters and flickering.
                        CosmMetaData data = new CosmMetaData();
                        // Two to four level-5 monsters.
                        for (int k = 2 + RANDOM.Next(3); k > 0; k--)
                        {
                            data.addMonster(new Monster(5));
                        }

                        data.flickering = true;

                        r.data = data;

                        world.spawnActor(r);
                    }
                }

                // Dungeons are enqueued only after every interest value has been offered.
                // registerGeneratedDungeons never sees a dungeon with only part of its points.
                foreach (Dungeon d in temp.Values)
                {
                    generatedDungeons.Enqueue(d);
                }
            }
        }

        /// <summary>
        /// Forgets a lost ship in every tracking list, so nothing re-patrols a ship that is gone.
        /// </summary>
        protected override void onLostShip(ulong s)
        {
            // Only the defender, anchor and flotilla tracking is cleared here. Dungeon ship lists
            // are left alone, and updateDungeons drops missing patrollers itself.
            gateDefenders.Remove(s);
            gateDefenseLocations.Remove(s);
            flotillas.Remove(s);
            specialFlotillas.Remove(s);
        }

        /// <summary>
        /// Writes the header tags, then the initialized flag, the dungeons, both gate lists, the
        /// gate defenders with their anchor points, the spawn counter and the flotilla data.
        /// readData2 reads these back in the same order.
        /// </summary>
        public override void writeFactionData(BinaryWriter w)
        {
            // Three header tags come first. The loading constructor reads
            // derelict_faction_second_draft to select readData2, and that tag must stay last.
            w.Write((uint)BinarySaveDataType.factiondata_first_draft);
            w.Write((UInt32)BinarySaveDataType.derelict_faction_specific);
            w.Write((UInt32)BinarySaveDataType.derelict_faction_second_draft);
            w.Write(initialized);
            // Factions don't update while the session is paused (a dialogue open), so a dungeon
            // generated then would still be queued, and not saved.
            registerGeneratedDungeons();
            // A presence flag lets readData2 skip the dungeon block when the map is null.
            w.Write(dungeons!=null);
            if(dungeons!=null)
            {
                // The total is counted before any record is written, because readData2 needs the
                // count first.
                int dungeonCount = 0;
                foreach(var o in dungeons.Values)
                {
                    dungeonCount += o.Count;
                }
                w.Write(dungeonCount);
                foreach (var o in dungeons.Values)
                {
                    foreach (Dungeon d in o.Values)
                    {
                        d.writeData(w);
                    }
                }
            }

            w.Write(activeGates.Count);
            foreach (ulong i in activeGates)
            {
                w.Write(i);
            }

            w.Write(inactiveGates.Count);
            foreach (ulong i in inactiveGates)
            {
                w.Write(i);
            }
           
           

            w.Write(gateDefenders.Count);
            foreach (ulong i in gateDefenders)
            {
                w.Write(i);
            }

            // Each anchor entry is written as id, X, Y. readData2 reads id, then two singles, in
            // that order.
            w.Write(gateDefenseLocations.Count);
            foreach (ulong i in gateDefenseLocations.Keys)
            {
                w.Write(i);
                w.Write(gateDefenseLocations[i].X);
                w.Write(gateDefenseLocations[i].Y);
            }

            // Each trailing block is preceded by a true flag, so a reader can tell whether the
            // block is present.
            w.Write(true);
            // spawnedPhase3 is not part of the layout, and only the counter is written in this
            // block.
            w.Write(dungeonsSpawned);

            w.Write(true);
            // Flotilla data is written by the base class's writeFlotillaData, and readFlotillaData
            // reads it back.
            writeFlotillaData(w);
            // This closing false is consumed by the r.ReadBoolean() that follows readFlotillaData
            // in readData2.
            w.Write(false);
        }

        /// <summary>
        /// The first-draft layout stored only the initialized flag. Dungeons, gates and flotillas
        /// start empty when that layout is loaded.
        /// </summary>
        void readData1(BinaryReader r)
        {
            // This layout carries no flotilla data, so nothing else is read from the stream.
            this.initialized = r.ReadBoolean();
        }

        /// <summary>
        /// Reads the second-draft layout in exactly the order writeFactionData writes it. Any
        /// change to the field order on either side breaks every existing save.
        /// </summary>
        void readData2(BinaryReader r)
        {
            this.initialized = r.ReadBoolean();

            if (r.ReadBoolean())
            {
                // Loaded dungeons replace any existing ones. allDungeons is not refilled here, so
                // after a load it holds only dungeons generated later.
                dungeonQueue.Clear();
                // Loaded dungeons do not go through calculateStats here, unlike registered ones.
                // Their stored data is used as read.
                dungeons = new Dictionary<Point, Dictionary<string, Dungeon>>();
                int dungeonCount = r.ReadInt32();
                for (int i = 0; i < dungeonCount; i++)
                {
                    // Each Dungeon(r) call reads one record in the order that d.writeData wrote
                    // it.
                    Dungeon d = new Dungeon(r);
                    if (!dungeons.ContainsKey(d.location))
                    {
                        dungeons[d.location] = new Dictionary<string, Dungeon>();
                    }
                    dungeons[d.location][d.id] = d;
                    // Loaded dungeons rejoin the rotating queue, so ageing and clearing go on
                    // after a load.
                    dungeonQueue.Enqueue(d);
                }
            }

            // Gate ids are appended to the lists. In the loading constructor those lists start
            // empty.
            int gateCount = r.ReadInt32();
            for (int i = 0; i < gateCount; i++)
            {
                activeGates.Add(r.ReadUInt64());
            }

            gateCount = r.ReadInt32();
            for (int i = 0; i < gateCount; i++)
            {
                inactiveGates.Add(r.ReadUInt64());
            }

          

            gateCount = r.ReadInt32();
            for (int i = 0; i < gateCount; i++)
            {
                gateDefenders.Add(r.ReadUInt64());
            }

            gateCount = r.ReadInt32();
            for (int i = 0; i < gateCount; i++)
            {
                ulong id = r.ReadUInt64();
                Vector2 v = new Vector2(r.ReadSingle(), r.ReadSingle());
                gateDefenseLocations[id] = v;
            }

            // Older saves that wrote false here leave dungeonsSpawned at 0.
            if(r.ReadBoolean())
            {
                dungeonsSpawned = r.ReadInt32();
            }

            // When this flag is false, neither the flotilla block nor its closing flag is read.
            if(r.ReadBoolean())
            {
                readFlotillaData(r);
                // Consumes the closing flag written after the flotilla block, which keeps the
                // reader aligned with the writer.
                r.ReadBoolean();
            }
        }

        /// <summary>
        /// Combines the grey, yellow and red spawn point lists into spawnSpots, using the same
        /// origin for each. The files are read relative to the working directory.
        /// </summary>
        void makePaths()
        {
            // Each file is found under a "Data" folder in the current working directory, so
            // launching from another folder changes which files load.
            String path = Path.Combine(Directory.GetCurrentDirectory(), "Data", "yellowzone2.dat");
            // All three lists are read with the same origin, Point(280, -200).
            List<Point> yellowSpawns = BACKDROP.getPointList(new Point(280, -200), path);
            path = Path.Combine(Directory.GetCurrentDirectory(), "Data", "redzone2.dat");
            List<Point> redSpawns = BACKDROP.getPointList(new Point(280, -200), path);
            path = Path.Combine(Directory.GetCurrentDirectory(), "Data", "greyspawns.dat");
            // The grey list becomes spawnSpots itself, and the yellow and red points are appended
            // after it. Duplicates are kept, so a point listed in two files is picked twice as
            // often.
            spawnSpots = BACKDROP.getPointList(new Point(280, -200), path);

            foreach(Point p in yellowSpawns)
            {
                spawnSpots.Add(p);
            }
            foreach (Point p in redSpawns)
            {
                spawnSpots.Add(p);
            }
        }
    }
}
