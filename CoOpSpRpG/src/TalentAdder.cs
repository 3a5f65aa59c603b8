/*
 * One-off quest that, after more than 45 elapsed units with no dialogue on screen, plays a
 * talent-point dialogue while the player is aboard the home base or the team's own ship, pausing
 * the session. When that dialogue closes, it makes sure the player has at least one talent point,
 * unpauses, starts GoRedQuest, and removes itself and records itself as completed. Only the timer
 * is saved, so progress toward the delay survives a reload.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class TalentAdder : TriggerEvent
    {
        DialogueSelectRev2 dialogue;
        /// <summary>
        /// Accumulated elapsed time; it grows only while SCREEN_MANAGER has no dialogue.
        /// </summary>
        float timer;

        public TalentAdder()
        {
            name = "Talent_Adder";
        }

        public TalentAdder(BinaryReader r)
        {
            name = "Talent_Adder";
            timer = r.ReadSingle();
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write(timer);
        }

        public override bool test(float elapsed)
        {
            // Checked first, so the quest finishes on the first call after the dialogue closes,
            // before the timer branch is reached.
            if (dialogue != null && dialogue.removeMe)
            {
                // A point is added only when there are none, so 0 becomes 1 and 2 stays 2.
                if (PLAYER.talents.talentPoints == 0)
                    PLAYER.talents.talentPoints += 1;
                PLAYER.currentSession.unpause();
                PLAYER.currentGame.activeQuests.Add(new GoRedQuest());
                PLAYER.currentGame.activeQuests.Remove(this);
                // Recorded under the name "Talent_Adder".
                PLAYER.currentGame.completedQuests.Add(name);
                return true;
            }
            // The launched dialogue fills SCREEN_MANAGER.dialogue, so this branch and the timer
            // stop after launch; if the ship check fails, the launch is retried on each later
            // call.
            if (SCREEN_MANAGER.dialogue == null)
            {
                timer += elapsed;
                if (timer > 45)
                {
                    if (PLAYER.currentShip != null && 
                        (PLAYER.currentShip.id == PLAYER.currentGame.homeBaseId ||
                        PLAYER.currentShip.id == PLAYER.currentTeam.ownedShip))
                    {
                        addPointOneDialogue();
                    }
                }
            }
            return false;
        }

        private void addPointOneDialogue()
        {
            // Unpaused again in test once the dialogue closes.
            PLAYER.currentSession.pause();

            DialogueTree t1,t2,t3,t4,t5a,t5b,t6,t7,t9,t10;
            t1 = new DialogueTree();
            t1.text = "hey listen, since you were finally able to complete the most basic of tasks I gave your cloning system a bit more thought.";
            t2 = new DialogueTree();
            t2.text = "I've decided to invest some energy into repairing your brain's life support systems to make you a little less...stupid.";
            t3 = new DialogueTree();
            t3.text = "Haha, clever.";
            t4 = new DialogueTree();
            t4.text = "I've upgraded your genetic sequencer and the the links to let you learn some better flight skills. All you have to do is choose what skill you would like to learn.";
            t5a = new DialogueTree();
            t5a.text = "Yes, it's like a talent point. Congratulations, you earned a talent point.";
            t6 = new DialogueTree();
            t6.text = "Sure, why not. Your brain isn't as simple as your personality, so don't expect this sort of thing very often.";
            t7 = new DialogueTree();
            // The key label is read from CONFIG.keyBindings[35] when the tree is built.
            t7.text = "You should be able to retain a single learned skill for now, but I suppose if deciding is hard for you I can just change the skill. Use the Mastery widget, or press the " + CONFIG.keyBindings[35].tip + " key.";
            t9 = new DialogueTree();
            t9.text = "Why yes, I feel it's always important to keep a positive attitude and an open mind when having part of your brain removed!";
            t10 = new DialogueTree();

            // The main path runs t1, t2, t3, t4, t5a, t6, t7 to t10, and t10 has no text or
            // options.
            t1.addOption(0, "Go on...", t2);
            t2.addOption(0, "If only I could return the favor.", t3);
            t3.addOption(0, "So what do I have to do?", t4);
            t4.addOption(0, "Like a talent point?", t5a);
            t5a.addOption(0, "Yay I'm being rewarded for doing stuff!", t6);
            t6.addOption(0, "What if I choose wrong?", t7);
            t7.addOption(0, "Great.", t10);

            t5b = new DialogueTree();
            t5b.text = "However you should be aware there isn't an easy way to remove the learned skills without enthusiastic lobotomization. If you choose wrong you'll have to come back to the station for a little 1 on 1 time.";
            // From t5b the player can go straight to t10 or through t9, whose two options both
            // lead to t10.
            t5b.addOption(0, "So return home to remove spent points. Easy enough", t10);
            t5b.addOption(0, "Enthusiastic?", t9);
            t9.addOption(0, "I hate you.", t10);
            t9.addOption(0, "Sigh...", t10);

            // Kept in a field so test can watch its removeMe flag.
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t1);
            SCREEN_MANAGER.dialogue = dialogue;
        }
    }
}
