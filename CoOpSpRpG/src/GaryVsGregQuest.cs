/*
 * Runs a staged quest: the player destroys pirate stations until the pirate boss ship is located,
 * then kills the crew member named Greg aboard it. The constructors subscribe three global event
 * handlers. A crew death moves the stage to 3. Station losses update a kill counter and, at nine,
 * record the boss ship id. Ship tracking marks that ship with a green arrow. The polled test()
 * does the rest by stage: 1 plays the intro, 2 builds the tooltip, 3 and 4 play follow-up talks,
 * and 5 grants a hull and completes the quest. Only the stage and boss id are saved.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class GaryVsGregQuest : TriggerEvent
    {
        /// <summary>
        /// Holds the dialogue this quest last opened. test() polls its removeMe flag to learn that
        /// a talk has ended and, at stage 5, reads its opcode to choose the reward.
        /// </summary>
        DialogueSelectRev2 dialogue;
        /// <summary>
        /// Id of the pirate boss ship, zero until nine stations have fallen. Zero is the "unknown"
        /// state that every arrow and tooltip check tests for, and the value is saved so a reload
        /// keeps the target.
        /// </summary>
        ulong buddID = 0;

        /// <summary>
        /// Counter line of the tooltip, kept so station-loss events can rewrite its text in place.
        /// It is null until a tooltip has been built, which assetDeath checks before writing.
        /// </summary>
        TipStatLarge stationKills = null;

        /// <summary>
        /// New quest: only sets the name and subscribes the handlers; the stage comes from the base
        /// class.
        /// </summary>
        public GaryVsGregQuest() : base()
        {
            name = "gary_v_greg";
            EVENTS.crewDied += new CrewDied(crewDied);
            EVENTS.pirateStationDeath += new PirateStationDeath(assetDeath);
            EVENTS.trackShip += new TrackShip(track);
        }

        /// <summary>
        /// Loading constructor: reads fields in the same order writeData wrote them, the stage as a
        /// 32-bit unsigned value and then the 64-bit boss id. writeData stores no tooltip, so the
        /// tooltip is rebuilt here.
        /// </summary>
        public GaryVsGregQuest(BinaryReader r) : base()
        {
            name = "gary_v_greg";
            EVENTS.crewDied += new CrewDied(crewDied);
            EVENTS.pirateStationDeath += new PirateStationDeath(assetDeath);
            EVENTS.trackShip += new TrackShip(track);
            stage = r.ReadUInt32();
            buddID = r.ReadUInt64();
            setTooltip();
        }

        /// <summary>
        /// Writes the stage, then the boss id. Any field added here must be read at the matching
        /// point in the loading constructor.
        /// </summary>
        public override void writeData(BinaryWriter w)
        {
            w.Write(stage);
            w.Write(buddID);
        }

        /// <summary>
        /// Removing with freshly built delegates works because C# delegate equality compares target
        /// and method, so each line detaches the handler the constructor attached. Without this,
        /// the global events would keep calling into this instance.
        /// </summary>
        public override void clearEventSubscriptions()
        {
            EVENTS.crewDied -= new CrewDied(crewDied);
            EVENTS.pirateStationDeath -= new PirateStationDeath(assetDeath);
            EVENTS.trackShip -= new TrackShip(track);
        }

        /// <summary>
        /// Matches on the name string alone, so the death of any crew member named exactly Greg
        /// sets the stage to 3, whatever stage the quest is in. test() then plays the short talk
        /// once no other dialogue is open.
        /// </summary>
        public void crewDied(Crew c)
        {
            if (c.name == "Greg")
            {
                stage = 3;
            }
        }

        /// <summary>
        /// The counter shows howManyDied directly, so the value is used as a running total of lost
        /// stations: a value of 4 displays "4 / 9".
        /// </summary>
        private void assetDeath(UInt64 id, int howManyDied)
        {
            if (stationKills != null)
            {
                stationKills.value = howManyDied.ToString() + " / 9";
            }
            // From the ninth loss on, every later event repeats the boss lookup and writes the
            // same kill prompt again.
            if (howManyDied >= 9)
            {
                findBudd();
                if (stationKills != null)
                {
                    stationKills.name = "Kill him real good!";
                    stationKills.value = "";
                }
            }
                
        }

        /// <summary>
        /// Rebuilds the tooltip after loading by reading the pirate faction's lostStations. Below
        /// nine it shows "k / 9"; otherwise it shows the "Destroy a station" line with no value.
        /// </summary>
        private void setTooltip()
        {
            tip = new ToolTip();
            tip.tip = "Kill Greg";
            tip.setDescription("That guy Greg is a real jerk. He's going to be on Budd's ship since he's still building the thing. Find a way to piss off Budd enough that he comes out to play and then blow that sucker up real good. If you do Greg will make sure you get a copy of the blueprint.");
            PirateFactionRev2 budd = null;
            // Exact type match, so subclasses of PirateFactionRev2 are skipped; if several
            // factions match, the last one wins.
            foreach (FactionControllerRev2 fac in PLAYER.currentWorld.factions)
            {
                if (fac.GetType() == typeof(PirateFactionRev2))
                {
                    budd = fac as PirateFactionRev2;
                }
            }
            int kills = budd.lostStations;
            // For example, 3 losses shows "3 / 9", while 12 losses gives the line with an empty
            // value.
            if (kills < 9)
            {
                stationKills = tip.addStat("Destroy stations", kills.ToString() + " / 9", true) as TipStatLarge;
            }
            else
            {
                stationKills = tip.addStat("Destroy a station", "", true) as TipStatLarge;
            }
            // If a boss id was saved, the counter line is overwritten with the kill prompt,
            // matching the text assetDeath set before the save.
            if (buddID != 0)
            {
                stationKills.name = "Kill him real good!";
                stationKills.value = "";
            }
        }

        /// <summary>
        /// Copies the boss ship id from the pirate faction, matching the exact type and keeping the
        /// last match as setTooltip does. If no pirate faction exists, buddID keeps its old value.
        /// </summary>
        private void findBudd()
        {
            foreach (FactionControllerRev2 fac in PLAYER.currentWorld.factions)
            {
                if (fac.GetType() == typeof(PirateFactionRev2))
                {
                    PirateFactionRev2 budd = fac as PirateFactionRev2;
                    buddID = budd.pirateBossId;
                }
            }
        }

        /// <summary>
        /// Handler for the trackShip event. It adds a green arrow at the puppet's grid and position
        /// only when the puppet is the boss ship.
        /// </summary>
        private void track(Puppet w)
        {
            // The zero check stops an unknown target from matching a puppet whose id is zero.
            if (buddID != 0 && buddID == w.id)
            {
                PLAYER.addGreenArrow(name, w.grid, w.position, this);
            }
        }

        /// <summary>
        /// Polled with the elapsed time. Returns true on the tick the stage 2 tooltip branch runs
        /// or the quest completes; every other path returns false.
        /// </summary>
        public override bool test(float elapsed)
        {
            // While the boss ship is in the current session, its arrow is refreshed on every tick
            // from the ship's live position, separately from the event-driven arrow in track.
            if (buddID != 0 && PLAYER.currentSession.allShips.ContainsKey(buddID))
            {
                PLAYER.addGreenArrow(name, PLAYER.currentSession.grid, PLAYER.currentSession.allShips[buddID].position, this);
            }

            // This branch runs only while no tooltip exists, so at stage 2 the tooltip is built
            // once. If no pirate faction is found, the method still returns true and tries again
            // on the next tick.
            if (tip == null)
            {
                if (stage == 2)
                {
                    PirateFactionRev2 budd = null;
                    foreach (FactionControllerRev2 fac in PLAYER.currentWorld.factions)
                    {
                        if (fac.GetType() == typeof(PirateFactionRev2))
                        {
                            budd = fac as PirateFactionRev2;
                        }
                    }
                    if (budd != null)
                    {
                        tip = new ToolTip();
                        tip.tip = "Kill Greg";
                        tip.setDescription("That guy Greg is a real jerk. He's going to be on Budd's ship since he's still building the thing. Find a way to piss off Budd enough that he comes out to play and then blow that sucker up real good. If you do Greg will make sure you get a copy of the blueprint.");
                        int kills = budd.lostStations;
                        if (kills < 9)
                        {
                            stationKills = tip.addStat("Destroy stations",  kills.ToString() + " / 9", true) as TipStatLarge;
                        }
                        else
                        {
                            stationKills = tip.addStat("Destroy a station", "", true) as TipStatLarge;
                        }
                        // Until the boss is found, the arrow points at the pirate faction's
                        // ctpHome in ctpSystem.
                        PLAYER.addGreenArrow(name, budd.ctpSystem, budd.ctpHome, this);
                    }
                    return true;
                }
            }
            // dialogue stays set after the intro, so the first branch is limited to stages 4 and 5
            // and the stage 1 and 3 branches below stay reachable.
            if (dialogue != null && dialogue.removeMe == true && stage >= 4)
            {
                // Stage 4 also waits until SCREEN_MANAGER.dialogue is empty, then opens the
                // closing talk. doFinishConvo replaces dialogue, so the stage 5 check waits on the
                // new talk.
                if (stage == 4 && SCREEN_MANAGER.dialogue == null)
                {
                    stage = 5;
                    doFinishConvo();
                }
                else if (stage == 5)
                {
                    // Unpauses here because itDropped paused the session before stage 4.
                    PLAYER.currentSession.unpause();
                    //MARK: quest reward
                    if (dialogue.opcode == 1)
                    {
                        CHARACTER_DATA.unlockHull(96);
                    }
                    else
                    {
                        CHARACTER_DATA.unlockHull(95);
                    }
                    PLAYER.currentGame.completeQuest(this);
                    // Clearing the reference makes the first branch false on any later tick, so
                    // the reward is not granted twice.
                    dialogue = null;
                    return true;
                }
            }
            else if (stage == 1 && SCREEN_MANAGER.dialogue == null)
            {
                stage = 2;
                doIntroConvo();
            }
            else if (stage == 3 && SCREEN_MANAGER.dialogue == null)
            {
                stage = 4;
                itDropped();
            }
            return false;
        }

        /// <summary>
        /// Builds the intro talk with Gary. Every node is created before any text is set, so
        /// options can link to nodes that are filled in later; the same R names are wired
        /// differently in each branch.
        /// </summary>
        private void doIntroConvo()
        {
            DialogueTree greeting = new DialogueTree();
            DialogueTree R1 = new DialogueTree();
            DialogueTree R2 = new DialogueTree();
            DialogueTree R3 = new DialogueTree();
            DialogueTree R4 = new DialogueTree();
            DialogueTree R5 = new DialogueTree();
            DialogueTree R6 = new DialogueTree();
            DialogueTree R7 = new DialogueTree();
            DialogueTree R8 = new DialogueTree();
            DialogueTree R9 = new DialogueTree();
            DialogueTree R10 = new DialogueTree();
            DialogueTree R11 = new DialogueTree();
            DialogueTree R12 = new DialogueTree();
            DialogueTree R13 = new DialogueTree();
            DialogueTree R14 = new DialogueTree();
            DialogueTree R16 = new DialogueTree();
            DialogueTree R17 = new DialogueTree();
            DialogueTree R18 = new DialogueTree();
            DialogueTree R19 = new DialogueTree();
            DialogueTree R20 = new DialogueTree();
            DialogueTree R21 = new DialogueTree();
            DialogueTree R22 = new DialogueTree();
            DialogueTree R23 = new DialogueTree();
            DialogueTree exitHallo = new DialogueTree();

            greeting.text = "OooOoh hey there! My name is Gary!";
            greeting.addOption("Uuh, hi?", R1);
            R1.text = "I can't help but notice you are trying to buy some things from my shops.";
            R1.addOption("Is...is that ok?", R2);
            R1.addOption("I check every shop", R2);
            R2.text = "Ooh yeah, that's great! I love when people buy things from my shops. I'm trying to collect all the credits in the universe!";
            R2.addOption("So what can I buy from you?", R3);
            R3.text = "Well you're in luck because I am what you might call an inventor. A producer of exotic technology. I sell only the finest ship designs you will find in this here star system.";
            R3.addOption("Such as?", R4);
            R4.text = "Well...for example, have you ever seen a light industrial barge before?";
            R4.addOption("Uhh...", R5);
            R5.text = "If you have, I can 100% guarantee you've never seen my personal improvement on the design: The light industrial, relation-ship mod.";
            R5.addOption("Relation-ship?", R6);
            R6.text = "Indeed, only the finest pink heart pattern both inside and out, all shag interior carpeting, heated toilet seats with loving sentient AI. The full works.";
            R6.addOption("I've never seen a pink ship out here...", R7);
            R7.text = "Well dang it...it's the damn light. Nothing looks pink in the crazy mood lighting we've got going on around here. I can't account for that.";
            R7.addOption("So you painted it red", R8);
            R8.text = "Painted...These ships are works of art. A pure upgrade of their more sterile stock counterparts. I can guarantee a life changing experience.";
            R8.addOption("I care mostly about combat effectiveness..", R9);
            R9.text = "Anna has mandated more guns to every ship I improve, but you're missing the core principle if you ask me. Anyone can add guns to a transport. What I do is art!";
            R9.addOption("Right, so what do you sell besides...art?", R10);
            // In game phase 3 Gary refuses at first, and the paths through R11 and through R12–R13
            // both converge on R16. In other phases R13 leads straight to R18. From R18 on, both
            // scripts are identical.
            if (PLAYER.currentGame.phase == 3)
            {
                R10.text = "Nothing to the likes of you!";
                R10.addOption("What?", R11);
                R11.text = "Well besides criticising my beautiful designs without my permission you might could be a back-stabbing weirdo what would use my stuff to blow me up!";
                R11.addOption("So what do I do to earn your trust?", R16);
                R11.addOption("Yeah, but I have lots of credits.", R12);
                R12.text = "OoooOoh well in that case...no way! Anna says if I sell one more weapon of mass destruction to badguys she'll break my favorite kitten stenciles.";
                R12.addOption("Stenciles?", R13);
                R13.text = "You think I paint these ships by hand? Work smart, not hard, that's what I say. Pretty sure I'm the only one to have said it.";
                R13.addOption("But I'm not your enemy.", R16);
                R16.text = "Wanna earn my trust do you? Hmm....Oh i've got it!";
                R16.addOption("I'll do nearly anything...maybe almost anything", R17);
                R17.text = "You can blow up that Jerk Greg for me! Shoot him real dead. Like 100% dead. That'd earn my trust.";
                R17.addOption("Actually, that's like the one thing I will do...", R18);
                R18.text = "You'll do it? Great! We have a deal. Ok go away now.";
                R18.addOption("Wait! Who's Greg??", R19);
                R19.text = "Oh right! He's the jerk who designs the ugliest ships in this sector. Real eye sore. I can't stand them.";
                R19.addOption("What's so bad about them?", R20);
                R20.text = "He paints them red, of all colors...and with stupid skulls and other spooky junk. Total waste of oxygen.";
                R20.addOption("And if I blow this guy up you will sell technology to me?", R21);
                R21.text = "What? I never said that. Nope, can't do it.";
                R21.addOption("So...why do I care?", R22);
                R22.text = "Oh right, uuh...here's what I'll do. You shoot Greg, and I'll help you re-decorate that aweful ship he's been working on forever.";
                R22.addOption("A ship?", R23);
                R23.text = "Yup, a big stupid red one. Lots of missiles and stuff. His commander has been flying it around causing all sorts of havok lately. You kill Greg and I promise you will find the design for it.";
                R23.addOption("So i can just go take it", R14);
                R14.text = "Sure, but it'll be ugly as sin. Bring it back to me and I'll hook you up real nice.";
                R14.addOption("Right...goodbye now.", exitHallo);
            }
            else
            {
                R10.text = "You can see what I sell. Are you blind? Is something blocking your view?";
                R10.addOption("You are..", R11);
                R11.text = "Well I tell you what. You want something real special?";
                R11.addOption("I'd settle for medium special.", R12);
                R12.text = "Okay, here's the deal: You do a thing for me, I'll make it worth your while.";
                R12.addOption("A thing?", R13);
                R13.text = "You can blow up that Jerk Greg for me! Shoot him real dead. Like 100% dead. That'd earn my trust.";
                R13.addOption("Greg?", R18);
                R18.text = "You'll do it? Great! We have a deal. Ok go away now.";
                R18.addOption("Wait! Who's Greg??", R19);
                R19.text = "Oh right! He's the jerk who designs the ugliest ships in this sector. Real eye sore. I can't stand them.";
                R19.addOption("What's so bad about them?", R20);
                R20.text = "He paints them red, of all colors...and with stupid skulls and other spooky junk. Total waste of oxygen.";
                R20.addOption("And if I blow this guy up you will sell technology to me?", R21);
                R21.text = "What? I never said that. Nope, can't do it.";
                R21.addOption("So...why do I care?", R22);
                R22.text = "Oh right, uuh...here's what I'll do. You shoot Greg, and I'll help you re-decorate that aweful ship he's been working on forever.";
                R22.addOption("A ship?", R23);
                R23.text = "Yup, a big stupid red one. Lots of missiles and stuff. His commander has been flying it around causing all sorts of havok lately. You kill Greg and I promise you will find the design for it.";
                R23.addOption("So i can just go take it", R14);
                R14.text = "Sure, but it'll be ugly as sin. Bring it back to me and I'll hook you up real nice.";
                R14.addOption("Right...goodbye now.", exitHallo);
            }


            // The selector is stored both here and in SCREEN_MANAGER.dialogue, so test() can poll
            // its removeMe flag while the screen manager shows it.
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Gary"), greeting);
            SCREEN_MANAGER.dialogue = dialogue;

        }

        /// <summary>
        /// Plays the short talk with the agent named One after Greg dies. It pauses the session,
        /// and the stage 5 branch of test() later unpauses it.
        /// </summary>
        private void itDropped()
        {
            PLAYER.currentSession.pause();
            DialogueTree intro = new DialogueTree();
            DialogueTree R12 = new DialogueTree();
            DialogueTree R13 = new DialogueTree();
            DialogueTree R14 = new DialogueTree();
            DialogueTree R15 = new DialogueTree();
            DialogueTree R16 = new DialogueTree();

            intro.text = "Hmm, this Greg guy seems to have been carrying the blueprints for that ship you just blew up.";
            intro.addOption("Oh good!", R12);
            R12.text = "Hmm, red paint, skulls, it's got all sorts of character. I can see the appeal.";
            R12.addOption("Gimme!", R13);
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), intro);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        /// <summary>
        /// Gary's talk pointing the player to Budd's ship. Like the other talks, it pauses the
        /// session and replaces the dialogue field.
        /// </summary>
        private void doFindGregConvo()
        {
            PLAYER.currentSession.pause();
            DialogueTree intro = new DialogueTree();
            DialogueTree R2 = new DialogueTree();
            DialogueTree R3 = new DialogueTree();
            DialogueTree R4 = new DialogueTree();
            DialogueTree R5 = new DialogueTree();
            DialogueTree R6 = new DialogueTree();

            intro.text = "Hey, you seen that ship what with the skulls drawn all over it?";
            intro.addOption("Just blew it up actually.", R2);
            R2.text = "Great! saving us all from poor aesthetics. Look, I've figured where abouts Greg might be.";
            R2.addOption("On Budd's ship?", R3);
            R2.addOption("Where's that?", R4);
            R3.text = "On Budd's sh...aww you beat me too it. I knew you were a smart one! Now go kill that jerk!";
            R3.addOption("I'm on it.", R4);
            R4.text = "Well he's got to be on Budd's ship. I figure since the thing is a work in progress, he's got to be near by at all times, best place to be is on the ship. You know, the ugly red one.";
            R4.addOption("Of course.", R5);
            R5.text = "Great. So what are you waiting for? Go kill that jerk Greg already!";
            R5.addOption("Yeah yeah.", R6);
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Gary"), intro);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        /// <summary>
        /// Plays Gary's closing talk. Both opening options lead to R2, and the only real choice is
        /// at R4: R5 keeps the skull design, while R6, tagged with opcode 1, picks the hearts
        /// version.
        /// </summary>
        private void doFinishConvo()
        {
            DialogueTree intro = new DialogueTree();
            DialogueTree R2 = new DialogueTree();
            DialogueTree R3 = new DialogueTree();
            DialogueTree R4 = new DialogueTree();
            DialogueTree R5 = new DialogueTree();
            DialogueTree R6 = new DialogueTree();
            R6.opcode = 1;

            intro.text = "Woo hoo! That's a pretty nice looking blueprint you got there. I'm sure you will want me to fix it for you so just go ahead and send it to me now";
            intro.addOption("Okay I will.", R2);
            intro.addOption("Or I could just keep it...", R2);
            R2.text = "I want this to be clear, because it seems like you don't understand what I am offering here. You have a ship blueprint with stupid looking skulls and spooky stuff drawn on it.";
            R2.addOption("...and?", R3);
            R3.text = "...And I am offering to replace that artwork with something more warm and inviting. Something the every-man can enjoy. Something that won't make you look the damn fool flying around.";
            R3.addOption("You mean draw hearts on it.", R4);
            R4.text = "OOoooOohkay look...I can't make you bring it to me. Darn. I guess I'll just send the next guy to kill you what like I sent you to kill Greg.";
            R4.addOption("That seems fair (keep the skull version)", R5);
            R4.addOption("Wow calm down, I'm uploading (convert to pink hearts version)", R6);
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Gary"), intro);
            SCREEN_MANAGER.dialogue = dialogue;
        }
    }
}
