/*
 * Runs a staged tutorial quest. It finds the station nearest the start asteroid and points the
 * player to it with a green arrow. It plays conversations with the agent "One" and finishes once
 * gold ore is in the player's inventory aboard that station, or the player goes elsewhere. test
 * moves an integer stage forward one step at a time: a locate stage, conversation stages that
 * pause the session and wait for the shown DialogueSelectRev2 to set removeMe, stages that set a
 * tooltip and arrow, and stages that wait on the current ship id and a shared timer. Saving stores
 * stage, station id and position; loading rounds the stage down to 0, 3 or 7.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class FirstFlightQuest : TriggerEvent
    {
        /// <summary>
        /// The conversation currently on screen; stages 2, 6 and 9 poll its removeMe flag to learn
        /// that the player has closed it.
        /// </summary>
        DialogueSelectRev2 dialogue;
        /// <summary>
        /// Seconds of delay accumulated in stages 1 and 5; it is set to zero on stage changes so
        /// each delay starts from nothing.
        /// </summary>
        float timer;
        /// <summary>
        /// Id of the station chosen in stage 0; stages 4, 5 and 8 compare it with the current
        /// ship's id to tell whether the player is aboard.
        /// </summary>
        ulong stationID;
        /// <summary>
        /// Position of that station, used as the green arrow target and the camera pan target in
        /// the first conversation.
        /// </summary>
        Vector2 stationSpot;
        /// <summary>
        /// Session pause state captured just before finalDialogue pauses it, so stage 9 only undoes
        /// a pause this quest created.
        /// </summary>
        bool wasPaused;

        /// <summary>
        /// A new quest starts at stage 0, which waits for the player to fly out and then chooses
        /// the station.
        /// </summary>
        public FirstFlightQuest()
        {
            this.name = "first_flight";
            this.stage = 0;
        }

        public FirstFlightQuest(BinaryReader r)
        {
            this.name = "first_flight";
            // The stage read here is adjusted below: a saved 5 steps down 5, 4, 3 and resumes at
            // stage 3, which rebuilds the tooltip and arrow; 1 and 2 fall back to 0, which picks
            // the station again, and 8 or 9 fall back to 7.
            this.stage = r.ReadUInt32();
            this.stationID = r.ReadUInt64();
            this.stationSpot = new Vector2(r.ReadSingle(), r.ReadSingle());
            // picks the highest stage it can use   
            uint[] stages = { 0, 3, 7 };
            while (!stages.Contains(stage)) stage--;
        }

        /// <summary>
        /// Writes the raw stage with no rounding, since the reading constructor does that; the
        /// field order here must match the order it reads.
        /// </summary>
        public override void writeData(BinaryWriter w)
        {
            w.Write(this.stage);
            w.Write(this.stationID);
            w.Write(stationSpot.X);
            w.Write(stationSpot.Y);
        }

        /// <summary>
        /// Runs one step of the stage machine per call, adding elapsed to timer where a delay
        /// applies. It returns true when the quest removes or completes itself and right after
        /// stages 3 and 7 install a new tooltip; otherwise false.
        /// </summary>
        public override bool test(float elapsed)
        {
            switch (stage)
            {
                case 0:
                    // Stage 0 waits until the player is piloting a ship with a console that is not
                    // the home base, has nothing docked to it and is not docked itself.
                    if (PLAYER.currentShip != null && PLAYER.currentConsole != null && PLAYER.currentShip.id != PLAYER.currentGame.homeBaseId && PLAYER.currentShip.docked.Count == 0 && PLAYER.currentShip.dockedAt == null)
                    {
                        if (PLAYER.currentSession.pointsOfInterest != null)
                        {
                            // Stays null when no point is tagged "start_asteroid" or no station
                            // lies closer than the distance bound, which ends the quest below.
                            Station closest = null;
                            // This will find the closest station to the starting asteroid.
                            for (int i = 0; i < PLAYER.currentSession.pointsOfInterest.Length; i++)
                            {
                                // valuesOfInterest is read with the same index as
                                // pointsOfInterest, so the two arrays are treated as parallel; the
                                // break below means only the first tagged point is used.
                                if (PLAYER.currentSession.valuesOfInterest[i] == "start_asteroid")
                                {
                                    Vector2 spot = PLAYER.currentSession.pointsOfInterest[i];
                                    // Starting bound for the search: stations at a distance of
                                    // 1,000,000 or more never qualify. With stations at 4000 and
                                    // 2500 units, the 2500 one is kept.
                                    float closestDist = 1000000f;
                                    foreach (Station station in PLAYER.currentSession.stations)
                                    {
                                        float test = Vector2.Distance(station.position, spot);
                                        if (test < closestDist)
                                        {
                                            closest = station;
                                            closestDist = test;
                                        }
                                    }
                                    break;
                                }
                            }
                            if (closest != null)
                            {
                                // Position and id are both stored because later stages need the id
                                // to detect boarding and the position for the arrow.
                                this.stationSpot = closest.position;
                                this.stationID = closest.id;
                                this.stage++;
                            }
                            else
                            {
                                // No usable station: the quest takes itself out of activeQuests
                                // and records its name as completed, so it ends without running
                                // the later stages.
                                PLAYER.currentGame.activeQuests.Remove(this);
                                PLAYER.currentGame.completedQuests.Add(this.name);
                                return true;
                            }
                        }
                        else
                        {
                            // if this game session does not have any POI remove the quest. 
                            PLAYER.currentGame.activeQuests.Remove(this);
                            PLAYER.currentGame.completedQuests.Add(this.name);
                            return true;
                        }
                    }
                    break;
                case 1:
                    // The timer keeps growing while the grid or console condition fails, so the
                    // conversation opens as soon as both hold once 5 seconds have passed.
                    timer += elapsed;
                    if (timer > 5 && PLAYER.currentSession.grid == CONFIG.spHomeGrid && PLAYER.currentConsole != null)
                    {
                        // The arrow is placed before the conversation, whose camera pan aims at
                        // the same stationSpot.
                        PLAYER.addGreenArrow(this.name, CONFIG.spHomeGrid, stationSpot, this);
                        // firstDialogue pauses the session itself; stage 2 unpauses it once the
                        // player closes the conversation.
                        this.firstDialogue();
                        this.timer = 0;
                        this.stage++;
                    }
                    break;
                case 2:
                    if (this.dialogue != null && this.dialogue.removeMe)
                    {
                        // resetLook follows because firstDialogue panned the camera. Branches that
                        // skip the reset node are also covered, since this call runs for every
                        // path.
                        PLAYER.resetLook();
                        PLAYER.currentSession.unpause();
                        this.timer = 0;
                        this.stage++;
                    }
                    break;
                case 3:
                    // Stage 3 completes in a single call. Loading resumes here, which is why the
                    // arrow is added again even though stage 1 already placed it.
                    this.tip = new ToolTip();
                    this.tip.tip = "Explore a bit";
                    this.tip.setDescription( "There is an abandoned asteroid mine near your home base. If it was abandoned in a hurry then it should have some stuff worth scavenging.");
                    PLAYER.addGreenArrow(this.name, CONFIG.spHomeGrid, stationSpot, this);
                    timer = 0;
                    this.stage++;
                    return true;
                case 4:
                    // Stage 4 waits for the player to board the chosen station, shown by the
                    // current ship's id matching the stored one.
                    if (PLAYER.currentShip != null && PLAYER.currentShip.id == this.stationID)
                    {
                        this.stage++;
                    }
                    break;
                case 5:
                    timer += elapsed;
                    // The timer was zeroed in stage 3 and stage 4 never adds to it, so the 4
                    // seconds count from the first call in stage 5. Leaving the station holds the
                    // conversation back but the timer keeps running.
                    if (timer > 4 && PLAYER.currentShip != null && PLAYER.currentShip.id == this.stationID)
                    {
                        this.secondDialogue();
                        this.timer = 0;
                        this.stage++;
                    }
                    break;
                case 6:
                    if (this.dialogue != null && this.dialogue.removeMe)
                    {
                        // The session is unpaused unconditionally here, undoing the pause
                        // secondDialogue made.
                        PLAYER.currentSession.unpause();
                        this.timer = 0;
                        this.stage++;
                    }
                    break;
                case 7:
                    // Stage 7 is the other resume point after loading, so it rebuilds both the
                    // tooltip and the arrow.
                    this.tip = new ToolTip();
                    this.tip.tip = "Get some gear";
                    this.tip.setDescription("The abandoned mine is still infested. Fight your way to the end and loot the cargo bays where the station's late crew made their final stand.");

                    PLAYER.addGreenArrow(this.name, CONFIG.spHomeGrid, stationSpot, this);
                    this.stage++;
                    return true;
                case 8:
                    if (PLAYER.currentShip != null && PLAYER.currentShip.id == this.stationID)
                    {
                        // Scans the avatar's personal inventory, skipping empty slots; the first
                        // gold ore found triggers the final conversation, and the break stops the
                        // scan there.
                        foreach (InventoryItem item in PLAYER.avatar.inventory)
                        {
                            if (item != null && item.type == InventoryItemType.gold_ore)
                            {
                                this.timer = 0;
                                // Read before finalDialogue calls pause, so it records the state
                                // from before the conversation.
                                this.wasPaused = PLAYER.currentSession.paused;
                                this.finalDialogue();
                                this.stage++;
                                break;
                            }
                        }
                    }
                    // check to see if you left without looting gold
                    else if ((PLAYER.currentShip != null && PLAYER.currentShip.GetType() == typeof(Station) && PLAYER.currentShip.id != PLAYER.currentGame.homeBaseId) || PLAYER.currentSession.grid != CONFIG.spHomeGrid)
                    {
                        // Reached when the player is in a station other than the home base, or off
                        // the home grid, while not aboard the chosen station. wasPaused is not set
                        // on this path, so stage 9 uses whatever value it already holds.
                        this.quitDialogue();
                        this.stage++;
                    }
                    break;
                case 9:
                    // Both the gold path and the quit path end here. When the conversation closes,
                    // the quest is handed to completeQuest and test reports true.
                    if (this.dialogue != null && this.dialogue.removeMe)
                    {
                        if (!this.wasPaused)
                        {
                            PLAYER.currentSession.unpause();
                        }
                        PLAYER.currentGame.completeQuest(this);
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Pauses the session and shows the conversation used when the player leaves without the
        /// gold. Both root answers lead to option1, and every option1 answer goes to closeDialogue.
        /// </summary>
        private void quitDialogue()
        {
            PLAYER.currentSession.pause();
            DialogueTree root = new DialogueTree();
            DialogueTree option1 = new DialogueTree();
            DialogueTree option2 = new DialogueTree();
            DialogueTree option1_1 = new DialogueTree();
            DialogueTree option1_2 = new DialogueTree();
            DialogueTree option2_1 = new DialogueTree();
            DialogueTree closeDialogue = new DialogueTree();
            // closeDialogue gets no text or options and is the shared target of every final
            // answer; its opcode is set to 0 before any node links to it.
            closeDialogue.opcode = 0;

            root.text = "Oh, that's cool. I guess you can also just go and do whatever you like.";
            root.addOption("I'm glad we agree.", option1);
            root.addOption("Uhh, I didn't mean to.", option1);

            option1.text = "No, that's fine. I can understand you're too busy to go raid a station and get a bunch of free stuff. I'll just leave you alone.";
            option1.addOption("Great!", closeDialogue);
            option1.addOption("I was just taking a little detour...", closeDialogue);
            option1.addOption("What are you talking about?", closeDialogue);

            option2.text = "I'm removing the quest marker. If you wanna raid stations for free stuff I'm sure you can find them on your own.";
            option2.addOption("Do it!", closeDialogue);
            option2.addOption("Okay...", closeDialogue);
            option2.addOption("Wha?", closeDialogue);

            // The speaker is agent "One" from agentTracker. Setting SCREEN_MANAGER.dialogue
            // displays the conversation, and this.dialogue keeps the same instance so test can
            // poll its removeMe.
            this.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), root);
            SCREEN_MANAGER.dialogue = this.dialogue;
        }

        /// <summary>
        /// Pauses the session and shows the first conversation. Its middle node pans the camera
        /// toward the station and a later node resets the pan.
        /// </summary>
        private void firstDialogue()
        {
            PLAYER.currentSession.pause();
            DialogueTree root = new DialogueTree();
            DialogueTree option1 = new DialogueTree();
            DialogueTree option2 = new DialogueTree();
            DialogueTree option2_1 = new DialogueTree();
            DialogueTree option2_1_1 = new DialogueTree();
            DialogueTree option2_2 = new DialogueTree();
            DialogueTree closeDialogue = new DialogueTree();
            closeDialogue.opcode = 0;

            root.text = "I know I said I wouldn't bother you, but I've searched this station and it seems like they cleaned it out when they left.";
            root.addOption("I noticed that", option1);
            root.addOption("So?", option1);

            // Pans toward stationSpot, with 10000 as the third vector component. The third answer
            // jumps to option2_1, which never reaches the resetCameraPanText node; stage 2 resets
            // the look afterwards anyway.
            option1.setCameraPanText("So, we could really use some equipment. Like, maybe some body armor or a sharp stick to threaten some poor trade ship captain with. Would you mind searching the nearby abandoned mines for loot?", new Vector3(this.stationSpot, 10000));
            option1.addOption("Well I've got nothing better to do.", option2);
            option1.addOption("I'll consider it.", option2);
            option1.addOption("I was promised no bothering!", option2_1);

            option2.resetCameraPanText("Great, well since you blew up the last ship I never got a chance to teach you about travel drive. Makes travel a lot faster. You should use it.");
            option2.addOption("and here I was just going to fly around like an idiot the slow way.", option2_1_1);
            option2.addOption("actually I pressed all the buttons and figured that out already.", option2_2);

            option2_1.text = "Right, well it's not like the free stuff in those stations was for me. I hope you enjoy being poor and naked.";
            option2_1.addOption("I will.", closeDialogue);

            // The tip of key binding 15 is spliced in, so the instruction names whatever that
            // binding's tip currently reads.
            option2_1_1.text = "Hilarious as that sounds, I'm on a schedule and I don't have all eternity. Press "+CONFIG.keyBindings[15].tip+" to toggle travel drive. And do watch out for asteroids...or don't, actually yeah don't bother.";
            option2_1_1.addOption("Thanks for the advice insane robot voice.", closeDialogue);
            option2_1_1.addOption("Your utility is so great it nearly surpasses pressing the F1 key.", closeDialogue);

            option2_2.text = "Your ability to press random buttons has far surpassed my expectations! Next you'll tell me you pressed F1 all on your own.";
            option2_2.addOption("Right?", closeDialogue);
            option2_2.addOption("Yeah, I'm pretty cool like that.", closeDialogue);
            option2_2.addOption("You should see me flip switches.", closeDialogue);

            this.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), root);
            SCREEN_MANAGER.dialogue = this.dialogue;
        }

        /// <summary>
        /// Pauses the session and shows the conversation played once the player has been aboard the
        /// station for 4 seconds. It is a single chain in which "Easy enough." ends early at fail
        /// and the other answer passes two more nodes first.
        /// </summary>
        private void secondDialogue()
        {
            PLAYER.currentSession.pause();
            DialogueTree root = new DialogueTree();
            DialogueTree option1 = new DialogueTree();
            DialogueTree option1_1 = new DialogueTree();
            DialogueTree option1_1_1 = new DialogueTree();
            DialogueTree option1_1_2 = new DialogueTree();
            DialogueTree fail = new DialogueTree();
            // fail is the shared end node of both exits, given opcode 0 and no options.
            fail.opcode = 0;

            root.text = "Excellen...erm, I mean oh the horrible tragedy!";
            root.addOption("What's that.", option1);

            option1.text = "This station was overrun by monsters and the crew were all killed before they could extract the sweet sweet loot.";
            option1.addOption("I'm not seeing any fancy loot.", option1_1);

            option1_1.text = "Scans indicate that the remaining crew made their final stand inside the tunnels of the asteroid mine. You should try and gain access to the tunnel network through the back part of the station.";
            option1_1.addOption("Easy enough.", fail);
            option1_1.addOption("Uhh, these things are trying to eat me.", option1_1_1);

            option1_1_1.text = "No that's silly. You would taste horrible to them. They just want to tear you into pieces and spread you all over the walls. It's like a game to them. Didn't I give you a weapon?";
            option1_1_1.addOption("Yes but it sucks!", option1_1_2);

            option1_1_2.text = "Well that's why you're here. Go see what was left behind by the miners, they should have been armed.";
            option1_1_2.addOption("Yeah yeah.", fail);

            this.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), root);
            SCREEN_MANAGER.dialogue = this.dialogue;
        }

        /// <summary>
        /// Pauses the session and shows the gold conversation. The middle of the chain depends on
        /// how many guns the avatar carries, and every path ends at option2.
        /// </summary>
        private void finalDialogue()
        {
            PLAYER.currentSession.pause();
            DialogueTree root = new DialogueTree();
            DialogueTree option1 = new DialogueTree();
            DialogueTree option1_1 = new DialogueTree();
            DialogueTree option1_1_1 = new DialogueTree();
            DialogueTree option1_1_2 = new DialogueTree();
            DialogueTree option1_1_2_1 = new DialogueTree();
            DialogueTree option2 = new DialogueTree();
            DialogueTree fail = new DialogueTree();
            fail.opcode = 0;

            root.text = "Ooh, Gold!";
            root.addOption("Looks like rocks to me.", option1);

            option1.text = "They ARE rocks. Valuable rocks that some jerk will probably buy from us. You should consider selling them on the open market.";
            option1.addOption("So I'm a rock seller now?", option1_1);

            option1_1.text = "What? No! You're a daring space pirate who gets into gun fights and explores dungeons and collects gold and loot!";
            option1_1.addOption("Your optimism is inspiring.", option1_1_1);
            option1_1.addOption("I'd need a better hat for that.", option1_1_1);
            // With two or more guns, One moves straight to selling loot. With zero or one, the
            // chain detours through option1_1_2 and option1_1_2_1 before reaching the same
            // option2.
            if (PLAYER.avatar.countItemOfType(InventoryItemType.gun) > 1)
            {
                option1_1_1.text = "Well at least you have a proper weapon now. Currency is all digital these days, so if you want to make money you're going to have to sell the loot that you collect, even if you get it by blowing up some innocent trade captain.";
                option1_1_1.addOption("Well I suppose I can go shopping.", option2);
                option1_1_1.addOption("Fine I'll sell the stupid rocks.", option2);
                option1_1_1.addOption("I'mma be the galaxy's best corn trader!", option2);
            }
            else
            {
                option1_1_1.text = "Well at least you have a proper weapon now.";
                option1_1_1.addOption("No I don't.", option1_1_2);
                option1_1_1.addOption("Still working on that one.", option1_1_2);

                option1_1_2.text = "Oh...uuuh, well don't forget to check the other storage room.";
                option1_1_2.addOption("I'm not seeing how this makes me rich", option1_1_2_1);

                option1_1_2_1.text = "Currency is all digital these days, so if you want to make money you're going to have to sell the loot that you collect, even if it's just some rocks.";
                option1_1_2_1.addOption("Well I suppose I can go shopping.", option2);
                option1_1_2_1.addOption("Fine I'll sell the stupid rocks.", option2);
                option1_1_2_1.addOption("I'mma be the galaxy's best corn trader!", option2);
            }

            // The tip of key binding 20 is inserted, the same binding FirstTradeQuest names as the
            // map key.
            option2.text = "There's the spirit. You should be able to find a station that will buy gold ore from you by opening your map with the "+CONFIG.keyBindings[20].tip+" key. There's lots of active commerce in this system.";
            option2.addOption("Okay I'll check it out.", fail);

            this.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), root);
            SCREEN_MANAGER.dialogue = this.dialogue;
        }
    }
}
