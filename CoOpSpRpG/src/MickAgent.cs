/*
 * Runs a quest-giving NPC whose dialogue depends on one saved flag, questGiven. Before the quest
 * it offers a long pitch whose single quest node carries opcode 2; afterwards it gives only a
 * short reminder. startConvo builds the tree and opens it on SCREEN_MANAGER. finishConvo then
 * checks that dialogue, adds a MickyAmbushQuest to the active quests when the dialogue closes on
 * the opcode 2 node, and sets the flag. writeData saves the flag and the reader constructor
 * restores it.
 */
using Microsoft.Xna.Framework;
using System.IO;

namespace CoOpSpRpG
{
    /// <summary>
    /// Mick hands out the ambush quest once; questGiven is saved so he only nags afterwards.
    /// </summary>
    public class MickAgent : NPCAgent
    {
        private bool questGiven;

        /// <summary>
        /// A new NPC starts with questGiven false, so the first talk offers the full pitch.
        /// </summary>
        public MickAgent() : base() {
            name = "Mick";
            portraitLarge = "MickL";
            portraitTiny = "MickT";
        }

        /// <summary>
        /// Reads a single boolean. The reader must already sit just past the name string that
        /// writeData writes first, because this constructor does not read it.
        /// </summary>
        public MickAgent(BinaryReader r) : base() { 
            name = "Mick";
            portraitLarge = "MickL";
            portraitTiny = "MickT";
            questGiven = r.ReadBoolean();
        }

        /// <summary>
        /// Writes the name tag and then the flag, in the order the loading side expects.
        /// </summary>
        public override void writeData(BinaryWriter w)
        {
            w.Write("Mick");
            w.Write(questGiven);
        }

        public override void startConvo()
        {
            conversationLoop();
        }

        public override bool finishConvo(float elapsed)
        {
            // Opcode 2 is set only on the final node of the quest branch, so the quest is added
            // only when the player reaches it.
            if (SCREEN_MANAGER.dialogue != null && SCREEN_MANAGER.dialogue.removeMe && SCREEN_MANAGER.dialogue.opcode == 2)
            {
                PLAYER.currentGame.activeQuests.Add(new MickyAmbushQuest());
                // writeData saves this flag, so after a reload the NPC goes straight to the
                // reminder.
                questGiven = true;
            }

            // Returns false only while a dialogue is open and not yet flagged for removal.
            return ((SCREEN_MANAGER.dialogue == null) || ((SCREEN_MANAGER.dialogue != null) && (SCREEN_MANAGER.dialogue.removeMe)));
        }

        void conversationLoop()
        {
            // A fresh set of nodes is built on every call, so the branch used depends on
            // questGiven at the moment the talk starts.
            DialogueTree tree1 = new DialogueTree();
            DialogueTree convo2a = new DialogueTree();
            // convoClose gets no text or options in either branch.
            DialogueTree convoClose = new DialogueTree();

            // After the quest, every talk gets the short reminder instead of the pitch.
            if (questGiven) { 
                tree1.text = "You met with Budd yet?";
                tree1.addOption("Uhh, no.", convo2a);

                convo2a.text = "Well, we can chat once you have.";
                convo2a.addOption("Okay.", convoClose);
            }
            else
            {

                DialogueTree convo2b = new DialogueTree();
                DialogueTree convo3a = new DialogueTree();
                DialogueTree convo3b = new DialogueTree();
                DialogueTree convo3c = new DialogueTree();
                DialogueTree convo3d = new DialogueTree();

                DialogueTree convo4b = new DialogueTree();
                DialogueTree convo5b = new DialogueTree();
                DialogueTree convo6b = new DialogueTree();
                DialogueTree convo6c = new DialogueTree();
                DialogueTree convo6d = new DialogueTree();
                DialogueTree convoConvinced = new DialogueTree();
                DialogueTree convoInPerson = new DialogueTree();

                DialogueTree convoQuest = new DialogueTree();
                // Reaching this node is what finishConvo checks for to grant the quest.
                convoQuest.opcode = 2;

                // Only the first option leads on toward the quest. The coffee and goodbye options
                // end at convoClose.
                tree1.text = "Anything you need?";
                tree1.addOption("Hi, I'm looking to recruit an army of pirates to take on the SSC.", convo2b);
                tree1.addOption("You seen any coffee around here?", convo2a);
                tree1.addOption("Nope, I'm good. Thanks for the chat.", convoClose);

                convo2a.text = "Coffee?";
                convo2a.addOption("Nevermind", convoClose);

                convo2b.text = "Oh that's very exciting. Have you had any takers?";
                convo2b.addOption("Not yet, I'm hoping you might be interested.", convo3a);

                convo3a.text = "Me? Well I'm flattered. Sadly my army is far too busy to help at the moment.";
                convo3a.addOption("So you do have an army then?", convo4b);

                convo4b.text = "You're joking right?";
                convo4b.addOption("My capacity for humor is actually pretty shallow", convo5b);

                convo5b.text = "Nobody takes on the Seven Stars Coalition, you must be drunk. I might be able to sell you a better liver if you're interested...";
                convo5b.addOption("I could probably take them on solo actually.", convo6b);
                
                convo6b.text = "That's quite the claim. Can I have your stuff when they kill you?";
                convo6b.addOption("Seriously, I've got access to some crazy technology.", convo6c);
                // Both replies lead to convo6c, so this choice only changes the player's wording.
                convo6b.addOption("Actually, why am I trying to recruit people...I should just take them on myself.", convo6c);

                convo6c.text = "Hmm, you know I just had an idea. Maybe I can help you after all.";
                convo6c.addOption("Go on...", convo6d);

                convo6d.text = "Well I don't personally have any army...However it is possible I could arrange a meeting with someone who does...if "
                        + "you would be willing to make your pitch again.";
                convo6d.addOption("You think this...friend of yours would be interested?", convoConvinced);

                convoConvinced.text = "Oh, well I mean you've convinced me...I think certainly it couldn't hurt to at least ask right?";
                // Both answers rejoin at convo3d, one through convo3b and the other through
                // convo3c.
                convoConvinced.addOption("Makes sense.", convo3b);
                convoConvinced.addOption("I did?", convo3c);

                convo3b.text = "Great! Well I'll send you some coordinates and you can go ask the guy yourself.";
                convo3b.addOption("Wait, why coordinates?", convo3d);
                convo3c.text = "Oh yes. Here I'll send you some coordinates and you can go ask the guy yourself.";
                convo3c.addOption("Wait, why coordinates?", convo3d);

                convo3d.text = "Well my friend isn't here at the moment. How else are you going to ask him?";
                convo3d.addOption("Have I slipped into a dimension without phones?", convoInPerson);
                convoInPerson.text = "If you are going to form an army against the SSC, you probably don't want to be transmitting your intentions across the system. I think it's better to meet in person.";
                // Only path to convoQuest; every other branch closes with no quest.
                convoInPerson.addOption("Fair enough.", convoQuest);

            }

            // finishConvo later reads the dialogue opened here through SCREEN_MANAGER.dialogue.
            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, tree1);
        }
    }
}
