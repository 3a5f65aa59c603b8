/*
 * Runs a quest to kill Budd, tracked through the pirate faction's state and two game events. Each
 * pirate station death bumps stage, and test plays a taunt dialogue when stage reaches 1, 5 or 9.
 * Once the faction has lost 9 stations and the boss ship is in the session, a final dialogue plays
 * and stage jumps to 30. The crew-death handler sets completed when Budd dies, and the next test
 * call pays the reward and completes the quest. The tooltip, station counter and arrow are built
 * on the first test call and refreshed on every later one.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;

namespace CoOpSpRpG
{
    public class KillBuddQuest : TriggerEvent
    {
        /// <summary>
        /// Arrow target: the pirate home position and its system grid, saved and reloaded.
        /// </summary>
        Vector2 spot;
        Point grid;

        /// <summary>
        /// Set by crewDied and not saved.
        /// </summary>
        bool completed;
        DialogueSelectRev2 dialogue;

        /// <summary>
        /// Pirate faction found by scanning the world's factions. It is not saved, so test looks it
        /// up again while it is null.
        /// </summary>
        PirateFactionRev2 facRef;
        TipStatLarge stationKills;

        /// <summary>
        /// Credits added on completion.
        /// </summary>
        const ulong rewardValue = 20000;
        /// <summary>
        /// When several factions are PirateFactionRev2, the loop keeps the last one because it
        /// never breaks. The event handlers are attached here and detached by
        /// clearEventSubscriptions.
        /// </summary>
        public KillBuddQuest()
        {
            name = "kill_budd";

            //Find pirates
            foreach (FactionControllerRev2 fac in PLAYER.currentWorld.factions)
            {
                if (fac.GetType() == typeof(PirateFactionRev2))
                {
                    facRef = fac as PirateFactionRev2;
                    this.grid = facRef.ctpSystem;
                    this.spot = facRef.ctpHome;
                }
            }

            EVENTS.crewDied += crewDied;
            EVENTS.pirateStationDeath += assetDeath;
        }

        /// <summary>
        /// Reads grid, then spot, matching writeData. new Point and new Vector2 evaluate their
        /// arguments left to right, so X is read before Y. If a pirate faction exists, the first
        /// test call overwrites both values from it.
        /// </summary>
        public KillBuddQuest(BinaryReader r)
        {
            name = "kill_budd";
            stage = r.ReadUInt32();

            this.grid = new Point(r.ReadInt32(), r.ReadInt32());
            this.spot = new Vector2(r.ReadSingle(), r.ReadSingle());

            EVENTS.crewDied += crewDied;
            EVENTS.pirateStationDeath += assetDeath;
        }

        /// <summary>
        /// Ignores both arguments: every pirate station death advances stage by one, so stage also
        /// counts destroyed stations between dialogue steps.
        /// </summary>
        void assetDeath(ulong id, int howManyDied)
        {
            stage++;
        }
        public override void clearEventSubscriptions()
        {
            EVENTS.crewDied -= crewDied;
            EVENTS.pirateStationDeath -= assetDeath;
        }

        /// <summary>
        /// Only a crew member named exactly "Budd" counts.
        /// </summary>
        public void crewDied(Crew c)
        {
            if (c.name == "Budd")
            {
                completed = true;
            }
        }

        /// <summary>
        /// The order must match the loading constructor: stage, grid X and Y, then spot X and Y.
        /// completed and the faction are not written.
        /// </summary>
        public override void writeData(BinaryWriter w)
        {
            w.Write(stage);
            w.Write(grid.X);
            w.Write(grid.Y);

            w.Write(spot.X);
            w.Write(spot.Y);
        }

        /// <summary>
        /// Builds the tip, adds the station counter only when the faction is known, and points the
        /// green arrow at the saved home spot.
        /// </summary>
        void setTip()
        {
            tip = new ToolTip();
            tip.tip = "Kill Budd";
            tip.setDescription("This jerk thinks he can ambush us and take our things. Go to his home base and blow up stations until he comes out to fight, then blow him up real good.");

            if (facRef != null)
            {
                stationKills = tip.addStat("Destroy stations", "", true) as TipStatLarge;
            }
            PLAYER.addGreenArrow(name, grid, spot, this);
        }

        /// <summary>
        /// Updates the tip that setTip built on every test call. Once Budd's ship exists the station
        /// counter is dropped, and on later calls the arrow is moved to follow his ship.
        /// </summary>
        void updateTip()
        {
            // While the counter row is live, it shows the faction's lost station count out of 9;
            // for example, 4 lost stations show "4 of 9".
            if (facRef != null && stationKills != null)
            {
                // The count is written into the station counter row of the shown tip.
                stationKills.value = facRef.lostStations.ToString() + " of 9";

                // Nulling stationKills sends every later call into the branch below, which re-adds
                // the arrow at Budd's current grid and position.
                if (facRef.buddShip != null)
                {
                    tip.setDescription("Budd has come out to play, hunt him down and kill him.");
                    stationKills = null;
                }
            }

            else if (facRef != null)
            {
                if(facRef.buddShip != null)
                PLAYER.addGreenArrow(name, facRef.buddShip.grid, facRef.buddShip.position, this);
            }
        }

        /// <summary>
        /// Order per call: find the faction if it is missing, then build the tip on the first call
        /// and return true. Otherwise it refreshes the tip, pays out if Budd died, runs the taunt
        /// and final dialogue checks, and finally closes a finished dialogue.
        /// </summary>
        public override bool test(float elapsed)
        {
            // Retries the faction lookup on each call until one is found, overwriting grid and
            // spot with its home system and position.
            if (facRef == null)
            {
                foreach (FactionControllerRev2 fac in PLAYER.currentWorld.factions)
                {
                    if (fac.GetType() == typeof(PirateFactionRev2))
                    {
                        facRef = fac as PirateFactionRev2;
                        this.grid = facRef.ctpSystem;
                        this.spot = facRef.ctpHome;
                    }
                }
            }

            if (tip == null)
            {
                setTip();
                return true;
            }

            updateTip();

            // Completion is checked before any dialogue step, so Budd's death ends the quest on
            // the next call, which returns true.
            if (completed)
            {
                CHARACTER_DATA.credits += rewardValue;
                PLAYER.currentGame.completeQuest(this);
                return true;
            }

            // Stage is raised both by station deaths and by these cases. Trace: the first death
            // gives stage 1 and the taunt moves it to 2. Three more deaths reach 5, and the second
            // taunt gives 6. Three more reach 9, and the third taunt gives 10. Each taunt waits
            // until no other dialogue is on screen.
            switch (stage)
            {
                case 1:
                    if (SCREEN_MANAGER.dialogue == null)
                    {
                        angry1Dialogue();
                        stage++;
                    }
                    break;
                case 5:
                    if (SCREEN_MANAGER.dialogue == null)
                    {
                        angry2Dialogue();
                        stage++;
                    }
                    break;
                case 9:
                    if (SCREEN_MANAGER.dialogue == null)
                    {
                        angry3Dialogue();
                        stage++;
                    }
                    break;
            }

            // This reads lostStations only once a pirate faction has been found.
            if (facRef != null && facRef.lostStations >= 9)
            {
                // The final dialogue also needs no dialogue on screen, a nonzero boss id and the
                // boss ship present in the current session. The camera turns to the boss only when
                // a console exists.
                if (stage < 20)
                    if (SCREEN_MANAGER.dialogue == null)
                        if (facRef.pirateBossId != 0)
                            if (PLAYER.currentSession.allShips.ContainsKey(facRef.pirateBossId))
                            {
                                if (PLAYER.currentConsole != null)
                                {
                                    PLAYER.lookAt(PLAYER.currentSession.allShips[facRef.pirateBossId].position);
                                }

                                angryFinalDialogue();
                                // 30 is above 20, and station deaths only ever add to stage, so
                                // this branch cannot open again.
                                stage = 30;
                            }


            }

            // Shared close handling for every dialogue this quest opens. Once the conversation is
            // removed, the pause and camera look are undone and the field is cleared, so this runs
            // once per dialogue.
            if (dialogue != null)
            {
                if (dialogue.removeMe)
                {
                    PLAYER.currentSession.unpause();
                    PLAYER.resetLook();
                    dialogue = null;
                }
            }

            return false;
        }

        /// <summary>
        /// Each taunt builder pauses the session and opens a conversation spoken by the Budd agent;
        /// the close handling in test undoes the pause.
        /// </summary>
        private void angry1Dialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree q, a, b, c, d, e;

            q = new DialogueTree();
            a = new DialogueTree();
            b = new DialogueTree();
            c = new DialogueTree();
            d = new DialogueTree();
            e = new DialogueTree();


            q.text = "Now who in the itchy hoo-haw draining useless piece of...dang it...you blew up my least favorite space station and I don't even know you!";
            q.addOption("Are you sure you don't know me?", a);

            a.text = "I can't possibly know you, because if I knew someone like you, you'd already be dead.";
            a.addOption("You gonna cry because I blew up your little space station?", b);

            b.text = "Aww hell no...it can't be you. Damn it worthless good for nothing space goons can't blow up one damn nerd now look what's happened, we lost a whole station.";
            b.addOption("Maybe you forgot what I said before...", c);

            c.text = "Some dumb nancy dancin rat scatt about 'oooh I'm so tough I'm gonna eat yer eyes'...yeah I remember you being a little baby that's what I remember.";
            c.addOption("You're one of those.", d);

            d.text = "This is coming out of your pay Tedd, you hear me? I'm sick you guys screwing up even the simplest operations, I can't trust you to do anything right! Now get out there and cause some explosions!";
            d.addOption("...", e);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Budd"), q);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        private void angry2Dialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree q, a, b, c, d;

            q = new DialogueTree();
            a = new DialogueTree();
            b = new DialogueTree();
            c = new DialogueTree();
            d = new DialogueTree();


            q.text = "What...I don't understand how you are doing this. Why hasn't anyone killed you yet?";
            q.addOption("Who says they haven't?", a);

            a.text = "Tell me...are you wandering around by yourself in my goram base just blowing things up completely unsupervised? Because there is supposed to be a massive army of bloodthirsty goons stopping you and yet here you are being all insufficiently dead.";
            a.addOption("I killed them, and I'm coming for you next", b);

            b.text = "You killed a bunch of idiots is who you killed. Anyone who can't kill a worm like you deserves to be....worm food like the worms that...you fed to...";
            b.addOption("Nice one.", c);

            c.text = "Yeah shut up worm. I hope you like exploding because I'm sending another warship your way.";
            c.addOption("Joyous day.", d);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Budd"), q);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        private void angry3Dialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree q, a, b, c;

            q = new DialogueTree();
            a = new DialogueTree();
            b = new DialogueTree();
            c = new DialogueTree();
            


            q.text = "Are you serious...you've got to be kidding me. You died, there's no way you are still alive. Where are my ships? Where are my damn defenses? How are you not dead?";
            q.addOption("Killing me just makes me angry, we went over this.", a);

            a.text = "You some kind of monster? I'm getting the creeps here, real big chills. No, I'm the only monster in these parts. You're playin some sort of game with me.";
            a.addOption("Yup, all just a fun game. You gonna come out and play?", b);

            b.text = "AAAAHHHGGHHH WHAT ARE YOU IDIOTS DOING? SOMEONE DEFEND OUR BASE! ALL YOU JERKS DO IS DIE AND EAT MY FOOD, WOULD SOMEONE EARN THEIR DAMN DINNER ALREADY AND BLOW UP THIS ONE LITTLE SHIP? COME ON IT'S ONE SHIP! I SWEAR IF ONE MORE OF YOU BLOWS UP I'M GOING TO START KILLING YOU MYSELF.";
            b.addOption("...", c);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Budd"), q);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        /// <summary>
        /// Final confrontation, opened only by the lostStations branch of test.
        /// </summary>
        private void angryFinalDialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree q, a, b, c, d;

            q = new DialogueTree();
            a = new DialogueTree();
            b = new DialogueTree();
            c = new DialogueTree();
            d = new DialogueTree();

            q.text = "DAMN IT WHY DO I HAVE TO DO EVERYTHING MYSELF AROUND HERE?";
            q.addOption("Maybe nobody likes you.", a);

            a.text = "What...It's you. How is it always you? Where did you come from?";
            a.addOption("Mick invited me, remember?", b);

            b.text = "Is Mick even still alive? You blew up everything...how can one person do this? Why won't you leave us alone??";
            b.addOption("I came to negotiate, but you got to choose the format of our negotiations.", c);

            c.text = "I hope you're happy. I'm about to negotiate some missiles with your face!";
            c.addOption("I...okay...", d);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Budd"), q);
            SCREEN_MANAGER.dialogue = dialogue;
        }
    }
}
