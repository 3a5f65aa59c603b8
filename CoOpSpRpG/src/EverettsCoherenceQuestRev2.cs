/*
 * Runs a scripted quest as a state machine that advances through test(elapsed) on each update and
 * through scan events delivered to scanIcon. Scanning an icon flagged everett_r records its grid
 * and opens a first conversation near that anomaly, after which a randomly jittered arrow sends
 * the player searching. Scanning an icon flagged everett_b spawns a derelict ship with dead crew
 * at that spot. Once the player's current ship is that derelict, it is moved near the home grid,
 * and a chain of timed conversations, log entries and airlock changes runs until completeQuest is
 * called. The stage counter, flags, grids, ship position and ship id survive saves through
 * writeData and the BinaryReader constructor, which must keep the same field order.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// Holds all quest state in its own fields. The three flags pick which branch of test runs, and
    /// a single stage counter is reused by every branch, so what a stage number means depends on
    /// which flags are set.
    /// </summary>
    public class EverettsCoherenceQuestRev2  : TriggerEvent
    {
        /// <summary>
        /// Used as the quest name and as the key for the quest's green arrow, so the addGreenArrow
        /// and removeGreenArrow calls in this class all refer to the same arrow.
        /// </summary>
        public static string staticName = "everetts_coherence_rev2";

        /// <summary>
        /// The conversation most recently opened by one of the dialogue builders; the dialogue
        /// stages poll its removeMe flag. writeData does not save it, so a loaded quest starts with
        /// it null.
        /// </summary>
        private DialogueSelectRev2 dialogue;

        /// <summary>
        /// Set by the first scan of an everett_r icon; it turns on the anomaly effects and the
        /// opening conversation branch.
        /// </summary>
        bool found;
        /// <summary>
        /// Marks that the search phase has begun. While it is set, test runs the stage table with
        /// cases 0 to 14 and skips the branches for found and foundShip.
        /// </summary>
        bool foundEnd;
        /// <summary>
        /// Set when an everett_b icon is scanned and the derelict is spawned; scanIcon checks it so
        /// that a second ship is never spawned.
        /// </summary>
        bool foundShip;
        /// <summary>
        /// Grid the search arrow points into. It is set to startGrid shifted by two in X and in Y
        /// once the opening conversation closes.
        /// </summary>
        Point arrowGrid;
        /// <summary>
        /// Grid in which the everett_r icon was first scanned; the spark effects run only while the
        /// player's session is on this grid.
        /// </summary>
        Point startGrid;
        /// <summary>
        /// Grid and in-grid position of the scanned everett_b icon. The derelict is spawned there,
        /// and the ship arrow points there.
        /// </summary>
        Point endGrid;
        Vector2 shipLoc;
        /// <summary>
        /// Shared by the anomaly effects, which reset it every second while the player is on
        /// startGrid, and by the timed stages 3 to 11. It is not saved, so after a load any running
        /// delay starts again from zero.
        /// </summary>
        float timer;
        /// <summary>
        /// Counts toward the next random re-roll of the search arrow in stage 0; it is not saved.
        /// </summary>
        float timerWaypoint;
        /// <summary>
        /// Id of the spawned derelict. Stages 2, 6 and 11 compare it with the player's current ship
        /// id to check that the player's current ship is the derelict.
        /// </summary>
        UInt64 sid;

        /// <summary>
        /// Starts a fresh quest and subscribes scanIcon to scan events; clearEventSubscriptions
        /// undoes the subscription.
        /// </summary>
        public EverettsCoherenceQuestRev2()
        {
            this.name = staticName;
            EVENTS.iconScanned += new IconScannedEvent(scanIcon);
        }

        public override void clearEventSubscriptions()
        {
            // Removing a newly built delegate works because C# delegate equality compares the
            // target and the method, so it matches the delegate added in a constructor.
            EVENTS.iconScanned -= new IconScannedEvent(scanIcon);
        }

        /// <summary>
        /// Restores state in exactly the order writeData writes it: stage, the three flags, three
        /// grids as X then Y, the ship position, then the ship id. Changing one side without the
        /// other misreads every later field.
        /// </summary>
        public EverettsCoherenceQuestRev2(BinaryReader r)
        {
            this.name = staticName;
            this.stage = r.ReadUInt32();
            this.found = r.ReadBoolean();
            this.foundEnd = r.ReadBoolean();
            this.foundShip = r.ReadBoolean();
            this.arrowGrid = new Point(r.ReadInt32(), r.ReadInt32());
            this.startGrid = new Point(r.ReadInt32(), r.ReadInt32());
            this.endGrid = new Point(r.ReadInt32(), r.ReadInt32());
            this.shipLoc = new Vector2(r.ReadSingle(), r.ReadSingle());
            this.sid = r.ReadUInt64();

            // Subscribes even when the ship was already spawned before the save; the foundShip
            // check in scanIcon keeps the spawn from running again.
            EVENTS.iconScanned += new IconScannedEvent(scanIcon);
            // The arrow is not saved, so a loaded quest redraws whichever arrow its stage was
            // showing. The search waypoint offset is random, so it lands somewhere new after every
            // load.
            if (this.foundEnd && this.stage == 0) { this.setSearchWaypoint(); }
            else if (this.foundEnd && this.stage >= 2 && this.stage <= 8) { this.setShipWaypoint(); }
        }

        /// <summary>
        /// Writes only the persisted state. The timers, the open dialogue, the tooltip and the
        /// arrow are not written, and the BinaryReader constructor must read the same sequence.
        /// </summary>
        public override void writeData(BinaryWriter w)
        {
            w.Write(this.stage);
            w.Write(this.found);
            w.Write(this.foundEnd);
            w.Write(this.foundShip);
            w.Write(this.arrowGrid.X);
            w.Write(this.arrowGrid.Y);
            w.Write(this.startGrid.X);
            w.Write(this.startGrid.Y);
            w.Write(this.endGrid.X);
            w.Write(this.endGrid.Y);
            w.Write(this.shipLoc.X);
            w.Write(this.shipLoc.Y);
            w.Write(this.sid);
        }

        //poke icons until they notice us
        public override bool test(float elapsed)
        {
            // Until all three flags are set, the relevant icons have their seen flag cleared on
            // every update, for as long as their scans are still needed.
            if (!this.found || !this.foundShip || !this.foundEnd)
            {
                if (PLAYER.currentSession.icons != null)
                {
                    // everett_r icons are reset only until the anomaly is found. everett_b icons
                    // below are reset only while neither foundShip nor foundEnd is set.
                    if (!this.found)
                    {
                        for (int i = 0; i < PLAYER.currentSession.icons.Count; i++)
                        {
                            if (PLAYER.currentSession.icons[i].flag == "everett_r")
                            {
                                // The icon is changed through a copy and then put back at the same
                                // index, so the list keeps its order and count and the loop index
                                // stays valid.
                                POEIcon i1 = PLAYER.currentSession.icons[i];
                                i1.seen = false;
                                PLAYER.currentSession.icons.RemoveAt(i);
                                PLAYER.currentSession.icons.Insert(i, i1);
                            }
                        }
                    }
                    
                    if (!this.foundShip && !this.foundEnd)
                    {
                        for (int i = 0; i < PLAYER.currentSession.icons.Count; i++)
                        {
                            if (PLAYER.currentSession.icons[i].flag == "everett_b")
                            {
                                POEIcon i1 = PLAYER.currentSession.icons[i];
                                i1.seen = false;
                                PLAYER.currentSession.icons.RemoveAt(i);
                                PLAYER.currentSession.icons.Insert(i, i1);
                            }
                        }
                    }
                }
            }

            // Anomaly effects: while the player's session is on startGrid, one pulse fires per
            // second of accumulated elapsed time, using the first everett_r point of interest.
            if (this.found && PLAYER.currentSession.grid == this.startGrid)
            {
                this.timer += elapsed;
                // Example: with elapsed at 0.016 per update, 63 updates bring timer to 1.008 and
                // the pulse fires. The timer then restarts from zero and drops the excess.
                if (this.timer >= 1f)
                {
                    this.timer = 0f;

                    if (PLAYER.currentSession.pointsOfInterest != null)
                    {
                        // pointsOfInterest and valuesOfInterest are read with the same index, so
                        // the code expects them to be parallel arrays of equal length.
                        for (int i = 0; i < PLAYER.currentSession.pointsOfInterest.Length; i++)
                        {
                            if (PLAYER.currentSession.valuesOfInterest[i] == "everett_r")
                            {
                                Vector2 pos = PLAYER.currentSession.pointsOfInterest[i];
                                // Within 100 units of the anomaly, with a ship and a console
                                // present, the full effect plays: a large particle, an impulse,
                                // lightning and sparks on the ship. Farther away, only a smaller
                                // particle appears.
                                if (PLAYER.currentShip != null && PLAYER.currentConsole != null && Vector2.Distance(PLAYER.currentShip.position, pos) < 100f)
                                {
                                    PARTICLE.systems[10].addParticle(new Vector3(pos, 0f), 0.38f, 0.3f, 0f, 10000f, 1f, 4, 4);
                                    PLAYER.currentSession.doImpulse(100f, 2000000f, pos, PLAYER.currentSession.grid);

                                    // Terrain is queried in a 10000 by 10000 box centred on the
                                    // ship, which reaches 5000 units each way.
                                    SpaceTerrain[] terrains =  PLAYER.currentSession.terrain.GetItems(new Rectangle((int)(PLAYER.currentShip.position.X - 5000f), (int)(PLAYER.currentShip.position.Y - 5000f), 10000, 10000));
                                    // It is compared against Vector2.Distance, so it holds a
                                    // distance in world units. Its starting value of 1,000,000
                                    // acts as an upper limit, and closest stays null if no terrain
                                    // is returned.
                                    float distSqr = 1000000f;
                                    SpaceTerrain closest = null;
                                    foreach (SpaceTerrain t in terrains)
                                    {
                                        float d = Vector2.Distance(t.position, PLAYER.currentShip.position);
                                        if (d < distSqr)
                                        {
                                            distSqr = d;
                                            closest = t;
                                        }
                                    }

                                    // Without nearby terrain, only the bolt from the ship to the
                                    // anomaly is drawn.
                                    if (closest != null)
                                    {
                                        PARTICLE.ligSystems[0].CreateBolt(new Vector3(closest.randomEdgePixelSpot(), 0f), new Vector3(PLAYER.currentShip.randomEdgePixelSpot(), 0f), 20f, Color.LightBlue);
                                    }
                                    PARTICLE.ligSystems[0].CreateBolt(new Vector3(PLAYER.currentShip.randomEdgePixelSpot(), 0f), new Vector3(pos, 0f), 20f, Color.LightBlue);

                                    ChargeSpark cs = new ChargeSpark(PLAYER.currentShip, 1f);
                                    cs.charges = 1 + RANDOM.Next(4);
                                    PLAYER.currentSession.animations.Add(cs);
                                    cs.zap(Color.LightBlue, 0.05f, 40f);
                                }
                                else
                                {
                                    PARTICLE.systems[10].addParticle(new Vector3(pos, 0f), 0.38f, 0.3f, 0f, 1000f, 1f, 4, 4);
                                }

                                // Only the first everett_r point of interest is used for each
                                // pulse.
                                break;
                            }
                        }
                    }
                }
            }

            // Search and ship phase. Stage 0 waits for the player to come within console view
            // range of the everett_b point, stage 1 points the arrow at the ship, and stage 2
            // moves the player's ship once it is the derelict. Stages 3 to 14 alternate timed
            // delays with conversations until the quest completes.
            if (this.foundEnd)
            {
                switch (this.stage)
                {
                    case 0:
                        // Every 2.5 seconds the search arrow is re-rolled to a fresh random offset
                        // inside arrowGrid, so the marker wanders instead of staying on one spot.
                        this.timerWaypoint += elapsed;
                        if(this.timerWaypoint>=2.5f)
                        {
                            this.setSearchWaypoint();
                            this.timerWaypoint = 0f;
                        }
                      
                         if (PLAYER.currentSession.pointsOfInterest != null)
                        {
                             for (int i = 0; i < PLAYER.currentSession.pointsOfInterest.Length; i++)
                             {
                                if (PLAYER.currentSession.valuesOfInterest[i] == "everett_b")
                                {
                                    // Only the first everett_b entry is checked. If it is out of
                                    // range, the loop still breaks and the check repeats on the
                                    // next update.
                                    if (PLAYER.currentShip != null && PLAYER.currentConsole != null && Vector2.Distance(PLAYER.currentShip.position, PLAYER.currentSession.pointsOfInterest[i]) < PLAYER.currentConsole.viewRange)
                                    {
                                        this.foundDialogue();
                                        this.stage++;
                                    }
                                    break;
                                }
                            }
                                
                        }    
                        // Stage 0 returns true on every update, whether or not the ship was
                        // reached.
                        return true;

                    case 1:
                        // Dialogue stages wait until the open dialogue has marked itself removeMe,
                        // or go on at once if no dialogue exists, as after a load.
                        // Each dialogue pauses the session, so every one of these stages unpauses
                        // after it closes.
                        if (this.dialogue == null || this.dialogue.removeMe)
                        {
                            this.setShipWaypoint();
                            this.stage++;
                            PLAYER.currentSession.unpause();
                            return true;
                        }
                        break;

                    case 2:     //move ship out of way
                        // Stage 2 runs only once the player's current ship is the spawned derelict
                        // and a current cosm exists. Until then the quest waits here with the ship
                        // arrow showing.
                        if (PLAYER.currentShip != null && PLAYER.currentShip.id == this.sid && PROCESS_REGISTER.currentCosm != null)
                        {
                            // Undocking comes first, then every airlock of the current cosm is
                            // locked. They stay locked until stage 13 unlocks the airlocks of the
                            // cosm that is current then.
                            PLAYER.currentShip.performUndock(PLAYER.currentSession);

                            foreach (Airlock a in PROCESS_REGISTER.currentCosm.airlocks)
                            {
                                a.locked = true;
                            }
                                //move the ship

                            Point grid = new Point();
                            // The destination is offset from CONFIG.spHomeGrid by -2 in X and +1
                            // in Y; a home grid of (10, 10) sends the ship to (8, 11).
                            grid.X = CONFIG.spHomeGrid.X - 2;
                            grid.Y = CONFIG.spHomeGrid.Y + 1;

                            // The ship is removed from its old session before
                            // PLAYER.currentSession is replaced, then added to the new grid's
                            // session at position zero with a fly-in entry. Reversing these steps
                            // would call removeShip on the destination session instead.
                            PLAYER.currentSession.removeShip(PLAYER.currentShip);
                            PLAYER.currentShip.position = Vector2.Zero;
                            PLAYER.currentShip.grid = grid;
                            PLAYER.currentSession = PLAYER.currentWorld.getSession(grid);
                            PLAYER.currentSession.addLocalShip(PLAYER.currentShip, SessionEntry.flyin);
                            // The timer restarts so that stage 3's half-second delay counts from
                            // the move.
                            this.timer = 0f;
                            this.stage++;
                        }
                        break;

                    case 3:    //delay         
                        this.timer += elapsed;
                        if(this.timer >=0.5f)
                        {
                            // After 0.5 seconds the screen shake grows by 100 and a sound plays.
                            // The timer is reset so that stage 4's 3-second wait starts from zero.
                            PLAYER.shake += 100;
                            SCREEN_MANAGER.GameSounds[25].play();
                            this.timer = 0f;
                            this.stage++;
                            break;
                        }
                        break;
                       
                    case 4:
                        this.timer += elapsed;
                        // Stage 4 does not reset the timer; stage 5 does that when the
                        // conversation closes.
                        if(timer>=3.0f)
                        {
                            this.enterDialogue();
                            this.stage++;
                        }
                        break;

                    case 5:
                        if(this.dialogue == null || this.dialogue.removeMe)
                        {
                            this.stage++;
                            PLAYER.currentSession.unpause();
                            this.timer = 0;
                        }
                        break;

                    case 6:
                        this.timer += elapsed;
                        // Four seconds after the enter conversation closes, the flickerOverride
                        // set at spawn is turned off, but only if the player's current ship is
                        // still the derelict. The stage advances either way.
                        if(this.timer>=4f)
                        {
                            if(PROCESS_REGISTER.currentCosm != null && PLAYER.currentShip != null && PLAYER.currentShip.id == this.sid)
                            {
                                PROCESS_REGISTER.currentCosm.flickerOverride = false;
                            }
                            this.stage++;
                            this.timer = 0f;
                            break;
                        }
                        break;

                    case 7:
                        this.timer += elapsed;
                        // Four more seconds later the working conversation opens, and stage 8
                        // follows it with the first log.
                        if (timer >= 4f)
                        {
                            this.workingDialogue();
                            this.stage++;
                        }
                        break;

                    case 8:
                        if (this.dialogue == null || this.dialogue.removeMe)
                        {
                            this.stage++;
                            PLAYER.currentSession.unpause();
                            this.timer = 0;
                            // The log is added only if it is absent, so repeating this stage after
                            // a load does not duplicate it. The reader overlay opens every time.
                            if(!CHARACTER_DATA.hasLog("Z0002"))
                            {
                                CHARACTER_DATA.addLog(new LogEntryRev2("Z0002", "SSC Everett's Coherence", "Log entry 1 for public documents on terminal 0 crew cabin D SSC Everett's Coherence."));
                            }                            
                            SCREEN_MANAGER.popupOverlay = new LogReaderOverlay("Z0002");
                            // The green arrow is removed here, and no later stage adds one again.
                            PLAYER.removeGreenArrow(this.name);
                            break;
                        }
                        break;

                    case 9:
                        // The delay counts only while the session is not paused, so time spent
                        // paused does not shorten the 4-second wait.
                        if(!PLAYER.currentSession.paused)
                        {
                            this.timer += elapsed;
                            if(this.timer>=4f)
                            {
                                this.oopsDialogue();
                                this.stage++;
                                break;
                            }
                        }
                        break;

                    case 10:
                        if (this.dialogue == null || this.dialogue.removeMe)
                        {
                            this.stage++;
                            PLAYER.currentSession.unpause();
                            this.timer = 0;
                            // The same add-once rule as for Z0002 applies.
                            if (!CHARACTER_DATA.hasLog("Z0003"))
                            {
                                CHARACTER_DATA.addLog(new LogEntryRev2("Z0003", "SSC Everett's Coherence", "Log entry 2 for public documents on terminal 0 crew cabin D SSC Everett's Coherence."));
                            }
                            
                            SCREEN_MANAGER.popupOverlay = new LogReaderOverlay("Z0003");
                            break;
                        }
                        break;

                    case 11:
                        // Stage 11 also requires the player's current ship to be the derelict; if
                        // it is not, the timer stops advancing.
                        if (PLAYER.currentShip != null && PLAYER.currentShip.id == this.sid && !PLAYER.currentSession.paused)
                        {
                            this.timer += elapsed;
                            if (this.timer >= 4f)
                            {
                                this.explainDialogue();
                                this.stage++;
                                break;
                            }
                        }
                        break;

                    case 12:
                        if (this.dialogue == null || this.dialogue.removeMe)
                        {
                            this.stage++;
                            // The derelict was spawned with hackingAvailable at 0. This turns it
                            // on for the player's current ship, which stage 11 required to be the
                            // derelict.
                            PLAYER.currentShip.hackingAvailable = 1f;
                            PLAYER.currentSession.unpause();
                            this.timer = 0;
                            break;
                        }
                        break;

                    case 13:
                        // Stage 13 waits for PLAYER.currentConsole to be set. In one update it
                        // then opens the home conversation and unlocks every airlock of the
                        // current cosm.
                        if (PLAYER.currentConsole != null)
                        {
                            this.stage++;
                            this.homeDialogue();
                            foreach (Airlock a in PROCESS_REGISTER.currentCosm.airlocks)
                            {
                                a.locked = false;
                            }
                            break;
                        }
                        break;

                    case 14:
                        if (this.dialogue == null || this.dialogue.removeMe)
                        {
                            PLAYER.currentSession.unpause();
                            // This is the only call in this class that completes the quest.
                            PLAYER.currentGame.completeQuest(this);
                            return true;
                        }
                        break;
                    default: break;
                }
            }
            else if (this.found)
            {
                // Opening branch: stage 0 waits until the player is within console view range of
                // the everett_r point, and stage 1 waits for that conversation to close.
                switch (this.stage)    //found icons
                {
                    case 0:
                        if (PLAYER.currentSession.pointsOfInterest != null)
                        {
                            for (int i = 0; i < PLAYER.currentSession.pointsOfInterest.Length; i++)
                            {
                                if (PLAYER.currentSession.valuesOfInterest[i] == "everett_r")
                                {
                                    if (PLAYER.currentShip != null && PLAYER.currentConsole != null && Vector2.Distance(PLAYER.currentShip.position, PLAYER.currentSession.pointsOfInterest[i]) < PLAYER.currentConsole.viewRange)
                                    {
                                        this.startDialogue();
                                        this.stage++;
                                    }
                                    break;
                                }
                            }
                        }
                        break;

                    case 1:
                        if (this.dialogue == null || this.dialogue.removeMe)
                        {
                            PLAYER.currentSession.unpause();

                            // The search arrow grid is startGrid shifted by (2, 2); an anomaly at
                            // (5, 7) puts the arrow into grid (7, 9).
                            this.arrowGrid = this.startGrid;
                            this.arrowGrid.X += 2;
                            this.arrowGrid.Y += 2;

                            this.setSearchWaypoint();
                            // Resetting stage to 0 and setting foundEnd hands control to the
                            // search-phase table, whose stage 0 starts re-rolling the arrow.
                            this.stage = 0;
                            this.foundEnd = true;
                            return true;
                        }
                        break;
                    default: break;
                }
            }
            else if (this.foundShip)
            {
                // Reached when the everett_b icon was scanned before the anomaly. A different
                // conversation opens, and the quest jumps straight to search-phase stage 1, which
                // then points the arrow at the ship.
                this.skipToEndDialogue();
                this.foundEnd = true;
                this.stage = 1;
            }

            // Every path that has not returned earlier reports false.
            return false;
        }

        private void setSearchWaypoint()
        {
            // Each coordinate is centred on zero and scaled by 98000. A draw of 0.75 gives (0.75 -
            // 0.5) × 2 × 98000 = 49000, and a draw of 0.5 gives 0.
            float x = (float)((RANDOM.NextDouble() - 0.5)* 2.0 * 98000.0);
            float y = (float)((RANDOM.NextDouble() - 0.5) * 2.0 *  98000.0);
            PLAYER.addGreenArrow(this.name, this.arrowGrid, new Vector2(x, y), this);
            // The tooltip is rebuilt on every call, including each 2.5-second re-roll in stage 0.
            this.tip = new ToolTip();
            this.tip.tip = "Mysterious curvature";
            this.tip.setDescription("You have found evidence of a wormhole-like event being used to jump from the red belts to the ice belts. You should search the nearby ice belts for signs of a ship emerging at the other end. Note that the quest waypoint isn't exact, you'll have to search around. Kids are so spoiled these days with their fancy quest markers in the correct spaces all the time.");
        }

        private void setShipWaypoint()
        {
            // Points at the exact spot where the everett_b icon was scanned, unlike the jittered
            // search arrow.
            PLAYER.addGreenArrow(this.name, this.endGrid, this.shipLoc, this);
            this.tip = new ToolTip();
            this.tip.tip = "Mysterious curvature";
            this.tip.setDescription("You have found evidence of a wormhole-like event being used to jump from the red belts to the ice belts. You have found a ship connected to the event. Go poke it. Gently.");
        }

        /// <summary>
        /// The first everett_r scan records its grid. The everett_b case runs once and then
        /// unsubscribes the handler, so later scans of either kind are ignored until a load
        /// subscribes it again.
        /// </summary>
        public void scanIcon(POEIcon s, Point grid)
        {
            if (s.flag == "everett_r")
            {
                if (!this.found)
                {
                    this.found = true;
                    this.startGrid = grid;
                }
            }
            else if (s.flag == "everett_b" && !this.foundShip)
            {
                // Unsubscribing inside the handler stops further scan events from reaching this
                // quest.
                EVENTS.iconScanned -= new IconScannedEvent(scanIcon);
                // The stage goes back to 0 at the moment the ship is found, whatever it was
                // before.
                this.stage = 0;
                this.foundShip = true;
                this.endGrid = grid;
                this.shipLoc = s.position;

                this.sid = this.spawnQuestShip(this.shipLoc);
            }
        }

        /// <summary>
        /// Clears any other ship within 10 units of the spot, then builds the derelict with four
        /// dead crew and a flicker override. It registers the ship with the world and the session
        /// and returns its new id.
        /// </summary>
        private UInt64 spawnQuestShip(Vector2 location)
        {
            System.Collections.Generic.HashSet<Ship> shipsNearby = new System.Collections.Generic.HashSet<Ship>();
            foreach(UInt64 k in PLAYER.currentSession.allShips.Keys)
            {
                Ship s = PLAYER.currentSession.allShips[k];
                if (s!= null)
                {
                    // The check compares squared distance with 100. A ship 8 units away has 64 and
                    // is despawned, while one 11 units away has 121 and stays. The player's own
                    // ship is excluded.
                    if ( Vector2.DistanceSquared(s.position,location)<100.0f && PLAYER.currentShip != s)
                    {
                        shipsNearby.Add(s);
                    }
                }

            }

            // Despawning happens after the enumeration of allShips.Keys has finished, so changes
            // that despawnShip makes to the session cannot disturb that loop.
            foreach(Ship s in shipsNearby)
            {
                PLAYER.currentSession.despawnShip(s);
            }
            shipsNearby.Clear();

            // The ship's id comes from PLAYER.currentWorld.getUID() and becomes this quest's sid
            // through the return value.
            Ship newEverettsShip = SHIPBAG.makeShip(82, 0);
            newEverettsShip.dontAbstract();
            newEverettsShip.setID(PLAYER.currentWorld.getUID());
            newEverettsShip.setFaction(2);
            newEverettsShip.position = location;
            newEverettsShip.rotationAngle = RANDOM.randomRotation();
            // Hacking starts disabled; stage 12 sets hackingAvailable to 1 on the player's ship
            // after the explain conversation.
            newEverettsShip.hackingAvailable = 0f;

            //kill crew
            Crew crew0 = new Crew();
            // Each crew record is created dead, with its own id, a corpse id and an interior
            // position. Ids 0 to 3 also serve as the dictionary keys below.
            crew0.id = 0;
            crew0.state = CrewState.dead;
            crew0.corpseID = 1;
            crew0.position = new Vector2(1147, 1326);

            Crew crew1 = new Crew();
            crew1.id = 1;
            crew1.state = CrewState.dead;
            crew1.corpseID = 0;
            crew1.position = new Vector2(1186, 1170);

            Crew crew2 = new Crew();
            crew2.id = 2;
            crew2.state = CrewState.dead;
            crew2.corpseID = 3;
            crew2.position = new Vector2(1247, 1200);

            Crew crew3 = new Crew();
            crew3.id = 3;
            crew3.state = CrewState.dead;
            crew3.corpseID = 2;
            crew3.position = new Vector2(1307, 1156);

            // TryAdd leaves any existing entry with the same key in place, so these records land
            // only under keys that makeShip left free.
            newEverettsShip.cosm.crew.TryAdd((byte)0, crew0);
            newEverettsShip.cosm.crew.TryAdd((byte)1, crew1);
            newEverettsShip.cosm.crew.TryAdd((byte)2, crew2);
            newEverettsShip.cosm.crew.TryAdd((byte)3, crew3);
            //kill crew

            newEverettsShip.cosm.flickerOverride = true;
            // The flickerOverride set just above stays on until stage 6 clears it. The ship goes
            // to requestBackup and is added to the session as preexisting before cosm.init runs on
            // it.
            PLAYER.currentWorld.requestBackup(newEverettsShip);
            PLAYER.currentSession.addLocalShip(newEverettsShip, SessionEntry.preexisting);
            newEverettsShip.cosm.init();

            return newEverettsShip.id;
        }

        /// <summary>
        /// Called from the opening branch's stage 0 when the player first comes near the anomaly.
        /// It pauses the session, which stage 1 unpauses after the conversation closes.
        /// </summary>
        private void startDialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree root = new DialogueTree();
            DialogueTree dt01 = new DialogueTree();
            DialogueTree dt02 = new DialogueTree();
            DialogueTree dt03 = new DialogueTree();
            DialogueTree dt04 = new DialogueTree();
            DialogueTree dt10 = new DialogueTree();
            DialogueTree dt11 = new DialogueTree();
            DialogueTree dt12 = new DialogueTree();
            DialogueTree end = new DialogueTree(0);

            root.text = "Well you don't see that every day.";
            root.addOption("The benefit of being a space captain I suppose.", dt01);

            // If no everett_r point of interest exists, the same line is shown as plain text
            // without a camera pan.
            bool noCameraPan = true;
            if (PLAYER.currentSession.pointsOfInterest != null)
            {
                for (int i = 0; i < PLAYER.currentSession.pointsOfInterest.Length; i++)
                {
                    if (PLAYER.currentSession.valuesOfInterest[i] == "everett_r")
                    {
                        Vector2 pos = PLAYER.currentSession.pointsOfInterest[i];
                        dt01.setCameraPanText("No I mean that thing over there specifically. The swirling distortion in space that makes no logical sense to you.", pos);
                        noCameraPan = false;
                        break;
                    }
                }
            }
            if (noCameraPan)
            {
                dt01.text = "No I mean that thing over there specifically. The swirling distortion in space that makes no logical sense to you.";
            }

            dt01.addOption("Oh, what the heck is that thing?", dt03);
            dt01.addOption("That's normal.", dt02);
            dt01.addOption("Does it make logical sense to you?", dt04);

            dt02.resetCameraPanText("Should I just ignore a region of insanely twisted space in the middle of nowhere?");
            dt02.addOption("Well I was...", dt04);
            dt02.addOption("Err, ok so what is that thing?", dt03);

            dt03.resetCameraPanText("Confusing right? Very strange stuff. I have a theory about what it might be, but it looks like someone has been screwing about with the curvature of space and time.");
            dt03.addOption("Neat.", dt10);
            dt03.addOption("Neat, I'mma poke that thing.", dt10);

            dt04.resetCameraPanText("I happen to have an understanding of the most basic principles of general relativity and I can easily tell you that space should not do what it is doing over there. You should go poke it with something.");

            dt10.text = "If someone tried to create a wormhole...I'm going to search historic data on the net. If I can find who did this it might help us find the other end of this thing.";
            dt10.addOption("Why is there ice floating out here?", dt11);

            dt11.text = "I saw that, cool beans. I bet whatever did this is going to be full of dead people!";
            dt11.addOption("So the sort of scenario that leads to me getting free stuff.", dt12);

            dt12.text = "Pretty much, yeah.";
            dt12.addOption("...", end);

            // Every builder ends the same way: the tree is wrapped for agent "One" and stored both
            // here, for the stage polls, and in SCREEN_MANAGER.dialogue.
            this.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), root);
            SCREEN_MANAGER.dialogue = this.dialogue;
        }

        /// <summary>
        /// Opened when the ship icon is scanned before the anomaly. After it closes, search-phase
        /// stage 1 unpauses and shows the ship arrow.
        /// </summary>
        private void skipToEndDialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree root = new DialogueTree();
            DialogueTree dt00 = new DialogueTree();
            DialogueTree dt01 = new DialogueTree();
            DialogueTree dt11 = new DialogueTree();
            DialogueTree dt02 = new DialogueTree();

            root.text = "Oh man, spacetime is all screwed up around here.";
            root.addOption("Oh is it?", dt00);

            dt00.text = "Yeah I mean, I can tell someone has been seriously mucking about. I've just got this feeling...you know? Like someone seriously twisted up space and time.";
            dt00.addOption("Is it a feeling in my ship sensors?", dt01);

            dt01.text = "It is, yes that is how I am feeling it. So uuh, feel free to check it out or whatever.";
            dt01.addOption("What if I'm busy with something?", dt11);
            dt01.addOption("I think I will.", dt02);

            dt11.text = "Hey, I mean, you're clearly out here in the middle of nowhere looking for something. Just thought you might wanna know i've detected somthing really weird but yeah, you do you. Feel free to waste your life looking at endless ice crystals all day.";
            dt11.addOption("Yeah ok, I'll check it out.", dt02);
            dt11.addOption("Well I was going to check it out anyways", dt02);
            dt11.addOption("Have you seen how cool this ice is?", dt02);

            this.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), root);
            SCREEN_MANAGER.dialogue = this.dialogue;
        }

        /// <summary>
        /// Opened by search-phase stage 0 when the player comes within view range of the ship;
        /// stage 1 then shows the ship arrow.
        /// </summary>
        private void foundDialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree root = new DialogueTree();
            DialogueTree dt00 = new DialogueTree();
            DialogueTree dt10 = new DialogueTree();
            DialogueTree dt11 = new DialogueTree();
            DialogueTree dt12 = new DialogueTree();
            DialogueTree dt13 = new DialogueTree();
            DialogueTree end = new DialogueTree(0);

            root.text = "The ship here seems to be resposible for all of the mucking about in space-time. Registration is officially non-existent, however it has an encrypted transceiver signal broadcasting the name Everett's Coherence.";
            root.addOption("It's nice being able to decrypt things.", dt00);

            dt00.text = "By the look of it they should have named it everett's decoherence!";
            dt00.addOption("...", dt10);

            dt10.text = "Ehh?";
            dt10.addOption("...", dt11);

            dt11.text = "Eehhh?";
            dt11.addOption("...", dt12);

            dt12.text = "Oh come on, that was funny. You suck.";
            dt12.addOption("You're failing the turing test.", dt13);
            dt12.addOption("I guess I prefer racist jokes.", dt13);
            dt12.addOption("Oh haha because we're observing it or something.", dt13);

            dt13.text = "You gonna go check it out?";
            dt13.addOption("It's what I do.", end);
            dt13.addOption("No way, looks scary!", end);
            dt13.addOption("Ehh, maybe.", end);

            this.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), root);
            SCREEN_MANAGER.dialogue = this.dialogue;
        }

        /// <summary>
        /// Opened by stage 4, three seconds after the jolt of stage 3; stage 5 unpauses when it
        /// closes.
        /// </summary>
        private void enterDialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree root = new DialogueTree();
            DialogueTree dt00 = new DialogueTree();
            DialogueTree dt01 = new DialogueTree();
            DialogueTree dt11 = new DialogueTree();
            DialogueTree dt21 = new DialogueTree();
            DialogueTree dt31 = new DialogueTree();
            DialogueTree dt41 = new DialogueTree();
            DialogueTree dt42 = new DialogueTree();
            DialogueTree end = new DialogueTree(0);

            root.text = "Ships log indicates some strange stuff. Actually most of it is completely empty. Radio silence maybe?";
            root.addOption("So no information about what happened here?", dt00);

            dt00.text = "Stranger than that actually. No information at all. The ship has 1 log entry from before it started its mission. Otherwise it has nothing.";
            dt00.addOption("Define nothing.", dt01);

            dt01.text = "No maps, no technical documents, no metrics for system performance, no sensor readings, no crew logs, there isn't even information in the database about the ship's current state.";
            dt01.addOption("It's current state, like it's speed?", dt11);

            dt11.text = "Like, it's energy reserves, life support status, current power levels, according to the ship's computer the external sensors read total blackness. There is zero information.";
            dt11.addOption("Is it even on?", dt21);

            dt21.text = "Yes, this is a normal, fully functioning ship with all the normal systems and a standard computer system which simply has no data about anything. A purged database is less clean...it was built with more data than this.";
            dt21.addOption("Well that's neat.", dt31);
            dt21.addOption("Spooky.", dt31);

            dt31.text = "I guess.";
            dt31.addOption("So is it safe to explore?", dt41);
            dt31.addOption("Can you turn the thing on?", dt41);
            dt31.addOption("Maybe we should leave it alone...", dt42);

            dt41.text = "Yes?";
            dt41.addOption("I'm glad I don't rely on you for a sense of emotional security.", end);

            dt42.text = "I'm going to make an executive decision here. I'm going to start fiddling with these systems under the assumption that they will work like normal, and lets see what happens.";
            dt42.addOption("Aww man...", end);

            this.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), root);
            SCREEN_MANAGER.dialogue = this.dialogue;
        }

        /// <summary>
        /// Opened by stage 7. Closing it leads stage 8 to add and show log Z0002 and remove the
        /// arrow.
        /// </summary>
        private void workingDialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree root = new DialogueTree();
            DialogueTree dt01 = new DialogueTree();
            DialogueTree dt11 = new DialogueTree();
            DialogueTree end = new DialogueTree(0);

            root.text = "Did you explode?";
            root.addOption("I did not.", dt01);
            root.addOption("Minimally.", dt01);

            dt01.text = "Alright, so I've got things working. It seems like a normal ship but without any data I'm going to have to poke and prod it a bit to work out the details.";
            dt01.addOption("It seems there may be some details on the floor of the bridge.", dt11);

            dt11.text = "Yeah about that. Well here, I'll let you read the only piece of data I found and you can form your own impressions. I pulled this off one of a personal terminal in crew quarters.";
            dt11.addOption("Alright.", end);

            this.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), root);
            SCREEN_MANAGER.dialogue = this.dialogue;
        }

        /// <summary>
        /// Opened by stage 9 after four unpaused seconds; closing it leads stage 10 to add and show
        /// log Z0003.
        /// </summary>
        private void oopsDialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree root = new DialogueTree();
            DialogueTree dt01 = new DialogueTree();
            DialogueTree end = new DialogueTree(0);

            root.text = "Oops. Looks like I lied before. There is actually a second log entry here.";
            root.addOption("That's cool, I'm just here to read things.", dt01);
            root.addOption("Zero information you said...", dt01);

            dt01.text = "It's a nice short one. Look, I don't care if you read it.";
            dt01.addOption("Lets see it.", end);

            this.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), root);
            SCREEN_MANAGER.dialogue = this.dialogue;
        }

        /// <summary>
        /// Opened by stage 11. When it closes, stage 12 makes the player's ship hackable.
        /// </summary>
        private void explainDialogue()
        {

            PLAYER.currentSession.pause();

            DialogueTree root = new DialogueTree();
            DialogueTree dt01 = new DialogueTree();
            DialogueTree dt11 = new DialogueTree();
            DialogueTree dt21 = new DialogueTree();
            DialogueTree dt22 = new DialogueTree();
            DialogueTree dt31 = new DialogueTree();
            DialogueTree dt32 = new DialogueTree();
            DialogueTree dt12 = new DialogueTree();
            DialogueTree dt42 = new DialogueTree();
            DialogueTree dt44 = new DialogueTree();
            DialogueTree dt52 = new DialogueTree();
            DialogueTree dt62 = new DialogueTree();
            DialogueTree dt72 = new DialogueTree();
            DialogueTree dt82 = new DialogueTree();
            DialogueTree end = new DialogueTree(0);

            root.text = "They trapped themselves in a bubble of causality such that they could no longer move through time in a straight line.";
            root.addOption("It's all made up words to me.", dt01);

            dt01.text = "The principle is sound in the sense that they did indeed cause macroscopic coherence. It isn't dissimilar from how mass is created through the constraint of energy.";
            dt01.addOption("THAT makes no sense. I can tell.", dt11);

            dt11.text = "It's also completely idiotic.";
            dt11.addOption("We could maybe agree if this line of reasoning continues.", dt21);

            dt21.text = "They thought they would simply move themselves to a different location in space-time, instead they moved themselves to more than one location in space-time. What a waste of energy.";
            dt21.addOption("Oh well, you lost me again.", dt22);
            dt21.addOption("Yeah of course...?", dt22);
            dt21.addOption("So what happened to them?", dt31);

            dt22.text = "It's nice of you to indulge me when I feel like using the big words.";
            dt22.addOption("So what happened to them?", dt31);

            dt31.text = "Oh I suspect they turned inside out.";
            dt31.addOption("What? Really? why??", dt32);

            dt32.text = "Emotional insecurity probably. You noticed that their computers are fine right?";
            dt32.addOption("How does that even...", dt12);

            dt12.text = "Hey, if you're gonna be a superposition, you really need to have conviction about not becoming a turned inside out version of yourself. That one guy mostly figured it out, well I imagine he also planted the seeds of undoing.";
            dt12.addOption("Alright, disregarding the how and the why...is the ship completely useless?", dt42);

            dt42.text = "Well it's a device that can create intense curvatures of space. That's not entirely useless.";
            dt42.addOption("Like the gate network?", dt44);

            dt44.text = "They tried to create a one-sided gate, I mean they at least had the right idea using this fancy modern reactor tech, but they misunderstood the nature of time.";
            dt44.addOption("Look, I just want to know if we can steal it and use it.", dt52);

            dt52.text = "Hmm...well with a bit of re-purposing I suppose you could create a short tunnel to your own future.";
            dt52.addOption("So a speed-of-light teleport?", dt62);

            dt62.text = "Yeah essentially. The trick with time travel is not going sideways. You want me to write some new software for the thing?";
            dt62.addOption("Well I like free stuff, and I don't want to be turned inside out...", dt72);

            dt72.text = "Don't worry I've got your back. I mean I'm sure you're sitting there thinking just how awesome is to have a friend that knows 6 dimensional tensor calculus programming, right?";
            dt72.addOption("Right...", dt82);

            dt82.text = "Well give one of those consoles a try and lets see if we can assume control of the ship now.";
            dt82.addOption("Okay.", end);

            this.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), root);
            SCREEN_MANAGER.dialogue = this.dialogue;
        }

        /// <summary>
        /// Opened by stage 13 in the same update that unlocks the airlocks; closing it lets stage
        /// 14 complete the quest.
        /// </summary>
        private void homeDialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree root = new DialogueTree();
            DialogueTree dt01 = new DialogueTree();
            DialogueTree dt11 = new DialogueTree();
            DialogueTree dt21 = new DialogueTree();
            DialogueTree end = new DialogueTree(0);

            root.text = "Is this where you were before?";
            root.addOption("Uhh.", dt01);

            dt01.text = "I guess this seems normal...";
            dt01.addOption("Where else would we be?", dt11);

            dt11.text = "Just ignore me, I'm running an internal diagnostic.";
            dt11.addOption("And people say I'm the crazy one.", dt21);

            dt21.text = "Look, just get the ship back to the base so we can salvage it and maybe...try not to track blood into the station would you?";
            dt21.addOption("On my way.", end);

            this.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), root);
            SCREEN_MANAGER.dialogue = this.dialogue;
        }
    }
}
