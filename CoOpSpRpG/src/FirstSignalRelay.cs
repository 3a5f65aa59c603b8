/*
 * Offers the player a job to destroy a relay station, marks the closest relay found by the SSC
 * faction with a green arrow, and completes when a relay station dies. Both constructors attach
 * relayDeath to EVENTS.relayStationDeath; relayDeath only sets a flag that test checks, and test
 * or clearEventSubscriptions detaches it. The conversation starts once the player is in a ship
 * other than the one recorded at creation, and closing it unpauses the session and adds a
 * SignalRelaysQuest.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class FirstSignalRelay : TriggerEvent
    {
        DialogueSelectRev2 dialogue;
        /// <summary>
        /// Set by relayDeath and checked at the end of test.
        /// </summary>
        bool completed;
        /// <summary>
        /// Not saved, so after loading a quest past stage 0 the arrow is placed again on the first
        /// test call.
        /// </summary>
        bool arrowPlaced;
        /// <summary>
        /// Set when the SSC faction's scan finds no relay; test then completes the quest at once.
        /// </summary>
        bool searchFailed;
        Vector2 arrowPos;
        Point arrowGrid;
        /// <summary>
        /// Id of the ship the player was in when the quest was created; stage 0 waits for the
        /// current ship to differ from it.
        /// </summary>
        ulong sid;

        /// <summary>
        /// Only a faction whose runtime type is SSCFactionRev2 is asked to scan. If no such faction
        /// exists, the arrow fields keep their defaults and searchFailed stays false.
        /// </summary>
        public FirstSignalRelay()
        {
            this.name = "first_relay";
            EVENTS.relayStationDeath += new RelayStationDeath(this.relayDeath);
            if (PLAYER.currentShip != null)
            {
                this.sid = PLAYER.currentShip.id;
            }
            // let the starter faction find the closest relay station
            foreach (FactionControllerRev2 fc in PLAYER.currentWorld.factions)
            {
                if (fc.GetType() == typeof(SSCFactionRev2))
                {
                    SSCFactionRev2 sscfc = fc as SSCFactionRev2;
                    if (sscfc.scanClosestRelay())
                    {
                        this.arrowGrid = sscfc.closestRelayGrid;
                        this.arrowPos = sscfc.closestRelaySpot;
                    }
                    else
                    {
                        this.searchFailed = true;
                    }
                }
            }
        }

        /// <summary>
        /// sid and searchFailed are not stored, so sid stays 0 and stage 0 fires as soon as the
        /// player is in a ship with a nonzero id. The trailing boolean is read and dropped to
        /// consume the slot writeData writes.
        /// </summary>
        public FirstSignalRelay(BinaryReader r)
        {
            this.name = "first_relay";
            EVENTS.relayStationDeath += new RelayStationDeath(this.relayDeath);
            this.arrowPos = new Vector2(r.ReadSingle(), r.ReadSingle());
            this.arrowGrid = new Point(r.ReadInt32(), r.ReadInt32());
            this.stage = r.ReadUInt32();
            r.ReadBoolean();
        }

        public override void clearEventSubscriptions()
        {
            // A fresh delegate still removes the earlier one, because C# delegate equality
            // compares target and method.
            EVENTS.relayStationDeath -= new RelayStationDeath(this.relayDeath);
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write(this.arrowPos.X);
            w.Write(this.arrowPos.Y);
            w.Write(this.arrowGrid.X);
            w.Write(this.arrowGrid.Y);
            w.Write(this.stage);
            w.Write(false);
        }

        /// <summary>
        /// The checks run in order within one call: moving from stage 0 to 1 falls through to arrow
        /// placement, which returns true, so closing the dialogue is noticed on a later call.
        /// </summary>
        public override bool test(float elapsed)
        {
            if (this.searchFailed)
            {
                EVENTS.relayStationDeath -= new RelayStationDeath(this.relayDeath);
                PLAYER.currentGame.completeQuest(this);
                return true;
            }
            if (stage == 0 && PLAYER.currentShip != null && PLAYER.currentShip.id != this.sid)
            {
                this.doDialogue();
                this.stage++;
            }
            if (stage > 0 && !this.arrowPlaced)
            {
                PLAYER.addGreenArrow(this.name, this.arrowGrid, this.arrowPos, this);
                this.arrowPlaced = true;
                return true; 
            }
            if (this.dialogue != null && this.dialogue.removeMe)
            {
                // Clearing the reference makes this block run only once, so only one
                // SignalRelaysQuest is added.
                this.dialogue = null;
                PLAYER.currentSession.unpause();
                PLAYER.currentGame.activeQuests.Add(new SignalRelaysQuest());
                return true;
            }
            if (this.completed)
            {
                EVENTS.relayStationDeath -= new RelayStationDeath(this.relayDeath);
                PLAYER.currentGame.completeQuest(this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The id is ignored, so the death of any relay station completes the quest, not only the
        /// one marked by the arrow.
        /// </summary>
        private void relayDeath(ulong id)
        {
            this.completed = true;
        }

        private void doDialogue()
        {
            PLAYER.currentSession.pause();
            DialogueTree root = new DialogueTree();
            DialogueTree option1 = new DialogueTree();
            DialogueTree option1_1 = new DialogueTree();
            DialogueTree option1_1_1 = new DialogueTree();
            DialogueTree option1_1_2 = new DialogueTree();

            root.text = "Hey, since you have a ship that can do some fighting now, I was wondering if you might help me get rid of a pesky spy station thing.";
            root.addOption("Just entered this system and already we are blowing things up?", option1);

            option1.text = "Exactly! We are such a good team, it's like you read my mind. I'm putting a waypoint on your map. Go there and blow up the signal relay for me.";
            option1.addOption("I think you should pay me.", option1_1);

            option1_1.text = "I can do that! That is something I can do! Uhhh....how does 5000 credits sound?";
            option1_1.addOption("Ehh...", option1_1_1);

            option1_1_1.text = "Do this thing for me and I will reward you with 8000 credits!";
            option1_1_1.addOption("Okay.", option1_1_2);
            option1_1_1.addOption("I wanted to do the thing anyways.", option1_1_2);

            this.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), root);
            SCREEN_MANAGER.dialogue = this.dialogue;
        }
    }
}
