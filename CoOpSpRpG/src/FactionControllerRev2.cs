/*
 * Keeps the registry of one faction's non-player ships, keyed by ship id, and runs that faction's
 * periodic upkeep. Ships enter through spawning, stored or activated actors and a thread-safe
 * queue that update drains, and leave through death, loss, despawn or deferred removal, each exit
 * calling the onLostShip hook. Subclasses override the empty virtual hooks for generation,
 * per-frame logic and persistence. loadFaction reads a header and type tag to pick which subclass
 * to build, while writeFlotillaData and readFlotillaData save and restore flotilla bookkeeping in
 * a matching layout.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.IO;
using WaywardExtensions;
using System.Collections.Concurrent;

namespace CoOpSpRpG
{
    /// <summary>
    /// no save file but can nonetheless save important data inside player's save file
    /// in the event that you need to load an alien faction 
    /// </summary>
    public class FactionControllerRev2
    {
        public ulong faction;
        public WorldRev3 world;
        public int phase = 1;
        public bool initialized;
        //and all it's ships!
        public Dictionary<ulong, NonPlayerShip> ships = new Dictionary<ulong, NonPlayerShip>();
        protected List<ulong> flotillas = new List<ulong>(); //keeps track of which puppets are in flotillas
        /// <summary>
        /// Maps an id to a list of grid points; saved and restored, with flotillas, by
        /// writeFlotillaData and readFlotillaData.
        /// </summary>
        protected Dictionary<ulong, List<Point>> specialFlotillas = new Dictionary<ulong, List<Point>>();

        /// <summary>
        /// Ids queued here are despawned at the end of the next update, after the ship scans,
        /// instead of at the moment EnqueueShipRemoval is called.
        /// </summary>
        private Queue<ulong> shipsToRemove = new Queue<ulong>();

        public ulong[] threats;
        protected float timer;
        private const float timerDuration = 3f;

        /// <summary>
        /// Filled from any thread and drained on the update thread by processAsyncShipNotices, so
        /// ships is only touched from update's thread.
        /// </summary>
        public ConcurrentQueue<Ship> incomingShips = new ConcurrentQueue<Ship>();

        public FactionControllerRev2(WorldRev3 w, ulong f)
        {
            world = w;
            faction = f;
            // The timer starts at a random value in [0,1), so controllers created at the same
            // moment reach the 3-second check on different frames.
            timer = (float)RANDOM.NextDouble();
        }

        public FactionControllerRev2(List<Puppet> puppets, WorldRev3 w, BinaryReader r, ulong f)
        {
            world = w;
            faction = f;
            timer = (float)RANDOM.NextDouble();
            // Only puppets whose faction matches f are wrapped; this base constructor does not
            // read from r.
            foreach (Puppet p in puppets)
            {
                if (p.faction == f)
                {
                    ships[p.id] = new NonPlayerShip(p);
                }
            }
            postLoadCleanUp();
        }

        protected virtual void postLoad()
        {

        }

        protected virtual void postLoadCleanUp()
        {

        }

        public virtual void changePhase(int newPhase)
        {
            phase = newPhase;
        }

        public virtual void init(ConcurrentQueue<string> messages = null)
        {
            initialized = true;
        }


        public void update(float elapsed)
        {
            processAsyncShipNotices();
            // Removing from ships invalidates this enumerator, so the loop stops after the first
            // dead ship and at most one dead ship is dropped per update call; any others are found
            // on later frames.
            foreach(NonPlayerShip n in ships.Values)
            {
                if (n.isDead)
                {
                    ships.Remove(n.id);
                    // Exceptions from subclass handling of a lost ship are swallowed so the rest
                    // of the update still runs.
                    try
                    {
                        onLostShip(n.id);
                    }
                    catch
                    {
                    }
                    break;
                }
            }
            //check ships every timerDuratin seconds
            timer += elapsed;
            // Example: with elapsed 0.016 per frame, about 188 frames pass before the lost-ship
            // and escort checks run again.
            if (timer > timerDuration)
            {
                timer = 0;
                foreach (NonPlayerShip n in ships.Values)
                {
                    if (n.isLost(faction))
                    {
                        ships.Remove(n.id);
                        try
                        {
                            onLostShip(n.id);
                        }
                        catch
                        {
                        }
                        // Setting the timer to the full duration means the next frame's elapsed
                        // pushes it past the limit again, so lost ships are removed one per frame
                        // until none remain.
                        timer = timerDuration; //ensure faction controller performs this again
                        break;
                    }
                }
                foreach(NonPlayerShip n in ships.Values)
                {
                    NonPlayerShip npship;
                    // An escorting ship copies threats from the ship it is focused on, but only
                    // when that ship belongs to this faction's registry.
                    if (n.goal == ConsoleGoalType.escort && ships.TryGetValue(n.focus, out npship))
                    {
                        n.syncThreats(npship);
                    }
                }
            }
            // Deferred removals run here, after all enumeration of ships in this call has
            // finished.
            while(shipsToRemove.Count > 0)
                despawnShip(shipsToRemove.Dequeue());
            // Faction logic only runs once init has been called; its exceptions are swallowed so
            // one bad frame does not stop the controller.
            if(initialized)
            {
                try
                {
                    factionUpdate(elapsed);
                }
                catch
                {

                }
            }
        }

        protected virtual void factionUpdate(float elapsed)
        {
        }

        public void generateGrid(SectorTerrainList terrain)
        {
            // Stations are generated before ships for the given terrain.
            generateGridStations(terrain);
            generateGridShips(terrain);
        }

        protected virtual void generateGridShips(SectorTerrainList terrain)
        {

        }
        protected virtual void generateGridStations(SectorTerrainList terrain)
        {

        }

        /// <summary>
        /// An actor that is already registered updates its existing entry; otherwise a new entry is
        /// created from it.
        /// </summary>
        public void receiveStoredActor(Puppet act)
        {
            if (ships.ContainsKey(act.id))
            {
                ships[act.id].receiveActor(act);
            }
            else
            {
                ships[act.id] = new NonPlayerShip(act);
            }
        }

        public void receiveActivatedShip(Ship s)
        {
            if (ships.ContainsKey(s.id))
            {
                ships[s.id].receiveShip(s);
            }
            else
            {
                ships[s.id] = new NonPlayerShip(s);
            }
        }

        /// <summary>
        /// Drains every queued ship; a new entry is built from the ship and then also given
        /// receiveShip, unlike receiveActivatedShip, which only constructs.
        /// </summary>
        private void processAsyncShipNotices()
        {
            Ship ship = null;
            while(incomingShips.TryDequeue(out ship))
            {
                if (ships.ContainsKey(ship.id))
                    ships[ship.id].receiveShip(ship);
                else
                {
                    ships[ship.id] = new NonPlayerShip(ship);
                    ships[ship.id].receiveShip(ship);
                }

            }
        }

        /// <summary>
        /// Reuses the caller's actor and its crew team when present, overwriting grid, capture
        /// chance, position and id with a fresh world UID; the new id is returned and also stored
        /// as the team's owned ship.
        /// </summary>
        public ulong spawnShip(WorldActor w, Point grid, Vector2 location, float captureChance = 1)
        {
            w.grid = grid;
            w.hackingAvailable = captureChance;
            w.position = location;
            ulong nuid = world.getUID();
            w.id = nuid;
            if (w.dominantTeam == null)
                w.dominantTeam = new CrewTeam();
            w.dominantTeam.ownedShip = nuid;
            sessionAwareSpawnShip(w);
            return nuid;
        }

        /// <summary>
        /// same as spawnShip in the WorldRev3 class, but makes it a member of this faction
        /// </summary>
        public ulong spawnShip(int spawnIndex, Point grid, Vector2 location, float captureChance = 1)
        {
            WorldActor w = new WorldActor(spawnIndex, faction, location, captureChance);
            w.grid = grid;
            ulong nuid = world.getUID();
            w.id = nuid;
            // These overloads always build a new actor and crew team, so no earlier team state
            // carries over.
            w.dominantTeam = new CrewTeam();
            w.dominantTeam.ownedShip = nuid;
            sessionAwareSpawnShip(w);
            return nuid;
        }

        public ulong spawnShip(int spawnIndex, Point grid, Vector2 location, float captureChance, float speed)
        {
            WorldActor w = new WorldActor(spawnIndex, faction, location, captureChance);
            w.speed = speed;
            w.grid = grid;
            ulong nuid = world.getUID();
            w.id = nuid;
            w.dominantTeam = new CrewTeam();
            w.dominantTeam.ownedShip = nuid;
            sessionAwareSpawnShip(w);
            return nuid;
        }

        /// <summary>
        /// When a battle session is open on the actor's grid, the ship is inserted into it as a
        /// fly-in; otherwise the world spawns the actor normally. Both paths register the ship in
        /// ships.
        /// </summary>
        public void sessionAwareSpawnShip(WorldActor w)
        {
            //search for an open session in the new grid space
            BattleSessionSP session = null;
            foreach (BattleSessionSP sesh in world.openSessions)
            {
                if (sesh.grid == w.grid)
                {
                    session = sesh;
                    break;
                }
            }
            //treat sessions differently than the incorporateNewActor(WorldActor w) method because
            //we use a flight-in
            if (session != null)
            {
                world.requestBackup(w);
                Ship s = w.getShip(0);
                // The fly-in entry and the cosm init happen before the ship is wrapped, so the
                // registry only holds ships already added to the session.
                session.addLocalShip(s, SessionEntry.flyin);
                if (s.cosm != null) //hopefully future-proofing
                    s.cosm.init();
                NonPlayerShip newShip = new NonPlayerShip(s);
                // In the session path the key is the ship's id, while the other path keys by the
                // actor's id.
                ships[s.id] = newShip;
                return;
            }
            NonPlayerShip n = new NonPlayerShip(world.spawnActor(w));
            ships[w.id] = n;
        }

        /// <summary>
        /// Follows the same session or world path as sessionAwareSpawnShip but never adds the ship
        /// to ships, so this controller does not track or report its loss.
        /// </summary>
        public void sessionAwareSpawnUnmanagedShip(WorldActor w)
        {
            BattleSessionSP session = null;
            foreach (BattleSessionSP sesh in world.openSessions)
            {
                if (sesh.grid == w.grid)
                {
                    session = sesh;
                    break;
                }
            }
            //treat sessions differently than the incorporateNewActor(WorldActor w) method because
            //we use a flight-in
            if (session != null)
            {
                world.requestBackup(w);
                Ship s = w.getShip(0);
                session.addLocalShip(s, SessionEntry.flyin);
                if (s.cosm != null) //hopefully future-proofing
                    s.cosm.init();
            }
            else
            {
                world.spawnActor(w);
            }
        }

        public ulong spawnUnmanagedShip(int spawnIndex, Point grid, Vector2 location, List<ulong> hostility, float captureChance)
        {
            WorldActor w = new WorldActor(spawnIndex, faction, location, captureChance);
            w.grid = grid;
            w.rotation = RANDOM.randomRotation();
            ulong nuid = world.getUID();
            w.id = nuid;
            w.dominantTeam = new CrewTeam();
            w.dominantTeam.ownedShip = nuid;
            // Each listed id is marked as a threat on the new crew team before the spawn, so the
            // ship starts hostile to them.
            foreach (ulong h in hostility)
            {
                w.dominantTeam.threaten(h);
            }
            sessionAwareSpawnUnmanagedShip(w);
            return nuid;
        }

        /// <summary>
        /// Only a registered ship is despawned, removed and reported through onLostShip; an unknown
        /// id does nothing.
        /// </summary>
        public bool despawnShip(ulong id)
        {
            if ((ships.ContainsKey(id)))
            {
                ships[id].despawn();
                ships.Remove(id);
                onLostShip(id);
            }
            return false;
        }

        public virtual void receiveMiningReturnShip(Ship s)
        {
            if (ships.ContainsKey(s.id))
            {
                ships[s.id].receiveShip(s);
            }
            else
            {
                ships[s.id] = new NonPlayerShip(s);
                ships[s.id].receiveShip(s);
            }
        }

        /// <summary>
        /// onLostShip is called even when the id was not registered, since Dictionary.Remove on a
        /// missing key just returns false.
        /// </summary>
        public void receiveLostShip(Ship s)
        {
            ships.Remove(s.id);
            //alert default scripting to this event
            onLostShip(s.id);
        }

        public void receiveLostShip(ulong id)
        {
            ships.Remove(id);
            //alert default scripting to this event
            onLostShip(id);
        }

        public virtual ulong spawnRoamingFlotilla(FlotillaCache cache)
        {
            return 0;
        }

        public virtual void spawnFixedFlotilla(FlotillaCache cache, List<Point> nodes)
        {

        }

        protected virtual void onLostShip(ulong s)
        {

        }

        public virtual void receiveActivatedStation(WorldActor act, Station s)
        {

        }

        /// <summary>
        /// Scans every puppet in the world's update list and returns ids of this faction's puppets
        /// on grid point p; the result is empty when none match.
        /// </summary>
        protected List<ulong> shipsAtPoint(Point p)
        {
            List<ulong> hostility = new List<ulong>();
            foreach (Puppet pup in world.puppetUpdateList)
            {
                if (pup.grid == p && pup.faction == faction)
                {
                    hostility.Add(pup.id);
                }
            }
            return hostility;
        }

        public static void getDefaultAIStats(out float aggressivity, out float cleverness)
        {
            // Each stat is 0.2 plus up to 0.6, giving the range [0.2, 0.8); a draw of 0.5 gives
            // 0.2 + 0.3 = 0.5.
            aggressivity = 0.2f + (float)RANDOM.NextDouble()*0.6f;
            cleverness = 0.2f + (float)RANDOM.NextDouble() * 0.6f;
        }

        public static FactionControllerRev2 loadFaction(List<Puppet> p, WorldRev3 w, byte[] data)
        {
            // Both the stream and reader are disposed after the overload below returns.
            using (MemoryStream m = new MemoryStream(data))
            {
                using (BinaryReader r = new BinaryReader(m))
                {
                    return loadFaction(p, w, r);
                }
            }
        }

        public static FactionControllerRev2 loadFaction(List<Puppet> p, WorldRev3 w, BinaryReader r)
        {
            FactionControllerRev2 fc = null;
            uint headerKey = r.ReadUInt32();
            // The value 14 must match the header key written by writeFactionData; any other
            // header, or an unlisted type tag, leaves fc null.
            if (headerKey == 14u)
            {
                BinarySaveDataType bsdt = (BinarySaveDataType)r.ReadUInt32();
                switch (bsdt)
                {
                    case BinarySaveDataType.nanoauradata_first_draft:
                        break;
                    case BinarySaveDataType.freelance_faction_first_draft:
                        break;
                    case BinarySaveDataType.ssc_faction_specific:
                        // The subclass constructors consume the rest of the reader, each given its
                        // own integer as the last argument.
                        fc = new SSCFactionRev2(p, w, r, 3);
                        break; 
                    case BinarySaveDataType.pirate_faction_specific:
                        fc = new PirateFactionRev2(p, w, r, 4);
                        break;
                    case BinarySaveDataType.freelance_faction_specific:
                        fc = new FreelancerFactionRev2(p, w, r, 5);
                        break;
                    case BinarySaveDataType.derelict_faction_specific:
                        fc = new DerelictFactionRev2(p, w, r, 7);
                        break;
                    case BinarySaveDataType.friendly_pirate_faction_specific:
                        fc = new FriendlyPirateFaction(p, w, r, 8);
                        break;
                    default:
                        break;
                }
            }
            // postLoad runs only when a controller was actually built, after its constructor has
            // finished reading.
            if (fc != null)
                fc.postLoad();
            return fc;
        }

        public void writeFlotillaData(BinaryWriter w)
        {
            // Layout: an int count and that many ulong ids, then an int count of special
            // flotillas, each written as a ulong key, an int point count and X then Y as ints per
            // point. One id plus one special flotilla with 2 points takes 4 + 8 + 4 + 8 + 4 + 16 =
            // 44 bytes.
            w.Write(flotillas.Count);
            foreach(ulong flot in flotillas)
            {
                w.Write(flot);
            }
            w.Write(specialFlotillas.Count);
            foreach(ulong unique in specialFlotillas.Keys)
            {
                w.Write(unique);
                List<Point> points = specialFlotillas[unique];
                w.Write(points.Count);
                foreach(Point p in points)
                {
                    w.Write(p.X);
                    w.Write(p.Y);
                }
            }

        }

        public void readFlotillaData(BinaryReader r)
        {
            // Both collections are cleared first, so reading replaces the current state instead of
            // adding to it; the read order must match writeFlotillaData exactly.
            flotillas.Clear();
            int count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                flotillas.Add(r.ReadUInt64());
            }
            specialFlotillas.Clear();
            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                ulong uni = r.ReadUInt64();
                int numPoints = r.ReadInt32();
                // The list is sized from the stored count before the points are read.
                List<Point> points = new List<Point>(numPoints);
                for (int j = 0; j < numPoints; j++)
                {
                    Point p = new Point(r.ReadInt32(), r.ReadInt32());
                    points.Add(p);
                }
                specialFlotillas[uni] = points;
            }
        }

        public virtual void writeFactionData(BinaryWriter w)
        {
            // Writes the same header key that loadFaction checks, followed by a type tag.
            w.Write(14u);
            w.Write((uint)BinarySaveDataType.factiondata_first_draft);
        }

        protected virtual void EnqueueShipRemoval(BattleSession session, Ship ship)
        {
            // A null ship is ignored; otherwise its id is despawned on the next update.
            if (ship != null)
                shipsToRemove.Enqueue(ship.id);
        }

    }
}
