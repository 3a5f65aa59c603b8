/*
 * Completes when the player is aboard the home base while a crew member named "Tony" is on the
 * team; it then moves that agent with adoptAgent and finishes through completeQuest. The tooltip
 * is rebuilt on any call where tip is null, and no data is written or read.
 */
using Microsoft.Xna.Framework;
using System.IO;

namespace CoOpSpRpG
{
    public class TonyAdoptionQuest : TriggerEvent
    {
        public TonyAdoptionQuest()
        {
            name = "collect_tony";
        }

        public TonyAdoptionQuest(BinaryReader r)
        {
            name = "collect_tony";
        }

        public override bool test(float elapsed)
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Save Tony";
                tip.description = "Return to your home station while tony is a member of your crew and he will be moved to your bar.";
            }

            // All three conditions are checked on every call; until they hold, test keeps
            // returning false.
            if (PLAYER.currentShip != null && PLAYER.currentShip.id == PLAYER.currentGame.homeBaseId && PLAYER.currentGame.team.hasCrew("Tony"))
            {
                PLAYER.currentGame.agentTracker.adoptAgent("Tony");

                PLAYER.currentGame.completeQuest(this);
                return true;
            }
            
            return false;
        }
    }
}
