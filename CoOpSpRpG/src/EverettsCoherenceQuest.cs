/*
 * Runs a quest in stages, driven by icon scans and by a per-frame test call. scanIcon reacts to
 * two icon flags. "everett_r" records the grid where a space distortion was found. "everett_b"
 * spawns a derelict ship whose id is kept in sid. While the player stays in the distortion's grid,
 * test fires visual and impulse effects every time its timer reaches 1. It then runs one of two
 * stage switches. The found switch shows an opening dialogue and sets a green-arrow waypoint, then
 * switches the quest to the foundEnd switch. That switch walks stages 0 to 14 through dialogues, a
 * forced trip home, log entries and airlock locks, and ends by completing the quest. stage, timer
 * and dialogue are shared by every step, and writeData and the BinaryReader constructor save and
 * restore part of this state.
 */
using System.IO;
using WaywardExtensions;
using Microsoft.Xna.Framework;
namespace CoOpSpRpG {
public class EverettsCoherenceQuest : TriggerEvent{
	/// <summary>
	/// The dialogue opened most recently by a stage. "Wait" stages poll its removeMe flag to know
	/// when the player has closed it.
	/// </summary>
	private DialogueSelectRev2 dialogue;
	/// <summary>
	/// Set by an "everett_r" scan. It enables the effect pulse in test and, until foundEnd is set,
	/// selects the first stage switch.
	/// </summary>
	private bool found;
	/// <summary>
	/// Selects the second stage switch. Stage numbering restarts at 0 when the found branch sets
	/// it, so the two switches reuse the same numbers.
	/// </summary>
	private bool foundEnd;
	/// <summary>
	/// Set by an "everett_b" scan. It is only acted on when neither found nor foundEnd is set, and
	/// then only once, because that branch sets foundEnd.
	/// </summary>
	private bool foundShip;
	/// <summary>
	/// Grid given to the green arrow. It is two columns and two rows past a base grid: for example,
	/// a base of (10,4) gives (12,6).
	/// </summary>
	private Point arrowGrid;
	/// <summary>
	/// Grid of the last "everett_r" scan. The effect pulse in test runs only while the player's
	/// session grid equals it.
	/// </summary>
	private Point startGrid;
	private Point endGrid;
	/// <summary>
	/// Time accumulated by test. The effect pulse and the timed stages both add to it and reset it
	/// to 0.
	/// </summary>
	private float timer;
	/// <summary>
	/// Id given to the spawned derelict. Stages 2, 6 and 11 act only while the player's current
	/// ship has this id.
	/// </summary>
	private ulong sid;

	/// <summary>
	/// Subscribes to icon scans at once. The handler stays attached until clearEventSubscriptions
	/// runs or an "everett_b" scan detaches it.
	/// </summary>
	public EverettsCoherenceQuest(){
		name = staticName;
		EVENTS.iconScanned += scanIcon;
	}
	public override void clearEventSubscriptions(){
		EVENTS.iconScanned -= scanIcon;
	}
	/// <summary>
	/// Reads the same fields, in the same order, that writeData writes. foundShip, sid and timer
	/// are not restored, and arrowGrid is rebuilt from startGrid. If found was saved and the arrow
	/// had not yet been removed, the waypoint is set again so the arrow and tooltip come back.
	/// </summary>
	public EverettsCoherenceQuest(BinaryReader r){
		name = staticName;
		stage = r.ReadUInt32();
		found = r.ReadBoolean();
		foundEnd = r.ReadBoolean();
		startGrid = new Point(r.ReadInt32(),r.ReadInt32());
		endGrid = new Point(r.ReadInt32(),r.ReadInt32());
		EVENTS.iconScanned += scanIcon;
		// Stage 8 removes the green arrow when it moves to stage 9, so the arrow is rebuilt only
		// if the end switch has not yet passed stage 8. For example, foundEnd with stage 8
		// restores it, but stage 9 does not.
		if(found && !(foundEnd && stage>8)){
			// Uses startGrid as the base. This gives the same arrow as stage 1 of the found switch
			// when the opening dialogue closed inside the scanned grid.
			arrowGrid = new Point(startGrid.X+2,startGrid.Y+2);
			setWaypoint();
		}
	}
	/// <summary>
	/// The field order here must match the BinaryReader constructor exactly: a uint, two bools,
	/// then four ints. Changing one side means changing the other.
	/// </summary>
	public override void writeData( BinaryWriter w ){
		w.Write(stage);
		w.Write(found);
		w.Write(foundEnd);
		w.Write(startGrid.X);
		w.Write(startGrid.Y);
		w.Write(endGrid.X);
		w.Write(endGrid.Y);
	}
	/// <summary>
	/// Called with the elapsed time on each update. It returns true only from stage 14 of the end
	/// switch, after completeQuest; every other path returns false.
	/// </summary>
	public override bool test( float elapsed ){
		// This pulse runs before, and apart from, the stage switches, so it keeps firing in any
		// stage while found is set and the player is in startGrid.
		if(found && PLAYER.currentSession.grid==startGrid){
			timer+=elapsed;
			if(timer>=1){
				timer=0;
				//add anomalous particle effect to whatever object distorting space time is
				if(PLAYER.currentSession.pointsOfInterest!=null){
					// valuesOfInterest is indexed with the same i as pointsOfInterest, so the two
					// arrays are treated as parallel. Both branches break after the first
					// "everett_r" match, so only one point pulses.
					for (int i=0;i<PLAYER.currentSession.pointsOfInterest.Length;i++) {
						if (PLAYER.currentSession.valuesOfInterest[i]=="everett_r"){
							Vector2 p = PLAYER.currentSession.pointsOfInterest[i];
							if(PLAYER.currentShip!=null&&PLAYER.currentConsole!=null&&Vector2.Distance(PLAYER.currentShip.position,p)<100){
								PARTICLE.systems[10].addParticle(new Vector3(p,0),0.38f,0.3f,0,10000,1,4,4);
								PLAYER.currentSession.doImpulse(100,2000000,p,PLAYER.currentSession.grid);
								// The query box is 10000 by 10000 and centred on the ship: a ship
								// at (2000,3000) queries from (-3000,-2000). The nearest terrain
								// found becomes the source of a bolt to the ship's edge.
								SpaceTerrain[] terrains = PLAYER.currentSession.terrain.GetItems(new Rectangle((int)(PLAYER.currentShip.position.X-5000),(int)(PLAYER.currentShip.position.Y-5000),10000,10000));
								float minDist = 1000000;
								SpaceTerrain closestTerrain = null;
								foreach(var t in terrains) {
									float d = Vector2.Distance(t.position,PLAYER.currentShip.position);
									if (d<minDist){
										minDist = d;
										closestTerrain = t;
									}
								}
								if(closestTerrain!=null){
									PARTICLE.ligSystems[0].CreateBolt(new Vector3(closestTerrain.randomEdgePixelSpot(),0),new Vector3(PLAYER.currentShip.randomEdgePixelSpot(),0),20,Color.LightBlue);
								}
								// This bolt from the ship to the distortion point is drawn whether
								// or not any terrain was found.
								PARTICLE.ligSystems[0].CreateBolt(new Vector3(PLAYER.currentShip.randomEdgePixelSpot(),0),new Vector3(p,0),20,Color.LightBlue);
								ChargeSpark c = new ChargeSpark(PLAYER.currentShip,1);
								c.charges = 1+RANDOM.Next(4);
								PLAYER.currentSession.animations.Add(c);
								c.zap(Color.LightBlue,0.05f,40);
								break;
							}else{
								PARTICLE.systems[10].addParticle(new Vector3(p,0),0.38f,0.3f,0,1000,1,4,4);
								break;
							}
						}
					}
				}
			}
		}
		// foundEnd is tested first, so once it is set the found switch never runs again.
		if(foundEnd){
			switch(stage) {
				// Waits until the first "everett_b" point is within the console's view range. The
				// loop stops at that first match even when it is out of range.
				case 0:
					if (PLAYER.currentSession.pointsOfInterest!=null){
						for (int i=0; i<PLAYER.currentSession.pointsOfInterest.Length; i++) {
							if (PLAYER.currentSession.valuesOfInterest[i]=="everett_b"){
								Vector2 p = PLAYER.currentSession.pointsOfInterest[i];
								if (PLAYER.currentShip!=null && PLAYER.currentConsole!=null && Vector2.Distance(PLAYER.currentShip.position,p)<PLAYER.currentConsole.viewRange){
									foundDialogue();
									stage++;
								}
								break;
							}
						}
					}
					break;
				// Each dialogue opener pauses the session. A wait stage like this one unpauses it
				// and advances only after the dialogue reports removeMe.
				case 1:
					if(dialogue!=null && dialogue.removeMe){
						stage++;
						PLAYER.currentSession.unpause();
					}
					break;
				// Acts only once the player is aboard the derelict. It undocks, locks every
				// airlock of the current cosm, and moves the ship to a grid offset from home by
				// (-2,+1): home (5,5) gives (3,6). The ship lands at position zero with a fly-in
				// entry.
				case 2:
					//fly the player home
					if(PLAYER.currentShip!=null&&PLAYER.currentShip.id==sid&&PROCESS_REGISTER.currentCosm!=null){
						PLAYER.currentShip.performUndock(PLAYER.currentSession);
						foreach (Airlock a in PROCESS_REGISTER.currentCosm.airlocks) {
							a.locked = true;
						}
						Point oldGrid = new Point(){
							X = CONFIG.spHomeGrid.X-2,
							Y = CONFIG.spHomeGrid.Y+1
						};
						PLAYER.currentSession.removeShip(PLAYER.currentShip);
						PLAYER.currentShip.position = Vector2.Zero;
						PLAYER.currentShip.grid = oldGrid;
						PLAYER.currentSession = PLAYER.currentWorld.getSession(oldGrid);
						PLAYER.currentSession.addLocalShip(PLAYER.currentShip,SessionEntry.flyin);
						// Reset so the 0.5 delay in stage 3 counts from the arrival.
						timer = 0;
						stage++;
					}
					break;
				case 3:
					timer+=elapsed;
					if (timer>=0.5f) {
						PLAYER.shake+=100;
						SCREEN_MANAGER.GameSounds[25].play();
						timer=0;
						stage++;
					}
					break;
				// Stage 3 reset the timer, so the dialogue opens 3 time units after the shake.
				case 4:
					timer+=elapsed;
					if (timer>=3){
						enterDialogue();
						stage++;
					}
					break;
				case 5:
					if(dialogue!=null && dialogue.removeMe){
						stage++;
						PLAYER.currentSession.unpause();
						timer = 0;
					}
					break;
				// After 4 more units, the derelict's flicker, set at spawn, is cleared only if the
				// player is still on that ship. The stage advances either way.
				case 6:
					timer+=elapsed;
					if(timer>=4){
						if (PROCESS_REGISTER.currentCosm!=null && PLAYER.currentShip!=null && PLAYER.currentShip.id == sid){
							PROCESS_REGISTER.currentCosm.flickerOverride=false;
						}
						stage++;
						timer = 0;
					}
					break;
				case 7:
					timer+=elapsed;
					if(timer>=4){
						workingDialogue();
						stage++;
					}
					break;
				// The hasLog check keeps the log from being added twice when the stage is
				// replayed, for example after a load. Removing the arrow here is what the loader's
				// stage>8 test relies on.
				case 8:
					if(dialogue!=null && dialogue.removeMe){
						stage++;
						PLAYER.currentSession.unpause();
						timer = 0;
						if(!CHARACTER_DATA.hasLog("Z0002")){
							CHARACTER_DATA.addLog(new LogEntryRev2("Z0002","SSC Everett's Coherence","Log entry 1 for public documents on terminal 0 crew cabin D SSC Everett's Coherence."));
						}
						SCREEN_MANAGER.popupOverlay = new LogReaderOverlay("Z0002");
						PLAYER.removeGreenArrow(name);
					}
					break;
				case 9:
					// The delay counts only while the session is unpaused.
					if(PLAYER.currentSession.paused==false){
						timer+=elapsed;
						if (timer>=4){
							oopsDialogue();
							stage++;
						}
					}
					break;
				case 10:
					if(dialogue!=null && dialogue.removeMe){
						stage++;
						PLAYER.currentSession.unpause();
						timer = 0;
						if(!CHARACTER_DATA.hasLog("Z0003")){
							CHARACTER_DATA.addLog(new LogEntryRev2("Z0003","SSC Everett's Coherence","Log entry 2 for public documents on terminal 0 crew cabin D SSC Everett's Coherence."));
						}
						SCREEN_MANAGER.popupOverlay = new LogReaderOverlay("Z0003");
					}
					break;
				case 11:
					// The delay counts only while the player is on the derelict and the session is
					// unpaused.
					if(PLAYER.currentShip!=null && PLAYER.currentShip.id==sid && PLAYER.currentSession.paused==false){
						timer+=elapsed;
						if (timer>=4){
							explainDialogue();
							stage++;
						}
					}
					break;
				case 12:
					if(dialogue!=null && dialogue.removeMe){
						stage++;
						// The spawn code set hackingAvailable to 0 on the derelict. This restores
						// it on the current ship once the explanation dialogue closes.
						PLAYER.currentShip.hackingAvailable=1;
						PLAYER.currentSession.unpause();
						timer=0;
					}
					break;
				case 13:
					// Advances as soon as the player is at a console. It unlocks the airlocks that
					// stage 2 locked on the current cosm.
					if (PLAYER.currentConsole!=null){
						stage++;
						homeDialogue();
						foreach (Airlock a in PROCESS_REGISTER.currentCosm.airlocks) {
							a.locked=false;
						}
					}
					break;
				case 14:
					// Completes the quest and produces the only true return of test.
					if(dialogue!=null && dialogue.removeMe){
						PLAYER.currentSession.unpause();
						PLAYER.currentGame.completeQuest(this);
						return true;
					}
					break;
			}
		}else if(found){
			switch(stage) {
				// Opens the first dialogue once the first "everett_r" point is within the
				// console's view range.
				case 0:
					if (PLAYER.currentSession.pointsOfInterest!=null){
						for (int i=0;i<PLAYER.currentSession.pointsOfInterest.Length;i++) {
							if (PLAYER.currentSession.valuesOfInterest[i]=="everett_r"){
								Vector2 p = PLAYER.currentSession.pointsOfInterest[i];
								if (PLAYER.currentShip!=null && PLAYER.currentConsole!=null && Vector2.Distance(PLAYER.currentShip.position,p)<PLAYER.currentConsole.viewRange){
									startDialogue();
									stage++;
								}
								break;
							}
						}
					}
					break;
				case 1:
					if(dialogue!=null && dialogue.removeMe){
						PLAYER.currentSession.unpause();
						// The arrow is based on the grid where the dialogue closed, plus 2 on each
						// axis.
						arrowGrid = PLAYER.currentSession.grid;
						arrowGrid.X+=2;
						arrowGrid.Y+=2;
						setWaypoint();
						// Stage returns to 0 so the end switch starts at its own case 0, which
						// looks for the derelict.
						stage=0;
						foundEnd = true;
					}
					break;
			}
		}else if(foundShip){
			skipToEndDialogue();
			foundEnd = true;
			stage++;
		}
		return false;
	}

	/// <summary>
	/// Builds the arrow from arrowGrid. After a load arrowGrid is rebuilt from startGrid before
	/// this is called.
	/// </summary>
	void setWaypoint(){
		PLAYER.addGreenArrow( name, arrowGrid, Vector2.Zero, this );
		// The tooltip is stored in the inherited tip field and is rebuilt on each call, so
		// reloading does not need it saved.
		tip = new ToolTip();
		tip.tip = "Mysterious curvature";
		tip.setDescription( "You have found evidence of a wormhole-like event being used to jump from the red belts to the ice belts. You should search the nearby ice belts for signs of a ship emerging at the other end. Note that the quest waypoint isn't exact, you'll have to search around. Kids are so spoiled these days with their fancy quest markers in the correct spaces all the time." );
	}
	/// <summary>
	/// Handles every scanned icon and reacts to two flags only. Repeated "everett_r" scans
	/// overwrite startGrid with the newest grid.
	/// </summary>
	public void scanIcon(POEIcon s, Point grid){
		if (s.flag == "everett_r"){
			found = true;
			startGrid = grid;
		}else if (s.flag == "everett_b"){
			// Unsubscribing before spawning means a second "everett_b" scan on this instance
			// cannot spawn another derelict.
			EVENTS.iconScanned -= scanIcon;
			stage = 0;
			foundShip = true;
			//Spawn the fucking abandoned ship derelict on this spot.
			Ship derelict = SHIPBAG.makeShip( 82, 0 ); //id, level
			derelict.dontAbstract();
			// Gets a fresh world id and keeps it in sid, so later stages can tell whether the
			// player is aboard this ship.
			derelict.setID(PLAYER.currentWorld.getUID());
			sid = derelict.id;
			derelict.setFaction(2);
			derelict.position = s.position;
			derelict.rotationAngle = RANDOM.randomRotation();
			derelict.hackingAvailable = 0;
			// Four dead crew with ids 0 to 3, stored under matching keys. Their corpse ids are
			// swapped in pairs: 0 and 1, 2 and 3. Their positions are fixed points inside the
			// cosm.
			Crew c1 = new Crew();
			Crew c2 = new Crew();
			Crew c3 = new Crew();
			Crew c4 = new Crew();
			c1.id = 0;
			c2.id = 1;
			c3.id = 2;
			c4.id = 3;
			c1.state = CrewState.dead;
			c2.state = CrewState.dead;
			c3.state = CrewState.dead;
			c4.state = CrewState.dead;
			c1.corpseID = 1;
			c2.corpseID = 0;
			c3.corpseID = 3;
			c4.corpseID = 2;
			c1.position = new Vector2(1147,1326);
			c2.position = new Vector2(1186,1170);
			c3.position = new Vector2(1247,1200);
			c4.position = new Vector2(1307,1156);
			derelict.cosm.crew.TryAdd(0,c1);
			derelict.cosm.crew.TryAdd(1,c2);
			derelict.cosm.crew.TryAdd(2,c3);
			derelict.cosm.crew.TryAdd(3,c4);
			// The flicker stays on until stage 6 clears it.
			derelict.cosm.flickerOverride=true;
			PLAYER.currentWorld.requestBackup( derelict );
			PLAYER.currentSession.addLocalShip(derelict,SessionEntry.preexisting);
			// init runs after the crew and the flicker flag have been set on the cosm.
			derelict.cosm.init();
		}
	}
	/// <summary>
	/// Pauses the session and builds the opening dialogue. Stage 1 of the found switch unpauses it
	/// when the dialogue is closed.
	/// </summary>
	void startDialogue(){
		PLAYER.currentSession.pause();
		DialogueTree d0 = new DialogueTree();
		d0.text = "Well you don't see that every day.";	
		DialogueTree d1 = new DialogueTree();
		DialogueTree d2 = new DialogueTree();
		DialogueTree d3 = new DialogueTree();
		DialogueTree d4 = new DialogueTree();
		DialogueTree d5 = new DialogueTree();
		DialogueTree d6 = new DialogueTree();
		DialogueTree d7 = new DialogueTree();
		DialogueTree d8 = new DialogueTree(0);
		d0.addOption("The benefit of being a space captain I suppose.",d1);
		// Tracks whether an "everett_r" point was found. If one is, d1 pans the camera to it; if
		// not, d1 gets the same line as plain text.
		bool c = true;
		if(PLAYER.currentSession.pointsOfInterest!=null){
			for (int i=0;i<PLAYER.currentSession.pointsOfInterest.Length;i++) {
				if (PLAYER.currentSession.valuesOfInterest[i]=="everett_r"){
					Vector2 p = PLAYER.currentSession.pointsOfInterest[i];
					d1.setCameraPanText("No I mean that thing over there specifically. The swirling distortion in space that makes no logical sense to you.",p);
					c = false;
					break;
				}
			}
		}
		if(c){
			d1.text = "No I mean that thing over there specifically. The swirling distortion in space that makes no logical sense to you.";
		}
		d1.addOption("Oh, what the heck is that thing?",d2);
		d1.addOption("That's normal.",d3);
		d1.addOption("Does it make logical sense to you?",d4);
		d3.resetCameraPanText("Should I just ignore a region of insanely twisted space in the middle of nowhere?");
		d3.addOption("Well I was...",d4);
		d3.addOption("Err, ok so what is that thing?",d2);
		d2.resetCameraPanText("Confusing right? Very strange stuff. I have a theory about what it might be, but it looks like someone has been screwing about with the curvature of space and time.");
		d2.addOption("Neat.",d5);
		d2.addOption("Neat, I'mma poke that thing.",d5);
		d4.resetCameraPanText("I happen to have an understanding of the most basic principles of general relativity and I can easily tell you that space should not do what it is doing over there. You should go poke it with something.");
		d5.text = "If someone tried to create a wormhole...I'm going to search historic data on the net. If I can find who did this it might help us find the other end of this thing.";
		d5.addOption("Why is there ice floating out here?",d6);
		d6.text = "I saw that, cool beans. I bet whatever did this is going to be full of dead people!";
		d6.addOption("So the sort of scenario that leads to me getting free stuff.",d7);
		d7.text = "Pretty much, yeah.";
		d7.addOption("...",d8);
		// The dialogue is kept in the field for polling and also handed to the screen manager for
		// display. Every builder below ends this way.
		dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"),d0);
		SCREEN_MANAGER.dialogue = dialogue;
	}

	/// <summary>
	/// Shorter opening used when the derelict is scanned first. Stage 1 of the end switch waits for
	/// it to close.
	/// </summary>
	void skipToEndDialogue(){
		PLAYER.currentSession.pause();
		DialogueTree d0 = new DialogueTree();
		d0.text = "Oh man, spacetime is all screwed up around here.";	
		DialogueTree d1 = new DialogueTree();
		d0.addOption("Oh is it?",d1);
		DialogueTree d2 = new DialogueTree();
		d1.text = "Yeah I mean, I can tell someone has been seriously mucking about. I've just got this feeling...you know? Like someone seriously twisted up space and time.";
		d1.addOption("Is it a feeling in my ship sensors?",d2);
		DialogueTree d3 = new DialogueTree();
		DialogueTree d4 = new DialogueTree();
		d2.text = "It is, yes that is how I am feeling it. So uuh, feel free to check it out or whatever.";
		d2.addOption("What if I'm busy with something?",d3);
		d2.addOption("I think I will.",d4);
		d3.text = "Hey, I mean, you're clearly out here in the middle of nowhere looking for something. Just thought you might wanna know i've detected somthing really weird but yeah, you do you. Feel free to waste your life looking at endless ice crystals all day.";
		d3.addOption("Yeah ok, I'll check it out.",d4);
		d3.addOption("Well I was going to check it out anyways",d4);
		d3.addOption("Have you seen how cool this ice is?",d4);
		dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"),d0);
		SCREEN_MANAGER.dialogue = dialogue;
	}

	/// <summary>
	/// Opened by stage 0 of the end switch when the derelict comes into view. Stage 1 closes it
	/// out.
	/// </summary>
	void foundDialogue(){
		PLAYER.currentSession.pause();
		DialogueTree d0 = new DialogueTree();
		d0.text = "The ship here seems to be resposible for all of the mucking about in space-time. Registration is officially non-existent, however it has an encrypted transceiver signal broadcasting the name Everett's Coherence.";	
		DialogueTree d1 = new DialogueTree();
		d0.addOption("It's nice being able to decrypt things.",d1);
		DialogueTree d2 = new DialogueTree();
		d1.text = "By the look of it they should have named it everett's decoherence!";
		d1.addOption("...",d2);
		DialogueTree d3 = new DialogueTree();
		d2.text = "Ehh?";
		d2.addOption("...",d3);
		DialogueTree d4 = new DialogueTree();
		d3.text = "Eehhh?";
		d3.addOption("...",d4);
		DialogueTree d5 = new DialogueTree();
		d4.text = "Oh come on, that was funny. You suck.";
		d4.addOption("You're failing the turing test.",d5);
		d4.addOption("I guess I prefer racist jokes.",d5);
		d4.addOption("Oh haha because we're observing it or something.",d5);
		d5.text = "You gonna go check it out?";
		DialogueTree d6 = new DialogueTree(0);
		d5.addOption("It's what I do.",d6);
		d5.addOption("No way, looks scary!",d6);
		d5.addOption("Ehh, maybe.",d6);
		dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"),d0);
		SCREEN_MANAGER.dialogue = dialogue;
	}

	/// <summary>
	/// Opened by stage 4 after the forced trip home. Stage 5 waits for it to close.
	/// </summary>
	void enterDialogue(){
		PLAYER.currentSession.pause();
		DialogueTree d1 = new DialogueTree();
		d1.text = "Ships log indicates some strange stuff. Actually most of it is completely empty. Radio silence maybe?";	
		DialogueTree d2 = new DialogueTree();
		d1.addOption("So no information about what happened here?",d2);
		d2.text = "Stranger than that actually. No information at all. The ship has 1 log entry from before it started its mission. Otherwise it has nothing.";
		DialogueTree d3 = new DialogueTree();
		d2.addOption("Define nothing.",d3);
		d3.text = "No maps, no technical documents, no metrics for system performance, no sensor readings, no crew logs, there isn't even information in the database about the ship's current state.";
		DialogueTree d4 = new DialogueTree();
		d3.addOption("It's current state, like it's speed?",d4);
		d4.text = "Like, it's energy reserves, life support status, current power levels, according to the ship's computer the external sensors read total blackness. There is zero information.";
		DialogueTree d5 = new DialogueTree();
		d4.addOption("Is it even on?",d5);
		d5.text = "Yes, this is a normal, fully functioning ship with all the normal systems and a standard computer system which simply has no data about anything. A purged database is less clean...it was built with more data than this.";
		DialogueTree d6 = new DialogueTree();
		d5.addOption("Well that's neat.",d6);
		d5.addOption("Spooky.",d6);
		d6.text = "I guess.";
		DialogueTree d7 = new DialogueTree();
		DialogueTree d8 = new DialogueTree();
		d6.addOption("So is it safe to explore?",d7);
		d6.addOption("Can you turn the thing on?",d7);
		d6.addOption("Maybe we should leave it alone...",d8);
		d7.text = "Yes?";
		DialogueTree d10 = new DialogueTree(0);
		d7.addOption("I'm glad I don't rely on you for a sense of emotional security.",d10);
		d8.text = "I'm going to make an executive decision here. I'm going to start fiddling with these systems under the assumption that they will work like normal, and lets see what happens.";
		d8.addOption("Aww man...",d10);
		DialogueTree d9 = new DialogueTree();
		d9.text = "Hey, worst case you die right?";
		d9.addOption("Sounds great!",d10);
		DialogueTree d11 = new DialogueTree();
		d9.addOption("Actually, could you not? I don't want to blow up again.",d11);
		d11.text = "Hmm, no I'mma do the thing now";
		d11.addOption("Of course...",d10);
		dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"),d1);
		SCREEN_MANAGER.dialogue = dialogue;
	}

	/// <summary>
	/// Opened by stage 7. Closing it leads to the first log entry in stage 8.
	/// </summary>
	void workingDialogue(){
		PLAYER.currentSession.pause();
		DialogueTree d1 = new DialogueTree();
		d1.text = "Did you explode?";	
		DialogueTree d2 = new DialogueTree();
		d1.addOption("I did not.",d2);
		d1.addOption("Minimally.",d2);
		DialogueTree d3 = new DialogueTree();
		d2.text = "Alright, so I've got things working. It seems like a normal ship but without any data I'm going to have to poke and prod it a bit to work out the details.";
		d2.addOption("It seems there may be some details on the floor of the bridge.",d3);
		d3.text = "Yeah about that. Well here, I'll let you read the only piece of data I found and you can form your own impressions. I pulled this off one of a personal terminal in crew quarters.";
		DialogueTree d5 = new DialogueTree(0);
		d3.addOption("Alright.",d5);
		dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"),d1);
		SCREEN_MANAGER.dialogue = dialogue;
	}

	/// <summary>
	/// Opened by stage 9. Closing it leads to the second log entry in stage 10.
	/// </summary>
	void oopsDialogue(){
		PLAYER.currentSession.pause();
		DialogueTree d1 = new DialogueTree();
		d1.text = "Oops. Looks like I lied before. There is actually a second log entry here.";	
		DialogueTree d2 = new DialogueTree();
		d1.addOption("That's cool, I'm just here to read things.",d2);
		d1.addOption("Zero information you said...",d2);
		d2.text = "It's a nice short one. Look, I don't care if you read it.";
		DialogueTree d4 = new DialogueTree(0);
		d2.addOption("Lets see it.",d4);
		dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"),d1);
		SCREEN_MANAGER.dialogue = dialogue;
	}

	/// <summary>
	/// Opened by stage 11. Closing it enables hacking in stage 12.
	/// </summary>
	void explainDialogue(){
		PLAYER.currentSession.pause();
		DialogueTree d1 = new DialogueTree();
		d1.text = "They trapped themselves in a bubble of causality such that they could no longer move through time in a straight line.";	
		DialogueTree d2 = new DialogueTree();
		d1.addOption("It's all made up words to me.",d2);
		d2.text = "The principle is sound in the sense that they did indeed cause macroscopic coherence. It isn't dissimilar from how mass is created through the constraint of energy.";
		DialogueTree d3 = new DialogueTree();
		d2.addOption("THAT makes no sense. I can tell.",d3);
		d3.text = "It's also completely idiotic.";
		DialogueTree d4 = new DialogueTree();
		d3.addOption("We could maybe agree if this line of reasoning continues.",d4);
		d4.text = "They thought they would simply move themselves to a different location in space-time, instead they moved themselves to more than one location in space-time. What a waste of energy.";
		DialogueTree d5 = new DialogueTree();
		DialogueTree d6 = new DialogueTree();
		d4.addOption("Oh well, you lost me again.",d5);
		d4.addOption("Yeah of course...?",d5);
		d4.addOption("So what happened to them?",d6);
		d5.text = "It's nice of you to indulge me when I feel like using the big words.";
		d5.addOption("So what happened to them?",d6);
		d6.text = "Oh I suspect they turned inside out.";
		DialogueTree d7 = new DialogueTree();
		d6.addOption("What? Really? why??",d7);
		d7.text = "Emotional insecurity probably. You noticed that their computers are fine right?";
		DialogueTree d8 = new DialogueTree();
		d7.addOption("How does that even...",d8);
		d8.text = "Hey, if you're gonna be a superposition, you really need to have conviction about not becoming a turned inside out version of yourself. That one guy mostly figured it out, well I imagine he also planted the seeds of undoing.";
		DialogueTree d9 = new DialogueTree();
		d8.addOption("Alright, disregarding the how and the why...is the ship completely useless?",d9);
		d9.text = "Well it's a device that can create intense curvatures of space. That's not entirely useless.";
		DialogueTree d10 = new DialogueTree();
		d9.addOption("Like the gate network?",d10);
		d10.text = "They tried to create a one-sided gate, I mean they at least had the right idea using this fancy modern reactor tech, but they misunderstood the nature of time.";
		DialogueTree d11 = new DialogueTree();
		d10.addOption("Look, I just want to know if we can steal it and use it.",d11);
		d11.text = "Hmm...well with a bit of re-purposing I suppose you could create a short tunnel to your own future.";
		DialogueTree d12 = new DialogueTree();
		d11.addOption("So a speed-of-light teleport?",d12);
		d12.text = "Yeah essentially. The trick with time travel is not going sideways. You want me to write some new software for the thing?";
		DialogueTree d13 = new DialogueTree();
		d12.addOption("Well I like free stuff, and I don't want to be turned inside out...",d13);
		d13.text = "Don't worry I've got your back. I mean I'm sure you're sitting there thinking just how awesome is to have a friend that knows 6 dimensional tensor calculus programming, right?";
		DialogueTree d14 = new DialogueTree();
		d13.addOption("Right...",d14);
		d14.text = "Well give one of those consoles a try and lets see if we can assume control of the ship now.";
		DialogueTree d15 = new DialogueTree(0);
		d14.addOption("Okay.",d15);
		dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"),d1);
		SCREEN_MANAGER.dialogue = dialogue;
	}

	/// <summary>
	/// Opened by stage 13 when the player reaches a console. Closing it completes the quest in
	/// stage 14.
	/// </summary>
	void homeDialogue(){
		PLAYER.currentSession.pause();
		DialogueTree d1 = new DialogueTree();
		d1.text = "Is this where you were before?";	
		DialogueTree d2 = new DialogueTree();
		d1.addOption("Uhh.",d2);
		d2.text = "I guess this seems normal...";
		DialogueTree d3 = new DialogueTree();
		d2.addOption("Where else would we be?",d3);
		d3.text = "Just ignore me, I'm running an internal diagnostic.";
		DialogueTree d4 = new DialogueTree();
		d3.addOption("And people say I'm the crazy one.",d4);
		d4.text = "Look, just get the ship back to the base so we can salvage it and maybe...try not to track blood into the station would you?";
		DialogueTree d5 = new DialogueTree(0);
		d4.addOption("On my way.",d5);
		dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"),d1);
		SCREEN_MANAGER.dialogue = dialogue;
	}

	/// <summary>
	/// Both constructors copy this into name. The green arrow is added and removed under that name.
	/// </summary>
	public static string staticName = "everetts_coherence";
}
}
