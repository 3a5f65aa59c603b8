/*
 * Completes as soon as the stage is above zero or the agent tracker lists any unlocked friend.
 * Until then, test() builds the crew-search tooltip once. It returns true on the tooltip tick and
 * on completion, and false otherwise; the loading constructor reads nothing.
 */
using System.IO;

using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class GoFindSomeCrew : TriggerEvent
    {
        public GoFindSomeCrew() : base()
        {
            name = "find_crew";
        }

        public GoFindSomeCrew(BinaryReader r) : base()
        {
            name = "find_crew";
        }

        public override bool test(float elapsed)
        {
            if (stage > 0 || PLAYER.currentGame.agentTracker.unlockedFriends.Count > 0)
            {
                PLAYER.currentGame.completeQuest(this);
                return true;
            }
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Building a team";
                tip.setDescription("Search taverns at neutral stations for people who may be willing to join your crew.");
                return true;
            }
            return false;
        }
    }
}
