/*
 * Shows an introductory dialogue once. The constructor builds a branching tree of nodes; test
 * waits a short delay, pauses the session and puts the dialogue on screen. Once the dialogue is
 * dismissed, test unpauses the session and moves the quest from the active list to the completed
 * names. Options leading back to mechics2 let the player visit several topics before leaving.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class QIntroDialogueRev2 : TriggerEvent
    {
        /// <summary>
        /// Built in the constructor but only handed to the screen after the delay in test.
        /// </summary>
        private DialogueSelectRev2 dialogue;

        private float timer = 0f;

        /// <summary>
        /// Splits test into a waiting phase and a watching phase; it is set once the dialogue is on
        /// screen.
        /// </summary>
        private bool started = false;

        public QIntroDialogueRev2()
        {
            getFirstDialogue();
        }

        /// <summary>
        /// The number passed to each DialogueTree matches how many indexed options it gets:
        /// intro(3) gets options 0 to 2, mechics2(5) gets 0 to 4, and ending(0) gets none.
        /// </summary>
        private void getFirstDialogue()
        {
            DialogueTree intro = new DialogueTree(3);
            intro.text = "Welcome to Zero Falls. We're pretty early in development so "
            + "this dialogue is a placeholder meant to teach you the basics of gameplay.";

            DialogueTree endint = new DialogueTree(2);
            endint.text = "Yes. If you find yourself lost later go to the settings and reactivate the tutorial at any time.";

            DialogueTree story1 = new DialogueTree(1);
            story1.text = "At the moment the singleplayer story narrative isn't available, "
            + "only the open world full of exploration and loot.";

            DialogueTree mechics1 = new DialogueTree(1);
            mechics1.text = "There are lots of upgrades and unlocks if you find the right loot out there. You can "
            + "unlock new ships, new weapons, new crew members, upgrades for your station and more.";

            DialogueTree controls1 = new DialogueTree(3);
            controls1.text = "This station will act as a hub for your adventures.";

            DialogueTree mechics2 = new DialogueTree(5);
            // Key names are read from the bindings when the tree is built, so the text shows the
            // bindings as they were when the quest was created.
            mechics2.text = "Most gameplay mechanics can be accessed through a room of some type. Just enter a room "
            + "and press " + CONFIG.keyBindings[4].tip + " to access the room's function.";

            DialogueTree mechics3 = new DialogueTree(1);
            mechics3.text = "Logistics allows you to control ships docked at your station. You can spawn unlocked designs, scrap "
            + "docked ships, or configure the weapons on any ship.";

            DialogueTree mechics4 = new DialogueTree(1);
            mechics4.text = "Upgrades require mass credits to research. To get mass credits go to a matter furnace "
            + "and throw stuff into it. Some things are worth more credits than others.";

            DialogueTree mechics5 = new DialogueTree(1);
            mechics5.text = "Yup, you can access your research at any time from the hotkey " + CONFIG.keyBindings[30].tip
            + " or by clicking the research progress widget in the top right. "
            + "Most things you can research must first be found in the world somewhere.";

            DialogueTree controls2 = new DialogueTree(1);
            controls2.text = "You were cloned to be an a-moral, violent, "
            + "loot collecting, mass murderer so as far as you are concerned "
            + "every ship out there is just a big loot pinata for you to open.";

            DialogueTree controls3 = new DialogueTree(1);
            controls3.text = "I suggest you take your ship out there and see what you find. If you die you will "
            + "respawn here with your character's inventory intact. As for your motives...";

            DialogueTree story2 = new DialogueTree(1);
            story2.text = "Don't you care why I would send you out to murder people and take their treasures from them?";

            DialogueTree story3 = new DialogueTree(2);
            story3.text = "Ok...Just to your right you will find an airlock, I'm pretty sure I left a ship there for you. "
            + "If not just jump on out regardless and after you die in the horrible vacuum of space we "
            + "can take a trip to the logistics room together!";

            // The only node with no options; its opcode 1 is what test checks before saving the
            // config.
            DialogueTree ending = new DialogueTree(0);
            ending.opcode = 1;

            intro.addOption(0, "Aright faceless robot, talk me through the basics", story1);
            intro.addOption(1, "Can I skip this and come back later?", endint);
            intro.addOption(2, "Die tutorial popup!", ending);

            endint.addOption(0, "skip it!", ending);
            endint.addOption(1, "I'm feeling generous, you may have 30 seconds of my time", story1);

            story1.addOption(0, "Go on...", mechics1);

            mechics1.addOption(0, "No objection yet.", controls1);

            controls1.addOption(0, "Tell me about this station.", mechics2);
            controls1.addOption(1, "Why did you create me?", controls2);
            controls1.addOption(2, "I'm ready to go blow things up now.", ending);

            mechics2.addOption(0, "I've lost interest in the station, tell me about my purpose in this place.", controls2);
            mechics2.addOption(1, "I can see logistics from here, what is it?", mechics3);
            mechics2.addOption(2, "Matter furnace room, give me the short version.", mechics4);
            mechics2.addOption(3, "Research is how I unlock things right?", mechics5);
            mechics2.addOption(4, "I've heard enough, I'm leaving.", ending);

            mechics3.addOption(0, "Spawn ships, got it.", mechics2);

            mechics4.addOption(0, "Melt things for credits, easy enough.", mechics2);

            mechics5.addOption(0, "Spend credits on unlocks, of course.", mechics2);

            controls2.addOption(0, "So what should I do?", controls3);
            controls3.addOption(0, "Wait, I have a space ship?", story2);
            story2.addOption(0, "Nope.", story3);
            story3.addOption(0, "Alright bye!", ending);
            story3.addOption(1, "Hold on, tell me something more about this station.", mechics2);
            // No agent is passed, unlike the quest dialogues that look up a speaker by name.
            dialogue = new DialogueSelectRev2(null, intro);
        }

        public override bool test(float elapsed)
        {
            if (!started)
            {
                timer += elapsed;
                // Waits until more than 2 units of elapsed have accumulated before pausing and
                // showing the dialogue.
                if (timer > 2)
                {
                    PLAYER.currentSession.pause();
                    SCREEN_MANAGER.dialogue = dialogue;
                    started = true;
                }
            }
            else if (dialogue.removeMe)
            {
                // configChanged and save only happen when the dialogue ends on a node with opcode
                // 1.
                if (dialogue.opcode == 1)
                {
                    CONFIG.configChanged = true;
                    CONFIG.save();
                }
                PLAYER.currentSession.unpause();
                // The quest removes itself from the active list directly and records its name,
                // rather than calling completeQuest.
                PLAYER.currentGame.activeQuests.Remove(this);
                PLAYER.currentGame.completedQuests.Add(this.name);
                return true;
            }

            return false;
        }
    }
}
