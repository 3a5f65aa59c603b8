/*
 * Runs the siege of the friendly pirates' home grid. It spawns one SSC warship per siege point,
 * plays three conversations and adds the data center raid quest. It then waits until every spawned
 * ship is counted as destroyed before granting a core node and a log entry. The ids of the spawned
 * ships are kept in enemies and saved. killCounter rises through the global shipDied event and is
 * periodically recounted from the ships present in the local session. buildStages creates all ten
 * stages, including the dialogue trees, up front, and test hands each tick to doStageLogic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class SiegeQuest : TriggerEvent
    {
        /// <summary>
        /// Seconds accumulated between periodic checks. It is shared by waitForAllDeadStage (30 s
        /// period) and awaitFleetArrivalStage (10 s period) and is not saved.
        /// </summary>
        private float timer;

        /// <summary>
        /// Pirate home grid, set by spawnSSCFleetStage and read by awaitFleetArrivalStage; it is
        /// not saved.
        /// </summary>
        private Point grid;
        /// <summary>
        /// Number of tracked ships counted as destroyed; compared with enemies.Count to end the
        /// kill stages.
        /// </summary>
        int killCounter = 0;
        /// <summary>
        /// World ids of the ships spawned by spawnSSCFleetStage, in spawn order.
        /// </summary>
        List<ulong> enemies = new List<ulong>();


        /// <summary>
        /// The "Ships destroyed" stat on stage 8's tooltip, written by waitForAllDeadStage whether
        /// it is running as stage 6 or stage 8.
        /// </summary>
        TipStatSmall tipStat;

        /// <summary>
        /// Starts at stage 0 and subscribes to shipDied; clearEventSubscriptions is the matching
        /// unsubscribe.
        /// </summary>
        public SiegeQuest()
        {
            name = "the_siege";
            buildStages(0);

            
            EVENTS.shipDied += new ShipDied(shipDeathEventHandler);
        }
        /// <summary>
        /// Reads stage, killCounter, the enemy id count and that many ids, then discards a bool,
        /// matching writeData.
        /// </summary>
        public SiegeQuest(System.IO.BinaryReader r)
        {
            name = "the_siege";
            stage = r.ReadUInt32();
            killCounter = r.ReadInt32();
            int eCount = r.ReadInt32();
            for (int i = 0; i < eCount; i++)
                enemies.Add(r.ReadUInt64());
            r.ReadBoolean();


            buildStages(stage);
            
            EVENTS.shipDied += new ShipDied(shipDeathEventHandler);
        }
        public override void clearEventSubscriptions()
        {
            EVENTS.shipDied -= new ShipDied(shipDeathEventHandler);
        }
        /// <summary>
        /// Lays out the ten stages and selects the one at index stage, which must be 0 to 9. The
        /// three conversation trees are built here by calling their methods, so PLAYER.currentGame
        /// and its agentTracker must exist both when the quest starts and when it is loaded.
        /// </summary>
        private void buildStages(uint stage)
        {
            allStages = new QuestStage[10];
            allStages[0] = new CallFunctionStage(spawnSSCFleetStage);


            // Thirty seconds pass between spawning the fleet and the first conversation.
            allStages[1] = new WaitSecondsStage(30f);

            // start with a dialogue that advances the story, explains the situation and goals
            allStages[2] = new DoConvoStage(helpCallDialogue());

            // start a wait for second that matches the time the dialogue takes, thus keeping the player safe in the mean time
            allStages[3] = new WaitSecondsStage(.5f);

            // have the npc give a follow up convo
            allStages[4] = new DoConvoStage(oneFollowUp());

            // call add quests stage
            allStages[5] = new CallFunctionStage(addOtherQuestStage);

            // use a generic wait stage to kill all the ssc guys
            allStages[6] = new CallFunctionStage(waitForAllDeadStage);


            // do a closing dialogue
            allStages[7] = new DoConvoStage(finishDialogue());
            // wait for all dead?
            allStages[8] = new CallFunctionStage(waitForAllDeadStage);
            // Only stage 8 has a tooltip.
            allStages[8].tip = new ToolTip();
            allStages[8].tip.tip = "End the siege";
            allStages[8].tip.setDescription("The SSC is laying siege to pirate's cove with a number of large warships. Well what are you waiting for? Go blow them up!");
            // Kept in a field so waitForAllDeadStage can write the "killed / total" text to it.
            tipStat = allStages[8].tip.addStat("Ships destroyed", "") as TipStatSmall;
            // reward
            allStages[9] = new CallFunctionStage(giveRewardStage);

            for (uint i = 0; i < allStages.Length; i++)
            {
                allStages[i].stage = i;
            }

            currentStage = allStages[stage];
        }

        /// <summary>
        /// Layout: stage, killCounter, enemy count, each enemy id, then a false bool the reader
        /// ignores. timer and grid are not written.
        /// </summary>
        public override void writeData(System.IO.BinaryWriter w)
        {
            w.Write(stage);
            w.Write(killCounter);
            w.Write(enemies.Count);
            foreach (ulong id in enemies)
                w.Write(id);
            w.Write(false);
        }


        public override bool test(float elapsed)
        {
            return doStageLogic( elapsed);
        }

        /// <summary>
        /// Adds the RaidDataCenterQuest to the active quests, clears nextStage and returns true.
        /// </summary>
        public bool addOtherQuestStage(CallFunctionStage stage, float elapsed)
        {
            PLAYER.currentGame.activeQuests.Add(new RaidDataCenterQuest());
            stage.nextStage = null;
            return true;
        }

        /// <summary>
        /// Counts a death only when the ship's id is among the spawned enemies. A later recount in
        /// waitForAllDeadStage may overwrite the value.
        /// </summary>
        public void shipDeathEventHandler(Ship dead)
        {
            if( enemies.Contains(dead.id))
                killCounter++;
        }
        /// <summary>
        /// Waits until killCounter reaches enemies.Count. Every 30 s of accumulated time, if the
        /// player's session is on the home grid of a FriendlyPirateFaction, the count is rebuilt as
        /// the number of tracked ships not present in the session. For example, with 6 enemies and
        /// 2 still present, killCounter becomes 4. With no enemies at all, 0 &gt;= 0 ends the stage
        /// at once. Stage 8 uses the same check, so after stage 6 it ends on its first call if the
        /// count still meets the total.
        /// </summary>
        public bool waitForAllDeadStage( CallFunctionStage stage, float elapsed)
        {
            // Taken at the start of the call, so the stat below changes only when this call's
            // recount alters the count. Increments from shipDeathEventHandler happen between calls
            // and are already included in this snapshot.
            int oldKillCounter = killCounter;
            timer +=elapsed;
            // search locally for the ships
            if (timer > 30f)
            {
                timer = 0f;
                foreach (FactionControllerRev2 f in PLAYER.currentWorld.factions)
                {
                    if (f.GetType() == typeof(FriendlyPirateFaction))
                    {
                        FriendlyPirateFaction ppf = (f as FriendlyPirateFaction);
                        // run through all ships here, if they are enemies that exist here subtract them from the kill counter
                        if (PLAYER.currentSession.grid == ppf.homeGrid)
                        {
                            // Starts from the full total and subtracts each tracked ship still in
                            // the session, so any tracked ship not present here counts as
                            // destroyed.
                            killCounter = enemies.Count;
                            foreach (ulong id in PLAYER.currentSession.allShips.Keys)
                            {
                                if (enemies.Contains(id))
                                    killCounter--;
                            }
                        }
                    }
                }
            }

            // update the stat ui
            if (oldKillCounter != killCounter)
            {
                tipStat.value = killCounter.ToString() + " / " + enemies.Count.ToString();
            }

                // wait
                stage.nextStage = stage;
                // Greater-or-equal also ends the wait if the counter has gone past the total.
                if (killCounter >= enemies.Count)
                {
                    stage.nextStage = null;
                }

            return false;
        }
        /// <summary>
        /// Uses the last FriendlyPirateFaction in the world, and one must exist. For each siege
        /// point it spawns a WorldActor in the home grid, using one new world id as both actor id
        /// and owned ship. Each gets a patrol goal whose destination is that point. Clears
        /// nextStage so this runs once.
        /// </summary>
        public bool spawnSSCFleetStage( CallFunctionStage stage, float elapsed)
        {
            FriendlyPirateFaction ka = null;
            foreach (FactionControllerRev2 f in PLAYER.currentWorld.factions)
            {
                if (f.GetType() == typeof(FriendlyPirateFaction))
                {
                    ka = (f as FriendlyPirateFaction);
                }
            }
            grid = ka.homeGrid;
            foreach ( Vector2 p in ka.siegePoints)
            {
                WorldActor wa = new WorldActor( 68, 3ul, p, 1f);
                wa.grid = ka.homeGrid;
                ulong t = PLAYER.currentWorld.getUID();
                (wa as WorldActor).id = t;
                (wa as WorldActor).dominantTeam = new CrewTeam();
                (wa as WorldActor).dominantTeam.ownedShip = t;
                (wa as WorldActor).dominantTeam.goalType = ConsoleGoalType.patrol;
                (wa as WorldActor).dominantTeam.destinationGrid = ka.homeGrid;
                (wa as WorldActor).dominantTeam.destination = p;
                // The id is recorded before spawnActor, so it is tracked by the time the actor
                // exists.
                enemies.Add(t);
                PLAYER.currentWorld.spawnActor(wa);
            }
            stage.nextStage = null;
            return false;
        }
        /// <summary>
        /// Waits until at least one tracked ship is on the home grid, checking every 10 s of
        /// accumulated time. On that grid the local session's ships are searched. Elsewhere the
        /// world, taken as WorldRev3, is searched for the ships' puppets and their grid.
        /// </summary>
        public bool awaitFleetArrivalStage(CallFunctionStage stage, float elapsed)
        {
            stage.nextStage = stage;
            timer+= elapsed;
            if (timer > 10f)
            {
                timer = 0f;
                // When the player is on the home grid, the local session is enough: one tracked
                // ship present ends the wait.
                if (PLAYER.currentSession.grid == grid)
                {
                    foreach (ulong id in PLAYER.currentSession.allShips.Keys)
                    {
                        if (enemies.Contains(id))
                        {
                            stage.nextStage = null;
                            break;
                        }
                    }
                }
                else
                {
                    WorldRev3 w = PLAYER.currentWorld as WorldRev3;
                    foreach (ulong id in enemies)
                    {
                        Puppet p;
                        if (w.puppets.TryGetValue(id, out p))
                        {
                            if (p.grid == grid)
                            {
                                stage.nextStage = null;
                                break;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Grants one core node, adds the brochure log entry, then completes the quest; nextStage
        /// is not touched.
        /// </summary>
        public bool giveRewardStage(CallFunctionStage stage, float elapsed)
        {
            CHARACTER_DATA.coreNodes++;

            // give the memo too...
            CHARACTER_DATA.addLog(new LogEntryRev2("LOGENGZ0004", "Quantum Core Node", "This is a brochure explaining the physics behind quantum core nodes."));


            PLAYER.currentGame.completeQuest(this);
            return true;
        }

        /// <summary>
        /// Builds the opening conversation with the agent named Anna, rooted at heyThere. Every
        /// branch ends at reward, reached either through smileGiggle or through the longer chain
        /// ending in greatPlan.
        /// </summary>
        private DialogueSelectRev2 helpCallDialogue()
        {
            DialogueTree heyThere = new DialogueTree();
            DialogueTree timeForStuff = new DialogueTree();
            DialogueTree blowUpStuff = new DialogueTree();
            DialogueTree wellGressh = new DialogueTree();
            DialogueTree dryWit = new DialogueTree();
            DialogueTree dumbIdea = new DialogueTree();
            DialogueTree smileGiggle = new DialogueTree();
            DialogueTree notSurprised = new DialogueTree();
            DialogueTree niceThing = new DialogueTree();
            DialogueTree beacon = new DialogueTree();
            DialogueTree misrepresent = new DialogueTree();
            DialogueTree whoYou = new DialogueTree();
            DialogueTree otherPlans = new DialogueTree();
            DialogueTree greatPlan = new DialogueTree();
            // Made with the int constructor and given no text or options, so the conversation has
            // nowhere further to go from here.
            DialogueTree reward = new DialogueTree(0);

            heyThere.text = "Hey, so how's your day going? Everything peachy?";
            heyThere.addOption("I'm doing great.", timeForStuff);
            heyThere.addOption("uhhh...", timeForStuff);
            heyThere.addOption("what's peachy?", timeForStuff);

            timeForStuff.text = "Do you remember when I said all of this attacking Budd and blowing up the SSC blockade business was a terrible idea that would get us all killed?";
            timeForStuff.addOption("Not really, no.", blowUpStuff);

            blowUpStuff.text = "Ahh, well...so I think all of this attacking Budd and blowing up the SSC blockade businesss is a terrible idea that will get us all killed.";
            blowUpStuff.addOption("Why do you say that?", wellGressh);
            blowUpStuff.addOption("An excellent point to raise before I did literally all of those things", wellGressh);

            wellGressh.text = "So there are kind of a lot of big SSC ships here, and they aren't acting as diplomatic and friendly as we are accustomed to.";
            wellGressh.addOption("That's quite the statement!", dryWit);
            wellGressh.addOption("Aren't you accustomed to them being total dicks?", dryWit);

            dryWit.text = "Yeah, this seems like an all out siege warfare sort of deal they are offering now. Real departure from their traditional practices of meddling and regulating and taxing.";
            dryWit.addOption("They are attacking the cove?!?", dumbIdea);

            dumbIdea.text = "I mean, according to them it's more of a humanitarian effort. Gotta search for terrorists to disarm, that sort of thing. Would you like to talk" +
                            " to them yourself? I'm really not in the mood.";
            dumbIdea.addOption("This makes no sense to me.", notSurprised);
            dumbIdea.addOption("Or I could just blow them all up.", smileGiggle);

            smileGiggle.text = "Oh yeah. Of course...why didn't I think of that. I honestly don't even know what's going on anymore so if you think just" + 
                               " flying in to their fleet by yourself is the way to go, I say to hell with it, why not. We're all rooting for you buddy.";
            smileGiggle.addOption("Okay, I'll do that.", reward);

            notSurprised.text = "I think probably we shouldn't be so surprised. I mean, we were pretty well contained when there was a wall around us and we were fighting our friends to the death while slowly starving. Rude of you to mess all that up by the way.";
            notSurprised.addOption("The what, the starving part?", niceThing);

            niceThing.text = "Oh yeah, we had such a nice thing going right? Now suddenly SSC has decided intervention is necessary. They are going to liberate us from the tyranny of a stable leadership.";
            niceThing.addOption("Uhhh...aren't you the stable leadership?", beacon);
            niceThing.addOption("They said that?", misrepresent);

            beacon.text = "I always saw myself as a beacon of professionalism.";
            beacon.addOption("There seems to be a disconnect here.", misrepresent);

            misrepresent.text = "Sorry, I'm clearly misrepresenting the facts. Actually they are peace keeping forces sent to help stabilize the region out of the goodness of their hearts. We're a bunch of radical terrorists who have conducted an unprovoked attack against the innocent cut throat pirate gang, and for the safety of everyone in the system, we've been told to disarm our ships and turn over that \"...drunken bitch of a leader...\" or they are going to sanction our food shipments."; 
            misrepresent.addOption("Uhh...", whoYou);

            whoYou.text = "So anyhow, do you think a cryogenic prison cell can freeze a person that's two percent alcohol by volume?";
            whoYou.addOption("Are you thinking of turning yourself in?", otherPlans);

            otherPlans.text = "Unless you have other plans.";
            otherPlans.addOption("How about I add an item to my todo list: blow up all SSC ships and I'll see if I can work you into my schedule.", greatPlan);

            greatPlan.text = "Great! Yeah, nothing insane about that plan. No rush. I guess I'll just call them back up and ask if they'd like to sit around taking pot shots at our transports for a few more days while we sort things out. Always a pleasure doing business with you.";

            greatPlan.addOption("Right...", reward);




            return new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Anna"), heyThere);

        }
        /// <summary>
        /// Conversation with One, rooted at a. Both of c's choices reach e, whose single option
        /// leads to the empty node f.
        /// </summary>
        private DialogueSelectRev2 oneFollowUp()
        {
            DialogueTree a = new DialogueTree();
            DialogueTree b = new DialogueTree();
            DialogueTree c = new DialogueTree();
            DialogueTree d = new DialogueTree();
            DialogueTree e = new DialogueTree();
            DialogueTree f = new DialogueTree(0);



            a.text = "It seems this entire region of space is just an inconvenience to the Seven Stars Coalition. We might want to do some research into why they are trying" +
                     " to keep the region destabilized before we make them too much more angry";
            a.addOption("Overthrow the government you tell me, oh hey don't piss anyone off you tell me...will you make up your mind?", b);

            b.text = "I said no such thing.";
            b.addOption("You know what I mean. I was supposed to be here for loot, not a tiresome lesson in regional politics.", c);

            c.text = "Well, I can certainly adjust my perspectives to align with your goals. How about we raid an SSC data center and see if we can find some blueprints" +
                     " for a missile factory?";
            c.addOption("Don't think I don't know these are actually your goals...also that sounds nice.", e);
            c.addOption("A missile factory you say?", d);

            d.text = "Oh yeah, the ability to manufacture ordinance on the run should align niceley everyone's goals, and the SSC currently has the market cornered" +
                     " on mobile fabrication tech.";
            d.addOption("Sounds great. Got a waypoint for me?", e);

            e.text = "I'm adding it now.";
            e.addOption("...", f);

            return new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), a);
        }
        /// <summary>
        /// Closing conversation with Anna, rooted at a. The choices at i, l and m all lead to the
        /// empty node o, either directly or by way of n.
        /// </summary>
        private DialogueSelectRev2 finishDialogue()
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
            DialogueTree o = new DialogueTree(0);


            a.text = "I am seriously exhausted from seeing things that I simply can not believe. I'm going to reward you for destroying those" +
                     " ships, however I need you to answer a question first.";
            a.addOption("What's that?", b);

            b.text = "Who the hell are you? Why do you exist and what are your motivattions? More importantly...I seem to be rewarding you" +
                     " for doing things that I myself am aware are not possible. This seems like an indictment of my own sanity. Do you think" +
                     " I'm crazy? Are you somehow messing with my mind?";
            b.addOption("I don't think you're crazy.", c);


            c.text = "Do you have any evidence to back that up?";
            c.addOption("Ooh...uuh. Not really.", d);


            d.text = "Fair enough.";
            d.addOption("I still want the reward though.", e);


            e.text = "Oh right. I guess I can give you our last quantum core node.";
            e.addOption("A who what now?", f);


            f.text = "It is simply our most valuable posession. I'm afraid you are going to have to stop saving us from existential threats after" +
                     " this reward because I'm tapped out.";
            f.addOption("What's it do?", g);


            g.text = "It is a data brokerage device. Think of it like a box that contains data, that you can purchase for an insane amount of" +
                     " credits.";
            g.addOption("Okay, but what data does it have?", h);


            h.text = "Whatever you want it to have. That's why it's so valuable. Look, I don't fully understand the whole quantum hand waving" +
                     " science-magic behind it. I'll send you the brochure and if you really care you can read it yourself.";
            h.addOption("Can you give me the short version?", i);


            i.text = "Sure. Say you want blueprints for some fancy device you found attached to a ship. Open the box, and that's what's inside. Only" +
                     " works once though, so careful what you spend it on.";
            i.addOption("That...sounds neat. Thank you.", o);
            i.addOption("Well I certainly look forward to reading the explanation for that.", l);

            l.text = "Yeah, the guys who sold it to me made up all sorts of crazy stories about how they got it. I didn't believe them at first, but then a" +
                     " quick internet search revealed that it's actually kinda common in more developed parts of the galaxy.";
            l.addOption("Good enough for me.", o);
            l.addOption("What was their story?", m);

            m.text = "Something about a ghost ship? Look, they probably stole it, I don't have any reason to believe they were telling the truth. Your guess" +
                     " is as good as mine.";
            m.addOption("Yeah that sounds crazy.", o);
            m.addOption("Neat, I'mma go look for ghost ships!", n);

            n.text = "You have fun with that.";
            n.addOption("...", o);

            return new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Anna"), a);
        }
    }
}
