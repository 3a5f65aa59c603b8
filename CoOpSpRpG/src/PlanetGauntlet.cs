/*
 * Runs a gauntlet with several floors. When the player's ship, if it is not a station, enters one
 * of dungeonGrids, an entry dialogue is queued. The opcode of each finished dialogue decides
 * whether the ship is sent back, starts a run in a new BattleSessionG stage, moves to the next
 * floor or leaves. update shows queued dialogues one at a time and pauses the current session
 * while each is open. The save holds the floor grids, loot values and scrap, plus the avatar, ship
 * and stage when a run is active, and setupSession puts a loaded run back in play. Both
 * constructors subscribe to EVENTS, and only shutDown removes those handlers.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Lidgren.Network;
using WaywardExtensions;


namespace CoOpSpRpG
{
    public class PlanetGauntlet
    {
        private const int saveRevision = 0;

        /// <summary>
        /// The loot goal type, progress and goal are saved and loaded but never changed in this
        /// class.
        /// </summary>
        public DungeonLootGoalType lootGoalType;
        public float dungeonLootProgress = 0;
        public float dungeonLootGoal = 1000;
        /// <summary>
        /// beginDungeon, fastTrigger and shutdown reset this to 1, and each completed floor raises
        /// it by one; it is not saved.
        /// </summary>
        public int tier = 1;
        public GauntletRun activeRun;
        /// <summary>
        /// The battle session for the current floor; a non-null stage is what writeData and
        /// shutdown treat as a run in progress.
        /// </summary>
        public BattleSessionG stage;
        public Ship playerShip;
        public Crew avatar;
        private Point playerLastGrid = new Point(0, 0);
        /// <summary>
        /// Grid the ship is sent to when the player declines or leaves; set from the grid just left
        /// on entering a dungeon grid, or from the session grid by fastTrigger.
        /// </summary>
        private Point returnGrid;
        private Point startGrid;


        public DialogueSelectRev2 dialogue;
        /// <summary>
        /// Dialogues waiting to be shown; testDialogueState moves one into dialogue only when none
        /// is open.
        /// </summary>
        private Queue<DialogueSelectRev2> dialogueQueue = new Queue<DialogueSelectRev2>();

        public string nextFloorString = "Travel drive to leave zone";
        public Color mapColor1 = new Color(178, 0, 255);
        public Color mapColor2 = new Color(72, 0, 255);


        public float missileZap;
        /// <summary>
        /// Crew still alive, collected at run start or on load; entries are only ever added here,
        /// and only shutdown clears the list.
        /// </summary>
        public List<Crew> crew = new List<Crew>();
        /// <summary>
        /// Set to 0 when a run begins, and kept in the save.
        /// </summary>
        public uint scrap;


        /// <summary>
        /// Floor grids in order: entering any of them triggers the entry dialogue, and the first is
        /// floor 1.
        /// </summary>
        public List<Point> dungeonGrids = new List<Point>();


        public WaywardExtensions.POEIcon worldIcon;
        public Rectangle iconArtSource = new Rectangle(0, 0, 64, 64);


        /// <summary>
        /// Subscribing here means the event source keeps references to this instance and calls it
        /// until shutDown is called.
        /// </summary>
        public PlanetGauntlet()
        {
            EVENTS.sectorChange += playerGridChanged;
            EVENTS.playerDeath += playerDeath;

            worldIcon = new POEIcon()
            {
                seen = true,
                sensorVisible = true,
                globallyVisible = true,
                position = Vector2.Zero,
                flag = "Event",
                artSource = new Rectangle(1152, 0, 64, 64)
            };
        }
        /// <summary>
        /// Loads state before subscribing, then sets up events and the icon the same way the
        /// parameterless constructor does.
        /// </summary>
        public PlanetGauntlet(byte[] data)
        {


            using (MemoryStream s = new MemoryStream(data))
            {
                using (BinaryReader r = new BinaryReader(s))
                {
                    loadData(r);
                }
            }

            EVENTS.sectorChange += playerGridChanged;
            EVENTS.playerDeath += playerDeath;

            worldIcon = new POEIcon()
            {
                seen = true,
                sensorVisible = true,
                globallyVisible = true,
                position = Vector2.Zero,
                flag = "Event",
                artSource = new Rectangle(1152, 0, 64, 64)
            };
        }
        /// <summary>
        /// Only unsubscribes; ending a run is done by the separate method named shutdown.
        /// </summary>
        public void shutDown()
        {
            EVENTS.sectorChange -= playerGridChanged;
            EVENTS.playerDeath -= playerDeath;
        }



        /// <summary>
        /// Reads fields in the order writeData writes them, and a revision other than 0 reads
        /// nothing further. For an active run it rebuilds the avatar, takes ship 0 from the saved
        /// WorldActor as the player's ship, adds that ship's crew that are not dead, and reads the
        /// stage last, passing it the ship.
        /// </summary>
        public void loadData(BinaryReader r)
        {
            int rev = r.ReadInt32();

            if (rev == 0)
            {
                // Cleared first so that loading replaces the grid list instead of adding to it.
                dungeonGrids.Clear();
                var dungeonGridCount = r.ReadInt32();
                for (int i = 0; i < dungeonGridCount; i++)
                {
                    dungeonGrids.Add(new Point(r.ReadInt32(), r.ReadInt32()));
                }
                lootGoalType = (DungeonLootGoalType)r.ReadByte();
                dungeonLootProgress = r.ReadSingle();
                dungeonLootGoal = r.ReadSingle();
                scrap = r.ReadUInt32();
                var active = r.ReadBoolean();
                if (active)
                {
                    avatar = new Crew(r);
                    WorldActor drop = new WorldActor(r);
                    playerShip = drop.getShip(0);
                    PLAYER.currentShip = playerShip;
                    foreach (var c in playerShip.cosm.crew.Values)
                    {
                        if (c.state != CrewState.dead)
                        {
                            crew.Add(c);
                        }
                    }
                    stage = new BattleSessionG(this, r, playerShip);
                }
            }
        }
        /// <summary>
        /// Expects a loaded active run, with stage, playerShip and avatar set. Makes the stage and
        /// ship current and builds a MicroCosm if the ship has none. It then puts the avatar and
        /// all crew on the player's team, adds the avatar to the ship, initialises the cosm and
        /// switches to the navigation screen.
        /// </summary>
        public void setupSession()
        {
            PLAYER.currentSession = stage;
            PLAYER.currentShip = playerShip;
            if (PLAYER.currentShip.cosm == null)
            {
                var cosm = new MicroCosm(PLAYER.currentShip, PLAYER.currentShip.topD, PLAYER.currentShip.botD, 0);
                PLAYER.currentShip.cosm = cosm;
                PLAYER.currentShip.artOrigin = cosm.centerOfMass;
            }
            PROCESS_REGISTER.currentCosm = PLAYER.currentShip.cosm;
            PLAYER.avatar = avatar;
            PLAYER.avatar.team = PLAYER.currentTeam;
            foreach (var c in playerShip.cosm.crew.Values)
            {
                c.team = PLAYER.currentTeam;
            }
            // writeData takes the avatar out of the crew before saving the ship, so it is added
            // back here.
            playerShip.cosm.addCrew(avatar);
            playerShip.cosm.init();

            SCREEN_MANAGER.goto_screen("Ship Navigation");
        }

        /// <summary>
        /// Layout: revision, grid count and points, goal type byte, progress, goal, scrap, then an
        /// active flag followed by avatar, ship and stage when the flag is set.
        /// </summary>
        public void writeData(BinaryWriter w)
        {
            w.Write(saveRevision);
            {
                w.Write(dungeonGrids.Count);
                foreach (var g in dungeonGrids)
                {
                    w.Write(g.X);
                    w.Write(g.Y);
                }
                w.Write((byte)lootGoalType);
                w.Write(dungeonLootProgress);
                w.Write(dungeonLootGoal);
                w.Write(scrap);
                // The flag is true only when a stage, ship and cosm exist and the avatar was found
                // and removed from the crew; in any other case the run is saved as inactive.
                bool removed = false;
                if (stage != null && playerShip != null && playerShip.cosm!= null)
                {
                    Crew garbage;
                    // Removing the avatar keeps it out of the ship data because it is written on
                    // its own; the live ship still lacks the avatar after the save.
                    if (playerShip.cosm.crew.TryRemove(avatar.id, out garbage))
                    {
                        removed = true;
                    }
                }
                w.Write(removed);
                if (removed)
                {
                    avatar.writeData(w);
                    WorldActor.nondestructWriteShip(playerShip, w);
                    stage.writeData(w);
                }
            }
        }

        /// <summary>
        /// Basic update of the Gauntlet Dungeon
        /// </summary>
        /// <param name="elapsed">Seconds Elapsed</param>
        public void update(float elapsed)
        {
            testDialogueState();
        }

        /// <summary>
        /// Handles at most one change per call: either the open dialogue finishes or the next
        /// queued one opens. The unpause runs after handleDialogueEnd, so it acts on whatever
        /// session the handler made current, such as a new stage.
        /// </summary>
        private void testDialogueState()
        {
            if (dialogue != null)
            {
                if (dialogue.removeMe)
                {
                    handleDialogueEnd(dialogue.opcode);
                    dialogue = null;
                    PLAYER.currentSession.unpause();
                }
            }
            else
            {
                if (dialogueQueue.Count > 0)
                {
                    dialogue = dialogueQueue.Dequeue();
                    PLAYER.currentSession.pause();
                    SCREEN_MANAGER.dialogue = dialogue;
                }
            }
        }
        /// <summary>
        /// Opcodes: 1 sends the ship back to returnGrid, 2 starts the run, 3 completes a floor, 4
        /// leaves the dungeon and ends the run; any other value does nothing.
        /// </summary>
        private void handleDialogueEnd(int opcode)
        {
            switch (opcode)
            {
                case 1: //dont attempt
                    {
                        PLAYER.currentShip.position = Vector2.Zero;
                        PLAYER.currentShip.grid = returnGrid;
                        PLAYER.currentShip.endBoost();
                        break;
                    }
                case 2: //initiate begin
                    {
                        PLAYER.currentShip.endBoost();
                        beginDungeon();
                        break;
                    }
                case 3: //complete level
                    {
                        PLAYER.currentShip.endBoost();
                        PLAYER.currentSession.unpause();

                        // The ship is taken out of the old stage's ships before that stage shuts
                        // down, then placed in the new stage.
                        stage.allShips.Remove(PLAYER.currentShip.id);
                        stage.shutDown();

                        PLAYER.removeGreenArrow(nextFloorString);

                        // Tier 1 is index 0 of dungeonGrids, the grid beginDungeon uses.
                        // After this increment the next floor is dungeonGrids[tier - 1].
                        tier += 1;

                        Point newLocation = PLAYER.currentShip.grid;

                        // Past the last grid the index is out of range and the catch keeps the
                        // current grid: with three grids, going from tier 3 to 4 reads index 3, so
                        // floor 4 is built where floor 3 was.
                        try { newLocation = dungeonGrids[tier - 1]; }
                        catch { newLocation = PLAYER.currentShip.grid; }


                        PLAYER.currentShip.grid = newLocation;
                        stage = new BattleSessionG(this, tier, mapColor1, PLAYER.currentShip.grid, PLAYER.currentShip);
                        PLAYER.currentSession = stage;

                        break;
                    }
                case 4:
                    {
                        // Leaving: the ship is removed from the stage and placed at the origin of
                        // returnGrid. It is added to that grid's world session with a fly-in
                        // entry, and then the run is ended.
                        PLAYER.currentShip.endBoost();
                        stage.removeShip(PLAYER.currentShip);
                        if (PLAYER.currentShip != null)
                        {
                            PLAYER.currentShip.position = Vector2.Zero;
                            PLAYER.currentShip.grid = returnGrid;

                            PLAYER.currentSession = PLAYER.currentWorld.getSession(PLAYER.currentShip.grid);
                            PLAYER.currentSession.addLocalShip(PLAYER.currentShip, SessionEntry.flyin);
                        }
                        shutdown();
                        break;
                    }
            }
        }

        /// <summary>
        /// dungeonGrids must hold at least one grid for First(); the entry dialogue that leads here
        /// is queued only after entering one of those grids. The new stage becomes current before
        /// the intro dialogue is queued, so that dialogue pauses the stage.
        /// </summary>
        private void beginDungeon()
        {
            playerShip = PLAYER.currentShip;
            avatar = PLAYER.avatar;
            foreach (var c in PLAYER.currentShip.cosm.crew.Values)
            {
                if (c.state != CrewState.dead)
                {
                    crew.Add(c);
                }
            }
            PLAYER.currentShip.performUndock(PLAYER.currentSession);
            PLAYER.currentShip.grid = dungeonGrids.First();
            PLAYER.currentSession.removeShip(PLAYER.currentShip);

            scrap = 0;
            tier = 1;
            stage = new BattleSessionG(this, tier, mapColor1, PLAYER.currentShip.grid, PLAYER.currentShip);
            PLAYER.currentSession = stage;
            PLAYER.nearWarp = null;
            doIntroDialogue();
        }
        /// <summary>
        /// Ends a run only if a stage exists: it resets the tier, shuts the stage down and drops
        /// the ship, avatar and crew references. The event handlers stay subscribed.
        /// </summary>
        public void shutdown()
        {
            if (stage != null)
            {
                tier = 1;
                stage.shutDown();
                stage = null;

                avatar = null;
                playerShip = null;
                crew.Clear();
            }
        }

        #region EVENT_HANDLERS
        public void playerDeath(object sender, EventArgs e)
        {
            shutdown();
        }
        /// <summary>
        /// A station ship never triggers the gauntlet. Each entry into a dungeon grid records the
        /// grid just left and queues another entry dialogue.
        /// </summary>
        public void playerGridChanged(Point oldGrid, Point newGrid)
        {
            if (PLAYER.currentShip.GetType() == typeof(Station))
            {
                return;
            }
            if (dungeonGrids.Contains(newGrid))
            {
                returnGrid = oldGrid;
                doEntryDialogue();
            }
        }
        #endregion

        /// <summary>
        /// Starts a run like beginDungeon, but with no entry or intro dialogue. It takes returnGrid
        /// from the current session, uses a fixed grid instead of dungeonGrids, and does nothing if
        /// the ship is missing or is a station.
        /// </summary>
        public void fastTrigger()
        {
            if (PLAYER.currentShip == null || PLAYER.currentShip.GetType() == typeof(Station))
                return; //no stations pls
            returnGrid = PLAYER.currentSession.grid;
            playerShip = PLAYER.currentShip;
            avatar = PLAYER.avatar;
            foreach (var c in PLAYER.currentShip.cosm.crew.Values)
            {
                if (c.state != CrewState.dead)
                {
                    crew.Add(c);
                }
            }
            PLAYER.currentShip.performUndock(PLAYER.currentSession);
            PLAYER.currentShip.grid = new Point(100, 100);
            PLAYER.currentSession.removeShip(PLAYER.currentShip);

            scrap = 0;
            tier = 1;
            stage = new BattleSessionG(this, tier, mapColor1, PLAYER.currentShip.grid, PLAYER.currentShip);
            PLAYER.currentSession = stage;
            PLAYER.nearWarp = null;
        }
        /// <summary>
        /// Builds the entry conversation: t1 offers lore, decline or commit. The lore chain from
        /// preCheckpoint1 to preCheckpoint7 ends at t2, which offers the same choices and links
        /// back to the lore, so the lore can be replayed. goCode and stopCode carry the opcodes
        /// that handleDialogueEnd acts on.
        /// </summary>
        private void doEntryDialogue()
        {
            DialogueTree t1 = new DialogueTree();
            DialogueTree t2 = new DialogueTree();

            DialogueTree preCheckpoint1 = new DialogueTree();
            DialogueTree preCheckpoint2 = new DialogueTree();
            DialogueTree preCheckpoint3 = new DialogueTree();
            DialogueTree preCheckpoint4 = new DialogueTree();
            DialogueTree preCheckpoint5 = new DialogueTree();
            DialogueTree preCheckpoint6 = new DialogueTree();
            DialogueTree preCheckpoint7 = new DialogueTree();
            DialogueTree goCode = new DialogueTree();
            DialogueTree stopCode = new DialogueTree();

            goCode.opcode = 2; //code 2 = initiate, code 4 = leave, explained in the handleDialogue code handler
            stopCode.opcode = 1;

            t1.text = @"Ahh we have reached our final destination. Do you want to attempt to make a run on the blockade? WARNING: this is a 1 way trip, your ship will not be able to leave the planet if we succeed.";
            t1.addOption("Tell me more about this place. What am I getting into?", preCheckpoint1);
            t1.addOption("No, I need to prepare more first", stopCode);
            t1.addOption("Yes, commit to running the gauntlet with this ship.", goCode);

            t2.text = @"Do you want to attempt to make a run on the blockade? WARNING: this is a 1 way trip, your ship will not be able to leave the planet if we succeed.";
            t2.addOption("Tell me about this place one more time", preCheckpoint1);
            t2.addOption("No, I need to prepare more first", stopCode);
            t2.addOption("Yes, commit to running the gauntlet with this ship.", goCode);

            preCheckpoint1.text = @"When terraforming operations on this planet were halted, they were already mostly completed. The operation was halted because of temporary belt conditions which had little to do with the planet itself. Thus, the uncolonized planet represents an enormous investment and has been placed under strict lockdown until the situation in the belts is resolved.";
            preCheckpoint1.addOption("Go on...", preCheckpoint2);
            preCheckpoint2.text = @"They have surrounded the entire planet with an inertial dampening field so that movement between high orbit and the planet's surface can be completely controlled.";
            preCheckpoint2.addOption("...", preCheckpoint3);
            preCheckpoint3.text = @"The region around the planet is divided into a series of security checkpoints, one after another, each containing security forces who have been tasked with guarding the planet against unauthorized entry.";
            preCheckpoint3.addOption("...", preCheckpoint4);
            preCheckpoint4.text = @"Each checkpoint is guarded by a commander who alone holds the key to accessing the next sector. By defeating the commanders we should eventually be able to reach the final blockade before the planet itself.";
            preCheckpoint4.addOption("...", preCheckpoint5);
            preCheckpoint5.text = @"Each checkpoint we pass also represents reaching a lower orbit closer to the planet's atmosphere, so we can expect security forces to get tougher and more numerous as we get further down.";
            preCheckpoint5.addOption("...", preCheckpoint6);
            preCheckpoint6.text = @"Also, as I am sure you have already guessed, the security lockout regions are orbiting at different rates depending on their distance from the planet so we should expect to encounter different enemies every time we make an attempt. Almost as if these zones were part of a procedurally generated dungeon.";
            preCheckpoint6.addOption("...", preCheckpoint7);
            preCheckpoint7.text = @"We are neither the first to attempt this, nor are we the last, so we should expect to find all sorts of interesting encounters along the way and we should take every opportunity that we can to repair and refit our ship in order to improve our odds of making it past the final blockade.";
            preCheckpoint7.addOption("...", t2);
            // The speaker is looked up by name in the agent tracker, and the dialogue waits in the
            // queue until testDialogueState shows it.
            dialogueQueue.Enqueue(new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t1));
        }
        private void doIntroDialogue()
        {
            DialogueTree first = new DialogueTree();
            DialogueTree second = new DialogueTree();

            first.text = @"Here we go. I'll try to keep you appraised of the local inertial field conditions. Lets explore the area before we confront the commander.";
            first.addOption("okay.", second);
            dialogueQueue.Enqueue(new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), first));
        }
    }
}
