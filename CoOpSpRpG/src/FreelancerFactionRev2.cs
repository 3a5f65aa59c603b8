/*
 * Runs the freelancer faction: it seeds trader ships, escorts, turrets and patrol flotillas on
 * zone point lists, then each update moves a few traders one step through buy-and-sell jobs
 * against the world economy. Traders sit in a round-robin queue; updateTraders takes up to five
 * per call, and updateTrader puts living ones back and either advances their TradeJob in jobs or
 * asks findTradeRoute for one. findTradeRoute searches in steps, scoring one source node per call
 * and holding the best job in jobCandidates until enough calls have passed to commit it. makePaths
 * must fill the zone lists before init, verboseInit, factionUpdate or the flotilla code runs.
 * writeFactionData and readData2 use the same field order, so a load rebuilds these collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System.Collections;
using System.Collections.Concurrent;

using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// improved trading route finder - commodities are selected by ship capacity rather than by preset seeds
    /// total redesign of trader faction behavior
    /// </summary>
    public class FreelancerFactionRev2 : FactionControllerRev2
    {
        //level 3 vars

        public Dictionary<ulong, TradeJob> jobs = new Dictionary<ulong, TradeJob>();

        //logic data

        private const float spawnTime = 100f; //time between checks for releasing a new ship if traders count is less than target
        /// <summary>
        /// Accumulates elapsed time in factionUpdate and is reset to zero each time it passes
        /// spawnTime, so at most one replacement trader group appears per interval.
        /// </summary>
        private float spawnTimer; //checks for new spawns

        private const float wussCapChance = 1f;
        private const float medCapChance = 1f;

        //basis data

        private List<Point> spawnSpots;

        /// <summary>
        /// Grid points loaded by makePaths. Initial traders and roaming flotillas are placed on the
        /// yellow and grey lists, while the red list is only consulted when a flotilla already sits
        /// on one of its points.
        /// </summary>
        private List<Point> yellowZone;
        private List<Point> greyZone;
        private List<Point> redZone;

        /// <summary>
        /// Holds, per ship id, the best job found so far by the step-wise search in findTradeRoute,
        /// together with its quality, until the search commits it to jobs.
        /// </summary>
        public Dictionary<ulong, TradeJob> jobCandidates = new Dictionary<ulong, TradeJob>();
        /// <summary>
        /// Per-ship step counter for findTradeRoute: it chooses which node on the ship's grid is
        /// scored next and, once above 8, lets the held candidate be committed. updateTrader also
        /// counts failed sell attempts in the same entry.
        /// </summary>
        public Dictionary<ulong, int> searchCounts = new Dictionary<ulong, int>();
        /// <summary>
        /// Free slot count measured the first time findTradeRoute sees a ship; later searches reuse
        /// this cached value instead of measuring again.
        /// </summary>
        public Dictionary<ulong, int> inventorySize = new Dictionary<ulong, int>();

        /// <summary>
        /// Target trader count checked by factionUpdate. verboseInit raises it by one for each
        /// trader it spawns and then lowers it by four; it is not part of the saved data.
        /// </summary>
        private int traderCountPreference;

        /// <summary>
        /// Round-robin order of trader ids: updateTraders takes from the front and updateTrader
        /// puts living ships back at the end, so the whole fleet is visited a few ships at a time.
        /// </summary>
        public Queue<ulong> traders = new Queue<ulong>();

        /// <summary>
        /// Ids of ships handed over by receiveMiningReturnShip; updateMiningReturn handles one per
        /// update and re-queues those still on their way to a mine.
        /// </summary>
        public Queue<ulong> despawningMiners = new Queue<ulong>();

        /// <summary>
        /// Escort ids, saved with the faction and checked after loading so that escorts whose ship
        /// is gone can be cleared.
        /// </summary>
        private List<ulong> escorts = new List<ulong>();

        private Dictionary<ulong, ulong> escortAssignments = new Dictionary<ulong, ulong>();

        /// <summary>
        /// Optional turrets spawned through spawnShip; turrets placed with spawnUnmanagedShip are
        /// not tracked here.
        /// </summary>
        private List<ulong> turrets = new List<ulong>();

        /// <summary>
        /// Id values passed to spawnShip when a trader hull is picked; init or verboseInit fills
        /// them, and the save data writes and reads them back.
        /// </summary>
        private List<int> medShips = new List<int>();
        private List<int> smallShips = new List<int>();
        private List<int> bigShips = new List<int>();

        /// <summary>
        /// Per ship, ids of economy nodes already scored in the random phase of findTradeRoute, so
        /// that no node is drawn twice in one search.
        /// </summary>
        private Dictionary<ulong, List<ulong>> triedSourcess = new Dictionary<ulong, List<ulong>>();

        //----------------------------------------
        //---

        #region constructors

        public FreelancerFactionRev2(WorldRev3 w, ulong f)
            : base(w, f)
        {
            // makePaths runs first because init, verboseInit, factionUpdate and the flotilla
            // methods all index the zone and spawn lists it fills.
            makePaths();
            threats = new ulong[2] { FACTION_ID.PIRATE, FACTION_ID.HOSTILE_MONSTER };
        }

        /// <summary>
        /// Load path: the base constructor reads first, then one UInt32 selects which layout the
        /// rest of the faction data follows.
        /// </summary>
        public FreelancerFactionRev2(List<Puppet> p, WorldRev3 w, BinaryReader r, ulong f)
            : base(p, w, r, f)
        {
            makePaths();
            BinarySaveDataType dataType1 = (BinarySaveDataType)r.ReadUInt32();

            switch (dataType1)
            {
                case BinarySaveDataType.freelance_faction_first_draft:
                    {
                        readData1(r);
                        break;
                    }
                case BinarySaveDataType.freelance_faction_second_draft:
                    {
                        readData2(r);
                        break;
                    }
                default:
                    {
                        //something went wrong
                        break;
                    }
            }
        }

        protected override void postLoad()
        {
            base.postLoad();
        }

        #endregion

        #region constructor ais

        /// <summary>
        /// For NextDouble values in [0, 1), aggressivity falls in [0.01, 0.21) and cleverness in
        /// [0.1, 0.4).
        /// </summary>
        public static void getDefaultAIStats(out float aggressivity, out float cleverness)
        {
            aggressivity = 0.01f + (float)RANDOM.NextDouble() * 0.2f;
            cleverness = 0.1f + (float)RANDOM.NextDouble() * 0.3f;
        }

        #endregion

        #region freelancer initializers

        public override void changePhase(int newPhase)
        {
            if (phase != newPhase)
            {
                phase = newPhase;
            }
        }

        /// <summary>
        /// Seeds the starting fleet like init, but with other odds: it raises traderCountPreference
        /// for each trader it spawns and reports progress as percentages on messageQueue. Nothing
        /// is spawned when initialized is already true, and initialized is set afterwards in both
        /// cases.
        /// </summary>
        public void verboseInit(ConcurrentQueue<String> messageQueue)
        {
            if (!initialized)
            {
                smallShips.Add(65);

                medShips.Add(45);
                medShips.Add(46);
                medShips.Add(47);
                medShips.Add(48);
                medShips.Add(72);
                medShips.Add(73);

                bigShips.Add(66);

                bigShips.Add(22);
                bigShips.Add(23);
                bigShips.Add(24);

                messageQueue.Enqueue("populating orange zone");

                List <ulong> bigs = new List<ulong>();

                // Three independent rolls per yellow point, at one in 3, one in 4 and one in 8, so
                // on average about 0.71 traders spawn per point (1/3 + 1/4 + 1/8).
                for (int i = 0; i < yellowZone.Count; i++)
                {
                    if (RANDOM.Next(3) == 0) //small
                    {
                        traderCountPreference += 1;
                        int sid = medShips[RANDOM.Next(medShips.Count)];
                        // Each coordinate of the start position inside the chosen grid is drawn
                        // from -80000 up to 80000.
                        traders.Enqueue(spawnShip(sid, yellowZone[i], new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000))));
                    }
                    if (RANDOM.Next(4) == 0) //med
                    {
                        traderCountPreference += 1;
                        int sid = medShips[RANDOM.Next(medShips.Count)];
                        traders.Enqueue(spawnShip(sid, yellowZone[i], new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000))));
                    }
                    if (RANDOM.Next(8) == 0) //big
                    {
                        traderCountPreference += 1;
                        int sid = bigShips[RANDOM.Next(bigShips.Count)];
                        ulong inject = spawnShip(sid, yellowZone[i], new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)));
                        traders.Enqueue(inject);
                        bigs.Add(inject);
                    }
                }

                messageQueue.Enqueue("populating grey zone");

                // Grey points roll one in 3, one in 5 and one in 5, about 0.73 traders per point,
                // so big ships are more common here than in the yellow zone.
                for (int i = 0; i < greyZone.Count; i++)
                {
                    if (RANDOM.Next(3) == 0) //small
                    {
                        traderCountPreference += 1;
                        int sid = medShips[RANDOM.Next(medShips.Count)];
                        traders.Enqueue(spawnShip(sid, greyZone[i], new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000))));
                    }
                    if (RANDOM.Next(5) == 0) //med
                    {
                        traderCountPreference += 1;
                        int sid = medShips[RANDOM.Next(medShips.Count)];
                        traders.Enqueue(spawnShip(sid, greyZone[i], new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000))));
                    }
                    if (RANDOM.Next(5) == 0) //big
                    {
                        traderCountPreference += 1;
                        int sid = bigShips[RANDOM.Next(bigShips.Count)];
                        ulong inject = spawnShip(sid, greyZone[i], new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)));
                        traders.Enqueue(inject);
                        bigs.Add(inject);
                    }
                }

                // Leaves the target four below the number just spawned, so factionUpdate only
                // starts replacing ships once more than four traders have left the queue.
                traderCountPreference -= 4;

                //give initial medium trade ships escorts and trade routes

                messageQueue.Enqueue("assigning escorts");

                // Dequeue, process and enqueue visits each trader once and keeps the queue order,
                // because the count stays the same during the loop.
                for (int i = 0; i < traders.Count; i++)
                {
                    ulong s = traders.Dequeue();
                    // ships[s] is read without a check, so every queued id must have a ship entry
                    // at this point.
                    NonPlayerShip n = ships[s];
                    n.outfit(10f);
                    n.addThreat(FACTION_ID.PIRATE);
                    n.addThreat(FACTION_ID.HOSTILE_MONSTER);
                    traders.Enqueue(s);
                    // One trader in four gets an escort spawned at its own grid and position; big
                    // traders are also in this queue, so they can get one here as well as the next
                    // loop's escorts.
                    if (RANDOM.Next(4) == 0)
                    {
                        int sid = 65;
                        ulong e = spawnShip(sid, n.grid, n.position);
                        escorts.Add(e);
                        // Guards against the new id having no ship entry. The id is still kept in
                        // escorts, and postLoadCleanUp later drops any escort id whose ship is
                        // gone.
                        if (ships.ContainsKey(e))
                        {
                            n = ships[e];
                            n.addThreat(FACTION_ID.PIRATE);
                            n.addThreat(FACTION_ID.HOSTILE_MONSTER);
                            n.escort(s);
                        }
                    }
                }

                //give initial large trade ships escorts and trade routes

                for (int i = 0; i < bigs.Count; i++)
                {
                    // Big traders are outfitted again with 12 after the 10 they got in the
                    // previous loop, and then get one to three escorts.
                    NonPlayerShip n = ships[bigs[i]];
                    n.outfit(12f);
                    int escortCount = RANDOM.Next(3) + 1;
                    for (int j = 0; j < escortCount; j++)
                    {
                        int sid = 65;
                        ulong e = spawnShip(sid, n.grid, n.position);
                        escorts.Add(e);
                        if (ships.ContainsKey(e))
                        {
                            n = ships[e];
                            n.outfit(10f);
                            n.addThreat(FACTION_ID.PIRATE);
                            n.addThreat(FACTION_ID.HOSTILE_MONSTER);
                            n.escort(bigs[i]);
                        }
                    }
                }

                //finish initializing traders

                int counts = traders.Count;
                // Progress step of one message per 5% of traders. With 200 traders segments is 10,
                // so every tenth new route adds 5%. With fewer than 20 it is 0, and every route
                // adds 5%.
                int segments = (int)((float)counts * 0.05);
                int secondsPot = 0;
                int percent = 0;
                for (int i = 0; i < counts; i++)
                {
                    ulong s = traders.Dequeue();
                    // Ships that no longer exist leave the queue here because they are not
                    // re-queued.
                    if (ships.ContainsKey(s))
                    {
                        traders.Enqueue(s);
                        if (!jobs.ContainsKey(s))
                        {
                            NonPlayerShip n = ships[s];
                            // Gives the ship cargo and a delivery job at once, so the world starts
                            // with traders already heading to buyers.
                            findCheaterTradeRoute(n);

                            secondsPot += 1;
                            if (secondsPot >= segments)
                            {
                                secondsPot = 0;
                                percent += 5;
                                messageQueue.Enqueue("preparing routes..." + percent.ToString() + "%");
                            }
                        }
                    }
                }
            }

            initialized = true;
        }

        /// <summary>
        /// Spawns a patrolling group from cache: the first actor with id 0 becomes the leader, and
        /// each other actor with a nonzero id becomes its escort. The spawn point and the first
        /// patrol target come from the same randomly chosen zone. Returns the leader id, or 0 when
        /// the spawn point is the player's current grid or no actor has id 0.
        /// </summary>
        public override ulong spawnRoamingFlotilla(FlotillaCache cache)
        {
            int v = RANDOM.Next(2);
            Point spot = new Point();
            Point vSpot = new Point();
            switch (v)
            {
                case 0: //grey
                    {
                        spot = greyZone[RANDOM.Next(greyZone.Count)];
                        vSpot = greyZone[RANDOM.Next(greyZone.Count)];
                        break;
                    }
                case 1: //orange
                    {
                        spot = yellowZone[RANDOM.Next(yellowZone.Count)];
                        vSpot = yellowZone[RANDOM.Next(yellowZone.Count)];
                        break;
                    }
                default: break;
            }
            if (spot == PLAYER.currentSession.grid)
            { return 0ul; }
            ulong leader = 0ul;

            foreach (WorldActor w in cache.actors)
            {
                if (w.id == 0)
                {
                    leader = spawnShip(w, spot, RANDOM.squareVector(10000f));
                    ships[leader].outfit(12f);
                    // Listing the leader in flotillas lets updateFlotillas give it a new target
                    // whenever it arrives.
                    flotillas.Add(leader);
                    ships[leader].patrolToGridRandom(vSpot);
                    break;
                }
            }
            if (leader != 0)
            {
                foreach (WorldActor w in cache.actors)
                {
                    // Escort actors are picked by id, so a cache with several id-0 actors yields
                    // one leader and no escorts for the others.
                    if (w.id != 0 && w.id != leader)
                    {
                        ulong esc = spawnShip(w, spot, RANDOM.squareVector(10000f));
                        ships[esc].outfit(10f);
                        escorts.Add(esc);
                        ships[esc].escort(leader);
                    }
                }
            }
            return leader;
        }

        /// <summary>
        /// Works like spawnRoamingFlotilla, but the spawn point and first target come from nodes.
        /// The leader is stored in specialFlotillas with that list, so updateFlotillas keeps it
        /// patrolling among those nodes. Nothing is returned, and a cache without an id-0 actor
        /// spawns nothing.
        /// </summary>
        public override void spawnFixedFlotilla(FlotillaCache cache, List<Point> nodes)
        {
            int v = RANDOM.Next(3);
            Point spot = new Point();
            Point vSpot = new Point();
            spot = nodes[RANDOM.Next(nodes.Count)];
            vSpot = nodes[RANDOM.Next(nodes.Count)];

            ulong leader = 0ul;

            foreach (WorldActor w in cache.actors)
            {
                if (w.id == 0)
                {
                    leader = spawnShip(w, spot, RANDOM.squareVector(10000f));
                    ships[leader].outfit(12f);
                    specialFlotillas[leader] = nodes;
                    ships[leader].patrolToGridRandom(vSpot);
                    break;
                }
            }
            if (leader != 0)
            {
                foreach (WorldActor w in cache.actors)
                {
                    if (w.id != 0 && w.id != leader)
                    {
                        ulong esc = spawnShip(w, spot, RANDOM.squareVector(10000f));
                        ships[esc].outfit(10f);
                        escorts.Add(esc);
                        ships[esc].escort(leader);
                    }
                }
            }
        }

        /// <summary>
        /// Gives each flotilla leader that has reached its destination a new patrol target and
        /// removes leaders whose ships no longer exist. Keys and list are copied with ToList first,
        /// because removing from a collection while enumerating it throws.
        /// </summary>
        private void updateFlotillas()
        {
            foreach (ulong u in specialFlotillas.Keys.ToList())
            {
                if (!ships.ContainsKey(u))
                { specialFlotillas.Remove(u); }
                else
                {
                    if (ships[u].isAtDestination)
                    {
                        List<Point> nodes = specialFlotillas[u];
                        Point spot = nodes[RANDOM.Next(nodes.Count)];
                        ships[u].patrolToGridRandom(spot);
                    }
                }
            }
            foreach (ulong u in flotillas.ToList())
            {
                if (ships.ContainsKey(u))
                {
                    if (ships[u].isAtDestination)
                    {
                        Point grid = ships[u].grid;
                        Point spot = grid;
                        // One arrival in five jumps to a random point of either the grey or the
                        // yellow zone.
                        if (RANDOM.Next(5) == 0)
                        {
                            switch (RANDOM.Next(2))
                            {
                                case 0: //grey
                                    {
                                        spot = greyZone[RANDOM.Next(greyZone.Count)];
                                        break;
                                    }
                                case 1: //orange
                                    {
                                        spot = yellowZone[RANDOM.Next(yellowZone.Count)];
                                        break;
                                    }
                                default: break;
                            }
                        }
                        else
                        {
                            // Otherwise the leader stays in its current zone. The checks run grey,
                            // yellow, red, so a grid found in more than one list takes the last
                            // match, and a grid in none keeps its own point.
                            if (greyZone.Contains(grid))
                            {
                                spot = greyZone[RANDOM.Next(greyZone.Count)];
                            }
                            if (yellowZone.Contains(grid))
                            {
                                spot = yellowZone[RANDOM.Next(yellowZone.Count)];
                            }
                            if (redZone.Contains(grid))
                            {
                                spot = redZone[RANDOM.Next(redZone.Count)];
                            }
                            // Subtracting 8 and adding Next(17), which is 0 to 16, moves the
                            // target by -8 to +8 grid cells on each axis; X = 100 becomes 92 to
                            // 108.
                            spot.X -= 8;
                            spot.X += RANDOM.Next(17);
                            spot.Y -= 8;
                            spot.Y += RANDOM.Next(17);
                        }
                        ships[u].patrolToGridRandom(spot);
                    }
                }
                else
                {
                    flotillas.Remove(u);
                }
            }
        }

        /// <summary>
        /// Seeds the faction when it is not yet initialized: traders on every yellow and grey
        /// point, escorts, starting loot, and a delivery route for each trader from
        /// findCheaterTradeRoute. Progress lines are written only when a messages queue is given.
        /// </summary>
        public override void init(ConcurrentQueue<String> messages = null)
        {
            if (!initialized)
            {
                //initializes various variables and assigns npc ships to initial roles based on spawn locations

                if (messages != null)
                { messages.Enqueue("Initializing freelancers"); }

                smallShips.Add(65);

                medShips.Add(45);
                medShips.Add(46);
                medShips.Add(47);
                medShips.Add(48);

                bigShips.Add(66);
                bigShips.Add(69);

                bigShips.Add(23);
                bigShips.Add(24);
                bigShips.Add(25);

                List<ulong> bigs = new List<ulong>();

                // Each yellow point always gets one trader, a second one with one chance in 2 and
                // a big one with one chance in 5, so 1.7 per point on average.
                for (int i = 0; i < yellowZone.Count; i++)
                {
                    if (messages != null)
                    { messages.Enqueue("Spawning initial trade ships: " + yellowZone[i].ToString()); }
                    int sid = medShips[RANDOM.Next(medShips.Count)];
                    ulong inject = spawnShip(sid, yellowZone[i], new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)));
                    traders.Enqueue(inject);
                    if (RANDOM.Next(2) == 1)
                    {
                        sid = medShips[RANDOM.Next(medShips.Count)];
                        inject = spawnShip(sid, yellowZone[i], new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)));
                        traders.Enqueue(inject);
                    }
                    if (RANDOM.Next(5) == 1)
                    {
                        sid = bigShips[RANDOM.Next(bigShips.Count)];
                        inject = spawnShip(sid, yellowZone[i], new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)));
                        traders.Enqueue(inject);
                        bigs.Add(inject);
                    }
                }

                // Grey points always get one trader, a second one with one chance in 2 and a big
                // one with one chance in 3, about 1.83 per point.
                for (int i = 0; i < greyZone.Count; i++)
                {
                    if (messages != null)
                    { messages.Enqueue("Spawning initial trade ships: " + greyZone[i].ToString()); }
                    int sid = medShips[RANDOM.Next(medShips.Count)];
                    ulong inject = spawnShip(sid, greyZone[i], new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)));
                    traders.Enqueue(inject);
                    if (RANDOM.Next(2) == 1)
                    {
                        sid = medShips[RANDOM.Next(medShips.Count)];
                        inject = spawnShip(sid, greyZone[i], new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)));
                        traders.Enqueue(inject);
                    }
                    if (RANDOM.Next(3) == 1)
                    {
                        sid = bigShips[RANDOM.Next(bigShips.Count)];
                        inject = spawnShip(sid, greyZone[i], new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)));
                        traders.Enqueue(inject);
                        bigs.Add(inject);
                    }
                }

                //give initial medium trade ships escorts and trade routes

                for (int i = 0; i < traders.Count; i++)
                {
                    ulong s = traders.Dequeue();
                    NonPlayerShip n = ships[s];
                    n.addThreat(FACTION_ID.PIRATE);
                    n.addThreat(FACTION_ID.HOSTILE_MONSTER);
                    n.outfit(10f);
                    // Every trader gets a grey_goo stack of 50 to 74. Big traders are also in
                    // traders, and the next loop adds a second stack to each of them.
                    InventoryItem ii = new InventoryItem(InventoryItemType.grey_goo);
                    ii.stackSize = (uint)(50 + RANDOM.Next(25));
                    n.addLoot(ii);
                    traders.Enqueue(s);
                    if (RANDOM.Next(4) == 0)
                    {
                        int sid = 65;
                        ulong e = spawnShip(sid, n.grid, n.position);
                        escorts.Add(e);
                        if (ships.ContainsKey(e))
                        {
                            n = ships[e];
                            n.outfit(10f);
                            n.addThreat(FACTION_ID.PIRATE);
                            n.addThreat(FACTION_ID.HOSTILE_MONSTER);
                            n.escort(s);
                        }
                    }
                }

                //give initial large trade ships escorts and trade routes

                for (int i = 0; i < bigs.Count; i++)
                {
                    NonPlayerShip n = ships[bigs[i]];
                    n.outfit(12f);
                    InventoryItem ii = new InventoryItem(InventoryItemType.grey_goo);
                    ii.stackSize = (uint)(50 + RANDOM.Next(25));
                    n.addLoot(ii);
                    // Next(3) gives 0 to 2, so each big trader gets one to three escorts.
                    int escortCount = RANDOM.Next(3) + 1;
                    for (int j = 0; j < escortCount; j++)
                    {
                        int sid = 65;
                        ulong e = spawnShip(sid, n.grid, n.position);
                        escorts.Add(e); 
                        if (ships.ContainsKey(e))
                        {
                            n = ships[e];
                            n.outfit(10f);
                            n.addThreat(FACTION_ID.PIRATE);
                            n.addThreat(FACTION_ID.HOSTILE_MONSTER);
                            n.escort(bigs[i]);
                        }
                    }
                }

                //finish initializing traders

                if (messages != null)
                { messages.Enqueue("Initializing trade routes for " + traders.Count.ToString() + " trade ships"); }

                // The count is taken before the loop because ships that no longer exist are
                // dequeued and not put back, which shrinks traders.Count during the loop.
                int counts = traders.Count;
                for (int i = 0; i < counts; i++)
                {
                    ulong s = traders.Dequeue();
                    if (ships.ContainsKey(s))
                    {
                        traders.Enqueue(s);
                        // Ships that already hold a job are skipped, so each trader gets its route
                        // only once.
                        if (!jobs.ContainsKey(s))
                        {
                            NonPlayerShip n = ships[s];
                            findCheaterTradeRoute(n);
                            if (messages != null)
                            { messages.Enqueue("Finding initial trade route for ship id " + s.ToString()); }
                        }
                    }
                }
            }

            initialized = true;
        }

        /// <summary>
        /// For each interest point tagged station_t1_repair, ignoring case, builds a station actor
        /// with a new world id and this faction. It copies pixel data from fixed texture slots into
        /// pooled color arrays, fills the station's storage with a random monster set and spawns it
        /// into the world.
        /// </summary>
        protected override void generateGridStations(SectorTerrainList terrain)
        {
            if (terrain != null && terrain.interestValues != null)
            {
                for (int i = 0; i < terrain.interestValues.Length; i++)
                {
                    if (terrain.interestValues[i].ToLower() == "station_t1_repair")
                    {
                        WorldActor w = new WorldActor();
                        w.type = ActorType.station;
                        w.position = terrain.interestPoints[i];
                        w.rotation = RANDOM.randomRotation();
                        w.id = world.getUID();
                        w.faction = faction;
                        w.grid = terrain.grid;
                        Texture2D art = null;
                        Texture2D emit = null;
                        Texture2D spec = null;
                        Texture2D bump = null;
                        art = SCREEN_MANAGER.BackdropArt[0][8];
                        Texture2D botArt = SCREEN_MANAGER.ShipBots[84];
                        bump = SCREEN_MANAGER.BackdropBump[0][8];
                        emit = SCREEN_MANAGER.BackdropEmit[0][8];
                        spec = SCREEN_MANAGER.BackdropSpec[0][8];

                        w.width = art.Width;
                        w.height = art.Height;
                        // All five buffers are sized from the main art, so the other four textures
                        // are read into arrays of that length.
                        int counts = w.width * w.height;
                        w.top = COLOR_ARRAY.getArray(counts);
                        art.GetData<Color>(w.top);
                        w.bot = COLOR_ARRAY.getArray(counts);
                        botArt.GetData<Color>(w.bot);
                        w.bump = COLOR_ARRAY.getArray(counts);
                        bump.GetData<Color>(w.bump);
                        w.emit = COLOR_ARRAY.getArray(counts);
                        emit.GetData<Color>(w.emit);
                        w.spec = COLOR_ARRAY.getArray(counts);
                        spec.GetData<Color>(w.spec);
                        // collision starts as an all-false array of the same pixel count.
                        w.collision = new bool[counts];

                        CosmMetaData data = new CosmMetaData();
                        data.buildStorage(w);
                        // Both counts passed to getMonsters are drawn from 0 to 4.
                        int mc = RANDOM.Next(5);
                        int eb = RANDOM.Next(5);
                        MONSTERBAG.getMonsters(mc, data, eb, LOOTBAG.wussStationLoot);
                        w.data = data;

                        world.spawnActor(w);
                    }
                }
            }
        }

        /// <summary>
        /// Places turrets at tagged interest points. Fixed tags always get a turret through
        /// spawnUnmanagedShip with the list fs. The maybe tags get one only on a 15% roll, spawned
        /// with spawnShip, tracked in turrets and given pirates as a threat.
        /// </summary>
        protected override void generateGridShips(SectorTerrainList terrain)
        {
            if (terrain != null && terrain.interestValues != null)
            {
                List<ulong> fs = new List<ulong>();
                fs.Add(4ul);
                for (int i = 0; i < terrain.interestValues.Length; i++)
                {
                    String s = terrain.interestValues[i];
                    if (s.ToLower() == "turret_s_f")
                    {
                        Vector2 pos = terrain.interestPoints[i];
                        // Next(9) > 4 holds for 5 to 8, so id 56 is chosen with chance 4/9 and 57
                        // with 5/9.
                        if (RANDOM.Next(9) > 4)
                        {
                            spawnUnmanagedShip(56, terrain.grid, pos, fs, 0f);
                        }
                        else
                        {
                            spawnUnmanagedShip(57, terrain.grid, pos, fs, 0f);
                        }
                    }
                    else if (s.ToLower() == "turret_l_f")
                    {
                        Vector2 pos = terrain.interestPoints[i];
                        spawnUnmanagedShip(58, terrain.grid, pos, fs, 0f);
                    }
                    else if (s.ToLower() == "maybeturret_s_f")
                    {
                        if (RANDOM.chance(0.15))
                        {
                            Vector2 pos = terrain.interestPoints[i];
                            if (RANDOM.Next(9) > 4)
                            {
                                ulong inject = spawnShip(56, terrain.grid, pos, 0f);
                                // Only these managed turrets are kept in turrets, so onLostShip
                                // and the save data cover them.
                                turrets.Add(inject);
                                if (ships.ContainsKey(inject))
                                { ships[inject].addThreat(FACTION_ID.PIRATE); }
                            }
                            else
                            {
                                ulong inject = spawnShip(57, terrain.grid, pos, 0f);
                                turrets.Add(inject);
                                if (ships.ContainsKey(inject))
                                { ships[inject].addThreat(FACTION_ID.PIRATE); }
                            }
                        }
                    }
                    else if (s.ToLower() == "maybeturret_l_f")
                    {
                        if (RANDOM.chance(0.15))
                        {
                            Vector2 pos = terrain.interestPoints[i];
                            ulong inject = spawnShip(58, terrain.grid, pos, 0f);
                            turrets.Add(inject);
                            if (ships.ContainsKey(inject))
                            { ships[inject].addThreat(FACTION_ID.PIRATE); }
                        }
                    }
                }
            }
        }

        #endregion

        #region updates

        /// <summary>
        /// Each tick handles one returning miner, then up to five traders, then all flotilla
        /// leaders, then the spawn timer. When the timer passes spawnTime and there are fewer
        /// traders than traderCountPreference, one trader group spawns at a random spawn spot. If
        /// that spot is the player's grid, nothing spawns until the next interval.
        /// </summary>
        protected override void factionUpdate(float elapsed)
        {
            updateMiningReturn(elapsed);

            updateTraders(elapsed);
            updateFlotillas();

            spawnTimer += elapsed;
            if (spawnTimer > spawnTime)
            {
                spawnTimer = 0f;
                if (traders.Count < traderCountPreference)
                {
                    {
                        Point start = spawnSpots[RANDOM.Next(spawnSpots.Count)];
                        if (start != PLAYER.currentSession.grid)
                        {
                            // One replacement in six is a big trader with one to three escorts;
                            // the rest are medium traders with one chance in four of a single
                            // escort.
                            if (RANDOM.Next(6) == 0)
                            {
                                int sid = bigShips[RANDOM.Next(bigShips.Count)];
                                ulong inject = spawnShip(sid, start, new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)));
                                traders.Enqueue(inject);
                                if (ships.ContainsKey(inject))
                                {
                                    NonPlayerShip n = ships[inject];
                                    n.outfit(12f);
                                    n.addThreat(FACTION_ID.PIRATE);
                                    n.addThreat(FACTION_ID.HOSTILE_MONSTER);
                                    // New arrivals get a buy-then-sell job from
                                    // findGuaranteedTradeRoute at once instead of waiting for the
                                    // step-wise search in updateTrader.
                                    findGuaranteedTradeRoute(n);
                                    int escortCount = RANDOM.Next(3) + 1;
                                    for (int i = 0; i < escortCount; i++)
                                    {
                                        int sid2 = 65;
                                        ulong inject2 = spawnShip(sid2, n.grid, n.position);
                                        escorts.Add(inject2);
                                        if (ships.ContainsKey(inject2))
                                        {
                                            n = ships[inject2];
                                            n.outfit(10f);
                                            n.addThreat(FACTION_ID.PIRATE);
                                            n.addThreat(FACTION_ID.HOSTILE_MONSTER);
                                            n.escort(inject);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                int sid = medShips[RANDOM.Next(medShips.Count)];
                                ulong inject = spawnShip(sid, start, new Vector2((float)(RANDOM.NextDouble() * 160000 - 80000), (float)(RANDOM.NextDouble() * 160000 - 80000)));
                                traders.Enqueue(inject);
                                if (ships.ContainsKey(inject))
                                {
                                    NonPlayerShip n = ships[inject];
                                    n.outfit(10f);
                                    n.addThreat(FACTION_ID.PIRATE);
                                    n.addThreat(FACTION_ID.HOSTILE_MONSTER);
                                    findGuaranteedTradeRoute(n);
                                    if (RANDOM.Next(4) == 0) //give small escort
                                    {
                                        int sid2 = 65;
                                        ulong inject2 = spawnShip(sid2, n.grid, n.position);
                                        escorts.Add(inject2);
                                        if (ships.ContainsKey(inject2))
                                        {
                                            n = ships[inject2];
                                            n.outfit(10f);
                                            n.addThreat(FACTION_ID.PIRATE);
                                            n.addThreat(FACTION_ID.HOSTILE_MONSTER);
                                            n.escort(inject);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        //----------------------------------------
        //----------------------------------------

        #region trade & mining ships

        #region logic - requests, despawning, and path updates

        public override void receiveMiningReturnShip(Ship s)
        {
            // Wraps the incoming ship in a NonPlayerShip when this faction has no entry for its id
            // yet, then queues it for updateMiningReturn whether it was known or new.
            if (ships.ContainsKey(s.id))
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
        /// Handles at most one queued miner per call. A ship already docked away from the player's
        /// grid is despawned. One not yet docking is sent to the nearest node whose type name
        /// contains mine and re-queued, and one already docking is re-queued unchanged. Ids whose
        /// ship is gone, or for which no mine exists, leave the queue.
        /// </summary>
        private void updateMiningReturn(float elapsed)
        {
            //returning miner logic - return to nearest mine
            if (despawningMiners.Count() > 0)
            {
                ulong id = despawningMiners.Dequeue();
                if (ships.ContainsKey(id))
                {
                    NonPlayerShip n = ships[id];
                    if (n.isDocked && n.grid != PLAYER.currentSession.grid)
                    { despawnShip(id); } //in case of save/load issues
                    else
                    {
                        if (n.goal != ConsoleGoalType.dock_with_target)
                        {
                            EconomyNode nearest = null;
                            // -1 marks that no mine has been found yet, so the first mine seen
                            // always becomes the nearest.
                            float nearestDist = -1f;
                            foreach (EconomyNode e in world.economy.nodes)
                            {
                                if (e.type.ToString().Contains("mine"))
                                {
                                    float dist = EconomyNode.distance(e, n.position, n.grid);
                                    if (nearestDist == -1f || dist < nearestDist)
                                    {
                                        nearest = e;
                                        nearestDist = dist;
                                    }
                                }
                            }
                            if (nearest != null)
                            {
                                n.dockAt(nearest.position, nearest.id, nearest.grid);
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
        /// Visits at most five traders per call. Because updateTrader re-queues each living trader
        /// at the back, with 20 traders each one is updated once every 4 calls.
        /// </summary>
        private void updateTraders(float elapsed)
        {
            if (traders.Count > 0)
            {
                //updates the trader array - going through each one of them (updateTrader)

                int amt = Math.Min(5, traders.Count);
                for (int i = 0; i < amt; i++)
                {
                    ulong traderID = traders.Dequeue();
                    updateTrader(traderID, elapsed);
                }
            }
        }

        /// <summary>
        /// Advances one trader's job by one step. A ship without a job searches for one. With cargo
        /// collected, it docks at the destination and sells; without it, it docks at the source and
        /// buys. The dequeued id is put back only while the ship exists, which is how dead traders
        /// leave the queue.
        /// </summary>
        private void updateTrader(ulong traderID, float elapsed)
        {
            if (ships.ContainsKey(traderID)) //redundancy
            {
                traders.Enqueue(traderID);
            }
            else
            {
                return;
            }
            if (!jobs.ContainsKey(traderID))
            {
                NonPlayerShip s = ships[traderID];
                {
                    // Ships on the player's grid run ten search steps per visit instead of one, so
                    // they get a route sooner.
                    if (PLAYER.currentSession != null && s.grid == PLAYER.currentSession.grid)
                    { findTradeRoute(s, 10); return; }
                }
                findTradeRoute(s, 1);
                return;
            }

            TradeJob job = jobs[traderID];
            NonPlayerShip trader = ships[traderID];

            if (job.collected == true)
            {
                // If the destination now offers less than was paid, all buyers of the product are
                // checked for a higher offer within 16 units of the current best distance and with
                // room for 1.2 times the cargo. Example: paid 10, destination offers 8 at distance
                // 50, a buyer offers 11 at distance 60 with 150 free units, and 100 units are
                // carried. 60 ≤ 66 and 150 > 120, so that buyer wins.
                float bestPrice = job.destination.offerPrices[job.product];
                if (bestPrice < job.buyPrice) //this might never happen??
                {
                    //check nearby for higher prices
                    float best = EconomyNode.distance(job.destination, trader.position, trader.grid);
                    EconomyNode bestNode = job.destination;
                    List<EconomyNode> nearBuyers = world.economy.demand[job.product];
                    for (int i = 0; i < nearBuyers.Count; i++)
                    {
                        EconomyNode candidate = nearBuyers[i];
                        float price = candidate.offerPrices[job.product];
                        int capacity = candidate.capacity[job.product] - (int)candidate.storage[job.product];
                        if (price > bestPrice)
                        {
                            float dist = EconomyNode.distance(candidate, trader.position, trader.grid);
                            if (dist <= best + 16f && capacity > trader.countInventory(job.product) * 1.2)
                            {
                                bestNode = candidate;
                                best = dist;
                                bestPrice = price;
                            }
                        }
                    }
                    // TradeJob is a value type, so the edited copy is written back to jobs. The
                    // method returns without docking; the next visit docks at the new destination.
                    job.destination = bestNode;
                    job.sellPrice = bestNode.offerPrices[job.product];
                    jobs[traderID] = job;

                    //redirect to just beter
                    return;
                }

                if (trader.isDocked)
                {
                    // A full sale ends the job and moves the ship to a random point within 500
                    // units, so it is free to be given new work.
                    if (trader.trySellAll(job.destination, job.product))
                    {
                        trader.moveToLocation(trader.position + RANDOM.squareVector(500f), trader.grid); //embark swap
                        jobs.Remove(traderID);
                    }
                    else
                    {
                        // Failed sales are counted per ship in searchCounts. From the fourth
                        // failure on, the ship looks for the nearest buyer with room for its whole
                        // cargo, and finding none or an exception adds an extra step. Past 10 the
                        // cargo is deleted and the job dropped. Counts go 1, 2, 3, 5, 7, 9, 11, so
                        // with no buyer at all the cargo goes on the seventh failure.
                        int s = 0;
                        if (searchCounts.ContainsKey(traderID))
                        {
                            s = searchCounts[traderID];
                        }

                        s++;

                        if (s > 3)
                        {
                            try
                            {
                                int count = trader.countInventory(job.product);
                                List<EconomyNode> nodes = world.economy.demand[job.product];
                                EconomyNode best = null;
                                float bdist = -1f;
                                foreach (EconomyNode n in nodes)
                                {
                                    if (n.capacity[job.product] - (int)n.storage[job.product] >= count)
                                    {
                                        float dist = EconomyNode.distance(n, trader.position, trader.grid);
                                        // dist <= bdist lets a later node at the same distance
                                        // replace an earlier one, and bdist < 0 accepts the first
                                        // node that fits.
                                        if (dist <= bdist || bdist < 0f)
                                        {
                                            best = n;
                                            bdist = dist;
                                        }
                                    }
                                }
                                if (best != null)
                                {
                                    job.destination = best;
                                    job.sellPrice = best.offerPrices[job.product];
                                    jobs[traderID] = job;
                                    trader.dockAt(job.destination.position, job.destination.id, job.destination.grid);
                                }
                                else
                                { s++; }
                            }
                            catch
                            { s++; }
                        }

                        if (s > 10)
                        {
                            try
                            {
                                // If deleting the cargo or moving the ship throws, the ship is
                                // despawned instead.
                                trader.deleteCargoByType(job.product);
                                trader.moveToLocation(trader.position + RANDOM.squareVector(500f), trader.grid);
                                jobs.Remove(traderID);
                            }
                            catch
                            { despawnShip(traderID); }
                        }
                        // The counter stays in searchCounts after the job ends, so a later
                        // findTradeRoute for this ship starts from this value.
                        searchCounts[traderID] = s;
                    }
                }
                else
                {
                    trader.dockAt(job.destination.position, job.destination.id, job.destination.grid);
                }
            }
            else
            {
                // Pickup phase: if the source now asks more than the recorded buyPrice, the job is
                // abandoned and the ship moves off to search again.
                if (job.source.salesPrices[job.product] > job.buyPrice)
                {
                    trader.moveToLocation(trader.position + RANDOM.squareVector(500f), trader.grid);
                    jobs.Remove(traderID);
                    //redirect to free roam
                    return;
                }

                if (trader.isDocked)
                {
                    // A failed purchase also drops the job, leaving the ship without one for its
                    // next visit.
                    if (trader.tryBuyBudget(job.source, job.product))
                    {
                        job.collected = true;
                        jobs[traderID] = job;
                        trader.dockAt(job.destination.position, job.destination.id, job.destination.grid);
                    }
                    else
                    {
                        trader.moveToLocation(trader.position + RANDOM.squareVector(500f), trader.grid);
                        jobs.Remove(traderID);
                        return;
                    }
                }
                else
                {
                    // dockAt is issued on every visit until the ship reports that it is docked.
                    trader.dockAt(job.source.position, job.source.id, job.source.grid);
                    return;
                }
            }
        }

        #endregion

        #region initializers - fixed, guaranteed, and unguaranteed routes

        /// <summary>
        /// Gives the ship a ready-made delivery. For every product except exotic_matter, each buyer
        /// node in demand scores its offer price divided by its distance from the ship, times 0.75
        /// for each existing job already heading there. The winning product is put aboard by
        /// fillWithCargo. Example: offer 30 at distance 10 scores 3; with two jobs already going
        /// there it scores 3 × 0.75 × 0.75 ≈ 1.69.
        /// </summary>
        private void findCheaterTradeRoute(NonPlayerShip ship)
        {
            EconomyNode bestSeller = null;
            InventoryItemType bestProduct = InventoryItemType.none;
            float bestQuality = 0f;

            List<InventoryItemType> products = new List<InventoryItemType>();
            foreach (InventoryItemType t in world.economy.demand.Keys)
            {
                if (t == InventoryItemType.exotic_matter)
                { continue; }
                products.Add(t);
            }
            for (int i = 0; i < products.Count; i++)
            {
                InventoryItemType product = products[i];
                for (int j = 0; j < world.economy.demand[product].Count; j++)
                {
                    EconomyNode seller = world.economy.demand[product][j];
                    float price = seller.offerPrices[product];
                    float distance = EconomyNode.distance(seller, ship.position, ship.grid);
                    float quality = price / distance;
                    // Only positive scores are reduced. A score of zero or below never beats the
                    // starting bestQuality of 0, so when nothing scores above zero no job is made.
                    if (quality > 0f)
                    {
                        foreach (TradeJob j2 in jobs.Values)
                        {
                            if (j2.destination == seller)
                            { quality *= 0.75f; }
                        }
                    }
                    if (quality > bestQuality)
                    {
                        bestSeller = seller;
                        bestProduct = product;
                        bestQuality = quality;
                    }
                }
            }
            if (bestSeller != null)
            {
                TradeJob job = default(TradeJob);
                job.product = bestProduct;
                // updateTrader never reads source for a collected job; writeFactionData writes 0
                // in place of this null source.
                job.source = null;
                job.destination = bestSeller;
                job.buyPrice = 0;
                job.sellPrice = bestSeller.offerPrices[bestProduct];
                job.collected = true;
                jobs[ship.id] = job;
                
                // fillWithCargo stocks the product without a purchase, which is why buyPrice is 0
                // and the job starts as collected.
                ship.fillWithCargo(job.product);
                ship.dockAt(job.destination.position, job.destination.id, job.destination.grid);
            }
        }

        /// <summary>
        /// Picks the best seller-to-buyer pair across all products that have both supply and
        /// demand, requiring the seller to hold at least as many units as the ship has free slots.
        /// Profit is the price margin times free slots times stack size, divided by the trip from
        /// the ship to the seller plus the trip from seller to buyer. Each existing job that shares
        /// the seller or the buyer multiplies the score by 0.8.
        /// </summary>
        private void findGuaranteedTradeRoute(NonPlayerShip ship)
        {
            int capacity = ship.countFreeInventorySlots();
            EconomyNode guaranteedBuyer = null;
            EconomyNode guaranteedSeller = null;
            InventoryItemType guaranteedProduct = InventoryItemType.none;
            float bestQuality = 0f;
            foreach (InventoryItemType product in world.economy.supply.Keys)
            {
                if (world.economy.demand.ContainsKey(product))
                {
                    List<EconomyNode> sellers = world.economy.supply[product];
                    List<EconomyNode> buyers = world.economy.demand[product];
                    for (int i = 0; i < sellers.Count; i++)
                    {
                        EconomyNode seller = sellers[i];
                        for (int j = 0; j < buyers.Count; j++)
                        {
                            // A node that both supplies and demands the product is never paired
                            // with itself.
                            if (seller == buyers[j])
                            { continue; }
                            if (seller.storage[product] >= capacity)
                            {
                                // Example: buyer offers 12, seller asks 8, 10 free slots, stack
                                // size 10: price = 4 × 100 = 400. With 10 to reach the seller and
                                // 30 onward, quality is 10, or 8 if one other job already uses
                                // that seller.
                                float price = (buyers[j].offerPrices[product] - seller.salesPrices[product]) * (capacity * ITEMBAG.getStackSize(product));
                                float toPick = EconomyNode.distance(seller, ship.position, ship.grid);
                                float toSell = EconomyNode.distance(seller, buyers[j]);
                                float quality = price / (toPick + toSell);
                                if (quality > 0f)
                                {
                                    foreach (TradeJob j2 in jobs.Values)
                                    {
                                        if (j2.source == seller)
                                        { quality *= 0.8f; }
                                        if (j2.destination == buyers[j])
                                        { quality *= 0.8f; }
                                    }
                                }
                                if (quality > bestQuality)
                                {
                                    guaranteedSeller = seller;
                                    guaranteedBuyer = buyers[j];
                                    guaranteedProduct = product;
                                    bestQuality = quality;
                                }
                            }
                        }
                    }
                }
            }
            if (guaranteedSeller != null && guaranteedBuyer != null)
            {
                TradeJob job = default(TradeJob);
                job.product = guaranteedProduct;

                job.source = guaranteedSeller;
                job.destination = guaranteedBuyer;
                job.buyPrice = guaranteedSeller.salesPrices[guaranteedProduct];
                job.sellPrice = guaranteedBuyer.offerPrices[guaranteedProduct];
                job.collected = false;
                jobs[ship.id] = job;

                // The job starts uncollected, so updateTrader's pickup phase buys at the source
                // before heading to the buyer.
                ship.dockAt(job.source.position, job.source.id, job.source.grid);
            }
        }

        /// <summary>
        /// Runs up to attempts search steps and stops at the first one that commits a job; each
        /// step scores only one source node.
        /// </summary>
        private bool findTradeRoute(NonPlayerShip ship, int attempts)
        {
            for (int i = 0; i < attempts; i++)
            {
                if (findTradeRoute(ship))
                { return true; }
            }
            return false;
        }

        /// <summary>
        /// One step of a search spread over many calls. Each call scores one source: first the
        /// nodes on the ship's own grid, picked by searchCounts, then random nodes from the whole
        /// economy that are not yet in triedSourcess. The best job seen is held in jobCandidates.
        /// Once the counter is above 8 and a complete candidate exists, it moves to jobs, search
        /// state is cleared and the ship docks at the source. Returns true only on that commit.
        /// </summary>
        private bool findTradeRoute(NonPlayerShip ship)
        {
            int capacity;

            ulong uid = ship.id;
            if (!searchCounts.ContainsKey(uid))
            { searchCounts[uid] = 0; }
            if (!triedSourcess.ContainsKey(uid))    
            { triedSourcess[uid] = new List<ulong>(); }
            List<ulong> tried = triedSourcess[uid];
            int candidateIndex = searchCounts[uid];
            if (inventorySize.ContainsKey(uid))
            { capacity = inventorySize[uid]; }
            else
            {
                capacity = ship.countFreeInventorySlots();
                inventorySize[uid] = capacity;
            }

            float bestQuality = 0f;
            if (jobCandidates.ContainsKey(uid))
            {
                TradeJob j = jobCandidates[uid];
                // Example: with 3 nodes on the grid, calls 0 to 2 score those, calls 3 to 8 score
                // random nodes, and the call that finds the counter at 9 commits the best job, if
                // one exists.
                if (candidateIndex > 8)
                {
                    if (j.product != InventoryItemType.none)
                    {
                        if (j.source != null)
                        {
                            if (j.destination != null)
                            {
                                searchCounts[uid] = 0;
                                jobCandidates.Remove(uid);
                                triedSourcess.Remove(uid);
                                jobs[uid] = j;
                                // The candidate, counter and tried list are cleared so a later
                                // search starts fresh; inventorySize is kept, so the measured
                                // capacity is reused.
                                ship.dockAt(j.source.position, j.source.id, j.source.grid);
                                return true;
                            }
                        }
                    }
                }
                // Seeding bestQuality with the held candidate's score means a new job must beat
                // everything seen so far, not just this call's node.
                bestQuality = j.quality;
            }

            EconomyNode source = null;
            List<EconomyNode> sourceCandidates = null;

            world.economy.nodeMap.TryGetValue(ship.grid, out sourceCandidates);
            // Takes the candidateIndex-th node on the ship's grid; once the index passes the end
            // of that list, the search moves to random nodes.
            if (sourceCandidates != null && candidateIndex < sourceCandidates.Count)
            {
                int index = 0;
                foreach (EconomyNode e in sourceCandidates)
                {
                    if (index == candidateIndex)
                    { source = e; break; }
                    index++;
                }
            }
            else if (world.economy.nodes.Count > 1 && tried.Count < world.economy.nodes.Count)
            {
                // The random phase needs more than one node and at least one untried node, so the
                // scan below, which starts at a random index and wraps to 0, always stops. When
                // every node has been tried, nothing is scored and only the counter advances.
                int index = RANDOM.Next(world.economy.nodes.Count);
                source = world.economy.nodes[index];
                while (tried.Contains(source.id))
                {
                    index++;
                    if (index >= world.economy.nodes.Count)
                    { index = 0; }
                    source = world.economy.nodes[index];
                }
                tried.Add(source.id);
            }

            if (source != null)
            {
                foreach (InventoryItemType p in source.salesPrices.Keys)
                {
                    if (world.economy.demand.ContainsKey(p))
                    {
                        foreach (EconomyNode e in world.economy.demand[p])
                        {
                            // Planned units: free slots times stack size, capped by the slot
                            // budget divided by the buyer's offer. Example: 10 slots, stack 50 and
                            // a budget of 1000 per slot give 500 units, capped at 10000 / 40 = 250
                            // for an offer of 40, so buffer is 300.
                            float max = capacity * CONFIG.tradeSlotBudgetValue;
                            int count = capacity * (int)ITEMBAG.getStackSize(p);
                            count = Math.Min((int)(max / e.offerPrices[p]), count);
                            int buffer = (int)(count * 1.2);
                            int avail = (int)source.storage[p];
                            // For snacks the source keeps back one unit plus a fifth of its
                            // capacity: with capacity 100, 21 units are not counted as available.
                            if (p == InventoryItemType.snacks)
                            {
                                avail -= (1 + (int)(source.capacity[p] * 0.2f));
                            }
                            // Both the seller's stock and the buyer's free room must exceed the
                            // planned count by 20%.
                            if (avail > buffer && e.capacity[p] - e.storage[p] > buffer)
                            {
                                float price = (e.offerPrices[p] - source.salesPrices[p]) * count;
                                float toPick = EconomyNode.distance(source, ship.position, ship.grid);
                                float toSell = EconomyNode.distance(source, e);
                                float quality = price / (toPick + toSell);
                                // Same crowding penalty as findGuaranteedTradeRoute: 0.8 for each
                                // existing job that shares this source or this buyer.
                                if (quality > 0f)
                                {
                                    foreach (TradeJob j2 in jobs.Values)
                                    {
                                        if (j2.source == source)
                                        { quality *= 0.8f; }
                                        if (j2.destination == e)
                                        { quality *= 0.8f; }
                                    }
                                }
                                if (quality > bestQuality)
                                {
                                    bestQuality = quality;
                                    TradeJob j = default(TradeJob);
                                    j.quality = quality;

                                    j.product = p;
                                    j.source = source;
                                    j.destination = e;
                                    j.buyPrice = source.salesPrices[p];
                                    j.sellPrice = e.offerPrices[p];
                                    j.collected = false;
                                    jobCandidates[uid] = j;
                                }
                            }
                        }
                    }
                }
            }

            // The counter advances on every call that does not commit, and it drives both the grid
            // index and the commit threshold.
            candidateIndex++;
            searchCounts[uid] = candidateIndex;

            return false;
        }

        #endregion

        #endregion

        #region on ship loss - escort & flotilla ship code

        /// <summary>
        /// Removes a lost ship's id from every list the faction keeps and from jobs. traders is a
        /// queue, so it is rotated once in full, re-queuing every other id in its original order.
        /// </summary>
        protected override void onLostShip(ulong s)
        {
            specialFlotillas.Remove(s);
            flotillas.Remove(s);
            turrets.Remove(s);
            escorts.Remove(s);
            jobs.Remove(s);
            int counts = traders.Count;
            for (int i = 0; i < counts; i++)
            {
                ulong t = traders.Dequeue();
                if (t != s)
                {
                    traders.Enqueue(t);
                }
            }
        }

        #endregion

        //----------------------------------------
        //----------------------------------------

        //post load save cleanup
        protected override void postLoadCleanUp()
        {
            // After a load, drops escorts, turrets and jobs whose ship no longer exists through
            // onLostShip, then filters traders the same way. ToList copies are needed because
            // onLostShip edits these collections.
            foreach (ulong s in escorts.ToList())
            {
                if (!ships.ContainsKey(s))
                {
                    onLostShip(s);
                }
            }
            foreach (ulong s in turrets.ToList())
            {
                if (!ships.ContainsKey(s))
                {
                    onLostShip(s);
                }
            }
            foreach (ulong s in jobs.Keys.ToList())
            {
                if (!ships.ContainsKey(s))
                {
                    onLostShip(s);
                }
            }
            int counts = traders.Count;
            for (int i = 0; i < counts; i++)
            {
                ulong s = traders.Dequeue();
                if (ships.ContainsKey(s))
                {
                    traders.Enqueue(s);
                }
            }
        }

        #region save methods

        /// <summary>
        /// After the three leading constants, writes faction state in the order readData2 reads it:
        /// initialized, phase, the medium, small, escort and big lists, traders in queue order,
        /// jobs, turrets, then a true marker, the flotilla data and a final false.
        /// </summary>
        public override void writeFactionData(BinaryWriter w)
        {
            w.Write(14u);
            w.Write(24u);
            w.Write(54u);
            w.Write(initialized);

            w.Write(phase);

            w.Write(medShips.Count);
            foreach (int s in medShips)
            {
                w.Write(s);
            }
            w.Write(smallShips.Count);
            foreach (int s in smallShips)
            {
                w.Write(s);
            }
            w.Write(escorts.Count);
            foreach (ulong s in escorts)
            {
                w.Write(s);
            }
            w.Write(bigShips.Count);
            foreach (int s in bigShips)
            {
                w.Write(s);
            }
            // The queue is rotated once in full, so every id is written and the order is unchanged
            // afterwards.
            int counts = traders.Count;
            w.Write(counts);
            for (int i = 0; i < counts; i++)
            {
                ulong key = traders.Dequeue();
                w.Write(key);
                traders.Enqueue(key);
            }
            w.Write(jobs.Count);
            foreach (ulong key in jobs.Keys)
            {
                w.Write(key);
                TradeJob job = jobs[key];
                w.Write((UInt32)job.product);
                // Jobs from findCheaterTradeRoute have no source, so 0 is written for it; on load
                // a job is kept only when both stored ids match a loaded node.
                if (job.source == null)
                { w.Write(0ul); }
                else
                { w.Write(job.source.id); }
                w.Write(job.destination.id);
                w.Write(job.buyPrice);
                w.Write(job.sellPrice);
                w.Write(job.collected);
            }

            w.Write(turrets.Count);
            foreach (ulong s in turrets)
            {
                w.Write(s);
            }
            // readData2 reads this flag and reads flotilla data only when it is true.
            w.Write(true); //end of funcon data draft 1

            writeFlotillaData(w);

            w.Write(false); //done
        }

        /// <summary>
        /// Reads the older layout, which ends after the job list, so turrets and flotilla data are
        /// left as they are.
        /// </summary>
        private void readData1(BinaryReader r)
        {
            initialized = r.ReadBoolean();
            phase = r.ReadInt32();
            int c = r.ReadInt32();
            for (int i = 0; i < c; i++)
            { medShips.Add(r.ReadInt32()); }
            c = r.ReadInt32();
            for (int i = 0; i < c; i++)
            { smallShips.Add(r.ReadInt32()); }
            c = r.ReadInt32();
            for (int i = 0; i < c; i++)
            { escorts.Add(r.ReadUInt64()); }
            c = r.ReadInt32();
            for (int i = 0; i < c; i++)
            { bigShips.Add(r.ReadInt32()); }
            c = r.ReadInt32();
            for (int i = 0; i < c; i++)
            { traders.Enqueue(r.ReadUInt64()); }
            c = r.ReadInt32();
            for (int i = 0; i < c; i++)
            {
                ulong key = r.ReadUInt64();
                TradeJob job = default(TradeJob);
                job.product = (InventoryItemType)r.ReadUInt32();
                ulong a = r.ReadUInt64();
                ulong b = r.ReadUInt64();
                // Ids are matched by scanning all economy nodes; an id that matches no node leaves
                // its field null, and the job is then skipped.
                foreach (EconomyNode e in world.economy.nodes)
                {
                    if (e.id == a)
                    { job.source = e; }
                    if (e.id == b)
                    { job.destination = e; }
                }
                job.buyPrice = r.ReadSingle();
                job.sellPrice = r.ReadSingle();
                job.collected = r.ReadBoolean();
                if (job.source != null && job.destination != null)
                { jobs[key] = job; }
            }
        }

        /// <summary>
        /// Reads the layout that writeFactionData writes: the same fields as readData1, then
        /// turrets, the marker, the flotilla data and the trailing flag.
        /// </summary>
        private void readData2(BinaryReader r)
        {
            initialized = r.ReadBoolean();
            phase = r.ReadInt32();
            int c = r.ReadInt32();
            for (int i = 0; i < c; i++)
            { medShips.Add(r.ReadInt32()); }
            c = r.ReadInt32();
            for (int i = 0; i < c; i++)
            { smallShips.Add(r.ReadInt32()); }
            c = r.ReadInt32();
            for (int i = 0; i < c; i++)
            { escorts.Add(r.ReadUInt64()); }
            c = r.ReadInt32();
            for (int i = 0; i < c; i++)
            { bigShips.Add(r.ReadInt32()); }
            c = r.ReadInt32();
            for (int i = 0; i < c; i++)
            { traders.Enqueue(r.ReadUInt64()); }
            c = r.ReadInt32();
            for (int i = 0; i < c; i++)
            {
                ulong key = r.ReadUInt64();
                TradeJob job = default(TradeJob);
                job.product = (InventoryItemType)r.ReadUInt32();
                ulong a = r.ReadUInt64();
                ulong b = r.ReadUInt64();
                foreach (EconomyNode e in world.economy.nodes)
                {
                    if (e.id == a)
                    { job.source = e; }
                    if (e.id == b)
                    { job.destination = e; }
                }
                job.buyPrice = r.ReadSingle();
                job.sellPrice = r.ReadSingle();
                job.collected = r.ReadBoolean();
                if (job.source != null && job.destination != null)
                { jobs[key] = job; }
            }
            c = r.ReadInt32();
            // turrets is cleared before reading, so the loaded list replaces its contents.
            turrets.Clear();
            for (int i = 0; i < c; i++)
            { turrets.Add(r.ReadUInt64()); }
            if (r.ReadBoolean())
            {
                readFlotillaData(r);
                r.ReadBoolean(); //bandit data
            }
        }

        #endregion

        /// <summary>
        /// Loads the yellow, spawn, grey and red point lists from files under Data in the current
        /// working directory, passing the same Point argument to BACKDROP.getPointList each time.
        /// </summary>
        private void makePaths()
        {
            String path = Path.Combine(Directory.GetCurrentDirectory(), "Data", "yellowzone2.dat");
            yellowZone = BACKDROP.getPointList(new Point(280, -200), path);

            path = Path.Combine(Directory.GetCurrentDirectory(), "Data", "greyspawns.dat");
            spawnSpots = BACKDROP.getPointList(new Point(280, -200), path);

            path = Path.Combine(Directory.GetCurrentDirectory(), "Data", "greyzone2.dat");
            greyZone = BACKDROP.getPointList(new Point(280, -200), path);

            path = Path.Combine(Directory.GetCurrentDirectory(), "Data", "redzone2.dat");
            redZone = BACKDROP.getPointList(new Point(280, -200), path);
        }
    }
}
