/*
 * Defines a bar NPC whose greeting menu is built from conversations stored in the current game's
 * agent tracker under its lastVisited key. hasQuest and startConvo use the same null-guarded
 * lookup, so the NPC reports a quest exactly when startConvo will add extra options.
 */
using System.IO;

namespace CoOpSpRpG
{
    public class GenericBartender : NPCAgent
    {
        public GenericBartender()
            : base()
        {
            this.name = "Robo barkeep 880";
            this.portraitSmall = "RoboBartender";
            this.portraitLarge = "RoboBartenderL";
        }
        /// <summary>
        /// Reads nothing from r; it sets the same fixed fields as the parameterless constructor.
        /// </summary>
        public GenericBartender(BinaryReader r) : base()
        {
            this.name = "Robo barkeep 880";
            this.portraitSmall = "RoboBartender";
            this.portraitLarge = "RoboBartenderL";
        }

        public override void writeData(BinaryWriter w)
        {
            // Only the name string is written; no per-instance state is stored.
            w.Write("Robo barkeep 880");
        }

        public override bool hasQuest()
        {
            return PLAYER.currentGame != null && PLAYER.currentGame.agentTracker != null && PLAYER.currentGame.agentTracker.barConversations.ContainsKey(PLAYER.currentGame.agentTracker.lastVisited);
        }

        public override void startConvo()
        {
            DialogueTree t = new DialogueTree();
            t.text = "How can I help you?";
            DialogueTree d1 = new DialogueTree();
            t.addOption("Nevermind", d1);
            if (PLAYER.currentGame != null && PLAYER.currentGame.agentTracker != null && PLAYER.currentGame.agentTracker.barConversations.ContainsKey(PLAYER.currentGame.agentTracker.lastVisited))
            {
                // Each key becomes an option label leading to its stored tree, listed after the
                // fixed Nevermind option.
                foreach (string s in PLAYER.currentGame.agentTracker.barConversations[PLAYER.currentGame.agentTracker.lastVisited].Keys)
                {
                    t.addOption(s, PLAYER.currentGame.agentTracker.barConversations[PLAYER.currentGame.agentTracker.lastVisited][s]);
                }
            }
            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, t);
        }
    }
}
