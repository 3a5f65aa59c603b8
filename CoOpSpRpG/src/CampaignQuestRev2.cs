/*
 * Runs two campaign quest steps, each driven by a per-frame test(elapsed) call that returns true
 * on frames where something changed. KillStationPirates listens for pirate station deaths and
 * builds its tooltip only once stage is above zero. It takes its starting count from the pirate
 * faction's lostStations, then on each reported change it refreshes the progress text and moves
 * the game phase forward until the quest completes. MickyAmbushQuest points the player at an
 * ambush location copied from the pirate faction and arms itself once the player has been in the
 * ship with the stored station id. It then opens a paused dialogue and spawns three rings of
 * enemies, and when that dialogue closes it replaces itself with KillBuddQuest. Both classes save
 * their fields in writeData and read them back, in the same order, in a BinaryReader constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Color;


namespace CoOpSpRpG
{
    /// <summary>
    /// Counts destroyed pirate habitat stations. The death event reports an absolute total rather
    /// than an increment, so a repeated event with the same total does not add to the count.
    /// </summary>
    public class KillStationPirates : TriggerEvent
    {
        /// <summary>
        /// Last reported total of destroyed stations; saved and restored along with stage.
        /// </summary>
        private int progress;
        /// <summary>
        /// Set by the death event, or when the tooltip is built with the goal already reached, and
        /// cleared by the next test call, so display and phase updates run inside test rather than
        /// inside the event handler.
        /// </summary>
        private bool updateProgress;
        /// <summary>
        /// Handle to the progress stat inside the tooltip, kept so updateStat can rewrite its text;
        /// null until the tooltip is built.
        /// </summary>
        private TipStatLarge progressDisplay;
        /// <summary>
        /// Denominator of the shown progress text, e.g. "3/9".
        /// </summary>
        private const int goal = 9;
        /// <summary>
        /// Subscribes to the station-death event on creation; clearEventSubscriptions has to run
        /// when the quest is discarded, or the event keeps calling assetDeath on this instance.
        /// </summary>
        public KillStationPirates()
        {
            name = "bust_pirates_3";
            EVENTS.pirateStationDeath += new PirateStationDeath(assetDeath);
            stage = 0;
        }

        /// <summary>
        /// Load path: reads stage, then progress, in the order writeData writes them. The tooltip
        /// is not saved and is rebuilt by test.
        /// </summary>
        public KillStationPirates(BinaryReader r)
        {
            name = "bust_pirates_3";
            EVENTS.pirateStationDeath += new PirateStationDeath(assetDeath);
            stage = r.ReadUInt32();
            progress = r.ReadInt32();
        }

        /// <summary>
        /// Writes a uint stage and an int progress; any change here must be mirrored in the reader
        /// constructor.
        /// </summary>
        public override void writeData(BinaryWriter w)
        {
            w.Write(stage);
            w.Write(progress);
        }

        /// <summary>
        /// The id is ignored and only the running total is kept; the flag leaves the display and
        /// phase work for the next test call.
        /// </summary>
        private void assetDeath(ulong id, int howmany)
        {
            progress = howmany;
            updateProgress = true;
        }

        /// <summary>
        /// A new delegate over the same method and target compares equal to the one added in the
        /// constructors, so this removes that handler.
        /// </summary>
        public override void clearEventSubscriptions()
        {
            EVENTS.pirateStationDeath -= new PirateStationDeath(assetDeath);
        }

        /// <summary>
        /// Returns true on the frame the tooltip is built and on the frame the quest completes,
        /// otherwise false; while stage is 0 only the update branch can run.
        /// </summary>
        public override bool test(float elapsed)
        {
            // Also covers a freshly loaded quest, because the tooltip is never saved.
            if (tip == null && stage > 0)
            {
                // If several pirate factions exist, the last one in the list is used.
                PirateFactionRev2 check = null;
                foreach (FactionControllerRev2 f in PLAYER.currentWorld.factions)
                {
                    if (f.GetType() == typeof(PirateFactionRev2))
                    {
                        check = f as PirateFactionRev2;
                    }
                }

                tip = new ToolTip();
                tip.tip = "Assault the pirate base";
                tip.setDescription("The Cut Throat pirate clan has a base to the south of pirate's cove. Destroy their habitat stations to unlock new items at the pirates' cove shop.");
                // Takes the count from the faction rather than the saved value, so events missed
                // while unloaded still show. This requires a PirateFactionRev2 among the current
                // world's factions.
                progress = check.lostStations;
                progressDisplay = tip.addStat("Progress", progress.ToString() + "/" + goal.ToString(), true) as TipStatLarge;

                // Only a count already at or past the goal forces an update pass now; lower counts
                // wait for the next death event.
                if (progress >= goal)
                {
                    updateProgress = true;
                }

                return true;
            }

            if (updateProgress)
            {
                updateProgress = false;

                if (progressDisplay != null)
                {
                    progressDisplay.updateStat(progress.ToString() + "/" + goal.ToString());
                }

                // Each phase step needs an exact count paired with the current phase: 2 in phase 3
                // gives 4, 4 in phase 4 gives 5, and 6 in phase 5 gives 6. A count that jumps over
                // a threshold in one event does not trigger that step.
                if (progress == 2 && PLAYER.currentGame.phase == 3)
                {
                    PLAYER.currentGame.setPhase(4);
                }
                if (progress == 4 && PLAYER.currentGame.phase == 4)
                {
                    PLAYER.currentGame.setPhase(5);
                }
                if (progress == 6 && PLAYER.currentGame.phase == 5)
                {
                    PLAYER.currentGame.setPhase(6);
                }
                // Completion uses a threshold instead. At 8 or more with phase at most 6, the
                // phase becomes 7 and the quest is passed to completeQuest. For example, a save
                // loaded at 9 completes on the second test call: the first builds the tooltip and
                // sets the flag.
                if (progress >= 8 && PLAYER.currentGame.phase <= 6)
                {
                    PLAYER.currentGame.setPhase(7);
                    PLAYER.currentGame.completeQuest(this);
                    return true;
                }

            }

            return false;
        }
    }

    /// <summary>
    /// Goes through three states: tooltip not yet built; waiting for the player to be in the
    /// station ship (triggerSwitch false); then waiting for the player to be in another ship near
    /// the ambush spot. After that the dialogue field drives teardown.
    /// </summary>
    public class MickyAmbushQuest : TriggerEvent
    {
        /// <summary>
        /// Non-null once the ambush has started; its removeMe flag tells test that the conversation
        /// is over.
        /// </summary>
        private DialogueSelectRev2 dialogue;
        /// <summary>
        /// Ambush position within the grid system stored in grid. This field and the two below are
        /// value copies of the faction's data, so later changes on the faction do not move this
        /// quest's target.
        /// </summary>
        private Vector2 spot;
        private Point grid;
        /// <summary>
        /// Id of the ship the player must be in before the ambush can start.
        /// </summary>
        private ulong stationID;
        /// <summary>
        /// Set once the player has been in the station ship. It is not saved, so a reloaded quest
        /// waits for the player to be in that ship again.
        /// </summary>
        private bool triggerSwitch;

        /// <summary>
        /// Needs a current world. If no pirate faction is present the fields keep their defaults;
        /// if several are present the last one wins.
        /// </summary>
        public MickyAmbushQuest()
        {
            name = "pirate_ambush";
           
            //Copy data from the pirate faction
            foreach (FactionControllerRev2 f in PLAYER.currentWorld.factions )
            {
                if(f.GetType() == typeof(PirateFactionRev2))
                {
                    PirateFactionRev2 check = f as PirateFactionRev2;
                    grid = check.ambushSystem;
                    spot = check.ambushSpot;
                    stationID = check.ambushStation;

                }
            }

        }

        /// <summary>
        /// Reads grid, spot and stationID in the order writeData writes them.
        /// </summary>
        public MickyAmbushQuest(BinaryReader r)
        {
            name = "pirate_ambush";
            grid = new Point(r.ReadInt32(), r.ReadInt32());
            spot = new Vector2(r.ReadSingle(), r.ReadSingle());
            stationID = r.ReadUInt64();
            

        }

        public override void writeData(BinaryWriter w)
        {
            w.Write(grid.X);
            w.Write(grid.Y);
            w.Write(spot.X);
            w.Write(spot.Y);
            w.Write(stationID);
        }

        /// <summary>
        /// The green arrow is keyed by the quest name, and the same key removes it when the
        /// dialogue ends.
        /// </summary>
        private void setTip()
        {
            tip = new ToolTip();
            tip.tip = "Secret meeting";
            tip.setDescription("Rendezvous with the pirate captain who supposedly has an army and wants to join forces with you against the SSC");
            PLAYER.addGreenArrow(name, grid, spot, this);
        }

        /// <summary>
        /// Returns true on the frame the tooltip is built and on the frame the dialogue closes,
        /// otherwise false.
        /// </summary>
        public override bool test(float elapsed)
        {
            if (tip == null)
            {
                setTip();
                return true;
            }

            if (dialogue != null)
            {
                // The follow-up quest is added before this one is removed. The session, paused
                // when the dialogue opened, is unpaused here.
                if (dialogue.removeMe)
                {
                    PLAYER.currentGame.activeQuests.Add(new KillBuddQuest());
                    PLAYER.currentGame.activeQuests.Remove(this);
                    PLAYER.removeGreenArrow(name);
                    PLAYER.currentSession.unpause();
                    return true;
                }
            }
            else
            {
                if (triggerSwitch)
                {

                    // Starts only when the player is at a console in a ship other than the
                    // station, in the ambush grid, and closer than 1000 units to the spot; 900
                    // units qualifies, exactly 1000 does not.
                    if (PLAYER.currentShip != null && PLAYER.currentShip.id != stationID && PLAYER.currentShip.grid == grid && PLAYER.currentConsole != null && Vector2.Distance(spot, PLAYER.currentShip.position) < 1000)
                    {
                        doSurpriseDialogue();

                        // Hides the agent looked up by that name.
                        PLAYER.currentGame.agentTracker.hideAgent(PLAYER.currentGame.agentTracker.getAgent("Mick"));

                        PirateFactionRev2 check = null;
                        foreach (FactionControllerRev2 f in PLAYER.currentWorld.factions)
                        {
                            if (f.GetType() == typeof(PirateFactionRev2))
                            {
                                check = f as PirateFactionRev2;
                                // The interdictor entry packs the ambush spot as X and Y with a Z
                                // of 6000.
                                PLAYER.currentSession.interdictors.Add(new Vector3(check.ambushSpot, 6000));

                                // Three rings of spawns around the player's current ship: 3 of
                                // type 53 at 2000 units, 4 of type 36 at 2500, and 5 of type 87 at
                                // 5000. The last argument is 1.3 times the ring radius, e.g. 2600
                                // for the inner ring.
                                for (int i = 0; i < 3; i++)
                                {
                                    float dist = 2000;
                                    // This local spot hides the field of the same name; it holds
                                    // the spawn point, not the ambush spot.
                                    Vector2 spot = PLAYER.currentShip.position + RANDOM.getCirclePoint2(dist);
                                    check.spawnBadguy(53, grid, spot, dist * 1.3f);
                                }

                                for (int i = 0; i < 4; i++)
                                {
                                    float dist = 2500;
                                    Vector2 spot = PLAYER.currentShip.position + RANDOM.getCirclePoint2(dist);
                                    check.spawnBadguy(36, grid, spot, dist * 1.3f);
                                }

                                for (int i = 0; i < 5; i++)
                                {
                                    float dist = 5000;
                                    Vector2 spot = PLAYER.currentShip.position + RANDOM.getCirclePoint2(dist);
                                    check.spawnBadguy(87, grid, spot, dist * 1.3f);
                                }



                            }
                        }
                    }
                }
                else
                {
                    // Arms the trigger only while the player is in the ship with the stored
                    // station id; the ambush then waits for the player to be in a different ship.
                    if (PLAYER.currentShip != null && PLAYER.currentShip.id == stationID)
                    {
                        triggerSwitch = true;
                    }
                }
            }
            

                return false;
        }

     

        /// <summary>
        /// Pauses the session and builds a branching conversation. Each node's text is the other
        /// side's line and each option links to the next node. Every branch ends at phase2e1, which
        /// receives no text or options here.
        /// </summary>
        private void doSurpriseDialogue()
        {
            PLAYER.currentSession.pause();

            // All nodes are created first so that options can point to nodes whose text is set
            // further down.
            DialogueTree phase1a = new DialogueTree();
            DialogueTree phase1a1 = new DialogueTree();
            DialogueTree phase1a2 = new DialogueTree();
            DialogueTree phase1a3 = new DialogueTree();
            DialogueTree phase1b = new DialogueTree();
            DialogueTree phase1c = new DialogueTree();
            DialogueTree phase1d = new DialogueTree();
            DialogueTree phase1d1 = new DialogueTree();
            DialogueTree phase1d2 = new DialogueTree();
            DialogueTree phase1d20 = new DialogueTree();
            DialogueTree phase1d5 = new DialogueTree();
            DialogueTree phase1d6 = new DialogueTree();
            DialogueTree phase1d7 = new DialogueTree();
            DialogueTree phase2d = new DialogueTree();
            DialogueTree phase2d1 = new DialogueTree();
            DialogueTree phase2e = new DialogueTree();
            DialogueTree phase1d4 = new DialogueTree();
            DialogueTree phase1e30 = new DialogueTree();
            DialogueTree phase1e31 = new DialogueTree();
            DialogueTree phase1e32 = new DialogueTree();
            DialogueTree phase1e33 = new DialogueTree();
            DialogueTree phase1e34 = new DialogueTree();
            DialogueTree phase1e35 = new DialogueTree();
            DialogueTree phase1e36 = new DialogueTree();
            DialogueTree phase1e37 = new DialogueTree();
            DialogueTree phase1d3 = new DialogueTree();
            DialogueTree phase1e41 = new DialogueTree();
            DialogueTree phase2a10 = new DialogueTree();
            DialogueTree phase2a11 = new DialogueTree();
            DialogueTree phase2a12 = new DialogueTree();
            DialogueTree phase1e2 = new DialogueTree();
            DialogueTree phase1e211 = new DialogueTree();
            DialogueTree phase1e212 = new DialogueTree();
            DialogueTree phase1e213 = new DialogueTree();
            DialogueTree phase2e1 = new DialogueTree();
            phase1a.text = "Well look here. The little rat wasn't lying.";
            phase1a.addOption("Oh hi, are you the one I'm here to talk to?", phase1a1);

            phase1a1.text = "Man, when Mick here told me how much of a sucker you were I did not believe him. I'm still not sure I believe him.";
            phase1a1.addOption("Did he explain that I'm here to help?", phase1a2);
            phase1a1.addOption("Excuse me?", phase1a2);
            phase1a1.addOption("Certainly you aren't talking about me...", phase1a2);

            phase1a2.text = "So tell me, are you going to cry when we beat you up and take your space ship from you?";
            phase1a2.addOption("Actually I'm here to offer an alliance", phase1a3);
            phase1a2.addOption("Oh I don't think you want to try that", phase1c);
            phase1a2.addOption("I suppose I underestimated the degeneracy of the locals", phase1b);

            phase1a3.text = "Aww poor baby. Life just doesn't work out sometimes. If you want, you can share your feelings with Tedd while we dismantle your ship. Tedd's also a crybaby, aren't you Tedd? I know you're listening.";
            phase1a3.addOption("Maybe I'll kill every one of you and leave Tedd to tell the story.", phase1d);
            phase1a3.addOption("Look, I'll make a deal with you.", phase1d4);
            phase1a3.addOption("I suppose you aren't aware of how I operate", phase1d3);

            phase1b.text = "Who you calling a degenerate? Well maybe Tedd is a degenerate, but compared to the likes of you I think I'm quite possibly the pinnacle of high society. I'm gonna degenerate your face!";
            phase1b.addOption("Maybe I'll kill every one of you and leave Tedd to tell the story.", phase1d);
            phase1b.addOption("Look, I'll make a deal with you.", phase1d4);
            phase1b.addOption("I'm suppose you aren't aware of how I operate", phase1d3);
            phase1b.addOption("Hey, don't be mean to Tedd!", phase1e2);

            phase1c.text = "Hey look, we've got a fighter here. Word of advice? Set your ship on auto pilot and maybe you'll manage to kill Tedd before we blow you up. Tedd sucks at flying, haha, you hear that Tedd? I know you're listening.";
            phase1c.addOption("Maybe I'll kill every one of you and leave Tedd to tell the story.", phase1d);
            phase1c.addOption("Look, I'll make a deal with you.", phase1d4);
            phase1c.addOption("I'm suppose you aren't aware of how I operate", phase1d3);
            phase1c.addOption("Hey, don't be mean to Tedd!", phase1e2);

            phase1d.text = "Oh I'm sorry. Is your army invisible? Am I the one who walked into the worlds most obvious ambush here? Because it kinda seems like you're full of it.";
            phase1d.addOption("It's clear that you understand fear, so please look into my eyes. I will make you regret this.", phase1d1);

            phase1d1.text = "And how am I gonna regret a bunch of free stuff?";
            phase1d1.addOption("You think you can kill me. Sure, you have me outnumbered here. However...", phase1d2);

            phase1d2.text = "However?";
            phase1d2.addOption("death can't stop me. You'll think you've won, but then I'll be back.", phase1d20);

            phase1d20.text = "Uhh...";
            phase1d20.addOption("It won't make sense at first, how do I keep showing up after you've killed me?...", phase1d5);

            phase1d5.text = "...";
            phase1d5.addOption("...but then it will happen again and again...", phase1d6);

            phase1d6.text = "....";
            phase1d6.addOption("Every time you blow me up, I'll come back. Sometimes in a slightly better ship.", phase1d7);

            phase1d7.text = ".....";
            phase1d7.addOption("Over time you will lose ground, your forces will grow weary. You may even try to bargain...", phase2d);

            phase2d.text = "......";
            phase2d.addOption("but it doesn't matter because I've already made up my mind...", phase2d1);

            phase2d1.text = "Did you decide to cry and wet your pants?";
            phase2d1.addOption("...", phase2e);

            phase2e.text = "AHAHAHA lets do this crybaby.";
            phase2e.addOption("Dear diary. Today I started a new quest...", phase2e1);

            phase1d4.text = "We already own your ship and your life. You got something more valuable you want to offer me as well?";
            phase1d4.addOption("How about you go away now, and I won't find out where you live and kill everyone who lives there.", phase1e30);

            phase1e30.text = "Ahh, not being killed by you, sorry mate, I've already got one of those. It's called you're gonna be fertilizer.";
            phase1e30.addOption("Oh you might kill me, but then i'll be back. It won't make sense at first...", phase1e31);

            phase1e31.text = "...";
            phase1e31.addOption("...but then it will happen again and again...", phase1e32);

            phase1e32.text = "....";
            phase1e32.addOption("Every time you blow me up, I'll come back. Sometimes in a slightly better ship.", phase1e33);

            phase1e33.text = ".....";
            phase1e33.addOption("Over time you will lose ground, your forces will grow weary. You may even try to bargain...", phase1e34);

            phase1e34.text = "......";
            phase1e34.addOption("but the time to bargain will have passed. Right now. This is your last chance...", phase1e35);

            phase1e35.text = ".......";
            phase1e35.addOption("So I beg you, please don't throw away this opportunity I am offering.", phase1e36);

            phase1e36.text = "........";
            phase1e36.addOption("...", phase1e37);

            phase1e37.text = "BooOOOooOooorring! You talk too much, it's Time for killing and looting.";
            phase1e37.addOption("Well then I can't be held accountable.", phase2e1);

            phase1d3.text = "Oh, okay smarty pants. Please feel free to explain how much of a badass you are while my goons board your ship.";
            phase1d3.addOption("Oh but a demonstration will be so much more fun!", phase1e41);

            phase1e41.text = "No argument here nerd.";
            phase1e41.addOption("I'll have a quest, there will be lots of explosions, I may even get a reward at the end.", phase2a10);

            phase2a10.text = "...";
            phase2a10.addOption("Oh I do love the challenging missions. I'm going to kill you all!", phase2a11);

            phase2a11.text = "Hah! I love it. What a clown. You'll kill Tedd at most before you die. You suck Tedd, haha! Okay guys, lets earn our dinner.";
            phase2a11.addOption("Dying makes me angry, but it also makes victory more satisfying!", phase2a12);

            phase2a12.text = "Dying makes...yeah ok. Guys, can you cut the feed? I can't watch another one having a mental breakdown.";
            phase2a12.addOption("Come at me already!", phase2e1);

            phase1e2.text = "Oh boo hoo, maybe you and Tedd can be best buddies on the way home. He gets a promotion if he can capture you alive before I blow you up. Course he never will.";
            phase1e2.addOption("What are you, some kind of bully?", phase1e211);

            phase1e211.text = "Are you kidding? Tedd loves the attention. He screws up all the time because he wants me to break his toys. You don't know Tedd and you better shut up.";
            phase1e211.addOption("I'm having flashbacks of grade school and I was born as an adult.", phase1e212);

            phase1e212.text = "You must have been exploded a lot in grade school then. How'd you get to be all the way out here while being such a sucker?";
            phase1e212.addOption("Simple, when people ambush me I respawn and come back to kill them", phase1e213);

            phase1e213.text = "Neat, well I can't wait to see whatever that means. I call dibs on whatever implants you are wearing.";
            phase1e213.addOption("I...", phase2e1);



            // Handing the dialogue to the screen manager displays it; the same object stays in the
            // field so test can poll removeMe.
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Budd"), phase1a);
            SCREEN_MANAGER.dialogue = this.dialogue;
        }

    }
}
