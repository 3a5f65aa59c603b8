/*
 * Runs a quest in which the player reaches an SSC data center, then gets a follow-up conversation
 * and rewards. The target ship id, sector position and grid are copied from the world's
 * SSCFactionRev2 when the quest is created, or read back from a save. buildStages lays out five
 * stages, and test hands each tick to doStageLogic, which runs the current stage. Stage 1 shows a
 * green arrow and waits until roomEntered sets reachedDest; roomEntered is fed by the global
 * triggerRoomEntered event. The last stage grants research, queues three further quests and
 * completes this one, and clearEventSubscriptions is the only place the handler is detached.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class RaidDataCenterQuest : TriggerEvent
    {
        /// <summary>
        /// World id of the ship that is the data center; roomEntered compares the player's current
        /// ship id against it.
        /// </summary>
        ulong dataCenter;

        /// <summary>
        /// Sector position and grid of the data center, used for the green arrow in stage 1. The
        /// loading constructor treats a grid of (0,0) as unset.
        /// </summary>
        Vector2 position;
        Point grid;

        /// <summary>
        /// Set by roomEntered and read by waitForRoomActivate. It is not saved, so after a load it
        /// starts false and the player has to enter a room aboard the data center again.
        /// </summary>
        bool reachedDest = false;

        /// <summary>
        /// Makes waitForRoomActivate register the arrow only on its first call per instance. It is
        /// not saved, so a loaded quest registers the arrow again.
        /// </summary>
        bool needArrow = true;

        /// <summary>
        /// Starts the quest at stage 0. Needs PLAYER.currentWorld to contain an SSCFactionRev2; if
        /// there are several, the loop keeps the last match.
        /// </summary>
        public RaidDataCenterQuest()
        {

            SSCFactionRev2 ssc = null;
            foreach (FactionControllerRev2 f in PLAYER.currentWorld.factions)
            {
                if (f.GetType() == typeof(SSCFactionRev2))
                {
                    ssc = (f as SSCFactionRev2);
                }
            }
            dataCenter = ssc.dataCenterId;
            position = ssc.dataSpot;
            grid = ssc.dataSystem;
            // The quest name is also the key passed to PLAYER.addGreenArrow.
            name = "the_data";

            buildStages(0);
            // Subscribes before any stage runs, so an arrival during the opening one-second wait
            // is already recorded in reachedDest.
            EVENTS.triggerRoomEntered += new TriggerRoomEntered(roomEntered);    
        }
        /// <summary>
        /// Rebuilds a saved quest, reading fields in the order writeData writes them: stage,
        /// dataCenter, position X and Y, grid X and Y, then a bool.
        /// </summary>
        public RaidDataCenterQuest(System.IO.BinaryReader r)  
        {
            name = "the_data";
            stage = r.ReadUInt32();
            
            dataCenter = r.ReadUInt64();
            position = new Vector2(r.ReadSingle(), r.ReadSingle());
            grid = new Point(r.ReadInt32(), r.ReadInt32());

            // The trailing bool is read only to keep the stream position right; its value is
            // dropped.
            r.ReadBoolean();

            // UPGRADE!
            if (grid.X == 0 && grid.Y == 0)
            {
                // A stored grid of (0,0) means the record carries no target, so all three target
                // fields are fetched from the SSC faction again, as the first constructor does.
                SSCFactionRev2 ssc = null;
                foreach (FactionControllerRev2 f in PLAYER.currentWorld.factions)
                {
                    if (f.GetType() == typeof(SSCFactionRev2))
                    {
                        ssc = (f as SSCFactionRev2);
                    }
                }
                dataCenter = ssc.dataCenterId;
                position = ssc.dataSpot;
                grid = ssc.dataSystem;
            }

            // Resumes at the saved stage index, which must be 0 to 4 for the five-entry array.
            buildStages(stage);
            EVENTS.triggerRoomEntered += new TriggerRoomEntered(roomEntered);
        }
        /// <summary>
        /// Keeps the field order the reading constructor expects; reachedDest and needArrow are not
        /// written.
        /// </summary>
        public override void writeData(System.IO.BinaryWriter w)  
        {
            w.Write(stage);
            w.Write(dataCenter);
            w.Write(position.X);
            w.Write(position.Y);
            w.Write(grid.X);
            w.Write(grid.Y);
            // Always false; the reading constructor skips this bool.
            w.Write(false);
        }

        /// <summary>
        /// Rebuilds the fixed five-stage list and selects the entry at the given index. There is a
        /// one-second wait, then the wait for arrival, another second, then the conversation, then
        /// the reward. oneFollowUp is passed as a method rather than called, so building its
        /// dialogue tree is left to DoConvoStage.
        /// </summary>
        private void buildStages(uint stage)
        {
            allStages = new QuestStage[5];
            
            allStages[0] = new WaitSecondsStage(1f);

            allStages[1] = new CallFunctionStage(waitForRoomActivate);

            allStages[2] = new WaitSecondsStage(1f);

            // give event to access more systems
            allStages[3] = new DoConvoStage(oneFollowUp);

            // do reward stage
            allStages[4] = new CallFunctionStage(giveReward);

            // Only stage 1 carries a tooltip.
            allStages[1].tip = new ToolTip();
            allStages[1].tip.description = "Break into the SSC data facility and get to their server room.";


            // Each stage stores its own index in the array.
            for (uint i = 0; i < allStages.Length; i++)
            {
                allStages[i].stage = i;
            }

            currentStage = allStages[stage];
        }

        /// <summary>
        /// Handler for triggerRoomEntered; sender is ignored. Any room entered while the player's
        /// current ship is the data center counts as arrival, and nothing here clears the flag
        /// again.
        /// </summary>
        public void roomEntered(Object sender)
        {
            if (PLAYER.currentShip != null &&
                PLAYER.currentShip.id == dataCenter)
            {
                reachedDest = true;
            }
        }

        /// <summary>
        /// Removing a freshly made delegate for the same method on this instance detaches the one
        /// added in the constructor, because delegates with equal target and method compare equal.
        /// </summary>
        public override void clearEventSubscriptions()
        {
            EVENTS.triggerRoomEntered -= new TriggerRoomEntered(roomEntered);
        }

        public override bool test(float elapsed)
        {
            return doStageLogic( elapsed);
        }

        /// <summary>
        /// Refreshes the three target fields from the last SSCFactionRev2 in the world, then clears
        /// nextStage and returns false.
        /// </summary>
        private bool getData(CallFunctionStage stage, float elapsed)
        {
            SSCFactionRev2 ssc = null;
            foreach (FactionControllerRev2 f in PLAYER.currentWorld.factions)
            {
                if (f.GetType() == typeof(SSCFactionRev2))
                {
                    ssc = (f as SSCFactionRev2);
                }
            }
            dataCenter = ssc.dataCenterId;
            position = ssc.dataSpot;
            grid = ssc.dataSystem;

            stage.nextStage = null;
            return false;
        }

        /// <summary>
        /// On its first call it marks the stage with the arrow grid and location and registers a
        /// green arrow under the quest name. It then keeps nextStage pointing at this stage until
        /// reachedDest is set, clears it after that, and always returns false.
        /// </summary>
        private bool waitForRoomActivate(CallFunctionStage stage, float elapsed)
        {
            if (needArrow)
            {
                needArrow = false;

                stage.arrowGrid = grid;
                stage.arrowLocation = position;
                stage.hasGreenArrow = true;

                PLAYER.addGreenArrow(name, grid, position, this);
            }

            // wait
            stage.nextStage = stage;
            if (reachedDest)
            {
                stage.nextStage = null;
            }

            return false;
        }

        /// <summary>
        /// Adds research progress and appends SSCMegaFortQuest, MissileBossQuest and DroneBossQuest
        /// to the active quests. It then completes this quest and returns true, unlike the stage
        /// functions above.
        /// </summary>
        private bool giveReward(CallFunctionStage stage, float elapsed)
        {
            CHARACTER_DATA.addResearch(new ResearchProgress(400474));

            // next quests!
            PLAYER.currentGame.activeQuests.Add(new SSCMegaFortQuest());
            PLAYER.currentGame.activeQuests.Add(new MissileBossQuest());
            PLAYER.currentGame.activeQuests.Add(new DroneBossQuest());

            PLAYER.currentGame.completeQuest(this);
            stage.nextStage = null;
            return true;
        }

        /// <summary>
        /// Builds the post-raid conversation with the agent named One, starting at node a and wired
        /// through addOption. Every route eventually reaches dy and then ex, whose single option
        /// leads to fs.
        /// </summary>
        private DialogueSelectRev2 oneFollowUp()
        {
            DialogueTree a = new DialogueTree();
            DialogueTree b = new DialogueTree();
            DialogueTree c = new DialogueTree();
            DialogueTree d = new DialogueTree();
            DialogueTree e = new DialogueTree();
            DialogueTree f = new DialogueTree();
            DialogueTree g = new DialogueTree();
            DialogueTree h = new DialogueTree();
            DialogueTree i = new DialogueTree();
            DialogueTree l = new DialogueTree();
            DialogueTree m = new DialogueTree();
            DialogueTree n = new DialogueTree();
            DialogueTree o = new DialogueTree();
            DialogueTree p = new DialogueTree();
            DialogueTree r = new DialogueTree();
            DialogueTree s = new DialogueTree();
            DialogueTree t = new DialogueTree();
            DialogueTree v = new DialogueTree();
            DialogueTree w = new DialogueTree();
            DialogueTree x = new DialogueTree();
            DialogueTree y = new DialogueTree();
            DialogueTree z = new DialogueTree();
            DialogueTree ai = new DialogueTree();
            DialogueTree @as = new DialogueTree();
            DialogueTree bs = new DialogueTree();
            DialogueTree by = new DialogueTree();
            DialogueTree @do = new DialogueTree();
            DialogueTree dx = new DialogueTree();
            DialogueTree dy = new DialogueTree();
            DialogueTree ex = new DialogueTree();
            // Made with the int constructor and given no text or options, so the conversation has
            // nowhere further to go from here.
            DialogueTree fs = new DialogueTree(0);

            a.text = "Ahh yes, Isn't it fun wandering into data centers? All this data is what I expected more or less." + 
               " There are some interesting bits in here as well.";
            a.addOption("What are the interesting bits?", b);

            b.text = "This is very interesting. There seems to be a gate that connects outside of the system" +
               " which the SSC is hiding from the general population. Neat. Oh and also I found that blueprint you wanted.";
            b.addOption("If that's the interesting part...what's the expected bit?", d);
            b.addOption("Hiding it?", c);

            c.text = "Yeah, We should blow it up!";
            c.addOption("If that's the interesting part...what's the expected bit?", d);
            c.addOption("Okay!", dy);

            d.text = "Oh just the standard sort of dirty laundry left from running an extortocracy, you know. " +
               "Boring stuff really. Oh no! your new friends are the cattle...just kidding, that isn't surprising at all.";
            d.addOption("Uhh, care to elaborate?", e);
            c.addOption("Nothing to read into there. I'm ready to blow more things up now.", dy);

            e.text = "Well it looks like that \"Budd\" clown that you executed may have been working " +
               "with the SSC across the entire system.";
            e.addOption("What type of business could they possibly be into?", f);

            f.text = "Well the business of running an extortocracy of course.";
            f.addOption("Extortocracy? Cattle? What?", g);

            g.text = "An extortocracy is a form of government where the people think their elected representatives " +
               "are behaving as if they are stupid and don't know how to do their jobs, when in reality they are" +
               " all being extorted somehow.";
            g.addOption("Extorted?", h);

            h.text = "Yeah, blackmail, bribes, threats against their family, that sort of thing. If you get representatives" +
               " to voluntarily incriminate themselves before being put into power, well then that works even better!";
            h.addOption("and what's the cattle connection?", i);

            i.text = "Right...well whoever is in charge of all the extorting needs criminal thugs to threaten people with, " +
               "and other things to bribe people with, such as drugs and...other horrible things I'll not mention.";
            i.addOption("So i guess Budd is the thug, who are the cattle?", l);

            l.text = "After moving into the system, one of the first things the Seven Stars Coalition would have" +
               " done is divided the population arbitrarily into those who have and those who have not." +
               " The have-nots are the cattle. They essentially created Budd and his army. Desperation, " +
               "starvation, injustice, it's like a formula for creating hardened criminals.";
            l.addOption("That's insane, why would they do that?", m);

            m.text = "Because an extortocracy doesn't work without cattle. Are you listening?";
            m.addOption("I guess I'm getting hung up on the term.", n);

            n.text = "You choose a population to live with, those are the people. Then you choose a population to exploit in order " +
               "to maintain your status, those are the cattle. The people don't revolt because you are feeding them the cattle, " +
               "and the cattle don't threaten you because their hatred is directed towards the people. It is an ancient formula " +
               "for maintaining power and status.";
            n.addOption("...that's insane. How could the SSC just invent such a complex system?", o);

            o.text = "Invent it? You humans have used this form of government for thousands of years. There isn't even recoreded" +
               " history from a time before humans used such a system. We aren't here to interfere, we're here to get you some " +
               "sweet sweet loot remember?";
            o.addOption("Yeah about that... Why are we doing this?", p);
            o.addOption("That's dumb. I'm ready to blow up that gate now.", dy);

            p.text = "We've been over this already. I want to land on the terraformed planet in this system.";
            p.addOption("The one we've never seen?", r);

            r.text = "Exactly.";
            r.addOption("Why?", s);

            s.text = "Why not?";
            s.addOption("None of this makes any sense!", t);

            t.text = "You're over thinking things. You should be focusing on the loot we are getting.";
            t.addOption("Why are we getting involved in politics? Why are we raiding SSC data centers? Why are you doing any of these things?", v);

            v.text = "Sigh...Okay look. Think of it this way. You're a human right?";
            v.addOption("I'm...not entirely sure about that.", w);

            w.text = "I cloned you to be human. So you should have some tiny sense of human empathy, and the desire to" +
                     " collect loot and empower yourself because those are human attributess.";
            w.addOption("Get to the point robot face.", x);
            x.text = "So you and I have a mutually beneficial arrangement here.";
            x.addOption("How you figure?", y);

            y.text = "I want to get to that planet without being blown up by the people guarding it, and you want to collect weaponry " +
               "and blow up people who you can rationalize as being \"bad\" guys in order to save people who you can rationalize" +
               " as being \"good\" guys.";
            y.addOption("uhhh....", z);

            z.text = "Destroying the blockade, making friends with the locals, stealing this data, all of that helps put you in the correct mindset to help me. All I" +
               " want is for you to take down the corrupt power structure governing this system because it happens to benefit me. Is that so bad?";
            z.addOption("So you're openly manipulating me?", ai);

            ai.text = "Oh I'm sorry. I thought you knew that because I gave you a brain when I created you for the purpose of being manipulated.";
            ai.addOption("and why was that exactly? You can fly a ship can't you?", @as);

            @as.text = "You're here to take the blame for all of this, obviously.";
            @as.addOption("Oh great. Fantastic. I've been born to live the life of a wanted criminal.", bs);

            bs.text = "You know if you do what I ask, you will be considered a hero across the entire system right?";
            bs.addOption("Sure, except that the SSC aren't from this system according to you.", by);

            by.text = "Which is why we should blow up their gate. See where I'm going with this? If SSC can't reach the " +
                      "system, you can impose whatever form of government you think you want here and it will last for at" +
                      " least a few hundred years. That's longer than humans typically live you know.";
            by.addOption("...", @do);
            
            @do.text = "Besides, you've already stepped in this one big time. I mean...how many guys did you kill trying " +
                       "to get into this room alone?";
            @do.addOption("...An excellent point.", dy);
            @do.addOption("I suppose I could surrender a little of the moral high ground to that.", dy);

            dy.text = "Great! So I'm adding research and objectives. You next move will be in the quest journal. " +
                      "We're going to blow up the SSC leadership and cut them off from the gate network. Any questions?";
            dy.addOption("...", ex);

            ex.text = "Great. Glad we agree. Onwards to greatness in persuit of the human spirit!";
            ex.addOption("...", fs);
                        
            // Node a is the entry point handed to DialogueSelectRev2.
            return new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), a);
        }
    }
}
