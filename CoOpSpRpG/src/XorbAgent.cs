/*
 * Recruitable robot crew agent Xorb whose template holds a BulletEnhancer of fixed strength 1 and
 * a red shirt. Until Xorb is adopted, talking shows an introduction. When any of its dialogues
 * closes while not yet adopted, finishConvo adopts Xorb, allows it to join and tells the agent
 * tracker; after that each talk shows a short loop. Saving writes the "Xorbitose" tag and the
 * adopted flag, with no exp.
 */
using Microsoft.Xna.Framework;
using System.IO;

namespace CoOpSpRpG
{
    public class XorbAgent : NPCAgent
    {

        /// <summary>
        /// Saved and restored; once true, startConvo switches to the short chat.
        /// </summary>
        bool adopted;

        public XorbAgent() : base() {
            name = "Xorb";
            portraitSmall = "Xorb";
            portraitLarge = "XorbL";
            portraitTiny = "XorbT";
            stayDuration = 300;
            makeTemplate();
        }

        public XorbAgent(BinaryReader r) : base() 
        {
            name = "Xorb";
            portraitSmall = "Xorb";
            portraitLarge = "XorbL";
            portraitTiny = "XorbT";
            stayDuration = 300;
            // Reads only the adopted flag, matching writeData after its tag; no exp is stored for
            // Xorb.
            adopted = r.ReadBoolean();
            canJoin = adopted;
            makeTemplate();
        }

        protected override void makeTemplate()
        {
            crewTemplate = new Crew();
            // Strength does not depend on level, unlike the aura agents.
            crewTemplate.heldUtility = new BulletEnhancer(1);
            crewTemplate.vanityItem = new Shirt(vanityItemType.red_shirt);
        }

        public override void writeData(BinaryWriter w)
        {
            // The tag differs from the displayed name "Xorb".
            w.Write("Xorbitose");
            w.Write(adopted);
        }

        public override bool finishConvo(float elapsed)
        {
            // Closing the introduction in any way adopts Xorb, and the adopted check limits the
            // tracker call to one per object.
            if (SCREEN_MANAGER.dialogue != null && SCREEN_MANAGER.dialogue.removeMe && !adopted)
            {
                adopted = true;
                canJoin = true;
                PLAYER.currentGame.agentTracker.adoptAgent(name);
            }

            return ((SCREEN_MANAGER.dialogue == null) || ((SCREEN_MANAGER.dialogue != null) && (SCREEN_MANAGER.dialogue.removeMe)));
        }

        public override void startConvo()
        {
            if (adopted)
            {
                convoLoop();
            }
            else
            {
                getIntroConvo();
            }
        }

        void convoLoop()
        {
            DialogueTree tree1 = new DialogueTree();
            tree1.text = "BEEP. BOOP.";
            DialogueTree convo2a = new DialogueTree();
            convo2a.text = "This is why nobody likes me.";
            DialogueTree convo3a = new DialogueTree();
            
            tree1.addOption("Hi...", convo2a);
            tree1.addOption("Nevermind.", convo3a);

            convo2a.addOption("...", convo3a);

            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, tree1);
        }

        /// <summary>
        /// A single path with one option per node, ending at an empty node.
        /// </summary>
        void getIntroConvo()
        {
            DialogueTree tree1 = new DialogueTree();
            tree1.text = "BEEP. BOOP.";
            DialogueTree convo2a = new DialogueTree();
            convo2a.text = "I don't know how to make friends.";
            DialogueTree convo3a = new DialogueTree();
            convo3a.text = "Sure!";
            DialogueTree convo4a = new DialogueTree();
           
            tree1.addOption("Why do you talk like that?", convo2a);

            convo2a.addOption("Wanna hang out on my space ship and repair things?", convo3a);

            convo3a.addOption("Well then welcome aboard!", convo4a);

            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, tree1);
        }
    }
}
