/*
 * Runs an open-ended quest that pays a growing reward for each destroyed relay station and places
 * guards near relays the player comes close to. Each constructor subscribes relayDeath to
 * EVENTS.relayStationDeath, and clearEventSubscriptions detaches it again. test rebuilds the
 * tooltip whenever tip is null, and spawns guards through populateRelay unless the session is
 * still on recentSpawn. relayDeath pays nextReward, raises it by a quarter and clears tip so that
 * the next test shows the new amount. Only nextReward is saved.
 */
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class SignalRelaysQuest : TriggerEvent
    {
        /// <summary>
        /// Credits paid for the next relay: 8000 for a new quest, then multiplied by 1.25 and
        /// truncated after each kill, giving 8000, 10000, 12500, 15625, 19531.
        /// </summary>
        private uint nextReward;
        /// <summary>
        /// Grid on which guards were last spawned; test skips spawning while the session is still
        /// on it.
        /// </summary>
        private Point recentSpawn;

        public SignalRelaysQuest()
        {
            nextReward = 8000;
            name = "kill_relays";
            EVENTS.relayStationDeath += relayDeath;
        }

        public SignalRelaysQuest(BinaryReader r)
        {
            recentSpawn = Point.Zero;
            name = "kill_relays";
            EVENTS.relayStationDeath += relayDeath;
            // Only nextReward is read, matching writeData; recentSpawn starts again at Point.Zero.
            nextReward = r.ReadUInt32();
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write(nextReward);
        }

        public override void clearEventSubscriptions()
        {
            EVENTS.relayStationDeath -= relayDeath;

        }

        public override bool test(float elapsed)
        {
            if (tip == null)
            {
                setTip();
                // On the call that rebuilds tip, test returns true at once and skips the spawn
                // check.
                return true;
            }
            if (PLAYER.currentSession != null && PLAYER.currentSession.grid != recentSpawn && PLAYER.currentShip != null && PLAYER.currentConsole != null && PLAYER.currentSession.valuesOfInterest != null)
            {
                for (int i = 0; i < PLAYER.currentSession.valuesOfInterest.Length; i++)
                {
                    // A relay counts when it lies within the console's view range plus 1500 of the
                    // player's ship.
                    if (PLAYER.currentSession.valuesOfInterest[i] == "ssc_relay"
                        && Vector2.Distance(PLAYER.currentSession.pointsOfInterest[i], PLAYER.currentShip.position) < PLAYER.currentConsole.viewRange + 1500)
                    {
                        // The loop keeps going after this, so every relay in range on this grid
                        // gets guards during the same call.
                        recentSpawn = PLAYER.currentSession.grid;
                        populateRelay(PLAYER.currentSession.pointsOfInterest[i]);
                    }
                }
            }
            return false;
        }

        private void setTip()
        {
            tip = new ToolTip();
            tip.tip = "Destroy relay stations";
            tip.description = "Blow up any SSC communication relay spy sattelites that you find on the map. The reward gets bigger every time you blow another one up.";
            tip.addStat("Next reward",SCREEN_MANAGER.formatCreditString(nextReward),false);
        }

        private void populateRelay(Vector2 spot)
        {
            //count enemy ships in the local area and only spawn a suitable number of enemies
            int maxEnemies = 2;
            // The budget starts at 2 and gains 1 for each division by 1.25 while r stays above
            // 8005. Examples: 8000 gives 2, 10000 gives 3, 12500 gives 4 and 15625 gives 5.
            for (float r = (float)nextReward; r > 8005; r /= 1.25f)
                maxEnemies++;

            // Every faction-3 ship within 2000 of the relay uses up one slot, so guards already
            // there reduce how many are added.
            foreach (Ship s in PLAYER.currentSession.allShips.Values)
            {
                if (s.faction == 3 && Vector2.Distance(spot,s.position) < 2000)
                {
                    maxEnemies--;
                }
            }

            // With no budget left nothing is spawned, not even the extra guard below.
            if (maxEnemies <= 0)
                return;

            //set up obsessive guardians
            while (maxEnemies > 0)
            {
                // Each pass spends the budget largest first: the 88 actor costs 5 only while more
                // than 5 remain, the 39 actor costs 2 while more than 2 remain, and the 33 actor
                // costs 1. Example with budget 4: the first pass spawns a 39 (leaving 2) and a 33
                // (leaving 1), and the second pass spawns a 33.
                if (maxEnemies > 5)
                {
                    WorldActor a = new WorldActor(88, 3, spot + RANDOM.squareVector(1500), 1);
                    a.grid = PLAYER.currentSession.grid;
                    ulong id = PLAYER.currentWorld.getUID();
                    a.id = id;
                    a.rotation = RANDOM.randomRotation();
                    // Each guard gets its own crew team, which owns the actor's id, treats the
                    // player faction as a threat and aims to kill enemies within 3000.
                    a.dominantTeam = new CrewTeam();
                    a.dominantTeam.ownedShip = id;
                    a.dominantTeam.threats.Add(CONFIG.playerFaction);
                    a.dominantTeam.goalType = ConsoleGoalType.kill_enemies;
                    a.dominantTeam.aggroRadius = 3000;
                    a.crewOutfitQuality = 9;
                    PLAYER.currentWorld.spawnActor(a);
                    maxEnemies -= 5;
                }
                if (maxEnemies > 2)
                {
                    WorldActor a = new WorldActor(39, 3, spot + RANDOM.squareVector(1500), 1);
                    a.grid = PLAYER.currentSession.grid;
                    ulong id = PLAYER.currentWorld.getUID();
                    a.id = id;
                    a.rotation = RANDOM.randomRotation();
                    a.dominantTeam = new CrewTeam();
                    a.dominantTeam.ownedShip = id;
                    a.dominantTeam.threats.Add(CONFIG.playerFaction);
                    a.dominantTeam.goalType = ConsoleGoalType.kill_enemies;
                    a.dominantTeam.aggroRadius = 3000;
                    a.crewOutfitQuality = 9;
                    PLAYER.currentWorld.spawnActor(a);
                    maxEnemies -= 2;
                }
                if (maxEnemies > 0)
                {
                    WorldActor a = new WorldActor(33, 3, spot + RANDOM.squareVector(1500), 1);
                    a.grid = PLAYER.currentSession.grid;
                    ulong id = PLAYER.currentWorld.getUID();
                    a.id = id; 
                    a.rotation = RANDOM.randomRotation();
                    a.dominantTeam = new CrewTeam();
                    a.dominantTeam.ownedShip = id;
                    a.dominantTeam.threats.Add(CONFIG.playerFaction);
                    a.dominantTeam.goalType = ConsoleGoalType.kill_enemies;
                    a.dominantTeam.aggroRadius = 3000;
                    a.crewOutfitQuality = 9;
                    PLAYER.currentWorld.spawnActor(a);
                    maxEnemies--;
                }
            }

            //one more for luck
            WorldActor f = new WorldActor(33, 3, spot + RANDOM.squareVector(1500), 1);
            f.grid = PLAYER.currentSession.grid;
            ulong idf = PLAYER.currentWorld.getUID();
            f.id = idf;
            f.rotation = RANDOM.randomRotation();
            f.dominantTeam = new CrewTeam();
            f.dominantTeam.ownedShip = idf;
            f.dominantTeam.threats.Add(CONFIG.playerFaction);
            f.dominantTeam.goalType = ConsoleGoalType.kill_enemies;
            f.dominantTeam.aggroRadius = 3000;
            f.crewOutfitQuality = 9;
            PLAYER.currentWorld.spawnActor(f);
        }

        private void relayDeath(ulong id)
        {
            //update session information
            if (PLAYER.currentSession.terrainInfo != null)
            {
                // Relabels every relay point in the terrain info as destroyed and copies the
                // labels back into the session, so test no longer finds those relays.
                PLAYER.currentSession.terrainInfo.replacePointValues("ssc_relay", "ssc_relay_destroyed");
                PLAYER.currentSession.valuesOfInterest = PLAYER.currentSession.terrainInfo.interestValues;
            }
            //remove it form the map
            bool known = false;
            Vector2 pos = new Vector2();
            // If the dead relay is still in allShips, only relay icons within a squared distance
            // of 1000 (about 31.6 units) of it are removed; otherwise every relay icon on this
            // grid is removed.
            if (PLAYER.currentSession.allShips.ContainsKey(id))
            {
                known = true;
                pos = PLAYER.currentSession.allShips[id].position;
            }
            List<WaywardExtensions.POEIcon> temp = PLAYER.currentWorld.getIcons(PLAYER.currentSession.grid);
            if (temp != null)
            {
                for (int i = 0; i < temp.Count; i++)
                {
                    if (temp[i].flag == "ssc_relay")
                    {
                        if (known)
                        {
                            if (Vector2.DistanceSquared(temp[i].position, pos) < 1000)
                            {
                                temp.Remove(temp[i]);
                                // Steps back so that the icon shifted into slot i is checked too.
                                i--;
                            }
                        }
                        else
                        {
                            temp.Remove(temp[i]);
                            i--;
                        }
                    }
                }
            }
            SCREEN_MANAGER.alerts.Enqueue("Relay destroyed: " + SCREEN_MANAGER.formatCreditString(nextReward) + " credits earned.");
            CHARACTER_DATA.credits += nextReward;
            // Example: 15625 * 1.25 = 19531.25, stored as 19531. Clearing tip just after this
            // makes the next test rebuild it showing the new amount.
            nextReward = (uint)(nextReward * 1.25);
            
            //remove existing tip object
            tip = null;
        }
    }

}
