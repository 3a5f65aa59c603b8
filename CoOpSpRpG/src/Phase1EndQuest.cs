/*
 * Runs the phase-one finale as a stage machine that advances one step per call to test. The steps
 * are a briefing, the data-center infiltration, an escape under fighter waves, a final ambush near
 * home, and a win once the player boards the home base. Each dialogue pauses the session, and a
 * later stage waits for that dialogue's removeMe before unpausing. Room entry and player death
 * arrive through EVENTS handlers that only change stage, so test does the work on its next call. A
 * death sends the quest to stage 60, which calms the SSC faction and loops back to stage 2. Saves
 * keep only a few checkpoint stages plus the pissed and finalWave flags.
 */
namespace CoOpSpRpG {
    using System;
    using Microsoft.Xna.Framework;
    using System.Linq;
    using System.IO;

    public class Phase1EndQuest : TriggerEvent {
        /// <summary>
        /// Found on the first test calls by scanning the world's factions. Stages from 0 on call
        /// into it directly, so the world needs an SSCFactionRev2.
        /// </summary>
        SSCFactionRev2 sscFacRef;
        /// <summary>
        /// May stay null: every use below is guarded, so the quest still runs without the pirate
        /// faction.
        /// </summary>
        FriendlyPirateFaction pirateFactRef;
        /// <summary>
        /// The most recently opened dialogue; waiting stages poll its removeMe to learn that the
        /// player closed it.
        /// </summary>
        DialogueSelectRev2 dialogue;
        /// <summary>
        /// Counts qualifying data-center entries in checkRoom and picks the first-hack or retry
        /// path and the escape lines. It is not saved, so it restarts at zero after a load.
        /// </summary>
        int attempts;
        /// <summary>
        /// fighterTimer accumulates elapsed in stage 16 toward timeTillNextFighter, and it is
        /// reused in stage 60 as the respawn delay.
        /// </summary>
        float fighterTimer, timeTillNextFighter;
        /// <summary>
        /// Ship position and grid at the last wave spawn. A grid change, or travel beyond
        /// nextFighterDist from this spot, forces the next wave early.
        /// </summary>
        Vector2 lastFighterSpot;
        Point lastFighterPoint;
        float nextFighterDist;
        /// <summary>
        /// Fighters per wave. It starts at 2 and grows by one with a one-in-four chance at each
        /// wave.
        /// </summary>
        int fighterWaveCount;
		/// <summary>
		/// pissed stops phase1Enrage from running twice within one attempt. finalWave stops the
		/// home-arrival ambush from repeating. Both are saved.
		/// </summary>
		bool pissed, finalWave;
		public Phase1EndQuest() {
			name = "phase_1_end";

		}

		/// <summary>
		/// Detaches both handlers; which of them is attached depends on the current stage.
		/// </summary>
		public override void clearEventSubscriptions() {
			EVENTS.triggerRoomEntered -= checkRoom;
			EVENTS.playerDeath -= watchForDeath;

		}

		/// <summary>
		/// Of the checkpoint values writeData saves, only 15 falls in 13 to 18. The death handler
		/// is re-attached there because case 12, which normally attaches it, is not replayed.
		/// </summary>
		public Phase1EndQuest(BinaryReader r) {
			name = "phase_1_end";
			stage = r.ReadUInt32();
			pissed = r.ReadBoolean();
			finalWave = r.ReadBoolean();
			if (stage >= 13 && stage <= 18) {
				EVENTS.playerDeath += watchForDeath;
			}
		}

		public override void writeData(BinaryWriter w) {
			// Rounds stage down to a checkpoint whose case rebuilds its own tooltip, arrow or
			// subscription. For example, 9 saves as 3, 14 as 11, 17 as 15, 60 as 60, and 100 as
			// 99.
			uint[] allowed = new uint[] { 0, 3, 11, 15, 60, 99 };
			uint saved = stage;

			// Terminates because 0 is in the list, so the saved stage never wraps below zero.
			while (!allowed.Contains(saved)) {
				saved--;
			}

			w.Write(saved);
			w.Write(pissed);
			w.Write(finalWave);
		}

		public override bool test(float elapsed) {
            // The lookup repeats on each call until an SSCFactionRev2 is found. If several
            // factions match, the last one wins.
            if (sscFacRef == null) {
                foreach (FactionControllerRev2 func in PLAYER.currentWorld.factions) {
                    if (func.GetType() == typeof(SSCFactionRev2)) {
                        sscFacRef = func as SSCFactionRev2;
                    }
                    if (func.GetType() == typeof(FriendlyPirateFaction)) {
                        pirateFactRef = func as FriendlyPirateFaction;
                    }
                }
            }

			// Stage 4 has no case: it waits for checkRoom to set 5 or 8. The cases that set a new
			// tooltip return true, and the rest fall through to false.
			switch (stage) {
				case 0:
					tip = new ToolTip();
					tip.tip = "Approach SSC shipyard";
					tip.setDescription("Do some exploration, get some gear, try to upgrade your ship, and when you are ready make your way to the SSC shipayrd waypoint. This is going to get you into a lot of trouble so you will want to be prepared before attempting this mission.");
                    PLAYER.addGreenArrow(name, sscFacRef.shipyard1, sscFacRef.shipyard1pos, this);
					stage++;
					return true;
				case 1:
                    // Reaching the shipyard grid opens the briefing; stage 2 then waits for it to
                    // close.
                    if (PLAYER.currentSession.grid == sscFacRef.shipyard1) {
						introduceObjective1();
						stage++;
						return true;
					}
					break;
				case 2:
					// Shared wait for the briefing and, after a death, for youDiedConvo. Closing
					// either leads to stage 3, which reissues the infiltration objective.
					if (dialogue != null && dialogue.removeMe) {
						stage++;
						PLAYER.currentSession.unpause();
					}
					break;
				case 3:
					tip = new ToolTip();
					tip.tip = "Infiltrate SSC Shipyard";
					tip.setDescription("Make your way to the data center inside the Seven Stars Coalition shipyard and wait for One to contact you.");
                    PLAYER.addGreenArrow(name, sscFacRef.shipyard1, sscFacRef.shipyard1pos, this);
					// From here checkRoom moves stage 4 on when the player enters the data center.
					EVENTS.triggerRoomEntered += checkRoom;
					stage++;
					return true;
				case 5:
					// Detached until stage 3 subscribes it again after a death.
					EVENTS.triggerRoomEntered -= checkRoom;
					beginHackingDialogue();
					stage = 6;
					break;
				case 6:
					if (dialogue != null && dialogue.removeMe) {
						stage++;
						PLAYER.currentSession.unpause();
						PROCESS_REGISTER.currentCosm.klaxonOverride = true;
					}
					break;
				// Reached from 6 on the first attempt. Jumping to 9 lets the first and retry paths
				// share one wait.
				case 7:
					EVENTS.triggerRoomEntered -= checkRoom;
					beginHackingDialogue2();
					stage = 9;
					break;
				// Retry path, set by checkRoom when attempts was already nonzero.
				case 8:
					EVENTS.triggerRoomEntered -= checkRoom;
					tryHackingAgain();
					stage = 9;
					break;
				case 9:
					if (dialogue != null && dialogue.removeMe) {
						stage++;
						PLAYER.currentSession.unpause();
						PROCESS_REGISTER.currentCosm.klaxonOverride = true;
					}
					break;
				case 10:
                    // phase1Calm runs here, before the Run! objective; the enrage comes later, in
                    // stage 12.
                    sscFacRef.phase1Calm();
					stage++;
					break;
				case 11:
					tip = new ToolTip();
					tip.tip = "Run!";
					tip.setDescription("You have pissed off the SSC. Get back to your station asap and broadcast the codes without being killed");
					PLAYER.addGreenArrow(name, CONFIG.spHomeGrid, PLAYER.currentGame.position, this);
					stage++;
					return true;
				case 12:
                    // Waits until the player controls a ship other than the shipyard station and
                    // sits at a console.
                    if (PLAYER.currentShip != null && PLAYER.currentShip.id != sscFacRef.shipyardID && PLAYER.currentConsole != null) {
						// Because pissed is saved, a reload at stage 11 does not enrage a second
						// time; stage 60 clears it after a death.
						if (!pissed) {
							pissed = true;
                            sscFacRef.phase1Enrage();
						}
						// Attached here and removed by watchForDeath itself, so one death causes
						// one reset.
						EVENTS.playerDeath += watchForDeath;
						stage++;
					}
					break;
				case 13:
					runConvo();
					stage++;
					break;
				case 14:
					if (dialogue != null && dialogue.removeMe) {
						stage++;
						PLAYER.currentSession.unpause();

					}
					break;
				case 15:
                    // Fighter waves begin only after leaving the shipyard grid. The first wave is
                    // due after 300 to 329 elapsed units, or sooner on a grid change or 350000 of
                    // travel from this spot.
                    if (PLAYER.currentShip != null && PLAYER.currentSession.grid != sscFacRef.shipyard1) {
						stage++;
						nextFighterDist = 350000;
						timeTillNextFighter = 300 + RANDOM.Next(30);
						fighterTimer = 0;
						lastFighterPoint = PLAYER.currentSession.grid;
						lastFighterSpot = PLAYER.currentShip.position;
						fighterWaveCount = 2;
					}
					break;
				case 16:
                    if (PLAYER.currentShip != null) {
                        if (PLAYER.currentSession.grid == CONFIG.spHomeGrid) {
                            stage++;
                        } else {
                            fighterTimer += elapsed;
                            // A wave spawns on any of three triggers: the timer, a grid change, or
                            // distance from the last spawn spot. Each spawn resets the reference
                            // point, and later waves wait 1200 to 1229 units.
                            if (fighterTimer > timeTillNextFighter || lastFighterPoint != PLAYER.currentSession.grid || Vector2.Distance(PLAYER.currentShip.position, lastFighterSpot) > nextFighterDist) {
								fighterTimer = 0;
								timeTillNextFighter = 1200 + RANDOM.Next(30);
								lastFighterPoint = PLAYER.currentSession.grid;
								lastFighterSpot = PLAYER.currentShip.position;
								// Example: starting at 2, the count rises on about one wave in
								// four, so after four waves the expected count is 3.
								if (RANDOM.Next(4) == 0) {
									fighterWaveCount++;
								}
								// Places the wave along the ship's facing, at a distance equal to
								// the console view range when at a console, otherwise the ship's
								// scan range.
								Vector2 spawnSpot = SCREEN_MANAGER.AngleToVector(PLAYER.currentShip.rotationAngle);
								if (PLAYER.currentConsole != null) {
									spawnSpot *= PLAYER.currentConsole.viewRange;
								} else {
									spawnSpot *= PLAYER.currentShip.scanRange;
								}
								spawnSpot += PLAYER.currentShip.position;
                                sscFacRef.attackPlayerWithFighters(fighterWaveCount, spawnSpot, true);
                            }
                        }
                    }
					break;
				case 17:
                    // The final ambush fires once the player is on the home grid within 20000 of
                    // the home position.
                    if (PLAYER.currentShip != null && PLAYER.currentSession.grid == CONFIG.spHomeGrid && Vector2.Distance(PLAYER.currentShip.position, PLAYER.currentGame.position) < 20000) {
						if (!finalWave) {
							if (pirateFactRef != null) {
								pirateFactRef.spawnSomeFriends(8, PLAYER.currentSession.grid, PLAYER.currentGame.position, 1000);
							}
							// The spot lies 2000 beyond the ship on the line from home through it.
							// Example: home (0,0) and ship (10000,0) give (12000,0). A zero offset
							// skips Normalize, which would give NaN, and the spot falls on the
							// ship.
							Vector2 spawnSpot = PLAYER.currentShip.position - PLAYER.currentGame.position;
							if (spawnSpot != Vector2.Zero) {
								spawnSpot = Vector2.Normalize(spawnSpot);
							}
							spawnSpot *= 2000;
							spawnSpot += PLAYER.currentShip.position;
							// Twelve fighters go after the pirates near home, and one more goes
							// after the player.
							sscFacRef.attackPiratesWithFighters(12, spawnSpot, PLAYER.currentGame.position);
							sscFacRef.attackPlayerWithFighters(1, spawnSpot, true);
						}
						// Set even when the ambush was skipped, and saved, so replaying from stage
						// 15 after a load does not spawn it again.
						finalWave = true;
						stage++;
					}
					break;
				case 18:
					// Winning requires being aboard the home base with the avatar alive. Stage 99
					// opens the win dialogue on the next call.
					if (PLAYER.currentShip != null && PLAYER.currentShip.id == PLAYER.currentGame.homeBaseId && PLAYER.avatar.state != CrewState.dead) {
						stage = 99;
					}
					break;
				case 60:
                    // Death recovery waits until the player is back on the home base with a living
                    // avatar. After more than 6 elapsed units it returns to stage 2, clears
                    // pissed, calms the SSC and removes ambushers. youDiedConvo then becomes the
                    // dialogue that stage 2 waits on.
                    if (PLAYER.currentShip != null && PLAYER.currentShip.id == PLAYER.currentGame.homeBaseId && PLAYER.avatar != null && PLAYER.avatar.state != CrewState.dead) {
						fighterTimer += elapsed;
						if (fighterTimer > 6) {
							stage = 2;
							fighterTimer = 0;
							pissed = false;
                            sscFacRef.phase1Calm();
                            if (pirateFactRef != null) {
                                pirateFactRef.despawnAmbushers();
                            }
							youDiedConvo();
						}
					}
					break;
				case 99:
					youWinConvo();
					stage++;
					break;
				case 100:
					// The quest ends only after the win dialogue closes. Ambushers are repurposed,
					// phase 2 begins and the quest completes.
					if (dialogue != null && dialogue.removeMe) {
                        if (pirateFactRef != null) {
                            pirateFactRef.repurposeAmbushers();
                        }

						PLAYER.currentSession.unpause();
						PLAYER.currentGame.setPhase(2);
						PLAYER.currentGame.completeQuest(this);
						SCREEN_MANAGER.alerts.Enqueue("Seven Stars Coalition now hates you");
						return true;
					}
					break;
			}
			return false;
		}

		/// <summary>
		/// Acts only at stage 4, and only for the data_center room while the player is in the
		/// shipyard station on its grid. The first qualifying entry sets stage 5, and later entries
		/// set 8.
		/// </summary>
		public void checkRoom(object sender) {
			if (stage == 4) {
				try {
                    if ((sender as QuestTriggerRoom).roomName == "data_center" && PLAYER.currentSession.grid == sscFacRef.shipyard1 && PLAYER.currentShip != null && PLAYER.currentShip.id == sscFacRef.shipyardID) {
						if (attempts == 0) {
							stage = 5;
						} else {
							stage = 8;
						}
						// attempts is counted after the stage is chosen, so the retry dialogue
						// sees 2 on the second entry.
						attempts++;
					}
				} catch {

				}

			}
		}

		/// <summary>
		/// Unsubscribes itself so that one death is handled once, calms the SSC and parks the quest
		/// at 60. fighterTimer is zeroed for stage 60's delay.
		/// </summary>
		public void watchForDeath(object sender, EventArgs e) {
			EVENTS.playerDeath -= watchForDeath;
			
            sscFacRef.phase1Calm();
			stage = 60;
			fighterTimer = 0;

		}

		#region dialogue

		/// <summary>
		/// Picks the escape lines by attempts. Up to 1, the speaker is One or Marv, and only this
		/// branch also checks that Marv is in the crew. At 2 and above, shorter lines come from
		/// Marv if unlocked, otherwise One.
		/// </summary>
		void runConvo() {
			PLAYER.currentSession.pause();

			DialogueTree d0 = new DialogueTree();
			DialogueTree d1 = new DialogueTree();
			DialogueTree d2 = new DialogueTree();

			if (attempts <= 1) {
				if (!PLAYER.currentGame.agentTracker.containsUnlock("Marv") || !PLAYER.currentGame.team.hasCrew("Marv")) {
					d0.text = "So they seem to be very interested in shooting you now, who would have guessed? I don't think you can take these guys.";
					d0.addOption("Would be nice if my travel drive worked!", d1);

					d1.text = "Yeah, I doubt we'd make the edge of the interdiction bubble. Looks like going through the belt is going to be our best bet. Lots of turrets but at least we can hide from the fleet.";
					d1.addOption("Working on that...", d2);
					d1.addOption("I'm going to try something stupid instead.", d2);
					dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), d0);
				} else {
					d0.text = "Man this is insane. We can't fight these guys, look how many there are.";
					d0.addOption("Working on that...", d1);

					d1.text = "Lets hide in the belt! They can't shoot us if there are rocks in the way.";
					d1.addOption("Working on that!", d2);
					dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Marv"), d0);
				}
			} else if (attempts == 2) {
				if (!PLAYER.currentGame.agentTracker.containsUnlock("Marv")) {
					d0.text = "Hey remember last time when you died?. I still suggest taking the asteroid belt.";
					d0.addOption("Yeah yeah!", d2);
					dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), d0);
				} else {
					d0.text = "You know, this isn't what I imagined when I joined your crew on the premise of trying to escape the SSC.";
					d0.addOption("Yeah yeah!", d2);
					dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Marv"), d0);
				}
			} else {
				if (!PLAYER.currentGame.agentTracker.containsUnlock("Marv")) {
					d0.text = "Hey, you're getting pretty good at this.";
					d0.addOption("Yeah yeah!", d2);
					dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), d0);
				} else {
					// Example: on the fifth data-center entry, attempts is 5 and Marv promises it
					// will take 5 tries.
					d0.text = "I'm confident this is only going to take us " + attempts.ToString() + " tries";
					d0.addOption("Yeah yeah!", d2);
					dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Marv"), d0);
				}
			}

			SCREEN_MANAGER.dialogue = dialogue;
		}

		/// <summary>
		/// Opened by stage 60 just before returning to 2. An extra reply appears when Marv is
		/// unlocked.
		/// </summary>
		void youDiedConvo() {
			PLAYER.currentSession.pause();

			DialogueTree d0 = new DialogueTree();
			DialogueTree d1 = new DialogueTree();

			d0.text = "I see you chose the easy way out. I'm certain your frozen corpse has satisfied the coalition's blood lust, but we don't exactly have the credentials now do we?";
			d0.addOption("How about I sit here and make smart remarks while you go get killed?", d1);
			d0.addOption("It was the bullets which got me in the end.", d1);
			d0.addOption("I need a nap before I try again.", d1);
			if (PLAYER.currentGame.agentTracker.containsUnlock("Marv")) {
				d0.addOption("It was Marvs fault that time.", d1);
			}

			dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), d0);
			SCREEN_MANAGER.dialogue = dialogue;
		}


		/// <summary>
		/// Opened at stage 99; stage 100 waits for it to close before finishing the quest.
		/// </summary>
		void youWinConvo() {
			PLAYER.currentSession.pause();

			DialogueTree d0 = new DialogueTree();
			DialogueTree d1 = new DialogueTree();
			DialogueTree d2 = new DialogueTree();
			DialogueTree d3 = new DialogueTree();
			DialogueTree d4 = new DialogueTree();
			DialogueTree d5 = new DialogueTree();
			DialogueTree d6 = new DialogueTree();
			d0.text = "What's with all the noise? You can't deliver stolen cryptographic information quietly?";
			d0.addOption("I didn't invite those guys.", d1);
			d0.addOption("That's normal.", d1);

			d1.text = "I suspect that some of the local pirate faction leaders got wind of our little scheme and decided to lend a hand. I say we take advantage of the situation.";
			d1.addOption("Sounds good to me.", d2);
			d1.addOption("What a mess!", d2);

			string s = "Right, we've got things to do. Lets get that data broadcast, I'll jettison a few corpses to satisfy the SSC, maybe a live one or two will do the trick.";
			if (PLAYER.currentGame.agentTracker.containsUnlock("Marv")) {
				s += " Where's Marv?";
			}
			d2.text = s;
			d2.addOption("You would think that after a while they would catch on.", d3);

			d3.text = "Right? Well I suspect the next time they see you alive they might start shooting. At least now we should be able to buy whatever we want from the various trade hubs.";
			d3.addOption("That sounds nice.", d4);

			dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), d0);
			SCREEN_MANAGER.dialogue = dialogue;
		}

		void tryHackingAgain() {
			PLAYER.currentSession.pause();

			DialogueTree d0 = new DialogueTree();
			DialogueTree d1 = new DialogueTree();
			DialogueTree d2 = new DialogueTree();
			DialogueTree d3 = new DialogueTree();
			DialogueTree d4 = new DialogueTree();
			DialogueTree d5 = new DialogueTree();
			DialogueTree d6 = new DialogueTree();

					d0.text = "Oh good, we're back. I assume you know the routine now, I'm going to steal the files and presumably set off that damn security system again. You're going to try and escape and end up getting shot again. You ready?";
					if (attempts == 2) {
						d0.addOption("Maybe don't set off the security this time?", d1);
					} else if (attempts == 3) {
						d0.addOption("Why don't they ever suspect me?", d3);
					} else if (attempts < 5) {
						d0.addOption("I'm ready.", d5);
					} else if (attempts == 100) {
						d0.addOption("Are you really not going to say anything different?", d4);
					} else {
						d0.addOption("Sigh, I guess this is my life now.", d5);
					}
					d1.text = "Great idea, I'll try that this time!";
					d1.addOption("...", d5);
					d3.text = "If you killed the guy who tried to rob you, would you expect that guy to come back any try again?";
					d3.addOption("Touche.", d5);
					d4.text = "What, you mean about how horrible you are at this? I figured you would either figure it out, or get frustrated and quit a long time ago. I can only conclude at this point you are failing on purpose just to mess with me, or the task is impossible, one of those. Either way, not a lot for me to say.";
					d4.addOption("I was just messin with you.", d6);
					d4.addOption("This quest is absolutely impossible!", d2);

					d6.text = "How's that working out for you?";
					d6.addOption("I regret nothing!", d5);
					d6.addOption("I may consider a different hobby...", d5);
					d2.text = "Neat!";
					d2.addOption("...", d5);
			dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), d0);
			SCREEN_MANAGER.dialogue = dialogue;

		}

		/// <summary>
		/// Alarm dialogue for the first attempt, opened from stage 7; stage 9 waits for it to
		/// close.
		/// </summary>
		void beginHackingDialogue2() {
			PLAYER.currentSession.pause();

			DialogueTree d0 = new DialogueTree();
			DialogueTree d1 = new DialogueTree();
			DialogueTree d2 = new DialogueTree();
			DialogueTree d3 = new DialogueTree();
			DialogueTree d4 = new DialogueTree();
			DialogueTree d5 = new DialogueTree();
			d0.text = "Hmm, I seem to have triggered an alarm. I'm sure this is your fault some how.";
				d0.addOption("Damn it! now what?", d1);
				d0.addOption("My fault!? You set off the alarms!", d2);
				d1.text = "Well now we escape with the data.";
				d2.text = "Well don't just stand there looking guilty. You know what you did. You better hurry up and escape with that data!";
				d1.addOption("You don't have it already??", d3);
				d2.addOption("You don't have it already??", d3);
			d3.text = "It's in your head, that was always how this was going to work. Now get that head of yours back to the base so we can plug you in and broadcast the codes.";
				d3.addOption("But these guys want to shoot me now!", d4);
			d4.text = "Yeah they do...well good luck with that, and remember this only works if you get back alive. I'll be working on trying to set the high score for minesweeper on 1.340781e+154 x 1.340781e+154 mode. It's just so hard getting past the 9ms threshold, know what I mean?";
			d4.addOption("Sorry, couldn't hear you over the sirens...", d5);
			d4.addOption("I hope the data survives the blood vessel that just burst behind my eye...", d5);

			dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), d0);
			SCREEN_MANAGER.dialogue = dialogue;
		}

		/// <summary>
		/// First hacking dialogue, opened from stage 5; stage 6 waits for it to close.
		/// </summary>
		void beginHackingDialogue() {
			PLAYER.currentSession.pause();

			DialogueTree d0 = new DialogueTree();
			DialogueTree d1 = new DialogueTree();
			DialogueTree d2 = new DialogueTree();
			DialogueTree d3 = new DialogueTree();
				d0.text = "Okay, this is the place. One of these machines will be the database that serves the credentials server for this sector. Give me a moment...";
				d0.addOption("Alright, I don't think they noticed me", d1);

				d1.text = "Hnnnnnghhhh!!";
			d1.addOption("Was that the sound of you trying really hard?", d2);
			d2.text = "What? Oh no, that was me voicing my frustration at the state of info-tech security these days. I mean come on...We've been using encryption for thousands of years and yet here I am with a list of at least 600 exploits that will get me into this machine completely unnoticed.";
			d2.addOption("If only modern security was as flawless as you...", d3);

			dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), d0);
			SCREEN_MANAGER.dialogue = dialogue;
		}

		/// <summary>
		/// Briefing opened by stage 1 on reaching the shipyard grid.
		/// </summary>
		void introduceObjective1() {
			PLAYER.currentSession.pause();

			DialogueTree d0 = new DialogueTree();
			DialogueTree d1 = new DialogueTree();
			DialogueTree d2 = new DialogueTree();
			DialogueTree d3 = new DialogueTree();
			DialogueTree d4 = new DialogueTree();
			DialogueTree d5 = new DialogueTree();
			DialogueTree d6 = new DialogueTree();
			DialogueTree d7 = new DialogueTree();
				d0.text = "Good, you found the Seven Stars Coalition shipyard facility. You ready to go cause some trouble?";
				d0.addOption("Yeah, so what's next?", d1);
				d0.addOption("I've decided to hear your plan.", d1);
				d0.addOption("You may speak your crazy robot ideas.", d1);

				d1.text = "The plan is pretty simple. This is a civilian trade hub, so you will be allowed to wander in. They won't expect me to be with you, so you can get us close to the data pretty easily.";
				d1.addOption("Okay...", d2);

				d2.text = "All you need to do is wander into some secured areas looking like you are lost and I'll take care of the rest. We're going to transfer the credentials directly into your head wirelessly.";
				d2.addOption("Via my bio-neural whatchacallit?", d3);
				
				d3.text = "Yup, you just need to get me in range of the right servers. They have a data center somewhere inside the station which should be lightly guarded. See if you can stroll in there and get me close enough to work my magic.";
				d3.addOption("You made it sound like was going to get shot before.", d4);
				d3.addOption("This plan sounds too simple.", d5);
				d3.addOption("Cool, lets do this. Yay brainchip thingy!", d7);

				d4.text = "Yes, well they are certainly going to want to do some shooting once they find out what happened. Lets just see how far away we can get before they figure it out.";
				d4.addOption("So a surprise then, neat.", d7);

			d5.text = "Because the plan was crafted by my immense genius, tailored in a way specifically to be understood by the likes of yourself. Also because I left out the part where everything goes horribly wrong.";
				d5.addOption("Wanna not leave that part out?", d6);

			d6.text = "Ehh, I mean...Leaving it out makes everything so much easier and more fun. Besides, how can I know the specifics ahead of time when ruining plans is typically your expertise? I say we just dive in head first and take the blows as they land.";
				d6.addOption("As they land on my face you mean.", d7);

			dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), d0);
			SCREEN_MANAGER.dialogue = dialogue;
		}


		#endregion dialogue

	}
}
