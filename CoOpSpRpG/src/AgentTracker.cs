/*
 * Keeps track of every non-player agent the game knows and decides which of them appear in a
 * station's bar. Agents live once in a master list; the other lists and the dictionaries hold
 * references to those same objects and store them by name when saved. The binary writer and reader
 * walk the same sections in the same order, and loading resolves each saved name back to a loaded
 * agent. When a bar is opened, permanent residents, agents already seen there, waiting agents and
 * randomly surfaced hidden agents are merged into one list. Temporary passengers and a
 * quest-giving dealer can also be spawned into that list. Two calls, one before a set of stations
 * is replaced and one after, carry recorded placements over to the new station ids.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CoOpSpRpG
{
    /// <summary>
    /// Agents are matched by name as well as by reference: the add and place methods refuse a new
    /// object whose name is already taken, so a name maps to one object in allAgents.
    /// </summary>
    public class AgentTracker
    {
        /// <summary>
        /// Master list; every other collection here is filled, on load, only with agents found in
        /// this list by name.
        /// </summary>
        public List<NPCAgent> allAgents;
        /// <summary>
        /// Added to every bar list except the home base's; it is built fresh on construction and is
        /// not saved.
        /// </summary>
        public GenericBartender bartender;

        /// <summary>
        /// Crew the player has adopted; at the home base all of them are shown, elsewhere only
        /// those named in the current team.
        /// </summary>
        public List<NPCAgent> unlockedFriends;
        /// <summary>
        /// Agents that can turn up at random in a bar whose grid point lies in their roam zone.
        /// </summary>
        List<NPCAgent> hiddenAgents;
        /// <summary>
        /// Agents currently placed at a station via agentLocations; update drops them once their
        /// roaming timer runs out.
        /// </summary>
        List<NPCAgent> seenAgents;
        /// <summary>
        /// Agents placed in a region by guaranteeInRegion; they join any non-home bar whose grid
        /// point lies in their zone, without a random roll.
        /// </summary>
        List<NPCAgent> waitingAgents;
        /// <summary>
        /// Names rather than objects, so a passenger is found even through a different instance;
        /// while any listed name is in a bar, no new passenger spawns there.
        /// </summary>
        List<string> temporaryAgents;

        /// <summary>
        /// Id of the station whose bar was last built; the random spawning step is skipped when the
        /// same station is opened twice in a row.
        /// </summary>
        public ulong lastVisited;

        public Dictionary<ulong, Dictionary<string, DialogueTree>> barConversations = new Dictionary<ulong, Dictionary<string, DialogueTree>>();

        /// <summary>
        /// Station id to the agents that always appear in that station's bar.
        /// </summary>
        Dictionary<ulong, List<NPCAgent>> agentPopulation;
        /// <summary>
        /// Agent to the station id where it is currently shown; an agent with no entry reports
        /// location 0 from agentLocation.
        /// </summary>
        Dictionary<NPCAgent, ulong> agentLocations;
        /// <summary>
        /// Agent to a zone name passed to BACKDROP.getPointList to get the grid points where the
        /// agent may appear.
        /// </summary>
        Dictionary<NPCAgent, string> agentRoamZones;

        /// <summary>
        /// Optional filter: a hidden agent with an entry only surfaces at economy nodes whose type
        /// is in its list; no entry means any type.
        /// </summary>
        Dictionary<NPCAgent, List<EconomicStationType>> agentStationTypes;

        public AgentTracker()
        {
            agentPopulation = new Dictionary<ulong, List<NPCAgent>>();
            agentLocations = new Dictionary<NPCAgent, ulong>();
            agentRoamZones = new Dictionary<NPCAgent, string>();

            allAgents = new List<NPCAgent>();
            seenAgents = new List<NPCAgent>();
            hiddenAgents = new List<NPCAgent>();
            waitingAgents = new List<NPCAgent>();
            unlockedFriends = new List<NPCAgent>();
            temporaryAgents = new List<string>();

            bartender = new GenericBartender();
            agentStationTypes = new Dictionary<NPCAgent, List<EconomicStationType>>();
        }

        /// <summary>
        /// Builds the empty dictionaries first because readData2 fills them but only assigns new
        /// instances to the lists and to agentStationTypes.
        /// </summary>
        public AgentTracker(BinaryReader r)
        {
            agentPopulation = new Dictionary<ulong, List<NPCAgent>>();
            agentLocations = new Dictionary<NPCAgent, ulong>();
            agentRoamZones = new Dictionary<NPCAgent, string>();

            agentStationTypes = new Dictionary<NPCAgent, List<EconomicStationType>>();

            bartender = new GenericBartender();

            readData2(r);
        }

        /// <summary>
        /// Reads the sections in exactly the order writeData writes them; any change to one must be
        /// mirrored in the other or every later section is misread.
        /// </summary>
        void readData2(BinaryReader r)
        {
            lastVisited = r.ReadUInt64();

            int size = r.ReadInt32();
            // The count is only a capacity hint, since null and duplicate-named agents are
            // skipped.
            allAgents = new List<NPCAgent>(size);
            for (int i = 0; i < size; i++)
            {
                NPCAgent npcA = AGENTBAG.readAgent(r);
                bool add = false;
                if (npcA != null)
                {
                    add = true;
                    foreach (NPCAgent act1 in allAgents)
                    {
                        // A second agent with the same name is dropped, so later name lookups
                        // resolve to the first one read.
                        if (npcA.name == act1.name)
                            add = false;
                    }
                }

                if (add)
                    allAgents.Add(npcA);
            }

            size = r.ReadInt32();
            unlockedFriends = new List<NPCAgent>(size);
            string name;
            // Each saved name is matched against allAgents; a name with no loaded agent is read
            // and discarded, keeping the stream aligned.
            for (int i = 0; i < size; i++)
            {
                name = r.ReadString();

                foreach (NPCAgent act in allAgents)
                {
                    if (act.name == name)
                        unlockedFriends.Add(act);
                }
            }

            size = r.ReadInt32();
            hiddenAgents = new List<NPCAgent>(size);
            for (int i = 0; i < size; i++)
            {
                name = r.ReadString();

                foreach (NPCAgent act in allAgents)
                {
                    if (act.name == name)
                        hiddenAgents.Add(act);
                }
            }

            size = r.ReadInt32();
            seenAgents = new List<NPCAgent>(size);
            for (int i = 0; i < size; i++)
            {
                name = r.ReadString();

                foreach (NPCAgent act in allAgents)
                {
                    if (act.name == name)
                        seenAgents.Add(act);
                }
            }

            size = r.ReadInt32();
            waitingAgents = new List<NPCAgent>(size);
            for (int i = 0; i < size; i++)
            {
                name = r.ReadString();

                foreach (NPCAgent act in allAgents)
                {
                    if (act.name == name)
                        waitingAgents.Add(act);
                }
            }

            size = r.ReadInt32();
            // Each entry is a name followed by a station id; both are read even when the name
            // matches nothing.
            for (int i = 0; i < size; i++)
            {
                name = r.ReadString();
                ulong loc = r.ReadUInt64();

                foreach (NPCAgent act in allAgents)
                {
                    if (act.name == name)
                        agentLocations[act] = loc;
                }
            }

            size = r.ReadInt32();
            for (int i = 0; i < size; i++)
            {
                name = r.ReadString();
                string zone = r.ReadString();

                foreach (NPCAgent act in allAgents)
                {
                    if (act.name == name)
                        agentRoamZones[act] = zone;
                }
            }

            size = r.ReadInt32();
            // Each entry is a station id, a count, then that many names, so the inner count must
            // be read before the names.
            for (int i = 0; i < size; i++)
            {
                ulong id = r.ReadUInt64();

                if (!agentPopulation.ContainsKey(id))
                    agentPopulation[id] = new List<NPCAgent>();

                int s2 = r.ReadInt32();
                for (int j = 0; j < s2; j++)
                {
                    name = r.ReadString();

                    foreach (NPCAgent act in allAgents)
                    {
                        if (act.name == name)
                            agentPopulation[id].Add(act);
                    }
                }
            }

            temporaryAgents = new List<string>();
            // Stored as plain names, so no lookup is needed.
            size = r.ReadInt32();
            for (int i = 0; i < size; i++)
            {
                name = r.ReadString();
                temporaryAgents.Add(name);
            }

            agentStationTypes = new Dictionary<NPCAgent, List<EconomicStationType>>();
            // Each entry is a name, a count, then that many enum values written as 32-bit unsigned
            // integers.
            size = r.ReadInt32();
            for (int i = 0; i < size; i++)
            {
                name = r.ReadString();
                List<EconomicStationType> look = new List<EconomicStationType>();
                int ss = r.ReadInt32();
                for (int j = 0; j < ss; j++)
                {
                    look.Add((EconomicStationType)r.ReadUInt32());
                }


                NPCAgent agent = getAgent(name);
                if (agent != null)
                {
                    agentStationTypes[agent] = look;
                }
            }

            // Consumes the trailing boolean that writeData always writes as false.
            r.ReadBoolean();
        }
        /// <summary>
        /// Writes the sections in the order readData2 expects: full agent data once in allAgents,
        /// then only names everywhere else, so loading can relink references.
        /// </summary>
        public void writeData(BinaryWriter w)
        {
            w.Write(lastVisited);

            w.Write(allAgents.Count);
            foreach (NPCAgent npc in allAgents)
            {
                // Each agent serializes itself; AGENTBAG.readAgent must be able to read back what
                // this writes.
                npc.writeData(w);
            }

            w.Write(unlockedFriends.Count);
            foreach (NPCAgent act in unlockedFriends)
            {
                w.Write(act.name);
            }

            w.Write(hiddenAgents.Count);
            foreach (NPCAgent act in hiddenAgents)
            {
                w.Write(act.name);
            }

            w.Write(seenAgents.Count);
            foreach (NPCAgent act in seenAgents)
            {
                w.Write(act.name);
            }

            w.Write(waitingAgents.Count);
            foreach (NPCAgent act in waitingAgents)
            {
                w.Write(act.name);
            }

            w.Write(agentLocations.Keys.Count);
            foreach (NPCAgent act in agentLocations.Keys)
            {
                w.Write(act.name);
                w.Write(agentLocations[act]);
            }

            w.Write(agentRoamZones.Keys.Count);
            foreach (NPCAgent act in agentRoamZones.Keys)
            {
                w.Write(act.name);
                w.Write(agentRoamZones[act]);
            }

            w.Write(agentPopulation.Keys.Count);
            foreach (ulong id in agentPopulation.Keys)
            {
                w.Write(id);
                List<NPCAgent> list = agentPopulation[id];
                w.Write(list.Count);
                foreach (NPCAgent act in list)
                {
                    w.Write(act.name);
                }
            }

            w.Write(temporaryAgents.Count);
            foreach (string s in temporaryAgents)
            {
                w.Write(s);
            }

            w.Write(agentStationTypes.Count);
            foreach (NPCAgent a in agentStationTypes.Keys)
            {
                w.Write(a.name);
                List<EconomicStationType> look = agentStationTypes[a];
                w.Write(look.Count);
                foreach (EconomicStationType e in look)
                {
                    w.Write((UInt32)e);
                }
            }

            // Trailing flag read and ignored by readData2.
            w.Write(false);
        }

        /// <summary>
        /// Advances the roaming timer of each seen agent and removes the first one whose timer
        /// passes timeTillRoam.
        /// </summary>
        public void update(float elapsed)
        {
            foreach (NPCAgent act in seenAgents)
            {
                act.roamingTimer += elapsed;
                if (act.roamingTimer > act.timeTillRoam)
                {
                    seenAgents.Remove(act);
                    // Leaving the loop is required because removing from a list during foreach
                    // invalidates its enumerator; any other expired agents are removed on later
                    // calls, one per call.
                    break;
                }
            }

        }

        /// <summary>
        /// Station id to the position of the station being replaced; null when no replacement is
        /// pending.
        /// </summary>
        Dictionary<ulong, Vector2> stationSwaps = null;
        /// <summary>
        /// Records the position only when some agent is located at the station or it has a
        /// population, so stations with no agents are not tracked.
        /// </summary>
        public void stationReplacementStarted(ulong id, Vector2 spot)
        {
            foreach (NPCAgent act in agentLocations.Keys)
            {
                if (agentLocations[act] == id)
                {
                    if (stationSwaps == null)
                        stationSwaps = new Dictionary<ulong, Vector2>();
                    stationSwaps[id] = spot;
                }
            }

            if (agentPopulation.ContainsKey(id))
            {
                if (stationSwaps == null)
                    stationSwaps = new Dictionary<ulong, Vector2>();
                stationSwaps[id] = spot;
            }
        }

        /// <summary>
        /// Matches each recorded station to the actor in pop nearest its old position and moves the
        /// agents over to that actor's id.
        /// </summary>
        public void stationReplacementsCompleted(List<WorldActor> pop)
        {
            //adjusts locations
            if (stationSwaps != null)
            {
                foreach (ulong id in stationSwaps.Keys)
                {
                    Vector2 swap = stationSwaps[id];

                    // Starting distance bound: an actor is chosen only if it is closer than this,
                    // and the closest one wins.
                    float dist = 3000000f;
                    WorldActor swapper = null;
                    foreach (WorldActor act in pop)
                    {
                        float f = Vector2.Distance(act.position, swap);
                        if (f < dist)
                        {
                            swapper = act;
                            dist = f;
                        }
                    }

                    if (swapper != null)
                    {
                        // An id recorded only through agentLocations has no population entry to
                        // move.
                        if (agentPopulation.ContainsKey(id))
                            agentPopulation[swapper.id] = agentPopulation[id];
                        foreach (NPCAgent a in agentLocations.Keys)
                        {
                            if (agentLocations[a] == id)
                                agentLocations[a] = swapper.id;
                        }
                    }

                    // The old id's population entry is dropped whether or not a replacement was
                    // found, so agents listed only there are lost if no actor qualifies.
                    agentPopulation.Remove(id);
                }
            }
            // Cleared so the next replacement starts with no recorded stations.
            stationSwaps = null;
        }

        /// <summary>
        /// Compares names, so a different object with the same name still counts as unlocked.
        /// </summary>
        public bool containsUnlock(string name)
        {
            foreach (NPCAgent act in unlockedFriends)
            {
                if (act.name == name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Posts an alert and then, for each agent with that name, takes it out of the roaming,
        /// hidden and waiting sets and adds it to the crew once.
        /// </summary>
        public void adoptAgent(string name)
        {
            SCREEN_MANAGER.alerts.Enqueue("Crew unlocked: " + name);
            foreach (NPCAgent act in allAgents)
            {
                if (act.name == name)
                {
                    agentRoamZones.Remove(act);
                    hiddenAgents.Remove(act);
                    waitingAgents.Remove(act);
                    if (!unlockedFriends.Contains(act))
                        unlockedFriends.Add(act);
                }
            }
        }

        public bool containsAgent(string name)
        {
            foreach (NPCAgent a in allAgents)
            {
                if (a.name == name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// If another agent with the same name is already tracked, nothing is placed; otherwise the
        /// agent becomes a hidden agent roaming the given zone.
        /// </summary>
        public void placeHiddenAgent(NPCAgent agent, string hidingSpot)
        {
            if (!allAgents.Contains(agent))
            {
                foreach (NPCAgent act in allAgents)
                {
                    if (act.name == agent.name)
                        return;
                }
                allAgents.Add(agent);
            }

            agentRoamZones[agent] = hidingSpot;
            hiddenAgents.Add(agent);
        }
        /// <summary>
        /// Same as the two-argument placement, plus a station type filter that limits where the
        /// hidden agent may surface.
        /// </summary>
        public void placeHiddenAgent(NPCAgent agent, string hidingSpot, List<EconomicStationType> filter)
        {
            if (!allAgents.Contains(agent))
            {
                foreach (NPCAgent act in allAgents)
                {
                    if (act.name == agent.name)
                        return;
                }
                allAgents.Add(agent);
            }
            agentRoamZones[agent] = hidingSpot;
            hiddenAgents.Add(agent);

            agentStationTypes[agent] = filter;
        }
        /// <summary>
        /// Adds the agent to the station's permanent list, creating the list on first use and
        /// skipping an agent already in it.
        /// </summary>
        public void placePerminantAgent(ulong stationID, NPCAgent agent)
        {
            if (!allAgents.Contains(agent))
            {
                foreach (NPCAgent act in allAgents)
                {
                    if (act.name == agent.name)
                        return;
                }
                allAgents.Add(agent);
            }
            if (!agentPopulation.ContainsKey(stationID))
                agentPopulation[stationID] = new List<NPCAgent>();

            if (!agentPopulation[stationID].Contains(agent))
                agentPopulation[stationID].Add(agent);
        }

        /// <summary>
        /// Waiting agents appear without a random roll, so this ensures the agent shows up in any
        /// non-home bar inside the region.
        /// </summary>
        public void guaranteeInRegion(string region, NPCAgent agent)
        {
            if (!allAgents.Contains(agent))
            {
                foreach (NPCAgent act in allAgents)
                {
                    if (act.name == agent.name)
                        return;
                }
                allAgents.Add(agent);
            }
            agentRoamZones[agent] = region;
            waitingAgents.Add(agent);
        }

        /// <summary>
        /// Adds only if neither this object nor another with the same name is already tracked.
        /// </summary>
        public void addAgent(NPCAgent agent)
        {
            if (!allAgents.Contains(agent))
            {
                foreach (NPCAgent act in allAgents)
                {
                    if (act.name == agent.name)
                        return;
                }
                allAgents.Add(agent);
            }
        }

        /// <summary>
        /// Removes the agent from every collection, including the master list, so it is neither
        /// saved nor found by name afterwards.
        /// </summary>
        public void deleteAgent(NPCAgent agent)
        {
            allAgents.Remove(agent);
            temporaryAgents.Remove(agent.name);
            unlockedFriends.Remove(agent);
            hiddenAgents.Remove(agent);
            seenAgents.Remove(agent);
            waitingAgents.Remove(agent);
            agentLocations.Remove(agent);
            agentRoamZones.Remove(agent);

            foreach (List<NPCAgent> list in agentPopulation.Values)
            {
                list.Remove(agent);
            }
        }

        /// <summary>
        /// Same removals as deleteAgent except allAgents, so the agent is still saved and found by
        /// getAgent, but no longer appears in any bar.
        /// </summary>
        public void hideAgent(NPCAgent agent)
        {
            temporaryAgents.Remove(agent.name);
            unlockedFriends.Remove(agent);
            hiddenAgents.Remove(agent);
            seenAgents.Remove(agent);
            waitingAgents.Remove(agent);
            agentLocations.Remove(agent);
            agentRoamZones.Remove(agent);

            foreach (List<NPCAgent> list in agentPopulation.Values)
            {
                list.Remove(agent);
            }
        }

        /// <summary>
        /// Returns the first agent with that name; when none exists it returns a new GenericAgent
        /// with that name that is not added to the tracker, so callers never get null.
        /// </summary>
        public NPCAgent getAgent(string name)
        {
            NPCAgent act = null;
            foreach (NPCAgent agent in allAgents)
            {
                if (agent.name == name)
                {
                    act = agent;
                    break;
                }
            }

            if (act == null)
                return new GenericAgent(name);

            return act;
        }

        /// <summary>
        /// Returns 0 when no agent with that name has a location.
        /// </summary>
        public ulong agentLocation(string name)
        {
            foreach (NPCAgent act in allAgents)
            {
                if (act.name == name && agentLocations.ContainsKey(act))
                    return agentLocations[act];
            }
            return 0;
        }

        /// <summary>
        /// Builds the bar's agent list in stages: permanent residents, agents already seen here,
        /// waiting agents whose zone covers the grid point, random extras, then crew and bartender;
        /// each is wrapped in a BarAgentDrawer.
        /// </summary>
        public List<BarAgentDrawer> getBarAgents(ulong stationID, Point grid)
        {
            List<NPCAgent> agents = new List<NPCAgent>();
            if (agentPopulation.ContainsKey(stationID))
            {
                foreach (NPCAgent agent in agentPopulation[stationID])
                {
                    agents.Add(agent);
                }
            }

            foreach (NPCAgent agent in seenAgents)
            {
                // Every path in this class that adds to seenAgents also sets agentLocations, which
                // this indexer lookup relies on.
                if (agentLocations[agent] == stationID && !agents.Contains(agent))
                    agents.Add(agent);
            }

            foreach (EconomyNode node in PLAYER.currentWorld.economy.nodes)
            {
                if (node.id == stationID)
                {
                    //add agents
                    foreach (NPCAgent agent in waitingAgents)
                    {
                        // Waiting agents never join at the home base; each one that joins is also
                        // marked seen and located here, so it stays on later visits until its
                        // roaming timer expires.
                        if (!agents.Contains(agent) && stationID != PLAYER.currentGame.homeBaseId && BACKDROP.getPointList(new Point(280, -200), agentRoamZones[agent]).Contains(grid))
                        {
                            agents.Add(agent);
                            seenAgents.Add(agent);
                            agentLocations[agent] = stationID;
                            agent.getStayDuration();
                        }
                    }
                }
            }

            // Random spawning is skipped at the home base and on a repeat visit to the same
            // station, and otherwise happens 80% of the time.
            if (stationID != PLAYER.currentGame.homeBaseId
                && stationID != lastVisited
                && RANDOM.chance(.8))
            {
                try
                {
                    foreach (EconomyNode node in PLAYER.currentWorld.economy.nodes)
                    {
                        if (node.id == stationID)
                        {
                            //milk the places for money
                            if ((agents.Count < 3 || RANDOM.chance(.1)))
                            {
                                List<NPCAgent> acts = new List<NPCAgent>();
                                foreach (NPCAgent act in hiddenAgents)
                                {
                                    if (!seenAgents.Contains(act))
                                    {
                                        List<Point> pl = BACKDROP.getPointList(new Point(280, -200), agentRoamZones[act]);
                                        if (pl.Contains(grid)
                                            && RANDOM.Next(pl.Count) == 0)
                                        {
                                            if (!agentStationTypes.ContainsKey(act)
                                                || agentStationTypes[act].Contains(node.type))
                                                acts.Add(act);
                                        }
                                    }
                                }

                                if (acts.Count > 1)
                                {
                                    // move is between 0 and acts.Count - 1, so with 3 candidates
                                    // 0, 1 or 2 are drawn and never all of them.
                                    int move = RANDOM.Next(acts.Count);
                                    for (int i = 0; i < move; i++)
                                    {
                                        int index = RANDOM.Next(acts.Count);

                                        NPCAgent act = acts[index];
                                        acts.RemoveAt(index);
                                        agents.Add(act);
                                        seenAgents.Add(act);
                                        agentLocations[act] = stationID;
                                        act.getStayDuration();
                                    }
                                }
                                else if (acts.Count > 0 && RANDOM.chance(.5))
                                {
                                    // A single candidate is shown only in this bar list and is not
                                    // marked seen or given a location, so it is not kept for later
                                    // visits.
                                    agents.Add(acts.First());
                                }
                            }

                            // Next(5) gives 0 to 4: 0 tries to spawn a passenger and 1 brings the
                            // shady dealer, each a 1 in 5 chance.
                            int ran = RANDOM.Next(5);
                            {
                                bool pass = ran == 0 || ran == 5;
                                if (CONFIG.debugQuests)
                                    pass = true;
                                if (pass)
                                {
                                    foreach (NPCAgent a in agents)
                                    {
                                        // Only one temporary passenger at a time: if any agent
                                        // already in this bar is a temporary, no new one is
                                        // created.
                                        if (temporaryAgents.Contains(a.name))
                                        {
                                            pass = false;
                                            break;
                                        }
                                    }
                                }

                                if (pass)
                                {
                                    // The current temporary names are passed in when the passenger
                                    // is created.
                                    GenericPassenger gp = new GenericPassenger(temporaryAgents);
                                    addAgent(gp);
                                    temporaryAgents.Add(gp.name);
                                    seenAgents.Add(gp);
                                    agentLocations[gp] = stationID;
                                    gp.getStayDuration();
                                    agents.Add(gp);
                                }

                                pass = ran == 1 || ran == 5;
                                if (pass)
                                {
                                    NPCAgent sh = getAgent("Shady Dealer");
                                    ShadyDealer shady = null;
                                    // getAgent returns a GenericAgent when no dealer exists, so
                                    // this test creates and tracks a new ShadyDealer in that case
                                    // too.
                                    if (!(sh is ShadyDealer))
                                    {
                                        shady = new ShadyDealer();
                                        addAgent(shady);
                                    }
                                    else
                                        shady = sh as ShadyDealer;
                                    shady.offersQuest = true;
                                    if (!agents.Contains(shady))
                                        agents.Add(shady);
                                    if (!seenAgents.Contains(shady))
                                        seenAgents.Add(shady);
                                    agentLocations[shady] = stationID;
                                    shady.getStayDuration();
                                }
                            }
                        }
                    }
                }
                catch
                {

                }
            }

            // Set after the spawning step so the next call for this same station skips it.
            lastVisited = stationID;

            if (stationID == PLAYER.currentGame.homeBaseId)
            {
                foreach (NPCAgent act in unlockedFriends)
                {
                    if (!agents.Contains(act))
                        agents.Add(act);
                }
            }
            else
            {
                agents.Add(bartender);
                // Outside the home base only crew named in the current team appear, in team name
                // order.
                for (int i = 0; i < PLAYER.currentGame.team.names.Length; i++)
                {
                    foreach (NPCAgent agent in unlockedFriends)
                    {
                        if (agent.name == PLAYER.currentGame.team.names[i])
                            agents.Add(agent);
                    }
                }
            }

            List<BarAgentDrawer> ret = new List<BarAgentDrawer>();

            foreach (NPCAgent act in agents)
            {
                BarAgentDrawer bad = new BarAgentDrawer(act);
                ret.Add(bad);
            }

            return ret;
        }
    }
}
