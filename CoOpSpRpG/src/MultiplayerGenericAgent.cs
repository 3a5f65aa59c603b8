/*
 * Bare agent holding only a caller-supplied name and large portrait.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class MultiplayerGenericAgent : NPCAgent
    {
        public MultiplayerGenericAgent(string agentName, string portrait) : base()
        {
            this.name = agentName;
            this.portraitLarge = portrait;
        }
    }
}
