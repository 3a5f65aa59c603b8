/*
 * Points the player to a trade hub near home and, once the inherited stage counter is above zero,
 * plays a long dialogue that ends phase one. The first test with no tip adds a green arrow for
 * each "econ_trade_2" icon on the grid one step up and left of CONFIG.spHomeGrid, then builds the
 * tooltip. When the dialogue it started is closed, the quest removes itself and its arrows,
 * records completion and queues Phase1EndQuest. No data is written, and the reading constructor
 * only sets the name.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class TimeToGoShopping : TriggerEvent
    {
        /// <summary>
        /// Null until startEndPhaseOneDialogue runs and null again after completion; it decides
        /// which of test's two branches runs.
        /// </summary>
        DialogueSelectRev2 dialogue;

        public TimeToGoShopping()
        {
            name = "go_shopping";
        }

        /// <summary>
        /// Reads nothing from r, so a loaded quest starts with no dialogue.
        /// </summary>
        public TimeToGoShopping(BinaryReader r)
        {
            name = "go_shopping";
        }

        /// <summary>
        /// Returns true on the call that completes the quest or builds the tooltip, and false
        /// otherwise.
        /// </summary>
        public override bool test(float elapsed)
        {
            if (dialogue != null)
            {
                // Completion happens on the first call that sees the dialogue's removeMe flag.
                if (dialogue.removeMe)
                {
                    PLAYER.currentGame.activeQuests.Remove(this);
                    // The arrows were added under name, so the same key removes all of them.
                    PLAYER.removeGreenArrow(name);
                    PLAYER.currentGame.completedQuests.Add(name);

                    // The next quest is queued only after this one has left activeQuests.
                    PLAYER.currentGame.activeQuests.Add(new Phase1EndQuest());
                    dialogue = null;
                    return true;
                }
            }
            else
            {

                // stage is inherited and never changed here; the dialogue starts only once other
                // code raises it above zero and the screen is free. After that the dialogue field
                // is set and this branch is not reached again.
                if (stage > 0 && SCREEN_MANAGER.dialogue == null)
                {
                    startEndPhaseOneDialogue();
                }

                // tip works as a flag: arrows and tooltip are added only while it is null.
                if (tip == null)
                {
                    // Point is a struct, so editing this copy leaves CONFIG.spHomeGrid alone;
                    // example: home grid (5,5) gives a market grid of (4,4).
                    Point marketGrid = CONFIG.spHomeGrid;
                    marketGrid.X -= 1;
                    marketGrid.Y -= 1;
                    
                    // If getIcons returns null, no arrow is added but the tooltip is still built.
                    List<WaywardExtensions.POEIcon> temp = PLAYER.currentWorld.getIcons(marketGrid);

                    if (temp != null)
                    {
                        foreach (WaywardExtensions.POEIcon i in temp)
                        {
                            if (i.flag == "econ_trade_2")
                            {
                                // One arrow per matching icon, all under the same name, at that
                                // icon's position on the market grid.
                                PLAYER.addGreenArrow(name, marketGrid, i.position, this);
                            }
                        }
                    }

                    tip = new ToolTip();
                    tip.tip = "Shopping";
                    tip.setDescription("Neutral trade hubs will sell you better technology and ship hulls. Find one to get access to tier 2 tech research. " +
                        "You will want to earn some credits first. A good way to earn credits is to run trade routes or attack neutral ships for their cargo and then sell it at a station.");
                    // This call has already run the dialogue check above, so a raised stage and
                    // the tooltip can both be handled in one call.
                    return true;
                }
            }
            return false;
        }

        private void startEndPhaseOneDialogue()
        {
            // Paused here; the completion path in test does not unpause.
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
            DialogueTree t16 = new DialogueTree();
            DialogueTree t17 = new DialogueTree();
            DialogueTree t18 = new DialogueTree();
            DialogueTree t19 = new DialogueTree();
            DialogueTree t20 = new DialogueTree();
            t1.text = "Oh what is this garbage.";
            // Both opening answers lead to t2, and all three of t2's answers lead to t3, so these
            // choices change only the player's line.
            t1.addOption("I believe it's called capitalism.", t2);
            t1.addOption("Seems like some stuff...things perhaps?", t2);
            t2.text = "Yeah they aren't selling any of the good stuff. Hmm, I was worried about this. It looks like the local paramilitary police organization Seven Stars Coalition has instituted an embargo on the sale of advanced military tech to unregistered individuals.";
            t2.addOption("Seems smart.", t3);
            t2.addOption("Did I forget to register?", t3);
            t2.addOption("Do they not like being shot by their own weapons?", t3);
            t3.text = "Well this is a problem because we want guns and bombs and the means of moving them through space but we are also unregistered individuals.";
            // t3 branches to t4, t5 or t6, and all three rejoin at t7, except that t6's second
            // option passes through t8 first.
            t3.addOption("So lets get registered!", t4);
            t3.addOption("How much paperwork is involved?", t5);
            t3.addOption("Ahh it's a shame I'm allergic to filling out forms.", t6);
            t4.text = "I actually have something else in mind. Something which involves a bit less paperwork.";
            t4.addOption("Oh?", t7);
            t4.addOption("Sigh, I spent so much time learning cursive.", t7);
            t5.text = "Conveniently none. For us at least.";
            t5.addOption("My favorite amount!", t7);
            t5.addOption("Darn.", t7);
            t6.text = "Well in this case you are in luck, they wouldn't accept our application anyhow.";
            t6.addOption("Those jerks.", t7);
            t6.addOption("Is it because of my honesty?.", t8);
            t8.text = "I'm sure I could convince you bend the truth when they ask how you intend to use these weapons, but that's besides the point. What would you answer when they asked your name, or your date of birth?";
            t8.addOption("Yesterday...something something test tube?", t7);
            t7.text = "The thing is, becoming licensed to buy arms in deep space is for jerks and has...other drawbacks, I say we try a bit of improvisational economic manipulation.";
            t7.addOption("We steal the things!", t9);
            t7.addOption("We steal the things?", t9);
            t7.addOption("improvisational economic what?", t9);
            t9.text = "We will still purchase the tech with money...we just need to slightly dismantle the system through which it can be done legally. We are going to throw a human wrench into the trade communications network...so to speak.";
            t9.addOption("How's that work then?", t10);
            // The "monkey wrench" answer detours through t20 before rejoining at t10.
            t9.addOption("Don't you mean a monkey wrench?", t20);
            t20.text = "Oh sorry I always get those mixed up.";
            t20.addOption("So what do we steal?", t10);

            t10.text = "We need to steal and broadcast the cryptographic keys for the local communications net. Without encryption, every unethical jerk in the entire star system will be able to fake certification and enforcing an arms embargo will become impossible.";
            t10.addOption("Wouldn't they just get another crypto-key?", t11);
            t11.text = "Yes but it has to come from the cryptographic certificate authority out of system. They use ultra-secure quantum transmissions which means speed-of-light. It will take years to get a new key, and while they wait the law says they can't legally sell us anything.";
            // t11 leads to t12 or t13, which differ only in their opening words and whose single
            // options both go to t14.
            t11.addOption("Wait...isn't that the opposite of what we want?", t12);
            t11.addOption("You missed the part where that causes them to not sell us things.", t13);
            t12.text = "Not at all! If they can't legally sell us anything, then they will illegally sell us everything. It's entirely better than buying things legally. Much less paperwork, for a start.";
            t12.addOption("You assume an arms dealer will break the law for profit?", t14);
            t13.text = "Or...if they can't legally sell us anything, then they will illegally sell us everything. It's entirely better than buying things legally. Much less paperwork, for a start.";
            t13.addOption("You assume an arms dealer will break the law for profit?", t14);
            t14.text = "You assume that an arms dealer would follow interstellar laws in deep space when they are under no oversight and the financial viability of their entire contract is at stake? Yeah...they will sell us whatever we want off the books. I like off the books. We're doing it that way.";
            // From t14 the path is linear through t16, t17 and t18 to t19, which has no text or
            // options.
            t14.addOption("Won't that cause the local bad guys to also get guns?", t16);
            t16.text = "Sure, and Seven Stars Coalition is a defense contractor. They will love the extra work. I'm adding a waypoint to your map now.";
            t16.addOption("A waypoint to what?", t17);
            t17.text = "Why, the secure facility that you are going to break into of course. The plan is simple: You get me to their network, I do some hacking magic, and then we escape to the nearest high powered radio transmitter.";
            t17.addOption("I assume it involves you laughing while I'm killed repeatedly.", t18);
            t18.text = "Of course, I'll give you more details when you find the place...But don't hurry on my account. I mean, there will be a certain challenge to escaping with the thing, you might want to see about upgrading your ship in the interim.";
            t18.addOption("Great.", t19);
            // Kept in a field so test can watch removeMe; the speaker is the agent named "One".
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t1);
            SCREEN_MANAGER.dialogue = dialogue;
        }
    }
}
