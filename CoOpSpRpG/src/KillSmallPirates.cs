/*
 * Counts kills of small pirate ships from the smallPirateDeath event toward a goal of 20, shown as
 * a tooltip stat. At stage 0 the tip asks for kills. When progress reaches the goal, test sets
 * Anna's favor to 4, moves to stage 1 and switches the tip to a return-to-Anna description. test
 * never completes the quest itself; at stage 1 it only keeps the tip current.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class KillSmallPirates : TriggerEvent
    {
        int progress;
        bool updateProgress;
        TipStatLarge progressDisplay;
        const int goal = 20;

        public KillSmallPirates()
        {
            name = "bust_pirates";

            EVENTS.smallPirateDeath += assetDeath;

            stage = 0;
        }

        public KillSmallPirates(BinaryReader r)
        {
            name = "bust_pirates";

            // Subscribed before reading, as in the other constructor; clearEventSubscriptions
            // detaches it.
            EVENTS.smallPirateDeath += assetDeath;
            
            stage = r.ReadUInt32();
            progress = r.ReadInt32();
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write(stage);
            w.Write(progress);
        }

        void assetDeath(ulong id)
        {
            progress++;
            updateProgress = true;
        }

        public override void clearEventSubscriptions()
        {
            EVENTS.smallPirateDeath -= assetDeath;
        }

        bool updateTip()
        {
            // Built on the first call, with the description picked by stage, so a loaded stage 1
            // shows the return text. Returns true only on that call.
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Pirate hunting";
                if (stage == 0)
                {
                    tip.setDescription("Reduce the local cut-throat pirate threat by eliminating some of their smaller patrol ships. Their small patrol ships can be found wandering through most of the red regions of the map, or near the main cut-throat stronghold which you will need to find.");
                }
                else
                {
                    tip.setDescription("Return to Anna at pirates\' cove for your reward.");
                }

                progressDisplay = tip.addStat("Progress", progress.ToString() + "/" + goal.ToString(), true) as TipStatLarge;
                return true;
            }
            else
            {

                // The text is refreshed only after a counted kill. Any progress at or above 20,
                // such as 21 kills, shows "Complete".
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
            }

            return false;
        }

        public override bool test(float elapsed)
        {
            // Fires once, because stage moves to 1. The tip is built here if updateTip has not
            // built it yet.
            if (stage == 0 && progress >= goal)
            {
                // Anna is looked up by name from the agent tracker, and her favor is set to 4
                // rather than added to.
                AnnaAgent a = PLAYER.currentGame.agentTracker.getAgent("Anna") as AnnaAgent;
                a.favor = 4;
                stage++;

                updateTip();
                tip.setDescription("Return to Anna at pirates\' cove for your reward.");
                return true;
            }

            return updateTip();
        }

    }
}
