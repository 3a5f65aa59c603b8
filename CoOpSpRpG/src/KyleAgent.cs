/*
 * Fixed non-crew agent Kyle with a small scripted chat and no saved state beyond its tag.
 * startConvo builds a new dialogue tree each time without pausing the session. finishConvo takes
 * no action of its own and only reports when that dialogue has gone or been flagged for removal.
 * Every path through the chat ends at the same closing node.
 */
using Microsoft.Xna.Framework;
using System.IO;

namespace CoOpSpRpG
{
    public class KyleAgent : NPCAgent
    {
        public KyleAgent() : base() {
            name = "Kyle";
            portraitLarge = "FarbyL";
            portraitTiny = "FarbyS";
        }

        /// <summary>
        /// writeData writes only the "Kyle" tag, so nothing further is read here.
        /// </summary>
        public KyleAgent(BinaryReader r) : base() { 
            name = "Kyle";
            portraitLarge = "FarbyL";
            portraitTiny = "FarbyS";
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write("Kyle");
        }

        public override void startConvo()
        {
            conversationLoop();
        }

        //no special actions when convo finished:
        public override bool finishConvo(float elapsed)
        {
            return ((SCREEN_MANAGER.dialogue == null) || ((SCREEN_MANAGER.dialogue != null) && (SCREEN_MANAGER.dialogue.removeMe)));
        }

        /// <summary>
        /// Offers two questions and a goodbye; the recruiting question allows one extra exchange
        /// before closing, and convoClose has no text or options.
        /// </summary>
        void conversationLoop()
        {
            DialogueTree tree1 = new DialogueTree();
            DialogueTree convo2a = new DialogueTree();
            DialogueTree convo2b = new DialogueTree();
            DialogueTree convo3a = new DialogueTree();
            DialogueTree convoClose = new DialogueTree();

            tree1.text = "Can I help you?";
            tree1.addOption("Hi, I'm looking to recruit an army of pirates to take on the SSC.", convo2b);
            tree1.addOption("You seen any coffee around here?", convo2a);
            tree1.addOption("Nope, I'm good. Thanks for the chat.", convoClose);


            convo2a.text = "Nope, not around these parts.";
            convo2a.addOption("Darn.", convoClose);

            convo2b.text = "Best look somewhere else then.";
            convo2b.addOption("Oh, just...is that all?", convo3a);
            convo2b.addOption("Darn.", convoClose);

            convo3a.text = "Yup.";
            convo3a.addOption("Okay...", convoClose);

            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, tree1);
        }
    }
}
