/*
 * Runs a passenger delivery job. One constructor spawns the passenger as passive crew on the
 * player's ship from a GenericPassenger; the other restores the job from a save, after which the
 * first test call finds the crew again by name around the last recorded grid. Each test call fails
 * the job if the passenger is lost, pays a cut of their wallet if they died, scans once for their
 * best bedroom, and builds up discomfort from that room's quality against their fancy preference.
 * Past a threshold the passenger complains through a dialogue whose choices feed back into that
 * state, and a later complaint can set a nearby tile burning. Docking at the destination opens the
 * farewell dialogue, pays the reward, and completes the quest once that dialogue closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class ProceduralTaxiQuest : TriggerEvent
    {
        /// <summary>
        /// Each pool holds one line, and callers pick with RANDOM.Next(Length), so lines can be
        /// added without touching the picking code.
        /// </summary>
        private static string[] roomMissing = new string[] { "So uuh, is there a room available for me? Or am I just meant to stand in the halls?" };
        private static string[] roomComplaints = new string[] { "Hi, uuh, I was wondering if there was maybe a better room available? The one I found isn't very comfortable." };
        private static string[] roomOfferResponse = new string[] { "Sure, but where will they sleep?" };

        /// <summary>
        /// Discomfort that grows by elapsed * (fancy - bedroomQuality) / 100 while no dialogue is
        /// open; past 400 it drives the complaint path. writeData does not save it, so it restarts
        /// at zero after loading.
        /// </summary>
        private float roomSucks = 0;
        /// <summary>
        /// longWait and captainAbsent only accumulate in test and are not written by writeData.
        /// </summary>
        private float longWait = 0;
        private float captainAbsent = 0;

        /// <summary>
        /// Scales with distance: a destDist of 3 gives 600.
        /// </summary>
        private float expectedDuration = 0;

        /// <summary>
        /// The dialogue this quest has on screen, or null. While it is set, timers stop and docking
        /// is not checked; once removeMe is set, test resolves it according to stage.
        /// </summary>
        private DialogueSelectRev2 dialogue;

        //given on init
        private Point destinationGrid;
        private Vector2 destinationLocation;
        private ulong destinationID;
        private float destDist;
        private TaxiRewardType rewardType;
        private int creditValue;
        private uint researchRewardID;

        private bool male;
        private float fancy;
        private float pyro;
        private float klepto;
        private string passenger;

        /// <summary>
        /// The live passenger. It is null after loading until findCrew locates them by name.
        /// </summary>
        private Crew crewRef;
        /// <summary>
        /// Grid of the ship holding the passenger. storeCrewData refreshes it each test call, and
        /// it is saved so findCrew knows which session to search.
        /// </summary>
        private Point crewLastSector;

        private Storage stolenItems;

        /// <summary>
        /// Set once the bedroom scan has run on the player's ship, even if no room was chosen; a
        /// successful kill clears it so the scan runs again.
        /// </summary>
        private bool foundRoom = false;
        private bool startedAFire = false;

        /// <summary>
        /// After the first complaint dialogue, later threshold crossings go to the steal or fire
        /// branch instead of another dialogue.
        /// </summary>
        private bool complainedAboutRoom = false;

        /// <summary>
        /// Counts up to 30 between complaint checks; unlike roomSucks it is saved.
        /// </summary>
        private float boredomTimer = 0;

        /// <summary>
        /// Quality of the chosen bedroom; zero means none was chosen and selects the missing-room
        /// dialogue.
        /// </summary>
        private float bedroomQuality = 0;
        /// <summary>
        /// X of the last non-blocking tile in the chosen bedroom.
        /// </summary>
        private int homeSpot = 0;

        /// <summary>
        /// Crew name offered in the room dialogue, reused by kill() when opcode 2 comes back, so
        /// the name shown and the name killed match.
        /// </summary>
        private string randname;

        /// <summary>
        /// Builds a new job from the passenger offer and places the passenger at the avatar's
        /// position in the current cosm, so the room scan and the delivery check can find them
        /// there.
        /// </summary>
        public ProceduralTaxiQuest(GenericPassenger source)
        {
            this.name = "Passenger delivery";

            this.destinationGrid = source.destinationGrid;
            this.destinationLocation = source.destinationLocation;
            this.destinationID = source.destinationID;
            this.destDist = source.destDist;
            this.rewardType = source.rewardType;
            this.creditValue = source.creditValue;
            passenger = source.name;
            male = source.male;
            researchRewardID = source.researchRewardID;

            expectedDuration = 200 * destDist;

            fancy = source.fancyPref;
            pyro = source.pyromania;
            klepto = source.kleptomaina;

            //spawn the passenger crew on your ship
            Crew newCrew = new Crew();
            newCrew.name = source.name;
            newCrew.inventory = null;
            newCrew.faction = 9;
            newCrew.position = PLAYER.avatar.position;
            newCrew.pendingPosition = PLAYER.avatar.position;
            newCrew.team = new CrewTeam();
            newCrew.isPassive = true;
            // Points the passenger's team at the player's owned ship; storeCrewData reasserts this
            // every tick until delivery.
            newCrew.team.orderid = PLAYER.currentTeam.ownedShip;


            newCrew.holdsCosmOpen = true;

            crewRef = newCrew;
            PROCESS_REGISTER.currentCosm.addCrew(newCrew);

            tip = new ToolTip();
            tip.tip = name;
            tip.setDescription("Deliver your passenger.");
            // Only credit rewards show a cost; blueprint rewards show just the reward type.
            tip.addStat("Reward", rewardType.ToString(), true);
            if (rewardType == TaxiRewardType.credits)
            {
                tip.cost = SCREEN_MANAGER.formatCreditString(creditValue);
            }

            // The arrow is keyed by name, which is why failure and death remove it with
            // removeGreenArrow(name).
            PLAYER.addGreenArrow(name, destinationGrid, destinationLocation, this);
        }

        /// <summary>
        /// Reads fields in exactly the order writeData writes them. crewRef is left null, so the
        /// first test call runs findCrew using the restored crewLastSector.
        /// </summary>
        public ProceduralTaxiQuest(BinaryReader r)
        {
            name = "Passenger delivery";

            this.destinationGrid = new Point(r.ReadInt32(), r.ReadInt32());
            this.destinationLocation = new Vector2(r.ReadSingle(), r.ReadSingle());
            this.destinationID = r.ReadUInt64();
            this.destDist = r.ReadSingle();
            this.rewardType = (TaxiRewardType)r.ReadInt32();
            this.creditValue = r.ReadInt32();
            this.researchRewardID = r.ReadUInt32();
            male = r.ReadBoolean();
            boredomTimer = r.ReadSingle();
            fancy = r.ReadSingle();
            pyro = r.ReadSingle();
            klepto = r.ReadSingle();

            startedAFire = r.ReadBoolean();

            bool haveCrew = r.ReadBoolean();
            if (haveCrew)
            {
                passenger = r.ReadString();

                // Older saves end with false here; newer ones with true and the passenger's last
                // grid.
                if (r.ReadBoolean())
                {
                    crewLastSector = new Point(r.ReadInt32(), r.ReadInt32());
                }
            }

            tip = new ToolTip();
            tip.tip = name;
            tip.setDescription("Deliver your passenger.");
            tip.addStat("Reward", rewardType.ToString(), true);
            if (rewardType == TaxiRewardType.credits)
            {
                tip.cost = SCREEN_MANAGER.formatCreditString(creditValue);
            }

            PLAYER.addGreenArrow(name, destinationGrid, destinationLocation, this);

            // Restores the fire warning text if the saved job had already started a fire.
            updateTipFireDesc();
        }
        /// <summary>
        /// Only ever switches to the warning; with no fire it leaves the text the constructor set.
        /// </summary>
        private void updateTipFireDesc()
        {
            if (startedAFire)
            {
                tip.setDescription("Your passenger is angry about their room and the duration of the trip. Deliver them soon or they will grow restless and set your ship on fire.");
            }
        }
        /// <summary>
        /// Layout is fixed positional; any change must be mirrored in the BinaryReader constructor.
        /// The passenger name is always written behind a true flag, and the passenger's last grid
        /// behind another.
        /// </summary>
        public override void writeData(BinaryWriter w)
        {
            w.Write(destinationGrid.X);
            w.Write(destinationGrid.Y);
            w.Write(destinationLocation.X);
            w.Write(destinationLocation.Y);
            w.Write(destinationID);
            w.Write(destDist);
            w.Write((int)rewardType);
            w.Write(creditValue);
            w.Write(researchRewardID);
            w.Write(male);
            w.Write(boredomTimer);

            w.Write(fancy);
            w.Write(pyro);
            w.Write(klepto);

            // roomSucks, complainedAboutRoom and foundRoom are not written, so after loading the
            // bedroom scan and the complaint sequence start over.
            w.Write(startedAFire);

            w.Write(true);
            w.Write(passenger);

            w.Write(true);
            w.Write(crewLastSector.X);
            w.Write(crewLastSector.Y);
        }

        /// <summary>
        /// Runs on each test call while the passenger is aboard a loaded ship: it keeps
        /// crewLastSector current for saving and keeps their order pointed at the player's ship.
        /// Stage 777 skips it, so the destination order set on docking is not overwritten.
        /// </summary>
        private void storeCrewData()
        {
            if (crewRef != null && crewRef.currentCosm != null && crewRef.currentCosm.ship != null && stage != 777)
            {
                crewLastSector = crewRef.currentCosm.ship.grid;
                crewRef.team.orderid = PLAYER.currentTeam.ownedShip;
            }
        }

        /// <summary>
        /// Searches by passenger name. If an open session sits at crewLastSector (the last matching
        /// one wins), its ships and then its stations are checked, reading live cosm crew when a
        /// cosm is loaded and stored data crew otherwise. With no such session it checks the
        /// world's puppets. The first name match is kept; with none, crewRef stays null and test
        /// fails the job.
        /// </summary>
        private void findCrew()
        {
            BattleSession bs = null;
            WorldRev3 world = PLAYER.currentWorld as WorldRev3;
            foreach (BattleSession session in world.openSessions)
            {
                if (session.grid == crewLastSector)
                {
                    bs = session;
                }
            }
            if (bs != null)
            {
                foreach (Ship sh in bs.allShips.Values)
                {
                    if (sh.cosm != null)
                    {
                        // This break only leaves the inner loop; the crewRef check below stops the
                        // ship loop.
                        foreach (byte b in sh.cosm.crew.Keys)
                        {
                            Crew c = null;
                            if (sh.cosm.crew.TryGetValue(b, out c))
                            {
                                if (c.name == passenger)
                                {
                                    crewRef = c;
                                    break;
                                }
                            }
                        }
                    }
                    else if (sh.data != null && sh.data.crew != null)
                    {
                        foreach (Crew c in sh.data.crew)
                        {
                            if (c.name == passenger)
                            {
                                crewRef = c;
                                break;
                            }
                        }
                    }
                    if (crewRef != null)
                    {
                        break;
                    }
                }

                if (crewRef == null)
                {
                    foreach (Station s in bs.stations)
                    {
                        if (s.cosm != null)
                        {
                            foreach (byte b in s.cosm.crew.Keys)
                            {
                                Crew c = null;
                                if (s.cosm.crew.TryGetValue(b, out c))
                                {
                                    if (c.name == passenger)
                                    {
                                        crewRef = c;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (s.data != null && s.data.crew != null)
                        {
                            foreach (Crew c in s.data.crew)
                            {
                                if (c.name == passenger)
                                {
                                    crewRef = c;
                                    break;
                                }
                            }
                        }
                        if (crewRef != null)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                foreach (Puppet p in world.puppetUpdateList)
                {
                    if (p.data != null && p.data.crew != null)
                    {
                        foreach (Crew c in p.data.crew)
                        {
                            if (c.name == passenger)
                            {
                                crewRef = c;
                                break;
                            }
                        }
                    }
                    if (crewRef != null)
                    {
                        break;
                    }
                }
            }

            
        }

        /// <summary>
        /// Called on each update with elapsed time. It returns true only when the job ends: lost
        /// passenger, death, or a closed farewell dialogue. Each of those paths removes or
        /// completes the quest first.
        /// </summary>
        public override bool test(float elapsed)
        {
            
            // Only after loading can crewRef be null here.
            if (crewRef == null)
            {
                findCrew();
            }

            if (crewRef == null)
            {
                SCREEN_MANAGER.alerts.Enqueue("Taxi mission failed: can not find passenger");
                PLAYER.currentGame.activeQuests.Remove(this);
                PLAYER.removeGreenArrow(name);

                return true;
            }

            storeCrewData();

            if (crewRef.state == CrewState.dead)
            {
                // The wallet payout needs the body in the player's current cosm. ret runs from 0.1
                // to 0.4, so a creditValue of 1000 with ret 0.25 pays 250.
                if (crewRef.currentCosm == PROCESS_REGISTER.currentCosm)
                {
                    double ret = 0.1 + (RANDOM.NextDouble() * 0.3);
                    ulong reward = (ulong)(creditValue * ret);
                    SCREEN_MANAGER.alerts.Enqueue("Your passenger died and only had $" + reward.ToString() + " in their wallet");
                    CHARACTER_DATA.credits += reward;
                }
                else
                {
                    SCREEN_MANAGER.alerts.Enqueue("Your passenger died and they weren't close enough to steal their wallet");
                }
                PLAYER.removeGreenArrow(name);
                PLAYER.currentGame.activeQuests.Remove(this);

                return true;
            }

            if (foundRoom == false)
            {
                // The scan waits until the player is on their owned ship with the passenger in the
                // same cosm, then runs once.
                if (PLAYER.currentShip.id == PLAYER.currentTeam.ownedShip && crewRef.currentCosm == PROCESS_REGISTER.currentCosm)
                {
                    foundRoom = true;
                    int bedroomCount = 0;
                    float bestQualityFound = 0;
                    Bedroom bestRoom = null;
                    foreach (Module m in crewRef.currentCosm.modules)
                    {
                        if (m.type == ModuleType.bedroom)
                        {
                            Bedroom b = m as Bedroom;
                            bedroomCount++;
                            // Strict greater-than: a room with quality 0 is never chosen, and on
                            // ties the first room seen is kept.
                            if (b.quality > bestQualityFound)
                            {
                                bestQualityFound = b.quality;
                                bestRoom = b;
                            }
                        }
                    }
                    // A room is only recorded if there are at least as many bedrooms as crew in
                    // the cosm. Three crew with two bedrooms leaves bedroomQuality at 0 and leads
                    // to the missing-room dialogue.
                    if (crewRef.currentCosm.crew.Count <= bedroomCount)
                    {
                        if (bestRoom != null)
                        {
                            bedroomQuality = bestQualityFound;
                            // The loop keeps overwriting, so homeSpot ends as the X of the last
                            // non-blocking tile.
                            foreach (ModTile t in bestRoom.tiles)
                            {
                                if (t.blocking == false)
                                {
                                    homeSpot = t.X;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // All accumulation pauses while a dialogue is open.
                if (dialogue == null)
                {
                    boredomTimer += elapsed;
                    longWait += elapsed;

                    // Rate example: fancy 60 against quality 20 adds 0.4 per unit of elapsed and
                    // crosses 400 after 1000. A room at or above fancy adds nothing.
                    if (fancy > bedroomQuality)
                    {
                        float amt = (fancy - bedroomQuality)/100;
                        roomSucks += elapsed * amt;
                    }
                    if (PROCESS_REGISTER.currentCosm != crewRef.currentCosm)
                    {
                        captainAbsent += elapsed;
                    }

                    // Complaint checks run once per 30 units of elapsed, not on every tick.
                    if (boredomTimer > 30)
                    {
                        boredomTimer = 0;
                        if (roomSucks > 400)
                        {
                            // Once the passenger has complained, they act out. Away on another
                            // live cosm, the klepto roll applies; sharing the player's cosm, a
                            // pyro roll may set a tile burning.
                            if (complainedAboutRoom)
                            {
                                if (crewRef.currentCosm != PROCESS_REGISTER.currentCosm && crewRef.currentCosm != null && crewRef.currentCosm.alive)
                                {
                                    if (klepto > 0.05 && RANDOM.chance(0.5)) 
                                    {
                                    }
                                }
                                else if (crewRef.currentCosm == PROCESS_REGISTER.currentCosm)
                                {
                                    if (RANDOM.chance(pyro))
                                    {
                                        // Picks a point within 32 of the passenger and turns it
                                        // into a row-major index of 16-unit tiles. For example,
                                        // pos (48, 32) on a cosm 10 tiles wide gives 3 + 2 * 10 =
                                        // 23.
                                        Vector2 pos = crewRef.position + RANDOM.squareVector(32);
                                        int index = (int)(pos.X / 16 + (pos.Y / 16) * PROCESS_REGISTER.currentCosm.width);
                                        // The bounds, null and alpha checks skip points off the
                                        // grid or on empty tiles, and then nothing burns this
                                        // round.
                                        if (index > 0 && index < PROCESS_REGISTER.currentCosm.tiles.Length && PROCESS_REGISTER.currentCosm.tiles[index] != null && PROCESS_REGISTER.currentCosm.tiles[index].A > 0)
                                        {
                                            PROCESS_REGISTER.currentCosm.tiles[index].burning = (byte)RANDOM.Next(4);
                                            // Saved with the job, and it switches the tooltip to
                                            // the warning.
                                            startedAFire = true;
                                            updateTipFireDesc();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A 0.4 roll at each 30-unit check, so the first complaint can
                                // take several checks after the threshold is passed.
                                if (RANDOM.chance(0.4))
                                {
                                    doRoomSucksDialogue();
                                }
                            }
                        }
                    }
                }
            }

            if (dialogue == null)
            {
                // Delivery needs the player's ship docked at the destination and the passenger in
                // the player's current cosm. orderid moves to the destination as soon as docking
                // is seen.
                if (PLAYER.currentShip != null && PLAYER.currentShip.dockedAt != null && PLAYER.currentShip.dockedAt.id == destinationID)
                {
                    crewRef.team.orderid = destinationID;
                    foreach (Crew i in PROCESS_REGISTER.currentCosm.crew.Values)
                    {
                        if (i == crewRef)
                        {
                            // Sets stage 777, which stops storeCrewData and makes closing the
                            // dialogue complete the quest.
                            doMissionCompleteDialogue();
                        }
                    }
                }
            }

            // Dialogue results are read by stage: 2 is the room complaint, 777 the farewell.
            if (dialogue != null && dialogue.removeMe)
            {
                PLAYER.currentSession.unpause();
                if (stage == 2)
                {
                    if (dialogue.opcode == 2)
                    {
                        // Only a successful kill resets discomfort and clears foundRoom, so the
                        // next eligible tick rescans bedrooms against the new crew count.
                        if (PLAYER.currentGame.team.kill(randname))
                        {
                            roomSucks = 0;
                            foundRoom = false;
                        }
                    }
                    else if (dialogue.opcode == 1)
                    {
                        roomSucks = 0;
                        // Doubles the recorded quality, for example 20 to 40, which slows or stops
                        // further roomSucks growth against fancy.
                        bedroomQuality += bedroomQuality;
                    }
                }
                else if (stage == 777)
                {
                    PLAYER.currentGame.completeQuest(this);
                    return true;
                }
                // Clearing the dialogue resumes the timers and the docking check.
                dialogue = null;
            }
            return false;
        }

        /// <summary>
        /// Pays the reward while building the dialogue, before the player closes it. The session
        /// stays paused until test sees removeMe.
        /// </summary>
        private void doMissionCompleteDialogue()
        {
            stage = 777;
            PLAYER.currentSession.pause();

            DialogueTree root = new DialogueTree();

            DialogueTree leave = new DialogueTree();


            string reward = "";
            if (rewardType == TaxiRewardType.credits)
            {
                reward = "I've transferred the credits I owe you.";
                CHARACTER_DATA.credits += (uint)creditValue;
            }
            else if (rewardType == TaxiRewardType.blueprints)
            {
                reward = "I've transferred the blueprint I found to your database.";
                // A blueprint already excluded is not granted again. Exclusive ones are excluded
                // right after granting, so a later grant of the same ID takes the duplicate
                // branch.
                if (CHARACTER_DATA.hasResearchExclusion(researchRewardID) == false)
                {
                    CHARACTER_DATA.addResearch(new ResearchProgress(researchRewardID));
                    if (LOOTBAG.exclusive[researchRewardID])
                    {
                        CHARACTER_DATA.excludeResearch(researchRewardID);
                    }
                    if (LOOTBAG.tips.ContainsKey(researchRewardID))
                    {
                        SCREEN_MANAGER.alerts.Enqueue("Research unlocked: " + LOOTBAG.tips[researchRewardID]);
                    }
                    else
                    {
                        SCREEN_MANAGER.alerts.Enqueue("Research unlocked");
                    }
                }
                else
                {
                    SCREEN_MANAGER.alerts.Enqueue("Duplicate research found...why does the world hate this quest?");
                }
            }
            root.text = "Well, this is my stop. Thanks for the ride. " + reward;

            root.addOption("Goodby.", leave);

            // The speaker is looked up by the same passenger name used to find the crew.
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent(passenger), root);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        /// <summary>
        /// Sets complainedAboutRoom at once, so whatever the player picks, later threshold
        /// crossings take the acting-out branch.
        /// </summary>
        private void doRoomSucksDialogue()
        {
            stage = 2;


            complainedAboutRoom = true;

            PLAYER.currentSession.pause();

            DialogueTree root = new DialogueTree();

            DialogueTree notFound = new DialogueTree();
            DialogueTree roomAvailableOption = new DialogueTree();
            roomAvailableOption.opcode = 1;
            DialogueTree killYesOption = new DialogueTree();
            killYesOption.opcode = 2;
            DialogueTree noRoomOption = new DialogueTree();



            // Zero quality means no bedroom was chosen, so the passenger asks for a room and may
            // be offered another crew member's.
            if (bedroomQuality == 0)
            {
                root.text = roomMissing[RANDOM.Next(roomMissing.Length)];
                foreach (Module m in crewRef.currentCosm.modules)
                {
                    if (m.type == ModuleType.bedroom)
                    {
                        // The offer is built once, at the first bedroom, so randname is both the
                        // name shown and the name kill() uses.
                        if (PLAYER.currentGame.team.hasCrew())
                        {
                            randname = PLAYER.currentGame.team.randomCrewName();
                            root.addOption("Do you want " + randname + "'s room?", notFound);

                            // This reply leads to killYesOption (opcode 2), which test turns into
                            // team.kill(randname).
                            notFound.text = roomOfferResponse[RANDOM.Next(roomOfferResponse.Length)];
                            notFound.addOption("It's done. Enjoy your new room.(kill " + randname + ")", killYesOption);
                            break;
                        }
                    }
                }
                // roomAvailableOption carries opcode 1, which test answers by clearing discomfort
                // and doubling bedroomQuality. noRoomOption sets no opcode.
                root.addOption("Sorry about the room situation. I'll make sure it's a short trip.", roomAvailableOption);
                root.addOption("I believe you have mistaken me for someone who cares.", noRoomOption);
            }
            else
            {
                root.text = roomComplaints[RANDOM.Next(roomComplaints.Length)];
                root.addOption("Sorry about the room situation. I'll make sure it's a short trip.", roomAvailableOption);
                root.addOption("I believe you have mistaken me for someone who cares.", noRoomOption);
            }

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent(passenger), root);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        private void doMissionFailedDialogue()
        {

        }
    }
}
