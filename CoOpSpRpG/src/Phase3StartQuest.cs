/*
 * Runs the phase-three opener as a stage machine. Once showShip supplies a ship id and that ship
 * is in the session, the ship dumps gold wire and One explains why it matters. A second dialogue
 * follows after a short delay, and the quest then points the player at the pirate faction's home.
 * Each dialogue pauses the session, and the next stage waits for its removeMe before unpausing.
 * The quest completes itself when the player reaches the pirate grid after pirate_cove_entry is
 * done. Only stage is saved, and a load rounds it down to 0, 3 or 5.
 */
namespace CoOpSpRpG {
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using System.Linq;
    using System.IO;
    public class Phase3StartQuest : TriggerEvent {
        /// <summary>
        /// Set only by showShip and never saved, so after a load stage 0 waits until showShip is
        /// called again.
        /// </summary>
        ulong shipID;
        DialogueSelectRev2 dialogue;
		/// <summary>
		/// Copied from the pirate faction in stage 5 and compared with the player's grid in stage
		/// 6. It stays at its default when no pirate faction exists.
		/// </summary>
		Point pirateGrid;
		Vector2 pirateTrigger;
        /// <summary>
        /// Camera target handed to setCameraPanText in both dialogues.
        /// </summary>
        Vector2 cameraPanSpot;
		float timer;

		public Phase3StartQuest() {
			name = "phase_3_start";
		}

		/// <summary>
		/// Rounds a saved stage down to 0, 3 or 5; the loop ends because 0 is listed. Example: 4
		/// loads as 3, replaying the delay and second dialogue; 2 loads as 0; 6 loads as 5, which
		/// re-adds the arrow and tooltip.
		/// </summary>
		public Phase3StartQuest(BinaryReader r) {
			name = "phase_3_start";
			stage = r.ReadUInt32();

			uint[] okaySave = new uint[] { 0, 3, 5 };

			while (!okaySave.Contains(stage)) {
				stage--;
			}
		}

		public override void clearEventSubscriptions() {
			// Drops the target list that stage 0 pointed at the gold ship.
			targets = null;
		}

		public override void writeData(BinaryWriter w) {
			w.Write(stage);
		}

		/// <summary>
		/// Must be called with a nonzero id before stage 0 can advance.
		/// </summary>
		public void showShip(ulong sid) {
			shipID = sid;
		}


		public override bool test(float elapsed) {


			switch (stage) {
				case 0:
					// Needs the player at a console and the ship present in this session. Stage 1
					// is skipped. The ship dumps seven gold wire items and becomes the only entry
					// in targets.
					if (shipID != 0 && PLAYER.currentShip != null && PLAYER.currentConsole != null && PLAYER.currentSession.allShips.ContainsKey(shipID)) {
						stage = 2;
						float dist = Vector2.Distance(PLAYER.currentShip.position, PLAYER.currentSession.allShips[shipID].position);
						PLAYER.currentSession.allShips[shipID].threadDumpCargo(new InventoryItem(InventoryItemType.gold_wire));
						PLAYER.currentSession.allShips[shipID].threadDumpCargo(new InventoryItem(InventoryItemType.gold_wire));
						PLAYER.currentSession.allShips[shipID].threadDumpCargo(new InventoryItem(InventoryItemType.gold_wire));
						PLAYER.currentSession.allShips[shipID].threadDumpCargo(new InventoryItem(InventoryItemType.gold_wire));
						PLAYER.currentSession.allShips[shipID].threadDumpCargo(new InventoryItem(InventoryItemType.gold_wire));
						PLAYER.currentSession.allShips[shipID].threadDumpCargo(new InventoryItem(InventoryItemType.gold_wire));
						PLAYER.currentSession.allShips[shipID].threadDumpCargo(new InventoryItem(InventoryItemType.gold_wire));
						targets = new List<ulong>();
						targets.Add(shipID);
						cameraPanSpot = PLAYER.currentSession.allShips[shipID].position;

						startDialogue();
						stage = 2;
					}
					break;
				case 2:
					if (dialogue != null && dialogue.removeMe) {
						stage++;
						PLAYER.currentSession.unpause();
						dialogue = null;
					}
					break;
				case 3:
					// Waits more than one elapsed unit after the first dialogue closes. The pan
					// spot follows the gold ship if it still exists, otherwise the player's ship.
					timer += elapsed;
					if (timer > 1) {
						timer = 0;
						if (PLAYER.currentSession.allShips.ContainsKey(shipID)) {
							cameraPanSpot = PLAYER.currentSession.allShips[shipID].position;
						} else if (PLAYER.currentShip != null) {
							cameraPanSpot = PLAYER.currentShip.position;
						}
						goGetThoseThingsDialogue();
						stage++;
					}
					break;
				case 4:
					if (dialogue != null && dialogue.removeMe) {
						stage++;
						PLAYER.currentSession.unpause();
						// resetLook runs after the dialogue that panned the camera closes.
						PLAYER.resetLook();
						dialogue = null;
					}
					break;
				case 5:
					// The last matching faction wins. Without one, no arrow is placed, but the
					// tooltip still appears.
					FriendlyPirateFaction pirateFactRef = null;
					foreach (FactionControllerRev2 func in PLAYER.currentWorld.factions) {
						if (func.GetType() == typeof(FriendlyPirateFaction)) {
							pirateFactRef = func as FriendlyPirateFaction;
						}
					}
					if (pirateFactRef != null) {
						pirateGrid = pirateFactRef.homeGrid;
						pirateTrigger = pirateFactRef.homeSpot;
						PLAYER.addGreenArrow(name, pirateGrid, pirateTrigger, this);
					}

					tip = new ToolTip();
					tip.tip = "Friends in places";
					tip.setDescription("Go to the pirate hideout, but make sure and bring a cargo bay full of gold wire with you.");
					// Shows PirateCoveEntry.shardsNeeded as the amount of gold wire to bring.
					tip.addStat("Gold wire needed", PirateCoveEntry.shardsNeeded.ToString(), true);
					stage++;
					return true;
				case 6:
					// Finishing removes this quest from activeQuests, records its name as
					// completed and clears its arrow.
					if (PLAYER.currentSession.grid == pirateGrid && PLAYER.currentGame.completedQuests.Contains("pirate_cove_entry")) {
						PLAYER.currentGame.activeQuests.Remove(this);
						PLAYER.currentGame.completedQuests.Add(name);
						PLAYER.removeGreenArrow(name);
						return true;
					}
					break;
			}
			return false;
		}

		/// <summary>
		/// Second dialogue, opened from stage 3, starting with a camera pan to cameraPanSpot; stage
		/// 4 waits for it.
		/// </summary>
		void goGetThoseThingsDialogue() {
			PLAYER.currentSession.pause();

			DialogueTree d0 = new DialogueTree();
			DialogueTree d1 = new DialogueTree();
			DialogueTree d2 = new DialogueTree();
			DialogueTree d3 = new DialogueTree();

			d0.setCameraPanText("Oh I just thought of something else.", cameraPanSpot);

			d0.addOption("What's that.", d1);
			d1.text = "Well it looks like this guy was chased into this abandoned mining facility by some SSC fighters. Those fighters aren't much threat to us.";
			d1.addOption("So?", d2);
			d2.text = "So there's free gold in there, go get it! I mean it looks like the guy's got a cargo hold full of refined gold wire.";
			d2.addOption("Hmm...Noted", d3);
			dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), d0);
			SCREEN_MANAGER.dialogue = dialogue;
		}

		/// <summary>
		/// First dialogue, opened from stage 0. d1 pans the camera to the gold ship, and stage 2
		/// waits for the dialogue to close.
		/// </summary>
		void startDialogue() {
			PLAYER.currentSession.pause();

			DialogueTree d0 = new DialogueTree();
			DialogueTree d1 = new DialogueTree();
			DialogueTree d2 = new DialogueTree();
			DialogueTree d3 = new DialogueTree();
			DialogueTree d4 = new DialogueTree();
			DialogueTree d5 = new DialogueTree();
			DialogueTree d7 = new DialogueTree();
			DialogueTree d8 = new DialogueTree();
			DialogueTree d9 = new DialogueTree();

			DialogueTree d11 = new DialogueTree();
			DialogueTree d12 = new DialogueTree();
			DialogueTree d13 = new DialogueTree();
			DialogueTree d14 = new DialogueTree();
			DialogueTree d15 = new DialogueTree();
			DialogueTree d16 = new DialogueTree();
			DialogueTree d17 = new DialogueTree();
			DialogueTree d20 = new DialogueTree(0);

			d0.text = "Gold! Why is this guy transporting gold?";
			d0.addOption("Which guy?", d1);

			d1.setCameraPanText("This pirate ship here, as far as I can tell it is moving a huge shipment of gold wire.", cameraPanSpot);
			d1.addOption("Is that strange?", d2);
			d1.addOption("I thought pirates loved gold.", d2);

			d2.text = "Well seems a little off since gold wire is used in making and maintaining electronic components, usually pirates are looking for food or ammunition.";
			d2.addOption("But it is still gold...", d3);
			
			d3.text = "Gold isn't useful to someone that is starving to death unless their life support is also failing. It's very common, and it's heavy, which means in space it isn't valuable.";
			d3.addOption("So no reason to load a ship full of it.", d4);
			d3.addOption("It is shiny though...", d5);

			d4.text = "Exactly. If they are out here transporting gold, that must mean they are hiding somewhere that doesn't have any gold. That means I know where to find them!";
			d4.addOption("I'm listening.", d9);
			d5.text = "Shut up. If they are out here transporting gold, that must mean they are hiding somewhere that doesn't have any gold. That means I know where to find them!";
			d5.addOption("I'm listening.", d9);
			d5.addOption("Who cares?", d7);

			d7.text = "I care. I have an idea why these guys are moving gold wire, and the implications all work to our benefit.";
			d7.addOption("What benefit would that be?", d9);
			d9.text = "Best case they are all suffocating and they desperately need some stuff we have easy access to. That means lots of profit";
			d9.addOption("That's the best case?", d11);
			d9.addOption("What's the worst case?", d11);

			d11.text = "Worst case they are just idiots and we can probably trick them into helping us.";
			d11.addOption("So we're going to go with a no faith approach", d12);
			d11.addOption("Are we the badguys?", d8);

			d8.text = "Shut up. There's no badguys in space. If we give them worthless gold they will live longer and you can pretend to be a hero.";
			d8.addOption("Suppose I can reach out to these people.", d13);

			d12.text = "I have plenty of faith in the human capacity for mediocrity. It is high praise coming from me. Many species are not smart enough to be useful.";
			d12.addOption("Right...So I should try to reach out to these people.", d13);

			d13.text = "Either way I'd say that's a good plan. I would head to this guy's home sector and see if you can make some new friends.";
			d13.addOption("Where exactly do all these pirate ships come from anyhow?", d14);

			d14.text = "The entire southern region of space looks pretty dicey. No gold out there anymore. I've seen them coming and going from that direction more often than not. I'll put a waypoint up for an area where my scans indicate high traffic.";
			d14.addOption("So what do I do when I get there?", d15);

			d15.text = "I don't know, you're the diplomatic one. Try stumbling in blind and see if they fill you with holes.";
			d15.addOption("You always give such good advice.", d16);

			d16.text = "You're welcome. Oh, and bring gold wiring with you. I'm making a note in your log.";
			d16.addOption("Fine!.", d20);
			d16.addOption("Okay.", d20);
			d16.addOption("How much should I bring?", d17);

			d17.text = "I've put a number in your quest tracker. If you can't scavenge enough from that ship here, try to find a smelter station and buy the rest.";
			d17.addOption("Okay I'll look into it.", d20);
			dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), d0);
			SCREEN_MANAGER.dialogue = dialogue;
		}
		
	}
}
