/*
 * Runs the pirate faction on top of FactionControllerRev2. It builds zone grid lists from data
 * files, seeds patrol ships on first init and when later phases begin, and on each factionUpdate
 * it steers, refills and despawns its ships. Ships are tracked by id in role lists (zone patrols,
 * ambushers, the ctp base's stations, small and big guards, flotillas), and every list indexes
 * into the inherited ships dictionary. onLostShip prunes those lists and drives the base's
 * escalation toward a boss ship. Terrain interest markers spawn turrets, base stations and patrol
 * points, and writeFactionData and readData2 must keep their field order in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// The ships dictionary, flotillas, specialFlotillas, threats, phase, initialized, world and
    /// faction used throughout are not declared in this class, so they are inherited from
    /// FactionControllerRev2.
    /// </summary>
    public class PirateFactionRev2 : FactionControllerRev2
    {
        /// <summary>
        /// Grid coordinates loaded by makePaths. yellowZone hosts the orange-zone goons and redZone
        /// the red-zone goons. From phase 2 on, both groups patrol redZone2, and in phase 3 and
        /// later the red refill spawns there.
        /// </summary>
        List<Point> redZone, yellowZone, redZone2;

        /// <summary>
        /// Ids of spawned patrol ships, grouped by zone; yellow-zone ships go in orangeZoneGoons.
        /// onLostShip removes entries, and the periodic refill compares these counts with the
        /// preference counters.
        /// </summary>
        List<ulong> orangeZoneGoons = new List<ulong>(), redZoneGoons = new List<ulong>();
        /// <summary>
        /// Ids of returning mining ships. updateMiningReturn takes one per call and puts back ships
        /// that are still travelling, so the queue works as a round-robin work list.
        /// </summary>
        Queue<ulong> despawningMiners = new Queue<ulong>();
        /// <summary>
        /// Prefab type numbers passed to spawnShip. init and initPhase2 fill them, and they are
        /// saved, so a loaded faction keeps the same choices. bigShips is only saved and loaded
        /// here.
        /// </summary>
        List<int> smallShips = new List<int>(), medShips = new List<int>(), bigShips = new List<int>();

        //How many pirates of each type will we want?
        int wussCountPreference = 0, megaCountPreference = 0;

        /// <summary>
        /// Seconds since the last zone refill. factionUpdate resets it once it passes spawnTime
        /// (300), so at most one patrol ship is added per refill period.
        /// </summary>
        float spawnTimer = 0f;
        const float spawnTime = 300f;

        /// <summary>
        /// Set by generateGridStations from the ctp_ambush_bar marker: the grid, the position and
        /// the station id.
        /// </summary>
        public Point ambushSystem;
        public Vector2 ambushSpot;
        public ulong ambushStation;

        /// <summary>
        /// Grid and position of the ctp_big_station home base, set by generateGridStations. Big
        /// guards spawn in ctpSystem, and onLostShip sends responders out from ctpHome.
        /// </summary>
        public Point ctpSystem;
        public Vector2 ctpHome;
        /// <summary>
        /// Patrol waypoints from ctp_patrol markers. Every ctp guard picks its next destination
        /// here, so the guard code needs at least one entry; indexing an empty list throws.
        /// </summary>
        List<Vector2> ctPatrols = new List<Vector2>();
        /// <summary>
        /// Ids of the base's small guards, big guards and destructible prefab 84 stations. The
        /// number of stations caps the number of small guards.
        /// </summary>
        List<ulong> ctSmallGoons = new List<ulong>(),
            ctBigGoons = new List<ulong>(),
            ctStations = new List<ulong>();
        /// <summary>
        /// Seconds building up toward the next small-guard spawn (320) and big-guard spawn (480).
        /// Only ctpSpawnTimer is written to saves, so ctpSpawnTimerBig restarts at 0 after a load.
        /// </summary>
        float ctpSpawnTimer = 0f, ctpSpawnTimerBig = 0f;
        /// <summary>
        /// Counts of destroyed base stations and big guards. onLostShip raises them and passes them
        /// to EVENTS, and the ninth lost station can trigger the boss.
        /// </summary>
        public int lostStations = 0;
        public int lostBigShips = 0;
        /// <summary>
        /// Id of the prefab 95 boss; a nonzero value means the boss has spawned. Nothing in this
        /// class sets it back to 0, so the boss appears at most once per save.
        /// </summary>
        public ulong pirateBossId = 0;

        /// <summary>
        /// Ids of ships from spawnSomeBadguys and spawnBadguy. factionUpdate makes them attack the
        /// player on the player's grid and despawns them once they are on another grid.
        /// </summary>
        List<ulong> ambushers = new List<ulong>();

        /// <summary>
        /// Id of the ctp_big_station actor, set when that actor is built and carried through save
        /// and load.
        /// </summary>
        ulong pirateHomeBaseId = 0;

        //Ambush tester var
        float triggerCheckTimer = 0.225f;

        //How often do we let an ambush spawn?
        float ambushCooldown = 0f;

        const float capChance = 1f;

        /// <summary>
        /// Direct reference to the boss ship. It is set when the boss spawns in onLostShip, and
        /// readData2 restores it only if the boss id is still in ships.
        /// </summary>
        public NonPlayerShip buddShip;

        /// <summary>
        /// New-game constructor. threats holds the same four ids that patrol ships register with
        /// addThreat. makePaths loads the zones before init needs them, and the faction starts in
        /// phase 1.
        /// </summary>
        public PirateFactionRev2(WorldRev3 w, ulong f)
            : base(w, f)
        {
            threats = new ulong[] { 2, 3, 5, 7 };
            makePaths();
            phase = 1;
        }

        /// <summary>
        /// Load constructor. The base constructor reads its part of the stream first; then the
        /// zones are rebuilt from files and a version tag picks the reader. An unknown tag reads
        /// nothing more and leaves every field at its default.
        /// </summary>
        public PirateFactionRev2(List<Puppet> p, WorldRev3 w, BinaryReader r, ulong f) : base(p, w, r, f)
        {
            makePaths();
            // Check data version
            BinarySaveDataType dataType = (BinarySaveDataType)r.ReadUInt32();
            switch (dataType) {
                case BinarySaveDataType.pirate_faction_first_draft:
                    // First-draft data stops after ambushCooldown, so the ctp base fields and the
                    // flotilla fields keep their defaults.
                    readData1(r);
                    break;
                case BinarySaveDataType.pirate_faction_second_draft:
                    readData2(r);
                    break;
            }
        }

        /// <summary>
        /// Complete any post-load initialization.
        /// </summary>
        protected override void postLoad() {
            base.postLoad();
        }

        /// <summary>
        /// Random AI personality: aggressivity falls in [0.8, 0.99) and cleverness in [0.05, 0.25).
        /// For example, draws of 0.5 give 0.8 + 0.5 * 0.19 = 0.895 and 0.05 + 0.5 * 0.2 = 0.15.
        /// </summary>
        public static void getDefaultAIStats(out float aggressivity, out float cleverness)
        {
            aggressivity = 0.8f + (float)RANDOM.NextDouble() * 0.19f;
            cleverness = 0.05f + (float)RANDOM.NextDouble() * (0.25f - 0.05f);
        }

        /// <summary>
        /// Phases only move forward; a newPhase that is not above the current one is ignored. The
        /// switch runs only the setup for the target phase, so going from 1 straight to 3 calls
        /// initPhase3 and skips the ships and medium prefabs from initPhase2.
        /// </summary>
        public override void changePhase(int newPhase)
        {
            if (phase < newPhase) {
                phase = newPhase;

                switch (phase)
                {
                    case 2: //Escalating
                        initPhase2();
                        break;
                    case 3: //Final war
                        initPhase3();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Phase 2 setup. It rolls each red-zone grid at 1 in 2 and each yellow-zone grid at 1 in
        /// 4, skipping the player's current grid, so 40 red grids give about 20 new ships. All
        /// ships are spawned first and outfitted afterwards in a second pass over the collected
        /// ids.
        /// </summary>
        public void initPhase2() {
            phase = 2;

            // The prefabs are appended to medShips, not replacing it. The ctp small-guard spawner
            // in factionUpdate draws from this list and waits until it is non-empty, so this call
            // is what starts it on a fresh game.
            medShips.Add(35); //Pirate b
            medShips.Add(36); //Pirate c

            // h gathers this call's red-zone spawns and l its yellow-zone spawns, so the
            // outfitting loops below touch only the new ships and not those from init.
            List<ulong> h = new List<ulong>();
            for (int i = 0; i < redZone.Count; i++) {
                if (redZone[i] != PLAYER.currentSession.grid && RANDOM.Next(2) == 1) {
                    int type = medShips[RANDOM.Next(medShips.Count)];
                    // Each axis of the spawn position is uniform in [-80000, 80000). A draw of
                    // 0.75 gives 0.75 * 160000 - 80000 = 40000.
                    ulong shipId = spawnShip(type, redZone[i],
                        new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000),
                        (float)(RANDOM.NextDouble() * 160000 - 80000)));
                    redZoneGoons.Add(shipId);
                    h.Add(shipId);
                    // Raising the target lets the periodic refill in factionUpdate replace this
                    // ship after it is lost.
                    megaCountPreference++;
                } 
            }

            List<ulong> l = new List<ulong>();
            for (int i = 0; i < yellowZone.Count; i++) {
                if (yellowZone[i] != PLAYER.currentSession.grid && RANDOM.Next(4) == 1) {
                    int type = medShips[RANDOM.Next(medShips.Count)];
                    ulong shipId = spawnShip(type, yellowZone[i],
                        new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000),
                        (float)(RANDOM.NextDouble() * 160000 - 80000)));
                    orangeZoneGoons.Add(shipId);
                    l.Add(shipId);
                    // Yellow-zone ships count toward the orange refill target, and that refill
                    // respawns small prefabs, not medium ones.
                    wussCountPreference++;
                }
            }

            for (int i = 0; i < h.Count; i++) {
                NonPlayerShip thisGoon = ships[h[i]];
                // Red-zone ships get the heavier outfit arguments (14, 12); yellow-zone ships get
                // (12, 10).
                thisGoon.outfit(14, 12);
                thisGoon.addThreat(2);
                thisGoon.addThreat(3);
                thisGoon.addThreat(5);
                thisGoon.addThreat(7);
                thisGoon.patrolToGridRandom(redZone);
                // The crew loot count is 8 to 12 and the grey goo stack is 50 to 74, because the
                // upper bound of Random.Next is exclusive.
                int crewCount = 8 + RANDOM.Next(5);
                thisGoon.addLoot(crewCount, LootTableType.pirate_b);
                InventoryItem goo = new InventoryItem(InventoryItemType.grey_goo);
                goo.stackSize = (uint)(50 + RANDOM.Next(25));
                thisGoon.addLoot(goo);
            }

            for (int i = 0; i < l.Count; i++) {
                NonPlayerShip thisGoon = ships[l[i]];
                thisGoon.outfit(12, 10);
                thisGoon.addThreat(2);
                thisGoon.addThreat(3);
                thisGoon.addThreat(5);
                thisGoon.addThreat(7);
                thisGoon.patrolToGridRandom(yellowZone);
                int crewCount = 8 + RANDOM.Next(5);
                thisGoon.addLoot(crewCount, LootTableType.pirate_b);
                InventoryItem goo = new InventoryItem(InventoryItemType.grey_goo);
                goo.stackSize = (uint)(50 + RANDOM.Next(25));
                thisGoon.addLoot(goo);
            }

        }

        public void initPhase3() {

        }

        /// <summary>
        /// Spawns all ships we need for this faction!!!!
        /// </summary>
        public override void init(System.Collections.Concurrent.ConcurrentQueue<string> messages = null)
        {
            // The initialized guard keeps a loaded faction, whose flag came from the save, from
            // spawning a second set of patrols. The flag is set to true even when the block is
            // skipped.
            if (!initialized) {
                if (messages != null) {
                    messages.Enqueue("Initializing normal pirates");
                }
                // These four small prefabs are used by init, by the orange refill and by
                // spawnSomeBadguys. spawnSomeBadguys indexes this list, so ambush spawns need init
                // to have run or a save to have restored the list.
                smallShips.Add(60); //Pirate a
                smallShips.Add(63); //Pirate d1
                smallShips.Add(62); //Pirate d
                smallShips.Add(61); //Pirate d2

                // Each yellow grid rolls twice: 1 in 2 for one ship and an independent 1 in 5 for
                // a second. That gives 0, 1 or 2 ships, 0.7 per grid on average. Unlike phase 2,
                // the player's grid is not skipped here.
                for (int i = 0; i < yellowZone.Count; i++) {
                    int type;
                    if (RANDOM.Next(2) == 1) {
                        type = smallShips[RANDOM.Next(smallShips.Count)];
                        orangeZoneGoons.Add(spawnShip(type, yellowZone[i],
                            new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000),
                            (float)(RANDOM.NextDouble() * 160000 - 80000))));
                        wussCountPreference++;
                    }
                    if (RANDOM.Next(5) == 1) {
                        type = smallShips[RANDOM.Next(smallShips.Count)];
                        orangeZoneGoons.Add(spawnShip(type, yellowZone[i],
                            new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000),
                            (float)(RANDOM.NextDouble() * 160000 - 80000))));
                        wussCountPreference++;
                    }
                }
                // Each red grid gets at most one small ship, with a 1 in 2 chance.
                for (int i = 0; i < redZone.Count; i++) {
                    if (RANDOM.Next(2) == 1) {
                        int type = smallShips[RANDOM.Next(smallShips.Count)];
                        redZoneGoons.Add(spawnShip(type, redZone[i],
                            new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000),
                            (float)(RANDOM.NextDouble() * 160000 - 80000))));
                        megaCountPreference++;
                    }
                }


                // Outfits every id in orangeZoneGoons. The list starts empty on a fresh faction,
                // so these are exactly the ships spawned above.
                for (int i = 0; i < orangeZoneGoons.Count; i++) {
                    NonPlayerShip thisGoon = ships[orangeZoneGoons[i]];
                    thisGoon.outfit(12, 10);
                    thisGoon.addThreat(2);
                    thisGoon.addThreat(3);
                    thisGoon.addThreat(5);
                    thisGoon.addThreat(7);
                    thisGoon.patrolToGridRandom(yellowZone);
                    int crewCount = 8 + RANDOM.Next(5);
                    // Phase-1 patrols drop from the pirate_a table; medium ships from phase 2 and
                    // the ctp guards use pirate_b.
                    thisGoon.addLoot(crewCount, LootTableType.pirate_a);
                    InventoryItem goo = new InventoryItem(InventoryItemType.grey_goo);
                    goo.stackSize = (uint)(50 + RANDOM.Next(25));
                    thisGoon.addLoot(goo);
                }
                for (int i = 0; i < redZoneGoons.Count; i++) {
                    NonPlayerShip thisGoon = ships[redZoneGoons[i]];
                    thisGoon.outfit(14, 12);
                    thisGoon.addThreat(2);
                    thisGoon.addThreat(3);
                    thisGoon.addThreat(5);
                    thisGoon.addThreat(7);
                    thisGoon.patrolToGridRandom(redZone);
                    int crewCount = 8 + RANDOM.Next(5);
                    thisGoon.addLoot(crewCount, LootTableType.pirate_a);
                    InventoryItem goo = new InventoryItem(InventoryItemType.grey_goo);
                    goo.stackSize = (uint)(50 + RANDOM.Next(25));
                    thisGoon.addLoot(goo);
                }

            }
            initialized = true;
        }

        /// <summary>
        /// Spawns a flotilla from a cache and returns the lead's id. It returns 0 when the chosen
        /// grid is the player's grid or when the cache has no actor with id 0. The first id-0 actor
        /// becomes the lead, is recorded in flotillas and starts patrolling. Each actor whose id is
        /// nonzero and differs from the lead's new id then spawns as an escort. d picks the red or
        /// yellow zone with equal odds, and the spawn and patrol grids are drawn independently
        /// within that zone.
        /// </summary>
        public override ulong spawnRoamingFlotilla(FlotillaCache cache)
        {
            int d = RANDOM.Next(2);
            Point spawnGrid = new Point(0,0), patrolGrid = new Point(0,0);

            switch (d) {
                case 0:
                    spawnGrid = redZone[RANDOM.Next(redZone.Count)];
                    patrolGrid = redZone[RANDOM.Next(redZone.Count)];
                    break;
                case 1:
                    spawnGrid = yellowZone[RANDOM.Next(yellowZone.Count)];
                    patrolGrid = yellowZone[RANDOM.Next(yellowZone.Count)];
                    break;
                default:
                    break;
            }

            // Returning before any spawn means nothing appears on the player's current grid.
            if (spawnGrid == PLAYER.currentSession.grid) {
                return 0;
            }

            ulong shipId = 0;
            ulong leadId = 0;
            foreach (WorldActor ghoulShip in cache.actors) {
                if (ghoulShip.id == 0) {
                    shipId = spawnShip(ghoulShip, spawnGrid, RANDOM.squareVector(10000));
                    flotillas.Add(shipId);
                    ships[shipId].outfit(12, 10);
                    ships[shipId].patrolToGridRandom(patrolGrid);
                    leadId = shipId;
                    break;
                }
            }
            // Escorts spawn only if a lead exists, so a cache with no id-0 actor spawns nothing at
            // all.
            if (leadId != 0) {
                foreach (WorldActor ghoulShip in cache.actors) {
                    if (ghoulShip.id != 0 && ghoulShip.id != leadId) {
                        shipId = spawnShip(ghoulShip, spawnGrid, RANDOM.squareVector(10000));
                        ships[shipId].outfit(10);
                        ships[shipId].escort(leadId);
                    }
                }
            }
            return leadId;
        }

        /// <summary>
        /// Works like spawnRoamingFlotilla but stays on the caller's node list. The lead is keyed
        /// to nodes in specialFlotillas, so updateFlotillas picks each later destination from the
        /// same list. nodes must be non-empty because indexing an empty list throws. Nothing is
        /// returned and the player's grid is not checked.
        /// </summary>
        public override void spawnFixedFlotilla(FlotillaCache cache, List<Point> nodes)
        {
            int d = RANDOM.Next(3);
            Point spawnGrid = new Point(0, 0), patrolGrid = new Point(0, 0);
            spawnGrid = nodes[RANDOM.Next(nodes.Count)];
            patrolGrid = nodes[RANDOM.Next(nodes.Count)];

            ulong shipId = 0;
            ulong leadId = 0;
            foreach (WorldActor Shipbot in cache.actors) {
                if (Shipbot.id == 0) {
                    shipId = spawnShip(Shipbot, spawnGrid, RANDOM.squareVector(10000));
                    specialFlotillas[shipId] = nodes;
                    ships[shipId].outfit(12, 10);
                    ships[shipId].patrolToGridRandom(patrolGrid);
                    leadId = shipId;
                    break;
                }
            }
            if (leadId != 0) {
                foreach (WorldActor Shipbot in cache.actors) {
                    if (Shipbot.id != 0 && Shipbot.id != leadId) {
                        shipId = spawnShip(Shipbot, spawnGrid, RANDOM.squareVector(10000));
                        ships[shipId].outfit(10);
                        ships[shipId].escort(leadId);
                    }
                }
            }
        }

        /// <summary>
        /// Called each factionUpdate. When a fixed flotilla's lead reaches its destination, it gets
        /// a new node from its own list. A roaming lead that arrives gets a new grid, either inside
        /// its current zone or, less often, anywhere in either zone.
        /// </summary>
        private void updateFlotillas()
        {
            foreach (ulong specialId in specialFlotillas.Keys) {
                if (!ships.ContainsKey(specialId)) {
                    specialFlotillas.Remove(specialId);
                } else {
                    if (ships[specialId].isAtDestination) {//Refresh our path.
                        List<Point> nodes = specialFlotillas[specialId];
                        Point nextGridSpot = nodes[RANDOM.Next(nodes.Count)];
                        ships[specialId].patrolToGridRandom(nextGridSpot);
                    }
                }
            }

            //Flotillas move around and occasionally return to their home spot.
            foreach (ulong flotillaLead in flotillas.ToList()) {
                // flotillas is enumerated through a ToList copy, which lets the else branch remove
                // a lead that is gone from ships without breaking the loop.
                if (ships.ContainsKey(flotillaLead)) {
                    if (ships[flotillaLead].isAtDestination) {
                        Point thisLoc = ships[flotillaLead].grid;
                        Point nextLoc = thisLoc;
                        // One arrival in five jumps to a random grid of either zone, chosen with
                        // equal odds, and this jump gets no offset.
                        if (RANDOM.Next(5) == 0) {
                            //Go to a random location in the zone.
                            switch (RANDOM.Next(2)) {
                                case 0:
                                    //Go home
                                    nextLoc = redZone[RANDOM.Next(redZone.Count)];
                                    break;
                                case 1:
                                    nextLoc = yellowZone[RANDOM.Next(yellowZone.Count)];
                                    break;
                                default:
                                    break;
                            }
                        } else {
                            // Otherwise the lead picks a new grid in the zone it is in. A grid in
                            // neither zone keeps its own coordinates, and a grid in both zones
                            // ends with a red pick because the last test wins.
                            if (redZone.Contains(thisLoc)) {
                                nextLoc = redZone[RANDOM.Next(redZone.Count)];
                            }
                            if (yellowZone.Contains(thisLoc)) {
                                nextLoc = yellowZone[RANDOM.Next(yellowZone.Count)];
                            }
                            if (redZone.Contains(thisLoc)) {
                                nextLoc = redZone[RANDOM.Next(redZone.Count)];
                            }
                            //Want some randomness though.
                            nextLoc.X -= 8; nextLoc.X += RANDOM.Next(17); 
                            // The two-step offset spans -8 to +8 on each axis, since Next(17)
                            // returns 0 to 16. From (300, -190) the target can land anywhere from
                            // (292, -198) to (308, -182), which may lie outside the zone list.
                            nextLoc.Y -= 8; nextLoc.Y += RANDOM.Next(17);
                        }
                        ships[flotillaLead].patrolToGridRandom(nextLoc);
                    }
                } else {
                    flotillas.Remove(flotillaLead);
                }
            }
        }

        /// <summary>
        /// Updates the faction. This is just ships and stuff,
        /// nothing visual.
        /// </summary>
        protected override void factionUpdate(float elapsed)
        {
            // Order per tick: miner queue, flotillas, ambush check, ctp guard wandering, ambusher
            // control, ctp spawns, zone patrols and finally the zone refill. elapsed is counted in
            // seconds, which matches the note that 480 is 8 minutes.
            updateMiningReturn(elapsed);
            updateFlotillas();

            // While the cooldown runs, trigger checks pause entirely; after it ends,
            // checkTriggerSpots runs about once a second. triggerCheckTimer starts at 0.225, so
            // the first check comes after about 0.775 s more.
            if (ambushCooldown > 0) {
                ambushCooldown -= elapsed;
            } else {
                triggerCheckTimer += elapsed;
                if (triggerCheckTimer > 1f) {
                    triggerCheckTimer = 0f;
                    checkTriggerSpots();
                }
            }

            //Move patrol goons
            foreach (ulong goonId in ctSmallGoons) {
                // A small guard that has reached its waypoint gets a new random ctPatrols target
                // from its current grid. Ids missing from ships are skipped but stay in the list
                // until onLostShip removes them.
                if (ships.ContainsKey(goonId)) {
                    NonPlayerShip thisGoon = ships[goonId];
                    if (thisGoon.isAtDestination) {
                        thisGoon.patrolTo(thisGoon.grid, ctPatrols[RANDOM.Next(ctPatrols.Count)]);
                    }
                }
            }

            //Ambushers attack the player in their system and despawn elsewhere
            foreach (ulong goonId in ambushers) {
                if (ships.ContainsKey(goonId)) {
                    NonPlayerShip thisGoon = ships[goonId];
                    // An ambusher on the player's grid retargets the player only if it is not
                    // already focused on the player's ship and that ship is not a Station.
                    if (thisGoon.grid == PLAYER.currentSession.grid && PLAYER.currentShip != null && thisGoon.focus != PLAYER.currentShip.id 
                        && PLAYER.currentShip.GetType() != typeof(Station)) {
                        thisGoon.attack(PLAYER.currentShip.id);
                    } else {
                        // An ambusher on any other grid is despawned, and the loop ends right
                        // away. So at most one ambusher is removed per update, and the list is not
                        // enumerated after the despawn.
                        if (thisGoon.grid != PLAYER.currentSession.grid) {
                            despawnShip(goonId);
                            break;
                        }                                                                          
                    }
                }
            }

            //Spawn new base goons
            if (ctStations.Count > 0 && medShips.Count > 0) {
                // Small guards are topped up to one per surviving station, one every 320 s, using
                // a medium prefab at a random station's position. Because of the enclosing checks,
                // nothing spawns until medShips has entries, or after every station is lost.
                if (ctSmallGoons.Count < ctStations.Count) {
                    ctpSpawnTimer += elapsed;
                    if (ctpSpawnTimer > 320) {
                        ctpSpawnTimer = 0;
                        // If the chosen station id is gone from ships, this spawn is skipped after
                        // the timer has already reset, so the next try comes 320 s later.
                        ulong spawnPointId = ctStations[RANDOM.Next(ctStations.Count)];
                        if (ships.ContainsKey(spawnPointId)) {
                            NonPlayerShip spawnPoint = ships[spawnPointId];
                            int prefab = medShips[RANDOM.Next(medShips.Count)];
                            ulong newGoonId = spawnShip(prefab, spawnPoint.grid, spawnPoint.position);
                            ctSmallGoons.Add(newGoonId);
                            // The id is recorded before the ContainsKey check, so it counts toward
                            // the cap even if no ship was registered under it.
                            if (ships.ContainsKey(newGoonId)) {
                                NonPlayerShip thisGoon = ships[newGoonId];
                                thisGoon.outfit(17, 12);
                                thisGoon.addThreat(2);
                                thisGoon.addThreat(3);
                                thisGoon.addThreat(5);
                                thisGoon.addThreat(7);
                                thisGoon.patrolTo(spawnPoint.grid, ctPatrols[RANDOM.Next(ctPatrols.Count)]);
                                int crewCount = 8 + RANDOM.Next(5);
                                thisGoon.addLoot(crewCount, LootTableType.pirate_b);
                                InventoryItem goo = new InventoryItem(InventoryItemType.grey_goo);
                                goo.stackSize = (uint)(50 + RANDOM.Next(25));
                                thisGoon.addLoot(goo);

                                // The 1500 aggro radius matches the big guards and the
                                // station-loss responders.
                                thisGoon.aggroRadius = 1500f;
                            }
                        }
                    }
                }
                // Big guards (prefab 53) refill up to three, one every 480 s, at a random
                // ctPatrols point in ctpSystem. The six placed by ctp_big_station already exceed
                // this cap, so refills start only after losses bring the count below three.
                if (ctBigGoons.Count < 3) {
                    ctpSpawnTimerBig += elapsed;
                    if (ctpSpawnTimerBig > 480) { //8 Mins
                        ctpSpawnTimerBig = 0;
                        Vector2 spawnPoint = ctPatrols[RANDOM.Next(ctPatrols.Count)];
                        ulong newGoonId = spawnShip(53, ctpSystem, spawnPoint);
                        ctBigGoons.Add(newGoonId);
                        if (ships.ContainsKey(newGoonId)) {
                            NonPlayerShip thisGoon = ships[newGoonId];
                            thisGoon.outfit(18, 15);
                            thisGoon.addThreat(2);
                            thisGoon.addThreat(3);
                            thisGoon.addThreat(5);
                            thisGoon.addThreat(7);
                            thisGoon.patrolTo(ctpSystem, ctPatrols[RANDOM.Next(ctPatrols.Count)]);
                            // Big guards carry 10 to 14 crew loot instead of 8 to 12.
                            int crewCount = 10 + RANDOM.Next(5);
                            thisGoon.addLoot(crewCount, LootTableType.pirate_b);
                            InventoryItem goo = new InventoryItem(InventoryItemType.grey_goo);
                            goo.stackSize = (uint)(50 + RANDOM.Next(25));
                            thisGoon.addLoot(goo);

                            thisGoon.aggroRadius = 1500f;
                        }
                    }
                }
            }

            foreach (ulong goonId in ctBigGoons) {
                if (ships.ContainsKey(goonId)) {
                    NonPlayerShip thisGoon = ships[goonId];
                    if (thisGoon.isAtDestination) {
                        thisGoon.patrolTo(thisGoon.grid, ctPatrols[RANDOM.Next(ctPatrols.Count)]);
                    }
                }
            }

            // Yellow-zone ships keep patrolling yellowZone in phase 1 and switch to redZone2 from
            // phase 2 on, as red-zone ships do.
            foreach (ulong orangeShipId in orangeZoneGoons) {
                if (ships.ContainsKey(orangeShipId)) {
                    if (ships[orangeShipId].isAtDestination) {
                        if (phase < 2) {
                            ships[orangeShipId].patrolToGridRandom(yellowZone);
                        } else {
                            ships[orangeShipId].patrolToGridRandom(redZone2);
                        }
                    }
                }
            }
            foreach (ulong redShipId in redZoneGoons) {
                if (ships.ContainsKey(redShipId)) {
                    if (ships[redShipId].isAtDestination) {
                        if (phase < 2) {
                            ships[redShipId].patrolToGridRandom(redZone);
                        } else {
                            ships[redShipId].patrolToGridRandom(redZone2);
                        }
                    }
                }
            }


            // Each time the timer fires, at most one ship is added. The orange refill comes first;
            // only when the orange count has reached its target, and the phase is above 2, does a
            // red refill with a medium prefab run. writeFactionData does not write
            // wussCountPreference or megaCountPreference, so after a load both are 0 and neither
            // refill condition holds.
            spawnTimer += elapsed;
            if (spawnTimer > spawnTime) {
                spawnTimer = 0f;
                if (orangeZoneGoons.Count < wussCountPreference) {
                    Point gridSpot = yellowZone[RANDOM.Next(yellowZone.Count)];
                    // The spawn is skipped when the chosen grid shares either its X or its Y with
                    // the player's grid, because both coordinates must differ to pass. The timer
                    // has already been reset, so the next try waits a full period.
                    if (gridSpot.X != PLAYER.currentSession.grid.X && gridSpot.Y != PLAYER.currentSession.grid.Y) {
                        int type = smallShips[RANDOM.Next(smallShips.Count)];
                        ulong shipId = spawnShip(type, gridSpot,
                            new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000),
                            (float)(RANDOM.NextDouble() * 160000 - 80000)));
                        orangeZoneGoons.Add(shipId);
                        if (ships.ContainsKey(shipId)) {
                            NonPlayerShip thisGoon = ships[shipId];
                            thisGoon.outfit(12, 10);
                            thisGoon.addThreat(2);
                            thisGoon.addThreat(3);
                            thisGoon.addThreat(5);
                            thisGoon.addThreat(7);
                            if (phase < 2) {
                                thisGoon.patrolToGridRandom(yellowZone);
                            } else {
                                thisGoon.patrolToGridRandom(redZone2);
                            }
                            int crewCount = 8 + RANDOM.Next(5);
                            thisGoon.addLoot(crewCount, LootTableType.pirate_a);
                            InventoryItem goo = new InventoryItem(InventoryItemType.grey_goo);
                            goo.stackSize = (uint)(50 + RANDOM.Next(25));
                            thisGoon.addLoot(goo);
                        }
                    }
                } else if (phase > 2 && redZoneGoons.Count < megaCountPreference && medShips.Count > 0){
                    Point gridSpot = redZone2[RANDOM.Next(redZone2.Count)];
                    if (gridSpot.X != PLAYER.currentSession.grid.X && gridSpot.Y != PLAYER.currentSession.grid.Y) {
                        int type = medShips[RANDOM.Next(medShips.Count)];
                        ulong shipId = spawnShip(type, gridSpot,
                            new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000),
                            (float)(RANDOM.NextDouble() * 160000 - 80000)));
                        redZoneGoons.Add(shipId);
                        if (ships.ContainsKey(shipId)) {
                            NonPlayerShip thisGoon = ships[shipId];
                            thisGoon.outfit(14, 12);
                            thisGoon.addThreat(2);
                            thisGoon.addThreat(3);
                            thisGoon.addThreat(5);
                            thisGoon.addThreat(7);
                            thisGoon.patrolToGridRandom(redZone2);
                            int crewCount = 8 + RANDOM.Next(5);
                            thisGoon.addLoot(crewCount, LootTableType.pirate_b);
                            InventoryItem goo = new InventoryItem(InventoryItemType.grey_goo);
                            goo.stackSize = (uint)(50 + RANDOM.Next(25));
                            thisGoon.addLoot(goo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks to see if the player went to a zone where ambushers would trigger.
        /// </summary>
        private void checkTriggerSpots() {
        }

        /// <summary>
        /// Takes over a mining ship handed to this faction. An existing NonPlayerShip is updated in
        /// place; otherwise a new wrapper is first stored under the same id. Either way, the id
        /// joins the miner queue.
        /// </summary>
        public override void receiveMiningReturnShip(Ship s)
        {
            if (ships.ContainsKey(s.id)) {
                ships[s.id].receiveShip(s);
            } else {
                ships[s.id] = new NonPlayerShip(s);
                ships[s.id].receiveShip(s);
            }
            despawningMiners.Enqueue(s.id);
        }

        /// <summary>
        /// Handles one queued miner per call. A docked miner off the player's grid is despawned. A
        /// miner that is not docking is sent to the nearest economy node whose type name contains
        /// "mine" and put back in the queue. One already docking is put back to be checked on a
        /// later pass. A miner whose id is gone from ships, or with no mine node to go to, leaves
        /// the queue for good.
        /// </summary>
        private void updateMiningReturn(float elapsed)
        {
            if (despawningMiners.Count > 0) {
                ulong minerId = despawningMiners.Dequeue();
                if (ships.ContainsKey(minerId)) {
                    NonPlayerShip miner = ships[minerId];
                    // A docked miner on the player's grid is not despawned; it falls through to
                    // the goal checks below.
                    if (miner.isDocked && miner.grid != PLAYER.currentSession.grid) {
                        despawnShip(minerId);
                        return;
                    }
                    if (miner.goal != ConsoleGoalType.dock_with_target) {
                        //Head for the closest mine.
                        EconomyNode closestNode = null;
                        // -1 marks that no candidate has been found yet, so the first mine is
                        // always taken and a later one replaces it only if strictly closer.
                        float closestDistance = -1f;
                        foreach (EconomyNode node in world.economy.nodes) {
                            if (node.type.ToString().Contains("mine")) {
                                float distance = EconomyNode.distance(node, miner.position, miner.grid);
                                if (closestDistance == -1f || distance < closestDistance) {
                                    closestNode = node;
                                    closestDistance = distance;
                                }
                            }
                        }
                        if (closestNode != null) {
                            miner.dockAt(closestNode.position, closestNode.id, closestNode.grid);
                            despawningMiners.Enqueue(minerId);
                            return;
                        }
                    } else {
                        despawningMiners.Enqueue(minerId);
                    }
                }
            }
        }

        /// <summary>
        /// Type is the ship type, lvl4, lvl 5, or Turret if used elsewhere
        /// Grid is what grid to spawn the badguys, location is the valid spawning location,
        /// and radius is their aggroRadius.
        /// </summary>
        public void spawnSomeBadguys(int count, Point grid, Vector2 location, float radius) {
            // Spawns count small-prefab ambushers at location in grid. Each gets outfit 10, the
            // kill_enemies goal and an aggro radius of twice radius, so a radius of 1000 gives
            // 2000. Any exception ends the loop silently, and ships spawned before it stay in
            // ambushers.
            try {
                for (int i = 0; i < count; i++) {
                    int type = smallShips[RANDOM.Next(smallShips.Count)];
                    Vector2 spawnSpot = RANDOM.squareVector(radius);
                    ulong badId = spawnShip(type, new Point(grid.X, grid.Y), location);
                    // The id is added before the ships lookup, so it stays tracked even if that
                    // lookup throws.
                    ambushers.Add(badId);
                    NonPlayerShip enemySpawned = ships[badId];
                    enemySpawned.outfit(10);
                    enemySpawned.addThreat(2);
                    enemySpawned.addThreat(3);
                    enemySpawned.addThreat(5);
                    enemySpawned.addThreat(7);
                    enemySpawned.goal = ConsoleGoalType.kill_enemies;
                    enemySpawned.aggroRadius = radius * 2;
                }
            } catch {}
        }

        /// <summary>
        /// Type is the ship type, lvl4, lvl 5, or Turret if used elsewhere
        /// Grid is what grid to spawn the badguys, location is the valid spawning location,
        /// and radius is their aggroRadius.
        /// </summary>
        public ulong spawnBadguy(int type, Point grid, Vector2 location, float aggro)
        {
            // Spawns a single ambusher with the (12, 10) outfit and aims it at the player's ship
            // if there is one. Returns the new id, or 0 if any step threw; in that case the id may
            // already be in ambushers.
            try {
                ulong badId = spawnShip(type, new Point(grid.X, grid.Y), location);
                ambushers.Add(badId);
                NonPlayerShip enemySpawned = ships[badId];
                enemySpawned.outfit(12, 10);
                enemySpawned.addThreat(2);
                enemySpawned.addThreat(3);
                enemySpawned.addThreat(5);
                enemySpawned.addThreat(7);
                enemySpawned.goal = ConsoleGoalType.kill_enemies;
                enemySpawned.aggroRadius = aggro;
                if (PLAYER.currentShip != null) {
                    enemySpawned.attack(PLAYER.currentShip.id);
                }
                return badId;
            } catch {
                return 0;
            }
        }

        /// <summary>
        /// Type is the ship type, lvl4, lvl 5, or Turret if used elsewhere
        /// Grid is what grid to spawn the badguys, location is the valid spawning location,
        /// and radius is their aggroRadius.
        /// </summary>
        public ulong spawnBadguy(int type, Point grid, Vector2 location, float aggro, Crew pilot) {
            // Same as the other overload, except the given pilot is added as crew instead of
            // calling outfit.
            try {
                ulong badId = spawnShip(type, new Point(grid.X, grid.Y), location);
                ambushers.Add(badId);
                NonPlayerShip enemySpawned = ships[badId];
                enemySpawned.addCrew(pilot);
                enemySpawned.addThreat(2);
                enemySpawned.addThreat(3);
                enemySpawned.addThreat(5);
                enemySpawned.addThreat(7);
                enemySpawned.goal = ConsoleGoalType.kill_enemies;
                enemySpawned.aggroRadius = aggro;
                if (PLAYER.currentShip != null) {
                    enemySpawned.attack(PLAYER.currentShip.id);
                }
                return badId;
            } catch {
                return 0;
            }
        }

        /// <summary>
        /// Despawns count times, with count read before the loop, each time the id that is
        /// currently first in ambushers. Nothing here removes entries, so the list shrinks only
        /// through other code such as onLostShip. An empty list skips the loop, so First is never
        /// called on it.
        /// </summary>
        public void despawnAmbushers()
        {
            int count = ambushers.Count;
            for (int i = 0; i < count; i++) {
                despawnShip(ambushers.First());
            }
        }

        /// <summary>
        /// Called with a lost ship's id. It first removes the id from every role list; List.Remove
        /// on an absent id does nothing. A lost station raises lostStations and sends a prefab 53
        /// responder from ctpHome toward the player. On the ninth station loss, if no boss exists
        /// yet, it also spawns the prefab 95 boss with two heavily armed crew. Losses of small and
        /// big guards are reported to EVENTS, and big ones, the boss included, raise lostBigShips.
        /// </summary>
        protected override void onLostShip(ulong s)
        {
            specialFlotillas.Remove(s);
            flotillas.Remove(s);
            orangeZoneGoons.Remove(s);
            redZoneGoons.Remove(s);
            ambushers.Remove(s);
            if (ctStations.Contains(s)) {
                ctStations.Remove(s);
                lostStations++;
                if (ctpSystem.X == 0 && ctpSystem.Y == 0 && PLAYER.currentSession != null) { //In case we are playing legacy saves and the station has different id now.
                    ctpSystem = PLAYER.currentSession.grid;
                }
                // The responder joins ctBigGoons, so it counts toward the three-guard cap and its
                // loss raises lostBigShips.
                ulong shipId = spawnShip(53, ctpSystem, ctpHome);
                ctBigGoons.Add(shipId);
                NonPlayerShip thisGoon = ships[shipId];
                thisGoon.outfit(18, 15);
                thisGoon.addThreat(2);
                thisGoon.addThreat(3);
                thisGoon.addThreat(5);
                if (PLAYER.currentShip != null) {
                    // The responder heads for the player ship's grid and position when a player
                    // ship exists, otherwise back to the base.
                    thisGoon.patrolTo(PLAYER.currentShip.grid, PLAYER.currentShip.position);
                } else {
                    thisGoon.patrolTo(ctpSystem, ctpHome);
                }
                thisGoon.aggroRadius = 1500f;

                // The boss spawns when lostStations is 9 or more and pirateBossId is still 0.
                // Storing its id blocks any later spawn, even after the boss is destroyed.
                if (lostStations >= 9 && pirateBossId == 0) {
                    shipId = spawnShip(95, ctpSystem, ctpHome);
                    pirateBossId = shipId;
                    ctBigGoons.Add(shipId);
                    thisGoon = ships[shipId];
                    thisGoon.outfit(18, 15);
                    thisGoon.addThreat(2);
                    thisGoon.addThreat(3);
                    thisGoon.addThreat(5);
                    thisGoon.aggroRadius = 4000;
                    buddShip = thisGoon;

                    // Both crew get gun and armor built with the same level argument, share the
                    // boss ship's team and this faction, and are marked as not factionless.
                    Crew budd = new Crew();
                    budd.name = "Budd";
                    budd.heldItem = new Gun(19, GunSpawnFlags.force_special);
                    budd.heldArmor = new CrewArmor(17, ArmorSpawnFlags.no_oxygen | ArmorSpawnFlags.force_heavy);
                    budd.faction = faction;
                    budd.factionless = false;
                    budd.team = thisGoon.team;
                    thisGoon.addCrew(budd);

                    Crew greg = new Crew();
                    greg.name = "Greg";
                    greg.heldItem = new Gun(19, GunSpawnFlags.force_shotgun);
                    greg.heldArmor = new CrewArmor(17, ArmorSpawnFlags.no_oxygen | ArmorSpawnFlags.force_heavy);
                    greg.faction = faction;
                    greg.factionless = false;
                    greg.team = thisGoon.team;
                    thisGoon.addCrew(greg);

                    if (PLAYER.currentShip != null) {
                        thisGoon.attack(PLAYER.currentShip.id);
                    } else {
                        thisGoon.patrolTo(ctpSystem, ctpHome);
                    }
                }
                // This report comes after any boss spawn and carries the already raised station
                // count.
                EVENTS.reportPirateStationDeath(s, lostStations);
            }
            if (ctSmallGoons.Contains(s)) {
                ctSmallGoons.Remove(s);
                EVENTS.reportSmallPirateDeath(s);
            }
            if (ctBigGoons.Contains(s)) {
                lostBigShips++;
                ctBigGoons.Remove(s);
                EVENTS.reportBigPirateDeath(s);
            }
        }

        /// <summary>
        /// Writes three type tags, then the fields in a fixed order that readData2 follows exactly,
        /// so a new field must be read at the same point there. Each literal true announces the
        /// next block (boss id, flotilla data, ctp base state), and readData2 reads a block only
        /// when its flag is true. pirateBossId is written twice, and the final false is read and
        /// discarded.
        /// </summary>
        public override void writeFactionData(BinaryWriter w)
        {
            w.Write((uint)BinarySaveDataType.factiondata_first_draft);
            w.Write((uint)BinarySaveDataType.pirate_faction_specific);
            w.Write((uint)BinarySaveDataType.pirate_faction_second_draft);

            w.Write(initialized);
            w.Write(phase);
            w.Write(smallShips.Count);
            foreach (int i in smallShips) {
                w.Write(i);
            }
            w.Write(medShips.Count);
            foreach (int i in medShips) {
                w.Write(i);
            }
            w.Write(bigShips.Count);
            foreach (int i in bigShips) {
                w.Write(i);
            }
            w.Write(orangeZoneGoons.Count);
            foreach (ulong l in orangeZoneGoons) {
                w.Write(l);
            }
            w.Write(redZoneGoons.Count);
            foreach (ulong l in redZoneGoons) {
                w.Write(l);
            }
            w.Write(ambushers.Count);
            foreach (ulong l in ambushers) {
                w.Write(l);
            }
            w.Write(ambushCooldown);
            w.Write(true);
            w.Write(pirateBossId);
            w.Write(true);
            writeFlotillaData(w);
            w.Write(true);
            w.Write(ctpSystem.X);
            w.Write(ctpSystem.Y);
            w.Write(ctpHome.X);
            w.Write(ctpHome.Y);
            w.Write(ctpSpawnTimer);
            w.Write(lostStations);
            w.Write(lostBigShips);
            w.Write(ambushStation);
            w.Write(pirateBossId);
            w.Write(pirateHomeBaseId);
            w.Write(ambushSystem.X);
            w.Write(ambushSystem.Y);
            w.Write(ambushSpot.X);
            w.Write(ambushSpot.Y);
            w.Write(ctPatrols.Count);
            foreach (Vector2 loc in ctPatrols) {
                w.Write(loc.X);
                w.Write(loc.Y);
            }
            w.Write(ctSmallGoons.Count);
            foreach (ulong i in ctSmallGoons) {
                w.Write(i);
            }
            w.Write(ctBigGoons.Count);
            foreach (ulong i in ctBigGoons) {
                w.Write(i);
            }
            w.Write(ctStations.Count);
            foreach (ulong i in ctStations) {
                w.Write(i);
            }
            w.Write(false);
        }

        /// <summary>
        /// Reads the first-draft layout, which ends after ambushCooldown. Unlike readData2 it
        /// appends without clearing, so entries already in the lists stay. Loaded ambushers that
        /// are already in ships get ignoreAggression set.
        /// </summary>
        private void readData1(BinaryReader r)
        {
            initialized = r.ReadBoolean();
            phase = r.ReadInt32();
            int count = r.ReadInt32();
            for (int i = 0; i < count; i++) {
                smallShips.Add(r.ReadInt32());
            }
            count = r.ReadInt32();
            for (int i = 0; i < count; i++) {
                medShips.Add(r.ReadInt32());
            }
            count = r.ReadInt32();
            for (int i = 0; i < count; i++) {
                bigShips.Add(r.ReadInt32());
            }
            count = r.ReadInt32();
            for (int i = 0; i < count; i++) {
                orangeZoneGoons.Add(r.ReadUInt64());
            }
            count = r.ReadInt32();
            for (int i = 0; i < count; i++) {
                redZoneGoons.Add(r.ReadUInt64());
            }
            count = r.ReadInt32();
            for (int i = 0; i < count; i++) {
                ulong l = r.ReadUInt64();
                ambushers.Add(l);
                if (ships.ContainsKey(l)) {
                    ships[l].ignoreAggression = true;
                }
            }
            ambushCooldown = r.ReadSingle();
        }

        /// <summary>
        /// Reads the layout that writeFactionData produces, clearing every list first so the saved
        /// data fully replaces it. Because the flags are nested, a stream can end after
        /// ambushCooldown, after the boss id or after the flotilla data; later fields then keep
        /// their current values.
        /// </summary>
        private void readData2(BinaryReader r)
        {
            smallShips.Clear();
            medShips.Clear();
            bigShips.Clear();
            orangeZoneGoons.Clear();
            redZoneGoons.Clear();
            ambushers.Clear();
            ctPatrols.Clear();
            ctSmallGoons.Clear();
            ctBigGoons.Clear();
            ctStations.Clear();
            initialized = r.ReadBoolean();
            phase = r.ReadInt32();
            int count = r.ReadInt32();
            for (int i = 0; i < count; i++) {
                smallShips.Add(r.ReadInt32());
            }
            count = r.ReadInt32();
            for (int i = 0; i < count; i++) {
                medShips.Add(r.ReadInt32());
            }
            count = r.ReadInt32();
            for (int i = 0; i < count; i++) {
                bigShips.Add(r.ReadInt32());
            }
            count = r.ReadInt32();
            for (int i = 0; i < count; i++) {
                orangeZoneGoons.Add(r.ReadUInt64());
            }
            count = r.ReadInt32();
            for (int i = 0; i < count; i++) {
                redZoneGoons.Add(r.ReadUInt64());
            }
            count = r.ReadInt32();
            for (int i = 0; i < count; i++) {
                ulong l = r.ReadUInt64();
                ambushers.Add(l);
                // Restored ambushers are flagged ignoreAggression when their ship is present in
                // ships.
                if (ships.ContainsKey(l)) {
                    ships[l].ignoreAggression = true;
                }
            }
            ambushCooldown = r.ReadSingle();
            if (r.ReadBoolean()) {
                pirateBossId = r.ReadUInt64();
                if (r.ReadBoolean()) {
                    readFlotillaData(r);
                    if (r.ReadBoolean()) {
                        ctpSystem = new Point(r.ReadInt32(), r.ReadInt32());
                        ctpHome = new Vector2(r.ReadSingle(), r.ReadSingle());
                        ctpSpawnTimer = r.ReadSingle();
                        lostStations = r.ReadInt32();
                        lostBigShips = r.ReadInt32();
                        ambushStation = r.ReadUInt64();
                        // The second boss id overrides the first one read above. buddShip is
                        // restored only if that id is still in ships.
                        pirateBossId = r.ReadUInt64();
                        if (ships.ContainsKey(pirateBossId)) {
                            buddShip = ships[pirateBossId];
                        }
                        pirateHomeBaseId = r.ReadUInt64();
                        ambushSystem = new Point(r.ReadInt32(), r.ReadInt32());
                        ambushSpot = new Vector2(r.ReadSingle(), r.ReadSingle());
                        count = r.ReadInt32();
                        for (int i = 0; i < count; i++) {
                            ctPatrols.Add(new Vector2(r.ReadSingle(), r.ReadSingle()));
                        }
                        count = r.ReadInt32();
                        for (int i = 0; i < count; i++) {
                            ctSmallGoons.Add(r.ReadUInt64());
                        }
                        count = r.ReadInt32();
                        for (int i = 0; i < count; i++) {
                            ctBigGoons.Add(r.ReadUInt64());
                        }
                        count = r.ReadInt32();
                        for (int i = 0; i < count; i++) {
                            ctStations.Add(r.ReadUInt64());
                        }
                        // Trailing flag, always false from writeFactionData, read so the stream
                        // position stays aligned.
                        r.ReadBoolean();
                    }
                }
            }
        }

        /// <summary>
        /// Reads terrain interest markers, lowercased, and takes each position from interestPoints
        /// at the same index. turret_s_p spawns prefab 56 when Next(9) returns 5 to 8 (4 chances in
        /// 9) and 57 otherwise, and turret_l_p spawns 58. The maybe variants do the same with a
        /// 0.33 chance. ctp_station adds a looted prefab 84 station to ctStations, ctp_patrol only
        /// records a waypoint, and ctp_big_station places six prefab 53 guards.
        /// </summary>
        protected override void generateGridShips(SectorTerrainList terrain)
        {
            if (terrain != null && terrain.interestValues != null) {
                for (int i = 0; i < terrain.interestValues.Length; i++) {
                    string data = terrain.interestValues[i].ToLower();
                    if (data == "turret_s_p") {
                        Vector2 pos = terrain.interestPoints[i];
                        //Randomize a bit
                        if (RANDOM.Next(9) > 4) {
                            // Turrets register threat ids 2, 3 and 5 only.
                            ulong outpostId = spawnShip(56, terrain.grid, pos);
                            NonPlayerShip thisGoon = ships[outpostId];
                            thisGoon.addThreat(2);
                            thisGoon.addThreat(3);
                            thisGoon.addThreat(5);
                        } else {
                            ulong outpostId = spawnShip(57, terrain.grid, pos);
                            NonPlayerShip thisGoon = ships[outpostId];
                            thisGoon.addThreat(2);
                            thisGoon.addThreat(3);
                            thisGoon.addThreat(5);
                        }
                    } else if (data == "turret_l_p") {
                        Vector2 pos = terrain.interestPoints[i];
                        ulong outpostId = spawnShip(58, terrain.grid, pos);
                        NonPlayerShip thisGoon = ships[outpostId];
                        thisGoon.addThreat(2);
                        thisGoon.addThreat(3);
                        thisGoon.addThreat(5);
                    } else if (data == "maybeturret_s_p") {
                        if (RANDOM.chance(0.33)) {
                            Vector2 pos = terrain.interestPoints[i];
                            //Randomize a bit
                            if (RANDOM.Next(9) > 4) {
                                ulong outpostId = spawnShip(56, terrain.grid, pos);
                                NonPlayerShip thisGoon = ships[outpostId];
                                thisGoon.addThreat(2);
                                thisGoon.addThreat(3);
                                thisGoon.addThreat(5);
                            } else {
                                ulong outpostId = spawnShip(57, terrain.grid, pos);
                                NonPlayerShip thisGoon = ships[outpostId];
                                thisGoon.addThreat(2);
                                thisGoon.addThreat(3);
                                thisGoon.addThreat(5);
                            }
                        }
                    } else if (data == "maybeturret_l_p") {
                        if (RANDOM.chance(0.33)) {
                            Vector2 pos = terrain.interestPoints[i];
                            ulong outpostId = spawnShip(58, terrain.grid, pos);
                            NonPlayerShip thisGoon = ships[outpostId];
                            thisGoon.addThreat(2);
                            thisGoon.addThreat(3);
                            thisGoon.addThreat(5);
                        }
                    } else if (data == "ctp_station") {
                        Vector2 pos = terrain.interestPoints[i];
                        ulong outpostId = spawnShip(84, terrain.grid, pos);
                        // Each base station carries research loot. Membership in ctStations is
                        // what makes onLostShip treat its loss as a station loss.
                        ships[outpostId].addLoot((InventoryItem)new ResearchLoot(100029));
                        ctStations.Add(outpostId);
                    } else if (data == "ctp_patrol") {
                        Vector2 pos = terrain.interestPoints[i];
                        ctPatrols.Add(pos);
                    } else if (data == "ctp_big_station") {
                        // All six guards start at the same point and are sent there with patrolTo;
                        // the wander loop in factionUpdate moves them once they are at their
                        // destination.
                        for (int j = 0; j < 6; j++) {
                            Vector2 pos = terrain.interestPoints[i];
                            ulong outpostId = spawnShip(53, terrain.grid, pos);
                            ctBigGoons.Add(outpostId);
                            NonPlayerShip thisGoon = ships[outpostId];
                            thisGoon.addThreat(2);
                            thisGoon.addThreat(3);
                            thisGoon.addThreat(5);
                            thisGoon.aggroRadius = 1500f;
                            thisGoon.patrolTo(terrain.grid, pos);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds station actors directly instead of using spawnShip. Each pixel layer is copied
        /// from a texture into an array sized from the base art's width times height, with an
        /// all-false collision array of that size. ctp_big_station becomes the home base and sets
        /// ctpHome and ctpSystem, which the big-guard spawner and onLostShip use. ctp_ambush_bar
        /// records the ambush station, grid and spot.
        /// </summary>
        protected override void generateGridStations(SectorTerrainList terrain) {
            if (terrain != null && terrain.interestValues != null) {
                for (int i = 0; i < terrain.interestValues.Length; i++) {
                    string data = terrain.interestValues[i].ToLower();
                    if (data == "ctp_big_station") {
                        WorldActor station = new WorldActor();
                        station.type = ActorType.station;
                        station.position = terrain.interestPoints[i];
                        station.rotation = RANDOM.randomRotation();
                        station.id = world.getUID();
                        station.faction = faction;
                        station.grid = terrain.grid;
                        Texture2D baseArt = null, finalEmit = null, finalSpec = null, finalBump = null;

                        baseArt = SCREEN_MANAGER.BackdropArt[0][19];
                        Texture2D textureUnderneath = SCREEN_MANAGER.ShipBots[75];
                        finalBump = SCREEN_MANAGER.BackdropBump[0][19];
                        finalEmit = SCREEN_MANAGER.BackdropEmit[0][19];
                        finalSpec = SCREEN_MANAGER.BackdropSpec[0][19];
                        station.width = baseArt.Width; station.height = baseArt.Height;
                        int size = station.width * station.height;
                        // GetData fills each array from its texture; all five arrays use the base
                        // art's size.
                        station.top = COLOR_ARRAY.getArray(size); baseArt.GetData(station.top);
                        station.bot = COLOR_ARRAY.getArray(size); textureUnderneath.GetData(station.bot);
                        station.bump = COLOR_ARRAY.getArray(size); finalBump.GetData(station.bump);
                        station.emit = COLOR_ARRAY.getArray(size); finalEmit.GetData(station.emit);
                        station.spec = COLOR_ARRAY.getArray(size); finalSpec.GetData(station.spec);
                        station.collision = new bool[size];

                        CosmMetaData data2 = new CosmMetaData();
                        CrewTeam team = new CrewTeam();
                        data2.addLoot(new ResearchLoot(100029));
                        station.data = data2;

                        pirateHomeBaseId = station.id;
                        ctpHome = station.position;
                        ctpSystem = terrain.grid;
                        world.spawnActor(station);
                    } if (data == "ctp_ambush_bar") {
                        WorldActor station = new WorldActor();
                        station.type = ActorType.station;
                        station.position = terrain.interestPoints[i];
                        station.rotation = RANDOM.randomRotation();
                        station.id = world.getUID();
                        station.faction = faction;
                        station.grid = terrain.grid;
                        Texture2D baseArt = null, finalEmit = null, finalSpec = null, finalBump = null;

                        baseArt = SCREEN_MANAGER.BackdropArt[0][6];
                        Texture2D textureUnderneath = SCREEN_MANAGER.ShipBots[59];
                        finalBump = SCREEN_MANAGER.BackdropBump[0][6];
                        finalEmit = SCREEN_MANAGER.BackdropEmit[0][6];
                        finalSpec = SCREEN_MANAGER.BackdropSpec[0][6];
                        station.width = baseArt.Width; station.height = baseArt.Height;
                        int size = station.width * station.height;
                        station.top = COLOR_ARRAY.getArray(size); baseArt.GetData(station.top);
                        station.bot = COLOR_ARRAY.getArray(size); textureUnderneath.GetData(station.bot);
                        station.bump = COLOR_ARRAY.getArray(size); finalBump.GetData(station.bump);
                        station.emit = COLOR_ARRAY.getArray(size); finalEmit.GetData(station.emit);
                        station.spec = COLOR_ARRAY.getArray(size); finalSpec.GetData(station.spec);
                        station.collision = new bool[size];
                        world.spawnActor(station);

                        ambushStation = station.id;
                        ambushSystem = terrain.grid;
                        ambushSpot = station.position;
                    }
                }
            }
        }



        /// <summary>
        /// Loads the three zone grid lists from files under Data in the working directory, each
        /// with (280, -200) as its base point. Both constructors run this first, and
        /// writeFactionData never saves the zones.
        /// </summary>
        private void makePaths() {
            string mainFile = Path.Combine(Directory.GetCurrentDirectory(), "Data", "yellowzone2.dat");
            yellowZone = BACKDROP.getPointList(new Point(280, -200), mainFile);
            mainFile = Path.Combine(Directory.GetCurrentDirectory(), "Data", "redzone2.dat");
            redZone = BACKDROP.getPointList(new Point(280, -200), mainFile);
            mainFile = Path.Combine(Directory.GetCurrentDirectory(), "Data", "redzone2_2.dat");
            redZone2 = BACKDROP.getPointList(new Point(280, -200), mainFile);
        }
    }
}
