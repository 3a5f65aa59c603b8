/*
 * Fixed crew agent Hope: both constructors set the same name, portrait and stay duration, and the
 * loading one also reads a single adopted flag that sets canJoin before makeTemplate runs.
 */
using Microsoft.Xna.Framework;
using System.IO;

namespace CoOpSpRpG
{
    public class HopeAgent : NPCAgent
    {
        bool adopted;

        public HopeAgent()
        {
            name = "Hope";
            portraitLarge = "Hope";
            stayDuration = 300;
            makeTemplate();
        }

        public HopeAgent(BinaryReader r) 
        {
            name = "Hope";
            portraitLarge = "Hope";
            stayDuration = 300;
            adopted = r.ReadBoolean();
            canJoin = adopted;
            makeTemplate();
        }
    }
}
