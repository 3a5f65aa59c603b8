/*
 * Shows one dialogue as a quest stage, pausing the session while it is open, and chooses the next
 * stage from the dialogue's final opcode. The dialogue is either given up front or built by a
 * function at the moment it is shown, and test waits until no other dialogue occupies
 * SCREEN_MANAGER.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class DoConvoStage : QuestStage
    {
        public delegate DialogueSelectRev2 DialogueCreationFunc();
        DialogueCreationFunc func;

        DialogueSelectRev2 dialogue;
        bool wasPaused;
        /// <summary>
        /// True until the dialogue has been put on screen; it then switches test to watching for
        /// the dialogue's removeMe flag.
        /// </summary>
        bool tripper = true;

        /// <summary>
        /// An opcode with no entry here sends nextStage to null.
        /// </summary>
        public Dictionary<int, QuestStage> results = new Dictionary<int, QuestStage>(); //opcode > next stage (that needs it).

        public DoConvoStage(DialogueSelectRev2 d)
        {
            dialogue = d;
            nextStage = this;
        }

        public DoConvoStage(DialogueCreationFunc d)
        {
            func = d;
            nextStage = this;
        }

        public override bool test(float elapsed)
        {
            // Reset on every call so the stage stays on itself until the dialogue reports
            // removeMe.
            nextStage = this;
            
            if (tripper)//make the dialogue and put it up
            {
                if (SCREEN_MANAGER.dialogue == null)
                {
                    tripper = false;
                    // Remembered so that the stage only unpauses a pause it made itself.
                    wasPaused = PLAYER.currentSession.paused;
                    if (!wasPaused)
                    {
                        PLAYER.currentSession.pause();
                    }
                    if (func != null)
                    {
                        // Built only when shown, so the dialogue reflects game state at that
                        // moment rather than at construction.
                        dialogue = func();
                    }
                    SCREEN_MANAGER.dialogue = dialogue;
                }
            }
            else//a dialogue is up right now
            {
                if (dialogue.removeMe)
                {
                    if (!wasPaused)
                    {
                        PLAYER.currentSession.unpause();
                    }
                    if (results.ContainsKey(dialogue.opcode))
                    {
                        // Example: with results {2 → s}, opcode 2 makes s the next stage, while
                        // opcode 5 gives null.
                        nextStage = results[dialogue.opcode];
                    }
                    else
                    {
                        nextStage = null;
                    }
                }
            }
            return false;
        }
    }
}
