/*
 * Waits for a crew member named Budd to die, then on the next test adds a SiegeQuest, completes
 * itself and moves the game to phase 8.
 */
namespace CoOpSpRpG {
    using Microsoft.Xna.Framework;
    using System.IO;

    public class Phase3EndQuest : TriggerEvent {
		bool startChecking, checkOne;

		public Phase3EndQuest() {
			name = "phase_3_end";
			EVENTS.crewDied += crewDied;
		}

		public Phase3EndQuest(BinaryReader r) {
			name = "phase_3_end";
			EVENTS.crewDied += crewDied;
			// The leading true written by writeData marks that the flag follows.
			if (r.ReadBoolean()) {
				startChecking = r.ReadBoolean();
			}
		}

		public override void writeData(BinaryWriter w) {
			w.Write(true);
			w.Write(startChecking);
		}

		public override void clearEventSubscriptions() {
			EVENTS.crewDied -= crewDied;
		}

		public void crewDied(Crew c) {
			if (c.name == "Budd") {
				startChecking = true;
			}
		}

		public override bool test(float elapsed) {
			if (startChecking) {
				PLAYER.currentGame.activeQuests.Add(new SiegeQuest());
				PLAYER.currentGame.completeQuest(this);
				PLAYER.currentGame.setPhase(8);
				return true;
			}

			return false;
		}
	}
}
