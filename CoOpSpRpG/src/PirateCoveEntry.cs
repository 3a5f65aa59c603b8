/*
 * Runs the arrival encounter at the friendly pirate base as a staged trigger that is polled
 * through test. On each call it first looks up the FriendlyPirateFaction's home grid and spot,
 * until it finds them. Stage 0 waits for the player's ship to come near that spot or near a
 * "port_pc" point of interest, counts gold wire across the cargo bays and the avatar, and opens
 * either welcomeDialogue or goAwayDialogue. Stage 1 waits for that dialogue to close and acts on
 * its opcode: opcode 0 takes the wire, grants access and completes the quest, and opcode 1 enrages
 * the faction. Stage 2 rearms the encounter once the player leaves the pirate grid.
 */
using System.Linq;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Progress lives in the inherited stage counter, which test moves from 0 to 1 to 2 and back to
    /// 0.
    /// </summary>
    public class PirateCoveEntry : TriggerEvent
    {
        /// <summary>
        /// Set by whichever dialogue method ran in stage 0, and read in stage 1 for its removeMe
        /// flag and opcode; it is the only link between opening a conversation and acting on its
        /// result.
        /// </summary>
        private DialogueSelectRev2 dialogue;
        /// <summary>
        /// Static, so every instance shares it. It is both the minimum gold wire count that gets
        /// the welcome dialogue and the exact amount removed and reported when access is granted.
        /// </summary>
        public static int shardsNeeded = 128;
        /// <summary>
        /// Copied from the faction's homeGrid and homeSpot; until the lookup succeeds, this field
        /// and pirateTrigger keep their default values.
        /// </summary>
        private Point pirateGrid;
        private Vector2 pirateTrigger;
        /// <summary>
        /// Stays true until a FriendlyPirateFaction has been found, and the lookup in test repeats
        /// on every call while it does.
        /// </summary>
        private bool baseSearch = true;

        public PirateCoveEntry()
        {
            this.name = "pirate_cove_entry";
        }
        /// <summary>
        /// Reads nothing from the reader, so a loaded instance starts with baseSearch true and
        /// redoes the faction lookup on its first test.
        /// </summary>
        public PirateCoveEntry(System.IO.BinaryReader r)
        {
            this.name = "pirate_cove_entry";
        }

        /// <summary>
        /// Returns true only on the opcode 0 branch, after the quest is completed; every other path
        /// returns false so that polling continues.
        /// </summary>
        public override bool test(float elapsed)
        {
            // The lookup runs before the stage switch so that stages 0 and 2 compare against the
            // faction's grid as soon as it is known.
            if (this.baseSearch)
            {
                FriendlyPirateFaction fpf = null;

                // The exact type comparison skips subclasses of FriendlyPirateFaction; if several
                // entries match, the last one in the list wins.
                foreach (FactionControllerRev2 fc in PLAYER.currentWorld.factions)
                {
                    if (fc.GetType() == typeof(FriendlyPirateFaction))
                    {
                        fpf = fc as FriendlyPirateFaction;
                    }
                }

                if (fpf != null)
                {
                    this.pirateGrid = fpf.homeGrid;
                    this.pirateTrigger = fpf.homeSpot;
                    this.baseSearch = false;
                }
            }

            switch (stage)
            {
                case 0:
                    // A ship within 15000 units of the home spot triggers the encounter directly;
                    // otherwise a port_pc point within 5000 units can trigger it.
                    if (PLAYER.currentSession.grid == this.pirateGrid && PLAYER.currentShip !=null)
                    {
                        if (Vector2.Distance(PLAYER.currentShip.position, this.pirateTrigger) < 15000)
                        {
                            // Any active boost is ended before the dialogue pauses the session.
                            if (PLAYER.currentShip.boostStage != 0)
                            {
                                PLAYER.currentShip.endBoost();
                            }
                            // Total gold wire is the sum over every cargo bay with non-null
                            // storage plus the avatar's own inventory, and a null cargoBays list
                            // adds nothing. Example: bays holding 100 and 20 plus 10 on the avatar
                            // give 130, which meets the 128 threshold.
                            int count = 0;
                            if (PROCESS_REGISTER.currentCosm.cargoBays != null)
                            {
                                foreach (CargoBay cb in
                                    PROCESS_REGISTER.currentCosm.cargoBays)
                                {
                                    if (cb.storage != null)
                                    {
                                        count += cb.storage.countItemByType
                                            (InventoryItemType.gold_wire);
                                    }
                                }
                            }
                            count += PLAYER.avatar.countItemOfType
                                    (InventoryItemType.gold_wire);
                            // Anna must be registered before either dialogue method runs, because
                            // both fetch her from the agent tracker as the speaker; the name check
                            // keeps her from being added twice.
                            if (!PLAYER.currentGame.agentTracker.containsAgent("Anna"))
                            {
                                PLAYER.currentGame.agentTracker.addAgent
                                        (new AnnaAgent());
                            }

                            if (count >= shardsNeeded)
                            {
                                this.welcomeDialogue();
                            }
                            else
                            {
                                this.goAwayDialogue();
                            }
                            // Advancing right after the dialogue opens means stage 1 starts
                            // polling for it to close on the next call.
                            stage++;
                        }
                        else if 
                            (PLAYER.currentSession.valuesOfInterest != null)
                        {
                            // valuesOfInterest and pointsOfInterest are indexed together, so entry
                            // b of one labels entry b of the other. This branch repeats the stage
                            // 0 count, Anna registration and dialogue choice for a port_pc point
                            // instead of the home spot.
                            for (int b = 0; b <PLAYER.currentSession
                                    .pointsOfInterest.Length; b++)
                            {
                                // The loop stops after the first match, so only one "port_pc"
                                // entry in range opens a dialogue and advances the stage in a
                                // tick.
                                if (PLAYER.currentSession.valuesOfInterest[b]
                                        == "port_pc" && Vector2
                                        .Distance(PLAYER.currentShip.position,
                                PLAYER.currentSession.pointsOfInterest[b])
                                        < 5000)
                                {
                                    int count = 0;
                                    if (PROCESS_REGISTER
                                            .currentCosm.cargoBays != null)
                                    {
                                        foreach (CargoBay cb in 
                                            PROCESS_REGISTER
                                            .currentCosm.cargoBays)
                                        {
                                            if (cb.storage != null)
                                            {
                                                count += cb.storage
                                                    .countItemByType
                                                (InventoryItemType.gold_wire);
                                            }
                                        }
                                    }
                                    count += PLAYER.avatar.countItemOfType
                                            (InventoryItemType.gold_wire);
                                    if (!PLAYER.currentGame.agentTracker
                                            .containsAgent("Anna"))
                                    {
                                        PLAYER.currentGame.agentTracker
                                                .addAgent (new AnnaAgent());
                                    }
                                    if (count >= shardsNeeded)
                                    {
                                        this.welcomeDialogue();
                                    }
                                    else
                                    {
                                        this.goAwayDialogue();
                                    }
                                    stage++;
                                    // This break leaves only the for loop; the break at the end of
                                    // case 0 then leaves the switch.
                                    break;
                                }
                            }
                        }
                    }
                    break;
                case 1:
                    // Stage 1 waits until the dialogue window has flagged itself for removal; the
                    // unpause pairs with the pause done by the dialogue method.
                    if (this.dialogue != null && this.dialogue.removeMe)
                    {
                        PLAYER.currentSession.unpause();
                        PLAYER.resetLook();
                        // goAwayDialogue ends on a node with opcode 1, and welcomeDialogue sets no
                        // opcode, so this value tells the two outcomes apart; any other value only
                        // advances the stage.
                        switch (this.dialogue.opcode)
                        {
                            case 0:
                                // countDown tracks how much wire is still to be taken, and the
                                // code treats deleteByType's return as the amount actually
                                // removed. Example: with 128 needed, a bay holding 100 leaves 28,
                                // then the next bay holding 50 gives up 28 and the loop stops at
                                // 0.
                                int countDown = PirateCoveEntry.shardsNeeded;
                                if (PROCESS_REGISTER
                                        .currentCosm.cargoBays != null)
                                {
                                    foreach (CargoBay cb in 
                                            PROCESS_REGISTER
                                            .currentCosm.cargoBays)
                                    {
                                        if (cb.storage != null)
                                        {
                                            countDown -= cb.storage
                                            .deleteByType(
                        InventoryItemType.gold_wire, countDown);
                                            if (countDown <= 0)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                                // Only the shortfall left after the cargo bays is taken from the
                                // avatar; when the bays cover it all, the avatar's wire is
                                // untouched.
                                if (countDown > 0)
                                {
                                    PLAYER.avatar.deleteByType
                                        (InventoryItemType.gold_wire, countDown);
                                }
                                // The alert text is built from shardsNeeded, giving "128 Gold wire
                                // removed" with the default value.
                                SCREEN_MANAGER.alerts.Enqueue
                                    (PirateCoveEntry.shardsNeeded + 
                                    " Gold wire removed");
                                SCREEN_MANAGER.alerts.Enqueue
                                    ("Gained access: Pirate's Cove");
                                FriendlyPirateFaction fpf = null;
                                {
                                // Each exact FriendlyPirateFaction match places Anna permanently
                                // at that faction's homeID.
                                foreach (FactionControllerRev2 fc in
                                        PLAYER.currentWorld.factions) 
                                    if (fc.GetType() 
                                            == typeof(FriendlyPirateFaction))
                                    {
                                        fpf = fc as FriendlyPirateFaction;
                                        PLAYER.currentGame.agentTracker
                                                .placePerminantAgent 
                                                (fpf.homeID, 
                                                PLAYER.currentGame
                                                .agentTracker.getAgent("Anna"));
                                    }
                                }
                                // Completing the quest and moving the game to phase 3 end this
                                // trigger; the return skips the stage increment below.
                                PLAYER.currentGame.completeQuest(this);
                                PLAYER.currentGame.setPhase(3);
                                return true;
                            case 1:
                                FriendlyPirateFaction fpf2 = null;

                                foreach (FactionControllerRev2 fc in PLAYER.currentWorld.factions)
                                {
                                    if (fc.GetType() == typeof(FriendlyPirateFaction))
                                    {
                                        fpf2 = fc as FriendlyPirateFaction;
                                    }
                                }

                                // On the hostile outcome the faction is enraged only if one is
                                // found.
                                if(fpf2 != null)
                                {
                                    fpf2.enrage();
                                }
                                break;
                        }
                        // Reached for opcode 1 and for any other value, which moves the trigger to
                        // stage 2.
                        stage++;
                    }
                    break;
                case 2:
                    // Leaving the pirate grid while flying a ship resets to stage 0, so the
                    // arrival check and wire count run again on the next visit.
                    if (PLAYER.currentSession.grid != this.pirateGrid && PLAYER.currentShip != null)
                    {
                        stage = 0;
                    }
                    break;
            }
            return false;
        }
        /// <summary>
        /// Builds the rejection conversation, in which every branch ends at endingDialog. That
        /// node's opcode 1 sends stage 1 of test into the enrage branch. The session is paused here
        /// and unpaused by test when the dialogue closes.
        /// </summary>
        private void goAwayDialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree startingDialog = new DialogueTree();
            DialogueTree rudefulDialog = new DialogueTree();
            DialogueTree exhaustingDialog = new DialogueTree();
            DialogueTree exhaustingDialog2 = new DialogueTree();
            DialogueTree actualDialog = new DialogueTree();
            DialogueTree searcherDialog = new DialogueTree();
            DialogueTree payDalog2 = new DialogueTree();
            DialogueTree payDalog3 = new DialogueTree();
            DialogueTree payDalog4 = new DialogueTree();
            DialogueTree payDalog43 = new DialogueTree();
            DialogueTree payDalog5 = new DialogueTree();
            DialogueTree payDalog6 = new DialogueTree();

            DialogueTree endingDialog = new DialogueTree();
            endingDialog.opcode = 1;

            startingDialog.text = "Hi there. You seem to have wandered into the wrong community.";
            startingDialog.addOption("Me?",rudefulDialog);
            startingDialog.addOption("I was told to come here.",actualDialog);
            startingDialog.addOption("Oh sorry, I'll just turn around...", rudefulDialog);

            rudefulDialog.text = "Look, you seem lost, so I'll give you a run down on the situation here.";
            rudefulDialog.addOption("...",exhaustingDialog);

            actualDialog.text = "Were you told that you would be shot when you got here?";
            actualDialog.addOption("uhh, no that information was omitted.", exhaustingDialog2);

            exhaustingDialog.text = "I bet you wre running low on supplies, maybe feeling a bit desperate, and you saw our community here looking defenseless and full of things to steal.";
            exhaustingDialog.addOption("It does seem nice here.", exhaustingDialog2);
            exhaustingDialog.addOption("I actually have plenty of stuff.", exhaustingDialog2);
            exhaustingDialog.addOption("Ehh, I don't steal junk.", exhaustingDialog2);

            exhaustingDialog2.text = "Well unfortunately for you, we've got one use for random strangers in empty ships looking for free handouts: We take their ships.";
            exhaustingDialog2.addOption("Hey I never asked for anything.", searcherDialog);
            exhaustingDialog2.addOption("But I like my ship...",payDalog4);
            exhaustingDialog2.addOption("Wait! what if I bring you supplies!", payDalog2);

            payDalog2.text ="If you wanted to bring us supplies, you would have shown up with them.";
            payDalog2.addOption("Not if I was an idiot. Certainly you can understand?", payDalog3);
            payDalog2.addOption("I'm just here to take orders. I'm starting a trans-blockade shipping business." , payDalog5);
            payDalog3.text = "Oh, well then all is forgiven. Welcome to our community of idiots where everyone is an idiot.";
            payDalog3.addOption("...really?", payDalog43);
            payDalog43.text = "Damnit everyone stop laughing and blow up that ship you idiots!";
            payDalog43.addOption("Eek!", endingDialog);
            payDalog5.text = "Wait...did you cross the blockade?";
            payDalog5.addOption("Yeah, piece of cake.", payDalog6);
            payDalog6.text = "Well then why didn't you bring some damn food with you! Useless. I'm going to blow you up now.";
            payDalog6.addOption("I'mma run away now.", endingDialog);

            payDalog4.text = "Yes, it is somewhat nice isn't it. I believe Charles has called dibs on the reactors.";
            payDalog4.addOption("Okay. I'm leaving.", endingDialog);


            searcherDialog.text = "Oh, so you are here to generously donate your ship and you want nothing in return. Maybe I did misjudge you.";
            searcherDialog.addOption("I'll donate some explosions!", endingDialog);

            // Anna is registered in stage 0 before
            // this method is called.
            this.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Anna"), startingDialog);
            // Assigning to SCREEN_MANAGER.dialogue shows the conversation, and keeping the same
            // object in this.dialogue lets test watch removeMe and opcode.
            SCREEN_MANAGER.dialogue = this.dialogue;
        }
        /// <summary>
        /// Builds the access conversation, used when enough gold wire is on hand. All paths,
        /// including both jettison choices, end at endingDialog, and no node here gets an opcode,
        /// unlike goAwayDialogue.
        /// </summary>
        private void welcomeDialogue()
        {
            // The pause set here is lifted in stage 1 of test once the window reports removeMe.
            PLAYER.currentSession.pause();

            DialogueTree startingDialog = new DialogueTree();
            DialogueTree rudefulDialog = new DialogueTree();
            DialogueTree exhaustingDialog = new DialogueTree();
            DialogueTree exhaustingDialog2 = new DialogueTree();
            DialogueTree actualDialog = new DialogueTree();
            DialogueTree searcherDialog = new DialogueTree();
            DialogueTree payDialog = new DialogueTree();
            DialogueTree payDalog2 = new DialogueTree();
            DialogueTree payDalog3 = new DialogueTree();
            DialogueTree payDalog4 = new DialogueTree();
            DialogueTree payDalog43 = new DialogueTree();
            DialogueTree payDalog5 = new DialogueTree();
            DialogueTree payDalog6 = new DialogueTree();
            DialogueTree payDalog7 = new DialogueTree();
            DialogueTree payDalog77 = new DialogueTree();
            DialogueTree payDalog78 = new DialogueTree();
            DialogueTree finalDialog = new DialogueTree();

            DialogueTree endingDialog = new DialogueTree();
            startingDialog.text = "Is there a reason you are wandering unnanounced into a hostile camp, flying a ship full of valuable supplies?";
            startingDialog.addOption("I represent a faction that doesn't want to steal your outdated junk.", payDalog77);
            startingDialog.addOption("Me? I'm just a friendly gold wire merchant looking for customers. Do you know any?", payDalog5);

            payDalog77.text = "Our 'outdated junk' is the only reason anyone is here at all. Offer another explanation or we will add your fancy ship and its cargo to our pile.";
            payDalog77.addOption("I've come to sell gold wire.",payDalog2);
            payDalog77.addOption("I want credits and technology.", payDalog3);

            payDalog3.text = "Since you can't eat credits or stolen blueprints, I find your explanation lacking. What are you going to do with said credits?";
            payDalog3.addOption("I'm planning to buy one of them fancy 1000 credit haircuts.", payDalog4);
            payDalog3.addOption("I give them to the SSC in exchange for stuff. Sometimes snacks even.", payDalog7);
            payDalog4.text = "As you can see from the debris field, we actually know exactly how to handle smart-asses around here.";
            payDalog4.addOption("I'm going to spend them. What else would do?", payDalog7);


            payDalog2.text = "'sell' is such a strong word...what are you hoping to get in return?";
            payDalog2.addOption("I'm a fan of SSC credits.", payDialog);
            payDalog5.text = "'A merchant?' I don't buy it...what are you hoping to get in return?";
            payDalog5.addOption("I'm a fan of SSC credits.", payDialog);
            payDialog.text = "Is this a joke? What would you do with SSC credits? Worthless numbers that you can't eat.";
            payDialog.addOption("I'm planning to buy myself one of them fancy 1000 credit haircuts.", payDalog7);
            payDialog.addOption("I give them to the SSC in exchange for stuff. Sometimes snacks even.", payDalog7);

            payDalog7.text = "Ahh, so you'll just pop over across the SSC blockade with our stolen SSC credits and spend them on something nice at an SSC controlled trade facility will you?";
            payDalog7.addOption("Pretty much, yeah.", searcherDialog);
            searcherDialog.text = "Your lies are less creative than the last guy in your position. His ship had a nice working set of sensor arrays, and he tasted like pork.";
            searcherDialog.addOption("Well...Did that guy have the private key certificate for the SSC trade authority commodity exchange?",exhaustingDialog);
            exhaustingDialog.text = "He did not.";
            exhaustingDialog.addOption("Hmm...and did he have his own space station with the ability to manufacture massive warships?", exhaustingDialog2);
            exhaustingDialog2.text = "Is that a thing?";
            exhaustingDialog2.addOption("And was that guy an immortal murderous psychopath that came back to life after you killed him to get revenge for his own murder?",actualDialog);
            actualDialog.text = "Are you threatening us? Also what?";
            actualDialog.addOption("Also...did the guy have a cargo bay full of gold wire?", rudefulDialog);
            rudefulDialog.text = "I will admit that actually he did not.";
            rudefulDialog.addOption("So what are we arguing about? I give you stuff you need, you give me stuff you don't need. Profit.", payDalog6);
            payDalog6.text = "If your story is true, and you can traverse the blockade, surely your cargo isn't worth much to you. Prove it by handing it over in exchange for nothing.";
            payDalog6.addOption("Easy. Done. It's all yours. <Jettison cargo>",endingDialog);
            payDalog6.addOption("Now hold on. What will I get in exchange?", payDalog43);
            payDalog43.text = "Well first of all, you will have my assistance in convincing an angry flotilla of unruly thugs from taking the cargo by force. It is a very generous offer, they are extremely unruly.";
            payDalog43.addOption("hmm, I do want that...",payDalog78);
            payDalog78.text = "...And then, if the cargo is the same as what I see on my scans you will have earned the prestigious honor of being allowed into our magnificent and beautiful establishment as my guest.";
            payDalog78.addOption("Is that...worth anything?",finalDialog);
            payDalog78.addOption("Oh, you mean we will be friends?",finalDialog);
            finalDialog.text = "You will be allowed in. You will be under careful scrutiny. You will not be given access to any of our technology or our food, however you may visit our shops and use our facilities and enjoy our shelter. Take it or leave it, we're taking your cargo.";
            finalDialog.addOption("Eh, good enough. Where's the bar? <Jettison cargo>",endingDialog);
            this.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Anna"), startingDialog);
            SCREEN_MANAGER.dialogue = this.dialogue;
        }
    }
}
