/*
 * Counts kills of large pirate ships, reported through the bigPirateDeath event, toward a goal of
 * 10, and shows the count as a tooltip stat. Before the goal, test only maintains the tooltip.
 * Once the goal is reached, test opens Anna's closing conversation and, after it is closed, grants
 * two research entries and completes the quest. Only stage and progress are saved.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    class KillLargePirates: TriggerEvent
    {
        private DialogueSelectRev2 dialogue;

        int progress;
        /// <summary>
        /// Set by each kill and cleared when the stat text is refreshed.
        /// </summary>
        bool updateProgress;
        TipStatLarge progressDisplay;
        const int goal = 10;

        public KillLargePirates()
        {
            name = "bust_pirates_2";

            EVENTS.bigPirateDeath += assetDeath;

            stage = 0;
        }

        public KillLargePirates(BinaryReader r)
        {
            name = "bust_pirates_2";
            EVENTS.bigPirateDeath += assetDeath;
            stage = r.ReadUInt32();
            // Reads stage, then progress, the order writeData uses.
            progress = r.ReadInt32();
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write(stage);
            w.Write(progress);
        }

        /// <summary>
        /// Each event counts once, whatever the id.
        /// </summary>
        void assetDeath(ulong id)
        {
            progress++;
            updateProgress = true;
        }

        public override void clearEventSubscriptions()
        {
            EVENTS.bigPirateDeath -= assetDeath;
        }

        bool updateTip()
        {
            // The tip is built only when stage is above 0; in this class only the loading
            // constructor can set such a stage. Returns true only on the call that builds the tip.
            if (tip == null && stage > 0)
            {
                tip = new ToolTip();
                tip.tip = "Pirate hunting";
                tip.setDescription("Destroy cut throat pirates' moral by defeating their largest warships.");

                progressDisplay = tip.addStat("Progress", progress.ToString() + "/" + goal.ToString(), true) as TipStatLarge;

                return true;
            }

            // Refreshes the stat only after a kill has been counted. For example, progress 7 shows
            // "7/10", and 10 or more shows "Complete".
            if (updateProgress && progressDisplay != null)
            {
                updateProgress = false;

                if (progress >= goal)
                {
                    progressDisplay.updateStat("Complete");
                }
                else
                {
                    progressDisplay.updateStat(progress.ToString() + "/" + goal.ToString());
                }

            }

            return false;
        }

        public override bool test(float elapsed)
        {
           
            // The first call past the goal opens the conversation, and later calls wait for it to
            // close. dialogue is not saved, so loading a save past the goal opens the conversation
            // again.
            if (progress >= goal)
            {
                if (dialogue != null)
                {
                    if (dialogue.removeMe)
                    {
                        PLAYER.currentSession.unpause();
                        // The research is granted only after the player closes the conversation.
                        CHARACTER_DATA.excludeResearch(68);
                        CHARACTER_DATA.addResearch(new ResearchProgress(68));
                        CHARACTER_DATA.excludeResearch(100046);
                        CHARACTER_DATA.addResearch(new ResearchProgress(100046));

                        PLAYER.currentGame.completeQuest(this);
                        return true;
                    }
                }

                else
                {
                    doFinishConvo();
                }
            }
            else
            {
                return updateTip();
            }
            return false;
        }

        private void doFinishConvo()
        {
            PLAYER.currentSession.pause();

            DialogueTree q, a, b, c, d;

            q = new DialogueTree();
            a = new DialogueTree();
            b = new DialogueTree();
            c = new DialogueTree();
            d = new DialogueTree();

           

            q.text = "I don't know how you did it, but according to this you just destroyed 10 of those ships.";
            q.addOption("I do what I does.", a);

            a.text = "Absolutely unbelievable.";
            a.addOption("Do you not believe that I have done it?", b);

            b.text = "So look, this blueprint I promised you is basically just stolen SSC tech. Don't tell Gary I gave it to you.";
            b.addOption("What should I tell him?", c);

            c.text = "I don't care, tell him you stole it, or tell him you've always had it. At this point I don't think anything you said would surprise him.";
            c.addOption("Sounds good to me.", d);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Anna"), q);
            SCREEN_MANAGER.dialogue = dialogue;
        }

    }
}
