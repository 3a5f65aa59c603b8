/*
 * Tracks a delivery quest: the player must bring a fixed amount of snacks to one ship, identified
 * by the id of the ship the player was on when the quest was created. test is polled repeatedly.
 * It rebuilds the tooltip when it is missing and checks the delivery once per arrival at the
 * turn-in ship. On success it removes the snacks from a docked ship's cargo bays and the avatar,
 * then opens a conversation. When that conversation closes, test grants favor and research,
 * completes the quest and unpauses the session that doTurnInDialogue paused.
 */
using System.IO;

namespace CoOpSpRpG
{
    public class FeedPiratesQuest : TriggerEvent
    {
        /// <summary>
        /// Stays null until a delivery succeeds; test then uses its removeMe flag to detect the end
        /// of the turn-in conversation.
        /// </summary>
        private DialogueSelectRev2 dialogue = null;
        /// <summary>
        /// Id of the ship where the snacks must be delivered. It is the only field saved.
        /// </summary>
        private ulong turnInID;
        /// <summary>
        /// Set after one delivery check on the turn-in ship, so the check runs once per visit. It
        /// is cleared while the player is on any other ship.
        /// </summary>
        private bool turnInTested = false;
        /// <summary>
        /// Number of snacks required; it is also used in the tooltip and in the first dialogue
        /// reply.
        /// </summary>
        private const int deliveryAmt = 200;
        public FeedPiratesQuest()
        {
            name = "feed the rats";
            // PLAYER.currentShip must be set when the quest is created.
            turnInID = PLAYER.currentShip.id;
        }
        public FeedPiratesQuest(BinaryReader r)
        {
            name = "feed the rats";
            // Reads the single value that writeData writes. tip, dialogue and turnInTested start
            // fresh, so a loaded quest rebuilds its tooltip on the first test call.
            turnInID = r.ReadUInt64();
        }
        public override void writeData(BinaryWriter w)
        {
            w.Write(turnInID);
        }
        private void setTip()
        {
            tip = new ToolTip();
            tip.tip = "Deliver food";
            tip.setDescription("Bring " + deliveryAmt.ToString() + " units of snacks to Anna at the pirate's cove station.");
        }
        public override bool test(float elapsed)
        {
            // tip is null on the first call and after every load.
            if (tip == null)
            {
                setTip();
                return true;//tip was null, prints quest reminder;
            }
            if (dialogue == null)
            {
                if (PLAYER.currentShip != null)
                {
                    if (PLAYER.currentShip.id == turnInID)
                    {
                        // Without this flag, the count and any failed check would repeat on every
                        // call while the player is aboard the turn-in ship.
                        if (!turnInTested)
                        {
                            turnInTested = true;
                            bool complete = false;
                            int available = 0;
                            // The snacks carried by the avatar are checked on their own first.
                            available += PLAYER.avatar.countItemOfType(InventoryItemType.snacks);
                            // If the avatar alone holds enough, exactly deliveryAmt is taken from
                            // it and no docked ship is touched. complete then skips the cargo-bay
                            // path below.
                            if (available >= deliveryAmt)
                            {
                                available = deliveryAmt;
                                if (available > 0)
                                {
                                    PLAYER.avatar.deleteByType(InventoryItemType.snacks, available);
                                }
                                doTurnInDialogue();
                                complete = true;
                            }
                            // Otherwise the docked ship whose id matches the team's owned ship is
                            // used. Snacks in its cargo bays are added to the avatar's count.
                            if (PLAYER.currentShip.docked != null && PLAYER.currentShip.docked.Count > 0 && !complete)
                            {
                                Ship d = null;
                                foreach (Ship s in PLAYER.currentShip.docked)
                                {
                                    if (s.id == PLAYER.currentTeam.ownedShip)
                                    {
                                        d = s;
                                        break;
                                    }
                                }
                                if(d != null)
                                {
                                    // The cargo bays come from the process register's cosm for
                                    // that docked ship.
                                    MicroCosm c = PROCESS_REGISTER.getCosm(d);
                                    if (c.cargoBays != null && c.cargoBays.Count > 0)
                                    {
                                        for (int i = 0; i < c.cargoBays.Count; i++)
                                        {
                                            if (c.cargoBays[i].storage != null)
                                            {
                                                available += c.cargoBays[i].storage.countItemByType(InventoryItemType.snacks);
                                            }
                                        }
                                    }
                                    // Bays are emptied before the avatar. The value each bay's
                                    // deleteByType returns is subtracted from the amount still
                                    // owed, and the avatar covers the rest. Example: the avatar
                                    // holds 50 and one bay holds 160, so 210 are available and 200
                                    // are owed. If the bay returns 160 for removing all it holds,
                                    // 40 remain owed and are taken from the avatar.
                                    if (available >= deliveryAmt)
                                    {
                                        available = deliveryAmt;
                                        for (int i = 0; i < c.cargoBays.Count; i++)
                                        {
                                            if (c.cargoBays[i].storage != null)
                                            {
                                                available -= c.cargoBays[i].storage.deleteByType(InventoryItemType.snacks, available);
                                            }
                                        }
                                        if (available > 0)
                                        {
                                            PLAYER.avatar.deleteByType(InventoryItemType.snacks, available);
                                        }
                                        // If the total is short, nothing is removed and no
                                        // dialogue opens. Because turnInTested is already true,
                                        // the check waits until the player leaves the ship and
                                        // comes back.
                                        doTurnInDialogue();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Leaving the turn-in ship re-arms the check for the next visit.
                        turnInTested = false;
                    }//we are not in the right ship
                }
            }
            // Runs once the turn-in conversation has been closed. The agent fetched by name is
            // cast to its own agent type, and its favor goes up by one.
            if(dialogue != null && dialogue.removeMe)
            {
                //reward
                ((AnnaAgent)PLAYER.currentGame.agentTracker.getAgent("Anna")).favor++;
                PLAYER.currentGame.completeQuest(this);
                // Research 83 is granted and excluded only if it is not already excluded;
                // otherwise the player only gets an alert.
                if (CHARACTER_DATA.hasResearchExclusion(83))
                {
                    SCREEN_MANAGER.alerts.Enqueue("Friend-ship design is already owned");
                }
                else
                {
                    CHARACTER_DATA.addResearch(new ResearchProgress(83));
                    CHARACTER_DATA.excludeResearch(83);
                    SCREEN_MANAGER.alerts.Enqueue("Ship research unlocked: Friend-ship");
                }
                // Ends the pause set in doTurnInDialogue.
                PLAYER.currentSession.unpause();
                return true;
            }
            return false;
        }
        private void doTurnInDialogue()
        {
            // The session stays paused until test sees removeMe on this dialogue.
            PLAYER.currentSession.pause();
            DialogueTree t1 = new DialogueTree();
            DialogueTree t2 = new DialogueTree();
            DialogueTree t3 = new DialogueTree();
            DialogueTree t4 = new DialogueTree();
            DialogueTree t5 = new DialogueTree();
            DialogueTree t6 = new DialogueTree();
            DialogueTree t7 = new DialogueTree();
            DialogueTree t8 = new DialogueTree();
            DialogueTree t9 = new DialogueTree();
            DialogueTree t10 = new DialogueTree();
            DialogueTree t11 = new DialogueTree();
            DialogueTree t12 = new DialogueTree();
            DialogueTree t13 = new DialogueTree();
            DialogueTree t14 = new DialogueTree();
            DialogueTree t15 = new DialogueTree();
            DialogueTree t16 = new DialogueTree();
            DialogueTree t17 = new DialogueTree();
            DialogueTree t18 = new DialogueTree();
            DialogueTree t19 = new DialogueTree();
            // t27 gets no text or options. It is the target of both closing replies, from t8 and
            // from t19.
            DialogueTree t27 = new DialogueTree();
            t1.text = "Holy hell is that a ship full of food docked at my station?";
            t1.addOption(deliveryAmt.ToString() + " SSC certified, locally farmed, 'Snacks' brand nutritional variety packs.", t2);
            t2.text = "Absolutely unbelievable. You could sell these to anyone here for a nice profit i'm sure, but we had a deal so I'm taking them.";
            t2.addOption("Of course, go right ahead.", t3);
            t2.addOption("Uhh, to keep for yourself?", t4);
            t4.text = "No, I'm taking them because if you sell them first priority goes to whatever jerk has the most guns and cash. I'm trying to feed the people who aren't murderers or thiefs.";
            t4.addOption("Ahh I see, well enjoy.", t3);
            t3.text = "In accordance with our deal, I am transferring to you our...'best' warship.";
            // Both replies at t3 lead through t5 or t6 to t7. From there the path splits into the
            // short t8 ending or the longer chain from t9 to t19.
            t3.addOption("You know you could just send me the design.", t5);
            t3.addOption("I'll take that in digital format please.", t6);
            t6.text = "Oh, actually I would very much prefer if you took the real ship. It was our deal afterall.";
            t6.addOption("But if you transfer the design, you can keep it.", t7);
            t5.text = "Oh, it's actually no issue at all. In fact I would love for you to take it.";
            t5.addOption("But if you transfer the design, you can keep it.", t7);
            t7.text = "Ahh, a real shame then because a deal is a deal after all. I promised you a ship, not a blueprint.";
            t7.addOption("I absolutely insist on receiving the blueprint.", t8);
            t7.addOption("Is there a reason you want to get rid of this ship?", t9);
            t8.text = "Sigh...Fine, I'm tranferring the design to you now.";
            t8.addOption("Thank you.", t27);
            t9.text = "No, not at all...I just really want to uphold my end of the deal is all.";
            t9.addOption("By giving away your best ship...", t10);
            t10.text = "Yeah, what's wrong with that? You want it right?";
            t10.addOption("But we could both have it...", t11);
            t11.text = "I just...";
            t11.addOption("You just what?", t12);
            t12.text = "It's nothing. Please take the ship.";
            t12.addOption("Is it because the ship's name is dumb?", t13);
            t13.text = "It's...look, it is a perfectly fine ship. It's great. Everyone loves Gary and the ships that he designs.";
            t13.addOption("...", t14);
            t14.text = "Everyone loves his little quirks, and his obsession with pink, and his insane cartoon characters, and his over the top...it's just...it's fine, it does everything a warship should.";
            t14.addOption("So why don't you want it?", t15);
            t15.text = "He painted tiny red hearts all over it! He has furry covers on all the seats. It smells like bubble gum. The damn PA system is always playing the same song on a loop.";
            t15.addOption("uuh..", t16);
            t16.text = "It's horrible. I mean it's an effective ship but it is making us the laughing stock of the sector. If I want to defend this colony, I need to manage it's reputation...";
            t16.addOption("...Is it a good song?", t17);
            t17.text = "...and here I am, the only female commander in the region, trying to fend off intruders in a space ship that has truck-nutz and fake eyelashes around the flood lights.";
            t17.addOption("Red seems like a menacing color...", t18);
            t18.text = "I...fine, I'm sending you the blueprint. Just do me a favor and when you build you own, don't include the window dressings.";
            t18.addOption("The curtains?", t19);
            t19.text = "No comment.";
            t19.addOption("Right...", t27);
            // Kept in the field so that test can poll its removeMe flag.
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Anna"), t1);
            SCREEN_MANAGER.dialogue = dialogue;
        }
    }
}
