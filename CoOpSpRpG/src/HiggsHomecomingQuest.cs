/*
 * Runs a timed, stage-driven quest: a disabled ship is spawned, the player is talked through
 * repairing it, and the quest completes when the player reaches the home grid in a warp-capable
 * ship. The host calls test every tick with elapsed seconds. A switch on the shared stage field
 * does one step per call, and each step either waits on a condition or advances stage by one.
 * Dialogue stages pause the session and keep the conversation in the dialogue field, and the next
 * stage polls its removeMe flag before unpausing. Only stage is saved, so loading rewinds to a
 * stage that can rebuild what was lost.
 */
using System;
using System.Linq;
using System.IO;

namespace CoOpSpRpG
{
    public class HiggsHomecomingQuest : TriggerEvent
    {
        /// <summary>
        /// Conversation currently on screen, set by the dialogue builders and polled by stages 2
        /// and 5. It is not saved, which is why the loading constructor rewinds past the stages
        /// that wait on it.
        /// </summary>
        DialogueSelectRev2 dialogue;

        /// <summary>
        /// Seconds counted by stages 0 and 4. It is reset when stage 0 fires and again by stage 3
        /// before stage 4 starts, and it is not saved.
        /// </summary>
        float timer;

        public HiggsHomecomingQuest()
        {
            name = "escape_higgs_base";
        }

        /// <summary>
        /// Restores a saved quest from the single uint that writeData writes.
        /// </summary>
        public HiggsHomecomingQuest(BinaryReader r)
        {
            name = "escape_higgs_base";
            stage = r.ReadUInt32();

            // Stages 0, 3 and 6 rebuild their own state when run: the spawned ship, or a tooltip.
            // A saved stage is therefore walked down to the nearest of these at or below it. For
            // example, a save at stage 5, which waits on the unsaved repair dialogue, decrements
            // to 4 and then 3, and stage 3 rebuilds the repair tooltip. Stage 7 becomes 6, and
            // stages 1 and 2 become 0. Because 0 is in the set, the loop stops at 0 at the latest.
            uint[] standardPages = { 0, 3, 6};

            while (!standardPages.Contains(stage))
            {
                stage--;
            }
        }

        /// <summary>
        /// Writes only stage; the loading constructor must read exactly this one uint.
        /// </summary>
        public override void writeData(BinaryWriter w)
        {
            w.Write(stage);
        }

        /// <summary>
        /// Advances the quest by at most one stage per call. It returns true only on the ticks that
        /// install a new tooltip (stages 3 and 6) or complete the quest (stage 7); every other path
        /// returns false.
        /// </summary>
        public override bool test(float elapsed)
        {
            switch (stage)
            {
                case 0:
                    // Waits for more than 3 seconds of elapsed time before spawning, then moves on
                    // whether or not a ship was placed.
                    timer += elapsed;
                    if (timer > 3)
                    {
                        // valuesOfInterest and pointsOfInterest are read as parallel arrays, so
                        // the tag at index i names what sits at position i. Every entry tagged
                        // "higgs_ship_0" gets its own ship, so duplicate tags spawn several ships.
                        if (PLAYER.currentSession.valuesOfInterest != null)
                            for (int i = 0; i < PLAYER.currentSession.valuesOfInterest.Length; i++)
                            {
                                if (PLAYER.currentSession.valuesOfInterest[i] == "higgs_ship_0")
                                {
                                    // The spawned ship belongs to the player's faction and is
                                    // registered with both the world backup and the local session
                                    // before docking is enabled. The green arrow is keyed by this
                                    // quest's name.
                                    Ship s = SHIPBAG.makeShip(ShipBP.higgsShip, 0);
                                    InventoryItem goo = new InventoryItem(InventoryItemType.grey_goo);
                                    goo.stackSize = 12;
                                    s.cosm.threadDumpCargo(goo);

                                    s.position = PLAYER.currentSession.pointsOfInterest[i];
                                    s.grid = PLAYER.currentSession.grid;
                                    s.rotationAngle = RANDOM.randomRotation();
                                    s.setID(PLAYER.currentWorld.getUID());
                                    s.setFaction(CONFIG.playerFaction);
                                    PLAYER.currentWorld.requestBackup(s);
                                    PLAYER.currentSession.addLocalShip(s, SessionEntry.preexisting);
                                    s.toggleDocking(true);
                                    PLAYER.addGreenArrow(name, PLAYER.currentSession.grid, s.position, this);

                                }
                            }
                        timer = 0;
                        stage++;
                    }
                    break;
                case 1:
                    // Marv gets his own conversation when he is on the team; otherwise One speaks.
                    // Either builder pauses the session, and stage advances at once so the next
                    // call starts polling for the end of the conversation.
                    if (PLAYER.currentGame != null && PLAYER.currentGame.team != null && PLAYER.currentGame.team.hasCrew("Marv"))
                    {
                        marvDialogue();
                    }
                    else
                    {
                        oneDialogue();
                    }
                    stage++;
                    break;
                case 2:
                    // Waits until the conversation is closed (removeMe), then undoes the pause
                    // that the dialogue builder applied.
                    if (dialogue != null)
                    {
                        if (dialogue.removeMe)
                        {
                            stage++;
                            PLAYER.currentSession.unpause();
                        }
                    }
                    break;
                case 3:
                    // The tooltip is rebuilt rather than saved, which is why loading rewinds to
                    // this stage.
                    tip = new ToolTip();
                    tip.tip = "Repair the ship";
                    tip.setDescription("Repair the Higgs Accumulator device on the disabled ship near the broken warp gate.");
                    stage++;
                    timer = 0;
                    return true;
                    
                case 4:
                    // The timer only grows while the current ship is warp capable, so the 3
                    // seconds need not be continuous. Losing warp capability pauses the count
                    // without resetting it. For example, 2 s capable, a break, then 1 s more
                    // reaches 3 and triggers the repair dialogue.
                    if (PLAYER.currentShip != null && PLAYER.currentShip.warpCapable)
                    {
                        timer += elapsed;
                        if (timer >= 3)
                        {
                            repairDoneDialogue();
                            stage++;
                        }
                    }
                    break;
                case 5:
                    if (dialogue != null)
                    {
                        if (dialogue.removeMe)
                        {
                            stage++;
                            PLAYER.currentSession.unpause();
                        }
                    }
                    break;
                case 6:
                    // Unlike stage 3, this stage leaves timer alone; stage 7 does not use it.
                    tip = new ToolTip();
                    tip.tip = "Return home";
                    tip.setDescription("Return home with your repaired ship to unlock the Higgs Accumulator module.");
                    stage++;
                    return true;
                case 7:
                    // Both conditions are checked every tick: the session must be on the
                    // single-player home grid, and the ship being flown must be warp capable.
                    if (PLAYER.currentSession.grid == CONFIG.spHomeGrid && PLAYER.currentShip.warpCapable)
                    {
                        // The grant is skipped when 400712 is already excluded. Excluding it right
                        // after granting keeps any later pass from granting it again.
                        if (!CHARACTER_DATA.hasResearchExclusion(400712))
                        {
                            CHARACTER_DATA.addResearch(new ResearchProgress(400712));
                            CHARACTER_DATA.excludeResearch(400712);
                        }
                        PLAYER.currentGame.completeQuest(this);
                        return true;
                    }
                    break;
                
            }


            return false;
        }

        /// <summary>
        /// Builds Marv's conversation as linked DialogueTree nodes, each option pointing at the
        /// node it opens, starting from the root q. It pauses the session first; stage 2 of test
        /// unpauses once the conversation is removed.
        /// </summary>
        private void marvDialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree q, a, b, c, d, e, f, h, i;

            q = new DialogueTree();
            a = new DialogueTree();
            b = new DialogueTree();
            c = new DialogueTree();
            d = new DialogueTree();
            e = new DialogueTree();
            f = new DialogueTree();
            h = new DialogueTree();
            i = new DialogueTree();

            q.text = "So...Are we gonna eat that guy?";

            q.addOption("No, we're going to fix his ship and fly out of here.", a);

            a.text = "But this guy tried to fix the ship for what, his entire life? How are we going to fix it?";
            a.addOption("I am going to find the ship, and point my repair gun at the broken bits.", b);

            b.text = "That...actually is a pretty solid plan. Also hey, free ship!";
            // Two paths split here. The short one jumps straight to node i. The long one runs
            // through c, d and e, where three replies lead to i, f or h.
            b.addOption("Why is this star system so high maitenance?", c);
            b.addOption("Yup, I'm a genius", i);


            c.text = "Have you ever considered that maybe it's you?";
            c.addOption("That what is me?", d);

            d.text = "Well, I mean I've been shot at by pirates and hunted by the SSC but I never really had the feeling like trouble was specifically looking for me until I joined your crew.";
            d.addOption("So you're in the don't click random buttons camp I take it.", e);

            e.text = "No I...you know, I'll just keep my mouth shut. I'm still getting used to this whole immortality thing and I havent quite developed the same relationship with risk and consequences as you've got going on.";
            e.addOption("See, that's the spirit. With time you'll learn to just jump, instead of thinking!", i);
            e.addOption("The trick is, if you let the computer tell you what to do, it starts to think it owns you.", f);
            e.addOption("Oh I clicked that by accident and I actually feel like an idiot. Sorry about all this.", h);

            h.text = "Huh.";
            h.addOption("...", i);

            f.text = "Maybe later we can set you two up with couple's therapy.";
            f.addOption("Ha Ha.", i);

            // The same instance goes to SCREEN_MANAGER, which shows it, and to the field that test
            // polls for removeMe.
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Marv"), q);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        /// <summary>
        /// Builds One's shorter conversation for a team without Marv. Both opening replies lead to
        /// node a, and stage 2 unpauses the session once the conversation closes.
        /// </summary>
        private void oneDialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree q, a, b, c,d;

            q = new DialogueTree();
            a = new DialogueTree();
            b = new DialogueTree();
            c = new DialogueTree();
            d = new DialogueTree();

            q.text = "I see your unbounded charisma has reached the farthest point in our star system and put some poor old fool to sleep.";
            q.addOption("I think it's the crazy that did that.", a);
            q.addOption("Oh that? I was just negotiating my ride home.", a);

            a.text = "Do you have a plan for how you are going to repair his ship?";
            a.addOption("I am going to find the ship, and point my repair gun at the broken bits.", b);

            b.text = "So no plan then. Great. Well I'll just wait and see how that turns out. Good luck!";
            b.addOption("You'll see.", c);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), q);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        private void shipDialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree q, b,c,d,e;

            q = new DialogueTree();

            b = new DialogueTree();
            c = new DialogueTree();
            d = new DialogueTree();
            e = new DialogueTree();

            q.text = "<Extremely long drawn out robot sigh>";
            q.addOption("Do you need something?", b);

            b.text = "I can't belive I'm going to say this, but the ship seems to have been fitted with a Higgs accumulator coil. It's actually something I'm familiar with, and I technically can configure your repair gun to operate on it.";
            b.addOption("So my plan was flawless.", c);
            b.addOption("All part of the plan.", c);

            c.text = "Your plan is still stupid. If you didn't have the smartest AI ever created babysitting you you'd be stuck out here eating tony for the next two months.";
            c.addOption("Ahh, a flawless plan.", d);

            d.text = "Just go point your little repair gun at the back end of the ship already.";
            d.addOption("Yup, that's the plan.", e);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), q);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        /// <summary>
        /// Builds One's post-repair conversation, called by stage 4; stage 5 unpauses once it
        /// closes. The text and replies of node d depend on the current team.
        /// </summary>
        private void repairDoneDialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree q, a, b,c,d,e,g,h;

            q = new DialogueTree();

            a = new DialogueTree();
            b = new DialogueTree();
            c = new DialogueTree();
            d = new DialogueTree();
            e = new DialogueTree();
            g = new DialogueTree();
            h = new DialogueTree();

            q.text = "Hey look at that. My comprehensive understanding of advanced field theory combined with your ability to point things shaped like guns has yeilded us a working ship fast enough to get us home.";
            q.addOption("Ugh, that sounds like a long trip", a);

            a.text = "Yes, but if you manage to get that ship home we can take it apart and figure out how to build our own Higgs accumulators in the future.";
            a.addOption("There's 2 asteroid belts between here and home!", b);


            b.text = "The drive actually prevents collision, you can more or less point in the direction you want to travel and hit the button.";
            b.addOption("Oh?", c);

            c.text = "Yeah it creates a bubble of flat spacetime around the ship. Suffice to say you only need to worry about crashing into things when entering and leaving the effect. Just fly the ship at maximum speed travel drive until the wake builds up to maximum potential.";
            c.addOption("I think I can fly in a straight line.", d);

            // With Tony already on the team, d leads straight to h and nodes e and g stay unused.
            // Otherwise d offers four replies, two of which pass through e or g on the way to h.
            if (PLAYER.currentGame.team.hasCrew("Tony"))
            {
                d.text = "Oh, and do try to get your new friend home without killing him.";
                d.addOption("That may be more difficult.", h);
            }
            else
            {
                d.text = "Oh, and why don't you invite your new friend to come along for the ride?";
                d.addOption("Obviously I'm going to invite him.", h);
                d.addOption("Ahh right, I forgot.", h);
                d.addOption("What if I don't have a slot?", g);
                d.addOption("Aww, but he smells.", e);

                e.text = "He does have a nano aura which would benefit you, you sociopath.";
                e.addOption("Yeah yeah.", h);

                // The answer to the no-free-slot reply is chosen in order: Marv on the team first,
                // then any crew capacity above zero, then the fallback about coming back later.
                if (PLAYER.currentGame.team.hasCrew("Marv"))
                {
                    g.text = "Just toss Marv out an airlock. It's not like we need his help to fly a ship.";
                    g.addOption("Oh good idea.", h);
                }
                else if (CHARACTER_DATA.maxCrew > 0)
                {
                    g.text = "Just toss one of your existing crew out an airlock, or leave them stranded in deep space, what do I care, they aren't actually with you they are back here in a brain tube.";
                    g.addOption("Oh good idea.", h);
                }
                else
                {
                    g.text = "Well with any luck the one way gate thing will stay open and we can just come back for him later. You'll have to make a second trip though.";
                    g.addOption("Ugh fine.", h);
                }

            }
            

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), q);
            SCREEN_MANAGER.dialogue = dialogue;
        }

    }
}
