/*
 * Runs the opening tutorial as a quest and then hands the player over to their home base. Either
 * constructor loads the grid and two waypoints, from labelled session points or from a save, and
 * buildStages turns them into a fixed 13-stage sequence. test runs on each tick: it handles the
 * early-exit case, keeps the hint texts alive, adjusts on-screen prompts and then calls
 * doStageLogic. The CallFunctionStage callbacks share the fire tile lists and the hint text
 * fields; each one sets stage.nextStage to itself to run again or moves it on. finishQuest tears
 * the tutorial down and builds the home grid, station and new player ship.
 */
using System.Collections.Generic;
using System.IO;
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class Tutorial2 : TriggerEvent
    {
        /// <summary>
        /// Values taken from tile X in initialSetupFunc and later used as indices into the cosm's
        /// tiles. fireCheckFunc puts out fireStop tiles itself, but the player must put out
        /// fireSafe tiles before the check passes.
        /// </summary>
        List<int> fireSafe = new List<int>();
        List<int> fireStop = new List<int>();
        Vector2 crewAnchor;
        /// <summary>
        /// Filled from the session points labelled "waypoint_1" and "waypoint_2", or read from a
        /// save; they stay at the zero vector if no label matches.
        /// </summary>
        Vector2 waypoint1;
        Vector2 waypoint2;

        Point grid;

        /// <summary>
        /// Every hint text added here has its duration reset to 60 on each test tick, so it stays
        /// up until it is removed from the list or finishQuest sets its duration to zero.
        /// </summary>
        List<InWorldText> textAnims = new List<InWorldText>();
        InWorldText wasd;
        InWorldText getTool;
        InWorldText killFire;
        InWorldText repRoom;
        InWorldText selectCrew;
        InWorldText orderCrew;
        InWorldText selectTools;
        InWorldText assignPlease;
        InWorldText useBridge;
        InWorldText turnShip;
        InWorldText fireGuns;
        InWorldText flyTowards;
        InWorldText missiles;

        InWorldText surviveMessage;

        /// <summary>
        /// valuesOfInterest and pointsOfInterest are read as parallel arrays: the label at index a
        /// names the position at the same index. If a label appears twice, the later entry wins.
        /// </summary>
        public Tutorial2()
        {
            this.name = "introduction";
            grid = PLAYER.currentSession.grid;

            if (PLAYER.currentSession.valuesOfInterest != null)
            {
                for (int a = 0; a < PLAYER.currentSession.valuesOfInterest.Length; a++)
                {


                    if (PLAYER.currentSession.valuesOfInterest[a] == "waypoint_1")
                    {
                        waypoint1 = PLAYER.currentSession.pointsOfInterest[a];
                    }
                    if (PLAYER.currentSession.valuesOfInterest[a] == "waypoint_2")
                    {
                        waypoint2 = PLAYER.currentSession.pointsOfInterest[a];
                    }
                }
            }


            buildStages((uint)0);
        }

        /// <summary>
        /// Reads fields in exactly the order writeData writes them (stage, grid X/Y, waypoint1 X/Y,
        /// waypoint2 X/Y); changing one method means changing the other.
        /// </summary>
        public Tutorial2(BinaryReader r)
        {
            this.name = "introduction";
            stage = r.ReadUInt32();

            grid.X = r.ReadInt32();
            grid.Y = r.ReadInt32();
            waypoint1.X = r.ReadSingle();
            waypoint1.Y = r.ReadSingle();
            waypoint2.X = r.ReadSingle();
            waypoint2.Y = r.ReadSingle();

            // Must follow the waypoint reads, because buildStages passes the waypoints by value
            // into the location stages, and Vector2 is a struct.
            buildStages(stage);
        }

         

        /// <summary>
        /// Sequence: 0 waits 0.2 s, 1 sets up, 2 waits for fires out, 3 for cargo bay repair, 4 for
        /// a crewed console, 5 and 6 for the ship within 550 of each waypoint, 7 shows a message, 8
        /// to 10 run two attack waves 30 s apart, 11 waits for no faction-13 ships nearby, and 12
        /// finishes.
        /// </summary>
        private void buildStages(uint stage)
        {
            allStages = new QuestStage[13];

            allStages[0] = new WaitSecondsStage(.2f);
            allStages[1] = new CallFunctionStage(initialSetupFunc);
            allStages[2] = new CallFunctionStage(fireCheckFunc);
            allStages[3] = new CallFunctionStage(repCheckFunc);
            allStages[4] = new CallFunctionStage(gunCheckFunc);
            allStages[7] = new CallFunctionStage(spawanBaddiesprepFunc);
            allStages[6] = new PlayerShipAtLocationStage(waypoint2, grid, 550f);
            allStages[5] = new PlayerShipAtLocationStage(waypoint1, grid, 550f);
            // Faction 13 here matches the faction initialSetupFunc gives the "pest" ships.
            allStages[8] = new AttackPlayerWithNonFactionStage(13, 33, "badguyspawn", 6);
            allStages[9] = new WaitSecondsStage(30f);
            allStages[10] = new AttackPlayerWithNonFactionStage(13, 94, "badguyspawn", 4);
            allStages[11] = new NoEnemiesNearby(13);
            allStages[12] = new CallFunctionStage(finishQuest);

            // Each stage records its own index, so the saved stage number can be mapped back to
            // the same entry of allStages.
            for (uint a = 0; a < allStages.Length; a++)
            {
                allStages[a].stage = a;
            }
            // A saved stage of 13 or more throws IndexOutOfRangeException here.
            currentStage = allStages[stage];
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write(this.stage);

            w.Write(grid.X);
            w.Write(grid.Y);
            w.Write(waypoint1.X);
            w.Write(waypoint1.Y);
            w.Write(waypoint2.X);
            w.Write(waypoint2.Y);
        }

        /// <summary>
        /// The first check must come before any use of PLAYER.currentShip below. A missing ship, a
        /// dead avatar, no labelled session points or the skip setting all jump straight to the end
        /// of the tutorial.
        /// </summary>
        public override bool test(float elapsed)
        {
            if (PLAYER.currentShip == null || PLAYER.avatar.state == CrewState.dead || PLAYER.currentSession.valuesOfInterest == null || CONFIG.skipIntro)
            {
                finishQuest();
                return true;
            }
            foreach (var a in textAnims)
            {
                a.duration = 60f;
            }
            // Shown once, when the game is unpaused and inventory slot 0 holds something; after
            // that the field is non-null, so it is never created again.
            if (selectTools == null)
            {
                if (!PLAYER.currentSession.paused && PLAYER.avatar.inventory[0] != null)
                {
                    selectTools = new InWorldText(SCREEN_MANAGER.FF20);
                    selectTools.position = new Vector2((float)(SCREEN_MANAGER.Device.Viewport.Width - 300), (float)(SCREEN_MANAGER.Device.Viewport.Height - 150));
                    selectTools.text = "[1][2][3][4] select item";
                    selectTools.duration = 30f;
                    SCREEN_MANAGER.screenSpaceAnims.Add(selectTools);

                }

            }
            // Created again each time the hacking screen is active and the previous prompt is
            // missing or no longer visible.
            if (assignPlease == null || !assignPlease.visible)
            {
                if (SCREEN_MANAGER.ActiveScreen.Name == "hacking")
                {
                    {
                        assignPlease = new InWorldText(SCREEN_MANAGER.FF20);
                        assignPlease.position = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2 - 200, 200);
                        assignPlease.text = "Assign your crew member to the gunner console to unlock the bridge";
                        assignPlease.duration = 20;
                        SCREEN_MANAGER.screenSpaceAnims.Add(assignPlease);
                    }
                }
            }
            
            // turnShip gets no text in initialSetupFunc, so this sets it: a turning hint until the
            // ship reports aimed, then a strafing hint.
            if (turnShip != null)
            {
                if (!PLAYER.currentShip.aimed)
                {
                    turnShip.text = "Hold " + CONFIG.keyBindings[10].tip + " to turn your ship towards the mouse.\nAlternately use " + CONFIG.keyBindings[1].tip + CONFIG.keyBindings[2].tip + " to rotate the ship.";
                }
                else
                    turnShip.text = "While holding " + CONFIG.keyBindings[10].tip + ", " + CONFIG.keyBindings[1].tip + CONFIG.keyBindings[2].tip + " will strafe left and right.";
            }
            // Cleared on every tick, so the fast-travel flags cannot stay on while the tutorial
            // runs.
            PLAYER.currentShip.wantGoFast = false;
            PLAYER.currentShip.goFast = false;

            return doStageLogic(elapsed);
        }

        /// <summary>
        /// Runs once. It changes console modes, spawns enemy ships at every "pest" point, places
        /// all the first hint texts, locks the doors and lights the starting fires.
        /// </summary>
        public bool initialSetupFunc(CallFunctionStage stage, float elapsed)
        {

            PLAYER.currentShip.consoles[(byte)0].ammoConservation = true;
            PLAYER.currentShip.consoles[(byte)1].salvoMode = true;

            if (PLAYER.currentSession.valuesOfInterest != null)
            {
                for (int a = 0; a < PLAYER.currentSession.valuesOfInterest.Length; a++)
                {
                    if (PLAYER.currentSession.valuesOfInterest[a] == "pest")
                    {
                        // Each spawned ship gets a fresh UID and faction 13, the faction the later
                        // stages look for.
                        Ship e = SHIPBAG.makeEnemy(104);
                        e.position = PLAYER.currentSession.pointsOfInterest[a];
                        e.grid = PLAYER.currentSession.grid;
                        e.setID(PLAYER.currentWorld.getUID());
                        e.setFaction(13);
                        e.hackingAvailable = 0f;
                        PLAYER.currentSession.addLocalShip(e, SessionEntry.flyin);
                        e.cosm.init();
                    }
                }
            }

            // Hints added to worldShipAnims use fixed positions inside the ship; those added to
            // worldSpaceAnims use space coordinates.
            wasd = new InWorldText(SCREEN_MANAGER.FF20);
            wasd.position = new Vector2(1456f, 2936f);
            wasd.text = CONFIG.keyBindings[0].tip + CONFIG.keyBindings[1].tip + CONFIG.keyBindings[3].tip + CONFIG.keyBindings[2].tip + " to move";
            textAnims.Add(wasd);
            SCREEN_MANAGER.worldShipAnims.Add(wasd);

            getTool = new InWorldText(SCREEN_MANAGER.FF20);
            getTool.position = new Vector2(1148f, 2880f);
            getTool.text = "Get tools >\nfrom here";
            textAnims.Add(getTool);
            SCREEN_MANAGER.worldShipAnims.Add(getTool);

            killFire = new InWorldText(SCREEN_MANAGER.FF20);
            killFire.position = new Vector2(1260f, 2387f);
            killFire.text = "Put out the fire";
            textAnims.Add(killFire);
            SCREEN_MANAGER.worldShipAnims.Add(killFire);

            selectCrew = new InWorldText(SCREEN_MANAGER.FF20);
            selectCrew.position = new Vector2(1560f, 2170f);
            selectCrew.text = CONFIG.keyBindings[7].tip + "\nSelect this crew";
            textAnims.Add(selectCrew);
            SCREEN_MANAGER.worldShipAnims.Add(selectCrew);

            orderCrew = new InWorldText(SCREEN_MANAGER.FF20);
            orderCrew.position = new Vector2(1576f, 1410f);
            orderCrew.text = CONFIG.keyBindings[7].tip + "\nOrder crew to use this console";
            textAnims.Add(orderCrew);
            SCREEN_MANAGER.worldShipAnims.Add(orderCrew);

            turnShip = new InWorldText(SCREEN_MANAGER.FF20);
            // Placed once, relative to where the ship is now; it does not follow the ship
            // afterwards.
            turnShip.position = PLAYER.currentShip.position + new Vector2(-300, 200);
            textAnims.Add(turnShip);
            SCREEN_MANAGER.worldSpaceAnims.Add(turnShip);

            fireGuns = new InWorldText(SCREEN_MANAGER.FF20);
            fireGuns.position = PLAYER.currentShip.position + new Vector2(-500, -400);
            fireGuns.text = CONFIG.keyBindings[11].tip + " to fire primary weapons";
            textAnims.Add(fireGuns);
            SCREEN_MANAGER.worldSpaceAnims.Add(fireGuns);

            flyTowards = new InWorldText(SCREEN_MANAGER.FF46);
            flyTowards.position = waypoint1;
            flyTowards.text = "Fly towards green things";
            textAnims.Add(flyTowards);
            SCREEN_MANAGER.worldSpaceAnims.Add(flyTowards);

            missiles = new InWorldText(SCREEN_MANAGER.FF20);
            missiles.position = waypoint1 + new Vector2(1000, 500);
            missiles.text = CONFIG.keyBindings[13].tip + " fire missiles at target";
            textAnims.Add(missiles);
            SCREEN_MANAGER.worldSpaceAnims.Add(missiles);

            PROCESS_REGISTER.currentCosm.klaxonOverride = true;
            // Set to -1 here and back to 0 in gunCheckFunc once a crew member takes console 1.
            PLAYER.currentShip.hackingAvailable = -1f;

            //lock the doors:
            foreach (Module d in PROCESS_REGISTER.currentCosm.modules)
            {
                if (d.type == ModuleType.door)
                {
                    (d as Door).locked = true;
                }

            }
            // Tiles are sorted by their A value: 220 and 200 go to fireStop, and 160 goes to
            // fireSafe and gets a random burning value from RANDOM.Next(4). If every roll is 0 and
            // no fireStop tile burns, the fire check passes on its first run.
            foreach (ModTile m in PROCESS_REGISTER.currentCosm.tiles)
            {
                if (m.A == 220)
                {
                    fireStop.Add(m.X);

                }
                if (m.A == 200)
                {
                    fireStop.Add(m.X);
                }
                if (m.A == 160)
                {
                    fireSafe.Add(m.X);
                    m.burning = (byte)RANDOM.Next(4);
                }
            }
            crewAnchor = PROCESS_REGISTER.currentCosm.crew[(byte)0].position;
            PLAYER.avatar.position += new Vector2(16f, 32f);
            // null lets the stage sequence move on; a stage set to itself runs again.
            stage.nextStage = null;
            return false;
        }

        /// <summary>
        /// Runs on each pass until no tracked tile is burning. It keeps crew 0 from getting bored
        /// and keeps the avatar at full health while the fire is out of control.
        /// </summary>
        public bool fireCheckFunc(CallFunctionStage stage, float elapsed)
        {
            PROCESS_REGISTER.currentCosm.crew[(byte)0].boredom = 0f;
            PLAYER.avatar.health = 255;
            bool areTheresFiresYo = false;
            foreach (int a in fireStop)
            {
                // A burning fireStop tile is put out and the removal is published, but it still
                // counts as a fire for this pass, so the stage runs at least once more.
                if (PROCESS_REGISTER.currentCosm.tiles[a].burning > (byte)0)
                {
                    areTheresFiresYo = true;
                    PROCESS_REGISTER.currentCosm.tiles[a].burning = (byte)0;
                    PROCESS_REGISTER.currentCosm.publisher.igniteRemovedCosm((uint)a);
                }

                // Both loops publish a SpriteUpdate for each tracked tile whose A value is below
                // 140.
                if ((double)PROCESS_REGISTER.currentCosm.tiles[a].A < 140.0)
                {
                    SpriteUpdate d = SpriteUpdate.newPooled();
                    d.add(a, false, false, 20);
                    PROCESS_REGISTER.currentCosm.publisher.publishServer(d);
                }
            }
            foreach (int b in fireSafe)
            {
                if (PROCESS_REGISTER.currentCosm.tiles[b].burning > (byte)0)
                {
                    areTheresFiresYo = true;
                }

                if ((double)PROCESS_REGISTER.currentCosm.tiles[b].A < 140.0)
                {
                    SpriteUpdate d = SpriteUpdate.newPooled();
                    d.add(b, false, false, 20);
                    PROCESS_REGISTER.currentCosm.publisher.publishServer(d);
                }
            }

            if (!areTheresFiresYo)
            {
                PROCESS_REGISTER.currentCosm.klaxonOverride = false;

                repRoom = new InWorldText(SCREEN_MANAGER.FF20);
                repRoom.position = new Vector2(1560f, 2387f);
                repRoom.text = "Repair the cargo bay";
                textAnims.Add(repRoom);
                SCREEN_MANAGER.worldShipAnims.Add(repRoom);
                // Duration 1 lets the text fade out, and removing it from textAnims stops test
                // from resetting the duration to 60.
                if (killFire != null)
                    killFire.duration = 1f;
                textAnims.Remove(killFire);

                // Jumps to the repair check by explicit index instead of leaving nextStage null.
                stage.nextStage = allStages[3];
            }
            else
            {
                stage.nextStage = stage;
            }
           
            return false;
        }

        public bool repCheckFunc(CallFunctionStage stage, float elapsed)
        {
            PROCESS_REGISTER.currentCosm.crew[(byte)0].boredom = 0f;

            // Only the first cargo bay counts. The stage repeats until its hitpoints equal
            // hitpointsMax, then unlocks every door that initialSetupFunc locked.
            CargoBay b = PROCESS_REGISTER.currentCosm.cargoBays[0];
            if (b.hitpoints == b.hitpointsMax)
            {
                foreach (Module e in PROCESS_REGISTER.currentCosm.modules)
                {
                    if (e.type == ModuleType.door)
                    {
                        (e as Door).locked = false;
                    }
                }

                if (repRoom != null)
                    repRoom.duration = 1f;
                textAnims.Remove(repRoom);

                stage.nextStage = null;
            }
            else
            {
                stage.nextStage = stage;
            }
            return false;
        }

        

        /// <summary>
        /// Passes as soon as console 1 has a crew member who is not the player's avatar, so sitting
        /// there yourself does not count.
        /// </summary>
        public bool gunCheckFunc(CallFunctionStage stage, float elapsed)
        {

            if (PLAYER.currentShip.consoles[(byte)1].crew != null && PLAYER.currentShip.consoles[(byte)1].crew != PLAYER.avatar)
            {
                if (selectCrew != null)
                    selectCrew.duration = 1f;
                textAnims.Remove(selectCrew);
                if (orderCrew != null)
                    orderCrew.duration = 1f;
                textAnims.Remove(orderCrew);

                useBridge = new InWorldText(SCREEN_MANAGER.FF20);
                useBridge.position = new Vector2(1576f, 1600f);
                useBridge.text = "Use the navigation console";
                textAnims.Add(useBridge);
                SCREEN_MANAGER.worldShipAnims.Add(useBridge);

                PLAYER.currentShip.hackingAvailable = 0f;
                stage.nextStage = null;
            }
            else
            {
                stage.nextStage = stage;
            }
            return false;
        }

        /// <summary>
        /// One-shot: places a message at waypoint2 and moves on to the attack waves.
        /// </summary>
        public bool spawanBaddiesprepFunc(CallFunctionStage stage, float elapsed)
        {
            surviveMessage = new InWorldText(SCREEN_MANAGER.FF46);
            surviveMessage.position = waypoint2;
            surviveMessage.text = "Test the respawn on death feature";
            textAnims.Add(surviveMessage);
            SCREEN_MANAGER.worldSpaceAnims.Add(surviveMessage);

            stage.nextStage = null;
            return false;
        }

        /// <summary>
        /// The wrapper returns true, while every other callback here returns false.
        /// </summary>
        private bool finishQuest(CallFunctionStage stage, float elapsed)
        {
            finishQuest();
            return true;
        }


        /// <summary>
        /// Also called from test when the tutorial is skipped or cannot run, so currentCosm may
        /// already be null; that case is checked. All hint texts are expired at once by setting
        /// their duration to zero.
        /// </summary>
        private void finishQuest()
        {
            foreach (var a in textAnims)
            {
                a.duration = 0;
            }
            textAnims.Clear();
            if (PROCESS_REGISTER.currentCosm != null)
            {
                Crew throwAway;
                // Takes the avatar out of the tutorial ship's crew and marks that cosm as no
                // longer alive.
                PROCESS_REGISTER.currentCosm.crew.TryRemove(PLAYER.avatar.id, out throwAway);
                PROCESS_REGISTER.currentCosm.alive = false;
            }


            // Everything from here on is added to the home grid session, not to the tutorial
            // session.
            PLAYER.currentSession = PLAYER.currentWorld.getSession(CONFIG.spHomeGrid);

            // This ship is placed with a fixed position and angle, and its id is passed to
            // Tutorial1, which runs together with AirlockTutorial.
            Ship removeThis = SHIPBAG.makeShip(51, (byte)0);
            removeThis.dontAbstract();
            removeThis.unlockIndex = 48;
            removeThis.setID(PLAYER.currentWorld.getUID());
            removeThis.setFaction(2ul);
            removeThis.position.X = -39500f;
            removeThis.position.Y = 39000f;
            removeThis.rotationAngle = -1.3f;
            removeThis.grid = CONFIG.spHomeGrid;
            PLAYER.currentSession.addLocalShip(removeThis, SessionEntry.preexisting);

            PLAYER.currentGame.activeQuests.Add(new Tutorial1(removeThis.id));
            PLAYER.currentGame.activeQuests.Add(new AirlockTutorial());
           
            // The quest is completed before the station file is read, so if opening
            // Data/home_base.stn fails, the quest has already been completed.
            PLAYER.currentGame.completeQuest(this);
            // FileMode.Open needs the file to exist under the working directory; FileStream throws
            // if it does not.
            using (var stream = new FileStream(Path.Combine(Directory.GetCurrentDirectory(), "Data", "home_base.stn"), FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader r = new BinaryReader(stream))
                {
                    WorldActor toPurge = new WorldActor(r);
                    if (toPurge.data != null)
                    {
                        // The station's stored crew is dropped before it is placed, when the
                        // loaded actor has data.
                        toPurge.data.crew = null;
                    }
                    toPurge.grid = CONFIG.spHomeGrid;
                    toPurge.position.X = -40000;
                    toPurge.position.Y = 40000;
                    toPurge.faction = 2;
                    toPurge.id = PLAYER.currentWorld.getUID();
                    (PLAYER.currentWorld as WorldRev3).database.manualBackups.Enqueue(toPurge);

                     Station s = toPurge.getStation();
                    // homeBaseId must be set before the agents below are placed, because they are
                    // placed by this id.
                    PLAYER.currentGame.homeBaseId = s.id;
                    PLAYER.currentShip = SHIPBAG.makeShip(67, (byte)1);
                    PLAYER.currentShip.setID(PLAYER.currentWorld.getUID());
                    PLAYER.currentShip.setFaction(2);
                    PLAYER.currentSession.addLocalShip(PLAYER.currentShip, SessionEntry.preexisting);
                    PLAYER.currentShip.position.X = -34000;
                    PLAYER.currentShip.position.Y = 44000;
                    PROCESS_REGISTER.currentCosm = PLAYER.currentShip.cosm;
                    // The new ship's crew 0 becomes the player. Equipment and inventory are copied
                    // from the old avatar before PLAYER.avatar is pointed at the new crew member,
                    // because after that the old avatar is no longer reachable through PLAYER.
                    PROCESS_REGISTER.currentCosm.crew[(byte)0].isPlayer = true;
                    PROCESS_REGISTER.currentCosm.crew[(byte)0].faction = CONFIG.playerFaction;
                    PROCESS_REGISTER.currentCosm.crew[(byte)0].heldArmor = PLAYER.avatar.heldArmor;
                    PROCESS_REGISTER.currentCosm.crew[(byte)0].heldUtility = PLAYER.avatar.heldUtility;
                    PROCESS_REGISTER.currentCosm.crew[(byte)0].vanityItem = PLAYER.avatar.vanityItem;
                    PROCESS_REGISTER.currentCosm.crew[(byte)0].inventory = PLAYER.avatar.inventory;
                    PROCESS_REGISTER.currentCosm.crew[(byte)0].heldSlot = PLAYER.avatar.heldSlot;
                    PLAYER.avatar.isPlayer = false;
                    PLAYER.avatar.state = CrewState.dead;
                    PLAYER.avatar.health = 0;
                    PLAYER.avatar = PROCESS_REGISTER.currentCosm.crew[(byte)0];
                    // Each coordinate is (value - origin) % span + origin. For X, (1652.5 - 432) %
                    // 1280 = 1220.5, and 1220.5 + 432 = 1652.5. For Y, (3311 - 2688) % 1800 = 623,
                    // and 623 + 2688 = 3311.
                    PLAYER.avatar.position = new Vector2((float)((1652.5 - 432) % 1280 + 432),(float)((3311.0 - 2688) % 1800 + 2688));
                    // The new ship's cosm is initialised once here and again after rearm is set
                    // below.
                    PLAYER.currentShip.cosm.init();
                    removeThis.cosm.init();
                    PLAYER.currentSession.stations.Add(s);
                    s.toggleDocking(true);
                    PROCESS_REGISTER.currentCosm.rearm = true;
                    PROCESS_REGISTER.currentCosm.init();

                    // Station placement: move by 640 on each axis (ten units of 64), subtract the
                    // art origin, then subtract 161 and 202. The game position is taken from this
                    // final value.
                    s.position.X += 64 * 10;
                    s.position.Y += 64 * 10;
                    s.position -= s.artOrigin;
                    s.position.X -= 161;
                    s.position.Y -= 202;

                    //place barkeep bot
                    RobotBarkeep rb = new RobotBarkeep();
                    // Both agents are attached to the new home base station as permanent agents.
                    PLAYER.currentGame.agentTracker.placePerminantAgent(PLAYER.currentGame.homeBaseId, rb);

                    OneAgent ag = new OneAgent();
                    PLAYER.currentGame.agentTracker.placePerminantAgent(PLAYER.currentGame.homeBaseId, ag);
                    PLAYER.currentGame.position = s.position;
                    // Control ends on the navigation screen aboard the new ship.
                    SCREEN_MANAGER.goto_screen("Ship Navigation");
                }

            }
        }
    }
}
