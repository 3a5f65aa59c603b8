/*
 * test runs in two phases separated by launched: first it waits for SCREEN_MANAGER's dialogue slot
 * to be empty and fills it with d while pausing, then it watches d's removeMe flag.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// just pauses the game for the quest item and initiates a dialogue when it is ready
    /// </summary>
    public class SimplePauseDialogue : TriggerEvent
    {
        DialogueSelectRev2 d;
        NPCAgent a;
        bool launched;

        public SimplePauseDialogue(DialogueSelectRev2 dialogue, NPCAgent agent)
        {
            name = "SimplePauseDialogue";
            d = dialogue;
            a = agent;
        }

        public override bool test(float elapsed)
        {
            if (launched)
            {
                if (d.removeMe)
                {
                    // The quest removes itself before returning true, and it unpauses whether or
                    // not the session was paused before launch.
                    PLAYER.currentGame.activeQuests.Remove(this);
                    PLAYER.currentSession.unpause();
                    return true;
                }
            }
            else if (SCREEN_MANAGER.dialogue == null)
            {
                PLAYER.currentSession.pause();
                SCREEN_MANAGER.dialogue = d;
                launched = true;
            }
            return false;
        }
    }
}
