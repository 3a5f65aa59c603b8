/*
 * Restores a ship or station interior from saved CosmMetaData and then runs that interior each
 * frame. The interior state lives in shared fields: the tile grid, the smart nodes used for
 * walking, the bot colour map, the module lists and the byte-keyed crew dictionary. applyData
 * rebuilds crew, monsters, crystals, air, heat, ammunition, cargo, systems and engineering routes
 * from the saved arrays, in module order. updateViaRoot calls update and then updateTiles. update
 * handles queued crew arrivals, orders, security locks, rearming, self-destruct and shield
 * disabling. updateTiles applies queued pixel and energy changes and steps seven subsystem phases
 * on a fixed 0.2/7 time step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using System.Collections.Concurrent;

namespace CoOpSpRpG
{
    public partial class MicroCosm : Process, UpdateRoot
    {

        /// <summary>
        /// Loads saved state into this interior; a null argument leaves everything unchanged.
        /// Several saved arrays (reactorHeat, missiles, storage, systemsData, artifacts, goo) are
        /// matched by position against modules or systems in their current order, so they must have
        /// been written in that same order. Crew are loaded before the CrewManager is built, and
        /// crystals are assigned before addCrystals appends to them.
        /// </summary>
        public void applyData(CosmMetaData data)
        {
            if (data == null)
            {
                return;
            }
            

            // Counts living crew per faction, keyed by faction id, so the ship can be given the
            // majority faction further down.
            Dictionary<ulong, ulong> factions = new Dictionary<ulong, ulong>();

            if (data.crew != null)
            {
                // A saved crew array replaces the whole dictionary, including any crew already
                // present.
                crew = new ConcurrentDictionary<byte, Crew>();
                for (int i = 0; i < data.crew.Length; i++)
                {
                    Crew next = data.crew[i];
                    // Dead crew are still loaded and registered below, but they do not vote on the
                    // ship's faction.
                    if (next.state != CrewState.dead)
                    {
                        if (!factions.ContainsKey(next.faction))
                        {
                            factions[next.faction] = 1;
                        }
                        else
                        {
                            factions[next.faction]++;
                        }
                    }
                    next.currentCosm = this;
                    // nextCrewId moves to id + 1 only when the loaded id is not above it. For
                    // example, with nextCrewId 0 and ids 0, 1, 2 in order, it becomes 1, then 2,
                    // then 3. The byte cast wraps 255 + 1 to 0.
                    if (next.id <= nextCrewId)
                    {
                        nextCrewId = (Byte)(next.id + 1);
                    }
                    crew[next.id] = next;
                    // Calling goalFailed on every loaded member makes each one pick a fresh goal
                    // in this interior instead of resuming an old one.
                    next.goalFailed();
                }
            }
            // Unplaced crew have no stored position. Each one is dropped on the bottom-right
            // walking point of a random walkable tile and is always counted toward the faction
            // vote. These entries go into whatever crew dictionary exists at this point.
            if(data.unplacedCrew != null)
            {
                for (int i = 0; i < data.unplacedCrew.Length; i++)
                {
                    Crew next = data.unplacedCrew[i];
                    int spot = randomWalkableTile();
                    // randomWalkableTile returns -1 when no passable node exists; the loop then
                    // stops and the remaining unplaced crew are not loaded.
                    if (spot == -1)
                    {
                        next = null;
                        break;
                    }
                    next.position = walkingLocation(tiles[spot].botRight.index);

                    if (!factions.ContainsKey(next.faction))
                    {
                        factions[next.faction] = 1;
                    }
                    else
                    {
                        factions[next.faction]++;
                    }

                    next.currentCosm = this;
                    if (next.id <= nextCrewId)
                    {
                        nextCrewId = (Byte)(next.id + 1);
                    }
                    crew[next.id] = next;
                    next.goalFailed();
                }
            }

            // Picks the faction with the most members. Counts start at 1, so the initial ship.id
            // candidate is always replaced. On a tie, the faction reached first in key enumeration
            // wins, because only a strictly greater count replaces it.
            if (factions.Count > 0)
            {
                ulong id = ship.id;
                ulong amnt = 0;
                foreach (ulong fact in factions.Keys)
                {
                    if (factions[fact] > amnt)
                    {
                        id = fact;
                        amnt = factions[fact];
                    }
                }
                ship.faction = id;
            }

            // Built after the crew dictionary is final so the manager receives the loaded crew.
            manager = new CrewManager(this, crew);
            // Saved monsters either become the list or are appended to an existing one. The
            // respawn pass then walks the combined list.
            if (data.monsters != null)
            {
                if (monsters == null)
                {
                    monsters = data.monsters;
                }
                else
                {

                    foreach (Monster mon in data.monsters)
                    {
                        monsters.Add(mon);
                    }
                }

                foreach (Monster mon in monsters)
                {
                    // A monster is placed when it was never spawned. Mobile monsters (speed above
                    // 0) are also re-placed when the save is more than 3600 ticks old, so they do
                    // not stay where they were left.
                    if (!mon.spawned || (data.ticks > 3600f && mon.speed > 0))
                    {
                        mon.spawned = true;
                        int spot = randomWalkableTile();
                        if (spot == -1)
                        {

                            // With no walkable tile at all, the whole monster list is dropped.
                            monsters = null;
                            break;
                        }
                        mon.position = walkingLocation(tiles[spot].botRight.index);

                        // If the new spot is within the monster's detectRange of any portal's draw
                        // location, the monster is moved to another random tile once. The second
                        // identical pass gives it one more try, since the first move may also land
                        // near a portal.
                        if (portals != null)
                        {
                            foreach (InsideDockSpot por in portals)
                            {
                                if (Vector2.Distance(por.drawLoc, mon.position) < mon.detectRange)
                                {
                                    spot = randomWalkableTile();
                                    mon.position = walkingLocation(tiles[spot].botRight.index);
                                    break;
                                }
                            }
                        }

                        if (portals != null)
                        {
                            foreach (InsideDockSpot por in portals)
                            {
                                if (Vector2.Distance(por.drawLoc, mon.position) < mon.detectRange)
                                {
                                    spot = randomWalkableTile();
                                    mon.position = walkingLocation(tiles[spot].botRight.index);
                                    break;
                                }
                            }
                        }
                        // The final position becomes the monster's home point.
                        mon.spawnLocation = mon.position;
                    }
                }
            }

            if (data.crystals != null)
            {
                crystals = data.crystals;
            }
            // crystalTimer takes the saved tick count even when no crystal list was stored.
            crystalTimer = data.ticks;


            // Air is copied one value per tile by index, so the saved array is expected to have at
            // least tiles.Length entries.
            if (data.air != null)
            {
                for (int i = 0; i < tiles.Length; i++)
                {
                    tiles[i].air = data.air[i];
                }
            }

            // Heat values are consumed in order, one per reactor module, skipping all other module
            // types.
            if (data.reactorHeat != null)
            {
                int ind = 0;
                foreach (Module mod in modules)
                {
                    if (mod.type == ModuleType.reactor)
                    {
                        (mod as Reactor).heat = data.reactorHeat[ind];
                        ind++;
                    }
                }
            }

            // Replays heat dissipation for the time the save was away: dissopateHeat(0.2f) runs
            // about ticks / 0.2 times. For example, ticks of 2 gives about ten calls.
            float deltaTick = 0.19999701f;
            float elapsed = 0;
            while (elapsed < data.ticks)
            {
                dissopateHeat(0.2f);//allow time for homes and stuff to move to a point of steady-state.
                elapsed += deltaTick;
            }

            // Launchers and missile magazines share one running index into data.missiles, in
            // module order. A null entry leaves a launcher tube untouched but sets a magazine's
            // missile to null.
            if (data.missiles != null)
            {
                int ind = 0;
                foreach (Module mod in modules)
                {
                    if (mod.type == ModuleType.launcher)
                    {
                        if (data.missiles[ind] != null)
                        {
                            (mod as Launcher).tube.Enqueue(data.missiles[ind]);
                        }
                        ind++;
                    }
                    if (mod.type == ModuleType.missile_magazine)
                    {
                        (mod as MissileMagazine).missile = data.missiles[ind];
                        ind++;
                    }
                }

            }

            missileType = data.missileType;
            // The rearm flag is only set here; the actual refill happens in the next update call.
            if (data.reload)
            {
                rearm = true;
            }

            flickerOverride = data.flickering;

            // Clearing reload on the data object means the same CosmMetaData will not trigger a
            // second rearm if it is applied again.
            data.reload = false;

            // Adds up to addCrystals crystal monsters, only while a game is active. Candidate
            // tiles are those whose bot colour matches one fixed RGB triple.
            if (data.addCrystals > 0 && PLAYER.currentGame != null)
            {
                List<int> valids = new List<int>();

                for (int i = 0; i < bot.Length; i++)
                {
                    if (bot[i].R == 33 && bot[i].G == 19 && bot[i].B == 11)
                    {
                        valids.Add(i);
                    }
                }

                // Each crystal picks a candidate at random, so two crystals can share a tile. The
                // count is capped at the number of candidates.
                int amount = Math.Min(valids.Count, data.addCrystals);
                for (int i = 0; i < amount; i++)
                {
                    int index = valids[RANDOM.Next(valids.Count)];
                    // Converts a tile index to pixel coordinates on a 16-pixel grid. For example,
                    // with width 100, index 250 gives (800, 32).
                    Vector2 loc = new Vector2(16 * (index % width), 16 * (index / width));
                    crystals.Add(new CrystalMonster(loc));
                }
            }

            // count indexes data.storage by cargo bay, in module order.
            int count = 0;
            if (data.storage != null && data.storage.Length > 0)
            {
                // Items that cannot stay where they were saved: the saved loot, plus the contents
                // of any cargo bay that is not functioning. These are redistributed after the
                // first pass.
                List<InventoryItem> brokenStuff = new List<InventoryItem>();
                if(data.loot != null)
                {
                    foreach(InventoryItem it in data.loot)
                    {
                        brokenStuff.Add(it);
                    }
                }
                foreach (Module mod in modules)
                {
                    if (mod.type == ModuleType.cargo_bay)
                    {
                        CargoBay hold = mod as CargoBay;

                        if (data.storage[count] != null && data.storage[count].inventory != null)
                        {
                            // A working bay adopts its saved storage object as is. A broken bay's
                            // non-null items are queued for relocation instead.
                            if (hold.functioning)
                            {
                                hold.storage = data.storage[count];
                            }
                            else
                            {
                                foreach (InventoryItem it in data.storage[count].inventory)
                                {
                                    if (it != null)
                                    {
                                        brokenStuff.Add(it);
                                    }
                                }
                            }
                        }

                        count++;
                        // Stops once every saved storage entry has been matched to a bay.
                        if (data.storage != null && count >= data.storage.Length)
                        {
                            break;
                        }
                    }
                }
                if (brokenStuff.Count > 0)
                {
                    List<CargoBay> viableHolds = new List<CargoBay>();
                    foreach (Module mod in modules)
                    {
                        if (mod.type == ModuleType.cargo_bay)
                        {
                            viableHolds.Add(mod as CargoBay);
                        }
                    }
                    // Shuffling the bays spreads relocated items over a random order of holds
                    // instead of always filling the first one.
                    RANDOM.shuffle(ref viableHolds);
                    foreach (CargoBay hold in viableHolds)
                    {
                        if (hold.functioning && hold.storage != null)
                        {
                            // Fills the current hold in queue order until placeInFirstSlot reports
                            // no room, then moves to the next hold.
                            while (brokenStuff.Count > 0)
                            {
                                InventoryItem thing = brokenStuff.First();
                                if (!hold.storage.placeInFirstSlot(thing))
                                {
                                    break;
                                }
                                brokenStuff.Remove(thing);
                            }

                        }
                    }
                    // Whatever did not fit into any working hold is discarded here.
                    brokenStuff.Clear();
                }
            }

            if (data.systemsData != null)
            {
                int ind = 0;
                // Saved system data is matched to systems by position; null entries leave that
                // system untouched.
                foreach (TacticalSystem sys in systems)
                {
                    if (data.systemsData[ind] != null)
                    {
                        sys.readData(data.systemsData[ind]);
                    }
                    ind++;
                }
            }


            // data.routeLists is consumed from the front. Each engineering room takes routeCount
            // entries, and configure runs after each one is added. A null entry becomes an empty
            // three-slot array.
            if (data.routeLists != null)
            {
                foreach (EngineeringRoom eng in engineeringRooms)
                {
                    for (int k = 0; k < eng.routeCount; k++)
                    {
                        try
                        {
                            if (eng.pointLists == null)
                            {
                                eng.pointLists = new List<List<Point>[]>();
                            }
                            if (data.routeLists[0] == null)
                            {
                                eng.pointLists.Add(new List<Point>[3]);
                            }
                            else
                            {

                                eng.pointLists.Add(data.routeLists[0]);
                            }
                            data.routeLists.RemoveAt(0);
                            eng.configure();
                        }
                        catch
                        {
                            // When the saved list runs out, reading element 0 throws. The catch
                            // then ends this room's loop, and later rooms hit the same case.
                            break;
                        }
                    }
                }
            }

            // count is reused to index data.artifacts by artifact activator, in module order.
            count = 0;

            if (data.artifacts != null)
            {
                foreach (Module mod in modules)
                {
                    if (mod.type == ModuleType.artifact_activator)
                    {
                        ArtifactActivator currAct = mod as ArtifactActivator;

                        // Only a working activator with a saved inventory adopts the saved
                        // storage. Otherwise the slot is skipped but still counted.
                        if (data.artifacts[count] != null && data.artifacts[count].inventory != null && currAct.functioning)
                        {
                            currAct.storage = data.artifacts[count];
                        }
                        count++;
                        if (count >= data.artifacts.Length)
                        {
                            break;
                        }
                    }
                }
            }
            // Goo values are applied only when there is exactly one per module, so a save from a
            // differently built interior is ignored.
            if(data.goo != null && data.goo.Length == modules.Count)
            {
                for(int i = 0; i < modules.Count;i++)
                {
                    modules[i].goo = data.goo[i];
                }
            }
        }

        /// <summary>
        /// Finds a spawn point for arriving crew by trying, in order: tiles with either of two
        /// fixed marker colours, any tile of a bedroom module, any tile of a console-access module,
        /// and finally a random walkable tile. It returns Vector2.Zero when all of these fail.
        /// update treats Vector2.Zero as "no position yet".
        /// </summary>
        public Vector2 spotByBed()
        {

            for (int i = 0; i < length; i++)
            {
                if (bot[i].R == 255 && bot[i].G == 176 && bot[i].B == 107)
                {
                    // Takes the first node returned by a range-2 search around the marker tile and
                    // converts it to a walking position.
                    List<int> ans = findNearbyNodes(i, 2);
                    if (ans != null && ans.Count > 0)
                    {
                        int spot = ans.First();
                        return walkingLocation(spot);
                    }
                }
                if (bot[i].R == 255 && bot[i].G == 176 && bot[i].B == 108)
                {
                    List<int> ans = findNearbyNodes(i, 2);
                    if (ans != null && ans.Count > 0)
                    {
                        int spot = ans.First();
                        return walkingLocation(spot);
                    }
                }
                // TILEBAG resolves the module from the tile's bot colour. A non-null result is
                // treated as the module's anchor tile, whose layout offsets are in mod.tiles.
                Module mod = TILEBAG.getModule(bot[i]);

                if (mod != null && mod.type == ModuleType.bedroom)
                {
                    for (int j = 0; j < mod.tiles.Length; j++)
                    {
                        // Module tile offsets are in pixels; dividing by 16 gives tile steps. For
                        // example, offset (32, 16) at anchor index 250 with width 100 gives h = 2
                        // + 100 + 250 = 352.
                        int xOff = mod.tiles[j].X / 16;
                        int yOff = (mod.tiles[j].Y / 16) * width;
                        int h = xOff + yOff + i;
                        // Accepts the tile only if h is inside the grid, the column offset stays
                        // within the anchor's row so it does not wrap to the next row, and the
                        // tile is not blocking.
                        if (h > 0 && h < length && ((i % width) + xOff) < width && ((i % width) + xOff) >= 0 && !tiles[h].blocking)
                        {
                            List<int> ans = findNearbyNodes(h, 2);
                            if (ans != null && ans.Count > 0)
                            {
                                int spot = ans.First();
                                return walkingLocation(spot);
                            }
                        }
                    }
                }


            }
            // Second pass, reached only when no marker or bedroom tile produced a node. It applies
            // the same offset and bounds rules to console-access modules.
            for (int i = 0; i < length; i++)
            {
                Module mod = TILEBAG.getModule(bot[i]);

                if (mod != null && mod.type == ModuleType.Console_Access)
                {
                    for (int j = 0; j < mod.tiles.Length; j++)
                    {
                        int xOff = mod.tiles[j].X / 16;
                        int yOff = (mod.tiles[j].Y / 16) * width;
                        int h = xOff + yOff + i;
                        if (h > 0 && h < length && ((i % width) + xOff) < width && ((i % width) + xOff) >= 0 && !tiles[h].blocking)
                        {
                            List<int> ans = findNearbyNodes(h, 2);
                            if (ans != null && ans.Count > 0)
                            {
                                int spot = ans.First();
                                return walkingLocation(spot);
                            }
                        }
                    }
                }


            }


            // Last resort: a random walkable tile, taking the first passable of its four sub-nodes
            // in the order bottom-right, bottom-left, top-right, top-left.
            int bob = randomWalkableTile();

            if (bob >= 0 && bob < length)
            {
                if (tiles[bob] != null)
                {
                    ModTile t = tiles[bob];
                    if (t.botRight != null && t.botRight.passable)
                    {
                        return walkingLocation(t.botRight.index);
                    }
                    if (t.botLeft != null && t.botLeft.passable)
                    {
                        return walkingLocation(t.botLeft.index);
                    }
                    if (t.topRight != null && t.topRight.passable)
                    {
                        return walkingLocation(t.topRight.index);
                    }
                    if (t.topLeft != null && t.topLeft.passable)
                    {
                        return walkingLocation(t.topLeft.index);
                    }
                }
            }

            return Vector2.Zero;
        }

        /// <summary>
        /// Random walking position for a crew member. It checks the four sub-nodes of a random
        /// walkable tile in the same order as spotByBed's fallback and returns Vector2.Zero when
        /// none qualifies.
        /// </summary>
        public Vector2 randomCrewLocation()
        {
            int bob = randomWalkableTile();

            if (bob >= 0 && bob < length)
            {
                if (tiles[bob] != null)
                {
                    ModTile t = tiles[bob];
                    if (t.botRight != null && t.botRight.passable)
                    {
                        return walkingLocation(t.botRight.index);
                    }
                    if (t.botLeft != null && t.botLeft.passable)
                    {
                        return walkingLocation(t.botLeft.index);
                    }
                    if (t.topRight != null && t.topRight.passable)
                    {
                        return walkingLocation(t.topRight.index);
                    }
                    if (t.topLeft != null && t.topLeft.passable)
                    {
                        return walkingLocation(t.topLeft.index);
                    }
                }
            }

            return Vector2.Zero;
        }

        /// <summary>
        /// Picks a random passable smart node. It starts at a random index and walks one step at a
        /// time in a random direction, wrapping around, while counting down a random skip count on
        /// each passable node. The node where the count reaches 0 is returned as its topLeft.X,
        /// which callers use as a tile index.
        /// </summary>
        public int randomWalkableTile()
        {
            // The skip count can exceed the number of passable nodes; wrapping then cycles over
            // them again. For example, with 3 passable nodes and count 4, the fifth passable node
            // visited (the second on the next cycle) is returned.
            int count = RANDOM.Next(smartNodes.Length - 0);
            int jump = RANDOM.Next(smartNodes.Length - 0);
            bool up = RANDOM.Next(2) == 1;
            int rounds = 0;
            while (true)
            {
                if (up)
                {
                    jump++;
                    if (jump >= smartNodes.Length)
                    {
                        jump = 0;
                        rounds++;
                        // rounds counts full wraps. When the array holds no passable node, the
                        // walk gives up after more than smartNodes.Length wraps and returns -1.
                        if (rounds > smartNodes.Length)
                        {
                            return -1;
                        }
                    }
                }
                else
                {
                    jump--;
                    if (jump < 0)
                    {
                        jump = smartNodes.Length - 1;
                        rounds++;
                        if (rounds > smartNodes.Length)
                        {
                            return -1;
                        }
                    }
                }

                if (smartNodes[jump] != null)
                {
                    if (smartNodes[jump].passable)
                    {
                        if (count == 0)
                        {
                            return smartNodes[jump].topLeft.X;
                        }
                        else
                        {
                            count--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A clone appears at the spawn offset of the first cloning vat found in module order, or
        /// otherwise at a random walkable tile.
        /// </summary>
        public Vector2 validClonePosition()
        {
            foreach (Module mod in modules)
            {
                if (mod.type == ModuleType.cloning_vat)
                {
                    return (mod as CloningVat).spawnOffset;
                }
            }
            return tileLocation(randomWalkableTile());
        }

        /// <summary>
        /// Looks for a tile with the crystal colour that is at least 48 units from every existing
        /// crystal. It writes that tile's location to result and returns true, or returns false
        /// with result at Vector2.Zero.
        /// </summary>
        public bool randomValidCrystalSpot(out Vector2 result)
        {
            bool hasFirst = false;
            int first = 0;
            int last = 0;
            result = Vector2.Zero;
            // First pass records the lowest and highest indices with the matching colour, bounding
            // where the random search starts.
            for (int i = 0; i < bot.Length; i++)
            {
                Color check = bot[i];
                if (check.R == 33 && check.G == 19 && check.B == 11)
                {
                    if (!hasFirst)
                    {
                        hasFirst = true;
                        first = i;
                    }
                    last = i;
                }
            }

            if (hasFirst)
            {
                // Starts at a random index between first and last, then scans forward one tile at
                // a time. It wraps to 0 at the end and stops after bot.Length steps, so every tile
                // is checked at most once.
                int index = first + RANDOM.Next(last - first);
                int count = 0;
                while (count < bot.Length)
                {
                    count++;
                    if (index >= bot.Length)
                    {
                        index = 0;
                    }

                    Color check = bot[index];
                    if (check.R == 33 && check.G == 19 && check.B == 11)
                    {
                        check = bot[index];
                        if (check.R == 33 && check.G == 19 && check.B == 11)
                        {
                            Vector2 loc = tileLocation(index);
                            bool choice = true;
                            foreach (CrystalMonster c in crystals)
                            {
                                // Rejects candidates closer than 48 units (three 16-pixel tiles)
                                // to any existing crystal.
                                if (Vector2.Distance(c.position, loc) < 48f)
                                {
                                    choice = false;
                                    break;
                                }
                            }
                            if (choice)
                            {
                                result = loc;
                                return true;
                            }
                        }
                    }
                    index += 1;
                }
            }
            return false;
        }

        public void playDecompress()
        {
            // Only increments a counter; whatever reads decompressCounter decides what to play.
            decompressCounter++;
        }

        /// <summary>
        /// Arrivals are queued rather than inserted directly. update places them at the start of
        /// its next call, where positions are checked against the node grid.
        /// </summary>
        public void addCrew(Crew toAdd)
        {
            crewToAdd.Enqueue(toAdd);
        }


        /// <summary>
        /// rootRef holds the parent only while this interior updates, and is cleared afterwards.
        /// watched is reset to false on every root-driven update, which turns off the damage
        /// particles in parseUpdates unless something sets it again.
        /// </summary>
        public void updateViaRoot(float elapsed, UpdateRoot parent)
        {
            rootRef = parent;
            watched = false;
            update(elapsed);
            updateTiles(elapsed);
            rootRef = null;
        }

        /// <summary>
        /// Per-frame logic. It always places queued crew, resets some nodes and handles goal
        /// failures. Orders, crew, bullets, locks, rearming, handles, self-destruct, explosions and
        /// shield timers run only when not paused.
        /// </summary>
        public void update(float elapsed)
        {
            Crew c;
            while (crewToAdd.TryDequeue(out c))
            {
                // A zero pending position means the caller gave none, so spotByBed picks one. Any
                // exception there is swallowed and the position stays zero.
                if (c.pendingPosition == Vector2.Zero)
                {
                    try
                    {
                        c.pendingPosition = spotByBed();
                    }
                    catch
                    {

                    }
                }
                c.currentCosm = this;
                bool gotPoint = false;
                int spotIndex = nodeAt(c.pendingPosition);
                // A position that maps to no node cannot be entered. The crew member is handed to
                // the ship as a corpse, and if it is the player the game returns to the EVA screen
                // with an alert.
                if (spotIndex == -1)
                {
                    c.currentCosm = null;
                    if (ship != null)
                    {
                        ship.newCorpses.Enqueue(c);
                    }
                    if (c == PLAYER.avatar)
                    {
                        SCREEN_MANAGER.goto_screen("EVA");
                        SCREEN_MANAGER.alerts.Enqueue("Entry failed. Entry location was not initially valid.");
                    }
                    continue;
                }
                else
                {
                    SmartNode node = smartNodes[spotIndex];
                    if (node != null && node.passable)
                    {
                        c.position = c.pendingPosition;
                        c.bbox.X = (int)c.position.X - (c.size / 2);
                        c.bbox.Y = (int)c.position.Y - (c.size / 2);
                        gotPoint = true;
                    }
                }
                // When the exact node is missing or blocked, the search widens from range 32 up to
                // 288 in steps of 16 (17 tries) around the pending tile and uses the first
                // passable node found.
                if (!gotPoint)
                {
                    float range = 32;
                    int index = (int)(c.pendingPosition.X / 16) + (int)(c.pendingPosition.Y / 16) * width;
                    while (!gotPoint && range < 300)
                    {

                        foreach (int i in findNearbyNodes(index, range))
                        {
                            if (smartNodes[i] != null && smartNodes[i].passable)
                            {
                                c.position = walkingLocation(i);
                                c.bbox.X = (int)c.position.X - (c.size / 2);
                                c.bbox.Y = (int)c.position.Y - (c.size / 2);
                                gotPoint = true;
                                break;
                            }
                        }
                        range += 16f;
                    }
                }
                if (gotPoint)
                {
                    // Clears path and goal so the crew member plans from its new position instead
                    // of following a route from another interior.
                    c.path = null;
                    c.goal = null;
                    c.positionDirty = true;


                    // Resolves id clashes by incrementing the id until it is free, so an arriving
                    // crew member never overwrites an existing entry.
                    while (crew.ContainsKey(c.id))
                    {
                        c.id++;
                    }
                    crew[c.id] = c;

                    // Only non-player crew of the ship's own faction join the manager's rotation;
                    // crew of other factions are added to the dictionary but not rotated.
                    if (!c.isPlayer)
                    {
                        if (c.faction == ship.faction)
                        {
                            manager.rotation.Enqueue(c);
                        }
                    }
                }
                else
                {
                    // Same failure handling as an invalid entry, except the corpse keeps the
                    // pending position as its location.
                    c.currentCosm = null;
                    if(ship != null)
                    {
                        c.position = c.pendingPosition;
                        ship.newCorpses.Enqueue(c);
                    }
                    if (c == PLAYER.avatar)
                    {
                        SCREEN_MANAGER.goto_screen("EVA");
                        SCREEN_MANAGER.alerts.Enqueue("Entry failed. Location is blocked.");
                    }
                }
            }

            resetSomeNodes();

            byte failed;
            // Goal failures reported through the queue are applied here, on the update thread. Ids
            // no longer in the dictionary are ignored.
            while (crewFailures.TryDequeue(out failed))
            {
                if (crew.ContainsKey(failed))
                {
                    crew[failed].goalFailed();
                }
            }


            if (!pause)
            {
                checkInputs();
                // With no crew and no arrivals waiting, the interior marks itself not alive. A
                // queued arrival keeps it alive for another frame.
                if (crew.Count > 0)
                {

                    updateCrew(elapsed);
                    updateBullets(elapsed);

                    if (manager != null)
                    {
                        manager.update(elapsed);
                    }
                }
                else if (crewToAdd.Count == 0)
                {
                    alive = false;
                }

                // Runs once per trigger, only for stations the player is on. Each visible portal
                // is locked when the docked ship is not the player team's ship and is neither
                // dead-faction nor player-faction; otherwise it is unlocked.
                if (triggerSecurityLocks && isStation && playerIsHere)
                {
                    if (PLAYER.currentTeam != null)
                    {
                        ulong val = PLAYER.currentTeam.ownedShip;
                        foreach (InsideDockSpot portal in portals)
                        {
                            if (portal.visible)
                            {
                                try
                                {
                                    if (portal.lockToUse.spot.docked.parent.id != val && portal.lockToUse.spot.docked.parent.faction != CONFIG.deadShipFaction && portal.lockToUse.spot.docked.parent.faction != CONFIG.playerFaction)
                                    {
                                        portal.lockToUse.locked = true;
                                    }
                                    else
                                    {
                                        portal.lockToUse.locked = false;
                                    }
                                }
                                catch
                                {
                                    // Any exception while following the docking chain, such as
                                    // nothing docked there, leaves that portal unlocked.
                                    portal.lockToUse.locked = false;
                                }
                            }
                        }
                    }
                }
                // Cleared whether or not the lock pass ran, so a trigger never carries over to a
                // later frame.
                triggerSecurityLocks = false;

                // Consumes the rearm flag set by applyData. It refills empty launchers and
                // magazines (size 1 gets the configured missileType, size 3 gets antimatter
                // siege), loads drill bores, fills powered modules and shields to capacity, and
                // sets powered mounts' goo to 1.
                if (rearm)
                {
                    rearm = false;
                    foreach (Module mod in modules)
                    {
                        if (mod.type == ModuleType.powered_mount)
                        {
                            (mod as PoweredTurretMount).goo = 1;
                        }
                        if (mod.type == ModuleType.launcher)
                        {
                            Launcher lun = mod as Launcher;
                            if (lun.tube.Count == 0)
                            {
                                if (lun.sizeCategory == 1)
                                {
                                    lun.tube.Enqueue(MISSILEBAG.createMissile(missileType));
                                }
                                if (lun.sizeCategory == 3)
                                {
                                    lun.tube.Enqueue(MISSILEBAG.createMissile(MissileType.antimatter_siege));
                                }
                            }
                        }
                        if (mod.type == ModuleType.missile_magazine)
                        {
                            MissileMagazine mag = mod as MissileMagazine;
                            if (mag.missile == null)
                            {
                                if (mag.sizeCategory == 1)
                                {
                                    mag.missile = MISSILEBAG.createMissile(missileType);
                                }
                                if (mag.sizeCategory == 3)
                                {
                                    mag.missile = MISSILEBAG.createMissile(MissileType.antimatter_siege);
                                }
                            }
                        }
                        if (mod.type == ModuleType.drill_bore)
                        {
                            (mod as DrillBore).loaded = true;
                        }

                        if (mod.type == ModuleType.powered_mount)
                        {
                            (mod as PoweredTurretMount).currentPower = (mod as PoweredTurretMount).capacity;
                        }
                        if (mod.type == ModuleType.capacitor)
                        {
                            (mod as Capacitor).currentPower = (mod as Capacitor).capacity;
                        }
                        if (mod.type == ModuleType.energy_use_activated)
                        {
                            (mod as EnergyUseActivate).currentPower = (mod as EnergyUseActivate).capacity;
                        }
                        if (mod.type == ModuleType.shield_emitter)
                        {
                            ShieldEmitter shield = mod as ShieldEmitter;
                            shield.currentPower = shield.capacity;
                            // Shield energy is refilled to storage times tempStore, not to a fixed
                            // capacity.
                            shield.shieldEnergy = shield.shieldStorage * shield.tempStore;
                        }
                        if (mod.type == ModuleType.Engine)
                        {
                            (mod as Engine).currentPower = (mod as Engine).capacity;
                        }
                    }

                    // Warhead converters are configured in a separate pass after every other
                    // module has been refilled.
                    foreach (Module mod in modules)
                    {
                        if (mod.type == ModuleType.warhead_converter)
                        {
                            (mod as WarheadConverter).configure();
                        }
                    }
                }

                if (handles != null)
                {
                    foreach (CosmHandle han in handles)
                    {
                        han.process(this, elapsed);
                    }
                }
                // A positive timer counts down. When it expires, or the interior stops being alive
                // first, selfDestruct(false) runs. Because the timer then sits at zero or below,
                // this block is skipped on later frames.
                if (selfDestructTimer > 0)
                {
                    selfDestructTimer -= elapsed;
                    if (selfDestructTimer <= 0 || !alive)
                    {
                        selfDestruct(false);
                    }
                }
                parseExplosions();
                if (shieldDisableTimer > 0)
                {
                    shieldDisableTimer -= elapsed;
                }
                float disableTime;
                // At most one queued disable time is read per frame, and it only extends the
                // timer, never shortens it. For example, a timer at 3 and a queued 2 leave it at
                // 3.
                if (shieldDisable.TryDequeue(out disableTime))
                {
                    if (disableTime > shieldDisableTimer)
                    {
                        shieldDisableTimer = disableTime;
                    }
                }
            }

        }

        /// <summary>
        /// With now set, it sets the health alpha of every power, life-support and airlock tile to
        /// 0, runs each tile's health check, and publishes the batch to the cosm. Otherwise it sets
        /// random fire and random amounts on power and life-support tiles and publishes the batch
        /// to the server. The SpriteUpdate is created lazily so nothing is published when there are
        /// no tiles.
        /// </summary>
        private void selfDestruct(bool now)
        {
            SpriteUpdate sup = null;
            if (now)
            {
                foreach (Powered mod in power)
                {
                    foreach (ModTile tile in mod.tiles)
                    {
                        if (sup == null)
                        {
                            sup = new SpriteUpdate();
                        }
                        // Each entry records the tile's current alpha before it is set to 0.
                        sup.add(tile.X, false, true, tile.A);
                        tile.A = 0;
                        tile.checkHealth();
                    }
                }
                foreach (Module mod in lifeSupport)
                {
                    foreach (ModTile tile in (mod as LifeSupport).tiles)
                    {
                        if (sup == null)
                        {
                            sup = new SpriteUpdate();
                        }
                        sup.add(tile.X, false, true, tile.A);
                        tile.A = 0;
                        tile.checkHealth();
                    }
                }
                foreach (Airlock mod in airlocks)
                {
                    foreach (ModTile tile in mod.tiles)
                    {
                        if (sup == null)
                        {
                            sup = new SpriteUpdate();
                        }
                        sup.add(tile.X, false, true, tile.A);
                        tile.A = 0;
                        tile.checkHealth();
                    }
                }
                if (sup != null)
                {
                    publisher.publishCosm(sup);
                }
            }
            else
            {
                foreach (Powered mod in power)
                {
                    foreach (ModTile tile in mod.tiles)
                    {
                        // Roughly one power tile in six gets a burning level from RANDOM.Next(4);
                        // each tile also gets an amount of 50 plus RANDOM.Next(150).
                        if (RANDOM.Next(6) == 0)
                        {
                            tile.burning = (Byte)RANDOM.Next(4);
                        }
                        if (sup == null)
                        {
                            sup = new SpriteUpdate();
                        }
                        sup.add(tile.X, false, true, (Byte)(RANDOM.Next(150) + 50));
                    }
                }
                foreach (Module mod in lifeSupport)
                {
                    foreach (ModTile tile in (mod as LifeSupport).tiles)
                    {
                        // Life-support tiles catch fire about one time in five and get a smaller
                        // amount, 30 plus RANDOM.Next(100).
                        if (RANDOM.Next(5) == 0)
                        {
                            tile.burning = (Byte)RANDOM.Next(4);
                        }
                        if (sup == null)
                        {
                            sup = new SpriteUpdate();
                        }
                        sup.add(tile.X, false, true, (Byte)(RANDOM.Next(100) + 30));
                    }
                }
                if (sup != null)
                {
                    publisher.publishServer(sup);
                }
            }


        }

        /// <summary>
        /// Resets the per-frame multipliers to neutral before updateStatuses runs, so each frame
        /// starts from the defaults. The heat-loss value uses the player's talent value only for
        /// the current cosm when the highQ talent is set.
        /// </summary>
        private void resetTempValues()
        {
            tempHeatCap = 1;
            tempRadCool = 1;
            tempReactMax = 1;
            tempReactEff = 1;
            tempShieldStore = 1;
            tempShieldCost = 1;
            tempIntegrity = 1;
            tempCapacitorCapacity = 1;
            tempHeatDelet = 0.01f;
            if (this == PROCESS_REGISTER.currentCosm)
            {
                if (PLAYER.talents.highQ)
                {
                    tempHeatDelet = PLAYER.talents.reactMaxHeatLost;
                }
            }
        }


        /// <summary>
        /// Admits queued effects that are not already present and whose OnEffectAdded returns true.
        /// It then updates all active effects and removes those whose update returned true. Removal
        /// goes through droppedStatus because the list cannot change while it is being enumerated.
        /// </summary>
        private void updateStatuses(float elapsed)
        {
            StatusEffect stat;
            while (newEffects.TryDequeue(out stat))
            {
                if (!status.Contains(stat))
                {
                    if (stat.OnEffectAdded(this))
                    {
                        status.Add(stat);
                    }
                }
            }
            foreach (StatusEffect effect in status)
            {
                if (effect.update(this, elapsed))
                {
                    droppedStatus.Add(effect);
                }
            }
            foreach (StatusEffect effect in droppedStatus)
            {
                status.Remove(effect);
            }
            droppedStatus.Clear();
        }

        /// <summary>
        /// Tile-level step, skipped while paused. Queued changes are applied first, then damage,
        /// then the temp values are reset and statuses updated, all before the phases run.
        /// </summary>
        public void updateTiles(float elapsed)
        {
            if (!pause)
            {
                parseUpdates();

                applyRandomDamage();

                applyStructureDamage();

                resetTempValues();

                updateStatuses(elapsed);

                powerTimer += elapsed;
                // Runs one subsystem phase per 0.2/7 seconds (about 0.0286) of accumulated time. A
                // full seven-phase cycle covers 0.2 seconds, matching the 0.2 each subsystem is
                // advanced by. At 60 frames per second, most frames run zero or one phase.
                while (powerTimer > 0.2f / 7)
                {
                    powerTimer -= 0.2f / 7;
                    phaseUpdate();
                    healthCheckUrgency++;
                }

                // A health check runs when one is flagged, or after more than 80 increments of
                // healthCheckUrgency. Phases alone reach that in about 81 × 0.0286 ≈ 2.3 seconds;
                // pixel updates add to it faster.
                if (check || healthCheckUrgency > 80)
                {
                    checkHealthCommit();
                    healthCheckUrgency = 0;
                }

                if (pathsCheck)
                {
                    preparePathsCommit();
                }
                if (breakCheckRequested)
                {
                    // Stations never run the break check; the request is just cleared.
                    if (isStation)
                    {
                        breakCheckRequested = false;
                    }
                    else
                    {
                        breakThread();
                    }
                }
                foreach (ArtifactActivator act in artifactActivators)
                {
                    act.update(elapsed);
                }
                animate(elapsed);
            }
        }

        public void animate(float elapsed)
        {
            foreach (Module mod in modules)
            {
                mod.animate(elapsed);
            }
        }

        /// <summary>
        /// Applies player input. It takes at most one queued left click per call and passes its
        /// tile to the crew manager. It then applies every pending per-crew order.
        /// </summary>
        public void checkInputs()
        {

            if (!leftClicks.IsEmpty && crew.Count() > 0)
            {
                int index = 0;
                leftClicks.TryDequeue(out index);
                if (index >= 0 && index < tiles.Length)
                {
                    manager.order(tiles[index]);
                }
            }

            if (orders.Count > 0)
            {
                // Each order is removed as it is read. Orders for crew that no longer exist, or
                // for tile values beyond the grid, are dropped.
                foreach (byte b in orders.Keys)
                {
                    uint val = 0;
                    if (orders.TryRemove(b, out val) && crew.ContainsKey(b))
                    {
                        if (val < (uint)tiles.Length)
                        {
                            bool assigned = false;
                            // A target tile inside a visible portal's valid tiles sends the crew
                            // member through that airlock instead of walking to the tile.
                            foreach (InsideDockSpot spot in portals)
                            {
                                if (spot.visible && spot.validTiles.Contains(val))
                                {

                                    crew[b].useAirlock(spot.lockToUse);
                                    assigned = true;
                                    break;
                                }
                            }
                            if (!assigned)
                            {
                                crew[b].setGoal(tiles[val]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Advances exactly one of seven phases per call and moves on to the next, returning to 0
        /// after phase 6. Each subsystem therefore runs once per seven calls with a 0.2 step.
        /// Stations skip power and floating text, life support, and air movement.
        /// </summary>
        public void phaseUpdate()
        {
            switch (phase)
            {
                case 0:
                    {
                        applySignitureRadius();

                        if (!isStation)
                        {
                            updatePower(0.2f);
                            processFloatyText();
                        }
                        phase = 1;
                        return;
                    }
                case 1:
                    {
                        updateFactories(0.2f);
                        dissopateHeat(0.2f);
                        updateSensors(0.2f);
                        phase = 2;
                        return;
                    }
                case 2:
                    {
                        updateCargo();
                        updateEngines(0.2f);
                        updateInhibitors(0.2f);
                        phase = 3;
                        return;
                    }
                case 3:
                    {
                        updateShields(0.2f);
                        phase = 4;
                        return;
                    }
                case 4:
                    {
                        if (!isStation)
                        {
                            updateLifeSupport(0.2f);
                        }
                        phase = 5;
                        return;
                    }
                case 5:
                    {
                        if (!isStation)
                        {
                            moveAirAround();
                        }
                        phase = 6;
                        return;
                    }
                case 6:
                    {
                        updateFire();
                        phase = 0;
                        return;
                    }
                default:
                    {
                        return;
                    }
            }
        }

        /// <summary>
        /// Advances every missile factory by the given step.
        /// </summary>
        private void updateFactories(float elapsed)
        {
            foreach (MissileFactory fact in factories)
            {
                fact.update(elapsed);
            }
        }

        /// <summary>
        /// Drains queues filled elsewhere: module activations, energy changes, and pixel health
        /// updates. If any pixel update was applied, it calls tryBreak.
        /// </summary>
        public void parseUpdates()
        {
            bool da = false;
            ModuleActivationUpdate update;
            while (publisher.activations.TryDequeue(out update))
            {
                update.module.activate(update.crew, this, update.target);
            }
            float diff;
            while (energyChanges.TryDequeue(out diff))
            {
                if (diff > 0)
                {
                    // A positive change tops up capacitors only. It starts at a random power
                    // module and wraps around, visiting each power module at most once. Whatever
                    // remains after one lap is lost.
                    int ind = RANDOM.Next(power.Count);

                    for (int i = 0; i < power.Count && diff > 0; i++)
                    {
                        if (ind == power.Count)
                        {
                            ind = 0;
                        }
                        if (power[ind].type == ModuleType.capacitor)
                        {
                            Capacitor pow = power[ind] as Capacitor;
                            float diffNeeded = pow.capacity - pow.currentPower;
                            if (diffNeeded > diff)
                            {
                                pow.currentPower += diff;
                                diff = 0;
                            }
                            else
                            {
                                if (diffNeeded > 0)
                                {
                                    pow.currentPower = pow.capacity;
                                    diff -= diffNeeded;
                                }
                            }
                        }
                        ind++;
                    }
                }
                else
                {
                    // A negative change drains any powered module in the same wrapping order. For
                    // example, with diff -30, a module holding 20 drops to 0 (diff becomes -10),
                    // and the next one holding 50 drops to 40.
                    int ind = RANDOM.Next(power.Count);

                    for (int i = 0; i < power.Count && diff < 0; i++)
                    {
                        if (ind == power.Count)
                        {
                            ind = 0;
                        }
                        Powered p = power[ind];
                        if (p.currentPower > -diff)
                        {
                            p.currentPower += diff;
                            diff = 0;
                        }
                        else
                        {
                            if (p.currentPower > 0)
                            {
                                diff += p.currentPower;
                                p.currentPower = 0;
                            }
                        }
                        ind++;
                    }
                }
            }

            SpriteUpdate up;
            while (publisher.toMicroCosm.TryDequeue(out up))
            {

                // Local counter that alternates per damage pixel, so a particle is emitted for
                // every second damaged pixel while the interior is watched. It hides the top
                // array, which is reached through this.top.
                uint top = 0;
                da = true;
                foreach (PixelUpdate pu in up.updates)
                {
                    uint ind = pu.startIndex;

                    if (pu.isTop)
                    {
                        if (pu.isDamage)
                        {
                            healthCheckUrgency++;
                            // Alpha serves as health: damage subtracts and clamps at 0, repair
                            // adds and clamps at 255. The sum is computed as an int, so 200 + 80
                            // clamps to 255 instead of wrapping.
                            if (this.top[ind].A >= pu.val)
                            {
                                this.top[ind].A -= pu.val;
                            }
                            else
                            {
                                this.top[ind].A = 0;
                            }
                        }
                        else
                        {
                            healthCheckUrgency++;
                            if (this.top[ind].A + pu.val >= 255)
                            {
                                this.top[ind].A = 255;
                            }
                            else
                            {
                                this.top[ind].A += pu.val;
                            }
                        }
                    }
                    else
                    {
                        if (pu.isDamage)
                        {
                            healthCheckUrgency++;
                            if (tiles[ind].A >= pu.val)
                            {
                                tiles[ind].A -= pu.val;
                            }
                            else
                            {
                                tiles[ind].A = 0;
                            }
                            // Tiles with U equal to 5 lose alpha without a health check or vacuum
                            // spread. Other tiles re-check health and spread vacuum once alpha
                            // falls below 50.
                            if (tiles[ind].U != 5)
                            {
                                tiles[ind].checkHealth();
                                if (tiles[ind].A < 50)
                                {
                                    spreadVaccume(ind);
                                }
                            }
                        }
                        else
                        {
                            healthCheckUrgency++;
                            if (tiles[ind].A + pu.val < 255)
                            {
                                tiles[ind].A += pu.val;
                            }
                            else
                            {
                                tiles[ind].A = 255;
                            }
                            tiles[ind].checkHealth();
                        }
                    }
                    if (watched && pu.isDamage)
                    {
                        if (top == 1)
                        {
                            // Particle coordinates are the tile's column and row times 2.
                            Vector3 locale = new Vector3(2 * (ind % width), 2 * (ind / width), 0);
                            PARTICLE.sigSystems[0].addParticle(locale, new Vector3(0.1f, 0.1f, 0), 0.12f, 0.4f);
                            top = 0;
                        }
                        else
                        {
                            top++;
                        }
                    }
                }
                // Each SpriteUpdate is recycled after its pixels are applied, so it must not be
                // used after dequeuing.
                up.recycle();
            }
            if (da)
            {
                tryBreak();
            }
        }

        /// <summary>
        /// True when any of neighbour slots 1, 3, 4 or 6 holds a tile with alpha above 0. A missing
        /// tile, or one whose checked neighbours are all null or at zero alpha, gives false.
        /// </summary>
        public bool hasNeighbors(int tileIndex)
        {
            if (tiles[tileIndex] == null)
            {
                return false;
            }
            ModTile r = tiles[tileIndex];
            ModTile c = r.neighbors[1];
            if (c != null && c.A > 0)
            {
                return true;
            }
            c = r.neighbors[3];
            if (c != null && c.A > 0)
            {
                return true;
            }
            c = r.neighbors[4];
            if (c != null && c.A > 0)
            {
                return true;
            }
            c = r.neighbors[6];
            if (c != null && c.A > 0)
            {
                return true;
            }
            return false;
        }
    }
}
